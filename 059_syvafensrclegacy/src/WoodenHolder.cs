/*
 * An item that places the empty torch holder fitting the clicked face and its own plank type. When
 * used on a solid face, it fills the air cell next to that face and uses up one item. A top face
 * gives a ground holder, a bottom face a hanging holder, and the four side faces a wall holder
 * facing away from the clicked block. Placing stops with a logged notice when nothing is selected,
 * the face is not solid or the holder code is not registered. It stops silently when a land claim
 * refuses access or the target cell is not air.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;


namespace syvafen.src.legacy
{
    internal class WoodenHolder: Item
    {
        // generates the empty holder code based on face + woodtype
        private string GetHolderCode(BlockSelection blockSel, ItemSlot slot)
        {
            // The item must have a plank variant. Example: plank oak on a north face gives
            // syvafen:wallempty-north-oak, the side-then-plank order that WallEmpty reads.
            string plankType = slot.Itemstack.Collectible.Variant["plank"];
            string holderCode = "";

            switch (blockSel.Face.Code)
            {
                case "up":
                    holderCode = "syvafen:groundempty-" + plankType;
                    break;
                case "down":
                    holderCode = "syvafen:hangingempty-" + plankType;
                    break;
                case "north":
                    holderCode = "syvafen:wallempty-north-" + plankType;
                    break;
                case "south":
                    holderCode = "syvafen:wallempty-south-" + plankType;
                    break;
                case "east":
                    holderCode = "syvafen:wallempty-east-" + plankType;
                    break;
                case "west":
                    holderCode = "syvafen:wallempty-west-" + plankType;
                    break;
            }

            return holderCode;
        }

        // upon interact: set the block
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // The base handling runs first, and handling is only set to PreventDefault later if a
            // holder is placed.
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);

            if (blockSel == null || blockSel.Face == null)
            {
                byEntity.Api.Logger.Notification("Block selection or face is null!");
                return;
            }

            // check if the block being selected is solid
            Block blockTo = byEntity.World.BlockAccessor.GetBlock(blockSel.Position);
            // Face.Index picks the clicked face of the target block, so a block whose clicked side
            // is not solid is rejected before any code is built.
            if (!blockTo.SideSolid[blockSel.Face.Index])
            {
                byEntity.Api.Logger.Notification($"Cannot attach to {blockTo.Code}, the {blockSel.Face.Code} side is not solid.");
                return;
            }

            string blockCode = GetHolderCode(blockSel, slot);
            api.Logger.Notification("PribeTec: Holder type = " + blockCode);

            // The holder goes into the cell next to the clicked face, so a wall holder's side
            // equals that face and its support lies opposite, which is what the wall holders'
            // neighbour check expects.
            BlockPos pos = blockSel.Position.AddCopy(blockSel.Face);
            var blockFrom = byEntity.World.BlockAccessor.GetBlock(new AssetLocation(blockCode));

            if (blockFrom == null)
            {
                byEntity.Api.Logger.Notification("Missing block for " + blockCode);
                return;
            }

            // Entities that are not players skip the land claim check.
            IPlayer byPlayer = (byEntity as EntityPlayer)?.Player;
            if (byPlayer != null && !byEntity.World.Claims.TryAccess(byPlayer, pos, EnumBlockAccessFlags.BuildOrBreak))
            {
                return;
            }

            // Only an air cell (id 0) is filled; otherwise nothing is placed and handling is left
            // as the base set it.
            if (byEntity.World.BlockAccessor.GetBlock(pos).BlockId == 0)
            {
                byEntity.World.BlockAccessor.SetBlock(blockFrom.BlockId, pos);

                slot.TakeOut(1);
                slot.MarkDirty();

                handling = EnumHandHandling.PreventDefault;
            }
        }

        /// <summary>
        /// Only delegates to the base class; placement happens entirely on interact start.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);
        }
    }
}
