/*
 * Places wooden torch holder blocks from a held item. The clicked block face chooses both the
 * neighboring position and which empty holder block goes there. Placement needs three things: the
 * clicked block must be solid on that face, a player must have build access at the target, and the
 * target must be empty. Only then is the block set, a sound played for the player and one item
 * taken from the slot.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;


namespace syvafen.src.legacy
{
    class LegacyBaseWoodenHolder : Item
    {
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // The base handler runs first. The two early returns below keep the handling it set,
            // and every later path overwrites it with PreventDefault.
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);

            if (blockSel == null || blockSel.Face == null)
            {
                byEntity.Api.Logger.Notification("PribeTec: Block selection or face is null!");
                return;
            }


            Block hangingblock = byEntity.World.BlockAccessor.GetBlock(blockSel.Position);


            // SideSolid is indexed by the clicked face, so clicking the top of a block checks that
            // its top side is solid.
            if (!hangingblock.SideSolid[blockSel.Face.Index])
            {
                byEntity.Api.Logger.Notification($"PribeTec: Cannot attach to {hangingblock.Code}, the {blockSel.Face.Code} side is not solid.");
                return;
            }


            byEntity.Api.Logger.Notification("PribeTec: Interacted face: " + blockSel.Face.Code);


            BlockPos sourcePosition = blockSel.Position;
            BlockPos targetHolderPosition = sourcePosition;
            // These starting values stay in effect only if the face code matches none of the six
            // branches below.
            string targetHolderBlockCode = "syvafen:woodentorchholderempty-east";


            // The top face places a ground holder above and the bottom face a hanging holder
            // below. Each side face places a wall holder whose suffix names the opposite
            // direction, e.g. clicking the east face puts "woodentorchholderempty-west" one block
            // east.
            if (blockSel.Face.Code == "up")
            {
                targetHolderPosition = blockSel.Position.UpCopy(1);
                targetHolderBlockCode = "syvafen:groundholderempty";
            }
            else if (blockSel.Face.Code == "down")
            {
                targetHolderPosition = blockSel.Position.DownCopy(1);
                targetHolderBlockCode = "syvafen:hangingwoodenholderempty";
            }
            else if (blockSel.Face.Code == "east")
            {
                targetHolderPosition = blockSel.Position.EastCopy(1);
                targetHolderBlockCode = "syvafen:woodentorchholderempty-west";
            }
            else if (blockSel.Face.Code == "west")
            {
                targetHolderPosition = blockSel.Position.WestCopy(1);
                targetHolderBlockCode = "syvafen:woodentorchholderempty-east";
            }
            else if (blockSel.Face.Code == "south")
            {
                targetHolderPosition = blockSel.Position.SouthCopy(1);
                targetHolderBlockCode = "syvafen:woodentorchholderempty-north";
            }
            else if (blockSel.Face.Code == "north")
            {
                targetHolderPosition = blockSel.Position.NorthCopy(1);
                targetHolderBlockCode = "syvafen:woodentorchholderempty-south";
            }

            byEntity.Api.Logger.Notification($"PribeTec: Target position: {targetHolderPosition.X}, {targetHolderPosition.Y}, {targetHolderPosition.Z}");
            byEntity.Api.Logger.Notification("PribeTec: Holder Selection: " + targetHolderBlockCode);

            IPlayer byPlayer = (byEntity as EntityPlayer)?.Player;
            // Only players are checked against land claims, and any other entity skips the check.
            // A refused claim ends the call without placing or consuming anything.
            if (byPlayer != null && !byEntity.World.Claims.TryAccess(byPlayer, targetHolderPosition, EnumBlockAccessFlags.BuildOrBreak))
            {
                handling = EnumHandHandling.PreventDefault;
                return;
            }

            // Only a target whose block id is 0 is accepted, so any existing block there stops
            // placement.
            if (byEntity.World.BlockAccessor.GetBlock(targetHolderPosition).BlockId == 0)
            {
                Block targetHolderBlock = byEntity.World.BlockAccessor.GetBlock(new AssetLocation(targetHolderBlockCode));

                // A code that resolves to no block leaves the world and the slot untouched, with
                // no log line.
                if (targetHolderBlock != null)
                {

                    byEntity.World.BlockAccessor.SetBlock(targetHolderBlock.BlockId, targetHolderPosition);


                    byEntity.Api.Logger.Notification($"PribeTec: Placed Holder: {targetHolderBlockCode} at {targetHolderPosition.X}, {targetHolderPosition.Y}, {targetHolderPosition.Z}");


                    AssetLocation sound = new AssetLocation("syvafen:sounds/planks");
                    if (byPlayer != null)
                    {
                        // PlaySoundFor plays the sound only to this player, not at a world
                        // position.
                        byEntity.World.PlaySoundFor(sound, byPlayer, false);
                    }


                    // The item is consumed only after the block was set.
                    slot.TakeOut(1);
                    slot.MarkDirty();
                }
            }

            else
            {
                byEntity.Api.Logger.Notification($"PribeTec: Cannot place Holder: {targetHolderBlockCode}. Position {targetHolderPosition.X}, {targetHolderPosition.Y}, {targetHolderPosition.Z} is occupied.");
            }


            handling = EnumHandHandling.PreventDefault;
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);
        }

    }

}
