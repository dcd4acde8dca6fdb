/*
 * Draws one animated watcher model in the world with the sounds for its encounter type, and plays
 * ambient anomaly sounds around the player when no watcher is shown. Each Start method clears the
 * previous encounter through StopWatcher, stores the position, sets the encounter type and builds
 * the animated mesh. After that, OnRenderFrame turns the model and runs that type's sound routine
 * every frame while it is visible. StopWatcher clears all encounter state and can send the server
 * a dismissal packet carrying the encounter type. Anomalies run only while no watcher is visible
 * and the player's watched attention value is at least 30, checked at random 20–45 second
 * intervals.
 */
using System;
using System.Collections.Generic;
using dravolor.src.system;
using dravolor.src.system.enums.watchers;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer;

public partial class RustWatcherRendererRM : IRenderer
{
    /// <summary>
    /// Key passed to both the texture source and the animator when the watcher mesh is built.
    /// </summary>
    public static string NAME { get; } = "RustWatcherRendererRM";
    private readonly ICoreClientAPI capi;

    /// <summary>
    /// Fixed sort value the engine uses to order this renderer against others in the same stage.
    /// </summary>
    public double RenderOrder
    {
        get { return 0.82; }
    }

    public int RenderRange
    {
        get { return 128; }
    }

    /// <summary>
    /// Block position of the shown watcher. It is null whenever no encounter is active.
    /// LoadWatcherMesh needs it set, so every Start method assigns it first.
    /// </summary>
    private BlockPos watcherPos;
    private AnimationUtil watcherAnimationUtil;
    /// <summary>
    /// Rotation passed to the animator when the mesh is built. LoadWatcherMesh zeroes it, and
    /// UpdateWatcherFacing rewrites its Y every visible frame.
    /// </summary>
    private Vec3f watcherRotation = new Vec3f();
    private bool watcherVisible = false;

    private ERustWatcherEncounterType watcherEncounterType = ERustWatcherEncounterType.None;
    /// <summary>
    /// Shared sound timer for the active encounter: seconds accumulated, sounds played and delay
    /// until the next one. StopWatcher resets all three.
    /// </summary>
    private float watcherSoundAccum = 0;
    private int watcherSoundStep = 0;
    private float watcherNextSoundTime = 0;

    /// <summary>
    /// Runs from 0 to 1 while a peripheral watcher turns toward the player.
    /// </summary>
    private float peripheralWatcherTurnProgress = 0;
    private bool peripheralWatcherShouldTurn = false;
    private bool peripheralWatcherTurning = false;

    private bool approachingWatcherObserved = false;
    private float approachingWatcherUnobservedAccum = 0;
    private int approachingWatcherStep = 0;
    private bool approachingWatcherWalking = false;
    private int approachingWatcherWalkSteps = 0;

    private bool closeWatcherObserved = false;
    private float closeWatcherObservedAccum = 0;

    /// <summary>
    /// None means idle, and only then does the anomaly cooldown count up.
    /// </summary>
    private ERustAnomalyType rustAnomalyType = ERustAnomalyType.None;

    /// <summary>
    /// Cooldown bounds and mimic duration, in seconds.
    /// </summary>
    private const float RUST_ANOMALY_MIN_COOLDOWN = 20;
    private const float RUST_ANOMALY_MAX_COOLDOWN = 45;
    private const float RUST_ANOMALY_FOOTSTEP_DURATION = 8;

    private float rustAnomalyFootstepAccum = 0;
    private float rustAnomalyStopAccum = 0;
    private bool rustAnomalyFinalStepPlayed = false;

    private float rustAnomalyCooldownAccum = 0;
    /// <summary>
    /// The constructor overwrites this starting value with a random 20–45 second delay.
    /// </summary>
    private float rustAnomalyNextCheckTime = 15;
    private float rustAnomalyActiveAccum = 0;
    private Vec3d rustAnomalyLastPlayerPos;
    /// <summary>
    /// Direction in radians of the anomaly footsteps, fixed for the whole anomaly.
    /// </summary>
    private double rustAnomalyFootstepAngle = 0;

    private bool rustAnomalyOneTimeApproach = false;
    private int rustAnomalyOneTimeStep = 0;
    private float rustAnomalyOneTimeStepAccum = 0;
    /// <summary>
    /// Number of steps for the approaching one-time step variant, 1 to 4.
    /// </summary>
    private int rustAnomalyOneTimeStepCount = 1;

    private float aggressiveRustAnomalyTestAccum = 0;

    private bool RustAnomalyTestMode = false;

    public RustWatcherRendererRM(ICoreClientAPI capiIn)
    {
        capi = capiIn;

        // Schedules the first anomaly check, replacing the field's starting value.
        SetNextRustAnomalyCooldown();
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        EntityPlayer playerEntity = capi.World.Player?.Entity;

        if (playerEntity == null)
        {
            return;
        }

        // Frames before the player-ready event, or while paused, return early, so no timer or
        // sound step advances then.
        if (!capi.PlayerReadyFired)
        {
            return;
        }

        if (capi.IsGamePaused)
        {
            return;
        }

        if (watcherVisible)
        {
            UpdateWatcherFacing(playerEntity, deltaTime);
            RunWatcherSounds(playerEntity, deltaTime);
        }

        // Runs every frame; it cancels an active anomaly itself while a watcher is visible.
        RunRustAnomalies(playerEntity, deltaTime);
    }

    /// <summary>
    /// Frees the animator and hides the watcher without sending any packet to the server.
    /// </summary>
    public void Dispose()
    {
        if (watcherAnimationUtil != null)
        {
            watcherAnimationUtil.Dispose();
            watcherAnimationUtil = null;
        }

        watcherPos = null;

        watcherVisible = false;
    }

    public void StartDistantWatcher(BlockPos posIn)
    {
        if (posIn == null)
        {
            return;
        }

        // Clears any earlier encounter without notifying the server, so replacing one watcher with
        // another does not report a dismissal.
        StopWatcher(false);

        // Stores a copy, so later changes to the caller's BlockPos do not move the watcher.
        watcherPos = posIn.Copy();
        watcherVisible = true;
        watcherEncounterType = ERustWatcherEncounterType.DistantWatcher;

        LoadWatcherMesh();
    }

    public void StartPeripheralWatcher(BlockPos posIn)
    {
        if (posIn == null)
        {
            return;
        }

        StopWatcher(false);

        watcherPos = posIn.Copy();
        watcherVisible = true;
        watcherEncounterType = ERustWatcherEncounterType.PeripheralWatcher;
        // Lets UpdateWatcherFacing turn this watcher toward the player once the player looks near
        // it.
        peripheralWatcherShouldTurn = true;

        LoadWatcherMesh();
    }

    public void StartVanishingWatcher(BlockPos posIn)
    {
        if (posIn == null)
        {
            return;
        }

        StopWatcher(false);

        watcherPos = posIn.Copy();
        watcherVisible = true;
        watcherEncounterType = ERustWatcherEncounterType.VanishingWatcher;

        LoadWatcherMesh();
    }

    public void StartApproachingWatcher(BlockPos posIn, int stepIn)
    {
        if (posIn == null)
        {
            return;
        }

        // A repeated call during an approaching encounter keeps the walk and sound state. It only
        // rebuilds the mesh at the new position. Any other state first gets a full reset.
        bool alreadyGoingStepByStep = watcherVisible && watcherEncounterType == ERustWatcherEncounterType.ApproachingWatcher;

        if (!alreadyGoingStepByStep)
        {
            StopWatcher();
        }
        else if (watcherAnimationUtil != null)
        {
            watcherAnimationUtil.Dispose();
            watcherAnimationUtil = null;
        }

        watcherPos = posIn.Copy();
        watcherVisible = true;
        watcherEncounterType = ERustWatcherEncounterType.ApproachingWatcher;
        approachingWatcherStep = stepIn;

        LoadWatcherMesh();
    }

    public void StartCloseWatcher(BlockPos posIn)
    {
        if (posIn == null)
        {
            return;
        }

        StopWatcher(false);

        watcherPos = posIn.Copy();
        watcherVisible = true;
        watcherEncounterType = ERustWatcherEncounterType.CloseWatcher;

        LoadWatcherMesh();
    }

    public void StopWatcher(bool notifyServerIn = false)
    {
        // Sent only when asked and an encounter is active. It is sent before the type is reset
        // below, because the packet carries that type.
        if (notifyServerIn && watcherEncounterType != ERustWatcherEncounterType.None)
        {
            NetworkHandlerRM.clientChannel.SendPacket(new PCRustWatcherDismissed()
            {
                inputEncounterType = watcherEncounterType
            });
        }

        if (watcherAnimationUtil != null)
        {
            watcherAnimationUtil.Dispose();
            watcherAnimationUtil = null;
        }

        watcherVisible = false;
        watcherEncounterType = ERustWatcherEncounterType.None;
        watcherSoundAccum = 0;
        watcherSoundStep = 0;
        watcherNextSoundTime = 0;
        peripheralWatcherTurnProgress = 0;
        peripheralWatcherShouldTurn = false;
        peripheralWatcherTurning = false;
        approachingWatcherObserved = false;
        approachingWatcherUnobservedAccum = 0;
        approachingWatcherStep = 0;
        approachingWatcherWalking = false;
        approachingWatcherWalkSteps = 0;
        closeWatcherObserved = false;
        closeWatcherObservedAccum = 0;
        watcherPos = null;
    }

    /// <summary>
    /// Sets the model's yaw from the bearing of the player relative to the watcher block's center,
    /// plus a per-type offset.
    /// </summary>
    private void UpdateWatcherFacing(EntityPlayer playerIn, float deltaTime)
    {
        if (playerIn == null || watcherPos == null)
        {
            return;
        }

        double dx = playerIn.Pos.X - (watcherPos.X + 0.5);
        double dz = playerIn.Pos.Z - (watcherPos.Z + 0.5);

        // For example, a player straight along +Z from the watcher gives dx = 0 and dz > 0, so
        // Atan2 yields 0 and the yaw becomes 90 plus the offset.
        float outwardAngle = (float)Math.Atan2(dx, dz) * GameMath.RAD2DEG;
        float turnOffset = 0;

        // A distant watcher keeps a fixed 180 offset, and so does a peripheral one until turning
        // is enabled.
        if (watcherEncounterType == ERustWatcherEncounterType.DistantWatcher)
        {
            turnOffset = 180;
        }
        else if (watcherEncounterType == ERustWatcherEncounterType.PeripheralWatcher)
        {
            if (!peripheralWatcherShouldTurn)
            {
                turnOffset = 180;
            }
            else
            {
                float lookAngle = GetPlayerLookAngleToWatcher(playerIn);

                // Turning starts once the player looks within 40 degrees of the watcher. After
                // that it continues even if the player looks away.
                if (!peripheralWatcherTurning && lookAngle <= 40)
                {
                    peripheralWatcherTurning = true;
                }

                if (peripheralWatcherTurning)
                {
                    // At 1.5 per second the turn completes in about 0.67 seconds and is clamped at
                    // 1.
                    peripheralWatcherTurnProgress = Math.Min(1, peripheralWatcherTurnProgress + deltaTime * 1.5f);
                }

                // The offset moves from 180 down to 15. At progress 0.5 it is 97.5.
                turnOffset = 180 - (peripheralWatcherTurnProgress * 165);
            }
        }

        // Vanishing, approaching and close watchers have no branch above, so their offset stays 0.
        watcherRotation.Y = outwardAngle + 90 + turnOffset;
    }

    /// <summary>
    /// Returns the angle in degrees between the player's view vector and the line from the eyes to
    /// a point one block above the watcher block's center. With no player or position it returns
    /// 180, which counts as looking away.
    /// </summary>
    private float GetPlayerLookAngleToWatcher(EntityPlayer playerIn)
    {
        if (playerIn == null || watcherPos == null)
        {
            return 180;
        }

        Vec3d playerPos = playerIn.Pos.XYZ.AddCopy(0, playerIn.LocalEyePos.Y, 0);
        Vec3d watcherPosVec = watcherPos.ToVec3d().Add(0.5, 1, 0.5);

        Vec3d toWatcher = watcherPosVec.SubCopy(playerPos).Normalize();
        Vec3f playerLook = playerIn.Pos.GetViewVector();

        // The clamp keeps Acos within its domain when rounding pushes the dot product slightly
        // past ±1, which would otherwise give NaN.
        double dot = GameMath.Clamp(playerLook.Dot(toWatcher), -1, 1);

        float angle = (float)(Math.Acos(dot) * GameMath.RAD2DEG);

        return angle;
    }

    private bool IsPlayerLookingAtWatcher(EntityPlayer playerIn, float maximumAngleIn)
    {
        return GetPlayerLookAngleToWatcher(playerIn) <= maximumAngleIn;
    }

    /// <summary>
    /// Loads the watcher shape asset and builds its animator. If the shape or its textures are
    /// missing, it returns and leaves the animator null. The Start method has already set
    /// watcherVisible, so the sound routines still run.
    /// </summary>
    private void LoadWatcherMesh()
    {
        AssetLocation shapeLoc = new AssetLocation("dravolor", "shapes/entities/creatures/watchers/rustwatcher.json");
        Shape shape = capi.Assets.TryGet(shapeLoc)?.ToObject<Shape>();

        if (shape == null)
        {
            return;
        }

        if (shape.Textures == null || shape.Textures.Count == 0)
        {
            return;
        }

        // Copies the shape's texture codes into a new dictionary for the texture source.
        Dictionary<string, AssetLocation> textures = new Dictionary<string, AssetLocation>();

        foreach (var keypair in shape.Textures)
        {
            textures[keypair.Key] = keypair.Value;
        }

        ITexPositionSource textureSource = new ContainedTextureSource(capi, capi.EntityTextureAtlas, textures, NAME);

        // Places the model origin at the block's minimum corner, in the watcher's dimension.
        Vec3d playerPos = new Vec3d(watcherPos.X - 0, watcherPos.Y, watcherPos.Z - 0);

        // Zeroes the rotation so a rebuilt mesh starts unrotated until the next facing update.
        watcherRotation.Set(0, 0, 0);
        watcherAnimationUtil = new AnimationUtil(capi, playerPos, watcherPos.dimension);

        watcherAnimationUtil.InitializeShapeAndAnimator(NAME, shape, textureSource, watcherRotation, out MeshData meshData);

        StartIdleAnimation();
    }

    /// <summary>
    /// Starts the looping idle animation and switches the animator's renderer on, so the model is
    /// drawn.
    /// </summary>
    private void StartIdleAnimation()
    {
        if (watcherAnimationUtil == null)
        {
            return;
        }

        AnimationMetaData animationMetaData = new AnimationMetaData()
        {
            Code = "idle",
            Animation = "idle",
            AnimationSpeed = 1,
            Weight = 1,
            BlendMode = EnumAnimationBlendMode.Average
        };

        // Prepares the metadata before it is handed to the animator.
        animationMetaData.Init();

        bool success = watcherAnimationUtil.StartAnimation(animationMetaData);

        if (watcherAnimationUtil.renderer != null)
        {
            watcherAnimationUtil.renderer.ShouldRender = true;
        }
    }

    /// <summary>
    /// Dispatches to the sound routine for the current type. None falls through with no sound.
    /// </summary>
    private void RunWatcherSounds(EntityPlayer playerIn, float deltaTime)
    {
        if (playerIn == null || watcherPos == null)
        {
            return;
        }

        switch (watcherEncounterType)
        {
            case ERustWatcherEncounterType.DistantWatcher:
                RunDistantWatcherSounds(playerIn, deltaTime);
                break;

            case ERustWatcherEncounterType.PeripheralWatcher:
                RunPeripheralWatcherSounds(playerIn, deltaTime);
                break;

            case ERustWatcherEncounterType.VanishingWatcher:
                RunVanishingWatcherSounds(playerIn, deltaTime);
                break;

            case ERustWatcherEncounterType.ApproachingWatcher:
                RunApproachingWatcherSounds(playerIn, deltaTime);
                break;

            case ERustWatcherEncounterType.CloseWatcher:
                RunCloseWatcherSounds(playerIn, deltaTime);
                break;
        }
    }

    /// <summary>
    /// Runs once per encounter: the first call bumps watcherSoundStep, so later frames return at
    /// the top. About a third of the time it plays a quiet teleport sound one block behind the
    /// player.
    /// </summary>
    private void RunDistantWatcherSounds(EntityPlayer playerIn, float deltaTime)
    {
        if (watcherSoundStep > 0)
        {
            return;
        }

        watcherSoundStep++;

        // NextDouble above 0.33 skips the sound, so it plays about 33% of the time.
        if (capi.World.Rand.NextDouble() > 0.33)
        {
            return;
        }

        Vec3d soundPos = GetApproachingWatcherPosition(playerIn);

        PlayWatcherSound("dravolor:sounds/effects/teleport1.ogg", soundPos, true, 16, 0.25f);
    }

    /// <summary>
    /// Same one-roll pattern as the distant watcher, with a 40% chance and double the volume.
    /// </summary>
    private void RunPeripheralWatcherSounds(EntityPlayer playerIn, float deltaTime)
    {
        if (watcherSoundStep > 0)
        {
            return;
        }

        watcherSoundStep++;

        if (capi.World.Rand.NextDouble() > 0.4)
        {
            return;
        }

        Vec3d soundPos = GetApproachingWatcherPosition(playerIn);

        PlayWatcherSound("dravolor:sounds/effects/teleport1.ogg", soundPos, true, 16, 0.5f);
    }

    private void RunVanishingWatcherSounds(EntityPlayer playerIn, float deltaTime)
    {
    }

    /// <summary>
    /// Plays footsteps one block behind the player while the approaching walk is active. It ends
    /// the walk early if the player looks back.
    /// </summary>
    private void RunApproachingWatcherSounds(EntityPlayer playerIn, float deltaTime)
    {
        if (!approachingWatcherWalking)
        {
            return;
        }

        // The look check only applies after the first step. Within 35 degrees of the watcher, the
        // walk ends with no further step.
        bool playerLookingAtWatcher = watcherSoundStep > 0 && IsPlayerLookingAtWatcher(playerIn, 35);
        if (playerLookingAtWatcher)
        {
            FinishApproachingWatcherWalking();
            return;
        }

        watcherSoundAccum += deltaTime;

        if (watcherSoundAccum < watcherNextSoundTime)
        {
            return;
        }

        watcherSoundAccum = 0;

        Vec3d soundPos = GetApproachingWatcherPosition(playerIn);
        // Volume rises linearly over the walk. With 5 walk steps, step 0 plays at 2.5 and step 4
        // at 10. With one step, the divisor Max(1, 0) = 1 avoids dividing by zero.
        float walkProgress = (float)watcherSoundStep / Math.Max(1, approachingWatcherWalkSteps - 1);
        float volume = 2.5f + (walkProgress * 7.5f);

        PlayWatcherFootstep(soundPos, volume, playerIn.Pos.Dimension);

        // Only the first step of a walk sends the advance packet.
        if (watcherSoundStep == 0)
        {
            // Sync to remaining steps
            NetworkHandlerRM.clientChannel.SendPacket(new PCRustWatcherApproachingWatcherAdvance());
        }

        watcherSoundStep++;

        // The walk ends after approachingWatcherWalkSteps footsteps.
        if (watcherSoundStep >= approachingWatcherWalkSteps)
        {
            FinishApproachingWatcherWalking();
            return;
        }

        // The next step comes 0.22 to 0.40 seconds later.
        watcherNextSoundTime = 0.22f + (float)capi.World.Rand.NextDouble() * 0.18f;
    }

    /// <summary>
    /// Plays five footsteps behind the player that get louder and closer together. After
    /// StopWatcher the next-sound time is 0, so the first step waits 0.1 seconds.
    /// </summary>
    private void RunCloseWatcherSounds(EntityPlayer playerIn, float deltaTime)
    {
        if (watcherSoundStep >= 5)
        {
            return;
        }

        watcherSoundAccum += deltaTime;

        if (watcherNextSoundTime <= 0)
        {
            watcherNextSoundTime = 0.1f;
        }

        if (watcherSoundAccum < watcherNextSoundTime)
        {
            return;
        }

        watcherSoundAccum = 0;

        double[] distanceBehindSteps = new double[] { 1, 1, 1, 1, 1 };
        float[] nextDelaySteps = new float[] { 0.42f, 0.38f, 0.34f, 0.30f, 0.26f };

        Vec3d soundPos = GetApproachingWatcherPosition(playerIn);

        // Gives volumes 1, 2.25, 3.5, 4.75 and 6 for steps 0 to 4.
        float closeWatcherVolume = 1 + (watcherSoundStep * 1.25f);
        PlayWatcherFootstep(soundPos, closeWatcherVolume, playerIn.Pos.Dimension);

        // The early return at 5 keeps this index at 0 to 4, inside the five delays, which shrink
        // from 0.42 to 0.26 seconds.
        watcherNextSoundTime = nextDelaySteps[watcherSoundStep];
        watcherSoundStep++;
    }

    private void PlayWatcherSound(string soundIn, Vec3d positionIn, bool randompitch, float rangeIn, float volumeIn)
    {
        if (positionIn == null)
        {
            return;
        }

        capi.World.PlaySoundAt(
            new AssetLocation(soundIn),
            positionIn.X,
            positionIn.Y,
            positionIn.Z,
            null,
            randompitch,
            rangeIn,
            volumeIn
        );
    }

    /// <summary>
    /// Returns a point behind the player at foot height, along the horizontal part of the 3D view
    /// vector. Looking along +X gives (X − 1, Y, Z). Looking straight down shrinks X and Z toward
    /// zero, so the sound lands almost on the player.
    /// </summary>
    private Vec3d GetApproachingWatcherPosition(EntityPlayer playerIn, double distancebehindIn = 1)
    {
        Vec3f viewVector = playerIn.Pos.GetViewVector();

        double distanceBehind = distancebehindIn;

        return new Vec3d(
            playerIn.Pos.X - (viewVector.X * distanceBehind),
            playerIn.Pos.Y,
            playerIn.Pos.Z - (viewVector.Z * distanceBehind)
        );
    }

    /// <summary>
    /// Ends the walk and resets the sound timer, but leaves the watcher visible at its position and
    /// keeps its encounter type.
    /// </summary>
    private void FinishApproachingWatcherWalking()
    {
        approachingWatcherWalking = false;
        approachingWatcherObserved = false;
        watcherSoundAccum = 0;
        watcherSoundStep = 0;
        watcherNextSoundTime = 0;
    }

    private void RunRustAnomalies(EntityPlayer playerIn, float deltaTime)
    {
        // A visible watcher cancels any running anomaly. The cooldown does not advance while the
        // watcher is shown.
        if (watcherVisible)
        {
            if (rustAnomalyType != ERustAnomalyType.None)
            {
                StopRustAnomaly();
            }

            return;
        }

        if (rustAnomalyType != ERustAnomalyType.None)
        {
            switch (rustAnomalyType)
            {
                case ERustAnomalyType.OneTimeStep:
                    RunRustAnomalyOneTimeStep(playerIn, deltaTime);
                    break;

                case ERustAnomalyType.FootstepMimic:
                    RunRustAnomalyFootstepMimic(playerIn, deltaTime);
                    break;
            }

            return;
        }

        // The attention level comes from the player's watched attributes. Below 30 the cooldown
        // stops accumulating, so it resumes from where it was once attention rises.
        float attention = playerIn.WatchedAttributes.GetFloat("entitybehavior-rustwatcher-rustattention_rm");

        if (attention < 30)
        {
            return;
        }

        rustAnomalyCooldownAccum += deltaTime;

        if (rustAnomalyCooldownAccum < rustAnomalyNextCheckTime)
        {
            return;
        }

        rustAnomalyCooldownAccum = 0;

        // Each check has a 25% start chance. Of the anomalies that start, 30% are mimics and 70%
        // are one-time steps. Per check, that is 7.5% and 17.5%.
        bool startAnomaly = capi.World.Rand.NextDouble() <= 0.25;

        if (!startAnomaly)
        {
            SetNextRustAnomalyCooldown();
            return;
        }

        double anomalyChoice = capi.World.Rand.NextDouble();

        if (anomalyChoice <= 0.30)
        {
            StartRustAnomalyFootstepMimic();
        }
        else
        {
            StartRustAnomalyOneTimeStep();
        }
    }

    /// <summary>
    /// Gives a delay of 20 + r × 25 seconds. For example, r = 0.5 gives 32.5.
    /// </summary>
    private void SetNextRustAnomalyCooldown()
    {
        rustAnomalyNextCheckTime = RUST_ANOMALY_MIN_COOLDOWN + (float)capi.World.Rand.NextDouble() * (RUST_ANOMALY_MAX_COOLDOWN - RUST_ANOMALY_MIN_COOLDOWN);
    }

    private void StartRustAnomalyOneTimeStep()
    {
        rustAnomalyType = ERustAnomalyType.OneTimeStep;
        // One in four one-time anomalies becomes the approaching step sequence instead of a single
        // sound.
        rustAnomalyOneTimeApproach = capi.World.Rand.NextDouble() <= 0.25;
        rustAnomalyOneTimeStep = 0;
        rustAnomalyOneTimeStepAccum = 0;
        // Next(4) yields 0 to 3, so there are 1 to 4 steps.
        rustAnomalyOneTimeStepCount = 1 + capi.World.Rand.Next(4);
        rustAnomalyFootstepAngle = capi.World.Rand.NextDouble() * GameMath.TWOPI;

        RMReferences.Logger("-------- Started One Time Step: steps = " + rustAnomalyOneTimeStepCount);
    }

    private void StartRustAnomalyFootstepMimic()
    {
        rustAnomalyType = ERustAnomalyType.FootstepMimic;
        rustAnomalyActiveAccum = 0;
        rustAnomalyLastPlayerPos = null;
        rustAnomalyFootstepAccum = 0;
        rustAnomalyStopAccum = 0;
        rustAnomalyFinalStepPlayed = false;
        rustAnomalyFootstepAngle = capi.World.Rand.NextDouble() * GameMath.TWOPI;

        RMReferences.Logger("-------- Started Footstep Mimic");
    }

    /// <summary>
    /// Clears the anomaly state, restarts the cooldown from zero and schedules the next check. The
    /// one-time step fields are left alone because StartRustAnomalyOneTimeStep resets them.
    /// </summary>
    private void StopRustAnomaly()
    {
        ERustAnomalyType oldAnomalyType = rustAnomalyType;

        rustAnomalyType = ERustAnomalyType.None;
        rustAnomalyActiveAccum = 0;
        rustAnomalyLastPlayerPos = null;
        rustAnomalyFootstepAccum = 0;
        rustAnomalyStopAccum = 0;
        rustAnomalyFinalStepPlayed = false;
        rustAnomalyCooldownAccum = 0;
        SetNextRustAnomalyCooldown();

        RMReferences.Logger("-------- Stopped Rust Anomaly: " + oldAnomalyType + " | Next check in: " + rustAnomalyNextCheckTime + " seconds");
    }

    private void RunRustAnomalyOneTimeStep(EntityPlayer playerIn, float deltaTime)
    {
        if (rustAnomalyType != ERustAnomalyType.OneTimeStep)
        {
            return;
        }

        // The single-sound variant plays one sound in the same frame it runs, then stops.
        if (!rustAnomalyOneTimeApproach)
        {
            Vec3d soundPos = GetRandomRustAnomalyFootstepPosition(playerIn);

            string[] anomalySounds = new string[]
            {
                "game:sounds/thud.ogg",
                "game:sounds/tool/padlock.ogg",
                "game:sounds/block/creak/woodcreak_1.ogg",
                "game:sounds/block/creak/woodcreak_2.ogg",
                "game:sounds/block/creak/woodcreak_3.ogg",
                "game:sounds/block/creak/woodcreak_4.ogg"
            };
            // Next(Length + 1) yields 0 to 6. Zero plays a footstep, and any other value picks
            // anomalySounds[value − 1], so each of the seven outcomes is equally likely.
            int value = capi.World.Rand.Next(anomalySounds.Length + 1);

            if (value == 0)
            {
                PlayWatcherFootstep(soundPos, 0.75f, playerIn.Pos.Dimension);
            }
            else
            {
                PlayWatcherSound(anomalySounds[value - 1], soundPos, true, 16, 0.75f);
            }
            
            StopRustAnomaly();
        }
        else
        {
            // The approaching variant plays one step every 0.25 seconds at a fixed angle. Volumes
            // are 0.5, 1.0, 1.5 and 2.0 for steps 0 to 3.
            rustAnomalyOneTimeStepAccum += deltaTime;
        
            if (rustAnomalyOneTimeStepAccum < 0.25f)
            {
                return;
            }
        
            rustAnomalyOneTimeStepAccum = 0;
        
            Vec3d soundPos = GetRustAnomalyMimicFootstepPosition(playerIn);
            float volume = 0.5f + rustAnomalyOneTimeStep * 0.5f;
        
            PlayWatcherFootstep(soundPos, volume, playerIn.Pos.Dimension);
            rustAnomalyOneTimeStep++;
        
            if (rustAnomalyOneTimeStep >= rustAnomalyOneTimeStepCount)
            {
                StopRustAnomaly();
            }
        }
    }

    /// <summary>
    /// For 8 seconds, plays footsteps one block away at a fixed angle that match the player's own
    /// walking and stopping.
    /// </summary>
    private void RunRustAnomalyFootstepMimic(EntityPlayer playerIn, float deltaTime)
    {
        if (rustAnomalyType != ERustAnomalyType.FootstepMimic)
        {
            return;
        }

        rustAnomalyActiveAccum += deltaTime;

        if (rustAnomalyActiveAccum >= RUST_ANOMALY_FOOTSTEP_DURATION)
        {
            StopRustAnomaly();
            return;
        }

        Vec3d playerPos = playerIn.Pos.XYZ;

        // The first frame only records the position, because a movement delta needs two samples.
        if (rustAnomalyLastPlayerPos == null)
        {
            rustAnomalyLastPlayerPos = playerPos.Clone();
            return;
        }

        double dx = playerPos.X - rustAnomalyLastPlayerPos.X;
        double dz = playerPos.Z - rustAnomalyLastPlayerPos.Z;
        double moveDistance = Math.Sqrt((dx * dx) + (dz * dz));

        // Horizontal movement over 0.005 blocks in a frame counts as walking. Walking time adds up
        // to a footstep every 0.45 seconds, and the accumulator is not cleared by pauses.
        if (moveDistance > 0.005)
        {
            rustAnomalyStopAccum = 0;
            rustAnomalyFinalStepPlayed = false;
            rustAnomalyFootstepAccum += deltaTime;

            if (rustAnomalyFootstepAccum >= 0.45f)
            {
                rustAnomalyFootstepAccum = 0;

                Vec3d soundPos = GetRustAnomalyMimicFootstepPosition(playerIn);

                PlayWatcherFootstep(soundPos, 0.75f, playerIn.Pos.Dimension);
            }
        }
        else
        {
            rustAnomalyStopAccum += deltaTime;

            // After 0.35 seconds standing still, one slightly louder final step plays. Moving
            // again re-arms it.
            if (!rustAnomalyFinalStepPlayed && rustAnomalyStopAccum >= 0.35f)
            {
                rustAnomalyFinalStepPlayed = true;

                Vec3d soundPos = GetRustAnomalyMimicFootstepPosition(playerIn);

                PlayWatcherFootstep(soundPos, 0.9f, playerIn.Pos.Dimension);
            }
        }

        // Clone keeps a separate snapshot for the next frame's delta.
        rustAnomalyLastPlayerPos = playerPos.Clone();
    }

    /// <summary>
    /// Puts the footstep one block from the player in the anomaly's fixed direction. An angle of 0
    /// lands on +Z, and π/2 lands on +X.
    /// </summary>
    private Vec3d GetRustAnomalyMimicFootstepPosition(EntityPlayer playerIn)
    {
        double distanceAround = 1;

        return new Vec3d(
            playerIn.Pos.X + Math.Sin(rustAnomalyFootstepAngle) * distanceAround,
            playerIn.Pos.Y,
            playerIn.Pos.Z + Math.Cos(rustAnomalyFootstepAngle) * distanceAround
        );
    }

    /// <summary>
    /// Picks a new random direction on every call, at a distance of 0.9 to 1.1 blocks.
    /// </summary>
    private Vec3d GetRandomRustAnomalyFootstepPosition(EntityPlayer playerIn)
    {
        double randomAngle = capi.World.Rand.NextDouble() * GameMath.TWOPI;
        double distanceAround = 0.9 + (capi.World.Rand.NextDouble() * 0.2);

        return new Vec3d(
            playerIn.Pos.X + Math.Sin(randomAngle) * distanceAround,
            playerIn.Pos.Y,
            playerIn.Pos.Z + Math.Cos(randomAngle) * distanceAround
        );
    }
}
