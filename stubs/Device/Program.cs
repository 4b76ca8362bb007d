// The device: does Android's part and no more. It loads the app's Android head, starts it as Android does
// (the [Application] class, then the MainLauncher activity, on the UI thread) and runs commands from stdin,
// each on the UI thread: print, tap <id-or-text>, back, push <title>|<message>, wait <text> [seconds],
// sleep <ms>, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Canvas = Android.Graphics.Canvas;
using Color = Android.Graphics.Color;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Firebase.Messaging;

namespace PogodaTorun.Device
{
    internal static class Program
    {
        private const string Usage = "usage: PogodaTorun.Device <path/to/PogodaTorun.Droid.dll> [--lang pl|en] [--from-notification] [--data <dir>]";
        private static Assembly app;

        private static int Main(string[] args)
        {
            string appPath = null;
            string lang = Environment.GetEnvironmentVariable("DEVICE_LANG");
            string data = Environment.GetEnvironmentVariable("DEVICE_DATA");
            bool fromNotification = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--lang" when i + 1 < args.Length:
                        lang = args[++i];
                        break;
                    case "--data" when i + 1 < args.Length:
                        data = args[++i];
                        break;
                    case "--from-notification":
                        fromNotification = true;
                        break;
                    default:
                        if (args[i].StartsWith("-") || appPath != null)
                        {
                            Console.Error.WriteLine(Usage);
                            return 2;
                        }
                        appPath = Path.GetFullPath(args[i]);
                        break;
                }
            }
            if (appPath == null || !File.Exists(appPath))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            lang = string.IsNullOrEmpty(lang) ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : lang;
            var culture = new CultureInfo(lang == "pl" ? "pl-PL" : "en-GB");
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;

            string appDir = Path.GetDirectoryName(appPath);
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                string file = Path.Combine(appDir, name.Name + ".dll");
                return File.Exists(file) ? context.LoadFromAssemblyPath(file) : null;
            };
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Crash((Exception)e.ExceptionObject);
            app = Assembly.LoadFrom(appPath);
            data ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pogodatorun-device");
            AndroidDevice.Boot(app, data, Crash);
            OnUi(() => Launch(fromNotification));

            string line;
            while ((line = Console.ReadLine()) != null && Run(line.Trim()))
            {
            }
            OnUi(ActivityStack.FinishAll);
            return 0;
        }

        /// <summary>
        /// Creates the Application and starts the launcher activity; a tapped notification adds "from".
        /// </summary>
        private static void Launch(bool fromNotification)
        {
            Type applicationType = AppTypes().FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute)) && typeof(Application).IsAssignableFrom(t));
            var application = applicationType == null
                ? new Application()
                : (Application)AndroidDevice.Create(applicationType.GetConstructor(new[] { typeof(IntPtr), typeof(JniHandleOwnership) }), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            Type launcher = AppTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(application, launcher) { Action = "android.intent.action.MAIN" };
            // Only a from extra is set, with a fixed value; the launch intent from a real tapped
            // push notification also carries the message's data payload.
            if (fromNotification)
                intent.PutExtra("from", "1071436521903");
            application.StartActivity(intent);
        }

        private static bool Run(string line)
        {
            if (line.Length == 0 || line[0] == '#')
                return true;
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "print":
                    Console.Write(OnUi(Screen));
                    break;
                case "tap":
                    OnUi(() => Tap(rest));
                    break;
                case "back":
                    OnUi(Back);
                    break;
                case "push":
                    Push(rest);
                    break;
                case "wait":
                    Wait(rest);
                    break;
                case "sleep":
                    Thread.Sleep(int.Parse(rest));
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("unknown command: " + command);
                    break;
            }
            return true;
        }

        private static void Tap(string target)
        {
            string word = target.Split(' ')[0];
            var roots = Dialog.Showing.AsEnumerable().Reverse().Select(d => d.Content).Append(ActivityStack.Top?.Decor).Where(r => r != null).ToList();
            View view = Find(roots, v => string.Equals(IdName(v), word, StringComparison.OrdinalIgnoreCase))
                ?? Find(roots, v => (v as ImageView)?.Image?.Name == word || v.Background?.Name == word);
            AlertDialog alert = Dialog.Showing.OfType<AlertDialog>().LastOrDefault(d => d.ButtonText == target);
            if (view == null && alert != null)
            {
                alert.ClickButton();
                return;
            }
            view ??= Find(roots, v => v is TextView text && text.Text == target);
            while (view != null && !view.IsClickable)
                view = view.Parent;
            if (view == null)
                Console.WriteLine("no such view: " + target);
            else
                view.PerformClick();
        }

        /// <summary>
        /// The first visible view that matches, depth first; closed drawer panes are off the screen.
        /// </summary>
        private static View Find(IEnumerable<View> roots, Func<View, bool> match)
        {
            foreach (View view in roots)
            {
                // Only gone views are passed over, so an invisible view can still be found and
                // tapped here, unlike Android, where an invisible view receives no touches.
                if (view.Visibility == ViewStates.Gone)
                    continue;
                if (match(view))
                    return view;
                if (view is ViewGroup group && Find(group.Children.Where(c => !(group is DrawerLayout d && DrawerLayout.IsDrawer(c) && !d.Open)), match) is View found)
                    return found;
            }
            return null;
        }

        private static void Back()
        {
            Dialog dialog = Dialog.Showing.LastOrDefault();
            // A non-cancelable dialog lets the back press through to the activity here; on Android
            // such a dialog keeps the key, and the activity behind it never sees it.
            if (dialog != null && dialog.Cancelable)
                dialog.Dismiss();
            else
                ActivityStack.Top?.OnBackPressed();
        }

        /// <summary>
        /// A push message arriving while the app runs: the app's messaging service gets it on a background thread.
        /// </summary>
        private static void Push(string text)
        {
            string[] parts = text.Split('|', 2);
            string title = parts[0], message = parts.Length > 1 ? parts[1] : "";
            Type serviceType = AppTypes().FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t)
                && t.IsDefined(typeof(ServiceAttribute))
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            if (serviceType == null)
            {
                Console.WriteLine("no messaging service");
                return;
            }
            var service = OnUi(() => (FirebaseMessagingService)Activator.CreateInstance(serviceType));
            var data = new Dictionary<string, string> { ["title"] = title, ["message"] = message };
            Task.Run(() =>
            {
                try
                {
                    service.OnMessageReceived(new RemoteMessage(title, message, data));
                }
                catch (Exception e)
                {
                    Crash(e);
                }
            }).Wait();
        }

        private static void Wait(string text)
        {
            int seconds = 10;
            int space = text.LastIndexOf(' ');
            if (space > 0 && int.TryParse(text.Substring(space + 1), out int given))
            {
                seconds = given;
                text = text.Substring(0, space);
            }
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!OnUi(Screen).Contains(text))
            {
                if (DateTime.UtcNow > deadline)
                {
                    Console.WriteLine("timeout: " + text);
                    return;
                }
                Thread.Sleep(100);
            }
            Console.WriteLine("waited: " + text);
        }

        /// <summary>
        /// The screen: the top activity and its views, then dialogs, the last intent the phone showed, the
        /// playing sound and the notification channels.
        /// </summary>
        private static string Screen()
        {
            var screen = new StringBuilder();
            Activity top = ActivityStack.Top;
            if (top == null)
            {
                screen.AppendLine("(home screen)");
            }
            else
            {
                screen.AppendLine(top.GetType().Name);
                foreach (View view in top.Decor.Children)
                    Print(screen, view, 1);
            }
            foreach (Dialog dialog in Dialog.Showing)
            {
                if (dialog is AlertDialog alert)
                {
                    screen.AppendLine($"dialog: \"{alert.Title}\" \"{alert.Message}\"" + (alert.ButtonText == null ? "" : $" [{alert.ButtonText}]"));
                    continue;
                }
                screen.AppendLine("dialog:");
                if (dialog.Content != null)
                    Print(screen, dialog.Content, 1);
            }
            if (ActivityStack.LastExternal is Intent intent)
            {
                string action = intent.Action?.Substring(intent.Action.LastIndexOf('.') + 1);
                string extras = string.Concat(new[] { Intent.ExtraSubject, Intent.ExtraText }
                    .Select(key => intent.Extras?.GetString(key)).Where(s => s != null).Select(s => $" \"{s}\""));
                screen.AppendLine($"opened: {action}{(intent.Data == null ? "" : " " + intent.Data)}{(intent.MimeType == null ? "" : " " + intent.MimeType)}{extras}");
            }
            lock (MediaPlayer.Players)
                foreach (MediaPlayer player in MediaPlayer.Players.Where(p => p.IsPlaying))
                    screen.AppendLine("audio: playing " + player.Source);
            foreach (NotificationChannel channel in NotificationManager.Shared.Channels)
                screen.AppendLine($"channel: {channel.Id} \"{channel.Name}\" {channel.Importance} {channel.LockscreenVisibility}");
            return screen.ToString();
        }

        private static void Print(StringBuilder screen, View view, int depth)
        {
            if (view.Visibility == ViewStates.Gone)
                return;
            screen.Append(' ', depth * 2).AppendLine(Describe(view));
            if (!(view is ViewGroup group))
                return;
            foreach (View child in group.Children)
            {
                if (group is DrawerLayout drawer && DrawerLayout.IsDrawer(child) && !drawer.Open)
                    screen.Append(' ', depth * 2 + 2).AppendLine("(drawer closed)");
                else
                    Print(screen, child, depth + 1);
            }
        }

        private static string Describe(View view)
        {
            string name = view.GetType().Name;
            var line = new StringBuilder(name.Contains('`') ? name.Substring(0, name.IndexOf('`')) : name);
            if (IdName(view) is string id)
                line.Append(" #").Append(id);
            if (view is TextView text)
            {
                line.Append(" \"").Append(text.Text.Replace("\n", "\\n")).Append('"');
                if (text.TextColors != null)
                    line.Append(" color=").Append(new Color(text.TextColors.DefaultColor).ToString());
            }
            if (view is ImageView image && image.Image != null)
                line.Append(" src=").Append(image.Image.Name);
            if (view.Background != null)
                line.Append(" src=").Append(view.Background.Name);
            if (view is CompoundButton button)
                line.Append(button.Checked ? " [checked]" : " [unchecked]");
            if (view is TabLayout.TabView tab && tab.Tab.IsSelected)
                line.Append(" [selected]");
            if (view.Visibility == ViewStates.Invisible)
                line.Append(" [invisible]");
            bool drawsItself = view.GetType().GetMethod(nameof(View.Draw), new[] { typeof(Canvas) }).DeclaringType != typeof(View);
            if (drawsItself && view.Width > 0 && view.Height > 0)
            {
                var canvas = new Canvas();
                view.Draw(canvas);
                line.Append($" {view.Width}x{view.Height} labels: [{string.Join(", ", canvas.Target.Texts.Select(t => t.Text))}] lines: {canvas.Target.Lines}");
            }
            return line.ToString();
        }

        private static string IdName(View view) => view.Id == -1 ? null : ResourceTable.Name("id", view.Id);

        private static IEnumerable<Type> AppTypes() => AndroidDevice.Types(app);

        private static void OnUi(Action action) => OnUi(() =>
        {
            action();
            return 0;
        });

        /// <summary>
        /// Runs on the UI thread once it is idle (queued work done, views laid out) and waits for the result;
        /// if it throws, the crash ends the device.
        /// </summary>
        private static T OnUi<T>(Func<T> func)
        {
            T result = default;
            using (var done = new ManualResetEventSlim())
            {
                Looper.MainLooper.PostWhenIdle(() =>
                {
                    result = func();
                    done.Set();
                });
                done.Wait();
            }
            return result;
        }

        /// <summary>
        /// As Android kills an app whose UI thread throws.
        /// </summary>
        private static void Crash(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            lock (typeof(Program))
            {
                Console.WriteLine($"crash: {e.GetType().FullName}: {e.Message}");
                Console.Error.WriteLine(e);
                Environment.Exit(1);
            }
        }
    }
}
