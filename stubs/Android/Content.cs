// Stand-in for Android.OS and Android.Content: Bundle and Intent carry values in memory;
// SharedPreferences live in a JSON file in the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new();
        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.Map) Map[kv.Key] = kv.Value; }
        public ICollection<string> KeySet() => Map.Keys.ToList();
        public bool ContainsKey(string key) => Map.ContainsKey(key);
        public bool IsEmpty => Map.Count == 0;
        public int Size() => Map.Count;
        public void Remove(string key) => Map.Remove(key);
        public object Get(string key) => Map.TryGetValue(key, out var v) ? v : null;
        public string GetString(string key) => Get(key)?.ToString();
        /// <summary>
        /// Android returns the default both when the key is missing and when it holds null or a
        /// non-string. Here a stored null gives null, and any other stored value comes back through
        /// ToString.
        /// </summary>
        public string GetString(string key, string def) => Map.ContainsKey(key) ? GetString(key) : def;
        public int GetInt(string key, int def = 0) => Get(key) is int i ? i : def;
        public long GetLong(string key, long def = 0) => Get(key) is long i ? i : def;
        public bool GetBoolean(string key, bool def = false) => Get(key) is bool b ? b : def;
        public void PutString(string key, string value) => Map[key] = value;
        public void PutInt(string key, int value) => Map[key] = value;
        public void PutLong(string key, long value) => Map[key] = value;
        public void PutBoolean(string key, bool value) => Map[key] = value;
        public void PutAll(Bundle b) { foreach (var kv in b.Map) Map[kv.Key] = kv.Value; }
    }
    public interface IParcelable : IJavaObject { }
    public enum BuildVersionCodes { Base = 1, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29 }
    public static class Build
    {
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Q; public static string Release => "10"; }
        public static string Model => "Device";
        public static string Manufacturer => "Text";
    }
    public static class Environment
    {
        public static string DirectoryPictures => "Pictures";
        public static Java.IO.File ExternalStorageDirectory => new(Path.Combine(Host.DataDir, "sdcard"));
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new(Path.Combine(Host.DataDir, "sdcard", type));
    }
    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => MainLooper;
    }
    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        /// <summary>
        /// The looper is ignored, and every post goes to Host.Loop.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Action a) { Host.Loop.Post(a); return true; }
        public bool PostDelayed(Action a, long ms) { Host.Loop.PostDelayed(a, ms); return true; }
        public bool Post(Java.Lang.IRunnable r) => Post(r.Run);
        public bool PostDelayed(Java.Lang.IRunnable r, long ms) => PostDelayed(r.Run, ms);
    }
    public class AsyncTask : Java.Lang.Object { }
}

namespace Android.Content
{
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, SingleTop = 0x20000000, NoHistory = 0x40000000, ClearTask = 0x8000, ReorderToFront = 0x20000, ClearWhenTaskReset = 0x80000, GrantReadUriPermission = 1 }
    public enum FileCreationMode { Private = 0, Append = 0x8000 }

    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW", ActionPick = "android.intent.action.PICK", ActionMain = "android.intent.action.MAIN",
            ActionChooser = "android.intent.action.CHOOSER", ActionGetContent = "android.intent.action.GET_CONTENT",
            CategoryDefault = "android.intent.category.DEFAULT", CategoryBrowsable = "android.intent.category.BROWSABLE", CategoryLauncher = "android.intent.category.LAUNCHER",
            ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS", ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE";
        Android.OS.Bundle extras;
        public Type ComponentType { get; set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { ComponentType = type; }
        public Intent(Context context, Java.Lang.Class cls) { ComponentType = cls.Type; }
        /// <summary>
        /// Type is not copied, unlike Android's copy constructor, which carries the type over with
        /// the other fields.
        /// </summary>
        public Intent(Intent o) { ComponentType = o.ComponentType; Action = o.Action; Data = o.Data; Flags = o.Flags; if (o.extras != null) extras = new Android.OS.Bundle(o.extras); }
        public Android.OS.Bundle Extras => extras == null ? null : new Android.OS.Bundle(extras);
        Android.OS.Bundle E => extras ??= new Android.OS.Bundle();
        Intent Put(string key, object value) { E.Map[key] = value; return this; }
        public Intent PutExtra(string key, string value) => Put(key, value);
        public Intent PutExtra(string key, int value) => Put(key, value);
        public Intent PutExtra(string key, long value) => Put(key, value);
        public Intent PutExtra(string key, bool value) => Put(key, value);
        public Intent PutExtra(string key, double value) => Put(key, value);
        public Intent PutExtra(string key, string[] value) => Put(key, value);
        public Intent PutExtra(string key, Android.OS.IParcelable value) => Put(key, value);
        public Intent PutExtra(string key, Android.OS.IParcelable[] value) => Put(key, value);
        public Intent PutExtra(string key, Android.OS.Bundle value) => Put(key, value);
        public Intent PutExtras(Android.OS.Bundle b) { E.PutAll(b); return this; }
        public Intent PutExtras(Intent i) { if (i.extras != null) E.PutAll(i.extras); return this; }
        public void RemoveExtra(string key) => extras?.Map.Remove(key);
        public bool HasExtra(string key) => extras?.Map.ContainsKey(key) == true;
        public string GetStringExtra(string key) => extras?.Get(key)?.ToString();
        public int GetIntExtra(string key, int def) => extras?.Get(key) is int i ? i : def;
        public long GetLongExtra(string key, long def) => extras?.Get(key) is long i ? i : def;
        public bool GetBooleanExtra(string key, bool def) => extras?.Get(key) is bool b ? b : def;
        public double GetDoubleExtra(string key, double def) => extras?.Get(key) is double b ? b : def;
        public string[] GetStringArrayExtra(string key) => extras?.Get(key) as string[];
        public Android.OS.Bundle GetBundleExtra(string key) => extras?.Get(key) as Android.OS.Bundle;
        public Java.Lang.Object GetParcelableExtra(string key) => extras?.Get(key) as Java.Lang.Object;
        public Android.OS.IParcelable[] GetParcelableArrayExtra(string key) => extras?.Get(key) as Android.OS.IParcelable[];
        public Intent AddFlags(ActivityFlags f) { Flags |= f; return this; }
        public Intent SetFlags(ActivityFlags f) { Flags = f; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri uri) { Data = uri; return this; }
        public Intent SetDataAndType(Android.Net.Uri uri, string type) { Data = uri; Type = type; return this; }
        /// <summary>
        /// The category is dropped, not recorded as on Android.
        /// </summary>
        public Intent AddCategory(string c) => this;
        public Intent SetClass(Context c, Type t) { ComponentType = t; return this; }
        /// <summary>
        /// The title is not stored under ExtraTitle as Android stores it, so only the target intent
        /// reaches the chooser.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target);
        public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence title) => CreateChooser(target, title?.ToString());
    }

    public interface IDialogInterface : IJavaObject { void Dismiss(); void Cancel(); }
    public interface IDialogInterfaceOnClickListener : IJavaObject { void OnClick(IDialogInterface dialog, int which); }
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
    public interface ISharedPreferencesOnSharedPreferenceChangeListener : IJavaObject
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }
    public interface ISharedPreferences : IJavaObject
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        bool Contains(string key);
        IDictionary<string, object> All { get; }
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener l);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener l);
    }
    public interface ISharedPreferencesEditor : IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences kept in data/shared_prefs/NAME.json; one instance per name, as on Android.</summary>
    public sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new();
        readonly string file;
        readonly Dictionary<string, JsonElement> values;
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new();
        SharedPreferences(string file)
        {
            this.file = file;
            values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new();
        }
        public static SharedPreferences Get(string name)
        {
            var file = Path.Combine(Host.DataDir, "shared_prefs", name + ".json");
            lock (open) return open.TryGetValue(file, out var p) ? p : open[file] = new SharedPreferences(file);
        }
        /// <summary>
        /// Getters here return the default when the stored value has another type, whereas Android
        /// throws ClassCastException.
        /// </summary>
        public string GetString(string key, string d) => values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : d;
        public bool GetBoolean(string key, bool d) => values.TryGetValue(key, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) ? v.GetBoolean() : d;
        public int GetInt(string key, int d) => values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : d;
        public long GetLong(string key, long d) => values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt64() : d;
        public bool Contains(string key) => values.ContainsKey(key);
        /// <summary>
        /// Every value comes back as a string, while Android keeps each value's own type.
        /// </summary>
        public IDictionary<string, object> All => values.ToDictionary(kv => kv.Key, kv => (object)kv.Value.ToString());
        public ISharedPreferencesEditor Edit() => new Editor(this);
        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener l) => listeners.Add(l);
        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener l) => listeners.Remove(l);
        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences p;
            readonly Dictionary<string, object> changes = new();
            bool clear;
            public Editor(SharedPreferences p) { this.p = p; }
            ISharedPreferencesEditor Put(string k, object v) { changes[k] = v; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { clear = true; return this; }
            /// <summary>
            /// Writes the file at once, as Commit does, whereas Android's Apply writes in the
            /// background.
            /// </summary>
            public void Apply() => Commit();
            public bool Commit()
            {
                if (clear) p.values.Clear();
                foreach (var (k, v) in changes)
                    if (v == null) p.values.Remove(k); else p.values[k] = JsonSerializer.SerializeToElement(v);
                Directory.CreateDirectory(Path.GetDirectoryName(p.file));
                File.WriteAllText(p.file, JsonSerializer.Serialize(p.values));
                foreach (var k in changes.Keys) foreach (var l in p.listeners.ToList()) l.OnSharedPreferenceChanged(p, k);
                return true;
            }
        }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification", WindowService = "window", InputMethodService = "input_method",
            SearchService = "search", TelephonyService = "phone", LocationService = "location", ConnectivityService = "connectivity", WifiService = "wifi";
        public virtual Resources Resources => Resources.Instance;
        public virtual Context ApplicationContext => Application.Context;
        public virtual string PackageName => "dorveren.propmgmt.quicktask";
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual AssetManager Assets => AssetManager.Instance;
        public virtual Android.Views.LayoutInflater LayoutInflater => new Android.Views.LayoutInflater(this);
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Java.IO.File FilesDir => new(Host.DataDir);
        public virtual Java.IO.File CacheDir => new(Path.Combine(Host.DataDir, "cache"));
        public virtual Android.Content.Res.Resources.Theme Theme => null;
        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] args) => string.Format(Resources.GetString(resId), args);
        public Java.Lang.ICharSequence GetText(int resId) => new Java.Lang.String(Resources.GetString(resId));
        /// <summary>
        /// The mode is ignored.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
        public virtual object GetSystemService(string name) => name switch
        {
            NotificationService => NotificationManager.Instance,
            WindowService => Android.Views.WindowManager.Instance,
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            SearchService => new SearchManager(),
            _ => null,
        };
        public virtual void StartActivity(Intent intent) => Host.StartActivity(this as Activity ?? Host.Current, intent, -1);
        /// <summary>
        /// Starts nothing, just as SendBroadcast below sends nothing.
        /// </summary>
        public virtual void StartService(Intent intent) { }
        public virtual void SendBroadcast(Intent intent) { }
        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) => new(set, attrs);
        /// <summary>
        /// Always Granted, whereas Android reports Denied until the user grants the permission.
        /// </summary>
        public Android.Content.PM.Permission CheckSelfPermission(string permission) => Android.Content.PM.Permission.Granted;
    }
    public class ContextWrapper : Context { }
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new();
        /// <summary>
        /// Opens the URI's path as a local file whatever the scheme, while Android resolves content
        /// URIs through their provider.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
        /// <summary>
        /// Always null here.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] args, string sort) => null;
    }
    public class ContentValues : Java.Lang.Object { public void Put(string k, string v) { } }
    public class BroadcastReceiver : Java.Lang.Object { }
    public class ComponentName : Java.Lang.Object { public ComponentName(Context c, Type t) { } }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, Nosensor = 5, SensorPortrait = 7, FullSensor = 10, Locked = 14 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    [Flags] public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, KeyboardHidden = 0x20, Keyboard = 0x10, Locale = 4 }
    [Flags] public enum PackageInfoFlags { MatchDefaultOnly = 0x10000, Activities = 1 }
    public class ResolveInfo : Java.Lang.Object { }
    public class PackageInfo : Java.Lang.Object { public string VersionName => "1.0"; public int VersionCode => 1; }
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new();
        /// <summary>The Device can answer camera, gallery and chooser intents, so one handler is there for each.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo> { new ResolveInfo() };
        public PackageInfo GetPackageInfo(string name, PackageInfoFlags flags) => new PackageInfo();
        public PackageInfo GetPackageInfo(string name, int flags) => new PackageInfo();
        /// <summary>
        /// Reports every feature as present.
        /// </summary>
        public bool HasSystemFeature(string name) => true;
        public const string FeatureCamera = "android.hardware.camera";
    }
}
