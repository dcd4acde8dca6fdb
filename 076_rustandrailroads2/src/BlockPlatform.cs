/*
 * Handles platform blocks held in hand, whose stack keeps a track-node position under
 * BEPlatform.LinkToKey. Left-clicking a track node of the same gauge stores it, and left-clicking
 * anything else clears it. Right-clicking another track node asks that node to AddLink to the
 * stored one, then moves the stored position to the clicked node so links can be chained. While
 * the block is held on the client, the path from the stored node to the looked-at block is
 * highlighted. Placement is cancelled when the stored node is missing or its OkayToLink check
 * fails. Once placed, the block shows the entity's name and refreshes BEPlatform when the block
 * below changes.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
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
    public class BlockPlatform: Block
    {
        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {
            bool clear = false;
         
            // Clicking air clears the stored link.
            if (blockSel == null)
            {
                clear = true;
            }
            else
            {

                var bentrack = byEntity.World.BlockAccessor.GetBlockEntity(blockSel.Position) as ITrackNode;
                if ((bentrack) == null)
                {
                    clear = true;
                } 
                else
                {
                    // The platform's gauge comes from block attributes and is "error" if the
                    // attribute is missing. A mismatch only reports, on the client, and keeps any
                    // earlier stored link.
                    string gauge = this.Attributes["gauge"].AsString("error");
                    if(gauge != bentrack.Gauge)
                    {
                        if (api is ICoreClientAPI)
                        {
                            (api as ICoreClientAPI).ShowChatMessage($"{Lang.Get("rustandrailroads2:wronggauge")} {gauge} to {bentrack.Gauge}");
                        }
                        handling = EnumHandHandling.PreventDefault;
                        return;
                    }
                    // A successful click replaces any earlier stored position.
                    slot.Itemstack.Attributes.SetBlockPos(BEPlatform.LinkToKey, blockSel.Position);
                }

            }
            if (clear)
            {
                slot.Itemstack.Attributes.RemoveAttribute(BEPlatform.LinkToKey + "X");
                slot.Itemstack.Attributes.RemoveAttribute(BEPlatform.LinkToKey + "Y");
                slot.Itemstack.Attributes.RemoveAttribute(BEPlatform.LinkToKey + "Z");
                
            }
            // Marking the slot dirty syncs the changed stack attributes.
            slot.MarkDirty();
            handling = EnumHandHandling.PreventDefault;
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            ITrackNode? tn = null;
            if (blockSel != null )
            {
                tn = byEntity.World.BlockAccessor.GetBlockEntity(blockSel.Position) as ITrackNode;
            }
            if (tn == null)
            {
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }
            // With no stored position, the click falls through to default handling, even on a
            // track node.
            BlockPos blockpos  = slot.Itemstack.Attributes.GetBlockPos(BEPlatform.LinkToKey);
            if (blockpos != null)
            {
                // This is true only for a player in survival mode. It is passed on as the second
                // argument to AddLink.
                bool bForced = (byEntity is EntityPlayer && (byEntity as EntityPlayer).Player.WorldData.CurrentGameMode == EnumGameMode.Survival);
                bool ret = tn.AddLink(blockpos, bForced, false);
                // On success the stored position advances. For example, with A stored, a click on
                // B calls B.AddLink(A) and stores B. A following click on C then links C to B.
                if (ret)
                { 
                    slot.Itemstack.Attributes.SetBlockPos(BEPlatform.LinkToKey, blockSel.Position);
                    slot.MarkDirty();
                    
                    handling = EnumHandHandling.PreventDefault;
                }
                // Default handling is prevented even when AddLink fails, so a failed link never
                // falls through to the base interaction.
                handling = EnumHandHandling.PreventDefault;
                return;
            }
            else
            {
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            if (inSlot.Itemstack.Attributes.GetBlockPos(BEPlatform.LinkToKey) is BlockPos coords)
            {
                // ToLocalPosition converts the absolute position into the coordinates shown to
                // players.
                dsc.AppendLine("Linked to: " + coords.ToLocalPosition(world.Api));
            }
            else
            {
                dsc.AppendLine("Not linked");
            }
        }
        public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
        {
            BEPlatform? bePlatform = world.BlockAccessor.GetBlockEntity(pos) as BEPlatform;
            // A null or empty entity name falls back to the block's normal name.
            if(bePlatform != null && bePlatform.Name != null && bePlatform.Name != "")
            {
                return bePlatform.Name;
            }
            return base.GetPlacedBlockName(world, pos);
        }
        public override void OnHeldIdle(ItemSlot slot, EntityAgent byEntity)
        {
            if(byEntity == null)
            {
                base.OnHeldIdle(slot, byEntity);
                return;
            }
            // Highlighting is done only on the client. The server side just runs the base
            // behaviour.
            ICoreClientAPI? capi  = byEntity.Api as ICoreClientAPI;
            if(capi == null)
            {
                base.OnHeldIdle(slot, byEntity);
                return;
            }
            List<BlockPos> frompositions = new List<BlockPos>();
            BlockPos? fromblockpos = slot.Itemstack.Attributes.GetBlockPos(BEPlatform.LinkToKey);
            BlockSelection? blockSel = (capi?.World.Player).CurrentBlockSelection;
            if (fromblockpos != null && blockSel != null)
            {
                var fromtracknode = byEntity.World.BlockAccessor.GetBlockEntity(fromblockpos) as ITrackNode;
                if (fromtracknode != null)
                {
                    List<int> switchstates = new List<int>();
                    // A looked-at track node is targeted directly. Otherwise the path goes to the
                    // position directly above the selected block.
                    var totracknode = byEntity.World.BlockAccessor.GetBlockEntity(blockSel.Position) as ITrackNode;
                    if (totracknode != null)
                    {                        
                        (switchstates, frompositions)= fromtracknode.GetTrackPathTo(blockSel.Position);
                    }
                    else
                    {
                        (switchstates, frompositions) = fromtracknode.GetTrackPathTo(blockSel.Position.UpCopy());
                    }
                    // The switch states are passed with the positions to HighlightBlocks, and
                    // highlight slot 0 is replaced each idle call.
                    capi?.World.HighlightBlocks(capi.World.Player, 0, frompositions, switchstates, EnumHighlightBlocksMode.Absolute);
                }
            }else
            {
                // With no stored link or no selection, an empty list is sent to slot 0, replacing
                // the previous path highlight.
                capi?.World.HighlightBlocks(capi.World.Player, 0, frompositions, EnumHighlightBlocksMode.Absolute);
            }

            base.OnHeldIdle(slot, byEntity);
       }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
            // Only a change to the block directly below makes the platform entity recompute its
            // flow blocks.
            if(neibpos == pos.DownCopy())
            {
                BEPlatform? bePlatform = world.BlockAccessor.GetBlockEntity(pos) as BEPlatform;
                if (bePlatform == null) return;
                bePlatform.UpdateFlowBlocks();
            }
        }
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            BlockPos? fromblockpos = inSlot.Itemstack.Attributes.GetBlockPos(BEPlatform.LinkToKey);
            List<WorldInteraction> wil = new List<WorldInteraction>();
            WorldInteraction clearHelp = new WorldInteraction();
            // The left-click help is always shown. The right-click text depends on whether a link
            // is stored.
            clearHelp.MouseButton = EnumMouseButton.Left;
            clearHelp.ActionLangCode = "rustandrailroads2:blockplatformleftclear";
            wil.Add(clearHelp);
            if (fromblockpos == null)
            {
                WorldInteraction noLinkHelp = new WorldInteraction();
                noLinkHelp.MouseButton = EnumMouseButton.Right;
                noLinkHelp.ActionLangCode = "rustandrailroads2:blockplatformrightnothing";
                wil.Add(noLinkHelp);
            }
            else
            {
                WorldInteraction linkedHelp = new WorldInteraction();
                linkedHelp.MouseButton = EnumMouseButton.Right;
                linkedHelp.ActionLangCode = "rustandrailroads2:blockplatformrightnode";
                wil.Add(linkedHelp);
            }
            return wil.ToArray();
        }
        public override void OnHeldUseStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumHandInteract useType, bool firstEvent, ref EnumHandHandling handling)
        {
            BlockPos? fromblockpos = slot.Itemstack.Attributes.GetBlockPos(BEPlatform.LinkToKey);

            // The check applies only when a link is stored and a block is selected. Without a
            // link, placement proceeds normally.
            if (fromblockpos != null && blockSel?.Position != null  )
            {
                
                 var fromtracknode = api.World.BlockAccessor.GetBlockEntity(fromblockpos) as ITrackNode;
                if (fromtracknode == null)
                {
                    handling = EnumHandHandling.PreventDefaultAction;
                    (api as ICoreClientAPI)?.ShowChatMessage(Lang.Get("rustandrailroads2:notatracknode"));
                    return;
                }
                else
                {
                    // The clicked position is checked against the stored node's own gauge. A
                    // refusal cancels placement without a message.
                    if (!fromtracknode.OkayToLink(blockSel.Position, fromtracknode.Gauge))
                    {
                        
                        handling = EnumHandHandling.PreventDefaultAction;
                        return;
                    }
                }
            }


            base.OnHeldUseStart(slot, byEntity, blockSel, entitySel, useType, firstEvent, ref handling);
            return;
        }
    }
}
