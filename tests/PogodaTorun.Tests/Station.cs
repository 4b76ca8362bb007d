using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using PogodaTorun.StationServer;
using Xunit;

namespace PogodaTorun.Tests
{
    /// <summary>
    /// The station server replacement started in-process on a temp data folder, with the app pointed at it.
    /// </summary>
    public sealed class Station : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("station").FullName;
        public readonly Server Server;

        public Station()
        {
            Server = Server.Start(Folder, 0);
            Environment.SetEnvironmentVariable("POGODA_STATION_URL", Server.BaseUrl);
        }

        public void Write(string file, string text) => File.WriteAllText(Path.Combine(Folder, file), text);

        public void Dispose()
        {
            Server.Dispose();
            Environment.SetEnvironmentVariable("POGODA_STATION_URL", null);
            Directory.Delete(Folder, true);
        }

        public static void Until(Func<bool> condition, double seconds = 5)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
                Thread.Sleep(20);
            Assert.True(condition(), "timed out");
        }

        /// <summary>
        /// Makes a cached *.json copy the given number of minutes old.
        /// </summary>
        public static void Age(string file, int minutes)
        {
            var json = JObject.Parse(File.ReadAllText(file));
            json["RefreshTime"] = DateTime.Now.AddMinutes(-minutes);
            File.WriteAllText(file, json.ToString());
        }
    }
}
