/*
 * Holds the mod's shared state as static fields that any code can read through the class: config
 * objects, the workbench recipe list, API handles and renderers; the spell, recipe, research,
 * pet-name and gateway tables stand beside them in DravoLor.Tables.cs. StartPre then swaps the empty
 * workbench list for the list owned by a newly registered recipe registry, so code should read
 * WorkbenchRecipes only after StartPre has run.
 */
using dravolor.src.client.renderer;
using dravolor.src.client.renderer.entity.seraph;
using dravolor.src.client.renderer.overlay;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.magicsystem;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.spells;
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
    /// This starting list is only a placeholder until StartPre replaces it. Anything that keeps a
    /// reference to it before then holds a separate list that never receives registered recipes.
    /// </summary>
    public static List<GridRecipe> WorkbenchRecipes = new();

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
