// The Device: a text-mode phone for the app. It starts the app's MainLauncher activity on the
// Android stand-in, prints the screen after each command and reads commands from standard input
// (see the README). Usage: Device --data DIR
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Preferences;
using Android.Views;
using Android.Widget;

static class Device
{
    static int logShown, notesShown;
    static System.IO.TextWriter output;

    static int Main(string[] args)
    {
        var data = args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault() ?? "data";
        Console.OutputEncoding = Encoding.UTF8;
        // What the app writes to the console goes to the log, as on Android (logcat); the screens go to stdout.
        output = Console.Out;
        Console.SetOut(new System.IO.StringWriter());
        // The phone's locale (en-US unless --locale names another) as Xamarin's runtime has it (two decimals and a
        // plain space before AM/PM, where ICU here gives three and a narrow no-break space).
        var locale = new System.Globalization.CultureInfo(args.SkipWhile(a => a != "--locale").Skip(1).FirstOrDefault() ?? "en-US");
        locale.NumberFormat.NumberDecimalDigits = 2;
        var dtf = locale.DateTimeFormat;
        (dtf.ShortTimePattern, dtf.LongTimePattern, dtf.FullDateTimePattern) = (dtf.ShortTimePattern.Replace('\u202F', ' '), dtf.LongTimePattern.Replace('\u202F', ' '), dtf.FullDateTimePattern.Replace('\u202F', ' '));
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture = locale;
        Host.Start(typeof(Dorveren.PropMgmt.QuickTask.AndroidUI.SplashScreen).Assembly, data);
        Print();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#")) continue;
            if (line == "quit") break;
            output.WriteLine("> " + line);
            string error = null;
            if (line.StartsWith("wait ")) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(double.Parse(line[5..], System.Globalization.CultureInfo.InvariantCulture)));
            else Host.Run(() => { try { error = Do(line); } catch (Exception e) { Host.Crash(e); } });
            if (error != null) output.WriteLine("?? " + error);
            Print();
        }
        return 0;
    }

    static View Find(string name)
    {
        // ID#N: the N-th (from 0) view listed on the screen with that id (rows added at run time may repeat ids)
        int n = -1, hash = name.LastIndexOf('#');
        if (hash > 0 && int.TryParse(name[(hash + 1)..], out n)) name = name[..hash];
        int id = LayoutFactory.IdOf(name);
        if (id == 0) return null;
        // An open dialog takes the touches; the activity under it gets none.
        var d = Host.TopDialog;
        var v = n < 0 ? (d != null ? d.View?.FindViewById(id) : Host.Current?.FindViewById(id))
            : Listed(d != null ? d.View : Host.Current?.ContentView).Where(x => x.Id == id).ElementAtOrDefault(n);
        // Only a view that is shown can be touched.
        for (var x = v; x != null; x = x.Parent as View) if (x.Visibility != ViewStates.Visible) return null;
        return v;
    }

    /// <summary>A shown view with a click handler and this text (for views made in code, without an id).</summary>
    static View ByText(View v, string text) => v == null || v.Visibility != ViewStates.Visible ? null
        : v is TextView t && t.Text == text && v.HasClickHandlersPublic ? v
        : v is ViewGroup g and not AdapterView<IListAdapter> ? g.Children.Select(c => ByText(c, text)).FirstOrDefault(c => c != null) : null;

    // the views in screen order, as View() lists them: a group with children shows only when it takes clicks
    static IEnumerable<View> Listed(View v) =>
        v == null || v.Visibility != ViewStates.Visible ? Enumerable.Empty<View>()
        : v is ViewGroup g and not AdapterView ? (g.ChildCount == 0 || v.HasClickHandlersPublic ? new[] { v } : Enumerable.Empty<View>()).Concat(g.Children.SelectMany(Listed))
        : new[] { v };

    static int Int(string s) => int.Parse(s);

    /// <summary>Runs one command on the UI thread; returns what was wrong with it, if anything.</summary>
    static string Do(string line)
    {
        var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string cmd = parts[0], a1 = parts.ElementAtOrDefault(1), rest = parts.Length > 2 ? parts[2] : null;
        var act = Host.Current;
        var dialog = Host.TopDialog;
        View v = a1 == null ? null : Find(a1);
        switch (cmd)
        {
            case "screen": return null;
            case "tap": v ??= ByText(dialog != null ? dialog.View : act?.ContentView, line.Substring(4).Trim()); if (v == null) return "no view " + a1; v.PerformClick(); return null;
            case "longtap": if (v == null) return "no view " + a1; v.PerformLongClick(); return null;
            case "type":
                var text = rest ?? "";
                // On a phone this preference opens a dialog to type in; here the text is set at
                // once and no dialog is shown.
                if (act is PreferenceActivity pa && pa.FindPreference(a1) is EditTextPreference etp) { etp.Text = text; return null; }
                if (v is EditText et) { et.Type(text); return null; }
                if (v is SearchView sv) { sv.SetQuery(text, false); return null; }
                return "no text field " + a1;
            case "check":
                // The switch is flipped by setting Checked rather than by a click, and a disabled
                // switch is left as it is.
                if (act is PreferenceActivity pb && pb.FindPreference(a1) is SwitchPreference sp) { if (sp.Enabled) sp.Checked = !sp.Checked; return null; }
                if (v is CompoundButton cb) { cb.PerformClick(); return null; }
                return "no switch " + a1;
            case "pick":
            case "longpick":
                int n = Int(rest);
                if (v is Android.Support.V4.View.ViewPager vp) { vp.CurrentItem = n; return null; }
                if (v is Spinner s) { s.SetSelection(n); return null; }
                // Unlike a real tap, the listener gets no row view (null), and the position is
                // passed as the row id whatever the adapter's own ids are.
                if (v is AbsListView lv) { if (n >= lv.Count) return "no row " + n; if (cmd == "pick") lv.PerformItemClick(null, n, n); else lv.PerformItemLongClick(n); return null; }
                return "no list " + a1;
            case "menu":
                if (a1 == null) { if (Host.OpenMenu == null) ShowOptions(act); return null; }
                int itemId = LayoutFactory.IdOf(a1);
                if (Host.OpenMenu != null)
                {
                    var mi = Host.OpenMenu.FindItem(itemId);
                    if (mi == null || !mi.IsVisible) return "no menu item " + a1;
                    Host.OpenMenuChoose(mi); return null;
                }
                var item = (act?.OptionsMenu)?.FindItem(itemId);
                if (item == null || !item.IsVisible) return "no menu item " + a1;
                optionsShown = false;
                act.OnOptionsItemSelected(item); return null;
            case "context":
                if (v == null) return "no view " + a1;
                Host.OpenContextMenuPublic(act, v); return null;
            case "dialog":
                if (dialog == null) return "no dialog";
                var arg = line.Substring(7).Trim();
                if (dialog.Items != null && int.TryParse(arg, out var k)) { dialog.Choose(k); return null; }
                int b = dialog.Buttons.FindIndex(x => string.Equals(x.text, arg, StringComparison.OrdinalIgnoreCase));
                if (b < 0 && int.TryParse(arg, out var bi)) b = bi;
                if (b < 0 || b >= dialog.Buttons.Count) return "no button " + arg;
                dialog.Press(b); return null;
            case "date":
                if (dialog is not DatePickerDialog dp) return "no date picker";
                dp.Answer(Int(a1), Int(rest.Split(' ')[0]), Int(rest.Split(' ')[1])); return null;
            case "time":
                if (dialog is TimePickerDialog tp) { tp.Answer(Int(a1), Int(rest)); return null; }
                // a TimePicker the app puts in an AlertDialog: set it and press the dialog's positive button
                if (Picker(dialog?.View) is not TimePicker tpv) return "no time picker";
                tpv.Hour = Int(a1); tpv.Minute = Int(rest);
                // If the dialog has no positive button, the picker is set but the dialog stays
                // open.
                int pos = dialog.Buttons.FindIndex(x => x.which == (int)DialogButtonType.Positive);
                if (pos >= 0) dialog.Press(pos); return null;
            case "back":
                if (Host.OpenMenu != null || optionsShown) { Host.CloseMenu(); optionsShown = false; return null; }
                Host.Back(); return null;
            case "camera":
            case "scan":
                if (Host.PendingPick == null || (cmd == "scan") != (Host.PendingPickKind == "scan")) return "nothing waits for the " + cmd;
                var value = line.Substring(cmd.Length).Trim();
                Host.PendingPick(cmd == "camera" ? System.IO.Path.GetFullPath(value) : value); return null;
            case "push":
                var dataMap = new Dictionary<string, string>();
                Firebase.Messaging.RemoteMessage.Notification note = null;
                foreach (var kv in System.Text.RegularExpressions.Regex.Matches(line.Substring(4), @"(\S+?)=(""[^""]*""|\S*)"))
                {
                    var m = (System.Text.RegularExpressions.Match)kv;
                    var val = m.Groups[2].Value.Trim('"');
                    if (m.Groups[1].Value == "notification") note = new() { Body = val }; else dataMap[m.Groups[1].Value] = val;
                }
                Firebase.Messaging.FirebaseMessagingService.Deliver(new Firebase.Messaging.RemoteMessage(dataMap, note)); return null;
            case "token": Firebase.Iid.FirebaseInstanceId.Refresh(); return null;
            case "view": Application.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(line.Substring(4).Trim()))); return null;
            case "open":
                int ni = Int(a1);
                if (ni >= Host.Notifications.Count) return "no notification " + ni;
                var nn = Host.Notifications[ni];
                if (nn.AutoCancel) { Host.Notifications.RemoveAt(ni); notesShown--; }
                nn.ContentIntent?.Send(); return null;
            default: return "unknown command " + cmd;
        }
    }

    static TimePicker Picker(View v) => v as TimePicker ?? (v as ViewGroup)?.Children.Select(Picker).FirstOrDefault(p => p != null);

    static bool optionsShown;
    static void ShowOptions(Activity act) => optionsShown = act?.OptionsMenu != null;

    static void Print()
    {
        string screen = null;
        Host.Loop.Send(_ => screen = Screen(), null);
        output.Write(screen);
        output.Flush();
    }

    static string Q(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

    static string Screen()
    {
        var sb = new StringBuilder();
        foreach (var l in Host.Log.Skip(logShown)) if (l.StartsWith("FATAL")) sb.AppendLine("!! " + l);
        logShown = Host.Log.Count;
        var act = Host.Current;
        if (act == null) { sb.AppendLine("== (the app is closed)"); return Notes(sb); }
        sb.AppendLine($"== {act.GetType().Name} {Q(act.Title)}");
        if (act.ActionBar.IsShowing && act is not PreferenceActivity)
        {
            if (act.ActionBar.CustomView != null) View(sb, act.ActionBar.CustomView, 1);
            foreach (var i in (act.OptionsMenu as Menu)?.Items.Where(i => i.IsVisible && i.ShowAs != ShowAsAction.Never) ?? Enumerable.Empty<MenuItem>())
                sb.AppendLine($"  [{LayoutFactory.IdName(i.ItemId)}] MenuItem {Q(i.TitleText)}" + (i.ActionView is SearchView s && s.Query != "" ? " query " + Q(s.Query) : ""));
        }
        if (act is PreferenceActivity pa)
            foreach (var p in pa.Preferences)
                sb.AppendLine($"  [{p.Key}] {p.GetType().Name} {Q(p.Title)}" + (p is SwitchPreference sw ? (sw.Checked ? " checked" : " unchecked") : " summary " + Q(p.Summary)) + (p.Enabled ? "" : " disabled"));
        if (act.ContentView != null) View(sb, act.ContentView, 1);
        if (optionsShown && act.OptionsMenu is Menu om)
        {
            sb.AppendLine("-- options menu");
            foreach (var i in om.Items.Where(i => i.IsVisible)) sb.AppendLine($"  [{LayoutFactory.IdName(i.ItemId)}] {Q(i.TitleText)}");
        }
        if (Host.OpenMenu != null)
        {
            sb.AppendLine("-- menu" + (Host.OpenMenu.HeaderTitle != null ? " " + Q(Host.OpenMenu.HeaderTitle) : ""));
            foreach (var i in Host.OpenMenu.Items.Where(i => i.IsVisible)) sb.AppendLine($"  [{LayoutFactory.IdName(i.ItemId)}] {Q(i.TitleText)}");
        }
        foreach (var d in Host.Dialogs.Where(d => d.Owner == act))
        {
            sb.AppendLine($"-- {d.GetType().Name} {Q(d.TitleText)}");
            if (d.MessageText != null) sb.AppendLine("  message " + Q(d.MessageText));
            if (d.View != null) View(sb, d.View, 1);
            if (d.Items != null) for (int i = 0; i < d.Items.Length; i++) sb.AppendLine($"  {i}: {Q(d.Items[i])}");
            if (d.Buttons.Count > 0) sb.AppendLine("  buttons " + string.Join(" ", d.Buttons.Select(x => "[" + x.text + "]")));
        }
        if (Host.PendingPick != null) sb.AppendLine("-- waiting for: " + (Host.PendingPickKind == "scan" ? "scan" : "camera"));
        foreach (var t in Host.Toasts) sb.AppendLine("-- toast " + Q(t));
        Host.Toasts.Clear();
        return Notes(sb);
    }

    static string Notes(StringBuilder sb)
    {
        for (int i = notesShown; i < Host.Notifications.Count; i++) sb.AppendLine($"-- notification {i}: {Q(Host.Notifications[i].Title)} {Q(Host.Notifications[i].Text)}");
        notesShown = Host.Notifications.Count;
        return sb.ToString();
    }

    static string Texts(View v) => v.Visibility != ViewStates.Visible ? "" : v switch
    {
        CompoundButton c => Q(c.Text) + (c.Checked ? " checked" : ""),
        TextView t => t.Text == "" ? "" : Q(t.Text),
        ViewGroup g => string.Join(" ", g.Children.Select(Texts).Where(s => s != "")),
        _ => "",
    };

    static void View(StringBuilder sb, View v, int depth)
    {
        if (v.Visibility != ViewStates.Visible) return;
        var id = LayoutFactory.IdName(v.Id);
        var pad = new string(' ', depth * 2);
        string state = (v.Enabled ? "" : " disabled") + (v.Selected ? " selected" : "");
        switch (v)
        {
            case AdapterView<IListAdapter> list:
                sb.AppendLine($"{pad}[{id}] {v.GetType().Name} {list.Count} rows{state}");
                var rows = list.Rows();
                for (int i = 0; i < rows.Count; i++) sb.AppendLine($"{pad}  {i}: {Texts(rows[i])}");
                return;
            case Spinner sp:
                sb.AppendLine($"{pad}[{id}] Spinner selected {sp.SelectedItemPosition}: {Q(sp.SelectedItem?.ToString())}{state}");
                return;
            case CompoundButton cb:
                sb.AppendLine($"{pad}[{id}] {v.GetType().Name} {Q(cb.Text)} {(cb.Checked ? "checked" : "unchecked")}{state}");
                return;
            case TextView tv:
                if (id == null && tv.Text == "") return;
                var shown = tv.TransformationMethod != null ? tv.TransformationMethod.GetTransformation(new Java.Lang.String(tv.Text), tv).ToString() : tv.Text;
                sb.AppendLine($"{pad}[{id}] {v.GetType().Name} {Q(shown)}" + (tv.Text == "" && tv.Hint != null ? " hint " + Q(tv.Hint) : "") + (tv.Error != null ? " error " + Q(tv.Error) : "") + state);
                return;
            case ImageView iv:
                if (iv.Bitmap != null) sb.AppendLine($"{pad}[{id}] ImageView {iv.Bitmap.Width}x{iv.Bitmap.Height}");
                return;
            case ViewGroup g:
                if (id != null && (v.HasClickHandlersPublic || g.ChildCount == 0)) sb.AppendLine($"{pad}[{id}] {v.GetType().Name} {Texts(v)}{state}".TrimEnd());
                foreach (var c in g.Children) View(sb, c, depth + (id != null && v.HasClickHandlersPublic ? 1 : 0));
                return;
            default:
                if (id != null && v.HasClickHandlersPublic) sb.AppendLine($"{pad}[{id}] {v.GetType().Name}{state}");
                return;
        }
    }
}
