using System;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace LoggingMod
{
    /// <summary>
    /// Tracks log block codes ↔ wood-type mappings for the logging subsystem.
    /// Populated during AssetsFinalize from the blocks loaded in api.World.Blocks.
    /// </summary>
    public class TreeManager
    {
        /// <summary>
        /// Keys are full block codes with domain, so logs from other mods with the same path are
        /// kept apart.
        /// </summary>
        private readonly Dictionary<AssetLocation, string> _logToWood = new Dictionary<AssetLocation, string>();
        /// <summary>
        /// Holds one representative log code per wood type; resin and log-section blocks never add
        /// entries here.
        /// </summary>
        private readonly Dictionary<string, AssetLocation> _woodToLog = new Dictionary<string, AssetLocation>();

        /// <summary>Back-reference to the owning mod, used for logging.</summary>
        public Mod Mod { get; set; } = null;

        /// <summary>
        /// Scans all loaded blocks for log patterns and builds mappings.
        /// Must be called from AssetsFinalize.
        /// </summary>
        public void AssetsFinalize(ICoreAPI api)
        {
            foreach (Block block in api.World.Blocks)
            {
                if (block?.Code == null) continue;
                string path = block.Code.Path;

                // Log sections are handled separately because their path also starts with "log"
                // but not with "log-".
                if (path.StartsWith("log-"))
                {
                    string[] parts = path.Split('-');
                    if (parts.Length < 3) continue;

                    string state = parts[parts.Length - 1];            // ud, ns, ew
                    // Only four-part paths count as resin, so "log-resin-oak-ud" gives wood "oak"
                    // while "log-oak-ud" takes every middle part.
                    bool isResin = parts.Length == 4 && (parts[1] == "resin" || parts[1] == "resinharvested");
                    // A non-resin path keeps its dashed wood name: "log-dark-oak-ns" gives
                    // "dark-oak".
                    string wood = isResin ? parts[2] : string.Join("-", parts, 1, parts.Length - 2);

                    _logToWood[block.Code] = wood;
                    // Prefer the upright (-ud) form as the representative for reverse lookup.
                    // Resin variants are left out of reverse lookup.
                    if (!isResin && (!_woodToLog.ContainsKey(wood) || state == "ud"))
                        _woodToLog[wood] = block.Code;
                }
                else if (path.StartsWith("logsection-"))
                {
                    // game:logsection-grown-{wood}-...
                    string[] parts = path.Split('-');
                    // The wood is read from the third part, so paths with fewer than five parts
                    // are skipped.
                    if (parts.Length < 5) continue;
                    string wood = parts[2];
                    _logToWood[block.Code] = wood;
                    // Preserve any existing wood→log link; don't overwrite with a section.
                }
            }

            // The count is of reverse-lookup entries, which can be fewer than the log blocks
            // mapped.
            Mod.Logger.Notification("[LoggingMod] TreeManager registered {0} wood types.", _woodToLog.Count);
        }

        public bool IsLog(AssetLocation code) => _logToWood.ContainsKey(code);

        /// <summary>
        /// True if the given code is a resin-bearing log variant:
        /// game:log-resin-{wood}-{ud|ns|ew}.
        /// </summary>
        public bool IsResinBearingLog(AssetLocation code)
        {
            // Unlike IsLog, this checks the path alone and needs no prior scan, but only for the
            // game domain.
            if (code.Domain != "game") return false;
            string[] parts = code.Path.Split('-');
            return parts.Length == 4 && parts[0] == "log" && parts[1] == "resin";
        }

        /// <summary>
        /// Returns null for any code the scan did not map.
        /// </summary>
        public string GetWoodType(AssetLocation code)
        {
            _logToWood.TryGetValue(code, out string wood);
            return wood;
        }

        /// <summary>
        /// Returns null for an unknown wood; the code may be a sideways log if no upright form was
        /// found.
        /// </summary>
        public AssetLocation GetUprightLogCode(string wood)
        {
            _woodToLog.TryGetValue(wood, out AssetLocation code);
            return code;
        }
    }
}
