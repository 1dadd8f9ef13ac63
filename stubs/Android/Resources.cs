// Stand-in for Android's resource system: names and ids come from the app's generated
// Resource class, files from the res/ folder the build copies beside the program. Layouts
// and menus are inflated from their XML as LayoutInflater and MenuInflater do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new();
        public DisplayMetrics DisplayMetrics { get { var m = new DisplayMetrics(); WindowManager.Instance.DefaultDisplay.GetMetrics(m); return m; } }
        public Configuration Configuration { get; } = new Configuration();
        /// <summary>
        /// A missing string gives "" here, unlike Android, which throws
        /// Resources.NotFoundException.
        /// </summary>
        public string GetString(int id) => LayoutFactory.Values("string").TryGetValue(LayoutFactory.Name("String", id), out var v) ? v.Value : "";
        /// <summary>
        /// A missing array throws KeyNotFoundException here, unlike Android's
        /// Resources.NotFoundException.
        /// </summary>
        public string[] GetStringArray(int id) => LayoutFactory.Values("string-array")[LayoutFactory.Name("Array", id)].Elements("item").Select(e => LayoutFactory.Text(e.Value)).ToArray();
        public Android.Graphics.Color GetColor(int id) => Android.Graphics.Color.ParseColor(LayoutFactory.ColorValue(id));
        public Android.Graphics.Color GetColor(int id, Theme theme) => GetColor(id);
        public ColorStateList GetColorStateList(int id) => new ColorStateList(GetColor(id));
        public ColorStateList GetColorStateList(int id, Theme theme) => GetColorStateList(id);
        /// <summary>
        /// Every id gives a transparent ColorDrawable here, unlike Android, which loads the
        /// drawable that was named.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);
        /// <summary>
        /// Every id gives 0 here, unlike Android, which returns the dimension in pixels.
        /// </summary>
        public float GetDimension(int id) => 0;
        public class Theme : Java.Lang.Object { }
    }
    /// <summary>
    /// Portrait and a fixed screen layout are always reported, unlike Android, which reflects the
    /// device.
    /// </summary>
    public class Configuration : Java.Lang.Object { public Android.Content.Res.Orientation Orientation => Android.Content.Res.Orientation.Portrait; public int ScreenLayout => 4; }
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }
    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(Android.Graphics.Color c) { DefaultColor = c; }
        /// <summary>
        /// The states and colors are discarded, so DefaultColor stays default(Color), unlike
        /// Android, which derives the default color from them.
        /// </summary>
        public ColorStateList(int[][] states, int[] colors) { }
        public Android.Graphics.Color DefaultColor { get; }
    }
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new();
        public Stream Open(string name) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "assets", name));
        /// <summary>
        /// Only files are listed, unlike Android, which also lists subfolders.
        /// </summary>
        public string[] List(string path) => Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "assets", path)).Select(Path.GetFileName).ToArray();
    }
    public class TypedArray : Java.Lang.Object
    {
        readonly IAttributeSet set;
        readonly int[] attrs;
        internal TypedArray(IAttributeSet set, int[] attrs) { this.set = set; this.attrs = attrs; }
        /// <summary>The app attribute at that index of the styleable, as written in the layout.</summary>
        public string GetString(int index) => (set as XmlAttributeSet)?.AppValue(LayoutFactory.Name("Attribute", attrs[index]));
        public bool GetBoolean(int index, bool def) => bool.TryParse(GetString(index), out var b) ? b : def;
        public int GetInt(int index, int def) => int.TryParse(GetString(index), out var i) ? i : def;
        public void Recycle() { }
    }
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly XElement e;
        public XmlAttributeSet(XElement e) { this.e = e; }
        public string AppValue(string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name && a.Name.NamespaceName != LayoutFactory.AndroidNs)?.Value;
        public string GetAttributeValue(string ns, string name) => e.Attribute(XName.Get(name, ns ?? ""))?.Value;
        public int AttributeCount => e.Attributes().Count();
    }
}

namespace Android.Views
{
    /// <summary>Builds views, menus and values from the app's res/ files.</summary>
    public static class LayoutFactory
    {
        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly XNamespace A = AndroidNs;
        static readonly Dictionary<string, Dictionary<int, string>> names = new();
        static readonly Dictionary<string, Dictionary<string, int>> ids = new();
        static readonly Dictionary<string, Dictionary<string, XElement>> values = new();
        static readonly Dictionary<string, Type> types = new(StringComparer.OrdinalIgnoreCase);

        static void Load(string kind)
        {
            if (names.ContainsKey(kind)) return;
            var t = Host.AppAssembly.GetTypes().First(x => x.Name == "Resource" && x.GetNestedType("Id") != null).GetNestedType(kind);
            var fields = t?.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)) ?? Enumerable.Empty<FieldInfo>();
            names[kind] = new(); ids[kind] = new();
            foreach (var f in fields) { var v = (int)f.GetValue(null); names[kind].TryAdd(v, f.Name); ids[kind][f.Name] = v; }
        }
        public static string Name(string kind, int id) { Load(kind); return names[kind].TryGetValue(id, out var n) ? n : null; }
        public static int Id(string kind, string name) { Load(kind); return ids[kind].TryGetValue(name, out var v) ? v : 0; }
        /// <summary>The id name of a view, as the Device prints and finds it.</summary>
        public static string IdName(int id) => id == -1 ? null : Name("Id", id);
        public static int IdOf(string name) => Id("Id", name);

        static XElement Xml(string folder, string name) => XElement.Load(Path.Combine(Host.ResDir, folder, name.ToLowerInvariant() + ".xml"));
        internal static Dictionary<string, XElement> Values(string tag)
        {
            lock (values)
            {
                if (values.Count == 0)
                    foreach (var f in Directory.GetFiles(Path.Combine(Host.ResDir, "values"), "*.xml"))
                        foreach (var e in XElement.Load(f).Elements())
                            (values.TryGetValue(e.Name.LocalName, out var d) ? d : values[e.Name.LocalName] = new())[(string)e.Attribute("name")] = e;
                return values.TryGetValue(tag, out var r) ? r : new();
            }
        }
        internal static string Text(string s)
        {
            if (s == null) return null;
            if (s.StartsWith("@string/")) return Values("string").TryGetValue(s.Substring(8), out var v) ? v.Value : "";
            return s.Replace("\\n", "\n").Replace("\\'", "'");
        }
        internal static string ColorValue(int id)
        {
            var name = Name("Color", id);
            if (Values("color").TryGetValue(name, out var v)) return v.Value;
            var file = Path.Combine(Host.ResDir, "color", name.ToLowerInvariant() + ".xml");
            var c = File.Exists(file) ? (string)XElement.Load(file).Descendants().LastOrDefault()?.Attribute(A + "color") : null;
            // A color that cannot be found gives "#000000" here, unlike Android, which throws.
            return c != null && c.StartsWith("@color/") ? Values("color")[c.Substring(7)].Value : c ?? "#000000";
        }

        public static View Inflate(Context context, int layoutId, ViewGroup parent)
        {
            var fragments = new List<Fragment>();
            var v = Build(context, Xml("layout", Name("Layout", layoutId)), parent, fragments);
            return v;
        }

        static Type ViewType(string tag)
        {
            lock (types)
            {
                if (types.TryGetValue(tag, out var t)) return t;
                var full = tag.Contains('.') ? tag : (tag is "View" or "ViewGroup" ? "Android.Views." : "Android.Widget.") + tag;
                t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return Array.Empty<Type>(); } })
                    .FirstOrDefault(x => string.Equals(x.FullName, full, StringComparison.OrdinalIgnoreCase));
                return types[tag] = t ?? throw new InvalidOperationException("Binary XML: Error inflating class " + tag);
            }
        }

        static View Build(Context context, XElement e, ViewGroup parent, List<Fragment> fragments)
        {
            View v;
            var attrs = new Android.Content.Res.XmlAttributeSet(e);
            if (e.Name.LocalName == "fragment")
            {
                var cls = (string)e.Attribute(A + "name") ?? (string)e.Attribute("class");
                var f = (Fragment)Activator.CreateInstance(ViewType(cls));
                var act = context as Activity ?? Host.Current;
                f.Id = Id("Id", IdName(e));
                act.FragmentManager.Added.Add(f);
                v = f.Create(act, parent) ?? new FrameLayout(context);
            }
            else if (e.Name.LocalName == "include")
                v = Build(context, Xml("layout", ((string)e.Attribute("layout")).Substring(8)), parent, fragments);
            else
            {
                var t = ViewType(e.Name.LocalName);
                var ctor = t.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                v = (View)(ctor != null ? ctor.Invoke(new object[] { context, attrs }) : Activator.CreateInstance(t, context));
            }
            Apply(v, e, parent);
            if (v is ViewGroup g && e.Name.LocalName != "fragment")
                foreach (var c in e.Elements()) g.AddView(Build(context, c, g, fragments));
            return v;
        }

        static string IdName(XElement e) => ((string)e.Attribute(A + "id"))?.Split('/').Last();

        /// <summary>
        /// Sizes in dp, dip and sp are multiplied by a fixed 1.5 rather than by the display
        /// density, so "16dp" gives 24 and "10px" gives 10.
        /// </summary>
        static int Dim(string s) => s switch
        {
            null => -2, "match_parent" or "fill_parent" => -1, "wrap_content" => -2,
            _ => (int)(float.Parse(new string(s.TakeWhile(ch => char.IsDigit(ch) || ch == '.' || ch == '-').ToArray()), System.Globalization.CultureInfo.InvariantCulture) * (s.EndsWith("dp") || s.EndsWith("dip") || s.EndsWith("sp") ? 1.5f : 1)),
        };

        static void Apply(View v, XElement e, ViewGroup parent)
        {
            string a(string n) => (string)e.Attribute(A + n);
            var id = IdName(e);
            if (id != null) v.Id = Id("Id", id);
            int w = Dim(a("layout_width")), h = Dim(a("layout_height"));
            // Margins, weights and gravity in the XML are not read into these parameters, unlike
            // Android's inflater.
            v.LayoutParameters = parent switch
            {
                LinearLayout => new LinearLayout.LayoutParams(w, h),
                RelativeLayout => new RelativeLayout.LayoutParams(w, h),
                _ => new ViewGroup.MarginLayoutParams(w, h),
            };
            v.Visibility = a("visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            if (a("enabled") == "false") v.Enabled = false;
            if (v is LinearLayout ll) ll.Orientation = a("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            if (v is TextView tv)
            {
                if (a("text") != null) tv.Text = Text(a("text"));
                if (a("hint") != null) tv.Hint = Text(a("hint"));
                var input = a("inputType") ?? "";
                if (input.Contains("Password")) tv.TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
                // Only password and number input types are applied, so others such as phone or
                // email are ignored, unlike Android.
                if (input.StartsWith("number")) tv.InputType = Android.Text.InputTypes.ClassNumber;
            }
            if (v is CompoundButton cb && a("checked") == "true") cb.Checked = true;
            if (v is Switch sw) { sw.TextOn = a("textOn"); sw.TextOff = a("textOff"); }
        }

        public static void InflateMenu(Context context, int menuId, Menu menu)
        {
            foreach (var e in Xml("menu", Name("Menu", menuId)).Descendants().Where(x => x.Name.LocalName == "item"))
            {
                var item = (MenuItem)menu.Add((int?)e.Parent.Attribute(A + "id") == null ? 0 : 0, Id("Id", IdName(e)), 0, Text((string)e.Attribute(A + "title")));
                if ((string)e.Attribute(A + "visible") == "false") item.SetVisible(false);
                if ((string)e.Attribute(A + "enabled") == "false") item.SetEnabled(false);
                var show = (string)e.Attribute(A + "showAsAction") ?? (string)e.Attributes().FirstOrDefault(x => x.Name.LocalName == "showAsAction");
                item.ShowAs = show == null ? ShowAsAction.Never : show.Contains("always") ? ShowAsAction.Always : show.Contains("ifRoom") ? ShowAsAction.IfRoom : ShowAsAction.Never;
                var avc = (string)e.Attribute(A + "actionViewClass") ?? (string)e.Attributes().FirstOrDefault(x => x.Name.LocalName == "actionViewClass");
                if (avc != null) item.ActionView = (View)Activator.CreateInstance(ViewType(avc), context);
                if (item.ActionView != null) item.ActionView.Id = item.ItemId;
            }
        }

        /// <summary>The preferences of a res/xml preference screen: (kind, key, title, default, password).</summary>
        public static IEnumerable<(string kind, string key, string title, string def, bool password)> Preferences(int xmlId) =>
            Xml("xml", Name("Xml", xmlId)).Elements().Select(e => (e.Name.LocalName, (string)e.Attribute(A + "key"), Text((string)e.Attribute(A + "title")),
                (string)e.Attribute(A + "defaultValue"), ((string)e.Attribute(A + "inputType") ?? "").Contains("Password")));
    }
}
