/*
 * Keeps a current weather conditions view filled with data. When the view appears, it first
 * restores the last saved snapshot from a JSON file. It then passes "LoadCurrentConditionsData"
 * and a fresh cancellation token to the inherited RepeatativeLoads, and that token is cancelled
 * when the view disappears. LoadData fetches from the repository, publishes the result through
 * CurrentConditions and writes it back to the same file, so the next appearance starts from the
 * latest accepted fetch. The file store is resolved on each appearance and has to be set before
 * either file method runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin.File;
using Newtonsoft.Json;

namespace PogodaTorun.Core
{
    public class CurrentConditionsViewModel : BaseViewModel
    {
        /// <summary>
        /// A new source is created on every appearance and cancelled on disappearance, so each
        /// visit gets its own token.
        /// </summary>
        CancellationTokenSource _tokenSource;

        CurrentConditionsModel _CurrentConditions;
        public CurrentConditionsModel CurrentConditions
        {
            get => _CurrentConditions;
            set
            {
                if (Equals(_CurrentConditions, value))
                    return;

                _CurrentConditions = value;
                RaisePropertyChanged(() => CurrentConditions);
            }
        }
        IWeatherRepository weatherRepository;
        IMvxFileStore fileStore;

        public CurrentConditionsViewModel(IWeatherRepository weatherRepository)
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
            RepeatativeLoads(_tokenSource.Token, "LoadCurrentConditionsData");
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
                CurrentConditionsModel currentDataStatus = await weatherRepository.GetCurrentConditionsAsync();

                // A response that is null, has null Parameters or an empty Parameters list is
                // ignored, so the view keeps showing the previous or restored data.
                if (currentDataStatus != null && currentDataStatus.Parameters?.Count > 0)
                {
                    CurrentConditions = currentDataStatus;
                    DataRefreshTime = DateTime.Now;
                    try
                    {
                        SaveOfflineData();
                    }
                    catch (Exception offlineSaveError)
                    {
                        // If saving fails, the spinner is hidden and one more save is tried after
                        // five seconds, and the first error is reported only after that retry. If
                        // the second save also throws, it falls to the outer catch and the user
                        // sees the connection error notification.
                        ProgressView.Hide();
                        await Task.Delay(5000);
                        SaveOfflineData();
                        AppCenterService.TrackError(offlineSaveError);
                    }

                }
            }
            catch (Exception ex)
            {
                Notification.Notify(TextSource.GetText("Error"), TextSource.GetText("ConnectionProblem"));
                ProgressView.Hide();
                AppCenterService.TrackError(ex);
            }
            // Reached after success and after either catch, so the spinner is hidden on every path
            // except the early return.
            ProgressView.Hide();
        }

        void SaveOfflineData()
        {
            OfflineCurrentConditionsModel offlineData = new OfflineCurrentConditionsModel()
            {
                RefreshTime = DateTime.Now,
                CurrentConditions = CurrentConditions
            };
            // The refresh time is stamped again here, so both the stored time and DataRefreshTime
            // mark the moment of saving rather than the moment of fetching.
            DataRefreshTime = DateTime.Now;
            try
            {
                string jsonToSave = JsonConvert.SerializeObject(offlineData);
                fileStore.WriteFile(Constants.JsonCurrentConditionsFilename, jsonToSave);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                AppCenterService.TrackError(ex);
                // Rethrowing is what lets LoadData run its delayed second attempt.
                throw;
            }
        }

        void LoadOfflineData()
        {
            string fileContent = string.Empty;
            fileStore.TryReadTextFile(Constants.JsonCurrentConditionsFilename, out fileContent);
            // A missing file leaves fileContent null or empty, and then nothing is restored. Bad
            // JSON is logged and the current values stay as they were.
            if (fileContent != null && fileContent != string.Empty)
            {
                try
                {
                    OfflineCurrentConditionsModel data = JsonConvert.DeserializeObject<OfflineCurrentConditionsModel>(fileContent);
                    CurrentConditions = data.CurrentConditions;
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
