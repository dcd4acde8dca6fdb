/*
 * Makes a small smelter block that players fill, light and tap. A click on the block first tries
 * to stack a chimney or retort smelter on top. Failing that, a sneaking hammer click on the back
 * face taps molten metal. Otherwise a held item is loaded while the smelter is not burning.
 * Ignition goes through `IIgnitable`: the block entity decides whether lighting is allowed, and
 * lighting starts once it has been held for more than 3 seconds. Placing or breaking the block
 * asks casting sand diagonally below it to update its connections. Breaking it also breaks a
 * chimney or smelter stacked above. On the client, interaction hints are built once and shared
 * through the object cache.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    /// <summary>
    /// Small Smelter block.
    /// </summary>
    public class BlockSmallSmelter : Block, IIgnitable
    {
        /// <summary>
        /// This field is assigned only on the client in `OnLoaded`. On the server it keeps its
        /// default value.
        /// </summary>
        private WorldInteraction[] interactions = null!;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // Interaction help is only shown by the client, so the server skips building the
            // collectible scans below.
            if (api.Side != EnumAppSide.Client) return;

            ICoreClientAPI capi = api as ICoreClientAPI;
            // The cache key is a constant, so the list is built on the first load and then shared
            // by every small smelter block.
            interactions = ObjectCacheUtil.GetOrCreate(api, "smallSmelterInteractions",
                () =>
                {
                    var miningStacks = new List<ItemStack>();
                    var fuelStacks   = new List<ItemStack>();
                    var igniteStacks = BlockBehaviorCanIgnite.CanIgniteStacks(api, false);

                    // Use both registries to find which items the smelter can process
                    var me = api.ModLoader.GetModSystem<IndustrialStoryModSystem>();
                    var smelterReg  = me?.SmelterRecipeRegistry;
                    var bloomReg    = me?.BloomeryRecipeRegistry;

                    // A collectible counts as processable if either registry has a recipe matching
                    // a single unit of it. A missing mod system or registry just yields no
                    // matches.
                    foreach (CollectibleObject obj in api.World.Collectibles)
                    {
                        var dummyStack = new ItemStack(obj, 1);
                        if (smelterReg?.GetMatchingRecipe(dummyStack) != null
                            || bloomReg?.GetMatchingRecipe(dummyStack) != null)
                        {
                            List<ItemStack> matchingStacks = obj.GetHandBookStacks(capi);
                            if (matchingStacks != null) miningStacks.AddRange(matchingStacks);
                        }
                    }

                    foreach (CollectibleObject obj in api.World.Collectibles)
                    {
                        // Fuel must burn at 1000 degrees or more and for longer than 20. For
                        // example, 1000° for 21 qualifies, while 1200° for exactly 20 does not.
                        if (obj.CombustibleProps != null && obj.CombustibleProps.BurnTemperature >= 1000 && obj.CombustibleProps.BurnDuration > 20)
                        {
                            List<ItemStack> matchingStacks = obj.GetHandBookStacks(capi);
                            if (matchingStacks != null) fuelStacks.AddRange(matchingStacks);
                        }
                    }

                    WorldInteraction[] smallSmelterInteractions =
                    [
                        new WorldInteraction
                        {
                            ActionLangCode = "blockhelp-smallsmelter-ore",
                            HotKeyCode     = null,
                            MouseButton    = EnumMouseButton.Right,
                            Itemstacks     = miningStacks.ToArray(),
                            GetMatchingStacks = getMatchingStacks
                        },
                        new WorldInteraction
                        {
                            ActionLangCode = "blockhelp-smallsmelter-fuel",
                            HotKeyCode     = null,
                            MouseButton    = EnumMouseButton.Right,
                            Itemstacks     = fuelStacks.ToArray(),
                            GetMatchingStacks = getMatchingStacks
                        },
                        new WorldInteraction
                        {
                            ActionLangCode = "blockhelp-smallsmelter-ignite",
                            HotKeyCode     = "shift",
                            MouseButton    = EnumMouseButton.Right,
                            Itemstacks     = igniteStacks.ToArray(),
                            GetMatchingStacks = (wi, bs, es) =>
                            {
                                // The ignite hint appears only while the smelter allows ignition
                                // and is not already burning. Returning null hides it.
                                BlockEntity be = api.World.BlockAccessor.GetBlockEntity(bs.Position);
                                if (be is BlockEntitySmallSmelter ss && ss.CanIgnite() && !ss.IsBurning)
                                    return wi.Itemstacks;
                                return null;
                            }
                        },
                        new WorldInteraction
                        {
                            ActionLangCode = "blockhelp-smallsmelter-tap",
                            HotKeyCode     = "shift",
                            MouseButton    = EnumMouseButton.Right,
                            GetMatchingStacks = (wi, bs, es) =>
                            {
                                // The tap hint lists every hammer, rescanning all collectibles on
                                // each call. It is shown only while the block entity reports it
                                // can be tapped.
                                BlockEntity be = api.World.BlockAccessor.GetBlockEntity(bs.Position);
                                if (be is BlockEntitySmallSmelter ss && ss.CanTap)
                                {
                                    var stacks = new List<ItemStack>();
                                    foreach (var obj in api.World.Collectibles)
                                    {
                                        if (obj.Tool == EnumTool.Hammer)
                                            stacks.Add(new ItemStack(obj));
                                    }
                                    return stacks.ToArray();
                                }
                                return null;
                            }
                        }
                    ];
                    return smallSmelterInteractions;
                });
        }

        /// <summary>
        /// This filter narrows a hint's stacks to those the block entity would accept right now. It
        /// returns null without a smelter entity or a stack list, and an empty array if nothing
        /// fits.
        /// </summary>
        private ItemStack[] getMatchingStacks(WorldInteraction wi,
                                               BlockSelection blockSelection,
                                               EntitySelection entitySelection)
        {
            BlockEntity be = api.World.BlockAccessor.GetBlockEntity(blockSelection.Position);
            if (be is not BlockEntitySmallSmelter ss || wi.Itemstacks.Length == 0)
                return null;

            var matches = new List<ItemStack>();
            foreach (ItemStack stack in wi.Itemstacks)
            {
                if (ss.CanAdd(stack))
                    matches.Add(stack);
            }
            return matches.ToArray();
        }

        // ---------------------------------------------------------------
        // IIgnitable
        // ---------------------------------------------------------------

        EnumIgniteState IIgnitable.OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting)
            => EnumIgniteState.NotIgnitable;

        /// <summary>
        /// Without a smelter, or when the block entity refuses ignition, the result also stops
        /// default handling. Otherwise holding the igniter for up to 3 seconds keeps it charging;
        /// at 3.2 seconds it returns `IgniteNow`.
        /// </summary>
        public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
        {
            if (byEntity.World.BlockAccessor.GetBlockEntity(pos) is not BlockEntitySmallSmelter ss
                || !ss.CanIgnite())
                return EnumIgniteState.NotIgnitablePreventDefault;

            return secondsIgniting <= 3 ? EnumIgniteState.Ignitable : EnumIgniteState.IgniteNow;
        }

        public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
        {
            // Marking the event as handled stops default behaviour. The actual lighting is left to
            // the block entity.
            handling = EnumHandling.PreventDefault;
            (byEntity.World.BlockAccessor.GetBlockEntity(pos) as BlockEntitySmallSmelter)?.TryIgnite();
        }

        // ---------------------------------------------------------------
        // Interaction
        // ---------------------------------------------------------------

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Without the smelter block entity, the click goes to the default block handling.
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntitySmallSmelter be)
                return base.OnBlockInteractStart(world, byPlayer, blockSel);

            // --- Place a chimney / smelter above ---
            ItemStack heldStack = byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack;
            // Stacking is tried before tapping or loading. This way a held chimney or retort
            // smelter is placed and never treated as a charge.
            if (TryPlaceAbove(world, byPlayer, blockSel.Position, heldStack, "brickfurnacechimney")) return true;
            if (TryPlaceAbove(world, byPlayer, blockSel.Position, heldStack, "retortsmelter")) return true;

            // --- Tap molten metal (hammer on the back face, sneaking) ---
            if (byPlayer.Entity.Controls.ShiftKey && heldStack?.Collectible.Tool == EnumTool.Hammer)
            {
                // The facing comes from the last code part, and tapping requires clicking the
                // opposite face. A block whose code ends in "-north" is tapped on its south face.
                BlockFacing facing = BlockFacing.FromCode(LastCodePart());
                if (blockSel.Face == facing.Opposite && be.CanTap)
                {
                    be.TryTapMoltenMetal(byPlayer);
                    return true;
                }
            }

            // --- Load / charge oven ---
            if (heldStack != null && !be.IsBurning)
            {
                // Holding Ctrl tries to add 5 items at once; otherwise 1. Loading is skipped
                // entirely while the smelter burns.
                int qty = byPlayer.Entity.Controls.CtrlKey ? 5 : 1;
                if (be.TryAdd(byPlayer, qty))
                {
                    if (world.Side == EnumAppSide.Client)
                        (byPlayer as IClientPlayer).TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                    return true;
                }
            }

            // Even if nothing was placed, tapped or loaded, the click is reported as handled. So a
            // present smelter entity never falls back to the default interaction.
            return true;
        }

        /// <summary>
        /// Places a structure (chimney or smelter) one block above the small smelter.
        /// Returns true if the placement succeeded.
        /// </summary>
        private bool TryPlaceAbove(IWorldAccessor world, IPlayer byPlayer,
                                    BlockPos pos, ItemStack heldStack, string codeFragment)
        {
            // Only items whose code path contains the fragment are considered, and the held
            // collectible must resolve to a block. A non-block item with a matching name returns
            // false.
            if (heldStack == null || !heldStack.Collectible.Code.Path.Contains(codeFragment))
                return false;

            BlockPos abovePos = pos.UpCopy();
            Block stackBlock = world.GetBlock(heldStack.Collectible.Code);
            if (stackBlock == null) return false;

            // The space above must accept replacement by the block being placed.
            if (!world.BlockAccessor.GetBlock(abovePos).IsReplacableBy(stackBlock))
                return false;

            // The block is written straight into the position above with its place sound. One item
            // is consumed from the active slot, except in creative mode.
            world.BlockAccessor.SetBlock(stackBlock.BlockId, abovePos);
            world.PlaySoundAt(stackBlock.Sounds.Place, abovePos, 0.5, byPlayer);

            if (byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
            {
                byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(1);
                byPlayer.InventoryManager.ActiveHotbarSlot.MarkDirty();
            }
            return true;
        }

        // ---------------------------------------------------------------
        // Break / Place: keep neighbour casting-sand blocks in sync.
        // ---------------------------------------------------------------

        /// <summary>
        /// Called when the block is broken. Passes the break on to the BE,
        /// notifies any adjacent casting-sand BEs below so they update their
        /// connections, and breaks a chimney or smelter stacked above.
        /// </summary>
        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos,
                                           IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // The block entity handles the break first, while it still exists, because
            // `base.OnBlockBroken` at the end removes the block and its entity.
            if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntitySmallSmelter smelter)
                smelter.OnBlockBroken(byPlayer, dropQuantityMultiplier);

            NotifyChannelsBelow(world, pos);

            // Break any smelter structure stacked above (chimney or smelter)
            BlockPos abovePos = pos.UpCopy();
            Block aboveBlock  = world.BlockAccessor.GetBlock(abovePos);
            // Chimneys match anywhere in the code path, while smelters must start with
            // "retortsmelter". Both are broken with the same player so their own drop rules apply.
            if (aboveBlock.Code.Path.Contains("brickfurnacechimney"))
                world.BlockAccessor.BreakBlock(abovePos, byPlayer);
            else if (aboveBlock.Code.Path.StartsWith("retortsmelter"))
                world.BlockAccessor.BreakBlock(abovePos, byPlayer);

            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        }

        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer,
                                          BlockSelection blockSel, ItemStack byItemStack)
        {
            // Neighbours are notified only after a successful placement, so a failed placement
            // leaves casting sand untouched.
            bool placed = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);
            if (placed)
                NotifyChannelsBelow(world, blockSel.Position);
            return placed;
        }

        /// <summary>
        /// Asks every adjacent-below position's BlockEntityCastingSand (if any)
        /// to re-evaluate its connections.
        /// </summary>
        private void NotifyChannelsBelow(IWorldAccessor world, BlockPos smelterPos)
        {
            // These are the four horizontal neighbours one level down, not the block directly
            // below. Each `...Copy()` gives a new position, which `Down()` then moves, so
            // `smelterPos` itself is left unchanged.
            BlockPos[] positions = new[]
            {
                smelterPos.NorthCopy().Down(),
                smelterPos.SouthCopy().Down(),
                smelterPos.EastCopy().Down(),
                smelterPos.WestCopy().Down()
            };

            foreach (BlockPos castPos in positions)
            {
                if (world.BlockAccessor.GetBlockEntity(castPos) is BlockEntityCastingSand castingSand)
                    castingSand.UpdateConnections();
            }
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            // The smelter's own hints come first, followed by whatever the base block adds.
            return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
    }
}
