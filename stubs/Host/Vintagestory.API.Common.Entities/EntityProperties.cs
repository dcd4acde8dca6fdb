// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common.Entities
{
    public class EntityProperties
    {
        public AssetLocation Code;
        public string Class;
        public string[] Tags = new string[0];
        public JsonObject Attributes;
        public float Weight = 25;
        public List<JsonObject> BehaviorsAsJsonObj = new List<JsonObject>();
        public Dictionary<string, string> Variant = new Dictionary<string, string>();
        public EntityServerProperties Server = new EntityServerProperties();
    }

    /// <summary>The server side's part of an entity type.</summary>
    public class EntityServerProperties
    {
        public JsonObject[] BehaviorsAsJsonObj = new JsonObject[0];
    }
}
