/*
 * Covers the app's user actions end to end. Each test copies the station's sample data through
 * Device.Station, runs the device program with a script of screen commands (wait, tap, print,
 * sleep, back, push) and checks the text it printed. Every print of the main screen contains a
 * MainActivity line, so tests that print more than once split the output on it and read the pieces
 * from index 1. Runs on one Device share its data folder, which lets a later run see what an
 * earlier one cached or registered. The using declaration disposes the station when the test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PogodaTorun.Tests
{
    /// <summary>
    /// One test for each thing a user does, run as a user would: the device program starts the app's Android
    /// head against the station server replacement and taps through its screen.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void LaunchCreatesThePushChannelAndOpensTheMainScreenOnCurrentConditions()
        {
            using var station = Device.Station();
            // print runs only after both texts have appeared, so the dump holds both the readings
            // and the info bar.
            var screen = new Device().Run("wait Temperatura\nwait Stacja Meteorologiczna\nprint");
            Assert.Contains("channel: PogodaWToruniuChannel \"Ostrzeżenia pogodowe\"", screen);
            Assert.Contains("MainActivity", screen);
            foreach (var caption in new[] { "\"Teraz\"", "\"Wykresy\"", "\"Prognoza\"", "\"Komentarz\"", "(drawer closed)" })
                Assert.Contains(caption, screen);
            Assert.Contains("#tvMatchingWarning \"   *** Stacja Meteorologiczna UMK", screen);
        }

        [Fact]
        public void CurrentConditionsShowTheReadingThenTheStaleCacheWithAConnectionError()
        {
            using var station = Device.Station();
            var device = new Device();
            // The reading is cached just after it is shown: the device waits a while before it quits.
            var screen = device.Run("wait Temperatura\nsleep 1000\nprint");
            // The expected text includes the dump's line breaks and indentation, so the wind
            // direction caption must be followed directly by its two values.
            Assert.Contains("\"Kierunek wiatru\"\n              TextView \"SW\"\n              TextView \"225°\"", screen);
            // With the server stopped the next run cannot fetch. Station.Age ages the cache the
            // first run left in device.Data, so the screen falls back to it.
            station.Server.Dispose();
            Station.Age(Path.Combine(device.Data, "current.json"), 90);
            screen = device.Run("wait Nie udało się pobrać danych\nprint");
            // These values come from the cache, shown together with its age and the connection
            // error dialog.
            Assert.Contains("\"-2.5\"", screen);
            Assert.Contains("\"(około 2 godz. temu)\"", screen);
            Assert.Contains("dialog: \"Pogoda w Toruniu\" \"Nie udało się pobrać danych", screen);
        }

        [Fact]
        public void DayGraphsAreDrawnWithTheirAxesValuesAndHours()
        {
            using var station = Device.Station();
            // The sample's 24 hourly readings a series, moved into the last 23 hours: GraphView draws
            // only the readings of its 25-hour window.
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Each line is one series of readings "time,value" separated by '|'. Reading i gets
            // the time now − (23 − i)·3600 and keeps the rest from its comma, so reading 0 is 23
            // hours old and reading 23 is now.
            station.Write("graphsPogodaTorun-result.txt", string.Join("\n", File.ReadAllLines(Path.Combine(station.Folder, "graphsPogodaTorun-result.txt"))
                .Select(series => string.Join("|", series.Split('|').Select((reading, i) => (now - (23 - i) * 3600) + reading.Substring(reading.IndexOf(',')))))));
            // The time is taken before and after the run, so the hour check below still passes
            // when the run crosses the full hour.
            var before = DateTime.Now;
            var screen = new Device().Run("wait Temperatura\ntap Wykresy\nwait Promieniowanie\nprint");
            // Group 1 is the list of axis labels and group 2 the number of lines drawn.
            var graphs = Regex.Matches(screen, @"GraphView #GraphView 1080x600 labels: \[(.*)\] lines: (\d+)");
            Assert.Equal(6, graphs.Count);
            Assert.Contains("\"Ciśnienie atmosferyczne (hPa)\"", screen);
            Assert.Contains("labels: [-4, -3, -2, -1, 0, 1, ", screen);
            // Hour labels every 2 hours from the hour the graphs were loaded in.
            Assert.Contains(new[] { before, DateTime.Now }, time => graphs[0].Groups[1].Value.EndsWith(
                string.Join(", ", Enumerable.Range(0, 13).Select(i => ((time.Hour + 2 * i) % 24).ToString("00"))) + ", (h)"));
            // The axes take 6 lines more than the labels (arrows, axes, a gridline per value and per
            // two hours); the readings line takes one more a reading.
            foreach (Match graph in graphs)
                Assert.Equal(graph.Groups[1].Value.Split(", ").Length + 6 + 24, int.Parse(graph.Groups[2].Value));
        }

        [Fact]
        public void ForecastShowsARowADayWithItsPictogram()
        {
            using var station = Device.Station();
            var screen = new Device().Run("wait Temperatura\ntap Prognoza\nwait Zjawiska\nprint");
            // The line breaks and indentation in the expected text tie the date, the day name and
            // the pictogram into one row.
            Assert.Contains("TextView \"15 .12\"\n                TextView \"Niedziela\"\n                ImageView src=piktogram_sun", screen);
            Assert.Contains("src=piktogram_cloudrain", screen);
            Assert.Contains("\"Temperatura min / maks\"\n                TextView \"-4°C / 1°C\"", screen);
        }

        [Fact]
        public void CommentTabShowsTheForecastersComment()
        {
            using var station = Device.Station();
            var screen = new Device().Run("wait Temperatura\ntap Komentarz\nwait Polska znajduje\nprint");
            // The \\n here is a backslash followed by n, which is how the dump prints line breaks
            // inside a text.
            Assert.Contains("\"Aktualizacja: 15.12.2024, godz. 08:00\\n\\n     Polska znajduje się", screen);
            Assert.Contains("\"Źródło: serwis Pogoda w Toruniu\"", screen);
        }

        [Fact]
        public void TabBarMarksTheSelectedTabAndTheInfoBarFollowsIt()
        {
            using var station = Device.Station();
            var screen = new Device().Run("wait Temperatura\ntap Prognoza\nwait Zjawiska\nwait Ostrzeżenie meteorologiczne\nprint");
            // The selected tab shows its caption in #F8DC04 after the blue pictogram; the other
            // tabs use #135FA5 after white ones.
            Assert.Contains("src=piktogram_warning_blue\n          TextView \"Prognoza\" color=#F8DC04", screen);
            Assert.Contains("src=piktogram_summary_white\n          TextView \"Teraz\" color=#135FA5", screen);
            // After the tab change, the info bar shows the warning line instead of the station
            // line seen on the first tab.
            Assert.Contains("#tvMatchingWarning \"   *** Ostrzeżenie meteorologiczne", screen);
        }

        [Fact]
        public void MenuOpensAndRunsItsActions()
        {
            using var station = Device.Station();
            var screen = new Device().Run("wait Temperatura\ntap ic_menu\nprint\ntap O aplikacji\nprint\ntap Ok\n"
                + "tap ic_menu\ntap Serwis Pogoda w Toruniu\nprint\ntap ic_menu\ntap Poleć aplikację\nprint\ntap ic_menu\ntap Oceń aplikację\nprint");
            // Piece 0 is the text before the first print. Pieces 1 to 5 are the five prints: the
            // open menu, the about dialog, then the website, recommend and rate actions.
            var screens = screen.Split("MainActivity\n");
            Assert.Contains("\"Twórca aplikacji\"", screens[1]);
            Assert.Contains("dialog: \"Pogoda w Toruniu\" \"Pogoda w Toruniu dla Androida, wersja 1.0.\" [Ok]", screens[2]);
            Assert.Contains("(drawer closed)", screens[2]);
            Assert.Contains("opened: VIEW https://weather-portal.example", screens[3]);
            Assert.Contains("opened: SEND text/plain \"Poleć aplikację\"", screens[4]);
            Assert.Contains("opened: VIEW market://details?id=pl.dalsavio.pogodatorun", screens[5]);
        }

        [Fact]
        public void NotificationsSwitchRegistersUnregistersAndFlipsBackOffline()
        {
            using var station = Device.Station();
            var registrations = Path.Combine(station.Folder, "registrations.json");
            var device = new Device();
            // The sleep lets the registration POST reach the server before quit, so
            // registrations.json then holds the device's token.
            device.Run("wait Temperatura\nsleep 1500");
            Assert.Contains("\"Token\"", File.ReadAllText(registrations));
            // The same Device means the same data folder. Turning the switch off unregisters the
            // device, which leaves an empty object in the file.
            var screen = device.Run("wait Temperatura\ntap ic_menu\ntap SoundSwitch\nsleep 1500\nprint");
            Assert.Contains("SwitchCompat #SoundSwitch \"\" [unchecked]", screen);
            Assert.Equal("{}", File.ReadAllText(registrations).Replace(" ", ""));
            // Offline, turning the switch on cannot register, so it must flip back to unchecked.
            // The absent "no such view" text shows that both taps found their views.
            screen = device.Run("tap ic_menu\ntap SoundSwitch\nprint", "offline");
            Assert.DoesNotContain("no such view", screen);
            Assert.Contains("SwitchCompat #SoundSwitch \"\" [unchecked]", screen);
        }

        [Fact]
        public void APushWhileRunningShowsADialogAndALaunchFromANotificationOpensTheForecast()
        {
            using var station = Device.Station();
            // push takes title|body. The first push arrives while the app is open and shows a
            // dialog; the second comes after back has left the app, and its print shows only the
            // home screen followed by channel lines, with no dialog.
            var screen = new Device().Run("wait Temperatura\npush Ostrzeżenie|Silny wiatr do 70 km/h\nwait Silny wiatr\nprint\ntap Ok\nback\npush Ostrzeżenie|Burza\nprint");
            Assert.Contains("dialog: \"Pogoda w Toruniu\" \"Silny wiatr do 70 km/h\" [Ok]", screen);
            Assert.Matches(@"\(home screen\)\n(channel:.*\n)*$", screen);
            // --from-notification launches the app as if from a notification; the forecast content
            // appears without any tap.
            screen = new Device().Run("wait Zjawiska\nprint", "--from-notification");
            Assert.Contains("src=piktogram_warning_blue", screen);
            Assert.Contains("\"15 .12\"", screen);
        }

        [Fact]
        public void SoundButtonPlaysTheCommentAndStopsIt()
        {
            using var station = Device.Station();
            // After splitting, piece 1 is the screen while playing and piece 2 the screen after
            // the second tap stopped playback. The third tap starts playback again before back
            // leaves the app.
            var screen = new Device().Run("wait Temperatura\ntap soundButton\nwait audio: playing\nprint\ntap soundButton\nprint\ntap soundButton\nwait piktogram_mute\nback\nprint");
            var screens = screen.Split("MainActivity\n");
            Assert.Contains("#soundButton \"\" src=piktogram_mute", screens[1]);
            // The comment's audio is fetched from mp3/komentarz.mp3 on the station server.
            Assert.Contains("audio: playing " + station.Server.BaseUrl + "/mp3/komentarz.mp3", screens[1]);
            Assert.Contains("#soundButton \"\" src=piktogram_play", screens[2]);
            Assert.DoesNotContain("audio:", screens[2]);
            // The output ends at the home screen with only channel lines after it, so no audio
            // line follows leaving the app.
            Assert.Matches(@"\(home screen\)\n(channel:.*\n)*$", screen);
        }

        [Fact]
        public void TextsAreEnglishOnANonPolishPhone()
        {
            using var station = Device.Station();
            // This extra --lang en comes after the fixed --lang pl that Run always passes.
            var screen = new Device().Run("wait Temperature\nprint", "--lang", "en");
            foreach (var text in new[] { "\"Now\"", "\"Graphs\"", "\"Forecast\"", "\"Comment\"", "\"Humidity\"" })
                Assert.Contains(text, screen);
        }

        [Fact]
        public void ProgressShowsWhileATabLoadsAndBackClosesTheApp()
        {
            // The listener is started but never accepts a connection, so requests to it get no
            // reply and the tab keeps loading. Port 0 lets the system choose a free port.
            using var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            // The device program inherits this variable from the test process; no Device.Station
            // runs in this test.
            System.Environment.SetEnvironmentVariable("POGODA_STATION_URL", "http://" + silent.LocalEndpoint);
            try
            {
                var screen = new Device().Run("wait ProgressBar\nprint\nback\nprint");
                var screens = screen.Split("MainActivity\n");
                Assert.Contains("ProgressBar", screens[1]);
                // back on the main screen leaves the app for the home screen.
                Assert.Contains("(home screen)", screen);
            }
            finally
            {
                // The variable is cleared in finally because it applies to the whole process, and
                // later tests start their programs from that same process.
                System.Environment.SetEnvironmentVariable("POGODA_STATION_URL", null);
            }
        }
    }
}
