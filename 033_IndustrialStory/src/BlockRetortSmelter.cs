/*
 * Block side of the retort smelter, which works through the BlockEntityRetortSmelter at the same
 * position. On the client, OnLoaded builds the interaction help once and shares it among all
 * smelters; each help entry checks the block entity's molten-metal state and slot fill when shown.
 * OnBlockInteractStart tries three actions in order: placing a chimney above, tapping molten metal
 * with a hammer, then adding the held item. Breaking the block lets the block entity react first
 * and also breaks a chimney standing above it.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory;

/// <summary>
/// A smelter block: ore and catalyst are added by hand, the molten metal is tapped with a hammer on the output face,
/// and a chimney can be placed on top of it.
/// </summary>
public class BlockRetortSmelter : Block
{
    /// <summary>
    /// Stays null on the server, where GetPlacedBlockInteractionHelp then returns only the base
    /// help.
    /// </summary>
    private WorldInteraction[] interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        if (api.Side != EnumAppSide.Client) return;

        var capi = api as ICoreClientAPI;
        // The cache key makes all smelter blocks share one array, so the collectible scan below
        // runs only when that key is not yet cached.
        interactions = ObjectCacheUtil.GetOrCreate(api, "retortSmelterInteractions", () =>
        {
            // Ore: any collectible that has a matching retort recipe.
            var ore = new List<ItemStack>();
            var registry = api.ModLoader.GetModSystem<IndustrialStoryModSystem>()?.RetortRecipeRegistry;
            if (registry != null)
            {
                // Each collectible is tested as a one-item stack against the retort recipe
                // registry, and every match adds all of its handbook stacks. If the mod system or
                // its registry is missing, the ore list stays empty.
                foreach (var obj in api.World.Collectibles)
                {
                    var s = new ItemStack(obj, 1);
                    if (registry.GetMatchingRecipe(s) != null)
                    {
                        var stacks = obj.GetHandBookStacks(capi);
                        if (stacks != null) ore.AddRange(stacks);
                    }
                }
            }

            // Catalyst: charcoal powder.
            var catalyst = new List<ItemStack>();
            // If the charcoal powder item is not registered, the catalyst help entry shows no item
            // stacks.
            var charcoal = api.World.GetItem(new AssetLocation("game:powder-charcoal"));
            if (charcoal != null)
            {
                catalyst.Add(new ItemStack(charcoal));
            }

            return new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "blockhelp-retortsmelter-ore",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = ore.ToArray(),
                    GetMatchingStacks = (wi, bs, es) =>
                    {
                        if (!(api.World.BlockAccessor.GetBlockEntity(bs.Position) is BlockEntityRetortSmelter be)) return null;
                        if (be.HasMoltenMetal) return null;
                        // Ore help disappears once molten metal is present or the ore slot holds
                        // 120 or more; the catalyst entry below uses a limit of 12.
                        if (be.OreSlot.StackSize >= 120) return null;
                        return wi.Itemstacks;
                    }
                },
                new WorldInteraction
                {
                    ActionLangCode = "blockhelp-retortsmelter-catalyst",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = catalyst.ToArray(),
                    GetMatchingStacks = (wi, bs, es) =>
                    {
                        if (!(api.World.BlockAccessor.GetBlockEntity(bs.Position) is BlockEntityRetortSmelter be)) return null;
                        if (be.HasMoltenMetal) return null;
                        if (be.CatalystSlot.StackSize >= 12) return null;
                        return wi.Itemstacks;
                    }
                },
                new WorldInteraction
                {
                    ActionLangCode = "blockhelp-retortsmelter-tap",
                    HotKeyCode = "shift",
                    MouseButton = EnumMouseButton.Right,
                    GetMatchingStacks = (wi, bs, es) =>
                    {
                        if (!(api.World.BlockAccessor.GetBlockEntity(bs.Position) is BlockEntityRetortSmelter be)) return null;
                        if (!be.CanTap) return null;

                        // The hammer list is rebuilt from all collectibles each time the tap help
                        // is queried while tapping is possible.
                        var hammers = new List<ItemStack>();
                        foreach (var obj in api.World.Collectibles)
                        {
                            if (obj.Tool == EnumTool.Hammer)
                            {
                                hammers.Add(new ItemStack(obj, 1));
                            }
                        }
                        return hammers.ToArray();
                    }
                },
            };
        });
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityRetortSmelter;
        if (be == null) return base.OnBlockInteractStart(world, byPlayer, blockSel);

        // The held stack may be null. Chimney placement is checked first, so a held chimney is
        // placed above the smelter rather than offered to the block entity.
        var held = byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack;

        // Placing a chimney (multiblock building) above
        if (TryPlaceAbove(world, byPlayer, blockSel.Position, held, "brickfurnacechimney")) return true;

        // Shift + Hammer on output face → tap the molten metal
        if (byPlayer.Entity.Controls.ShiftKey && held?.Collectible?.Tool == EnumTool.Hammer)
        {
            // The facing comes from the last part of the block code. Tapping only counts on the
            // opposite face, so a block whose code ends in north is tapped on its south face.
            var block = BlockFacing.FromCode(LastCodePart(0));
            if (blockSel.Face == block.Opposite && be.CanTap)
            {
                be.TryTapMoltenMetal(byPlayer);
                return true;
            }
        }

        if (held != null)
        {
            // Holding Ctrl asks the block entity to add five items instead of one.
            if (be.TryAdd(byPlayer, byPlayer.Entity.Controls.CtrlKey ? 5 : 1))
            {
                if (world.Side == EnumAppSide.Client)
                {
                    (byPlayer as IClientPlayer).TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                }
                return true;
            }
        }

        // Returns true even when nothing was added, so the base interaction never runs once the
        // block entity exists.
        return true;
    }

    private bool TryPlaceAbove(IWorldAccessor world, IPlayer byPlayer, BlockPos pos, ItemStack heldStack, string codeFragment)
    {
        // Any held collectible whose code path contains the fragment qualifies. The block is then
        // looked up by that same code, and placement fails when no block matches or when the space
        // above cannot be replaced.
        if (heldStack == null || !heldStack.Collectible.Code.Path.Contains(codeFragment)) return false;

        BlockPos abovePos = pos.UpCopy();
        Block chimney = world.GetBlock(heldStack.Collectible.Code);
        if (chimney == null) return false;
        if (!world.BlockAccessor.GetBlock(abovePos).IsReplacableBy(chimney)) return false;

        world.BlockAccessor.SetBlock(chimney.BlockId, abovePos);
        world.PlaySoundAt(chimney.Sounds.Place, abovePos, 0.5, byPlayer);

        // Creative players keep the chimney item.
        if (byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
        {
            byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(1);
            byPlayer.InventoryManager.ActiveHotbarSlot.MarkDirty();
        }

        return true;
    }

    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
    {
        if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityRetortSmelter be)
        {
            // The block entity reacts to the break before the chimney above is removed and the
            // base break runs.
            be.OnBlockBroken(byPlayer);
        }

        BlockPos abovePos = pos.UpCopy();
        if (world.BlockAccessor.GetBlock(abovePos).Code.Path.Contains("brickfurnacechimney"))
        {
            world.BlockAccessor.BreakBlock(abovePos, byPlayer);
        }

        base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        // The smelter's own entries come first, followed by the base help.
        return interactions?.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer))
            ?? base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
    }
}
