/*
 * Attaches the mod's entity behaviours to creatures and players as they load, spawn, reconnect or
 * are restored on the client, and tidies up a player on server disconnect. Every entity hook
 * follows the same order: clear or restore temporary particle effects first, then add each
 * behaviour only if the entity lacks it, so repeated events never stack copies. Two client-only
 * Harmony patch classes work on the game's internals. One rewrites the player-control key fields
 * on every control tick while certain effects are active, and keeps static flags so each rewrite
 * and each restore happens once. The other turns a sneaking mouse-wheel scroll on a spellcasting
 * staff into a spell selection, with a postfix that puts the hotbar slot back afterwards.
 */
using System.Linq;
using HarmonyLib;
using dravolor.src.client;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.item.tool;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.Client;

namespace dravolor.src;

public partial class DravoLor : ModSystem
{
    /// <summary>
    /// Handles a loaded entity. Non-player agents always get the particle and buff behaviours. They
    /// get the special-status behaviour only when the watched attributes say the entity is a
    /// duplicate or has a running duplicate timer, crowd-control counter or crowd-control timer.
    /// </summary>
    private void OnEntityLoaded(Entity entityIn)
    {
        // Runs for every entity, players included, before the type filter below.
        StatusEffects.ClearAllTemporaryParticleEffects(entityIn);

        // Players are excluded here. Their behaviours are attached by the client spawn, load and
        // client join handlers.
        if (entityIn is not EntityPlayer && entityIn is EntityAgent)
        {
            // By De Morgan this is true when the duplicate flag is set, the duplicate timer is
            // above 0, the crowd-control counter is above 0, or the crowd-control timer is above
            // 0. A creature with none of these attributes reads false and 0 for each, so it skips
            // this block.
            if (!(entityIn.WatchedAttributes.GetBool("entity-watchedattribute-spellduplicate-isaduplicate_rm") is false &&
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-spellduplicate-timer_rm") <= 0 &&
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm") <= 0) ||
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm") > 0)
            {
                // The presence check keeps a second load or spawn event for the same entity from
                // attaching a second copy of the behaviour.
                if (entityIn.HasBehavior<EntityBehaviorSpecialStatusEffectRM>() is false)
                {
                    entityIn.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entityIn));
                }
            }

            // Unlike the special-status behaviour, particles and buffs are given to every
            // non-player agent whatever its status.
            if (entityIn.HasBehavior<EntityBehaviorMagicParticlesRM>() is false)
            {
                entityIn.AddBehavior(new EntityBehaviorMagicParticlesRM(entityIn));
            }

            if (entityIn.HasBehavior<EntityBehaviorBuffSystemRM>() is false)
            {
                entityIn.AddBehavior(new EntityBehaviorBuffSystemRM(entityIn));
            }
        }
    }

    /// <summary>
    /// Same logic as the load handler. The status condition is repeated in four handlers and must
    /// be kept identical in all of them, or entities will get different behaviour sets depending on
    /// which event reached them.
    /// </summary>
    private void OnEntitySpawn(Entity entityIn)
    {
        StatusEffects.ClearAllTemporaryParticleEffects(entityIn);

        if (entityIn is not EntityPlayer && entityIn is EntityAgent)
        {
            if (!(entityIn.WatchedAttributes.GetBool("entity-watchedattribute-spellduplicate-isaduplicate_rm") is false &&
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-spellduplicate-timer_rm") <= 0 &&
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm") <= 0) ||
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm") > 0)
            {
                if (entityIn.HasBehavior<EntityBehaviorSpecialStatusEffectRM>() is false)
                {
                    entityIn.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entityIn));
                }
            }

            if (entityIn.HasBehavior<EntityBehaviorMagicParticlesRM>() is false)
            {
                entityIn.AddBehavior(new EntityBehaviorMagicParticlesRM(entityIn));
            }

            if (entityIn.HasBehavior<EntityBehaviorBuffSystemRM>() is false)
            {
                entityIn.AddBehavior(new EntityBehaviorBuffSystemRM(entityIn));
            }
        }
    }

    /// <summary>
    /// Server-side disconnect. The steps run in a set order: clear temporary particles, save active
    /// buffs, then remove an active pet. All of it happens while the player entity is still
    /// reachable.
    /// </summary>
    private void OnPlayerDisconnect(IServerPlayer iServerPlayer)
    {
        // A player without an entity gets no cleanup at all.
        if (iServerPlayer.Entity is not null)
        {
            EntityPlayer entityPlayer = iServerPlayer.Entity;

            StatusEffects.ClearAllTemporaryParticleEffects(entityPlayer);

            SaveActiveBuffs(entityPlayer);

            // The pet is looked up only when the active flag exists and is true. A missing flag
            // reads as false.
            if (entityPlayer.WatchedAttributes.HasAttribute("player-watchedattributes-pet-isactive_rm") && entityPlayer.WatchedAttributes.GetBool("player-watchedattributes-pet-isactive_rm", false))
            {
                // The id is stored as a long in the player's watched attributes. If no entity is
                // found, the null check below skips the removal.
                Entity pet = entityPlayer.World.GetEntityById(entityPlayer.WatchedAttributes.GetLong("player-watchedattributes-pet-entityid_rm", 0));

                if (pet is not null)
                {
                    // Removes the pet with the Expire despawn reason and no damage source, instead
                    // of killing it in combat.
                    pet.Die(EnumDespawnReason.Expire, null);
                }
            }
        }
    }

    /// <summary>
    /// Client join: adds the full set of player behaviours, each only when absent, and then runs
    /// the void vault inventory step.
    /// </summary>
    private void OnClientPlayerJoin(IClientPlayer iClientPlayer)
    {
        if (iClientPlayer.Entity is not null)
        {
            EntityPlayer entityPlayer = iClientPlayer.Entity;

            if (entityPlayer.HasBehavior<EntityBehaviorMagicKnowledgeRM>() is false)
            {
                entityPlayer.AddBehavior(new EntityBehaviorMagicKnowledgeRM(entityPlayer));
            }

            if (entityPlayer.HasBehavior<EntityBehaviorBuffSystemRM>() is false)
            {
                entityPlayer.AddBehavior(new EntityBehaviorBuffSystemRM(entityPlayer));
            }

            if (entityPlayer.HasBehavior<EntityBehaviorPetSystemRM>() is false)
            {
                entityPlayer.AddBehavior(new EntityBehaviorPetSystemRM(entityPlayer));
            }

            if (entityPlayer.HasBehavior<EntityBehaviorMagicParticlesRM>() is false)
            {
                entityPlayer.AddBehavior(new EntityBehaviorMagicParticlesRM(entityPlayer));
            }

            if (entityPlayer.HasBehavior<EntityBehaviorMagicalUnderstandingsRM>() is false)
            {
                entityPlayer.AddBehavior(new EntityBehaviorMagicalUnderstandingsRM(entityPlayer));
            }

            if (entityPlayer.HasBehavior<EntityBehaviorPlayerHeadlessRM>() is false)
            {
                entityPlayer.AddBehavior(new EntityBehaviorPlayerHeadlessRM(entityPlayer));
            }

            // Runs only when the player has an entity, and only after all the behaviours above are
            // in place.
            RunVoidVaultPlayerInventory(iClientPlayer);
        }
    }

    /// <summary>
    /// Client entity spawn. Players get the particle and headless behaviours. Other agents get the
    /// same status-based set as the load handler. Particles are cleared first for every entity.
    /// </summary>
    private void OnClientEntitySpawn(Entity entityIn)
    {
        StatusEffects.ClearAllTemporaryParticleEffects(entityIn);

        if (entityIn is EntityPlayer entityPlayer)
        {
            if (entityPlayer.HasBehavior<EntityBehaviorMagicParticlesRM>() is false)
            {
                entityPlayer.AddBehavior(new EntityBehaviorMagicParticlesRM(entityPlayer));
            }

            if (entityPlayer.HasBehavior<EntityBehaviorPlayerHeadlessRM>() is false)
            {
                entityPlayer.AddBehavior(new EntityBehaviorPlayerHeadlessRM(entityPlayer));
            }
        }

        if (entityIn is not EntityPlayer && entityIn is EntityAgent)
        {
            if (!(entityIn.WatchedAttributes.GetBool("entity-watchedattribute-spellduplicate-isaduplicate_rm") is false &&
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-spellduplicate-timer_rm") <= 0 &&
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm") <= 0) ||
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm") > 0)
            {
                if (entityIn.HasBehavior<EntityBehaviorSpecialStatusEffectRM>() is false)
                {
                    entityIn.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entityIn));
                }
            }

            if (entityIn.HasBehavior<EntityBehaviorMagicParticlesRM>() is false)
            {
                entityIn.AddBehavior(new EntityBehaviorMagicParticlesRM(entityIn));
            }

            if (entityIn.HasBehavior<EntityBehaviorBuffSystemRM>() is false)
            {
                entityIn.AddBehavior(new EntityBehaviorBuffSystemRM(entityIn));
            }
        }
    }

    /// <summary>
    /// Client entity load. Mirrors the spawn handler, but restores temporary particle effects instead of clearing
    /// them.
    /// </summary>
    private void OnClientEntityLoaded(Entity entityIn)
    {
        StatusEffects.RestoreTemporaryParticleEffects(entityIn);

        if (entityIn is EntityPlayer entityPlayer)
        {
            if (entityPlayer.HasBehavior<EntityBehaviorMagicParticlesRM>() is false)
            {
                entityPlayer.AddBehavior(new EntityBehaviorMagicParticlesRM(entityPlayer));
            }

            if (entityPlayer.HasBehavior<EntityBehaviorPlayerHeadlessRM>() is false)
            {
                entityPlayer.AddBehavior(new EntityBehaviorPlayerHeadlessRM(entityPlayer));
            }
        }

        if (entityIn is not EntityPlayer && entityIn is EntityAgent)
        {
            if (!(entityIn.WatchedAttributes.GetBool("entity-watchedattribute-spellduplicate-isaduplicate_rm") is false &&
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-spellduplicate-timer_rm") <= 0 &&
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm") <= 0) ||
                entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm") > 0)
            {
                if (entityIn.HasBehavior<EntityBehaviorSpecialStatusEffectRM>() is false)
                {
                    entityIn.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entityIn));
                }
            }

            if (entityIn.HasBehavior<EntityBehaviorMagicParticlesRM>() is false)
            {
                entityIn.AddBehavior(new EntityBehaviorMagicParticlesRM(entityIn));
            }

            if (entityIn.HasBehavior<EntityBehaviorBuffSystemRM>() is false)
            {
                entityIn.AddBehavior(new EntityBehaviorBuffSystemRM(entityIn));
            }
        }
    }

    /// <summary>
    /// Applied only when the Client patch category is patched.
    /// </summary>
    [HarmonyPatchCategory("Client")]
    [HarmonyPatch]
    public class SystemPlayerControlPatches
    {
        /// <summary>
        /// A separate StatusEffectsRM instance, used here only to ask whether an effect is active
        /// on the local player.
        /// </summary>
        private static readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();

        /// <summary>
        /// Each flag records whether the key fields currently hold rewritten values. This way a
        /// rewrite happens once, when the effect starts, and a restore happens once, when it ends,
        /// instead of on every tick. Being static, the flags last for the whole client session.
        /// </summary>
        private static bool ConfusionActive { get; set; } = false;

        private static bool FatigueActive { get; set; } = false;

        private static bool WhisperingVoidActive { get; set; } = false;

        /// <summary>
        /// Runs before the game's control tick. Harmony binds each triple-underscore parameter to
        /// the private field of that name, and because they are passed by ref, assignments change
        /// the game's fields. Of these, only forward, backward, left, right, sprint and jump are
        /// ever written.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Vintagestory.Client.NoObf.SystemPlayerControl), "OnGameTick")]
        public static void Harmony_SystemPlayerControl_OnGameTick_Prefix(
            ref int ___forwardKey,
            ref int ___backwardKey,
            ref int ___leftKey,
            ref int ___rightKey,
            ref int ___sneakKey,
            ref int ___sprintKey,
            ref int ___jumpKey,
            ref int ___sittingKey,
            ref int ___ctrlKey,
            ref int ___shiftKey
        )
        {
            // Reads the local player's entity again on each tick; before the player has joined it
            // is null, and no effect counts as active.
            EntityPlayer EntityPlayer = (DravoLor.api as ICoreClientAPI).World.Player?.Entity;

            // Confusion
            if (ConfusionActive is false && StatusEffects.IsEffectActive(EntityPlayer, ESpellNames.confusion.ToString()))
            {
                // Swaps opposite directions. For example, the forward field receives the key code
                // mapped to walkbackward, so pressing the forward key moves the player backward.
                ___forwardKey = ScreenManager.hotkeyManager.HotKeys["walkbackward"].CurrentMapping.KeyCode;
                ___backwardKey = ScreenManager.hotkeyManager.HotKeys["walkforward"].CurrentMapping.KeyCode;
                ___leftKey = ScreenManager.hotkeyManager.HotKeys["walkright"].CurrentMapping.KeyCode;
                ___rightKey = ScreenManager.hotkeyManager.HotKeys["walkleft"].CurrentMapping.KeyCode;

                ConfusionActive = true;
            }
            // Restores from the current hotkey mappings, not from saved values, so a key rebound
            // during the effect is picked up.
            if (ConfusionActive && StatusEffects.IsEffectActive(EntityPlayer, ESpellNames.confusion.ToString()) is false)
            {
                ___forwardKey = ScreenManager.hotkeyManager.HotKeys["walkforward"].CurrentMapping.KeyCode;
                ___backwardKey = ScreenManager.hotkeyManager.HotKeys["walkbackward"].CurrentMapping.KeyCode;
                ___leftKey = ScreenManager.hotkeyManager.HotKeys["walkleft"].CurrentMapping.KeyCode;
                ___rightKey = ScreenManager.hotkeyManager.HotKeys["walkright"].CurrentMapping.KeyCode;

                ConfusionActive = false;
            }
            // Fatigue / Whispering Void vs EntityControls.CanSprint spam
            if (FatigueActive is false && StatusEffects.IsEffectActive(EntityPlayer, ESpellNames.fatigue.ToString()))
            {
                // Writing 0 replaces both bound key codes until fatigue ends.
                ___sprintKey = 0;
                ___jumpKey = 0;

                FatigueActive = true;
            }
            if (FatigueActive && StatusEffects.IsEffectActive(EntityPlayer, ESpellNames.fatigue.ToString()) is false)
            {
                // Restoring fatigue brings back jump, and sprint unless whispering void still holds it.
                if (WhisperingVoidActive is false)
                {
                    ___sprintKey = ScreenManager.hotkeyManager.HotKeys["sprint"].CurrentMapping.KeyCode;
                }
                ___jumpKey = ScreenManager.hotkeyManager.HotKeys["jump"].CurrentMapping.KeyCode;

                FatigueActive = false;
            }
            // Queried once and reused by both checks below. This tier touches only sprint and
            // leaves jump alone.
            bool whisperingVoidTier1Active = StatusEffects.IsEffectActive(EntityPlayer, ESpellNames.whisperingvoid1.ToString());
            if (WhisperingVoidActive is false && whisperingVoidTier1Active is true)
            {
                ___sprintKey = 0;

                WhisperingVoidActive = true;
            }
            if (WhisperingVoidActive && whisperingVoidTier1Active is false)
            {
                if (FatigueActive is false)
                {
                    ___sprintKey = ScreenManager.hotkeyManager.HotKeys["sprint"].CurrentMapping.KeyCode;
                }

                WhisperingVoidActive = false;
            }
        }
    }

    /// <summary>
    /// Scrolls through the player's known list of spells by simulating an invisible/secondary hotbar where each spell is a slot.
    /// </summary>
    [HarmonyPatchCategory("Client")]
    [HarmonyPatch]
    public partial class HudHotbar_Patches_ForStaff
    {
        /// <summary>
        /// The hotbar slot number saved in the prefix before the game's wheel handler can move it.
        /// The postfix restores it.
        /// </summary>
        private static int previousSlotId = 0;
        /// <summary>
        /// Reset at the start of each prefix call, so the postfix restores the slot only after a
        /// scroll the prefix handled.
        /// </summary>
        private static bool shouldCancelScroll = false;

        /// <summary>
        /// A void prefix does not skip the original method, so the game's own slot change still
        /// happens and the postfix undoes it.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Vintagestory.Client.NoObf.HudHotbar), "OnMouseWheel")]
        public static void MouseWheelPrefix(MouseWheelEventArgs args)
        {
            IClientPlayer cliententity = (DravoLor.api as ICoreClientAPI).World.Player;
            shouldCancelScroll = false;

            if (cliententity is not null)
            {
                ItemSlot itemSlot = cliententity.InventoryManager.ActiveHotbarSlot;

                if (itemSlot?.Itemstack is not null)
                {
                    if (itemSlot.Itemstack.Collectible is ItemToolSpellcastingRM itemTool)
                    {
                        // Without sneak the wheel scrolls the hotbar as usual.
                        if (cliententity.Entity.Controls.Sneak)
                        {
                            // A negative delta moves to the next spell. A delta of exactly 0 takes
                            // neither branch but still sets the cancel flag below.
                            if (args.delta < 0) // Scrolling down
                            {
                                // The slot count comes from the item path and defaults to 6. The
                                // checks run in order, so the last matching tier wins. For
                                // example, a path containing "-apprentice-" gives 2 slots.
                                int maxsanctumSlot = 6;
                                if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-apprentice-")) { maxsanctumSlot = 2; }
                                if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-magician-")) { maxsanctumSlot = 4; }
                                if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-archmage-")) { maxsanctumSlot = 6; }

                                int nextSanctumSlot = cliententity.Entity.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                                // The stored index is 0-based and wraps around. With 4 slots, 1
                                // becomes 2 and 3 becomes 0. The attribute keys for memorized
                                // spells are 1-based, hence the +1 on the next line.
                                nextSanctumSlot = (nextSanctumSlot + 1) % maxsanctumSlot;
                                int memSanctumSlot = nextSanctumSlot + 1;

                                // An empty memorized slot yields the nospell name.
                                string nextSpellName = cliententity.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot" + memSanctumSlot.ToString() + "-name_rm", ESpellNames.nospell.ToString());

                                // Both the name and the 0-based index are written back. The next
                                // scroll reads its starting point from the stored index.
                                cliententity.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", nextSpellName);
                                cliententity.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", nextSanctumSlot);

                                // Receives the 0-based index, not memSanctumSlot.
                                ChangeToSelectSpell(DravoLor.api as ICoreClientAPI, cliententity.Entity, nextSanctumSlot);

                                if (cliententity.Entity.World.Side.IsClient())
                                {
                                    // ToList iterates over a copy of the loaded GUI list. Each
                                    // cast bar HUD is recomposed so the displayed spell icon
                                    // matches the new selection.
                                    foreach (GuiDialog dialog in (DravoLor.api as ICoreClientAPI).Gui.LoadedGuis.ToList())
                                    {
                                        if (dialog is HudPlayerCastBarRM spellCastCooldown)
                                        {
                                            spellCastCooldown.ComposeGuisAll();
                                            spellCastCooldown.ComposeGuisSelectedSpellIcon();
                                        }
                                    }
                                }
                            }
                            else if (args.delta > 0) // Scolling up
                            {
                                int maxsanctumSlot = 6;
                                if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-apprentice-")) { maxsanctumSlot = 2; }
                                if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-magician-")) { maxsanctumSlot = 4; }
                                if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-archmage-")) { maxsanctumSlot = 6; }

                                int nextSanctumSlot = cliententity.Entity.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                                // Adding the slot count before the modulo keeps the result
                                // non-negative, since C# % keeps the sign of the dividend. With 4
                                // slots, 0 becomes 3. A stored index left over from a larger staff
                                // still lands in range: 5 on a 2-slot staff gives (5 - 1 + 2) % 2
                                // = 0.
                                nextSanctumSlot = (nextSanctumSlot - 1 + maxsanctumSlot) % maxsanctumSlot;
                                int memSanctumSlot = nextSanctumSlot + 1;

                                string nextSpellName = cliententity.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot" + memSanctumSlot.ToString() + "-name_rm", ESpellNames.nospell.ToString());

                                cliententity.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", nextSpellName);
                                cliententity.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", nextSanctumSlot);

                                ChangeToSelectSpell(DravoLor.api as ICoreClientAPI, cliententity.Entity, nextSanctumSlot);

                                if (cliententity.Entity.World.Side.IsClient())
                                {
                                    foreach (GuiDialog dialog in (DravoLor.api as ICoreClientAPI).Gui.LoadedGuis.ToList())
                                    {
                                        if (dialog is HudPlayerCastBarRM spellCastCooldown)
                                        {
                                            spellCastCooldown.ComposeGuisAll();
                                            spellCastCooldown.ComposeGuisSelectedSpellIcon();
                                        }
                                    }
                                }
                            }

                            // Captured before the game's handler runs, so it is the slot the staff
                            // sits in.
                            previousSlotId = cliententity.InventoryManager.ActiveHotbarSlotNumber;
                            shouldCancelScroll = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the active hotbar slot back after a handled staff scroll, so the staff stays in
        /// hand.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Vintagestory.Client.NoObf.HudHotbar), "OnMouseWheel")]
        public static void MouseWheelPostfix(MouseWheelEventArgs args)
        {
            if (shouldCancelScroll)
            {
                IClientPlayer cliententity = (DravoLor.api as ICoreClientAPI).World.Player;
                cliententity.InventoryManager.ActiveHotbarSlotNumber = previousSlotId;
            }
        }

        /// <summary>
        /// Despite its name, the attribute makes this a postfix that runs after the game's control
        /// tick. It returns early when there is no player entity or when the player is sneaking.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Vintagestory.Client.NoObf.SystemPlayerControl), "OnGameTick")]
        public static void Harmony_SystemPlayerControl_OnGameTick_SpellCycling_Prefix(
            ref int ___forwardKey,
            ref int ___backwardKey,
            ref int ___leftKey,
            ref int ___rightKey,
            ref int ___sneakKey,
            ref int ___sprintKey,
            ref int ___jumpKey,
            ref int ___sittingKey,
            ref int ___ctrlKey,
            ref int ___shiftKey
        )
        {
            // The null-conditional chain yields null instead of throwing when the API, world or
            // player is missing.
            IClientPlayer cliententity = (DravoLor.api as ICoreClientAPI)?.World?.Player;

            if (cliententity?.Entity is null)
            {
                return;
            }

            if (cliententity.Entity.Controls.Sneak is true)
            {
                return;
            }
        }
    }
}
