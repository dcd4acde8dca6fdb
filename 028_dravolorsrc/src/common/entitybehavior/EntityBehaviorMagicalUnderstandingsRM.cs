/*
 * Accumulates per-player progress toward each magical understanding and stores it in the player's
 * watched attributes, under one root tree with a child tree per understanding. Server-side hooks
 * feed it: damage events for fire and healing, landing impacts for gravity, and a one-second
 * sample in OnGameTick for swimming, altitude, distance moved and straight-line travel. Every gain
 * goes through AddUnderstandingProgress or AddUnderstandingObservation, which cap progress at 100,
 * mark discovery at 10 and unlock at 100 once prerequisites are held. Each unlock rescans all
 * understandings, so ones waiting on it unlock in a chain. Two further calls grant every
 * understanding or wipe the whole tree.
 */
using System;
using dravolor.src.common.particle;
using dravolor.src.system.effects;
using dravolor.src.system.enums.magicsystem;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.entitybehavior
{
    /// <summary>
    /// Centralized logic
    /// </summary>
    public class EntityBehaviorMagicalUnderstandingsRM : EntityBehavior
    {
        /// <summary>
        /// Name
        /// </summary>
        public static string NAME { get; } = "EntityBehaviorMagicalUnderstandingsRM";

        /// <summary>
        /// Core api client side
        /// </summary>
        private ICoreClientAPI capi;

        /// <summary>
        /// Quarter second accumulator
        /// </summary>
        private float QuarterSecondAccumulator = 0;

        /// <summary>
        /// OneSecondAccumulator
        /// </summary>
        private float OneSecondAccumulator = 0;

        /// <summary>
        /// is magic unlocked text
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        /// <summary>
        /// Particle System instance
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        /// <summary>
        /// StatusEffects
        /// </summary>
        private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();

        /// <summary>
        /// Run on first login
        /// </summary>
        private bool RunOnFirstLogin = true;

        /// <summary>
        /// MagicalUnderstandings tree
        /// </summary>
        private const string UNDERSTANDINGS_TREE = "magicalunderstandings-tree_rm";

        /// <summary>
        /// Progress key
        /// </summary>
        private const string KEY_PROGRESS = "progress";

        /// <summary>
        /// Unlocked key
        /// </summary>
        private const string KEY_UNLOCKED = "unlocked";

        /// <summary>
        /// Observations key
        /// </summary>
        private const string KEY_OBSERVATIONS = "observations";

        /// <summary>
        /// Discovered key
        /// </summary>
        private const string KEY_DISCOVERED = "discovered";

        /// <summary>
        /// Understanding Discovery Threshold
        /// </summary>
        private const float UNDERSTANDING_DISCOVERY_THRESHOLD = 10f;

        /// <summary>
        /// Understanding Unlock Threshold
        /// </summary>
        private const float UNDERSTANDING_UNLOCK_THRESHOLD = 100f;

        /// <summary>
        /// LastMotionPosition
        /// </summary>
        private Vec3d LastMotionPosition;

        /// <summary>
        /// LastDirectionPosition
        /// </summary>
        private Vec3d LastDirectionPosition;

        /// <summary>
        /// LastDirectionVector
        /// </summary>
        private Vec2d LastDirectionVector;

        /// <summary>
        /// DirectionDistance
        /// </summary>
        private double DirectionDistance = 0;

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="entity"></param>
        public EntityBehaviorMagicalUnderstandingsRM(Entity entity) : base(entity)
        {
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="typeAttributes"></param>
        public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
        {
            base.Initialize(properties, typeAttributes);
        }

        /// <summary>
        /// Property name
        /// </summary>
        /// <returns></returns>
        public override string PropertyName()
        {
            return NAME;
        }

        /// <summary>
        /// Only the server side records progress here; each qualifying damage event adds a flat
        /// amount no matter how much damage it carries, and the damage value is passed to the base
        /// behavior unchanged.
        /// </summary>
        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
        {
            if (this.entity is EntityPlayer player)
            {
                if (player.World.Side == EnumAppSide.Server)
                {
                    if (damageSource.Type == EnumDamageType.Fire)
                    {
                        // A single fire hit already passes the discovery threshold of 10, and
                        // seven hits give 105, which AddUnderstandingProgress trims to the cap of
                        // 100.
                        AddUnderstandingProgress(player, EMagicalUnderstanding.Fire, 15f);
                    }
                    if (damageSource.Type == EnumDamageType.Heal)
                    {
                        // Healing arrives through the damage pipeline with the Heal type; at 5 per
                        // event, two heals reach discovery and twenty reach the cap.
                        AddUnderstandingProgress(player, EMagicalUnderstanding.Life, 5f);
                    }
                }
            }
            base.OnEntityReceiveDamage(damageSource, ref damage);
        }

        public override void DidAttack(DamageSource source, EntityAgent targetEntity, ref EnumHandling handled)
        {
            base.DidAttack(source, targetEntity, ref handled);
        }

        public override void OnEntityDeath(DamageSource damageSourceForDeath)
        {
            base.OnEntityDeath(damageSourceForDeath);
        }

        public override void OnEntityRevive()
        {
            base.OnEntityRevive();
        }

        public override void OnFallToGround(Vec3d lastTerrainContact, double withYMotion)
        {
            if (this.entity is EntityPlayer player)
            {
                if (player.World.Side == EnumAppSide.Server)
                {
                    double fallMotion = Math.Abs(withYMotion);
                    // Only landings at or above 0.22 in vertical speed count; slower landings add
                    // nothing.
                    if (fallMotion >= 0.22)
                    {
                        // Progress grows linearly above the threshold: a landing speed of 0.30
                        // gives (0.30 - 0.22) * 100 = 8.
                        float amount = (float)((fallMotion - 0.22) * 100);
                        // Clamped so one fall adds at most 10: a speed of 0.40 would give 18 but
                        // adds 10, enough for discovery alone but never more than a tenth of the
                        // unlock threshold.
                        amount = GameMath.Clamp(amount, 0f, UNDERSTANDING_DISCOVERY_THRESHOLD);
                        AddUnderstandingProgress(player, EMagicalUnderstanding.Gravity, amount);
                    }
                }
            }
            base.OnFallToGround(lastTerrainContact, withYMotion);
        }

        public override void OnEntityReceiveSaturation(float saturation, EnumFoodCategory foodCat = EnumFoodCategory.Unknown, float saturationLossDelay = 10f, float nutritionGainMultiplier = 1f)
        {
            base.OnEntityReceiveSaturation(saturation, foodCat, saturationLossDelay, nutritionGainMultiplier);
        }

        public override void OnReceivedServerPos(bool isTeleport, ref EnumHandling handled)
        {
            base.OnReceivedServerPos(isTeleport, ref handled);
        }

        /// <summary>
        /// Runs every frame on each side, but all progress work is server only and happens inside
        /// the one-second block; the client passes its readiness check and only counts time.
        /// </summary>
        public override void OnGameTick(float deltaTime)
        {
            if (this.entity == null)
            {
                return;
            }

            // Below only works with entity players
            if (this.entity is EntityPlayer player)
            {
                // First login
                if (RunOnFirstLogin)
                {
                    RunOnFirstLogin = false;
                }

                // Client side is slow forward tick
                if (player.World.Side == EnumAppSide.Client)
                {
                    // Client side can not tick until PlayerReadyFired = true
                    if ((player.World.Api as ICoreClientAPI).PlayerReadyFired == false)
                    {
                        // Skips ticks until the client reports the player ready, so no timers
                        // advance before then.
                        return;
                    }
                }
                // Server side is slow forward tick
                else
                {
                    // Server side can not tick until ConnectionState = Playing
                    if (!(player.Player is IServerPlayer serverPlayer) || serverPlayer.ConnectionState != EnumClientState.Playing)
                    {
                        // On the server, ticks wait until the player's connection is fully
                        // playing, so the first sample comes only after login finishes.
                        return;
                    }
                }

                // quarter second tick
                QuarterSecondAccumulator += deltaTime;
                if (QuarterSecondAccumulator >= 0.25f)
                {
                    // Reset
                    QuarterSecondAccumulator = 0f;
                }

                // One second tick
                OneSecondAccumulator += deltaTime;
                // Resetting to zero rather than subtracting one second drops any leftover time, so
                // samples come at least a second apart and the rates below are per sample rather
                // than per exact second.
                if (OneSecondAccumulator >= 1f)
                {
                    // Reset
                    OneSecondAccumulator = 0f;

                    // Server side only
                    if (player.World.Side == EnumAppSide.Server)
                    {
                        // Water Susceptibility
                        if (player.Swimming)
                        {
                            // At 0.5 per sample while swimming, 20 samples discover Water and 200
                            // reach the cap.
                            AddUnderstandingProgress(player, EMagicalUnderstanding.Water, 0.5f);
                        }

                        // Wind Susceptibility
                        int relativeY = player.Pos.AsBlockPos.Y - player.World.SeaLevel;
                        // Height is measured in whole blocks relative to the world's sea level; at
                        // 100 or more blocks above it, each sample adds 0.25, so 40 samples
                        // discover Wind and 400 unlock it.
                        if (relativeY >= 100)
                        {
                            AddUnderstandingProgress(player, EMagicalUnderstanding.Wind, 0.25f);
                        }

                        // Motion Understanding
                        var currentMotionPos = player.Pos.XYZ;
                        // The first sample only records a position; the Motion and Direction
                        // fields are plain fields on this behavior instance and are not written to
                        // attributes.
                        if (LastMotionPosition == null)
                        {
                            LastMotionPosition = currentMotionPos.Clone();
                        }
                        else
                        {
                            double moveDist = currentMotionPos.DistanceTo(LastMotionPosition);
                            // anti-teleport safeguard
                            if (moveDist > 0 && moveDist <= 10)
                            {
                                // One hundredth per block moved: covering 5 blocks in a sample
                                // adds 0.05, so reaching 100 takes 10,000 blocks of movement in
                                // qualifying samples.
                                float amount = (float)moveDist * 0.01f;
                                AddUnderstandingProgress(player, EMagicalUnderstanding.Motion, amount);
                            }
                            // The baseline moves on every sample, including ones rejected as
                            // longer than 10 blocks, so a large jump is skipped once and tracking
                            // resumes from the new spot.
                            LastMotionPosition = currentMotionPos.Clone();
                        }

                        // Direction Understanding
                        if (LastDirectionPosition == null)
                        {
                            LastDirectionPosition = currentMotionPos.Clone();
                        }
                        else
                        {
                            // Only horizontal movement counts for direction; Y is ignored.
                            double dx = currentMotionPos.X - LastDirectionPosition.X;
                            double dz = currentMotionPos.Z - LastDirectionPosition.Z;
                            // distSq holds the horizontal distance after the square root, in
                            // blocks, and is used both for the range check and as the distance
                            // credited below.
                            double distSq = Math.Sqrt(dx * dx + dz * dz);

                            // before dividing we sanity check that there is some distance
                            // and also that the player did not teleport (makes vectors voodoo)
                            if (distSq >= 0.5 && distSq <= 10)
                            {
                                Vec2d currentVector = new Vec2d(dx, dz);
                                // Normalizing makes the dot product below equal the cosine of the
                                // turn angle; the 0.5 lower bound keeps the vector length away
                                // from zero before the division.
                                currentVector.Normalize();

                                // The first qualifying sample after startup has no heading to
                                // compare with, so it only sets the heading and credits no
                                // distance.
                                if (LastDirectionVector != null)
                                {
                                    // dot product to find change in angle
                                    double dot = currentVector.X * LastDirectionVector.X + currentVector.Y * LastDirectionVector.Y;

                                    // lenient, but don't let player go backwards
                                    // we also don't care about rotation back and forth by only giving credit while a vector remains "continuous" in a single relatively straight direction
                                    // ~30 degree tolerance (cos 30 = 0.866)
                                    if (dot >= 0.866)
                                    {
                                        // Example: moving 3 blocks per sample on a steady heading
                                        // credits 3 each time, so five such samples after the
                                        // first reach 15.
                                        DirectionDistance += distSq;
                                    }
                                    else
                                    {
                                        // if they backtrack, nix full distance done and any progress and start over
                                        DirectionDistance = 0;
                                    }
                                }
                                // The heading is replaced every qualifying sample, so the 30
                                // degree test compares consecutive samples only; a slow curve
                                // turning under 30 degrees per sample keeps accumulating.
                                LastDirectionVector = currentVector;

                                // gives progress after X distance as a flat amount, not depending on how close to a straight line they traveled
                                if (DirectionDistance >= 15)
                                {
                                    // A flat 1 per 15 blocks of straight travel means 150 blocks
                                    // to discover Direction and 1,500 to reach 100; any surplus
                                    // past 15 is dropped by the reset.
                                    AddUnderstandingProgress(player, EMagicalUnderstanding.Direction, 1f);
                                    DirectionDistance = 0f;
                                }
                            }

                            // for next time around!
                            LastDirectionPosition = currentMotionPos.Clone();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the root tree in WatchedAttributes, which Vintage Story syncs to clients; with
        /// createIfMissingIn false a missing tree yields null, so read-only queries never add empty
        /// entries.
        /// </summary>
        private ITreeAttribute GetUnderstandingsTree(EntityPlayer playerIn, bool createIfMissingIn = true)
        {
            if (playerIn == null)
            {
                return null;
            }

            ITreeAttribute tree = playerIn.WatchedAttributes.GetTreeAttribute(UNDERSTANDINGS_TREE);
            if (tree == null && createIfMissingIn)
            {
                tree = playerIn.WatchedAttributes.GetOrAddTreeAttribute(UNDERSTANDINGS_TREE);
                // Marks the path so the newly added tree is sent on the next sync.
                playerIn.WatchedAttributes.MarkPathDirty(UNDERSTANDINGS_TREE);
            }
            return tree;
        }

        /// <summary>
        /// Each understanding gets a child keyed by its lowercased enum name, holding progress,
        /// unlocked, discovered and an observations subtree.
        /// </summary>
        private ITreeAttribute GetUnderstandingTree(EntityPlayer playerIn, EMagicalUnderstanding understandingIn, bool createIfMissingIn = true)
        {
            if (playerIn == null)
            {
                return null;
            }

            // Example: "magicalunderstandings-tree_rm/fire"
            string understandingString = understandingIn.ToString().ToLowerInvariant();
            ITreeAttribute tree = GetUnderstandingsTree(playerIn, createIfMissingIn);
            if (tree == null)
            {
                return null;
            }

            // If creation is off and either the root or this child is missing, null comes back and
            // callers treat that as no progress.
            ITreeAttribute parentTree = tree.GetTreeAttribute(understandingString);
            if (parentTree == null && createIfMissingIn)
            {
                parentTree = tree.GetOrAddTreeAttribute(understandingString);
                playerIn.WatchedAttributes.MarkPathDirty(UNDERSTANDINGS_TREE);
            }
            return parentTree;
        }

        /// <summary>
        /// Reads the unlocked flag with GetBool's default of false, so an understanding never
        /// touched reads as not held; on the client this reflects whatever the server last synced.
        /// </summary>
        public bool HasUnderstanding(EntityPlayer playerIn, EMagicalUnderstanding understandingIn)
        {
            if (playerIn == null)
            {
                return false;
            }

            ITreeAttribute understandingTree = GetUnderstandingTree(playerIn, understandingIn, createIfMissingIn: false);
            if (understandingTree == null)
            {
                return false;
            }

            return understandingTree.GetBool(KEY_UNLOCKED);
        }

        public float GetUnderstandingProgress(EntityPlayer playerIn, EMagicalUnderstanding understandingIn)
        {
            if (playerIn == null)
            {
                return 0f;
            }
            ITreeAttribute understandingTree = GetUnderstandingTree(playerIn, understandingIn, createIfMissingIn: false);
            if (understandingTree == null)
            {
                return 0f;
            }

            // A missing progress key reads as 0.
            return understandingTree.GetFloat(KEY_PROGRESS);
        }

        /// <summary>
        /// An observation is a one-time named event recorded under the understanding; blank ids are
        /// never stored, so they always read as false.
        /// </summary>
        public bool HasUnderstandingObservation(EntityPlayer playerIn, EMagicalUnderstanding understandingIn, string observationIdIn)
        {
            if (playerIn == null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(observationIdIn))
            {
                return false;
            }

            ITreeAttribute understandingTree = GetUnderstandingTree(playerIn, understandingIn, createIfMissingIn: false);
            if (understandingTree == null)
            {
                return false;
            }

            ITreeAttribute observationsTree = understandingTree.GetTreeAttribute(KEY_OBSERVATIONS);
            if (observationsTree == null)
            {
                return false;
            }

            return observationsTree.GetBool(observationIdIn);
        }

        /// <summary>
        /// Main entry for gains; it does nothing on the client, for zero or negative amounts, or
        /// once the understanding is unlocked, so progress never changes after an unlock.
        /// </summary>
        public void AddUnderstandingProgress(EntityPlayer playerIn, EMagicalUnderstanding understandingIn, float amountIn)
        {
            // Server side only
            if (playerIn == null || playerIn.World == null || playerIn.World.Side == EnumAppSide.Client)
            {
                return;
            }

            if (amountIn <= 0)
            {
                return;
            }

            ITreeAttribute understandingTree = GetUnderstandingTree(playerIn, understandingIn, createIfMissingIn: true);
            if (understandingTree == null)
            {
                return;
            }

            if (understandingTree.GetBool(KEY_UNLOCKED))
            {
                return;
            }

            float currentProgress = understandingTree.GetFloat(KEY_PROGRESS);
            currentProgress += amountIn;

            // Cap at MAX
            if (currentProgress >= UNDERSTANDING_UNLOCK_THRESHOLD)
            {
                // Example: 95 plus 15 gives 110, stored as 100. Progress can rest at 100 without
                // unlocking while prerequisites are missing.
                currentProgress = UNDERSTANDING_UNLOCK_THRESHOLD;
            }

            understandingTree.SetFloat(KEY_PROGRESS, currentProgress);
            // Discovery is checked after the new value is written because
            // CheckUnderstandingDiscovery reads progress back from the tree.
            CheckUnderstandingDiscovery(playerIn, understandingIn, understandingTree);

            // Check if should be unlocked now!
            if (currentProgress >= UNDERSTANDING_UNLOCK_THRESHOLD && MeetsUnderstandingPrerequisites(playerIn, understandingIn))
            {
                // When prerequisites are not yet held, the capped progress waits; it unlocks later
                // when CheckPendingUnderstandings runs after some other unlock.
                UnlockUnderstanding(playerIn, understandingIn, understandingTree);
            }

            // Marked dirty again so the progress change syncs even when neither discovery nor
            // unlock happened.
            playerIn.WatchedAttributes.MarkPathDirty(UNDERSTANDINGS_TREE);
        }

        /// <summary>
        /// Same flow as AddUnderstandingProgress, except each observation id can award progress
        /// only once per understanding; a repeated id returns before any progress is added.
        /// </summary>
        public void AddUnderstandingObservation(EntityPlayer playerIn, EMagicalUnderstanding understandingIn, string observationIdIn, float amountIn)
        {
            // Server side only
            if (playerIn == null || playerIn.World == null || playerIn.World.Side == EnumAppSide.Client)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(observationIdIn) || amountIn <= 0)
            {
                return;
            }

            ITreeAttribute understandingTree = GetUnderstandingTree(playerIn, understandingIn, createIfMissingIn: true);
            if (understandingTree == null)
            {
                return;
            }

            if (understandingTree.GetBool(KEY_UNLOCKED))
            {
                return;
            }

            // Creates the observations subtree on first use.
            ITreeAttribute observationsTree = understandingTree.GetOrAddTreeAttribute(KEY_OBSERVATIONS);
            if (observationsTree.GetBool(observationIdIn))
            {
                return;
            }
            // The id is stored before progress is added, so it counts as used even when progress
            // is already at the cap of 100.
            observationsTree.SetBool(observationIdIn, true);

            float currentProgress = understandingTree.GetFloat(KEY_PROGRESS);
            currentProgress += amountIn;

            // Cap at MAX
            if (currentProgress >= UNDERSTANDING_UNLOCK_THRESHOLD)
            {
                currentProgress = UNDERSTANDING_UNLOCK_THRESHOLD;
            }

            understandingTree.SetFloat(KEY_PROGRESS, currentProgress);
            CheckUnderstandingDiscovery(playerIn, understandingIn, understandingTree);

            // Check if should be unlocked now!
            if (currentProgress >= UNDERSTANDING_UNLOCK_THRESHOLD && MeetsUnderstandingPrerequisites(playerIn, understandingIn))
            {
                UnlockUnderstanding(playerIn, understandingIn, understandingTree);
            }

            playerIn.WatchedAttributes.MarkPathDirty(UNDERSTANDINGS_TREE);
        }

        /// <summary>
        /// Applies the final state and side effects for one understanding; the unlocked flag guard
        /// makes a second call a no-op.
        /// </summary>
        private void UnlockUnderstanding(EntityPlayer playerIn, EMagicalUnderstanding understandingIn, ITreeAttribute understandingTreeIn)
        {
            if(playerIn == null || understandingTreeIn == null)
            {
                return;
            }

            // Run once
            if (understandingTreeIn.GetBool(KEY_UNLOCKED))
            {
                return;
            }
            // Progress is forced to the cap so an unlock reached by any path reads as 100.
            understandingTreeIn.SetFloat(KEY_PROGRESS, UNDERSTANDING_UNLOCK_THRESHOLD);
            // The flag is set before the announcement and the rescan, which keeps the recursive
            // CheckPendingUnderstandings call from unlocking this one again.
            understandingTreeIn.SetBool(KEY_UNLOCKED, true);

            // Save
            playerIn.WatchedAttributes.MarkPathDirty(UNDERSTANDINGS_TREE);

            // Chime
            playerIn.World.PlaySoundAt(new AssetLocation("dravolor:sounds/leveluptier.ogg"), playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, EnumSoundType.Entity, 1f, 6f, 0.25f);

            // announcement
            RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-unlockunderstanding", [understandingIn.ToString()]);

            // check if any more can unlock off the back of this one
            CheckPendingUnderstandings(playerIn);
        }

        /// <summary>
        /// Looks up the shared prerequisite table; an understanding with no entry, or with an empty
        /// list, passes, and every listed prerequisite must already be unlocked.
        /// </summary>
        private bool MeetsUnderstandingPrerequisites(EntityPlayer playerIn, EMagicalUnderstanding understandingIn)
        {
            if (!DravoLor.UnderstandingPrerequisites.TryGetValue(understandingIn, out var prereqs))
            {
                return true;
            }

            foreach (EMagicalUnderstanding prereq in prereqs)
            {
                if (!HasUnderstanding(playerIn, prereq))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Scans every enum value and unlocks any that sits at 100 with its prerequisites now held;
        /// because UnlockUnderstanding calls this again, unlocking A can unlock B, which in turn
        /// can unlock C.
        /// </summary>
        private void CheckPendingUnderstandings(EntityPlayer playerIn)
        {
            // loop across remaining possible understandings to try and unlock
            foreach (EMagicalUnderstanding understanding in Enum.GetValues(typeof(EMagicalUnderstanding)))
            {
                // already understood
                if (HasUnderstanding(playerIn, understanding))
                {
                    continue;
                }

                // if understanding not finished
                float currentProgress = GetUnderstandingProgress(playerIn, understanding);
                // Entries below the cap are skipped, including ones with no tree, which read as 0.
                if (currentProgress < UNDERSTANDING_UNLOCK_THRESHOLD)
                {
                    continue;
                }

                // check for understanding reqs
                if (!MeetsUnderstandingPrerequisites(playerIn, understanding))
                {
                    continue;
                }

                // good to unlock...
                ITreeAttribute understandingTree = GetUnderstandingTree(playerIn, understanding, false);
                // shouldn't ever be null by this point
                if (understandingTree == null)
                {
                    continue;
                }
                UnlockUnderstanding(playerIn, understanding, understandingTree);
            }
        }

        /// <summary>
        /// Marks an understanding discovered the first time its stored progress reaches 10 and
        /// sends one announcement; later calls return at the discovered check.
        /// </summary>
        private void CheckUnderstandingDiscovery(EntityPlayer playerIn, EMagicalUnderstanding understandingIn, ITreeAttribute understandingTreeIn)
        {
            if (playerIn == null || understandingTreeIn == null)
            {
                return;
            }

            // Already discovered
            if (understandingTreeIn.GetBool(KEY_DISCOVERED))
            {
                return;
            }
            // Check progress
            float progress = understandingTreeIn.GetFloat(KEY_PROGRESS);
            // Gather more please
            if (progress < UNDERSTANDING_DISCOVERY_THRESHOLD)
            {
                // Example: 8 plus 5 gives 13, which passes here; 8 plus 1 gives 9 and waits.
                return;
            }

            // First discovery!
            understandingTreeIn.SetBool(KEY_DISCOVERED, true);
            playerIn.WatchedAttributes.MarkPathDirty(UNDERSTANDINGS_TREE);

            // Run once
            RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-discoverunderstanding", [understandingIn.ToString()]);
        }

        /// <summary>
        /// Grants every understanding except Clear by writing progress 100 and the unlocked flag
        /// directly, without the discovered flag, sounds, announcements or prerequisite checks.
        /// </summary>
        public void AddAllUnderstandings(EntityPlayer playerIn)
        {
            if (playerIn == null || playerIn.World == null || playerIn.World.Side == EnumAppSide.Client)
            {
                return;
            }

            foreach (EMagicalUnderstanding understanding in Enum.GetValues(typeof(EMagicalUnderstanding)))
            {
                if (understanding == EMagicalUnderstanding.Clear)
                {
                    continue;
                }

                ITreeAttribute understandingTree = GetUnderstandingTree(playerIn, understanding, createIfMissingIn: true);
                if (understandingTree == null)
                {
                    continue;
                }

                understandingTree.SetFloat(KEY_PROGRESS, UNDERSTANDING_UNLOCK_THRESHOLD);
                understandingTree.SetBool(KEY_UNLOCKED, true);
            }
            // One dirty mark after the loop covers all children, since they share the root path.
            playerIn.WatchedAttributes.MarkPathDirty(UNDERSTANDINGS_TREE);
        }

        /// <summary>
        /// Deletes the whole root tree, clearing progress, flags and observations at once; the next
        /// gain recreates it empty through GetUnderstandingsTree. The in-memory Motion and
        /// Direction fields are not reset.
        /// </summary>
        public void RemoveAllUnderstandings(EntityPlayer playerIn)
        {
            if (playerIn == null || playerIn.World == null || playerIn.World.Side == EnumAppSide.Client)
            {
                return;
            }

            // Simple but effective?
            playerIn.WatchedAttributes.RemoveAttribute(UNDERSTANDINGS_TREE);
            // Marking the removed path dirty lets the removal reach clients.
            playerIn.WatchedAttributes.MarkPathDirty(UNDERSTANDINGS_TREE);
        }
    }
}
