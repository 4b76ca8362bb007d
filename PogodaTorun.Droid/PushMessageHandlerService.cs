using Android.App;
using Firebase.Messaging;
using Xamarin.Essentials;
using Android.Content;
using PogodaTorun.Core;
using Android.Graphics;
using Android.Net;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Android.Support.V4.App;
using Android.OS;
using MvvmCross.Platforms.Android;
using MvvmCross;

namespace PogodaTorun.Droid
{
    [Service]
    [IntentFilter(new [] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PushMessageHandlerService : FirebaseMessagingService
    {
        // Handles messages that reach the app while it runs; the data title and message read here
        // stand in for a data-only message's missing notification.
        public override void OnMessageReceived(RemoteMessage message)
        {
            string title = string.Empty;
            string body = string.Empty;
            message.Data.TryGetValue("title", out title);
            message.Data.TryGetValue("message", out body);

            IMvxAndroidCurrentTopActivity topActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>();

            if (topActivity?.Activity is not null)
            {
                // Dialogs must be built on the UI thread of the current top activity.
                topActivity.Activity.RunOnUiThread(() =>
                {
                    // Uses the notification payload; a data-only message leaves this null.
                    var notification = message.GetNotification();
                    var notificationService = Mvx.IoCProvider.Resolve<INotification>();
                    notificationService.Notify(notification?.Title ?? title, notification?.Body ?? body);
                    Analytics.TrackEvent("Push_CaughtNotificationInApp");
                });
            }
        }
    }
}
