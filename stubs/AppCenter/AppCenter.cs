// Stand-in for Microsoft App Center (Microsoft.AppCenter, .Analytics, .Crashes) and AppCenter.Analytics.Metrics:
// nothing is sent anywhere; each call made after Start for a started service appends one line to
// appcenter.log in the app's files folder. Calls before Start are ignored, as the real SDK does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object gate = new object();
        private static Type[] started;

        public static void Start(string appSecret, params Type[] services)
        {
            lock (gate)
            {
                if (started != null)
                    return;
                started = services;
            }
            Log(null, "start " + string.Join(" ", services.Select(s => s.Name)));
        }

        internal static void Log(Type service, string line)
        {
            string folder = Android.App.Application.Context?.FilesDir.Path;
            lock (gate)
            {
                if (started == null || service != null && !started.Contains(service) || folder == null)
                    return;
                File.AppendAllText(Path.Combine(folder, "appcenter.log"), $"{DateTime.Now:yyyy-MM-ddTHH:mm:ss} {line}\n");
            }
        }

        internal static string Properties(IDictionary<string, string> properties) =>
            properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Log(typeof(Analytics), "event " + name + AppCenter.Properties(properties));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Log(typeof(Crashes), $"error {exception.GetType().FullName}: {exception.Message}{AppCenter.Properties(properties)}");
    }
}

namespace AppCenter.Analytics.Metrics
{
    /// <summary>
    /// A timed event is tracked, with its duration, when its scope is disposed.
    /// </summary>
    public static class AnalyticsMetrics
    {
        public static IDisposable TrackTimedEvent(string eventName) => new TimedEvent(eventName);

        private sealed class TimedEvent : IDisposable
        {
            private readonly string name;
            private readonly Stopwatch watch = Stopwatch.StartNew();

            public TimedEvent(string name)
            {
                this.name = name;
            }

            public void Dispose() => Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name,
                new Dictionary<string, string> { ["duration_ms"] = watch.ElapsedMilliseconds.ToString() });
        }
    }
}
