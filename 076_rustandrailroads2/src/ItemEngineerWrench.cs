/*
 * Implements a wrench with two tool modes, stored in the stack attribute "toolMode": 0 links
 * things and 1 opens configuration dialogs. In link mode, right-clicking entities chains track
 * users together using the entity id kept under "selectedentity". Right-clicking blocks in link
 * mode carries a signaler's position under BEPlatform.LinkToKey to a receiver, so the signaler
 * must be clicked first. In config mode, right-clicking a push cart or a BEPlatform opens its
 * dialog, on the client only. In either mode, left-clicking a track node calls its WrenchHit. The
 * held-item help text follows the same modes.
 */
using rustandrailroads2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace rustandrailroads2 {
    public class ItemEngineerWrench : Item {

        /// <summary>
        /// The order matters: LINK is index 0 and CONFIG index 1. These match the stored tool mode
        /// numbers and the array slots filled in OnLoaded.
        /// </summary>
        public enum enModes {
            LINK,
            CONFIG
        }

        SkillItem[] toolModes;
        WorldInteraction[] interactions;
        private ICoreClientAPI capi;


        public override void OnLoaded(ICoreAPI api) {
            base.OnLoaded(api);
            if (api is ICoreClientAPI) {
                capi = api as ICoreClientAPI;
            }


            // The array is cached per API under one key, so it is built once and shared by every
            // wrench. Its length follows the enum member count, which is two.
            toolModes = ObjectCacheUtil.GetOrCreate(api, "engineerwrenchmodes", delegate {
                SkillItem[] array = new SkillItem[Enum.GetNames(typeof(enModes)).Length];
                array[0] = new SkillItem {
                    Code = new AssetLocation(enModes.LINK.ToString()),
                    Name = Lang.Get("rustandrailroads2:linkmode")
                };
                array[1] = new SkillItem {
                    Code = new AssetLocation(enModes.CONFIG.ToString()),
                    Name = Lang.Get("rustandrailroads2:trainconfig")
                };
                // Icons are loaded only on the client, where capi is set. The server copy holds
                // codes and names only.
                if (capi != null)
                {
                    array[0].WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("rustandrailroads2:textures/icons/wigwag.svg"), 48, 48,5, new int?(ColorUtil.WhiteArgb)));
                    array[0].TexturePremultipliedAlpha = false;

                    array[1].WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("rustandrailroads2:textures/icons/train.svg"), 48, 48, 5, new int?(ColorUtil.WhiteArgb)));
                    array[1].TexturePremultipliedAlpha = false;
                }

                return array;
            });
        }

        public override SkillItem[] GetToolModes(ItemSlot slot, IClientPlayer forPlayer, BlockSelection blockSel) {
            return toolModes;
        }

        public override int GetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel) {
            // The stored mode is clamped to the last index, so a stored 5 gives 1.
            return Math.Min(toolModes.Length - 1, slot.Itemstack.Attributes.GetInt("toolMode", defaultValue:0)); 
        }

        /// <summary>
        /// Same result as GetToolMode, but it needs no player or selection, which suits the
        /// interact handler.
        /// </summary>
        public virtual int SimpleGetToolMode(ItemSlot slot)
        {
            return Math.Min(toolModes.Length - 1, slot.Itemstack.Attributes.GetInt("toolMode", defaultValue: 0));
        }

        public override void SetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, int toolMode) {
            slot.Itemstack.Attributes.SetInt("toolMode", toolMode);
        }

        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot) {
            // Reads the raw stored value without clamping, so a value above 1 matches neither
            // branch and gives no help.
            int mode = inSlot.Itemstack.Attributes.GetInt("toolMode");

            var help = new List<WorldInteraction>();
            if(mode == 1) {
                WorldInteraction scroll = new WorldInteraction();
                scroll.MouseButton = EnumMouseButton.Left;
                scroll.ActionLangCode = "rustandrailroads2:wrenchleftclick";

                WorldInteraction supportupandover = new WorldInteraction();
                supportupandover.MouseButton = EnumMouseButton.Right;
                supportupandover.ActionLangCode = "rustandrailroads2:wrenchconfigrightclick";


                help.Add(supportupandover);
            } else if (mode == 0) {

                // -1 means no entity has been picked yet. Only in that case is the link-to-train
                // hint left out.
                var storedentityID = inSlot.Itemstack.Attributes.GetLong("selectedentity", -1);

                WorldInteraction info = new WorldInteraction();
                info.MouseButton = EnumMouseButton.Left;
                info.ActionLangCode = "rustandrailroads2:wrenchleftclick";
                help.Add(info);

                WorldInteraction link = new WorldInteraction();
                link.MouseButton = EnumMouseButton.Right;
                link.ActionLangCode = "rustandrailroads2:wrenchlinkrightclick";
                help.Add(link);

                if (storedentityID != -1) { 

                WorldInteraction linktrain = new WorldInteraction();
                linktrain.MouseButton = EnumMouseButton.Right;
                linktrain.ActionLangCode = "rustandrailroads2:wrenchlinkrightclicktrain";
                help.Add(linktrain);
                }

                WorldInteraction linkTMtrain = new WorldInteraction();
                linkTMtrain.MouseButton = EnumMouseButton.Right;
                linkTMtrain.HotKeyCode = "ctrl";
                linkTMtrain.ActionLangCode = "rustandrailroads2:wrenchlinkctrlrightclicktrain";
                help.Add(linkTMtrain);
            }
            return help.ToArray();
        }

        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling) {
            if (blockSel != null) {
                // This runs in both tool modes. Any block entity that is a track node takes the
                // left click, and the default attack is prevented.
                var blockentity = byEntity.Api.World.BlockAccessor.GetBlockEntity(blockSel.Position) as ITrackNode;
                if (blockentity != null) {
                    blockentity.WrenchHit(false);
                    handling = EnumHandHandling.PreventDefault;
                    return;
                }
            }
            base.OnHeldAttackStart(slot, byEntity, blockSel, entitySel, ref handling);
            return;
        }


        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) {

            int toolmode = SimpleGetToolMode(slot);

            if (toolmode == 0) {

                // In link mode the click is taken only when a block is targeted or the targeted
                // entity is a track user.
                if(blockSel == null  && entitySel?.Entity as ITrackUser == null) {
                    base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                    return;
                }

                if (entitySel != null) {
                    // Ctrl+right-click only picks the entity as the start of the next link,
                    // without linking anything.
                    if (byEntity.Controls.CtrlKey) {
                        slot.Itemstack.Attributes.SetLong("selectedentity", entitySel.Entity.EntityId);
                        handling = EnumHandHandling.PreventDefault;
                        return;
                    }

                    var prevtrainid = -1L;

                    if (slot.Itemstack.Attributes.HasAttribute("selectedentity")) {
                        prevtrainid = slot.Itemstack.Attributes.GetLong("selectedentity", -1L);
                    }

                    // If the stored id resolves to a track user, the clicked entity tries to link
                    // to it. The clicked entity then becomes the stored one, so clicking A, then
                    // B, then C links B to A and then C to B.
                    var trackUser = api.World.GetEntityById(prevtrainid) as ITrackUser;
                    if (trackUser != null) {
                        (entitySel.Entity as ITrackUser)?.TryLink(trackUser);
                    }

                    slot.Itemstack.Attributes.SetLong("selectedentity", entitySel.Entity.EntityId);
                    handling = EnumHandHandling.PreventDefault;
                    return;
                }
                var blockentity = api.World.BlockAccessor.GetBlockEntity(blockSel.Position);
                if (blockentity == null) {
                    base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                    return;
                }

                // Signalers are checked before receivers, so a block entity that is both is
                // treated as a signal source.
                var storer = blockentity as ISignaler;
                if (storer != null) {
                    TreeAttributeUtil.SetBlockPos(slot.Itemstack.Attributes, BEPlatform.LinkToKey, blockSel.Position);
                    handling = EnumHandHandling.PreventDefault;
                    return;
                }

                var receiver = blockentity as ISignalReceiver;
                if (receiver != null) {
                    // The receiver is handed the position stored by an earlier signaler click.
                    BlockPos Pos = TreeAttributeUtil.GetBlockPos(slot.Itemstack.Attributes, BEPlatform.LinkToKey);

                    receiver.ReceiveBlockPos(Pos);

                    handling = EnumHandHandling.PreventDefault;
                    return;
                }
            } else if (toolmode == 1){
                // The dialog opens only where capi is set, which is the client. The click is still
                // marked as handled on both sides.
                if (entitySel?.Entity != null && entitySel.Entity is EntityPushCart) {
                    if (capi != null) {
                        (entitySel.Entity as EntityPushCart).OpenTrainConfigUI();
                    }
                    handling = EnumHandHandling.PreventDefault;
                    return;
                }
                if (blockSel != null) {
                    BEPlatform node = api.World.BlockAccessor.GetBlockEntity(blockSel.Position) as BEPlatform;
                    if (node != null) {
                        if (capi != null) {
                            node.OpenNodeConfigGUI();
                        }
                        handling = EnumHandHandling.PreventDefault;
                        return;
                    }
                }
            }
            // Anything not handled above falls through to the base handler, including link-mode
            // blocks that are neither signaler nor receiver.
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            return;
        }
    }
}
