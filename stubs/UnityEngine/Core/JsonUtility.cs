// Plain stand-in for the Unity engine: JsonUtility, JSON of an object's public fields.
using System;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Serializes with System.Text.Json, which, unlike Unity's JsonUtility, also writes public
    /// properties that have a setter and skips private fields marked SerializeField.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { IncludeFields = true, IgnoreReadOnlyProperties = true };
        static readonly JsonSerializerOptions Pretty = new JsonSerializerOptions { IncludeFields = true, IgnoreReadOnlyProperties = true, WriteIndented = true };

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? Pretty : Plain);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonSerializer.Deserialize(json, type, Plain);
        }
    }
}
