/*
 * Implements a casting-sand block that hands right-clicks, breaking and neighbour changes to its
 * BlockEntityCastingSand. The client builds hint lists for shovels, ingots and a shift-click with
 * a free hand. While the entity holds poured metal, the block resists breaking when hot and drops
 * no sand item.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace IndustrialStory
{
    /// <summary>
    /// Block of packed casting sand. Interaction is handled by its BlockEntity,
    /// which holds the poured metal.
    /// </summary>
    public class BlockCastingSand : Block
    {
        WorldInteraction[] interactions;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Hints are built only on the client, so interactions stays null on the server and the
            // help method must only be called client-side.
            if (api.Side != EnumAppSide.Client) return;

            var ingots = new List<ItemStack>();
            var shovels = new List<ItemStack>();
            // Every loaded item is scanned once. Paths starting with "ingot-" feed the stamp hint,
            // and paths starting with "shovel-" feed the channel hint.
            foreach (var it in api.World.Items)
            {
                if (it?.Code?.Path?.StartsWith("ingot-") == true)
                    ingots.Add(new ItemStack(it));
                if (it?.Code?.Path?.StartsWith("shovel-") == true)
                    shovels.Add(new ItemStack(it));
            }

            interactions = new WorldInteraction[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "blockhelp-castingsand-channel",
                    MouseButton    = EnumMouseButton.Right,
                    Itemstacks     = shovels.ToArray(),
                },
                new WorldInteraction
                {
                    ActionLangCode = "blockhelp-castingsand-stamp",
                    MouseButton    = EnumMouseButton.Right,
                    Itemstacks     = ingots.ToArray(),
                },
                new WorldInteraction
                {
                    ActionLangCode = "blockhelp-castingsand-clear",
                    MouseButton    = EnumMouseButton.Right,
                    HotKeyCode     = "shift",
                    RequireFreeHand= true,
                },
            };
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityCastingSand;
            // Without an entity, the block falls back to plain block behaviour.
            if (be == null) return base.OnBlockInteractStart(world, byPlayer, blockSel);
            return be.OnPlayerInteract(byPlayer, blockSel);
        }

        /// <summary>
        /// Sand can't be broken while it carries hot metal.
        /// </summary>
        public override float GetResistance(IBlockAccessor blockAccessor, BlockPos pos)
        {
            var be = blockAccessor.GetBlockEntity(pos) as BlockEntityCastingSand;
            // Both conditions must hold. For example, FillLevel 3 at 150° gives the
            // near-unbreakable 999999, while the same fill at 80° or an empty mold at any heat
            // uses the normal resistance.
            if (be != null && be.FillLevel > 0 && be.Temperature > 100f)
                return 999999f;
            return base.GetResistance(blockAccessor, pos);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            var be = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityCastingSand;
            // An empty mold drops exactly one of this block, so BlockDynamicCastingSand drops
            // itself rather than the base variant.
            if (be != null && be.FillLevel > 0)   // mold holds metal: no sand item
                return new ItemStack[0];
            return new ItemStack[] { new ItemStack(this) };
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            (world.BlockAccessor.GetBlockEntity(pos) as BlockEntityCastingSand)?.OnBlockBroken(byPlayer);
            // The entity is notified before base removal, while it still exists at pos.
            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            // Connections are recomputed after any neighbour change, so channels follow placed or
            // removed adjacent sand.
            base.OnNeighbourBlockChange(world, pos, neibpos);
            (world.BlockAccessor.GetBlockEntity(pos) as BlockEntityCastingSand)?.UpdateConnections();
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
    }
}
