using AdAstra.Celestial;
using AdAstra.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using System;
using System.Collections.Generic;
using System.Reflection;
using Matrix4 = OpenTK.Mathematics.Matrix4;
using Quaternion = OpenTK.Mathematics.Quaternion;
using Vector3 = OpenTK.Mathematics.Vector3;
using Vector4 = OpenTK.Mathematics.Vector4;

namespace AdAstra.Rendering;

public partial class ConstellationSkyRenderer : IRenderer, IDisposable
{
    private void RenderCometObjectsUsingSunContract(
        IReadOnlyCollection<VisibleCelestialObject> celestialObjects,
        float visibilityFactor,
        SkyFrame skyFrame,
        double observerLatitudeRad,
        double localSiderealRad,
        double playerX,
        double playerY,
        double playerZ,
        object sunMoonRenderer)
    {
        var comets = new List<VisibleCelestialObject>();
        foreach (VisibleCelestialObject visibleObject in celestialObjects)
        {
            // Comets with a period of zero or less are never drawn here, whatever their motion
            // model.
            if ((visibleObject.Definition.MotionModel == CelestialMotionModel.CometOrbital ||
                 visibleObject.Definition.MotionModel == CelestialMotionModel.CometGeocentric) &&
                visibleObject.Definition.CometOrbitalPeriodDays > 0f)
            {
                comets.Add(visibleObject);
            }
        }
        if (comets.Count == 0)
        {
            return;
        }

        IClientGameCalendar calendar = capi.World.Calendar;
        double totalDays = calendar.TotalDays;
        Vec3d sunCenter = new Vec3d(playerX, playerY, playerZ);
        Vec3f sunPositionAbsolute = calendar.GetSunPosition(sunCenter, totalDays);
        float sunPositionAbsoluteLength = sunPositionAbsolute.Length();
        // If the sun vector has no length, straight up is used so the tail math below never
        // divides by zero.
        Vec3f sunPosition = sunPositionAbsoluteLength > 1e-6f
            ? new Vec3f(
                sunPositionAbsolute.X / sunPositionAbsoluteLength,
                sunPositionAbsolute.Y / sunPositionAbsoluteLength,
                sunPositionAbsolute.Z / sunPositionAbsoluteLength)
            : new Vec3f(0f, 1f, 0f);

        MeshRef? quadMeshRef = GetSunMoonQuadMeshRef(sunMoonRenderer) ?? GetCelestialQuadMeshRef(sunMoonRenderer);
        MeshRef quadRef = quadMeshRef!;
        IStandardShaderProgram shader = capi.Render.StandardShader;
        float skyDistance = MathF.Max(1f, ConfigLoader.Internal.StellarCelestialPlacementDistance);
        int imageSize = GetSunMoonImageSize(sunMoonRenderer);
        // Wrapping at 1,000,000 ms restarts the clock every 1000 s, so the float seconds keep
        // enough precision for the twinkle sine. The phase jumps once per wrap.
        float timeSeconds = (capi.World.ElapsedMilliseconds % 1000000) / 1000f;
        long tickElapsedMs = capi.World.ElapsedMilliseconds;
        // The first call has no previous tick, so particles do not advance on that frame rather
        // than jumping by the whole elapsed time.
        float tickDeltaSeconds = lastCometParticleTickMs > 0L
            ? (tickElapsedMs - lastCometParticleTickMs) / 1000f
            : 0f;
        lastCometParticleTickMs = tickElapsedMs;
        // Capping at 0.5 s means a long stall moves a particle with a 4 s lifetime at most 1/8 of
        // the tail instead of flushing it to respawn.
        if (tickDeltaSeconds > 0.5f)
        {
            tickDeltaSeconds = 0.5f; // guard against frame hitches
        }

        // Blend, cull and depth state changed here is restored in the outer finally, even if a
        // draw throws.
        capi.Render.GlToggleBlend(true, EnumBlendMode.Standard);
        capi.Render.GlDisableCullFace();
        capi.Render.GLDisableDepthTest();
        try
        {
            foreach (VisibleCelestialObject visibleObject in comets)
            {
                CelestialObjectDefinition comet = visibleObject.Definition;

                // Resolve the head's direction through the same pipeline as the
                // other celestial objects, matching this comet's motion model.
                ResolveCelestialWorldDirection(
                    visibleObject,
                    skyFrame,
                    observerLatitudeRad,
                    localSiderealRad,
                    playerX,
                    playerY,
                    playerZ,
                    out double headDirX,
                    out double headDirY,
                    out double headDirZ);
                // Heads slightly below the horizon (y down to -0.04) still draw, so a comet does
                // not pop out exactly at the horizon line.
                if (headDirY < -0.04)
                {
                    continue;
                }

                // Resolve visibility the same way ComputeVisibleCelestialObjects
                // does so the tail fades in sync with the magnitude-based
                // object-visibility filter.
                float magnitude;
                float tailScale;
                float visibilityFade;
                if (comet.MotionModel == CelestialMotionModel.CometGeocentric)
                {
                    ComputeCometGeocentricState(
                        comet,
                        totalDays,
                        out _,
                        out _,
                        out double geocentricRawR,
                        out double geocentricNormalizedR);
                    // Magnitude interpolates from the perigee magnitude to the
                    // apogee magnitude along the normalized distance.
                    magnitude = (float)(
                        comet.Magnitude +
                        (comet.CometApogeeMagnitude - comet.Magnitude) * geocentricNormalizedR);
                    // Tail scale uses q/r, largest at perigee.
                    // Clamp eccentricity off the singular value so the
                    // pericenter distance q = 1 - e stays positive.
                    double geocentricEccentricity = GameMath.Clamp(comet.CometEccentricity, 0f, 0.999f);
                    double geocentricPericenter = Math.Max(1e-3, geocentricRawR);
                    // At perigee rawR = 1 - e, so the tail scale is 1 there. With e = 0.5 it falls
                    // from 1 at perigee (rawR 0.5) to about 0.33 at apogee (rawR 1.5).
                    tailScale = (float)((1.0 - geocentricEccentricity) / geocentricPericenter);
                    visibilityFade = 1f;
                }
                else
                {
                    double heliocentricDistance = ComputeCometOrbitals(comet, totalDays).HeliocentricDistance;
                    // The distance is relative to perihelion, so the scale is 1 at perihelion and
                    // falls with the inverse square. With e = 0.5, aphelion gives r/q = 3 and a
                    // scale of 1/9.
                    tailScale = (float)(1.0 / (heliocentricDistance * heliocentricDistance));
                    visibilityFade = ComputeCometVisibilityFade(comet, totalDays);
                    magnitude = comet.Magnitude;
                }
                // Geocentric comets already carry distance in their interpolated magnitude, so
                // only orbital comets are also dimmed by tailScale. The result is capped at 2.5.
                float intensity = GameMath.Clamp(
                    (float)Math.Pow(10.0, -0.4 * magnitude) *
                    ConfigLoader.Internal.CelestialObjectBrightnessMultiplier *
                    (comet.MotionModel == CelestialMotionModel.CometGeocentric ? 1f : tailScale),
                    0f,
                    2.5f);
                float sunAngleDeg = ComputeSunAngleDeg(headDirX, headDirY, headDirZ, sunPosition);
                float magnitudeVisibility = ResolveMagnitudeVisibility(visibilityFactor, sunAngleDeg, magnitude) * visibilityFade;
                // Comets whose combined brightness would be imperceptible are skipped before any
                // texture or GL work. This also skips their tail.
                if (intensity * magnitudeVisibility < 0.005f)
                {
                    continue;
                }

                // ------ Comet head: through the Sun-shader contract ------
                var headColor = ResolveCelestialObjectColor(comet, System.Math.Max(0.5f, intensity));
                headColor.A = GameMath.Clamp(
                    System.Math.Max(headColor.A, intensity * 0.5f) * magnitudeVisibility * comet.Opacity,
                    0f,
                    1f);
                float headSizeDegrees =
                    ResolveCelestialWorldSizeFromDegrees(
                        ResolveCelestialObjectAngularSizeDegrees(comet),
                        skyDistance) *
                    ConfigLoader.Config.CelestialBillboardSizeMultiplier;
                // A floor keeps very small or zero angular sizes visible as a tiny sprite.
                headSizeDegrees = System.Math.Max(0.0025f, headSizeDegrees);
                string headTexturePath = !string.IsNullOrWhiteSpace(comet.CometHeadTexturePath)
                    ? comet.CometHeadTexturePath
                    : ResolveCelestialObjectTexturePath(comet);
                int headTextureId = GetTextureId(headTexturePath);
                if (headTextureId == 0)
                {
                    headTextureId = GetTextureId(ConfigLoader.Internal.DefaultStarTexturePath());
                }

                if (headTextureId != 0)
                {
                    BuildSunStyleModelMatrix(
                        headDirX,
                        headDirY,
                        headDirZ,
                        headSizeDegrees,
                        playerY,
                        skyDistance,
                        imageSize,
                        skyFrame);

                    // Use the Sun-style standard-shader contract — the same one VS
                    // uses for the sun and moon. RgbaAmbientIn = White and
                    // RgbaLightIn = tint.RGB make the fragment output fully
                    // self-emissive. AlphaTest is 0.005 so the quad's
                    // mostly-transparent corners are rejected and only the
                    // textured centre draws. skyShaded = 1 disables internal sky
                    // shading.
                    shader.Use();
                    shader.RgbaTint = headColor;
                    shader.RgbaAmbientIn = ColorUtil.WhiteRgbVec;
                    shader.RgbaLightIn = new Vec4f(headColor.R, headColor.G, headColor.B, 1f);
                    shader.RgbaFogIn = capi.Render.FogColor;
                    shader.ExtraGlow = 0;
                    shader.FogMinIn = capi.Render.FogMin;
                    shader.FogDensityIn = capi.Render.FogDensity;
                    shader.DontWarpVertices = 0;
                    shader.AddRenderFlags = 0;
                    shader.ExtraZOffset = 0f;
                    shader.NormalShaded = 0;
                    shader.OverlayOpacity = 0f;
                    // ExtraGodray activates the shader's sun-glow branch so the
                    // composite pass blooms the emission halo into the surrounding sky.
                    shader.ExtraGodray = 0.3333333f;
                    shader.AlphaTest = 0.005f;
                    // Must be per-frame: refresh from the captured skyViewMatrix
                    // every call to this branch.
                    shader.ViewMatrix = skyViewMatrix ?? capi.Render.CameraMatrixOriginf;
                    shader.ProjectionMatrix = capi.Render.CurrentProjectionMatrix;
                    shader.Tex2D = headTextureId;
                    shader.UniformMatrix("modelMatrix", Matrix4ToArray(modelMatrixOpenTk));
                    shader.Uniform("skyShaded", 1);

                    capi.Render.RenderMesh(quadRef);

                    // ExtraGodray is shared shader state, so it is zeroed after the draw to keep
                    // the sun glow branch off for whatever uses the standard shader next.
                    shader.ExtraGodray = 0f;
                    shader.Stop();
                }

                // ------ Tail: scattered dust particles ------
                // Instead of a single tapered geometry, we draw N small textured glow
                // icons arranged on a cone running away from the sun through the comet's
                // position. Particles near the head are bright; particles near the tip
                // fade — together their overlap reads as a wedge. Each particle has a
                // small lateral offset so the cone has soft edges rather than a hard
                // wedge silhouette.
                float tailLength = comet.CometMaxTailLengthDegrees * tailScale;
                if (tailLength < 0.01f)
                {
                    continue; // tail too short
                }

                // Project the anti-sun direction onto the plane perpendicular to the head
                // direction so the tail extends directly away from the sun's projection.
                // When the head is almost exactly along the sun direction, the projection
                // collapses; fall back to the sky frame's pole projected onto the tangent
                // plane so the tail still has an axis.
                var headVec = new Vector3((float)headDirX, (float)headDirY, (float)headDirZ);
                var sunOpposite = new Vector3(-sunPosition.X, -sunPosition.Y, -sunPosition.Z);
                float headSunDot = Vector3.Dot(sunOpposite, headVec);
                var tailAxis3d = sunOpposite - headSunDot * headVec;
                // A squared length below 0.01 means the head lies within roughly 6 degrees of the
                // sun or anti-sun line, where the projected axis is too short to give a stable
                // direction.
                if (tailAxis3d.LengthSquared < 0.01f)
                {
                    var poleVec = new Vector3((float)skyFrame.PoleX, (float)skyFrame.PoleY, (float)skyFrame.PoleZ);
                    float polePerp = Vector3.Dot(poleVec, headVec);
                    tailAxis3d = poleVec - polePerp * headVec;
                    // The head is nearly parallel to the pole as well, so no tangent axis exists
                    // for this comet on this frame.
                    if (tailAxis3d.LengthSquared < 1e-4f)
                    {
                        // Even the pole is parallel to the head direction. Skip this frame.
                        continue;
                    }
                }
                tailAxis3d = Vector3.Normalize(tailAxis3d);

                // Both inputs are unit length and perpendicular to each other, so the cross
                // product is already a unit vector and is used as the lateral direction.
                var tipPerp = Vector3.Cross(headVec, tailAxis3d); // perpendicular to both head and axis

                float tailAngularRad = tailLength * GameMath.DEG2RAD;
                // Angular width at the tail tip — used to scatter particles laterally around the axis.
                float tailTipHalfAngularRad = tailAngularRad * System.Math.Max(0.01f, comet.CometTailWidthRatio);

                // Particle pool (fixed, simulated locally around this comet).
                ActiveCometParticle[] particles = EnsureCometParticles(comet);
                var particleTint = ResolveCelestialObjectColor(comet, intensity);
                float particleAlpha = GameMath.Clamp(intensity * 0.45f * magnitudeVisibility * comet.Opacity, 0f, 1f);
                // The tail alpha threshold matches the head threshold, so a comet too faint for
                // particles skips the whole particle loop.
                if (particleAlpha < 0.005f)
                {
                    continue;
                }
                int particleTextureId = GetTextureId(comet.CometParticleTexturePath);
                if (particleTextureId == 0)
                {
                    particleTextureId = headTextureId; // fall back to the head's texture
                }
                float particleBaseSizeDegrees = ResolveCelestialWorldSizeFromDegrees(
                        System.Math.Max(0.05f, comet.CometParticleAngularSizeDegrees),
                        skyDistance) *
                    ConfigLoader.Config.CelestialBillboardSizeMultiplier;

                // The tail uses glow blending so overlapping particles brighten each other. The
                // inner finally returns to standard blending for the next comet's head.
                capi.Render.GlToggleBlend(true, EnumBlendMode.Glow);
                try
                {
                    for (int particleIndex = 0; particleIndex < particles.Length; particleIndex++)
                    {
                        ActiveCometParticle particle = particles[particleIndex];

                        // Advance lifetime for this particle. After lifetime expires, respawn near head.
                        particle.DistanceAlongTail += tickDeltaSeconds / System.Math.Max(0.1f, particle.Lifetime);
                        if (particle.DistanceAlongTail >= 1f)
                        {
                            RespawnCometParticle(particle, comet);
                        }

                        // Position on the cone: distance along the axis (in rad) + lateral offset
                        // perpendicular to the axis, scaled by the distance along the tail so it
                        // widens toward the tip, with a randomized perpendicular offset per
                        // particle so the cone isn't a perfect lofted surface.
                        float axialDist = particle.DistanceAlongTail * tailAngularRad;
                        // PerpDirection lies in [-1, 1] and PerpScale in [0, 1], so particles
                        // spread up to the tip half-width on either side. The spread is zero at
                        // the head and widest at the tip.
                        float lateralDist = particle.PerpDirection * particle.PerpScale * particle.DistanceAlongTail * tailTipHalfAngularRad;

                        // These sums are not unit length. BuildSunStyleModelMatrix normalizes the
                        // direction, so small angular offsets act as offsets on the sky sphere.
                        double particleX = headDirX + tailAxis3d.X * axialDist + tipPerp.X * lateralDist;
                        double particleY = headDirY + tailAxis3d.Y * axialDist + tipPerp.Y * lateralDist;
                        double particleZ = headDirZ + tailAxis3d.Z * axialDist + tipPerp.Z * lateralDist;

                        // Per-particle twinkle (sin breath) + brightness fade with distance from head.
                        float twinkle = 1f + MathF.Sin(timeSeconds * 2.5f + particle.TwinklePhase) * 0.15f;
                        float distanceFromHead = particle.DistanceAlongTail;
                        // Brightness falls from 1 at the head to a floor of 0.18 at the tip (1 -
                        // 0.82), so the tip stays faintly visible.
                        float brightnessFade = System.Math.Max(0.18f, 1f - distanceFromHead * 0.82f);
                        float particleAlphaFinal = particleAlpha * brightnessFade * twinkle;
                        if (particleAlphaFinal < 0.003f)
                        {
                            continue;
                        }

                        float particleSizeWorld = particleBaseSizeDegrees * particle.SizeJitter;
                        BuildSunStyleModelMatrix(
                            particleX,
                            particleY,
                            particleZ,
                            particleSizeWorld,
                            playerY,
                            skyDistance,
                            imageSize,
                            skyFrame);

                        shader.Use();
                        shader.RgbaTint = new Vec4f(particleTint.R, particleTint.G, particleTint.B, particleAlphaFinal);
                        shader.RgbaAmbientIn = ColorUtil.WhiteRgbVec;
                        shader.RgbaLightIn = new Vec4f(particleTint.R, particleTint.G, particleTint.B, 1f);
                        shader.RgbaFogIn = capi.Render.FogColor;
                        shader.ExtraGlow = 0;
                        shader.FogMinIn = capi.Render.FogMin;
                        shader.FogDensityIn = capi.Render.FogDensity;
                        shader.DontWarpVertices = 0;
                        shader.AddRenderFlags = 0;
                        shader.ExtraZOffset = 0f;
                        shader.NormalShaded = 0;
                        shader.OverlayOpacity = 0f;
                        shader.ExtraGodray = 0.1f;
                        shader.AlphaTest = 0.003f;
                        // Must be per-frame: refresh from the captured skyViewMatrix
                        // every call to this branch.
                        shader.ViewMatrix = skyViewMatrix ?? capi.Render.CameraMatrixOriginf;
                        shader.ProjectionMatrix = capi.Render.CurrentProjectionMatrix;
                        shader.Tex2D = particleTextureId;
                        shader.UniformMatrix("modelMatrix", Matrix4ToArray(modelMatrixOpenTk));
                        shader.Uniform("skyShaded", 1);

                        capi.Render.RenderMesh(quadRef);

                        shader.ExtraGodray = 0f;
                        shader.Stop();
                    }
                }
                finally
                {
                    capi.Render.GlToggleBlend(true, EnumBlendMode.Standard);
                }
            }
        }
        finally
        {
            capi.Render.GlToggleBlend(false, EnumBlendMode.Standard);
            capi.Render.GlEnableCullFace();
            capi.Render.GLEnableDepthTest();
        }
    }
    private bool BuildCometTailModelMatrix(
        double cometDirX,
        double cometDirY,
        double cometDirZ,
        float sunDirX,
        float sunDirY,
        float sunDirZ,
        float tailWidth,
        float tailLength,
        double playerY,
        float skyDistance)
    {
        Normalize(ref cometDirX, ref cometDirY, ref cometDirZ);
        float directionX = (float)(cometDirX * skyDistance);
        float directionY = (float)(cometDirY * skyDistance) - (float)((playerY - capi.World.SeaLevel) / 10000.0);
        float directionZ = (float)(cometDirZ * skyDistance);

        // Object axis = direction away from the sun, projected onto the plane
        // perpendicular to the head direction.
        var headVec = new Vector3((float)cometDirX, (float)cometDirY, (float)cometDirZ);
        var sunOpposite = new Vector3(-sunDirX, -sunDirY, -sunDirZ);
        float dot = Vector3.Dot(sunOpposite, headVec);
        var tailAxis3d = sunOpposite - dot * headVec;
        // Returns false when the head points almost exactly toward or away from the sun, where no
        // tail axis can be derived. modelMatrixOpenTk is then left unchanged.
        if (tailAxis3d.LengthSquared < 1e-6f)
        {
            return false;
        }
        tailAxis3d = Vector3.Normalize(tailAxis3d);

        // Yaw so the mesh's local +Y axis lines up with the axis projected to
        // the camera-perpendicular plane. Mesh local +X is pinned to cam +X;
        // rotating around the cam ray by atan2(axisOn_X, axisOn_Y) puts the +Y
        // component along the axis.
        Quaternion camRot = ResolveCameraFacingRotation();
        Vector3 camX = Vector3.Transform(Vector3.UnitX, camRot);
        Vector3 camY = Vector3.Transform(Vector3.UnitY, camRot);
        float axisX2 = Vector3.Dot(tailAxis3d, camX);
        float axisY2 = Vector3.Dot(tailAxis3d, camY);
        // The angle is negated because CreateRotationZ turns +Y toward -X for positive angles, so
        // this brings +Y onto the axis.
        float yaw = -(float)Math.Atan2(axisX2, axisY2);

        // Scaling comes first so tailWidth and tailLength stay along the mesh's local X and Y
        // before any rotation.
        modelMatrixOpenTk =
            Matrix4.CreateScale(tailWidth, tailLength, 1f) *
            Matrix4.CreateRotationZ(yaw) *
            Matrix4.CreateFromQuaternion(camRot) *
            Matrix4.CreateTranslation(directionX, directionY, directionZ);
        return true;
    }

    /// <summary>
    /// Returns the per-comet particle pool, creating it on first use or when
    /// the configured particle count has changed.
    /// </summary>
    private ActiveCometParticle[] EnsureCometParticles(CelestialObjectDefinition comet)
    {
        // A particle count of zero or less still yields one particle. The pool is keyed by comet
        // code and rebuilt only when the count changes.
        int desired = Math.Max(1, comet.CometParticleCount);
        if (cometParticlePools.TryGetValue(comet.Code, out ActiveCometParticle[]? existing) && existing.Length == desired)
        {
            return existing;
        }

        // (Re-)create a fresh prepopulated pool. Particles all start scattered along the
        // whole tail so the effect "arrives" already looking like a populated wedge
        // instead of waiting for particles to drift out from the head.
        var fresh = new ActiveCometParticle[desired];
        for (int particleIndex = 0; particleIndex < desired; particleIndex++)
        {
            ActiveCometParticle particle = new ActiveCometParticle();
            RespawnCometParticle(particle, comet);
            // Override the post-respawn distance to actually scatter them across the
            // tail rather than crowding them at the head.
            particle.DistanceAlongTail = (float)cometParticleRng.NextDouble();
            fresh[particleIndex] = particle;
        }
        cometParticlePools[comet.Code] = fresh;
        return fresh;
    }

    /// <summary>Reset a single particle to its head position with a fresh random lifetime.</summary>
    private void RespawnCometParticle(ActiveCometParticle particle, CelestialObjectDefinition comet)
    {
        // Bias respawn positions heavily to the head so the cone is dense near the comet
        // and thins out toward the tip.
        particle.DistanceAlongTail = (float)Math.Pow(cometParticleRng.NextDouble(), 2.0) * 0.15f;
        particle.PerpDirection = (float)(cometParticleRng.NextDouble() * 2.0 - 1.0);
        particle.PerpScale = (float)cometParticleRng.NextDouble();
        // Tight jitter keeps the particles close to the configured CometParticleAngularSizeDegrees
        // so the cone reads as a uniform dust plume.
        particle.SizeJitter = 0.7f + (float)cometParticleRng.NextDouble() * 0.6f;
        particle.TwinklePhase = (float)(cometParticleRng.NextDouble() * GameMath.TWOPI);
        // Lifetimes are floored at 2 s and then varied by plus or minus 20%. A configured 5 s
        // gives 4 to 6 s.
        float baseLife = Math.Max(2f, comet.CometParticleLifetimeSeconds);
        particle.Lifetime = baseLife * (0.8f + (float)cometParticleRng.NextDouble() * 0.4f);
    }

    /// <summary>
    /// A 1-tall × 1-wide ribbon mesh running from base at local Y = 0 (head) to
    /// tip at Y = 1 (far end). Head vertices are opaque white so the hue is fully
    /// controlled by the per-frame tint — several comets sharing the cached mesh can
    /// use different colors per draw. Tip vertices have alpha = 0 for a transparent
    /// taper.
    /// </summary>
    private MeshRef GetCometTailMeshRef()
    {
        if (cometTailMeshRef != null)
        {
            return cometTailMeshRef;
        }

        var data = new MeshData(4, 6, false, true, true, true);
        // Y from 0 (head) → 1 (tip). X is ±0.5; the matrix scales X to tailWidth.
        // Per-vertex RGBA is white at the head (opaque) and transparent at the tip.
        data.AddVertexWithFlags( -0.5f, 0f, 0f, 0, 1, ColorUtil.WhiteArgb, 255);
        data.AddVertexWithFlags(  0.5f, 0f, 0f, 1, 1, ColorUtil.WhiteArgb, 255);
        // Masking off the alpha byte keeps the tip white but fully transparent, so blending fades
        // the ribbon along its length.
        data.AddVertexWithFlags(  0.5f, 1f, 0f, 1, 0, ColorUtil.WhiteArgb & 0x00FFFFFF, 255);
        data.AddVertexWithFlags( -0.5f, 1f, 0f, 0, 0, ColorUtil.WhiteArgb & 0x00FFFFFF, 255);
        data.AddIndices(0, 1, 2, 0, 2, 3);

        cometTailMeshRef = capi.Render.UploadMesh(data);
        return cometTailMeshRef;
    }

    /// <summary>
    /// Time-domain visibility fade for comet entries — a 0..1 factor that ramps
    /// linearly from 0 at <c>peakDay - daysVisibleBefore</c> to 1 at
    /// <c>peakDay</c> and back to 0 at <c>peakDay + daysVisibleAfter</c>.
    ///
    /// Returns 1.0 (fully bright) when both windows are 0, so comets without
    /// configured windows always emit at their declared magnitude.
    /// </summary>
    private static float ComputeCometVisibilityFade(CelestialObjectDefinition definition, double totalDays)
    {
        float daysBefore = definition.CometDaysVisibleBefore;
        float daysAfter = definition.CometDaysVisibleAfter;
        // Only when both windows are zero or negative is the fade disabled. A single positive
        // window still gates visibility on both sides.
        if (daysBefore <= 0f && daysAfter <= 0f)
        {
            // No window configured -> treat as always bright.
            return 1f;
        }

        // Wrap the comet's offset to the nearest apparition relative to peak.
        // floor(offset/period + 0.5) picks the apparition whose peak is closest.
        // Comets with period <= 1 skip the wrap so their window stays exactly
        // where the config puts it.
        double offset = totalDays - definition.CometPeakDay;
        float period = definition.CometOrbitalPeriodDays;
        // Without the wrap, a comet's window happens once, around its configured peak day.
        if (period > 1f)
        {
            // Subtracting whole periods picks the nearest apparition. With period 100 and offset
            // 160, floor(2.1) = 2 gives offset -40.
            double periods = Math.Floor(offset / period + 0.5);
            offset -= periods * period;
        }

        float wrapped = (float)offset;
        // Past the window the result is 0. With daysBefore 10, an offset of -5 gives (−5 + 10) /
        // 10 = 0.5.
        if (wrapped < -daysBefore || wrapped > daysAfter)
        {
            return 0f;
        }

        if (wrapped < 0f)
        {
            // Approach ramp: ascend linearly from 0 (at -daysBefore) to 1 (at peak).
            return daysBefore > 0f ? (wrapped + daysBefore) / daysBefore : 1f;
        }

        // Receding ramp: descend linearly from 1 (at peak) to 0 (at +daysAfter).
        return daysAfter > 0f ? 1f - (wrapped / daysAfter) : 1f;
    }

    /// <summary>
    /// Returns the apparent position and distance of a geocentric comet from a
    /// Kepler orbit around the observer, swept along the configured drift direction.
    ///
    /// Returns:
    ///   - rightAscensionRad, declinationRad — direction to render in (VS sky convention)
    ///   - rawR — distance relative to the orbit's semi-latus rectum, smallest at perigee
    ///   - normalizedR — rawR mapped into [0, 1] between perigee (1 - e) and apogee (1 + e)
    /// </summary>
    private static void ComputeCometGeocentricState(
        CelestialObjectDefinition definition,
        double totalDays,
        out double rightAscensionRad,
        out double declinationRad,
        out double rawR,
        out double normalizedR)
    {
        // Geocentric base direction in VS sky coordinates (authoring convention).
        double baseRA = definition.RightAscensionHours * 15.0 * GameMath.DEG2RAD;
        double baseDec = definition.DeclinationDegrees * GameMath.DEG2RAD;
        rightAscensionRad = NormalizeRadians(baseRA);
        declinationRad = baseDec;
        rawR = 1.0;
        normalizedR = 0.0;

        double eccentricity = GameMath.Clamp(definition.CometEccentricity, 0f, 0.999f);

        // (1) Orbital phase since perigee and the Kepler-solved eccentric anomaly.
        double orbitalPeriodDays = Math.Max(1.0, definition.CometOrbitalPeriodDays);
        // Only the fractional phase is used, so the mean anomaly fed to Kepler always lies in [0,
        // 2π). Periods are floored at 1 day.
        double orbitPhase = (totalDays - definition.CometPerigeeDay) / orbitalPeriodDays;
        double eccentricAnomaly = SolveKeplerEquation(
            (orbitPhase - Math.Floor(orbitPhase)) * 2.0 * Math.PI,
            eccentricity);

        // (2) True anomaly from eccentric anomaly:
        //   ν = 2 · atan2(√(1+e) · sin(E/2), √(1−e) · cos(E/2))
        double trueAnomaly = 2.0 * Math.Atan2(
            Math.Sqrt(1.0 + eccentricity) * Math.Sin(eccentricAnomaly / 2.0),
            Math.Sqrt(1.0 - eccentricity) * Math.Cos(eccentricAnomaly / 2.0));

        // (3) Distance r = (1 − e²) / (1 + e·cos ν).
        rawR = (1.0 - eccentricity * eccentricity) / (1.0 + eccentricity * Math.Cos(trueAnomaly));

        // Normalize r into [0, 1] between perigee and apogee.
        double rangeSpan = 2.0 * eccentricity;
        // With e = 0.5, rawR ranges 0.5 to 1.5, so rawR 1.0 maps to 0.5. A circular orbit (e near
        // 0) has no span and stays at 0.
        normalizedR = rangeSpan > 1e-6
            ? GameMath.Clamp((float)((rawR - (1.0 - eccentricity)) / rangeSpan), 0f, 1f)
            : 0.0;

        double cosBaseDec = Math.Cos(baseDec);
        double sinBaseDec = Math.Sin(baseDec);
        double cosBaseRa = Math.Cos(baseRA);
        double sinBaseRa = Math.Sin(baseRA);
        double baseX = cosBaseDec * cosBaseRa;
        double baseY = sinBaseDec;
        double baseZ = cosBaseDec * sinBaseRa;

        // These are angular rates in radians per day, despite the names. Only their direction is
        // used, since the vector is normalized below.
        double driftRaDegPerDay = definition.CometPerigeeDriftRaHoursPerDay * 15.0 * GameMath.DEG2RAD;
        double driftDecDegPerDay = definition.CometPerigeeDriftDecDegPerDay * GameMath.DEG2RAD;
        // This is the tangent of the base direction under the configured RA and Dec drift. It sets
        // the great circle the comet moves along.
        double radialX = -cosBaseDec * sinBaseRa * driftRaDegPerDay - sinBaseDec * cosBaseRa * driftDecDegPerDay;
        double radialY = driftDecDegPerDay * cosBaseDec;
        double radialZ = cosBaseDec * cosBaseRa * driftRaDegPerDay - sinBaseDec * sinBaseRa * driftDecDegPerDay;
        double radialMagnitude = Math.Sqrt(radialX * radialX + radialY * radialY + radialZ * radialZ);
        // With no drift the comet stays at its base RA and Dec. Distance, and so magnitude and
        // tail, still follow the orbit.
        if (radialMagnitude < 1e-9)
        {
            return;
        }

        double radialNormX = radialX / radialMagnitude;
        double radialNormY = radialY / radialMagnitude;
        double radialNormZ = radialZ / radialMagnitude;
        double cosTrueAnomaly = Math.Cos(trueAnomaly);
        double sinTrueAnomaly = Math.Sin(trueAnomaly);
        // The direction is rotated from the base by the true anomaly within the base and drift
        // plane. At perigee (ν = 0) the comet sits exactly at its base RA and Dec.
        double x = baseX * cosTrueAnomaly + radialNormX * sinTrueAnomaly;
        double y = baseY * cosTrueAnomaly + radialNormY * sinTrueAnomaly;
        double z = baseZ * cosTrueAnomaly + radialNormZ * sinTrueAnomaly;
        double xyLength = Math.Sqrt(x * x + y * y + z * z);
        if (xyLength > 1e-9)
        {
            x /= xyLength;
            y /= xyLength;
            z /= xyLength;
        }

        // y is clamped before Asin because rounding can push it just outside [-1, 1].
        declinationRad = Math.Asin(Math.Clamp(y, -1d, 1d));
        rightAscensionRad = NormalizeRadians(Math.Atan2(z, x));
    }

    /// <summary>
    /// Returns the comet's heliocentric ecliptic longitude (for positioning) and
    /// its heliocentric distance relative to perihelion (for brightness scaling)
    /// from a single Kepler solve.
    ///
    /// Returns (longitude, heliocentricDistance).
    /// </summary>
    private static (double Longitude, double HeliocentricDistance) ComputeCometOrbitals(
        CelestialObjectDefinition definition,
        double totalDays)
    {
        // Clamp eccentricity off e = 1 (parabolic singularity for Kepler's problem).
        double eccentricity = GameMath.Clamp(definition.CometEccentricity, 0f, 0.999f);
        // Longitude is the perihelion longitude plus the true anomaly, wrapped. The distance is
        // r/q, which is 1 at perihelion.
        double perihelionLongitude = definition.CometPerihelionEclipticLongitudeDegrees * GameMath.DEG2RAD;

        double daysSincePerihelion = totalDays - definition.CometPerihelionDay;
        double orbitalPeriodDays = Math.Max(1.0, definition.CometOrbitalPeriodDays);
        double orbitPhase = daysSincePerihelion / orbitalPeriodDays;
        double eccentricAnomaly = SolveKeplerEquation(
            (orbitPhase - Math.Floor(orbitPhase)) * 2.0 * Math.PI,
            eccentricity);

        // True anomaly ν from eccentric anomaly.
        double trueAnomaly = 2.0 * Math.Atan2(
            Math.Sqrt(1.0 + eccentricity) * Math.Sin(eccentricAnomaly / 2.0),
            Math.Sqrt(1.0 - eccentricity) * Math.Cos(eccentricAnomaly / 2.0));

        // Heliocentric distance relative to perihelion: r/q = (1 + e) / (1 + e cos ν).
        double heliocentricDistance = (1.0 + eccentricity) / (1.0 + eccentricity * Math.Cos(trueAnomaly));

        return (NormalizeRadians(perihelionLongitude + trueAnomaly), heliocentricDistance);
    }

    /// <summary>
    /// Solves Kepler's equation <c>M = E − e sin E</c> via Newton-Raphson. Returns the
    /// eccentric anomaly that maps mean anomaly <paramref name="meanAnomaly"/> onto
    /// the orbit, using at most 50 iterations.
    /// </summary>
    private static double SolveKeplerEquation(double meanAnomaly, double eccentricity)
    {
        // Starting from E = M converges well for eccentricities up to the 0.999 clamp used by the
        // callers. The loop stops once a step falls below 1e-12.
        double eccentricAnomaly = meanAnomaly;
        for (int iteration = 0; iteration < 50; iteration += 1)
        {
            double numerator = eccentricAnomaly - eccentricity * Math.Sin(eccentricAnomaly) - meanAnomaly;
            double denominator = 1.0 - eccentricity * Math.Cos(eccentricAnomaly);
            double step = numerator / denominator;
            eccentricAnomaly -= step;
            if (Math.Abs(step) < 1e-12)
            {
                break;
            }
        }

        return eccentricAnomaly;
    }

    /// <summary>
    /// Returns the vanilla SystemRenderSunMoon quad mesh via reflection, or null
    /// when the renderer does not expose it.
    /// </summary>
    private MeshRef? GetSunMoonQuadMeshRef(object sunMoonRenderer)
    {
        // The reflected field is looked up once per renderer type and cached. A missing field
        // leaves it null and falls back to this mod's own quad.
        sunMoonQuadModelField ??= sunMoonRenderer.GetType().GetField(
            "quadModel",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        if (sunMoonQuadModelField?.GetValue(sunMoonRenderer) is MeshRef vanillaQuadMeshRef)
        {
            // The reuse message is logged only once per session instead of every frame.
            if (!loggedVanillaQuadReuse)
            {
                loggedVanillaQuadReuse = true;
                capi.Logger.Notification(
                    "[AdAstra] Reusing SystemRenderSunMoon.quadModel for explicit celestial objects.");
            }

            return vanillaQuadMeshRef;
        }

        return null;
    }

    private int GetSunMoonImageSize(object sunMoonRenderer)
    {
        sunMoonImageSizeField ??= sunMoonRenderer.GetType().GetField(
            "ImageSize",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        if (sunMoonImageSizeField?.GetValue(sunMoonRenderer) is int imageSize && imageSize > 0)
        {
            if (!loggedImageSizeReuse)
            {
                loggedImageSizeReuse = true;
                capi.Logger.Notification(
                    "[AdAstra] Reusing SystemRenderSunMoon.ImageSize={0} for explicit celestial objects.",
                    imageSize);
            }

            return imageSize;
        }

        // Fallback when the renderer does not expose a usable ImageSize field.
        return 20;
    }

    private MeshRef? GetCelestialQuadMeshRef(object sunMoonRenderer)
    {
        if (celestialQuadMeshRef != null)
        {
            return celestialQuadMeshRef;
        }

        // The quad spans 0..imageSize like the vanilla one, as BuildSunStyleModelMatrix expects.
        float s = MathF.Max(1f, GetSunMoonImageSize(sunMoonRenderer));
        var data = new MeshData(4, 6, false, true, true, true);
        data.AddVertexWithFlags(0, 0, 0, 0, 1, ColorUtil.WhiteArgb, 255);
        data.AddVertexWithFlags(s, 0, 0, 1, 1, ColorUtil.WhiteArgb, 255);
        data.AddVertexWithFlags(s, s, 0, 1, 0, ColorUtil.WhiteArgb, 255);
        data.AddVertexWithFlags(0, s, 0, 0, 0, ColorUtil.WhiteArgb, 255);
        data.AddIndices(0, 1, 2, 0, 2, 3);

        celestialQuadMeshRef = capi.Render.UploadMesh(data);
        return celestialQuadMeshRef;
    }

    private void BuildSunStyleModelMatrix(
        double directionX,
        double directionY,
        double directionZ,
        float size,
        double playerY,
        float skyDistance,
        int imageSize,
        SkyFrame skyFrame,
        float spriteRotation = 0f)
    {
        Normalize(ref directionX, ref directionY, ref directionZ);
        float translationX = (float)(directionX * skyDistance);
        float py = (float)(directionY * skyDistance);
        float translationZ = (float)(directionZ * skyDistance);
        // The sky position is lowered slightly as the player climbs above sea level, by 1 unit per
        // 10000 blocks.
        float translationY = py - (float)((playerY - capi.World.SeaLevel) / 10000.0);

        // Build the basis facing back toward the observer along the view direction.
        double xx = -directionX;
        double xy = -directionY;
        double xz = -directionZ;

        // Project the sky frame pole onto the tangent plane of the view direction
        // before the cross product.
        double poleDotView = skyFrame.PoleX * directionX + skyFrame.PoleY * directionY + skyFrame.PoleZ * directionZ;
        double yDirX = skyFrame.PoleX - poleDotView * directionX;
        double yDirY = skyFrame.PoleY - poleDotView * directionY;
        double yDirZ = skyFrame.PoleZ - poleDotView * directionZ;

        // When the view is along the pole, the projected pole vanishes and the equator vector
        // supplies the up axis instead.
        if (!Normalize(ref yDirX, ref yDirY, ref yDirZ))
        {
            yDirX = skyFrame.EquatorX;
            yDirY = skyFrame.EquatorY;
            yDirZ = skyFrame.EquatorZ;
            Normalize(ref yDirX, ref yDirY, ref yDirZ);
        }

        // This is up × toward-viewer, giving the quad's right axis so the three rows form an
        // orthonormal basis.
        double yx = yDirY * xz - yDirZ * xy;
        double yy = yDirZ * xx - yDirX * xz;
        double yz = yDirX * xy - yDirY * xx;

        float scaledImageSize = MathF.Max(1f, imageSize);
        // The quad spans imageSize units, so dividing by imageSize yields size world units. With
        // imageSize 20 and size 0.5, the scale is 0.025.
        float scale = size / scaledImageSize;

        var gatewayMatrix = new Matrix4(
            (float)yx, (float)yy, (float)yz, 0f,
            (float)yDirX, (float)yDirY, (float)yDirZ, 0f,
            (float)xx, (float)xy, (float)xz, 0f,
            0f, 0f, 0f, 1f);

        // Center the quad around the (0,0) origin, scale & roll it around the sprite
        // center (spriteRotation in radians, defaults to 0), rotate it into the sky-frame basis,
        // then translate it to the world-space skyDistance offset along translationX/Y/Z.
        modelMatrixOpenTk = Matrix4.CreateTranslation(-scaledImageSize / 2f, -scaledImageSize / 2f, 0f)
            * Matrix4.CreateScale(scale)
            * Matrix4.CreateRotationZ(spriteRotation)
            * gatewayMatrix
            * Matrix4.CreateTranslation(translationX, translationY, translationZ);
    }

    /// <summary>
    /// Reconstructs the camera-facing rotation from CameraMatrixOriginf: the matrix is
    /// inverted, its translation row reset, and the rotation extracted as a quaternion
    /// so callers can multiply it into a custom modelMatrix.
    /// </summary>
    private Quaternion ResolveCameraFacingRotation()
    {
        float[] camera = capi.Render.CameraMatrixOriginf;
        // A missing or short camera array yields no rotation rather than an index error.
        if (camera == null || camera.Length < 16)
        {
            return Quaternion.Identity;
        }

        var rotationOnly = new Matrix4(
            camera[0], camera[1], camera[2], camera[3],
            camera[4], camera[5], camera[6], camera[7],
            camera[8], camera[9], camera[10], camera[11],
            camera[12], camera[13], camera[14], camera[15]);

        // The inverse of the view rotation is the camera's own orientation. Clearing row 3 drops
        // the translation before the rotation is extracted.
        Matrix4 transposed = Matrix4.Invert(rotationOnly);
        transposed.Row3 = new Vector4(0f, 0f, 0f, 1f);
        return transposed.ExtractRotation();
    }

    private void RenderDebugOutline(float pixelX, float pixelY, float size, int color)
    {
        float half = size * 0.5f;
        float x = pixelX - half;
        float y = pixelY - half;
        // The border is 8% of the box size and never thinner than 1 pixel. It is drawn as four
        // rectangles along the edges.
        float thickness = System.Math.Max(1f, size * 0.08f);

        capi.Render.RenderRectangle(x, y, 0, size, thickness, color);
        capi.Render.RenderRectangle(x, y + size - thickness, 0, size, thickness, color);
        capi.Render.RenderRectangle(x, y, 0, thickness, size, color);
        capi.Render.RenderRectangle(x + size - thickness, y, 0, thickness, size, color);
    }
}
