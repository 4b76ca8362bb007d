/*
 * Shows one comment text fetched from IWeatherRepository and keeps a JSON copy of it through the
 * MvvmCross file store. Each appearance clears the text, restores the cached comment and its time,
 * then starts the base class loop under the event name "LoadCommentData"; disappearing cancels
 * that loop. Because the cached time is restored first, LoadData skips fetching while that copy is
 * under five minutes old, and each successful fetch rewrites the file.
 */
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PogodaTorun.Core
{
    public class CommentViewModel : BaseViewModel
    {
        /// <summary>
        /// Recreated on each ViewAppearing; ViewDisappearing relies on ViewAppearing having set it.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private IWeatherRepository weatherRepository;

        private MvvmCross.Plugin.File.IMvxFileStore fileStore;

        private string comment;

        #region properties

        /// <summary>
        /// This also sets the loop's pause to 5*60*1010 = 303000 ms.
        /// </summary>
        public override int MinutesForDataOutdate => 5;
        public string Comment
        {
            get => comment;
            set
            {
                if (string.Equals(comment, value, StringComparison.Ordinal)) return;
                comment = value;
                RaisePropertyChanged(() => Comment);
            }
        }

        #endregion properties

        public CommentViewModel(IWeatherRepository weatherRepository)
        {
            this.weatherRepository = weatherRepository;
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            Comment = string.Empty;

            SourceInfo = TextSource.GetText("DataInfoPogoda");

            _tokenSource = new CancellationTokenSource();
            fileStore = Mvx.IoCProvider.Resolve<MvvmCross.Plugin.File.IMvxFileStore>();

            // The cache must set DataRefreshTime before the first LoadData checks
            // RefreshAvailable.
            LoadOfflineData();
            RepeatativeLoads(_tokenSource.Token, "LoadCommentData");
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _tokenSource.Cancel();
        }

        public async override Task LoadData()
        {
            if (!RefreshAvailable)
                return;

            ProgressView.Show();

            try
            {
                var commentData = await weatherRepository.GetComment();
                // A null or empty reply keeps the current comment and timestamp.
                if (!string.IsNullOrEmpty(commentData))
                {
                    Comment = commentData;
                    // Set before saving, because SaveOfflineData reads DataRefreshTime.Value.
                    DataRefreshTime = DateTime.Now;

                    try
                    {
                        SaveOfflineData();
                    }
                    catch
                    {
                        // A failed write is retried once after 5 seconds; a second failure reaches
                        // the outer catch, which shows the connection error.
                        ProgressView.Hide();
                        await Task.Delay(5000);
                        SaveOfflineData();
                    }
                }
            }
            catch (Exception ex)
            {
                Notification.Notify(TextSource.GetText("Error"), TextSource.GetText("ConnectionProblem"));
                AppCenterService.TrackError(ex);
                ProgressView.Hide();
            }

            ProgressView.Hide();
        }

        private void SaveOfflineData()
        {
            OfflineCommentModel data = new OfflineCommentModel() { RefreshTime = DataRefreshTime.Value, Comment = Comment };
            try
            {
                var serializedResult = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                fileStore = Mvx.IoCProvider.Resolve<MvvmCross.Plugin.File.IMvxFileStore>();
                fileStore.WriteFile(Constants.JsonCommentFilename, serializedResult);
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                throw;
            }
        }

        private void LoadOfflineData()
        {
            string text = string.Empty;

            fileStore = Mvx.IoCProvider.Resolve<MvvmCross.Plugin.File.IMvxFileStore>();
            // The boolean result is ignored; only non-empty text is deserialized.
            fileStore.TryReadTextFile(Constants.JsonCommentFilename, out text);
            
            if (text != null && text != string.Empty)
            {
                try
                {
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<OfflineCommentModel>(text);

                    Comment = result.Comment;
                    DataRefreshTime = result.RefreshTime;
                }
                catch(Exception ex)
                {
                    // A corrupt file is logged and reported, leaving Comment empty and
                    // DataRefreshTime as it was.
                    System.Console.WriteLine(ex.Message);
                    AppCenterService.TrackError(ex);
                }
            }
        }
    }
}
