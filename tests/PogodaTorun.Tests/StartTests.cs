/*
 * Checks app start: a plain start shows MainViewModel with four tab titles and no selected tab,
 * and a start with a TabNavigationModel hint selects a tab.
 */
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

            // A second Phone initializes the container again before starting with the hint.
            var fromPush = new Phone().Start<MainViewModel>(new TabNavigationModel(PageTab.Comment));
            Assert.Equal(PageTab.Forecast, fromPush.SelectedTab);
        }
    }
}
