/*
 * Loads visual token catalogs from assets and merges them into one case-insensitive token table,
 * then derives collectible tag mappings from it. Reload reads every catalog under a path prefix
 * and orders them by catalog priority, then asset key. It compiles their enabled tokens with a
 * combined priority and keeps one definition per token, the highest priority and then the earliest
 * inserted. Once the table exists, a tag set is built for each token's direct tag name, which lets
 * TryResolveFromTags match a stack's tags. Load swaps a new registry into Current only after its
 * Reload finishes; the default Current has no API and stays empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace EternalStew
{
    public class EsVisualTokenCatalog
    {
        public int Version { get; set; } = 1;
        /// <summary>
        /// Catalog priority is added to each of its tokens' own priority when compiled.
        /// </summary>
        public int Priority { get; set; } = 0;
        public string Description { get; set; }
        public List<EsVisualTokenDefinition> Tokens { get; set; } = new List<EsVisualTokenDefinition>();
    }

    public class EsVisualTokenDefinition
    {
        public string Token { get; set; }
        public string BroadCategory { get; set; }
        public string TextureCode { get; set; }
        public string TextureName { get; set; }
        public int Priority { get; set; } = 0;
        public bool Enabled { get; set; } = true;
    }

    public sealed class EsVisualTokenRegistry
    {
        private const string AssetTokenFilePrefix = "config/internal/visual-tokens";
        private const string DirectVisualTagPrefix = "eternalstew-";
        private readonly ICoreAPI api;
        /// <summary>
        /// Keyed by trimmed token, case-insensitive; holds one winning definition per token.
        /// </summary>
        private readonly Dictionary<string, EsVisualTokenDefinition> tokenMappings = new Dictionary<string, EsVisualTokenDefinition>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> sourceSummaries = new List<string>();
        private readonly List<CompiledTagMapping> directTagMappings = new List<CompiledTagMapping>();

        /// <summary>
        /// Until Load runs, this instance has no API, so Reload leaves it empty and every lookup
        /// fails.
        /// </summary>
        public static EsVisualTokenRegistry Current { get; private set; } = new EsVisualTokenRegistry();
        public IReadOnlyDictionary<string, EsVisualTokenDefinition> TokenMappings => tokenMappings;
        public IReadOnlyList<string> SourceSummaries => sourceSummaries;

        private EsVisualTokenRegistry()
        {
        }

        private EsVisualTokenRegistry(ICoreAPI api)
        {
            this.api = api;
        }

        public static void Load(ICoreAPI api)
        {
            var registry = new EsVisualTokenRegistry(api);
            registry.Reload();
            // Assigned only after Reload, so Current never points at an instance filled by this
            // Load in mid-build.
            Current = registry;
        }

        public void Reload()
        {
            tokenMappings.Clear();
            sourceSummaries.Clear();
            directTagMappings.Clear();

            // All three collections are cleared first, so an API-less registry ends empty instead
            // of keeping stale data.
            if (api == null) return;

            var catalogs = api.Assets.GetMany<EsVisualTokenCatalog>(api.Logger, AssetTokenFilePrefix);
            if (catalogs == null || catalogs.Count == 0)
            {
                api.Logger.Warning("[EternalStew] No visual token catalogs found under assets/*/{0}.", AssetTokenFilePrefix);
                return;
            }

            var compiledTokens = new List<CompiledToken>();
            var insertOrder = 0;
            // Catalog order sets the insert order, which breaks ties between tokens of equal
            // combined priority.
            foreach (var assetValue in catalogs.Where(val => val.Value != null).OrderByDescending(val => val.Value.Priority).ThenBy(val => val.Key.ToString(), StringComparer.OrdinalIgnoreCase))
            {
                var added = AddCatalog(compiledTokens, assetValue.Key.ToString(), assetValue.Value, ref insertOrder);
                if (added > 0)
                {
                    sourceSummaries.Add($"{assetValue.Key} ({added})");
                }
            }

            // Example: a token with catalog priority 10 and token priority 0 scores 10 and beats
            // the same token scoring 0 + 5 from another catalog. On equal scores, the one inserted
            // first wins.
            foreach (var token in compiledTokens
                .OrderByDescending(val => val.Priority)
                .ThenBy(val => val.InsertOrder))
            {
                // First entry in sorted order wins; later duplicates of the token are ignored.
                if (tokenMappings.ContainsKey(token.Token)) continue;
                tokenMappings[token.Token] = new EsVisualTokenDefinition
                {
                    Token = token.Token,
                    Priority = token.Priority,
                    BroadCategory = token.BroadCategory,
                    TextureCode = token.TextureCode,
                    TextureName = token.TextureName
                };
            }

            BuildDirectTagMappings();
            api.Logger.Notification("[EternalStew] Visual token registry loaded {0} token(s) from {1} source(s).", tokenMappings.Count, sourceSummaries.Count);
        }

        public bool TryGetMapping(string token, out string textureCode, out string textureName)
        {
            textureCode = null;
            textureName = null;
            EsVisualTokenDefinition mapping;
            // The token is trimmed before lookup, and matching ignores case.
            if (string.IsNullOrWhiteSpace(token) || !tokenMappings.TryGetValue(token.Trim(), out mapping)) return false;
            textureCode = mapping.TextureCode;
            textureName = mapping.TextureName;
            return !string.IsNullOrWhiteSpace(textureCode) && !string.IsNullOrWhiteSpace(textureName);
        }

        public bool TryGetBroadCategory(string token, out string broadCategory)
        {
            broadCategory = null;
            EsVisualTokenDefinition mapping;
            if (string.IsNullOrWhiteSpace(token) || !tokenMappings.TryGetValue(token.Trim(), out mapping)) return false;
            // A blank category is normalized to null, which makes this return false.
            broadCategory = Normalize(mapping.BroadCategory);
            return !string.IsNullOrWhiteSpace(broadCategory);
        }

        /// <summary>
        /// Mappings are checked in their sorted order and the first overlapping one ends the
        /// search, whether or not its fields are filled.
        /// </summary>
        public bool TryResolveFromTags(TagSet stackTags, out string broadCategory, out string visualToken, out string matchedTag)
        {
            broadCategory = null;
            visualToken = null;
            matchedTag = null;
            if (stackTags.IsEmpty) return false;

            for (var index = 0; index < directTagMappings.Count; index++)
            {
                var mapping = directTagMappings[index];
                var mappingTags = mapping.TagSet;
                // The property is copied into a local because a property cannot be passed by ref.
                if (!stackTags.Overlaps(ref mappingTags)) continue;
                broadCategory = mapping.BroadCategory;
                visualToken = mapping.VisualToken;
                matchedTag = mapping.TagName;
                return !string.IsNullOrWhiteSpace(broadCategory) && !string.IsNullOrWhiteSpace(visualToken);
            }

            return false;
        }

        private static int AddCatalog(List<CompiledToken> compiledTokens, string sourceLabel, EsVisualTokenCatalog catalog, ref int insertOrder)
        {
            if (catalog?.Tokens == null || catalog.Tokens.Count == 0) return 0;

            var count = 0;
            // Disabled and null entries are skipped. The rest are ordered by their own priority,
            // then by name, before receiving insert order numbers.
            foreach (var token in catalog.Tokens.Where(token => token != null && token.Enabled).OrderByDescending(token => token.Priority).ThenBy(token => token.Token ?? string.Empty, StringComparer.OrdinalIgnoreCase))
            {
                var normalizedToken = Normalize(token.Token);
                var textureCode = Normalize(token.TextureCode);
                var textureName = Normalize(token.TextureName);
                // Entries lacking a token or either texture value are dropped and not counted
                // toward the catalog's total.
                if (string.IsNullOrWhiteSpace(normalizedToken) || string.IsNullOrWhiteSpace(textureCode) || string.IsNullOrWhiteSpace(textureName)) continue;

                compiledTokens.Add(new CompiledToken
                {
                    Token = normalizedToken,
                    Priority = catalog.Priority + token.Priority,
                    InsertOrder = insertOrder++,
                    BroadCategory = Normalize(token.BroadCategory),
                    TextureCode = textureCode,
                    TextureName = textureName,
                    SourceLabel = sourceLabel
                });
                count++;
            }

            return count;
        }

        /// <summary>
        /// Trims the value; blank or whitespace becomes null so callers can test with one check.
        /// </summary>
        private static string Normalize(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        private void BuildDirectTagMappings()
        {
            // Needs the collectible tag registry and a built token table, so it must run after the
            // token loop in Reload.
            if (api?.CollectibleTagRegistry == null || tokenMappings.Count == 0) return;

            // One tag set variable is reused across iterations and filled by ref, and each mapping
            // stores the value held at that point.
            TagSet tagSet = default;
            foreach (var mapping in tokenMappings.Values)
            {
                var tagName = BuildDirectTagName(mapping.Token);
                if (string.IsNullOrWhiteSpace(tagName)) continue;
                api.CollectibleTagRegistry.TryCreateTagSet(ref tagSet, new[] { tagName });
                if (tagSet.IsEmpty) continue;
                directTagMappings.Add(new CompiledTagMapping
                {
                    TagName = tagName,
                    TagSet = tagSet,
                    BroadCategory = Normalize(mapping.BroadCategory),
                    VisualToken = Normalize(mapping.Token)
                });
            }

            // More specific tags come first: more '/' segments win, then longer names, which sets
            // the match order in TryResolveFromTags.
            directTagMappings.Sort((left, right) =>
            {
                var segmentCompare = right.PathSegments.CompareTo(left.PathSegments);
                if (segmentCompare != 0) return segmentCompare;
                return right.TagName.Length.CompareTo(left.TagName.Length);
            });
        }

        private static string BuildDirectTagName(string token)
        {
            var normalized = Normalize(token);
            // Dots become dashes after the prefix; for example, token "meat.beef" yields
            // "eternalstew-meat-beef".
            return string.IsNullOrWhiteSpace(normalized) ? null : DirectVisualTagPrefix + normalized.Replace('.', '-');
        }

        private sealed class CompiledToken
        {
            public string Token { get; set; }
            public int Priority { get; set; }
            public int InsertOrder { get; set; }
            public string BroadCategory { get; set; }
            public string TextureCode { get; set; }
            public string TextureName { get; set; }
            public string SourceLabel { get; set; }
        }

        private sealed class CompiledTagMapping
        {
            public string TagName { get; set; }
            public TagSet TagSet { get; set; }
            public string BroadCategory { get; set; }
            public string VisualToken { get; set; }
            /// <summary>
            /// Number of '/' characters in the tag name, used as the first sort key.
            /// </summary>
            public int PathSegments => string.IsNullOrWhiteSpace(TagName) ? 0 : TagName.Count(ch => ch == '/');
        }
    }
}
