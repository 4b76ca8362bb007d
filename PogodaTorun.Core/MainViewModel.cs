/*
 * Runs the main tabbed screen: it tracks the selected PageTab, navigates to the matching child
 * view model through ChangeTab, and exposes menu commands that call platform actions the view
 * supplies. The lifecycle calls run in order: Prepare may preset a tab, ViewCreated builds the tab
 * titles, ViewAppearing navigates to the tab and starts LoadData for the sound URL and two info
 * bar texts, and ViewAppeared syncs notification registration with stored settings. Three
 * messenger subscriptions made in the constructor feed menu state, notification opt-in or opt-out,
 * and open-tab requests back into the same properties, and ViewDestroy removes them. Notification
 * state is spread across the settings store, the hub and IsNotificationsEnabled, and the switch
 * command, ManageNotifications and ViewAppeared each update more than one of these.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.JsonLocalization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Cheesebaron.MvxPlugins.Settings;
using Xamarin.Essentials;
using System.Threading;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Navigation;

namespace PogodaTorun.Core
{
    /// <summary>
    /// Implementing IMvxViewModel with TabNavigationModel lets navigation hand in a starting tab
    /// through Prepare before the view exists.
    /// </summary>
    public class MainViewModel : BaseViewModel, IMvxViewModel<TabNavigationModel>
    {
        // injected
        private readonly IMvxTextProviderBuilder _textBuilder;
        /// <summary>
        /// Read only by LoadData, which takes the sound URL and both info bar texts from it.
        /// </summary>
        private IWeatherRepository _weatherRepository;
        private readonly IMvxMessenger _mvxMessenger;
        /// <summary>
        /// Registration is toggled from ViewAppeared, CheckedChangedCommand and
        /// ManageNotifications, each of which reads or sets IsNotificationsEnabled alongside it.
        /// </summary>
        private readonly INotificationHub _notificationHub;
        /// <summary>
        /// Stores NotificationsEnabled and NotificationsEverDecided; both read as false when
        /// absent, which ViewAppeared treats as a first launch.
        /// </summary>
        private readonly ISettings _settings;

            // messages
        private readonly MvxSubscriptionToken registerNotificationsMessageToken;
        /// <summary>
        /// Tokens of the constructor's three messenger subscriptions; keeping them in fields keeps
        /// the subscriptions alive and lets ViewDestroy remove them.
        /// </summary>
        private readonly MvxSubscriptionToken menuStateMessageToken;
        private readonly MvxSubscriptionToken openTabToken;

        // Internal
        private CancellationTokenSource _tokenSource;

        // State / Data
        private PageTab? selectedTab;
        private List<string> tabs;
        /// <summary>
        /// InfoBarText shows this external text unless the selected tab is CurrentConditions or
        /// DayGraphs, in which case it shows the faculty text below.
        /// </summary>
        private string infoBarTextExternal;
        private string infoBarTextFaculty;
        private string soundUrl;
        private bool isSoundPlaying;
        private bool isNotificationsEnabled;

        // Commands
        private ICommand currentConditionsCommand;
        private ICommand dayGraphsCommand;
        private ICommand forecastCommand;
        private ICommand commentCommand;

        // Fields needed for efficient view rendering
        private bool isFlyoutMenuVisible;

        // Model bound Commands
        private MvxCommand flyoutMenuCommand;
        /// <summary>
        /// The view supplies these actions, and every command invokes them with a null check, so a
        /// command whose action is unset only calls TrackEvent and closes the menu.
        /// </summary>
        private Action<string> openBrowser;
        private Action rateApp;
        private Action shareApp;
        private Action aboutApp;

        // Local View Commands
        private bool _blockFlag;
        private MvxCommand _checkedChangedCommand;
        private MvxCommand rateAppCommand;
        private MvxCommand shareAppCommand;
        private MvxCommand aboutAppCommand;

        private MvxCommand geoAlvavikPlCommand;
        private MvxCommand pogodaWToruniuPlCommand;
        private MvxCommand dalsavioPlCommand;

        public PageTab? SelectedTab
        {
            get { return selectedTab; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as unequal,
                // so clearing an already empty selection raises nothing.
                if (Nullable.Equals(selectedTab, value)) return;
                selectedTab = value;
                // InfoBarText is computed from the selection, so it is re-announced here along
                // with the four tab commands.
                RaisePropertyChanged(PropertyChangedArgs.InfoBarText);
                RaisePropertyChanged(PropertyChangedArgs.CurrentConditionsCommand);
                RaisePropertyChanged(PropertyChangedArgs.DayGraphsCommand);
                RaisePropertyChanged(PropertyChangedArgs.ForecastCommand);
                RaisePropertyChanged(PropertyChangedArgs.CommentCommand);
                RaisePropertyChanged(PropertyChangedArgs.SelectedTab);
            }
        }

        public List<string> Tabs
        {
            get { return tabs; }
            set
            {
                // Lists are compared by reference here, so assigning a new list with the same
                // titles still raises Tabs.
                if (Equals(tabs, value)) return;
                tabs = value;
                RaisePropertyChanged(PropertyChangedArgs.Tabs);
            }
        }

        public string InfoBarTextExternal
        {
            get { return infoBarTextExternal; }
            set
            {
                // The comparison is ordinal: null and null compare equal, but null and an empty
                // string do not.
                if (string.Equals(infoBarTextExternal, value, StringComparison.Ordinal)) return;
                infoBarTextExternal = value;
                // InfoBarText may be showing this value, so bindings to it are told as well.
                RaisePropertyChanged(PropertyChangedArgs.InfoBarText);
                RaisePropertyChanged(PropertyChangedArgs.InfoBarTextExternal);
            }
        }

        public string InfoBarTextFaculty
        {
            get { return infoBarTextFaculty; }
            set
            {
                if (string.Equals(infoBarTextFaculty, value, StringComparison.Ordinal)) return;
                infoBarTextFaculty = value;
                RaisePropertyChanged(PropertyChangedArgs.InfoBarText);
                RaisePropertyChanged(PropertyChangedArgs.InfoBarTextFaculty);
            }
        }

        public string SoundUrl
        {
            get { return soundUrl; }
            set
            {
                if (string.Equals(soundUrl, value, StringComparison.Ordinal)) return;
                soundUrl = value;
                RaisePropertyChanged(PropertyChangedArgs.SoundUrl);
            }
        }

        public string InfoBarText
        {
            get
            {
                // Example: with DayGraphs selected the faculty text is returned, while with
                // Forecast, Comment or no tab at all the external text is.
                if (SelectedTab.HasValue && (SelectedTab.Value == PageTab.CurrentConditions || SelectedTab.Value == PageTab.DayGraphs))
                    return InfoBarTextFaculty;

                return InfoBarTextExternal;
            }
        }

        public bool IsSoundPlaying
        {
            get { return isSoundPlaying; }
            set
            {
                if (isSoundPlaying == value) return;
                isSoundPlaying = value;
                RaisePropertyChanged(PropertyChangedArgs.IsSoundPlaying);
            }
        }

        public bool IsNotificationsEnabled
        {
            get { return isNotificationsEnabled; }
            set
            {
                if (isNotificationsEnabled == value) return;
                isNotificationsEnabled = value;
                // The switch command reads this flag, so its binding is refreshed too.
                RaisePropertyChanged(PropertyChangedArgs.CheckedChangedCommand);
                RaisePropertyChanged(PropertyChangedArgs.IsNotificationsEnabled);
            }
        }

        /// <summary>
        /// Commands are created on first read and then reused, so bindings keep a single instance.
        /// </summary>
        public ICommand CurrentConditionsCommand =>
            currentConditionsCommand ?? (currentConditionsCommand = new MvxCommand(() => ChangeTab((int)PageTab.CurrentConditions)));

        /// <summary>
        /// Each tab command passes its PageTab cast to int; ChangeTab casts it back and ignores a
        /// repeat of the current tab.
        /// </summary>
        public ICommand DayGraphsCommand =>
            dayGraphsCommand ?? (dayGraphsCommand = new MvxCommand(() => ChangeTab((int)PageTab.DayGraphs)));

        public ICommand ForecastCommand =>
            forecastCommand ?? (forecastCommand = new MvxCommand(() => ChangeTab((int)PageTab.Forecast)));

        public ICommand CommentCommand =>
            commentCommand ?? (commentCommand = new MvxCommand(() => ChangeTab((int)PageTab.Comment)));

        public bool IsFlyoutMenuVisible
        {
            get { return isFlyoutMenuVisible; }
            set
            {
                if (isFlyoutMenuVisible == value) return;
                SetProperty(ref isFlyoutMenuVisible, value);
                // FlyoutMenuCommand and CheckedChangedCommand depend on menu visibility, so they
                // are re-announced with it.
                RaisePropertyChanged(PropertyChangedArgs.FlyoutMenuCommand);
                RaisePropertyChanged(PropertyChangedArgs.CheckedChangedCommand);
                RaisePropertyChanged(PropertyChangedArgs.IsFlyoutMenuVisible);
            }
        }

        public IMvxCommand FlyoutMenuCommand =>
            flyoutMenuCommand ?? (flyoutMenuCommand = new MvxCommand(() =>
            {
                // Toggles the menu, and the setter above pushes the change to bindings and the
                // dependent commands.
                IsFlyoutMenuVisible = !IsFlyoutMenuVisible;
            }));

        public Action<string> OpenBrowser
        {
            get { return openBrowser; }
            set
            {
                if (Equals(openBrowser, value)) return;
                openBrowser = value;
                RaisePropertyChanged(PropertyChangedArgs.GeoAlvavikPlCommand);
                RaisePropertyChanged(PropertyChangedArgs.PogodaWToruniuPlCommand);
                RaisePropertyChanged(PropertyChangedArgs.DalsavioPlCommand);
                RaisePropertyChanged(PropertyChangedArgs.OpenBrowser);
            }
        }

        public Action RateApp
        {
            get { return rateApp; }
            set
            {
                if (Equals(rateApp, value)) return;
                rateApp = value;
                RaisePropertyChanged(PropertyChangedArgs.RateAppCommand);
                RaisePropertyChanged(PropertyChangedArgs.RateApp);
            }
        }

        public Action ShareApp
        {
            get { return shareApp; }
            set
            {
                if (Equals(shareApp, value)) return;
                shareApp = value;
                RaisePropertyChanged(PropertyChangedArgs.ShareAppCommand);
                RaisePropertyChanged(PropertyChangedArgs.ShareApp);
            }
        }

        public Action AboutApp
        {
            get { return aboutApp; }
            set
            {
                if (Equals(aboutApp, value)) return;
                aboutApp = value;
                RaisePropertyChanged(PropertyChangedArgs.AboutAppCommand);
                RaisePropertyChanged(PropertyChangedArgs.AboutApp);
            }
        }

        /// <summary>
        /// Acts only while the menu is open. When online it registers or unregisters according to
        /// the current IsNotificationsEnabled and saves both flags; when offline it inverts
        /// IsNotificationsEnabled and touches neither the hub nor the settings.
        /// </summary>
        public IMvxCommand CheckedChangedCommand =>
            _checkedChangedCommand ?? (_checkedChangedCommand = new MvxCommand(() =>
            {
                // Only full Internet access counts as online, so local or constrained access takes
                // the offline branch.
                var networkAccess = Connectivity.NetworkAccess;
                if (IsFlyoutMenuVisible && networkAccess == NetworkAccess.Internet)
                {
                    if (IsNotificationsEnabled)
                    {
                        _notificationHub.Register();
                        _settings.AddOrUpdateValue(Constants.NotificationsEnabled, true);
                        // Marking the choice as decided makes ViewAppeared honour
                        // NotificationsEnabled instead of defaulting to enabled.
                        _settings.AddOrUpdateValue(Constants.NotificationsEverDecided, true);
                        return;
                    }

                    _notificationHub.Unregister();
                    _settings.AddOrUpdateValue(Constants.NotificationsEnabled, false);
                    _settings.AddOrUpdateValue(Constants.NotificationsEverDecided, true);
                    return;
                }

                // Example: with the menu open, no Internet and the flag true, the command sets the
                // flag to false; with the menu closed nothing changes.
                if (IsFlyoutMenuVisible)
                    IsNotificationsEnabled = !IsNotificationsEnabled;
            }));

        public IMvxCommand RateAppCommand =>
            rateAppCommand ?? (rateAppCommand = new MvxCommand(() =>
            {
                // The event name is logged before the view's action runs; closing the menu
                // afterwards also refreshes CheckedChangedCommand through the IsFlyoutMenuVisible
                // setter.
                AppCenterService.TrackEvent("MenuAction_RateApp");
                RateApp?.Invoke();
                IsFlyoutMenuVisible = false;
            }));

        public IMvxCommand ShareAppCommand =>
            shareAppCommand ?? (shareAppCommand = new MvxCommand(() =>
            {
                AppCenterService.TrackEvent("MenuAction_ShareApp");
                ShareApp?.Invoke();
                IsFlyoutMenuVisible = false;
            }));

        public IMvxCommand AboutAppCommand =>
            aboutAppCommand ?? (aboutAppCommand = new MvxCommand(() =>
            {
                AppCenterService.TrackEvent("MenuAction_AboutApp");
                AboutApp?.Invoke();
                IsFlyoutMenuVisible = false;
            }));

        /// <summary>
        /// The three link commands differ only in the event name and the URL passed to OpenBrowser.
        /// </summary>
        public IMvxCommand GeoAlvavikPlCommand =>
            geoAlvavikPlCommand ?? (geoAlvavikPlCommand = new MvxCommand(() =>
            {
                AppCenterService.TrackEvent("OpenWebPage_GeoAlvavikPl");
                OpenBrowser?.Invoke("https://faculty.example");
                IsFlyoutMenuVisible = false;
            }));

        public IMvxCommand PogodaWToruniuPlCommand =>
            pogodaWToruniuPlCommand ?? (pogodaWToruniuPlCommand = new MvxCommand(() =>
            {
                AppCenterService.TrackEvent("OpenWebPage_PogodawtoruniuPl");
                OpenBrowser?.Invoke("https://weather-portal.example");
                IsFlyoutMenuVisible = false;
            }));

        public IMvxCommand DalsavioPlCommand =>
            dalsavioPlCommand ?? (dalsavioPlCommand = new MvxCommand(() =>
            {
                AppCenterService.TrackEvent("OpenWebPage_DalsavioPl");
                OpenBrowser?.Invoke("https://developer.example");
                IsFlyoutMenuVisible = false;
            }));

        /// <summary>
        /// All dependencies are injected, and the subscriptions use SubscribeOnMainThread, so the
        /// handlers change bound properties on the main thread.
        /// </summary>
        public MainViewModel(IMvxTextProviderBuilder builder, IWeatherRepository weatherRepository, IMvxMessenger mvxMessenger, ISettings settings, INotificationHub notificationHub)
        {
            _textBuilder = builder;
            _weatherRepository = weatherRepository;
            _mvxMessenger = mvxMessenger;
            _settings = settings;
            _notificationHub = notificationHub;

            menuStateMessageToken = mvxMessenger.SubscribeOnMainThread<MenuStateMessage>(msg =>
                    {
                        // Keeps IsFlyoutMenuVisible in step with the menu opened or closed by the
                        // view.
                        IsFlyoutMenuVisible = msg.IsOpen;
                    });

            registerNotificationsMessageToken =
                mvxMessenger.SubscribeOnMainThread<RegisterNotificationsMessage>(ManageNotifications);

            openTabToken = mvxMessenger.SubscribeOnMainThread<OpenTabMessage>(OpenTab);
        }

        /// <summary>
        /// Runs before the view lifecycle and only records the tab, leaving navigation to
        /// ViewAppearing. A null parameter or a null Tab leaves the selection empty.
        /// </summary>
        public void Prepare(TabNavigationModel parameter)
        {
            if (parameter?.Tab != null)
            {
                SelectedTab = parameter.Tab;
            }
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            // Titles are built once per view creation, before ViewAppearing navigates.
            LoadTabs();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // A tab already selected (by Prepare) is not shown yet, so the selection is cleared
            // for ChangeTab to navigate to it.
            var tab = SelectedTab ?? PageTab.CurrentConditions;
            // Writing the field skips the setter, so this brief null is never announced. Example:
            // if Prepare chose Forecast, tab is Forecast, the selection becomes null, and
            // ChangeTab then navigates to ForecastViewModel; with nothing prepared,
            // CurrentConditions is used.
            selectedTab = null;
            ChangeTab((int)tab);

            // Data loading starts after navigation, and LoadData reports its own failures.
            this.RunInAsync(LoadData);
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            var everDecided = _settings.GetValue(Constants.NotificationsEverDecided, false);
            var enabled = _settings.GetValue(Constants.NotificationsEnabled, false);

            // Example: if the choice was never decided this gives true whatever
            // NotificationsEnabled holds; if decided and enabled it gives true; if decided and
            // disabled it gives false.
            IsNotificationsEnabled = !everDecided || enabled;

            // Registration is re-applied on every appearance, so the hub matches the stored
            // choice.
            if (IsNotificationsEnabled) await _notificationHub.Register();
            else await _notificationHub.Unregister();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            // Each unsubscribe runs only when the messenger still reports subscribers for that
            // message type.
            if (_mvxMessenger.HasSubscriptionsFor<MenuStateMessage>())
                _mvxMessenger.Unsubscribe<MenuStateMessage>(menuStateMessageToken);

            if (_mvxMessenger.HasSubscriptionsFor<RegisterNotificationsMessage>())
                _mvxMessenger.Unsubscribe<RegisterNotificationsMessage>(registerNotificationsMessageToken);

            if (_mvxMessenger.HasSubscriptionsFor<OpenTabMessage>())
                _mvxMessenger.Unsubscribe<OpenTabMessage>(openTabToken);

            // Cancels _tokenSource when one has been assigned.
            if (_tokenSource != null)
                _tokenSource.Cancel();
        }

        /// <summary>
        /// Runs the three repository calls one after another; the first failure skips the rest and
        /// shows one connection error, leaving earlier results in place. Example: if the external
        /// info text request throws, SoundUrl is already updated while both info texts keep their
        /// old values.
        /// </summary>
        public override async Task LoadData()
        {
            try
            {
                SoundUrl = await _weatherRepository.GetCommentMp3Url();
                // The boolean selects which info text is fetched, false for the external text and
                // true for the faculty text, matching the properties they fill.
                InfoBarTextExternal = await _weatherRepository.GetInfoBarText(false);
                InfoBarTextFaculty = await _weatherRepository.GetInfoBarText(true);
            }
            catch (Exception)
            {
                Notification.Notify(TextSource.GetText("Error"), TextSource.GetText("ConnectionProblem"));
            }
        }

        public void ChangeTab(int index)
        {
            // Example: with Forecast selected, ChangeTab for Forecast does nothing, while
            // ChangeTab for Comment selects Comment and navigates to CommentViewModel. An index
            // matching none of the four cases still becomes SelectedTab but navigates nowhere.
            if (SelectedTab == null || SelectedTab != (PageTab)index)
            {
                SelectedTab = (PageTab)index;

                switch (SelectedTab)
                {
                    case PageTab.CurrentConditions:
                        NavigationService.Navigate<CurrentConditionsViewModel>();
                        break;

                    case PageTab.DayGraphs:
                        NavigationService.Navigate<GraphsViewModel>();
                        break;

                    case PageTab.Forecast:
                        NavigationService.Navigate<ForecastViewModel>();
                        break;

                    case PageTab.Comment:
                        NavigationService.Navigate<CommentViewModel>();
                        break;
                }
            }
            // Runs a full garbage collection on every call, including calls that change nothing.
            GC.Collect();
        }

        private void ManageNotifications(RegisterNotificationsMessage message)
        {
            // Driven by a message rather than the switch, so it runs regardless of the menu or
            // connectivity. An opt-out writes NotificationsEverDecided, so ViewAppeared keeps it.
            if (message.Unregister)
            {
                _settings.AddOrUpdateValue(Constants.NotificationsEnabled, false);
                _settings.AddOrUpdateValue(Constants.NotificationsEverDecided, true);
                IsNotificationsEnabled = false;
                _notificationHub.Unregister();
            }
            else
            {
                // Opting in leaves NotificationsEverDecided untouched; either way ViewAppeared
                // then reads the choice as enabled.
                _settings.AddOrUpdateValue(Constants.NotificationsEnabled, true);
                IsNotificationsEnabled = true;
                _notificationHub.Register();
            }
        }

        private void LoadTabs()
        {
            // Titles are in tab order (CurrentConditions, DayGraphs, Forecast, Comment), each
            // looked up by key in TextSource.
            Tabs = new List<string>
            {
                TextSource.GetText("CurrentConditions"),
                TextSource.GetText("DayGraphs"),
                TextSource.GetText("Forecast"),
                TextSource.GetText("Comment")
            };
        }

        private void OpenTab(OpenTabMessage message)
        {
            // A pending tab is read from settings resolved through the IoC container, and
            // PageTab.None means there is no request.
            var tab = Mvx.IoCProvider.Resolve<ISettings>().GetValue<PageTab>(Constants.PageToOpen, PageTab.None);
            if (tab != PageTab.None)
            {
                // The stored value is deleted before navigating, so each request is served once.
                Mvx.IoCProvider.Resolve<ISettings>().DeleteValue(Constants.PageToOpen);
                ChangeTab((int)tab);
            }

            // Without a stored tab this reopens the current one, which does not navigate because
            // the index is unchanged. With no tab selected yet, ViewAppearing picks one.
            if (SelectedTab != null) ChangeTab((int)SelectedTab);
        }

        // Belongs to MainViewModel because there's where the source of sound URL is being stored
        private void OnSwitchPlayingSound()
        {
            Notification.Notify("Sound", "Can't play it yet");
        }
    }
}
