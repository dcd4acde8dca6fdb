/*
 * Drives the client side of the bow drill. When the player sneaks with a firestarter in the off
 * hand and aims at a block, mouse-down starts a three-second hold timer, a looping knifecut
 * animation and a sound. When the timer runs out, a SetFirePacket for that block is sent on the
 * "firestarter" channel. HandleMouseDown and HandleMouseUp must be fed from input, and mouse-up
 * cancels the hold and the animation. Both timers fire on thread-pool threads, so holdTimer is
 * handed off with Interlocked operations and knifecutLoopTimer is guarded by animationLock. Before
 * a hold starts, CanStartFire applies the sky-exposure, temperature, rain and wind checks from
 * BowDrillConfig.
 */
using System;
using System.Timers;
using Packets;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

public class BowdrillHandler
{
    private readonly ICoreClientAPI capi;
    private readonly FirestarterClient firestarterClient;
    private readonly BowDrillConfig config;

    private System.Timers.Timer? holdTimer;
    private System.Timers.Timer? knifecutLoopTimer;
    private readonly object animationLock = new object();
    private BlockSelection? currentBlockSelection;
    /// <summary>
    /// Cleared on every mouse-down, so only the first mouse-up after a press does any work.
    /// </summary>
    private bool isMouseUpHandled = false;

    /// <summary>
    /// Initializes the BowdrillHandler and loads the configuration.
    /// </summary>
    public BowdrillHandler(ICoreClientAPI api, FirestarterClient client)
    {
        capi = api;
        firestarterClient = client;
        config = BowDrillConfig.LoadOrCreate(api); // Load or create config
    }

    private void LogDebug(string message)
    {
        if (config.EnableDebugLogging)
        {
            capi.Logger.Debug("[BowdrillHandler] " + message);
        }
    }

    public void HandleMouseDown()
    {
        isMouseUpHandled = false;

        // A non-null holdTimer means a hold is in progress. Mouse-up or completion sets it back to
        // null.
        if (holdTimer != null)
        {
            LogDebug("Hold timer already running for bowdrill.");
            return; // Prevent duplicate calls
        }

        // Captured once at press time. CanStartFire and OnHoldComplete both use this stored
        // selection, so the fire goes where the player aimed when pressing.
        currentBlockSelection = capi.World.Player?.CurrentBlockSelection;
        if (currentBlockSelection == null)
        {
            LogDebug("No block selected. Aborting bowdrill action.");
            return;
        }

        var playerEntity = capi.World.Player?.Entity;
        if (playerEntity == null || !playerEntity.Controls.Sneak)
        {
            LogDebug("Player is not sneaking. Aborting bowdrill action.");
            return;
        }

        var offhandItem = playerEntity.LeftHandItemSlot?.Itemstack;
        // Only the code path is compared, so an item from any domain with the path "firestarter"
        // passes.
        if (offhandItem?.Collectible?.Code?.Path != "firestarter")
        {
            LogDebug("Off-hand does not contain a firestarter. Aborting bowdrill action.");
            return;
        }

        // Check environmental conditions if enabled in the config
        if (!CanStartFire())
        {
            LogDebug("Environmental conditions not suitable for bowdrill fire-starting.");
            return;
        }

        // Start the hold timer
        double holdDuration = 3000;
        // 3000 ms. AutoReset is false, so the timer fires once.
        holdTimer = new System.Timers.Timer(holdDuration);
        // The lambda captures the player entity so that completion can stop the animations on it.
        holdTimer.Elapsed += (sender, e) => OnHoldComplete(sender, e, playerEntity);
        holdTimer.AutoReset = false;
        holdTimer.Start();

        // Start animations
        StartAnimationsWithOverlap(playerEntity);

        // The sound is placed at the selected block, after the animation loop has started.
        PlayBowdrillSound(currentBlockSelection.Position);
    }

    public void HandleMouseUp()
    {
        if (isMouseUpHandled)
            return;

        isMouseUpHandled = true;
        // Exchange takes the timer and clears the field in one step. If the elapsed handler is
        // running at the same moment, its CompareExchange then fails, so only one side disposes
        // the timer.
        var releasedTimer = System.Threading.Interlocked.Exchange(ref holdTimer, null);
        releasedTimer?.Stop();
        releasedTimer?.Dispose();

        // This runs even when mouse-down aborted before starting anything, and stops the animation
        // and sends a stop packet anyway.
        StopAnimations(capi.World.Player!.Entity!);
    }

    private void OnHoldComplete(object? sender, ElapsedEventArgs e, EntityPlayer playerEntity)
    {
        if (currentBlockSelection != null)
        {
            // The coordinates are the integer block position of the selection stored at press
            // time.
            var packet = new SetFirePacket
            {
                PosX = currentBlockSelection.Position.X,
                PosY = currentBlockSelection.Position.Y,
                PosZ = currentBlockSelection.Position.Z,
                IsQuartz = false,
                AttributesData = null
            };

            capi.Network.GetChannel("firestarter").SendPacket(packet);
            capi.Logger.Debug($"[BowdrillHandler] Sent SetFirePacket to server for position {currentBlockSelection.Position}.");
        }

        // Only the handler whose timer is still in holdTimer clears and disposes it. If mouse-up
        // already took the timer, the method returns here, because mouse-up has already stopped
        // the animations.
        if (System.Threading.Interlocked.CompareExchange(ref holdTimer, null, sender as System.Timers.Timer) != sender)
            return;
        (sender as System.Timers.Timer)?.Dispose();

        StopAnimations(playerEntity);
    }

    private bool CanStartFire()
    {
        if (currentBlockSelection == null)
        {
            LogDebug("No block selection available for environmental checks.");
            return false;
        }

        BlockPos pos = currentBlockSelection.Position;

        // Check exposure to rain and wind only if at least one point in the 3x3 area is exposed
        bool isExposed = false;
        // Scans the 3x3 columns around the target at its own Y. A column counts as exposed when
        // the target's Y is at or above the rain map height there; for example, Y 110 against a
        // height of 108 is exposed. Both loops stop at the first exposed column.
        for (int xOffset = -1; xOffset <= 1; xOffset++)
        {
            for (int zOffset = -1; zOffset <= 1; zOffset++)
            {
                BlockPos checkPos = pos.AddCopy(xOffset, 0, zOffset);
                int rainMapHeight = capi.World.BlockAccessor.GetRainMapHeightAt(checkPos);
                if (checkPos.Y >= rainMapHeight)
                {
                    isExposed = true;
                    break;
                }
            }
            if (isExposed) break;
        }

        if (!isExposed)
        {
            LogDebug("Block is not exposed to the sky in a 3x3 radius. Skipping rainfall and wind checks.");
            // Sheltered positions skip every later check, including temperature.
            return true;
        }

        // Retrieve climate data for the position
        var climate = capi.World.BlockAccessor.GetClimateAt(pos, EnumGetClimateMode.NowValues);
        if (climate == null)
        {
            LogDebug("Unable to retrieve climate data. Aborting fire start.");
            return false;
        }

        // Temperature check
        if (config.CheckTemperature && climate.Temperature < config.MinTemperature)
        {
            LogDebug("Temperature is too low. Cannot start fire.");
            ShowEnvironmentalWarning("bowdrill-temperature", $"Too cold! Minimum temperature is {config.MinTemperature}°C.");
            return false;
        }

        // Rain check
        if (config.CheckRain && climate.Rainfall > 0.3f)
        {
            // The 0.3 rainfall limit is fixed here. CheckRain only turns the check on or off.
            LogDebug("Rainfall exceeds threshold. Cannot start fire.");
            ShowEnvironmentalWarning("bowdrill-rain", "It's raining too much! Cannot start fire.");
            return false;
        }

        // Wind check
        if (config.CheckWind)
        {
            var wind = capi.World.BlockAccessor.GetWindSpeedAt(pos);
            // Only horizontal wind counts. For example, X 0.3 and Z 0.4 give 0.5, which is not
            // above the limit, so the attempt passes.
            float windForce = (float)Math.Sqrt(wind.X * wind.X + wind.Z * wind.Z);
            if (windForce > 0.5f)
            {
                LogDebug("Wind speed exceeds threshold. Cannot start fire.");
                ShowEnvironmentalWarning("bowdrill-wind", "It's too windy to start a fire!");
                return false;
            }
        }

        return true;
    }

    private void ShowEnvironmentalWarning(string key, string message)
    {
        if (config.ShowRedNotification)
        {
            // The key and the message are both passed to TriggerIngameError, and nothing is shown
            // when ShowRedNotification is off.
            capi.TriggerIngameError(this, key, message);
        }
    }

    private void StartAnimationsWithOverlap(EntityPlayer? entity)
    {
        // A null entity returns before any timer is created, so StopAnimations later finds no loop
        // timer.
        if (entity == null) return;

        // Start continuous animation
        capi?.World.SetCameraShake(0.05f);
        // Starts the animation locally and sends a start packet (true) for the same player and
        // animation. The loop below passes 3.5 for the fifth argument instead of 1.0.
        firestarterClient.StartLocalAnimation(entity, "knifecut", 10.0f, 30.0f, 1.0f, FirestarterClient.AnimationConfigs["knifecut"].Item4);
        firestarterClient.SendAnimationPacket(entity.PlayerUID, "knifecut", true);

        // Loop the animation every 100ms to ensure it stays continuous
        knifecutLoopTimer = new System.Timers.Timer(100); // Loop every 0.1s
        // Fires every 100 ms on a thread-pool thread and re-issues the camera shake, the local
        // animation and the start packet until the loop is stopped.
        knifecutLoopTimer.Elapsed += (sender, e) =>
        {
            lock (animationLock)
            {
                // A tick queued before StopAnimations replaced or cleared the field still reaches
                // this point. Comparing sender with the current field under the lock drops it.
                if (sender != knifecutLoopTimer) return;
                capi?.World.SetCameraShake(0.05f);
                firestarterClient.StartLocalAnimation(entity, "knifecut", 10.0f, 30.0f, 3.5f, FirestarterClient.AnimationConfigs["knifecut"].Item4);
                firestarterClient.SendAnimationPacket(entity.PlayerUID, "knifecut", true);
            }
        };
        knifecutLoopTimer.AutoReset = true;
        knifecutLoopTimer.Start();
    }

    private void StopAnimations(EntityPlayer? entity)
    {
        // Stop the looping timer
        lock (animationLock)
        {
            // Holding the same lock as the tick means a tick already running finishes first, and
            // any later tick sees null and exits.
            knifecutLoopTimer?.Stop();
            knifecutLoopTimer?.Dispose();
            knifecutLoopTimer = null;
        }

        // Stop the animation locally and on the server
        firestarterClient.StopLocalAnimation(entity, "knifecut");
        // Sends false, the stop counterpart of the start packets sent by the loop.
        firestarterClient.SendAnimationPacket(entity.PlayerUID, "knifecut", false);
    }

    private void PlayBowdrillSound(BlockPos pos)
    {
        // Play the sound immediately after animation start
        capi.World.PlaySoundAt(
            new AssetLocation("game:sounds/player/handdrill"),
            pos.X + 0.5,
            pos.Y + 0.5,
            pos.Z + 0.5,
            null,
            false,
            16,
            1.0f
        );

        // The sound above is centred on the block by the +0.5 offsets on each axis.
        LogDebug("Played bowdrill sound immediately.");
    }
}
