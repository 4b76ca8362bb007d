using System;
using System.Threading.Tasks;
using MvvmCross;
using PogodaTorun.Core;
using Xunit;

namespace PogodaTorun.Tests
{
    public class StartTests
    {
        [Fact]
        public void AppStartOpensTheMainViewAndTheForecastTabForANotificationHint()
        {
            var phone = new Phone();
            var main = phone.Start<MainViewModel>();
            main.ViewCreated();
            Assert.Equal(new[] { "Teraz", "Wykresy", "Prognoza", "Komentarz" }, main.Tabs);
            Assert.Null(main.SelectedTab);

            var fromPush = new Phone().Start<MainViewModel>(new TabNavigationModel(PageTab.Comment));
            Assert.Equal(PageTab.Forecast, fromPush.SelectedTab);
        }

        [Theory]
        [InlineData("pl-PL", "Teraz|Wykresy|Prognoza|Komentarz", "Temperatura", "Niedziela", "Ciśnienie", "15.12.2024 08:05")]
        [InlineData("en-GB", "Now|Graphs|Forecast|Comment", "Temperature", "Sunday", "Pressure", "2024-12-15 08:05")]
        public async Task TextsFollowThePhonesLanguage(string culture, string tabs, string temperature, string sunday, string pressure, string date)
        {
            using var station = new Station();
            station.Write("wynik.txt", "-2.5,90,1005.2,1018.6,0.0,0.4,0,0,0,0,0,0,0,120,0,0,3.1,225,7.9,240");
            station.Write("wynik-prognoza-new.txt", "15 XII$Nd$Sun$-4$1$-$Słonecznie$1020$2 m/s$Południowy");
            var main = new Phone(culture).Start<MainViewModel>();
            main.ViewCreated();
            Assert.Equal(tabs.Split('|'), main.Tabs);
            var repository = Mvx.IoCProvider.Resolve<IWeatherRepository>();
            Assert.Equal(temperature, (await repository.GetCurrentConditionsAsync()).Parameters[0].Description);
            var day = (await repository.GetForecast()).Days[0];
            Assert.Equal((sunday, pressure), (day.Weekday, day.AirPressureLabel));
            main.DataRefreshTime = new DateTime(2024, 12, 15, 8, 5, 0);
            Assert.Equal(date, main.RefreshInfo);
        }
    }
}
