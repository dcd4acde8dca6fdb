/*
 * Lets a player reshape or recolour a staff or armour piece held in the off hand, using a stone
 * held in the main hand. The stone's stack keeps the chosen target variant as a string attribute;
 * the tooltip and the swap both read it back. Plain use opens the selection dialog, and sneaking
 * use runs as a held interaction. The start method checks the unlock flag, the selection and the
 * off-hand item, then begins the hold. The step method re-checks every tick, spawns particles and
 * keeps the hold alive for five seconds. The stop method repeats the checks and, only at five
 * seconds or more, builds the new off-hand stack and consumes one stone.
 */
using System;
using System.Text;
using dravolor.src.client.dialog;
using dravolor.src.common.particle;
using dravolor.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.item.tool
{
    public class ItemToolTransmogStoneRM : Item
    {
        public static string NAME { get; } = "ItemToolTransmogStoneRM";

        /// <summary>
        /// Watched-attribute key on the player entity. Every method here treats a missing or false
        /// value as locked, shows the comprehension warning and does nothing else.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// These two stack-attribute keys are copied from the old off-hand stack to its
        /// replacement, and only when present, so binding to a player survives the swap.
        /// </summary>
        protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
        protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";

        /// <summary>
        /// Assigned in OnLoaded; the cast yields null on the server side.
        /// </summary>
        private ICoreClientAPI capi { get; set; }
        /// <summary>
        /// Initialised once in OnLoaded, before any use step asks it to spawn particles.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();
        /// <summary>
        /// Kept on the item instance, so one dialog reference is shared by every stack of this
        /// stone on the client; it stops a second dialog opening while one is shown.
        /// </summary>
        public GuiDialogToolTransmogStoneRM dlg;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            ParticleSystem.InitEntityParticles();
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first two code parts build every tooltip language key below, so adding a stone
            // variant needs matching language entries.
            string fcp0 = inSlot.Itemstack.Collectible.FirstCodePart();
            string fcp1 = inSlot.Itemstack.Collectible.FirstCodePart(1);

            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                // Locked players get only the warning plus the base info and return early, so none
                // of the stone's own lines or the stored selection are revealed.
                if (!capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    dsc.AppendLine(Lang.Get($"dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get($" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            if (api.World.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
                    capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{fcp0}-{fcp1}-1"));

                    // The attribute exists only once a selection has been stored, so a fresh stone
                    // shows no selection block at all.
                    if (inSlot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm"))
                    {
                        dsc.AppendLine(" ");
                        // An empty stored value shows the "noname" line rather than building a key
                        // that ends in a bare hyphen.
                        if (inSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm") == "")
                        { dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{fcp0}-{fcp1}-noname")); }
                        else
                        {
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{fcp0}-{fcp1}-2") + " ");
                            // The stored value becomes the key suffix; for example, a stored
                            // "ember" looks up "dravolor:tooltip-item-{fcp0}-ember".
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{fcp0}-" + inSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm")));
                        }
                    }
                    dsc.AppendLine(" ");
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{fcp0}-2")); //Right-Click to open the selection dialog
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{fcp0}-3")); //Sneak-Right-Click to begin the transmogrification process
                }
                else { dsc.AppendLine(Lang.Get($"dravolor:msg-world-thisisbeyondyourcomprehension")); }
            }

            // Runs for both locked and unlocked readers, and on the server too, so the base item
            // info always follows a blank line.
            dsc.AppendLine(" ");
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
#pragma warning disable SA1500 // Braces for multi-line statements should not share line
            // Only the first event of a press is handled, so holding the button does not reopen
            // the dialog or resend messages.
            if (!firstEvent) { return; }
            if (byEntity == null) { return; }
            // A missing flag counts the same as false, so new players whose attribute was never
            // written are treated as locked.
            if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) ||
                (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
                 !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly)))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling);
                return;
            }
#pragma warning restore SA1501 // Braces for multi-line statements should share line

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = byEntity as EntityPlayer;

                if (!player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) ||
                    !player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                { RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-thisisbeyondyourcomprehension"); }

                if (player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
                    player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    ICoreClientAPI capi = byEntity.World.Api as ICoreClientAPI;

                    if (!player.Controls.Sneak)
                    {
                        if (capi == null) { handHandling = EnumHandHandling.NotHandled; return; }
                        // A non-sneaking use opens a dialog only when none is open. If one is
                        // already open, control falls through to the later checks and ends at the
                        // "sneak to use" message.
                        if (dlg?.IsOpened() != true)
                        {
                            // The dialog gets the player, the stone's own stack and the client
                            // API.
                            dlg = new GuiDialogToolTransmogStoneRM((EntityPlayer)byEntity, slot.Itemstack, capi, 4, 4);
                            dlg.TryOpen();
                            dlg.OnClosed += () => byEntity = null;
                            // NotHandled means no hold begins, so Step and Stop are not reached
                            // from a plain click.
                            handHandling = EnumHandHandling.NotHandled;
                            return;
                        }
                    }

                    // Without a stored selection the swap has no target variant, so the hold is
                    // refused before it starts.
                    if (!slot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm"))
                    {
                        RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-notransmogstoneselectionmade");
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }

                    if (player.LeftHandItemSlot.Empty)
                    {
                        RMHelpers.SendPacketPlayerMessage(player.World, $"msg-world-{Code.Path}-holditeminoffhand");
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }

                    // Only off-hand items from this add-on's own domain are accepted; vanilla
                    // tools and armour are rejected here.
                    if (!player.LeftHandItemSlot.Itemstack.Collectible.Code.Domain.Equals("dravolor"))
                    {
                        RMHelpers.SendPacketPlayerMessage(player.World, $"msg-world-{Code.Path}-holditeminoffhand");
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }

                    // The stone's own code path picks the family. A path containing "-staff"
                    // accepts off-hand codes containing "toolspellcasting" or "toolstaff". A path
                    // containing "-magearmor" accepts "armorhead", "armorbody" or "armorlegs". A
                    // staff stone with armour in the off hand fails both branches and gets the
                    // hold-item message.
                    if (!((Code.Path.Contains("-staff") && (player.LeftHandItemSlot.Itemstack.Collectible.Code.Path.Contains("toolspellcasting") ||
                    player.LeftHandItemSlot.Itemstack.Collectible.Code.Path.Contains("toolstaff"))) ||
                    (Code.Path.Contains("-magearmor") && IsMageArmorPiece(player.LeftHandItemSlot.Itemstack))))
                    {
                        RMHelpers.SendPacketPlayerMessage(player.World, $"msg-world-{Code.Path}-holditeminoffhand");
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }

                    if (player.Controls.Sneak)
                    {
                        // PreventDefault starts the held interaction, after which the engine calls
                        // OnHeldInteractStep repeatedly with the elapsed seconds.
                        handHandling = EnumHandHandling.PreventDefault;
                        return;
                    }
                    else
                    {
                        RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-sneaktouse");
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }
                }
            }
            handHandling = EnumHandHandling.NotHandled;
        }

        /// <summary>
        /// Runs each tick while the use is held. Returning true keeps the hold going; returning
        /// false ends it, after which OnHeldInteractStop runs with the same elapsed time.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null) { return false; }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = byEntity as EntityPlayer;
                var itemInOffHand = byEntity.LeftHandItemSlot?.Itemstack?.Collectible;

                // Any movement or jump ends the hold early, and Stop then sees less than five
                // seconds and changes nothing.
                if (player.Controls.TriesToMove || player.Controls.Jump)
                {
                    RMUtilities.ServerToPlayerSendMessage(player, "msg-world-useinterrupted");
                    return false;
                }

                if (player.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") &&
                    player.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    if (!player.Controls.Sneak)
                    {
                        RMUtilities.ServerToPlayerSendMessage(player, "msg-world-staysneakingtouse");
                        return false;
                    }

                    // Stricter than the start check for staffs: the off-hand item must actually be
                    // an ItemToolSpellcastingRM, while for mage armour any item-class stack passes
                    // here.
                    if (player.LeftHandItemSlot.Itemstack != null && ((Code.Path.Contains("-staff") &&
                          player.LeftHandItemSlot.Itemstack.Class == EnumItemClass.Item &&
                         (player.LeftHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)) ||
                         (Code.Path.Contains("-magearmor") &&
                          player.LeftHandItemSlot.Itemstack.Class == EnumItemClass.Item))) { }
                    else
                    {
                        RMUtilities.ServerToPlayerSendMessage(player, $"msg-world-{Code.Path}-holditeminoffhand");
                        return false;
                    }

                    // Particles are only visual, so they are spawned on the client alone.
                    if (player.World.Side == EnumAppSide.Client)
                    { ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4); }

                    // Returns true until five seconds pass. For example, at 4.9 s the hold
                    // continues; at 5.0 s it falls through to false, the use ends and Stop
                    // performs the swap.
                    if (secondsUsed < 5.0f) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs when the player tries to release the use; the result decides whether the hold is
        /// allowed to stop here.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            if (byEntity == null) { return false; }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = byEntity as EntityPlayer;
            }
            return false; // need to return false or the tool does not properly venture into onStop() since this returns OnUseStep() and we want control
        }

        /// <summary>
        /// Performs the swap. It repeats the family and selection checks because the off-hand slot
        /// or the stone may have changed since the hold began.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null) { return; }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = byEntity as EntityPlayer;
                if (player.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") &&
                    player.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    if (player.LeftHandItemSlot.Itemstack != null && ((Code.Path.Contains("-staff") &&
                           player.LeftHandItemSlot.Itemstack.Class == EnumItemClass.Item &&
                         (player.LeftHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)) ||
                         (Code.Path.Contains("-magearmor") &&
                          player.LeftHandItemSlot.Itemstack.Class == EnumItemClass.Item &&
                          IsMageArmorPiece(player.LeftHandItemSlot.Itemstack)))) { }
                    else
                    {
                        RMUtilities.ServerToPlayerSendMessage(player, $"msg-world-{Code.Path}-holditeminoffhand");
                        return;
                    }

                    if (!slot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm"))
                    {
                        RMUtilities.ServerToPlayerSendMessage(player, "msg-world-notransmogstoneselectionmade");
                        return;
                    }

                    // A hold ended early, by movement, lost sneak or release, arrives here with
                    // fewer than five seconds and returns with the stone and the off-hand item
                    // untouched; for example, 3.2 s does nothing.
                    if (secondsUsed < 5.0f) { return; }

                    if (Code.Path.Contains("-staff"))
                    {
                        // A clone of the held item is the fallback, used only when the stone's
                        // path contains neither "shape" nor "color".
                        Item newItem = player.LeftHandItemSlot.Itemstack.Item.Clone();
                        ItemStack newItemStack = new ItemStack(newItem, 1);

                        // The selection replaces one variant of the held item's code: "model" for
                        // shape stones, "colorprimary" for staff colour stones. If a path
                        // contained both words, the colour line runs second and wins.
                        if (Code.Path.Contains("shape")) { newItemStack = new ItemStack(byEntity.World.GetItem(player.LeftHandItemSlot.Itemstack.Item.CodeWithVariant("model", slot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"))), 1); }
                        if (Code.Path.Contains("color")) { newItemStack = new ItemStack(byEntity.World.GetItem(player.LeftHandItemSlot.Itemstack.Item.CodeWithVariant("colorprimary", slot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"))), 1); }

                        // Binding flags are copied only when present, so an unbound staff stays
                        // without those attributes.
                        if (player.LeftHandItemSlot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly)) { newItemStack.Attributes.SetBool(AttributeIsSoulboundTextOnly, player.LeftHandItemSlot.Itemstack.Attributes.GetBool(AttributeIsSoulboundTextOnly, false)); }
                        if (player.LeftHandItemSlot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly)) { newItemStack.Attributes.SetString(key: AttributeSoulboundPlayerIDTextOnly, player.LeftHandItemSlot.Itemstack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly)); }

                        // The new collectible reads the remaining durability of the old off-hand
                        // stack, and that value is written onto the new stack. For example, a
                        // staff with 300 uses left keeps 300 after becoming another model.
                        int remainingDurability = newItemStack.Collectible.GetRemainingDurability(player.LeftHandItemSlot.Itemstack);
                        newItemStack.Attributes.SetInt("durability", remainingDurability);

                        // One stone is taken from the right-hand slot before the off-hand stack is
                        // replaced, and both slots are marked dirty so the change syncs to the
                        // client.
                        player.RightHandItemSlot.TakeOut(1);
                        player.RightHandItemSlot.MarkDirty();
                        player.LeftHandItemSlot.Itemstack = newItemStack;
                        player.LeftHandItemSlot.MarkDirty();
                        return;
                    }

                    // Same sequence as the staff branch; only the variant key used for colour
                    // differs.
                    if (Code.Path.Contains("-magearmor"))
                    {
                        Item newItem = player.LeftHandItemSlot.Itemstack.Item.Clone();
                        ItemStack newItemStack = new ItemStack(newItem, 1);

                        if (Code.Path.Contains("shape")) { newItemStack = new ItemStack(byEntity.World.GetItem(player.LeftHandItemSlot.Itemstack.Item.CodeWithVariant("model", slot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"))), 1); }
                        // Armour colour stones replace the "color" variant, not "colorprimary" as
                        // staffs do.
                        if (Code.Path.Contains("color")) { newItemStack = new ItemStack(byEntity.World.GetItem(player.LeftHandItemSlot.Itemstack.Item.CodeWithVariant("color", slot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"))), 1); }

                        if (player.LeftHandItemSlot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly)) { newItemStack.Attributes.SetBool(AttributeIsSoulboundTextOnly, player.LeftHandItemSlot.Itemstack.Attributes.GetBool(AttributeIsSoulboundTextOnly, false)); }
                        if (player.LeftHandItemSlot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly)) { newItemStack.Attributes.SetString(key: AttributeSoulboundPlayerIDTextOnly, player.LeftHandItemSlot.Itemstack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly)); }

                        // Wear carries over the same way as for staffs: the old armour piece's
                        // remaining durability is stored on the replacement.
                        int remainingDurability = newItemStack.Collectible.GetRemainingDurability(player.LeftHandItemSlot.Itemstack);
                        newItemStack.Attributes.SetInt("durability", remainingDurability);

                        player.RightHandItemSlot.TakeOut(1);
                        player.RightHandItemSlot.MarkDirty();
                        player.LeftHandItemSlot.Itemstack = newItemStack;
                        player.LeftHandItemSlot.MarkDirty();
                    }
                }
                else { }
            }
        }

        /// <summary>
        /// True when the stack's code path names a head, body or leg armour piece.
        /// </summary>
        private static bool IsMageArmorPiece(ItemStack stack)
        {
            return stack.Collectible.Code.Path.Contains("armorhead") || stack.Collectible.Code.Path.Contains("armorbody") || stack.Collectible.Code.Path.Contains("armorlegs");
        }
    }
}
