/*
 * Holds the process-wide state for the mod system: config, spell tables, recipe and gateway
 * tables, API handles, overlay renderers and a Harmony instance. StartPre fills only the workbench
 * recipe list, with the static table linked to a recipe registry created during that phase.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Cairo;
using HarmonyLib;
using dravolor.src.client.dialogue;
using dravolor.src.client.gui;
using dravolor.src.client.gui.dialogue;
using dravolor.src.client.renderer;
using dravolor.src.client.renderer.overlay;
using dravolor.src.item;
using dravolor.src.item.armor;
using dravolor.src.mod;
using dravolor.src.system.config;
using dravolor.src.system.handler;
using dravolor.src.system.interfaces;
using dravolor.src.system.mixin;
using dravolor.src.system.packet;
using dravolor.src.system.spell;
using dravolor.src.util;
using dravolor.src.util.languages;
using dravolor.src.util.valnetix;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        #region Vintage Story Related

        /// <summary>
        /// These statics are shared by every DravoLor instance and every side in the process,
        /// so a client and server running together read and write the same tables.
        /// </summary>
        public static RMModConfig config;
        public static RMModConfigSpells configSpell;
        public static IDictionary<string, bool> DisabledSpellStatusDictionary;
        /// <summary>
        /// Alongside the full table sit nine sub-dictionaries, one for each pairing of tier 1 to 3
        /// with Light, Neutral or Dark.
        /// </summary>
        public static IDictionary<string, SpellBase> FullSpellDictionary;
        public static IDictionary<string, SpellBase> SubSpellDictionaryTier1Light;
        public static IDictionary<string, SpellBase> SubSpellDictionaryTier1Neutral;
        public static IDictionary<string, SpellBase> SubSpellDictionaryTier1Dark;
        public static IDictionary<string, SpellBase> SubSpellDictionaryTier2Light;
        public static IDictionary<string, SpellBase> SubSpellDictionaryTier2Neutral;
        public static IDictionary<string, SpellBase> SubSpellDictionaryTier2Dark;
        public static IDictionary<string, SpellBase> SubSpellDictionaryTier3Light;
        public static IDictionary<string, SpellBase> SubSpellDictionaryTier3Neutral;
        public static IDictionary<string, SpellBase> SubSpellDictionaryTier3Dark;
        public static IDictionary<string, OculusRecipes> OculusRecipes;
        public static IDictionary<string, ArclightFurnaceRecipes> ArclightFurnaceRecipes;
        public static IDictionary<string, ThaumicFoundryRecipes> ThaumicFoundryRecipes;
        public static IDictionary<string, int> MeditationInsightResearch;
        public static List<GridRecipe> WorkbenchRecipes;
        public static IDictionary<string, string> NamesForUnlockedPets;
        public static Dictionary<BlockPos, InventoryGeneric> FullGatewayDictionary;
        public static ICoreAPI api;

        /// <summary>
        /// Unlike the static api, these are instance fields, so each side's DravoLor instance keeps
        /// its own client or server handle.
        /// </summary>
        public ICoreClientAPI capi;
        public ICoreServerAPI sapi;

        private RustSicknessOverlayRenderer rustSicknessOverlayRenderer;
        private BlindOverlayRenderer blindOverlayRenderer;
        public Harmony harmony;

        #endregion

        #region Non-Vintage Story Static variables

        /// <summary>
        /// Maps an outer string key to an inner table of named float values.
        /// </summary>
        public static Dictionary<string, Dictionary<string, float>> SpellBuffStats;

        #endregion

        #region Start Initialization

        public override void StartPre(ICoreAPI api)
        {
            // Runs the base ModSystem pre-start before registering anything.
            base.StartPre(api);
            // Here api is the StartPre parameter, which hides the static field, so this method
            // does not set the static api. The registry is registered under the code
            // "dravolorworkbenchrecipes", and only a reference to its Recipes list is kept.
            // StartPre runs on each side, so in a shared process the side that runs later
            // overwrites WorkbenchRecipes.
            WorkbenchRecipes = api.RegisterRecipeRegistry<RecipeRegistryGeneric<GridRecipe>>("dravolorworkbenchrecipes").Recipes;
        }

        #endregion
    }
}
