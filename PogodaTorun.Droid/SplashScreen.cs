/*
 * Launcher splash activity that starts the MvvmCross app and treats a non-empty "from" extra in
 * its intent as a launch from a notification. In that case the start hint asks for the Forecast
 * tab. On resume it also starts MainActivity with a bundle naming the Forecast page. Without that
 * extra the hint is null and startup proceeds normally.
 */
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Platforms.Android.Views;
using PogodaTorun.Core;

using System;

namespace PogodaTorun.Droid
{
    [Activity(
        Label = "Pogoda w Toruniu"
        , MainLauncher = true
        , Icon = "@mipmap/ic_launcher"
        , Theme = "@style/SplashTheme"
        , NoHistory = true
        , ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait
        )]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen() : base(Resource.Layout.SplashScreen)
        {
        }
        protected override object GetAppStartHint(object hint = null)
        {
            if (HasNotificationData()) 
            {
                return new TabNavigationModel(PageTab.Forecast);
            }

            return null;
        }

        private bool HasNotificationData()
        {
            Intent intent = Intent;
            // The intent and its extras bundle may both be null, and only a non-empty "from"
            // string counts as notification data.
            return intent != null && intent.Extras != null && !string.IsNullOrEmpty(intent.Extras.GetString("from"));
        }

        protected override void OnResume()
        {
            base.OnResume();

            try
            {
                if (HasNotificationData())
                {
                    var mainIntent = new Intent(this, typeof(MainActivity));
                    var bundle = new Bundle();
                    bundle.PutString("PageToOpen", "Forecast");
                    // The page name is nested in a bundle stored under the same "PageToOpen" key
                    // as the string inside it.
                    mainIntent.PutExtra("PageToOpen", bundle);
                    // ClearTop with SingleTop lets an already running MainActivity receive this
                    // intent instead of a second copy being stacked on top.
                    mainIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask | ActivityFlags.SingleTop);
                    this.StartActivity(mainIntent);
                }
            }
            catch (Exception ex)
            {
                // Any failure while starting MainActivity is only written to the console and is
                // not rethrown.
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
