/*
 * Holds the erodable landform code list, empty by default. Replace handling makes Newtonsoft
 * assign a fresh list from the JSON instead of adding into the existing one.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Watersheds.Config
{
    public class ErodableLandformsConfig
    {
        [JsonPropertyName("Description")]
        public string Description { get; } = "ErodableLandforms: list of landform codes that can be eroded.";
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<string> ErodableLandforms { get; set; } = new();
    }
}
