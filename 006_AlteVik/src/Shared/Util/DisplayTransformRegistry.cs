/*
 * Loads one JSON asset of display transforms and tells which ModelTransform applies to an item
 * code under a named profile. GetRoot caches the parsed file in static fields and reloads it when
 * a different API object is passed in. GetTransform walks the profile's rules in file order and
 * keeps the last match, so a later matching rule overrides an earlier one.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

/// <summary>
/// Resolves per-item transforms for display surfaces.
/// Patterns support exact item code paths, `*` wildcards, and case-insensitive regex prefixed with `@`.
/// </summary>
internal static class DisplayTransformRegistry
{
    private const string AssetPath = "altevik:config/display-item-transforms.json";

    /// <summary>
    /// A static cache tied to the API object it was loaded for.
    /// </summary>
    private static ICoreAPI? loadedApi;
    private static JObject? root;
    private static bool loadAttempted;

    public static ModelTransform? GetTransform(ICoreAPI api, string profileKey, string itemCode)
    {
        if (api == null || string.IsNullOrWhiteSpace(profileKey) || string.IsNullOrWhiteSpace(itemCode))
            return null;

        JObject? rules = GetRoot(api)?["profiles"]?[profileKey] as JObject;
        if (rules == null)
            return null;

        // Codes are matched both as the lower-cased path and as the lower-cased full string; for
        // example, "game:bread-rye" is tried as "bread-rye" and as "game:bread-rye".
        AssetLocation? parsed = AssetLocation.CreateOrNull(itemCode);
        string fullCode = itemCode.ToLowerInvariant();
        string codePath = (parsed?.Path?.ToLowerInvariant()) ?? fullCode;
        ModelTransform? transform = null;

        foreach (JProperty rule in rules.Properties())
        {
            if (!MatchesPattern(rule.Name, codePath, fullCode))
                continue;

            // A rule whose value is not a JSON object is ignored, and the search goes on.
            if (rule.Value is not JObject raw)
                continue;

            transform = new JsonObject(raw).AsObject<ModelTransform>(null!);
        }

        // Defaults are filled in only on the final match.
        transform?.EnsureDefaultValues();
        return transform;
    }

    private static JObject? GetRoot(ICoreAPI api)
    {
        if (loadedApi != api)
        {
            loadedApi = api;
            root = null;
            loadAttempted = false;
        }

        // A failed or missing load is remembered too, so the asset is not read again on every
        // call.
        if (loadAttempted)
            return root;

        loadAttempted = true;
        IAsset asset = api.Assets.TryGet(new AssetLocation(AssetPath), true);
        if (asset == null)
            return null;

        try
        {
            root = JsonConvert.DeserializeObject<JObject>(asset.ToText());
        }
        catch (JsonException exception)
        {
            // Bad JSON logs a warning and leaves the registry empty rather than throwing.
            api.World.Logger.Warning("AlteVik could not parse {0}: {1}", AssetPath, exception.Message);
            root = null;
        }

        return root;
    }

    private static bool MatchesPattern(string? pattern, string codePath, string fullCode)
    {
        if (string.IsNullOrWhiteSpace(pattern))
            return false;

        // A lone * matches every code; the exact comparisons below ignore case.
        if (pattern.Equals("*", StringComparison.Ordinal))
            return true;

        if (pattern.StartsWith("@", StringComparison.Ordinal))
        {
            string regex = pattern[1..];
            return RegexMatches(codePath, regex) || RegexMatches(fullCode, regex);
        }

        if (pattern.Contains('*', StringComparison.Ordinal))
            return WildcardMatches(pattern, codePath) || WildcardMatches(pattern, fullCode);

        return string.Equals(pattern, codePath, StringComparison.OrdinalIgnoreCase)
            || string.Equals(pattern, fullCode, StringComparison.OrdinalIgnoreCase);
    }

    private static bool WildcardMatches(string pattern, string value)
    {
        // Only * is special, and every other regex character in the pattern is escaped. The
        // anchors force a whole-string match, so "bread-*" matches "bread-rye" but not
        // "game:bread".
        string escaped = Regex.Escape(pattern).Replace("\\*", ".*", StringComparison.Ordinal);
        return RegexMatches(value, "^" + escaped + "$");
    }

    private static bool RegexMatches(string value, string regex)
    {
        try
        {
            // An invalid regex counts as no match rather than throwing.
            return Regex.IsMatch(value, regex, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
}
