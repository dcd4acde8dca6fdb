/*
 * Turns one log held in a workstation into a stack of output each time a tool is used on it: an
 * axe gives firewood, and a saw gives support beams that match the stored wood type, with both
 * counts read from the current config. ProcessWithTool picks the output by the held tool's type
 * and passes it to ProduceOne. On the client, ProduceOne only plays the first-person swing. On the
 * server, it takes one log, spawns the stack toward the player, wears the tool and plays a sound.
 * The output lookups return null when the registry has no match, and that null stops the use on
 * both sides.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace LoggingMod
{
    /// <summary>
    /// An advanced splitting log. An axe produces firewood and a saw produces support beams, each spawned
    /// towards the player.
    /// </summary>
    public class BlockAdvancedSplittingLog : BlockSplittingLog
    {
        protected override int FirewoodYield => LoggingConfig.Current.AdvancedSplittingLogFirewoodYield;

        protected override int BeamYield => LoggingConfig.Current.AdvancedSplittingLogBeamYield;

        protected override string AxeLangCode => "loggingmod:wi-advancedsplittinglog-axe";

        protected override string SawLangCode => "loggingmod:wi-advancedsplittinglog-saw";

        // Axe produces firewood, saw produces support beams.
        protected override bool ProcessWithTool(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, BEWorkstation be, ItemSlot toolSlot, ItemStack toolStack)
        {
            // With no log stored there is nothing to split, so returning false leaves the
            // interaction unhandled.
            if (be.Inventory.Empty)
                return false;

            // A held item with no collectible gives a null tool, which falls to the default case.
            switch (toolStack.Collectible?.Tool)
            {
                case EnumTool.Axe:
                    return ProduceOne(
                        world,
                        byPlayer, blockSel,
                        be,
                        toolSlot,
                        GetFirewoodOutput(world, this.FirewoodYield),
                        "sounds/block/wood"
                    );
                case EnumTool.Saw:
                    return ProduceOne(
                        world,
                        byPlayer, blockSel,
                        be,
                        toolSlot,
                        GetSupportBeamOutput(world, be.Inventory.WoodType, this.BeamYield),
                        "sounds/tool/saw"
                    );
                default:
                    return false;
            }
        }

        private static bool ProduceOne(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, BEWorkstation be, ItemSlot toolSlot, ItemStack output, string sound)
        {
            // Checked before the client/server split, so both sides refuse the use when the output
            // item or block is missing from the registry.
            if (output == null)
                return false;

            // The client only animates and reports success, because only the server changes
            // inventory and spawns items.
            if (world.Side != EnumAppSide.Server)
            {
                (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);
                return true;
            }

            // The log is removed before the output is spawned, and MarkDirty(true) sends the
            // changed workstation inventory out to clients.
            be.TakeOne();
            be.MarkDirty(true);
            BlockWorkstation.SpawnTowardPlayer(
                world, byPlayer, blockSel.Position,
                output
            );

            toolSlot.Itemstack?.Collectible?.DamageItem(world, byPlayer.Entity, toolSlot);
            world.PlaySoundAt(new AssetLocation(sound), blockSel.Position, 0.0, byPlayer, true, 16, 1f);

            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);

            return true;
        }

        protected static ItemStack GetFirewoodOutput(IWorldAccessor world, int quantity)
        {
            // Firewood is sometimes an item and sometimes a block; check the item registry first and fall
            // back to the block registry.
            AssetLocation assetLoc = new AssetLocation("game:firewood");
            Item item = world.GetItem(assetLoc);
            // An Id of 0 is treated as an unresolved entry, the same as null.
            if (item != null && item.Id != 0)
                return new ItemStack(item, quantity);

            Block block = world.GetBlock(assetLoc);
            if (block != null && block.Id != 0)
                return new ItemStack(block, quantity);

            return null;
        }

        protected static ItemStack GetSupportBeamOutput(IWorldAccessor world, string woodType, int quantity)
        {
            if (woodType == null)
                return null;

            // Strip a "grown-" prefix from the wood type to find the matching support beam.
            string wT = woodType.StartsWith("grown-") ? woodType.Substring("grown-".Length) : woodType;

            Block block = world.GetBlock(new AssetLocation("game:supportbeam-" + wT));
            if (block != null && block.Id != 0)
                return new ItemStack(block, quantity);

            return null;
        }
    }
}
