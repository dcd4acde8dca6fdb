/*
 * Turns an essence core into an attunement core of a chosen magic school. Pressing use without
 * sneaking opens a selection dialog on this slot's stack, and the later steps read the school
 * choice from a stack attribute. Pressing use while sneaking on a light, neutral or dark core
 * starts a held use. That use must last five seconds with the player still sneaking and not moving
 * or jumping. When it stops after that time, the slot's stack is replaced by the matching
 * attunement core, which carries over the soulbinding attributes and the remaining durability.
 */
using System;
using System.IO;
using System.Text;
using dravolor.src.client.dialog;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using static System.Net.Mime.MediaTypeNames;

namespace dravolor.src.common.item.resource
{
    public class ItemEssenceCoreRM : Item
    {
        public static string NAME { get; } = "ItemEssenceCoreRM";

        /// <summary>
        /// Set in OnLoaded by casting the API, so it is null wherever that API is not the client
        /// one.
        /// </summary>
        private ICoreClientAPI capi { get; set; }
        /// <summary>
        /// Kept so that a second use press while the dialog is open does not open another dialog.
        /// </summary>
        public GuiDialogEssenceCoreRM dlg;
        /// <summary>
        /// Created together with the item and set up in OnLoaded, before any held use spawns
        /// particles from it.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem= new();

        /// <summary>
        /// Key of the unlock flag; several checks below spell out the same string literally, so
        /// both must change together.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// Stack attribute keys that are copied from the essence core onto the attunement core at
        /// conversion.
        /// </summary>
        protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
        protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";

        public ItemEssenceCoreRM()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            ParticleSystem.InitEntityParticles();
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // Only the first code part is used, so all core variants share keys such as
            // "tooltip-item-<part>-1".
            string typecodepart = inSlot.Itemstack.Collectible.FirstCodePart(0);

            // On the client, a locked player gets only the placeholder and the base info, and the
            // method returns early.
            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                bool bool1 = capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false);

                if (bool1 == false)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

                    return;
                }
            }

            // Shown only when the flag is present and true; on the server this block is skipped
            // and only base info is added.
            if (api.World.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                var HasBool = capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm");

                if (HasBool == true && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true)
                {
                    dsc.AppendLine(Lang.Get("dravolor:" + "tooltip-item-" + typecodepart + "-1"));
                    
                    // The school line appears only once a choice is stored. An empty stored choice
                    // shows the "-noname" line; any other value becomes a key suffix, e.g. a
                    // choice "x" reads "tooltip-item-<part>-x".
                    if (inSlot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm") == true)
                    {
                        dsc.AppendLine(" ");

                        if (inSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm", null) == "")
                        {
                            dsc.AppendLine(Lang.Get("dravolor:" + "tooltip-item-" + typecodepart + "-noname"));
                        }
                        else
                        {
                            dsc.AppendLine(Lang.Get("dravolor:" + "tooltip-item-" + typecodepart + "-2") + " ");
                            dsc.AppendLine(Lang.Get("dravolor:" + "tooltip-item-" + typecodepart + "-" + inSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm", null)));
                        }
                    }

                    // Lines "-4" and then "-3" always close the unlocked description.
                    dsc.AppendLine(" ");
                    dsc.AppendLine(Lang.Get("dravolor:" + "tooltip-item-" + typecodepart + "-4"));
                    dsc.AppendLine(Lang.Get("dravolor:" + "tooltip-item-" + typecodepart + "-3"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }

            dsc.AppendLine(" ");
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            // Only the first event of a press is handled, so holding the button does not reopen
            // the dialog or resend messages.
            if (firstEvent == false) return;
            if (byEntity == null) return;

            var HasBool = byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);

            // A missing or false unlock flag sends the placeholder message and hands the press
            // back to the base item.
            if (HasBool == false || HasBool == true && byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false) == false)
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling);
                return;
            }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer e = byEntity as EntityPlayer;
                var HasBool1 = e.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm");

                if (HasBool1 == false || HasBool1 == true && e.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == false)
                {
                    RMHelpers.SendPacketPlayerMessage(e.World, "msg-world-thisisbeyondyourcomprehension");
                }

                if (HasBool1 == true && e.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true)
                {
                    ICoreClientAPI capi = byEntity.World.Api as ICoreClientAPI;

                    // Without sneaking, the selection dialog opens unless one is already open;
                    // NotHandled keeps the press from becoming a held use.
                    if (e.Controls.Sneak == false)
                    {
                        if (capi == null) { handHandling = EnumHandHandling.NotHandled; return; }
                        if (dlg?.IsOpened() != true)
                        {
                            // The dialog is given this slot's stack; the checks below read the
                            // school choice from that stack's attributes.
                            dlg = new dravolor.src.client.dialog.GuiDialogEssenceCoreRM((EntityPlayer)byEntity, slot.Itemstack, capi, 4, 4);
                            dlg.TryOpen();
                            dlg.OnClosed += () => byEntity = null;
                            handHandling = EnumHandHandling.NotHandled;
                            return;     
                        }
                    }

                    // Reached when sneaking, or when not sneaking while the dialog is already
                    // open; without a stored choice the conversion cannot start.
                    if ((slot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm") == false))
                    {
                        RMHelpers.SendPacketPlayerMessage(e.World, "msg-world-noessencecoreselectionmade");
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }

                    // Only these variants can start the held use; PreventDefault on a sneak press
                    // lets the hold continue into the step and stop methods below.
                    if (Code.Path.Contains("essencecore-light") || Code.Path.Contains("essencecore-neutral") || Code.Path.Contains("essencecore-dark"))
                    {
                        if (e.Controls.Sneak == true)
                        {
                            handHandling = EnumHandHandling.PreventDefault;
                            return;
                        }
                        else
                        {
                            // Reached only when the player is not sneaking and the dialog is
                            // already open.
                            RMHelpers.SendPacketPlayerMessage(e.World, "msg-world-sneaktouse");
                            handHandling = EnumHandHandling.NotHandled;
                            return;
                        }
                    }

                    // Other core variants only get a message whose key contains their code path,
                    // e.g. path "p" gives "msg-world-p-holditeminoffhand".
                    RMHelpers.SendPacketPlayerMessage(e.World, "msg-world-" + Code.Path + "-holditeminoffhand");
                    handHandling = EnumHandHandling.NotHandled;
                    return;
                }
            }

            handHandling = EnumHandHandling.NotHandled;
            return;
        }


        //Concept stage
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null) return false;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer e = (EntityPlayer)byEntity;

                // Moving or jumping at any point during the hold aborts it with a message.
                if (e.Controls.TriesToMove || e.Controls.Jump)
                {
                    RMUtilities.ServerToPlayerSendMessage(e, "msg-world-useinterrupted");
                    return false;
                }

                var HasBool1 = e.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm");

                if (HasBool1 == true && e.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true)
                {
                    // Letting go of sneak in the middle of the hold also aborts it.
                    if (e.Controls.Sneak == false)
                    {
                        RMUtilities.ServerToPlayerSendMessage(e, "msg-world-staysneakingtouse");
                        return false;
                    }

                    // Start
                    if (e.World.Side == EnumAppSide.Client)
                    {
                        // Particles are spawned only on the client, once per step call.
                        ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4);
                    }

                    // Returning true keeps the hold going until five seconds have passed; after
                    // that, or when the flag is off, false ends the hold and OnHeldInteractStop
                    // gets the elapsed time.
                    if (secondsUsed < 5f) return true;
                }
            }
            return false;
        }


        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            // Returns false whatever the entity or the cancel reason.
            if (byEntity == null) return false;

            return false;
        }


        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null) return;
            if (byEntity is EntityPlayer)
            {
                EntityPlayer e = (EntityPlayer)byEntity;
                var HasBool1 = e.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm");

                if (HasBool1 == true && e.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true)
                {
                    // Stop also runs after short or aborted holds, so both the choice and the
                    // five-second time are checked again here; releasing at 3.2 seconds returns
                    // with nothing changed.
                    if ((slot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm") == false))
                    {
                        RMUtilities.ServerToPlayerSendMessage(e, "msg-world-noessencecoreselectionmade");
                        return;
                    }
                    if (secondsUsed < 5f) return;

                    if (Code.Path.Contains("essencecore-"))
                    {
                        // The new item code is "dravolor:attunementcore-basic-" plus the
                        // stored school, so a stored "x" gives "...-basic-x"; evocation is the
                        // fallback when no string or an empty one is read.
                        string school = slot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm", ESpellSchool.evocation.ToString());
                        if (string.IsNullOrEmpty(school)) school = ESpellSchool.evocation.ToString();
                        Item item = e.World.GetItem(new AssetLocation("dravolor:attunementcore-basic-" + school));
                        ItemStack createdItemStack = new ItemStack(item, 1);

                        

                        // The soulbinding flag and the owner id are copied only when present, so
                        // an unbound core yields an unbound attunement core.
                        if (slot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly))
                        {
                            createdItemStack.Attributes.SetBool(AttributeIsSoulboundTextOnly, slot.Itemstack.Attributes.GetBool(AttributeIsSoulboundTextOnly, false));
                        }
                        if (slot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly))
                        {
                            createdItemStack.Attributes.SetString(AttributeSoulboundPlayerIDTextOnly, slot.Itemstack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly, null));
                        }

                        // The durability left on the old stack, as computed by the new item's
                        // collectible, becomes the new stack's durability; a core with 37 left
                        // becomes an attunement core at 37.
                        int remainingdurability = createdItemStack.Collectible.GetRemainingDurability(slot.Itemstack);
                        createdItemStack.Attributes.SetInt("durability", remainingdurability);
                        // The old stack's other attributes, including the school choice, are not
                        // carried over; MarkDirty makes the slot change take effect.
                        slot.Itemstack = createdItemStack;
                        slot.MarkDirty();

                        return;
                    }
                }
            }
        }

        public override void OnCollected(ItemStack stack, Entity entity)
        {
            // Runs on every collection and does not call the base method.
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementelementalattunement.ToString(), true);
        }
    }
}
