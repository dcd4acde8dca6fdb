/*
 * Holds the placement rules for a nine-slot metal tool display. Each slot has glob-style allow and
 * deny patterns matched against an item's code, and a render transform. Defaults are built in
 * code. Load overlays per-slot overrides from a JSON asset and then swaps in the whole table under
 * a lock, falling back to the defaults if reading or parsing throws. IsAllowed lowercases the item
 * code and tests the deny list, then the allow list, against both "domain:path" and the bare path.
 * The "shuriken" slot only counts as enabled after a Load that finds the blushandblacksmith mod
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Vintagestory.API.Common;

namespace AlteVik.Features.MetalToolDisplay
{
    public static class BnbMetalToolDisplayRulesRegistry
    {
        private const string BlushAndBlacksmithModId = "blushandblacksmith";
        private const string ShurikenSlotName = "shuriken";

        /// <summary>
        /// Guards replacement of runtimeSlots and shurikenSlotEnabled. Readers take the array
        /// reference under the lock and then work on that snapshot.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Index order matches the entries of BuildDefaultRuntime. Config slot names are mapped to
        /// these indices by ResolveSlotIndex, ignoring case.
        /// </summary>
        private static readonly string[] SlotNames =
        {
            "axe", "shovel", "pickaxe", "hammer", "sword", "chisel", "saw", "knife", "shuriken"
        };
        private static bool shurikenSlotEnabled;

        /// <summary>
        /// Starts with the defaults, so rule and transform queries work before Load has run.
        /// </summary>
        private static SlotRuleRuntime[] runtimeSlots = BuildDefaultRuntime();

        public static string GetSlotName(int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= SlotNames.Length) return string.Empty;
            return SlotNames[slotIndex];
        }

        /// <summary>
        /// Every slot except "shuriken" is always enabled. An out-of-range index gives an empty
        /// name and so also passes here, but IsAllowedCode then rejects it by its bounds check.
        /// </summary>
        public static bool IsSlotEnabled(int slotIndex)
        {
            return !string.Equals(GetSlotName(slotIndex), ShurikenSlotName, StringComparison.OrdinalIgnoreCase) || shurikenSlotEnabled;
        }

        /// <summary>
        /// Example: code "Game:Axe-Copper" is tested as "game:axe-copper" and as "axe-copper". A
        /// null domain gives ":path", and an empty path is refused.
        /// </summary>
        public static bool IsAllowed(ItemStack stack, int slotIndex)
        {
            if (stack?.Collectible?.Code == null) return false;

            var domain = (stack.Collectible.Code.Domain ?? string.Empty).ToLowerInvariant();
            var path = (stack.Collectible.Code.Path ?? string.Empty).ToLowerInvariant();

            if (path.Length == 0) return false;
            var fullCode = domain + ":" + path;

            return IsAllowedCode(fullCode, path, slotIndex);
        }

        /// <summary>
        /// An index out of range returns the default transform, with every field zero.
        /// </summary>
        public static MetalToolDisplaySlotTransform GetSlotTransform(int slotIndex)
        {
            lock (SyncRoot)
            {
                if (slotIndex < 0 || slotIndex >= runtimeSlots.Length) return default;
                return runtimeSlots[slotIndex].Transform;
            }
        }

        /// <summary>
        /// Starts from fresh defaults and overlays only the slots named in the asset, skipping
        /// unknown names. If the asset is missing, the defaults stay. If anything throws, every
        /// override is dropped, not just the failing slot. The shuriken flag is set either way. A
        /// null api changes nothing.
        /// </summary>
        public static void Load(ICoreAPI api)
        {
            if (api == null) return;
            var shurikenEnabled = api.ModLoader.IsModEnabled(BlushAndBlacksmithModId);
            var baseline = BuildDefaultRuntime();

            try
            {
                var asset = api.Assets.TryGet(new AssetLocation("altevik:config/displays/metaltooldisplay-rules.json"));
                if (asset != null)
                {
                    var json = asset.ToText();
                    var config = JsonConvert.DeserializeObject<MetalToolDisplayRulesConfig>(json);
                    if (config?.Slots != null)
                    {
                        foreach (var (slotName, rule) in config.Slots)
                        {
                            var slotIndex = ResolveSlotIndex(slotName);
                            if (slotIndex < 0) continue;

                            // An empty or missing allow list keeps the slot's default allow
                            // patterns.
                            if (rule.AllowedCodes is { Length: > 0 })
                            {
                                baseline[slotIndex].Allowed = CompilePatterns(rule.AllowedCodes);
                            }
                            // Any non-null deny list replaces the default, so an empty array
                            // clears the slot's exclusions.
                            if (rule.DisallowedCodes != null)
                            {
                                baseline[slotIndex].Disallowed = CompilePatterns(rule.DisallowedCodes);
                            }
                            if (rule.Transform != null)
                            {
                                var t = rule.Transform;
                                baseline[slotIndex].Transform = new MetalToolDisplaySlotTransform(
                                    t.X, t.Y, t.Z, t.RotX, t.RotY, t.RotZ, t.Scale);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                api.Logger.Warning("[AlteVik.Code] Failed loading metal tool display rules; using defaults. " + ex.Message);
                baseline = BuildDefaultRuntime();
            }

            // The new table and flag are assigned together. A reader holding an earlier snapshot
            // keeps using the old array.
            lock (SyncRoot)
            {
                runtimeSlots = baseline;
                shurikenSlotEnabled = shurikenEnabled;
            }
        }

        /// <summary>
        /// Deny patterns win over allow patterns. A slot whose allow list is empty accepts nothing.
        /// </summary>
        private static bool IsAllowedCode(string fullCode, string path, int slotIndex)
        {
            if (!IsSlotEnabled(slotIndex)) return false;
            SlotRuleRuntime[] snapshot;
            lock (SyncRoot)
            {
                snapshot = runtimeSlots;
            }

            if (slotIndex < 0 || slotIndex >= snapshot.Length) return false;
            var rule = snapshot[slotIndex];

            // Regexes are pre-anchored (see CompilePatterns), so IsMatch is equivalent to a
            // full-string match. Both `domain:path` and `path` are tested.
            if (MatchesAny(rule.Disallowed, fullCode, path)) return false;
            if (rule.Allowed.Length == 0) return false;

            return MatchesAny(rule.Allowed, fullCode, path);
        }

        private static int ResolveSlotIndex(string slotName)
        {
            if (string.IsNullOrWhiteSpace(slotName)) return -1;
            for (var i = 0; i < SlotNames.Length; i++)
            {
                if (string.Equals(SlotNames[i], slotName, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns false for an empty pattern array. The first pattern that matches either form of
        /// the code ends the search.
        /// </summary>
        private static bool MatchesAny(Regex[] patterns, string fullCode, string path)
        {
            for (var i = 0; i < patterns.Length; i++)
            {
                var regex = patterns[i];
                if (regex.IsMatch(fullCode) || regex.IsMatch(path)) return true;
            }
            return false;
        }

        /// <summary>
        /// Each pattern is trimmed and lowercased, and blank entries are dropped. Example:
        /// "*:*axe*" becomes "^.*:.*axe.*$". That pattern needs a colon, so it can only match the
        /// full "domain:path" form. The result is never null.
        /// </summary>
        private static Regex[] CompilePatterns(string[] patterns)
        {
            var compiled = new List<Regex>();
            for (var i = 0; i < patterns.Length; i++)
            {
                var value = (patterns[i] ?? string.Empty).Trim().ToLowerInvariant();
                if (value.Length == 0) continue;

                // Escape the literal text first, then turn the escaped glob wildcards `*` and `?`
                // back into their regex equivalents.
                var escaped = Regex.Escape(value)
                    .Replace("\\*", ".*")
                    .Replace("\\?", ".");
                var regexText = "^" + escaped + "$";

                compiled.Add(new Regex(regexText,
                    RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant));
            }
            return compiled.Count == 0 ? Array.Empty<Regex>() : compiled.ToArray();
        }

        /// <summary>
        /// Entries follow the SlotNames order. Because "*axe*" also matches pickaxes, the axe slot
        /// denies "*pickaxe*", and the hammer slot denies helve hammers. Slots 0–3 sit at Y 0.76
        /// and slots 4–7 at Y 0.34, at Z 0.14, 0.37, 0.62 and 0.86. The shuriken slot sits in the
        /// middle at Y 0.46, Z 0.5.
        /// </summary>
        private static SlotRuleRuntime[] BuildDefaultRuntime()
        {
            return new[]
            {
                BuildSlot(new[] { "*:*axe*" }, new[] { "*:*pickaxe*" }, new MetalToolDisplaySlotTransform(0.56f, 0.76f, 0.14f, -90f, -50f, 0f, 0.56f)),
                BuildSlot(new[] { "*:*shovel*" }, Array.Empty<string>(), new MetalToolDisplaySlotTransform(0.56f, 0.76f, 0.37f, 90f, 0f, 0f, 0.56f)),
                BuildSlot(new[] { "*:*pickaxe*" }, Array.Empty<string>(), new MetalToolDisplaySlotTransform(0.56f, 0.76f, 0.62f, 90f, 135f, 0f, 0.56f)),
                BuildSlot(new[] { "*:*hammer*" }, new[] { "*:*helvehammer*", "*:*helve*hammer*" }, new MetalToolDisplaySlotTransform(0.56f, 0.76f, 0.86f, 90f, 90f, 0f, 0.56f)),
                BuildSlot(new[] { "*:*sword*", "*:*blade-falx*", "*:*rotwalkersword*", "*:*rotwalkerdagger*" }, Array.Empty<string>(), new MetalToolDisplaySlotTransform(0.56f, 0.34f, 0.14f, 90f, -90f, 0f, 0.56f)),
                BuildSlot(new[] { "*:*chisel*" }, Array.Empty<string>(), new MetalToolDisplaySlotTransform(0.56f, 0.34f, 0.37f, 0f, 0f, -5f, 0.56f)),
                BuildSlot(new[] { "*:*saw*" }, Array.Empty<string>(), new MetalToolDisplaySlotTransform(0.56f, 0.34f, 0.62f, 90f, 0f, 0f, 0.56f)),
                BuildSlot(new[] { "*:*knife*" }, Array.Empty<string>(), new MetalToolDisplaySlotTransform(0.56f, 0.34f, 0.86f, 0f, 180f, -90f, 0.56f)),
                BuildSlot(new[] { "*:*shuriken*" }, Array.Empty<string>(), new MetalToolDisplaySlotTransform(0.56f, 0.46f, 0.5f, 0f, 0f, 0f, 0.5f))
            };
        }

        private static SlotRuleRuntime BuildSlot(string[] allowed, string[] disallowed, MetalToolDisplaySlotTransform transform)
        {
            return new SlotRuleRuntime
            {
                Allowed = CompilePatterns(allowed),
                Disallowed = CompilePatterns(disallowed),
                Transform = transform
            };
        }

        /// <summary>
        /// The pattern arrays start empty rather than null, so MatchesAny and the Length check can
        /// run on any rule.
        /// </summary>
        private sealed class SlotRuleRuntime
        {
            public Regex[] Allowed { get; set; } = Array.Empty<Regex>();
            public Regex[] Disallowed { get; set; } = Array.Empty<Regex>();
            public MetalToolDisplaySlotTransform Transform { get; set; }
        }
    }
}
