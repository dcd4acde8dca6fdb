/*
 * Loads a JSON asset of named Little Things presets and the rules that bind item codes to them,
 * then looks up a preset for a given code. Load builds complete new tables and swaps them in under
 * a lock. Readers take the current references under the same lock and then read without it.
 * Published tables are never modified afterward. A lookup normalizes the code to trimmed lowercase
 * and tries exact bindings, then combined rules, then plain prefixes, each in file order. Any
 * binding whose preset name is undefined is passed over.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Features.LittleThings;

internal static class LittleThingsPresetRegistry
{
    private const string AssetPath = "altevik:config/littlethings/presets.json";
    /// <summary>
    /// Guards only the swap and the read of the four table references below, not their contents.
    /// </summary>
    private static readonly object SyncRoot = new();
    private static Dictionary<string, LittleThingsItemPreset> presets =
        new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keys are already stored trimmed and lowercased, and the comparer also ignores case.
    /// </summary>
    private static Dictionary<string, string> exactPresetNames =
        new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Arrays keep file order, and that order decides which binding wins among those that match.
    /// </summary>
    private static PrefixPresetRule[] prefixPresetNames = [];
    private static MatchPresetRule[] matchPresetNames = [];

    /// <summary>
    /// Publishes whatever was built, even on failure. An exception, including one from a null
    /// preset definition inside ToRuntime, clears everything. The earlier tables are then replaced
    /// by empty ones rather than kept, and a missing asset also publishes empty tables, without a
    /// warning.
    /// </summary>
    public static void Load(ICoreAPI api)
    {
        var loadedPresets =
            new Dictionary<string, LittleThingsItemPreset>(StringComparer.OrdinalIgnoreCase);
        var loadedExactPresetNames =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var loadedPrefixPresetNames = new List<PrefixPresetRule>();
        var loadedMatchPresetNames = new List<MatchPresetRule>();
        try
        {
            var asset = api.Assets.TryGet(new AssetLocation(LittleThingsPresetRegistry.AssetPath));
            if (asset != null)
            {
                var file = JsonConvert.DeserializeObject<LittleThingsPresetFile>(asset.ToText());
                if (file?.Presets != null)
                {
                    foreach (var (name, definition) in file.Presets)
                    {
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            // Names are trimmed, and a later duplicate name overwrites an earlier
                            // one.
                            loadedPresets[name.Trim()] = definition.ToRuntime();
                        }
                    }
                }

                if (file?.Exact != null)
                {
                    foreach (var binding in file.Exact)
                    {
                        if (string.IsNullOrWhiteSpace(binding.ItemCode)
                            || string.IsNullOrWhiteSpace(binding.Preset))
                        {
                            continue;
                        }

                        // Duplicate item codes keep the last preset listed.
                        loadedExactPresetNames[binding.ItemCode.Trim().ToLowerInvariant()] =
                            binding.Preset.Trim();
                    }
                }

                if (file?.Prefixes != null)
                {
                    foreach (var binding in file.Prefixes)
                    {
                        if (string.IsNullOrWhiteSpace(binding.CodePrefix)
                            || string.IsNullOrWhiteSpace(binding.Preset))
                        {
                            continue;
                        }

                        // Duplicate prefixes are all kept, and the first one in file order wins at
                        // lookup.
                        loadedPrefixPresetNames.Add(new PrefixPresetRule(
                            binding.CodePrefix.Trim().ToLowerInvariant(),
                            binding.Preset.Trim()));
                    }
                }

                if (file?.Rules != null)
                {
                    foreach (var binding in file.Rules)
                    {
                        // Only the preset is required. Both conditions may be absent, which makes
                        // the rule match every code.
                        if (string.IsNullOrWhiteSpace(binding.Preset))
                        {
                            continue;
                        }

                        loadedMatchPresetNames.Add(new MatchPresetRule(
                            binding.CodePrefix?.Trim().ToLowerInvariant(),
                            binding.CodeContains?.Trim().ToLowerInvariant(),
                            binding.Preset.Trim()));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            api.Logger.Warning(
                "[AlteVik.Code] Failed loading Little Things presets from {0}: {1}",
                LittleThingsPresetRegistry.AssetPath,
                ex.Message);
            // Drops anything parsed before the failure, so a broken file never yields a partial
            // set.
            loadedPresets.Clear();
            loadedExactPresetNames.Clear();
            loadedPrefixPresetNames.Clear();
            loadedMatchPresetNames.Clear();
        }

        lock (SyncRoot)
        {
            presets = loadedPresets;
            exactPresetNames = loadedExactPresetNames;
            prefixPresetNames = [.. loadedPrefixPresetNames];
            matchPresetNames = [.. loadedMatchPresetNames];
        }
    }

    /// <summary>
    /// For example, " ABC-red " becomes "abc-red". An exact binding for "abc-red" wins first.
    /// Otherwise a rule with prefix "abc" and contains "red" matches. Otherwise a prefix binding
    /// for "abc" matches. On a miss it returns false with preset left null.
    /// </summary>
    public static bool TryGetItemPreset(string code, out LittleThingsItemPreset preset)
    {
        preset = null;
        if (string.IsNullOrWhiteSpace(code))
        {
            return false;
        }

        var normalizedCode = code.Trim().ToLowerInvariant();
        Dictionary<string, LittleThingsItemPreset> loadedPresets;
        Dictionary<string, string> loadedExactPresetNames;
        PrefixPresetRule[] loadedPrefixPresetNames;
        MatchPresetRule[] loadedMatchPresetNames;
        lock (SyncRoot)
        {
            loadedPresets = presets;
            loadedExactPresetNames = exactPresetNames;
            loadedPrefixPresetNames = prefixPresetNames;
            loadedMatchPresetNames = matchPresetNames;
        }

        if (loadedExactPresetNames.TryGetValue(normalizedCode, out var exactPresetName)
            && loadedPresets.TryGetValue(exactPresetName, out preset))
        {
            return true;
        }

        // Combined rules are tried before plain prefixes, regardless of their order in the file.
        for (var i = 0; i < loadedMatchPresetNames.Length; i++)
        {
            var binding = loadedMatchPresetNames[i];
            if (binding.Matches(normalizedCode)
                && loadedPresets.TryGetValue(binding.Preset, out preset))
            {
                return true;
            }
        }

        for (var i = 0; i < loadedPrefixPresetNames.Length; i++)
        {
            var binding = loadedPrefixPresetNames[i];
            // Ordinal matching is enough because both the code and the stored prefixes are
            // lowercase.
            if (normalizedCode.StartsWith(binding.CodePrefix, StringComparison.Ordinal)
                && loadedPresets.TryGetValue(binding.Preset, out preset))
            {
                return true;
            }
        }

        return false;
    }

    private sealed class LittleThingsPresetFile
    {
        [JsonProperty("presets")]
        public Dictionary<string, LittleThingsPresetDefinition> Presets { get; set; }

        [JsonProperty("exact")]
        public LittleThingsExactPresetBinding[] Exact { get; set; }

        [JsonProperty("prefixes")]
        public LittleThingsPrefixPresetBinding[] Prefixes { get; set; }

        [JsonProperty("rules")]
        public LittleThingsMatchPresetBinding[] Rules { get; set; }
    }

    private readonly record struct PrefixPresetRule(string CodePrefix, string Preset);
    private readonly record struct MatchPresetRule(string CodePrefix, string CodeContains, string Preset)
    {
        /// <summary>
        /// Blank conditions are skipped, and the non-blank ones must all hold. For example, prefix
        /// "abc" with contains "red" matches "abc-red" but not "abc-blue" or "xyz-red".
        /// </summary>
        public bool Matches(string code)
        {
            if (!string.IsNullOrWhiteSpace(this.CodePrefix)
                && !code.StartsWith(this.CodePrefix, StringComparison.Ordinal))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(this.CodeContains)
                && !code.Contains(this.CodeContains, StringComparison.Ordinal))
            {
                return false;
            }

            return true;
        }
    }

    private sealed class LittleThingsPresetDefinition
    {
        /// <summary>
        /// Multipliers default to 1 when the JSON omits them, and MaxVisiblePiles defaults to 0.
        /// </summary>
        [JsonProperty("extraScaleMultiplier")]
        public float ExtraScaleMultiplier { get; set; } = 1f;

        [JsonProperty("extraSeparationMultiplier")]
        public float ExtraSeparationMultiplier { get; set; } = 1f;

        [JsonProperty("maxVisiblePiles")]
        public int MaxVisiblePiles { get; set; }

        [JsonProperty("pileOffsets")]
        public LittleThingsPileOffsetDefinition[] PileOffsets { get; set; }

        /// <summary>
        /// Copies each pile entry into matching slots of two arrays of equal length. A missing
        /// pileOffsets list gives empty arrays. A scale of zero or below becomes 1, so 0 and -2
        /// both give 1 while 0.5 stays 0.5.
        /// </summary>
        public LittleThingsItemPreset ToRuntime()
        {
            var source = this.PileOffsets ?? [];
            var offsets = new Vec4f[source.Length];
            var scales = new float[source.Length];
            for (var i = 0; i < source.Length; i++)
            {
                var entry = source[i];
                offsets[i] = new Vec4f(entry.X, entry.Y, entry.Z, entry.RotY);
                scales[i] = entry.Scale <= 0f ? 1f : entry.Scale;
            }

            return new LittleThingsItemPreset
            {
                ExtraScaleMultiplier = this.ExtraScaleMultiplier,
                ExtraSeparationMultiplier = this.ExtraSeparationMultiplier,
                MaxVisiblePiles = this.MaxVisiblePiles,
                PileOffsets = offsets,
                PileScales = scales
            };
        }
    }

    private sealed class LittleThingsPileOffsetDefinition
    {
        [JsonProperty("x")]
        public float X { get; set; }

        [JsonProperty("y")]
        public float Y { get; set; }

        [JsonProperty("z")]
        public float Z { get; set; }

        [JsonProperty("rotY")]
        public float RotY { get; set; }

        /// <summary>
        /// An omitted scale stays 1; ToRuntime also maps non-positive values to 1.
        /// </summary>
        [JsonProperty("scale")]
        public float Scale { get; set; } = 1f;
    }

    private sealed class LittleThingsExactPresetBinding
    {
        [JsonProperty("itemCode")]
        public string ItemCode { get; set; }

        [JsonProperty("preset")]
        public string Preset { get; set; }
    }

    private sealed class LittleThingsPrefixPresetBinding
    {
        [JsonProperty("codePrefix")]
        public string CodePrefix { get; set; }

        [JsonProperty("preset")]
        public string Preset { get; set; }
    }

    private sealed class LittleThingsMatchPresetBinding
    {
        [JsonProperty("codePrefix")]
        public string CodePrefix { get; set; }

        [JsonProperty("codeContains")]
        public string CodeContains { get; set; }

        [JsonProperty("preset")]
        public string Preset { get; set; }
    }
}
