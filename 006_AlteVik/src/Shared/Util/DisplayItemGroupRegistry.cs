/*
 * Looks up a configured shape class for an item code in the optional asset
 * altevik:config/display-item-groups.json, which is parsed once per ICoreAPI instance and cached
 * in static fields. Under "profiles", each profile maps shape-class names or aliases to one
 * pattern or an array of patterns. When the requested profile matches nothing, the
 * "produceuniversal" profile is tried. A missing or unparsable asset yields null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;

namespace AlteVik.Shared.Util;

internal static class DisplayItemGroupRegistry
{
    private const string AssetPath = "altevik:config/display-item-groups.json";

    /// <summary>
    /// The cache is keyed by API reference: a different API discards root and allows one new load
    /// attempt.
    /// </summary>
    private static ICoreAPI? loadedApi;
    private static JObject? root;
    private static bool loadAttempted;

    public static DisplayItemShapeClass? GetShapeClass(ICoreAPI? api, string profileKey, string itemCode)
    {
        if (api == null || string.IsNullOrWhiteSpace(profileKey) || string.IsNullOrWhiteSpace(itemCode))
        {
            return null;
        }

        if (GetRoot(api)?["profiles"] is not JObject profiles)
        {
            return null;
        }

        DisplayItemShapeClass? configuredClass = GetShapeClassFromProfile(profiles, profileKey, itemCode);
        if (configuredClass is not null)
        {
            return configuredClass;
        }

        // The fallback is skipped when the requested key already is produceuniversal, compared
        // case-insensitively.
        if (!profileKey.Equals("produceuniversal", StringComparison.OrdinalIgnoreCase))
        {
            return GetShapeClassFromProfile(profiles, "produceuniversal", itemCode);
        }

        return null;
    }

    private static DisplayItemShapeClass? GetShapeClassFromProfile(
        JObject profiles,
        string profileKey,
        string itemCode)
    {
        if (profiles[profileKey] is not JObject profile)
        {
            return null;
        }

        AssetLocation? itemLocation = AssetLocation.CreateOrNull(itemCode);
        string lowerCode = itemCode.ToLowerInvariant();
        // Patterns are tested against both the domain-less path and the full lowercased code; a
        // code that does not parse uses the full code for both.
        string codePath = itemLocation?.Path?.ToLowerInvariant() ?? lowerCode;
        DisplayItemShapeClass? matchedClass = null;

        foreach (JProperty property in profile.Properties())
        {
            // Property names that are not a known class or alias are skipped along with their
            // patterns.
            if (!TryParseShapeClass(property.Name, out DisplayItemShapeClass shapeClass))
            {
                continue;
            }

            foreach (string pattern in ReadPatterns(property.Value))
            {
                if (MatchesPattern(pattern, codePath, lowerCode))
                {
                    // There is no break, so the last match in file order wins. With "standard":
                    // "*" before "tiny": "*berry*", a code containing berry ends as TinyRound; in
                    // the reverse order it ends as Standard.
                    matchedClass = shapeClass;
                }
            }
        }

        return matchedClass;
    }

    private static IEnumerable<string> ReadPatterns(JToken token)
    {
        // A single string counts as one pattern, and blank strings are skipped in either form.
        if (token is JArray array)
        {
            foreach (JToken item in array)
            {
                string? value = item.Value<string>();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    yield return value;
                }
            }
        }
        else
        {
            string? value = token.Value<string>();
            if (!string.IsNullOrWhiteSpace(value))
            {
                yield return value;
            }
        }
    }

    private static JObject? GetRoot(ICoreAPI api)
    {
        if (!ReferenceEquals(loadedApi, api))
        {
            loadedApi = api;
            root = null;
            loadAttempted = false;
        }

        if (loadAttempted)
        {
            return root;
        }

        // The flag is set before loading, so a missing or broken asset is not retried for the same
        // API.
        loadAttempted = true;
        IAsset? asset = api.Assets.TryGet(new AssetLocation(AssetPath), loadAsset: true);
        if (asset == null)
        {
            return null;
        }

        try
        {
            root = JsonConvert.DeserializeObject<JObject>(asset.ToText());
        }
        catch (JsonException exception)
        {
            // A JSON parse error logs a warning and caches null for this API.
            api.World.Logger.Warning("AlteVik could not parse {0}: {1}", AssetPath, exception.Message);
            root = null;
        }

        return root;
    }

    private static bool TryParseShapeClass(string value, out DisplayItemShapeClass shapeClass)
    {
        // Hyphens and underscores are removed before the alias checks, so "small-round",
        // "tiny_round" and "SmallRound" all parse.
        string normalized = value.Replace("-", string.Empty, StringComparison.Ordinal)
            .Replace("_", string.Empty, StringComparison.Ordinal);
        if (normalized.Equals("medium", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("standard", StringComparison.OrdinalIgnoreCase))
        {
            shapeClass = DisplayItemShapeClass.Standard;
            return true;
        }

        if (normalized.Equals("small", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("smallround", StringComparison.OrdinalIgnoreCase))
        {
            shapeClass = DisplayItemShapeClass.SmallRound;
            return true;
        }

        if (normalized.Equals("bdsmall", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("bdsmallround", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("biodiversitysmallround", StringComparison.OrdinalIgnoreCase))
        {
            shapeClass = DisplayItemShapeClass.BdSmallRound;
            return true;
        }

        if (normalized.Equals("tiny", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("tinyround", StringComparison.OrdinalIgnoreCase))
        {
            shapeClass = DisplayItemShapeClass.TinyRound;
            return true;
        }

        // Other names go to Enum.TryParse on the original text, case-insensitively, so "flat" or
        // "Long" map to their enum members.
        return Enum.TryParse(value, ignoreCase: true, out shapeClass);
    }

    private static bool MatchesPattern(string pattern, string codePath, string fullCode)
    {
        if (string.IsNullOrWhiteSpace(pattern))
        {
            return false;
        }

        // Checks run in this order: a lone "*" matches everything, "@" marks a regex, any other
        // "*" makes a glob, and the rest is an exact case-insensitive comparison with either the
        // path or the full code.
        if (pattern.Equals("*", StringComparison.Ordinal))
        {
            return true;
        }

        if (pattern.StartsWith("@", StringComparison.Ordinal))
        {
            // The regex is not anchored, so "@berry" matches any code that contains berry.
            string regex = pattern[1..];
            return RegexMatches(codePath, regex) || RegexMatches(fullCode, regex);
        }

        if (pattern.Contains('*', StringComparison.Ordinal))
        {
            return WildcardMatches(pattern, codePath) || WildcardMatches(pattern, fullCode);
        }

        return string.Equals(pattern, codePath, StringComparison.OrdinalIgnoreCase)
            || string.Equals(pattern, fullCode, StringComparison.OrdinalIgnoreCase);
    }

    private static bool WildcardMatches(string pattern, string value)
    {
        // The pattern is escaped and each "*" becomes ".*" between anchors, so "fruit-*" must
        // match the whole path or the whole full code.
        string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*", StringComparison.Ordinal) + "$";
        return RegexMatches(value, regex);
    }

    private static bool RegexMatches(string value, string regex)
    {
        try
        {
            return Regex.IsMatch(value, regex, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }
        catch (ArgumentException)
        {
            // An invalid regex counts as no match instead of throwing.
            return false;
        }
    }
}
