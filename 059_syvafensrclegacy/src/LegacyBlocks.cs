/*
 * Four Block subclasses swap legacy torch holders between empty and filled variants in place when
 * a player interacts with them, and decide what drops when they are broken. Empty variants take
 * one lit basic torch from the active hotbar slot and become the matching filled block. Filled
 * variants go back to the empty block and hand a new lit basic torch to the player, or spawn it at
 * the block if the inventory refuses it. The partner block codes must be registered under the
 * syvafen domain. Breaking any of them drops the oak holder item, and filled ones also drop one
 * torch.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    /// <summary>
    /// Hanging holder without a torch; interacting with a lit basic torch in the active hotbar slot
    /// fills it.
    /// </summary>
    internal class LegacyHangingHolderEmpty: Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block blockNow = world.BlockAccessor.GetBlock(pos);
            ItemSlot activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // Only the code path is compared, so the domain of the held item does not matter; the
            // == true turns a null anywhere in the chain into false, so an empty hand ends in
            // return false.
            if (activeHotbarSlot?.Itemstack?.Collectible?.Code.Path.Equals("torch-basic-lit-up") == true)
            {
                // The block at the position is read again and its first code part checked, so the
                // swap only happens when that block really is the empty hanging holder.
                if(blockNow?.FirstCodePart(0) == "hangingwoodenholderempty")
                {
                    // The target code is fixed, so every hanging holder fills to the same block
                    // whatever its own variant.
                    Block blockTo = world.GetBlock(new AssetLocation("syvafen:hangingwoodenholderfilled"));
                    world.BlockAccessor.SetBlock(blockTo.BlockId, pos);

                    // The torch is taken only after the swap, and MarkDirty flags the changed
                    // slot.
                    activeHotbarSlot.TakeOut(1);
                    activeHotbarSlot.MarkDirty();

                    var craftSound = new AssetLocation("syvafen:sounds/planks");
                    // The sound plays at the block position without pitch randomisation, with
                    // range 16 and volume 1.
                    world.PlaySoundAt(craftSound, pos.X, pos.Y, pos.Z, byPlayer, false, 16, 1);

                    // True reports the interaction as handled; any other case falls through to
                    // false.
                    return true;
                }
            }

            return false;
        }

        // upon break: drop the holder item
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            var block = world.BlockAccessor.GetBlock(pos);

            // This is the only drop looked up, so every hanging or standing legacy holder drops
            // the oak holder item whatever wood it was made from.
            string fallbackDrop = "syvafen:woodenholder-oak";

            var drop = world.GetItem(new AssetLocation(fallbackDrop));
            if (drop == null)
            {
                world.Logger.Notification("PribeTec: Missing drop item " + fallbackDrop + ", falling back to block itself.");
                // The fallback stack holds one block and ignores dropQuantityMultiplier.
                return new ItemStack[] { new ItemStack(block) };
            }

            // The cast truncates: a multiplier of 1.5 gives 1 item and 0.5 gives 0.
            return new ItemStack[] {
                new ItemStack(drop, (int)(1 * dropQuantityMultiplier)),
            };
        }
    }

    /// <summary>
    /// Hanging holder with a torch; any interaction on it empties it, whatever the player is
    /// holding.
    /// </summary>
    internal class LegacyHangingHolderFilled : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block blockNow = world.BlockAccessor.GetBlock(pos);
            ItemSlot activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // The returned torch is a new stack built here, because the filled block holds no
            // stack of its own.
            var torch = new ItemStack(api.World.GetBlock(new AssetLocation("torch-basic-lit-up")), 1);

            if (blockNow?.FirstCodePart(0) == "hangingwoodenholderfilled")
            {
                Block blockTo = world.GetBlock(new AssetLocation("syvafen:hangingwoodenholderempty"));
                world.BlockAccessor.SetBlock(blockTo.BlockId, pos);

                // If TryGiveItemstack returns false, the torch is spawned as an item entity at the
                // block's integer position.
                if (!byPlayer.InventoryManager.TryGiveItemstack(torch))
                    world.SpawnItemEntity(torch, pos.ToVec3d());

                var craftSound = new AssetLocation("syvafen:sounds/planks");
                world.PlaySoundAt(craftSound, pos.X, pos.Y, pos.Z, byPlayer, false, 16, 1);

                return true;
            }

            return false;
        }

        // upon break: drop the holder and the torch item
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            var block = world.BlockAccessor.GetBlock(pos);

            string fallbackDrop = "syvafen:woodenholder-oak";

            var drops = new List<ItemStack>();

            // The holder part matches the empty variant: oak item scaled by the multiplier, or the
            // block itself when that item is missing.
            var holderDrop = world.GetItem(new AssetLocation(fallbackDrop));
            if (holderDrop != null)
            {
                drops.Add(new ItemStack(holderDrop, (int)(1 * dropQuantityMultiplier)));
            }
            else
            {
                world.Logger.Notification("PribeTec: Missing drop item " + fallbackDrop + ", falling back to block itself.");
                drops.Add(new ItemStack(block));
            }

            // The torch is looked up as a block and added as exactly one whatever the multiplier;
            // if it is not found, only the holder drops.
            var torchBlock = world.GetBlock(new AssetLocation("torch-basic-lit-up"));
            if (torchBlock != null)
            {
                drops.Add(new ItemStack(torchBlock, 1));
            }
            else
            {
                world.Logger.Notification("PribeTec: Torch block not found! Check code name.");
            }

            return drops.ToArray();
        }
    }

    /// <summary>
    /// Standing holder without a torch; unlike the hanging one, it keeps its wood type across the
    /// swap.
    /// </summary>
    public class LegacyWoodenHolderEmpty : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block blockNow = world.BlockAccessor.GetBlock(pos);
            ItemSlot activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            if (activeHotbarSlot?.Itemstack?.Collectible?.Code.Path.Equals("torch-basic-lit-up") == true)
            {
                if (blockNow?.FirstCodePart(0) == "woodentorchholderempty")
                {
                    // Example: a block coded woodentorchholderempty-birch gives birch here and
                    // fills to syvafen:woodentorchholderfilled-birch.
                    string woodtype = blockNow.LastCodePart();

                    Block blockTo = world.GetBlock(new AssetLocation("syvafen:woodentorchholderfilled-" + woodtype));
                    world.BlockAccessor.SetBlock(blockTo.BlockId, pos);

                    // This swap plays no sound, unlike the hanging holder.
                    activeHotbarSlot.TakeOut(1);
                    activeHotbarSlot.MarkDirty();

                    return true;
                }
            }

            return false;
        }

        // upon break: drop the holder item
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            var block = world.BlockAccessor.GetBlock(pos);

            string fallbackDrop = "syvafen:woodenholder-oak";

            var drop = world.GetItem(new AssetLocation(fallbackDrop));
            if (drop == null)
            {
                world.Logger.Notification("PribeTec: Missing drop item " + fallbackDrop + ", falling back to block itself.");
                return new ItemStack[] { new ItemStack(block) };
            }

            return new ItemStack[] {
                new ItemStack(drop, (int)(1 * dropQuantityMultiplier)),
            };
        }
    }

    /// <summary>
    /// Legacy standing holder with a torch; removal requires a lit basic torch in hand, and the
    /// inserted torch is given back.
    /// </summary>
    public class LegacyWoodenHolderFilled : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block blockNow = world.BlockAccessor.GetBlock(pos);
            ItemSlot activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            if (activeHotbarSlot?.Itemstack?.Collectible?.Code.Path.Equals("torch-basic-lit-up") == true)
            {
                if (blockNow?.FirstCodePart(0) == "woodentorchholderfilled")
                {
                    string woodtype = blockNow.LastCodePart();

                    // The wood type carried over the same way, so a filled birch holder empties to
                    // woodentorchholderempty-birch.
                    Block blockTo = world.GetBlock(new AssetLocation("syvafen:woodentorchholderempty-" + woodtype));
                    world.BlockAccessor.SetBlock(blockTo.BlockId, pos);

                    // The torch in hand stays; the inserted one is given back or dropped.
                    var torch = new ItemStack(world.GetBlock(new AssetLocation("torch-basic-lit-up")), 1);
                    if (!byPlayer.InventoryManager.TryGiveItemstack(torch))
                        world.SpawnItemEntity(torch, pos.ToVec3d());

                    return true;
                }
            }

            return false;
        }

        // upon break: drop the holder and the torch item
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            var block = world.BlockAccessor.GetBlock(pos);

            string fallbackDrop = "syvafen:woodenholder-oak";

            var drops = new List<ItemStack>();

            var holderDrop = world.GetItem(new AssetLocation(fallbackDrop));
            if (holderDrop != null)
            {
                drops.Add(new ItemStack(holderDrop, (int)(1 * dropQuantityMultiplier)));
            }
            else
            {
                world.Logger.Notification("PribeTec: Missing drop item " + fallbackDrop + ", falling back to block itself.");
                drops.Add(new ItemStack(block));
            }

            // As with the hanging filled holder, the torch drop is one regardless of
            // dropQuantityMultiplier.
            var torchBlock = world.GetBlock(new AssetLocation("torch-basic-lit-up"));
            if (torchBlock != null)
            {
                drops.Add(new ItemStack(torchBlock, 1));
            }
            else
            {
                world.Logger.Notification("PribeTec: Torch block not found! Check code name.");
            }

            return drops.ToArray();
        }
    }
}
