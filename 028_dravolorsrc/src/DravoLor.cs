/*
 * Holds the mod's shared state as static tables that any code can read through the class: config
 * objects, spell tables split by tier and alignment, recipe tables for three machines, research
 * tables, pet names, gateway inventories, API handles and renderers. Four research tables give
 * each school's spells, and a prerequisite table ties the derived understandings to those schools.
 * StartPre then swaps the empty workbench list for the list owned by a newly registered recipe
 * registry, so code should read WorkbenchRecipes only after StartPre has run.
 */
using dravolor.src.client.renderer;
using dravolor.src.client.renderer.entity.seraph;
using dravolor.src.client.renderer.overlay;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.magicsystem;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.spells;
using SpellBase = dravolor.src.system.abstracts.SpellBase;
using HarmonyLib;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src;

public partial class DravoLor : ModSystem
{
    #region Fields

    public static RMModConfig config;
    public static RMModConfigSpells configSpell;
    /// <summary>
    /// Keyed by string. These tables, like the spell and recipe tables below, start empty and are
    /// filled outside this file.
    /// </summary>
    public static IDictionary<string, bool> DisabledSpellStatusDictionary = new Dictionary<string, bool>();

    /// <summary>
    /// One full table plus nine sub-tables, one for each tier (1 to 3) and alignment (Light,
    /// Neutral, Dark).
    /// </summary>
    public static IDictionary<string, SpellBase> FullSpellDictionary = new Dictionary<string, SpellBase>();
    public static IDictionary<string, SpellBase> SubSpellDictionaryTier1Light = new Dictionary<string, SpellBase>();
    public static IDictionary<string, SpellBase> SubSpellDictionaryTier1Neutral = new Dictionary<string, SpellBase>();
    public static IDictionary<string, SpellBase> SubSpellDictionaryTier1Dark = new Dictionary<string, SpellBase>();
    public static IDictionary<string, SpellBase> SubSpellDictionaryTier2Light = new Dictionary<string, SpellBase>();
    public static IDictionary<string, SpellBase> SubSpellDictionaryTier2Neutral = new Dictionary<string, SpellBase>();
    public static IDictionary<string, SpellBase> SubSpellDictionaryTier2Dark = new Dictionary<string, SpellBase>();
    public static IDictionary<string, SpellBase> SubSpellDictionaryTier3Light = new Dictionary<string, SpellBase>();
    public static IDictionary<string, SpellBase> SubSpellDictionaryTier3Neutral = new Dictionary<string, SpellBase>();
    public static IDictionary<string, SpellBase> SubSpellDictionaryTier3Dark = new Dictionary<string, SpellBase>();
    public static IDictionary<string, OculusRecipes> OculusRecipes = new Dictionary<string, OculusRecipes>();
    public static IDictionary<string, ArclightFurnaceRecipes> ArclightFurnaceRecipes = new Dictionary<string, ArclightFurnaceRecipes>();
    public static IDictionary<string, ThaumicFoundryRecipes> ThaumicFoundryRecipes = new Dictionary<string, ThaumicFoundryRecipes>();
    public static IDictionary<string, int> MeditationInsightResearch = new Dictionary<string, int>();
    /// <summary>
    /// This starting list is only a placeholder until StartPre replaces it. Anything that keeps a
    /// reference to it before then holds a separate list that never receives registered recipes.
    /// </summary>
    public static List<GridRecipe> WorkbenchRecipes = new();
    public static IDictionary<string, string> NamesForUnlockedPets = new Dictionary<string, string>();
    /// <summary>
    /// Keyed by block position. A key must not be mutated after it is inserted, because its hash
    /// would then no longer find its entry.
    /// </summary>
    public static Dictionary<BlockPos, InventoryGeneric> FullGatewayDictionary = new Dictionary<BlockPos, InventoryGeneric>();

    /// <summary>
    /// Each of the four school tables pairs its school with the same five understandings in the
    /// same order. That gives a 4-by-5 grid in which each spell is reached through exactly one
    /// school and understanding pair; for example, Fireball is Evocation with Enrichment. readonly
    /// fixes only the field reference, so entries can still be added or removed.
    /// </summary>
    public static readonly Dictionary<ESpellNames, SpellResearchDefinition> EvocationResearchDefinitions = new()
    {
        [ESpellNames.IonicBurst] = new(ESpellNames.IonicBurst, [EMagicalUnderstanding.Evocation], [EMagicalUnderstanding.Stellar]),
        [ESpellNames.Fireball] = new(ESpellNames.Fireball, [EMagicalUnderstanding.Evocation], [EMagicalUnderstanding.Enrichment]),
        [ESpellNames.FlameDash] = new(ESpellNames.FlameDash, [EMagicalUnderstanding.Evocation], [EMagicalUnderstanding.Nature]),
        [ESpellNames.Safeguard] = new(ESpellNames.Safeguard, [EMagicalUnderstanding.Evocation], [EMagicalUnderstanding.Choler]),
        [ESpellNames.DarkBall] = new(ESpellNames.DarkBall, [EMagicalUnderstanding.Evocation], [EMagicalUnderstanding.Depravity]),
    };

    public static readonly Dictionary<ESpellNames, SpellResearchDefinition> AlterationResearchDefinitions = new()
    {
        [ESpellNames.Whispers] = new(ESpellNames.Whispers, [EMagicalUnderstanding.Alteration], [EMagicalUnderstanding.Stellar]),
        [ESpellNames.Branch] = new(ESpellNames.Branch, [EMagicalUnderstanding.Alteration], [EMagicalUnderstanding.Enrichment]),
        [ESpellNames.Embrace] = new(ESpellNames.Embrace, [EMagicalUnderstanding.Alteration], [EMagicalUnderstanding.Nature]),
        [ESpellNames.WarPaint] = new(ESpellNames.WarPaint, [EMagicalUnderstanding.Alteration], [EMagicalUnderstanding.Choler]),
        [ESpellNames.DarkPact] = new(ESpellNames.DarkPact, [EMagicalUnderstanding.Alteration], [EMagicalUnderstanding.Depravity]),
    };

    public static readonly Dictionary<ESpellNames, SpellResearchDefinition> IncantationResearchDefinitions = new()
    {
        [ESpellNames.LifeAndDeath] = new(ESpellNames.LifeAndDeath, [EMagicalUnderstanding.Incantation], [EMagicalUnderstanding.Stellar]),
        [ESpellNames.DeathAndLife] = new(ESpellNames.DeathAndLife, [EMagicalUnderstanding.Incantation], [EMagicalUnderstanding.Enrichment]),
        [ESpellNames.UnnaturalBeing] = new(ESpellNames.UnnaturalBeing, [EMagicalUnderstanding.Incantation], [EMagicalUnderstanding.Nature]),
        [ESpellNames.Psylocibe] = new(ESpellNames.Psylocibe, [EMagicalUnderstanding.Incantation], [EMagicalUnderstanding.Choler]),
        [ESpellNames.CalloutTheDead] = new(ESpellNames.CalloutTheDead, [EMagicalUnderstanding.Incantation], [EMagicalUnderstanding.Depravity]),
    };

    public static readonly Dictionary<ESpellNames, SpellResearchDefinition> ConjurationResearchDefinitions = new()
    {
        [ESpellNames.SmallLight] = new(ESpellNames.SmallLight, [EMagicalUnderstanding.Conjuration], [EMagicalUnderstanding.Stellar]),
        [ESpellNames.ComeBack] = new(ESpellNames.ComeBack, [EMagicalUnderstanding.Conjuration], [EMagicalUnderstanding.Enrichment]),
        [ESpellNames.GoodNight] = new(ESpellNames.GoodNight, [EMagicalUnderstanding.Conjuration], [EMagicalUnderstanding.Nature]),
        [ESpellNames.DustDevil] = new(ESpellNames.DustDevil, [EMagicalUnderstanding.Conjuration], [EMagicalUnderstanding.Choler]),
        [ESpellNames.DepthDelver] = new(ESpellNames.DepthDelver, [EMagicalUnderstanding.Conjuration], [EMagicalUnderstanding.Depravity]),
    };

    /// <summary>
    /// The first four understandings each need two adjacent schools in the cycle Evocation,
    /// Alteration, Incantation, Conjuration and back to Evocation. Each school therefore feeds two
    /// understandings: Evocation feeds Stellar and Choler. Depravity needs all four of those
    /// understandings. The schools themselves have no entry, so the indexer throws for them while
    /// TryGetValue returns false.
    /// </summary>
    public static readonly Dictionary<EMagicalUnderstanding, EMagicalUnderstanding[]> UnderstandingPrerequisites = new()
    {
        [EMagicalUnderstanding.Stellar] = [EMagicalUnderstanding.Evocation, EMagicalUnderstanding.Alteration],
        [EMagicalUnderstanding.Enrichment] = [EMagicalUnderstanding.Alteration, EMagicalUnderstanding.Incantation],
        [EMagicalUnderstanding.Nature] = [EMagicalUnderstanding.Incantation, EMagicalUnderstanding.Conjuration],
        [EMagicalUnderstanding.Choler] = [EMagicalUnderstanding.Conjuration, EMagicalUnderstanding.Evocation],
        [EMagicalUnderstanding.Depravity] = [EMagicalUnderstanding.Stellar, EMagicalUnderstanding.Enrichment,
            EMagicalUnderstanding.Nature, EMagicalUnderstanding.Choler]
    };

    /// <summary>
    /// These are static handles, shared by every instance and every class that reads them.
    /// </summary>
    public static ICoreAPI api;
    public static ICoreClientAPI capi;
    public static ICoreServerAPI sapi;
    // Overlay renderers
    private NightVisionOverlayRendererRM nightVisionOverlayRendererRM;
    /// <summary>
    /// The overlay renderers are instance fields, unlike the static shape renderers below.
    /// </summary>
    private NightVisionColorShiftOverlayRendererRM nightVisionColorShiftOverlayRendererRM;
    private RustSicknessOverlayRenderer rustSicknessOverlayRenderer;
    private BlindOverlayRenderer blindOverlayRenderer;
    // shape renderers
    public static RustWatcherRendererRM? RustWatcherRenderer;
    /// <summary>
    /// The shape renderers are nullable statics, so callers must check them for null before use.
    /// </summary>
    public static ShapeEntityPlayerSpecialRendererRM? ShapeEntityPlayerSpecialRenderer;

    /// <summary>
    /// Stays null until a Harmony instance is assigned elsewhere.
    /// </summary>
    public Harmony? harmony;
    #endregion
    public override void StartPre(ICoreAPI api)
    {
        // The base implementation runs before the registry is created.
        base.StartPre(api);

        // The parameter api shadows the static field, so the static api is not set here. The field
        // now points at the registry's own Recipes list, so recipes the registry holds appear in
        // WorkbenchRecipes. The registry code must match exactly wherever it is looked up.
        WorkbenchRecipes = api.RegisterRecipeRegistry<RecipeRegistryGeneric<GridRecipe>>("dravolorworkbenchrecipes").Recipes;
    }
}
