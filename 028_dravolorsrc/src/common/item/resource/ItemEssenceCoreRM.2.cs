/*
 * An item that a player with magic unlocked can turn into an attunement core of a chosen school.
 * Using it without sneaking opens a selection dialog on the client. Sneaking and holding use for
 * five seconds then replaces the stack, and particles are spawned on the client along the way. The
 * chosen school is read from the stack attribute
 * "itementity-watchedattribute-transmogstone-changetype_rm", which nothing in this class writes.
 * OnHeldInteractStart decides whether the hold starts, OnHeldInteractStep keeps it running while
 * the player sneaks and stands still, and OnHeldInteractStop performs the swap. Soulbound
 * attributes are carried over to the new stack.
 */
using System.Text;
using dravolor.src.client.dialog;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace dravolor.src.common.item.resource;

public class ItemEssenceCoreRM : Item
{
    public static string NAME { get; } = "ItemEssenceCoreRM";
    /// <summary>
    /// Watched-attribute key that gates every use and the tooltip details.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
    /// <summary>
    /// Stack attribute keys copied onto the replacement stack in OnHeldInteractStop.
    /// </summary>
    protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
    protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";
    /// <summary>
    /// Created in OnLoaded and used by OnHeldInteractStep, so it must exist before any hold begins.
    /// </summary>
    public ParticleSystemRM ParticlesRM;
    /// <summary>
    /// The cast result is null on the server side.
    /// </summary>
    private ICoreClientAPI capi;
    /// <summary>
    /// The most recently opened selection dialog; a new one is made only when none is open.
    /// </summary>
    public GuiDialogEssenceCoreRM dlg;

    public ItemEssenceCoreRM()
    {
    }
    
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Runs on both sides, so the particle system exists wherever OnLoaded is called.
        capi = api as ICoreClientAPI;
        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string itemTypeFirstPart = inSlot.Itemstack.Collectible.FirstCodePart();
        
        if(api.World.Side.IsClient())
        {
            if((api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly)
                && (api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                // The lines below are shown only for unlocked players.
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{itemTypeFirstPart}-1"));

                if (inSlot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm"))
                {
                    dsc.AppendLine(" ");
                    // An empty selection shows the "noname" line. A selection "evocation" on code
                    // "essencecore-x" shows the "-2" header and then
                    // "dravolor:tooltip-item-essencecore-evocation".
                    if (inSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm") == "")
                    {
                        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{itemTypeFirstPart}-noname"));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{itemTypeFirstPart}-2") + " ");
                        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{itemTypeFirstPart}-" + inSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm")));
                    }
                }

                // The "-4" and "-3" lines follow in every unlocked case, with or without a
                // selection.
                dsc.AppendLine(" ");
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{itemTypeFirstPart}-4"));
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{itemTypeFirstPart}-3"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
        }
        dsc.AppendLine(" ");
        
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent? byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
    {
        // Only the first event of a press is handled, so holding does not reopen the dialog.
        if (!firstEvent) return;
        if (byEntity == null) return;
        // This is true unless the attribute exists and is true. Such players get the message, and
        // the base handling decides the outcome.
        if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) ||
            byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
            !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
        {
            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling);
            return;
        }
        
        
        if (byEntity is EntityPlayer)
        {
            EntityPlayer entityplayer = byEntity as EntityPlayer;
            
            if (!entityplayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) ||
                !entityplayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                RMHelpers.SendPacketPlayerMessage(entityplayer.World, "msg-world-thisisbeyondyourcomprehension");
            }

            if (entityplayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
                entityplayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                // Null on the server, so only the client can open the dialog below.
                var capi2 = (byEntity.World.Api as ICoreClientAPI);
                
                if (!entityplayer.Controls.Sneak)
                {
                    // A non-sneaking use on the server ends here without starting a hold.
                    if (capi2 == null)
                    {
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }
                    // If the dialog is still open, execution falls through to the selection checks
                    // instead of opening another.
                    if (dlg?.IsOpened() != true)
                    {
                        dlg = new GuiDialogEssenceCoreRM(
                            (EntityPlayer)byEntity,
                            slot.Itemstack,
                            capi2,
                            4, 4
                        );
                        dlg.TryOpen();
                        dlg.OnClosed += () => byEntity = null;
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }
                }

                // A hold never starts without a selection, because the stop logic needs one.
                if (!slot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm"))
                {
                    RMHelpers.SendPacketPlayerMessage(entityplayer.World, "msg-world-notransmogstoneselectionmade");
                    handHandling = EnumHandHandling.NotHandled;
                    return;
                }
                
                // This reduces to: the code path contains "essencecore-light",
                // "essencecore-neutral" or "essencecore-dark".
                if (
                        !((!Code.Path.Contains("essencecore-light")) &&
                        (!Code.Path.Contains("essencecore-neutral"))) ||
                        (Code.Path.Contains("essencecore-dark")) 
                    )
                {
                    if (entityplayer.Controls.Sneak)
                    {
                        // PreventDefault is the only outcome that lets the engine go on to
                        // OnHeldInteractStep and OnHeldInteractStop.
                        handHandling = EnumHandHandling.PreventDefault;
                        return;
                    }
                    RMHelpers.SendPacketPlayerMessage(entityplayer.World, "msg-world-sneaktouse");
                    handHandling = EnumHandHandling.NotHandled;
                    return;
                }

                // Other cores get a per-code key; path "essencecore-x" gives
                // "msg-world-essencecore-x-holditeminoffhand".
                RMHelpers.SendPacketPlayerMessage(entityplayer.World, "msg-world-"+Code.Path+"-holditeminoffhand");
                handHandling = EnumHandHandling.NotHandled;
                return;
            }
        }

        handHandling = EnumHandHandling.NotHandled;
    }

    /// <summary>
    /// Returning true keeps the hold going; any false ends it.
    /// </summary>
    public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent? byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null) return false;
            
        if (byEntity is EntityPlayer)
        {
            EntityPlayer entityplayer = (EntityPlayer)byEntity;
            
            // Moving or jumping aborts the hold. The chat message is only sent from the server
            // run.
            if (entityplayer.Controls.TriesToMove || entityplayer.Controls.Jump)
            {
                SendServerToPlayerMessage(entityplayer, "msg-world-useinterrupted");
                return false;
            }
            
            if (entityplayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
                entityplayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                // Releasing sneak also ends the hold.
                if (!entityplayer.Controls.Sneak)
                {
                    SendServerToPlayerMessage(entityplayer, "msg-world-staysneakingtouse");
                    return false;
                }
                
                if (entityplayer.World.Side == EnumAppSide.Client)
                {
                    ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true);
                }

                // The hold continues until 5 seconds. From then on false is returned, and a locked
                // player gets false at once.
                if(secondsUsed < 5)
                {
                    return true;
                }
            }
        }

        return false; // Give up
    }

    /// <summary>
    /// Returns false for every input.
    /// </summary>
    public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
    {
        if (byEntity == null) return false;
        
        if (byEntity is EntityPlayer)
        {
            EntityPlayer entityplayer = (EntityPlayer)byEntity;
        }
        return false;
    }

    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null) return;

        if (byEntity is EntityPlayer)
        {
            EntityPlayer entityplayer = (EntityPlayer)byEntity;
            
            if (entityplayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
                entityplayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                // Checked again because the attribute could have changed since the hold began.
                if (!slot.Itemstack.Attributes.HasAttribute("itementity-watchedattribute-transmogstone-changetype_rm"))
                {
                    SendServerToPlayerMessage(entityplayer, $"msg-world-notransmogstoneselectionmade");
                    return;
                }

                // A release before 5 seconds does nothing, so a short hold leaves the core
                // unchanged.
                if(secondsUsed < 5)
                {
                    return;
                }

                if (Code.Path.Contains($"essencecore-"))
                {
                    // A missing or empty selection both fall back to "evocation", giving item code
                    // "dravolor:attunementcore-basic-evocation".
                    string school = slot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm", ESpellSchool.evocation.ToString());
                    if (string.IsNullOrEmpty(school)) school = ESpellSchool.evocation.ToString();
                    ItemStack newStack = new ItemStack(
                        (entityplayer.World.GetItem(new AssetLocation("dravolor:attunementcore-basic-"+school))));
                    
                    // The soulbound flag and owner id are copied only if present, so the new core
                    // stays bound to the same player.
                    if (slot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly))
                    {
                        newStack.Attributes.SetBool(
                            AttributeIsSoulboundTextOnly, 
                            slot.Itemstack.Attributes.GetBool(AttributeIsSoulboundTextOnly, false));
                    }

                    if (slot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly))
                    {
                        newStack.Attributes.SetString(
                            AttributeSoulboundPlayerIDTextOnly, 
                            slot.Itemstack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly));
                    }

                    // The new collectible measures the old stack. If the core has 40 remaining,
                    // the attunement core is stored with durability 40.
                    int durability = (int)newStack.Collectible.GetRemainingDurability(slot.Itemstack);
                    newStack.Attributes.SetInt("durability", durability);
                    
                    slot.Itemstack = newStack;
                    // Marks the slot changed so the replaced stack is propagated.
                    slot.MarkDirty();
                }

                return;
            }
        }

        return; 
    }

    /// <summary>
    /// Picking the item up triggers the elemental attunement achievement without calling the base
    /// implementation.
    /// </summary>
    public override void OnCollected(ItemStack stack, Entity entity)
    {
        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementelementalattunement.ToString());
    }
    
    /// <summary>
    /// This does nothing on the client, so messages from Step and Stop reach the player only
    /// through the server-side run. The text is the localized "dravolor:" key sent as a
    /// general-chat notification.
    /// </summary>
    private void SendServerToPlayerMessage(EntityPlayer byEntity, string messageIn)
    {
        if (byEntity.World.Side == EnumAppSide.Server)
        {
            (byEntity.World.PlayerByUid(byEntity.PlayerUID) as IServerPlayer).SendMessage(
                GlobalConstants.GeneralChatGroup, 
                Lang.Get($"dravolor:{messageIn}"), 
                EnumChatType.Notification);
        }
    }
}
