/*
 * Turns a log-loaded workstation into a tool station: right-clicking with an axe yields rough
 * logs, with an axe and a left-hand hammer it yields debarked logs, and with a saw it yields
 * planks. ProcessWithTool picks the action and its yield, one of the Get*Output helpers builds the
 * stack, and ProduceOne applies it. The client only plays the swing, while the server consumes the
 * load, spawns the output, wears the tool and plays the sound. Yields and help labels are virtual
 * properties, so subclasses change amounts and text without repeating the dispatch.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;

namespace LoggingMod
{
    public class BlockSawhorse : BlockWorkstation
    {
        /// <summary>
        /// Translation keys for the help entries built below; subclasses override them so each
        /// sawhorse tier shows its own wording.
        /// </summary>
        protected virtual string AxeLangCode => "loggingmod:wi-sawhorse-axe";
        protected virtual string SawLangCode => "loggingmod:wi-sawhorse-saw";
        protected virtual string DebarkLangCode => "loggingmod:wi-sawhorse-debark";

        /// <summary>
        /// Yields are read from LoggingConfig.Current on every access rather than stored, so a
        /// reloaded config applies to the next cut.
        /// </summary>
        protected virtual int LogYield => LoggingConfig.Current.PrimitiveSawhorseLogYield;
        protected virtual int DebarkYield => LoggingConfig.Current.PrimitiveSawhorseDebarkYield;
        protected virtual int PlankYield => LoggingConfig.Current.PrimitiveSawhorsePlankYield;

        /// <summary>
        /// An empty load, an unrecognised tool or an output whose code does not resolve makes this
        /// return false; otherwise the result comes from ProduceOne, which consumes one loaded
        /// piece per action.
        /// </summary>
        protected override bool ProcessWithTool(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, BEWorkstation be, ItemSlot toolSlot, ItemStack toolStack)
        {
            if (be.Inventory.Empty) return false;

            if (toolStack.Collectible?.Tool == EnumTool.Axe)
            {
                if (byPlayer.Entity.LeftHandItemSlot?.Itemstack?.Collectible?.Tool == EnumTool.Hammer)
                {
                    // With two or more pieces loaded, one piece still gives the full DebarkYield;
                    // a single remaining piece gives exactly one debarked log (LogCount 1 gives
                    // quantity 1).
                    if (be.Inventory.LogCount >= 2)
                        return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetDebarkedLogOutput(world, be.Inventory.WoodType, DebarkYield), "sounds/block/wood");
                    return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetDebarkedLogOutput(world, be.Inventory.WoodType, 1), "sounds/block/wood");
                }
                return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetLogOutput(world, be.Inventory.WoodType, LogYield), "sounds/block/wood");
            }

            // The saw path ignores the hammer and always asks for PlankYield planks of the loaded
            // wood.
            if (toolStack.Collectible?.Tool == EnumTool.Saw)
                return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetPlankOutput(world, be.Inventory.WoodType, PlankYield), "sounds/tool/saw");

            return false;
        }

        /// <summary>
        /// A null output stops the action before anything changes, so a wood type without a
        /// matching log or plank does nothing.
        /// </summary>
        protected static bool ProduceOne(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, BEWorkstation be, ItemSlot toolSlot, ItemStack output, string sound)
        {
            if (output == null) return false;
            // The client only animates and reports success; the inventory, drop, tool wear and
            // sound are handled on the server side below.
            if (world.Side != EnumAppSide.Server) { (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack); return true; }

            // MarkDirty(true) follows the removal so the reduced load is synced and redrawn for
            // clients.
            be.TakeOne();
            be.MarkDirty(true);
            SpawnTowardPlayer(world, byPlayer, blockSel.Position, output);
            toolSlot.Itemstack?.Collectible?.DamageItem(world, byPlayer.Entity, toolSlot, 1);
            world.PlaySoundAt(new AssetLocation(sound), blockSel.Position, 0.0, byPlayer, true, 16f, 1f);
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);
            return true;
        }

        /// <summary>
        /// Strips a leading "grown-" so, for example, "grown-oak" becomes "oak" and resolves
        /// "game:log-placed-oak-ud"; a missing block or id 0 gives null.
        /// </summary>
        protected static ItemStack GetLogOutput(IWorldAccessor world, string woodType, int quantity = 1)
        {
            if (woodType == null) return null;
            string woodName = woodType.StartsWith("grown-") ? woodType.Substring("grown-".Length) : woodType;
            var block = world.GetBlock(new AssetLocation($"game:log-placed-{woodName}-ud"));
            return block != null && block.Id != 0 ? new ItemStack(block, quantity) : null;
        }

        protected static ItemStack GetDebarkedLogOutput(IWorldAccessor world, string woodType, int quantity = 1)
        {
            if (woodType == null) return null;
            string woodName = woodType.StartsWith("grown-") ? woodType.Substring("grown-".Length) : woodType;
            var block = world.GetBlock(new AssetLocation($"game:debarkedlog-{woodName}-ud"));
            return block != null && block.Id != 0 ? new ItemStack(block, quantity) : null;
        }

        /// <summary>
        /// Same steps as ProduceOne, but removes two loaded pieces for a single output stack.
        /// </summary>
        protected static bool ProduceTwoConsumeTwo(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, BEWorkstation be, ItemSlot toolSlot, ItemStack output, string sound)
        {
            if (output == null) return false;
            if (world.Side != EnumAppSide.Server) { (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack); return true; }

            be.TakeOne();
            be.TakeOne();
            be.MarkDirty(true);
            SpawnTowardPlayer(world, byPlayer, blockSel.Position, output);
            toolSlot.Itemstack?.Collectible?.DamageItem(world, byPlayer.Entity, toolSlot, 1);
            world.PlaySoundAt(new AssetLocation(sound), blockSel.Position, 0.0, byPlayer, true, 16f, 1f);
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);
            return true;
        }

        /// <summary>
        /// Planks are items, so this looks them up with GetItem, while logs are looked up as
        /// blocks.
        /// </summary>
        protected static ItemStack GetPlankOutput(IWorldAccessor world, string woodType, int quantity)
        {
            if (woodType == null) return null;
            string woodName = woodType.StartsWith("grown-") ? woodType.Substring("grown-".Length) : woodType;
            var item = world.GetItem(new AssetLocation($"game:plank-{woodName}"));
            return item != null && item.Id != 0 ? new ItemStack(item, quantity) : null;
        }

        /// <summary>
        /// The entries are cached per block code path, so the scan over every collectible runs once
        /// per sawhorse type; the base workstation help is appended after them.
        /// </summary>
        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return ArrayExtensions.Append(ObjectCacheUtil.GetOrCreate(world.Api, $"loggingmod-wi-{Code.Path}", () =>
            {
                var axes = new List<ItemStack>();
                var saws = new List<ItemStack>();
                foreach (var coll in world.Collectibles)
                {
                    if (coll == null) continue;
                    // One collectible can appear in both lists if it reports as either tool; the
                    // axe list is reused for the debark entry.
                    if (coll.Tool == EnumTool.Axe) axes.Add(new ItemStack(coll, 1));
                    if (coll.Tool == EnumTool.Saw) saws.Add(new ItemStack(coll, 1));
                }
                return new WorldInteraction[]
                {
                    new WorldInteraction
                    {
                        ActionLangCode = "loggingmod:wi-sawhorse-load",
                        MouseButton = EnumMouseButton.Right,
                        Itemstacks = new ItemStack[] { new ItemStack(world.GetBlock(new AssetLocation("loggingmod:treetrunk-oak-xs-no-north")), 1) }
                    },
                    new WorldInteraction
                    {
                        ActionLangCode = "loggingmod:wi-sawhorse-unload",
                        MouseButton = EnumMouseButton.Right,
                        RequireFreeHand = true
                    },
                    new WorldInteraction { ActionLangCode = AxeLangCode, MouseButton = EnumMouseButton.Right, Itemstacks = axes.ToArray() },
                    new WorldInteraction { ActionLangCode = SawLangCode, MouseButton = EnumMouseButton.Right, Itemstacks = saws.ToArray() },
                    new WorldInteraction { ActionLangCode = DebarkLangCode, MouseButton = EnumMouseButton.Right, Itemstacks = axes.ToArray() }
                };
            }), base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
    }
}
