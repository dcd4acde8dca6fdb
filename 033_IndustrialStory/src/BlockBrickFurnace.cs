/*
 * Implements a brick furnace block that takes a chimney block on top, can be lit by the game's
 * ignition system and passes other right-clicks to its BlockEntityBrickFurnace. Ignition is
 * allowed only when the entity is not burning and its first inventory slot holds something. While
 * the furnace burns, it reports smoke and can itself light held stacks. Breaking the furnace also
 * breaks a chimney found directly above it.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    // Brick furnace. IIgnitable lets it be lit with any igniting item once it holds fuel.
    // The chimney block goes on top.
    public class BlockBrickFurnace : Block, IIgnitable, ISmokeEmitter
    {
        WorldInteraction[] interactions;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // The hint array is cached on the api under a fixed key, so it is built once and
            // shared by every furnace block.
            interactions = ObjectCacheUtil.GetOrCreate(api, "brickfurnaceInteractions", () => {
                List<ItemStack> canigniteStacks = BlockBehaviorCanIgnite.CanIgniteStacks(api, true);
                return new WorldInteraction[]
                {
                    new WorldInteraction
                    {
                        ActionLangCode = "blockhelp-firepit-ignite",
                        MouseButton = EnumMouseButton.Right,
                        Itemstacks = canigniteStacks.ToArray(),
                        GetMatchingStacks = (wi, bs, es) => {
                            var f = api.World.BlockAccessor.GetBlockEntity(bs.Position) as BlockEntityBrickFurnace;
                            bool canIgnite = f != null && !f.IsBurning && !f.inventory[0].Empty;
                            // Returning null hides the ignite hint whenever OnTryIgniteBlock would
                            // refuse: no entity, already burning, or an empty fuel slot.
                            if (!canIgnite) return null;
                            return wi.Itemstacks;
                        }
                    },
                };
            });
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            var held = byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack;
            // Chimney placement is checked first, so a held chimney is placed and never treated as
            // fuel or an igniter.
            if (TryPlaceAbove(world, byPlayer, blockSel.Position, held, "brickfurnacechimney")) return true;

            var f = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityBrickFurnace;
            if (f != null && held != null)
            {
                var st = OnTryIgniteBlock(byPlayer.Entity, blockSel.Position, 0);
                // When the furnace can be lit and the held item is an igniter, returning false
                // leaves the click unhandled here, so the item's own ignite handling runs instead
                // of the furnace GUI.
                if ((st == EnumIgniteState.Ignitable || st == EnumIgniteState.IgniteNow)
                    && (held.Collectible.HasBehavior<BlockBehaviorCanIgnite>() || held.Collectible.Attributes?.IsTrue("flameable") == true))
                    return false;
            }

            if (f != null) return f.OnPlayerRightClick(byPlayer, blockSel);

            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        // place the chimney block onto the furnace's top
        bool TryPlaceAbove(IWorldAccessor world, IPlayer byPlayer, BlockPos pos, ItemStack heldStack, string codeFragment)
        {
            // This is a substring match on the held item's path, so any item whose path contains
            // the fragment qualifies.
            if (heldStack == null || !heldStack.Collectible.Code.Path.Contains(codeFragment)) return false;
            var postos = pos.UpCopy(1);
            // The block to place is looked up by the held item's own code, so the item must share
            // its code with a registered block.
            var block = world.GetBlock(heldStack.Collectible.Code);
            if (block == null) return false;
            // The target cell must be replaceable by the chimney, for example an empty space, or
            // nothing is placed or consumed.
            if (!world.BlockAccessor.GetBlock(postos).IsReplacableBy(block)) return false;
            world.BlockAccessor.SetBlock(block.BlockId, postos);
            world.PlaySoundAt(block.Sounds.Place, postos, 0.5, byPlayer, 1f);
            // In creative mode the chimney is placed without using up the held item.
            if (byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
            {
                byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(1);
                byPlayer.InventoryManager.ActiveHotbarSlot.MarkDirty();
            }
            return true;
        }

        public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
        {
            var f = api.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityBrickFurnace;
            if (f == null) return EnumIgniteState.NotIgnitable;
            // PreventDefault keeps a second ignition attempt on an already-burning furnace from
            // falling through to default handling.
            if (f.IsBurning) return EnumIgniteState.NotIgnitablePreventDefault;
            if (f.inventory[0].Empty) return EnumIgniteState.NotIgnitable;   // nothing to burn
            return EnumIgniteState.IgniteNow;
        }

        public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
        {
            handling = EnumHandling.PreventDefault;
            var f = api.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityBrickFurnace;
            if (f != null && !f.IsBurning) f.TryIgnite();
        }

        /// <summary>
        /// This is the reverse case, lighting a held stack from the furnace: only a burning furnace
        /// works, and it reports Ignitable for the first 2 seconds and IgniteNow after that.
        /// </summary>
        EnumIgniteState IIgnitable.OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting)
        {
            var f = api.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityBrickFurnace;
            if (f == null || !f.IsBurning) return EnumIgniteState.NotIgnitable;
            if (secondsIgniting <= 2f) return EnumIgniteState.Ignitable;
            return EnumIgniteState.IgniteNow;
        }

        public bool EmitsSmoke(BlockPos pos)
        {
            var f = api.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityBrickFurnace;
            return f != null && f.IsBurning;
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // also break the chimney block if one is on top
            var above = pos.UpCopy(1);
            // A substring check, so any block whose path contains the chimney fragment above the
            // furnace is broken along with it.
            if (world.BlockAccessor.GetBlock(above).Code.Path.Contains("brickfurnacechimney"))
                world.BlockAccessor.BreakBlock(above, byPlayer, 1);

            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            // Furnace hints come first, followed by the base block's hints.
            return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
    }
}
