/*
 * Tracks a hidden attention score and a magic stage for each player, and runs at most one staged
 * apparition encounter at a time. OnGameTick drives three timers. Every second it raises the stage
 * from max mana and counts down either the active encounter or the idle cooldown. Every ten
 * seconds rifts, depth, storms and darkness add attention, and every thirty seconds attention
 * decays by one point. A separate start attempt picks an encounter from the unlocked types, finds
 * a standing spot and sends it to the player's client; StopRustInteraction later hides it and sets
 * a cooldown scaled by attention. The score, stage and counters live in WatchedAttributes, so they
 * are shared with the client and stored with the entity.
 */
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums.watchers;
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entitybehavior
{
    /// <summary>
    /// Can be attached to any entity, but all tick logic returns early unless the entity is an
    /// EntityPlayer. The encounter fields below are per-instance memory: positions are set when an
    /// encounter starts and cleared to null when it stops.
    /// </summary>
    public class EntityBehaviorRustWatcherRM : EntityBehavior
    {
        /// <summary>
        /// Looked up on the first eligible tick and read only by CheckNearbyRift; if it stays null,
        /// that check adds nothing.
        /// </summary>
        private ModSystemRifts RiftSystem;
        private bool RunOnFirstLogin = true;

        /// <summary>
        /// Time accumulators for the 1-second, 10-second and 30-second cycles in OnGameTick. They
        /// are kept only in memory and restart from zero when the behavior is recreated.
        /// </summary>
        private float secondAccum1;
        private float secondAccum2;
        private float secondAccum3;
        /// <summary>
        /// Whole seconds the current encounter has run, compared against
        /// rustInteractionDurationMaximum.
        /// </summary>
        private float rustInteractionDurationAccum;
        /// <summary>
        /// Scaled accumulator for start attempts. It grows eight times faster than real time and
        /// fires at 60, so an attempt happens about every 7.5 seconds.
        /// </summary>
        private float rustInteractionCheckAccum ;

        /// <summary>
        /// True from StartRustInteraction until StopRustInteraction. While it is set, no new
        /// encounter can start and the idle cooldown does not count down.
        /// </summary>
        public bool RustInteractionActive = false;
        public ERustWatcherEncounterType CurrentRustInteraction = ERustWatcherEncounterType.None;

        /// <summary>
        /// Seconds left before another encounter may start. StopRustInteraction sets it, and it is
        /// counted down once per second while idle.
        /// </summary>
        private float rustInteractionCooldownAccum = 0;

        /// <summary>
        /// Ground-level block where the current figure stands, the air block above solid ground;
        /// CheckWatcherDistance measures from its center. During an encounter only the field
        /// matching CurrentRustInteraction is filled.
        /// </summary>
        private BlockPos distantWatcherPos;
        private BlockPos peripheralWatcherPos;
        private BlockPos vanishingWatcherPos;
        /// <summary>
        /// Progress of the approaching encounter: 0 at start, raised to 1 and then 2 by
        /// AdvanceApproachingWatcher. Its trigger radius shrinks from 15 to 10 to 5 as it rises.
        /// </summary>
        private int approachingWatcherStep = 0;
        private BlockPos approachingWatcherPos;
        private BlockPos closeWatcherPos;

        /// <summary>
        /// Seconds counted by RunAggressiveWatcherTest between its 30-second checks.
        /// </summary>
        private float aggressiveWatcherTestAccum;
        private bool AggressiveWatcherTestMode = false;

        /// <summary>
        /// Length in seconds of the running encounter, chosen from its type at start.
        /// </summary>
        private float rustInteractionDurationMaximum;

        /// <summary>
        /// Stored in WatchedAttributes so the value is synced to the client and saved with the
        /// entity; MarkPathDirty after each write queues that sync. AddRustAttention and
        /// DecayRustAttention keep it within 0 to 100.
        /// </summary>
        public float RustAttention
        {
            get { return entity.WatchedAttributes.GetFloat(RustwatcherRustAttentionTextOnly); }
            set { entity.WatchedAttributes.SetFloat(RustwatcherRustAttentionTextOnly, value); entity.WatchedAttributes.MarkPathDirty(RustwatcherRustAttentionTextOnly); }
        }

        /// <summary>
        /// Highest stage reached from max mana, 0 to 5. UpdateObserverStage only ever raises it,
        /// and stage 0 blocks both attention gain and encounters.
        /// </summary>
        public int ObserverStage
        {
            get { return entity.WatchedAttributes.GetInt(RustwatcherObserverStageTextOnly); }
            set { entity.WatchedAttributes.SetInt(RustwatcherObserverStageTextOnly, value); entity.WatchedAttributes.MarkPathDirty(RustwatcherObserverStageTextOnly); }
        }

        /// <summary>
        /// Counters stored and synced the same way as RustAttention, each under its own attribute
        /// key.
        /// </summary>
        public int SightingsTotal
        {
            get { return entity.WatchedAttributes.GetInt(RustwatcherSightingsTotalTextOnly); }
            set { entity.WatchedAttributes.SetInt(RustwatcherSightingsTotalTextOnly, value); entity.WatchedAttributes.MarkPathDirty(RustwatcherSightingsTotalTextOnly); }
        }

        public int SightingsDetected
        {
            get { return entity.WatchedAttributes.GetInt(RustwatcherSightingsDetectedTextOnly); }
            set { entity.WatchedAttributes.SetInt(RustwatcherSightingsDetectedTextOnly, value); entity.WatchedAttributes.MarkPathDirty(RustwatcherSightingsDetectedTextOnly); }
        }

        public int SightingsMissed
        {
            get { return entity.WatchedAttributes.GetInt(RustwatcherSigntingsMissedTextOnly); }
            set { entity.WatchedAttributes.SetInt(RustwatcherSigntingsMissedTextOnly, value); entity.WatchedAttributes.MarkPathDirty(RustwatcherSigntingsMissedTextOnly); }
        }

        public double LastEncounterTotalHours
        {
            get { return entity.WatchedAttributes.GetDouble(RustwatcherLastEncounterHoursTextOnly); }
            set { entity.WatchedAttributes.SetDouble(RustwatcherLastEncounterHoursTextOnly, value); entity.WatchedAttributes.MarkPathDirty(RustwatcherLastEncounterHoursTextOnly); }
        }

        public float RecentMagicExposure
        {
            get { return entity.WatchedAttributes.GetFloat(RustwatcherRecentMagicExposureTextOnly); }
            set { entity.WatchedAttributes.SetFloat(RustwatcherRecentMagicExposureTextOnly, value); entity.WatchedAttributes.MarkPathDirty(RustwatcherRecentMagicExposureTextOnly); }
        }

        /// <summary>
        /// Name returned by PropertyName, under which this behavior is identified.
        /// </summary>
        public static string NAME { get; } = "EntityBehaviorRustWatcherRM";

        /// <summary>
        /// Attribute keys for the properties above. Each property reads and writes only its own
        /// key, so changing a key makes values saved under the old key unreadable.
        /// </summary>
        protected string RustwatcherRustAttentionTextOnly { get; } = "entitybehavior-rustwatcher-rustattention_rm";

        protected string RustwatcherObserverStageTextOnly { get; } = "entitybehavior-rustwatcher-observerstage_rm";

        protected string RustwatcherSightingsTotalTextOnly { get; } = "entitybehavior-rustwatcher-sightingstotal_rm";

        protected string RustwatcherSightingsDetectedTextOnly { get; } = "entitybehavior-rustwatcher-sightingsdetected_rm";

        protected string RustwatcherSigntingsMissedTextOnly { get; } = "entitybehavior-rustwatcher-sightingsmissed_rm";

        protected string RustwatcherLastEncounterHoursTextOnly { get; } = "entitybehavior-rustwatcher-lastencounterhours_rm";

        protected string RustwatcherRecentMagicExposureTextOnly { get; } = "entitybehavior-rustwatcher-recentmagicexposure_rm";

        /// <summary>
        /// Used only to ask whether the stabilize effect is active; that effect suppresses depth
        /// and storm attention.
        /// </summary>
        private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();

        public EntityBehaviorRustWatcherRM(Entity entityIn)
            : base(entityIn)
        {
        }

        /// <summary>
        /// Runs on both client and server, for player entities only. A client tick waits until the
        /// player-ready event has fired, and a server tick waits until the connection is in the
        /// Playing state, so the timers do not run during login. Each accumulator is reset to zero
        /// rather than reduced, so each cycle fires at most once per tick.
        /// </summary>
        public override void OnGameTick(float deltaTime)
        {
            if (entity is not EntityPlayer playerIn) return;

            // Mod systems are reached through the entity's Api, so the lookup happens on the first
            // eligible tick; the flag limits it to a single lookup.
            if (RunOnFirstLogin == true) { RiftSystem = entity.Api.ModLoader.GetModSystem<ModSystemRifts>(true); RunOnFirstLogin = false; }

            if (entity.World.Side == EnumAppSide.Client)
            {
                if (entity.World.Api is not ICoreClientAPI capi || capi.PlayerReadyFired == false) return;
            }
            else
            {
                if (playerIn.Player is not IServerPlayer p || p.ConnectionState != EnumClientState.Playing) return;
            }

            secondAccum1 += deltaTime;

            // Once-per-second work: update the stage, then either check proximity and duration for
            // the active encounter, or count down the idle cooldown.
            if (secondAccum1 >= 1.0f)
            {
                secondAccum1 = 0.0f;
                UpdateObserverStage(playerIn);

                if (RustInteractionActive)
                {
                    CheckWatcherDistance(playerIn);

                    // Adds a whole second regardless of the exact elapsed time, because this
                    // branch runs at most once per second.
                    rustInteractionDurationAccum += 1.0f;

                    // Example: a peripheral encounter with a maximum of 23.4 ends on the 24th
                    // second.
                    if (rustInteractionDurationAccum >= rustInteractionDurationMaximum)   StopRustInteraction();
                }
                else
                {
                    // Counts down one second at a time and never goes below zero.
                    if (rustInteractionCooldownAccum > 0.0f) rustInteractionCooldownAccum = Math.Max(0.0f, rustInteractionCooldownAccum - 1.0f);
                }
            }

            secondAccum2 += deltaTime;

            // The environment checks stack their gains. A player at Y 5 or below, in darkness,
            // during a full storm gains 0.4 + 0.1 + 0.3 = 0.8 per cycle, plus 0.5 more beside a
            // rift.
            if (secondAccum2 >= 10.0f)
            {
                secondAccum2 = 0.0f;

                CheckNearbyRift(playerIn);
                CheckMantleDepth(playerIn);
                CheckTemporalStorm(playerIn);
                CheckDarkness(playerIn);
            }

            secondAccum3 += deltaTime;

            // Decay removes one point every 30 seconds, which spans three ten-second cycles.
            // Attention therefore rises only when the environment adds more than about 0.33 per
            // cycle.
            if (secondAccum3 >= 30.0f)
            {
                secondAccum3 = 0.0f;
                DecayRustAttention();
            }

            // In test mode the normal start attempt is skipped and RunAggressiveWatcherTest runs
            // instead.
            if (AggressiveWatcherTestMode == true)
            {
                RunAggressiveWatcherTest(playerIn, deltaTime);
            }
            else
            {
                // Because of the factor of eight, the threshold of 60 is reached after about 7.5
                // real seconds.
                rustInteractionCheckAccum += deltaTime * 8.0f;

                if (rustInteractionCheckAccum >= 60.0f)
                {
                    rustInteractionCheckAccum = 0.0f;
                    TryStartRustInteraction(playerIn);
                }
            }
        }

        public override string PropertyName()
        {
            return NAME;
        }

        /// <summary>
        /// CurrentRustInteraction is set before the duration is computed, because
        /// GetRustInteractionDuration switches on it; with the old None value it would fall through
        /// to the 10-second default. The type-specific starter then places the figure and informs
        /// the client. If the starter finds no spot, the encounter still runs until its duration
        /// ends, since the distance check ignores a null position.
        /// </summary>
        private void StartRustInteraction(EntityPlayer playerIn, ERustWatcherEncounterType interactionIn)
        {
            RustInteractionActive = true;
            CurrentRustInteraction = interactionIn;

            rustInteractionDurationAccum = 0.0f;
            rustInteractionDurationMaximum = GetRustInteractionDuration();

            switch (interactionIn)
            {
                case ERustWatcherEncounterType.DistantWatcher:
                    StartDistantWatcher(playerIn);
                    break;
                case ERustWatcherEncounterType.PeripheralWatcher:
                    StartPeripheralWatcher(playerIn);
                    break;
                case ERustWatcherEncounterType.VanishingWatcher:
                    StartVanishingWatcher(playerIn);
                    break;
                case ERustWatcherEncounterType.ApproachingWatcher:
                    StartApproachingWatcher(playerIn);
                    break;
                case ERustWatcherEncounterType.CloseWatcher:
                    StartCloseWatcher(playerIn);
                    break;
            }

            RMReferences.Logger("-------- Starting Rust interaction: " + interactionIn.ToString());
        }

        /// <summary>
        /// Ends the current encounter on every path: timeout, proximity, a failed approach step or
        /// FinishCloseWatcher. The type-specific stop runs first, while CurrentRustInteraction
        /// still names the encounter, and only then is the state reset. The cooldown is computed
        /// from RustAttention at this moment, so higher attention brings the next encounter sooner.
        /// </summary>
        public void StopRustInteraction()
        {
            RMReferences.Logger("-------- Stopping Rust interaction: " + CurrentRustInteraction.ToString());

            switch (CurrentRustInteraction)
            {
                case ERustWatcherEncounterType.DistantWatcher:
                    StopDistantWatcher();
                    break;
                case ERustWatcherEncounterType.PeripheralWatcher:
                    StopPeripheralWatcher();
                    break;
                case ERustWatcherEncounterType.VanishingWatcher:
                    StopVanishingWatcher();
                    break;
                case ERustWatcherEncounterType.ApproachingWatcher:
                    StopApproachingWatcher();
                    break;
                case ERustWatcherEncounterType.CloseWatcher:
                    StopCloseWatcher();
                    break;
            }

            RustInteractionActive = false;
            CurrentRustInteraction = ERustWatcherEncounterType.None;

            rustInteractionDurationAccum = 0.0f;
            rustInteractionCooldownAccum = GetRustInteractionCooldown();
        }

        /// <summary>
        /// Every guard must pass: no encounter running, cooldown expired, attention at least 33 and
        /// stage above zero. For example, attention of 32.9 at stage 5 never starts an encounter.
        /// </summary>
        private void TryStartRustInteraction(EntityPlayer playerIn)
        {
            if (RustInteractionActive == true) return;
            if (rustInteractionCooldownAccum > 0.0f) return;
            if (RustAttention < 33.0f) return;
            if (ObserverStage <= 0) return;

            ERustWatcherEncounterType interactionType = GetRandomRustInteraction();

            // None is returned only when no type is unlocked, and the stage guard above already
            // rules that out.
            if (interactionType == ERustWatcherEncounterType.None) return;

            StartRustInteraction(playerIn, interactionType);
        }

        /// <summary>
        /// Maps max mana to a stage: above 0 gives 1, 50 gives 2, 100 gives 3, 150 gives 4, and 200
        /// or more gives 5. For example, 120 mana gives stage 3. The stage is written only when it
        /// is higher than the stored one, so losing mana never lowers it.
        /// </summary>
        private void UpdateObserverStage(EntityPlayer playerIn)
        {
            // Read as an integer watched attribute. A missing key reads as 0 and yields stage 0.
            float playermaxmana = playerIn.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm");

            int stage = 0;

            if (playermaxmana >= 200.0f) { stage = 5; }
            else if (playermaxmana >= 150.0f) { stage = 4; }
            else if (playermaxmana >= 100.0f) { stage = 3; }
            else if (playermaxmana >= 50.0f) { stage = 2; }
            else if (playermaxmana > 0.0f) { stage = 1; }

            if (stage > ObserverStage) ObserverStage = stage;
        }

        /// <summary>
        /// Public entry point for adding attention. Calls at stage 0 and non-positive amounts are
        /// ignored, and the result is clamped to 100, so 99.8 plus 0.5 stores 100.
        /// </summary>
        public void AddRustAttention(float amountIn)
        {
            if (ObserverStage <= 0 || amountIn <= 0.0f) return;
            RustAttention = GameMath.Clamp(RustAttention + amountIn, 0.0f, 100.0f);
        }

        /// <summary>
        /// Removes one point per call down to a floor of zero. Unlike gains, decay applies at every
        /// stage.
        /// </summary>
        private void DecayRustAttention()
        {
            if (RustAttention <= 0.0f) return;
            RustAttention = Math.Max(0.0f, RustAttention - 1.0f);
        }

        /// <summary>
        /// Chooses the active encounter's position and trigger radius, then ends the encounter once
        /// the player is within that radius of the block center. The radius follows the placement
        /// distance: distant 20, vanishing 10, peripheral 5, close 1, and approaching 15, 10 or 5
        /// by step. For example, a distant figure placed 30 blocks away ends once the player walks
        /// about 10 blocks toward it.
        /// </summary>
        private void CheckWatcherDistance(EntityPlayer playerIn)
        {
            BlockPos activeWatcherPos = null;
            double watcherTriggerDistance = 0;

            if (CurrentRustInteraction == ERustWatcherEncounterType.DistantWatcher)
            {
                activeWatcherPos = distantWatcherPos;
                watcherTriggerDistance = 20;
            }
            else if (CurrentRustInteraction == ERustWatcherEncounterType.PeripheralWatcher)
            {
                activeWatcherPos = peripheralWatcherPos;
                watcherTriggerDistance = 5;
            }
            else if (CurrentRustInteraction == ERustWatcherEncounterType.VanishingWatcher)
            {
                activeWatcherPos = vanishingWatcherPos;
                watcherTriggerDistance = 10;
            }
            else if (CurrentRustInteraction == ERustWatcherEncounterType.ApproachingWatcher)
            {
                activeWatcherPos = approachingWatcherPos;
                watcherTriggerDistance = 5;

                // Step 2 keeps the default radius of 5.
                if (approachingWatcherStep == 0)
                {
                    watcherTriggerDistance = 15;
                }
                else if (approachingWatcherStep == 1)
                {
                    watcherTriggerDistance = 10;
                }
            }
            else if (CurrentRustInteraction == ERustWatcherEncounterType.CloseWatcher)
            {
                activeWatcherPos = closeWatcherPos;
                watcherTriggerDistance = 1;
            }

            // A null position means the starter found no spot. A position in another dimension
            // makes the distance meaningless, so both cases skip the check.
            if (activeWatcherPos == null || playerIn.Pos.Dimension != activeWatcherPos.dimension) return;

            // Measures from the center of the block column, at the figure's feet.
            Vec3d watcherPos = activeWatcherPos.ToVec3d().Add(0.5, 0.0, 0.5);

            if (playerIn.Pos.XYZ.DistanceTo(watcherPos) <= watcherTriggerDistance)
            {
                if (CurrentRustInteraction == ERustWatcherEncounterType.ApproachingWatcher)
                {
                    // Places the hiss up to one block behind the player by stepping back along the
                    // horizontal part of the view vector, so the approaching figure's end is heard
                    // from behind.
                    Vec3f playerView = playerIn.Pos.GetViewVector();
                    Vec3d origin = new Vec3d(playerIn.Pos.X - playerView.X, playerIn.Pos.Y, playerIn.Pos.Z - playerView.Z);

                    playerIn.World.PlaySoundAt(new AssetLocation("dravolor:sounds/effects/hiss1.ogg"), origin.X, origin.Y, origin.Z, null, true, 3.0f, 0.150f);
                }

                StopRustInteraction();
            }
        }

        /// <summary>
        /// Finds the nearest rift with positive size. It adds 0.5 within two blocks of that rift,
        /// or 0.25 within a distance equal to the rift's size. For example, a rift of size 6 adds
        /// 0.25 at distance 4 and 0.5 at distance 1.5. With no valid rift the distance stays at
        /// MaxValue and nothing is added.
        /// </summary>
        private void CheckNearbyRift(EntityPlayer playerIn)
        {
            if (playerIn == null || RiftSystem == null || RiftSystem.ServerRifts == null || RiftSystem.ServerRifts.Count == 0) return;

            double nearestRiftDistance = double.MaxValue;
            // This starting value is used only after a rift has been found, and that rift's size
            // always overwrites it.
            float nearestRiftSize = 3.0f;

            for (int i = 0; i < RiftSystem.ServerRifts.Count; i++)
            {
                Rift rift = RiftSystem.ServerRifts[i];

                if (rift == null || rift.Size <= 0.0f) continue;
                
                double distance = playerIn.Pos.XYZ.DistanceTo(rift.Position);
                
                if (distance < nearestRiftDistance)
                {
                    nearestRiftDistance = distance;
                    nearestRiftSize = rift.Size;
                }
            }

            if (nearestRiftDistance <= 2.0)
            {
                AddRustAttention(0.5f);
            }
            else if (nearestRiftDistance <= nearestRiftSize)
            {
                AddRustAttention(0.25f);
            }
        }

        /// <summary>
        /// Adds attention by depth relative to sea level and is skipped while stabilize is active.
        /// The thresholds are fractions of sea level: with sea level 110 they are 82.5, 55 and
        /// 27.5, so Y 40 adds 0.2 and Y 20 adds 0.3. Y of 5 or less always adds the top 0.4, and
        /// anything above three quarters of sea level adds nothing.
        /// </summary>
        private void CheckMantleDepth(EntityPlayer playerIn)
        {
            if (playerIn == null) return;

            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.stabilize.ToString()) == true) return;

            double seaLevel = playerIn.World.SeaLevel;
            double playerY = playerIn.Pos.Y;
            
            double firstDepth = seaLevel * 0.75;
            double secondDepth = seaLevel * 0.5;
            double thirdDepth = seaLevel * 0.25;

            if (playerY <= 5)
            {
                AddRustAttention(0.4f);
            }
            else if (playerY <= thirdDepth)
            {
                AddRustAttention(0.3f);
            }
            else if (playerY <= secondDepth)
            {
                AddRustAttention(0.2f);
            }
            else if (playerY <= firstDepth)
            {
                AddRustAttention(0.1f);
            }
        }

        /// <summary>
        /// Adds 0.1 when the player's block has light 12 or less and neither hand holds an item
        /// that emits light. The light is measured with the time-of-day light type, so the same
        /// spot can count as dark at night only.
        /// </summary>
        private void CheckDarkness(EntityPlayer playerIn)
        {
            if (playerIn == null) return;

            int light = playerIn.World.BlockAccessor.GetLightLevel(playerIn.Pos.AsBlockPos, EnumLightLevelType.MaxTimeOfDayLight);

            if (light <= 12 && PlayerHandHeldLight(playerIn) == false)
            {
                AddRustAttention(0.1f);
            }
        }

        /// <summary>
        /// Adds attention scaled by the current storm strength and is skipped while stabilize is
        /// active. A strength of 0 or less adds nothing, below 0.5 adds 0.1, from 0.5 adds 0.2, and
        /// from 1 adds 0.3. For example, a strength of 0.7 adds 0.2.
        /// </summary>
        private void CheckTemporalStorm(EntityPlayer playerIn)
        {
            if (playerIn == null) return;

            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.stabilize.ToString()) == true) return;

            // Looked up on every call; a null result skips the check.
            SystemTemporalStability temporalStability = playerIn.Api.ModLoader.GetModSystem<SystemTemporalStability>();

            if (temporalStability == null) return;

            float storms = temporalStability.StormStrength;
            float highStorm = 1.0f;
            float midStorm = 0.5f;
            float lowStorm = 0.0f;

            if (storms <= lowStorm) return;

            if (storms >= highStorm)
            {
                AddRustAttention(0.3f);
            }
            else if (storms >= midStorm)
            {
                AddRustAttention(0.2f);
            }
            else
            {
                AddRustAttention(0.1f);
            }
        }

        /// <summary>
        /// True when the item in either hand emits light; only CheckDarkness uses it.
        /// </summary>
        private bool PlayerHandHeldLight(EntityPlayer playerIn)
        {
            return (ItemSlotGivesOffLight(playerIn, playerIn.LeftHandItemSlot) || ItemSlotGivesOffLight(playerIn, playerIn.RightHandItemSlot));
        }

        /// <summary>
        /// Asks the collectible for its light HSV at the player's position and treats a positive
        /// third byte, the brightness, as emitting light. Empty slots, missing collectibles and
        /// short arrays all count as no light.
        /// </summary>
        private bool ItemSlotGivesOffLight(EntityPlayer playerIn, ItemSlot slotIn)
        {
            if (slotIn == null || slotIn.Empty || slotIn.Itemstack?.Collectible == null) return false;

            byte[] hsv = slotIn.Itemstack.Collectible.GetLightHsv(playerIn.World.BlockAccessor, playerIn.Pos.AsBlockPos, slotIn.Itemstack);
            
            return (hsv != null && hsv.Length >= 3 && hsv[2] > 0);
        }

        /// <summary>
        /// Each stage unlocks one more encounter type, and the pick is uniform among the unlocked
        /// types. For example, stage 3 offers distant, peripheral and vanishing, each with a
        /// one-in-three chance.
        /// </summary>
        private ERustWatcherEncounterType GetRandomRustInteraction()
        {
            List<ERustWatcherEncounterType> avaliableInteractions = new List<ERustWatcherEncounterType>();

            if (ObserverStage >= 1) avaliableInteractions.Add(ERustWatcherEncounterType.DistantWatcher);
            if (ObserverStage >= 2) avaliableInteractions.Add(ERustWatcherEncounterType.PeripheralWatcher);
            if (ObserverStage >= 3) avaliableInteractions.Add(ERustWatcherEncounterType.VanishingWatcher);
            if (ObserverStage >= 4) avaliableInteractions.Add(ERustWatcherEncounterType.ApproachingWatcher);
            if (ObserverStage >= 5) avaliableInteractions.Add(ERustWatcherEncounterType.CloseWatcher);

            if (avaliableInteractions.Count == 0) return ERustWatcherEncounterType.None;
            
            return avaliableInteractions[entity.World.Rand.Next(avaliableInteractions.Count)];
        }

        /// <summary>
        /// Scales the idle cooldown by attention above the start threshold of 33. The percent runs
        /// from 0 at attention 33 to 1 at 100, which shrinks the range from 180 to 300 seconds down
        /// to 60 to 120 seconds. For example, attention 66.5 gives a percent of 0.5 and a random
        /// cooldown between 120 and 210 seconds.
        /// </summary>
        private float GetRustInteractionCooldown()
        {
            float rustAttentionPercent = GameMath.Clamp((RustAttention - 33.0f) / 67.0f, 0.0f, 1.0f);

            float minimumCooldown = 180.0f - (120.0f * rustAttentionPercent);
            float maximumCooldown = 300.0f - (180.0f * rustAttentionPercent);

            return minimumCooldown + (float)entity.World.Rand.NextDouble() * (maximumCooldown - minimumCooldown);
        }

        /// <summary>
        /// Fixed lengths in seconds for each type, except peripheral, which varies between 22 and
        /// 24. The default of 10 applies only to None.
        /// </summary>
        private float GetRustInteractionDuration()
        {
            switch (CurrentRustInteraction)
            {
                case ERustWatcherEncounterType.DistantWatcher:
                    return 45.0f;
                case ERustWatcherEncounterType.PeripheralWatcher:
                    return 22.0f + (float)entity.World.Rand.NextDouble() * 2.0f;
                case ERustWatcherEncounterType.VanishingWatcher:
                    return 15.0f;
                case ERustWatcherEncounterType.ApproachingWatcher:
                    return 45.0f;
                case ERustWatcherEncounterType.CloseWatcher:
                    return 20.0f;
                default:
                    return 10.0f;
            }
        }

        /// <summary>
        /// Tries up to 20 random columns 25 to 40 blocks away, within 60 degrees either side of the
        /// player's view. Each column is scanned top-down, from 20 above the player to 40 below and
        /// never under Y 1. The first solid block with two non-colliding blocks above it is
        /// accepted, and the lower of those two is returned. Returns null when every attempt fails.
        /// </summary>
        private BlockPos FindDistantWatcherPosition(EntityPlayer playerIn)
        {
            if (playerIn == null) return null;

            Vec3f playerView = playerIn.Pos.GetViewVector();
            double viewDirection = Math.Atan2(playerView.Z, playerView.X);

            for (int attempt = 0; attempt < 20; attempt++)
            {
                // Random offset from -60 to 60 degrees, converted to radians by the multiplier.
                double angle = (entity.World.Rand.NextDouble() * 120.0 - 60.0) * 0.01745329238474369;
                double directionIn = viewDirection + angle;
                double distance = 25.0 + entity.World.Rand.NextDouble() * 15.0;

                int x = (int)Math.Floor(playerIn.Pos.X + Math.Cos(directionIn) * distance);
                int z = (int)Math.Floor(playerIn.Pos.Z + Math.Sin(directionIn) * distance);

                int maxY = (int)playerIn.Pos.Y + 20;
                int minY = Math.Max(1, (int)playerIn.Pos.Y - 40);

                for (int y = maxY; y >= minY; y--)
                {
                    BlockPos groundPos = new BlockPos(x, y, z, playerIn.Pos.Dimension);
                    Block groundBlock = playerIn.World.BlockAccessor.GetBlock(groundPos);
                    if (groundBlock == null) continue;
                    Cuboidf[] groundCollisionBoxes = groundBlock.GetCollisionBoxes(playerIn.World.BlockAccessor, groundPos);
                    if (groundCollisionBoxes == null || groundCollisionBoxes.Length == 0) continue;
                    BlockPos spawnPos = groundPos.UpCopy();
                    if (!IsWatcherSpaceClear(playerIn.World, spawnPos) || !IsWatcherSpaceClear(playerIn.World, spawnPos.UpCopy())) continue;
                    return spawnPos;
                }
            }

            return null;
        }

        /// <summary>
        /// Places the figure to one side of the player. The horizontal view direction is
        /// normalized, rotated 65 to 85 degrees left or right, and scaled to 6 to 10 blocks.
        /// Columns are scanned from 10 above the player to 20 below. Looking straight up or down
        /// leaves no horizontal direction and returns null.
        /// </summary>
        private BlockPos FindPeripheralWatcherPosition(EntityPlayer playerIn)
        {
            if (playerIn == null) return null;

            Vec3f playerView = playerIn.Pos.GetViewVector();
            double playerLookX = playerView.X;
            double playerLookZ = playerView.Z;
            double lookLength = Math.Sqrt(playerLookX * playerLookX + playerLookZ * playerLookZ);

            if (lookLength <= 0.0) return null;

            playerLookX /= lookLength;
            playerLookZ /= lookLength;

            for (int attempt = 0; attempt < 20; attempt++)
            {
                double side = (entity.World.Rand.NextDouble() < 0.5) ? -1.0 : 1.0;
                double angle = side * (65.0 + entity.World.Rand.NextDouble() * 20.0);
                double distance = 6.0 + entity.World.Rand.NextDouble() * 4.0;
                double radians = angle * 0.01745329238474369;
                // Rotates the unit look direction by the chosen angle in the X-Z plane.
                double directionX = playerLookX * Math.Cos(radians) - playerLookZ * Math.Sin(radians);
                double directionZ = playerLookX * Math.Sin(radians) + playerLookZ * Math.Cos(radians);

                int x = (int)Math.Floor(playerIn.Pos.X + directionX * distance);
                int z = (int)Math.Floor(playerIn.Pos.Z + directionZ * distance);

                int maxY = (int)playerIn.Pos.Y + 10;
                int minY = Math.Max(1, (int)playerIn.Pos.Y - 20);
                
                for (int y = maxY; y >= minY; y--)
                {
                    BlockPos groundPos = new BlockPos(x, y, z, playerIn.Pos.Dimension);
                    Block groundBlock = playerIn.World.BlockAccessor.GetBlock(groundPos);
                    if (groundBlock == null) continue;
                    Cuboidf[] groundCollisionBoxes = groundBlock.GetCollisionBoxes(playerIn.World.BlockAccessor, groundPos);
                    if (groundCollisionBoxes == null || groundCollisionBoxes.Length == 0) continue;
                    BlockPos spawnPos = groundPos.UpCopy();
                    if (!IsWatcherSpaceClear(playerIn.World, spawnPos) || !IsWatcherSpaceClear(playerIn.World, spawnPos.UpCopy())) continue;
                    return spawnPos;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as the peripheral one, but 11 to 21 blocks away and within 30 degrees of the
        /// view direction, so the figure appears roughly in front of the player.
        /// </summary>
        private BlockPos FindVanishingWatcherPosition(EntityPlayer playerIn)
        {
            if (playerIn == null) return null;

            Vec3f playerView = playerIn.Pos.GetViewVector();
            double playerLookX = playerView.X;
            double playerLookZ = playerView.Z;
            double lookLength = Math.Sqrt(playerLookX * playerLookX + playerLookZ * playerLookZ);

            if (lookLength <= 0.0) return null;

            playerLookX /= lookLength;
            playerLookZ /= lookLength;

            for (int attempt = 0; attempt < 20; attempt++)
            {
                double angle = -30.0 + entity.World.Rand.NextDouble() * 60.0;
                double distance = 11.0 + entity.World.Rand.NextDouble() * 10.0;

                double radians = angle * 0.01745329238474369;
                double directionX = playerLookX * Math.Cos(radians) - playerLookZ * Math.Sin(radians);
                double directionZ = playerLookX * Math.Sin(radians) + playerLookZ * Math.Cos(radians);

                int x = (int)Math.Floor(playerIn.Pos.X + directionX * distance);
                int z = (int)Math.Floor(playerIn.Pos.Z + directionZ * distance);

                int maxY = (int)playerIn.Pos.Y + 10;
                int minY = Math.Max(1, (int)playerIn.Pos.Y - 20);

                for (int y = maxY; y >= minY; y--)
                {
                    BlockPos groundPos = new BlockPos(x, y, z, playerIn.Pos.Dimension);
                    Block groundBlock = playerIn.World.BlockAccessor.GetBlock(groundPos);
                    if (groundBlock == null) continue;
                    Cuboidf[] groundCollisionBoxes = groundBlock.GetCollisionBoxes(playerIn.World.BlockAccessor, groundPos);
                    if (groundCollisionBoxes == null || groundCollisionBoxes.Length == 0) continue;
                    BlockPos spawnPos = groundPos.UpCopy();
                    if (!IsWatcherSpaceClear(playerIn.World, spawnPos) || !IsWatcherSpaceClear(playerIn.World, spawnPos.UpCopy())) continue;
                    return spawnPos;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries up to 20 positions 18 to 22 blocks away within 25 degrees of the view direction,
        /// and leaves the column scan to FindWatcherPositionAt.
        /// </summary>
        private BlockPos FindApproachingWatcherStartPosition(EntityPlayer playerIn)
        {
            if (playerIn == null) return null;

            Vec3f playerView = playerIn.Pos.GetViewVector();
            double playerLookX = playerView.X;
            double playerLookZ = playerView.Z;
            double lookLength = Math.Sqrt(playerLookX * playerLookX + playerLookZ * playerLookZ);

            if (lookLength <= 0.0) return null;

            playerLookX /= lookLength;
            playerLookZ /= lookLength;

            for (int attempt = 0; attempt < 20; attempt++)
            {
                double angle = -25.0 + entity.World.Rand.NextDouble() * 50.0;
                double distance = 18.0 + entity.World.Rand.NextDouble() * 4.0;

                double radians = angle * 0.01745329238474369;
                double directionX = playerLookX * Math.Cos(radians) - playerLookZ * Math.Sin(radians);
                double directionZ = playerLookX * Math.Sin(radians) + playerLookZ * Math.Cos(radians);

                BlockPos watcherPos = FindWatcherPositionAt(playerIn, playerIn.Pos.X + directionX * distance, playerIn.Pos.Z + directionZ * distance);

                if (watcherPos != null)
                {
                    return watcherPos;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves the figure closer, along the line from the player toward its current spot, turned
        /// by up to 10 degrees. It runs after the step is raised: step 1 uses 12 to 16 blocks and
        /// step 2 uses 7 to 10. It returns null when there is no current spot or the spot shares
        /// the player's column, since there is then no direction to follow. Only one placement is
        /// tried.
        /// </summary>
        private BlockPos FindApproachingWatcherNextPosition(EntityPlayer playerIn)
        {
            if (playerIn == null || approachingWatcherPos == null) return null;

            Vec3d watcherPos = approachingWatcherPos.ToVec3d().Add(0.5, 0.0, 0.5);
            double directionX = watcherPos.X - playerIn.Pos.X;
            double directionZ = watcherPos.Z - playerIn.Pos.Z;
            double directionLength = Math.Sqrt(directionX * directionX + directionZ * directionZ);

            if (directionLength <= 0.0) return null;

            directionX /= directionLength;
            directionZ /= directionLength;

            double distance;

            if (approachingWatcherStep == 1)
            {
                distance = 12.0 + entity.World.Rand.NextDouble() * 4.0;
            }
            else
            {
                distance = 7.0 + entity.World.Rand.NextDouble() * 3.0;
            }

            double angle = -10.0 + entity.World.Rand.NextDouble() * 20.0;
            double radians = angle * 0.01745329238474369;
            double newDirectionX = directionX * Math.Cos(radians) - directionZ * Math.Sin(radians);
            double newDirectionZ = directionX * Math.Sin(radians) + directionZ * Math.Cos(radians);

            return FindWatcherPositionAt(playerIn, playerIn.Pos.X + newDirectionX * distance, playerIn.Pos.Z + newDirectionZ * distance);
        }

        /// <summary>
        /// Places the figure behind the player by rotating the view direction 150 to 210 degrees
        /// and scaling it to 1.5 to 2 blocks. It makes only 10 attempts.
        /// </summary>
        private BlockPos FindCloseWatcherPosition(EntityPlayer playerIn)
        {
            if (playerIn == null) return null;

            Vec3f playerView = playerIn.Pos.GetViewVector();
            double playerLookX = playerView.X;
            double playerLookZ = playerView.Z;
            double lookLength = Math.Sqrt(playerLookX * playerLookX + playerLookZ * playerLookZ);

            if (lookLength <= 0.0) return null;

            playerLookX /= lookLength;
            playerLookZ /= lookLength;

            for (int attempt = 0; attempt < 10; attempt++)
            {
                double angle = 150.0 + entity.World.Rand.NextDouble() * 60.0;
                double distance = 1.5 + entity.World.Rand.NextDouble() * 0.5;

                double radians = angle * 0.01745329238474369;
                double directionX = playerLookX * Math.Cos(radians) - playerLookZ * Math.Sin(radians);
                double directionZ = playerLookX * Math.Sin(radians) + playerLookZ * Math.Cos(radians);

                BlockPos watcherPos = FindWatcherPositionAt(playerIn, playerIn.Pos.X + directionX * distance, playerIn.Pos.Z + directionZ * distance);

                if (watcherPos != null) return watcherPos;
            }

            return null;
        }

        /// <summary>
        /// Shared column scan. It floors the coordinates to a block column and searches from 10
        /// above the player to 20 below, never under Y 1. It returns the air block above the
        /// highest solid block that has two clear blocks above it, or null.
        /// </summary>
        private BlockPos FindWatcherPositionAt(EntityPlayer playerIn, double xIn, double zIn)
        {
            int x = (int)Math.Floor(xIn);
            int z = (int)Math.Floor(zIn);

            int maxY = (int)playerIn.Pos.Y + 10;
            int minY = Math.Max(1, (int)playerIn.Pos.Y - 20);

            for (int y = maxY; y >= minY; y--)
            {
                BlockPos groundPos = new BlockPos(x, y, z, playerIn.Pos.Dimension);
                Block groundBlock = playerIn.World.BlockAccessor.GetBlock(groundPos);
                if (groundBlock == null) continue;
                Cuboidf[] groundCollisionBoxes = groundBlock.GetCollisionBoxes(playerIn.World.BlockAccessor, groundPos);
                if (groundCollisionBoxes == null || groundCollisionBoxes.Length == 0) continue;
                BlockPos spawnPos = groundPos.UpCopy();
                if (!IsWatcherSpaceClear(playerIn.World, spawnPos) || !IsWatcherSpaceClear(playerIn.World, spawnPos.UpCopy())) continue;
                return spawnPos;
            }

            return null;
        }

        /// <summary>
        /// A position is clear when its block has no collision boxes; a null block counts as
        /// blocked.
        /// </summary>
        private bool IsWatcherSpaceClear(IWorldAccessor worldIn, BlockPos posIn)
        {
            Block block = worldIn.BlockAccessor.GetBlock(posIn);
            
            if (block == null) return false;
            
            Cuboidf[] collisionBoxes = block.GetCollisionBoxes(worldIn.BlockAccessor, posIn);

            return collisionBoxes == null || collisionBoxes.Length == 0;
        }

        /// <summary>
        /// Stores a copy of the found spot and sends its block coordinates and dimension to this
        /// player's client with the active flag set. Nothing is stored or sent when no spot is
        /// found or when the player is not a server player.
        /// </summary>
        private void StartDistantWatcher(EntityPlayer playerIn)
        {
            BlockPos loc = FindDistantWatcherPosition(playerIn);

            if (loc == null || playerIn.Player as IServerPlayer == null) return;

            distantWatcherPos = loc.Copy();

            NetworkHandlerRM.serverChannel.SendPacket
                (
                new PCRustWatcherDistantWatcher
                    {
                        inputBoolActive = true,
                        inputIntX = loc.X,
                        inputIntY = loc.Y,
                        inputIntZ = loc.Z,
                        inputIntDimension = loc.dimension
                    },
                    playerIn.Player as IServerPlayer
                );
        }

        /// <summary>
        /// Sends the hide packet only for a server player. The position is cleared in every case,
        /// so CheckWatcherDistance then finds nothing.
        /// </summary>
        private void StopDistantWatcher()
        {
            if (entity is EntityPlayer && entity is EntityPlayer playerIn && playerIn.Player as IServerPlayer != null)
            {
                NetworkHandlerRM.serverChannel.SendPacket
                    (
                       new PCRustWatcherDistantWatcher
                       {
                            inputBoolActive = false
                       },
                               playerIn.Player as IServerPlayer
                    );
            }

            distantWatcherPos = null;
        }

        /// <summary>
        /// Same flow as StartDistantWatcher, using the peripheral spot and packet.
        /// </summary>
        private void StartPeripheralWatcher(EntityPlayer playerIn)
        {
            BlockPos loc = FindPeripheralWatcherPosition(playerIn);

            if (loc == null || playerIn.Player as IServerPlayer == null) return;

            peripheralWatcherPos = loc.Copy();

            NetworkHandlerRM.serverChannel.SendPacket
                (
                new PCRustWatcherPeripheralWatcher
                {
                    inputBoolActive = true,
                    inputIntX = loc.X,
                    inputIntY = loc.Y,
                    inputIntZ = loc.Z,
                    inputIntDimension = loc.dimension
                },
                    playerIn.Player as IServerPlayer
                );
        }

        /// <summary>
        /// Same flow as StopDistantWatcher, for the peripheral figure.
        /// </summary>
        private void StopPeripheralWatcher()
        {
            if (entity is EntityPlayer && entity is EntityPlayer playerIn && playerIn.Player as IServerPlayer != null)
            {
                NetworkHandlerRM.serverChannel.SendPacket
                    (
                       new PCRustWatcherPeripheralWatcher
                       {
                           inputBoolActive = false
                       },
                               playerIn.Player as IServerPlayer
                    );
            }

            peripheralWatcherPos = null;
        }

        /// <summary>
        /// Same flow as StartDistantWatcher, using the spot ahead of the player.
        /// </summary>
        private void StartVanishingWatcher(EntityPlayer playerIn)
        {
            BlockPos loc = FindVanishingWatcherPosition(playerIn);

            if (loc == null || playerIn.Player as IServerPlayer == null) return;

            vanishingWatcherPos = loc.Copy();

            NetworkHandlerRM.serverChannel.SendPacket
                (
                new PCRustWatcherVanishingWatcher
                {
                    inputBoolActive = true,
                    inputIntX = loc.X,
                    inputIntY = loc.Y,
                    inputIntZ = loc.Z,
                    inputIntDimension = loc.dimension
                },
                    playerIn.Player as IServerPlayer
                );
        }

        /// <summary>
        /// Same flow as StopDistantWatcher, for the vanishing figure.
        /// </summary>
        private void StopVanishingWatcher()
        {
            if (entity is EntityPlayer && entity is EntityPlayer playerIn && playerIn.Player as IServerPlayer != null)
            {
                NetworkHandlerRM.serverChannel.SendPacket
                    (
                       new PCRustWatcherVanishingWatcher
                       {
                           inputBoolActive = false
                       },
                               playerIn.Player as IServerPlayer
                    );
            }

            vanishingWatcherPos = null;
        }

        /// <summary>
        /// The step is reset to 0 before the search, so the first packet and the 15-block trigger
        /// both use step 0. The step is sent along with the coordinates.
        /// </summary>
        private void StartApproachingWatcher(EntityPlayer playerIn)
        {
            approachingWatcherStep = 0;

            BlockPos loc = FindApproachingWatcherStartPosition(playerIn);

            if (loc == null || playerIn.Player as IServerPlayer == null) return;

            approachingWatcherPos = loc.Copy();

            NetworkHandlerRM.serverChannel.SendPacket
                (
                new PCRustWatcherApproachingWatcher
                {
                    inputBoolActive = true,
                    inputIntX = loc.X,
                    inputIntY = loc.Y,
                    inputIntZ = loc.Z,
                    inputIntDimension = loc.dimension,
                    inputIntStep = approachingWatcherStep
                },
                    playerIn.Player as IServerPlayer
                );
        }

        /// <summary>
        /// Public advance for the approaching encounter. It does nothing unless that encounter is
        /// running with a position and its step is below 2. The step is raised first, because
        /// FindApproachingWatcherNextPosition reads it to choose the distance. If no next spot is
        /// found, the whole encounter ends and the cooldown starts; otherwise the new spot replaces
        /// the old one and is sent with the new step.
        /// </summary>
        public void AdvanceApproachingWatcher(EntityPlayer playerIn)
        {
            if (RustInteractionActive == false || CurrentRustInteraction != ERustWatcherEncounterType.ApproachingWatcher || approachingWatcherPos == null) return;

            if (approachingWatcherStep >= 2) return;

            approachingWatcherStep++;

            BlockPos loc = FindApproachingWatcherNextPosition(playerIn);

            if (loc == null || playerIn.Player as IServerPlayer == null)
            {
                StopRustInteraction();
                return;
            }

            approachingWatcherPos = loc.Copy();

            NetworkHandlerRM.serverChannel.SendPacket
                (
                    new PCRustWatcherApproachingWatcher
                    {
                        inputBoolActive = true,
                        inputIntX = loc.X,
                        inputIntY = loc.Y,
                        inputIntZ = loc.Z,
                        inputIntDimension = loc.dimension,
                        inputIntStep = approachingWatcherStep
                    },
                        playerIn.Player as IServerPlayer
                );
        }

        /// <summary>
        /// Also resets the step, so the next approaching encounter starts from 0.
        /// </summary>
        private void StopApproachingWatcher()
        {
            if (entity is EntityPlayer && entity is EntityPlayer playerIn && playerIn.Player as IServerPlayer != null)
            {
                NetworkHandlerRM.serverChannel.SendPacket
                    (
                       new PCRustWatcherApproachingWatcher
                       {
                            inputBoolActive = false
                       },
                               playerIn.Player as IServerPlayer
                    );
            }

            approachingWatcherPos = null;
            approachingWatcherStep = 0;
        }

        /// <summary>
        /// Same flow as the other starters, using the spot just behind the player.
        /// </summary>
        private void StartCloseWatcher(EntityPlayer playerIn)
        {
            BlockPos loc = FindCloseWatcherPosition(playerIn);

            if (loc == null || playerIn.Player as IServerPlayer == null) return;

            closeWatcherPos = loc.Copy();

            NetworkHandlerRM.serverChannel.SendPacket
                (
                new PCRustWatcherCloseWatcher
                {
                    inputBoolActive = true,
                    inputIntX = loc.X,
                    inputIntY = loc.Y,
                    inputIntZ = loc.Z,
                    inputIntDimension = loc.dimension
                },
                    playerIn.Player as IServerPlayer
                );
        }

        /// <summary>
        /// Same flow as StopDistantWatcher, for the close figure.
        /// </summary>
        private void StopCloseWatcher()
        {
            if (entity is EntityPlayer && entity is EntityPlayer playerIn && playerIn.Player as IServerPlayer != null)
            {
                NetworkHandlerRM.serverChannel.SendPacket
                    (
                       new PCRustWatcherCloseWatcher
                       {
                           inputBoolActive = false
                       },
                               playerIn.Player as IServerPlayer
                    );
            }

            closeWatcherPos = null;
        }

        /// <summary>
        /// Public way to end the close encounter early. Calls made while a different encounter is
        /// running, or while none is running, are ignored, so a late call cannot end another
        /// encounter.
        /// </summary>
        public void FinishCloseWatcher()
        {
            if (RustInteractionActive == false || CurrentRustInteraction != ERustWatcherEncounterType.CloseWatcher) return;

            StopRustInteraction();
        }

        /// <summary>
        /// Every 30 seconds of test mode, and only while no encounter is running, it logs a message
        /// and clears the idle cooldown.
        /// </summary>
        private void RunAggressiveWatcherTest(EntityPlayer playerIn, float deltaTime)
        {
            if (AggressiveWatcherTestMode == false) return;
            
            aggressiveWatcherTestAccum += deltaTime;
            
            if (aggressiveWatcherTestAccum < 30.0f) return;
            
            aggressiveWatcherTestAccum = 0.0f;

            if (RustInteractionActive == true) return;

            RMReferences.Logger("-------- Starting Aggressive Rust interaction");

            rustInteractionCooldownAccum = 0.0f;
        }
    }
}
