// Stand-in for System.Json (the JsonValue family of Mono/Xamarin), written from QuickTask's calls.
// Parsing is handed to System.Text.Json; the values, conversions and text output follow System.Json:
// JSON null is a null JsonValue, a missing key throws, conversions to numbers and bool go through
// Convert.ToXxx with the invariant culture (so numeric strings convert too), the string conversion
// only accepts JSON strings (a number throws InvalidCastException) and gives null for null, and
// ToString writes JSON text (a string primitive comes out quoted).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace System.Json
{
    public enum JsonType { String, Number, Object, Array, Boolean }

    public abstract class JsonValue : IEnumerable
    {
        public static JsonValue Parse(string jsonString)
        {
            if (jsonString == null) throw new ArgumentNullException(nameof(jsonString));
            try
            {
                using var doc = JsonDocument.Parse(jsonString);
                return From(doc.RootElement);
            }
            catch (JsonException e) { throw new ArgumentException(e.Message, e); }
        }

        static JsonValue From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JsonObject();
                    foreach (var p in e.EnumerateObject()) o[p.Name] = From(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JsonArray();
                    foreach (var item in e.EnumerateArray()) a.Items.Add(From(item));
                    return a;
                case JsonValueKind.String: return new JsonPrimitive(e.GetString());
                case JsonValueKind.True: return new JsonPrimitive(true);
                case JsonValueKind.False: return new JsonPrimitive(false);
                case JsonValueKind.Number: return new JsonPrimitive(Number(e.GetRawText()));
                default: return null;
            }
        }

        // As System.Json's reader: whole numbers become int, long or ulong when they fit; others decimal, else double.
        static object Number(string s)
        {
            var inv = CultureInfo.InvariantCulture;
            if (s.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
            {
                if (int.TryParse(s, NumberStyles.Integer, inv, out var i)) return i;
                if (long.TryParse(s, NumberStyles.Integer, inv, out var l)) return l;
                if (ulong.TryParse(s, NumberStyles.Integer, inv, out var u)) return u;
            }
            if (decimal.TryParse(s, NumberStyles.Float, inv, out var m)) return m;
            return double.Parse(s, NumberStyles.Float, inv);
        }

        public abstract JsonType JsonType { get; }
        public virtual int Count => throw new InvalidOperationException();
        public virtual JsonValue this[int index] { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public virtual JsonValue this[string key] { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public virtual bool ContainsKey(string key) => throw new InvalidOperationException();
        IEnumerator IEnumerable.GetEnumerator() => throw new InvalidOperationException();

        public override string ToString() { var sb = new StringBuilder(); Save(sb); return sb.ToString(); }
        internal abstract void Save(StringBuilder w);
        internal static void Save(StringBuilder w, JsonValue v) { if (v == null) w.Append("null"); else v.Save(w); }

        internal static void Quote(StringBuilder w, string s)
        {
            w.Append('"');
            for (int i = 0; i < (s?.Length ?? 0); i++)
            {
                char c = s[i];
                switch (c)
                {
                    case '"': w.Append("\\\""); break;
                    case '\\': w.Append("\\\\"); break;
                    case '\b': w.Append("\\b"); break;
                    case '\f': w.Append("\\f"); break;
                    case '\n': w.Append("\\n"); break;
                    case '\r': w.Append("\\r"); break;
                    case '\t': w.Append("\\t"); break;
                    case '/' when i > 0 && s[i - 1] == '<': w.Append("\\/"); break;
                    default:
                        if (c < ' ' || c == '\u2028' || c == '\u2029') w.Append("\\u").Append(((int)c).ToString("x4"));
                        else w.Append(c);
                        break;
                }
            }
            w.Append('"');
        }

        // CLI -> JsonValue
        public static implicit operator JsonValue(string value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(int value) => new JsonPrimitive(value);

        // JsonValue -> CLI
        static object ValueOf(JsonValue value) => value == null ? throw new ArgumentNullException(nameof(value)) : ((JsonPrimitive)value).Value;
        public static implicit operator string(JsonValue value) => value == null ? null : (string)((JsonPrimitive)value).Value;
        public static implicit operator int(JsonValue value) => Convert.ToInt32(ValueOf(value), NumberFormatInfo.InvariantInfo);
        public static implicit operator bool(JsonValue value) => Convert.ToBoolean(ValueOf(value), NumberFormatInfo.InvariantInfo);
        public static implicit operator float(JsonValue value) => Convert.ToSingle(ValueOf(value), NumberFormatInfo.InvariantInfo);
        public static implicit operator decimal(JsonValue value) => Convert.ToDecimal(ValueOf(value), NumberFormatInfo.InvariantInfo);
    }

    public class JsonPrimitive : JsonValue
    {
        /// <summary>
        /// Unlike System.Json, whose JsonPrimitive has a public constructor for each CLI type, this
        /// stub has one internal constructor taking any object. Code outside the stub can therefore
        /// make primitives only through the implicit conversions from string and int.
        /// </summary>
        internal JsonPrimitive(object value) { Value = value; }
        internal object Value { get; }

        public override JsonType JsonType => Value switch
        {
            null or string => JsonType.String,
            bool => JsonType.Boolean,
            _ => JsonType.Number,
        };

        internal override void Save(StringBuilder w)
        {
            switch (Value)
            {
                case null or string: Quote(w, (string)Value); break;
                case bool b: w.Append(b ? "true" : "false"); break;
                case double or float: w.Append(((IFormattable)Value).ToString("R", NumberFormatInfo.InvariantInfo)); break;
                default: w.Append(((IFormattable)Value).ToString("G", NumberFormatInfo.InvariantInfo)); break;
            }
        }
    }

    public class JsonArray : JsonValue, IEnumerable<JsonValue>
    {
        internal readonly List<JsonValue> Items = new();
        public override JsonType JsonType => JsonType.Array;
        public override int Count => Items.Count;
        public override JsonValue this[int index] { get => Items[index]; set => Items[index] = value; }
        public IEnumerator<JsonValue> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();

        internal override void Save(StringBuilder w)
        {
            w.Append('[');
            for (int i = 0; i < Items.Count; i++) { if (i > 0) w.Append(", "); Save(w, Items[i]); }
            w.Append(']');
        }
    }

    public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
    {
        // System.Json keeps an object's members sorted by key (ordinal), and writes them in that order.
        readonly SortedDictionary<string, JsonValue> map = new(StringComparer.Ordinal);
        public JsonObject() { }
        public override JsonType JsonType => JsonType.Object;
        public override int Count => map.Count;
        public override JsonValue this[string key] { get => map[key]; set => map[key] = value; }
        public override bool ContainsKey(string key) => map.ContainsKey(key);
        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator() => map.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => map.GetEnumerator();

        internal override void Save(StringBuilder w)
        {
            w.Append('{');
            bool following = false;
            foreach (var kv in map)
            {
                if (following) w.Append(", ");
                Quote(w, kv.Key);
                w.Append(": ");
                Save(w, kv.Value);
                following = true;
            }
            w.Append('}');
        }
    }
}
