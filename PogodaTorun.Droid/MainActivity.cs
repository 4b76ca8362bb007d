/*
 * The main screen. It starts App Center, gives the view model callbacks for the about, rate, share
 * and browser actions, inflates the flyout layout, and wires the sound switch, the sound button
 * and the drawer. A launching or re-delivered intent carrying a PageToOpen bundle leads to a
 * switch to the Forecast tab: immediately in OnNewIntent, or on the next OnResume for a fresh
 * launch. The sound button toggles streaming of the view model's SoundUrl through one reused
 * MediaPlayer, showing a loading, mute or play icon as it goes. OnDestroy undoes the event wiring
 * and releases the player.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using AppCenter.Analytics.Metrics;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Plugin.Share;
using MvvmCross.Plugin.WebBrowser;
using PogodaTorun.Core;
using System;
using System.Threading;

namespace PogodaTorun.Droid
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.PogodaTorun")]
    public class MainActivity : BaseActivity<MainViewModel>
    {
        /// <summary>
        /// Tab to switch to on the next resume; None means "nothing pending", so any other
        /// value triggers one switch to Forecast.
        /// </summary>
        private PageTab tabToOpen = PageTab.None;

        /// <summary>
        /// Resolved once in InitializeView and used for both the rate link and OnOpenBrowser.
        /// </summary>
        private IMvxWebBrowserTask browser;

        private DrawerLayout drawerLayout;

        private Button soundButton;

        private SwitchCompat switchCompat;

        private RelativeLayout soundLayout;

        /// <summary>
        /// True only between the player's Prepared callback and either its completion or a user
        /// stop; it selects which branch of SoundButtonClick runs.
        /// </summary>
        private bool isSoundPlaying;

        /// <summary>
        /// Created on the first play and reused afterwards; Reset returns it to the idle state
        /// before each new data source.
        /// </summary>
        private MediaPlayer mediaPlayer;

        CancellationTokenSource _tokenSource;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Microsoft.AppCenter.AppCenter.Start("YOUR_APP_CENTER_SECRET",
            typeof(Analytics), typeof(Crashes), typeof(AnalyticsMetrics));
            // Touches only the view model and the IoC container, not any view from the layout.
            InitializeView();

            SetContentView(Resource.Layout.SplitFlyoutPage);

            switchCompat = FindViewById<SwitchCompat>(Resource.Id.SoundSwitch);

            // ColorStateList picks the first matching state set, so order matters. A disabled
            // switch is grey whatever its checked state, an enabled checked switch is blue, and
            // the empty set matches everything else as grey.
            int[][] states = new[] {
                new[] { -Android.Resource.Attribute.StateEnabled}, // disabled
                new [] { Android.Resource.Attribute.StateChecked}, // checked
                new int[] { } // unchecked
            };

            // Each color pairs with the state set at the same index.
            int[] colors = new int[] {
                Color.Rgb(153, 153, 153),
                Color.Rgb(19, 95, 165),
                Color.Rgb(153, 153, 153)
            };

            ColorStateList thumbColors = new ColorStateList(states, colors);

            switchCompat.ThumbTintList = thumbColors;

            soundButton = FindViewById<Button>(Resource.Id.soundButton);
            // A tap on either the button or its surrounding layout toggles the sound.
            soundButton.Click += SoundButtonClick;

            soundLayout = FindViewById<RelativeLayout>(Resource.Id.soundLayout);
            soundLayout.Click += SoundButtonClick;

            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
            // Keeps the view model's flyout flag in step whenever the drawer closes, whatever
            // closed it.
            drawerLayout.DrawerClosed += SetFlyoutHidden;

            _tokenSource = new CancellationTokenSource();

            if (Intent is not null)
            {
                // Only the presence of the bundle is checked, not its contents.
                Bundle pagetoopen = Intent.Extras?.GetBundle("PageToOpen");

                if (pagetoopen is not null)
                {
                    // Only marks the switch as pending; the tab change itself happens in OnResume.
                    tabToOpen = PageTab.Forecast;
                    Analytics.TrackEvent(Constants.EventPushCaughtOutsideAppWhenAppNotInBcknd);
                }
            }
        }

        /// <summary>
        /// Unhooks the handlers added in OnCreate, cancels the token source and releases the media
        /// player.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            soundLayout.Click -= SoundButtonClick;
            soundButton.Click -= SoundButtonClick;
            drawerLayout.DrawerClosed -= SetFlyoutHidden;
            _tokenSource.Cancel();
            mediaPlayer?.Release();
        }

        public override void OnBackPressed()
        {
            // With more than one fragment entry on the back stack, back pops the top entry; with
            // one or none, the default back handling runs.
            if (SupportFragmentManager.BackStackEntryCount > 1)
            {
                SupportFragmentManager.PopBackStack();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (tabToOpen != PageTab.None)
            {
                // Clearing the pending value after the switch means later resumes do not force
                // Forecast again.
                ViewModel.ChangeTab((int)PageTab.Forecast);
                tabToOpen = PageTab.None;
            }

            // Focus moves to the matching-warning text on every resume.
            var focusMatchingTooltip = FindViewById(Resource.Id.tvMatchingWarning) as TextView;

            focusMatchingTooltip.RequestFocus();
        }

        /// <summary>
        /// Activity already running: the push extra switches to Forecast at once rather than
        /// waiting for OnResume.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            if (intent is not null)
            {
                Bundle pagetoopen = intent.Extras?.GetBundle("PageToOpen");

                if (pagetoopen is not null)
                {
                    tabToOpen = PageTab.Forecast;
                    ViewModel.ChangeTab((int)PageTab.Forecast);
                    tabToOpen = PageTab.None;
                    Analytics.TrackEvent(Constants.EventPushCaughtOutsideAppWhenAppInBcknd);
                }
            }
        }

        void InitializeView()
        {
            this.browser = Mvx.IoCProvider.Resolve<IMvxWebBrowserTask>();
            // The view model only holds these delegates; the platform work runs in the handlers
            // below.
            this.ViewModel.AboutApp = this.OnAboutApp;
            this.ViewModel.RateApp = this.OnRateApp;
            this.ViewModel.ShareApp = this.OnShareApp;
            this.ViewModel.OpenBrowser = this.OnOpenBrowser;
        }

        void SetFlyoutHidden(object sender, DrawerLayout.DrawerClosedEventArgs e)
        {
            // Only clears the view model flag; it does not open or close the drawer itself.
            this.ViewModel.IsFlyoutMenuVisible = false;
        }

        private void SoundButtonClick(object sender, EventArgs e)
        {
            // Stopping resets the player, which drops the stream and returns it to idle so a later
            // play can set a new data source.
            if (isSoundPlaying == true)
            {
                try
                {
                    mediaPlayer.Reset();

                    isSoundPlaying = false;

                    soundButton.SetBackgroundResource(Resource.Drawable.piktogram_play);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            else
            {
                Analytics.TrackEvent(Constants.EventSoundOn);
                try
                {
                    // The loading icon stays until the Prepared handler swaps in the mute icon.
                    soundButton.SetBackgroundResource(Resource.Drawable.load_sound);

                    // An existing player is reset because SetDataSource is allowed only in the
                    // idle state. A new player gets its handlers at creation, so the handlers are
                    // never attached twice.
                    if (mediaPlayer != null)
                    {
                        mediaPlayer.Reset();
                    }
                    else
                    {
                        mediaPlayer = new MediaPlayer();
                        mediaPlayer.Completion += (by, h) =>
                        {
                            isSoundPlaying = false;
                            soundButton.SetBackgroundResource(Resource.Drawable.piktogram_play);
                        };
                        mediaPlayer.Prepared += (s, args) =>
                        {
                            mediaPlayer.Start();
                            isSoundPlaying = true;
                            soundButton.SetBackgroundResource(Resource.Drawable.piktogram_mute);
                        };
                    }

                    mediaPlayer.SetDataSource(ViewModel.SoundUrl);
                    // Preparation is asynchronous, and playback and isSoundPlaying begin only in
                    // Prepared. A second tap while loading therefore takes this start branch again
                    // and restarts preparation.
                    mediaPlayer.PrepareAsync();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    // On failure the play icon is restored, so the button does not stay on the
                    // loading image.
                    soundButton.SetBackgroundResource(Resource.Drawable.piktogram_play);
                }
            }
        }

        private void MediaPlayerCompletion(object sender, EventArgs e)
        {
            isSoundPlaying = false;
            soundButton.SetBackgroundResource(Resource.Drawable.piktogram_play);
        }


        private void OnOpenBrowser(string url)
        {
            this.browser.ShowWebPage(url);
        }

        private void OnShareApp()
        {
            IMvxShareTask shareTask = Mvx.IoCProvider.Resolve<IMvxShareTask>();

            // The title and message come from the view model's text source; the link is a fixed
            // string.
            shareTask.ShareLink(ViewModel.TextSource.GetText("MenuShareTitle"), ViewModel.TextSource.GetText("MenuShareMessage"), "https://play.google.com/store/apps/details?id=pl.dalsavio.pogodatorun");
        }

        private void OnRateApp()
        {
            this.browser.ShowWebPage("market://details?id=pl.dalsavio.pogodatorun");
        }

        private void OnAboutApp()
        {
            Context context = Application.Context;
            // Reads the installed version name, which String.Format inserts into the about text
            // below.
            PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);

            var notificationService = Mvx.IoCProvider.Resolve<INotification>();
            notificationService.Notify(ViewModel.TextSource.GetText("MenuAboutAppTitle"), String.Format(ViewModel.TextSource.GetText("MenuAboutAndroid"), info.VersionName));
        }
    }
}
