/*
 * Upgrades an advanced sawhorse frame when a player right-clicks it holding at least four iron
 * rods. On the server it resolves the multiblock's controller block and picks the frame B variant
 * for its wood and facing, with oak-north as the fallback. It then takes the rods and replaces
 * both controller and forward filler with that block. Breaking the frame gives fixed plank and
 * plate drops.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace LoggingMod;

public class BlockAdvancedSawhorseFrameA : Block
{
    private const int RequiredRods = 4;

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        var slot = byPlayer.InventoryManager.ActiveHotbarSlot;

        // The item and count checks run on both sides, so the client plays the animation only when
        // the server would also proceed.
        if (slot?.Itemstack?.Collectible?.Code?.Path != "rod-iron") return false;
        if ((slot?.StackSize ?? 0) < RequiredRods) return false;

        if (world.Side == EnumAppSide.Server)
        {
            var controllerPos = SawhorseFrameHelpers.ResolveControllerPos(world, blockSel.Position, "advancedsawhorseframea");
            var controller = world.BlockAccessor.GetBlock(controllerPos);
            // Interaction fails when the resolved position does not hold a frame A controller.
            if (!controller.Code.Path.StartsWith("advancedsawhorseframea")) return false;

            var wood = controller.Variant.ContainsKey("wood") ? controller.Variant["wood"] : "oak";
            var facing = SawhorseFrameHelpers.ResolveFacing(controller, byPlayer);

            var rodBlock = world.GetBlock(new AssetLocation($"loggingmod:advancedsawhorseframeb-{wood}-{facing.Code}"))
                          ?? world.GetBlock(new AssetLocation("loggingmod:advancedsawhorseframeb-oak-north"));
            if (rodBlock == null || rodBlock.Id == 0) return false;

            // Rods are taken only after a valid target block was found, so a failed lookup costs
            // nothing.
            slot!.TakeOut(RequiredRods);
            slot.MarkDirty();

            var fillerPos = SawhorseFrameHelpers.GetFillerPosForward(controllerPos, facing);
            SawhorseFrameHelpers.ReplaceMultiblock(world, byPlayer, controllerPos, fillerPos, rodBlock, "sounds/block/metal");
        }

        // The first-person animation is played only for client players.
        if (byPlayer is IClientPlayer clientPlayer)
        {
            clientPlayer.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
        }

        return true;
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        // Drops are always 36 planks of the frame's wood and 2 iron plates. An item whose lookup
        // returns null is left out.
        var wood = world.BlockAccessor.GetBlock(pos).Variant.ContainsKey("wood") ? world.BlockAccessor.GetBlock(pos).Variant["wood"] : "oak";
        var plank = world.GetItem(new AssetLocation($"game:plank-{wood}"));
        var plate = world.GetItem(new AssetLocation("game:metalplate-iron"));

        var drops = new List<ItemStack>();
        if (plank != null) drops.Add(new ItemStack(plank, 36));
        if (plate != null) drops.Add(new ItemStack(plate, 2));
        return drops.ToArray();
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        var rod = world.GetItem(new AssetLocation("game:rod-iron"));
        return new WorldInteraction[]
        {
            new()
            {
                ActionLangCode = "loggingmod:wi-advancedsawhorseframea-rod",
                MouseButton = EnumMouseButton.Right,
                Itemstacks = rod != null ? new ItemStack[] { new(rod, RequiredRods) } : Array.Empty<ItemStack>(),
            }
        };
    }
}
