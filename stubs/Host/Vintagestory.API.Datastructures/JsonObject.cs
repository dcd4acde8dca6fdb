// Stand-in for the host game's API.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Vintagestory.API.Datastructures
{
    /// <summary>A view on a Newtonsoft JSON token; setting a key writes into the object.</summary>
    [JsonConverter(typeof(Reader))]
    public class JsonObject
    {
        /// <summary>Reads any JSON value as a JsonObject over it; writing is left as it is.</summary>
        class Reader : JsonConverter
        {
            public override bool CanWrite => false;
            public override bool CanConvert(Type objectType) => objectType == typeof(JsonObject);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => new JsonObject(JToken.Load(reader));
        }

        JToken token;

        public JsonObject(JToken token) { this.token = token; }

        public JToken Token { get => token; set => token = value; }
        public bool Exists => token != null && token.Type != JTokenType.Null && token.Type != JTokenType.Undefined;
        public JsonObject this[string key]
        {
            get => new JsonObject(token is JObject o ? o[key] : null);
            set { if (token is JObject o) o[key] = value?.Token; }
        }
        public bool KeyExists(string key) => token is JObject o && o[key] != null;
        public bool IsArray() => token is JArray;

        public static JsonObject FromJson(string json) => new JsonObject(JToken.Parse(json));

        T Value<T>(T defaultValue)
        {
            if (!Exists || token is JContainer) return defaultValue;
            try { return token.ToObject<T>(); } catch (Exception) { return defaultValue; }
        }

        public string AsString(string defaultValue = null) => Value(defaultValue);
        public int AsInt(int defaultValue = 0) => Value(defaultValue);
        public long AsLong(long defaultValue = 0) => Value(defaultValue);
        public float AsFloat(float defaultValue = 0) => Value(defaultValue);
        public double AsDouble(double defaultValue = 0) => Value(defaultValue);
        public bool AsBool(bool defaultValue = false) => Value(defaultValue);
        /// <summary>Whether the attribute of that key is true.</summary>
        public bool IsTrue(string attrName) => this[attrName].AsBool(false);

        /// <summary>Walks the items of an array; anything else has none.</summary>
        public System.Collections.Generic.IEnumerator<JsonObject> GetEnumerator() => ((System.Collections.Generic.IEnumerable<JsonObject>)(AsArray() ?? new JsonObject[0])).GetEnumerator();

        public JsonObject[] AsArray() => token is JArray a ? a.Select(t => new JsonObject(t)).ToArray() : null;
        public string[] AsStringArray(string[] defaultValue = null) => token is JArray a ? a.Select(t => t.ToString()).ToArray() : defaultValue;

        /// <summary>As AsObject; the domain is the one asset codes in the object default to, which plain values don't use.</summary>
        public T AsObject<T>(T defaultValue, string defaultDomain) => AsObject(defaultValue);

        public T AsObject<T>(T defaultValue = default)
        {
            if (!Exists) return defaultValue;
            try { return token.ToObject<T>(); } catch (Exception) { return defaultValue; }
        }

        public T[] AsArray<T>(T[] defaultValue = null) => token is JArray a ? a.ToObject<T[]>() : defaultValue;
        /// <summary>As AsArray; the domain is the one asset codes in the array default to, which plain values don't use.</summary>
        public T[] AsArray<T>(T[] defaultValue, string defaultDomain) => AsArray(defaultValue);

        public override string ToString() => token?.ToString(Formatting.None);
    }
}
