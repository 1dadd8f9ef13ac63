// Stand-in for Android.App: activities with their lifecycle and results, the action bar,
// dialogs, fragments, notifications and the attributes Xamarin reads from the classes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }
    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
    [Flags] public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000, Immutable = 0x4000000 }
    [Flags] public enum ActionBarDisplayOptions { ShowCustom = 16, ShowHome = 2, ShowTitle = 8, UseLogo = 1, HomeAsUp = 4 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public int Icon { get; set; }
        public string ParentActivity { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { public string Name { get; set; } public bool Exported { get; set; } public string Label { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPath { get; set; }
        public string DataPathPrefix { get; set; }
        public string Label { get; set; }
        public int Priority { get; set; }
    }
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true)]
    public class MetaDataAttribute : Attribute { public MetaDataAttribute(string name) { } public string Value { get; set; } public string Resource { get; set; } }
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute { public string Label { get; set; } public string Icon { get; set; } public string Theme { get; set; } }

    public class Application : ContextWrapper
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : ContextWrapper
    {
        Intent intent;
        View content;
        internal Activity ResultTo;
        internal int RequestCode = -1;
        internal Result ResultCodeValue = Result.Canceled;
        internal Intent ResultData;
        public IMenu OptionsMenu { get; internal set; }
        internal readonly HashSet<View> ContextMenuViews = new();
        readonly Dictionary<int, Dialog> managedDialogs = new();
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public Intent Intent { get => intent; set => intent = value; }
        public ActionBar ActionBar { get; } = new ActionBar();
        public Window Window { get; }
        public FragmentManager FragmentManager { get; }
        public MenuInflater MenuInflater => new MenuInflater(this);
        public IWindowManager WindowManager => Android.Views.WindowManager.Instance;
        public View ContentView => content;
        public string Title { get; set; }
        public Java.Lang.ICharSequence TitleFormatted { get; set; }
        public Activity CallingActivity => ResultTo;
        public Activity Parent => null;
        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }
        public ComponentName ComponentName => new ComponentName(this, GetType());
        public Application Application => (Application)Android.App.Application.Context;
        public Activity() { Window = new Window(this); FragmentManager = new FragmentManager(this); }

        internal void Attach(Intent i, Activity from, int requestCode)
        {
            intent = i; ResultTo = from; RequestCode = requestCode;
            Title = GetType().GetCustomAttributes(typeof(ActivityAttribute), false).OfType<ActivityAttribute>().FirstOrDefault()?.Label ?? GetType().Name;
        }
        internal void DoCreate() { OnCreate(null); foreach (var f in FragmentManager.Added.ToList()) f.Start(); DoStartResume(); }
        void DoStartResume()
        {
            if (IsFinishing) return;
            OnStart(); OnResume();
            if (OptionsMenu == null && !IsFinishing) InvalidateOptionsMenu();
        }
        internal void DoRestart() { OnRestart(); DoStartResume(); }
        internal void DoPause() => OnPause();
        internal void DoNewIntent(Intent i) => OnNewIntent(i);
        internal void DoStop() => OnStop();
        internal void DoDestroy() { IsDestroyed = true; OnDestroy(); }
        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual Dialog OnCreateDialog(int id) => null;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
        public virtual void OnAttachedToWindow() { }

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public void SetContentView(View view) { content = view; view.AttachTo(this); }
        public View FindViewById(int id) => Window.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void RunOnUiThread(Action action) { if (Host.Loop.OnThread) action(); else Host.Loop.Post(action); }
        public void RunOnUiThread(Java.Lang.IRunnable r) => RunOnUiThread(r.Run);
        public override void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode);
        public void StartActivityForResult(Type type, int requestCode) => StartActivityForResult(new Intent(this, type), requestCode);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual void Finish() { if (IsFinishing) return; IsFinishing = true; Host.Finish(this); }
        public void FinishAffinity() { foreach (var a in Host.Stack.ToList()) a.Finish(); }
        public void SetResult(Result resultCode) { ResultCodeValue = resultCode; }
        public void SetResult(Result resultCode, Intent data) { ResultCodeValue = resultCode; ResultData = data; }
        public void RegisterForContextMenu(View view) => ContextMenuViews.Add(view);
        public void UnregisterForContextMenu(View view) => ContextMenuViews.Remove(view);
        public void OpenContextMenu(View view) => Host.OpenContextMenu(this, view, null);
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public void InvalidateOptionsMenu() { OptionsMenu = new Menu(this); OnCreateOptionsMenu(OptionsMenu); OnPrepareOptionsMenu(OptionsMenu); }
        public void SetTitle(int resId) => Title = GetString(resId);
        /// <summary>
        /// Asks nothing and never calls OnRequestPermissionsResult, unlike Android, which prompts
        /// the user and later reports the outcome through that callback.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) { }
        /// <summary>
        /// Always false here, while Android can return true after an earlier denial.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;
        public void ShowDialog(int id)
        {
            if (!managedDialogs.TryGetValue(id, out var d)) { d = OnCreateDialog(id); if (d == null) return; managedDialogs[id] = d; }
            d.Show();
        }
        public void DismissDialog(int id) { if (managedDialogs.TryGetValue(id, out var d)) d.Dismiss(); }
        public void RemoveDialog(int id) { if (managedDialogs.Remove(id, out var d)) d.Dismiss(); }
        public void SetTheme(int resid) { }
        public bool RequestWindowFeature(WindowFeatures f) => true;
        /// <summary>
        /// Android queries the provider behind the URI. This stub answers only file URIs, with a
        /// one-row cursor whose _data column holds the file path and every other column 0, and
        /// gives null for any other scheme.
        /// </summary>
        public Android.Database.ICursor ManagedQuery(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            uri.Scheme == "file" ? new Android.Database.MatrixCursor(projection, projection.Select(c => c == "_data" ? (object)uri.Path : 0).ToArray()) : null;
        /// <summary>
        /// Does nothing here, whereas Android moves the task to the back.
        /// </summary>
        public void MoveTaskToBack(bool nonRoot) { }
    }

    public class ActionBar : Java.Lang.Object
    {
        public View CustomView { get; private set; }
        public bool IsShowing { get; private set; } = true;
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public ActionBarDisplayOptions DisplayOptions { get; set; }
        public void SetIcon(int resId) { }
        public void SetIcon(Android.Graphics.Drawables.Drawable d) { }
        public void SetLogo(int resId) { }
        public void SetCustomView(int resId) => SetCustomView(Host.Current.LayoutInflater.Inflate(resId, null));
        public void SetCustomView(View v) { CustomView = v; if (owner != null) v.AttachTo(owner); }
        public void SetCustomView(View v, LayoutParams p) => SetCustomView(v);
        public void SetDisplayShowCustomEnabled(bool b) { }
        public void SetDisplayShowTitleEnabled(bool b) { }
        public void SetDisplayShowHomeEnabled(bool b) { }
        public void SetDisplayUseLogoEnabled(bool b) { }
        public void SetDisplayHomeAsUpEnabled(bool b) { }
        public void SetHomeButtonEnabled(bool b) { }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
        public void SetTitle(int resId) { }
        public void Hide() => IsShowing = false;
        public void Show() => IsShowing = true;
        internal Activity owner;
        public class LayoutParams : ViewGroup.LayoutParams { public LayoutParams(int w, int h) : base(w, h) { } public LayoutParams(int w, int h, GravityFlags g) : base(w, h) { } }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        protected readonly Context context;
        public Activity Owner { get; }
        public string TitleText { get; set; }
        public string MessageText { get; set; }
        public View View { get; set; }
        public bool IsCancelable { get; private set; } = true;
        public bool IsShowing { get; private set; }
        public Window Window { get; }
        /// <summary>The buttons shown, in order, with what pressing each does.</summary>
        public readonly List<(int which, string text, EventHandler<DialogClickEventArgs> handler)> Buttons = new();
        public string[] Items;
        public EventHandler<DialogClickEventArgs> ItemHandler;
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;
        public Dialog(Context context) { this.context = context; Owner = context as Activity ?? Host.Current; Window = new Window(Owner); }
        public Context Context => context;
        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            if (!Host.Dialogs.Contains(this)) Host.Dialogs.Add(this);
            View?.AttachTo(Owner);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }
        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Host.Dialogs.Remove(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        public void Cancel() { CancelEvent?.Invoke(this, EventArgs.Empty); Dismiss(); }
        /// <summary>
        /// Android's Hide only makes the dialog invisible, keeping it for a later Show and running
        /// no dismiss listener. Here it fully dismisses, so DismissEvent fires and the dialog
        /// leaves Host.Dialogs.
        /// </summary>
        public void Hide() => Dismiss();
        public void SetCancelable(bool b) => IsCancelable = b;
        public void SetCanceledOnTouchOutside(bool b) { }
        public void SetTitle(string t) => TitleText = t;
        public void SetTitle(int resId) => TitleText = context.GetString(resId);
        public void SetMessage(string m) => MessageText = m;
        public void SetContentView(View v) => View = v;
        public void SetContentView(int resId) => View = context.LayoutInflater.Inflate(resId, null);
        public View FindViewById(int id) => View?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons.RemoveAll(b => b.which == which);
            Buttons.Add((which, text, handler));
        }
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Positive, text, handler);
        /// <summary>
        /// Returns a fresh Button holding only the text on each call, so changes to it never reach
        /// the dialog, and a missing button gives one with null text. Android returns the dialog's
        /// own button view, or null.
        /// </summary>
        public Button GetButton(int which) => new Button(context) { Text = Buttons.FirstOrDefault(b => b.which == which).text };
        /// <summary>Presses a button as a user would: its handler runs, then the dialog closes.</summary>
        public void Press(int index)
        {
            var b = Buttons[index];
            b.handler?.Invoke(this, new DialogClickEventArgs(b.which));
            Dismiss();
        }
        public void Choose(int item)
        {
            ItemHandler?.Invoke(this, new DialogClickEventArgs(item));
            Dismiss();
        }
    }
    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }
        public void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)which, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Negative, text, handler);
        public void SetIcon(int resId) { }
        public void SetView(View v) => View = v;
        public Button GetButton(DialogButtonType which) => GetButton((int)which);
        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;
            public Builder(Context context) { d = new AlertDialog(context); }
            /// <summary>
            /// The theme is ignored.
            /// </summary>
            public Builder(Context context, int theme) : this(context) { }
            public Builder SetTitle(string t) { d.TitleText = t; return this; }
            public Builder SetTitle(int resId) { d.TitleText = d.context.GetString(resId); return this; }
            public Builder SetMessage(string m) { d.MessageText = m; return this; }
            public Builder SetMessage(int resId) { d.MessageText = d.context.GetString(resId); return this; }
            public Builder SetIcon(int resId) => this;
            public Builder SetCancelable(bool b) { d.SetCancelable(b); return this; }
            public Builder SetView(View v) { d.View = v; return this; }
            public Builder SetView(int resId) { d.View = d.context.LayoutInflater.Inflate(resId, null); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> h) { d.SetButton((int)DialogButtonType.Positive, text, h); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> h) { d.SetButton((int)DialogButtonType.Negative, text, h); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> h) { d.SetButton((int)DialogButtonType.Neutral, text, h); return this; }
            public Builder SetPositiveButton(int resId, EventHandler<DialogClickEventArgs> h) => SetPositiveButton(d.context.GetString(resId), h);
            public Builder SetNegativeButton(int resId, EventHandler<DialogClickEventArgs> h) => SetNegativeButton(d.context.GetString(resId), h);
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> h) { d.Items = items; d.ItemHandler = h; return this; }
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener l) { d.DismissEvent += (s, e) => l.OnDismiss(d); return this; }
            /// <summary>
            /// Hands back the same dialog on every call, so Create after Show gives the dialog
            /// already shown, whereas Android builds a new dialog each time.
            /// </summary>
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
            public event EventHandler DismissEvent { add => d.DismissEvent += value; remove => d.DismissEvent -= value; }
        }
    }
    public interface IDialogInterfaceOnDismissListener : IJavaObject { void OnDismiss(IDialogInterface dialog); }

    public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }
    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
        public int Max { get; set; }
        public int Progress { get; set; }
        public void SetProgressStyle(ProgressDialogStyle s) { }
        public void SetProgressDrawable(Android.Graphics.Drawables.Drawable d) { }
        public static ProgressDialog Show(Context c, string title, string message) { var p = new ProgressDialog(c) { TitleText = title, MessageText = message }; p.Show(); return p; }
        /// <summary>
        /// The indeterminate and cancelable arguments are dropped, while Android applies both.
        /// </summary>
        public static ProgressDialog Show(Context c, string title, string message, bool indeterminate, bool cancelable) => Show(c, title, message);
    }

    public class DatePickerDialog : AlertDialog
    {
        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int y, int m, int d) { Year = y; MonthOfYear = m; DayOfMonth = d; Date = new DateTime(y, m + 1, d); }
            public int Year { get; } public int MonthOfYear { get; } public int DayOfMonth { get; } public DateTime Date { get; }
        }
        readonly EventHandler<DateSetEventArgs> callBack;
        public DatePicker DatePicker { get; }
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            this.callBack = callBack;
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            TitleText = "Set date";
            // As on Android: OK reports the picked date to the callback, unless the app sets its own positive button.
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }
        public void UpdateDate(int year, int month, int day) => DatePicker.UpdateDate(year, month, day);
        /// <summary>The Device's `date Y M D` (month from 1): the picker is set and the positive button pressed.</summary>
        public void Answer(int year, int month, int day)
        {
            DatePicker.UpdateDate(year, month - 1, day);
            Press(Buttons.FindIndex(b => b.which == (int)DialogButtonType.Positive));
        }
    }
    public class TimePickerDialog : AlertDialog
    {
        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int h, int m) { HourOfDay = h; Minute = m; }
            public int HourOfDay { get; } public int Minute { get; }
        }
        readonly EventHandler<TimeSetEventArgs> callBack;
        /// <summary>
        /// The starting time and the 24-hour flag are ignored, and no OK or Cancel button is added
        /// as on Android, so only Answer reaches the callback.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            this.callBack = callBack; TitleText = "Set time";
        }
        public void UpdateTime(int h, int m) { }
        public void Answer(int hour, int minute) { callBack?.Invoke(this, new TimeSetEventArgs(hour, minute)); Dismiss(); }
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Bundle Arguments { get; set; }
        public View View { get; internal set; }
        public FragmentManager FragmentManager => Activity?.FragmentManager;
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public bool IsAdded => Activity != null;
        public Context Context => Activity;
        public virtual void OnAttach(Activity activity) { }
        public virtual void OnAttach(Context context) { if (context is Activity a) OnAttach(a); }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public string GetString(int resId) => Activity.GetString(resId);
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public void StartActivity(Intent i) => Activity.StartActivity(i);
        internal View Create(Activity activity, ViewGroup container)
        {
            Activity = activity;
            OnAttach((Context)activity); OnCreate(Arguments);
            View = OnCreateView(activity.LayoutInflater, container, null);
            if (View != null) OnViewCreated(View, null);
            return View;
        }
        internal bool Started;
        internal void Start() { if (Started) return; Started = true; OnActivityCreated(null); OnStart(); OnResume(); }
    }
    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public void SetStyle(DialogFragmentStyle style, int theme) { }
        public virtual void Show(FragmentManager manager, string tag)
        {
            Activity = manager.Owner; Tag = tag;
            OnAttach((Context)Activity); OnCreate(Arguments);
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            Dialog.DismissEvent += (s, e) => OnDismiss(Dialog);
            manager.Added.Add(this);
            Dialog.Show();
            OnStart(); OnResume();
        }
        public void Show(FragmentTransaction t, string tag) => Show(t.Manager, tag);
        public virtual void Dismiss() => Dialog?.Dismiss();
        public virtual void OnDismiss(IDialogInterface dialog) { FragmentManager?.Added.Remove(this); }
    }
    public enum DialogFragmentStyle { Normal = 0, NoTitle = 1, NoFrame = 2, NoInput = 3 }
    public class FragmentManager : Java.Lang.Object
    {
        internal readonly Activity Owner;
        internal readonly List<Fragment> Added = new();
        public FragmentManager(Activity owner) { Owner = owner; }
        public Fragment FindFragmentById(int id) => Added.FirstOrDefault(f => f.Id == id);
        public Fragment FindFragmentByTag(string tag) => Added.FirstOrDefault(f => f.Tag == tag);
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public bool ExecutePendingTransactions() => true;
    }
    public class FragmentTransaction : Java.Lang.Object
    {
        internal readonly FragmentManager Manager;
        internal FragmentTransaction(FragmentManager m) { Manager = m; }
        /// <summary>
        /// Runs at once rather than when Commit is called as on Android, so the fragment's
        /// lifecycle has already run when Add returns.
        /// </summary>
        public FragmentTransaction Add(int containerId, Fragment f, string tag = null)
        {
            f.Tag = tag; f.Id = containerId; Manager.Added.Add(f);
            var v = f.Create(Manager.Owner, Manager.Owner.FindViewById<ViewGroup>(containerId));
            if (v != null) Manager.Owner.FindViewById<ViewGroup>(containerId)?.AddView(v);
            f.Start();
            return this;
        }
        public FragmentTransaction Replace(int containerId, Fragment f, string tag = null)
        {
            Manager.Owner.FindViewById<ViewGroup>(containerId)?.RemoveAllViews();
            Manager.Added.RemoveAll(x => x.Id == containerId);
            return Add(containerId, f, tag);
        }
        /// <summary>
        /// Only drops the fragment from the list: its view stays in the container and none of its
        /// pause, stop, destroy or detach callbacks run, unlike Android.
        /// </summary>
        public FragmentTransaction Remove(Fragment f) { Manager.Added.Remove(f); return this; }
        /// <summary>
        /// Ignored, so Back never reverses a transaction as it would on Android.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) => this;
        /// <summary>
        /// Always 0, whereas Android returns the back stack entry id, or a negative number when the
        /// transaction was not added to the back stack.
        /// </summary>
        public int Commit() => 0;
        public int CommitAllowingStateLoss() => 0;
    }

    public class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
    }
    public class IntentService : Service { }

    public class SearchManager : Java.Lang.Object
    {
        /// <summary>
        /// Always null here, while Android returns the searchable configuration when the activity
        /// declares one.
        /// </summary>
        public SearchableInfo GetSearchableInfo(ComponentName name) => null;
    }
    public class SearchableInfo : Java.Lang.Object { }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }
        /// <summary>
        /// Request code and flags are ignored, so each call gives a new object, where Android may
        /// reuse or update a matching one.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, int flags) => new PendingIntent { Intent = intent };
        public void Send() => Host.StartActivity(Host.Current, Intent, -1);
    }
    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Importance is not kept.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; }
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) : this(id, name?.ToString(), importance) { }
        public string Id { get; } public string Name { get; }
        public string Description { get; set; }
    }
    public class Notification : Java.Lang.Object
    {
        public string Title, Text, ChannelId;
        public PendingIntent ContentIntent;
        public bool AutoCancel;
    }
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new();
        public readonly Dictionary<string, NotificationChannel> Channels = new();
        public void CreateNotificationChannel(NotificationChannel c) { if (!Channels.ContainsKey(c.Id)) Channels[c.Id] = c; }
        /// <summary>
        /// The id is ignored, so posting twice with one id adds two notifications, where Android
        /// replaces the first.
        /// </summary>
        public void Notify(int id, Notification n) => Host.Notifications.Add(n);
        /// <summary>
        /// Does nothing here, whereas Android removes the notification with that id.
        /// </summary>
        public void Cancel(int id) { }
        public void CancelAll() => Host.Notifications.Clear();
    }
}
