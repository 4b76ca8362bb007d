/*
 * Feeds raw station files through the registered IWeatherRepository and checks the parsed
 * current-conditions rows, forecast days and six graph series. Each test starts a Station and then
 * a Phone, whose constructor alone sets up the container the repository comes from. Input with too
 * few fields or lines makes the repository return null rather than a partial model.
 */
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using PogodaTorun.Core;
using Xunit;

namespace PogodaTorun.Tests
{
    public class ParserTests
    {
        [Fact]
        public async Task CurrentConditionsLeaveOutAMissingWindAndShowNoSunAsZero()
        {
            using var station = new Station();
            new Phone();
            var repository = Mvx.IoCProvider.Resolve<IWeatherRepository>();
            // The input has twenty comma-separated fields, and the '//' field's row is left out,
            // so ten rows remain. Degree values get a compass prefix: 225 gives SW225° and 300
            // gives NW300°. The radiation row reads 0 W/m².
            station.Write("wynik.txt", "-2.5,90,1005.2,1018.6,0.0,0.4,0,0,0,0,0,0,0,-1,0,0,//,225,7.9,300\n");
            var rows = (await repository.GetCurrentConditionsAsync()).Parameters;
            Assert.Equal(new[] { "Temperatura", "Wilgotność", "Ciśnienie", "Ciśnienie zredukowane do poziomu morza",
                "Opad w ostatniej godzinie", "Opad w ostatniej dobie", "Kierunek wiatru", "Maks. wiatr (10 min)",
                "Kierunek maks. wiatru (10 min)", "Promieniowanie słoneczne" }, rows.Select(r => r.Description));
            Assert.Equal(new[] { "-2.5 °C", "SW225°", "7.9 m/s", "NW300°", "0 W/m²" },
                new[] { 0, 6, 7, 8, 9 }.Select(i => rows[i].Value + rows[i].Unit));

            // With only four fields, the repository returns null.
            station.Write("wynik.txt", "-2.5,90,1005.2,1018.6");
            Assert.Null(await repository.GetCurrentConditionsAsync());
        }

        [Fact]
        public async Task ForecastDaysGetMonthsWeekdaysAndLabels()
        {
            using var station = new Station();
            new Phone();
            // Days are '$'-separated with ten fields each, so thirty fields give three days. The
            // Roman month becomes a two-digit month after a space and a dot, as in 15 XII to 15
            // .12, and the weekday abbreviation becomes the full name.
            station.Write("wynik-prognoza-new.txt", "15 XII$Nd$Sun$-$1$-$Słonecznie (rano mgła)$1020&nbsp;$2-4 m/s$Południowo-wschodni"
                + "$3 IX$Pn$Cloud$-3*$2$1.5$Deszcz$1016$3 m/s$Południowy$20 X$Śr$Cloud$0$4$3.5$Deszcz$1008$5 m/s$Zachodni");
            var days = (await Mvx.IoCProvider.Resolve<IWeatherRepository>().GetForecast()).Days;
            Assert.Equal(new[] { "15 .12 Niedziela", "3 .09 Poniedziałek", "20 .10 Środa" }, days.Select(d => d.Date + " " + d.Weekday));
            var day = days[0];
            // The first day shows the mapping: a '-' minimum becomes '--'. The bracketed text is
            // cut from the phenomena and the rest is lower-cased, keeping the trailing space.
            // '&nbsp;' is dropped before ' hPa' is added, and the wind direction is lower-cased
            // after the speed.
            Assert.Equal(new[] { "Sun", "-- / 1°C", "-", "słonecznie ", "1020 hPa", "2-4 m/s, południowo-wschodni" },
                new[] { day.Pictogram, day.TempMinMax, day.Precipitation, day.Phenomena, day.AirPressure, day.Wind });
            // The second day shows the asterisk stripped from -3* and ' mm' appended to a numeric
            // precipitation.
            Assert.Equal(new[] { "-3°C / 2°C", "1.5 mm" }, new[] { days[1].TempMinMax, days[1].Precipitation });
            Assert.Equal(new[] { "Temperatura min / maks", "Opad", "Zjawiska", "Ciśnienie", "Wiatr" }, new[] { day.TempMinMaxLabel,
                day.PrecipitationLabel, day.PhenomenaLabel, day.AirPressureLabel, day.WindLabel });
        }

        [Fact]
        public async Task GraphSeriesComeInTheirLineOrderWithoutBadPairs()
        {
            using var station = new Station();
            new Phone();
            var repository = Mvx.IoCProvider.Resolve<IWeatherRepository>();
            // Each of six lines holds '|'-separated 'x,y' pairs. '3,x' has a non-numeric value and
            // '4' has none, so both are dropped. Line i then yields x values 1 and 2 and y values
            // i and i.5, in series order.
            var lines = Enumerable.Range(0, 6).Select(i => $"1,{i}|2,{i}.5|3,x|4").ToArray();
            station.Write("graphsPogodaTorun-result.txt", string.Join("\n", lines));
            var graphs = await repository.GetDayGraphData();
            var series = new[] { graphs.Temperature, graphs.Humidity, graphs.AirPressure, graphs.Precipitation, graphs.Wind, graphs.SolarRadiation };
            for (int i = 0; i < 6; i++)
            {
                Assert.Equal(new[] { 1.0, 2.0 }, series[i].Item1);
                Assert.Equal(new[] { i, i + 0.5 }, series[i].Item2);
            }

            // Five lines instead of six make GetDayGraphData return null.
            station.Write("graphsPogodaTorun-result.txt", string.Join("\n", lines.Take(5)));
            Assert.Null(await repository.GetDayGraphData());
        }
    }
}
