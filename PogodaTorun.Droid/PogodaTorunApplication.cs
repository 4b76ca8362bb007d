/*
 * Application subclass that creates the high-importance channel used for push notifications when
 * the process starts, before any activity runs. Channels exist only from Android 8.0 (API 26), so
 * older versions skip the step.
 */
using System;
using Android.App;
using Android.OS;

namespace PogodaTorun.Droid
{
    [Application]
    public class PogodaTorunApplication : Application
    {
        /// <summary>
        /// The handle constructor lets the Android runtime create the managed instance for the Java
        /// application object.
        /// </summary>
        public PogodaTorunApplication(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public override void OnCreate()
        {
            base.OnCreate();

            //Needed for fcm
            CreateNotificationChannel(DroidNotificationHub.GLOBAL_PUSH_CHANNEL_ID, Application.Context.GetString(Resource.String.global_push_channel));
        }


        private void CreateNotificationChannel(string channelId, string channelName)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(channelId, channelName, NotificationImportance.High);

                // Public visibility lets the full notification content show on the lock screen.
                channel.LockscreenVisibility = NotificationVisibility.Public;

                var notificationManager = Application.Context.GetSystemService(NotificationService) as NotificationManager;

                // Running this on every start does no harm: an existing channel with this ID keeps
                // its importance, and at most its name is updated.
                notificationManager.CreateNotificationChannel(channel);
            }
        }
    }
}
