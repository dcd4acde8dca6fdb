/*
 * Holds the professions, trainings and XP sources read from config/training/ assets and turns
 * gameplay events into training progress. Loading runs after assets finalize on both sides and
 * indexes trainings by code; patches and items ask the per-kind lookups which sources fit an
 * event, then call AwardXP on the server. Progress lives in a watched attribute tree on each
 * player, and reached levels add traits to the player's extraTraits list.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace ProgressionFramework.Training;

public class TrainingSystem : ModSystem
{
    /// <summary>
    /// Name of the watched attribute subtree that holds, per training code, a "&lt;code&gt;-xp"
    /// float and a "&lt;code&gt;-level" int.
    /// </summary>
    public const string TrainingTreeKey = "progressionframework:training";

    public List<Profession> Professions { get; private set; } = new();
    public List<TrainingXpSource> XpSources { get; private set; } = new();
    public TrainingConfig Config { get; private set; } = new();
    /// <summary>
    /// Both maps are rebuilt from Professions after each load; if two professions declare the same
    /// training code, the later one wins.
    /// </summary>
    public Dictionary<string, Training> TrainingsByCode { get; private set; } = new();
    public Dictionary<string, Profession> ProfessionByTrainingCode { get; private set; } = new();

    private ICoreServerAPI? sapi;

    private readonly Dictionary<string, IXpSourceHandler> xpHandlers
        = new(StringComparer.OrdinalIgnoreCase);

    public void RegisterXpSourceKind(string kind, IXpSourceHandler handler)
    {
        // The warning only appears once the server API is stored, so the built-in registrations in
        // Start, which run before StartServerSide, never log it.
        if (xpHandlers.ContainsKey(kind))
            sapi?.Logger.Warning("[Training] XP source kind '{0}' re-registered; overwriting.", kind);
        xpHandlers[kind] = handler;
    }

    public override bool ShouldLoad(EnumAppSide side)
    {
        return true;
    }

    public override void Start(ICoreAPI api)
    {
        base.Start(api);
        RegisterXpSourceKind("craft", new CraftXpHandler());
        RegisterXpSourceKind("dialogue", new DialogueXpHandler());
        RegisterXpSourceKind("book", new BookXpHandler());
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        sapi = api;
    }

    public override void AssetsFinalize(ICoreAPI api)
    {
        base.AssetsFinalize(api);
        LoadConfigs(api);
    }

    private void LoadConfigs(ICoreAPI api)
    {
        // Fresh lists are made on each call, so a reload replaces earlier data rather than
        // appending to it.
        Professions = new();
        XpSources = new();
        Config = new TrainingConfig();
        var files = api.Assets.GetMany("config/training/");

        foreach (var asset in files)
        {
            try
            {
                var token = Newtonsoft.Json.Linq.JToken.Parse(asset.ToText());
                string fileName = System.Linq.Enumerable.Last(asset.Location.Path.Split('/'));
                if (token is Newtonsoft.Json.Linq.JArray array)
                {
                    if (fileName.Equals("professions.json", StringComparison.OrdinalIgnoreCase))
                    {
                        AddProfessions(array.ToObject<List<Profession>>(), asset.Location.Domain);
                    }
                    else
                    {
                        XpSources.AddRange(array.ToObject<List<TrainingXpSource>>()
                            ?? new List<TrainingXpSource>());
                    }
                }
                else if (token is Newtonsoft.Json.Linq.JObject obj)
                {
                    if (obj["professions"] is Newtonsoft.Json.Linq.JArray profs)
                    {
                        AddProfessions(profs.ToObject<List<Profession>>(), asset.Location.Domain);
                    }
                    if (obj["xpSources"] is Newtonsoft.Json.Linq.JArray srcs)
                    {
                        XpSources.AddRange(srcs.ToObject<List<TrainingXpSource>>()
                            ?? new List<TrainingXpSource>());
                    }
                    if (obj["config"] is Newtonsoft.Json.Linq.JObject cfg)
                    {
                        // Later files replace Config as a whole, so only the last config section
                        // read takes effect.
                        Config = cfg.ToObject<TrainingConfig>() ?? Config;
                    }
                    // A config.json written as a bare object is recognised by its showAllTrainings
                    // key and read in full as the config.
                    if (fileName.Equals("config.json", StringComparison.OrdinalIgnoreCase) && obj["showAllTrainings"] != null)
                    {
                        Config = obj.ToObject<TrainingConfig>() ?? Config;
                    }
                }
            }
            catch (Exception e)
            {
                // A failing file is logged and skipped, but whatever it had already added before
                // the failure stays loaded.
                api.Logger.Error("[Training] Failed to load {0}: {1}", asset.Location, e.Message);
            }
        }

        TrainingsByCode.Clear();
        ProfessionByTrainingCode.Clear();
        foreach (var profession in Professions)
        {
            foreach (var training in profession.Trainings)
            {
                TrainingsByCode[training.Code] = training;
                ProfessionByTrainingCode[training.Code] = profession;
            }
        }

        api.Logger.Notification("[Training] Loaded {0} professions, {1} trainings, {2} XP sources from {3} file(s)",
            Professions.Count, TrainingsByCode.Count, XpSources.Count, System.Linq.Enumerable.Count(files));
    }

    private void AddProfessions(List<Profession>? list, string domain)
    {
        if (list == null) return;
        foreach (var profession in list)
        {
            profession.Domain = domain;
            foreach (var training in profession.Trainings)
            {
                training.Domain = domain;
            }
            Professions.Add(profession);
        }
    }

    /// <summary>
    /// Adds XP, then raises the level as far as the new total allows, one level per loop pass.
    /// Unknown codes are logged and ignored; XP keeps accumulating past the last level.
    /// </summary>
    public void AwardXP(IServerPlayer player, string trainingCode, float xp)
    {
        if (!TrainingsByCode.TryGetValue(trainingCode, out var training))
        {
            sapi?.Logger.Warning("[Training] Unknown training code: {0}", trainingCode);
            return;
        }

        var tree = player.Entity.WatchedAttributes.GetOrAddTreeAttribute(TrainingTreeKey);
        string xpKey = trainingCode + "-xp";
        string levelKey = trainingCode + "-level";

        float currentXp = tree.GetFloat(xpKey, 0) + xp;
        int currentLevel = tree.GetInt(levelKey, 0);

        tree.SetFloat(xpKey, currentXp);

        // Example: thresholds 100 and 250, stored 90 XP at level 0, award 200: the total 290
        // passes 100 to level 1, passes 250 to level 2, and the loop ends because no third level
        // exists.
        while (currentLevel < training.Levels.Count)
        {
            var nextLevel = training.Levels[currentLevel];
            if (currentXp < nextLevel.Xp) break;

            currentLevel++;
            tree.SetInt(levelKey, currentLevel);

            // Each level reached adds its trait, so one award that skips several levels grants
            // every trait in between and sends a message for each.
            AddExtraTrait(player, nextLevel.Trait);

            // A translation under the training's asset domain overrides the Title from the JSON in
            // the chat message.
            string traitKey = training.Domain + ":training-title-" + nextLevel.Trait;
            string traitTitle = Lang.HasTranslation(traitKey) ? Lang.Get(traitKey) : nextLevel.Title;

            sapi?.SendMessage(player, 0,
                Lang.Get("progressionframework:training-levelup", traitTitle),
                EnumChatType.Notification);
            sapi?.Logger.Notification("[Training] {0} reached {1} level {2} ({3})",
                player.PlayerName, trainingCode, currentLevel, nextLevel.Title);
        }

        player.Entity.WatchedAttributes.MarkPathDirty(TrainingTreeKey);
    }

    private void AddExtraTrait(IServerPlayer player, string trait)
    {
        var watchedAttributes = player.Entity.WatchedAttributes;
        // Traits are appended once; a trait already in the array is left alone, so the same trait
        // from two trainings is not added twice.
        string[] existing = watchedAttributes.GetStringArray("extraTraits") ?? Array.Empty<string>();
        if (Array.Exists(existing, t => t == trait)) return;

        string[] updated = new string[existing.Length + 1];
        existing.CopyTo(updated, 0);
        updated[existing.Length] = trait;
        watchedAttributes.SetStringArray("extraTraits", updated);
        player.Entity.WatchedAttributes.MarkPathDirty("extraTraits");
    }

    /// <summary>
    /// Lazily filters XpSources by case-insensitive Type and the kind's handler, in load order; an
    /// unregistered kind yields nothing.
    /// </summary>
    public IEnumerable<TrainingXpSource> FindMatchingSources(string kind, object? eventData)
    {
        if (!xpHandlers.TryGetValue(kind, out var handler)) yield break;

        foreach (var source in XpSources)
        {
            if (!source.Type.Equals(kind, StringComparison.OrdinalIgnoreCase)) continue;
            if (handler.Matches(source, eventData)) yield return source;
        }
    }

    public IEnumerable<TrainingXpSource> GetCraftXpSources(string outputCode)
        => FindMatchingSources("craft", outputCode);

    /// <summary>
    /// Dialogue and book lookups take only the first match in load order, unlike craft lookups,
    /// which return all.
    /// </summary>
    public TrainingXpSource? GetDialogueXpSource(string triggerName)
        => System.Linq.Enumerable.FirstOrDefault(FindMatchingSources("dialogue", triggerName));

    public TrainingXpSource? GetBookXpSource(string itemCode)
        => System.Linq.Enumerable.FirstOrDefault(FindMatchingSources("book", itemCode));
}
