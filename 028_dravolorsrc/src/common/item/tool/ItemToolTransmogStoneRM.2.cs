/*
 * Transmog stone that, held in the right hand, swaps the model or colour variant of a spellcasting
 * tool or mage armour piece held in the off hand. The stone's own code path picks the target
 * ("-staff" or "-magearmor") and the variant ("shape" or "color"). The chosen value is read from
 * the stone stack's "itementity-watchedattribute-transmogstone-changetype_rm" attribute. A plain
 * right-click on the client opens GuiDialogToolTransmogStoneRM, while a sneaking right-click
 * starts a hold that OnHeldInteractStep keeps alive for 5 seconds. After that, OnHeldInteractStop
 * replaces the off-hand stack and uses up one stone, and each use requires the player's
 * magic-unlocked watched flag.
 */
using dravolor.src.client.dialog;
using dravolor.src.common.particle;
using dravolor.src.system;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace dravolor.src.common.item.tool;
public class ItemToolTransmogStoneRM : Item
{
    public static string NAME { get; } = "ItemToolTransmogStoneRM";
    /// <summary>
    /// Created in OnLoaded on either side, but only drawn from on the client, in
    /// OnHeldInteractStep.
    /// </summary>
    public ParticleSystemRM ParticlesRM;
    /// <summary>
    /// Holds the last dialog opened by this item, so a second right-click while it is open does not
    /// build another one.
    /// </summary>
    public GuiDialogToolTransmogStoneRM dlg;
    private ICoreClientAPI capi { get; set; }
    /// <summary>
    /// Key of the player's watched boolean that gates the stone's use; it must exist and be true.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
    /// <summary>
    /// These two soulbound keys are copied from the old off-hand stack to the replacement in
    /// OnHeldInteractStop.
    /// </summary>
    protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
    protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";

    public ItemToolTransmogStoneRM()
    {
    }
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Null on the server; the dialog path in OnHeldInteractStart reads the API from the
        // entity's world instead.
        capi = api as ICoreClientAPI;
        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();
    }
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // For a code path a-b-c, characterClass is "a" and characterUsage is "b", so the first key
        // reads "dravolor:tooltip-item-a-b-1".
        string characterClass = inSlot.Itemstack.Collectible.FirstCodePart();
        string characterUsage = inSlot.Itemstack.Collectible.FirstCodePart(1);
        if(api.World.Side.IsClient())
        {
            var capi = api as ICoreClientAPI;
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
            {
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{characterClass}-{characterUsage}-1"));
                // The stored choice is shown only once the attribute exists. An empty string gets
                // the "-noname" line; any other value becomes the last key part itself, as in
                // "dravolor:tooltip-item-a-" followed by the value.
                if (inSlot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm"))
                {
                    dsc.AppendLine(" ");
                    if (inSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm") == "")
                    {
                        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{characterClass}-{characterUsage}-noname"));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{characterClass}-{characterUsage}-2") + " ");
                        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{characterClass}-{inSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm")}"));
                    }
                }
                dsc.AppendLine(" ");
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{characterClass}-2"));
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{characterClass}-3"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
        }
        dsc.AppendLine(" ");
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    /// <summary>
    /// Only the first event is handled. A non-sneaking use on the client opens the selection
    /// dialog, and a sneaking use with a fitting off-hand item sets PreventDefault, the only path
    /// that does, so the hold goes on into OnHeldInteractStep. Every other path reports why through
    /// RMHelpers.SendPacketPlayerMessage and ends with NotHandled or the base call.
    /// </summary>
    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
    {
        if (!firstEvent) return;
        if (byEntity == null) return;
        
        // A missing flag and a false flag both count as locked; the locked entity gets the message
        // and the base class's default handling.
        if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
        {
            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling);
            return;
        }
        if (byEntity is not EntityPlayer)
        {
            handHandling = EnumHandHandling.NotHandled;
            return;
        }
        
        // Null on the server, so the server never opens the dialog and returns NotHandled at the
        // null check below when not sneaking.
        var capi = byEntity.World.Api as ICoreClientAPI;
        EntityPlayer player = byEntity as EntityPlayer;     
        if (!player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || !player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
        {
            RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-thisisbeyondyourcomprehension");
        }
        if (player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
        {
            if (!player.Controls.Sneak)
            {
                if (capi == null)
                {
                    handHandling = EnumHandHandling.NotHandled;
                    return;
                }
                // True when no dialog exists yet or the last one was closed; with a dialog already
                // open, a non-sneaking click falls through to the checks below.
                if (dlg?.IsOpened() != true)
                {
                    dlg = new GuiDialogToolTransmogStoneRM(byEntity as EntityPlayer, slot.Itemstack, capi, 4, 4);
                    dlg.TryOpen();
                    dlg.OnClosed += () => byEntity = null;
                    handHandling = EnumHandHandling.NotHandled;
                    return;
                }
            }
            // A stone without a stored selection cannot be applied, whether the player sneaks or
            // clicks again with the dialog open.
            if (slot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm") == false)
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
            // Only items from the dravolor domain qualify for the off hand; anything else gets the
            // same hold-item message as an empty hand.
            if (!player.LeftHandItemSlot.Itemstack.Collectible.Code.Domain.Equals($"dravolor"))
            {
                RMHelpers.SendPacketPlayerMessage(player.World, $"msg-world-{Code.Path}-holditeminoffhand");
                handHandling = EnumHandHandling.NotHandled;
                return;
            }
            // && binds tighter than ||, so a staff stone needs a "toolspellcasting" item in the
            // off hand and a magearmor stone needs a head, body or leg armour piece.
            if (Code.Path.Contains("-staff") && player.LeftHandItemSlot.Itemstack.Collectible.Code.Path.Contains("toolspellcasting") || 
                Code.Path.Contains("-magearmor") && IsMageArmorPiece(player.LeftHandItemSlot.Itemstack))
            {
                // PreventDefault starts the hold; without sneaking the player is told to sneak
                // instead.
                if (player.Controls.Sneak)
                {
                    handHandling = EnumHandHandling.PreventDefault;
                    return;
                }
                RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-sneaktouse");
                handHandling = EnumHandHandling.NotHandled;
                return;
            }  
            RMHelpers.SendPacketPlayerMessage(player.World, $"msg-world-{Code.Path}-holditeminoffhand");
            handHandling = EnumHandHandling.NotHandled;
            return;
        }
        handHandling = EnumHandHandling.NotHandled;
    }
    /// <summary>
    /// Called each tick while the hold lasts; returning false ends it. A magic-unlocked player must
    /// keep sneaking, not move or jump, and keep a fitting off-hand item. The method returns true
    /// only while secondsUsed is below 5, so the hold ends on its own at 5 seconds and
    /// OnHeldInteractStop then sees at least 5.
    /// </summary>
    public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null) return false;
        if (byEntity is EntityPlayer player)
        {
            ItemSlot offhand = byEntity.LeftHandItemSlot;   
                
            // Moving or jumping breaks the hold for any player, before the magic flag is checked.
            if (player.Controls.TriesToMove || player.Controls.Jump)
            {
                SendServerToPlayerMessage(player, "msg-world-useinterrupted");
                return false;
            }       
            if (player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
            {
                if (!player.Controls.Sneak)
                {
                    SendServerToPlayerMessage(player, "msg-world-staysneakingtouse");
                    return false;
                }  
                // The off hand is checked again on every step because the player can swap items
                // during the hold. An empty off hand fails the check.
                if (Code.Path.Contains("-staff") && player.LeftHandItemSlot.Itemstack?.Class == EnumItemClass.Item && player.LeftHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM ||
                    Code.Path.Contains("-magearmor") && player.LeftHandItemSlot.Itemstack?.Class == EnumItemClass.Item) { }
                else
                {
                    SendServerToPlayerMessage(player, $"msg-world-{Code.Path}-holditeminoffhand");
                    return false;
                }
                // Particles are client-only visuals; the server runs the same checks without them.
                if (player.World.Side == EnumAppSide.Client)
                {
                    ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4);
                }
                if (secondsUsed < 5)
                {
                    return true;
                }
            }       
        }
        // Reached by non-players, by players without the magic flag, and once 5 seconds have
        // passed.
        return false;
    }  
    public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
    {
        if (byEntity == null) return false;
        if (byEntity is EntityPlayer player)
        {
        }
        return false;
    }
    /// <summary>
    /// Applies the change on release. It re-checks the flag, the off-hand item and the stored
    /// selection, and returns without change if the hold lasted under 5 seconds. Otherwise it
    /// builds a replacement stack from the off-hand item with one variant swapped, keeps soulbound
    /// data and remaining durability, removes one stone from the right hand and puts the new stack
    /// in the off hand.
    /// </summary>
    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null) return;
        if (byEntity is EntityPlayer player)
        {
            if (player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
            {
                // The armour branch here also requires an item that IsMageArmorPiece accepts.
                if (Code.Path.Contains("-staff") && player.LeftHandItemSlot.Itemstack?.Class == EnumItemClass.Item && player.LeftHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM ||
                    Code.Path.Contains("-magearmor") && player.LeftHandItemSlot.Itemstack?.Class == EnumItemClass.Item &&
                    IsMageArmorPiece(player.LeftHandItemSlot.Itemstack)) { }
                else
                {
                    SendServerToPlayerMessage(player, $"msg-world-{Code.Path}-holditeminoffhand");
                    return;
                }
                if (slot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm") == false)
                {
                    SendServerToPlayerMessage(player, "msg-world-notransmogstoneselectionmade");
                    return;
                }
                // Letting go before 5 seconds leaves both hands untouched.
                if (secondsUsed < 5)
                {
                    return;
                }
                if (Code.Path.Contains("-staff"))
                {
                    // The clone is the fallback when the stone's path names neither "shape" nor
                    // "color"; the new stack then carries only the attributes copied below.
                    Item item1 = player.LeftHandItemSlot.Itemstack.Item.Clone();
                    var tmpitemstack = new ItemStack(item1);
                    if (Code.Path.Contains("shape"))
                    {
                        // CodeWithVariant swaps one variant of the off-hand item's code: a staff
                        // uses "model" for shape and "colorprimary" for colour. If the path holds
                        // both words, the colour lookup runs last and wins.
                        tmpitemstack = new ItemStack(byEntity.World.GetItem(player.LeftHandItemSlot.Itemstack.Item.CodeWithVariant("model", slot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"))));
                    }
                    if (Code.Path.Contains("color"))
                    {
                        tmpitemstack = new ItemStack(byEntity.World.GetItem(player.LeftHandItemSlot.Itemstack.Item.CodeWithVariant("colorprimary", slot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"))));
                    }
                    // The soulbound flag and owner ID are copied only when present on the old
                    // stack.
                    if (player.LeftHandItemSlot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly))
                    {
                        tmpitemstack.Attributes.SetBool(AttributeIsSoulboundTextOnly, player.LeftHandItemSlot.Itemstack.Attributes.GetBool(AttributeIsSoulboundTextOnly));
                    }
                    if (player.LeftHandItemSlot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly))
                    {
                        tmpitemstack.Attributes.SetString(AttributeSoulboundPlayerIDTextOnly, player.LeftHandItemSlot.Itemstack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly));
                    }
                    // GetRemainingDurability reads the old stack, so wear carries over; an old
                    // stack with 120 remaining gives the new stack a durability of 120.
                    var tmpdura = tmpitemstack.Collectible.GetRemainingDurability(player.LeftHandItemSlot.Itemstack);
                    tmpitemstack.Attributes.SetInt("durability", tmpdura);   
                    // One item is taken from the right-hand slot, which holds the stone during
                    // use, before the off-hand stack is replaced.
                    player.RightHandItemSlot.TakeOut(1);
                    player.RightHandItemSlot.MarkDirty();
                    player.LeftHandItemSlot.Itemstack = tmpitemstack;
                    player.LeftHandItemSlot.MarkDirty();
                    return;
                }
                if (Code.Path.Contains("-magearmor"))
                {
                    Item item1 = player.LeftHandItemSlot.Itemstack.Item.Clone();
                    var tmpitemstack = new ItemStack(item1);
                    if (Code.Path.Contains("shape"))
                    {
                        tmpitemstack = new ItemStack(byEntity.World.GetItem(player.LeftHandItemSlot.Itemstack.Item.CodeWithVariant("model", slot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"))));
                    }
                    if (Code.Path.Contains("color"))
                    {
                        // Armour uses the "color" variant instead of the staff's "colorprimary";
                        // the rest of this branch mirrors the staff branch.
                        tmpitemstack = new ItemStack(byEntity.World.GetItem(player.LeftHandItemSlot.Itemstack.Item.CodeWithVariant("color", slot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"))));
                    }
                    if (player.LeftHandItemSlot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly))
                    {
                        tmpitemstack.Attributes.SetBool(AttributeIsSoulboundTextOnly, player.LeftHandItemSlot.Itemstack.Attributes.GetBool(AttributeIsSoulboundTextOnly));
                    }
                    if (player.LeftHandItemSlot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly))
                    {
                        tmpitemstack.Attributes.SetString(AttributeSoulboundPlayerIDTextOnly, player.LeftHandItemSlot.Itemstack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly));
                    }
                    var tmpdura = tmpitemstack.Collectible.GetRemainingDurability(player.LeftHandItemSlot.Itemstack);
                    tmpitemstack.Attributes.SetInt("durability", tmpdura);   
                    player.RightHandItemSlot.TakeOut(1);
                    player.RightHandItemSlot.MarkDirty();
                    player.LeftHandItemSlot.Itemstack = tmpitemstack;
                    player.LeftHandItemSlot.MarkDirty();
                    return;
                } 
            }
        }
    }
    /// <summary>
    /// Only the server sends the chat line, looked up under the "dravolor:" domain, so the client's
    /// run of the same step or stop code stays silent.
    /// </summary>
    private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
    {
        if (byEntityIn.World.Side == EnumAppSide.Server && byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) is IServerPlayer _serverPlayer)
        {
            _serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get($"dravolor:{messageIn}"), EnumChatType.Notification);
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
