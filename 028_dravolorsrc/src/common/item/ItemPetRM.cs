/*
 * Unlocks a companion familiar for a player. The familiar name is the last two parts of the item
 * code, and the unlocked list is kept in a watched string-array attribute on the player entity.
 * Both the tooltip and the start of use check that list and refuse items already owned. Use must
 * begin while sneaking, shows client-side particles while held, and is cut off by moving, jumping
 * or releasing sneak. When the use stops after five seconds while still sneaking, the name is added, or an item code
 * containing "-admin-" unlocks every known familiar, and one item is consumed.
 */
using System.Linq;
using System.Text;
using dravolor.src.common.particle;
using dravolor.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;

namespace dravolor.src.common.item
{
    public class ItemPetRM : Item
    {
        public static string NAME { get; } = "ItemPetRM";

        public GuiDialog dlg;

        protected string SavedPetName;

        /// <summary>
        /// Set in OnLoaded by an "as" cast, so it is null on the server side.
        /// </summary>
        ICoreClientAPI capi { get; set; }

        private readonly ParticleSystemRM ParticleSystem = new();

        public ItemPetRM() { }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            capi = api as ICoreClientAPI;

            // Sets up the particle system once per item load, before the hold steps spawn any
            // particles.
            ParticleSystem.InitEntityParticles();
        }

        #region ToolModifierStuff

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string itemDescriptor = inSlot.Itemstack.Collectible.FirstCodePart(0);

            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemDescriptor + "-1"));

            // Takes the second-to-last and last code parts; for example, a code "pet-fox-red"
            // gives "fox-red".
            string petName = inSlot.Itemstack.Collectible.LastCodePart(1) + "-" + inSlot.Itemstack.Collectible.LastCodePart(0);

            // The empty-array default covers players whose attribute was never set.
            var unlockedPets = capi.World.Player.Entity.WatchedAttributes.GetStringArray("player-watchedattributes-pet-unlockedpets_rm", []);
            foreach (string unlockedPet in unlockedPets)
            {
                // This is a substring test, so any stored name that contains petName counts as
                // owned. The note is appended once for each matching entry.
                if (unlockedPet.Contains(petName))
                {
                    dsc.AppendLine("");
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-youalreadyhavethisfamiliar"));
                }
            }

            dsc.AppendLine("");

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        #endregion

        #region ItemInteractions

        /// <summary>
        /// Right-click spawns, and sneak plus right-click renames; both entries are placed before
        /// the base help entries.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            return new WorldInteraction[]
                {
                    new()
                    {
                        ActionLangCode = "dravolor:heldinteraction-itempetbear-spawnpet",
                        MouseButton = EnumMouseButton.Right
                    },
                    new()
                    {
                        ActionLangCode = "dravolor:heldinteraction-itempetbear-renamepet",
                        HotKeyCode = "sneak",
                        MouseButton = EnumMouseButton.Right
                    }
                }
            .Append(base.GetHeldInteractionHelp(inSlot));
        }


        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            // Later events of the same press are ignored, so the ownership and sneak checks run
            // once per use.
            if (!firstEvent)
                return;

            if (byEntity == null)
                return;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerOut = byEntity as EntityPlayer;

                string petName = slot.Itemstack.Collectible.LastCodePart(1) + "-" + slot.Itemstack.Collectible.LastCodePart(0);

                var unlockedPets = playerOut.WatchedAttributes.GetStringArray("player-watchedattributes-pet-unlockedpets_rm", []);

                foreach (string unlockedPet in unlockedPets)
                {
                    // Uses the same substring match as the tooltip. Owned familiars get a message
                    // and NotHandled, so the hold never begins.
                    if (unlockedPet.Contains(petName))
                    {
                        RMHelpers.SendPacketPlayerMessage(playerOut.World, "msg-world-youalreadyhavethisfamiliar");

                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }
                }

                // PreventDefaultAction lets the hold continue into OnHeldInteractStep; without
                // sneaking the player is told to sneak and the use is not handled.
                if (playerOut.Controls.Sneak)
                {
                    handHandling = EnumHandHandling.PreventDefaultAction;
                }
                else
                {
                    RMHelpers.SendPacketPlayerMessage(playerOut.World, "msg-world-sneaktouse");

                    handHandling = EnumHandHandling.NotHandled;
                }
            }
            else
                handHandling = EnumHandHandling.NotHandled;
        }

        /// <summary>
        /// Returning true keeps the hold going and false ends it. Moving, jumping or letting go of
        /// sneak ends it early with a message.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
                return false;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                var handitemslot = byEntity.LeftHandItemSlot?.Itemstack?.Collectible;

                if (byPlayer.Controls.TriesToMove || byPlayer.Controls.Jump)
                {
                    RMUtilities.ServerToPlayerSendMessage(byPlayer, "msg-world-useinterrupted");
                    return false;
                }

                if (!byPlayer.Controls.Sneak)
                {
                    RMUtilities.ServerToPlayerSendMessage(byPlayer, "msg-world-staysneakingtouse");
                    return false;
                }

                // Particles are spawned only on the client, once per step.
                if (byPlayer.World.Side == EnumAppSide.Client)
                {
                    ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4);
                }

                // The step returns true until five seconds have passed, then returns false, which
                // ends the hold at five seconds at most.
                if (secondsUsed < 5f)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns true for every entity but null, so releasing the use stops it before five seconds.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            if (byEntity == null)
                return false;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
            }

            return true;
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
                return;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                // Without a default, a player who has never unlocked a familiar gets null here,
                // which is handled below.
                string[] playedUnlockedPets = byPlayer.WatchedAttributes.GetStringArray("player-watchedattributes-pet-unlockedpets_rm");

                string petName = slot.Itemstack.Collectible.LastCodePart(1) + "-" + slot.Itemstack.Collectible.LastCodePart(0);
                
                // If sneak is no longer held when the use stops, or the use ended before five
                // seconds, nothing is unlocked and no item is consumed.
                if (!byPlayer.Controls.Sneak || secondsUsed < 5f)
                {
                    return;
                }

                // Admin items replace the whole list with every key of NamesForUnlockedPets,
                // dropping any entries not in it, and consume one item.
                if (slot.Itemstack.Collectible.Code.Path.Contains("-admin-"))
                {
                    byPlayer.WatchedAttributes.SetStringArray("player-watchedattributes-pet-unlockedpets_rm", DravoLor.NamesForUnlockedPets.Keys.ToArray());

                    // Marking the path dirty makes the changed watched attribute sync to clients,
                    // which the tooltip check reads.
                    byPlayer.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-unlockedpets_rm");

                    RMHelpers.SendPacketPlayerMessage(byPlayer.World, "msg-world-allpetshavebeenunlocked");

                    slot.TakeOut(1);
                    slot.MarkDirty();
                }
                else
                {
                    if (playedUnlockedPets == null)
                    {
                        playedUnlockedPets = new string[] { petName };

                        slot.TakeOut(1);
                        slot.MarkDirty();
                    }
                    else
                    {
                        // Unlike the earlier substring checks, this is an exact match on the
                        // array. A duplicate returns without consuming the item or sending a
                        // message.
                        if (playedUnlockedPets.Contains(petName))
                            return;

                        playedUnlockedPets = playedUnlockedPets.Concat(new[] { petName }).ToArray();

                        slot.TakeOut(1);
                        slot.MarkDirty();
                    }

                    RMHelpers.SendPacketPlayerMessage(byPlayer.World, "msg-world-youacquiredanewfamiliar");

                    // The updated array is written back and marked dirty, so the new familiar
                    // appears in later tooltip and start-of-use checks.
                    byPlayer.WatchedAttributes.SetStringArray("player-watchedattributes-pet-unlockedpets_rm", playedUnlockedPets);

                    byPlayer.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-unlockedpets_rm");
                }
            }
        }

        public override string GetHeldTpUseAnimation(ItemSlot activeHotbarSlot, Entity byEntity)
        {
            // Returning null means no third-person use animation plays while the item is held.
            return null;
        }

        #endregion
    }
}
