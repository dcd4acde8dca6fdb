using System;
using System.Collections.Generic;
using System.Text.Json;
using Vintagestory.API.Server;

namespace Toolbelt
{
    /// <summary>
    /// Server-authoritative config file stored in VintagestoryData/ModConfig/ToolbeltConfig.json
    /// Versioned for safe future migrations.
    /// </summary>
    public sealed class ToolbeltServerConfig
    {
        private const string ConfigFileName = "ToolbeltConfig.json";

        // File version for future migration steps. Keep additive when possible.
        public int Version
        {
            // A value of 0 or below is reset to 1 by Sanitize.
            get;
            set;
        } = 1;

        /// <summary>
        /// Explicit allowlist/overrides by BELT ITEM CODE and max visible slot count.
        /// Example codes:
        /// - "game:clothes-waist-sturdy-belt"
        /// - "game:clothes-waist-heavy-tool-belt"
        ///
        /// Rules:
        /// - Not listed => 0 slots (no access).
        /// - slots > 0 enables up to that many slots (clamped to hard cap).
        /// - slots == 0 disables access for that belt.
        /// </summary>
        public List<BeltSlotRule> BeltSlots { get; set; } = new List<BeltSlotRule>();

        // Default fallbacks: sturdy=2, heavy=4
        private static ToolbeltServerConfig CreateDefault(int maxSlots)
        {
            // A new instance starts with an empty BeltSlots list, so only the two rules added
            // below are present.
            var cfg = new ToolbeltServerConfig();

            cfg.BeltSlots.Add(new BeltSlotRule
            {
                BeltCode = "game:clothes-waist-sturdy-belt",
                Slots = 2
            });

            cfg.BeltSlots.Add(new BeltSlotRule
            {
                BeltCode = "game:clothes-waist-heavy-tool-belt",
                Slots = 4
            });

            // Sanitize is applied so the default slot counts are capped when maxSlots is below 4;
            // for example, with maxSlots 3 the heavy belt is stored as 3.
            cfg.Sanitize(maxSlots);
            return cfg;
        }

        public static ToolbeltServerConfig LoadOrCreate(ICoreServerAPI sapi, int maxSlots)
        {
            ToolbeltServerConfig? cfg = null;

            try
            {
                // An unreadable or malformed file is logged and left untouched on disk; the
                // defaults are used for this session.
                cfg = sapi.LoadModConfig<ToolbeltServerConfig>(ConfigFileName);
            }
            catch (Exception e)
            {
                sapi.Logger.Error("Could not read {0}, keeping the file unchanged: {1}", ConfigFileName, e);
                return CreateDefault(maxSlots);
            }

            if (cfg == null)
            {
                cfg = CreateDefault(maxSlots);
                // A failed write is ignored, so the server still starts with the in-memory
                // defaults.
                TryStore(sapi, cfg);
            }

            // Ensure forward-compatible fields exist and are sane.
            bool changed = cfg.Sanitize(maxSlots);

            if (changed)
            {
                // The file is rewritten only when Sanitize changed something, which keeps
                // unchanged files untouched on startup.
                TryStore(sapi, cfg);
            }

            return cfg;
        }

        private static void TryStore(ICoreServerAPI sapi, ToolbeltServerConfig config)
        {
            try
            {
                sapi.StoreModConfig(config, ConfigFileName);
            }
            catch
            {
                // ignore
            }
        }
        public static bool TryStoreNow(ICoreServerAPI sapi, ToolbeltServerConfig config)
        {
            try
            {
                // Unlike TryStore, this reports failure so the admin command can return an error.
                sapi.StoreModConfig(config, ConfigFileName);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool Sanitize(int maxSlots)
        {
            bool changed = false;

            if (Version <= 0)
            {
                Version = 1;
                changed = true;
            }

            if (BeltSlots == null)
            {
                BeltSlots = new List<BeltSlotRule>();
                // Returns early because an empty list needs no further normalization.
                return true;
            }

            // Normalize list entries and clamp values.
            for (int i = 0; i < BeltSlots.Count; i++)
            {
                var rule = BeltSlots[i];
                if (rule == null)
                {
                    // A null entry is replaced with a blank rule rather than removed, so list
                    // indices stay the same; blank codes are skipped later.
                    BeltSlots[i] = new BeltSlotRule();
                    changed = true;
                    rule = BeltSlots[i];
                }

                string code = rule.BeltCode ?? "";
                code = code.Trim();

                // The ordinal compare is against the original value, so a null code also counts as
                // changed once it becomes an empty string.
                if (!string.Equals(code, rule.BeltCode, StringComparison.Ordinal))
                {
                    rule.BeltCode = code;
                    changed = true;
                }

                int slots = rule.Slots;
                if (slots < 0)
                {
                    rule.Slots = 0;
                    changed = true;
                }
                else if (slots > maxSlots)
                {
                    // Values above the cap are clamped, not rejected; for example, 9 with maxSlots
                    // 4 is stored as 4.
                    rule.Slots = maxSlots;
                    changed = true;
                }
            }

            return changed;
        }
        /// <summary>
        /// Builds a case-insensitive lookup: beltCode -> slots.
        /// If duplicates exist, the LAST entry wins (predictable with "upsert" semantics).
        /// </summary>
        public Dictionary<string, int> BuildLookup(int maxSlots)
        {
            // Case-insensitive keys mean a belt code is matched regardless of the case the item
            // reports.
            var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            if (BeltSlots == null) return map;

            for (int i = 0; i < BeltSlots.Count; i++)
            {
                var rule = BeltSlots[i];
                if (rule == null) continue;

                string code = (rule.BeltCode ?? "").Trim();
                if (code.Length == 0) continue;

                int slots = rule.Slots;
                // Clamped again here because the list can be edited after Sanitize has run.
                if (slots < 0) slots = 0;
                if (slots > maxSlots) slots = maxSlots;

                map[code] = slots;
            }

            return map;
        }

        /// <summary>
        /// Serialize a snapshot of the config and return it as UTF-8 JSON bytes.
        /// Returns an empty array if serialization fails.
        /// </summary>
        public byte[] ToSnapshotBytes(bool indented)
        {
            try
            {
                var options = new JsonSerializerOptions
                {
                    WriteIndented = indented
                };

                // The whole object is serialized, including Version and any blank or duplicate
                // rules.
                return JsonSerializer.SerializeToUtf8Bytes(this, options);
            }
            catch
            {
                // An empty array is what gets published when serialization fails, so clients see
                // an empty config snapshot.
                return Array.Empty<byte>();
            }
        }
        public sealed class BeltSlotRule
        {
            public string BeltCode { get; set; } = "";
            public int Slots { get; set; } = 0;
        }
    }
}
