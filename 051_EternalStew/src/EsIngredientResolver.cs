/*
 * Decides whether an item stack may go into the stew and, if it may, which broad category and
 * visual token it gets. Load builds a resolver and compiles rules into it: first every asset rule
 * set, then the user's JSON file in ModConfig, which is created with an empty rules list if it is
 * absent. Load then publishes the resolver as Current. Resolve first applies fixed rejections for
 * null stacks, rot, disallowed liquids and the reject tag. It then tries a user-file rule, then
 * the tag lookup in the visual token registry, then the best shipped rule, then path-substring
 * heuristics. If none of these applies, the stack is rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace EternalStew;

public sealed class EsIngredientResolver
{
    /// <summary>
    /// A rule after normalization, with its tag lists turned into tag sets. Every matcher the rule
    /// has must match, so the matchers combine with AND.
    /// </summary>
    private class CompiledRule
    {
        public string Id = null!;
        public string SourceLabel = null!;
        public int SourcePriority;
        public int RulePriority;
        public int InsertOrder;
        public bool Accept;
        public string? BroadCategory;
        public string? VisualToken;

        public string[] Domains = Array.Empty<string>();
        public string[] Codes = Array.Empty<string>();
        public string[] TagsAny = Array.Empty<string>();
        public string[] TagsAll = Array.Empty<string>();

        public TagSet TagsAnySet = TagSet.Empty;
        public TagSet TagsAllSet = TagSet.Empty;

        public bool HasTagsAny;
        public bool HasTagsAll;

        /// <summary>
        /// Returns false as soon as any present matcher fails, and otherwise adds up a score per
        /// matcher. For example, Domains ["game"] with Codes ["vegetable-*"] against
        /// game:vegetable-carrot scores 100+4 for the domain plus 6000+10 for the pattern, which is
        /// 6114. A rule with no matchers would score 0 and match everything, so TryCompileRule
        /// drops such rules.
        /// </summary>
        public bool TryGetMatchScore(AssetLocation code, TagSet stackTags, out int score)
        {
            score = 0;

            if (Domains.Length > 0 && !Domains.Contains(code.Domain, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            if (Domains.Length > 0)
            {
                // The bonus uses the longest listed domain, not necessarily the one that matched.
                score += 100 + Domains.Max(domain => domain?.Length ?? 0);
            }

            if (Codes.Length > 0)
            {
                var codeMatch = false;
                var codeSpecificity = 0;

                foreach (var pattern in Codes)
                {
                    if (!MatchesCodePattern(pattern, code)) continue;
                    codeMatch = true;
                    // When several patterns match, only the most specific one counts toward the
                    // score.
                    codeSpecificity = Math.Max(codeSpecificity, GetCodePatternSpecificity(pattern));
                }

                if (!codeMatch) return false;
                score += codeSpecificity;
            }

            if (HasTagsAny)
            {
                if (stackTags.IsEmpty || !stackTags.Overlaps(TagsAnySet)) return false;
                // The specificity term is the length of the longest listed tag, whichever tag
                // overlapped.
                score += 7000 + GetStringSpecificity(TagsAny);
            }

            if (HasTagsAll)
            {
                // An empty compiled set makes the rule fail to match here, rather than match every
                // stack.
                if (stackTags.IsEmpty || TagsAllSet.IsEmpty || !TagsAllSet.IsFullyContainedIn(stackTags)) return false;
                score += 8000 + GetStringSpecificity(TagsAll);
            }

            return true;
        }
    }

    /// <summary>
    /// Prefix passed to GetMany, so every asset under this path is loaded as a rule set.
    /// </summary>
    private const string AssetRuleFilePrefix = "config/ingredient-visuals-and-acceptance";
    private const string UserRuleFileName = "eternalstew_ingredient_rules.json";
    /// <summary>
    /// Added to the user file's set priority so its rules outrank shipped ones in IsBetterMatch.
    /// Resolve also treats any rule with a source priority at or above this value as a user rule.
    /// </summary>
    private const int UserRulePriorityBonus = 100000;
    /// <summary>
    /// Written verbatim when the user rule file is missing, so there is a file to edit.
    /// </summary>
    private const string DefaultUserRuleFileJson = """
{
  "version": 1,
  "description": "Local Eternal Stew ingredient compatibility rules. These rules override the shipped defaults. Add entries to the rules array; leave it empty if you do not need custom compatibility.",
  "rules": [
  ]
}
""";
    /// <summary>
    /// Collectibles carrying this tag are rejected before any rule is consulted.
    /// </summary>
    private static readonly string[] DirectRejectTag = new[] { "eternalstew-reject" };
    /// <summary>
    /// The user file is hand-edited, so comments, trailing commas and any property-name casing are
    /// tolerated.
    /// </summary>
    private static readonly JsonSerializerOptions UserJsonOptions = new()
    {
        AllowTrailingCommas = true,
        PropertyNameCaseInsensitive = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
    };

    private readonly ICoreAPI api;
    private readonly List<CompiledRule> compiledRules = new();
    private readonly List<string> sourceSummaries = new();
    /// <summary>
    /// Gives each compiled rule its load position. It is reset on Reload and used as the last
    /// tie-break, where the earlier rule wins.
    /// </summary>
    private int nextInsertOrder;
    /// <summary>
    /// Stays empty when no tag registry exists, which turns off the direct reject check in Resolve.
    /// </summary>
    private TagSet directRejectTagSet = TagSet.Empty;

    public IReadOnlyList<string> SourceSummaries => sourceSummaries;

    /// <summary>
    /// Starts as an instance without an api, which holds no rules. Until Load runs, Resolve can
    /// only use its built-in checks, the registry lookup and the heuristics.
    /// </summary>
    public static EsIngredientResolver Current { get; private set; } = new();

    private EsIngredientResolver() {}

    private EsIngredientResolver(ICoreAPI api)
    {
        this.api = api;
    }

    public static void Load(ICoreAPI api)
    {
        var resolver = new EsIngredientResolver(api);
        resolver.Reload();
        // Assigned only after Reload finishes, so Current never exposes a partly compiled rule
        // list.
        Current = resolver;
    }

    public static string? GetUserRuleFilePath(ICoreAPI api)
    {
        var configDirectory = api?.GetOrCreateDataPath("ModConfig");
        // Returns null when api is null or the data path comes back empty.
        return string.IsNullOrEmpty(configDirectory) ? null : Path.Combine(configDirectory, UserRuleFileName);
    }

    public void Reload()
    {
        compiledRules.Clear();
        sourceSummaries.Clear();
        // Resetting the counter keeps insert orders starting at 0 on every reload.
        nextInsertOrder = 0;

        if (api == null) return;

        if (api.CollectibleTagRegistry != null)
        {
            api.CollectibleTagRegistry.TryCreateTagSet(ref directRejectTagSet, DirectRejectTag);
        }

        // Asset rules load first, so they take lower insert orders than user rules.
        LoadAssetRuleSets();
        LoadUserRuleSet();
        api.Logger.Notification("[EternalStew] Ingredient resolver loaded {0} rules from {1} source(s).", compiledRules.Count, sourceSummaries.Count);
    }

    public EsResolvedIngredient Resolve(ItemStack? stack)
    {
        // Rejects a null stack, a stack with no collectible, or a collectible with no code.
        if (stack?.Collectible?.Code == null)
        {
            return EsResolvedIngredient.Rejected("null-stack");
        }

        var code = stack.Collectible.Code;
        var tags = stack.Collectible.GetTags(stack);

        // Matches on the path only, so a rot item from any domain is rejected.
        if (IsRotCode(code))
        {
            return EsResolvedIngredient.Rejected("rot-not-allowed", "game:rot", "built-in");
        }

        if (EsLiquidRules.IsDisallowedLiquidIngredient(stack))
        {
            return EsResolvedIngredient.Rejected("non-water-liquid", code.ToShortString(), "built-in");
        }

        if (!directRejectTagSet.IsEmpty && !tags.IsEmpty && tags.Overlaps(directRejectTagSet))
        {
            return EsResolvedIngredient.Rejected("tag-reject", DirectRejectTag[0], "built-in");
        }

        var matchedRule = FindBestMatchingRule(code, tags);
        // A user-file rule decides the outcome before the tag registry is consulted. A shipped
        // rule only decides after the registry finds nothing.
        if (matchedRule is { SourcePriority: >= UserRulePriorityBonus })
        {
            return BuildRuleResult(matchedRule);
        }

        if (EsVisualTokenRegistry.Current.TryResolveFromTags(tags, out var broadCategory, out var resolvedToken, out var tagMatchedTag))
        {
            return EsResolvedIngredient.AcceptedMatch(
                reasonCode: "direct-tag",
                broadCategory: broadCategory!,
                visualToken: resolvedToken!,
                matchedRuleId: tagMatchedTag,
                matchedSource: "visual-token-registry");
        }

        if (matchedRule != null)
        {
            return BuildRuleResult(matchedRule);
        }

        // Heuristics run only when no rule and no registry tag applied.
        var heuristicMatch = ResolveByHeuristic(code);
        if (heuristicMatch != null) return heuristicMatch;

        return EsResolvedIngredient.Rejected("no-match");
    }

    private void LoadAssetRuleSets()
    {
        var ruleSets = api.Assets.GetMany<EsIngredientRuleSet>(api.Logger, AssetRuleFilePrefix);
        if (ruleSets == null || ruleSets.Count == 0) return;

        // Sets are ordered by descending priority, then by asset name. This order only sets insert
        // order and summary order, because IsBetterMatch already ranks by source priority.
        foreach (var entry in ruleSets
            .Where(val => val.Value != null)
            .OrderByDescending(val => val.Value!.Priority)
            .ThenBy(val => val.Key.ToString(), StringComparer.OrdinalIgnoreCase))
        {
            AddRuleSet(entry.Value!, entry.Key.ToString());
        }
    }

    private void LoadUserRuleSet()
    {
        var file = GetUserRuleFilePath(api);
        if (string.IsNullOrWhiteSpace(file)) return;

        EnsureUserRuleFileExists(file);
        // Checked again because creating the file can fail and only log a warning.
        if (!File.Exists(file)) return;

        try
        {
            var json = File.ReadAllText(file);
            if (string.IsNullOrWhiteSpace(json)) return;

            var ruleSet = JsonSerializer.Deserialize<EsIngredientRuleSet>(json, UserJsonOptions);
            if (ruleSet != null)
            {
                AddRuleSet(ruleSet, file, UserRulePriorityBonus);
            }
        }
        catch (Exception ex)
        {
            api.Logger.Warning("[EternalStew] Failed to load user ingredient rules from {0}: {1}", file, ex.Message);
        }
    }

    private void EnsureUserRuleFileExists(string file)
    {
        if (File.Exists(file)) return;

        try
        {
            var configDirectory = Path.GetDirectoryName(file);
            if (!string.IsNullOrWhiteSpace(configDirectory))
            {
                Directory.CreateDirectory(configDirectory);
            }

            File.WriteAllText(file, DefaultUserRuleFileJson + Environment.NewLine);
            api.Logger.Notification("[EternalStew] Created default user ingredient rules file at {0}", file);
        }
        catch (Exception ex)
        {
            api.Logger.Warning("[EternalStew] Failed to create user ingredient rules file at {0}: {1}", file, ex.Message);
        }
    }

    /// <summary>
    /// Each rule's source priority is the bonus plus the set's Priority. Null and disabled rules
    /// are skipped, and a summary such as "path (3)" is recorded only when at least one rule
    /// compiled.
    /// </summary>
    private void AddRuleSet(EsIngredientRuleSet ruleSet, string sourceLabel, int priorityBonus = 0)
    {
        if (ruleSet?.Rules == null || ruleSet.Rules.Count == 0) return;

        var compiledCount = 0;
        var sourcePriority = priorityBonus + ruleSet.Priority;

        foreach (var rule in ruleSet.Rules.Where(rule => rule != null && rule.Enabled))
        {
            if (!TryCompileRule(rule, sourceLabel, sourcePriority, out var compiled)) continue;

            compiledRules.Add(compiled);
            compiledCount++;
        }

        if (compiledCount > 0)
        {
            sourceSummaries.Add($"{sourceLabel} ({compiledCount})");
        }
    }

    /// <summary>
    /// Drops rules that have no domain, code or tag matcher after normalization. Tag lists are
    /// compiled once here so matching can use set operations.
    /// </summary>
    private bool TryCompileRule(EsIngredientRule rule, string sourceLabel, int sourcePriority, out CompiledRule compiled)
    {
        compiled = null!;

        var domains = NormalizeStrings(rule.Domains);
        var codes = NormalizeStrings(rule.Codes);
        var anyTags = NormalizeStrings(rule.TagsAny);
        var allTags = NormalizeStrings(rule.TagsAll);
        var hasMatcher = domains.Length > 0 || codes.Length > 0 || anyTags.Length > 0 || allTags.Length > 0;
        if (!hasMatcher) return false;

        var anyTagsSet = TagSet.Empty;
        var allTagsSet = TagSet.Empty;
        if (anyTags.Length > 0)
        {
            // Unknown tags are logged by the registry, and whatever set comes back is stored as
            // is.
            api.CollectibleTagRegistry.TryCreateTagSetAndLogIssues(out anyTagsSet, anyTags);
        }
        if (allTags.Length > 0)
        {
            api.CollectibleTagRegistry.TryCreateTagSetAndLogIssues(out allTagsSet, allTags);
        }

        compiled = new CompiledRule
        {
            Id = string.IsNullOrWhiteSpace(rule.Id) ? "(unnamed-rule)" : rule.Id!.Trim(),
            SourceLabel = sourceLabel,
            SourcePriority = sourcePriority,
            RulePriority = rule.Priority,
            InsertOrder = nextInsertOrder++,
            Accept = rule.Accept,
            BroadCategory = ResolveBroadCategory(rule),
            VisualToken = NormalizeSingle(rule.VisualToken),
            Domains = domains,
            Codes = codes,
            TagsAny = anyTags,
            TagsAll = allTags,
            TagsAnySet = anyTagsSet,
            TagsAllSet = allTagsSet,
            HasTagsAny = anyTags.Length > 0,
            HasTagsAll = allTags.Length > 0,
        };

        return true;
    }

    /// <summary>
    /// Scans every compiled rule and keeps the one IsBetterMatch prefers. It returns null when
    /// nothing matches.
    /// </summary>
    private CompiledRule? FindBestMatchingRule(AssetLocation code, TagSet tags)
    {
        CompiledRule? best = null;
        var bestScore = int.MinValue;

        foreach (var candidate in compiledRules)
        {
            if (!candidate.TryGetMatchScore(code, tags, out var score)) continue;

            if (best == null || IsBetterMatch(candidate, score, best, bestScore))
            {
                best = candidate;
                bestScore = score;
            }
        }

        return best;
    }

    /// <summary>
    /// Ranks by source priority, then rule priority, then match score, then prefers a rejecting
    /// rule, then the earlier insert order. For example, two rules with equal priorities that both
    /// score 6114 are settled by Accept, and the rejecting one wins.
    /// </summary>
    private static bool IsBetterMatch(CompiledRule candidate, int candidateScore, CompiledRule current, int currentScore)
    {
        var sourcePriorityCompare = candidate.SourcePriority.CompareTo(current.SourcePriority);
        if (sourcePriorityCompare != 0) return sourcePriorityCompare > 0;

        var rulePriorityCompare = candidate.RulePriority.CompareTo(current.RulePriority);
        if (rulePriorityCompare != 0) return rulePriorityCompare > 0;

        var scoreCompare = candidateScore.CompareTo(currentScore);
        if (scoreCompare != 0) return scoreCompare > 0;

        if (candidate.Accept != current.Accept)
        {
            return !candidate.Accept;
        }

        return candidate.InsertOrder < current.InsertOrder;
    }

    private static EsResolvedIngredient BuildRuleResult(CompiledRule rule)
    {
        // A rejecting rule carries no category or token. An accepting rule passes its category and
        // token through unchanged.
        return rule.Accept
            ? EsResolvedIngredient.AcceptedMatch(
                reasonCode: "matched-rule",
                broadCategory: rule.BroadCategory!,
                visualToken: rule.VisualToken!,
                matchedRuleId: rule.Id,
                matchedSource: rule.SourceLabel)
            : EsResolvedIngredient.Rejected(
                reasonCode: "rule-reject",
                matchedRuleId: rule.Id,
                matchedSource: rule.SourceLabel);
    }

    private static bool IsRotCode(AssetLocation? code) =>
        string.Equals(code?.Path, "rot", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// An explicit BroadCategory wins. Otherwise the category is looked up from the visual token in
    /// the registry, and the result is null if neither gives one.
    /// </summary>
    private static string? ResolveBroadCategory(EsIngredientRule? rule)
    {
        var broadCategory = NormalizeSingle(rule?.BroadCategory);
        if (!string.IsNullOrWhiteSpace(broadCategory)) return broadCategory;

        var visualToken = NormalizeSingle(rule?.VisualToken);
        return !string.IsNullOrWhiteSpace(visualToken)
               && EsVisualTokenRegistry.Current.TryGetBroadCategory(visualToken, out var resolved)
            ? resolved
            : null;
    }

    /// <summary>
    /// Trims entries, drops blank ones and removes case-insensitive duplicates, keeping the first
    /// spelling. For example, [" Game ", "game", ""] becomes ["Game"].
    /// </summary>
    private static string[] NormalizeStrings(string[]? values)
    {
        if (values == null || values.Length == 0) return Array.Empty<string>();

        return values
            .Where(val => !string.IsNullOrWhiteSpace(val))
            .Select(val => val.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static string? NormalizeSingle(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static bool MatchesCodePattern(string pattern, AssetLocation code)
    {
        if (string.IsNullOrWhiteSpace(pattern) || code == null) return false;

        var full = code.Domain + ":" + code.Path;
        // A pattern with a colon is matched against "domain:path". One without a colon is matched
        // against the path alone, so "fish-*" matches fish items from any domain.
        return pattern.Contains(':')
            ? WildcardUtil.Match(pattern, full)
            : WildcardUtil.Match(pattern, code.Path);
    }

    private static int GetCodePatternSpecificity(string pattern)
    {
        if (string.IsNullOrWhiteSpace(pattern)) return 0;

        var hasNoWildcards = pattern.IndexOf('*') < 0 && pattern.IndexOf('?') < 0;
        var literalChars = pattern.Count(ch => ch != '*' && ch != '?');
        // An exact pattern always outranks a wildcard one. For example, "vegetable-carrot" gives
        // 10000+16 = 10016, while "vegetable-*" gives 6000+10 = 6010.
        return (hasNoWildcards ? 10000 : 6000) + literalChars;
    }

    private static int GetStringSpecificity(string[] values)
    {
        if (values == null || values.Length == 0) return 0;
        return values.Max(value => value?.Length ?? 0);
    }

    /// <summary>
    /// Checks run top to bottom and the first hit wins, so a path containing both "fish" and
    /// "carrot" is classed as meat.fish. The path is lowercased first, so the substring tests
    /// ignore case.
    /// </summary>
    private static EsResolvedIngredient? ResolveByHeuristic(AssetLocation code)
    {
        var path = code?.Path?.ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(path)) return null;

        if (path.Contains("waterportion")) return AcceptedHeuristic("liquid", "liquid.water");

        if (path.Contains("egg")) return AcceptedHeuristic("egg", "egg.basic");
        if (path.Contains("redmeat") || path.Contains("meat") || path.Contains("bushmeat") || path.Contains("sausage")) return AcceptedHeuristic("meat", "meat.red");
        if (path.Contains("poultry")) return AcceptedHeuristic("meat", "meat.poultry");
        if (path.Contains("fish")) return AcceptedHeuristic("meat", "meat.fish");

        if (path.Contains("grain") || path.Contains("flour") || path.StartsWith("bread-")) return AcceptedHeuristic("grain", "grain.generic");

        if (path.Contains("cabbage")) return AcceptedHeuristic("vegetable", "vegetable.cabbage");
        if (path.Contains("carrot") || path.Contains("parsnip") || path.Contains("turnip")) return AcceptedHeuristic("vegetable", "vegetable.root");
        if (path.Contains("onion")) return AcceptedHeuristic("vegetable", "vegetable.onion");
        if (path.Contains("pumpkin")) return AcceptedHeuristic("vegetable", "vegetable.pumpkin");
        if (path.Contains("bellpepper")) return AcceptedHeuristic("vegetable", "vegetable.pepper");
        // Cassava is matched only by exact path, unlike the substring tests around it.
        if (string.Equals(path, "vegetable-cassava", StringComparison.OrdinalIgnoreCase)) return AcceptedHeuristic("vegetable", "vegetable.cassava");
        if (path.Contains("mushroom")) return AcceptedHeuristic("vegetable", "vegetable.mushroom");
        if (path.Contains("legume") || path.Contains("peanut") || path.Contains("soybean")) return AcceptedHeuristic("vegetable", "vegetable.legume");
        if (path.Contains("olive")) return AcceptedHeuristic("vegetable", "vegetable.olive");
        if (path.Contains("fennel")) return AcceptedHeuristic("vegetable", "vegetable.fennel");
        if (path.Contains("vegetable") || path.Contains("pickledvegetable") || path.Contains("pickledlegume")) return AcceptedHeuristic("vegetable", "vegetable.generic");

        // "pear" is skipped inside "spear", so spear paths are not taken as fruit.
        if (path.Contains("fruit") || path.Contains("berry") || path.Contains("currant") || path.Contains("apple") || (path.Contains("pear") && !path.Contains("spear")) || path.Contains("peach") || path.Contains("cherry") || path.Contains("lychee")) return AcceptedHeuristic("fruit", "fruit.generic");

        return null;
    }

    /// <summary>
    /// Every heuristic result shares the same reason code, rule id and source. Only the category
    /// and the token differ.
    /// </summary>
    private static EsResolvedIngredient AcceptedHeuristic(string broadCategory, string visualToken) =>
        EsResolvedIngredient.AcceptedMatch(
            reasonCode: "fallback-heuristic",
            broadCategory: broadCategory,
            visualToken: visualToken,
            matchedRuleId: "(heuristic)",
            matchedSource: "built-in");
}

/// <summary>
/// Shape of both the asset files and the user file. Priority is added to the source priority of
/// every rule in the set.
/// </summary>
public class EsIngredientRuleSet
{
    public int Version { get; set; } = 1;
    public string? Description { get; set; }
    public int Priority { get; set; } = 0;
    public List<EsIngredientRule> Rules { get; set; } = new();
}

/// <summary>
/// A disabled rule is never compiled. With Accept false, a winning match rejects the stack instead
/// of accepting it.
/// </summary>
public class EsIngredientRule
{
    public string? Id { get; set; }
    public string? BroadCategory { get; set; }
    public string? VisualToken { get; set; }
    public string[]? Domains { get; set; }
    public string[]? Codes { get; set; }
    public string[]? TagsAny { get; set; }
    public string[]? TagsAll { get; set; }
    public int Priority { get; set; } = 0;
    public bool Enabled { get; set; } = true;
    public bool Accept { get; set; } = true;
}
