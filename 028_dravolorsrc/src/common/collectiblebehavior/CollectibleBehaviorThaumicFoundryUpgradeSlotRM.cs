/*
 * Adds a tooltip line showing how much mana an item restores when placed in the thaumic foundry's
 * upgrade slot, visible only to a client player whose magic is unlocked. The amount is chosen by
 * the stack's runtime type: mage candle blocks give 5, mana lantern blocks give 45, artifact core
 * items give 15, and anything else gives 0.
 */
using dravolor.src.common.block.lightsource;
using dravolor.src.common.item.resource;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace dravolor.src.common.collectiblebehavior
{
    public class CollectibleBehaviorThaumicFoundryUpgradeSlotRM : CollectibleBehavior
    {
        private ICoreClientAPI capi;

        public CollectibleBehaviorThaumicFoundryUpgradeSlotRM(CollectibleObject collObj) : base(collObj)
        {
            this.collObj = collObj;
        }

        public static string NAME { get; } = "CollectibleBehaviorThaumicFoundryUpgradeSlotRM";

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // Called first, so the base tooltip lines always come before this section, even when
            // the checks below return early.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

            string itemStackCodeFirstPath = inSlot.Itemstack.Collectible.FirstCodePart();

            if (capi is null)
            {
                return;
            }
            if (capi.World is null)
            {
                return;
            }
            if (capi.World.Player is null)
            {
                return;
            }

            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    int manaRestored = 0;
                    // Blocks and items are checked separately because a stack exposes its Block or
                    // its Item depending on its class.
                    if (inSlot.Itemstack.Class == EnumItemClass.Block)
                    {
                        if (inSlot.Itemstack.Block is BlockMageCandleRM)
                        {
                            manaRestored = 5;
                        }
                        if (inSlot.Itemstack.Block is BlockManaLanternRM)
                        {
                            manaRestored = 45;
                        }
                    }
                    else
                    {
                        if (inSlot.Itemstack.Item is ItemArtifactCoreRM)
                        {
                            manaRestored = 15;
                        }
                    }
                    // Blank lines before and after set the upgrade-slot line apart from the rest
                    // of the tooltip.
                    dsc.AppendLine("");
                    dsc.AppendLine(Lang.Get("dravolor:collectibleinfo-thaumicfoundryupgradeslot", manaRestored));
                    dsc.AppendLine("");
                }
            }
        }
    }
}
