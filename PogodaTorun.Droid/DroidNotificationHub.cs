/*
 * Registers and unregisters this device for push notifications by pairing the Firebase instance
 * token with the Android ID and sending both to the app's push repository. Register reads the
 * token and posts it only when it is non-empty. Unregister deletes the Firebase instance ID, then
 * sends the same Android ID with an empty token and the final flag set. Both repository calls
 * catch all exceptions and report them to App Center, and a successful call records an analytics
 * event. A successful unregister also stores that the user has decided about notifications.
 */
using Firebase.Iid;
using Android.Gms.Common.Apis;
using Java.IO;
using Android.Gms.Extensions;
using Microsoft.AppCenter.Analytics;
using Android.Content;
using Android.Provider;
using Android.Support.V4.Content;
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Android.App;
using MvvmCross;
using PogodaTorun.Core;
using Cheesebaron.MvxPlugins.Settings;

namespace PogodaTorun.Droid
{
    public class DroidNotificationHub : INotificationHub
    {
        /// <summary>
        /// Channel ID shared with the application class, which creates the notification channel
        /// under this ID at startup.
        /// </summary>
        public static readonly string GLOBAL_PUSH_CHANNEL_ID = "PogodaWToruniuChannel";

        /// <summary>
        /// Failures are tracked, not thrown, so registration never throws to the caller; an empty
        /// token skips the API call.
        /// </summary>
        public async Task Register()
        {
            try
            {
                FirebaseInstanceId firebaseId = FirebaseInstanceId.Instance;
                // Converts the Play services task into an awaitable; a failure here lands in the
                // catch below.
                var instanceIdResult = await firebaseId.GetInstanceId().AsAsync<IInstanceIdResult>();
                string firebaseToken = instanceIdResult.Token;

                if (!string.IsNullOrEmpty(firebaseToken))
                {
                    await SaveDeviceInApiDatabase(firebaseToken);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public async Task Unregister()
        {
            try
            {
                FirebaseInstanceId firebaseId = FirebaseInstanceId.Instance;
                // Errors from deleting the instance ID are swallowed, so the repository removal
                // below still runs.
                firebaseId.DeleteInstanceId();
            }
            catch (Exception e)
            {

            }

            await RemoveDeviceFromApiDatabase();
        }

        private async Task RemoveDeviceFromApiDatabase()
        {
            try
            {
                // The Android ID identifies the device to the repository for both registration and
                // removal.
                var id = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                var pushRepository = Mvx.IoCProvider.Resolve<IPushNotificationRepository>();
                // Uses the same repository call as registration, but with an empty token and the
                // final flag set to true.
                bool result = await pushRepository.RegisterDevice(id, string.Empty, DeviceOperatingSystem.Android, true);

                if (result == true)
                {
                    var settings = Mvx.IoCProvider.Resolve<ISettings>();
                    // This setting is written only after a successful removal, not when the call
                    // fails or returns false.
                    settings.AddOrUpdateValue(Constants.NotificationsEverDecided, true);
                    Analytics.TrackEvent(Constants.EventPushUnregistered);
                }
            }
            catch (ApiException exApi)
            {
                Crashes.TrackError(exApi);
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async Task SaveDeviceInApiDatabase(string devToken)
        {
            try
            {
                var id = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                var pushRepository = Mvx.IoCProvider.Resolve<IPushNotificationRepository>();
                bool result = await pushRepository.RegisterDevice(id, devToken, DeviceOperatingSystem.Android, false);

                if (result == true) Analytics.TrackEvent(Constants.EventPushRegistered);
            }
            catch (ApiException exApi)
            {
                Crashes.TrackError(exApi);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
