/*
 * Loads per-category item restriction rules from JSON assets and answers whether an item stack
 * belongs to a category, using the most specific matching entry. Load reads each asset listed in
 * RuleAssets and compiles wildcard codes and "types" attribute patterns into anchored regexes with
 * specificity counts. It then swaps the whole dictionary in under SyncRoot, so readers see either
 * the old set or the new one. TryGetMatch takes a key's entries under the lock, filters them by
 * code and type attributes, and ranks them with IsBetterMatch; Matches, TryGetKind and
 * TryGetRenderInfo build on it. A second class resolves produce auto-pile profiles from one JSON
 * asset, loaded lazily and cached per API instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;

namespace AlteVik.Shared.Util
{
    public static class PatchableRestrictionRegistry
    {
        /// <summary>
        /// Guards only the read and swap of the runtimeRules reference; the compiled arrays are
        /// built fully in Load and are not changed after they are published.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Maps each rule key, case-insensitively, to its asset. This key set also seeds
        /// BuildEmptyRuleSet, so any key not listed here always fails TryGetMatch.
        /// </summary>
        private static readonly Dictionary<string, AssetLocation> RuleAssets = new Dictionary<string, AssetLocation>(StringComparer.OrdinalIgnoreCase)
        {
            [Seeds] = new AssetLocation("altevik:config/restrictions/seeds.json"),
            [Firewood] = new AssetLocation("altevik:config/restrictions/firewood.json"),
            [Coal] = new AssetLocation("altevik:config/restrictions/coal.json"),
            [Gears] = new AssetLocation("altevik:config/restrictions/gears.json"),
            [WorkbenchTools] = new AssetLocation("altevik:config/restrictions/workbenchtools.json"),
            [BenchDrawerSupply] = new AssetLocation("altevik:config/restrictions/benchdrawersupply.json"),
            [TailorTwine] = new AssetLocation("altevik:config/restrictions/tailortwine.json"),
            [TailorFiber] = new AssetLocation("altevik:config/restrictions/tailorfiber.json"),
            [TailorMaterial] = new AssetLocation("altevik:config/restrictions/tailormaterial.json"),
            [DeliDisplay] = new AssetLocation("altevik:config/restrictions/delidisplay.json"),
            [GardenersBags] = new AssetLocation("altevik:config/restrictions/gardenersbags.json"),
            [ProduceRack] = new AssetLocation("altevik:config/restrictions/producerack.json"),
            [ProduceBin] = new AssetLocation("altevik:config/restrictions/producebin.json"),
            [ChunkDisplay] = new AssetLocation("altevik:config/restrictions/chunkdisplay.json"),
            [CrockShelf] = new AssetLocation("altevik:config/restrictions/crockshelf.json"),
            [IngotDisplay] = new AssetLocation("altevik:config/restrictions/ingotdisplay.json"),
            [GemShelf] = new AssetLocation("altevik:config/restrictions/gemshelf.json"),
            [LittleThings] = new AssetLocation("altevik:config/restrictions/littlethings.json"),
            [PeltWallGlue] = new AssetLocation("altevik:config/restrictions/peltwallglue.json"),
            [WallHook] = new AssetLocation("altevik:config/restrictions/wallhook.json"),
            [AnvilMount] = new AssetLocation("altevik:config/restrictions/anvilmount.json")
        };

        /// <summary>
        /// Static field initializers run in textual order, so RuleAssets must stay declared above
        /// this field for BuildEmptyRuleSet to see its keys. Until Load runs, every key maps to an
        /// empty array and all lookups return false.
        /// </summary>
        private static Dictionary<string, CompiledEntry[]> runtimeRules = BuildEmptyRuleSet();

        /// <summary>
        /// Rule keys that callers pass as ruleKey; each one must also appear in RuleAssets.
        /// </summary>
        public const string Seeds = "seeds";
        public const string Firewood = "firewood";
        public const string Coal = "coal";
        public const string Gears = "gears";
        public const string WorkbenchTools = "workbenchtools";
        public const string BenchDrawerSupply = "benchdrawersupply";
        public const string TailorTwine = "tailortwine";
        public const string TailorFiber = "tailorfiber";
        public const string TailorMaterial = "tailormaterial";
        public const string DeliDisplay = "delidisplay";
        public const string GardenersBags = "gardenersbags";
        public const string ProduceRack = "producerack";
        public const string ProduceBin = "producebin";
        public const string ChunkDisplay = "chunkdisplay";
        public const string CrockShelf = "crockshelf";
        public const string IngotDisplay = "ingotdisplay";
        public const string GemShelf = "gemshelf";
        public const string LittleThings = "littlethings";
        public const string PeltWallGlue = "peltwallglue";
        public const string WallHook = "wallhook";
        public const string AnvilMount = "anvilmount";

        /// <summary>
        /// Rebuilds every rule set from the assets. It can be called again to reload, and a null
        /// api leaves the current rules untouched.
        /// </summary>
        public static void Load(ICoreAPI api)
        {
            if (api == null)
            {
                return;
            }

            // Starts from an all-empty set, so a key whose asset is missing, empty or broken ends
            // up with no rules instead of keeping the rules from a previous load.
            var compiled = BuildEmptyRuleSet();

            foreach (var asset in RuleAssets)
            {
                var ruleKey = asset.Key;
                var assetLocation = asset.Value;

                try
                {
                    var json = api.Assets.TryGet(assetLocation, true);
                    if (json == null)
                    {
                        continue;
                    }

                    var config = JsonConvert.DeserializeObject<PatchableRestrictionConfig>(json.ToText());
                    // A config that is null or has no entries leaves this key with the empty array
                    // seeded above.
                    if (config?.Entries == null || config.Entries.Length == 0)
                    {
                        continue;
                    }

                    compiled[ruleKey] = CompileEntries(config.Entries);
                }
                catch (Exception exception)
                {
                    // The failure is contained to this key: it is logged, set to empty, and the
                    // loop goes on with the remaining assets.
                    api.Logger.Warning("[AlteVik.Code] Failed loading patchable restriction rules from {0}: {1}", assetLocation, exception.Message);
                    compiled[ruleKey] = Array.Empty<CompiledEntry>();
                }
            }

            // Publishes the finished dictionary in one reference assignment; lookups never see a
            // half-built set.
            lock (SyncRoot)
            {
                runtimeRules = compiled;
            }
        }

        public static bool Matches(ItemStack stack, string ruleKey)
        {
            return TryGetMatch(stack, ruleKey, out _);
        }

        /// <summary>
        /// Returns false both when nothing allowed matched and when the winning entry has a blank
        /// kind. In the second case kind is left as the empty string taken from the match.
        /// </summary>
        public static bool TryGetKind(ItemStack stack, string ruleKey, out string kind)
        {
            kind = string.Empty;
            if (!TryGetMatch(stack, ruleKey, out var match))
            {
                return false;
            }

            kind = match.Kind;
            return !string.IsNullOrWhiteSpace(kind);
        }

        /// <summary>
        /// Succeeds only if the winning entry is allowed and its render info reports data through
        /// HasAnyData. A match without shapes, texture keys or scale yields false.
        /// </summary>
        public static bool TryGetRenderInfo(ItemStack stack, string ruleKey, out PatchableRestrictionRenderInfo renderInfo)
        {
            renderInfo = default;
            if (!TryGetMatch(stack, ruleKey, out var match))
            {
                return false;
            }

            if (!match.RenderInfo.HasAnyData)
            {
                return false;
            }

            renderInfo = match.RenderInfo;
            return true;
        }

        /// <summary>
        /// Filters a key's entries by code and type attributes, picks the most specific survivor
        /// with IsBetterMatch, and succeeds only if that winner allows the stack.
        /// </summary>
        public static bool TryGetMatch(ItemStack stack, string ruleKey, out PatchableRestrictionMatch match)
        {
            match = default;
            if (stack?.Collectible?.Code == null)
            {
                return false;
            }

            CompiledEntry[] entries;
            // Only the dictionary lookup is locked; matching runs on the captured array, which a
            // concurrent Load replaces but never changes.
            lock (SyncRoot)
            {
                if (!runtimeRules.TryGetValue(ruleKey, out entries))
                {
                    return false;
                }
            }

            if (entries.Length == 0)
            {
                return false;
            }

            // Each pattern is tried against the full code (for example "game:vegetable-carrot")
            // and against the path alone ("vegetable-carrot"). A pattern written with or without
            // its domain therefore matches either way.
            var normalizedCode = stack.Collectible.Code.ToString().ToLowerInvariant();
            var normalizedPath = (stack.Collectible.Code.Path ?? string.Empty).ToLowerInvariant();
            if (normalizedPath.Length == 0)
            {
                return false;
            }

            // Deny entries compete in the ranking too. The winner is chosen before Allow is looked
            // at.
            CompiledEntry bestMatch = null;
            for (int i = 0; i < entries.Length; i++)
            {
                var entry = entries[i];
                if (!entry.Pattern.IsMatch(normalizedCode) && !entry.Pattern.IsMatch(normalizedPath))
                {
                    continue;
                }

                if (!MatchesTypes(stack, entry.TypePatterns))
                {
                    continue;
                }

                if (bestMatch == null || IsBetterMatch(entry, bestMatch))
                {
                    bestMatch = entry;
                }
            }

            if (bestMatch == null)
            {
                return false;
            }

            // A more specific deny entry overrides a broader allow. For example,
            // "vegetable-pumpkin" has 17 literal characters and beats "vegetable-*" with 10, so a
            // pumpkin is rejected even though the broader allow also matched.
            if (!bestMatch.Allow)
            {
                return false;
            }

            match = new PatchableRestrictionMatch(true, bestMatch.Kind, bestMatch.RenderInfo);
            return true;
        }

        /// <summary>
        /// Produces one case-insensitive entry per known rule key, each holding an empty array.
        /// </summary>
        private static Dictionary<string, CompiledEntry[]> BuildEmptyRuleSet()
        {
            var result = new Dictionary<string, CompiledEntry[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var ruleKey in RuleAssets.Keys)
            {
                result[ruleKey] = Array.Empty<CompiledEntry>();
            }

            return result;
        }

        /// <summary>
        /// Converts raw JSON entries into ranked, regex-backed entries. Entries with a null or
        /// blank code are skipped, and codes, type values and kinds are trimmed and lowercased.
        /// </summary>
        private static CompiledEntry[] CompileEntries(PatchableRestrictionEntry[] entries)
        {
            var compiled = new List<CompiledEntry>(entries.Length);
            for (int i = 0; i < entries.Length; i++)
            {
                var entry = entries[i];
                var rawCode = (entry?.Code ?? string.Empty).Trim().ToLowerInvariant();
                if (rawCode.Length == 0)
                {
                    continue;
                }

                // Type patterns, texture keys and scale are normalised before the entry is built,
                // so the counts and render info below use cleaned values.
                var compiledTypePatterns = CompileTypePatterns(entry?.Types);
                var textureKeys = GetTextureKeys(entry?.TextureKeys);
                var scaleMultiplier = entry?.ScaleMultiplier;
                // A zero or negative scale multiplier is treated as not given.
                if (scaleMultiplier.HasValue && scaleMultiplier.Value <= 0f)
                {
                    scaleMultiplier = null;
                }

                // SourceIndex keeps the entry's position in the original array, so skipped entries
                // leave gaps but file order still decides the final tie-break. Allow defaults to
                // true when the JSON omits it.
                compiled.Add(new CompiledEntry
                {
                    Pattern = CompileWildcardRegex(rawCode),
                    TypePatterns = compiledTypePatterns,
                    Kind = (entry?.Kind ?? string.Empty).Trim().ToLowerInvariant(),
                    LiteralCharCount = CountLiteralChars(rawCode),
                    WildcardCount = CountWildcards(rawCode),
                    TypeLiteralCharCount = compiledTypePatterns.Sum(type => type.LiteralCharCount),
                    TypeWildcardCount = compiledTypePatterns.Sum(type => type.WildcardCount),
                    SourceIndex = i,
                    Allow = entry?.Allow ?? true,
                    RenderInfo = new PatchableRestrictionRenderInfo(
                        ParseAssetLocation(entry?.Shape),
                        ParseAssetLocation(entry?.TopShape),
                        ParseAssetLocation(entry?.BottomShape),
                        textureKeys,
                        scaleMultiplier)
                });
            }

            // Returns the shared empty array when no entries survived, which TryGetMatch treats as
            // no rules.
            return compiled.Count == 0 ? Array.Empty<CompiledEntry>() : compiled.ToArray();
        }

        /// <summary>
        /// Compiles the "types" constraints of one entry. Pairs with a blank key or value are
        /// dropped; keys are trimmed but keep their case, and values are lowercased.
        /// </summary>
        private static CompiledTypePattern[] CompileTypePatterns(Dictionary<string, string> types)
        {
            if (types == null || types.Count == 0)
            {
                return Array.Empty<CompiledTypePattern>();
            }

            var compiled = new List<CompiledTypePattern>(types.Count);
            foreach (var pair in types)
            {
                var key = (pair.Key ?? string.Empty).Trim();
                var pattern = (pair.Value ?? string.Empty).Trim().ToLowerInvariant();
                if (key.Length == 0 || pattern.Length == 0)
                {
                    continue;
                }

                compiled.Add(new CompiledTypePattern
                {
                    Key = key,
                    Pattern = CompileWildcardRegex(pattern),
                    LiteralCharCount = CountLiteralChars(pattern),
                    WildcardCount = CountWildcards(pattern)
                });
            }

            return compiled.Count == 0 ? Array.Empty<CompiledTypePattern>() : compiled.ToArray();
        }

        /// <summary>
        /// Regex.Escape turns '*' and '?' into "\*" and "\?", and these are replaced with ".*" and
        /// ".". All other characters stay literal. The anchors force a whole-string match, so
        /// "pumpkin-fruit-?" matches "pumpkin-fruit-4" but not "pumpkin-fruit-10".
        /// </summary>
        private static Regex CompileWildcardRegex(string pattern)
        {
            var escaped = Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".");
            return new Regex("^" + escaped + "$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Every type pattern must match (logical AND). An entry without type patterns accepts any
        /// stack.
        /// </summary>
        private static bool MatchesTypes(ItemStack stack, CompiledTypePattern[] typePatterns)
        {
            if (typePatterns.Length == 0)
            {
                return true;
            }

            // A stack with no "types" tree fails every entry that has type constraints.
            var types = stack.Attributes?.GetTreeAttribute("types");
            if (types == null)
            {
                return false;
            }

            for (int i = 0; i < typePatterns.Length; i++)
            {
                var type = typePatterns[i];
                // A missing attribute key is read as the empty string, which only patterns such as
                // "*" can match.
                var actualValue = (types.GetString(type.Key) ?? string.Empty).Trim().ToLowerInvariant();
                if (!type.Pattern.IsMatch(actualValue))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Blank or null values become null rather than an AssetLocation built from an empty
        /// string.
        /// </summary>
        private static AssetLocation ParseAssetLocation(string value)
        {
            var raw = (value ?? string.Empty).Trim();
            return raw.Length == 0 ? null : new AssetLocation(raw);
        }

        /// <summary>
        /// Drops blank keys and returns null, not an empty array, when none remain.
        /// </summary>
        private static string[] GetTextureKeys(string[] values)
        {
            if (values == null || values.Length == 0)
            {
                return null;
            }

            var result = new List<string>(values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                var normalized = (values[i] ?? string.Empty).Trim();
                if (normalized.Length == 0)
                {
                    continue;
                }

                result.Add(normalized);
            }

            return result.Count == 0 ? null : result.ToArray();
        }

        /// <summary>
        /// Ranks entries by specificity, in this order: more literal code characters, fewer code
        /// wildcards, more type constraints, more literal type characters, fewer type wildcards.
        /// For example, two "vegetable-*" entries tie on code, so the one that also requires a type
        /// wins. A full tie goes to the entry later in the file.
        /// </summary>
        private static bool IsBetterMatch(CompiledEntry candidate, CompiledEntry currentBest)
        {
            if (candidate.LiteralCharCount != currentBest.LiteralCharCount)
            {
                return candidate.LiteralCharCount > currentBest.LiteralCharCount;
            }

            if (candidate.WildcardCount != currentBest.WildcardCount)
            {
                return candidate.WildcardCount < currentBest.WildcardCount;
            }

            if (candidate.TypePatterns.Length != currentBest.TypePatterns.Length)
            {
                return candidate.TypePatterns.Length > currentBest.TypePatterns.Length;
            }

            if (candidate.TypeLiteralCharCount != currentBest.TypeLiteralCharCount)
            {
                return candidate.TypeLiteralCharCount > currentBest.TypeLiteralCharCount;
            }

            if (candidate.TypeWildcardCount != currentBest.TypeWildcardCount)
            {
                return candidate.TypeWildcardCount < currentBest.TypeWildcardCount;
            }

            return candidate.SourceIndex > currentBest.SourceIndex;
        }

        /// <summary>
        /// Counts every character except '*' and '?'. "vegetable-*" gives 10.
        /// </summary>
        private static int CountLiteralChars(string pattern)
        {
            int count = 0;
            for (int i = 0; i < pattern.Length; i++)
            {
                switch (pattern[i])
                {
                    case '*':
                    case '?':
                        break;
                    default:
                        count++;
                        break;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts the '*' and '?' characters; both weigh the same in the ranking.
        /// </summary>
        private static int CountWildcards(string pattern)
        {
            int count = 0;
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i] == '*' || pattern[i] == '?')
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Holds one compiled rule entry with its precomputed ranking counts. It uses init-only
        /// properties and is not changed after CompileEntries builds it.
        /// </summary>
        private sealed class CompiledEntry
        {
            public Regex Pattern { get; init; }
            public CompiledTypePattern[] TypePatterns { get; init; } = Array.Empty<CompiledTypePattern>();
            public string Kind { get; init; } = string.Empty;
            public PatchableRestrictionRenderInfo RenderInfo { get; init; }
            public int LiteralCharCount { get; init; }
            public int WildcardCount { get; init; }
            public int TypeLiteralCharCount { get; init; }
            public int TypeWildcardCount { get; init; }
            public int SourceIndex { get; init; }
            public bool Allow { get; init; } = true;
        }

        /// <summary>
        /// Holds one compiled attribute constraint: the key under the stack's "types" tree, its
        /// anchored regex, and its counts for ranking.
        /// </summary>
        private sealed class CompiledTypePattern
        {
            public string Key { get; init; } = string.Empty;
            public Regex Pattern { get; init; }
            public int LiteralCharCount { get; init; }
            public int WildcardCount { get; init; }
        }
    }

    /// <summary>
    /// Looks up a JSON profile by profile key and item code in a single asset. The asset is parsed
    /// lazily, once per API instance, and results are cached per key and code.
    /// </summary>
    internal static class ProduceAutoPileProfileRegistry
    {
        private const string AssetPath = "altevik:config/produce-auto-pile-profiles.json";
        /// <summary>
        /// Holds null results too, so a code with no profile is not searched again. It is cleared
        /// whenever a different api instance is passed in.
        /// </summary>
        private static readonly Dictionary<string, JsonObject> profileCache = new(StringComparer.OrdinalIgnoreCase);
        private static readonly object ProfileLock = new object();
        /// <summary>
        /// Compared by reference in GetRoot; switching to another API instance discards the parsed
        /// root and the cache.
        /// </summary>
        private static ICoreAPI loadedApi;
        private static Newtonsoft.Json.Linq.JObject root;
        /// <summary>
        /// Set before the read, so a missing or unparseable asset is not retried until the api
        /// instance changes.
        /// </summary>
        private static bool loadAttempted;

        public static JsonObject GetProfile(ICoreAPI api, string profileKey, string itemCode)
        {
            if (api == null || string.IsNullOrWhiteSpace(profileKey) || string.IsNullOrWhiteSpace(itemCode))
            {
                return null;
            }

            lock (ProfileLock)
            {
                // GetRoot is called inside the lock because it mutates the shared static state.
                var profiles = GetRoot(api)?["profiles"]?[profileKey] as Newtonsoft.Json.Linq.JObject;
                if (profiles == null)
                {
                    return null;
                }

                var location = AssetLocation.CreateOrNull(itemCode);
                var normalizedItemCode = itemCode.ToLowerInvariant();
                // The item code is lowercased for the cache key, and the dictionary's comparer
                // ignores case, so "Game:Carrot" and "game:carrot" share an entry.
                var cacheKey = profileKey + "|" + normalizedItemCode;
                if (profileCache.TryGetValue(cacheKey, out var cachedProfile))
                {
                    return cachedProfile;
                }

                // If the code cannot be parsed as an AssetLocation, the whole lowercased code is
                // used as the path.
                var codePath = location?.Path?.ToLowerInvariant() ?? normalizedItemCode;
                JsonObject match = null;
                // The loop does not stop at the first hit, so the last matching property in file
                // order wins. This differs from the specificity ranking in
                // PatchableRestrictionRegistry.
                foreach (var prop in profiles.Properties())
                {
                    if (!MatchesPattern(prop.Name, codePath, normalizedItemCode))
                    {
                        continue;
                    }

                    // A matching property whose value is not a JSON object is ignored, and any
                    // earlier match is kept.
                    if (prop.Value is Newtonsoft.Json.Linq.JObject profile)
                    {
                        match = new JsonObject(profile);
                    }
                }

                profileCache[cacheKey] = match;
                return match;
            }
        }

        /// <summary>
        /// Parses the asset on the first call for a given api and returns the cached root
        /// afterwards, which is null if the asset was missing or failed to parse.
        /// </summary>
        private static Newtonsoft.Json.Linq.JObject GetRoot(ICoreAPI api)
        {
            if (!ReferenceEquals(loadedApi, api))
            {
                loadedApi = api;
                root = null;
                loadAttempted = false;
                profileCache.Clear();
            }

            if (loadAttempted)
            {
                return root;
            }

            loadAttempted = true;
            var asset = api.Assets.TryGet(new AssetLocation(AssetPath), true);
            if (asset == null)
            {
                return null;
            }

            try
            {
                // Only JsonException is caught here; other exceptions propagate to GetProfile.
                root = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(asset.ToText());
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                api.World.Logger.Warning("AlteVik could not parse {0}: {1}", AssetPath, ex.Message);
                root = null;
            }

            return root;
        }

        /// <summary>
        /// Supports four pattern forms, each tried against the path and the full code: "*" matches
        /// everything; "@" followed by a raw regex is unanchored (for example "@^vegetable-"
        /// matches "vegetable-carrot"); a pattern containing '*' is an anchored wildcard; anything
        /// else needs a case-insensitive exact match.
        /// </summary>
        private static bool MatchesPattern(string pattern, string codePath, string fullCode)
        {
            if (string.IsNullOrWhiteSpace(pattern))
            {
                return false;
            }

            if (pattern.Equals("*", StringComparison.Ordinal))
            {
                return true;
            }

            if (pattern.StartsWith("@", StringComparison.Ordinal))
            {
                var regex = pattern[1..];
                return RegexMatches(codePath, regex) || RegexMatches(fullCode, regex);
            }

            if (pattern.Contains('*', StringComparison.Ordinal))
            {
                return WildcardMatches(pattern, codePath) || WildcardMatches(pattern, fullCode);
            }

            return string.Equals(pattern, codePath, StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(pattern, fullCode, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only '*' is a wildcard here; '?' stays escaped and matches a literal question mark.
        /// </summary>
        private static bool WildcardMatches(string pattern, string value)
        {
            var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*", StringComparison.Ordinal) + "$";
            return RegexMatches(value, regex);
        }

        /// <summary>
        /// An invalid regex from an "@" pattern counts as no match instead of throwing out of
        /// GetProfile.
        /// </summary>
        private static bool RegexMatches(string value, string regex)
        {
            try
            {
                return Regex.IsMatch(value, regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
