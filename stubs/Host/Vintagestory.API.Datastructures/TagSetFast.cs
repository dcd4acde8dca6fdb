// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Vintagestory.API.Datastructures
{
    /// <summary>A set of tag names; JSON form is an array of strings.</summary>
    [JsonConverter(typeof(TagSetFastConverter))]
    public struct TagSetFast
    {
        private readonly string[] tags;
        public static readonly TagSetFast Empty = new TagSetFast(new string[0]);

        public TagSetFast(IEnumerable<string> tags) { this.tags = tags?.Distinct().ToArray() ?? new string[0]; }

        public bool Overlaps(ref TagSetFast other)
        {
            if (tags == null || other.tags == null) return false;
            foreach (var t in tags) if (Array.IndexOf(other.tags, t) >= 0) return true;
            return false;
        }

        public static implicit operator TagSetFast(string[] tags) => new TagSetFast(tags);

        private class TagSetFastConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(TagSetFast);
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
                => new TagSetFast(serializer.Deserialize<string[]>(reader));
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
                => serializer.Serialize(writer, ((TagSetFast)value).tags ?? new string[0]);
        }
    }
}
