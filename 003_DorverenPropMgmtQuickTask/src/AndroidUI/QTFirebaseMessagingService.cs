/*
 * Turns each incoming Firebase message into a local notification that opens SplashScreen when
 * tapped. OnMessageReceived takes the body of the message's notification part, which is null when
 * the message has none, and passes it with the data payload to SendNotification. There, every data
 * entry is copied into the launch intent's extras, so the splash screen receives the payload. The
 * data keys "body" and "title" replace the notification body and the default title. The
 * notification is posted under SplashScreen's channel and a fixed notification id.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Firebase.Messaging;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using Android.Graphics;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class QTFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";


        public override void OnMessageReceived(RemoteMessage message)
        {
            RemoteMessage.Notification notification = message.GetNotification();

            string messageBody = message.GetNotification()?.Body;
            SendNotification(messageBody, message.Data);   
        }


 
        void SendNotification(string messageBody, IDictionary<string, string> data)
        {
            var title = "Dorveren Property Management - QuickTask";
            var intent = new Intent(this, typeof(SplashScreen));
            intent.AddFlags(ActivityFlags.ClearTop);
            foreach (string key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
                if (key == "body")
                    messageBody = data[key];
                if (key == "title")
                    title = data[key];
            }
            var pendingIntent = PendingIntent.GetActivity(this, SplashScreen.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot);

            var notificationBuilder = new NotificationCompat.Builder(this, SplashScreen.CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.qticon)
                .SetContentTitle(title)
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(messageBody))
                .SetContentIntent(pendingIntent);
            
            var notificationManager = NotificationManagerCompat.From(this);

            // Notify with an id that is already showing replaces that notification, so a newer
            // message overwrites the older one instead of adding a second entry.
            notificationManager.Notify(SplashScreen.NOTIFICATION_ID, notificationBuilder.Build());
        }


    }
}
