/*
 * Stands in for the Android platform so the Core app runs inside tests. As an MvxSetup it
 * registers itself as resource loader, notification, analytics and hub service and as view
 * presenter. It also registers a file store and file-backed settings in its own temp folder. The
 * constructor sets the UI culture and runs Initialize, and Start then runs the app start and
 * returns the first shown view model. Shown, Dialogs and Hub record presenter, Notify and hub
 * calls, each under a lock on its own list. Test parallelization is off because the container,
 * culture and station environment variable are process-wide.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Cheesebaron.MvxPlugins.Settings;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.ResourceLoader;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using PogodaTorun.Core;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PogodaTorun.Tests
{
    /// <summary>
    /// Plays the phone's part for the Core: the platform's registrations, a presenter that keeps what it is
    /// shown, the dialogs, analytics and the push hub; texts come from the app's own Assets folder.
    /// </summary>
    public class Phone : MvxSetup, IMvxViewPresenter, INotification, IPogodaTorunAppCenterService, INotificationHub, IMvxResourceLoader
    {
        /// <summary>
        /// The path climbs five levels from the test output folder, then goes into the Android
        /// project's Assets, so GetTextResource reads the same text files the app ships.
        /// </summary>
        public static readonly string Assets = Path.Combine(AppContext.BaseDirectory, "../../../../../PogodaTorun.Droid/Assets");

        /// <summary>
        /// Each Phone gets a new folder for its file store and settings.json, so it starts with
        /// empty settings and no cached files.
        /// </summary>
        public readonly string Folder = TempFolder("phone");
        public readonly List<IMvxViewModel> Shown = new List<IMvxViewModel>();
        public readonly List<string> Dialogs = new List<string>();
        public readonly List<string> Hub = new List<string>();

        /// <summary>
        /// A temp folder that is deleted when the test run ends.
        /// </summary>
        public static string TempFolder(string prefix)
        {
            // Each call creates a new uniquely named folder, and deletion waits for process exit,
            // so every Phone's folder lasts the whole run.
            var folder = Directory.CreateTempSubdirectory(prefix).FullName;
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(folder, true);
            return folder;
        }

        public Phone(string culture = "pl-PL")
        {
            // Setting the default UI culture as well lets threads started later, such as
            // background loads, read the same culture.
            CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(culture);
            // Initialize runs the MvvmCross setup, which uses InitializePlatformServices,
            // CreateViewPresenter and CreateApp below.
            Initialize();
        }

        protected override void InitializePlatformServices()
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxResourceLoader>(this);
            Mvx.IoCProvider.RegisterSingleton<IMvxFileStore>(new MvxIoFileStore(Folder));
            Mvx.IoCProvider.RegisterSingleton<ISettings>(new FileSettings(Path.Combine(Folder, "settings.json")));
            Mvx.IoCProvider.RegisterSingleton<INotification>(this);
            Mvx.IoCProvider.RegisterSingleton<IPogodaTorunAppCenterService>(this);
            Mvx.IoCProvider.RegisterSingleton<INotificationHub>(this);
        }

        protected override IMvxViewPresenter CreateViewPresenter() => this;

        protected override IMvxApplication CreateApp() => new App();

        public T Start<T>(object hint = null) where T : class, IMvxViewModel
        {
            // The app start presents its first view model through Show, so Shown[0] holds it. The
            // cast throws if another type was shown first.
            Mvx.IoCProvider.Resolve<IMvxAppStart>().Start(hint);
            return (T)Shown[0];
        }

        public Task<bool> Show(MvxViewModelRequest request)
        {
            lock (Shown)
                Shown.Add(request.ViewModelInstance);
            return Task.FromResult(true);
        }

        /// <summary>
        /// This returns false when the view model was never shown or was already removed.
        /// </summary>
        public Task<bool> Close(IMvxViewModel viewModel)
        {
            lock (Shown)
                return Task.FromResult(Shown.Remove(viewModel));
        }

        public string GetTextResource(string resourcePath) => File.ReadAllText(Path.Combine(Assets, resourcePath));

        /// <summary>
        /// It answers with button index 0 at once, without waiting for a user.
        /// </summary>
        public Task<int> Confirm(string title, string message, params string[] buttons) => Task.FromResult(0);

        public void Notify(string title, string message)
        {
            lock (Dialogs)
                Dialogs.Add(title + ": " + message);
        }

        public void TrackError(Exception ex)
        {
        }

        public void TrackError(Exception ex, IDictionary<string, string> properties)
        {
        }

        public void TrackEvent(string eventName)
        {
        }

        public void TrackEvent(string eventName, IDictionary<string, string> properties)
        {
        }

        /// <summary>
        /// The measured delegate runs immediately so timed code still executes, while the other
        /// tracking calls do nothing.
        /// </summary>
        public void TrackTimedEvent(string eventName, Delegates.MetricDelegate @delegate) => @delegate();

        /// <summary>
        /// Register and Unregister only record their name, which lets tests assert the exact order
        /// of hub calls.
        /// </summary>
        public Task Register()
        {
            lock (Hub)
                Hub.Add("register");
            return Task.CompletedTask;
        }

        public Task Unregister()
        {
            lock (Hub)
                Hub.Add("unregister");
            return Task.CompletedTask;
        }
    }
}
