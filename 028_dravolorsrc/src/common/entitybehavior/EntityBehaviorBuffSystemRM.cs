/*
 * Tracks the magic effects on one entity and turns them into per-tick game changes, with separate
 * paths for players and for other creatures. OnGameTick drives everything: each tick it runs the
 * immediate effects, and two accumulators trigger a quarter-second pass and a one-second pass. The
 * quarter-second pass asks StatusEffectsRM which effects are active and caches the answers in Has*
 * flags. The every-tick pass reads those flags, so an effect starts or stops acting up to a
 * quarter second late. Start/stop effects keep Active* flags so their setup and teardown run once
 * per change, not every tick.
 */
using dravolor.src.client;
using dravolor.src.common.blockentity.utility.extras;
using dravolor.src.common.block.utility.extras;
using dravolor.src.common.entity.companion;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.abstracts;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Util;
using dravolor.src.common.entity;

namespace dravolor.src.common.entitybehavior
{
    /// <summary>
    /// One instance is attached to each entity, so all the timers, cached flags and scan state
    /// below belong to that single bearer.
    /// </summary>
    public class EntityBehaviorBuffSystemRM : EntityBehavior
    {
        /// <summary>
        /// The code this behaviour reports through PropertyName.
        /// </summary>
        public static string NAME { get; } = "EntityBehaviorBuffSystemRM";

        /// <summary>
        /// Client API handle; only the first-login initializers fill it, and only on the client
        /// side.
        /// </summary>
        ICoreClientAPI capi;

        /// <summary>
        /// Particle helper, initialized in Initialize and again by the first-login initializers.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();
        /// <summary>
        /// Every check in this class about whether an effect is active or how long it has left goes
        /// through this object, as does every reset of stats, buffs and listeners.
        /// </summary>
        private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();

        /// <summary>
        /// Resolved once in the constructor and read on every tick that stabilize is active, to get
        /// the temporal stability at the player's block.
        /// </summary>
        SystemTemporalStability tempStabilitySystem;

        /// <summary>
        /// Seconds since the last quarter-second and one-second pass. They are set back to zero
        /// rather than reduced by the period, so any overshoot is dropped: with 0.2 s ticks the
        /// quarter-second pass fires at 0.4 s, then again 0.4 s later.
        /// </summary>
        private float QuarterSecondAccumulator;
        private float OneSecondAccumulator;

        /// <summary>
        /// Highlight slot id used both to draw and to clear the ore highlights, so each new scan
        /// replaces the previous set for that player instead of adding to it.
        /// </summary>
        private const int ARCANE_INSIGHT_HIGHLIGHT_SLOT = 57291;
        /// <summary>
        /// World time in milliseconds before which UpdateArcaneInsight will not rescan; zero lets
        /// the next call scan at once.
        /// </summary>
        private double nextArcaneInsightScanMs;
        /// <summary>
        /// Block at the centre of the last ore scan; null forces a scan on the next allowed call.
        /// </summary>
        private BlockPos lastArcaneInsightScanPos;

        private long lastJump;

        /// <summary>
        /// True until a first-login initializer has run; OnGameTick checks it on each tick and the
        /// initializer clears it.
        /// </summary>
        private bool RunOnFirstLogin = true;

        /// <summary>
        /// Counts one-second passes while soul division is active; when it reaches
        /// SoulDivisionTickTime it charges mana and starts again from zero.
        /// </summary>
        private int TickerSoulDivisionManaCost { get; set; }

        /// <summary>
        /// Seconds between soul division mana charges; the player first-login initializer sets it
        /// to 5.
        /// </summary>
        private int SoulDivisionTickTime { get; set; }

        /// <summary>
        /// Effect flags that the quarter-second pass refreshes and the every-tick pass reads. All
        /// start false, so none of their effects act until the first quarter-second pass has run.
        /// </summary>
        private bool HasStabilize { get; set; }
        private bool HasLavaWalking { get; set; }
        private bool HasWaterWalking { get; set; }
        private bool HasTiderunner { get; set; }
        private bool HasWeighted { get; set; }
        private bool HasFeatherFall { get; set; }
        private bool HasMarkOfTheZephyr { get; set; }
        private bool HasSoaringLeap { get; set; }
        private bool HasEndlessBreath { get; set; }
        private bool HasEquilibrium1 { get; set; }
        private bool HasEquilibrium2 { get; set; }
        private bool HasFly { get; set; }
        private bool HasWraithWalk { get; set; }
        /// <summary>
        /// Only the creature path sets and reads this flag.
        /// </summary>
        private bool HasSlow { get; set; }

        /// <summary>
        /// Edge flags that record whether a start/stop effect's setup has been applied, so its
        /// teardown runs exactly once when the effect disappears.
        /// </summary>
        private bool ActiveSpellArcaneSight { get; set; }
        private bool ActiveSpellWallstrider { get; set; }
        private bool ActiveSpellFly { get; set; }
        private bool ActiveSpellWraithWalk { get; set; }

        private bool ActiveDebuffWither { get; set; }
        private bool ActiveDebuffWeighted { get; set; }
        private bool ActiveDebuffStasis { get; set; }
        private bool ActiveDebuffParalysis { get; set; }
        /// <summary>
        /// Counts drift knock-ups. After the fourth, the next drift call resets it to zero instead
        /// of rolling.
        /// </summary>
        private int ActiveDebuffDriftCharge { get; set; }
        private bool ActiveDebuffOvergrowth { get; set; }

        /// <summary>
        /// Riftbloom tea counters and base mana amounts, all reset on first login: the base amounts
        /// are 1, 2 and 3, and 2, 4 and 6 for the enchanted teas.
        /// </summary>
        private int TickerRiftbloomTea1 { get; set; }
        private int TickerRiftbloomTea2 { get; set; }
        private int TickerRiftbloomTea3 { get; set; }
        private int ManaAmountRiftbloomTea1 { get; set; }
        private int ManaAmountRiftbloomTea2 { get; set; }
        private int ManaAmountRiftbloomTea3 { get; set; }
        private int ManaAmountEnchantedRiftbloomTea1 { get; set; }
        private int ManaAmountEnchantedRiftbloomTea2 { get; set; }
        private int ManaAmountEnchantedRiftbloomTea3 { get; set; }

        private int DoubleJumpStatus { get; set; }
        private bool CanDoubleJump { get; set; }

        /// <summary>
        /// Stored in the entity's watched attributes rather than in a field, and marked dirty on
        /// write so the value is sent to clients and saved with the entity.
        /// </summary>
        public bool DebuffEssenceExhaustionEligible
        {
            get { return entity.WatchedAttributes.GetBool(DebuffEssenceExhaustionEligibleTextOnly); }
            set
            {
                entity.WatchedAttributes.SetBool(DebuffEssenceExhaustionEligibleTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(DebuffEssenceExhaustionEligibleTextOnly);
            }
        }

        /// <summary>
        /// Attribute key for the property above; RunWatchedAttributeDefaultValuesIfNeeded also
        /// passes it to IsEffectActive.
        /// </summary>
        protected string DebuffEssenceExhaustionEligibleTextOnly { get; } = "entitybehavior-debuff-essenceexhaustion-eligible_rm";

        public EntityBehaviorBuffSystemRM(Entity entity) : base(entity)
        {
            // Looked up once per behaviour; every tick with stabilize active reuses this
            // reference.
            this.tempStabilitySystem = this.entity.Api.ModLoader.GetModSystem<SystemTemporalStability>();
        }

        public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
        {
            base.Initialize(properties, typeAttributes);

            // The particles and the edge flags are reset here and again by the first-login
            // initializer on the first tick.
            ParticleSystem.InitEntityParticles();

            ActiveSpellArcaneSight = false;
            ActiveSpellWallstrider = false;
            ActiveSpellFly = false;
            ActiveSpellWraithWalk = false;

            ActiveDebuffWither = false;
            ActiveDebuffWeighted = false;
            ActiveDebuffStasis = false;
            ActiveDebuffParalysis = false;
            ActiveDebuffOvergrowth = false;
        }

        public override string PropertyName()
        {
            return NAME;
        }
        /// <summary>
        /// Clears the bearer's temporary stats and spell listeners so no effect survives death.
        /// Players are cleared through the entity of the IServerPlayer found by their UID, and
        /// other agents are cleared directly. EntityPlayer is tested first because it also derives
        /// from EntityAgent.
        /// </summary>
        public override void OnEntityDeath(DamageSource damageSourceForDeath)
        {
            if (entity is EntityPlayer)
            {
                var serverPlayer = GetIServerPlayer(); // Get the correct IServerPlayer object

                StatusEffects.ResetAllTempStats(serverPlayer.Entity, "dravolor"); // Use serverPlayer.Entity
                StatusEffects.ResetAllListeners(serverPlayer.Entity, "entity-spelleffects-id_rm", "entity-tickingspell-id_rm");
            }
            else if (entity is EntityAgent)
            {
                StatusEffects.ResetAllTempStats(entity, "dravolor");
                StatusEffects.ResetAllListeners(entity, "entity-spelleffects-id_rm", "entity-tickingspell-id_rm");
            }

            ResetAllBuffsAndDebuffs(this.entity as EntityPlayer);

            // The base handler runs last, after the effect state has been cleared.
            base.OnEntityDeath(damageSourceForDeath);
        }


        /// <summary>
        /// Entry point on both sides for every tick. Players and other agents follow parallel paths
        /// that share the two accumulators. An entity is only ever one of the two, so both paths
        /// never run for the same instance.
        /// </summary>
        public override void OnGameTick(float deltaTime)
        {

            if (this.entity == null)
            {
                return;
            }

            #region On EntityPlayer Tasks

            var player = this.entity as EntityPlayer;

            if (player != null)
            {
                // We want/need this run with a delay, because in certain mods invalid way, 
                // the configs overwride in this mods  ConfigManager class may have the wrong 
                // base values loaded in on the first login. Needs to check each time, until it
                // finally runs on first actual login.
                if (RunOnFirstLogin)
                {
                    RunPlayerFirstLoginInitialization();
                }

                // Player effects wait until the player is fully in the game: on the client until
                // PlayerReadyFired, on the server until the connection state is Playing. Returning
                // early here also pauses both accumulators.
                if (player.World.Side == EnumAppSide.Client)
                {
                    // ==== ENSURE PLAYER IS READY ==== 

                    var capi = player.World.Api as ICoreClientAPI;

                    if (!capi.PlayerReadyFired)
                    {
                        return;
                    }
                }
                else 
                { 
                    var serverPlayer = player.Player as IServerPlayer;

                    if (serverPlayer == null || !(serverPlayer.ConnectionState == EnumClientState.Playing) )
                    {
                        return;
                    }
                }

                // ==== STATUS LOGIC ==== 
                // ======================================================== //
                // ==== START IMMEDIATE EFFECTS ==== 
                RunPlayerImmediateEffects(player, deltaTime);

                // ==== START QUARTERSECOND EFFECTS ==== 
                QuarterSecondAccumulator += deltaTime;

                // Fires at most once per tick, so a long tick of 0.6 s still runs the pass only
                // once and then restarts the count at zero.
                if (QuarterSecondAccumulator >= 0.25f)
                {
                    QuarterSecondAccumulator = 0;
                    RunPlayerQuarterSecondEffects(player, deltaTime);
                }

                // ==== START ONESECOND EFFECTS ==== 
                OneSecondAccumulator += deltaTime;

                // Same scheme on a one-second period; regeneration, soul division, the teas and
                // most debuffs run at this cadence.
                if (OneSecondAccumulator >= 1)
                {
                    OneSecondAccumulator = 0;
                    RunPlayerOneSecondEffects(player, deltaTime);
                }
            }

            #endregion

            // EntityPlayer derives from EntityAgent, so players are excluded explicitly and only
            // non-player agents reach the creature path. Entities that are neither get no effects.
            if (!(this.entity is EntityPlayer) && this.entity is EntityAgent)
            {
                var npc = this.entity as EntityAgent;

                if (npc != null)
                {
                    if (RunOnFirstLogin)
                    {
                        RunNonPlayerFirstLoginInitialization();
                    }

                    // ==== STATUS LOGIC ==== 
                    // ======================================================== //
                    // ==== START IMMEDIATE EFFECTS ==== 
                    RunNonPlayerImmediateEffects(npc, deltaTime);

                    // ==== START QUARTERSECOND EFFECTS ==== 
                    QuarterSecondAccumulator += deltaTime;

                    if (QuarterSecondAccumulator >= 0.25f)
                    {
                        QuarterSecondAccumulator = 0;
                        RunNonPlayerQuarterSecondEffects(npc, deltaTime);
                    }

                    // ==== START ONESECOND EFFECTS ==== 
                    OneSecondAccumulator += deltaTime;

                    if (OneSecondAccumulator >= 1)
                    {
                        OneSecondAccumulator = 0;
                        RunNonPlayerOneSecondEffects(npc, deltaTime);
                    }

                }
            }

        }

        #region Helper Methods
        /// <summary>
        /// Finds the player object for this entity by its UID and casts it to IServerPlayer. It
        /// applies only to EntityPlayer bearers.
        /// </summary>
        IServerPlayer GetIServerPlayer()
        {
            return entity.World.PlayerByUid((entity as EntityPlayer).PlayerUID) as IServerPlayer;
        }

        /// <summary>
        /// Called once per one-second pass while the tea is active, so mana is restored on every
        /// fifth call. The amount is the larger of the base and playermaxmana / 50 + base: with
        /// playermaxmana 150 and a base of 1, that is 150 / 50 + 1 = 4. Mana is added only while
        /// current mana is below totalmaxmana.
        /// </summary>
        void ApplyLogicRiftbloomTea1()
        {
            if (this.entity is EntityPlayer)
            {
                var playerIn = this.entity as EntityPlayer;

                this.TickerRiftbloomTea1++;

                // Returns until the fifth call. The counter is reset only inside the unlocked
                // branch, so a player without magic unlocked keeps counting and receives mana on
                // the first call after unlocking.
                if (TickerRiftbloomTea1 < 5) return;
                {
                    if (playerIn.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                    {
                        int restorationAmount = ManaAmountRiftbloomTea1;

                        if (playerIn.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm") > 1)
                        {
                            // Integer division: for playermaxmana below 50 the quotient is 0 and
                            // the result equals the base amount.
                            restorationAmount = Math.Max(playerIn.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 1) / 50 + ManaAmountRiftbloomTea1, ManaAmountRiftbloomTea1);
                        }

                        if (playerIn.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm") &&
                            (playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm") < playerIn.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm")))
                        {
                            playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm") + restorationAmount);
                            playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
                        }

                        TickerRiftbloomTea1 = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Same cadence and formula as the plain tea, but it adds twice the amount: with
        /// playermaxmana 150 it adds 8. It advances and resets the same TickerRiftbloomTea1 counter
        /// and reads ManaAmountRiftbloomTea1, so when both teas are active the two calls share one
        /// count.
        /// </summary>
        void ApplyLogicEnchantedRiftbloomTea1()
        {
            if (this.entity is EntityPlayer)
            {
                var playerIn = this.entity as EntityPlayer;

                this.TickerRiftbloomTea1++;

                if (TickerRiftbloomTea1 < 5) return;
                {
                    if (playerIn.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                    {
                        int restorationAmount = ManaAmountRiftbloomTea1;

                        if (playerIn.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm") > 1)
                        {
                            restorationAmount = Math.Max(playerIn.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 1) / 50 + ManaAmountRiftbloomTea1, ManaAmountRiftbloomTea1);
                        }

                        if (playerIn.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm") &&
                            (playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm") < playerIn.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm")))
                        {
                            playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm") + (restorationAmount * 2));
                            playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
                        }

                        TickerRiftbloomTea1 = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Sets HasAir on the breathe behaviour on every tick while the effect lasts. Entities
        /// without that behaviour are left untouched.
        /// </summary>
        void ApplyLogicEndlessBreath()
        {
            if (this.entity.HasBehavior<EntityBehaviorBreathe>())
            {
                this.entity.GetBehavior<EntityBehaviorBreathe>().HasAir = true;
            }
        }

        void ApplyLogicSwimSpeed()
        {
            if (this.entity.Swimming)
            {
                if (this.entity is EntityPlayer)
                {
                    var player = this.entity as EntityPlayer;
                }
            }
        }

        /// <summary>
        /// Warms the bearer by 0.00025 per tick while it is below normal body temperature;
        /// Equilibrium2 uses the same rule with 0.001. Because this runs every tick, the warming
        /// per second depends on the tick rate. A single step can overshoot normal by less than one
        /// step.
        /// </summary>
        void ApplyLogicEquilibrium1()
        {
            if (this.entity.HasBehavior<EntityBehaviorBodyTemperature>())
            {
                if (this.entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature <
                    this.entity.GetBehavior<EntityBehaviorBodyTemperature>().NormalBodyTemperature)
                {
                    this.entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature =
                        this.entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature + 0.00025f;
                }
            }
        }

        void ApplyLogicEquilibrium2()
        {
            if (this.entity.HasBehavior<EntityBehaviorBodyTemperature>())
            {
                if (this.entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature <
                    this.entity.GetBehavior<EntityBehaviorBodyTemperature>().NormalBodyTemperature)
                {
                    this.entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature =
                        this.entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature + 0.001f;
                }
            }
        }

        /// <summary>
        /// While the player is airborne, this moves the recorded start-of-fall point to the current
        /// position on every tick. On landing, the distance from that point is therefore at most
        /// one tick's drop.
        /// </summary>
        void ApplyLogicFeatherFall(EntityPlayer playerIn)
        {
            if (!playerIn.OnGround)
            {
                playerIn.PositionBeforeFalling = new Vec3d(playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z);
            }
        }

        /// <summary>
        /// Adds upward motion on every tick while sneaking. BaseJumpForce * 0.1 / 60 is clamped to
        /// 0..0.3, so no tick adds more than 0.3.
        /// </summary>
        void ApplyLogicMarkOfTheZephyr1(EntityPlayer playerIn)
        {
            if (playerIn.Controls.Sneak && playerIn.Alive)
            {
                playerIn.Pos.Motion.Y += Math.Clamp((double)(GlobalConstants.BaseJumpForce * 0.1f / 60f), 0d, 0.3);
            }
        }

        /// <summary>
        /// Adds BaseJumpForce * 0.065 / 60 of upward motion on every tick while jump is held and
        /// the player is not gliding. Holding jump keeps adding lift tick after tick.
        /// </summary>
        void ApplyLogicSoaringLeap1(EntityPlayer playerIn)
        {
            if (playerIn.Controls.Jump && playerIn.Alive && !playerIn.Controls.Gliding)
            {
                playerIn.Pos.Motion.Y += GlobalConstants.BaseJumpForce * 0.065f / 60f;
            }
        }

        /// <summary>
        /// Turns on free movement and flying with the configured speed multiplier. It overwrites
        /// MoveSpeedMultiplier, which weighted, overgrowth and paralysis also write, so whichever
        /// runs last sets the speed.
        /// </summary>
        void ApplyLogicFly(EntityPlayer playerIn)
        {
            playerIn.Player.WorldData.FreeMove = true;
            playerIn.Player.WorldData.EntityControls.IsFlying = true;
            playerIn.Player.WorldData.MoveSpeedMultiplier = DravoLor.configSpell.FLY1_BASE_STATS;
        }

        /// <summary>
        /// Reverses ApplyLogicFly and sets the speed multiplier to 1, which also replaces any
        /// slowdown another effect had set.
        /// </summary>
        void ApplyLogicFlyRemove(EntityPlayer playerIn)
        {
            playerIn.Player.WorldData.FreeMove = false;
            playerIn.Player.WorldData.EntityControls.IsFlying = false;
            playerIn.Player.WorldData.MoveSpeedMultiplier = 1f;
        }

        /// <summary>
        /// Works like flying but also sets NoClip so the player passes through blocks; the matching
        /// remove method turns all four settings off.
        /// </summary>
        void ApplyLogicWraithWalk(EntityPlayer playerIn)
        {
            playerIn.Player.WorldData.FreeMove = true;
            playerIn.Player.WorldData.EntityControls.IsFlying = true;
            playerIn.Player.WorldData.MoveSpeedMultiplier = DravoLor.configSpell.WRAITHWALK1_BASE_STATS;
            playerIn.Player.WorldData.NoClip = true;
        }

        void ApplyLogicWraithWalkRemove(EntityPlayer playerIn)
        {
            playerIn.Player.WorldData.FreeMove = false;
            playerIn.Player.WorldData.EntityControls.IsFlying = false;
            playerIn.Player.WorldData.MoveSpeedMultiplier = 1f;
            playerIn.Player.WorldData.NoClip = false;
        }

        #region Debuffs
        /// <summary>
        /// Skips creative players and anyone not found as an IServerPlayer. Each call lowers the
        /// player's own temporal stability by 0.02 and takes up to 10 saturation without going
        /// below zero: at 6 saturation it takes the remaining 6.
        /// </summary>
        void ApplyLogicDebuffRustSickness(EntityPlayer playerIn)
        {
            IServerPlayer serverplayer = playerIn.Api.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;

            if (serverplayer != null && serverplayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
            {
                if (playerIn.HasBehavior<EntityBehaviorTemporalStabilityAffected>())
                {
                    var TempStabilityBase = playerIn.GetBehavior<EntityBehaviorTemporalStabilityAffected>();

                    TempStabilityBase.OwnStability -= 0.02;
                }

                if (playerIn.HasBehavior<EntityBehaviorHunger>())
                {
                    var HungerBase = playerIn.GetBehavior<EntityBehaviorHunger>();

                    if (HungerBase.Saturation > 10)
                    {
                        HungerBase.ConsumeSaturation(10);
                    }
                    else if (HungerBase.Saturation > 0)
                    {
                        HungerBase.ConsumeSaturation(HungerBase.Saturation);
                    }
                }
            }
        }

        void ApplyLogicDebuffSilence(EntityPlayer playerIn)
        {
        }

        void ApplyLogicDebuffBlind(EntityPlayer playerIn)
        {
        }

        void ApplyLogicDebuffConfusion(EntityPlayer playerIn)
        {

        }

        /// <summary>
        /// Runs on the server on every quarter-second pass while disarm is active, so anything put
        /// in the active hand is thrown out again within a quarter second. The whole stack is
        /// taken, not one item.
        /// </summary>
        void ApplyLogicDebuffDisarm(EntityPlayer playerIn)
        {
            var slot = playerIn.ActiveHandItemSlot;

            if (slot == null || slot.Empty)
            {
                return;
            }

            ItemStack dropStack = slot.TakeOutWhole();

            if (dropStack == null)
            {
                return;
            }

            // Throw velocity is 0.1 along the view direction plus 0.1 upward; the item spawns at
            // half eye height above the feet.
            Vec3f velocity = playerIn.Pos.GetViewVector().Mul(0.1f).Add(0f, 0.1f, 0f);

            Entity itemEntity = playerIn.World.SpawnItemEntity(dropStack, playerIn.Pos.XYZ.Add(0.0, (double)playerIn.LocalEyePos.Y * 0.5, 0.0), velocity.ToVec3d());

            EntityItem ei = itemEntity as EntityItem;
            if (ei != null)
            {
                // Records on the dropped item which player it came from.
                ei.ByPlayerUid = playerIn.PlayerUID;
            }

            // Marks the emptied slot dirty so the change is synced.
            slot.MarkDirty();
        }

        /// <summary>
        /// While the charge is 3 or less, each one-second call has a 33-in-100 chance (a roll of
        /// 1..33 out of 1..100) to knock the player upward by 0.1, 0.15 or 0.2 and add one to the
        /// charge. Charges 0 to 3 allow rolls. Once the charge reaches 4, the next call only resets
        /// it, which gives a pause of at least one second.
        /// </summary>
        void ApplyLogicDebuffDrift(EntityPlayer playerIn)
        {
            if (playerIn.Alive)
            {
                if (ActiveDebuffDriftCharge <= 3)
                {
                    int roll = playerIn.World.Rand.Next(1, 101);

                    if (roll <= 33)
                    {
                        int knockSpeed = playerIn.World.Rand.Next(1, 4);
                        double knockUpMotion = 0.1;

                        if (knockSpeed == 1)
                        {
                            knockUpMotion = 0.1;
                        }
                        else if (knockSpeed == 2)
                        {
                            knockUpMotion = 0.15;
                        }
                        else if (knockSpeed == 3)
                        {
                            knockUpMotion = 0.2;
                        }

                        playerIn.Pos.Motion.Add(new Vec3d(0, knockUpMotion, 0));

                        ActiveDebuffDriftCharge++;
                    }
                }
                else
                {
                    ActiveDebuffDriftCharge = 0;
                }
            }
        }

        void ApplyLogicDebuffFatigue(EntityPlayer playerIn)
        {
            if (playerIn.Alive)
            {

            }
        }

        /// <summary>
        /// Server-only. The speed test uses the absolute value of the summed motion components:
        /// motion (0.05, 0, 0.03) sums to 0.08, which is above 0.07, so damage is dealt. The damage
        /// is 0.2, 0.3 or 0.5 depending on a roll of 1..3.
        /// </summary>
        void ApplyLogicDebuffFlickerfire(EntityPlayer playerIn)
        {
            if (playerIn.Alive &&
                playerIn.World.Side.IsServer())
            {
                float speedMagnitude = (float)Math.Abs(playerIn.Pos.Motion.X + playerIn.Pos.Motion.Y + playerIn.Pos.Motion.Z);
                float damage = 0.2f;
                int roll = playerIn.World.Rand.Next(1, 4);

                if (roll == 1)
                {
                    damage = 0.2f;
                }
                else if (roll == 2)
                {
                    damage = 0.3f;
                }
                else if (roll == 3)
                {
                    damage = 0.5f;
                }

                if (speedMagnitude > 0.07f)
                {

                    playerIn.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Block, Type = EnumDamageType.Injury, SourcePos = playerIn.Pos.XYZ }, damage);
                }
            }
        }

        /// <summary>
        /// Caps body temperature at 30 once per second. Temperatures of 30 or below are left alone,
        /// so this never warms the bearer.
        /// </summary>
        void ApplyLogicDebuffFrozen(EntityPlayer playerIn)
        {
            if (playerIn.HasBehavior<EntityBehaviorBodyTemperature>())
            {
                var TempStabilityBase = playerIn.GetBehavior<EntityBehaviorBodyTemperature>();

                var curBodyTemp = TempStabilityBase.CurBodyTemperature;

                if (curBodyTemp > 30f)
                {
                    TempStabilityBase.CurBodyTemperature = 30f;
                }
            }
        }

        /// <summary>
        /// Server-only, once per second. Triggers at a block light of 14 or more (sky light is
        /// ignored) or when either hand holds a light source. Saturation drains 25 at a time: from
        /// 30 it drops to 5, then to 0. Only once saturation is zero does health lose 0.1 per call.
        /// </summary>
        void ApplyLogicDebuffLucentAgony(EntityPlayer playerIn)
        {
            if (playerIn.World.Side.IsServer())
            {
                var lightValue = playerIn.World.BlockAccessor.GetLightLevel(playerIn.Pos.AsBlockPos, EnumLightLevelType.OnlyBlockLight);

                if (lightValue >= 14 || PlayerHandHeldLight(playerIn))
                {
                    if (playerIn.HasBehavior<EntityBehaviorHunger>())
                    {
                        var HungerBase = playerIn.GetBehavior<EntityBehaviorHunger>();

                        if (HungerBase.Saturation > 25)
                        {
                            HungerBase.ConsumeSaturation(25);
                        }
                        else if (HungerBase.Saturation > 0)
                        {
                            HungerBase.ConsumeSaturation(HungerBase.Saturation);
                        }
                        else
                        {
                            if (playerIn.HasBehavior<EntityBehaviorHealth>())
                            {
                                var HealthBase = playerIn.GetBehavior<EntityBehaviorHealth>();

                                if (HealthBase.Health > 0)
                                {
                                    HealthBase.Health -= 0.1f;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Burns a random amount of mana between 0 and 5% of total max mana, with the upper limit
        /// never below 1. With a total of 200 the limit is 10 and the burn is drawn from 0..10
        /// inclusive. If current mana is below the drawn amount, mana is set to zero.
        /// </summary>
        void ApplyLogicDebuffManaburn(EntityPlayer playerIn)
        {
            if (playerIn.World.Side.IsServer())
            {
                if (playerIn.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    int totalMaxMana = playerIn.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm");
                    int maxManaBurn = Math.Max(1, (int)(totalMaxMana * 0.05f));

                    int minManaBurn = playerIn.World.Rand.Next(0, maxManaBurn + 1);

                    if (playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm") >= minManaBurn)
                    {
                        playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 1) - minManaBurn);
                    }
                    else
                    {
                        playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", 0);
                    }
                    playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
                }
            }
        }

        /// <summary>
        /// Runs every quarter second on the server. While the player moves (absolute summed motion
        /// above 0.01), the speed multiplier drops by 0.1 per call with a floor of 0, so a player
        /// at full speed is stopped after about ten calls, or 2.5 s. Standing still raises it by
        /// 0.1 per call, up to at most 1.
        /// </summary>
        void AddLogicDebuffOvergrowth(EntityPlayer playerIn)
        {
            if (playerIn.Alive)
            {
                float speedMagnitude = (float)Math.Abs(playerIn.Pos.Motion.X + playerIn.Pos.Motion.Y + playerIn.Pos.Motion.Z);

                if (speedMagnitude > 0.01f)
                {
                    if (playerIn.Player.WorldData.MoveSpeedMultiplier > 0)
                    {
                        playerIn.Player.WorldData.MoveSpeedMultiplier -= 0.1f;
                    }

                    if (playerIn.Player.WorldData.MoveSpeedMultiplier < 0)
                    {
                        playerIn.Player.WorldData.MoveSpeedMultiplier = 0f;
                    }
                }
                else
                {
                    if (playerIn.Player.WorldData.MoveSpeedMultiplier < 1)
                    {
                        playerIn.Player.WorldData.MoveSpeedMultiplier += 0.1f;
                    }
                    if (playerIn.Player.WorldData.MoveSpeedMultiplier > 1)
                    {
                        playerIn.Player.WorldData.MoveSpeedMultiplier = 1f;
                    }
                }

            }
        }

        /// <summary>
        /// Restores full speed once, when overgrowth ends.
        /// </summary>
        void RemoveLogicDebuffOvergrowth(EntityPlayer playerIn)
        {
            playerIn.Player.WorldData.MoveSpeedMultiplier = 1f;
        }

        /// <summary>
        /// Applied once when paralysis starts; the remove method restores a multiplier of 1 once
        /// when it ends.
        /// </summary>
        void AddLogicDebuffParalysis(EntityPlayer playerIn)
        {
            playerIn.Player.WorldData.MoveSpeedMultiplier = 0f;
        }

        void RemoveLogicDebuffParalysis(EntityPlayer playerIn)
        {
            playerIn.Player.WorldData.MoveSpeedMultiplier = 1f;
        }

        void ApplyLogicDebuffRecoil(EntityPlayer playerIn)
        {

        }

        void ApplyLogicDebuffSoulrot(EntityPlayer playerIn)
        {

        }

        /// <summary>
        /// Runs once when stasis begins. Where the client buff HUD exists, it records the name and
        /// whole remaining seconds of each timed spell whose name appears in a watched attribute
        /// key and whose HUD entry belongs to this player with time left. Each recorded spell is
        /// then removed from both the attributes and the HUD. For example, 2.7 s remaining is saved
        /// as 2. The lists are saved as ';'-joined strings, and all temporary stats, buffs and
        /// listeners from this add-on are reset.
        /// </summary>
        void AddLogicDebuffStasis(EntityPlayer playerIn)
        {
            string bufflistStatus = "";
            string bufflistDuration = "";

            // Names and whole remaining seconds of the buffs captured, kept in matching order so
            // that index i of both lists describes one buff; both are joined with ';' into watched
            // attributes.
            List<string> serializedBuffListName = new List<string>();
            List<string> serializedBuffListDuration = new List<string>();

            HudPlayerBuffListRM buffListInstance = HudPlayerBuffListRM.Current;

            List<string> keyList = playerIn.WatchedAttributes.Keys.ToList();

            if (buffListInstance != null)
            {
                foreach (string key in keyList)
                {
                    foreach (string spellKey in DravoLor.FullSpellDictionary.Keys)
                    {
                        if (key.Contains(spellKey) && DravoLor.FullSpellDictionary[spellKey].Duration > 0)
                        {
                            try
                            {
                                if (buffListInstance.BuffList.TryGetValue(spellKey, out var buffData))
                                {
                                    // Entries belonging to other players are skipped, so only this
                                    // bearer's buffs are moved.
                                    if (!buffData.EffectedPlayerID.Equals(playerIn.PlayerUID))
                                        continue;

                                    float remainingDuration = buffData.RemainingDuration;


                                    long value = playerIn.WatchedAttributes.GetLong(key, 0);

                                    // A zero attribute or an expired HUD timer means there is
                                    // nothing to restore.
                                    if (value == 0 || remainingDuration <= 0)
                                        continue;

                                    serializedBuffListName.Add(spellKey);
                                    serializedBuffListDuration.Add(((int)remainingDuration).ToString());

                                    playerIn.WatchedAttributes.RemoveAttribute(key);
                                    buffListInstance.BuffList.Remove(spellKey);
                                }

                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            // Written only when something was captured, so an empty capture leaves any earlier
            // saved strings in place.
            if (serializedBuffListName.Count() > 0)
            {
                bufflistStatus = string.Join(";", serializedBuffListName);
                bufflistDuration = string.Join(";", serializedBuffListDuration);

                playerIn.WatchedAttributes.SetString("player-watchedattributes-bufflistname-fromlaststasis_rm", bufflistStatus);
                playerIn.WatchedAttributes.MarkPathDirty("player-watchedattributes-bufflistname-fromlaststasis_rm");

                playerIn.WatchedAttributes.SetString("player-watchedattributes-bufflistduration-fromlaststasis_rm", bufflistDuration);
                playerIn.WatchedAttributes.MarkPathDirty("player-watchedattributes-bufflistduration-fromlaststasis_rm");
            }

            // The reset runs on both sides, whether or not anything was captured.
            StatusEffects.ResetAllTempStats(playerIn, "dravolor");

            StatusEffects.ResetAllTempBuffs(playerIn, "dravolor");


            StatusEffects.ResetAllAttrListeners(playerIn, "entity-spelleffects-id_rm", "entity-tickingspell-id_rm");

            StatusEffects.ResetAllAttrListenersBuffs(playerIn, "entity-watchedattributes-spelleffect-");

            // Also clears the listeners keyed by each spell name, in addition to those under the
            // shared prefix above.
            foreach (string spellKey in DravoLor.FullSpellDictionary.Keys)
            {
                StatusEffects.ResetAllAttrListenersBuffs(playerIn, spellKey);
            }
        }

        void RemoveLogicDebuffStasis(EntityPlayer playerIn)
        {
        }

        /// <summary>
        /// Takes the two ';'-joined strings saved by stasis. A non-empty name string is first sent
        /// to the server in one packet. Each entry is then restarted locally through the spell's
        /// OnCastStop with its saved duration and put back in the buff list. The two strings must
        /// have the same number of entries, because duration i is read for name i. A negative
        /// duration marks the entry as a debuff.
        /// </summary>
        protected void ReapplyBuffsOnFirstLogin(EntityPlayer playerIn, string bufflistnameIn, string bufflistdurationIn)
        {
            string[] bufflistnameIndividual = bufflistnameIn.Split(';');
            string[] bufflistdurationIndividual = bufflistdurationIn.Split(';');

            if (bufflistnameIndividual.Length == 0)
            {
                return;
            }

            if (bufflistnameIn.Length > 0)
            {
                RMHelpers.SendPacketToServerApplyAllBuffsForLogin(bufflistnameIn, bufflistdurationIn, playerIn);
            }

            for (int i = 0; i < bufflistnameIndividual.Length; i++)
            {
                string spell = bufflistnameIndividual[i];
                string durationStr = bufflistdurationIndividual[i];

                // Entries whose duration does not parse are logged and skipped; the other entries
                // are still applied.
                if (float.TryParse(durationStr, out float duration))
                {
                    bool isDebuff = (duration < 0);

                    // Every name must be a key of FullSpellDictionary, because the indexer is used
                    // directly.
                    DravoLor.FullSpellDictionary[spell].OnCastStop(0f, playerIn.RightHandItemSlot, playerIn, null, null, true, false, false, duration, isDebuff);

                    StatusEffects.AttemptBuffListRemoveAndAdd(playerIn, spell, duration);
                }
                else
                {
                    RMReferences.Logger("Invalid duration value for " + spell + ": " + durationStr);
                }
            }
        }

        
        /// <summary>
        /// The darkness counterpart of lucent agony: it triggers at a block light of 12 or less
        /// when nothing lit is held in either hand. At exactly 13, neither agony applies.
        /// </summary>
        void ApplyLogicDebuffUmbralAgony(EntityPlayer playerIn)
        {
            if (playerIn.World.Side.IsServer())
            {
                var lightValue = playerIn.World.BlockAccessor.GetLightLevel(playerIn.Pos.AsBlockPos, EnumLightLevelType.OnlyBlockLight);

                if (lightValue <= 12 && !PlayerHandHeldLight(playerIn))
                {
                    if (playerIn.HasBehavior<EntityBehaviorHunger>())
                    {
                        var HungerBase = playerIn.GetBehavior<EntityBehaviorHunger>();

                        if (HungerBase.Saturation > 25)
                        {
                            HungerBase.ConsumeSaturation(25);
                        }
                        else if (HungerBase.Saturation > 0)
                        {
                            HungerBase.ConsumeSaturation(HungerBase.Saturation);
                        }
                        else
                        {
                            if (playerIn.HasBehavior<EntityBehaviorHealth>())
                            {
                                var HealthBase = playerIn.GetBehavior<EntityBehaviorHealth>();

                                if (HealthBase.Health > 0)
                                {
                                    HealthBase.Health -= 0.1f;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True if either hand holds an item that emits light at the player's position.
        /// </summary>
        bool PlayerHandHeldLight(EntityPlayer playerIn)
        {
            return ItemSlotGivesOffLight(playerIn, playerIn.LeftHandItemSlot)
                || ItemSlotGivesOffLight(playerIn, playerIn.RightHandItemSlot);
        }

        /// <summary>
        /// Reads the item's light as hue, saturation and value; a value byte above 0 means it emits
        /// light. Empty slots and stacks without a collectible count as dark.
        /// </summary>
        bool ItemSlotGivesOffLight(EntityPlayer playerIn, ItemSlot slotIn)
        {
            if (slotIn == null || slotIn.Empty || slotIn.Itemstack?.Collectible == null)
                return false;

            byte[] lightHsv = slotIn.Itemstack.Collectible.GetLightHsv(playerIn.World.BlockAccessor, playerIn.Pos.AsBlockPos, slotIn.Itemstack);

            return lightHsv != null && lightHsv.Length >= 3 && lightHsv[2] > 0;
        }

        void ApplyLogicDebuffWeakness(EntityPlayer playerIn)
        {
        }

        void AddLogicDebuffWeighted(EntityPlayer playerIn)
        {
            if(playerIn.Alive)
            {
                if (playerIn.Player.WorldData.MoveSpeedMultiplier != 0.5f)
                {
                    playerIn.Player.WorldData.MoveSpeedMultiplier = 0.5f;
                }

                if (playerIn.Swimming)
                {
                    playerIn.Pos.Motion.Add(new Vec3d(0, -0.01, 0));
                }
                else
                {
                    if (!playerIn.OnGround)
                    {
                        playerIn.Pos.Motion.Add(new Vec3d(0, -0.05, 0));
                    }
                }
            }
        }

        void RemoveLogicDebuffWeighted(EntityPlayer playerIn)
        {
            playerIn.Player.WorldData.MoveSpeedMultiplier = 1f;
        }

        /// <summary>
        /// Sets a maxhealthExtraPoints modifier under the wither key to minus half the current max
        /// health, truncated to an int: a max health of 15 gives -7. Setting the same key again
        /// replaces its value. UpdateMaxHealth recomputes the limit and MarkDirty syncs it.
        /// </summary>
        void AddLogicDebuffWither(EntityPlayer playerIn)
        {
            if (playerIn.HasBehavior<EntityBehaviorHealth>())
            {
                var playerBehavior = playerIn.GetBehavior<EntityBehaviorHealth>();

                playerIn.Stats.Set(EPlayerStats.maxhealthExtraPoints.ToString(), ESpellNames.wither.ToString(), -(int)(playerBehavior.MaxHealth * 0.5f));

                playerBehavior.UpdateMaxHealth();
                playerBehavior.MarkDirty();
            }
        }

        /// <summary>
        /// Removes the wither modifier and recomputes max health; without a health behaviour, only
        /// the stat is removed.
        /// </summary>
        void RemoveLogicDebuffWither(EntityPlayer playerIn)
        {
            playerIn.Stats.Remove(EPlayerStats.maxhealthExtraPoints.ToString(), ESpellNames.wither.ToString());

            if (playerIn.HasBehavior<EntityBehaviorHealth>())
            {
                var playerBehavior = playerIn.GetBehavior<EntityBehaviorHealth>();

                playerBehavior.UpdateMaxHealth();
                playerBehavior.MarkDirty();
            }
        }
        #endregion

        #region Handler Logic

        void RunBuffTickers(EntityPlayer playerIn)
        {
        }

        void RunDebuffTickers(EntityPlayer playerIn)
        {

        }

        /// <summary>
        /// Sets the exhaustion-eligible attribute to false unless StatusEffects reports an effect
        /// under that same key. Both first-login initializers call this.
        /// </summary>
        void RunWatchedAttributeDefaultValuesIfNeeded()
        {
            if (!StatusEffects.IsEffectActive(entity, DebuffEssenceExhaustionEligibleTextOnly))
            {
                DebuffEssenceExhaustionEligible = false;
            }
        }

        void ResetAllBuffsAndDebuffs(EntityPlayer playerIn)
        {
        }

        /// <summary>
        /// Server-only. Collects every debuff that StatusEffects reports as active, then removes
        /// min(amountIn, count) of them at random. Each pick is taken out of the list, so no debuff
        /// is picked twice. With three active and amountIn 5, all three go; an amountIn of 0 or
        /// less removes nothing. Players also lose the removed entries from their buff list.
        /// </summary>
        public void ClearRandomActiveDebuffFromPlayer(int amountIn)
        {
            if (entity == null || entity.World.Side == EnumAppSide.Client)
            {
                return;
            }

            var activeDebuffs = new List<string>();

            foreach (var kvp in DravoLor.FullSpellDictionary)
            {
                if (kvp.Value.BuffType != EnumBuffType.debuff)
                    continue;

                if (!StatusEffects.IsEffectActive(entity, kvp.Key))
                    continue;

                activeDebuffs.Add(kvp.Key);
            }

            if (activeDebuffs.Count == 0)
            {
                return;
            }

            int removeCount = Math.Min(amountIn, activeDebuffs.Count);

            for (int i = 0; i < removeCount; i++)
            {
                int randomIndex = entity.World.Rand.Next(activeDebuffs.Count);
                string spellName = activeDebuffs[randomIndex];

                activeDebuffs.RemoveAt(randomIndex);

                StatusEffects.RemoveEffect(entity, spellName);

                if (entity is EntityPlayer)
                {
                    StatusEffects.AttemptBuffListRemoveOnly(entity, spellName);
                }
            }
        }


        /// <summary>
        /// Same procedure as ClearRandomActiveDebuffFromPlayer, applied to buffs instead of
        /// debuffs.
        /// </summary>
        public void ClearRandomActiveBuffFromTarget(int amountIn)
        {
            if (entity == null || entity.World.Side == EnumAppSide.Client)
            {
                return;
            }

            var activeBuffs = new List<string>();

            foreach (var kvp in DravoLor.FullSpellDictionary)
            {
                if (kvp.Value.BuffType != EnumBuffType.buff)
                    continue;

                if (!StatusEffects.IsEffectActive(entity, kvp.Key))
                    continue;

                activeBuffs.Add(kvp.Key);
            }

            if (activeBuffs.Count == 0)
            {
                return;
            }

            int removeCount = Math.Min(amountIn, activeBuffs.Count);

            for (int i = 0; i < removeCount; i++)
            {
                int randomIndex = entity.World.Rand.Next(activeBuffs.Count);
                string spellName = activeBuffs[randomIndex];

                activeBuffs.RemoveAt(randomIndex);

                StatusEffects.RemoveEffect(entity, spellName);

                if (entity is EntityPlayer)
                {
                    StatusEffects.AttemptBuffListRemoveOnly(entity, spellName);
                }
            }
        }

        /// <summary>
        /// Removes each timed effect whose remaining time has reached zero or less. Effects that
        /// are inactive, not timed, or marked infinite are left alone.
        /// </summary>
        void CheckTimestampEffectExpirations()
        {
            foreach (var kvp in DravoLor.FullSpellDictionary)
            {
                if (kvp.Value.BuffDurationType != EnumBuffDurationType.timed)
                    continue;

                // Check if the effect exists
                if (!StatusEffects.IsEffectActive(entity, kvp.Key))
                    continue;

                // Skip if effect is infinite
                if (StatusEffects.IsEffectInfinite(entity, kvp.Key))
                    continue;

                long remaining = StatusEffects.GetEffectRemainingMilliseconds(entity, kvp.Key);

                if (remaining > 0)
                    continue; // Still active

                // Time ran out! Remove it.
                StatusEffects.RemoveEffect(entity, kvp.Key);
            }
        }


        /// <summary>
        /// Air (id 0) and null never count as lava.
        /// </summary>
        protected bool IsLavaBlock(Block block)
        {
            if (block == null || block.Id == 0)
                return false;

            return block.LiquidCode == "lava";
        }

        /// <summary>
        /// Samples the fluid layer 0.15 below the feet, floored to a block. Feet at y 64.1 check
        /// block 63, and feet at 64.0 also check 63, because the offset crosses the block boundary.
        /// </summary>
        protected bool IsLavaDirectlyBelow(Entity entityIn)
        {
            Vec3d feetPos = entityIn.Pos.XYZ.AddCopy(0, -0.15, 0);

            BlockPos blockPosBelow = new BlockPos(
                (int)Math.Floor(feetPos.X),
                (int)Math.Floor(feetPos.Y),
                (int)Math.Floor(feetPos.Z),
                entityIn.Pos.Dimension
            );

            Block lowerBlock = entityIn.World.BlockAccessor.GetBlock(blockPosBelow, BlockLayersAccess.Fluid);

            return IsLavaBlock(lowerBlock);
        }


        /// <summary>
        /// Server-only. Places the walking surface in the solid layer at targetPos when that layer
        /// is empty and the fluid layer holds lava. If a surface is already there, its lifetime is
        /// refreshed instead, so a bearer who stands still keeps the patch alive. Any other solid
        /// block prevents placement. The lava path places the same surface block as the water path.
        /// </summary>
        protected void TryPlaceLavaWalkingSurface(
            IWorldAccessor world,
            BlockPos targetPos,
            Block waterWalkingBlock)
        {
            if (!world.Side.IsServer())
                return;

            Block solidBlock = world.BlockAccessor.GetBlock(targetPos, BlockLayersAccess.SolidBlocks);

            if (solidBlock.Id != 0 && !(solidBlock is BlockWaterWalkingSurfaceRM))
                return;

            Block lowerBlock = world.BlockAccessor.GetBlock(targetPos, BlockLayersAccess.Fluid);

            if (!IsLavaBlock(lowerBlock))
                return;

            if (solidBlock is BlockWaterWalkingSurfaceRM)
            {
                var existingBE = world.BlockAccessor.GetBlockEntity(targetPos) as BlockEntityWaterWalkingSurfaceRM;
                existingBE?.RefreshLifetime();
                return;
            }

            world.BlockAccessor.SetBlock(waterWalkingBlock.Id, targetPos, BlockLayersAccess.SolidBlocks);

            var be = world.BlockAccessor.GetBlockEntity(targetPos) as BlockEntityWaterWalkingSurfaceRM;
            be?.RefreshLifetime();
        }


        /// <summary>
        /// Counts water, boiling water and salt water; air and null do not count.
        /// </summary>
        protected bool IsWaterBlock(Block block)
        {
            if (block == null || block.Id == 0)
                return false;

            return block.LiquidCode == "water" || block.LiquidCode == "boilingwater" || block.LiquidCode == "saltwater";
        }

        /// <summary>
        /// Uses the same sampling as IsLavaDirectlyBelow, with the water test instead of the lava
        /// test.
        /// </summary>
        protected bool IsWaterDirectlyBelow(Entity entityIn)
        {
            Vec3d feetPos = entityIn.Pos.XYZ.AddCopy(0, -0.15, 0);

            BlockPos blockPosBelow = new BlockPos(
                (int)Math.Floor(feetPos.X),
                (int)Math.Floor(feetPos.Y),
                (int)Math.Floor(feetPos.Z),
                entityIn.Pos.Dimension
            );

            Block lowerBlock = entityIn.World.BlockAccessor.GetBlock(blockPosBelow, BlockLayersAccess.Fluid);

            return IsWaterBlock(lowerBlock);
        }

        /// <summary>
        /// Same rules as TryPlaceLavaWalkingSurface, with the water test on the fluid layer.
        /// </summary>
        protected void TryPlaceWaterWalkingSurface(
            IWorldAccessor world,
            BlockPos targetPos,
            Block waterWalkingBlock)
        {
            if (!world.Side.IsServer())
                return;

            Block solidBlock = world.BlockAccessor.GetBlock(targetPos, BlockLayersAccess.SolidBlocks);

            if (solidBlock.Id != 0 && !(solidBlock is BlockWaterWalkingSurfaceRM))
                return;

            Block lowerBlock = world.BlockAccessor.GetBlock(targetPos, BlockLayersAccess.Fluid);

            if (!IsWaterBlock(lowerBlock))
                return;

            if (solidBlock is BlockWaterWalkingSurfaceRM)
            {
                var existingBE = world.BlockAccessor.GetBlockEntity(targetPos) as BlockEntityWaterWalkingSurfaceRM;
                existingBE?.RefreshLifetime();
                return;
            }

            world.BlockAccessor.SetBlock(waterWalkingBlock.Id, targetPos, BlockLayersAccess.SolidBlocks);

            var be = world.BlockAccessor.GetBlockEntity(targetPos) as BlockEntityWaterWalkingSurfaceRM;
            be?.RefreshLifetime();
        }


        /// <summary>
        /// Centres a 3 by 3 patch ahead of the bearer's horizontal motion, one layer below the
        /// feet. The lead is speed * 15, clamped to 1.5..4.5 blocks: motion (0.2, 0, 0) gives a
        /// speed of 0.2 and a lead of 3 blocks along +X. At speeds under 0.001 the patch sits under
        /// the bearer. Each of the nine cells goes through TryPlaceWaterWalkingSurface, so only
        /// water cells with an empty solid layer change.
        /// </summary>
        private void PlaceWaterWalkingSurfaceAhead(Entity entityIn, Block waterWalkingBlock)
        {
            if (entityIn == null || waterWalkingBlock == null || entityIn.World == null)
                return;

            if (!entityIn.World.Side.IsServer())
                return;

            double aheadX = entityIn.Pos.X;
            double aheadZ = entityIn.Pos.Z;

            double speed = Math.Sqrt(entityIn.Pos.Motion.X * entityIn.Pos.Motion.X + entityIn.Pos.Motion.Z * entityIn.Pos.Motion.Z);

            if (speed > 0.001)
            {
                double normalizedX = entityIn.Pos.Motion.X / speed;
                double normalizedZ = entityIn.Pos.Motion.Z / speed;

                double aheadDistance = GameMath.Clamp(speed * 15, 1.5, 4.5);
                aheadX += normalizedX * aheadDistance;
                aheadZ += normalizedZ * aheadDistance;
            }

            // The layer index uses y - 0.15, so feet resting exactly on a block top at y 64 place
            // the patch in layer 63.
            BlockPos frontBlockPos = new BlockPos(
                (int)Math.Floor(aheadX),
                (int)Math.Floor(entityIn.Pos.Y - 0.15),
                (int)Math.Floor(aheadZ),
                entityIn.Pos.Dimension
            );

            for (int x = -1; x <= 1; x++)
            {
                for (int z = -1; z <= 1; z++)
                {
                    BlockPos targetPos = frontBlockPos.AddCopy(x, 0, z);
                    TryPlaceWaterWalkingSurface(entityIn.World, targetPos, waterWalkingBlock);
                }
            }
        }


        /// <summary>
        /// Same geometry as the water version, with the lava placement rule.
        /// </summary>
        private void PlaceLavaWalkingSurfaceAhead(Entity entityIn, Block lavaWalkingBlock)
        {
            if (entityIn == null || lavaWalkingBlock == null || entityIn.World == null)
                return;

            if (!entityIn.World.Side.IsServer())
                return;

            double aheadX = entityIn.Pos.X;
            double aheadZ = entityIn.Pos.Z;

            double speed = Math.Sqrt(entityIn.Pos.Motion.X * entityIn.Pos.Motion.X + entityIn.Pos.Motion.Z * entityIn.Pos.Motion.Z);

            if (speed > 0.001)
            {
                double normalizedX = entityIn.Pos.Motion.X / speed;
                double normalizedZ = entityIn.Pos.Motion.Z / speed;

                double aheadDistance = GameMath.Clamp(speed * 15, 1.5, 4.5);
                aheadX += normalizedX * aheadDistance;
                aheadZ += normalizedZ * aheadDistance;
            }

            BlockPos frontBlockPos = new BlockPos(
                (int)Math.Floor(aheadX),
                (int)Math.Floor(entityIn.Pos.Y - 0.15),
                (int)Math.Floor(aheadZ),
                entityIn.Pos.Dimension
            );

            for (int x = -1; x <= 1; x++)
            {
                for (int z = -1; z <= 1; z++)
                {
                    BlockPos targetPos = frontBlockPos.AddCopy(x, 0, z);
                    TryPlaceLavaWalkingSurface(entityIn.World, targetPos, lavaWalkingBlock);
                }
            }
        }


        /// <summary>
        /// Server-only. Skipped while swimming, so a bearer already in the liquid gets no patch.
        /// Returns when the surface block is not registered.
        /// </summary>
        private void HandleLavaWalking(Entity entity)
        {
            if (!entity.World.Side.IsServer())
                return;

            if (entity.Swimming)
                return;

            var block = entity.World.GetBlock(
                new AssetLocation("dravolor:waterwalkingsurface")
            );

            if (block == null)
                return;

            PlaceLavaWalkingSurfaceAhead(entity, block);
        }

        private void HandleWaterWalking(Entity entity)
        {
            if (!entity.World.Side.IsServer())
                return;

            if (entity.Swimming)
                return;

            var block = entity.World.GetBlock(
                new AssetLocation("dravolor:waterwalkingsurface")
            );

            if (block == null)
                return;

            PlaceWaterWalkingSurfaceAhead(entity, block);
        }

        /// <summary>
        /// Server-only. Scales the horizontal parts of the server walk vector by movementMultiplier
        /// and leaves the vertical part untouched.
        /// </summary>
        void ApplyCreatureSlow(EntityAgent npc, float movementMultiplier)
        {
            if (npc.World == null || npc.World.Side.IsClient()) { return; }

            npc.ServerControls.WalkVector.X *= movementMultiplier;
            npc.ServerControls.WalkVector.Z *= movementMultiplier;
        }

        /// <summary>
        /// Server-only ore scan that highlights ores around the player, shown to that player alone.
        /// Scans run at most every 750 ms and are skipped unless the player has moved at least 2
        /// blocks since the last scan. It walks the cube of radius 12, keeps only cells inside the
        /// sphere, and stops after 96 ores. The resulting list replaces the previous highlight in
        /// the shared slot.
        /// </summary>
        protected void UpdateArcaneInsight(EntityPlayer player)
        {
            if (player == null || !player.Alive || player.World.Side.IsClient())
            {
                return;
            }

            double now = player.World.ElapsedMilliseconds;

            if (now < nextArcaneInsightScanMs)
            {
                return;
            }

            // Set before the movement check, so a skipped scan still waits another 750 ms.
            nextArcaneInsightScanMs = now + 750;

            BlockPos originPos = player.Pos.AsBlockPos;

            // Compares squared distance: a move of 1 block on each axis (3) is skipped, while 2
            // blocks along one axis (4) triggers a rescan.
            if (lastArcaneInsightScanPos != null &&
                originPos.DistanceSqTo(lastArcaneInsightScanPos.X, lastArcaneInsightScanPos.Y, lastArcaneInsightScanPos.Z) < 4)
            {
                return;
            }

            lastArcaneInsightScanPos = originPos.Copy();

            List<BlockPos> positions = new List<BlockPos>();
            List<int> colors = new List<int>();

            int radius = 12;
            int radiusSquared = radius * radius;
            int maxBlocks = 96;

            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    for (int z = -radius; z <= radius; z++)
                    {
                        int distanceSquared = x * x + y * y + z * z;

                        // Cube corners beyond the radius are skipped: x=12, y=12, z=0 gives 288,
                        // which exceeds 144.
                        if (distanceSquared > radiusSquared)
                            continue;

                        BlockPos checkPos = originPos.AddCopy(x, y, z);
                        Block block = player.World.BlockAccessor.GetBlock(checkPos);

                        if (!IsArcaneInsightOre(block))
                            continue;

                        positions.Add(checkPos);
                        colors.Add(GetArcaneInsightOreColor(block));

                        // The three breaks stop all the loops once 96 ores are found, so ores are
                        // collected in scan order starting from x = -12, not by distance.
                        if (positions.Count >= maxBlocks)
                            break;
                    }

                    if (positions.Count >= maxBlocks)
                        break;
                }

                if (positions.Count >= maxBlocks)
                    break;
            }

            player.World.HighlightBlocks(
                player.Player,
                ARCANE_INSIGHT_HIGHLIGHT_SLOT,
                positions,
                colors,
                EnumHighlightBlocksMode.Absolute,
                EnumHighlightShape.Arbitrary,
                1.03f
            );
        }

        /// <summary>
        /// A block counts as ore when its code path starts with "ore-", contains "-ore-", or its
        /// attributes set arcaneInsightOre to true. Air, null blocks and blocks without a code
        /// never count.
        /// </summary>
        protected bool IsArcaneInsightOre(Block block)
        {
            if (block == null || block.Id == 0 || block.Code == null)
            {
                return false;
            }

            string path = block.Code.Path;

            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (path.StartsWith("ore-"))
            {
                return true;
            }

            if (path.Contains("-ore-"))
            {
                return true;
            }

            if (block.Attributes?["arcaneInsightOre"].AsBool(false) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks a tint from the first metal name found in the path, checked in the order copper,
        /// iron, gold, silver. A path containing both copper and gold therefore gets the copper
        /// tint, and any other ore gets the default tint.
        /// </summary>
        protected int GetArcaneInsightOreColor(Block block)
        {
            string path = block.Code.Path;

            if (path.Contains("copper"))
            {
                return ColorUtil.ToRgba(190, 230, 120, 45);
            }

            if (path.Contains("iron"))
            {
                return ColorUtil.ToRgba(190, 190, 70, 60);
            }

            if (path.Contains("gold"))
            {
                return ColorUtil.ToRgba(210, 255, 215, 40);
            }

            if (path.Contains("silver"))
            {
                return ColorUtil.ToRgba(200, 210, 225, 255);
            }

            return ColorUtil.ToRgba(190, 175, 90, 255);
        }

        /// <summary>
        /// Sends an empty list to the same slot, which removes this player's ore highlights. It
        /// also resets the throttle, so the next UpdateArcaneInsight call scans immediately
        /// wherever the player stands.
        /// </summary>
        protected void ClearArcaneInsight(EntityPlayer player)
        {
            if (player == null || player.World.Side.IsClient())
            {
                return;
            }

            player.World.HighlightBlocks(
                player.Player,
                ARCANE_INSIGHT_HIGHLIGHT_SLOT,
                new List<BlockPos>(),
                new List<int>(),
                EnumHighlightBlocksMode.Absolute,
                EnumHighlightShape.Arbitrary,
                1f
            );

            lastArcaneInsightScanPos = null;
            nextArcaneInsightScanMs = 0;
        }

        /// <summary>
        /// Runs on a player's first tick, before the readiness checks in OnGameTick, so it also
        /// runs while the player is still connecting. It resets the particles, the exhaustion
        /// default, the edge flags, soul division (5 s between charges) and the tea settings. It
        /// then clears RunOnFirstLogin, so it does not run again for this instance.
        /// </summary>
        void RunPlayerFirstLoginInitialization()
        {
            if (this.entity.World.Side == EnumAppSide.Client)
            {
                capi = this.entity.Api as ICoreClientAPI;
            }

            ParticleSystem.InitEntityParticles();

            RunWatchedAttributeDefaultValuesIfNeeded();

            ActiveSpellArcaneSight = false;
            ActiveSpellWallstrider = false;
            ActiveSpellFly = false;
            ActiveSpellWraithWalk = false;

            ActiveDebuffWither = false;
            ActiveDebuffWeighted = false;
            ActiveDebuffStasis = false;
            ActiveDebuffParalysis = false;
            ActiveDebuffOvergrowth = false;

            TickerSoulDivisionManaCost = 0;

            SoulDivisionTickTime = 5;

            TickerRiftbloomTea1 = 0;
            TickerRiftbloomTea2 = 0;
            TickerRiftbloomTea3 = 0;
            ManaAmountRiftbloomTea1 = 1;
            ManaAmountRiftbloomTea2 = 2;
            ManaAmountRiftbloomTea3 = 3;
            ManaAmountEnchantedRiftbloomTea1 = 2;
            ManaAmountEnchantedRiftbloomTea2 = 4;
            ManaAmountEnchantedRiftbloomTea3 = 6;


            DoubleJumpStatus = 0;

            RunOnFirstLogin = false;
        }

        /// <summary>
        /// Runs on every tick for players on both sides, acting on the Has* flags cached by the
        /// last quarter-second pass. Fly, wraith walk, weighted and their removals all write
        /// MoveSpeedMultiplier, so within one tick the one that runs later in this method wins.
        /// </summary>
        void RunPlayerImmediateEffects(EntityPlayer player, float deltaTime)
        {
            #region Immediate Logic 
            if (HasStabilize)
            {
                if (player.HasBehavior<EntityBehaviorTemporalStabilityAffected>())
                {
                    var StabilityBase = player.GetBehavior<EntityBehaviorTemporalStabilityAffected>();

                    double localStability = this.tempStabilitySystem.GetTemporalStability(player.Pos.AsBlockPos);

                    // Raises the player's stability offset just enough to lift local stability to
                    // 0.15: a local value of 0.05 gives an offset of 0.1, and 0.15 or higher gives
                    // 0.
                    StabilityBase.stabilityOffset = Math.Max(0, 0.15 - localStability);

                    StabilityBase.TempStabChangeVelocity = 0.01;
                }
            }

            if (HasLavaWalking)
            {
                HandleLavaWalking(player);
            }

            if (HasWaterWalking)
            {
                HandleWaterWalking(player);
            }

            if (HasTiderunner)
            {
                // The point 0.05 ahead in the facing direction minus the current position is the
                // facing scaled by 0.05, so motion gains facing * 0.5 * deltaTime. At a deltaTime
                // of 0.02, that is 0.01 per tick along the facing.
                if (player.Swimming && player.Controls.TriesToMove)
                {
                    Vec3d targetPos = player.Pos.HorizontalAheadCopy(0.05f).XYZ;

                    double dx = player.Pos.X - targetPos.X;
                    double dz = player.Pos.Z - targetPos.Z;

                    player.Pos.Motion.X -= dx * 10 * deltaTime;
                    player.Pos.Motion.Z -= dz * 10 * deltaTime;
                }
            }

            if (HasWeighted)
            {
                AddLogicDebuffWeighted(player);

                // Set after the effect runs, so the else branch knows to restore speed once when
                // weighted ends.
                if (!ActiveDebuffWeighted)
                {
                    ActiveDebuffWeighted = true;
                }
            }
            else
            {
                if (ActiveDebuffWeighted)
                {
                    // If it was active before, run this once in order to remove some code done

                    RemoveLogicDebuffWeighted(player);

                    // Set active to false, this should only happy once after the buff is past duration
                    ActiveDebuffWeighted = false;
                }
            }

            if (HasFeatherFall)
            {
                ApplyLogicFeatherFall(player);
            }

            if (HasMarkOfTheZephyr)
            {
                ApplyLogicMarkOfTheZephyr1(player);
            }

            if (HasSoaringLeap)
            {
                ApplyLogicSoaringLeap1(player);
            }

            if (HasEndlessBreath)
            {
                ApplyLogicEndlessBreath();
            }

            if (HasEquilibrium1)
            {
                ApplyLogicEquilibrium1();
            }

            if (HasEquilibrium2)
            {
                ApplyLogicEquilibrium2();
            }

            // Flight is switched on only while airborne and off on landing, each once per change
            // through ActiveSpellFly. Losing the effect mid-air also switches flight off.
            if (HasFly)
            {
                if (player.OnGround)
                {
                    if (ActiveSpellFly)
                    {
                        ApplyLogicFlyRemove(player);
                        ActiveSpellFly = false;
                    }
                }
                else
                {
                    if (!ActiveSpellFly)
                    {
                        ApplyLogicFly(player);
                        ActiveSpellFly = true;
                    }
                }
            }
            else
            {
                if (ActiveSpellFly)
                {
                    ApplyLogicFlyRemove(player);
                    ActiveSpellFly = false;
                }
            }

            // Wraith walk is on only while sprinting, and it is switched off when sprint is
            // released or the effect ends. On each sprinting tick, the remaining time of the
            // silence effect is read; when it is under 5000 ms, rustsickness is applied with 5.
            if (HasWraithWalk)
            {
                if (!player.Controls.Sprint)
                {
                    if (ActiveSpellWraithWalk)
                    {
                        ApplyLogicWraithWalkRemove(player);
                        ActiveSpellWraithWalk = false;
                    }
                }
                else
                {
                    if (!ActiveSpellWraithWalk)
                    {
                        ApplyLogicWraithWalk(player);
                        ActiveSpellWraithWalk = true;
                    }

                    long stunnedRemainingMilliseconds = StatusEffects.GetEffectRemainingMilliseconds(player, ESpellNames.silence.ToString());

                    if (stunnedRemainingMilliseconds < 5000)
                    {
                        RMHelpers.ApplySpecificDebuff(ESpellNames.rustsickness.ToString(), 5, player);
                    }
                }
            }
            else
            {
                if (ActiveSpellWraithWalk)
                {
                    ApplyLogicWraithWalkRemove(player);
                    ActiveSpellWraithWalk = false;
                }
            }
            #endregion

        }

        /// <summary>
        /// Refreshes all Has* flags, then applies disarm and overgrowth on the server and
        /// wallstrider on both sides. RunPlayerImmediateEffects uses flags set here from the next
        /// tick on.
        /// </summary>
        void RunPlayerQuarterSecondEffects(EntityPlayer player, float deltaTime)
        {
            #region Quarter Second Logic

            HasStabilize = StatusEffects.IsEffectActive(player, ESpellNames.stabilize.ToString());
            HasLavaWalking = StatusEffects.IsEffectActive(player, ESpellNames.lavawalking1.ToString());
            HasWaterWalking = StatusEffects.IsEffectActive(player, ESpellNames.waterwalking1.ToString());
            HasTiderunner = StatusEffects.IsEffectActive(player, ESpellNames.tiderunner1.ToString());
            HasWeighted = StatusEffects.IsEffectActive(player, ESpellNames.weighted.ToString());
            HasFeatherFall = StatusEffects.IsEffectActive(player, ESpellNames.featherfall1.ToString());
            HasMarkOfTheZephyr = StatusEffects.IsEffectActive(player, ESpellNames.markofthezephyr1.ToString());
            HasSoaringLeap = StatusEffects.IsEffectActive(player, ESpellNames.soaringleap1.ToString());
            HasEndlessBreath = StatusEffects.IsEffectActive(player, ESpellNames.endlessbreath1.ToString());
            HasEquilibrium1 = StatusEffects.IsEffectActive(player, ESpellNames.equilibrium1.ToString());
            HasEquilibrium2 = StatusEffects.IsEffectActive(player, ESpellNames.equilibrium2.ToString());
            HasFly = StatusEffects.IsEffectActive(player, ESpellNames.fly1.ToString());
            HasWraithWalk = StatusEffects.IsEffectActive(player, ESpellNames.wraithwalk1.ToString());

            if (player.World.Side.IsServer())
            {

                if (StatusEffects.IsEffectActive(player, ESpellNames.disarm.ToString()))
                {
                    ApplyLogicDebuffDisarm(player);
                }

                if (StatusEffects.IsEffectActive(player, ESpellNames.overgrowth.ToString()))
                {
                    AddLogicDebuffOvergrowth(player);

                    if (!ActiveDebuffOvergrowth)
                    {
                        ActiveDebuffOvergrowth = true;
                    }
                }
                else
                {
                    if (ActiveDebuffOvergrowth)
                    {
                        // If it was active before, run this once in order to remove some code done

                        RemoveLogicDebuffOvergrowth(player);

                        // Set active to false, this should only happy once after the buff is past duration
                        ActiveDebuffOvergrowth = false;
                    }
                }
            }

            // CanClimbAnywhere is set once when the effect appears and cleared once when it ends.
            if (StatusEffects.IsEffectActive(player, ESpellNames.wallstrider1.ToString()))
            {
                if (!ActiveSpellWallstrider)
                {
                    player.Properties.CanClimbAnywhere = true;
                    ActiveSpellWallstrider = true;
                }
            }
            else
            {
                if (ActiveSpellWallstrider)
                {
                    player.Properties.CanClimbAnywhere = false;
                    ActiveSpellWallstrider = false;
                }
            }

            #endregion
        }

        /// <summary>
        /// Effects inside the server check run only on the server; paralysis, stasis and whispering
        /// void run on both sides.
        /// </summary>
        void RunPlayerOneSecondEffects(EntityPlayer player, float deltaTime)
        {
            #region One Second Logic

            RunBuffTickers(player);

            RunDebuffTickers(player);

            if (player.World.Side.IsServer())
            {

                if (StatusEffects.IsEffectActive(player, ESpellNames.regeneration1.ToString()))
                {
                    // Healing goes through ReceiveDamage with the Heal type, using the spell's
                    // Stats as the amount per second.
                    player.ReceiveDamage(
                        new DamageSource
                        { Source = EnumDamageSource.Unknown, 
                            Type = EnumDamageType.Heal
                        }, DravoLor.FullSpellDictionary[ESpellNames.regeneration1.ToString()].Stats);
                }

                if (StatusEffects.IsEffectActive(player, ESpellNames.regeneration2.ToString()))
                {
                    player.ReceiveDamage(
                        new DamageSource
                        {
                            Source = EnumDamageSource.Unknown,
                            Type = EnumDamageType.Heal
                        }, DravoLor.FullSpellDictionary[ESpellNames.regeneration2.ToString()].Stats);
                }

                // Charges 1 mana every SoulDivisionTickTime passes (every 5 s after first login).
                // When mana is already 0, the player's active companion is dismissed instead.
                if (StatusEffects.IsEffectActive(player, ESpellNames.souldivision.ToString()))
                {
                    TickerSoulDivisionManaCost++;

                    if (TickerSoulDivisionManaCost >= SoulDivisionTickTime)
                    {
                        TickerSoulDivisionManaCost = 0;

                        int currentMana = player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);

                        if (currentMana > 0)
                        {
                            player.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", currentMana - 1);
                            player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
                        }
                        else
                        {
                            var sPlayer = player.World.PlayerByUid(player.PlayerUID) as IServerPlayer;

                            if(sPlayer != null) {
                                EntityCompanionRM companion = CompanionManagerRM.GetActiveCompanion(sPlayer);

                                if (companion != null)
                                {
                                    CompanionManagerRM.TryDismissCompanion(sPlayer, companion);
                                }
                            }
                        }

                    }
                }
                else
                {
                    // Leaving the effect restarts the count, so a new cast waits the full interval
                    // before its first charge.
                    if (TickerSoulDivisionManaCost > 0)
                    {
                        TickerSoulDivisionManaCost = 0;
                    }
                }

                if (StatusEffects.IsEffectActive(player, ESpellNames.riftbloomtea1.ToString()))
                {
                    ApplyLogicRiftbloomTea1();
                }

                if (StatusEffects.IsEffectActive(player, ESpellNames.enchantedriftbloomtea1.ToString()))
                {
                    ApplyLogicEnchantedRiftbloomTea1();
                }


                if (StatusEffects.IsEffectActive(player, ESpellNames.drift.ToString()))
                {
                    ApplyLogicDebuffDrift(player);
                }

                if (StatusEffects.IsEffectActive(player, ESpellNames.flickerfire.ToString()))
                {
                    ApplyLogicDebuffFlickerfire(player);
                }

                if (StatusEffects.IsEffectActive(player, ESpellNames.frozen.ToString()))
                {
                    ApplyLogicDebuffFrozen(player);
                }

                if (StatusEffects.IsEffectActive(player, ESpellNames.lucentagony.ToString()))
                {
                    ApplyLogicDebuffLucentAgony(player);
                }

                if (StatusEffects.IsEffectActive(player, ESpellNames.manaburn.ToString()))
                {
                    ApplyLogicDebuffManaburn(player);
                }

                if (StatusEffects.IsEffectActive(player, ESpellNames.recoil.ToString()))
                {
                    ApplyLogicDebuffRecoil(player);
                }

                if (StatusEffects.IsEffectActive(player, ESpellNames.soulrot.ToString()))
                {
                    ApplyLogicDebuffSoulrot(player);
                }

                if (StatusEffects.IsEffectActive(player, ESpellNames.umbralagony.ToString()))
                {
                    ApplyLogicDebuffUmbralAgony(player);
                }
            }

            if (StatusEffects.IsEffectActive(player, ESpellNames.paralysis.ToString()))
            {
                if (!ActiveDebuffParalysis)
                {
                    // If it was not active before, run this once. This should only happen
                    // once and ActiveDebuff will get reset to False once it goes beyond the
                    // duration of the spell cast.
                    AddLogicDebuffParalysis(player);
                    ActiveDebuffParalysis = true;
                }
            }
            else
            {
                if (ActiveDebuffParalysis)
                {
                    // If it was active before, run this once in order to remove some code done

                    RemoveLogicDebuffParalysis(player);

                    // Set active to false, this should only happy once after the buff is past duration
                    ActiveDebuffParalysis = false;
                }
            }

            // The stasis capture runs once, on the first pass in which the effect is seen. The
            // saved strings stay in the watched attributes after stasis ends.
            if (StatusEffects.IsEffectActive(player, ESpellNames.stasis.ToString()))
            {
                if (!ActiveDebuffStasis)
                {
                    // If it was not active before, run this once. This should only happen
                    // once and ActiveDebuff will get reset to False once it goes beyond the
                    // duration of the spell cast.
                    AddLogicDebuffStasis(player);
                    ActiveDebuffStasis = true;
                }
            }
            else
            {
                if (ActiveDebuffStasis)
                {
                    // If it was active before, run this once in order to remove some code done

                    RemoveLogicDebuffStasis(player);

                    // Set active to false, this should only happy once after the buff is past duration
                    ActiveDebuffStasis = false;
                }
            }

            // Adds the configured amount each second while current mana is below total max mana.
            if (StatusEffects.IsEffectActive(player, ESpellNames.whisperingvoid1.ToString()))
            {
                int mCurr = player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);
                int mTotal = player.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0);

                if (mCurr < mTotal)
                {
                    player.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", mCurr + (int)DravoLor.configSpell.WHISPERINGVOID1_BASE_STATS);
                    player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
                }
            }

            #endregion
        }

        /// <summary>
        /// Creature counterpart of the player initializer, without the soul division settings. It
        /// clears RunOnFirstLogin on the first tick.
        /// </summary>
        void RunNonPlayerFirstLoginInitialization()
        {
            if (this.entity.World.Side == EnumAppSide.Client)
            {
                capi = this.entity.Api as ICoreClientAPI;
            }

            ParticleSystem.InitEntityParticles();

            RunWatchedAttributeDefaultValuesIfNeeded();

            ActiveSpellArcaneSight = false;
            ActiveSpellWallstrider = false;
            ActiveSpellFly = false;
            ActiveSpellWraithWalk = false;

            ActiveDebuffWither = false;
            ActiveDebuffWeighted = false;
            ActiveDebuffStasis = false;
            ActiveDebuffParalysis = false;
            ActiveDebuffOvergrowth = false;

            TickerRiftbloomTea1 = 0;
            TickerRiftbloomTea2 = 0;
            TickerRiftbloomTea3 = 0;
            ManaAmountRiftbloomTea1 = 1;
            ManaAmountRiftbloomTea2 = 2;
            ManaAmountRiftbloomTea3 = 3;
            ManaAmountEnchantedRiftbloomTea1 = 2;
            ManaAmountEnchantedRiftbloomTea2 = 4;
            ManaAmountEnchantedRiftbloomTea3 = 6;


            DoubleJumpStatus = 0;

            RunOnFirstLogin = false;
        }

        /// <summary>
        /// Every tick for creatures: water and lava walking work as for players, and slow scales
        /// the walk vector to a tenth.
        /// </summary>
        void RunNonPlayerImmediateEffects(EntityAgent npc, float deltaTime)
        {
            #region Immediate Logic

            if (HasLavaWalking)
            {
                HandleLavaWalking(npc);
            }

            if (HasWaterWalking)
            {
                HandleWaterWalking(npc);
            }

            if (HasSlow)
            {
                ApplyCreatureSlow(npc, 0.1f);
            }
            #endregion
        }

        /// <summary>
        /// Refreshes the three creature flags and toggles wallstrider once per change, as the
        /// player path does.
        /// </summary>
        void RunNonPlayerQuarterSecondEffects(EntityAgent npc, float deltaTime)
        {
            #region Quarter Second Logic
            HasLavaWalking = StatusEffects.IsEffectActive(npc, ESpellNames.lavawalking1.ToString());
            HasWaterWalking = StatusEffects.IsEffectActive(npc, ESpellNames.waterwalking1.ToString());
            HasSlow = StatusEffects.IsEffectActive(npc, ESpellNames.slow1.ToString());


            if (StatusEffects.IsEffectActive(npc, ESpellNames.wallstrider1.ToString()))
            {
                if (!ActiveSpellWallstrider)
                {
                    npc.Properties.CanClimbAnywhere = true;
                    ActiveSpellWallstrider = true;
                }
            }
            else
            {
                if (ActiveSpellWallstrider)
                {
                    npc.Properties.CanClimbAnywhere = false;
                    ActiveSpellWallstrider = false;
                }
            }

            #endregion
        }

        /// <summary>
        /// Server-only. The only one-second effect for creatures is regeneration healing.
        /// </summary>
        void RunNonPlayerOneSecondEffects(EntityAgent npc, float deltaTime)
        {
            #region One Second Logic
            if (!npc.World.Side.IsServer())
            {
                return;
            }


            if (StatusEffects.IsEffectActive(npc, ESpellNames.regeneration1.ToString()))
            {
                npc.ReceiveDamage(
                    new DamageSource
                    {
                        Source = EnumDamageSource.Unknown,
                        Type = EnumDamageType.Heal
                    }, DravoLor.FullSpellDictionary[ESpellNames.regeneration1.ToString()].Stats);
            }

            if (StatusEffects.IsEffectActive(npc, ESpellNames.regeneration2.ToString()))
            {
                npc.ReceiveDamage(
                    new DamageSource
                    {
                        Source = EnumDamageSource.Unknown,
                        Type = EnumDamageType.Heal
                    }, DravoLor.FullSpellDictionary[ESpellNames.regeneration2.ToString()].Stats);
            }
            #endregion
        }
        #endregion
        #endregion
    }
}
