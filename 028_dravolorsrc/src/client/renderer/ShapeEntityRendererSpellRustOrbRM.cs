/*
 * Draws a spell projectile on the client as a single shader-driven quad that faces the camera, and
 * spawns particles around it. Each frame, OnRenderFrame picks element colours, size and spin from
 * the entity's code path, draws the quad with a shared shader and mesh, then runs frame-time
 * timers that emit surface, trail and fragment particles at the same size. The particle system
 * gets a spell name derived from the same code path. Once the entity is no longer alive the
 * renderer unregisters itself, and Dispose drops the reload-shapes handler added in the
 * constructor.
 */
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.modsystems;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer;

public class ShapeEntityRendererSpellRustOrbRM : EntityShapeRenderer, IRenderer, IDisposable
{
    /// <summary>
    /// Created in the constructor and used for every particle spawn; each spawn passes a spell name
    /// so the particle system can style it.
    /// </summary>
    public ParticleSystemRM ParticlesRM;

    /// <summary>
    /// Reused each frame as the model-view matrix, so drawing does not allocate a new matrix per
    /// frame.
    /// </summary>
    Matrixf matrixf;

    /// <summary>
    /// Accumulated animation time in seconds, wrapped at a fixed bound so it stays small; it feeds
    /// both the shader's u_time and the spin angle.
    /// </summary>
    float counter;

    /// <summary>
    /// Guards UnregisterRenderer so the death path in OnRenderFrame and Dispose can both call it
    /// without unregistering twice.
    /// </summary>
    bool rendererRegistered;

    public static string NAME { get; } = "ShapeEntityRendererSpellRustOrbRM";

    /// <summary>
    /// Vertical offset shared by the quad translation and the particle centre, so particles stay
    /// centred on the drawn orb.
    /// </summary>
    private double PosOffsetY { get; set; }
    /// <summary>
    /// These defaults only apply until the first rendered frame; OnRenderFrame overwrites all four
    /// intervals each frame.
    /// </summary>
    private float SurfaceParticleInterval = 0.2f;
    private float TrailParticleInterval = 0.1f;
    private float FragmentParticleIntervalMin = 0.2f;
    private float FragmentParticleIntervalMax = 0.5f;

    /// <summary>
    /// Per-stream accumulators of elapsed frame time in seconds, compared against the intervals
    /// above.
    /// </summary>
    private float surfaceParticleTimer;
    private float trailParticleTimer;
    private float fragmentParticleTimer;
    /// <summary>
    /// Randomised wait before the next fragment; the constructor's value comes from the default
    /// 0.2–0.5 range, later ones from the 0.1–0.2 range set each frame.
    /// </summary>
    private float nextFragmentParticleInterval;

    

    /// <summary>
    /// Quad mesh owned by the shader registry mod system and shared by all projectile renderers; it
    /// is not released in Dispose.
    /// </summary>
    MeshRef MeshRef
    {
        get
        {
            return dravolor.src.system.modsystems.ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
        }
    }

    IShaderProgram ShaderElementalProjectile => ModSystemShaderRegistryRM.ShaderElementalProjectile;

    private float Size { get; set; }

    /// <summary>
    /// Order within the AfterOIT stage this renderer registers for.
    /// </summary>
    public double RenderOrder { get { return 0.4; } }

    public int RenderRange { get { return 100; } }
    

    /// <summary>
    /// Registers for the AfterOIT stage so the additive-looking orb is drawn after the
    /// order-independent transparency pass.
    /// </summary>
    public ShapeEntityRendererSpellRustOrbRM(Entity entity, ICoreClientAPI api) : base(entity, api)
    {
        capi = api;
        matrixf = new Matrixf();
        capi.Event.RegisterRenderer(this, EnumRenderStage.AfterOIT, NAME);
        rendererRegistered = true;

        // Removed again in Dispose, so each renderer instance leaves no handler behind.
        api.Event.ReloadShapes += entity.MarkShapeModified;

        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();

        Size = 1.5f;
        PosOffsetY = 0.25;
        // Needs capi, which is assigned above, because it draws from capi.World.Rand.
        nextFragmentParticleInterval = GetNextFragmentParticleInterval();
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        // Skips all work until the player is ready, while the game is paused, or while the
        // player's head controller is missing.
        if (!capi.PlayerReadyFired) return;
        if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null) return;
        

        // These per-frame values override the constructor's defaults, so particle rates and the
        // zero vertical offset are set here and not in the constructor.
        SurfaceParticleInterval = 0.01f;
        TrailParticleInterval = 0.05f;
        FragmentParticleIntervalMin = 0.1f;
        FragmentParticleIntervalMax = 0.2f;

        PosOffsetY = 0;

        var camPos = capi.World.Player.Entity.CameraPos;
        EntityPos playerPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

        // A dead entity unregisters the renderer and returns before the active shader is stopped,
        // so there is nothing to restore.
        if (!entity.Alive)
        {
            UnregisterRenderer();
            return;
        }

        // The engine's shader active at this point is stopped while the orb shader runs and is
        // re-enabled at the end, so later drawing in this stage finds it in place.
        IShaderProgram prevShader = capi.Render.CurrentActiveShader;

       
        prevShader?.Stop();
        

        counter = GameMath.Mod(counter + deltaTime, 628.31855f);

        float spellSize = Size;

        // An entity whose watched "stuck" flag is true draws 0.25 larger before the element
        // multiplier; for example, 1.5 + 0.25 = 1.75, and at tier2 that gives 1.75 × 0.5 = 0.875.
        bool stuck = entity.WatchedAttributes.HasAttribute("stuck") &&
                     entity.WatchedAttributes.GetBool("stuck", false);

        if (stuck) spellSize += 0.25f;

        // The same scaled size is returned for the particle spawners, so particle offsets follow
        // the visible orb size.
        float renderedSize = RenderCurrentElementalProjectile(spellSize, playerPos);

        UpdateProjectileParticles(deltaTime, renderedSize);

        

        

        prevShader?.Use();
    }
    

    public override void Dispose()
    {
        UnregisterRenderer();
        capi.Event.ReloadShapes -= entity.MarkShapeModified;
        base.Dispose();
    }

    /// <summary>
    /// Left empty so the base shape renderer draws nothing in the opaque pass; the orb is visible
    /// only through the quad drawn in OnRenderFrame.
    /// </summary>
    public override void DoRender3DOpaque(float dt, bool isShadowPass)
    {
    }

    /// <summary>
    /// Chooses shader type, colours and tuning from substrings of the entity code path, draws the
    /// quad, and returns baseSize × sizeMultiplier. Elements are tested in order rust, fire, water,
    /// wind, earth, lightning, frost, nature, arcane, and the first match wins. A path with no
    /// match keeps the rust defaults declared below, with a multiplier of 1. Within an element, a
    /// tier match replaces the element's base multiplier. For example, "-water-tier1" gives 2.25
    /// and then 0.25, so 1.5 × 0.25 = 0.375.
    /// </summary>
    private float RenderCurrentElementalProjectile(float baseSize, EntityPos playerPos)
    {
        EProjectileShaderType projectileType = EProjectileShaderType.Rust;

        Vec3f primary = new Vec3f(0.72f, 0.2f, 0.045f);
        Vec3f secondary = new Vec3f(1.85f, 0.72f, 0.1f);
        Vec3f accent = new Vec3f(3.2f, 1.65f, 0.45f);

        float sizeMultiplier = 1.0f;
        float intensity = 1.0f;
        float distortionStrength = 1.0f;
        float rotationSpeed = 1.0f;

        string code = entity.Code.Path;

        if (code.Contains("-rust"))
        {
            projectileType = EProjectileShaderType.Rust;
            primary = new Vec3f(0.72f, 0.2f, 0.045f);
            secondary = new Vec3f(1.85f, 0.72f, 0.1f);
            accent = new Vec3f(3.2f, 1.65f, 0.45f);

            if (code.Contains("-tier1"))
            {
                sizeMultiplier = 0.25f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
            // The tier2 test runs after tier1 without an else, so a path containing both gets the
            // tier2 values.
            if (code.Contains("-tier2"))
            {
                sizeMultiplier = 0.5f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
        }
        else if (code.Contains("-fire"))
        {
            projectileType = EProjectileShaderType.Fire;
            primary = new Vec3f(3.2f, 0.015f, 0.002f);
            secondary = new Vec3f(4.0f, 0.55f, 0.01f);
            accent = new Vec3f(4.0f, 2.4f, 0.04f);

            if (code.Contains("-tier1"))
            {
                sizeMultiplier = 0.25f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
            if (code.Contains("-tier2"))
            {
                sizeMultiplier = 0.5f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
        }
        else if (code.Contains("-water"))
        {
            projectileType = EProjectileShaderType.Water;
            primary = new Vec3f(0.08f, 0.55f, 2.6f);
            secondary = new Vec3f(0.08f, 0.55f, 2.6f);
            accent = new Vec3f(1.85f, 3.75f, 4.0f);
            sizeMultiplier = 2.25f;
            distortionStrength = 1.15f;
            rotationSpeed = 1.5f;

            if (code.Contains("-tier1"))
            {
                sizeMultiplier = 0.25f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
            if (code.Contains("-tier2"))
            {
                sizeMultiplier = 0.5f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
        }
        else if (code.Contains("-wind"))
        {
            projectileType = EProjectileShaderType.Wind;
            primary = new Vec3f(0.7f, 0.85f, 0.95f);
            secondary = new Vec3f(2.2f, 2.75f, 3.15f);
            accent = new Vec3f(3.7f, 3.9f, 4.0f);
            sizeMultiplier = 2.4f;
            intensity = 0.88f;
            distortionStrength = 1.5f;
            rotationSpeed = 1.5f;

            if (code.Contains("-tier1"))
            {
                sizeMultiplier = 0.25f;
                intensity = 5;
                rotationSpeed = 10;
            }
            if (code.Contains("-tier2"))
            {
                sizeMultiplier = 0.5f;
                intensity = 5;
                rotationSpeed = 10;
            }
        }
        else if (code.Contains("-earth"))
        {
            projectileType = EProjectileShaderType.Earth;
            primary = new Vec3f(0.25f, 0.1f, 0.025f);
            secondary = new Vec3f(1.35f, 0.72f, 0.1f);
            accent = new Vec3f(0.38f, 0.08f, 0.015f);
            sizeMultiplier = 2.15f;
            rotationSpeed = 1.5f;

            if (code.Contains("-tier1"))
            {
                sizeMultiplier = 0.25f;
                intensity = 0.85f;
                rotationSpeed = 10;
            }
            if (code.Contains("-tier2"))
            {
                sizeMultiplier = 0.5f;
                intensity = 0.85f;
                rotationSpeed = 10;
            }
        }
        else if (code.Contains("-lightning"))
        {
            projectileType = EProjectileShaderType.Lightning;
            primary = new Vec3f(2.1f, 1.5f, 0.02f);
            secondary = new Vec3f(4.0f, 3.6f, 0.1f);
            accent = new Vec3f(4.0f, 4.0f, 4.0f);
            sizeMultiplier = 2.1f;
            intensity = 1.3f;
            rotationSpeed = 1.5f;

            if (code.Contains("-tier1"))
            {
                sizeMultiplier = 0.25f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
            if (code.Contains("-tier2"))
            {
                sizeMultiplier = 0.5f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
        }
        else if (code.Contains("-frost"))
        {
            projectileType = EProjectileShaderType.Frost;
            primary = new Vec3f(0.45f, 1.05f, 2.1f);
            secondary = new Vec3f(0.1f, 1.8f, 2.8f);
            accent = new Vec3f(1.3f, 2.9f, 3.4f);
            sizeMultiplier = 2.3f;
            rotationSpeed = 1.5f;

            if (code.Contains("-tier1"))
            {
                sizeMultiplier = 0.25f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
            if (code.Contains("-tier2"))
            {
                sizeMultiplier = 0.5f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
        }
        else if (code.Contains("-nature"))
        {
            projectileType = EProjectileShaderType.Nature;
            primary = new Vec3f(0.08f, 1.2f, 0.18f);
            secondary = new Vec3f(0.35f, 2.2f, 0.3f);
            accent = new Vec3f(1.1f, 2.6f, 0.4f);
            sizeMultiplier = 1.9f;
            rotationSpeed = 1.5f;

            if (code.Contains("-tier1"))
            {
                sizeMultiplier = 0.25f;
                intensity = 0.75f;
                rotationSpeed = 10;
            }
            if (code.Contains("-tier2"))
            {
                sizeMultiplier = 0.5f;
                intensity = 0.75f;
                rotationSpeed = 10;
            }
        }
        else if (code.Contains("-arcane"))
        {
            projectileType = EProjectileShaderType.Arcane;
            primary = new Vec3f(0.22f, 0.0f, 0.42f);
            secondary = new Vec3f(0.8f, 0.1f, 1.75f);
            accent = new Vec3f(2.3f, 1.2f, 3.4f);
            sizeMultiplier = 2.1f;
            distortionStrength = 1.2f;
            rotationSpeed = 1.5f;

            if (code.Contains("-tier1"))
            {
                sizeMultiplier = 0.25f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
            if (code.Contains("-tier2"))
            {
                sizeMultiplier = 0.5f;
                intensity = 1.15f;
                rotationSpeed = 10;
            }
        }

        float renderedSize = baseSize * sizeMultiplier;

        // Intensity and distortion stay at 1 unless the element or tier sets them; for example,
        // wind tier1 raises intensity to 5.
        RenderElementalProjectile(
            projectileType,
            renderedSize,
            primary,
            secondary,
            accent,
            intensity,
            distortionStrength,
            rotationSpeed,
            playerPos
        );

        return renderedSize;
    }

    /// <summary>
    /// Draws one alpha-blended quad with depth writes off, then restores blending and the depth
    /// mask. It returns early and draws nothing if either the shared shader or the shared mesh is
    /// not yet available.
    /// </summary>
    private void RenderElementalProjectile(
        EProjectileShaderType projectileType,
        float projectileSize,
        Vec3f primaryColor,
        Vec3f secondaryColor,
        Vec3f accentColor,
        float intensity,
        float distortionStrength,
        float rotationSpeed,
        EntityPos playerPos
    )
    {
        IShaderProgram shader = ShaderElementalProjectile;
        MeshRef quadMeshRef = MeshRef;

        if (shader == null || quadMeshRef == null) return;

        capi.Render.GLDepthMask(false);
        capi.Render.GlToggleBlend(true, EnumBlendMode.Standard);

        shader.Use();

        int fw = capi.Render.FrameWidth;
        int fh = capi.Render.FrameHeight;

        shader.Uniform("projectileType", (int)projectileType);
        shader.Uniform("projectileSize", projectileSize);
        shader.Uniform("projectilePrimaryColor", primaryColor);
        shader.Uniform("projectileSecondaryColor", secondaryColor);
        shader.Uniform("projectileAccentColor", accentColor);
        shader.Uniform("u_time", counter);
        // Per-entity seed in 0–9999 taken from the entity id; for example, id 123456 gives 3456,
        // so orbs drawn at the same time do not animate in lockstep.
        shader.Uniform("entitySeed", (float)(entity.EntityId % 10000));
        shader.Uniform("intensity", intensity);
        shader.Uniform("distortionStrength", distortionStrength);
        shader.Uniform("rgbaFogIn", capi.Render.FogColor);
        shader.Uniform("fogMinIn", 0.0f);
        shader.Uniform("fogDensityIn", 0.0f);
        // Reciprocal frame size; for example, a 1920×1080 frame gives (1/1920, 1/1080). The shader
        // also receives the primary frame buffer's colour texture.
        shader.Uniform("invFrameSize", new Vec2f(1.0f / fw, 1.0f / fh));

        shader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
        shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

        matrixf.Identity();

        // Position is taken relative to the player's position, to match the origin-based camera
        // matrix and keep float precision far from the world origin.
        float posX = (float)(entity.Pos.X - playerPos.X);
        float posY = (float)(entity.Pos.Y - playerPos.Y);
        float posZ = (float)(entity.Pos.Z - playerPos.Z);

        matrixf.Translate(posX, posY + PosOffsetY, posZ);
        matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

        // Keep it as a camera-facing billboard.
        matrixf.Values[0] = 1.0f;
        matrixf.Values[1] = 0.0f;
        matrixf.Values[2] = 0.0f;
        matrixf.Values[4] = 0.0f;
        matrixf.Values[5] = 1.0f;
        matrixf.Values[6] = 0.0f;
        matrixf.Values[8] = 0.0f;
        matrixf.Values[9] = 0.0f;
        matrixf.Values[10] = 1.0f;

        // The spin is wrapped into 0..2π and applied in the screen plane after billboarding; for
        // example, counter 1.0 at speed 10 gives 10 mod 2π ≈ 3.717 radians.
        float spin = GameMath.Mod(
            counter * rotationSpeed * 1,
            GameMath.TWOPI
        );
        matrixf.RotateZ(spin);

        shader.UniformMatrix("modelViewMatrix", matrixf.Values);
        // Unlike the translation, this omits PosOffsetY.
        shader.Uniform("worldPos", new Vec4f(posX, posY, posZ, 0.0f));

        capi.Render.RenderMesh(quadMeshRef);

        shader.Stop();

        capi.Render.GlToggleBlend(false);
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Each stream fires at most once per call. The surface and trail timers subtract their
    /// interval so the leftover time carries over; for example, with a 0.01 interval and a 0.016
    /// frame, the timer keeps 0.006. When frames are longer than the interval, that leftover keeps
    /// growing and the stream fires every frame. The fragment timer resets to zero and draws a new
    /// random wait.
    /// </summary>
    private void UpdateProjectileParticles(float deltaTime, float renderedSize)
    {
        surfaceParticleTimer += deltaTime;
        trailParticleTimer += deltaTime;
        fragmentParticleTimer += deltaTime;

        if (surfaceParticleTimer >= SurfaceParticleInterval)
        {
            surfaceParticleTimer -= SurfaceParticleInterval;
            SpawnProjectileSurfaceParticles(renderedSize);
        }

        if (trailParticleTimer >= TrailParticleInterval)
        {
            trailParticleTimer -= TrailParticleInterval;
            SpawnProjectileTrailParticles(renderedSize);
        }

        if (fragmentParticleTimer >= nextFragmentParticleInterval)
        {
            fragmentParticleTimer = 0f;
            nextFragmentParticleInterval = GetNextFragmentParticleInterval();
            SpawnProjectileFragmentParticle(renderedSize);
        }
    }

    /// <summary>
    /// Places one particle on a sphere of radius renderedSize × 0.25 around the centre, drifting
    /// outward along the same direction; for example, size 0.875 gives a radius of about 0.219.
    /// </summary>
    private void SpawnProjectileSurfaceParticles(float renderedSize)
    {
        Vec3d center = GetProjectileParticleCenter();

        Vec3d radialDir = GetRandomUnitVector();
        double surfaceDistance = renderedSize * 0.25f;

        Vec3d spawnPos = center.AddCopy(
            radialDir.X * surfaceDistance,
            radialDir.Y * surfaceDistance,
            radialDir.Z * surfaceDistance
        );

        Vec3f drift = new Vec3f(
            (float)radialDir.X * 0.008f,
            (float)radialDir.Y * 0.008f,
            (float)radialDir.Z * 0.008f
        );

        ParticlesRM.SpawnParticleEntityProjectileSurfaceRM(
            entity.World,
            spawnPos,
            drift,
            GetCurrentProjectileSpellName()
        );
    }

    private void SpawnProjectileTrailParticles(float renderedSize)
    {
        // A stuck projectile gets no trail.
        bool stuck = entity.WatchedAttributes.GetBool("stuck", false);
        if (stuck) return;

        Vec3d center = GetProjectileParticleCenter();
        Vec3d backward = GetProjectileBackwardDirection();

        // A projectile with no measurable motion has no backward direction, so no trail particle
        // is spawned.
        if (backward.LengthSq() < 0.000001)
        {
            return;
        }

        double trailDistance = renderedSize * 0.12f;

        Vec3d spawnPos = center.AddCopy(
            backward.X * trailDistance,
            backward.Y * trailDistance,
            backward.Z * trailDistance
        );

        // The scatter sphere, 0.75 × size, is much wider than the 0.12 × size backward offset, so
        // trail particles spread around and behind the orb.
        Vec3d trailScatter = GetRandomPointInsideSphere(renderedSize * 0.75f);
        spawnPos.Add(trailScatter.X, trailScatter.Y, trailScatter.Z);

        Vec3f drift = new Vec3f(0f, 0f, 0f);

        ParticlesRM.SpawnParticleEntityProjectileTrailRM(
            entity.World,
            spawnPos,
            drift,
            GetCurrentProjectileSpellName()
        );
    }

    /// <summary>
    /// When the projectile is not moving, the backward direction is zero, so the drift comes only
    /// from the random 0.008 outward component.
    /// </summary>
    private void SpawnProjectileFragmentParticle(float renderedSize)
    {
        Vec3d center = GetProjectileParticleCenter();
        Vec3d backward = GetProjectileBackwardDirection();
        Vec3d randomDir = GetRandomUnitVector();

        double ejectDistance = renderedSize * 0.22f;

        Vec3d spawnPos = center.AddCopy(
            randomDir.X * ejectDistance,
            randomDir.Y * ejectDistance,
            randomDir.Z * ejectDistance
        );

        Vec3f drift = new Vec3f(
            (float)((backward.X * 0.012) + (randomDir.X * 0.008)),
            (float)((backward.Y * 0.012) + (randomDir.Y * 0.008)),
            (float)((backward.Z * 0.012) + (randomDir.Z * 0.008))
        );

        ParticlesRM.SpawnParticleEntityProjectileFragmentRM(
            entity.World,
            spawnPos,
            drift,
            GetCurrentProjectileSpellName()
        );
    }

    private Vec3d GetProjectileParticleCenter()
    {
        return entity.Pos.XYZ.AddCopy(0, PosOffsetY, 0);
    }

    /// <summary>
    /// Samples the cube [-1,1]³ and rejects vectors with squared length below 0.001 before
    /// normalising, so normalising never divides by a near-zero length.
    /// </summary>
    private Vec3d GetRandomUnitVector()
    {
        Vec3d v = new Vec3d(
            capi.World.Rand.NextDouble() * 2.0 - 1.0,
            capi.World.Rand.NextDouble() * 2.0 - 1.0,
            capi.World.Rand.NextDouble() * 2.0 - 1.0
        );

        while (v.LengthSq() < 0.001)
        {
            v = new Vec3d(
                capi.World.Rand.NextDouble() * 2.0 - 1.0,
                capi.World.Rand.NextDouble() * 2.0 - 1.0,
                capi.World.Rand.NextDouble() * 2.0 - 1.0
            );
        }

        v.Normalize();
        return v;
    }

    private Vec3d GetRandomPointInsideSphere(double radius)
    {
        Vec3d dir = GetRandomUnitVector();
        // The cube root of a uniform number spreads points evenly through the volume instead of
        // clustering them at the centre; for example, a draw of 0.125 gives 0.5 × radius.
        double dist = Math.Pow(capi.World.Rand.NextDouble(), 1.0 / 3.0) * radius;
        return dir.Mul(dist);
    }

    /// <summary>
    /// Returns the unit vector opposite the entity's motion, or a zero vector when the squared
    /// speed is below 1e-6; callers must handle the zero case.
    /// </summary>
    private Vec3d GetProjectileBackwardDirection()
    {
        Vec3d backward = new Vec3d(
            -entity.Pos.Motion.X,
            -entity.Pos.Motion.Y,
            -entity.Pos.Motion.Z
        );

        if (backward.LengthSq() < 0.000001)
        {
            return new Vec3d(0, 0, 0);
        }

        backward.Normalize();
        return backward;
    }

    /// <summary>
    /// Linear interpolation between the current min and max; for example, min 0.1, max 0.2 and a
    /// draw of 0.5 give 0.15 seconds.
    /// </summary>
    private float GetNextFragmentParticleInterval()
    {
        float random01 = (float)capi.World.Rand.NextDouble();
        return FragmentParticleIntervalMin
            + (FragmentParticleIntervalMax - FragmentParticleIntervalMin) * random01;
    }

    /// <summary>
    /// Fire is tested first and rust is the fallback, which is a different order from the element
    /// selection in RenderCurrentElementalProjectile. The tier in the code path is not consulted
    /// here.
    /// </summary>
    private string GetCurrentProjectileSpellName()
    {
        string code = entity.Code.Path;

        if (code.Contains("-fire")) return ESpellNames.fireball1.ToString();
        if (code.Contains("-water")) return ESpellNames.aquaburst1.ToString();
        if (code.Contains("-wind")) return ESpellNames.aeroblast1.ToString();
        if (code.Contains("-earth")) return ESpellNames.stonefist1.ToString();
        if (code.Contains("-lightning")) return ESpellNames.thunderbolt1.ToString();
        if (code.Contains("-frost")) return ESpellNames.coldsnap1.ToString();
        if (code.Contains("-nature")) return ESpellNames.wealdburst1.ToString();
        if (code.Contains("-arcane")) return ESpellNames.shadowbolt1.ToString();

        return ESpellNames.rustorb1.ToString();
    }

    private void UnregisterRenderer()
    {
        if (!rendererRegistered)
        {
            return;
        }

        capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterOIT);
        rendererRegistered = false;
    }
    /// <summary>
    /// Maps a 0–255 channel onto 0..maxValue; for example, 128 with a max of 4 gives about 2.008.
    /// </summary>
    private float convertRGBToFloat(int rgbValue, float maxValue)
    {
        return (float)((rgbValue / 255.0f) * maxValue);
    }
}
