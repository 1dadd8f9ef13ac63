/*
 * Launch screen that initialises Xamarin.Forms, logs the intent's extras, checks Google Play
 * services, creates the notification channel, writes the FCM token to the console and then starts
 * Login. NoHistory drops it from the back stack, so pressing back in Login does not return here.
 */
using System;

using Android.App;

using Android.OS;
using Android.Preferences;
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Gms.Common;
using Firebase.Iid;
using Firebase.Messaging;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashScreen : Activity
    {
        static readonly string TAG = "SplashScreen";

        /// <summary>
        /// Channel ID and notification ID are internal, so other classes in this assembly can post
        /// to the same channel.
        /// </summary>
        internal static readonly string CHANNEL_ID = "QuickTask_Notification_Channel";

        internal static readonly int NOTIFICATION_ID = 100;
        Intent loginactivity;

        protected override void OnCreate(Bundle bundle)
        {
            Xamarin.Forms.Forms.Init(this, bundle);

            base.OnCreate(bundle);

            if (Intent.Extras != null)
            {
                // Each extra is read as a string and logged at debug level under the SplashScreen
                // tag.
                foreach (var key in Intent.Extras.KeySet())
                {
                    var value = Intent.Extras.GetString(key);
                    Log.Debug(TAG, "Key: {0} Value: {1}", key, value);
                }
            }

            // The result is ignored and Login starts either way. A non-resolvable error has also
            // called Finish.
            IsPlayServicesAvailable();

            CreateNotificationChannel();

            getFCMToken();

            loginactivity = new Intent(this, typeof(Login));
            loginactivity.AddFlags(ActivityFlags.ClearTop);
            StartActivity(loginactivity);

        }

        private void getFCMToken()
        {
            // Reads the current token and the fcm_notification string and writes both to the
            // console. Nothing is stored or sent.
            string likely_token = FirebaseInstanceId.Instance.Token;

            string expected_token = GetString(Resource.String.fcm_notification);

            Console.Write(likely_token);
            Console.Write(expected_token);


        }

        public bool IsPlayServicesAvailable()
        {
            // Returns true only for ConnectionResult.Success. A user-resolvable error is written
            // to the console; any other error finishes this activity.
            int resultCode =
            GoogleApiAvailability
             .Instance
             .IsGooglePlayServicesAvailable(this);

            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Console.Write(GoogleApiAvailability.Instance.GetErrorString(resultCode));
                }
                else
                {
                    Finish();
                }

                return false;
            }
            else
            {
                return true;
            }
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // Creating a channel whose ID already exists does no harm, so this can run on every
            // launch.
            var channel = new NotificationChannel(CHANNEL_ID,
                                                  "FCM Notifications",
                                                  NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }



    }
}
