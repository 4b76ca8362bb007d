/*
 * Keeps a weather forecast view filled with data, in the same cycle as the other weather view
 * models. The saved JSON snapshot is restored as the view appears, and periodic loads run under a
 * token tied to the view's visibility. Each accepted fetch replaces Forecast and is written back
 * to disk. SaveOfflineData reads DataRefreshTime, so LoadData must set that value before saving.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin.File;
using Newtonsoft.Json;

namespace PogodaTorun.Core
{
    public class ForecastViewModel : BaseViewModel
    {
        CancellationTokenSource _tokenSource;

        ForecastModel _Forecast;
        public ForecastModel Forecast
        {
            get => _Forecast;
            set
            {
                if (Equals(_Forecast, value))
                    return;

                _Forecast = value;
                RaisePropertyChanged(() => Forecast);
            }
        }

        /// <summary>
        /// Of the view models here, only this one overrides this value; it reports 5, while the
        /// others keep the inherited one.
        /// </summary>
        public override int MinutesForDataOutdate => 5;

        IWeatherRepository weatherRepository;
        IMvxFileStore fileStore;

        public ForecastViewModel(IWeatherRepository weatherRepository)
        {
            this.weatherRepository = weatherRepository;
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            SourceInfo = TextSource.GetText("DataInfoPogoda");
            // The file store must be resolved before LoadOfflineData, because both file methods
            // read it.
            _tokenSource = new CancellationTokenSource();
            fileStore = Mvx.IoCProvider.Resolve<IMvxFileStore>();
            LoadOfflineData();
            RepeatativeLoads(_tokenSource.Token, "LoadForecastData");
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _tokenSource.Cancel();
        }

        public override async Task LoadData()
        {
            // When the inherited RefreshAvailable check is false, the method returns before
            // showing the spinner, so no Hide is needed.
            if (!RefreshAvailable) return;

            ProgressView.Show();
            try
            {
                ForecastModel forecast = await weatherRepository.GetForecast();

                // Only a forecast with at least one entry in Days is accepted. A null Days list
                // makes the lifted comparison false.
                if (forecast != null && forecast.Days?.Count > 0)
                {
                    Forecast = forecast;
                    // This is set before SaveOfflineData because that method takes
                    // DataRefreshTime.Value, which throws while the nullable is unset.
                    DataRefreshTime = DateTime.Now;
                    try
                    {
                        SaveOfflineData();
                    }
                    catch
                    {
                        // The retry waits five seconds with the spinner hidden. Unlike a
                        // first-attempt failure, an exception here reaches the outer catch and
                        // shows the connection error.
                        ProgressView.Hide();
                        await Task.Delay(5000);
                        SaveOfflineData();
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
        void SaveOfflineData()
        {
            // The stored time is the fetch moment set in LoadData, not the moment of writing.
            OfflineForcastModel offlineData = new OfflineForcastModel()
            {
                RefreshTime = DataRefreshTime.Value,
                Forecast = Forecast
            };
            try
            {
                string jsonToSave = JsonConvert.SerializeObject(offlineData);
                fileStore.WriteFile(Constants.JsonForecastFilename, jsonToSave);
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
            fileStore.TryReadTextFile(Constants.JsonForecastFilename, out fileContent);
            if (fileContent != null && fileContent != string.Empty)
            {
                try
                {
                    // Both Forecast and DataRefreshTime come from the file, so the refresh time
                    // reflects when the cached forecast was fetched.
                    OfflineForcastModel data = JsonConvert.DeserializeObject<OfflineForcastModel>(fileContent);
                    Forecast = data.Forecast;
                    DataRefreshTime = data.RefreshTime;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    AppCenterService.TrackError(ex);
                }
            }
        }
    }
}
