/*
 * A log workstation that adds a chisel-and-hammer debarking step and tool-based outputs to
 * BlockWorkstation. With a chisel in the active slot and a hammer in the left hand, a right-click
 * swaps the block for the debarked variant of its wood and damages the chisel; any other start
 * goes to the base class. ProcessWithTool turns one loaded unit into firewood with an axe, or into
 * support beams of the loaded wood with a saw. Yields and hint language codes are virtual, so
 * subclasses can change them; by default the yields are read from LoggingConfig.Current.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace LoggingMod
{
    public class BlockSplittingLog : BlockWorkstation
    {
        /// <summary>
        /// Read from the current config on each use, so yield changes take effect at the next
        /// split.
        /// </summary>
        protected virtual int FirewoodYield => LoggingConfig.Current.PrimitiveSplittingLogFirewoodYield;
        protected virtual int BeamYield => LoggingConfig.Current.PrimitiveSplittingLogBeamYield;
        protected virtual string AxeLangCode => "loggingmod:wi-splittinglog-axe";
        protected virtual string SawLangCode => "loggingmod:wi-splittinglog-saw";

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Both tools are required: the chisel in the active hotbar slot and the hammer in the
            // left hand.
            if (byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible?.Tool == EnumTool.Chisel &&
                byPlayer.Entity.LeftHandItemSlot?.Itemstack?.Collectible?.Tool == EnumTool.Hammer)
            {
                if (world.Side == EnumAppSide.Server)
                {
                    var block = world.BlockAccessor.GetBlock(blockSel.Position);
                    // Blocks without a "wood" variant are treated as oak.
                    var woodType = block.Variant.ContainsKey("wood") ? block.Variant["wood"] : "oak";
                    var stump = world.GetBlock(new Vintagestory.API.Common.AssetLocation("loggingmod:debarkedsplittinglog-" + woodType));
                    // If the debarked block is missing, nothing changes, but the call still
                    // returns true and plays the animation.
                    if (stump != null && stump.Id != 0)
                    {
                        world.BlockAccessor.ExchangeBlock(stump.Id, blockSel.Position);
                        var chiselSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
                        // Only the chisel takes durability damage; the hammer is untouched.
                        chiselSlot.Itemstack?.Collectible?.DamageItem(world, byPlayer.Entity, chiselSlot);
                        world.PlaySoundAt(new Vintagestory.API.Common.AssetLocation("sounds/tool/chisel1"), blockSel.Position, 0.0, byPlayer, true, 16f, 1f);
                    }
                }
                (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);
                return true;
            }
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        protected override bool ProcessWithTool(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, BEWorkstation be, ItemSlot toolSlot, ItemStack toolStack)
        {
            // Nothing is produced from an empty workstation, and any tool other than an axe or a
            // saw also yields false.
            if (be.Inventory.Empty) return false;

            var tool = toolStack.Collectible?.Tool;
            if (tool == EnumTool.Axe)
            {
                return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetFirewoodOutput(world, FirewoodYield), "sounds/block/wood");
            }
            if (tool == EnumTool.Saw)
            {
                // Beam wood comes from the loaded inventory, not from the block variant.
                return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetSupportBeamOutput(world, be.Inventory.WoodType, BeamYield), "sounds/tool/saw");
            }
            return false;
        }

        /// <summary>
        /// Consumes one loaded unit, spawns the output, damages the tool and plays the sound, in
        /// that order.
        /// </summary>
        private static bool ProduceOne(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, BEWorkstation be, ItemSlot toolSlot, ItemStack output, string sound)
        {
            // A missing output asset returns false before anything is consumed.
            if (output == null) return false;
            // The client only plays the use animation and reports success, so its interaction
            // proceeds while the server applies the change.
            if (world.Side != EnumAppSide.Server)
            {
                (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);
                return true;
            }

            // The block entity is marked dirty after removing the unit, so the change to its
            // contents is saved and sent.
            be.TakeOne();
            be.MarkDirty(true);
            SpawnTowardPlayer(world, byPlayer, blockSel.Position, output);
            toolSlot.Itemstack?.Collectible?.DamageItem(world, byPlayer.Entity, toolSlot);
            world.PlaySoundAt(new AssetLocation(sound), blockSel.Position, 0, byPlayer);
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);
            return true;
        }

        protected static ItemStack GetFirewoodOutput(IWorldAccessor world, int quantity)
        {
            // Firewood is looked up as an item first, then as a block, and null is returned if
            // neither is registered.
            var code = new AssetLocation("game:firewood");
            var item = world.GetItem(code);
            if (item != null && item.Id != 0) return new ItemStack(item, quantity);
            var block = world.GetBlock(code);
            if (block != null && block.Id != 0) return new ItemStack(block, quantity);
            return null;
        }

        protected static ItemStack GetSupportBeamOutput(IWorldAccessor world, string woodType, int quantity)
        {
            if (woodType == null) return null;
            // "grown-oak" becomes "oak", so the lookup is "game:supportbeam-oak".
            var normalized = woodType.StartsWith("grown-") ? woodType["grown-".Length..] : woodType;

            var beamBlock = world.GetBlock(new AssetLocation("game:supportbeam-" + normalized));
            if (beamBlock != null && beamBlock.Id != 0) return new ItemStack(beamBlock, quantity);
            return null;
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            // The hint list is built once for each block code and cached; the base class hints are
            // appended on every call, outside the cache.
            return ObjectCacheUtil.GetOrCreate(world.Api, "loggingmod-wi-" + Code.Path, () =>
            {
                var axes = new System.Collections.Generic.List<ItemStack>();
                var saws = new System.Collections.Generic.List<ItemStack>();
                // Every registered collectible with an axe or saw tool type is listed as a valid
                // tool in the hints.
                foreach (var item in world.Collectibles)
                {
                    if (item == null) continue;
                    if (item.Tool == EnumTool.Axe) axes.Add(new ItemStack(item));
                    if (item.Tool == EnumTool.Saw) saws.Add(new ItemStack(item));
                }
                return new[]
                {
                    new WorldInteraction
                    {
                        ActionLangCode = "loggingmod:wi-splittinglog-load",
                        MouseButton = EnumMouseButton.Right,
                        Itemstacks = new[] { new ItemStack(world.GetBlock(new AssetLocation("loggingmod:treetrunk-oak-xs-no-north"))) },
                    },
                    new WorldInteraction
                    {
                        ActionLangCode = "loggingmod:wi-splittinglog-unload",
                        MouseButton = EnumMouseButton.Right,
                        RequireFreeHand = true,
                    },
                    new WorldInteraction { ActionLangCode = AxeLangCode, MouseButton = EnumMouseButton.Right, Itemstacks = axes.ToArray() },
                    new WorldInteraction { ActionLangCode = SawLangCode, MouseButton = EnumMouseButton.Right, Itemstacks = saws.ToArray() },
                };
            }).Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
    }
}
