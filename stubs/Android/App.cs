// Stand-in for Mono.Android's Android.App: the Application, activities and the activity manager that moves
// them through their lifecycle as Android does, services, dialogs (windows above the top activity),
// notification channels, and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Application : Context
    {
        internal static readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
            AndroidDevice.Application = this;
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : this()
        {
        }

        public static Context Context => AndroidDevice.Application;

        public static SynchronizationContext SynchronizationContext => LooperSynchronizationContext.Instance;

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityStarted(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityStopped(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityDestroyed(Activity activity);
        }
    }

    public class Service : Context
    {
    }

    /// <summary>
    /// A screen. Its window is a FrameLayout (the decor) that holds the content view; states go
    /// 0 (new or destroyed), 1 created/stopped, 2 started/paused, 3 resumed.
    /// </summary>
    public class Activity : Context
    {
        internal readonly FrameLayout Decor;
        internal int State;
        private LayoutInflater layoutInflater;

        public Activity()
        {
            Decor = new FrameLayout(this);
            Window = new Window();
        }

        public Intent Intent { get; set; }

        public Application Application => AndroidDevice.Application;

        public bool IsFinishing { get; internal set; }

        /// <summary>
        /// Setting this only stores the value here. On Android it also turns the screen and may
        /// recreate the activity.
        /// </summary>
        public ScreenOrientation RequestedOrientation { get; set; }

        public Window Window { get; }

        public LayoutInflater LayoutInflater => layoutInflater ??= new LayoutInflater(this);

        /// <summary>
        /// Lifecycle callbacks reach the Application only through these base methods. A subclass
        /// that skips the base call goes unnoticed here, whereas Android throws
        /// SuperNotCalledException.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) => Notify(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart() => Notify(c => c.OnActivityStarted(this));

        protected virtual void OnResume() => Notify(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => Notify(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => Notify(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => Notify(c => c.OnActivityDestroyed(this));

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Looper.MainLooper.Post(() => ActivityStack.Finish(this));
        }

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, Decor, false));

        public virtual void SetContentView(View view)
        {
            Decor.RemoveAllViews();
            Decor.AddView(view);
        }

        public View FindViewById(int id) => Decor.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        internal void DeliverNewIntent(Intent intent)
        {
            Intent = intent;
            OnNewIntent(intent);
        }

        /// <summary>
        /// Steps through the lifecycle to the target state; fragments follow the activity up and go down first.
        /// </summary>
        internal void MoveTo(int target)
        {
            while (State < target)
            {
                switch (State)
                {
                    case 0:
                        Decor.DispatchAttached(true);
                        OnCreate(null);
                        break;
                    case 1:
                        OnStart();
                        break;
                    case 2:
                        OnResume();
                        break;
                }
                DispatchFragments(++State);
            }
            while (State > target)
            {
                DispatchFragments(State - 1);
                switch (State)
                {
                    case 3:
                        OnPause();
                        break;
                    case 2:
                        if (!IsFinishing)
                            Notify(c => c.OnActivitySaveInstanceState(this, new Bundle()));
                        OnStop();
                        break;
                    case 1:
                        OnDestroy();
                        Decor.DispatchAttached(false);
                        foreach (Dialog dialog in Dialog.Showing.Where(d => d.Owner == this).ToList())
                            dialog.Dismiss();
                        break;
                }
                State--;
            }
        }

        internal virtual void DispatchFragments(int state)
        {
        }

        private void Notify(Action<Application.IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in Application.Callbacks.ToList())
                call(callback);
        }
    }

    /// <summary>
    /// The activity manager: the back stack of activities and the last intent shown by the phone itself.
    /// </summary>
    internal static class ActivityStack
    {
        internal static readonly List<Activity> Activities = new List<Activity>();
        internal static Intent LastExternal;

        internal static Activity Top => Activities.LastOrDefault();

        internal static void Start(Intent intent) => Looper.MainLooper.Post(() =>
        {
            // An intent without one of the app's activity types is only recorded here, for the
            // phone to show, and is never resolved through intent filters. Android resolves it, or
            // throws ActivityNotFoundException when nothing matches.
            if (intent.Component == null || !typeof(Activity).IsAssignableFrom(intent.Component))
            {
                LastExternal = intent.ChooserTarget ?? intent;
                return;
            }
            Activity previous = Top;
            // With ClearTop, the existing instance always stays here and gets the new intent.
            // Android finishes and recreates it unless SingleTop is also set or its launch mode is
            // singleTop.
            Activity target = intent.Flags.HasFlag(ActivityFlags.ClearTop)
                ? Activities.LastOrDefault(a => a.GetType() == intent.Component && !a.IsFinishing)
                : null;
            if (target == null && intent.Flags.HasFlag(ActivityFlags.SingleTop) && previous?.GetType() == intent.Component)
                target = previous;
            previous?.MoveTo(2);
            if (target != null)
            {
                while (Top != target)
                {
                    Activity above = Top;
                    above.IsFinishing = true;
                    Activities.Remove(above);
                    if (above != previous)
                        above.MoveTo(0);
                }
                target.DeliverNewIntent(intent);
            }
            else
            {
                target = (Activity)AndroidDevice.Create(intent.Component.GetConstructor(Type.EmptyTypes));
                target.Intent = intent;
                Activities.Add(target);
            }
            target.MoveTo(3);
            if (previous != null && previous != target)
            {
                if (previous.IsFinishing || previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    previous.IsFinishing = true;
                    Activities.Remove(previous);
                    previous.MoveTo(0);
                }
                else
                {
                    previous.MoveTo(1);
                }
            }
        });

        internal static void Finish(Activity activity)
        {
            if (!Activities.Contains(activity))
                return;
            bool wasTop = activity == Top;
            activity.MoveTo(Math.Min(activity.State, 2));
            Activities.Remove(activity);
            if (wasTop)
                Top?.MoveTo(3);
            activity.MoveTo(0);
        }

        internal static void FinishAll()
        {
            foreach (Dialog dialog in Dialog.Showing.ToList())
                dialog.Dismiss();
            while (Top is Activity top)
            {
                top.IsFinishing = true;
                Activities.Remove(top);
                top.MoveTo(0);
            }
        }
    }

    /// <summary>
    /// A window above the top activity while shown.
    /// </summary>
    public class Dialog : Java.Lang.Object
    {
        internal static readonly List<Dialog> Showing = new List<Dialog>();
        internal readonly Context Owner;
        internal View Content;
        internal bool Cancelable = true;

        public Dialog(Context context) : this(context, 0)
        {
        }

        /// <summary>
        /// themeResId is ignored here, whereas Android builds the dialog with that theme.
        /// </summary>
        public Dialog(Context context, int themeResId)
        {
            Owner = context;
            Window = new Window();
        }

        public Window Window { get; }

        public bool IsShowing => Showing.Contains(this);

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetContentView(int layoutResID)
        {
            Content?.DispatchAttached(false);
            Content = new LayoutInflater(Owner).Inflate(layoutResID, null);
            if (IsShowing)
                Content.DispatchAttached(true);
        }

        public void Show()
        {
            if (IsShowing)
                return;
            Showing.Add(this);
            Content?.DispatchAttached(true);
        }

        public void Dismiss()
        {
            if (Showing.Remove(this))
                Content?.DispatchAttached(false);
        }
    }

    public class AlertDialog : Dialog
    {
        internal string Title;
        internal string Message;
        internal string ButtonText;
        private EventHandler<DialogClickEventArgs> buttonHandler;

        internal AlertDialog(Context context) : base(context)
        {
        }

        /// <summary>
        /// A tap on the button runs its handler, then closes the dialog.
        /// </summary>
        internal void ClickButton()
        {
            buttonHandler?.Invoke(this, new DialogClickEventArgs(-2));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                dialog.SetCancelable(cancelable);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.ButtonText = text;
                dialog.buttonHandler = handler;
                return this;
            }

            /// <summary>
            /// Each call hands back the same dialog here, whereas Android's builder makes a new
            /// dialog on every Create.
            /// </summary>
            public AlertDialog Create() => dialog;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1
    }

    public class NotificationChannel : Java.Lang.Object
    {
        internal readonly string Id;
        internal readonly string Name;
        internal readonly NotificationImportance Importance;

        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Shared = new NotificationManager();
        internal readonly List<NotificationChannel> Channels = new List<NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A channel whose id is already known is replaced whole here. Android keeps the
            // existing channel and updates only its name, its description and, when lowered, its
            // importance.
            Channels.RemoveAll(c => c.Id == channel.Id);
            Channels.Add(channel);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool NoHistory { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }
}
