// Stand-in for the Java binding types of Mono.Android that the app names (Java.Lang, Java.IO,
// Java.Net, Java.Interop, Javax.Xml.Xpath): plain .NET objects, no Java VM.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        /// <summary>
        /// Always zero here; in Mono.Android a live object's Handle is its JNI reference, and
        /// nothing in this stub is backed by a Java VM.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public Class Class => new Class(GetType());
        /// <summary>
        /// Does nothing, where Mono.Android releases the JNI reference.
        /// </summary>
        public virtual void Dispose() { }
        public static implicit operator Object(string s) => s == null ? null : new String(s);
        public static implicit operator Object(int i) => new Integer(i);
        public static implicit operator Object(bool b) => new Boolean(b);
        public static explicit operator string(Object o) => o?.ToString();
        public static explicit operator int(Object o) => o is Integer i ? i.Value : int.Parse(o.ToString());
        public static explicit operator bool(Object o) => o is Boolean b ? b.Value : bool.Parse(o.ToString());
    }
    public class Class : Object
    {
        public Type Type { get; }
        public Class(Type type) { Type = type; }
        public string Name => Type.FullName;
        public string SimpleName => Type.Name;
    }
    public interface ICharSequence : IJavaObject { }
    public interface IRunnable : IJavaObject { void Run(); }
    public interface ICloneable : IJavaObject { }
    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        public override string ToString() => value;
        public int Length() => value.Length;
    }
    public sealed class Integer : Object
    {
        public int Value { get; }
        public Integer(int value) { Value = value; }
        public static explicit operator Integer(int i) => new Integer(i);
        public static implicit operator int(Integer i) => i?.Value ?? 0;
        public int IntValue() => Value;
        public override string ToString() => Value.ToString();
    }
    public sealed class Boolean : Object
    {
        public bool Value { get; }
        public Boolean(bool value) { Value = value; }
        public static readonly Boolean True = new Boolean(true), False = new Boolean(false);
        public static implicit operator bool(Boolean b) => b?.Value ?? false;
        public bool BooleanValue() => Value;
        public override string ToString() => Value ? "true" : "false";
    }
    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }
    public class Runnable : Object, IRunnable
    {
        readonly Action action;
        public Runnable(Action action) { this.action = action; }
        public void Run() => action();
    }
    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public string Path { get; }
        public File(string path) { Path = path; }
        public File(File dir, string name) { Path = System.IO.Path.Combine(dir.Path, name); }
        public File(string dir, string name) { Path = System.IO.Path.Combine(dir, name); }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public File ParentFile => new File(System.IO.Path.GetDirectoryName(AbsolutePath));
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        /// <summary>
        /// Always returns true; Java's mkdirs returns false when the directory already exists.
        /// </summary>
        public bool Mkdirs() { System.IO.Directory.CreateDirectory(Path); return true; }
        /// <summary>
        /// Deletes only files and always returns true; Java's delete also removes an empty
        /// directory and returns false when nothing was deleted.
        /// </summary>
        public bool Delete() { if (System.IO.File.Exists(Path)) System.IO.File.Delete(Path); return true; }
        public long Length() => System.IO.File.Exists(Path) ? new System.IO.FileInfo(Path).Length : 0;
        public override string ToString() => Path;
    }
    public class IOException : System.IO.IOException
    {
        public IOException(string message) : base(message) { }
    }
}

namespace Java.Net { public class URL : Java.Lang.Object { public URL(string spec) { Spec = spec; } public string Spec { get; } } }
namespace Java.Interop { [AttributeUsage(AttributeTargets.Method)] public class ExportAttribute : Attribute { public ExportAttribute(string name = null) { } } }
namespace Javax.Xml.Xpath { public class XPath : Java.Lang.Object { } }

namespace Android.Runtime
{
    public interface IJavaObject { IntPtr Handle { get; } }
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)]
    public class RegisterAttribute : Attribute { public RegisterAttribute(string name) { } public RegisterAttribute(string name, string signature, string connector) { } }
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute { public bool AllMembers { get; set; } }
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }
    public static class Extensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject => (T)instance;
    }
}
