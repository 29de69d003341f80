// Stand-in for Unity's JsonUtility: not Unity. It reads and writes the fields Unity serializes
// (public and [SerializeField], [Serializable] classes, arrays and lists) through System.Text.Json.
// Keys missing from the JSON leave a field as it is; null strings and objects are written as
// empty ones, as Unity's serializer has no null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly object Skip = new object();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(writer, obj, 0);
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            JsonDocument document;
            try { document = JsonDocument.Parse(json); }
            catch (JsonException) { throw new ArgumentException("JSON parse error: Invalid value."); }
            using (document)
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                // This stub constructs any type here, including ones derived from
                // UnityEngine.Object; Unity instead throws an ArgumentException for MonoBehaviour
                // or ScriptableObject types, which it can only fill through FromJsonOverwrite.
                object target = Activator.CreateInstance(typeof(T), true);
                Fill(target, document.RootElement);
                return (T)target;
            }
        }

        private static IEnumerable<FieldInfo> Fields(Type type) => SerializedFields.Fields(type).Where(f => Supported(f.FieldType));

        private static bool Supported(Type t)
        {
            if (t == typeof(string) || t.IsEnum || (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr))) return true;
            var element = SerializedFields.ElementType(t);
            if (element != null) return SerializedFields.ElementType(element) == null && Supported(element);
            return SerializedFields.IsSerializableType(t);
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.GetValue(obj), f.FieldType, depth);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            var element = SerializedFields.ElementType(type);
            if (type == typeof(string)) writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) writer.WriteBooleanValue((bool)value);
            else if (type == typeof(float)) writer.WriteNumberValue((float)value);
            else if (type == typeof(double)) writer.WriteNumberValue((double)value);
            else if (type == typeof(ulong)) writer.WriteNumberValue((ulong)value);
            else if (type.IsPrimitive || type.IsEnum) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (element != null)
            {
                writer.WriteStartArray();
                if (value != null)
                    foreach (var item in (IEnumerable)value) WriteValue(writer, item, element, depth);
                writer.WriteEndArray();
            }
            else if (depth >= 10)
            {
                writer.WriteStartObject();
                writer.WriteEndObject();
            }
            else WriteObject(writer, value ?? Activator.CreateInstance(type, true), depth + 1);
        }

        private static void Fill(object target, JsonElement json)
        {
            foreach (var f in Fields(target.GetType()))
            {
                if (!json.TryGetProperty(f.Name, out var value)) continue;
                var read = Read(value, f.FieldType, f.GetValue(target));
                if (read != Skip) f.SetValue(target, read);
            }
        }

        private static object Read(JsonElement json, Type type, object existing)
        {
            var kind = json.ValueKind;
            if (type == typeof(string))
                return kind == JsonValueKind.String ? json.GetString() : kind == JsonValueKind.Null ? null : json.GetRawText();
            if (type == typeof(bool))
                return kind == JsonValueKind.True || kind == JsonValueKind.False ? json.GetBoolean()
                    : kind == JsonValueKind.Number ? json.GetDouble() != 0 : Skip;
            if (type.IsPrimitive || type.IsEnum)
            {
                string text = kind == JsonValueKind.Number ? json.GetRawText() : kind == JsonValueKind.String ? json.GetString() : null;
                if (text == null || !double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
                    return Skip;
                if (type.IsEnum) return Enum.ToObject(type, (long)number);
                return type == typeof(float) || type == typeof(double)
                    ? Convert.ChangeType(number, type)
                    : Convert.ChangeType(long.TryParse(text, out long whole) ? whole : (long)number, type);
            }
            var element = SerializedFields.ElementType(type);
            if (element != null)
            {
                var items = kind == JsonValueKind.Array
                    ? json.EnumerateArray().Select(item => Read(item, element, null)).Select(v => v == Skip ? null : v).ToList()
                    : new List<object>();
                return SerializedFields.Collection(type, element, items);
            }
            if (kind != JsonValueKind.Object) return kind == JsonValueKind.Null && !type.IsValueType ? null : Skip;
            object target = existing ?? Activator.CreateInstance(type, true);
            Fill(target, json);
            return target;
        }
    }
}
