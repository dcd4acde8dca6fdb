using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using Vintagestory.Common;

namespace CraftableCompanion
{
    /// <summary>
    /// Robot companion that can be claimed, packed into an item, repaired, revived with metal parts
    /// and switched between emitting and not emitting light.
    /// </summary>
    public class EntityCraftableCompanion : EntityGlowingAgent
    {
        public bool lightEmitting
        {
            // Kept in watched attributes so every client sees the same light state.
            get { return WatchedAttributes.GetBool("lightEmitting", false); }
            set { WatchedAttributes.SetBool("lightEmitting", value); }
        }

        public override byte[] LightHsv
        {
            get
            {
                if (!lightEmitting)
                {
                    // Returning null means the entity gives off no light, whatever the base light
                    // colour is.
                    return null;
                }
                return base.LightHsv;
            }
        }

        public bool isStorageOpenClient = false;
        public bool isStorageOpenServer = false;

        // Force the game to sync the animation state between clients and server
        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            // Call the original method first
            base.OnReceivedServerPacket(packetid, data);

            // If it's our door packet, handle it
            if (packetid == (int)MyPackets.StorageConnected)
            {
                // Only the first byte is read: 1 means open, any other value means closed.
                bool newState = data[0] == 1;

                isStorageOpenClient = newState;
                isStorageOpenServer = newState;
            }
        }

        // Handling orphaned Automatons
        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);

            ICoreServerAPI sapi = Api as ICoreServerAPI;

            ModSystemEntityOwnership ownership = Api.ModLoader.GetModSystem<ModSystemEntityOwnership>();
            // Only the server changes ownership state, and only while the companion is alive.
            if (Alive && Api.Side == EnumAppSide.Server)
            {
                // Both -1 (abandoned) and a missing owner tree are checked, so an already
                // abandoned companion is skipped on each tick.
                if (WatchedAttributes.GetLong("guardedEntityId", 0L) != -1 && WatchedAttributes.GetTreeAttribute("ownedby") == null) // The player may have deleted the character holding this automaton or they'd wear out (and disappear) - abandon it
                {
                    if (ownership != null)
                    {
                        ITreeAttribute ownerTree = WatchedAttributes.GetTreeAttribute("ownedby");
                        string ownerUid = ownerTree?.GetString("uid");
                        // The tree is null whenever this branch is reached, so the uid is always
                        // empty here and the companion is always marked abandoned.
                        if (string.IsNullOrEmpty(ownerUid))
                        {
                            WatchedAttributes.SetLong("guardedEntityId", -1); // Setting to -1 makes the companion behave as though it was picked up but lost - ie. it can be picked up again and chopped up for parts as normal. If we set it to null, then it would happily accept interactions again
                            WatchedAttributes.SetString("guardedPlayerUid", null);
                            // The paths are marked dirty so clients receive the new values.
                            WatchedAttributes.MarkPathDirty("guardedEntityId");
                            WatchedAttributes.MarkPathDirty("guardedPlayerUid");
                        }
                    }
                }
            }
        }

        // Akin to starting it up
        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            EntityPlayer player = byEntity as EntityPlayer; // Null when not a player (Needed when any kind of mob wants to pick up the companion, so nothing gets 'ownership' of it)
            // Only an abandoned companion (-1, no owner tree) can be claimed; a newly spawned one
            // with the default 0 falls through to the other interactions.
            if (Alive && (WatchedAttributes.GetLong("guardedEntityId", 0L) == -1 && WatchedAttributes.GetTreeAttribute("ownedby") == null))
            {
                // Ownership is claimed only on the server and only by players, so mobs never end
                // up owning it.
                if (player != null && World.Side == EnumAppSide.Server)
                {
                    var mod = Api.ModLoader.GetModSystem<ModSystemEntityOwnership>();
                    mod.ClaimOwnership(this, byEntity);
                    WatchedAttributes.SetLong("guardedEntityId", byEntity.EntityId);
                    WatchedAttributes.SetString("guardedPlayerUid", player.PlayerUID);
                    WatchedAttributes.MarkPathDirty("guardedEntityId");
                    WatchedAttributes.MarkPathDirty("guardedPlayerUid");
                    EntityBehaviorCraftableCompanionCommandable behavior = GetBehavior<EntityBehaviorCraftableCompanionCommandable>();
                    if (behavior != null)
                    {
                        // Refreshes the cached follow-target name right after claiming, so the
                        // info text shows the new owner at once.
                        behavior.SetGuardedName(0f);
                    }
                }

                // Only do this once - we don't need it to spam the player chat
                if (World.Side == EnumAppSide.Client)
                {
                    (byEntity.World.Api as ICoreClientAPI)?.TriggerIngameError(this, "newowner", Lang.Get("craftablecompanion:newowner"));
                }
            }
            else
            {

                // Picking up the companion (Only the owner can pick up the bot; not while sprinting, so as not to interfere with toggling the lights)

                if (player != null && itemslot != null && itemslot.Empty)
                {
                    // Pickup needs an empty slot from the player's backpack inventory, no sprint,
                    // and a live companion.
                    if (itemslot.Inventory is InventoryPlayerBackpacks && !byEntity.Controls.Sprint && Alive)
                    {
                        var behav = GetBehavior<EntityBehaviorCraftableCompanionCommandable>();

                        string guardOwnerUid = WatchedAttributes.GetString("guardedPlayerUid", null);

                        // Ownership is compared by player UID, not entity id, so it still holds
                        // after the owner's entity changes.
                        if (guardOwnerUid == player.PlayerUID)
                        {
                            if (World.Side == EnumAppSide.Server)
                            {
                                // Create a capture sigil (keeps inventory/ownership + captures AI state)
                                ItemStack capturedStack = ItemPickupCraftableCompanion.CreateCapturedCompanionStack(this, guardOwnerUid);
                                // If no stack could be made the companion is left in the world and
                                // the other interactions below are tried.
                                if (capturedStack != null)
                                {
                                    // Put it in the ground-pickup slot (which is targeted by the game if pick item up key is pressed)
                                    itemslot.Itemstack = capturedStack;
                                    itemslot.MarkDirty();

                                    // Release ownership/leash before despawn
                                    var ownership = Api.ModLoader.GetModSystem<ModSystemEntityOwnership>(true);
                                    if (ownership != null)
                                    {
                                        // Ownership is released before despawn so no owner record
                                        // is left pointing at a removed entity.
                                        ownership.RemoveOwnership(this);
                                    }

                                    // Always despawn on pickup - otherwise keys item as it was would duplicate companion (causing problems!)
                                    if (World is IServerWorldAccessor sws)
                                    {
                                        // PickedUp as the reason keeps the despawn from being
                                        // treated as a death.
                                        sws.DespawnEntity(this, new EntityDespawnData { Reason = EnumDespawnReason.PickedUp });
                                    }
                                    else
                                    {
                                        Die(EnumDespawnReason.PickedUp);
                                    }

                                    World.PlaySoundAt(new AssetLocation("craftablecompanion:sounds/companion_mech_idle"), this, null, true, 32, 1);
                                    // Returning here stops the light toggle and repair handling
                                    // from acting on an entity that has just been removed.
                                    return;
                                }
                            }
                        }
                        else
                        {
                            (byEntity.World.Api as ICoreClientAPI)?.TriggerIngameError(this, "notownerpickup", Lang.Get("craftablecompanion:notownerpickup"));
                            // A non-owner's click ends here on both sides; only the client shows
                            // the error because the server has no client API.
                            return;
                        }
                    }
                }

                // If the companion is offline and the player right-clicks it with 'metal parts', one of them is consumed and the companion is turned back on again.
                if (Api.Side == EnumAppSide.Server && !Alive)
                {
                    // Only an exact "metal-parts" path counts; the item's domain is not checked.
                    if (!itemslot.Empty && itemslot.Itemstack != null && itemslot.Itemstack.Collectible.Code.Path == "metal-parts")
                    {
                        var byPlayer = (byEntity as EntityPlayer)?.Player;
                        if (byPlayer == null) return;
                        // A 250 ms cooldown keeps one double click from spending two parts.
                        if (CooldownHelper.IsOnCooldown(byPlayer, 250)) return;

                        // Consume 1 metal part
                        itemslot.TakeOut(1);
                        itemslot.MarkDirty();

                        // Bring it back online
                        Revive();
                        World.PlaySoundAt(new AssetLocation("game:sounds/player/messycraft"), this, null, true, 32, 1); // Reuse forge hammering sounds as they have the right tone
                        World.PlaySoundAt(new AssetLocation("craftablecompanion:sounds/automatonrepair"), this, null, true, 32, 1);

                        // Reclaim ownership/leash for the original owner so they can command/guard immediately
                        var behav = GetBehavior<EntityBehaviorCraftableCompanionCommandable>();
                        if (behav != null)
                        {

                            // "guardOwnerUid" is tried first and "guardedPlayerUid" is the
                            // fallback; the code on display only ever writes the second one.
                            string ownerUid = behav.entity.WatchedAttributes.GetString("guardOwnerUid", null);
                            if (string.IsNullOrEmpty(ownerUid))
                                ownerUid = behav.entity.WatchedAttributes.GetString("guardedPlayerUid", null);

                            if (!string.IsNullOrEmpty(ownerUid))
                            {
                                // Reclaim ownership/leash for the original owner so they can command/guard immediately
                                var owner = Api.World.PlayerByUid(ownerUid) as IServerPlayer;
                                var ownerAgent = owner?.Entity;
                                // An owner who is offline has no entity, so ownership is not
                                // reclaimed; the guarded UID stays set and their control is kept.
                                if (ownerAgent != null)
                                {
                                    var modOwn = Api.ModLoader.GetModSystem<ModSystemEntityOwnership>();
                                    if (modOwn != null)
                                    {
                                        modOwn.ClaimOwnership(this, ownerAgent);
                                    }
                                }
                            }
                        }
                        // The interaction ends here so the repair and toggle branches don't also
                        // act on the same click.
                        return;
                    }
                }

                // Repair it: hit it with a hacking spear, or with a wrench (not while right-clicking)
                if (!itemslot.Empty && itemslot.Itemstack != null && (((itemslot.Itemstack.Collectible.Code.Path == "spear-generic-hacking") || (!byEntity.Controls.RightMouseDown && itemslot.Itemstack.Collectible.Code.Path.Contains("wrench-"))) && Alive))
                {
                    // Heal-type damage adds health: each hit restores up to 300 points, limited by
                    // max health.
                    DamageSource dmgSource = new DamageSource();
                    dmgSource.Type = EnumDamageType.Heal;
                    ReceiveDamage(dmgSource, 300f);
                    World.PlaySoundAt(new AssetLocation("craftablecompanion:sounds/automatonrepair"), this, null, true, 32, 1);
                }
                // Toggle light emitting (by right clicking with controls.sprint)
                else if (byEntity.Controls.Sprint && byEntity.Controls.RightMouseDown && !byEntity.Controls.Sneak) // Account for there being only two sprint controls (sprint + sneak)
                {
                    var byPlayer = (byEntity as EntityPlayer)?.Player; // To apply cooldown to interaction
                    if (byPlayer == null) return;
                    // A 1500 ms cooldown keeps one click from toggling the light several times.
                    if (CooldownHelper.IsOnCooldown(byPlayer, 1500)) return;

                    lightEmitting = !lightEmitting;
                    World.PlaySoundAt(new AssetLocation("craftablecompanion:sounds/lighttoggle"), this, null, true, 32, 1);
                }
                else
                {
                    // Clicks that match none of the cases above go to the base handling, which
                    // includes attacks.
                    base.OnInteract(byEntity, itemslot, hitPosition, mode);
                }
            }

        }

        // Used to add 'reactivate' button in interactions text (shown when looking at the companion) - only want this on the companion as adding an independent item to reactivate would make the process way too easy
        public override WorldInteraction[] GetInteractionHelp(IClientWorldAccessor world, EntitySelection es, IClientPlayer player)
        {
            WorldInteraction[] interactions = base.GetInteractionHelp(world, es, player);
            if (interactions == null)
            {
                // An empty array is used so the Append calls below always have something to append
                // to.
                interactions = new WorldInteraction[0];
            }

            // OFF-LINE
            if (!Alive)
            {
                interactions = interactions.Append(new WorldInteraction
                {
                    ActionLangCode = "entityinteraction-revive",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = new ItemStack[] { new ItemStack(world.GetItem(new AssetLocation("game:metal-parts")), 1) }
                });
            }

            // ON-LINE
            if (Alive)
            {
                var behav = GetBehavior<EntityBehaviorHealth>();
                // The repair hint appears only on a damaged companion, and it lists the hacking
                // spear and every wrench variant.
                if (behav.Health < behav.MaxHealth) // If damaged, allow repairing it
                {
                    interactions = interactions.Append(new WorldInteraction
                    {
                        ActionLangCode = "craftablecompanion:repaircompanion",
                        MouseButton = EnumMouseButton.Left,
                        Itemstacks = new ItemStack[] { new ItemStack(world.GetItem(new AssetLocation("game:spear-generic-hacking"))), new ItemStack(world.GetItem(new AssetLocation("game:wrench-bismuthbronze"))), new ItemStack(world.GetItem(new AssetLocation("game:wrench-tinbronze"))), new ItemStack(world.GetItem(new AssetLocation("game:wrench-blackbronze"))),
                        new ItemStack(world.GetItem(new AssetLocation("game:wrench-gold"))), new ItemStack(world.GetItem(new AssetLocation("game:wrench-silver"))), new ItemStack(world.GetItem(new AssetLocation("game:wrench-iron"))), new ItemStack(world.GetItem(new AssetLocation("game:wrench-meteoriciron"))), new ItemStack(world.GetItem(new AssetLocation("game:wrench-steel"))),
                        new ItemStack(world.GetItem(new AssetLocation("game:wrench-copper")))

                        }
                    });
                }
            }

            return interactions;
        }
    }
}
