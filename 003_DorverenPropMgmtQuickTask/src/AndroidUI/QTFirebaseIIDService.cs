using Android.App;
using Android.Content;
using Android.Util;
using Firebase.Iid;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class QTFirebaseIIDService : FirebaseInstanceIdService
    {
        // The refreshed token is written to the debug log, and SendRegistrationToServer registers
        // the device again through MainActivity.
        const string TAG = "QTFirebaseIIDService";

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed Token:" + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        void SendRegistrationToServer(string token)
        {
            MainActivity.AllAboutGCM(this);
        }

    }
}
