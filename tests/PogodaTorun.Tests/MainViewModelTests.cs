/*
 * Drives MainViewModel through a Phone-hosted MvvmCross setup and, where data is fetched, a local
 * Station server. It then checks the presenter's Shown list, the info bar text, the saved settings
 * and the order of push hub calls that the Phone records. Each test builds a fresh Phone and
 * resolves ISettings and IMvxMessenger from Mvx.IoCProvider after Start. Tests that read server
 * files create the Station first, so its URL environment variable is set before the app starts.
 */
using System.Collections.Generic;
using System.Linq;
using Cheesebaron.MvxPlugins.Settings;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using PogodaTorun.Core;
using Xunit;

namespace PogodaTorun.Tests
{
    public class MainViewModelTests
    {
        [Fact]
        public void TabCommandsNavigateOnceAndTheInfoBarFollowsTheTab()
        {
            // The three files are written before Start so the loading triggered by ViewAppearing
            // finds them. SoundUrl must equal the base URL plus the path exactly, so the trailing
            // newline in wynik-adresmp3.txt must be dropped.
            using var station = new Station();
            station.Write("wynik-ostrzezenie.txt", "Ostrzeżenie");
            station.Write("wynik-pasek-wydzial.txt", "Wydział");
            station.Write("wynik-adresmp3.txt", "/mp3/komentarz.mp3\n");
            var phone = new Phone();
            var main = phone.Start<MainViewModel>();
            main.ViewCreated();
            main.ViewAppearing();
            // Loading runs asynchronously, so the test polls until the faculty text is set, for up
            // to Station.Until's default of 5 seconds, before reading SoundUrl.
            Station.Until(() => main.InfoBarTextFaculty != null);
            Assert.Equal(station.Server.BaseUrl + "/mp3/komentarz.mp3", main.SoundUrl);

            // The list starts with the bar text from before any command and gains one entry per
            // command, so it holds six entries.
            var bar = new List<string> { main.InfoBarText };
            // DayGraphsCommand runs twice, yet the Shown assertion lists GraphsViewModel once, so
            // repeating the command for the tab already shown must not navigate again.
            foreach (var command in new[] { main.DayGraphsCommand, main.DayGraphsCommand, main.ForecastCommand, main.CommentCommand, main.CurrentConditionsCommand })
            {
                command.Execute(null);
                bar.Add(main.InfoBarText);
            }
            // Shown[0] is the MainViewModel from Start, and the first CurrentConditionsViewModel
            // is shown before any command runs. That is why five commands add only four entries.
            Assert.Equal(new[] { typeof(MainViewModel), typeof(CurrentConditionsViewModel), typeof(GraphsViewModel), typeof(ForecastViewModel),
                typeof(CommentViewModel), typeof(CurrentConditionsViewModel) }, phone.Shown.Select(v => v.GetType()));
            // Both texts carry a three-space, three-asterisk prefix. The faculty text belongs to
            // the current-conditions and graphs tabs, and the wynik-ostrzezenie.txt text to the
            // forecast and comment tabs.
            string faculty = "   *** Wydział", external = "   *** Ostrzeżenie";
            Assert.Equal(new[] { faculty, faculty, faculty, external, external, faculty }, bar);
            // No entry means Phone.Notify was never called during the loads.
            Assert.Empty(phone.Dialogs);
        }

        [Fact]
        public void AnOpenTabMessageOpensTheTabStoredInTheSettingsOnce()
        {
            using var station = new Station();
            var phone = new Phone();
            var main = phone.Start<MainViewModel>();
            var settings = Mvx.IoCProvider.Resolve<ISettings>();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // This first message arrives before ViewAppearing and with nothing stored under
            // PageToOpen, and SelectedTab stays null.
            messenger.Publish(new OpenTabMessage(this));
            Assert.Null(main.SelectedTab);
            main.ViewAppearing();

            // After the view has appeared, a stored PageToOpen is applied and then reset to
            // PageTab.None, so one message consumes it.
            settings.AddOrUpdateValue(Constants.PageToOpen, PageTab.Forecast);
            messenger.Publish(new OpenTabMessage(this));
            Assert.Equal(PageTab.Forecast, main.SelectedTab);
            Assert.Equal(PageTab.None, settings.GetValue(Constants.PageToOpen, PageTab.None));
            var shown = phone.Shown.Count;

            // The repeated message finds PageToOpen at None, so SelectedTab keeps Forecast and the
            // presenter gets no new view model.
            messenger.Publish(new OpenTabMessage(this));
            Assert.Equal(PageTab.Forecast, main.SelectedTab);
            Assert.Equal(shown, phone.Shown.Count);
        }

        [Fact]
        public void AnOpenTabMessageShowsTheStoredTabsPage()
        {
            using var station = new Station();
            var phone = new Phone();
            var main = phone.Start<MainViewModel>();
            main.ViewAppearing();
            Mvx.IoCProvider.Resolve<ISettings>().AddOrUpdateValue(Constants.PageToOpen, PageTab.Forecast);
            // This is the same flow as above; the applied tab also presents its page, so
            // ForecastViewModel is the latest Shown entry.
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new OpenTabMessage(this));
            Assert.IsType<ForecastViewModel>(phone.Shown.Last());
        }

        [Fact]
        public void TheNotificationsSwitchIsSavedAndSentToTheHubOnlyFromTheOpenMenu()
        {
            // No Station is needed here, because only settings, messenger messages and recorded
            // hub calls are involved.
            var phone = new Phone();
            var main = phone.Start<MainViewModel>();
            var settings = Mvx.IoCProvider.Resolve<ISettings>();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            bool Saved(string key) => settings.GetValue(key, false);

            // On a first appearance with nothing saved, the switch reads on and the hub gets one
            // register call.
            main.ViewAppeared();
            Assert.True(main.IsNotificationsEnabled);
            Assert.Equal(new[] { "register" }, phone.Hub);

            // While the flyout menu is not reported visible, the command neither saves
            // NotificationsEverDecided nor calls the hub, and Hub keeps its single entry.
            main.IsNotificationsEnabled = false;
            main.CheckedChangedCommand.Execute(null);
            Assert.False(Saved(Constants.NotificationsEverDecided));
            Assert.Single(phone.Hub);

            // Once a MenuStateMessage with true makes the menu visible, each command saves
            // NotificationsEnabled, sets NotificationsEverDecided and calls unregister or register
            // to match the switch.
            messenger.Publish(new MenuStateMessage(this, true));
            Assert.True(main.IsFlyoutMenuVisible);
            main.CheckedChangedCommand.Execute(null);
            Assert.Equal((false, true, "unregister"), (Saved(Constants.NotificationsEnabled), Saved(Constants.NotificationsEverDecided), phone.Hub.Last()));
            main.IsNotificationsEnabled = true;
            main.CheckedChangedCommand.Execute(null);
            Assert.Equal((true, "register"), (Saved(Constants.NotificationsEnabled), phone.Hub.Last()));
            // The last change turns notifications off, so the next ViewAppeared reads the saved
            // false and calls unregister again, which makes the fifth hub entry.
            main.IsNotificationsEnabled = false;
            main.CheckedChangedCommand.Execute(null);

            main.ViewAppeared();
            Assert.False(main.IsNotificationsEnabled);
            Assert.Equal(new[] { "register", "unregister", "register", "unregister", "unregister" }, phone.Hub);

            // A message carrying a token switches notifications on, saves true and registers. One
            // with a null token and true as the third argument switches them off, saves false and
            // unregisters.
            messenger.Publish(new RegisterNotificationsMessage(this, "token"));
            Assert.Equal((true, true, "register"), (main.IsNotificationsEnabled, Saved(Constants.NotificationsEnabled), phone.Hub.Last()));
            messenger.Publish(new RegisterNotificationsMessage(this, null, true));
            Assert.Equal((false, false, "unregister"), (main.IsNotificationsEnabled, Saved(Constants.NotificationsEnabled), phone.Hub.Last()));
        }

        [Fact]
        public void AnUnregisterMessageKeepsNotificationsOffOnTheNextAppearance()
        {
            var phone = new Phone();
            var main = phone.Start<MainViewModel>();
            // Before any appearance this records one unregister, and the following ViewAppeared
            // keeps the switch off and records a second one.
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new RegisterNotificationsMessage(this, null, true));
            main.ViewAppeared();
            Assert.False(main.IsNotificationsEnabled);
            Assert.Equal(new[] { "unregister", "unregister" }, phone.Hub);
        }
    }
}
