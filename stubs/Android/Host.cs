// Stand-in for the Android OS around the app: one UI thread with its message loop and
// SynchronizationContext, the activity back stack, open dialogs, toasts and notifications,
// and what the person at the Device hands to camera, gallery and scanner requests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;

namespace Android.App
{
    public sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback cb, object state)> queue = new();
        int queued, ops, http;
        public Thread Thread { get; }
        public UiLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch(this));
            Thread.Start();
        }
        public bool OnThread => Thread.CurrentThread == Thread;
        public override void Post(SendOrPostCallback d, object state) { Interlocked.Increment(ref queued); queue.Add((d, state)); }
        public override void Send(SendOrPostCallback d, object state)
        {
            if (OnThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
            done.Wait();
            if (error != null) throw new TargetInvocationException(error);
        }
        public override void OperationStarted() => Interlocked.Increment(ref ops);
        public override void OperationCompleted() => Interlocked.Decrement(ref ops);
        public override SynchronizationContext CreateCopy() => this;
        public void Post(Action a) => Post(_ => a(), null);
        public void PostDelayed(Action a, long ms)
        {
            OperationStarted();
            System.Threading.Tasks.Task.Delay((int)Math.Max(0, ms)).ContinueWith(_ => Post(() => { OperationCompleted(); a(); }));
        }
        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (cb, state) in queue.GetConsumingEnumerable())
            {
                try { cb(state); }
                catch (Exception e) { Host.Crash(e); }
                finally { Interlocked.Decrement(ref queued); }
            }
        }
        /// <summary>Waits until the loop is empty, no async void method is running and no HTTP request is in flight.</summary>
        public void WaitIdle(int timeoutMs = 30000)
        {
            var sw = Stopwatch.StartNew();
            int quiet = 0;
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                Thread.Sleep(10);
                quiet = (Volatile.Read(ref queued) == 0 && Volatile.Read(ref ops) <= 0 && Volatile.Read(ref http) <= 0) ? quiet + 1 : 0;
                if (quiet >= 5) return;
            }
        }
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            readonly UiLoop loop;
            public HttpWatch(UiLoop loop) { this.loop = loop; }
            public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this); }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref loop.http);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref loop.http);
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }

    /// <summary>The system side: back stack, dialogs, toasts, notifications, external requests.</summary>
    public static class Host
    {
        public static Assembly AppAssembly { get; private set; }
        public static string DataDir { get; private set; }
        public static string ResDir => System.IO.Path.Combine(AppContext.BaseDirectory, "res");
        public static UiLoop Loop { get; private set; }
        public static readonly List<Activity> Stack = new();
        public static readonly List<Dialog> Dialogs = new();
        public static readonly List<string> Toasts = new();
        public static readonly List<Notification> Notifications = new();
        public static readonly List<string> Log = new();
        /// <summary>A camera, gallery or scanner request that waits for the Device's answer.</summary>
        public static Action<string> PendingPick;
        public static string PendingPickKind;
        public static Activity Current => Stack.LastOrDefault(a => !a.IsFinishing);
        /// <summary>The dialog shown over the current activity; those of activities below it are hidden with them.</summary>
        public static Dialog TopDialog => Dialogs.LastOrDefault(d => d.Owner == Current);

        public static void Start(Assembly app, string dataDir)
        {
            AppAssembly = app;
            DataDir = System.IO.Path.GetFullPath(dataDir);
            System.IO.Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDir);
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Loop = new UiLoop();
            Application.Context = new Application();
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Run(() => Launch(null, new Intent(Application.Context, launcher), -1));
        }

        public static void Run(Action a) { Loop.Post(a); Loop.WaitIdle(); }

        public static void Crash(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // Android ends the app's process after an uncaught exception on the main thread; here
            // the exception is only added to Log, and UiLoop goes on with the next queued message.
            Log.Add("FATAL EXCEPTION: " + e);
        }

        public static Type ResolveActivity(Intent intent)
        {
            if (intent.ComponentType != null) return intent.ComponentType;
            // Only ActionView intents whose data scheme matches one of the app's own intent
            // filters resolve to an activity here; Android matches action, category and data rules
            // of every filter, including other apps' filters.
            if (intent.Action == Intent.ActionView && intent.Data != null)
                return AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>()
                    .Any(f => f.Actions.Contains(Intent.ActionView) && (f.DataSchemes ?? Array.Empty<string>()).Contains(intent.Data.Scheme)));
            return null;
        }

        /// <summary>Creates the app's service registered for that intent action, as the system does to deliver it.</summary>
        public static T CreateService<T>(string action) where T : Service
        {
            var t = AppAssembly.GetTypes().First(x => x.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
            var s = (T)Activator.CreateInstance(t);
            // Only OnCreate is called here; on Android, delivering an intent to a service also
            // runs OnStartCommand or OnBind.
            s.OnCreate();
            return s;
        }

        /// <summary>Starts the activity an Intent names, as the system does after the caller's current message.</summary>
        internal static void StartActivity(Activity from, Intent intent, int requestCode)
        {
            var type = ResolveActivity(intent);
            if (type == null) { External(from, intent, requestCode); return; }
            Loop.Post(() => Launch(from, intent, requestCode));
        }

        static void Launch(Activity from, Intent intent, int requestCode)
        {
            var type = ResolveActivity(intent);
            var prev = Current;
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                int i = Stack.FindLastIndex(a => a.GetType() == type && !a.IsFinishing);
                if (i >= 0) foreach (var a in Stack.Skip(i).Reverse().ToList()) Destroy(a);
            }
            if ((intent.Flags & (ActivityFlags.ReorderToFront | ActivityFlags.ClearTop)) == ActivityFlags.ReorderToFront)
            {   // an instance already in the task is brought to the front instead of a new one being made
                var old = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
                if (old != null)
                {
                    if (old == prev) { old.DoNewIntent(intent); return; }
                    if (prev != null && !prev.IsFinishing) prev.DoPause();
                    Stack.Remove(old); Stack.Add(old);
                    old.DoNewIntent(intent);
                    old.DoRestart();
                    if (prev != null && Stack.Contains(prev)) prev.DoStop();
                    return;
                }
            }
            var act = (Activity)Activator.CreateInstance(type);
            act.Attach(intent, from, requestCode);
            if (prev != null && !prev.IsFinishing && Stack.Contains(prev)) prev.DoPause();
            Stack.Add(act);
            act.DoCreate();
            if (prev != null && Stack.Contains(prev))
            {
                prev.DoStop();
                if (prev.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Destroy(prev);
            }
        }

        internal static void Finish(Activity act)
        {
            Loop.Post(() =>
            {
                if (!Stack.Contains(act)) return;
                bool top = act == Stack.Last();
                Destroy(act);
                if (!top) return;
                var next = Stack.LastOrDefault();
                if (next == null) return;
                if (act.RequestCode >= 0 && act.ResultTo == next) next.DeliverResult(act.RequestCode, act.ResultCodeValue, act.ResultData);
                next.DoRestart();
            });
        }

        static void Destroy(Activity act)
        {
            foreach (var d in Dialogs.Where(d => d.Owner == act).ToList()) Dialogs.Remove(d);
            Stack.Remove(act);
            act.DoDestroy();
        }

        /// <summary>Camera, gallery, chooser and other implicit intents wait for the Device's answer.</summary>
        static void External(Activity from, Intent intent, int requestCode)
        {
            // An intent the app cannot resolve does not launch another app here and raises no
            // ActivityNotFoundException, unlike on Android; it waits in PendingPick until the
            // Device supplies a file path, and this callback delivers only Result.Ok, never a
            // cancelled result.
            PendingPickKind = intent.Action ?? "chooser";
            PendingPick = path =>
            {
                PendingPick = null;
                Intent data = null;
                var capture = intent.Action == Android.Provider.MediaStore.ActionImageCapture ? intent
                    : intent.GetParcelableArrayExtra(Intent.ExtraInitialIntents)?.OfType<Intent>().FirstOrDefault(i => i.Action == Android.Provider.MediaStore.ActionImageCapture);
                if (capture?.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri outUri)
                    System.IO.File.Copy(path, outUri.Path, true);
                else data = new Intent { Data = Android.Net.Uri.FromFile(new Java.IO.File(path)) };
                if (requestCode >= 0) from.DeliverResult(requestCode, Result.Ok, data);
            };
        }

        public static void Back()
        {
            var d = TopDialog;
            if (d != null) { if (d.IsCancelable) d.Cancel(); return; }
            Current?.OnBackPressed();
        }

        /// <summary>
        /// Android shows a toast for a short time and then removes it; here the text is only
        /// recorded, and Toasts grows with each call.
        /// </summary>
        public static void Toast(string text) => Toasts.Add(text);

        /// <summary>An open context menu or popup menu, and what choosing one of its items does.</summary>
        public static Android.Views.Menu OpenMenu;
        public static Action<Android.Views.IMenuItem> OpenMenuChoose;
        static object openPopup;

        internal static void OpenContextMenu(Activity act, Android.Views.View view, Android.Views.IContextMenuContextMenuInfo info)
        {
            var menu = new Android.Views.Menu(act);
            act.OnCreateContextMenu(menu, view, info);
            foreach (var i in menu.Items) i.MenuInfo = info;
            if (menu.Items.Count == 0) return;
            openPopup = null;
            OpenMenu = menu;
            OpenMenuChoose = item => { CloseMenu(); act.OnContextItemSelected(item); };
        }
        public static void OpenContextMenuPublic(Activity act, Android.Views.View view) => OpenContextMenu(act, view, null);
        internal static void OpenPopup(Android.Widget.PopupMenu popup)
        {
            openPopup = popup;
            OpenMenu = (Android.Views.Menu)popup.Menu;
            OpenMenuChoose = item => { CloseMenu(); popup.Click(item); };
        }
        internal static void ClosePopup(Android.Widget.PopupMenu popup) { if (openPopup == popup) CloseMenu(); }
        public static void CloseMenu() { OpenMenu = null; OpenMenuChoose = null; openPopup = null; }
    }
}
