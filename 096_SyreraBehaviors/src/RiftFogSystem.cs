using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace SyreraBehaviors;

/// <summary>
/// Client-side renderer that computes one set of rift-fog values per frame
/// from the nearest registered spire: fog density and colour ease toward
/// full strength inside that spire's radius, and ambient particles are
/// spawned around the player while the fog is present.
/// </summary>
public class RiftFogSystem : IRenderer, IDisposable
{
    private const string FogKey = "syrera:rifts-globalfog";

    // Every live IRiftFogSource; dead entries are dropped each frame.
    private readonly List<IRiftFogSource> spires = new();

    // 0 = fog snaps to its computed strength; >0 = settle time constant.
    private float globalFadeSeconds = 5f;
    private float particleSpawnInterval = 0.08f;

    private readonly ICoreClientAPI capi;
    private AmbientModifier? fogAmbient;
    private float fogStrength;
    private float particleStrength;
    private float particleTimer;
    private SimpleParticleProperties? fogParticles;
    private bool started;

    // Reusable per-frame arrays (copied into fogAmbient, never retained).
    private readonly float[] fogColor = new float[4];
    private readonly float[] ambColor = new float[4];

    public double RenderOrder => 1.0;
    public int RenderRange => 999999;

    public RiftFogSystem(ICoreClientAPI capi)
    {
        this.capi = capi ?? throw new ArgumentNullException(nameof(capi));
    }

    public void Start()
    {
        if (started) return;

        fogAmbient = new AmbientModifier
        {
            AmbientColor = new WeightedFloatArray(new float[] { 0f, 0f, 0f, 1f }, 0f),
            FogColor = new WeightedFloatArray(new float[] { 0f, 0f, 0f, 1f }, 0f),
            FogDensity = new WeightedFloat(0f, 0f)
        }.EnsurePopulated();

        fogParticles = new SimpleParticleProperties
        {
            ParticleModel = EnumParticleModel.Quad,
            MinSize      = 0.4f,
            MaxSize      = 0.75f,
            GravityEffect = -0.5f,
            LifeLength   = 1.4f,
            WithTerrainCollision = false,
            ShouldDieInLiquid = true,
            MinVelocity  = new Vec3f(-0.3f, 0.6f, -0.3f),
            AddVelocity  = new Vec3f(0f, 0.4f, 0f),
            MinQuantity  = 1f,
            AddQuantity  = 2f,
            SelfPropelled = true,
            Color = ColorUtil.ToRgba(150, 50, 25, 30)
        };

        capi.Event.RegisterRenderer(this, EnumRenderStage.Before, FogKey);
        started = true;
    }

    /// <summary>
    /// Adds a spire to the live-spire set. Idempotent.
    /// </summary>
    public void RegisterSpire(IRiftFogSource spire)
    {
        if (spire != null && !spires.Contains(spire)) spires.Add(spire);
    }

    /// <summary>
    /// Removes a spire from the live-spire set.
    /// </summary>
    public void UnregisterSpire(IRiftFogSource spire)
    {
        if (spire != null) spires.Remove(spire);
    }

    public void OnRenderFrame(float dt, EnumRenderStage stage)
    {
        if (!started || capi?.World?.Player?.Entity == null)
        {
            return;
        }

        // Nearest live spire; sources without an Api are dropped.
        var eyePos = capi.World.Player.Entity.Pos;
        double best = double.MaxValue;
        IRiftFogSource? nearest = null;
        // Walks backwards so RemoveAt on a dropped source does not skip the next entry.
        for (int i = spires.Count - 1; i >= 0; i--)
        {
            var spire = spires[i];
            if (spire == null || spire.Api == null) { spires.RemoveAt(i); continue; }
            // Distance is measured to a point 0.5 into the block and 1 above it, roughly the
            // spire's top centre rather than its corner.
            double d = eyePos.XYZ.DistanceTo(spire.Pos.ToVec3d().Add(0.5, 1, 0.5));
            if (d < best) { best = d; nearest = spire; }
        }

        // Target = 1 inside the spire's radius, 0 outside, one global
        // settle toward it.
        float target = 0f;
        float range = 0f;
        float density = 0.035f;
        // Fallback density and colour when no spire is registered; with target 0 they only matter
        // while existing fog fades out.
        float r = 0.52f, g = 0.45f, b = 0.44f;
        if (nearest != null)
        {
            // Clamped to a small positive value so best / range below can never divide by zero.
            range = Math.Max(0.001f, nearest.Radius);
            density = nearest.FogDensity;
            r = nearest.FogColor[0];
            g = nearest.FogColor[1];
            b = nearest.FogColor[2];
            if (best < range) target = 1f;
        }

        // Frame-rate-based easing: at 60 fps and 5 s, t is about 0.0033 per frame, so fog covers
        // about 63% of the gap in roughly 5 s.
        float t = globalFadeSeconds <= 0f
            ? 1f
            : GameMath.Clamp(dt / globalFadeSeconds, 0f, 1f);
        fogStrength = GameMath.Lerp(fogStrength, target, t);

        particleStrength = fogStrength;

        // distance gradient: denser toward spire center
        float effDensity = density;
        if (nearest != null && best < range)
        {
            // Density grows linearly toward the centre: at half the radius distRatio is 0.5, so
            // density is 1.5 times the base; at the centre it is 2 times.
            float distRatio = 1f - (float)(best / range);
            effDensity = density * (1f + distRatio) * fogStrength;
        }
        else
        {
            effDensity = density * fogStrength;
        }

        ApplyFog(effDensity, r, g, b, fogStrength);
        SpawnAmbientParticles(dt, particleStrength, nearest, capi.World.Player.Entity, best, range);
    }

    private void ApplyFog(float density, float r, float g, float b, float strength)
    {
        // Fog is not removed at zero strength; all weights are set to zero while the modifier
        // stays under FogKey.
        if (strength <= 0f)
        {
            fogAmbient!.FogDensity.Value = 0f;
            fogAmbient!.FogDensity.Weight = 0f;
            fogAmbient!.FogColor.Weight = 0f;
            fogAmbient!.AmbientColor.Weight = 0f;
            // Keep the key registered with zero weight rather than removing it.
            try { capi.Ambient.CurrentModifiers[FogKey] = fogAmbient; }
            catch { /* best-effort: never let a re-set drop a render frame */ }
            return;
        }

        fogColor[0] = r;
        fogColor[1] = g;
        fogColor[2] = b;
        fogColor[3] = 1f;
        ambColor[0] = r;
        ambColor[1] = g;
        ambColor[2] = b;
        ambColor[3] = 1f;

        fogAmbient!.FogDensity.Value = density;
        fogAmbient!.FogDensity.Weight = strength;
        fogAmbient!.FogColor.Value = fogColor;
        fogAmbient!.FogColor.Weight = strength;
        fogAmbient!.AmbientColor.Value = ambColor;
        fogAmbient!.AmbientColor.Weight = strength;

        try
        {
            capi.Ambient.CurrentModifiers[FogKey] = fogAmbient;
        }
        catch
        {
            // Modifier may have been removed concurrently; next frame fixes it.
        }
    }

    private void SpawnAmbientParticles(float dt, float strength, IRiftFogSource? spire, Entity player, double dist, float radius)
    {
        if (strength < 0.02f || player == null || spire == null)
        {
            return;
        }

        particleTimer += dt;
        // Spawning is throttled to once per 0.08 s no matter the frame rate; the timer resets to
        // zero, so leftover time is dropped.
        if (particleTimer < particleSpawnInterval) return;
        particleTimer = 0f;

        var rand = capi.World.Rand;
        float r = radius;
        // Base spawn count scaled by fog strength and the per-spire
        // particle-density attribute.
        int count = (int)Math.Ceiling(
            10f * strength * spire.ParticleDensity);

        while (count-- > 0)
        {
            // Offsets fill a cube of side 2 × radius centred on the player, not on the spire.
            float dx = (float)rand.NextDouble() * r * 2f - r;
            float dy = (float)rand.NextDouble() * r * 2f - r;
            float dz = (float)rand.NextDouble() * r * 2f - r;
            Vec3d target = player.Pos.XYZ.OffsetCopy(dx, dy, dz);
            BlockPos pos = new((int)target.X, (int)target.Y, (int)target.Z);

            if (capi.World.BlockAccessor.IsValidPos(pos))
            {
                fogParticles!.MinPos = target;
                // Quantity is overwritten here, so the 1 to 3 range set in Start never takes
                // effect after the first spawn.
                fogParticles!.MinQuantity = 0.5f;
                fogParticles!.AddQuantity = 0f;
                try { capi.World.SpawnParticles(fogParticles); }
                catch { /* exceptions in particle start must not break frame */ }
            }
        }
    }

    public void Dispose()
    {
        // Cleanup is best-effort; each step is guarded so a failed unregister does not skip
        // removing the fog modifier.
        try { capi.Event.UnregisterRenderer(this, EnumRenderStage.Before); }
        catch { }
        try { capi.Ambient.CurrentModifiers.Remove(FogKey); }
        catch { }
    }
}
