/*
 * Client-side trait models: TraitBadge carries what the grid draws in each cell, an icon texture
 * plus a title, while TraitInfo holds a trait's points, attributes and incompatible codes.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;

namespace DynamicClassesModSystem
{
    internal class TraitBadge
    {
        public string Code;
        public string Title;
        public string Description;
        public LoadedTexture Icon;
    }

    internal class TraitInfo
    {
        public string Code = "";
        public string Title = "";
        public string Description = "";
        public int Points;
        public int TypeOrd;
        public Dictionary<string, double> Attrs = new();
        /// <summary>
        /// The set compares codes case-insensitively, so incompatibility checks ignore letter case.
        /// </summary>
        public HashSet<string> Incompat = new(StringComparer.OrdinalIgnoreCase);
    }
}
