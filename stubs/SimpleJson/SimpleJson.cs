// Replacement for the SimpleJson library: JsonObject / JsonArray and the parse/serialize entry points.
// Parsing is done by System.Text.Json; numbers come back as long (integral) or double, strings, bools, null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace SimpleJson
{
    /// <summary>A JSON object: an ordered-insertion dictionary of string keys to parsed values.</summary>
    public class JsonObject : Dictionary<string, object>
    {
        public JsonObject() { }
        public JsonObject(IEqualityComparer<string> comparer) : base(comparer) { }
        public override string ToString() => SimpleJson.SerializeObject(this);
    }

    /// <summary>A JSON array of parsed values.</summary>
    public class JsonArray : List<object>
    {
        public JsonArray() { }
        public JsonArray(int capacity) : base(capacity) { }
        public override string ToString() => SimpleJson.SerializeObject(this);
    }

    public static class SimpleJson
    {
        public static object DeserializeObject(string json)
        {
            if (json == null) throw new ArgumentNullException(nameof(json));
            // Malformed text throws System.Text.Json's JsonException here, whereas SimpleJson
            // throws a SerializationException.
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true });
            return Convert(doc.RootElement);
        }

        /// <summary>
        /// This is only a cast of the parsed value, so T must match what the text parses to:
        /// object, JsonObject, JsonArray, string, long, double or bool. SimpleJson's generic
        /// overload instead maps the JSON onto T's fields and properties.
        /// </summary>
        public static T DeserializeObject<T>(string json) => (T)DeserializeObject(json);

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JsonObject();
                    foreach (var p in e.EnumerateObject()) o[p.Name] = Convert(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JsonArray();
                    foreach (var v in e.EnumerateArray()) a.Add(Convert(v));
                    return a;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    var raw = e.GetRawText();
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out var l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string SerializeObject(object json)
        {
            var sb = new StringBuilder();
            Write(sb, json);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); return;
                case string s: WriteString(sb, s); return;
                case char c: WriteString(sb, c.ToString()); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case Enum en: sb.Append(System.Convert.ToInt64(en, CultureInfo.InvariantCulture)); return;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case float f: sb.Append(((double)f).ToString("R", CultureInfo.InvariantCulture)); return;
                case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.Decimal:
                    sb.Append(n.ToString(CultureInfo.InvariantCulture)); return;
                case IDictionary<string, object> dict:
                    WriteObject(sb, dict); return;
                case IDictionary d2:
                    var conv = new List<KeyValuePair<string, object>>();
                    foreach (DictionaryEntry de in d2) conv.Add(new KeyValuePair<string, object>(System.Convert.ToString(de.Key, CultureInfo.InvariantCulture), de.Value));
                    WriteObject(sb, conv); return;
                case IEnumerable list:
                    sb.Append('[');
                    var first = true;
                    foreach (var item in list) { if (!first) sb.Append(','); first = false; Write(sb, item); }
                    sb.Append(']');
                    return;
            }
            // plain object: its public fields and readable properties, as SimpleJson's POCO strategy does
            var members = new List<KeyValuePair<string, object>>();
            var t = v.GetType();
            foreach (var fi in t.GetFields(BindingFlags.Public | BindingFlags.Instance)) members.Add(new KeyValuePair<string, object>(fi.Name, fi.GetValue(v)));
            foreach (var pi in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (pi.CanRead && pi.GetIndexParameters().Length == 0) members.Add(new KeyValuePair<string, object>(pi.Name, pi.GetValue(v)));
            WriteObject(sb, members);
        }

        static void WriteObject(StringBuilder sb, IEnumerable<KeyValuePair<string, object>> pairs)
        {
            sb.Append('{');
            var first = true;
            foreach (var kv in pairs)
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, kv.Key);
                sb.Append(':');
                Write(sb, kv.Value);
            }
            sb.Append('}');
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
