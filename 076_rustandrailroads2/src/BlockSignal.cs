/*
 * Handles signal blocks held in hand by storing a track-node position in the stack under
 * BEPlatform.LinkToKey. Left-clicking a track node stores its position, and Ctrl plus left-click
 * on any block clears it. When the block is placed from a stack carrying that position, the
 * position is handed to the new block entity's ReceiveBlockPos, where BESignal subscribes to the
 * signaler. The tooltip shows whether a link is stored.
 */
using System.Collections.Concurrent;
using System.Numerics;
using System.Runtime.Loader;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;
namespace rustandrailroads2
{
    public class BlockSignal: Block
    {
        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {
            if (blockSel != null)
            {
                var bentrack = api.World.BlockAccessor.GetBlockEntity(blockSel.Position) as ITrackNode;
                // Ctrl is checked before the track-node test, so Ctrl-clicking even a track node
                // clears the link instead of storing it.
                if (byEntity.Controls.CtrlKey)
                {
                    handling = EnumHandHandling.PreventDefault;
                    slot.Itemstack.Attributes.RemoveAttribute(BEPlatform.LinkToKey + "X");
                    slot.Itemstack.Attributes.RemoveAttribute(BEPlatform.LinkToKey + "Y");
                    slot.Itemstack.Attributes.RemoveAttribute(BEPlatform.LinkToKey + "Z");
                    slot.MarkDirty();
                    return;
                }

                if (bentrack != null)
                {
                    handling = EnumHandHandling.PreventDefault;
                    slot.Itemstack.Attributes.SetBlockPos(BEPlatform.LinkToKey, blockSel.Position);
                    slot.MarkDirty();
                    return;
                }
            }
            // Clicks on non-track blocks, or on air, keep the normal attack behaviour.
            base.OnHeldAttackStart(slot, byEntity, blockSel, entitySel, ref handling);
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            if (inSlot.Itemstack.Attributes.GetBlockPos(BEPlatform.LinkToKey) is BlockPos coords)
            {
                dsc.AppendLine("Linked to: " + coords.ToLocalPosition(world.Api));
            }
            else
            {
                dsc.AppendLine("Not linked");
            }
        }

        public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack? byItemStack = null)
        {
            base.OnBlockPlaced(world, blockPos, byItemStack);
            // The X attribute alone serves as the marker that a position is stored.
            if(byItemStack != null && byItemStack.Attributes != null && byItemStack.Attributes.HasAttribute(BEPlatform.LinkToKey + "X"))
            {
                var blockEntity = world.BlockAccessor.GetBlockEntity(blockPos) as IBlockPosReceiver;
                // If the placed block's entity cannot receive a position, the link is silently
                // dropped.
                if (blockEntity == null) return;
                blockEntity.ReceiveBlockPos(byItemStack.Attributes.GetBlockPos(BEPlatform.LinkToKey) );
            }
            return;
        }
    }
}
