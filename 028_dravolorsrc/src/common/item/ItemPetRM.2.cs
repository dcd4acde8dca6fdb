/*
 * Lets a held token add a familiar to the player's unlocked list by holding right click while
 * sneaking for five seconds. A familiar's id is the last two parts of the item code, kept in the
 * player's watched string array "player-watchedattributes-pet-unlockedpets_rm". The tooltip and
 * the start handler read that array to flag or refuse familiars already owned. The step handler
 * cancels the hold on movement, jumping or releasing sneak, and spawns particles on the client.
 * The stop handler appends the id, consumes one item and marks the attribute dirty. An item whose
 * path contains "-admin-" instead unlocks every key in DravoLor.NamesForUnlockedPets.
 */
using System;
using System.Linq;
using System.Text;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace dravolor.src.common.item;
/// <summary>
/// Item class for pet functionality.
/// </summary>
public class ItemPetRM : Item
{
    public static string NAME { get; } = nameof(ItemPetRM);

    /// <summary>
    /// Client api.
    /// </summary>
    private ICoreClientAPI capi { get; set; }

    /// <summary>
    /// Particle system reference.
    /// </summary>
    public ParticleSystemRM ParticlesRM;

    /// <summary>
    /// Gui Dialog.
    /// </summary>
    public GuiDialog dlg;

    /// <summary>
    /// Text only, for player attribute if pet has been renamed.
    /// </summary>
    protected string SavedPetName;

    public ItemPetRM()
    {
    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // On the server the cast gives null; GetHeldItemInfo is the only method here that reads
        // capi.
        capi = api as ICoreClientAPI;
        // Each item type builds its own particle system on load; OnHeldInteractStep uses it on the
        // client.
        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string itemCode = inSlot.Itemstack.Collectible.FirstCodePart();
        dsc.AppendLine(
            Lang.Get("dravolor:tooltip-item-" + itemCode + "-1")
        );

        // The id joins the second-to-last and last code parts: "pet-bear-black" gives
        // "bear-black".
        string itemCodeStripped = inSlot.Itemstack.Collectible.LastCodePart(1) + "-" + inSlot.Itemstack.Collectible.LastCodePart();
        string[] petArray = capi.World.Player.Entity.WatchedAttributes.GetStringArray("player-watchedattributes-pet-unlockedpets_rm", Array.Empty<string>());
        // Entries are matched by substring, and each matching entry appends the note again.
        foreach (string pet in petArray)
        {
            if (pet.Contains(itemCodeStripped))
            {
                dsc.AppendLine("");
                dsc.AppendLine(
                    Lang.Get("dravolor:msg-world-youalreadyhavethisfamiliar")
                );
            }
        }

        dsc.AppendLine("");
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
    {
        // These two hints come before any hints the base item supplies.
        WorldInteraction[] auxilaryInteractions = new WorldInteraction[]
        {
            new WorldInteraction
            {
                ActionLangCode = "dravolor:heldinteraction-itempetbear-spawnpet",
                MouseButton = EnumMouseButton.Right
            },
            new WorldInteraction
            {
                ActionLangCode = "dravolor:heldinteraction-itempetbear-renamepet",
                HotKeyCode = "sneak",
                MouseButton = EnumMouseButton.Right
            }
        };

        return ArrayExtensions.Append(auxilaryInteractions, base.GetHeldInteractionHelp(inSlot));
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
    {
        // Only the first event of a press is handled; repeats return with handling unchanged.
        if (!firstEvent)
        {
            return;
        }

        if (byEntity == null)
        {
            return;
        }

        if (byEntity as EntityPlayer is { } player)
        {
            string itemCodeStripped = slot.Itemstack.Collectible.LastCodePart(1) + "-" + slot.Itemstack.Collectible.LastCodePart();
            string[] petArray = player.WatchedAttributes.GetStringArray("player-watchedattributes-pet-unlockedpets_rm", Array.Empty<string>());
            // The ownership check comes before the sneak check, so an owned familiar is refused
            // even while sneaking.
            foreach (string pet in petArray)
            {
                if (pet.Contains(itemCodeStripped))
                {
                    RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-youalreadyhavethisfamiliar");
                    handHandling = EnumHandHandling.NotHandled;

                    return;
                }
            }

            if (player.Controls.Sneak)
            {
                // PreventDefault keeps the hold going into the step calls, while NotHandled ends
                // the use here.
                handHandling = EnumHandHandling.PreventDefault;
            }
            else
            {
                RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-sneaktouse");
                handHandling = EnumHandHandling.NotHandled;
            }
        }
        else
        {
            handHandling = EnumHandHandling.NotHandled;
        }
    }

    public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null)
        {
            return false;
        }

        if (byEntity as EntityPlayer is { } player)
        {
            // Moving or jumping ends the use at once; the message is sent only when this runs on
            // the server.
            if (player.Controls.TriesToMove || player.Controls.Jump)
            {
                SendServerToPlayerMessage(player, "msg-world-useinterrupted");
                return false;
            }

            if (!player.Controls.Sneak)
            {
                SendServerToPlayerMessage(player, "msg-world-staysneakingtouse");
                return false;
            }

            // Particles are only spawned on the client, where the visual effect is shown.
            if (player.World.Side == EnumAppSide.Client)
            {
                ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4);
            }

            // The hold continues while under five seconds; at 4.9 this returns true, and at 5.0 it
            // returns false so the stop handler sees secondsUsed of at least 5.
            return secondsUsed < 5;
        }

        return false;
    }

    public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
    {
        if (byEntity == null)
        {
            return false;
        }

        // Returning true lets releasing the use stop it before five seconds.
        return true;
    }

    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null)
        {
            return;
        }

        if (byEntity as EntityPlayer is { } player)
        {
            // The lookup has no default here, so a player who never stored the array gets null,
            // handled below.
            var petArray = player.WatchedAttributes.GetStringArray("player-watchedattributes-pet-unlockedpets_rm");
            var itemCodeStripped = slot.Itemstack.Collectible.LastCodePart(1) + "-" + slot.Itemstack.Collectible.LastCodePart();

            // Releasing sneak before the stop, or stopping before five seconds, grants nothing and keeps the token.
            if (!player.Controls.Sneak || secondsUsed < 5)
            {
                return;
            }

            //for testing
            if (slot.Itemstack.Collectible.Code.Path.Contains("-admin-"))
            {
                // Overwrites the whole array with every key of the name table, replacing the
                // earlier entries.
                player.WatchedAttributes.SetStringArray("player-watchedattributes-pet-unlockedpets_rm", DravoLor.NamesForUnlockedPets.Keys.ToArray());
                player.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-unlockedpets_rm");
                RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-allpetshavebeenunlocked");

                slot.TakeOut(1);
                slot.MarkDirty();
                return;
            }
            else if (petArray == null)
            {
                // First familiar: the array becomes just this id, e.g. ["bear-black"].
                petArray = new[] { itemCodeStripped };
                slot.TakeOut(1);
                slot.MarkDirty();
            }
            else if (petArray.Contains(itemCodeStripped))
            {
                return;
            }
            else
            {
                // Concat builds a new array: ["bear-black"] plus "wolf-grey" gives ["bear-black",
                // "wolf-grey"].
                petArray = petArray.Concat(new[] { itemCodeStripped }).ToArray();
                slot.TakeOut(1);
                slot.MarkDirty();
            }

            RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-youacquiredanewfamiliar");
            player.WatchedAttributes.SetStringArray("player-watchedattributes-pet-unlockedpets_rm", petArray);
            // Marking the path dirty after the set lets the change reach the client copy read by
            // the tooltip and the start check.
            player.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-unlockedpets_rm");
        }
    }

    public override string GetHeldTpUseAnimation(ItemSlot activeHotbarSlot, Entity byEntity)
    {
        // Returning null gives no third-person use animation while the token is held in use.
        return null;
    }

    /// <summary>
    /// Send messages to player.
    /// </summary>
    /// <param name="byEntityIn">the player</param>
    /// <param name="messageIn">message</param>
    private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
    {
        // Only the server instance sends, so calls from both sides deliver one chat notification,
        // looked up as "dravolor:" plus the key.
        if (byEntityIn.World.Side == EnumAppSide.Server)
        {
            IServerPlayer splr = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
            splr?.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
        }
    }
}
