// Stand-in for the host game's API.
using Newtonsoft.Json;

namespace Vintagestory.API.Common
{
    public static class JsonUtil
    {
        /// <summary>The object the JSON token describes (Newtonsoft.Json); the domain is the one asset codes in it default to.</summary>
        public static T ToObject<T>(Newtonsoft.Json.Linq.JToken token, string domain) => token.ToObject<T>();
        /// <summary>The object the JSON text describes (Newtonsoft.Json).</summary>
        public static T FromString<T>(string text) => JsonConvert.DeserializeObject<T>(text);
    }
}
