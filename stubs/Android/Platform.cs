// Stand-ins for the Xamarin bindings the app names beside Mono.Android: preferences, Play
// Services, Firebase (a token and pushed messages from the Device), the ZXing scanner (answered
// by the Device's `scan`), the support library's ViewPager and NotificationCompat, and
// Xamarin.Forms' Android Forms.Init.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context c) => SharedPreferences.Get(c.PackageName + "_preferences");
    }
    public class Preference : Java.Lang.Object
    {
        public string Key { get; internal set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public bool Enabled { get; set; } = true;
        internal ISharedPreferences Prefs;
    }
    public class EditTextPreference : Preference
    {
        public EditText EditText { get; internal set; }
        /// <summary>
        /// A key never stored reads as "" here, because the defaultValue from the XML is not
        /// applied, unlike Android.
        /// </summary>
        public string Text { get => Prefs.GetString(Key, ""); set => Prefs.Edit().PutString(Key, value).Commit(); }
    }
    public class SwitchPreference : Preference
    {
        public bool Checked { get => Prefs.GetBoolean(Key, false); set { if (value != Checked) Prefs.Edit().PutBoolean(Key, value).Commit(); } }
    }
    public class CheckBoxPreference : SwitchPreference { }
    /// <summary>Shows the preferences of a res/xml screen as a list; tapping one edits it.</summary>
    public class PreferenceActivity : Activity
    {
        public readonly List<Preference> Preferences = new();
        public void AddPreferencesFromResource(int xmlId)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            foreach (var (kind, key, title, def, password) in LayoutFactory.Preferences(xmlId))
            {
                // Every kind but EditTextPreference becomes a SwitchPreference, so list and
                // category entries are shown as switches, unlike Android.
                Preference p = kind == "EditTextPreference"
                    ? new EditTextPreference { EditText = new EditText(this) { TransformationMethod = password ? Android.Text.Method.PasswordTransformationMethod.Instance : null } }
                    : new SwitchPreference();
                p.Key = key; p.Title = title; p.Prefs = prefs;
                Preferences.Add(p);
            }
        }
        public Preference FindPreference(string key) => Preferences.FirstOrDefault(p => p.Key == key);
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult { public const int Success = 0, ServiceMissing = 1; }
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new();
        /// <summary>
        /// Play Services are always reported present, unlike Android, where the check can fail.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context c) => ConnectionResult.Success;
        public bool IsUserResolvableError(int code) => false;
        public string GetErrorString(int code) => "";
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object { public static FirebaseApp InitializeApp(Context c) => new(); }
}
namespace Firebase.Iid
{
    /// <summary>The device token: made once per data folder and kept there, as Firebase keeps its registration.</summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new();
        public string Token
        {
            get
            {
                var file = System.IO.Path.Combine(Host.DataDir, "fcm_token");
                if (!System.IO.File.Exists(file)) System.IO.File.WriteAllText(file, "fcm-" + Guid.NewGuid().ToString("N"));
                return System.IO.File.ReadAllText(file);
            }
        }
        /// <summary>Firebase issues a new token and tells the app's service registered for the instance-id event.</summary>
        public static void Refresh()
        {
            System.IO.File.WriteAllText(System.IO.Path.Combine(Host.DataDir, "fcm_token"), "fcm-" + Guid.NewGuid().ToString("N"));
            Host.CreateService<FirebaseInstanceIdService>("com.google.firebase.INSTANCE_ID_EVENT").OnTokenRefresh();
        }
    }
    public class FirebaseInstanceIdService : Service { public virtual void OnTokenRefresh() { } }
}
namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data, Notification notification) { Data = data; this.notification = notification; }
        readonly Notification notification;
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => notification;
        public class Notification : Java.Lang.Object { public string Title { get; set; } public string Body { get; set; } }
    }
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        /// <summary>Hands a message to the app's service registered for the messaging event.</summary>
        public static void Deliver(RemoteMessage message)
        {
            Host.CreateService<FirebaseMessagingService>("com.google.firebase.MESSAGING_EVENT").OnMessageReceived(message);
        }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions : Java.Lang.Object { public static MobileBarcodeScanningOptions Default => new(); public List<ZXing.BarcodeFormat> PossibleFormats { get; set; } }
    /// <summary>The scanner's camera is the Device: its `scan TEXT` is the code read.</summary>
    public class MobileBarcodeScanner : Java.Lang.Object
    {
        public static void Initialize(Application app) { }
        public string TopText { get; set; }
        public bool UseCustomOverlay { get; set; }
        public string BottomText { get; set; }
        bool running;
        public void ScanContinuously(MobileBarcodeScanningOptions options, Action<ZXing.Result> handler)
        {
            running = true;
            void Next() { Host.PendingPickKind = "scan"; Host.PendingPick = text => { Host.PendingPick = null; handler(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE)); if (running) Next(); }; }
            Next();
        }
        public System.Threading.Tasks.Task<ZXing.Result> Scan(MobileBarcodeScanningOptions options = null)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<ZXing.Result>();
            Host.PendingPickKind = "scan";
            Host.PendingPick = text => { Host.PendingPick = null; tcs.SetResult(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE)); };
            return tcs.Task;
        }
        /// <summary>
        /// A pending Scan task is left uncompleted when cancelled, unlike ZXing.Net.Mobile, which
        /// completes it with a null result.
        /// </summary>
        public void Cancel() { running = false; if (Host.PendingPickKind == "scan") Host.PendingPick = null; }
    }
}
namespace ZXing.Net.Mobile.Android
{
    /// <summary>The Device's scanner needs no camera permission.</summary>
    public static class PermissionsHandler
    {
        public static bool NeedsPermissionRequest(global::Android.Content.Context c) => false;
        public static System.Threading.Tasks.Task RequestPermissionsAsync(global::Android.App.Activity a) => System.Threading.Tasks.Task.CompletedTask;
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Style : Java.Lang.Object { }
        public class BigTextStyle : Style { public string Text; public BigTextStyle BigText(string t) { Text = t; return this; } }
        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new();
            public Builder(Context c, string channelId) { n.ChannelId = channelId; }
            public Builder(Context c) { }
            public Builder SetSmallIcon(int id) => this;
            public Builder SetContentTitle(string t) { n.Title = t; return this; }
            public Builder SetContentText(string t) { n.Text = t; return this; }
            public Builder SetAutoCancel(bool b) { n.AutoCancel = b; return this; }
            /// <summary>
            /// The style, like the icon and the priority, is dropped here, so big text is never
            /// kept, unlike Android.
            /// </summary>
            public Builder SetStyle(Style s) => this;
            public Builder SetContentIntent(PendingIntent p) { n.ContentIntent = p; return this; }
            public Builder SetPriority(int p) => this;
            public Notification Build() => n;
        }
    }
    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context c) => new();
        public void Notify(int id, Notification n) => NotificationManager.Instance.Notify(id, n);
    }
    /// <summary>
    /// No dialog appears and no result callback ever runs, unlike Android.
    /// </summary>
    public class ActivityCompat : Java.Lang.Object { public static void RequestPermissions(Activity a, string[] p, int code) { } }
    /// <summary>
    /// Every permission reads as granted, unlike Android, which reports what the user allowed.
    /// </summary>
    public class ContextCompat : Java.Lang.Object { public static Android.Content.PM.Permission CheckSelfPermission(Context c, string p) => Android.Content.PM.Permission.Granted; }
}
namespace Android.Support.V4.Widget { public class SwipeRefreshLayout : ViewGroup { public SwipeRefreshLayout(Context c) : base(c) { } } }
namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public void NotifyDataSetChanged() => Changed?.Invoke();
        internal Action Changed;
    }
    /// <summary>Shows one page at a time; the Device swipes with `pick ID N`.</summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        int current;
        public ViewPager(Context c) : base(c) { }
        public ViewPager(Context c, Android.Util.IAttributeSet a) : base(c, a) { }
        /// <summary>
        /// A null adapter throws NullReferenceException here, unlike Android's ViewPager, which
        /// accepts null.
        /// </summary>
        public PagerAdapter Adapter { get => adapter; set { adapter = value; adapter.Changed = () => Show(current); Show(0); } }
        public int CurrentItem { get => current; set => Show(value); }
        public int OffscreenPageLimit { get; set; }
        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public class PageSelectedEventArgs : EventArgs { public PageSelectedEventArgs(int p) { Position = p; } public int Position { get; } }
        void Show(int position)
        {
            // Only FragmentStatePagerAdapter pages are shown, and an out-of-range position is
            // ignored, unlike Android, which shows any adapter's pages and clamps the position.
            if (adapter is not Android.Support.V13.App.FragmentStatePagerAdapter fa || position < 0 || position >= adapter.Count) return;
            current = position;
            // Only the current page is built, and OffscreenPageLimit is not used, unlike Android,
            // which also keeps the neighbouring pages.
            RemoveAllViews();
            var f = fa.GetItem(position);
            var act = OwnerActivity ?? Host.Current;
            var v = f.Create(act, this);
            if (v != null) AddView(v);
            f.Start();
            PageSelected?.Invoke(this, new PageSelectedEventArgs(position));
        }
    }
}
namespace Android.Support.V13.App
{
    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        protected FragmentStatePagerAdapter(FragmentManager fm) { }
        public abstract Fragment GetItem(int position);
    }
}

namespace Xamarin.Forms
{
    /// <summary>Forms.Init of Xamarin.Forms' Android platform: sets up what DependencyService needs.</summary>
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static void Init(Activity activity, Bundle bundle)
        {
            if (IsInitialized) return;
            Device.PlatformServices = new PlatformServices();
            IsInitialized = true;
        }
        sealed class PlatformServices : Xamarin.Forms.Internals.IPlatformServices
        {
            public bool IsInvokeRequired => !Host.Loop.OnThread;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => Host.Loop.Post(action);
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public Xamarin.Forms.Internals.Ticker CreateTicker() => throw new NotSupportedException();
            /// <summary>
            /// The hash comes from string.GetHashCode, which can differ between runs, and
            /// GetMD5Hash gives the same value, unlike Xamarin.Forms, which uses MD5.
            /// </summary>
            public string GetHash(string input) => input.GetHashCode().ToString("x");
            public string GetMD5Hash(string input) => GetHash(input);
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public System.Threading.Tasks.Task<System.IO.Stream> GetStreamAsync(Uri uri, System.Threading.CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);
            public Xamarin.Forms.Internals.IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) { }
            /// <summary>
            /// The callback never runs, unlike Xamarin.Forms, which calls it after each interval
            /// until it returns false.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) { }
            public void QuitApplication() { }
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }
    }
}
namespace Xamarin.Forms.Platform.Android { public static class Platform { } }
