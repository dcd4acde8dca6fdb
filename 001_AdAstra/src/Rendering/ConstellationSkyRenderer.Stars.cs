/*
 * Draws point-like sky sprites as textured quads through the game's standard shader, using the sun
 * and moon shader setup. It handles three sources: catalogue celestial objects, the stars of
 * visible constellations, and minor constellations generated from the world seed. Each render
 * method finds a world direction for every object and skips objects below the horizon or with no
 * magnitude visibility. It then derives colour, alpha and size from magnitude, sun angle, zoom and
 * config. RenderStarQuad uploads whatever this.modelMatrixOpenTk holds, so every draw is preceded
 * by a BuildSunStyleModelMatrix call for that sprite. Each render method turns on glow blending
 * and turns off face culling and depth testing, and turns them back on in a finally block.
 */
using System;
using System.Collections.Generic;
using AdAstra.Celestial;
using AdAstra.Compat;
using AdAstra.Config;
using AdAstra.Constellations;
using AdAstra.Items;
using HarmonyLib;
using OpenTK.Mathematics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AdAstra.Rendering
{
    public partial class ConstellationSkyRenderer : IRenderer, IDisposable
    {
        /// <summary>
        /// Draws catalogue objects for one render phase. For each object it resolves a world
        /// direction, tests it against the horizon and against magnitude visibility, and picks one
        /// of three size rules: a star, an unresolved point source, or a resolved disk. Point
        /// sources may get an atlas bloom quad and a glow quad beneath the main sprite. A few
        /// notification lines are written only on the first call, because each one is guarded by a
        /// flag that is set once and never cleared.
        /// </summary>
        private void RenderExplicitCelestialObjectsUsingSunContract(
            IReadOnlyCollection<VisibleCelestialObject> celestialObjects,
            float visibilityFactor,
            SkyFrame skyFrame,
            double observerLatitudeRad,
            double localSiderealRad,
            double playerX,
            double playerY,
            double playerZ,
            object sunMoonRenderer,
            CelestialRenderPhase phase,
            AtlasData activeAtlas)
        {
            // The sun/moon renderer's quad mesh is preferred, and the celestial quad mesh is the
            // fallback when the first lookup gives null.
            MeshRef quadMesh = GetSunMoonQuadMeshRef(sunMoonRenderer) ?? GetCelestialQuadMeshRef(sunMoonRenderer);
            IStandardShaderProgram shader = capi.Render.StandardShader;
            Vec3d worldPos = new Vec3d(playerX, playerY, playerZ);
            IGameCalendar cal = capi.World.Calendar;
            Vec3f sunPos = cal.GetSunPosition(worldPos, cal.TotalDays);
            float sunLen = sunPos.Length();
            // Normalises the sun position into a direction for the sun-angle calculations. A
            // near-zero vector is left as all zeros rather than divided by its tiny length.
            Vec3f sunWorldDir = sunLen > 1e-6f
                ? new Vec3f(sunPos.X / sunLen, sunPos.Y / sunLen, sunPos.Z / sunLen)
                : new Vec3f(0f, 0f, 0f);

            float moonDistance = cal.GetMoonPosition(worldPos, cal.TotalDays).Length();
            // The reference is never below 16. Here it is only used in the one-time log.
            float angularDistanceReference = Math.Max(16f, BillboardReferenceDistance);
            if (!loggedSunContractDistance)
            {
                loggedSunContractDistance = true;
                capi.Logger.Notification(
                    "[AdAstra] Sun-contract sky distance reference: sun={0:0.###}, moon={1:0.###}, angularRef={2:0.###}, near={3:0.###}, planetary={4:0.###}, stellar={5:0.###}.",
                    sunLen, moonDistance, angularDistanceReference,
                    ConfigLoader.Internal.NearCelestialPlacementDistance,
                    ConfigLoader.Internal.PlanetaryCelestialPlacementDistance,
                    ConfigLoader.Internal.StellarCelestialPlacementDistance);
            }

            // Depth test and culling are off, so sprites are ordered purely by draw order. The
            // finally block below turns them back on even if a draw throws.
            capi.Render.GlToggleBlend(true, EnumBlendMode.Glow);
            capi.Render.GlDisableCullFace();
            capi.Render.GLDisableDepthTest();
            int renderedCount = 0;
            int orthoDebugCount = 0;

            try
            {
                // Only objects that EnumerateObjectsForPhase yields for this phase are drawn.
                foreach (VisibleCelestialObject celestialObject in EnumerateObjectsForPhase(celestialObjects, phase))
                {
                    CelestialObjectDefinition definition = celestialObject.Definition;
                    ResolveCelestialWorldDirection(celestialObject, skyFrame, observerLatitudeRad, localSiderealRad,
                        playerX, playerY, playerZ,
                        out double worldX, out double worldY, out double worldZ);

                    // A direction whose Y is below -0.04 counts as below the horizon and is
                    // skipped, unless debug squares are enabled. The skipped count is reported as
                    // belowHorizon in the summary log.
                    if (worldY < -0.04 && !ConfigLoader.Config.CelestialBillboardDebugSquares)
                    {
                        orthoDebugCount++;
                        continue;
                    }

                    float sunAngleDeg = ComputeSunAngleDeg(worldX, worldY, worldZ, sunWorldDir);
                    float skyMagOffset = ComputeSkyMagOffset(visibilityFactor, sunAngleDeg);
                    // The effective magnitude includes the sky-brightness offset. It drives star
                    // opacity and star size only.
                    float effectiveMagnitude = definition.Magnitude + skyMagOffset;
                    // A visibility of zero or less removes the object outright, whatever its
                    // brightness.
                    float visibility = ResolveMagnitudeVisibility(visibilityFactor, sunAngleDeg, definition.Magnitude);
                    if (visibility <= 0f) continue;

                    float skyDarkness = AdjustDarknessForSunAngle(visibilityFactor, worldX, worldY, worldZ, sunWorldDir);
                    // Brightness is clamped to the range 0 to 2.5 before the atlas scale is
                    // applied, so a highlighted object can go past 2.5.
                    float brightness = GameMath.Clamp(celestialObject.ApparentBrightness * ConfigLoader.Internal.CelestialObjectBrightnessMultiplier, 0f, 2.5f);

                    float atlasScale = 1f;
                    if (activeAtlas != null)
                    {
                        // Objects listed in the active atlas get the highlight bloom scale.
                        // Without an atlas, every object keeps a scale of 1.
                        atlasScale = activeAtlas.Contains(definition.Code) ? ConfigLoader.Internal.AtlasHighlightBloomScale : 1f;
                    }
                    brightness *= atlasScale;

                    Vec4f color = ResolveCelestialObjectColor(definition, 1f);
                    color = ApplyAtmosphericScatter(color, worldY, skyDarkness, ConfigLoader.Config.AtmosphericScatterStrength);

                    bool isStar = definition.Type == CelestialObjectType.Star;
                    float instrumentThreshold = ResolveInstrumentVisibilityThreshold();

                    // Stars take alpha from perceptual opacity of the effective magnitude. There,
                    // brightness and visibility only gate the draw. Other objects take alpha
                    // directly from brightness times visibility.
                    if (isStar)
                    {
                        float perceptualOpacity = PerceptualStarOpacity(effectiveMagnitude, instrumentThreshold) * atlasScale;
                        color.A = GameMath.Clamp(perceptualOpacity * definition.Opacity, 0f, 1f);
                    }
                    else
                    {
                        color.A = GameMath.Clamp(brightness * visibility * definition.Opacity, 0f, 1f);
                    }

                    CelestialDisplayLayer displayLayer = ResolveDisplayLayer(definition);
                    // The layer distance is multiplied by the definition's multiplier, floored at
                    // 0.1, and the result is floored at 1. For example, a layer distance of 100
                    // with a multiplier of 0.05 uses 0.1, giving 10.
                    float basePlacementDistance = Math.Max(1f, ResolvePlacementDistanceForLayer(displayLayer) * Math.Max(0.1f, definition.PlacementDistanceMultiplier));
                    float effectiveAngularDegrees = ResolveCelestialObjectAngularSizeDegrees(definition);
                    // Decides between a textured disk and a generic star point, using the
                    // zoom-adjusted angular size.
                    bool renderAsUnresolvedStar = ShouldRenderAsUnresolvedStar(definition, effectiveAngularDegrees);
                    
                    float resolvedWorldSize;
                    // Point-like sizes are computed as a tiny angular size in degrees,
                    // StarBasePixelSize times a multiplier times 0.03. For example, a base of 2
                    // with a perceptual multiplier of 1.2 gives 0.072 degrees before it is
                    // converted at the placement distance.
                    if (isStar)
                    {
                        float perceptualSizeMult = PerceptualStarSizeMultiplier(effectiveMagnitude, instrumentThreshold);
                        resolvedWorldSize = ResolveCelestialWorldSizeFromDegrees(
                            Math.Max(0.01f, ConfigLoader.Internal.StarBasePixelSize * perceptualSizeMult * 0.03f),
                            basePlacementDistance
                        ) * ConfigLoader.Config.CelestialBillboardSizeMultiplier;
                    }
                    else if (renderAsUnresolvedStar)
                    {
                        // Unresolved non-star objects use a fixed multiplier of 1.05 and are also
                        // scaled by the atlas highlight.
                        resolvedWorldSize = ResolveCelestialWorldSizeFromDegrees(
                            Math.Max(0.01f, ConfigLoader.Internal.StarBasePixelSize * 1.05f * 0.03f),
                            basePlacementDistance
                        ) * ConfigLoader.Config.CelestialBillboardSizeMultiplier * atlasScale;
                    }
                    else
                    {
                        resolvedWorldSize = ResolveCelestialWorldSizeFromDegrees(effectiveAngularDegrees, basePlacementDistance) * ConfigLoader.Config.CelestialBillboardSizeMultiplier;
                    }

                    // Sets a world-size floor so that no sprite collapses to nothing.
                    resolvedWorldSize = Math.Max(0.0025f, resolvedWorldSize);

                    // Unresolved objects always use the default star texture. If the object's own
                    // texture gives id 0, the default is tried next, and the object is skipped
                    // only if that also fails.
                    string texturePath = renderAsUnresolvedStar ? ConfigLoader.Internal.DefaultStarTexturePath() : ResolveCelestialObjectTexturePath(definition);
                    int textureId = GetTextureId(texturePath);
                    if (textureId == 0) textureId = GetTextureId(ConfigLoader.Internal.DefaultStarTexturePath());
                    if (textureId == 0) continue;

                    int imageSize = GetSunMoonImageSize(sunMoonRenderer);
                    if (!loggedSkySpriteSize)
                    {
                        loggedSkySpriteSize = true;
                        capi.Logger.Notification(
                            "[AdAstra] First explicit sky sprite size: object={0}, layer={1}, angular={2:0.###}, apparentBrightness={3:0.###}, finalScale={4:0.###}, imageSize={5}, placement={6:0.###}, distanceMul={7:0.###}.",
                            definition.Code,
                            displayLayer,
                            effectiveAngularDegrees,
                            celestialObject.ApparentBrightness,
                            resolvedWorldSize,
                            imageSize,
                            basePlacementDistance,
                            definition.PlacementDistanceMultiplier);
                    }

                    // Only unresolved stars get a roll angle, a fixed function of their
                    // coordinates in 0 to 2π. All other objects are drawn unrotated.
                    float spriteRoll = (renderAsUnresolvedStar && definition.Type == CelestialObjectType.Star)
                        ? QuickHash(definition.RightAscensionHours, definition.DeclinationDegrees + 500f) * 2f * (float)Math.PI
                        : 0f;

                    // Atlas-highlighted point sources first get a large quad at 10% of visibility,
                    // drawn before the glow and the main sprite so it sits behind them.
                    if (renderAsUnresolvedStar && activeAtlas?.Contains(definition.Code) == true)
                    {
                        float bloomSize = ResolveCelestialWorldSizeFromDegrees(
                            Math.Max(0.01f, ConfigLoader.Internal.StarBasePixelSize * 2.0f * 0.03f),
                            basePlacementDistance
                        ) * ConfigLoader.Config.CelestialBillboardSizeMultiplier;
                        BuildSunStyleModelMatrix(worldX, worldY, worldZ, bloomSize, playerY,
                            basePlacementDistance, imageSize, skyFrame, spriteRoll);
                        RenderStarQuad(shader, quadMesh, textureId, new Vec4f(color.R, color.G, color.B, 0.1f * visibility));
                    }

                    if (renderAsUnresolvedStar)
                    {
                        // Glow alpha grows with the square of the sprite alpha. For example, a max
                        // alpha of 0.5 and A of 0.6 give 0.18. A glow below 0.005 is skipped.
                        float glowAlpha = ConfigLoader.Internal.StarGlowMaxAlpha * color.A * color.A;
                        if (glowAlpha > 0.005f)
                        {
                            // The glow size widens with alpha, by up to StarGlowSizeRange times
                            // the base size when A is 1.
                            float glowSize = resolvedWorldSize * (1f + ConfigLoader.Internal.StarGlowSizeRange * color.A);
                            BuildSunStyleModelMatrix(worldX, worldY, worldZ, glowSize, playerY,
                                basePlacementDistance, imageSize, skyFrame, spriteRoll);
                            RenderStarQuad(shader, quadMesh, textureId, new Vec4f(color.R, color.G, color.B, glowAlpha));
                        }
                    }

                    // The main sprite's matrix is built last, so it is drawn on top of any bloom
                    // and glow for this object.
                    BuildSunStyleModelMatrix(worldX, worldY, worldZ, resolvedWorldSize, playerY,
                        basePlacementDistance, imageSize, skyFrame, spriteRoll);

                    // Uses the same uniform setup as RenderStarQuad, with the object colour as
                    // both tint and light.
                    shader.Use();
                    shader.RgbaTint = color;
                    shader.RgbaAmbientIn = ColorUtil.WhiteRgbVec;
                    shader.RgbaLightIn = new Vec4f(color.R, color.G, color.B, 1f);
                    shader.RgbaFogIn = capi.Render.FogColor;
                    shader.ExtraGlow = 0;
                    shader.FogMinIn = capi.Render.FogMin;
                    shader.FogDensityIn = capi.Render.FogDensity;
                    shader.DontWarpVertices = 0;
                    shader.AddRenderFlags = 0;
                    shader.ExtraZOffset = 0f;
                    shader.NormalShaded = 0;
                    shader.OverlayOpacity = 0f;
                    shader.ExtraGodray = 1f / 3f;
                    shader.AlphaTest = 0.01f;
                    shader.ViewMatrix = this.skyViewMatrix ?? capi.Render.CameraMatrixOriginf;
                    shader.ProjectionMatrix = capi.Render.CurrentProjectionMatrix;
                    shader.Tex2D = textureId;
                    shader.UniformMatrix("modelMatrix", Matrix4ToArray(this.modelMatrixOpenTk));
                    shader.Uniform("skyShaded", 1);
                    capi.Render.RenderMesh(quadMesh);
                    shader.ExtraGodray = 0f;
                    shader.Stop();
                    renderedCount++;
                }
            }
            finally
            {
                // Re-enables blending, culling and depth testing, so later renderers see normal
                // state.
                capi.Render.GlToggleBlend(false, EnumBlendMode.Glow);
                capi.Render.GlEnableCullFace();
                capi.Render.GLEnableDepthTest();
            }

            // Reports the count from the first call only.
            if (!loggedBillboardCount)
            {
                loggedBillboardCount = true;
                capi.Logger.Notification(
                    "[AdAstra] Rendering {0} explicit celestial objects with the sun contract in phase {1}.",
                    renderedCount, phase);
            }

            if (!loggedSunContractSkipSummary)
            {
                loggedSunContractSkipSummary = true;
                capi.Logger.Notification(
                    "[AdAstra] Sun-contract skip summary: belowHorizon={0}, rendered={1}, orthoDebugSquares={2}.",
                    orthoDebugCount, renderedCount, ConfigLoader.Config.CelestialBillboardDebugSquares);
            }
        }

        /// <summary>
        /// Draws every star of each visible constellation with that constellation's texture. Each
        /// star gets deterministic jitter in position, magnitude and colour temperature, seeded
        /// from the constellation code and star id. An optional spread toward the constellation
        /// centroid is applied, followed by per-star twinkle, atlas bloom and glow.
        /// </summary>
        private void RenderConstellationStarsUsingSunContract(
            IReadOnlyCollection<VisibleConstellation> constellations,
            float visibilityFactor,
            SkyFrame skyFrame,
            double localSiderealRad,
            double playerX,
            double playerY,
            double playerZ,
            object sunMoonRenderer,
            AtlasData activeAtlas)
        {
            // With no constellations, it returns before any GL state is changed.
            if (constellations.Count == 0) return;

            MeshRef quadMesh = GetSunMoonQuadMeshRef(sunMoonRenderer) ?? GetCelestialQuadMeshRef(sunMoonRenderer);
            IStandardShaderProgram shader = capi.Render.StandardShader;
            float starPlacementDistance = Math.Max(1f, ConfigLoader.Internal.StellarCelestialPlacementDistance);
            int imageSize = GetSunMoonImageSize(sunMoonRenderer);
            // Elapsed time is wrapped at 1,000,000 ms, so the twinkle clock runs from 0 to 999.999
            // s and keeps float precision.
            float worldTimeSeconds = (capi.World.ElapsedMilliseconds % 1000000) / 1000f;
            Vec3f sunDir = ComputeNormalizedSunDirection(playerX, playerY, playerZ);

            capi.Render.GlToggleBlend(true, EnumBlendMode.Glow);
            capi.Render.GlDisableCullFace();
            capi.Render.GLDisableDepthTest();

            try
            {
                foreach (VisibleConstellation visibleConstellation in constellations)
                {
                    // The texture belongs to the constellation definition. If it is missing, the
                    // whole constellation is skipped.
                    int glTextureId = GetTextureId(visibleConstellation.Definition);
                    if (glTextureId == 0) continue;

                    // Circumpolar constellations twinkle at one sixth of the amplitude. This scale
                    // only feeds StarTwinkle.
                    float geometryScale = visibleConstellation.Definition.Circumpolar ? (1f / 6f) : 1f;
                    bool isAtlasConstellation = activeAtlas?.Contains(visibleConstellation.Definition.Code) ?? false;
                    float atlasScale = activeAtlas == null ? 1f : (isAtlasConstellation ? ConfigLoader.Internal.AtlasHighlightBloomScale : 1f);

                    // Spread centroid computed once per constellation.
                    // Slerping each star from this fixed centroid toward its original position
                    // keeps the shape of the pattern:
                    // - spreadScale=1.0: positions unchanged
                    // - spreadScale<1.0: stars cluster toward the centroid
                    // - spreadScale=0: all stars collapse to the centroid
                    float spreadScale = ConfigLoader.Internal.ConstellationSpreadScale;
                    double spreadCentroidX = 0, spreadCentroidY = 0, spreadCentroidZ = 0;
                    // A spread within 0.001 of 1 counts as no spread, which skips the centroid
                    // pass entirely.
                    bool applySpread = Math.Abs(spreadScale - 1.0f) > 0.001f;
                    if (applySpread)
                    {
                        foreach (ConstellationStarNode starNode in visibleConstellation.Definition.Stars)
                        {
                            double tx, ty, tz;
                            // The centroid is built from unjittered positions, while the stars
                            // themselves are jittered later.
                            if (TryResolveEquatorial(starNode, out double ra, out double dec))
                            {
                                EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - ra), dec,
                                    skyFrame, out tx, out ty, out tz);
                            }
                            else
                            {
                                EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - ResolveAzimuthRadians(starNode.X)), ResolveAltitudeRadians(starNode.Y),
                                    skyFrame, out tx, out ty, out tz);
                            }
                            spreadCentroidX += tx;
                            spreadCentroidY += ty;
                            spreadCentroidZ += tz;
                        }
                        // Normalises the summed directions onto the unit sphere. The sum can
                        // cancel to nearly zero when the stars lie in roughly opposite directions.
                        double cMag = Math.Sqrt(spreadCentroidX * spreadCentroidX + spreadCentroidY * spreadCentroidY + spreadCentroidZ * spreadCentroidZ);
                        if (cMag > 1e-6)
                        {
                            spreadCentroidX /= cMag;
                            spreadCentroidY /= cMag;
                            spreadCentroidZ /= cMag;
                        }
                        else
                        {
                            applySpread = false; // can't compute centroid; skip spread for this constellation
                        }
                    }

                    foreach (ConstellationStarNode starNode in visibleConstellation.Definition.Stars)
                    {
                        // Gives a per-star seed in 0 to 9999, taken from the constellation code
                        // and star id. It is stable for the life of the process and feeds every
                        // QuickHash jitter below.
                        int randomSeed = Math.Abs(HashCode.Combine(visibleConstellation.Definition.Code, starNode.Id)) % 10000;

                        // Resolve star world direction (RA/Dec first, XY-Altitude fallback)
                        double worldX, worldY, worldZ;
                        if (TryResolveEquatorial(starNode, out double coordRa, out double coordDec))
                        {
                            // Position jitter: ±0.5° random offset per star
                            double jitterRa = (QuickHash(randomSeed, 444f) * 2f - 1f) * (0.5f * (float)Math.PI / 180f) / Math.Max(0.01, Math.Cos(coordDec));
                            double jitterDec = (QuickHash(randomSeed, 888f) * 2f - 1f) * (0.5f * (float)Math.PI / 180f);
                            coordRa += jitterRa;
                            // The declination is clamped to the poles after jitter, so it cannot
                            // pass ±90°.
                            coordDec = Math.Clamp(coordDec + jitterDec, -Math.PI * 0.5, Math.PI * 0.5);
                            EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - coordRa), coordDec,
                                skyFrame, out worldX, out worldY, out worldZ);
                        }
                        else
                        {
                            // Nodes without equatorial coordinates use X as an azimuth and Y as an
                            // altitude, run through the same conversion as an RA/Dec pair.
                            EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - ResolveAzimuthRadians(starNode.X)), ResolveAltitudeRadians(starNode.Y),
                                skyFrame, out worldX, out worldY, out worldZ);
                        }

                        if (applySpread)
                        {
                            // Moves the star along the great circle from the centroid toward it,
                            // by a fraction equal to spreadScale.
                            SlerpDirection(spreadCentroidX, spreadCentroidY, spreadCentroidZ, ref worldX, ref worldY, ref worldZ, spreadScale);
                        }

                        // Uses the same -0.04 horizon cut as the catalogue path. Here there is no
                        // debug override.
                        if (worldY < -0.04) continue;

                        // Random per-star magnitude jitter: +/-0.4
                        float magJitterRange = 0.4f;
                        // A hash of 0.25 gives (0.5 - 1) × 0.4 = -0.2 magnitudes, which makes the
                        // star brighter.
                        float magJitter = (QuickHash(randomSeed, 222f) * 2f - 1f) * magJitterRange;
                        float effectiveMag = starNode.Magnitude + ConfigLoader.Internal.ConstellationStarMagnitudeOffset + magJitter;

                        // Compute brightness from magnitude
                        float brightness = StarBrightnessFromMagnitude(effectiveMag);
                        brightness *= visibleConstellation.ApparentBrightness;

                        // Sky magnitude visibility
                        float sunAngleDeg = ComputeSunAngleDeg(worldX, worldY, worldZ, sunDir);
                        // This visibility uses the jittered magnitude without the sky offset. The
                        // offset is added only for the size below.
                        float visibilityModifier = ResolveMagnitudeVisibility(visibilityFactor, sunAngleDeg, effectiveMag);
                        if (visibilityModifier <= 0f) continue;

                        // Apply per-star scintillation
                        brightness *= StarTwinkle(worldTimeSeconds, randomSeed, geometryScale);
                        brightness *= ConfigLoader.Internal.ConstellationStarBrightnessMultiplier;
                        brightness *= atlasScale;

                        // Per-star color temperature jitter
                        float tempJitter = (QuickHash(randomSeed, 777f) * 2f - 1f) * ConfigLoader.Internal.ConstellationStarColorTempJitter;
                        Vec4f color = ColorFromKelvin(starNode.ColorTemperature + tempJitter, 1f);
                        // visibilityFactor is passed where the catalogue path passes a sun-angle
                        // darkness value.
                        color = ApplyAtmosphericScatter(color, worldY, visibilityFactor, ConfigLoader.Config.AtmosphericScatterStrength);

                        float instrumentThreshold = ResolveInstrumentVisibilityThreshold();
                        float skyMagOffset = ComputeSkyMagOffset(visibilityFactor, sunAngleDeg);
                        // Size uses the sky-offset magnitude. Alpha here comes from brightness
                        // rather than perceptual opacity.
                        float sizeMagnitude = PerceptualStarSizeMultiplier(effectiveMag + skyMagOffset, instrumentThreshold);
                        float resolvedWorldSize = ResolveCelestialWorldSizeFromDegrees(
                            Math.Max(0.01f, ConfigLoader.Internal.StarBasePixelSize * sizeMagnitude * 0.03f),
                            starPlacementDistance
                        ) * ConfigLoader.Config.CelestialBillboardSizeMultiplier * atlasScale;

                        resolvedWorldSize = Math.Max(0.0025f, resolvedWorldSize);

                        // Deterministic per-star sprite spin
                        float spriteRoll = QuickHash(randomSeed, 500f) * 2f * (float)Math.PI;

                        // The bloom uses the fixed size multiplier of 2 and 10% of the visibility,
                        // and is drawn before the star so it sits behind it.
                        if (isAtlasConstellation)
                        {
                            // Translucent bloom behind atlas constellation stars, drawn before the star
                            float bloomSize = ResolveCelestialWorldSizeFromDegrees(
                                Math.Max(0.01f, ConfigLoader.Internal.StarBasePixelSize * 2.0f * 0.03f),
                                starPlacementDistance
                            ) * ConfigLoader.Config.CelestialBillboardSizeMultiplier;
                            BuildSunStyleModelMatrix(worldX, worldY, worldZ, bloomSize, playerY,
                                starPlacementDistance, imageSize, skyFrame, spriteRoll);
                            RenderStarQuad(shader, quadMesh, glTextureId, new Vec4f(color.R, color.G, color.B, 0.1f * visibilityModifier));
                        }

                        // The final alpha is clamped to 0 to 1. It also sets the strength and size
                        // of the glow below.
                        float finalAlpha = GameMath.Clamp(brightness * visibilityModifier, 0f, 1f);
                        Vec4f starTint = new Vec4f(color.R, color.G, color.B, finalAlpha);

                        BuildSunStyleModelMatrix(worldX, worldY, worldZ, resolvedWorldSize, playerY,
                            starPlacementDistance, imageSize, skyFrame, spriteRoll);
                        RenderStarQuad(shader, quadMesh, glTextureId, starTint);

                        // In this path the glow is drawn after the star, so it lands over the main
                        // sprite.
                        float glowAlpha = ConfigLoader.Internal.StarGlowMaxAlpha * finalAlpha * finalAlpha;
                        if (glowAlpha > 0.005f)
                        {
                            float glowSize = resolvedWorldSize * (1f + ConfigLoader.Internal.StarGlowSizeRange * finalAlpha);
                            Vec4f glowTint = new Vec4f(color.R, color.G, color.B, glowAlpha);
                            BuildSunStyleModelMatrix(worldX, worldY, worldZ, glowSize, playerY,
                                starPlacementDistance, imageSize, skyFrame, spriteRoll);
                            RenderStarQuad(shader, quadMesh, glTextureId, glowTint);
                        }
                    }
                }
            }
            finally
            {
                capi.Render.GlToggleBlend(false, EnumBlendMode.Glow);
                capi.Render.GlEnableCullFace();
                capi.Render.GLEnableDepthTest();
            }
        }

        /// <summary>
        /// Generates ProceduralMinorConstellationCount small clusters from the world seed. Each
        /// cluster has a centre, a brightness and 3 to 5 stars, and every value comes from H, so
        /// the pattern is the same whenever the seed and config are the same. Each star is placed
        /// at an offset from its cluster centre, tested against the horizon and magnitude
        /// visibility, and drawn with a glow when bright enough.
        /// </summary>
        private void RenderProceduralMinorConstellations(
            float visibilityFactor,
            SkyFrame skyFrame,
            double localSiderealRad,
            double playerX,
            double playerY,
            double playerZ,
            object sunMoonRenderer)
        {
            // Deterministic hash in [0, 1] keyed by world seed, cluster index and a per-value
            // slot. Masking to int.MaxValue keeps the numerator non-negative. Slots are spaced
            // five apart per star, so the indices si*5+10 through si*5+16 never collide between
            // stars of one cluster.
            // The mix is fixed rather than HashCode.Combine, which is randomised per process.
            float H(int seed, int dt, int dv)
            {
                // Three xor-shift-and-multiply rounds mix the inputs, and the top bit is cleared
                // before dividing.
                uint h = unchecked((uint)seed * 0x9E3779B1u ^ (uint)(dt * 31 + dv) * 0x85EBCA77u ^ 23100u);
                h = unchecked((h ^ (h >> 16)) * 0x7FEB352Du);
                h = unchecked((h ^ (h >> 15)) * 0x846CA68Bu);
                return ((h ^ (h >> 16)) & int.MaxValue) / (float)int.MaxValue;
            }

            int procCount = ConfigLoader.Config.ProceduralMinorConstellationCount;
            // A count of zero or less, or no sky visibility, returns before any GL state is
            // changed.
            if (procCount <= 0 || visibilityFactor <= 0f) return;
            // The world seed is masked to a non-negative int before it is used as the hash key.
            int worldSeed = (int)((uint)capi.World.Seed & int.MaxValue);

            MeshRef quadMesh = GetSunMoonQuadMeshRef(sunMoonRenderer) ?? GetCelestialQuadMeshRef(sunMoonRenderer);
            IStandardShaderProgram shader = capi.Render.StandardShader;
            float starPlacementDistance = Math.Max(1f, ConfigLoader.Internal.StellarCelestialPlacementDistance);
            int imageSize = GetSunMoonImageSize(sunMoonRenderer);
            float worldTimeSeconds = (capi.World.ElapsedMilliseconds % 1000000) / 1000f;
            Vec3f sunDir = ComputeNormalizedSunDirection(playerX, playerY, playerZ);

            capi.Render.GlToggleBlend(true, EnumBlendMode.Glow);
            capi.Render.GlDisableCullFace();
            capi.Render.GLDisableDepthTest();

            try
            {
                for (int pc = 0; pc < procCount; pc++)
                {
                    // RA is uniform over the full circle. Declination is the arcsine of a uniform
                    // value in -1 to 1, so cluster centres spread evenly over the sphere's area
                    // instead of bunching at the poles.
                    double clusterRa = H(worldSeed, pc, 0) * 2.0 * Math.PI;
                    double clusterDec = Math.Asin(Math.Clamp(H(worldSeed, pc, 1) * 2f - 1f, -1f, 1f));
                    // Cluster brightness ranges from 0.25 to 0.65.
                    float constellationBrightness = 0.25f + H(worldSeed, pc, 2) * 0.40f;

                    // H lies in 0 to 1, and multiplying by 2.99 then truncating gives 0, 1 or 2,
                    // so each cluster has 3 to 5 stars.
                    int starCount = 3 + (int)(H(worldSeed, pc, 3) * 2.99f);
                    for (int si = 0; si < starCount; si++)
                    {
                        // Each star sits 2° to 13° from the cluster centre, in a direction given
                        // by ang.
                        float angOffset = (2f + H(worldSeed, pc, si * 5 + 10) * 11f) * (float)Math.PI / 180f;
                        float ang = H(worldSeed, pc, si * 5 + 11) * 2f * (float)Math.PI;
                        double cosDec = Math.Max(0.05, Math.Cos(clusterDec));
                        // The RA offset is divided by cos(dec), floored at 0.05, so that clusters
                        // near the poles do not spread wildly in RA.
                        double raStar = clusterRa + angOffset * Math.Cos(ang) / cosDec;
                        double decStar = Math.Clamp(clusterDec + angOffset * Math.Sin(ang), -Math.PI * 0.5, Math.PI * 0.5);

                        EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - raStar), decStar,
                            skyFrame, out double wx, out double wy, out double wz);
                        if (wy < -0.04) continue;

                        // Generated stars have magnitudes from 3 to 5.5.
                        float magnitude = 3f + H(worldSeed, pc, si * 5 + 12) * 2.5f;
                        float sunAngleDeg = ComputeSunAngleDeg(wx, wy, wz, sunDir);
                        float magVisibility = ResolveMagnitudeVisibility(visibilityFactor, sunAngleDeg, magnitude);
                        if (magVisibility <= 0f) continue;

                        float rndSeed = H(worldSeed, pc, si * 5 + 14) * 9999f;
                        // Colour temperatures range from 4200 K to 8000 K.
                        float temp = 4200f + H(worldSeed, pc, si * 5 + 13) * 3800f;

                        // Shared brightness formula via perceptual compression
                        float instrumentThreshold = ResolveInstrumentVisibilityThreshold();
                        float skyMagOffset = ComputeSkyMagOffset(visibilityFactor, sunAngleDeg);
                        float effectiveMagnitude = magnitude + skyMagOffset;
                        // Opacity combines perceptual opacity, cluster brightness and magnitude
                        // visibility, then is scaled by the twinkle.
                        float visibility = PerceptualStarOpacity(effectiveMagnitude, instrumentThreshold)
                                           * constellationBrightness * magVisibility;
                        visibility *= StarTwinkle(worldTimeSeconds, (float)rndSeed, 1f);
                        Vec4f starColor = ColorFromKelvin(temp, 1f);
                        starColor = ApplyAtmosphericScatter(starColor, wy, visibilityFactor, ConfigLoader.Config.AtmosphericScatterStrength);
                        float clampedAlpha = Math.Clamp(visibility, 0f, 1f);
                        // Stars whose clamped alpha is 0.002 or less are skipped before any
                        // texture lookup.
                        if (clampedAlpha <= 0.002f) continue;

                        float perceptualSizeMult = PerceptualStarSizeMultiplier(effectiveMagnitude, instrumentThreshold);
                        float procStarSizeDegrees = Math.Max(0.01f, ConfigLoader.Internal.StarBasePixelSize * perceptualSizeMult * 0.03f);
                        float worldStarSize = Math.Max(0.0025f, ResolveCelestialWorldSizeFromDegrees(procStarSizeDegrees, starPlacementDistance) * ConfigLoader.Config.CelestialBillboardSizeMultiplier);
                        float spriteRoll = H(worldSeed, pc, si * 5 + 16) * 2f * (float)Math.PI;

                        // The texture is chosen by PickStarTexturePath from a HashCode.Combine of
                        // the seed, cluster and star index.
                        string procTexturePath = ConfigLoader.Internal.PickStarTexturePath(HashCode.Combine(worldSeed, pc, si, 0xC0FFEE));
                        int glTextureId = GetTextureId(procTexturePath);
                        // Unlike the catalogue path, there is no default-texture fallback here. A
                        // missing texture simply drops the star.
                        if (glTextureId == 0) continue;

                        BuildSunStyleModelMatrix(wx, wy, wz, worldStarSize, playerY,
                            starPlacementDistance, imageSize, skyFrame, spriteRoll);

                        RenderStarQuad(shader, quadMesh, glTextureId, new Vec4f(starColor.R, starColor.G, starColor.B, clampedAlpha));

                        // The glow follows the same quadratic alpha rule as the other paths and is
                        // drawn after the star.
                        float glowAlpha = ConfigLoader.Internal.StarGlowMaxAlpha * clampedAlpha * clampedAlpha;
                        if (glowAlpha > 0.005f)
                        {
                            float glowSize = worldStarSize * (1f + ConfigLoader.Internal.StarGlowSizeRange * clampedAlpha);
                            BuildSunStyleModelMatrix(wx, wy, wz, glowSize, playerY,
                                starPlacementDistance, imageSize, skyFrame, spriteRoll);
                            RenderStarQuad(shader, quadMesh, glTextureId, new Vec4f(starColor.R, starColor.G, starColor.B, glowAlpha));
                        }
                    }
                }
            }
            finally
            {
                // Re-enables blending, culling and depth testing, so later renderers see normal
                // state.
                capi.Render.GlToggleBlend(false, EnumBlendMode.Glow);
                capi.Render.GlEnableCullFace();
                capi.Render.GLEnableDepthTest();
            }
        }

        /// <summary>
        /// Render a star quad with the Sun/Moon shader setup: ViewMatrix=sky view or CameraMatrixOriginf,
        /// ProjectionMatrix=CurrentProjectionMatrix, skyShaded=1.
        /// The model matrix must be built by the caller first.
        /// </summary>
        private void RenderStarQuad(IStandardShaderProgram shader, MeshRef quadMesh, int textureId, Vec4f tint)
        {
            // The light colour reuses the tint's RGB at full alpha, while transparency comes only
            // from the tint.
            shader.Use();
            shader.RgbaTint = tint;
            shader.RgbaAmbientIn = ColorUtil.WhiteRgbVec;
            shader.RgbaLightIn = new Vec4f(tint.R, tint.G, tint.B, 1f);
            shader.RgbaFogIn = capi.Render.FogColor;
            shader.ExtraGlow = 0;
            shader.FogMinIn = capi.Render.FogMin;
            shader.FogDensityIn = capi.Render.FogDensity;
            shader.DontWarpVertices = 0;
            shader.AddRenderFlags = 0;
            shader.ExtraZOffset = 0f;
            shader.NormalShaded = 0;
            shader.OverlayOpacity = 0f;
            // ExtraGodray is set for this draw only. It is reset to 0 before Stop, leaving it at 0
            // for whatever uses the standard shader next.
            shader.ExtraGodray = 1f / 3f;
            shader.AlphaTest = 0.01f;
            // Falls back to the camera's origin matrix when no sky view matrix has been set.
            shader.ViewMatrix = this.skyViewMatrix ?? capi.Render.CameraMatrixOriginf;
            shader.ProjectionMatrix = capi.Render.CurrentProjectionMatrix;
            shader.Tex2D = textureId;
            shader.UniformMatrix("modelMatrix", Matrix4ToArray(this.modelMatrixOpenTk));
            shader.Uniform("skyShaded", 1);
            capi.Render.RenderMesh(quadMesh);
            shader.ExtraGodray = 0f;
            shader.Stop();
        }

        /// <summary>
        /// Spherical interpolation from direction a toward direction b, written back into b. A t of
        /// 1 leaves b unchanged and a t of 0 gives a. For example, with an angle of 10° and t of
        /// 0.5, wa = wb = sin 5° / sin 10° ≈ 0.502, which gives the unit midpoint. When the two
        /// directions are almost identical (angle below 1e-6), b is left as it is.
        /// </summary>
        private static void SlerpDirection(double ax, double ay, double az, ref double bx, ref double by, ref double bz, float t)
        {
            double theta = Math.Acos(Math.Clamp(ax * bx + ay * by + az * bz, -1, 1));
            if (theta < 1e-6) return;
            double sinT = Math.Sin(theta);
            double wa = (Math.Sin((1.0 - t) * theta)) / sinT;
            double wb = (Math.Sin(t * theta)) / sinT;
            bx = wa * ax + wb * bx;
            by = wa * ay + wb * by;
            bz = wa * az + wb * bz;
        }

        /// <summary>
        /// Map star magnitude to a brightness factor.
        /// </summary>
        private static float StarBrightnessFromMagnitude(float magnitude)
        {
            // Magnitude 0.4 or brighter gives 1, and magnitude 1.4 or fainter gives 0.2. Between
            // them the value falls linearly, so magnitude 0.9 gives 0.6.
            float normalized = Math.Clamp((magnitude - 0.4f) / 1f, 0f, 1f);
            return 1f - normalized * 0.8f;
        }

        /// <summary>
        /// Compute how present a star should feel on the slicer at this magnitude.
        /// -1.5 is fully present and below that stays pinned there.
        /// The limiting magnitude is fully absent.
        /// </summary>
        private static float PerceptualStarPresence(float magnitude, float limitMag)
        {
            // Presence falls linearly from 1 at the bright anchor to 0 at the limit. For example,
            // with an anchor of -1.5 and a limit of 6, the range is 7.5, so magnitude 2.25 gives
            // 0.5.
            float brightRange = limitMag - StarBrightAnchorMagnitude;
            // A limit at or below the anchor would leave no range, so every star counts as fully
            // present.
            if (brightRange <= 0.001f) return 1f;
            return GameMath.Clamp((limitMag - magnitude) / brightRange, 0f, 1f);
        }

        /// <summary>
        /// Opacity is eased so stars ramp in faster near the bright anchor and
        /// then linger longer, which is much more playable on the slicer.
        /// </summary>
        private static float PerceptualStarOpacity(float magnitude, float limitMag) =>
            MathF.Pow(PerceptualStarPresence(magnitude, limitMag), 0.6f);

        /// <summary>
        /// Size runs from 0.8 times at the limit to 1.2 times at the bright anchor.
        /// </summary>
        private static float PerceptualStarSizeMultiplier(float magnitude, float limitMag) =>
            0.8f + PerceptualStarPresence(magnitude, limitMag) * 0.4f;

        private static float QuickHash(float a, float b)
        {
            // Both inputs are truncated to hundredths before hashing. HashCode.Combine is seeded
            // per process, so the result in 0 to 0.99999 is stable only within one run.
            return Math.Abs(HashCode.Combine((int)(a*100), (int)(b*100)) % 100000) / 100000f;
        }

        /// <summary>
        /// Two sines at different rates beat against each other. With a scale of 1, the factor
        /// stays within 0.94 to 1.06, and the star id shifts the phase so that stars do not pulse
        /// together.
        /// </summary>
        private static float StarTwinkle(float time, float starId, float scale)
        {
            // Dual-sine beating pattern
            return 1.0f
                + MathF.Sin(time * 3.7f + starId * 127.3f) * 0.04f * scale
                + MathF.Sin(time * 7.1f + starId * 43.1f) * 0.02f * scale;
        }

        /// <summary>
        /// Read DarkVision's resolved nighttime limit if available; otherwise use our defaults.
        /// </summary>
        private static float ResolveNakedEyeNighttimeLimit()
        {
            // A value from the DarkVision compat layer takes priority. When it returns null, the
            // configured limit is used.
            float? darkVisionLimit = DarkVisionCompat.GetNighttimeLimitingMagnitude();
            if (darkVisionLimit.HasValue)
            {
                return darkVisionLimit.Value;
            }
            return ConfigLoader.Config.NakedEyeMagnitudeLimit;
        }

        /// <summary>
        /// Instrument threshold = naked-eye + zoom blend.
        /// The threshold moves from the naked-eye limit at zoom 1.0 toward
        /// MaxZoomedMagnitudeLimit at CurrentZoomMin (max magnification).
        /// </summary>
        private static float ResolveInstrumentVisibilityThreshold()
        {
            float nakedEye = ResolveNakedEyeNighttimeLimit();
            float maxInstrument = ConfigLoader.Config.MaxZoomedMagnitudeLimit;
            float minZoom = SextantZoomPatch.CurrentZoomMin;
            // A minimum zoom of 1 or more means no magnification is possible, and returning early
            // also avoids dividing by zero below.
            if (minZoom >= 1f) return nakedEye;
            float zoom = Math.Clamp(SextantZoomPatch.ZoomRatio, minZoom, 1f);
            // Linear blend by zoom. For example, a naked-eye limit of 6, instrument limit of 10,
            // minimum zoom of 0.2 and current zoom of 0.6 give t = 0.4 / 0.8 = 0.5, so the
            // threshold is 8.
            float t = (1.0f - zoom) / (1.0f - minZoom);
            return nakedEye + (maxInstrument - nakedEye) * t;
        }

        /// <summary>
        /// Decide whether a given celestial object should be rendered as an "unresolved" star billboard
        /// based on its zoom-adjusted angular size relative to the configured disk resolution threshold.
        ///
        /// Only point-source-like objects (Star, DeepSpaceObject, PlanetaryMoon) can be unresolved.
        /// </summary>
        private static bool ShouldRenderAsUnresolvedStar(
            CelestialObjectDefinition definition,
            float angularSizeDegrees)
        {
            bool eligible = definition.Type switch
            {
                CelestialObjectType.Star => true,
                CelestialObjectType.DeepSpaceObject => true,
                CelestialObjectType.PlanetaryMoon => true,
                _ => false,
            };

            // Dividing by the zoom ratio enlarges the size as the zoom ratio drops. For example,
            // 0.05° at a ratio of 0.25 counts as 0.2°, which can lift an object past the threshold
            // so that it is drawn as a disk.
            return eligible && (angularSizeDegrees / SextantZoomPatch.ZoomRatio) < ConfigLoader.Internal.DiskResolutionThresholdDegrees;
        }
    }
}
