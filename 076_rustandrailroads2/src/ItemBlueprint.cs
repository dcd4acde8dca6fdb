/*
 * Records a block position on the held blueprint item and shows it in the item tooltip.
 * Right-clicking any block stores the position one above it under railtoollocationKey in the stack
 * attributes, replacing any earlier value. The tooltip reads the same key back and prints it in
 * local coordinates, or prints "Not linked" when nothing is stored.
 */
using rustandrailroads2;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace rustandrailroads2{
    public class ItemBlueprint : Item{

        public static string railtoollocationKey = "storedlocation";

        /// <summary>
        /// The non-block paths forward to the base interact handler.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) {
            if (blockSel == null) { 
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling); 
                return; 
            }

            Block clickedupon = byEntity.Api.World.BlockAccessor.GetBlock(blockSel.Position);
            if (clickedupon == null) { 
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling); 
                return; 
            }

            // UpCopy stores the position above the clicked block, so clicking 10,4,7 stores
            // 10,5,7. MarkDirty then flags the changed stack.
            TreeAttributeUtil.SetBlockPos(slot.Itemstack.Attributes, railtoollocationKey, blockSel.Position.UpCopy());
            slot.MarkDirty();
            // PreventDefault stops the clicked block's own interaction from running.
            handling = EnumHandHandling.PreventDefault;
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo) {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            BlockPos Pos = TreeAttributeUtil.GetBlockPos(inSlot.Itemstack.Attributes, railtoollocationKey);
            if (Pos != null) {
                // The stored absolute position is shown in local coordinates relative to the
                // world.
                dsc.AppendLine("Linked to: " + Pos.ToLocalPosition(world.Api)?.ToString()); 
            } else {
                dsc.AppendLine("Not linked");
            }
        }

        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot) {

            WorldInteraction supportupandover = new WorldInteraction();
            supportupandover.MouseButton = EnumMouseButton.Right;
            supportupandover.ActionLangCode = "rustandrailroads2:blueprintrightclick";
            return new WorldInteraction[] { supportupandover };
        }
    }
}
