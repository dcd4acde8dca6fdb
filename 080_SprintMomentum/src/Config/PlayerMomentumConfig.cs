/*
 * Loads the server's per-material momentum table from ModConfig/SprintMomentum.json into
 * MaterialMomentumConfig, and first writes the file from code defaults if it is absent. Entries
 * read from the file are clamped and laid over the built-in table, and the merged result is pushed
 * in with Apply. The file is then rewritten from the applied table, so it lists every material in
 * the table plus Default, along with the help text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Vintagestory.API.Common;

namespace SprintMomentum.Config
{
    public static class PlayerMomentumConfig
    {
        /// <summary>
        /// Comment and FieldComments are only carried through to the rewritten file; Materials maps
        /// material names, plus the key Default, to tuning values.
        /// </summary>
        public class ConfigData
        {
            public string Comment { get; set; } = "";
            public Dictionary<string, string> FieldComments { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, SurfaceTaus> Materials { get; set; } = new Dictionary<string, SurfaceTaus>();
        }

        public static void LoadOrCreate(ICoreAPI api)
        {
            string path = api.GetOrCreateDataPath("ModConfig");
            string file = Path.Combine(path, "SprintMomentum.json");

            // IncludeFields is needed because SurfaceTaus exposes public fields rather than
            // properties, and System.Text.Json skips fields by default.
            var jsonOpt = new JsonSerializerOptions
            {
                WriteIndented = true,
                IncludeFields = true
            };
            var laxOpt = new JsonSerializerOptions { IncludeFields = true };

            var defaultData = new ConfigData
            {
                Comment = "Tweak how quickly entities speed up, slow down, and turn on each surface. Smaller numbers = snappier. Bigger numbers = heavier.",
                FieldComments = ComposeFieldComments(),
                Materials = MaterialMomentumConfig.ExportMapAsStrings() // seeded from code
            };

            if (!File.Exists(file))
            {
                File.WriteAllText(file, JsonSerializer.Serialize(defaultData, jsonOpt));
            }

            try
            {
                string text = File.ReadAllText(file);
                // A file holding just the JSON literal null deserializes to null, and the defaults
                // are used instead.
                var data = JsonSerializer.Deserialize<ConfigData>(text, laxOpt) ?? defaultData;

                // Build a dictionary starting from code defaults
                var loaded = new Dictionary<EnumBlockMaterial, SurfaceTaus>();
                // Starting from the current table means materials missing from the file keep their
                // code values instead of dropping to Default.
                foreach (var kv in MaterialMomentumConfig.ExportMap())
                    loaded[kv.Key] = kv.Value;

                foreach (var kv in data.Materials)
                {
                    // Default is matched case-insensitively and replaces the fallback for any
                    // material that has no table entry.
                    if (kv.Key.Equals("Default", StringComparison.OrdinalIgnoreCase))
                    {
                        MaterialMomentumConfig.Default = Clamp(kv.Value);
                        continue;
                    }
                    // With ignoreCase, "stone" matches Stone; Enum.TryParse also accepts numeric
                    // strings, so a key like "5" maps to the enum value with that number.
                    if (Enum.TryParse<EnumBlockMaterial>(kv.Key, true, out var key))
                    {
                        loaded[key] = Clamp(kv.Value);
                    }
                    // If the enum key doesn't parse (e.g., old values), we just skip it.
                }

                MaterialMomentumConfig.Apply(loaded);

                // If the file had no comments or missing fields, rewrite a “cleaned” file so users always see docs.
                var cleaned = new ConfigData
                {
                    Comment = string.IsNullOrWhiteSpace(data.Comment) ? defaultData.Comment : data.Comment,
                    FieldComments = (data.FieldComments != null && data.FieldComments.Count > 0)
                                    ? data.FieldComments
                                    : ComposeFieldComments(),
                    Materials = MaterialMomentumConfig.ExportMapAsStrings()
                };

                // Materials come from the applied table, so clamped values and materials missing
                // from the file are written back; a WalkUp of 0 in the file is stored as 0.01.
                File.WriteAllText(file, JsonSerializer.Serialize(cleaned, jsonOpt));
            }
            catch (Exception ex)
            {
                // On failure the tables keep whatever was applied before the exception: the code
                // defaults, unless Default or Apply had already run.
                api.Logger.Error("[SprintMomentum] Failed to load SprintMomentum.json: " + ex);
            }
        }

        private static Dictionary<string, string> ComposeFieldComments() => new Dictionary<string, string>
        {
            { "WalkUp", "How fast it speed up walking." },
            { "WalkDown", "How fast it slow down walking when changing course." },
            { "SprintUp", "How fast it speed sprinting" },
            { "SprintDown", "How fast it slow down sprinting when changing course." },
            { "NoInputDown", "How fast it go to a stop when no movement keys are pressed." },
            { "TurnStrength", "Resistance when reversing direction." }
        };

        private static SurfaceTaus Clamp(SurfaceTaus v)
        {
            return new SurfaceTaus (
                ClampValue(v.WalkUp),   ClampValue(v.WalkDown),   ClampValue(v.SprintUp),   ClampValue(v.SprintDown), ClampValue(v.NoInputDown), ClampValue(v.TurnStrength)
            );
        }

        /// <summary>
        /// Keeps each value within 0.01 to 120: 0 becomes 0.01, 500 becomes 120 and 3.5 passes
        /// through unchanged; the lower bound keeps time constants positive.
        /// </summary>
        internal static double ClampValue(double x) => x < 0.01 ? 0.01 : (x > 120 ? 120 : x);

    }
}
