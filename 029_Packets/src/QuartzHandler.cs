/*
 * Runs the client side of lighting a fire with quartz by holding the mouse. A press on a non-crate
 * block that is ignitable or combustible, under sky, in the allowed hours and in suitable weather,
 * marks the mouse event handled. It then starts a held-lantern animation, an 8-second one-shot
 * hold timer and a self-rescheduling smoke timer. Both timers fire on thread-pool threads, so
 * their world work is queued onto the main thread, and each task checks cancellationRequested and
 * that its sender is still the live timer. Release cancels everything, and completion sends a
 * SetFirePacket with IsQuartz set.
 */
using System;
using System.Diagnostics;
using System.Timers;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

public class QuartzHandler
{
    private readonly ICoreClientAPI capi;
    private readonly FirestarterClient firestarterClient;
    private readonly QuartzFirestarterConfig config;

    /// <summary>
    /// Non-null only during a hold, and it blocks new presses until it is cleared.
    /// </summary>
    private System.Timers.Timer holdTimer;
    private System.Timers.Timer particleTimer;
    private BlockSelection currentBlockSelection;

    /// <summary>
    /// Also sets how fast the smoke intervals shrink and when the smoke stops.
    /// </summary>
    private double holdDuration = 8000; // Total duration for the action in ms
    private double particleInterval = 1000; // Initial interval for particles
    /// <summary>
    /// Adds up the smoke intervals emitted so far in the current hold.
    /// </summary>
    private double elapsedTime = 0;

    private bool isMouseUpHandled = false;
    /// <summary>
    /// Set on release and cleared on a valid press. The timer threads read it to drop work after a
    /// release.
    /// </summary>
    private bool cancellationRequested = false;
    public QuartzHandler(ICoreClientAPI api, FirestarterClient client, QuartzFirestarterConfig config)
    {
        capi = api;
        firestarterClient = client;
        this.config = config;
    }
    public bool HandleMouseDown(MouseEvent args)
    {
        // A press during a hold returns false and leaves the event unhandled.
        if (holdTimer != null) return false;
        currentBlockSelection = capi.World.Player?.CurrentBlockSelection;
        if (currentBlockSelection == null)
        {
            return false;
        }

        // Check if the block is a crate
        if (IsCrate(currentBlockSelection.Position))
        {
            return false;
        }
        // Check if the block is ignitable or combustible
        if (!IsIgnitableOrCombustible(currentBlockSelection.Position))
        {
            return false;
        }
        // Check environmental conditions
        if (!CheckSunAndWeatherConditions(currentBlockSelection.Position))
        {
            return false;
        }
        // Handle mouse-down logic for fire-starting
        args.Handled = true;
        isMouseUpHandled = false; // Reset the MouseUp guard
        cancellationRequested = false; // Reset cancellation flag

        StartAnimation();


        holdTimer = new System.Timers.Timer(holdDuration);
        holdTimer.Elapsed += OnHoldComplete;
        holdTimer.AutoReset = false;
        holdTimer.Start();

        // This does nothing if a particle timer is still alive.
        StartParticleEffects();

        capi.Logger.Debug("[QuartzHandler] Begin hold for fire-start with quartz.");
        return true;
    }
    public void HandleMouseUp()
    {
        if (isMouseUpHandled) return;

        isMouseUpHandled = true;
        cancellationRequested = true; // Mark as cancelled

        holdTimer?.Stop();
        holdTimer?.Dispose();
        holdTimer = null;

        StopParticleEffects();
        StopAnimation();
        capi.Logger.Debug("[QuartzHandler] Quartz ignition canceled by mouse-up.");
    }

    private void OnHoldComplete(object sender, ElapsedEventArgs e)
    {
        // This early check on the timer thread avoids queueing work after a release. The queued
        // task checks again because a release can arrive between the two.
        if (cancellationRequested)
        {
            capi.Logger.Debug("[QuartzHandler] OnHoldComplete triggered after cancellation. Ignoring.");
            return;
        }
        capi.Event.EnqueueMainThreadTask(() =>
        {
            // The sender check drops a timer that has already been replaced or released.
            if (cancellationRequested || holdTimer != sender) return;
            if (currentBlockSelection != null)
            {
                BlockPos position = currentBlockSelection.Position;
                capi.Logger.Debug($"[QuartzHandler] Sending quartz SetFirePacket for {position}.");

                var packet = new Packets.SetFirePacket
                {
                    PosX = position.X,
                    PosY = position.Y,
                    PosZ = position.Z,
                    IsQuartz = true
                };
                capi.Network.GetChannel("firestarter").SendPacket(packet);
            }
            StopParticleEffects();
            holdTimer?.Dispose();
            holdTimer = null;
            StopAnimation();
        }, "QuartzHoldComplete");
    }
    private void StartAnimation()
    {
        var entity = capi.World.Player?.Entity;
        if (entity == null) return;

        // This animation runs only on the local animation manager; no packet is sent for it.
        entity.AnimManager.StartAnimation("holdinglanternrighthand");
    }
    private void StopAnimation()
    {
        var entity = capi.World.Player?.Entity;
        if (entity == null) return;

        entity.AnimManager.StopAnimation("holdinglanternrighthand");

    }
    private void StartParticleEffects()
    {
        if (particleTimer != null) return;

        elapsedTime = 0;
        particleInterval = 1000; // Initial interval in ms
        particleTimer = new System.Timers.Timer(particleInterval);
        particleTimer.AutoReset = false;
        particleTimer.Elapsed += EmitSmokeParticles;
        particleTimer.Start();
    }
    private void StopParticleEffects()
    {
        particleTimer?.Stop();
        particleTimer?.Dispose();
        particleTimer = null;
    }
    /// <summary>
    /// Runs on a thread-pool thread. The spawn is queued for the main thread, and the interval
    /// arithmetic below runs here.
    /// </summary>
    private void EmitSmokeParticles(object sender, ElapsedEventArgs e)
    {
        if (currentBlockSelection == null || cancellationRequested)
        {
            StopParticleEffects();
            return;
        }
        // Marshal spawn call to main thread, while timer handles timing on background thread
        capi.Event.EnqueueMainThreadTask(() =>
        {
            var fireBlock = capi.World.GetBlock(new AssetLocation("fire"));
            if (fireBlock?.ParticleProperties != null && fireBlock.ParticleProperties.Length > 0)
            {
                // use the fire block's last particle definition as smoke
                var smokeParticle = fireBlock.ParticleProperties[^1].Clone();
                // Spawns one particle, cloned from the fire block's last particle definition, at
                // the block's top centre (+0.5, +1, +0.5).
                smokeParticle.basePos = currentBlockSelection.Position.ToVec3d().Add(.5, 1.0, .5);
                smokeParticle.Quantity.avg = 1;
                capi.World.SpawnParticles(smokeParticle);
            }
        }, "QuartzEmitSmokeParticles");



        elapsedTime += particleInterval;
        if (elapsedTime < holdDuration)
        {
            // The gap shrinks as the hold goes on: max(200, 1000 * (1 - elapsed / 8000)). After
            // the first tick, elapsed 1000 gives 875 ms, then elapsed 1875 gives about 766 ms,
            // reaching the 200 floor past elapsed 6400. Smoke stops once elapsed reaches 8000.
            particleInterval = Math.Max(200, 1000 * (1 - (elapsedTime / holdDuration)));
            double nextInterval = particleInterval;
            capi.Event.EnqueueMainThreadTask(() =>
            {
                // The timer is one-shot, so it is restarted here on the main thread. A cancelled
                // or replaced timer is not restarted, and nextInterval holds the value computed on
                // this tick.
                if (cancellationRequested || particleTimer != sender) return;
                particleTimer.Interval = nextInterval;
                particleTimer.Start();
            }, "QuartzRestartSmokeTimer");
        }
        else
        {
            StopParticleEffects();
        }

    }
    // Utility Methods
    private bool IsCrate(BlockPos pos)
    {
        var block = capi.World.BlockAccessor.GetBlock(pos);
        if (block == null) return false;
        return block.Code?.Path?.Contains("crate") ?? false;
    }
    private bool IsIgnitableOrCombustible(BlockPos pos)
    {
        var block = capi.World.BlockAccessor.GetBlock(pos);
        if (block == null) return false;
        // An IIgnitable block is accepted first; otherwise the block needs combustible properties
        // with a burn duration above 0.
        var ignitable = block.GetInterface<Vintagestory.GameContent.IIgnitable>(capi.World, pos);
        if (ignitable != null) return true;
        if (block.CombustibleProps != null && block.CombustibleProps.BurnDuration > 0) {
            return true;
        }
        return false;
    }
    private bool CheckSunAndWeatherConditions(BlockPos pos)
    {
        bool isExposedToSky = false;

        // The loop conditions stop both loops at the first exposed column of the 3x3 scan.
        for (int dx = -1; dx <= 1 && !isExposedToSky; dx++)
        {
            for (int dz = -1; dz <= 1 && !isExposedToSky; dz++)
            {
                BlockPos checkPos = pos.AddCopy(dx, 0, dz);
                int topSolidBlockY = capi.World.BlockAccessor.GetRainMapHeightAt(checkPos);
                if (checkPos.Y >= topSolidBlockY)
                {
                    isExposedToSky = true;
                }
            }
        }
        if (!isExposedToSky)
        {
            if (config.EnableNotifications)
            {
                capi.TriggerIngameError(this, "quartz-sunlight", "You need direct sunlight to start a fire with quartz!");
            }
            return false;
        }
        // Check if time of day is correct
        float hourOfDay = capi.World.Calendar.HourOfDay;
        // Both hour bounds are inclusive. The checks run in order and only the first failure shows
        // a message, and only if notifications are on.
        if (hourOfDay < config.StartHour || hourOfDay > config.EndHour)
        {
            if (config.EnableNotifications)
            {
                capi.TriggerIngameError(this, "quartz-time", "It's not the right time of day.");
            }
            return false;
        }
        // Check climate conditions
        var climate = capi.World.BlockAccessor.GetClimateAt(pos, EnumGetClimateMode.NowValues);
        // A null climate is reported as too cold.
        if (climate == null || climate.Temperature < config.MinTemperature)
        {
            if (config.EnableNotifications)
            {
                capi.TriggerIngameError(this, "quartz-temp", "It's too cold to start a fire!");
            }
            return false;
        }
        // Check rainfall
        if (config.CheckRain && climate.Rainfall > 0.1f) // Rainfall is between 0.0 and 1.0
        {
            if (config.EnableNotifications)
            {
                capi.TriggerIngameError(this, "quartz-rain", "It's too wet for the quartz method!");
            }
            return false;
        }
        // Check cloud density & brightness
        if (config.CheckClouds)
        {
            float cloudDensity = capi.Ambient.BlendedCloudDensity; // 0= clear sky, 1= overcast
            float cloudBrightness = capi.Ambient.BlendedCloudBrightness; //0 = Darker, 1 = Brighter
            // Either condition is enough to reject. For example, density 0.45 with brightness 0.35
            // fails on brightness.
            if (cloudDensity > .50f || cloudBrightness < .4f)
            {
                if (config.EnableNotifications)
                {
                    capi.TriggerIngameError(this, "quartz-clouds", "Too cloudy to focus sunlight!");
                }
                return false;
            }
        }
        // Check Wind
        if (config.CheckWind)
        {
            Vec3d windSpeed = capi.World.BlockAccessor.GetWindSpeedAt(pos);
            // Uses the same horizontal X and Z magnitude as the flint check. With X 0.3 and Z 0.4,
            // the result is 0.5, which passes.
            var wind = (float)Math.Sqrt(windSpeed.X * windSpeed.X + windSpeed.Z * windSpeed.Z);
            if (wind > .50f)
            {
                if (config.EnableNotifications)
                {
                    capi.TriggerIngameError(this, "quartz-wind", "It's too windy to light a fire!");
                }
                return false;
            }

        }
        return true;
    }
}
