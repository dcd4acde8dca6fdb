/*
 * Runs a rideable, glowing locust entity that the owner can capture, repair, heal, re-arm and
 * light up. Most toggles live in WatchedAttributes, which the server writes and clients read for
 * the light, the drill sound and the tooltips. Each server tick re-claims the stored owner through
 * the ownership mod system. A locust with no "ownedby" tree is swapped for its base entity type.
 * OnInteract tries its branches in a fixed order: pick-up, revive with metal parts, drill restore
 * with a bronze rod, then heal, light toggle or the default interaction. ReceiveDamage clamps
 * large hits to a configured cap.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.Common;
using System.Linq;

namespace RepairableLocust
{
    public class EntityRepairableLocust : EntityGlowingAgent
    {
        /// <summary>
        /// Cached ground speed factor of the block just under the feet. It is refreshed every
        /// fourth tick in OnGameTick and read by GetWalkSpeedMultiplier.
        /// </summary>
        private double belowBlockSpeedMultiplier;
        /// <summary>
        /// Cached speed factor of the block the feet stand in, refreshed together with
        /// belowBlockSpeedMultiplier.
        /// </summary>
        private double feetBlockSpeedMultiplier;
        /// <summary>
        /// Tick counter that throttles the block lookups in OnGameTick to one in four ticks.
        /// </summary>
        private int cnt;
        /// <summary>
        /// Light toggle kept in WatchedAttributes, so the server's value is saved with the entity
        /// and seen by clients through LightHsv.
        /// </summary>
        public bool lightEmitting
        {
            get { return WatchedAttributes.GetBool("lightEmitting", false); }
            set { WatchedAttributes.SetBool("lightEmitting", value); }
        }
        public override byte[] LightHsv
        {
            get
            {
                // Returning null while the light is off suppresses the glow that the base class
                // would otherwise supply.
                if (!lightEmitting) {
                    return null;
                }
                return base.LightHsv;
            }
        }
        /// <summary>
        /// Set once the stored owner has been claimed, so the claim in OnGameTick runs once per
        /// life. It is cleared again on revive.
        /// </summary>
        public bool ownershipAssigned
        {
            get { return WatchedAttributes.GetBool("ownershipAssigned", false); }
            set { WatchedAttributes.SetBool("ownershipAssigned", value); }
        }
        /// <summary>
        /// Client-only looping drill sound. It is created lazily in OnGameTick and released on
        /// despawn and on load.
        /// </summary>
        public ILoadedSound ambientSound;
        /// <summary>
        /// Server-written flag that drives the client drill sound. It is reset on load, on despawn
        /// and on pick-up.
        /// </summary>
        public bool IsExcavating
        {
            get { return WatchedAttributes.GetBool("IsExcavating", false); }
            set { WatchedAttributes.SetBool("IsExcavating", value); }
        }
        /// <summary>
        /// Remaining drill uses. A value of 0 or less means the drill is worn out and can be
        /// restored with a bronze rod.
        /// </summary>
        public int drilldurability
        {
            get { return WatchedAttributes.GetInt("locustdrilldurability", 0); }
            set { WatchedAttributes.SetInt("locustdrilldurability", value); }
        }

        public override double GetWalkSpeedMultiplier(double groundDragFactor = 0.3)
        {
            // Starts at 1.0 and multiplies in the sneak and sprint factors. The liquid penalty and
            // the cached block factors come next, then the blended walkspeed stat clamped to
            // 0..999. For example, with no sneak or sprint, feet in liquid, a below-block factor
            // of 0.5 and a feet factor of 1, the result is 1 / 2.5 × 0.5 = 0.2 times the walkspeed
            // stat.
            double speedMultiplier = (servercontrols.Sneak ? GlobalConstants.SneakSpeedMultiplier : 1.0) * (servercontrols.Sprint ? GlobalConstants.SprintSpeedMultiplier : 1.0);
            if (FeetInLiquid)
            {
                speedMultiplier /= 2.5;
            }
            speedMultiplier *= belowBlockSpeedMultiplier * feetBlockSpeedMultiplier;
            return speedMultiplier * GameMath.Clamp(Stats.GetBlended("walkspeed"), 0f, 999f);
        }

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            // Stops and disposes the sound before the entity goes away, so the loop does not keep
            // playing at its last position.
            if (ambientSound != null)
            {
                ambientSound.Stop();
                ambientSound.Dispose();
                ambientSound = null;
            }
            IsExcavating = false;
            base.OnEntityDespawn(despawn);
        }
        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();
            // Ensures the durability key exists. A freshly spawned locust therefore starts with a
            // worn-out drill until a rod is applied.
            if (!this.WatchedAttributes.HasAttribute("locustdrilldurability"))
            {
                this.WatchedAttributes.SetInt("locustdrilldurability", 0);
            }
        }

        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();
            // A reloaded entity starts without a playing sound and with excavation off, so stale
            // state from before the unload does not resume.
            if (ambientSound != null)
            {
                ambientSound.Stop();
                ambientSound.Dispose();
                ambientSound = null;
            }
            IsExcavating = false;
            if (!this.WatchedAttributes.HasAttribute("locustdrilldurability"))
            {
                this.WatchedAttributes.SetInt("locustdrilldurability", 0);
            }
        }
        
        /// <summary>
        /// Held only in memory, not in WatchedAttributes, so it starts empty for every new or
        /// reloaded instance.
        /// </summary>
        public Queue<ExcavationNode> ExcavationQueue = new Queue<ExcavationNode>();
        
        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);
            if (Api.Side == EnumAppSide.Client)
            {
                // The sound is created once per instance and then reused. It is only started or
                // stopped below, never recreated.
                if (ambientSound == null)
                {
                    ambientSound = (Api as ICoreClientAPI).World.LoadSound(new SoundParams
                    {
                        Location = new AssetLocation("repairablelocust:sounds/locust_looping_drill"),
                        ShouldLoop = true,
                        Position = base.Pos.XYZ.ToVec3f(),
                        DisposeOnFinish = false,
                        Volume = 0.6f,
                        Range = 16f
                    });
                }
                if (ambientSound != null)
                {
                    // The loop plays only while the locust is alive and the server reports it as
                    // excavating. Its position is set at each start, not every tick.
                    if (this != null && Alive && IsExcavating)
                    {
                        if (!ambientSound.IsPlaying)
                        {
                            ambientSound.SetPosition(base.Pos.XYZ.ToVec3f());
                            ambientSound.Start();
                        }
                    }
                    else
                    {
                        if (ambientSound.IsPlaying)
                        {
                            ambientSound.Stop();
                        }
                    }
                }
            }

            // Post-increment means cnt passes 0, 1 and 2 without entering, and enters when it is
            // 3. After the reset to 0 this gives one block lookup per four ticks.
            if (cnt++ > 2)
            {
                cnt = 0;
                EntityPos entityPos = base.Pos;
                // Samples just below the feet for the ground block and just above for the block
                // the feet are in. The casts truncate the coordinates toward zero.
                Block belowBlock = World.BlockAccessor.GetBlock((int)entityPos.X, (int)(entityPos.Y - 0.05000000074505806), (int)entityPos.Z);
                Block feetBlock = World.BlockAccessor.GetBlock((int)entityPos.X, (int)(entityPos.Y + 0.009999999776482582), (int)entityPos.Z);
                // Blocks whose path contains "metalspike", and blocks without a code, count as
                // factor 1, so they never slow the locust. Other blocks supply their own
                // WalkSpeedMultiplier.
                belowBlockSpeedMultiplier = ((((belowBlock != null) ? belowBlock.Code : null) != null && !belowBlock.Code.Path.Contains("metalspike")) ? belowBlock.WalkSpeedMultiplier : 1f);
                feetBlockSpeedMultiplier = ((((feetBlock != null) ? feetBlock.Code : null) != null && !feetBlock.Code.Path.Contains("metalspike")) ? feetBlock.WalkSpeedMultiplier : 1f);
            }

            ICoreServerAPI server = Api as ICoreServerAPI;
            var ownershipSystem = Api.ModLoader.GetModSystem<ModSystemEntityOwnership>(true);

            // If this locust has an owner in its attributes, claim ownership by that player on first tick.
            // This ensures only the owner can pick it up, or command it, and prevents others.
            if (!ownershipAssigned && Api.Side == EnumAppSide.Server && Alive)
            {
                // The owner UID is read from "guardOwnerUid", with "guardedPlayerUid" as the
                // fallback. The claim only succeeds while that player is online and has an entity;
                // otherwise ownershipAssigned stays false and the claim is retried on the next
                // tick.
                var ownerBehavior = GetBehavior<EntityBehaviorRepairableLocustCommandable>();
                if (ownerBehavior != null)
                {
                    string ownerUid = ownerBehavior.entity.WatchedAttributes.GetString("guardOwnerUid", null);
                    if (string.IsNullOrEmpty(ownerUid)) ownerUid = ownerBehavior.entity.WatchedAttributes.GetString("guardedPlayerUid", null);

                    if (!string.IsNullOrEmpty(ownerUid))
                    {
                        var ownerPlayer = server.World.PlayerByUid(ownerUid) as IServerPlayer;
                        var ownerEntity = ownerPlayer?.Entity;
                        if (ownerEntity != null)
                        {
                            if (ownershipSystem != null)
                            {
                                // Any existing claim is removed first, so the stored owner
                                // replaces whoever held the locust before.
                                ownershipSystem.RemoveOwnership(this);
                                ownershipSystem.ClaimOwnership(this, ownerEntity);
                                ownershipAssigned = true;
                            }
                        }
                    }
                }
            }

            // If this locust has no owner, transform it into a base-game locust and claim ownership.
            // This fixes old/hacked locusts that may have otherwise been wild.
            if (Alive && Api.Side == EnumAppSide.Server && WatchedAttributes.GetTreeAttribute("ownedby") == null)
            {
                // Only server should do ownership claim
                if (ownershipSystem != null)
                {
                    // Reads the same "ownedby" tree that the enclosing condition tested, and
                    // proceeds to conversion only when no owner UID is present.
                    var ownershipTree = WatchedAttributes.GetTreeAttribute("ownedby");
                    string assignedUid = ownershipTree?.GetString("uid");
                    if (string.IsNullOrEmpty(assignedUid))
                    {
                        // The replacement type is looked up under the same domain, with any
                        // "-hacked" suffix stripped from the path. For example, a path "x-hacked"
                        // maps to "x", and a path without the suffix maps to itself.
                        var codePath = this.Code?.Path;
                        var domain = this.Code?.Domain;

                        // Strip "-hacked" suffix so we convert back to normal locust
                        string baseCodePath = codePath.EndsWith("-hacked") ? codePath.Substring(0, codePath.Length - "-hacked".Length) : codePath;
                        AssetLocation baseCode = new AssetLocation(domain, baseCodePath);

                        EntityProperties baseType = Api.World.GetEntityType(baseCode);
                        if (baseType == null)
                        {
                            // Extra debug in case code doesn't match what this mod thinks it should be
                            Api.World.Logger.Warning($"[REpairableLocust] Missing base entity code: {baseCode}");
                            // Leaves this locust in place when the base type is unknown, so it is
                            // never despawned without a replacement being spawned.
                            return;
                        }

                        Entity baseLocust = Api.World.ClassRegistry.CreateEntity(baseType);
                        if (baseLocust != null)
                        {
                            // The new entity takes over this locust's position and facing before
                            // it is spawned.
                            baseLocust.Pos.SetPos(Pos.XYZ);
                            baseLocust.Pos.Yaw = Pos.Yaw;
                            Api.World.SpawnEntity(baseLocust);
                        }

                        // Despawn self (convert)
                        var serverWorld = World as IServerWorldAccessor;
                        if (serverWorld != null)
                        {
                            // Removes this entity once the base locust has been spawned. Dying is
                            // used only when the world is not a server world.
                            serverWorld.DespawnEntity(this, new EntityDespawnData() { Reason = EnumDespawnReason.Removed });
                        }
                        else
                        {
                            Die(EnumDespawnReason.PickedUp);
                        }

                        World.PlaySoundAt(new AssetLocation("game:sounds/player/hackingspearhit.ogg"),
                                          this, null, true, 32, 1);
                    }
                }
            }
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            // Each branch below returns when it handles the interaction, so at most one of
            // pick-up, revive, drill restore, heal or light toggle takes effect per call.
            EntityPlayer entityPlayer = byEntity as EntityPlayer;
            
            // Pick up live locust into the hand slot or the hat slot
            if (Api.Side == EnumAppSide.Server && 
                entityPlayer != null && 
                itemslot != null && 
                itemslot.Inventory is InventoryPlayerBackpacks && 
                !byEntity.Controls.Sprint && 
                Alive)
            {
                var behavior = GetBehavior<EntityBehaviorRepairableLocustCommandable>();
                string expectedOwner = WatchedAttributes.GetString("guardedPlayerUid", null);

                // Strict ownership check: only tamed owner can pick up
                if (expectedOwner != entityPlayer.PlayerUID)
                {
                    (entityPlayer.Player as IServerPlayer)?.SendIngameError("notownerpickup", Lang.Get("repairablelocust:notownerpickup"));
                    return;
                }

                // Inside this branch the call always returns, unless CreateCapturedLocustStack
                // yields null; then it falls through to the checks below.
                if (World.Side == EnumAppSide.Server)
                {
                    IsExcavating = false;
                    var targetSlot = itemslot;
                    bool usedHat = false;

                    // If the hand is not empty, check for HatSlot (index 12)
                    if (!itemslot.Empty)
                    {
                        var charInv = entityPlayer.Player.InventoryManager.GetOwnInventory("character");
                        if (charInv != null)
                        {
                            var potentialHat = charInv[12];

                            // If CombatOverhaul is present, use slot 31 (OverhaulClothingAgent.HatSlot)
                            bool hasOverhaul = Api.ModLoader.IsModEnabled("combatoverhaul") || Api.ModLoader.IsModEnabled("combatoverhaulfork");
                            if (hasOverhaul) potentialHat = charInv[31];

                            if (potentialHat != null && potentialHat.Empty)
                            {
                                // Check if this specific capture is hat-wearable
                                bool hatWearable = false;
                                string currentPath = Code?.Path ?? "";
                                // The locust is wearable only if an item "creature-<path>-hat"
                                // exists, looked up first in the repairablelocust domain and then
                                // in the locust's own domain.
                                var testStack = Api.World.GetItem(new AssetLocation("repairablelocust", "creature-" + currentPath + "-hat"));
                                if (testStack != null) {
                                    hatWearable = true;
                                } else {
                                    string domain = Code?.Domain ?? "game";
                                    testStack = Api.World.GetItem(new AssetLocation(domain, "creature-" + currentPath + "-hat"));
                                    hatWearable = (testStack != null);
                                }

                                if (hatWearable)
                                {
                                    targetSlot = potentialHat;
                                    usedHat = true;
                                }
                            }
                        }
                        else
                        {
                            // Without a character inventory an occupied hand cannot fall back to a
                            // hat, so nothing is picked up.
                            return;
                        }
                    }

                    // If not a hat capture, we MUST have an empty hand
                    if (!itemslot.Empty && !usedHat) return;

                    // The stack records the owner UID and whether it is a hat capture. The entity
                    // is only removed once a stack has actually been placed.
                    ItemStack newStack = ItemPickupRepairableLocust.CreateCapturedLocustStack(this, expectedOwner, usedHat);
                    if (newStack != null)
                    {
                        targetSlot.Itemstack = newStack;
                        targetSlot.MarkDirty();

                        if (usedHat) {
                            (entityPlayer.Player as IServerPlayer)?.SendIngameError("locusthat", Lang.Get("repairablelocust:locusthat"));
                        }

                        var modSystem = Api.ModLoader.GetModSystem<ModSystemEntityOwnership>(true);
                        // Ownership is released before despawn, so the captured locust no longer
                        // counts as an owned entity in the world.
                        if (modSystem != null) modSystem.RemoveOwnership(this);

                        var serverWorld = World as IServerWorldAccessor;
                        if (serverWorld != null)
                        {
                            serverWorld.DespawnEntity(this, new EntityDespawnData() { Reason = EnumDespawnReason.PickedUp });
                        }
                        else
                        {
                            Die(EnumDespawnReason.PickedUp);
                        }

                        World.PlaySoundAt(new AssetLocation("game:sounds/creature/locust/idle"), this, null, true, 32, 1);
                        return;
                    }
                }
            }

            // Revive path for a dead locust hit with metal parts. On the client it returns without
            // changing anything, leaving the slot change to the server.
            if (!Alive && !itemslot.Empty && itemslot.Itemstack != null && itemslot.Itemstack.Collectible.Code.Path == "metal-parts")
            {
                // Anti-dupe: item/slot ops must run on server in multiplayer
                if (Api.Side == EnumAppSide.Server)
                {
                    var player = (byEntity as EntityPlayer)?.Player;
                    if (player == null) return;
                    // The cooldown check runs before the item is taken, so repeated clicks within
                    // the window cost nothing and do nothing.
                    if (CooldownHelper.IsOnCooldown(player, 250)) return;
                    itemslot.TakeOut(1);
                    itemslot.MarkDirty();

                    // 50% failure chance to destroy locust if corrupt
                    bool fail = false;
                    double failChance = 0.5;
                    // Only locusts whose path contains "corrupt" can fail. A roll below 0.5
                    // removes the locust, and the metal part is still consumed.
                    if (Code.Path.Contains("corrupt") && Api.World.Rand.NextDouble() < failChance) fail = true;

                    if (fail)
                    {
                        Die(EnumDespawnReason.Removed);
                        World.PlaySoundAt(new AssetLocation("repairablelocust:sounds/repair_fail"), this, null, true, 32, 1f);
                    }
                    else
                    {
                        Revive();

                        World.PlaySoundAt(new AssetLocation("game:sounds/player/messycraft"), this, null, true, 32, 1f);
                        World.PlaySoundAt(new AssetLocation("repairablelocust:sounds/automatonrepair"), this, null, true, 32, 1f);
                        // Clearing the flag makes the next server tick re-claim the stored owner
                        // for the revived locust.
                        ownershipAssigned = false;
                    }
                }
                // On client, do nothing (server handles it)
                return;
            }

            if (Api.Side == EnumAppSide.Server)
            {
                // A rod is accepted only while the locust is alive and its drill is worn out,
                // matching the condition for the tooltip in GetInteractionHelp.
                if (Alive && drilldurability <= 0)
                {
                    if (!itemslot.Empty && itemslot.Itemstack != null &&
                        (itemslot.Itemstack.Collectible.Code.Path == "rod-bismuthbronze" ||
                         itemslot.Itemstack.Collectible.Code.Path == "rod-tinbronze"))
                    {
                        // Anti-dupe: item/slot ops must run on server in multiplayer
                        if (Api.Side == EnumAppSide.Server)
                        {
                            var player = (byEntity as EntityPlayer)?.Player;
                            if (player == null) return;
                            if (CooldownHelper.IsOnCooldown(player, 250)) return;
                            // One rod is consumed and durability is set to 2000, replacing the
                            // value rather than adding to it.
                            itemslot.TakeOut(1);
                            itemslot.MarkDirty();

                            World.PlaySoundAt(new AssetLocation("game:sounds/block/meteoriciron-hit-pickaxe"), this, null, true, 32, 1f);
                            drilldurability = 2000;
                        }
                        // On client, do nothing (server handles it)
                        return;
                    }
                }
            }

            if (Api.Side == EnumAppSide.Server)
            {
                if (!itemslot.Empty && itemslot.Itemstack != null && itemslot.Itemstack.Collectible.Code.Path == "spear-generic-hacking" && Alive)
                {
                    // Heals by sending a Heal-typed damage source of 300. ReceiveDamage lets Heal
                    // pass without applying the cap.
                    DamageSource damageSource = new DamageSource();
                    damageSource.Type = EnumDamageType.Heal;
                    ReceiveDamage(damageSource, 300f);

                    World.PlaySoundAt(new AssetLocation("repairablelocust:sounds/automatonrepair"), this, null, true, 32, 1f);
                }
                else if (byEntity.Controls.Sprint && byEntity.Controls.RightMouseDown && !byEntity.Controls.Sneak)
                {
                    var player = (byEntity as EntityPlayer)?.Player;
                    if (player == null) return;
                    if (CooldownHelper.IsOnCooldown(player, 1500)) return;
                    // Locusts whose path contains "sawblade" keep their current light state.
                    if (!Code.Path.Contains("sawblade"))
                    {
                        lightEmitting = !lightEmitting;

                        World.PlaySoundAt(new AssetLocation("repairablelocust:sounds/lighttoggle"), this, null, true, 32, 1f);
                    }
                }
                else
                {
                    // Default interaction
                    base.OnInteract(byEntity, itemslot, hitPosition, mode);
                }
            }
        }

        public override bool ReceiveDamage(DamageSource damageSource, float damage)
        {
            // Damage cap (defaults to 5 if config is missing)
            int cap = RepairableLocust.Config?.DamageCap ?? 5;

            // Caps hits from the cap up to just below 99, plays a blocking sound and applies the
            // cap instead. Assuming a cap of 5, a hit of 20 becomes 5, a hit of 3 stays 3, and a
            // hit of 150 passes unchanged. Heal sources always pass unchanged.
            if (damage >= cap && damageSource.Type != EnumDamageType.Heal && damage < 99f)
            {
                World.PlaySoundAt(new AssetLocation("repairablelocust:sounds/block"), this, null, true, 32, 1f);
                return base.ReceiveDamage(damageSource, cap);
            }
            else
            {
                return base.ReceiveDamage(damageSource, damage);
            }
        }

        public override WorldInteraction[] GetInteractionHelp(IClientWorldAccessor world, EntitySelection es, IClientPlayer player)
        {
            // Preserve existing interactions (e.g. vanilla "mount seat", etc.)
            WorldInteraction[] interactions = base.GetInteractionHelp(world, es, player);
            // Starts from an empty array when the base class offers nothing, so the Append calls
            // below always have an array to extend.
            if (interactions == null)
            {
                interactions = new WorldInteraction[0];
            }

            // Dead state: show vanilla-style revive (metal-parts)
            if (!Alive)
            {
                // Tells the player that a dead locust is revived with a right-click using metal
                // parts, matching the revive branch in OnInteract.
                interactions = interactions.Append(new WorldInteraction
                {
                    ActionLangCode = "entityinteraction-revive",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = new[] { new ItemStack(world.GetBlock(new AssetLocation("game:metal-parts")), 1) }
                });
            }

            // Alive and hurt: show repair with the hacking spear
            if (Alive)
            {
                var healthBh = GetBehavior<EntityBehaviorHealth>();
                // The repair hint appears only when health is below maximum, since healing a full
                // locust has no effect.
                if (healthBh.Health < healthBh.MaxHealth)
                {
                    interactions = interactions.Append(new WorldInteraction
                    {
                        ActionLangCode = "repairablelocust:repairlocust",
                        MouseButton = EnumMouseButton.Left,
                        Itemstacks = new[] { new ItemStack(world.GetItem(new AssetLocation("game:spear-generic-hacking")), 1) }
                    });
                }
            }

            // Drill durability restore tooltip (only when the drill is worn out)
            if (!(drilldurability > 0))
            {
                if (Alive)
                {
                    interactions = interactions.Append(new WorldInteraction
                    {
                        ActionLangCode = "repairablelocust:restoredrill",
                        MouseButton = EnumMouseButton.Right,
                        Itemstacks = new[]
                        {
                            new ItemStack(world.GetItem(new AssetLocation("game:rod-bismuthbronze")), 1),
                            new ItemStack(world.GetItem(new AssetLocation("game:rod-tinbronze")), 1)
                        }
                    });
                }
            }

            // Returns the base interactions followed by whichever revive, repair or drill entries
            // apply to the current state.
            return interactions;
        }
    }
}
