/*
 * Drives the client-side blood effect from a game tick listener that Initialize registers and
 * OnEntityDespawn removes. Each tick checks the synced bleeding flag and, for a dead entity, a
 * grace window measured from the first tick that saw it dead. SpawnBlood then picks the quantity
 * and size by whether the entity is sprinting, the particle life by rain or water, and the colour
 * by rainbow, confetti or the configured RGBA. It emits one particle batch per tick. The config is
 * read again on every tick, so changed values apply at once, except the tick interval.
 */
using BloodTrail.src.Config;
using BloodTrail.src.Server;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace BloodTrail.src.Client;

/// <summary>
/// Client side of the blood trail: while the server-synced "isBleeding" flag is set (and for
/// BleedDurationAfterDeath seconds after death) it drops a batch of blood particles under the entity
/// every BleedTickInMS, shaped by Core.ConfigClient.
/// </summary>
public class EntityBleedingBehaviorParticles : EntityBehavior
{
    /// <summary>
    /// A value of -1 means no listener is registered.
    /// </summary>
    private long tickListenerId = -1;
    /// <summary>
    /// Holds the time of the first tick that saw the entity dead. It is cleared once the entity is
    /// alive again.
    /// </summary>
    private long? deathTimeMs;
    private int rainbowStep;

    public EntityBleedingBehaviorParticles(Entity entity) : base(entity) { }

    public override string PropertyName()
    {
        return "bleedingParticles";
    }

    public override void Initialize(EntityProperties properties, JsonObject attributes)
    {
        base.Initialize(properties, attributes);
        // Only the client registers the listener, and only once the config is loaded; the interval
        // is at least 1 ms.
        if (entity.World?.Side == EnumAppSide.Client && Core.ConfigClient != null)
        {
            tickListenerId = entity.World.RegisterGameTickListener(OnBleedTick, System.Math.Max(1, Core.ConfigClient.BleedTickInMS));
        }
    }

    private void OnBleedTick(float dt)
    {
        ConfigClient config = Core.ConfigClient;
        if (config == null || !entity.WatchedAttributes.GetBool(EntityBleedingBehavior.WA_isBleeding)) return;

        if (!entity.Alive)
        {
            deathTimeMs ??= entity.World.ElapsedMilliseconds;
            // With a BleedDurationAfterDeath of 5, blood stops 5000 ms after the first dead tick,
            // even though the bleeding flag stays set.
            if (entity.World.ElapsedMilliseconds - deathTimeMs.Value > config.BleedDurationAfterDeath * 1000) return;
        }
        else
        {
            deathTimeMs = null;
        }

        SpawnBlood(config);
    }

    private void SpawnBlood(ConfigClient config)
    {
        // The entity counts as running only when AffectedByRunning is set and it is both sprinting
        // and trying to move.
        bool running = config.AffectedByRunning && entity is EntityAgent agent && agent.Controls.Sprint && agent.Controls.TriesToMove;
        int min = running ? config.MinBloodParticleAmountRunning : config.MinBloodParticlesAmount;
        int max = running ? config.MaxBloodParticlesAmountRunning : config.MaxBloodParticlesAmount;
        float maxSize = running ? config.MaxBloodParticlesSizeRunning : config.MaxBloodParticlesSize;

        // Rain washes the blood away sooner, and so does water when DisappearInWater is set.
        float life = config.BloodDuration;
        var pos = entity.Pos.AsBlockPos;
        // An entity is rained on when rain falls in the local climate and the rain map height is
        // no higher than the entity's block.
        bool rainedOn = config.AffectedByRain
            && entity.World.BlockAccessor.GetClimateAt(pos).Rainfall > 0
            && entity.World.BlockAccessor.GetRainMapHeightAt(pos) <= pos.Y;
        if (rainedOn || (config.DisappearInWater && (entity.Swimming || entity.FeetInLiquid)))
        {
            life = config.BloodDurationUnderRain;
        }

        float spread = config.BloodSpread;
        // The quantity ranges from min to max. Drops start in a square of side 2 × spread, centred
        // on the entity at its feet height, and fall under gravity.
        var particles = new SimpleParticleProperties
        {
            MinQuantity = min,
            AddQuantity = System.Math.Max(0, max - min),
            Color = BloodColor(config),
            MinPos = new Vec3d(entity.Pos.X - spread, entity.Pos.Y, entity.Pos.Z - spread),
            AddPos = new Vec3d(2 * spread, 0, 2 * spread),
            MinVelocity = new Vec3f(0, -0.1f, 0),
            AddVelocity = new Vec3f(0, 0, 0),
            LifeLength = life,
            GravityEffect = 1f,
            MinSize = config.MinBloodParticlesSize,
            MaxSize = maxSize,
            ParticleModel = EnumParticleModel.Quad,
            WithTerrainCollision = true,
            // With BleedEffect the drops fade out over their life instead of vanishing at its end.
            OpacityEvolve = config.BleedEffect ? new EvolvingNatFloat(EnumTransformFunction.LINEAR, -255) : null
        };
        entity.World.SpawnParticles(particles);
    }

    private int BloodColor(ConfigClient config)
    {
        if (config.RainbowBlood) return MyColorUtil.GetRainbowColor(rainbowStep++, true);
        if (config.ConfettiBlood) return MyColorUtil.ConfettiColor();
        var c = config.BloodParticlesColor;
        // The vector components map as X red, Y green, Z blue and W alpha. Each 0..1 component is
        // scaled to 0..255 and packed as ARGB, so (0.5, 0, 0, 1) gives alpha 255 and red 127.
        int a = ToByte(c.W), r = ToByte(c.X), g = ToByte(c.Y), b = ToByte(c.Z);
        return (a << 24) | (r << 16) | (g << 8) | b;
    }

    private static int ToByte(float component) => (int)(GameMath.Clamp(component, 0f, 1f) * 255);

    public override void OnEntityDespawn(EntityDespawnData despawn)
    {
        base.OnEntityDespawn(despawn);
        if (tickListenerId != -1)
        {
            entity.World.UnregisterGameTickListener(tickListenerId);
            tickListenerId = -1;
        }
    }
}
