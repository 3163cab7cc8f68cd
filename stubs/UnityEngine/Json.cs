// Stand-in for Unity's UnityEngine.JsonUtility (engine not available here): Unity's serialization rules, text through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    // Stored: public and [SerializeField] fields of [Serializable] classes (base class fields first), of the
    // scripts' own engine objects (ScriptableObject, MonoBehaviour), of lists and arrays of those; enums as numbers.
    // Not stored: properties, dictionaries and other generic types, references to engine objects.
    // A null class-typed field is written as an object of default values, and is never null after loading.
    public static class JsonUtility
    {
        private static readonly Assembly engine = typeof(JsonUtility).Assembly;

        public static string ToJson(object obj)
        {
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(writer, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            // Unity rejects a T derived from UnityEngine.Object, such as a MonoBehaviour or a
            // ScriptableObject, because FromJson only makes plain classes and structs. This stub
            // has no such check and builds any type through Create.
            object obj = Create(typeof(T));
            FromJsonOverwrite(json, obj);
            return (T)obj;
        }

        // Resources fills a ScriptableObject with it.
        internal static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            // Malformed text throws System.Text.Json's JsonException here, where Unity throws an
            // ArgumentException for a JSON parse error.
            using (JsonDocument document = JsonDocument.Parse(json))
                Fill(objectToOverwrite, document.RootElement);
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj)
        {
            writer.WriteStartObject();
            foreach (FieldInfo field in SerializedFields(obj.GetType()))
            {
                writer.WritePropertyName(field.Name);
                WriteValue(writer, field.GetValue(obj), field.FieldType);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type)
        {
            if (type == typeof(string)) writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) writer.WriteBooleanValue((bool)value);
            else if (type == typeof(float)) writer.WriteNumberValue((float)value);
            else if (type == typeof(double)) writer.WriteNumberValue((double)value);
            else if (type.IsEnum || type.IsPrimitive) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type == typeof(Vector2))
            {
                var v = (Vector2)value;
                writer.WriteStartObject();
                writer.WriteNumber("x", v.x);
                writer.WriteNumber("y", v.y);
                writer.WriteEndObject();
            }
            else if (type == typeof(Rect))
            {
                var r = (Rect)value;
                writer.WriteStartObject();
                writer.WriteNumber("x", r.x);
                writer.WriteNumber("y", r.y);
                writer.WriteNumber("width", r.width);
                writer.WriteNumber("height", r.height);
                writer.WriteEndObject();
            }
            else if (ElementType(type) is Type element)
            {
                writer.WriteStartArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value)
                        WriteValue(writer, item, element);
                writer.WriteEndArray();
            }
            else WriteObject(writer, value ?? CreateDefault(type));
        }

        // Fields missing from the text keep their value, except that a null class-typed field gets a default object.
        private static void Fill(object obj, JsonElement? element)
        {
            foreach (FieldInfo field in SerializedFields(obj.GetType()))
            {
                if (element.HasValue && element.Value.TryGetProperty(field.Name, out JsonElement value))
                    field.SetValue(obj, Read(value, field.FieldType, field.GetValue(obj)));
                else if (field.GetValue(obj) == null && IsSerializableClass(field.FieldType))
                    field.SetValue(obj, CreateDefault(field.FieldType));
            }
        }

        private static object Read(JsonElement value, Type type, object current)
        {
            if (type == typeof(string)) return value.GetString();
            if (type == typeof(bool)) return value.GetBoolean();
            if (type == typeof(float)) return value.GetSingle();
            if (type == typeof(double)) return value.GetDouble();
            if (type.IsEnum) return Enum.ToObject(type, value.GetInt64());
            if (type.IsPrimitive) return Convert.ChangeType(value.GetInt64(), type);
            if (type == typeof(Vector2)) return new Vector2(Number(value, "x"), Number(value, "y"));
            if (type == typeof(Rect)) return new Rect(Number(value, "x"), Number(value, "y"), Number(value, "width"), Number(value, "height"));
            Type element = ElementType(type);
            if (element != null)
            {
                var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                if (value.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement item in value.EnumerateArray())
                        items.Add(Read(item, element, null));
                if (!type.IsArray) return items;
                Array array = Array.CreateInstance(element, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            object obj = current ?? Create(type);
            Fill(obj, value.ValueKind == JsonValueKind.Object ? value : (JsonElement?)null);
            return obj;
        }

        private static float Number(JsonElement value, string name) =>
            value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out JsonElement n) ? n.GetSingle() : 0f;

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var levels = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t.Assembly != engine; t = t.BaseType)
                if (t.IsDefined(typeof(SerializableAttribute), false) || typeof(Object).IsAssignableFrom(t))
                    levels.Insert(0, t);
            foreach (Type t in levels)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly
                        && !field.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(field.FieldType))
                        yield return field;
        }

        private static bool IsSerializable(Type type)
        {
            // Of the engine's own value types only Vector2 and Rect are stored. Other engine
            // structs such as Vector3 fail IsSerializableClass and are skipped, whereas Unity's
            // JsonUtility writes them as objects of their components.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Vector2) || type == typeof(Rect)) return true;
            Type element = ElementType(type);
            if (element != null) return ElementType(element) == null && IsSerializable(element);
            return IsSerializableClass(type);
        }

        // A [Serializable] class or struct of the scripts (not the engine's, not the framework's, not an engine object).
        private static bool IsSerializableClass(Type type) =>
            type.IsDefined(typeof(SerializableAttribute), false) && !type.IsEnum && !type.IsArray && !type.IsAbstract && !type.IsGenericType
            && type.Assembly != engine && type.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(type);

        // Element type of a one-dimensional array or a List<T>, else null.
        private static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        // Built with its parameterless constructor when it has one, else without running any constructor.
        private static object Create(Type type) =>
            type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);

        private static object CreateDefault(Type type)
        {
            object obj = Create(type);
            Fill(obj, null);
            return obj;
        }
    }
}
