// Replacement for MvvmCross's Android platform set-up (MvvmCross.Platforms.Android.Core.MvxAndroidSetup) and
// the platform services it registers: main-thread dispatch, the app's files and assets, settings, the
// current top activity, and the WebBrowser and Share plugins, which hand an Intent to the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Cheesebaron.MvxPlugins.Settings;
using MvvmCross.Base;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Core;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.ResourceLoader;
using MvvmCross.Plugin.Share;
using MvvmCross.Plugin.WebBrowser;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup : MvxSetup
    {
        /// <summary>
        /// The framework, then the app, then its bindings: the target bindings the app adds and the value
        /// converters found by name in ValueConverterAssemblies.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            var registry = new MvxTargetBindingFactoryRegistry();
            Mvx.IoCProvider.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);
            FillTargetFactories(registry);
            foreach (var type in ValueConverterAssemblies.Distinct().SelectMany(a => a.GetTypes())
                .Where(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                MvxValueConverterRegistry.Register(type);
        }

        protected override void InitializePlatformServices()
        {
            var filesDir = Application.Context.FilesDir.AbsolutePath;
            Mvx.IoCProvider.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(new MvxAndroidMainThreadDispatcher());
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxApplicationCallbacksCurrentTopActivity());
            Mvx.IoCProvider.RegisterSingleton<IMvxFileStore>(new MvxIoFileStore(filesDir));
            // Settings are kept in a settings.json file in the app's files folder here, while the
            // Settings plugin on Android keeps them in SharedPreferences.
            Mvx.IoCProvider.RegisterSingleton<ISettings>(new FileSettings(Path.Combine(filesDir, "settings.json")));
            Mvx.IoCProvider.RegisterSingleton<IMvxResourceLoader>(new MvxAndroidResourceLoader());
            Mvx.IoCProvider.RegisterSingleton<IMvxWebBrowserTask>(new MvxAndroidTask());
            Mvx.IoCProvider.RegisterSingleton<IMvxShareTask>(new MvxAndroidTask());
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            return new MvxAndroidViewPresenter(AndroidViewAssemblies);
        }

        protected IEnumerable<Assembly> AndroidViewAssemblies => new[] { GetType().Assembly };

        protected virtual IEnumerable<Assembly> ValueConverterAssemblies =>
            AndroidViewAssemblies.Append(Mvx.IoCProvider.Resolve<IMvxApplication>().GetType().Assembly);

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }
    }

    internal class MvxAndroidResourceLoader : IMvxResourceLoader
    {
        public string GetTextResource(string resourcePath)
        {
            using (var reader = new StreamReader(Application.Context.Assets.Open(resourcePath)))
                return reader.ReadToEnd();
        }
    }
}

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>
    /// Follows the activities through the application's lifecycle callbacks.
    /// </summary>
    internal class MvxApplicationCallbacksCurrentTopActivity : Java.Lang.Object, IMvxAndroidCurrentTopActivity, Application.IActivityLifecycleCallbacks
    {
        public MvxApplicationCallbacksCurrentTopActivity()
        {
            ((Application)Application.Context).RegisterActivityLifecycleCallbacks(this);
        }

        public Activity Activity { get; private set; }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => Activity = activity;
        public void OnActivityStarted(Activity activity) => Activity = activity;
        public void OnActivityResumed(Activity activity) => Activity = activity;
        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
            if (Activity == activity)
                Activity = null;
        }
    }

    internal class MvxAndroidMainThreadDispatcher : IMvxMainThreadAsyncDispatcher
    {
        /// <summary>
        /// maskExceptions is ignored and the action is not wrapped. An exception thrown on the main
        /// thread reaches the caller. One thrown from a posted action surfaces on the UI thread,
        /// and the returned task never completes. MvvmCross catches and logs it when maskExceptions
        /// is true.
        /// </summary>
        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
                return Task.CompletedTask;
            }
            var done = new TaskCompletionSource<bool>();
            Application.SynchronizationContext.Post(_ =>
            {
                action();
                done.SetResult(true);
            }, null);
            return done.Task;
        }
    }

    /// <summary>
    /// The WebBrowser and Share plugins: each hands an Intent to the system from the top activity.
    /// </summary>
    internal class MvxAndroidTask : IMvxWebBrowserTask, IMvxShareTask
    {
        public void ShowWebPage(string url)
        {
            Start(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url)));
        }

        public void ShareLink(string title, string message, string link)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraSubject, title);
            intent.PutExtra(Intent.ExtraText, message + " " + link);
            Start(Intent.CreateChooser(intent, title));
        }

        private static void Start(Intent intent)
        {
            Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity.StartActivity(intent);
        }
    }
}

namespace MvvmCross.Plugin.WebBrowser
{
    public interface IMvxWebBrowserTask
    {
        void ShowWebPage(string url);
    }
}

namespace MvvmCross.Plugin.Share
{
    public interface IMvxShareTask
    {
        void ShareLink(string title, string message, string link);
    }
}
