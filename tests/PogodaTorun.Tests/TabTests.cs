/*
 * Runs the tab view models against a Station. Current conditions are fetched, cached as
 * current.json in the Phone's folder, reused while fresh and refetched once aged, and failures
 * produce a dialog. Comment text is reformatted, a recent forecast cache replaces the server, and
 * graph items get ids, titles and values. The last test checks how MainViewModel words the age of
 * its data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using PogodaTorun.Core;
using Xunit;

namespace PogodaTorun.Tests
{
    public class TabTests
    {
        /// <summary>
        /// This builds a full twenty-field current-conditions line in which only the first field
        /// varies, and that field becomes the first row's value.
        /// </summary>
        static string Reading(string temperature) => temperature + ",90,1005.2,1018.6,0.0,0.4,0,0,0,0,0,0,0,120,0,0,3.1,225,7.9,240";

        /// <summary>
        /// Shows a tab through the main view's tab switch (leaving it first) and lets it appear.
        /// </summary>
        static T Appear<T>(Phone phone, MainViewModel main, PageTab tab) where T : BaseViewModel
        {
            // The helper first leaves to index 3, or to 0 when the target is Comment, so the
            // second ChangeTab is a real change that presents a new view model. The cast relies on
            // (int)tab matching that view model.
            main.ChangeTab(tab == PageTab.Comment ? 0 : 3);
            main.ChangeTab((int)tab);
            var viewModel = (T)phone.Shown.Last();
            viewModel.ViewAppearing();
            return viewModel;
        }

        /// <summary>
        /// The value is null until something has loaded, so it can be polled.
        /// </summary>
        static string Temperature(CurrentConditionsViewModel tab) => tab.CurrentConditions?.Parameters[0].Value;

        [Fact]
        public void CurrentConditionsAreFetchedSavedShownFromTheCacheWhileFreshAndFetchedWhenStale()
        {
            using var station = new Station();
            station.Write("wynik.txt", Reading("-2.5"));
            var phone = new Phone();
            var main = phone.Start<MainViewModel>();
            var cache = Path.Combine(phone.Folder, "current.json");

            var tab = Appear<CurrentConditionsViewModel>(phone, main, PageTab.CurrentConditions);
            // The test waits for both the shown value and the cache file, because saving may
            // finish after the value is shown.
            Station.Until(() => Temperature(tab) == "-2.5" && File.Exists(cache));
            tab.ViewDisappearing();
            Assert.Contains("\"-2.5\"", File.ReadAllText(cache));

            // The station now reports 7.0, but the cache is still fresh, so the next visit shows
            // -2.5 at once and still has not refetched after half a second.
            station.Write("wynik.txt", Reading("7.0"));
            tab = Appear<CurrentConditionsViewModel>(phone, main, PageTab.CurrentConditions);
            Assert.Equal("-2.5", Temperature(tab));
            Assert.Equal("Dane: stacja meteorologiczna UMK w Toruniu", tab.SourceInfo);
            Thread.Sleep(500);
            tab.ViewDisappearing();
            Assert.Equal("-2.5", Temperature(tab));

            // Aging the cache by three minutes makes it stale for current conditions, so the next
            // visit fetches 7.0 and rewrites the cache.
            Station.Age(cache, 3);
            tab = Appear<CurrentConditionsViewModel>(phone, main, PageTab.CurrentConditions);
            Station.Until(() => Temperature(tab) == "7.0" && File.ReadAllText(cache).Contains("\"7.0\""));
            tab.ViewDisappearing();
            Assert.Empty(phone.Dialogs);
        }

        [Fact]
        public void AFailedRequestShowsTheConnectionProblem()
        {
            using var station = new Station();
            var phone = new Phone();
            var main = phone.Start<MainViewModel>();
            var tab = Appear<CurrentConditionsViewModel>(phone, main, PageTab.CurrentConditions);
            // No wynik.txt was written, so the request fails and Notify records a dialog. Stopping
            // the server makes the second visit fail too, with the same text.
            Station.Until(() => phone.Dialogs.Count > 0, 3);
            tab.ViewDisappearing();
            station.Server.Dispose();
            tab = Appear<CurrentConditionsViewModel>(phone, main, PageTab.CurrentConditions);
            Station.Until(() => phone.Dialogs.Count > 1, 3);
            tab.ViewDisappearing();
            Assert.All(phone.Dialogs, d => Assert.Equal("Błąd: Nie udało się pobrać danych. Sprawdź połączenie z internetem.", d));
        }

        [Fact]
        public void CommentIsCleanedForecastStaysFiveMinutesAndGraphsGetTheirIdsAndTitles()
        {
            using var station = new Station();
            // After reformatting, the middle line gets a blank line on each side and five leading
            // spaces.
            station.Write("wynik-komentarz.txt", "Aktualizacja: 15.12\nDziś pogodnie.\nOrientacyjna prognoza: mróz");
            station.Write("wynik-prognoza-new.txt", "15 XII$Nd$Sun$-4$1$-$Słonecznie$1020$2 m/s$Południowy");
            station.Write("graphsPogodaTorun-result.txt", string.Join("\n", Enumerable.Range(0, 6).Select(i => $"1,{i}|2,{i}")));
            var phone = new Phone();
            var main = phone.Start<MainViewModel>();
            // This forecast cache is three minutes old, and the tab shows its single 'cached' day
            // rather than the station's file, so that age still counts as fresh.
            var cached = new ForecastModel { Days = new MvxObservableCollection<ForecastDayModel> { new ForecastDayModel { Date = "cached" } } };
            File.WriteAllText(Path.Combine(phone.Folder, "forecast.json"),
                JsonConvert.SerializeObject(new OfflineForcastModel { Forecast = cached, RefreshTime = DateTime.Now.AddMinutes(-3) }));

            var comment = Appear<CommentViewModel>(phone, main, PageTab.Comment);
            Station.Until(() => !string.IsNullOrEmpty(comment.Comment));
            comment.ViewDisappearing();
            Assert.Equal("Aktualizacja: 15.12\n\n     Dziś pogodnie.\n\nOrientacyjna prognoza: mróz", comment.Comment);

            var forecast = Appear<ForecastViewModel>(phone, main, PageTab.Forecast);
            Thread.Sleep(500);
            forecast.ViewDisappearing();
            Assert.Equal("cached", forecast.Forecast.Days.Single().Date);

            var graphs = Appear<GraphsViewModel>(phone, main, PageTab.DayGraphs);
            Station.Until(() => graphs.DayGraphsItems != null);
            graphs.ViewDisappearing();
            // Line i's first value is i, so the values 0, 2, 1, 4, 3, 5 show the items reordering
            // the parsed series: pressure comes before humidity and wind before precipitation,
            // matching the titles.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, graphs.DayGraphsItems.Select(g => g.Id));
            Assert.Equal(new[] { "Temperatura powietrza (°C)", "Ciśnienie atmosferyczne (hPa)", "Wilgotność względna (%)",
                "Prędkość wiatru (m/s)", "Opad (mm)", "Promieniowanie słoneczne (W/m²)" }, graphs.DayGraphsItems.Select(g => g.Title));
            Assert.Equal(new[] { 0.0, 2, 1, 4, 3, 5 }, graphs.DayGraphsItems.Select(g => g.Model.Values[0]));
        }

        [Fact]
        public void TheDataAgeIsShownInItsLargestUnit()
        {
            var main = new Phone().Start<MainViewModel>();
            Assert.Equal(("Brak danych do wyświetlenia", ""), (main.RefreshInfo, main.LastUpdateInfo));
            // Select is lazy, so each time is set and read in turn while Assert.Equal enumerates.
            // The cases are 4 minutes giving an empty text, 10 minutes, 100 minutes rounded to 2
            // hours, and 3000 minutes, 50 hours, rounded to 2 days.
            var ages = new[] { 4, 10, 100, 50 * 60 }.Select(minutes =>
            {
                main.DataRefreshTime = DateTime.Now.AddMinutes(-minutes);
                return main.LastUpdateInfo;
            });
            Assert.Equal(new[] { "", "(około 10 min temu)", "(około 2 godz. temu)", "(około 2 dni temu)" }, ages);
        }
    }
}
