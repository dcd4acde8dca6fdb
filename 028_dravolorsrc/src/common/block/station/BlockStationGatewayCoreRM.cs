/*
 * Defines the gateway core station block. Its tooltip text is chosen by the third part of the item
 * code. The station achievement is triggered both when the block is collected and when it is
 * crafted. It also opts into client particle ticks, which for now only pass through to the base
 * handling.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.station
{
    public class BlockStationGatewayCoreRM : BlockStationGenericRM
    {
        public static new string NAME
        {
            get;
        } = "BlockStationGatewayCoreRM";
        public BlockStationGatewayCoreRM() : base()
        {
        }
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string firstcodepart = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string codepart = inSlot.Itemstack.Collectible.FirstCodePart(1);
            string codepart2 = inSlot.Itemstack.Collectible.FirstCodePart(2);
            // The description needs the unlock attribute to exist and be true; otherwise only the
            // placeholder message is shown.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false) == true) {
                // Only a third code part of "core" or "pedestal" adds a line, with a key such as
                // "dravolor:tooltip-block-<first part>-core-1"; any other value adds no
                // description for an unlocked player.
                if (codepart2.Equals("core")) {
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-" + firstcodepart + "-" + codepart2 + "-1"));
                }
                if (codepart2.Equals("pedestal")) {
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-" + firstcodepart + "-" + codepart2 + "-1"));
                }
            }
            else {
                dsc.AppendLine(Lang.Get($"dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-ismagicstation"));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override void OnCollected(ItemStack stack, Entity entity)
        {
            // Collecting the block sends the craft achievement unlock for the collecting entity
            // from the server side.
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementcraftgatewaycore.ToString(), true);
        }
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
        }
        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            // Crafting also sends the achievement packet, then returns false, so the method does
            // not report that it consumed the ingredients itself.
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementcraftgatewaycore.ToString(), true);
            return false;
        }
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            isWindAffected = false;
            // Client particle ticks are always requested and are not affected by wind.
            return true;
        }
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityStationGatewayCoreRM beGatewayCoreRM) {
                if (beGatewayCoreRM.ConnectedEssenceProviderPos != null) {
                }
            }
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
