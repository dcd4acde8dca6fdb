using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;  
using Packets;
using System;
using System.Timers;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;

/// <summary>
/// Client side of hold-to-ignite. Mouse down checks conditions, then starts smoke and a one-shot
/// hold timer. If the button is still held after holdDuration, a SetFirePacket goes to the server
/// on the "firestarter" channel. Timer callbacks run off the main thread, so particle spawning is
/// queued onto it.
/// </summary>
public class SpyglassHandler
{
    private readonly ICoreClientAPI capi;
    private readonly FirestarterClient firestarterClient;
    private readonly SpyglassFirestarterConfig config;

    private Timer? holdTimer;
    private Timer? particleTimer;
    private readonly object particleLock = new object();
    private BlockSelection? currentBlockSelection;

    private double particleInterval = 1000; // Initial interval for particle emission
    /// <summary>
    /// The smoke interval shrinks as the hold nears this length (see EmitSmokeParticles).
    /// </summary>
    private double holdDuration = 4000;     // Hold duration in milliseconds
    private double elapsedTime = 0;

    private bool isMouseUpHandled = false;
    /// <summary>
    /// Timer callbacks check this flag because they can already be queued when the timer is
    /// stopped.
    /// </summary>
    private bool cancellationRequested = false; // Prevents delayed firestarting effects

    // Constructor to initialize dependencies
    public SpyglassHandler(ICoreClientAPI api, FirestarterClient client, SpyglassFirestarterConfig config)
    {
        capi = api;
        this.config = config;
        firestarterClient = client;
    }

    // Centralized method for logging debug messages
    private void LogDebug(string message)
    {
        if (config.EnableDebugLogging)
        {
            capi.Logger.Debug(message);
        }
    }

    public void HandleMouseDown(MouseEvent args)
    {
        isMouseUpHandled = false;
        // Both flags reset on every press, so a release from an earlier press cannot cancel this
        // one.
        cancellationRequested = false; // Reset cancellation flag

        // A live timer means a hold is in progress; a second press does not restart it.
        if (holdTimer != null)
        {
            LogDebug("SpyglassHandler: Timer already running.");
            return;
        }

        // Captured once per press. The packet targets this block even if the player looks
        // elsewhere during the hold.
        currentBlockSelection = capi.World.Player?.CurrentBlockSelection;

        // Conditions: Only proceed if the player is looking at a block
        if (currentBlockSelection == null || !CanStartFire())
        {
            LogDebug("SpyglassHandler: Conditions not met.");
            return;
        }

        // Conditions met: Start animation, particles, and timers
        LogDebug("SpyglassHandler: Mouse down with spyglass.");

        // Mark the event as handled to prevent further default processing
        args.Handled = true;

        // Start smoke particles immediately
        StartParticleEffects();

        // Start holding animation
        var player = capi.World.Player?.Entity;
        if (player == null)
        {
            LogDebug("Player entity is null. Aborting animation.");
            return;
        }
        // AnimManager is reached through EntityAgent.
        var entity = (EntityAgent)player;
        entity.AnimManager.StartAnimation("holdinglanternrighthand");

        // Start hold timer
        holdTimer = new Timer(holdDuration);
        holdTimer.Elapsed += OnHoldComplete;
        // One-shot timer, so completion fires once per hold.
        holdTimer.AutoReset = false;
        holdTimer.Start();
    }

    // Called when the player releases the mouse button (stop)
    // Duplicate mouse up calls are ignored until the next mouse down.
    public void HandleMouseUp()
    {
        if (isMouseUpHandled)
        {
            LogDebug("SpyglassHandler: Mouse up event already handled. Ignoring duplicate call.");
            return; // Skip if already handled
        }
        isMouseUpHandled = true; // Flag to prevent multiple mouse up events

        // Set before the timer is stopped because Elapsed may already be running on another
        // thread.
        cancellationRequested = true; // Prevent firestarting from executing after mouse up
        LogDebug("SpyglassHandler: Mouse up. Canceling fire-starting process.");

        // Stop particle effects
        StopParticleEffects();

        // Stop the hold timer (fire-starting effect)
        holdTimer?.Stop();
        holdTimer?.Dispose();
        holdTimer = null;

        // Stop holding animation
        var player = capi.World.Player?.Entity;
        if (player == null)
        {
            LogDebug("Player entity is null. Aborting animation stop.");
            return;
        }
        var entity = (EntityAgent)player;
        entity.AnimManager.StopAnimation("holdinglanternrighthand");
    }

    // Triggered when the hold timer completes, sends firestarting packet to the server
    private void OnHoldComplete(object sender, ElapsedEventArgs e)
    {
        // Covers a hold timer that elapsed just as the button was released.
        if (cancellationRequested)
        {
            LogDebug("SpyglassHandler: OnHoldComplete called after cancellation. Ignoring fire-starting.");
            return; // Prevent firestarting if cancellation was requested
        }

        capi.Event.EnqueueMainThreadTask(() =>
        {
            if (cancellationRequested || holdTimer != sender) return;
            if (currentBlockSelection != null)
            {
                LogDebug($"SpyglassHandler: Fire action triggered at {currentBlockSelection.Position}.");

                // Now send the packet only if fire-starting wasn't canceled
                var packet = new SetFirePacket
                {
                    PosX = currentBlockSelection.Position.X,
                    PosY = currentBlockSelection.Position.Y,
                    PosZ = currentBlockSelection.Position.Z
                };
                capi.Network.GetChannel("firestarter").SendPacket(packet);
            }

            // Stop effects after completion
            StopParticleEffects();

            // Dispose of the timer after completion
            holdTimer?.Dispose();
            holdTimer = null;
        }, "SpyglassHoldComplete");
    }

    // Starts timer that controls smoke particle emission
    // Particles simulate heat/smoke while holding spyglass
    private void StartParticleEffects()
    {
        // Only one particle chain runs at a time.
        if (particleTimer != null) return;

        elapsedTime = 0;
        particleInterval = 1000;

        particleTimer = new Timer(particleInterval);
        particleTimer.Elapsed += EmitSmokeParticles;
        particleTimer.AutoReset = false;
        particleTimer.Start();
    }

    // Stops smoke particle emission by disposing the timer
    private void StopParticleEffects()
    {
        lock (particleLock)
        {
            particleTimer?.Stop();
            particleTimer?.Dispose();
            particleTimer = null;
        }
    }

    // Emits smoke particles at the block position being targeted
    // Runs periodically while spyglass is held
    private void EmitSmokeParticles(object sender, ElapsedEventArgs e)
    {
        // Ends the chain on release or when there is no target.
        if (currentBlockSelection == null || cancellationRequested)
        {
            StopParticleEffects(); // Stop particles if cancellation was requested
            return;
        }

        // Make sure particle emission happens on the main thread
        capi.Event.EnqueueMainThreadTask(() =>
        {
            AssetLocation SmokeLocation = new AssetLocation("fire");
            Block block = capi.World.GetBlock(SmokeLocation);
            if (block?.ParticleProperties != null && block.ParticleProperties.Length > 0)
            {
                // Takes the last particle entry of the "fire" block and clones it, so the shared
                // block definition stays unchanged.
                AdvancedParticleProperties innerFireAndSmoke = block.ParticleProperties[^1].Clone();
                // Offsets of 0.5 center the smoke on the block; the offset of 1.0 lifts it to the
                // top face.
                innerFireAndSmoke.basePos = currentBlockSelection.Position.ToVec3d().Add(0.5, 1.0, 0.5);
                innerFireAndSmoke.Quantity.avg = 1.0f;

                // Spawn the particles (1 block above the selection)
                capi.World.SpawnParticles(innerFireAndSmoke, null);
            }
        }, "EmitSmokeParticles");

        // Adjust particle emission based on elapsed time
        elapsedTime += particleInterval;
        if (elapsedTime < holdDuration)
        {
            // The interval shortens as the hold goes on, with a floor of 200 ms. After the first
            // tick, elapsed is 1000, giving 1000 * (1 - 1000/4000) = 750. Elapsed then becomes
            // 1750, giving 562.5, and then 2312.5, giving about 422.
            particleInterval = Math.Max(200, 1000 * (1.0 - elapsedTime / holdDuration));
            // AutoReset is false, so each tick must restart the timer with the new interval.
            lock (particleLock)
            {
                // The chain may have been stopped or replaced while this tick ran.
                if (particleTimer != sender) return;
                particleTimer!.Interval = particleInterval;
                particleTimer.Start(); // Restart particle emission with updated interval
            }
        } 
        else
        {
            StopParticleEffects(); // Stop effect when hold duration is reached
        }
    }

    // Checks if firestarting is allowed
    // Checks:
    // - Block is ignitable or combustible
    // - Direct sunlight above block
    // - Time of day
    // - Temperature/rain/wind
    // - Cloud cover/brightness
    private bool CanStartFire()
    {
        // We’ll define a local var “pos” from currentBlockSelection
        BlockPos pos = currentBlockSelection?.Position ?? new BlockPos(0,0,0);

        // 1) The user must be able to ignite the block
        IgniteType igniteType = GetBlockIgniteType(currentBlockSelection);
        // Blocks that are neither ignitable nor combustible are rejected silently, with no
        // notification.
        if (igniteType == IgniteType.None)
        {
            LogDebug("SpyglassHandler: Block is not ignitable or combustible. Ignoring fire-starting.");
            return false;
        }

        // 2) Must have direct sunlight above the block
        bool directSun = false;
        // Scans the target column and its 8 neighbours. One column with nothing above it that
        // stops rain counts as direct sunlight.
        for (int offX = -1; offX <= 1; offX++)
        {
            for (int offZ = -1; offZ <= 1; offZ++)
            {
                BlockPos checkPos = pos.AddCopy(offX, 0, offZ);
                int lightY = capi.World.BlockAccessor.GetRainMapHeightAt(checkPos);
                // At or above the rain map height, the position is open to the sky.
                if (checkPos.Y >= lightY)
                {
                    directSun = true;
                    break;
                }
            }
            if (directSun) break;
        }
        if (!directSun)
        {
            LogDebug("SpyglassHandler: No direct sunlight detected.");
            ShowNotification("spyglass-sunlight-check", "Direct sunlight is required!");
            return false;
        }

        // 3) Time of day must be allowed
        IClientGameCalendar calendar = capi.World.Calendar;
        float currentHour = calendar.HourOfDay;
        // The window is inclusive, so exactly StartHour or EndHour is allowed.
        if (currentHour < config.StartHour || currentHour > config.EndHour)
        {
            LogDebug("SpyglassHandler: Invalid time of day.");
            ShowNotification("spyglass-time-check", "It's not the right time of day.");
            return false;
        }

        // 4) Check climate: temperature, rain, etc.
        ClimateCondition? climateCondition = capi.World.BlockAccessor.GetClimateAt(pos, EnumGetClimateMode.NowValues);
        // Missing climate data is reported the same way as a temperature that is too low.
        if (climateCondition == null || climateCondition.Temperature < config.MinTemperature)
        {
            LogDebug("SpyglassHandler: Temperature too low.");
            ShowNotification("spyglass-temp-check", "Temperature is too low.");
            return false;
        }

        // Strictly above 0.1 blocks, so 0.1 itself passes.
        if (config.CheckRain && climateCondition.Rainfall > 0.1)
        {
            LogDebug("SpyglassHandler: Raining.");
            ShowNotification("spyglass-rain-check", "It's raining!");
            return false;
        }

        // 5) Cloud cover check
        if (config.CheckClouds)
        {
            float cloudDensity = capi.Ambient.BlendedCloudDensity;
            float cloudBrightness = capi.Ambient.BlendedCloudBrightness;
            // Either thick clouds or dim clouds alone are enough to block.
            if (cloudDensity > 0.5f || cloudBrightness < 0.4f)
            {
                LogDebug("SpyglassHandler: Too cloudy.");
                ShowNotification("spyglass-cloud-check", "Too cloudy to start a fire.");
                return false;
            }
        }

        // 6) Wind check
        if (config.CheckWind)
        {
            Vec3d windSpeedVec = capi.World.BlockAccessor.GetWindSpeedAt(pos);
            // Horizontal wind only; Y is ignored. For X = 0.3 and Z = 0.4 the speed is 0.5, which
            // still passes because the test is strictly greater.
            float windSpeed = (float)Math.Sqrt(windSpeedVec.X * windSpeedVec.X + windSpeedVec.Z * windSpeedVec.Z);

            if (windSpeed > 0.5f)
            {
                LogDebug("SpyglassHandler: Too windy.");
                ShowNotification("spyglass-wind-check", "Wind is too strong.");
                return false;
            }
        }

        // If we get this far, everything’s good
        return true;
    }

    // Determines if the block can be ignited or is flammable
    // Checks for IIgnitable interface and CombustibleProps
    private IgniteType GetBlockIgniteType(BlockSelection? sel)
    {
        if (sel == null) return IgniteType.None;

        BlockPos pos = sel.Position;
        var block = capi.World.BlockAccessor.GetBlock(pos);
        if (block == null) return IgniteType.None;

        // A) Check if block implements IIgnitable
        var ignitableInterface = block.GetInterface<IIgnitable>(capi.World, pos);
        // IIgnitable wins over combustible props when a block has both.
        if (ignitableInterface != null)
        {
            return IgniteType.IIgnitable;
        }

        // B) Check if block has combustible props
        if (block.CombustibleProps != null && block.CombustibleProps.BurnDuration > 0)
        {
            return IgniteType.Combustible;
        }

        return IgniteType.None;
    }

    // Show warning on screen if fire-starting conditions not met
    private void ShowNotification(string key, string message)
    {
        if (config.EnableNotifications)
        {
            capi.TriggerIngameError(this, key, message);
        }
    }
}
