// Stand-in for Mono.Android's runtime layer: Java.Lang / Java.IO base types, Android.Runtime attributes, the
// phone itself (app folder, data folder, crash hook), Android.OS (the main Looper: one UI thread and its
// queue, Handler, Bundle, Build), Android.Provider.Settings, Android.Util.IAttributeSet (read from layout
// XML), Android.Text, Android.Net.Uri and the framework ids of Android.Resource.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// Base of every Android object; here it only has to be disposable.
    /// </summary>
    public class Object : IDisposable
    {
        public Object()
        {
        }

        /// <summary>
        /// The handle and ownership are ignored in this stub, so no Java instance is wrapped. In
        /// Mono.Android, this constructor binds the object to an existing Java reference.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposing does nothing in this stub. In Mono.Android, disposing releases the object's
        /// Java reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Resolved by System.IO against the host process's current directory, which also folds "."
        /// and ".." segments. Java's getAbsolutePath leaves those segments in place.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}

namespace Android
{
    /// <summary>
    /// Ids of the framework's own resources.
    /// </summary>
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateEnabled = 16842910;
            public const int StateChecked = 16842912;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class RegisterAttribute : System.Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Names the app's R class (Resource.designer.cs).
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : System.Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing in this stub. In Xamarin.Android, it runs the UpdateIdValues method of the
        /// app's Resource class, the one named by ResourceDesignerAttribute.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }

    /// <summary>
    /// The phone: the installed app (its assembly and folder), its data folder, and what happens on a crash.
    /// </summary>
    internal static class AndroidDevice
    {
        internal static Assembly AppAssembly;
        internal static string AppDir;
        internal static string DataDir;
        internal static Android.App.Application Application;
        internal static Action<System.Exception> Crash = e => ExceptionDispatchInfo.Throw(e);

        internal static void Boot(Assembly app, string dataDir, Action<System.Exception> crash)
        {
            AppAssembly = app;
            AppDir = Path.GetDirectoryName(app.Location);
            DataDir = Path.GetFullPath(dataDir);
            Crash = crash;
            Directory.CreateDirectory(DataDir);
            Android.OS.Looper.Idle = Android.Views.WindowManager.Layout;
            Android.OS.Looper.PrepareMainLooper();
        }

        /// <summary>
        /// A value made once per install and kept in the data folder.
        /// </summary>
        internal static string InstallValue(string name, Func<string> make)
        {
            lock (typeof(AndroidDevice))
            {
                string file = Path.Combine(DataDir, name);
                if (!File.Exists(file))
                    File.WriteAllText(file, make());
                return File.ReadAllText(file).Trim();
            }
        }

        internal static string RandomHex(int digits) => Convert.ToHexString(RandomNumberGenerator.GetBytes(digits / 2)).ToLowerInvariant();

        internal static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Calls a constructor, letting an exception it throws through as itself.
        /// </summary>
        internal static object Create(ConstructorInfo constructor, params object[] args)
        {
            try
            {
                return constructor.Invoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Throw(e.InnerException);
                throw;
            }
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// The UI thread: runs posted work in order; when the queue runs dry it lays out the windows, then runs
    /// one piece of work that waited for idle (the device's commands).
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        internal static Action Idle;
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly ConcurrentQueue<Action> idle = new ConcurrentQueue<Action>();
        private Thread thread;

        public static Looper MainLooper { get; private set; }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        internal static void PrepareMainLooper()
        {
            MainLooper = new Looper();
            MainLooper.thread = new Thread(MainLooper.Loop) { Name = "main", IsBackground = true };
            MainLooper.thread.Start();
        }

        internal void Post(Action action) => queue.Add(action);

        internal void PostWhenIdle(Action action)
        {
            idle.Enqueue(action);
            queue.Add(() => { });
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(LooperSynchronizationContext.Instance);
            while (true)
            {
                if (!queue.TryTake(out Action action))
                {
                    Run(Idle);
                    if (queue.Count > 0 || !idle.TryDequeue(out action))
                        action = queue.Take();
                }
                Run(action);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (System.Exception e)
            {
                AndroidDevice.Crash(e);
            }
        }
    }

    /// <summary>
    /// Lets `await` in UI code resume on the UI thread.
    /// </summary>
    internal sealed class LooperSynchronizationContext : SynchronizationContext
    {
        internal static readonly LooperSynchronizationContext Instance = new LooperSynchronizationContext();

        public override void Post(SendOrPostCallback d, object state) => Looper.MainLooper.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                d(state);
                return;
            }
            System.Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Looper.MainLooper.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (System.Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Throw(error);
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler(Looper looper)
        {
            this.looper = looper;
        }

        /// <summary>
        /// Always returns true in this stub, since its looper has no way to quit. Android's
        /// Handler.post returns false once the looper is exiting.
        /// </summary>
        public bool Post(Action action)
        {
            looper.Post(action);
            return true;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.GetValueOrDefault(key) as string;

        public void PutBundle(string key, Bundle value) => values[key] = value;

        public Bundle GetBundle(string key) => values.GetValueOrDefault(key) as Bundle;
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// A fixed value in this stub, so the code always sees API level 28. A device reports
            /// its own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            /// <summary>
            /// In this stub, Secure.GetString returns a value only for this name and gives null for
            /// every other setting. Android returns the stored value of any setting that exists.
            /// </summary>
            public const string AndroidId = "android_id";

            /// <summary>
            /// The Android id is 16 hex digits made once per install.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) =>
                name == AndroidId ? AndroidDevice.InstallValue(".android_id", () => AndroidDevice.RandomHex(16)) : null;
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        int AttributeCount { get; }

        string GetAttributeName(int index);

        string GetAttributeValue(int index);

        string GetAttributeValue(string namespaceUri, string name);
    }

    /// <summary>
    /// The attributes of one element of a layout file; "local:" names may use res-auto or res/&lt;package&gt;.
    /// </summary>
    internal sealed class XmlAttributeSet : IAttributeSet
    {
        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
        internal const string AutoNs = "http://schemas.android.com/apk/res-auto";
        private readonly XElement element;
        private readonly List<XAttribute> attributes;

        internal XmlAttributeSet(XElement element)
        {
            this.element = element;
            attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
        }

        public int AttributeCount => attributes.Count;

        public string GetAttributeName(int index)
        {
            XName name = attributes[index].Name;
            string prefix = name.Namespace == XNamespace.None ? null : element.GetPrefixOfNamespace(name.Namespace);
            return prefix == null ? name.LocalName : prefix + ":" + name.LocalName;
        }

        public string GetAttributeValue(int index) => attributes[index].Value;

        public string GetAttributeValue(string namespaceUri, string name) =>
            attributes.FirstOrDefault(a => a.Name.LocalName == name && SameNamespace(a.Name.NamespaceName, namespaceUri))?.Value;

        internal static string Get(IAttributeSet attrs, string name) => attrs?.GetAttributeValue(AndroidNs, name);

        private static bool SameNamespace(string actual, string wanted) =>
            actual == wanted || wanted == AutoNs && actual != AndroidNs && actual.StartsWith("http://schemas.android.com/apk/res/");
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text)
        {
            Text = text;
        }

        public IEnumerable<char> Text { get; }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}
