/*
 * Builds the day graphs view by turning the repository's day observations into up to six titled
 * graph items: temperature, pressure, humidity, wind, precipitation and solar radiation. Each item
 * holds a pair of time and value series. As with the other weather views, the last saved items are
 * restored from a JSON file when the view appears. Periodic loads then run under a token that is
 * cancelled on disappearance, and each fetch rebuilds the items and writes them back. The file
 * caches the built items rather than the raw observations, so restoring needs no conversion step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin.File;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace PogodaTorun.Core
{
    public class GraphsViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the raw observations of the latest fetch. It is cleared before each fetch and is
        /// never filled by LoadOfflineData.
        /// </summary>
        DayGraphObservationsModel _graphObservations;
        CancellationTokenSource _tokenSource;

        IWeatherRepository weatherRepository;
        IMvxFileStore fileStore;

        MvxObservableCollection<DayGraphItemModel> _DayGraphsItems;
        public MvxObservableCollection<DayGraphItemModel> DayGraphsItems
        {
            get => _DayGraphsItems;
            set
            {
                if (Equals(_DayGraphsItems, value))
                    return;

                _DayGraphsItems = value;
                RaisePropertyChanged(() => DayGraphsItems);
            }
        }

        public GraphsViewModel(IWeatherRepository weatherRepository)
        {
            this.weatherRepository = weatherRepository;
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            SourceInfo = TextSource.GetText("DataInfoUMK");
            _tokenSource = new CancellationTokenSource();
            fileStore = Mvx.IoCProvider.Resolve<IMvxFileStore>();
            LoadOfflineData();
            RepeatativeLoads(_tokenSource.Token, "LoadGraphData");
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _tokenSource.Cancel();
        }

        public override async Task LoadData()
        {
            if (!RefreshAvailable) return;
            ProgressView.Show();
            try
            {
                DateTime debugTime = DateTime.Now;
                DebugTimeDifference(debugTime, "START");
                // Clearing first means that if the fetch throws, the field does not keep the
                // previous observations.
                _graphObservations = null;

                #region LoadGraphData
                _graphObservations = await weatherRepository.GetDayGraphData();
                #endregion LoadGraphData

                DebugTimeDifference(debugTime, "data loaded");
                // Any non-null result is accepted, even one whose series are all null. Such a
                // result yields an empty item list, which replaces the shown graphs and is saved.
                if (_graphObservations != null)
                {
                    // Every item built from this fetch gets the same time, the current moment.
                    DayGraphsItemsFromModel(_graphObservations, DateTime.Now);
                    DebugTimeDifference(debugTime, "DayGraphsItemsFromModel done");
                    // This is set before saving, because SaveOfflineData stores
                    // DataRefreshTime.Value.
                    DataRefreshTime = DateTime.Now;
                    try
                    {
                        SaveOfflineData();
                        DebugTimeDifference(debugTime, "SaveOfflineData done");
                    }
                    catch
                    {
                        // One retry runs after five seconds with the spinner hidden. If it throws
                        // too, the outer catch reports a connection problem.
                        ProgressView.Hide();
                        DebugTimeDifference(debugTime, "Progress view hide");
                        await Task.Delay(5000);
                        SaveOfflineData();
                        DebugTimeDifference(debugTime, "SaveOfflineData 2 try done");
                    }
                }

            }
            catch (Exception ex)
            {
                Notification.Notify(TextSource.GetText("Error"), TextSource.GetText("ConnectionProblem"));
                ProgressView.Hide();
                AppCenterService.TrackError(ex);
            }
            ProgressView.Hide();
        }
        void DebugTimeDifference(DateTime time, string tag)
        {
        }

        void SaveOfflineData()
        {
            // The built items, titles included, are saved as they are, so restored titles are the
            // texts the text source returned at save time.
            OfflineGraphData offlineData = new OfflineGraphData()
            {
                RefreshTime = DataRefreshTime.Value,
                DayGraphsItems = DayGraphsItems
            };
            try
            {
                string jsonToSave = JsonConvert.SerializeObject(offlineData);
                fileStore.WriteFile(Constants.JsonGraphsFilename, jsonToSave);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                AppCenterService.TrackError(ex);
                throw;
            }
        }

        void LoadOfflineData()
        {
            string fileContent = string.Empty;
            fileStore.TryReadTextFile(Constants.JsonGraphsFilename, out fileContent);
            // A missing file or empty content restores nothing. Bad JSON is logged and the current
            // items stay.
            if (fileContent != null && fileContent != string.Empty)
            {
                try
                {
                    OfflineGraphData data = JsonConvert.DeserializeObject<OfflineGraphData>(fileContent);
                    // Restored items go straight into DayGraphsItems without passing through
                    // DayGraphsItemsFromModel.
                    DayGraphsItems = data.DayGraphsItems;
                    DataRefreshTime = data.RefreshTime;
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.Message);
                    AppCenterService.TrackError(exc);
                }
            }
        }

        /// <summary>
        /// Wraps one series pair: Item1 goes to the graph model's Times and Item2 to its Values,
        /// together with the caller's id, title and time.
        /// </summary>
        DayGraphItemModel ExtractDayGraphItem(Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> tuple, string graphTitle, DateTime time, int id) 
        {
            var times = tuple.Item1;
            var values = tuple.Item2;

            return new DayGraphItemModel
            {
                Id = id,
                Title = graphTitle,
                Model = new GraphModel
                {
                    Time = time,
                    Times = times,
                    Values = values
                }
            };
        }

        void DayGraphsItemsFromModel(DayGraphObservationsModel graphObservations, DateTime time)
        {
            // A null model leaves DayGraphsItems untouched.
            if (graphObservations == null) return;
            List<DayGraphItemModel> graphItems = new List<DayGraphItemModel>();
        
            // Each series is optional. A missing one is skipped while the others keep their fixed
            // ids; for example, without AirPressure the list holds ids 0, 2, 3, 4 and 5 in that
            // order.
            if (graphObservations.Temperature != null)
            {
                graphItems.Add(ExtractDayGraphItem(graphObservations.Temperature, TextSource.GetText("GraphTitleTemperature"), time, 0));
            }

            if (graphObservations.AirPressure != null)
            {
                graphItems.Add(ExtractDayGraphItem(graphObservations.AirPressure, TextSource.GetText("GraphTitlePressure"), time, 1));
            }

            if (graphObservations.Humidity != null)
            {
                graphItems.Add(ExtractDayGraphItem(graphObservations.Humidity, TextSource.GetText("GraphTitleHumidity"), time, 2));
            }

            if (graphObservations.Wind != null)
            {
                graphItems.Add(ExtractDayGraphItem(graphObservations.Wind, TextSource.GetText("GraphTitleWind"), time, 3));
            }

            if (graphObservations.Precipitation != null)
            {
                graphItems.Add(ExtractDayGraphItem(graphObservations.Precipitation, TextSource.GetText("GraphTitlePrecipitation"), time, 4));
            }

            if (graphObservations.SolarRadiation != null)
            {
                graphItems.Add(ExtractDayGraphItem(graphObservations.SolarRadiation, TextSource.GetText("GraphTitleSolarRadiation"), time, 5));
            }
            // A new collection is assigned rather than the old one changed, so the setter raises a
            // single property change for the whole rebuild.
            DayGraphsItems = new MvxObservableCollection<DayGraphItemModel>(graphItems);
        }
    }
}
