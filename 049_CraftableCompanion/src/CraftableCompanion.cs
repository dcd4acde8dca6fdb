/*
 * Hooks the companion into the game: Harmony patches from this assembly are applied in StartPre,
 * then Start registers the companion entity, its two behaviors, its pickup item class and two AI
 * tasks under the codes the asset files use.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.GameContent;


namespace CraftableCompanion
{
    public class CraftableCompanion : ModSystem
    {
        private Harmony harmony;
        public override void StartPre(ICoreAPI api)
        {
            harmony = new Harmony("allarix.craftablecompanion");
            // PatchAll scans this assembly for Harmony patch classes; doing it in StartPre applies
            // them before the registrations in Start run.
            harmony.PatchAll();
        }

        public override void Start(ICoreAPI api)
        {
            api.RegisterEntityBehaviorClass("craftablecompanioncommandable", typeof(EntityBehaviorCraftableCompanionCommandable));
            api.RegisterEntityBehaviorClass("craftablecompanionopenablecontainer", typeof(EntityBehaviorCraftableOpenableContainer));
            api.RegisterItemClass("ItemPickupCraftableCompanion", typeof(ItemPickupCraftableCompanion));
            api.RegisterEntity("EntityCraftableCompanion", typeof(EntityCraftableCompanion));
            AiTaskRegistry.Register<AiTaskCraftableCompanionOpen>("craftablecompanionopen");
            AiTaskRegistry.Register<AiTaskCraftableCompanionAbandoned>("craftablecompanionabandoned");

        }
    }
}
