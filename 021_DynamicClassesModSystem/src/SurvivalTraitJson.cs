/*
 * Holds one trait entry as read from JSON: its code, its type string, and numeric attribute values
 * keyed by name.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace DynamicClassesModSystem
{
    internal class SurvivalTraitJson
    {
        public string code { get; set; } = "";
        public string type { get; set; } = "";
        public Dictionary<string, double> attributes { get; set; } = new();
    }
}
