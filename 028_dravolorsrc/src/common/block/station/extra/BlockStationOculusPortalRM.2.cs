/*
 * Drives a portal block linked to an oculus core block entity, and reacts to whatever enters its
 * space. Players standing in an active portal keep getting rust sickness reapplied. Single dropped
 * items are routed through the portal's OculusAnchorPos to the core. A spell cipher dropped while
 * the core is off starts a creation process. Once the core is on, items are matched against the
 * core's outstanding requirements: IngredientItems and IngredientAmounts keyed by slot name, with
 * slot 0 of the core's inventory holding the cipher. Matches can trigger instability when tiers
 * mismatch, wrong items are thrown back with area debuffs, and on the client the block emits
 * particles every tick.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.item.spell;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.debuffs.singular;
using dravolor.src.system.enums;
using System;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using static Vintagestory.API.Common.EntityAgent;

namespace dravolor.src.common.block.station.extra
{
    /// <summary>
    /// Holds no per-position state of its own; all crafting state lives on the portal and core
    /// block entities it looks up on each entity tick.
    /// </summary>
    public class BlockStationOculusPortalRM : Block
    {
        /// <summary>
        /// Fixed identifier string exposed statically, independent of the block's asset code.
        /// </summary>
        public static string NAME { get; } = "BlockStationOculusPortalRM";
        /// <summary>
        /// Set only where the API is a client API; on the server the `as` cast leaves it null.
        /// </summary>
        public ICoreClientAPI? capi;
        /// <summary>
        /// Created in OnLoaded on both sides, so it must exist before OnAsyncClientParticleTick
        /// runs.
        /// </summary>
        public ParticleSystemRM ParticlesRM;

        public BlockStationOculusPortalRM()
        {
        }

        #region LOGIC HANDLING

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Stays null on a server instance because the `as` cast fails there.
            capi = api as ICoreClientAPI;
            ParticlesRM = new ParticleSystemRM();
            // Entity particle setup runs once per block type load, before any particle tick can
            // use the system.
            ParticlesRM.InitEntityParticles();
        }

        /// <summary>
        /// Empty override with no base call, so the held-item tooltip gets no text added by this
        /// block.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
        }

        /// <summary>
        /// Handles players and dropped items separately; an entity that is neither passes through
        /// without effect.
        /// </summary>
        public override void OnEntityInside(IWorldAccessor world, Entity? entity, BlockPos pos)
        {
            if (entity == null) { return; }

            if (entity is EntityPlayer player)
            {
                // Any block variant whose code path contains the off marker skips the debuff;
                // every other variant counts as active.
                if (!Code.Path.Contains("oculusportal-off"))
                {
                    //Debuff Stuff
                    if (!player.WatchedAttributes.HasAttribute("entitybehavior-debuff-rustsickness-timer_rm") ||
                    (player.WatchedAttributes.HasAttribute("entitybehavior-debuff-rustsickness-timer_rm") &&
                    (!(player.WatchedAttributes.GetInt("entitybehavior-debuff-rustsickness-timer_rm", 0) > 4))))
                    {
                        // Reapplies when the timer attribute is missing or reads 4 or less. A
                        // player with a timer of 5 is skipped; at 4 it is topped back up to 6, so
                        // the sickness persists for as long as the player stays inside.
                        RMHelpers.SendPacketApplyDebuffRustSickness(6, player);
                    }
                }
            }

            if (entity is EntityItem itemEntity)
            {
                // Dead item entities are ignored, including ones already consumed earlier in this
                // same call.
                if (itemEntity.Itemstack == null || !entity.Alive) { return; }
                // Only single-item stacks are processed, so each accepted drop always counts as
                // exactly one unit toward a requirement.
                if (itemEntity.Itemstack.StackSize != 1) { return; }

                // Each link in the chain (portal entity, anchor position, core entity, connected
                // pedestal) must exist, or the item is left untouched.
                BlockEntityStationOculusPortalRM? bePortal = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationOculusPortalRM;
                if (bePortal == null) { return; }
                if (bePortal.OculusAnchorPos == null) { return; }

                BlockEntityStationOculusCoreRM? beOculusAnchor = world.BlockAccessor.GetBlockEntity(bePortal.OculusAnchorPos.AsBlockPos) as BlockEntityStationOculusCoreRM;
                if (beOculusAnchor == null) { return; }
                if (beOculusAnchor.ConnectedOculusPedestalPos == null) { return; }

                // The core's power state is compared as a string against the enum member name.
                if (beOculusAnchor.PowerStatus.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    // Only an item-class stack whose item is a spell cipher can start a recipe.
                    if (itemEntity.Itemstack.Class.Equals(EnumItemClass.Item) &&
                        itemEntity.Itemstack.Item is ItemSpellCipherRM)
                    {
                        // An occupied slot 0 means a recipe is already loaded, so a second cipher
                        // is ignored.
                        if (!beOculusAnchor.Inventory[0].Empty) { return; }
                        // The cipher's last code part is passed as the recipe key. Execution
                        // continues afterward with the core now on, but the cipher entity is dead,
                        // so the Alive check in the slot loop keeps it from being counted as an
                        // ingredient.
                        RunStartCreationProcess(world, itemEntity, beOculusAnchor, bePortal, pos, itemEntity.Itemstack.Item.LastCodePart(0));
                    }
                }

                // The checks below need a loaded cipher, an unpaused recipe and an existing
                // requirement map.
                if (beOculusAnchor.Inventory[0].Empty) { return; }
                if (beOculusAnchor.CraftingRecipePaused) { return; }
                if (beOculusAnchor.IngredientItems == null) { return; }

                if (beOculusAnchor.PowerStatus.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    // The dravolor:zdebug item clears every outstanding requirement and
                    // jumps the core straight to its completion state.
                    if (itemEntity.Itemstack.Collectible.Code.Domain.Equals("dravolor") && itemEntity.Itemstack.Collectible.Code.Path.Equals("zdebug"))
                    {
                        beOculusAnchor.IngredientItems.Clear();
                        beOculusAnchor.IngredientAmounts.Clear();
                        if (beOculusAnchor.IngredientItems.Count == 0 && !beOculusAnchor.Inventory[0].Empty)
                        {
                            // Uses the same completion transition as the normal path: the status
                            // becomes whatever essence type the core records as required.
                            beOculusAnchor.PowerStatus = beOculusAnchor.RequiredEssenceType;
                            beOculusAnchor.MarkDirty(true);
                        }
                        beOculusAnchor.MarkDirty(true);
                        bePortal.MarkDirty(true);
                        // The entity is removed only on the server; the client waits for the
                        // server to remove it.
                        if (api.World.Side.IsServer())
                        {
                            itemEntity.Die();
                        }
                        return;
                    }


                    // Slots are visited in enum order, and the loop breaks after the first slot
                    // that still has both an item and an amount entry. Only that head slot is
                    // compared, so requirements must be met in order. An item that matches a later
                    // slot is treated as wrong while an earlier slot is still open.
                    foreach (ESynthesisRecipeSlot slot in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                    {
                        if (beOculusAnchor.IngredientItems.ContainsKey(slot.ToString()) && beOculusAnchor.IngredientAmounts.ContainsKey(slot.ToString()) && itemEntity.Alive)
                        {
                            if (beOculusAnchor.IngredientItems[slot.ToString()].Equals((itemEntity.Itemstack.Collectible.Code)))
                            {
                                beOculusAnchor.WrongItemCounter = 0;
                                // Deposited ingredients live at the slot index plus one, because
                                // inventory slot 0 holds the cipher.
                                if (beOculusAnchor.Inventory[(int)slot + 1].Empty)
                                {
                                    beOculusAnchor.Inventory[(int)slot + 1].Itemstack = itemEntity.Itemstack;
                                    beOculusAnchor.Inventory.MarkSlotDirty((int)slot + 1);
                                }
                                else
                                {
                                    // An occupied slot is merged into only when the codes match.
                                    if (beOculusAnchor.Inventory[(int)slot + 1].Itemstack.Collectible.Code.Equals(itemEntity.Itemstack.Collectible.Code))
                                    {
                                        beOculusAnchor.Inventory[(int)slot + 1].Itemstack.StackSize += itemEntity.Itemstack.StackSize;
                                        beOculusAnchor.Inventory.MarkSlotDirty((int)slot + 1);
                                    }
                                }
                                world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), pos.X, pos.Y, pos.Z, null, false, 10f, 0.15f);
                                // With stack size always 1 here, a requirement of 3 needs three
                                // separate drops: 3, then 2, then 1, then 0.
                                beOculusAnchor.IngredientAmounts[slot.ToString()] -= itemEntity.Itemstack.StackSize;
                                // Removing both keys closes this slot, so the next slot in enum
                                // order becomes the one compared on the following drop.
                                if (beOculusAnchor.IngredientAmounts[slot.ToString()] <= 0)
                                {
                                    beOculusAnchor.MarkDirty(true);
                                    beOculusAnchor.IngredientItems.Remove(slot.ToString());
                                    beOculusAnchor.IngredientAmounts.Remove(slot.ToString());
                                    beOculusAnchor.MarkDirty(true);
                                }
                                beOculusAnchor.MarkDirty(true);
                                bePortal.MarkDirty(true);

                                // Instability applies only when the recipe's runestone tier
                                // exceeds the tier the core's caps provide. For example, recipe 4
                                // with caps 2 gives an amount of 2, which takes the severe branch.
                                if (beOculusAnchor.RunestoneTierCaps < beOculusAnchor.RunestoneTierRecipe)
                                {
                                    int instabilityAmount = beOculusAnchor.RunestoneTierRecipe - beOculusAnchor.RunestoneTierCaps;
                                    // The roll falls in 1..100, since the upper bound of Next is
                                    // exclusive.
                                    int randomRoll = world.Rand.Next(1, 101);
                                    if (instabilityAmount >= 2)
                                    {
                                        // Severe tiers always pause the recipe: 66–100 asks for
                                        // light essence (35%), 33–65 for dark, and 1–32 for
                                        // neutral. The essence demand is drawn from 150..749.
                                        if (randomRoll >= 66) { beOculusAnchor.CraftingRecipePaused = true; beOculusAnchor.PowerStatus = EOculusCorePowerStatus.onrequiresessencelight.ToString(); beOculusAnchor.RequireEssenceLightAmount = world.Rand.Next(150, 750); }
                                        else if (randomRoll >= 33) { beOculusAnchor.CraftingRecipePaused = true; beOculusAnchor.PowerStatus = EOculusCorePowerStatus.onrequiresessencedark.ToString(); beOculusAnchor.RequireEssenceDarkAmount = world.Rand.Next(150, 750); }
                                        else if (randomRoll >= 0) { beOculusAnchor.CraftingRecipePaused = true; beOculusAnchor.PowerStatus = EOculusCorePowerStatus.onrequiresessenceneutral.ToString(); beOculusAnchor.RequireEssenceNeutralAmount = world.Rand.Next(150, 750); }
                                        
                                        // The rift is spawned two blocks below the core, the same
                                        // offset used for explosions and debuff centers.
                                        beOculusAnchor.SpawnRiftAtLocation(beOculusAnchor.Pos.AddCopy(0, -2, 0), 7f, 30);
                                        ApplyDebuffsForInstabilityItem(beOculusAnchor, bePortal, instabilityAmount);
                                        // Independent second roll, so an explosion follows a
                                        // severe instability roughly one time in four.
                                        int randomExplodeRoll = world.Rand.Next(1, 101);
                                        if (randomExplodeRoll <= 25){ beOculusAnchor.TriggerExplosion(world, beOculusAnchor.Pos.AddCopy(0, -2, 0)); }
                                    }
                                    else if (instabilityAmount >= 1)
                                    {
                                        // A mild instability pauses only on 40 or above: 80–100
                                        // light, 60–79 dark, 40–59 neutral, with demands drawn
                                        // from 40..249. Rolls of 1–39 leave the recipe running.
                                        if (randomRoll >= 80) { beOculusAnchor.CraftingRecipePaused = true; beOculusAnchor.PowerStatus = EOculusCorePowerStatus.onrequiresessencelight.ToString(); beOculusAnchor.RequireEssenceLightAmount = world.Rand.Next(40, 250); }
                                        else if (randomRoll >= 60) { beOculusAnchor.CraftingRecipePaused = true; beOculusAnchor.PowerStatus = EOculusCorePowerStatus.onrequiresessencedark.ToString(); beOculusAnchor.RequireEssenceDarkAmount = world.Rand.Next(40, 250); }
                                        else if (randomRoll >= 40) { beOculusAnchor.CraftingRecipePaused = true; beOculusAnchor.PowerStatus = EOculusCorePowerStatus.onrequiresessenceneutral.ToString(); beOculusAnchor.RequireEssenceNeutralAmount = world.Rand.Next(40, 250); }
                                        
                                        // Separate roll, so a small rift appears on 50–100, i.e.
                                        // 51% of the time.
                                        int randomSpawnRiftRoll = world.Rand.Next(1, 101);
                                        if (randomSpawnRiftRoll >= 50){ beOculusAnchor.SpawnRiftAtLocation(beOculusAnchor.Pos.AddCopy(0, -2, 0), 3f, 30); }
                                        // Debuffs are applied on every mild instability, whether
                                        // or not the recipe was paused or a rift spawned.
                                        ApplyDebuffsForInstabilityItem(beOculusAnchor, bePortal, instabilityAmount);
                                    }
                                }
                                // Completion is reached only when every requirement slot has been
                                // removed while the cipher is still loaded.
                                if (beOculusAnchor.IngredientItems.Count == 0 && !beOculusAnchor.Inventory[0].Empty)
                                {
                                    beOculusAnchor.PowerStatus = beOculusAnchor.RequiredEssenceType;
                                    beOculusAnchor.MarkDirty(true);
                                }
                                // The item is consumed and the over-consumption check runs only on
                                // the server, after the amounts above were updated.
                                if (api.World.Side.IsServer())
                                {
                                    itemEntity.Die();

                                    beOculusAnchor.RunCheckToSeeIfTooManyItemsWereConsumed();
                                }
                            }
                            else
                            {
                                // Consecutive wrong drops accumulate here; any correct match
                                // resets the counter to 0.
                                beOculusAnchor.WrongItemCounter += 1;
                                // The rejected item lands two blocks below the core and two blocks
                                // out along its facing suffix. For example, a north-facing core
                                // sends it to z+2 and an east-facing one to x−2. Any other suffix
                                // leaves the core position itself.
                                BlockPos launchItemOutPos = beOculusAnchor.Pos.AddCopy(0, 0, 0);
                                if (beOculusAnchor.Block.LastCodePart(0).Equals("north")){ launchItemOutPos = beOculusAnchor.Pos.AddCopy(0, -2, 2); }
                                if (beOculusAnchor.Block.LastCodePart(0).Equals("south")) { launchItemOutPos = beOculusAnchor.Pos.AddCopy(0, -2, -2); }
                                if (beOculusAnchor.Block.LastCodePart(0).Equals("east")) { launchItemOutPos = beOculusAnchor.Pos.AddCopy(-2, -2, 0); }
                                if (beOculusAnchor.Block.LastCodePart(0).Equals("west")) { launchItemOutPos = beOculusAnchor.Pos.AddCopy(2, -2, 0); }
                                // Debuffs are applied using the counter value that was just
                                // incremented.
                                ApplyDebuffsForWrongItem(beOculusAnchor, bePortal);
                                // The stack is respawned with zero velocity at the centre of the
                                // chosen block, so it drops straight down there.
                                api.World.SpawnItemEntity(itemEntity.Itemstack, new Vec3d(launchItemOutPos.X + .5, launchItemOutPos.Y + .5, launchItemOutPos.Z + .5), new Vec3d(0.0, 0.0, 0.0));
                                if (api.World.Side.IsServer())
                                {
                                    itemEntity.Die();
                                }
                                bePortal.MarkDirty(true);
                                beOculusAnchor.MarkDirty(true);
                                // Ends the slot scan after handling the head slot's mismatch.
                                break;
                            }
                            // Reached after a successful match, so only one slot ever consumes a
                            // given drop.
                            break;
                        }
                    }
                }
            }
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // A null result means breaking this block yields no item drops.
            return null;
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // The outline colour is given as 0–255 channel values with an alpha of 0.
            return new Vec4f(0f, 255f, 230f, 0f);
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        #endregion

        #region PARTICLE HANDLING

        /// <summary>
        /// Always opts into client particle ticks and forces wind influence off, overriding
        /// whatever the base call set.
        /// </summary>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            bool toReturn = base.ShouldReceiveClientParticleTicks(world, player, pos, out isWindAffected);
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // The second-to-last code part of this block is passed as the particle variant.
            ParticlesRM.SpawnParticleOculusPortal(manager, api.World, pos, true, LastCodePart(1));
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }

        #endregion

        #region FUNCTIONS

        /// <summary>
        /// Loads the cipher into the core, powers it on, places the portal blocks for the on state,
        /// then asks the core to set up the recipe. The last two steps need to come after the
        /// status change, because they receive the on status and the recipe key.
        /// </summary>
        private void RunStartCreationProcess(IWorldAccessor world, EntityItem ingredient, BlockEntityStationOculusCoreRM beoa, BlockEntityStationOculusPortalRM beop, BlockPos pos, string recipeIn)
        {
            // Slot 0 is the marker that a recipe is loaded; the guards in OnEntityInside read its
            // emptiness.
            beoa.Inventory[0].Itemstack = ingredient.Itemstack;
            beoa.Inventory.MarkSlotDirty(0);
            ingredient.Die();
            world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), pos.X, pos.Y, pos.Z, null, false, 10f, 0.15f);
            beoa.PowerStatus = EOculusCorePowerStatus.on.ToString();
            // Clears any pause left over from a previous run, so the first ingredient drop is
            // accepted.
            beoa.CraftingRecipePaused = false;
            // The portal placement routine receives the anchor position stored on this portal and
            // the on status string.
            beoa.RunOculusPortalBlockPlacement(world, beop.OculusAnchorPos.AsBlockPos, EOculusCorePowerStatus.on.ToString());
            beoa.MarkDirty(true);
            beop.MarkDirty(true);

            // The recipe key comes from the cipher item's last code part.
            beoa.RunOculusStartItemBlockCreationProcess(recipeIn);

            beoa.MarkDirty(true);
            beop.MarkDirty(true);
        }

        /// <summary>
        /// Runs only on the server. It finds living players within 8 blocks horizontally and
        /// vertically of the point under the core, and grades the punishment by the core's
        /// wrong-item counter.
        /// </summary>
        private void ApplyDebuffsForWrongItem(BlockEntityStationOculusCoreRM beoa, BlockEntityStationOculusPortalRM beop)
        {
            if (api.World.Side.IsClient()) return;
            Vec3d pos = beoa.Pos.ToVec3d().AddCopy(0.5f, -2.5f, 0.5f);
            Entity[]? entities = api.World.GetEntitiesAround(pos, 8, 8, e => e is EntityPlayer && e.Alive);
            if (entities.Length == 0) { return; }
            if (entities != null)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    Entity entityT = entities.GetValue(i) as Entity;
                    if (entityT is EntityPlayer player)
                    {
                        // Each player rolls separately, so players standing together can receive
                        // different effects.
                        int syphonEffects = api.World.Rand.Next(1, 101);
                        // Three or more wrong drops gets the heavy tier, two gets the medium tier,
                        // and one gets a single light effect.
                        if (beoa.WrongItemCounter >= 3)
                        {
                            RMHelpers.SendPacketApplyDebuffWither(60, player);
                            RMHelpers.SendPacketApplyDebuffManaburn(30, player);

                            // The rolls split into quarters: 75–100, 50–74, 25–49 and 1–24 (the
                            // last is 24%). Each band pairs two effects at the tier's duration.
                            if (syphonEffects >= 75) { RMHelpers.SendPacketApplyDebuffConfusion(45, player); RMHelpers.SendPacketApplyDebuffRecoil(45, player); }
                            else if (syphonEffects >= 50) { RMHelpers.SendPacketApplyDebuffDrift(45, player); RMHelpers.SendPacketApplyDebuffFrozen(45, player); }
                            else if (syphonEffects >= 25) { RMHelpers.SendPacketApplyDebuffWeighted(45, player); RMHelpers.SendPacketApplyDebuffFatigue(45, player); }
                            else { RMHelpers.SendPacketApplyDebuffFlickerfire(45, player); RMHelpers.SendPacketApplyDebuffWeakness(45, player); }
                        }
                        else if (beoa.WrongItemCounter >= 2)
                        {
                            RMHelpers.SendPacketApplyDebuffManaburn(15, player);

                            if (syphonEffects >= 75) { RMHelpers.SendPacketApplyDebuffConfusion(30, player); RMHelpers.SendPacketApplyDebuffRecoil(30, player); }
                            else if (syphonEffects >= 50) { RMHelpers.SendPacketApplyDebuffDrift(30, player); RMHelpers.SendPacketApplyDebuffFrozen(30, player); }
                            else if (syphonEffects >= 25) { RMHelpers.SendPacketApplyDebuffWeighted(30, player); RMHelpers.SendPacketApplyDebuffFatigue(30, player); }
                            else { RMHelpers.SendPacketApplyDebuffFlickerfire(30, player); RMHelpers.SendPacketApplyDebuffWeakness(30, player); }
                        }
                        else
                        {
                            // The light tier applies one effect at duration 15, chosen by the same
                            // quarter bands.
                            if (syphonEffects >= 75){ RMHelpers.SendPacketApplyDebuffRecoil(15, player); }
                            else if (syphonEffects >= 50){ RMHelpers.SendPacketApplyDebuffFrozen(15, player); }
                            else if (syphonEffects >= 25){ RMHelpers.SendPacketApplyDebuffFatigue(15, player); }
                            else{ RMHelpers.SendPacketApplyDebuffFlickerfire(15, player); }
                        }
                        // The explosion and counter reset happen inside the player loop. The first
                        // player processed at a counter of 3 or more triggers them, and later
                        // players in the same call then read a counter of 0 and fall to the light
                        // tier.
                        if (beoa.WrongItemCounter >= 3)
                        {
                            beoa.TriggerExplosion(api.World, beoa.Pos.AddCopy(0, -2, 0));
                            beoa.WrongItemCounter = 0;
                            beoa.MarkDirty(true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same radius and effect tables as the wrong-item path, but graded by the
        /// instability amount passed in rather than the counter, and it never explodes or resets
        /// anything.
        /// </summary>
        private void ApplyDebuffsForInstabilityItem(BlockEntityStationOculusCoreRM beoa, BlockEntityStationOculusPortalRM beop, int counter)
        {
            if (api.World.Side.IsClient()) return;
            Vec3d pos = beoa.Pos.ToVec3d().AddCopy(0.5f, -2.5f, 0.5f);
            Entity[]? entities = api.World.GetEntitiesAround(pos, 8, 8, e => e is EntityPlayer && e.Alive);
            if (entities.Length == 0){ return; }
            if (entities != null)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    Entity entityT = entities.GetValue(i) as Entity;
                    if (entityT is EntityPlayer player)
                    {
                        int syphonEffects = api.World.Rand.Next(1, 101);
                        // Callers pass the tier gap. A gap of 2 arrives from the severe branch and
                        // gets the medium tier here, so only gaps of 3 or more reach the heavy
                        // tier.
                        if (counter >= 3)
                        {
                            RMHelpers.SendPacketApplyDebuffWither(60, player);
                            RMHelpers.SendPacketApplyDebuffManaburn(30, player);
                            if (syphonEffects >= 75) { RMHelpers.SendPacketApplyDebuffConfusion(45, player); RMHelpers.SendPacketApplyDebuffRecoil(45, player); }
                            else if (syphonEffects >= 50) { RMHelpers.SendPacketApplyDebuffDrift(45, player); RMHelpers.SendPacketApplyDebuffFrozen(45, player); }
                            else if (syphonEffects >= 25) { RMHelpers.SendPacketApplyDebuffWeighted(45, player); RMHelpers.SendPacketApplyDebuffFatigue(45, player); }
                            else { RMHelpers.SendPacketApplyDebuffFlickerfire(45, player); RMHelpers.SendPacketApplyDebuffWeakness(45, player); }
                        }
                        else if (counter >= 2)
                        {
                            RMHelpers.SendPacketApplyDebuffManaburn(15, player);
                            if (syphonEffects >= 75) { RMHelpers.SendPacketApplyDebuffConfusion(30, player); RMHelpers.SendPacketApplyDebuffRecoil(30, player); }
                            else if (syphonEffects >= 50) { RMHelpers.SendPacketApplyDebuffDrift(30, player); RMHelpers.SendPacketApplyDebuffFrozen(30, player); }
                            else if (syphonEffects >= 25) { RMHelpers.SendPacketApplyDebuffWeighted(30, player); RMHelpers.SendPacketApplyDebuffFatigue(30, player); }
                            else { RMHelpers.SendPacketApplyDebuffFlickerfire(30, player); RMHelpers.SendPacketApplyDebuffWeakness(30, player); }
                        }
                        else
                        {
                            // A gap of 1 applies one light effect at duration 15 per player.
                            if (syphonEffects >= 75){ RMHelpers.SendPacketApplyDebuffRecoil(15, player); }
                            else if (syphonEffects >= 50){ RMHelpers.SendPacketApplyDebuffFrozen(15, player); }
                            else if (syphonEffects >= 25){ RMHelpers.SendPacketApplyDebuffFatigue(15, player); }
                            else{ RMHelpers.SendPacketApplyDebuffFlickerfire(15, player); }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
