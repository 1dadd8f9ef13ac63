// Stand-ins for the smaller Android namespaces the app names: Util, Text, Graphics (bitmaps
// decoded, scaled, rotated and encoded by SixLabors.ImageSharp), Net, Database, Provider.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Android
{
    /// <summary>The framework's own resource ids that the app names.</summary>
    public static class Resource
    {
        public static class Color { public const int Transparent = 0x0106000d, White = 0x0106000b, Black = 0x0106000c; }
        public static class Attribute { public const int StateChecked = 0x010100a0, StateEnabled = 0x0101009e, StatePressed = 0x010100a7; }
        public static class Layout { public const int SimpleListItem1 = 0x01090003, SimpleSpinnerItem = 0x01090008; }
        public static class Drawable { public const int IcMenuCamera = 0x01080038; }
    }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject { }
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3 }
    public enum DisplayMetricsDensity { Low = 120, Medium = 160, High = 240, Xhigh = 320 }
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels, HeightPixels;
        public float Density, ScaledDensity, Xdpi, Ydpi;
        public DisplayMetricsDensity DensityDpi;
    }
    public static class TypedValue
    {
        /// <summary>
        /// Every unit but Px is multiplied by Density here, unlike Android, which scales Sp by
        /// ScaledDensity and Pt by Xdpi.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics m) => unit == ComplexUnitType.Px ? value : value * m.Density;
    }
    public static class Log
    {
        static void W(string level, string tag, string msg) => Host.Log.Add($"{level}/{tag}: {msg}");
        public static int Debug(string tag, string msg) { W("D", tag, msg); return 0; }
        public static int Debug(string tag, string format, params object[] args) => Debug(tag, string.Format(format, args));
        public static int Info(string tag, string msg) { W("I", tag, msg); return 0; }
        public static int Warn(string tag, string msg) { W("W", tag, msg); return 0; }
        public static int Error(string tag, string msg) { W("E", tag, msg); return 0; }
        public static int WriteLine(LogPriority p, string tag, string msg) { W(p.ToString()[0].ToString(), tag, msg); return 0; }
    }
    public enum LogPriority { Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6 }
    public static class Base64
    {
        /// <summary>
        /// The flags are ignored in both methods, so encoding with Default never wraps lines,
        /// unlike Android, where Default breaks the output into lines and only NoWrap keeps it on
        /// one.
        /// </summary>
        public static byte[] Decode(string s, Base64Flags f) => Convert.FromBase64String(s);
        public static string EncodeToString(byte[] b, Base64Flags f) => Convert.ToBase64String(b);
    }
    [Flags] public enum Base64Flags { Default = 0, NoWrap = 2 }
}

namespace Android.Text
{
    [Flags] public enum InputTypes { Null = 0, MaskClass = 15, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, NumberFlagDecimal = 8192, NumberFlagSigned = 4096, TextFlagMultiLine = 131072, TextVariationPassword = 128, TextVariationEmailAddress = 32, TextFlagCapWords = 8192 }
    public interface IEditable : Java.Lang.ICharSequence { }
    public class Editable : Java.Lang.Object, IEditable
    {
        readonly string s;
        public Editable(string s) { this.s = s; }
        public override string ToString() => s;
    }
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after) { Text = text?.ToString() ?? ""; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; } public int BeforeCount { get; } public int AfterCount { get; }
    }
    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable e) { Editable = e; }
        public IEditable Editable { get; }
    }
    public interface ITextWatcher : IJavaObject { }
    public interface IInputFilter : IJavaObject { }
    public interface ISpanned : Java.Lang.ICharSequence { }
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
    }
    public static class TransformationExtensions
    {
        public static string GetTransformation(this Android.Text.Method.ITransformationMethod m, string source, Android.Views.View view) => m.GetTransformation(new Java.Lang.String(source), view)?.ToString();
    }
    public static class TextUtils { public static bool IsEmpty(string s) => string.IsNullOrEmpty(s); }
    public static class Html
    {
        /// <summary>
        /// Tags are only stripped, so entities such as &amp;amp; stay as written, unlike Android,
        /// which decodes them.
        /// </summary>
        public static ISpanned FromHtml(string s) => new Spanned(System.Text.RegularExpressions.Regex.Replace(s ?? "", "<[^>]*>", ""));
        sealed class Spanned : Java.Lang.Object, ISpanned { readonly string s; public Spanned(string s) { this.s = s; } public override string ToString() => s; }
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod : IJavaObject { Java.Lang.ICharSequence GetTransformation(Java.Lang.ICharSequence source, Android.Views.View view); }
    public interface IMovementMethod : IJavaObject { }
    /// <summary>Masks each character with a dot, as the password field shows it.</summary>
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new();
        public Java.Lang.ICharSequence GetTransformation(Java.Lang.ICharSequence source, Android.Views.View view) => new Java.Lang.String(new string('•', source?.ToString().Length ?? 0));
    }
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod { public static LinkMovementMethod Instance { get; } = new(); }
}

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public int ToArgb() => argb;
        public Color(int r, int g, int b) : this(unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b) { }
        /// <summary>
        /// Three-digit forms and strings without '#' are accepted here, and color names throw a
        /// format error, unlike Android, which needs '#' with six or eight digits but also knows
        /// names such as "red".
        /// </summary>
        public static Color ParseColor(string s)
        {
            var h = s.TrimStart('#');
            if (h.Length == 6) h = "FF" + h;
            if (h.Length == 3) h = "FF" + string.Concat(h.Select(c => $"{c}{c}"));
            return new Color(unchecked((int)Convert.ToUInt32(h, 16)));
        }
        public static Color Argb(int a, int r, int g, int b) => new((a << 24) | (r << 16) | (g << 8) | b);
        public static Color Rgb(int r, int g, int b) => new(r, g, b);
        public static Color Transparent => new(0);
        public static Color White => new(-1);
        public static Color Black => new(unchecked((int)0xFF000000));
        public static Color Gray => new(unchecked((int)0xFF888888));
        public static Color LightGray => new(unchecked((int)0xFFCCCCCC));
        public static Color DarkGray => new(unchecked((int)0xFF444444));
        public static Color Red => new(unchecked((int)0xFFFF0000));
        public static Color Blue => new(unchecked((int)0xFF0000FF));
        public static Color Green => new(unchecked((int)0xFF00FF00));
        public static implicit operator int(Color c) => c.argb;
        public override string ToString() => "#" + c8(argb);
        static string c8(int v) => ((uint)v).ToString("X8");
    }
    public class Point : Java.Lang.Object { public int X, Y; public Point() { } public Point(int x, int y) { X = x; Y = y; } }
    public class Rect : Java.Lang.Object { public int Left, Top, Right, Bottom; }
    public class Paint : Java.Lang.Object { public Color Color { get; set; } }
    public class Canvas : Java.Lang.Object { public Canvas(Bitmap b) { } }
    public class Typeface : Java.Lang.Object
    {
        public string Name { get; private set; }
        public static Typeface Default { get; } = new() { Name = "default" };
        public static Typeface DefaultBold { get; } = new() { Name = "default-bold" };
        /// <summary>The text-mode Device draws no glyphs; the asset must exist, as on Android.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager assets, string path) { using (assets.Open(path)) { } return new Typeface { Name = path }; }
        /// <summary>
        /// The style is ignored and the family is returned as it is, unlike Android, which gives a
        /// bold or italic face.
        /// </summary>
        public static Typeface Create(Typeface family, TypefaceStyle style) => family;
    }
    public class Matrix : Java.Lang.Object
    {
        public float Rotation { get; private set; }
        /// <summary>
        /// Only a rotation angle is kept, and PreRotate acts as PostRotate, unlike Android's full
        /// 3×3 matrix, where the order of pre and post operations matters.
        /// </summary>
        public bool PostRotate(float degrees) { Rotation = (Rotation + degrees) % 360; return true; }
        public bool PreRotate(float degrees) => PostRotate(degrees);
        public void SetRotate(float degrees) => Rotation = degrees;
    }
    /// <summary>A decoded picture held by ImageSharp.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal Image<Rgba32> Image;
        internal Bitmap(Image<Rgba32> image) { Image = image; }
        public int Width => Image.Width;
        public int Height => Image.Height;
        public int RowBytes => Image.Width * 4;
        public int ByteCount => RowBytes * Height;
        public enum CompressFormat { Jpeg, Png, Webp }
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Webp is written as JPEG here, unlike Android, which encodes WebP.
            if (format == CompressFormat.Png) Image.SaveAsPng(stream);
            else Image.SaveAsJpeg(stream, new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder { Quality = quality });
            return true;
        }
        /// <summary>
        /// A width or height below 1 is raised to 1 here, unlike Android, which throws
        /// IllegalArgumentException.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int w, int h, bool filter) => new(src.Image.Clone(x => x.Resize(Math.Max(1, w), Math.Max(1, h))));
        public static Bitmap CreateBitmap(Bitmap src, int x, int y, int w, int h, Matrix m, bool filter)
        {
            var img = src.Image.Clone(c => c.Crop(new Rectangle(x, y, w, h)));
            if (m != null && m.Rotation != 0) img.Mutate(c => c.Rotate(m.Rotation));
            return new Bitmap(img);
        }
        /// <summary>
        /// Nothing is freed, unlike Android, where a recycled bitmap can no longer be drawn or
        /// read.
        /// </summary>
        public void Recycle() { }
        public override void Dispose() => Image?.Dispose();
    }
    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; } = 1;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public bool InPurgeable { get; set; }
            public bool InDither { get; set; }
        }
        static Bitmap Decode(Func<Image<Rgba32>> load, Func<IImageInfo> info, Options o)
        {
            if (o?.InJustDecodeBounds == true) { var i = info(); o.OutWidth = i.Width; o.OutHeight = i.Height; return null; }
            var img = load();
            // The size is divided by InSampleSize exactly here, unlike Android, which rounds it
            // down to a power of two, so 3 gives a third of a 300-pixel width (100) here but half
            // (150) on Android.
            if (o != null && o.InSampleSize > 1) img.Mutate(c => c.Resize(Math.Max(1, img.Width / o.InSampleSize), Math.Max(1, img.Height / o.InSampleSize)));
            if (o != null) { o.OutWidth = img.Width; o.OutHeight = img.Height; }
            return new Bitmap(img);
        }
        public static Bitmap DecodeFile(string path, Options o = null) => File.Exists(path) ? Decode(() => SixLabors.ImageSharp.Image.Load<Rgba32>(path), () => SixLabors.ImageSharp.Image.Identify(path), o) : null;
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options o = null)
        {
            try { var mem = new ReadOnlySpan<byte>(data, offset, length).ToArray(); return Decode(() => SixLabors.ImageSharp.Image.Load<Rgba32>(mem), () => SixLabors.ImageSharp.Image.Identify(mem), o); }
            catch (SixLabors.ImageSharp.UnknownImageFormatException) { return null; }
        }
        /// <summary>
        /// Data that is not an image throws here, unlike Android, which returns null.
        /// </summary>
        public static Bitmap DecodeStream(Stream s) => new(SixLabors.ImageSharp.Image.Load<Rgba32>(s));
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { public void SetBounds(int l, int t, int r, int b) { } }
    public class ColorDrawable : Drawable { public ColorDrawable(Color c) { Color = c; } public Color Color { get; } }
    public class StateListDrawable : Drawable { public void AddState(int[] stateSet, Drawable d) { } }
    public class BitmapDrawable : Drawable { public BitmapDrawable(Bitmap b) { Bitmap = b; } public Bitmap Bitmap { get; } }
    public class GradientDrawable : Drawable { public void SetColor(int c) { } public void SetCornerRadius(float r) { } public void SetStroke(int w, Color c) { } }
    public class ShapeDrawable : Drawable { public ShapeDrawable(Shapes.Shape s) { } }
}
namespace Android.Graphics.Drawables.Shapes { public class Shape : Java.Lang.Object { } public class RectShape : Shape { } }

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly System.Uri uri;
        readonly string raw;
        Uri(string s) { raw = s; System.Uri.TryCreate(s, UriKind.Absolute, out uri); }
        public static Uri Parse(string s) => new(s);
        public static Uri FromFile(Java.IO.File f) => new("file://" + f.AbsolutePath);
        public string Scheme => uri?.Scheme ?? raw.Split(':')[0];
        public string Path => uri != null ? System.Uri.UnescapeDataString(uri.AbsolutePath) : raw;
        public string Host => uri?.Host;
        public string Query => uri?.Query.TrimStart('?');
        public string GetQueryParameter(string name) => Query?.Split('&').Select(p => p.Split('=', 2)).Where(p => System.Uri.UnescapeDataString(p[0]) == name).Select(p => p.Length > 1 ? System.Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "").FirstOrDefault();
        public override string ToString() => raw;
    }
    public class ConnectivityManager : Java.Lang.Object { public NetworkInfo ActiveNetworkInfo => new(); }
    /// <summary>
    /// ActiveNetworkInfo is never null and always reports a connection, unlike Android, where it
    /// can be null or disconnected.
    /// </summary>
    public class NetworkInfo : Java.Lang.Object { public bool IsConnected => true; }
}
namespace Android.Net.Wifi { public class WifiManager : Java.Lang.Object { } }
namespace Android.Telephony { public class TelephonyManager : Java.Lang.Object { public string DeviceId => "000000000000000"; } }
namespace Android.Locations { public class LocationManager : Java.Lang.Object { } public class Location : Java.Lang.Object { } }
namespace Android.Hardware { public class Camera : Java.Lang.Object { } }

namespace Android.Database
{
    public interface ICursor : IJavaObject, IDisposable
    {
        int GetColumnIndexOrThrow(string column);
        bool MoveToFirst();
        string GetString(int column);
        int GetInt(int column);
        int Count { get; }
        void Close();
    }
    public abstract class DataSetObserver : Java.Lang.Object { public virtual void OnChanged() { } }
    /// <summary>A one-row cursor over the columns asked for; a file's path and orientation are known.</summary>
    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns; readonly object[] row;
        /// <summary>
        /// The row is given with the columns and MoveToFirst and Count always report one row,
        /// unlike Android's MatrixCursor, which starts empty and takes rows through AddRow.
        /// </summary>
        public MatrixCursor(string[] columns, object[] row) { this.columns = columns; this.row = row; }
        public int GetColumnIndexOrThrow(string c) { var i = Array.IndexOf(columns, c); return i >= 0 ? i : throw new ArgumentException("column '" + c + "' does not exist"); }
        public bool MoveToFirst() => true;
        public string GetString(int i) => row[i]?.ToString();
        public int GetInt(int i) => Convert.ToInt32(row[i] ?? 0);
        public int Count => 1;
        public void Close() { }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output";
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");
                public static class InterfaceConsts { public const string Data = "_data", Orientation = "orientation", Id = "_id", DisplayName = "_display_name"; }
            }
        }
    }
    /// <summary>
    /// The resolver and the setting name are ignored and a fixed value is returned, unlike Android,
    /// which reads the named setting.
    /// </summary>
    public static class Settings { public static class Secure { public const string AndroidId = "android_id"; public static string GetString(ContentResolver r, string name) => "0000000000000000"; } }
}
