/*
 * Runs the client side of lighting a fire by holding right mouse with flint and steel. On a press
 * it checks the selected block and the weather, then starts overlapping player animations. It also
 * schedules a break roll, sounds and sparks as game-event callbacks and starts a two-second
 * System.Timers timer. An early release tears all of this down through HandleMouseUp. If the timer
 * fires, OnHoldComplete moves to the main thread, sends a SetFirePacket for the block on the
 * "firestarter" channel and does the same cleanup. holdTimer, currentBlockSelection and the two
 * callback-id fields are state that every one of these paths reads and resets.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;

public class FlintAndSteelHandler
{
    private readonly ICoreClientAPI capi;
    private readonly FirestarterClient firestarterClient;
    private readonly FlintAndSteelConfig config;
    /// <summary>
    /// Non-null only while a hold is running. HandleMouseDown treats it as the re-entry guard, and
    /// the hold-complete task compares its sender to it to drop stale timers.
    /// </summary>
    private System.Timers.Timer? holdTimer;
    /// <summary>
    /// Captured on press and cleared on release. The hold-complete task reads it to find which
    /// block the fire packet targets.
    /// </summary>
    private BlockSelection? currentBlockSelection;
    /// <summary>
    /// These limits apply only when the block is exposed to the sky. MAX_RAINFALL is compared with
    /// climate.Rainfall, and MAX_WIND_SPEED with the horizontal wind magnitude.
    /// </summary>
    private const float MAX_RAINFALL = 0.3f;
    private const float MAX_WIND_SPEED = 0.5f;
    /// <summary>
    /// Stops HandleMouseUp from running its teardown twice for one press. It is reset on every
    /// press and after a completed hold.
    /// </summary>
    private bool isMouseUpHandled = false;
    /// <summary>
    /// Kept apart from scheduledCallbackIds because the delayed callback clears this id itself once
    /// it has run.
    /// </summary>
    private int? secondAnimationCallbackId = null;
    /// <summary>
    /// Holds the ids of the break roll, sound and spark callbacks for the current hold. Each
    /// teardown path unregisters all of them and empties the list.
    /// </summary>
    private readonly System.Collections.Generic.List<int> scheduledCallbackIds = new();
    /// <summary>
    /// One static description is shared by every spark burst. EmitSparkParticlesWithDelay
    /// overwrites its position and velocity just before each spawn, so a burst keeps no settings of
    /// its own.
    /// </summary>
    private static readonly SimpleParticleProperties sparkParticles = new SimpleParticleProperties
    {
        MinQuantity = 3,
        AddQuantity = 10,
        LifeLength = 0.6f,
        GravityEffect = 0.8f,
        MinSize = 0.01f,
        MaxSize = 0.15f,
        ParticleModel = EnumParticleModel.Cube,
        VertexFlags = 150,
        Color = ColorUtil.ToRgba(255, 255, 140, 50),
        WithTerrainCollision = false
    };
    public FlintAndSteelHandler(ICoreClientAPI api, FirestarterClient client)
    {
        capi = api;
        firestarterClient = client;
        // The config is read once here and used for the handler's whole lifetime.
        config = FlintAndSteelConfig.LoadOrCreate(api);
    }
    private void LogDebug(string message)
    {
        if (config.EnableDebugLogging)
        {
            capi.Logger.Debug("[FlintAndSteelHandler] " + message);
        }
    }
    private void ShowEnvironmentalWarning(string key, string message)
    {
        if (config.ShowRedNotification)
        {
            // The key goes along with the message, and a null message is shown as an empty string.
            capi.TriggerIngameError(this, key, message ?? "");
        }
    }
    /// <summary>
    /// Handles mouse-down event for firestarting with flint and steel.
    /// </summary>
    public void HandleMouseDown()
    {
        // This is reset before the running-timer check, so even an ignored repeat press re-arms
        // the release teardown.
        isMouseUpHandled = false;
        if (holdTimer != null)
        {
            LogDebug("Hold timer is already running. Ignoring additional OnMouseDown call.");
            return;
        }
        LogDebug("Right mouse button pressed with flint and steel.");
        // A missing player gives a null selection, which aborts the press just below.
        currentBlockSelection = capi.World.Player?.CurrentBlockSelection;

        if (currentBlockSelection == null)
        {
            LogDebug("No block selected. Action aborted.");
            return;
        }
        // CanStartFire reads the currentBlockSelection captured just above, so this assignment
        // must come first.
        if(!CanStartFire())
        {
            LogDebug("Environmental conditions do not permit starting a fire with flint and steel.");
            return;
        }
        // The 2000 ms window contains the effects at 400 ms and 1900 ms, so the second strike
        // lands 100 ms before the timer fires.
        double holdDuration = 2000.0; // 2 seconds hold time
        LogDebug("Hold timer set to 2 seconds.");
        // Start animations tied to player
        StartAnimationsWithOverlap(capi?.World?.Player?.Entity);
        // The break roll is stored in scheduledCallbackIds, so a release before 400 ms cancels it
        // along with the sounds and sparks.
        int breakCallback = (int)capi.Event.RegisterCallback((float dt) =>
        {
            // The roll is in [0, 100) and the flint breaks when roll <= BreakChancePercentage.
            // With 5, a roll of 3.2 breaks and 7.9 does not, and a setting of 100 always breaks.
            if (config.BreakChanceEnabled)
            {
                float breakRoll = (float)(capi.World.Rand.NextDouble() * 100.0);
                if (breakRoll <= config.BreakChancePercentage)
                {
                    LogDebug("Triggering flint break during animation.");
                    BreakFlint();
                    // A break ends the hold here: remaining effects, the pending second animation
                    // and the timer are all cancelled. Because holdTimer is nulled, a late
                    // hold-complete task fails its sender check and sends no fire packet.
                    CancelScheduledCallbacks();
                    CancelSecondAnimation();
                    StopAnimations(capi.World.Player.Entity);
                    holdTimer?.Stop();
                    holdTimer?.Dispose();
                    holdTimer = null;
                }
                else
                {
                    LogDebug("Flint did not break during this animation.");
                }
            }
        }, 400);
        scheduledCallbackIds.Add(breakCallback);
        // Each sound is placed at the selected block's position as it was at press time, even if
        // the player looks elsewhere before it plays.
        int soundCallback = PlayFlintAndSteelSoundWithDelay(currentBlockSelection.Position, 400);
        scheduledCallbackIds.Add(soundCallback);
        int sparkCallback = EmitSparkParticlesWithDelay(400);
        scheduledCallbackIds.Add(sparkCallback);
        int soundCallback2 = PlayFlintAndSteelSoundWithDelay(currentBlockSelection.Position, 1900);
        scheduledCallbackIds.Add(soundCallback2);
        int sparkCallback2 = EmitSparkParticlesWithDelay(1900);
        scheduledCallbackIds.Add(sparkCallback2);
        // Start the hold timer
        holdTimer = new System.Timers.Timer(holdDuration);
        holdTimer.Elapsed += OnHoldComplete;
        holdTimer.AutoReset = false;
        holdTimer.Start();
    }
    /// <summary>
    /// Handles mouse-up event, stopping animations and ensuring single-action execution.
    /// </summary>
    public void HandleMouseUp()
    {
        if (isMouseUpHandled)
        {
            LogDebug("Mouse up event already handled. Ignoring duplicate call.");
            return;
        }
        isMouseUpHandled = true;
        LogDebug("Right mouse button released.");
        // Nulling the selection and the timer turns any hold-complete task already queued into a
        // no-op through its sender check.
        currentBlockSelection = null;
        holdTimer?.Stop();
        holdTimer?.Dispose();
        holdTimer = null;
        CancelSecondAnimation();
        CancelScheduledCallbacks();
        // This stops the animations locally and also sends stop packets through firestarterClient.
        StopAnimations(capi.World.Player.Entity);
    }
    /// <summary>
    /// Executes actions after the hold timer completes.
    /// </summary>
    private void OnHoldComplete(object sender, System.Timers.ElapsedEventArgs e)
    {
        // World, network and field access all happen inside the main-thread task, not on the timer
        // thread.
        capi.Event.EnqueueMainThreadTask(() =>
        {
            // A release or a newer hold has already replaced this timer; nothing to do.
            if (sender != holdTimer) return;
            if (currentBlockSelection != null)
            {
                LogDebug($"Block selected at position {currentBlockSelection.Position}. Sending SetFirePacket.");
                // Create and send the SetFirePacket
                var packet = new Packets.SetFirePacket
                {
                    PosX = currentBlockSelection.Position.X,
                    PosY = currentBlockSelection.Position.Y,
                    PosZ = currentBlockSelection.Position.Z,
                };
                // This packet carries only the block coordinates, and FlintBroke keeps its
                // default.
                capi.Network.GetChannel("firestarter").SendPacket(packet);
            }
            //Cleanup after hold complete
            holdTimer?.Dispose();
            holdTimer = null;
            CancelSecondAnimation();
            CancelScheduledCallbacks();
            // After a completed hold this leaves the flag false, so the release that follows still
            // runs HandleMouseUp. By then that only repeats the animation stop.
            isMouseUpHandled = false;
            StopAnimations(capi.World.Player.Entity);
        }, "firestarter-holdcomplete");
    }
    /// <summary>
    /// Checks environmental conditions before allowing a fire to start.
    /// </summary>
    private bool CanStartFire()
    {
        if (currentBlockSelection == null)
        {
            LogDebug("No block selection available for environmental checks.");
            return false;
        }
        BlockPos blockPos = currentBlockSelection.Position;
        // Determine if the block is exposed to the sky (3x3 blocks check)
        bool isExposedToSky = false;
        // Checks the 3x3 columns around the block at the block's own Y. The block counts as
        // exposed if its Y is at or above any column's rain map height; for example, Y 110 against
        // a column height of 108 is exposed. The scan stops at the first such column.
        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dz = -1; dz <= 1; dz++)
            {
                BlockPos checkPos = blockPos.AddCopy(dx, 0, dz);
                int topSolidBlockY = capi.World.BlockAccessor.GetRainMapHeightAt(checkPos);
                if (checkPos.Y >= topSolidBlockY)
                {
                    isExposedToSky = true;
                    break;
                }
            }
            if (isExposedToSky) break;
        }
        if (!isExposedToSky)
        {
            LogDebug("Block is not exposed to the sky in a 3x3 radius. Skipping rainfall and wind checks.");
            // A sheltered block skips every weather check and is always allowed.
            return true; // Allow fire start if not exposed to the sky
        }
        // Get climate conditions
        var climate = capi.World.BlockAccessor.GetClimateAt(
            blockPos,
            EnumGetClimateMode.NowValues, // Get current climate values
            0
        );
        // Climate data that cannot be read blocks the attempt, without showing a warning to the
        // player.
        if (climate == null)
        {
            LogDebug("Unable to retrieve climate data. Aborting fire start.");
            return false;
        }
        LogDebug($"Current Rainfall: {climate.Rainfall}, Maximum Allowed: {MAX_RAINFALL}");
        // Check rainfall condition
        if (climate.Rainfall > MAX_RAINFALL)
        {
            LogDebug("Rainfall exceeds the maximum allowed. Fire cannot be started.");
            ShowEnvironmentalWarning("firestarter-rain", "It's raining too much! Cannot start fire.");
            return false;
        }
        // Check wind condition
        if (config.CheckWind)
        {
            Vec3d windSpeed = capi.World.BlockAccessor.GetWindSpeedAt(blockPos);
            // Only the horizontal X and Z components count. For example, X 0.3 and Z 0.4 give 0.5,
            // which is not above the limit, so the attempt is allowed.
            var wind = (float)Math.Sqrt(windSpeed.X * windSpeed.X + windSpeed.Z * windSpeed.Z);
            LogDebug($"Current Wind Speed: {wind}, Maximum Allowed: {MAX_WIND_SPEED}");
            if (wind > MAX_WIND_SPEED)
            {
                LogDebug("Wind speed exceeds the maximum allowed. Fire cannot be started.");
                ShowEnvironmentalWarning("firestarter-wind", "It's too windy to start a fire!");
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Handles flint breaking logic.
    /// </summary>
    private void BreakFlint()
    {
        var player = capi.World.Player;
        var rightHandSlot = player.Entity.RightHandItemSlot;
        // Acts only when the right-hand item's code path is exactly "flint". Otherwise it only
        // writes a warning, and only when debug logging is on.
        if (rightHandSlot?.Itemstack?.Collectible?.Code?.Path == "flint")
        {
            // Spawn flint chunk particles
            try
            {
                // A failure to spawn particles is logged and does not stop the flint from being
                // removed below.
                capi.World.SpawnCubeParticles(
                    player.Entity.Pos.XYZ.Add(0.0, player.Entity.LocalEyePos.Y - 0.4, 0.0),
                    rightHandSlot.Itemstack,
                    0.1f, // Speed of particles
                    10, // Number of chunks to spawn
                    0.7f // Scale of each chunk
                );
                if (config.EnableDebugLogging)
                {
                    capi.Logger.Debug("[FlintAndSteelHandler] Successfully spawned cube particles for flint.");
                }
            }
            catch (System.Exception ex)
            {
                capi.Logger.Error("[FlintAndSteelHandler] Error spawning cube particles: " + ex.Message);
            }
            // Remove the flint item
            rightHandSlot.TakeOut(1);
            rightHandSlot.MarkDirty();
            // Play the flint sound effect
            capi.World.PlaySoundAt(new AssetLocation("sounds/effect/toolbreak.ogg"),
                          player.Entity.Pos.X,
                          player.Entity.Pos.Y,
                          player.Entity.Pos.Z,
                          null,
                          true,
                          32);
            if (config.EnableDebugLogging)
            {
                capi.Logger.Debug("[FlintAndSteelHandler] Played flint breaking sound.");
            }
            // Send a packet to sync flint removal
            var packet = new Packets.SetFirePacket
            {
                PosX = (int)capi.World.Player.Entity.Pos.X,
                PosY = (int)capi.World.Player.Entity.Pos.Y,
                PosZ = (int)capi.World.Player.Entity.Pos.Z,
                FlintBroke = true
            };
            // The coordinates are the player's position cast to int, which truncates toward zero,
            // so -3.7 becomes -3. FlintBroke set to true separates this packet from a fire
            // request.
            capi.Network.GetChannel("firestarter").SendPacket(packet);
            if (config.EnableDebugLogging)
            {
                capi.Logger.Debug("[FlintAndSteelHandler] Flint break packet sent to the server.");
            }
        }
        else
        {
            if (config.EnableDebugLogging)
            {
                capi.Logger.Warning("[FlintAndSteelHandler] Main hand item is null or not flint. Aborting action.");
            }
        }
    }
    private void StartAnimationsWithOverlap(EntityPlayer entity)
    {
        // A null entity starts nothing and schedules no second callback.
        if (entity == null) return;
        StartAnimations(entity);
        // Schedule a second animation to overlap
        secondAnimationCallbackId = (int)capi.Event.RegisterCallback((dt) =>
        {
            StartAnimations(entity);
            secondAnimationCallbackId = null;
        }, 1500); // Delay of 1500ms for overlap
    }
    private void CancelSecondAnimation()
    {
        if (secondAnimationCallbackId != null)
        {
            capi.Event.UnregisterCallback((long)secondAnimationCallbackId);
            secondAnimationCallbackId = null;
            LogDebug("Cancelled second animation callback.");
        }
    }
    /// <summary>
    /// Starts animations locally.
    /// </summary>
    private void StartAnimations(EntityPlayer entity)
    {
            // Inside this loop, config is the per-animation settings, which shadow the handler's
            // config field. Each animation starts locally and is announced with a true packet.
            foreach (var animationName in FirestarterClient.AnimationConfigs.Keys)
            {
                if (FirestarterClient.AnimationConfigs.TryGetValue(animationName, out var config))
                {
                    firestarterClient.StartLocalAnimation(
                        entity, animationName, config.easeInSpeed, config.easeOutSpeed, config.weight, config.elementWeight);

                    firestarterClient.SendAnimationPacket(entity.PlayerUID, animationName, true);
                }
            }
    }
    /// <summary>
    /// Stops the player's animations
    /// </summary>
    private void StopAnimations(EntityPlayer entity)
    {
        // Stops every configured animation on the local animation manager and sends a false packet
        // for each one.
        foreach (var animationName in FirestarterClient.AnimationConfigs.Keys)
        {
            entity.AnimManager.StopAnimation(animationName);

            firestarterClient.SendAnimationPacket(entity.PlayerUID, animationName, false);
        }
    }
    /// <summary>
    /// Plays the flint and steel sound at the specified block position with a delay.
    /// </summary>
    /// <param name="pos">The position of the block where the sound will play.</param>
    /// <param name="delayMs">The delay in milliseconds before playing the sound.</param>
    /// <returns>The callback ID for the scheduled event.</returns>
    private int PlayFlintAndSteelSoundWithDelay(BlockPos pos, int delayMs)
    {
        // Schedule the sound effect with a delay
        int callback = (int)capi.Event.RegisterCallback((dt) =>
        {
                // The sound plays at the block's centre (+0.5 on each axis) with range 16, volume
                // 1 and no pitch randomisation.
                capi.World.PlaySoundAt(
                    new AssetLocation("firestarters:sounds/effect/flint-and-steel.ogg"),
                    pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f,
                    capi.World.Player,
                    false,
                    16,
                    1);
                LogDebug($"Played flint and steel sound effect at {pos}");
        }, delayMs);
        return callback;
    }
    /// <summary>
    /// Spawns spark particles from the player's hand after a delay.
    /// </summary>
    /// <param name="delayMs">The delay in milliseconds before spawning spark particles.</param>
    /// <returns>The callback ID for the scheduled event.</returns>
    private int EmitSparkParticlesWithDelay(int delayMs)
    {
        int callback = (int)capi.Event.RegisterCallback((dt) =>
        {
            EntityPlayer entity = capi.World.Player.Entity;
            // Starts 0.4 below eye height, then shifts -0.25 with AheadCopy using only the yaw
            // (pitch 0) and raises the point by 0.02. dir is the unit vector from the first point
            // to the shifted one.
            Vec3d pos = entity.Pos.XYZ.Add(0.0, entity.LocalEyePos.Y - 0.4, 0.0);
            Vec3d particlePos = pos.AheadCopy(-0.25/*side offset*/, 0, entity.Pos.Yaw);
            particlePos.Y += 0.02;
            Vec3d dir = particlePos.SubCopy(pos);
            dir.Normalize();
            sparkParticles.MinPos = particlePos;
            sparkParticles.AddPos.Set(0.05, 0.05, 0.05);
            float velocity = 3.5f;
            // With a roll r in [0, 1), (r - 1.5) gives values in [-1.5, -0.5), so the X and Z
            // spreads are always negative. The vertical spread is multiplied by 0 and so is always
            // 0.
            float velocityHorizontalSpread = (float)(capi.World.Rand.NextDouble() - 1.5) * 1.0f;
            float velocityVerticalSpread = (float)(capi.World.Rand.NextDouble() - 0.5) * 0.0f;
            float velocityDepthSpread = (float)(capi.World.Rand.NextDouble() - 1.5) * 1.0f;
            sparkParticles.MinVelocity.Set(
                (float)(dir.X * velocity + velocityHorizontalSpread),
                (float)(dir.Y * velocity + velocityVerticalSpread),
                (float)(dir.Z * velocity + velocityDepthSpread)
            );
            // AddVelocity adds random extra speed of up to 3, 0.9 and 3 on top of MinVelocity.
            sparkParticles.AddVelocity.Set(3f, 0.9f, 3f);
            capi.World.SpawnParticles(sparkParticles);
            LogDebug($"Spark particles emitted at {particlePos} with velocity {sparkParticles.MinVelocity}, Yaw: {entity.Pos.Yaw}, Pitch: {entity.Pos.Pitch}");
        }, delayMs);
        return callback;
    }
    private void CancelScheduledCallbacks()
    {
        // With an empty list this only writes the final log line.
        foreach (int callbackId in scheduledCallbackIds)
        {
            capi.Event.UnregisterCallback(callbackId);
            LogDebug($"Unregistered callback ID {callbackId}.");
        }
        scheduledCallbackIds.Clear();
        LogDebug("All scheduled callbacks have been cancelled.");
    }
}
