/*
 * Firewood item whose interaction start does nothing while sneaking at a firepit, pit kiln or clay
 * oven. Otherwise it runs the item's collectible behaviors before the normal firewood handling.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace VSRoofing;

public class PatchedItemFirewood : ItemFirewood {
    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) {
        if (blockSel is not null && byEntity?.World is not null && byEntity.Controls.ShiftKey) {
            var firePitPosition = blockSel.Position;
            var block = byEntity.World.BlockAccessor.GetBlock(firePitPosition);
            if (block is BlockFirepit or BlockPitkiln or BlockClayOven) {
                // Returning here leaves handling as passed in, and no behavior or base logic runs
                // for that click.
                return;
            }
        }

        var behaviors = CollectibleBehaviors;
        var bh = EnumHandHandling.NotHandled;
        // Each behavior that does not pass through copies its hand handling out. PreventDefault
        // also stops the loop and skips the base call.
        foreach (var behavior in behaviors) {
            var enumHandled = EnumHandling.PassThrough;
            behavior.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref bh, ref enumHandled);
            if (enumHandled != EnumHandling.PassThrough) {
                handling = bh;
            }

            if (enumHandled == EnumHandling.PreventDefault) {
                return;
            }
        }

        base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
    }
}
