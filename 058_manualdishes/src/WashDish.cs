/*
 * Turns a held dish into its empty version on the server, after the client sends an empty request.
 * For a meal or cooked-container block it resolves the empty block named by the eatenBlock or
 * emptiedBlockCode attribute. It then takes one item from the slot and handles its contents:
 * rotten contents return their rot to the player, otherwise they burst into cube particles. The
 * empty block goes back into the slot or is handed over, and both branches end by broadcasting the
 * hotbar slot.
 */
using System;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace manualdishes;

public static class WashDish
{
    public static void RequestWash(ICoreClientAPI capi)
    {
        Network.SendWashRequest(capi);
    }

    public static void OnWashRequest(IServerPlayer fromPlayer, Network.WashDishRequestPacket packet)
    {
        if (fromPlayer == null) return;
        if (fromPlayer.Entity == null) return;

        var world = fromPlayer.Entity.World;
        if (world == null) return;

        var slot = fromPlayer.InventoryManager.ActiveHotbarSlot;
        if (slot == null) return;

        var stack = slot.Itemstack;
        if (stack == null) return;
        if (stack.StackSize <= 0) return;

        //wash meals (pie, porridge, stew)
        if (stack.Block is BlockMeal meal)
        {
            // A missing attribute or an unresolvable block stops the wash before anything leaves
            // the slot, so the player keeps the meal.
            var eatenBlockLoc = AssetLocation.CreateOrNull(meal.Attributes?["eatenBlock"]?.AsString());
            if (eatenBlockLoc == null) return;

            var eatenBlock = world.GetBlock(eatenBlockLoc);
            if (eatenBlock == null) return;

            //consume 1 item
            ItemStack singleMeal;
            bool replaceActiveSlot;

            // With one item the original stack is reused and later overwritten in place. With
            // more, one is split off: a slot of 3 pies becomes 2, and the empty dish goes to the
            // inventory instead.
            if (slot.Empty || slot.StackSize == 1)
            {
                singleMeal = stack;
                replaceActiveSlot = true;
            }
            else
            {
                singleMeal = slot.TakeOut(1);
                slot.MarkDirty();
                replaceActiveSlot = false;
            }

            //handle rotten cascade
            var contents = meal.GetNonEmptyContents(world, singleMeal) ?? Array.Empty<ItemStack>();
            // For rotten contents only stacks whose code path is exactly rot are returned; all
            // other contents vanish with the meal.
            if (contents.Length > 0 && MealMeshCache.ContentsRotten(contents))
            {
                foreach (var c in contents)
                {
                    if (c != null && c.StackSize > 0 && c.Collectible?.Code?.Path == "rot")
                    {
                        var toGive = c.Clone();
                        // TryGiveItemstack may place only part of the clone; any remainder is
                        // dropped at the player's position.
                        if (!fromPlayer.InventoryManager.TryGiveItemstack(toGive, true) && toGive.StackSize > 0)
                        {
                            world.SpawnItemEntity(toGive, fromPlayer.Entity.ServerPos.XYZ);
                        }
                    }
                }
            }
            else if (contents.Length > 0)
            {
                // One random content stack supplies the texture for 25 cube particles spawned at
                // the player's position.
                var particle = contents[world.Rand.Next(contents.Length)];
                if (particle != null)
                {
                    world.SpawnCubeParticles(
                        fromPlayer.Entity.ServerPos.XYZ,
                        particle,
                        0.3f,
                        25,
                        1f
                    );
                }
            }

            //give back/replace with empty dish
            if (replaceActiveSlot)
            {
                // Overwriting the slot replaces the meal stack itself, which is how the single
                // meal is consumed.
                slot.Itemstack = new ItemStack(eatenBlock, 1);
                slot.MarkDirty();
            }
            else
            {
                var emptyDish = new ItemStack(eatenBlock, 1);
                // The empty dish is dropped at the player if it cannot go into the inventory.
                if (!fromPlayer.InventoryManager.TryGiveItemstack(emptyDish, true))
                {
                    world.SpawnItemEntity(emptyDish, fromPlayer.Entity.ServerPos.XYZ);
                }
            }

            // Sends the changed hotbar slot out so other clients see the new held item.
            fromPlayer.InventoryManager.BroadcastHotbarSlot();
        }

        // wash cooked container (soups, stews)
        else if (stack.Block is BlockCookedContainerBase cookedContainer)
        {
            // Cooked containers read emptiedBlockCode instead of eatenBlock but otherwise follow
            // the same steps as meals.
            var emptiedBlockLoc = AssetLocation.CreateOrNull(cookedContainer.Attributes?["emptiedBlockCode"]?.AsString());
            if (emptiedBlockLoc == null) return;

            var emptiedBlock = world.GetBlock(emptiedBlockLoc);
            if (emptiedBlock == null) return;

            //consume 1 item
            ItemStack singleContainer;
            bool replaceActiveSlot;

            if (slot.Empty || slot.StackSize == 1)
            {
                singleContainer = stack;
                replaceActiveSlot = true;
            }
            else
            {
                // For example, a stack of 2 pots becomes 1, and the emptied pot is given
                // separately.
                singleContainer = slot.TakeOut(1);
                slot.MarkDirty();
                replaceActiveSlot = false;
            }

            //handle rotten cascade
            var contents = cookedContainer.GetNonEmptyContents(world, singleContainer) ?? Array.Empty<ItemStack>();
            if (contents.Length > 0 && MealMeshCache.ContentsRotten(contents))
            {
                foreach (var c in contents)
                {
                    if (c != null && c.StackSize > 0 && c.Collectible?.Code?.Path == "rot")
                    {
                        var toGive = c.Clone();
                        // On partial placement only the leftover stack is dropped.
                        if (!fromPlayer.InventoryManager.TryGiveItemstack(toGive, true) && toGive.StackSize > 0)
                        {
                            world.SpawnItemEntity(toGive, fromPlayer.Entity.ServerPos.XYZ);
                        }
                    }
                }
            }
            else if (contents.Length > 0)
            {
                var particle = contents[world.Rand.Next(contents.Length)];
                if (particle != null)
                {
                    world.SpawnCubeParticles(
                        fromPlayer.Entity.ServerPos.XYZ,
                        particle,
                        0.3f,
                        25,
                        1f
                    );
                }
            }

            //give back/replace with empty dish
            if (replaceActiveSlot)
            {
                slot.Itemstack = new ItemStack(emptiedBlock, 1);
                slot.MarkDirty();
            }
            else
            {
                var emptyDish = new ItemStack(emptiedBlock, 1);
                if (!fromPlayer.InventoryManager.TryGiveItemstack(emptyDish, true))
                {
                    world.SpawnItemEntity(emptyDish, fromPlayer.Entity.ServerPos.XYZ);
                }
            }

            fromPlayer.InventoryManager.BroadcastHotbarSlot();
        }
    }
}
