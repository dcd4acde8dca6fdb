/*
 * Simulates meteor-shower streaks and draws a procedural Milky Way band plus deep-sky patches as
 * textured sky quads. RenderMeteorShowersUsingSunContract works on the shared activeStreaks list
 * in three steps: it adds streaks through SpawnMeteorStreak and GetRandomPerpendicular, moves each
 * along a great circle, then draws the streaks that remain. RenderMilkyWayLayer first refreshes
 * the cached blob arrays through EnsureDeepSkyPatchBlobs and GenerateMilkyWayBlobs, which are kept
 * in fields keyed on texture-path count and world seed. It then draws them. StableStringHash
 * supplies seeds that repeat between runs. Both draw passes switch off culling and depth testing
 * and restore that state in finally blocks.
 */
using AdAstra.Celestial;
using AdAstra.Compat;
using AdAstra.Config;
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using OpenTK.Mathematics;

namespace AdAstra.Rendering;

public partial class ConstellationSkyRenderer
{
    // ───────── Meteor shower streaks ─────────
    /// <summary>
    /// Spawns, advances and draws meteor streaks for every meteor shower that is
    /// within its peak window on the current calendar day. Each streak is a
    /// camera-facing tail quad whose long axis points away from the direction of travel.
    /// </summary>
    private void RenderMeteorShowersUsingSunContract(
        IReadOnlyCollection<VisibleCelestialObject> celestialObjects,
        float deltaTime,
        float visibilityFactor,
        SkyFrame skyFrame,
        double observerLatitudeRad,
        double localSiderealRad,
        double playerX,
        double playerY,
        double playerZ,
        object sunMoonRenderer)
    {
        // Near-invisible skies drop every live streak, so meteors do not reappear mid-flight when
        // the sky brightens again.
        if (visibilityFactor < 0.01f)
        {
            activeStreaks.Clear();
            return;
        }

        // ───── Meteor-shower day check ─────
        // Use the yearly-wrap half-width math so showers peaking near the year
        // boundary still ramp up and down smoothly.
        IClientGameCalendar meteorCalendar = capi.World.Calendar;
        double meteorTotalDays = meteorCalendar.TotalDays;
        double meteorDaysPerYear = meteorCalendar.DaysPerYear;
        // Day of the current year, used to measure distance to each shower's peak day.
        double currentDay = meteorTotalDays % meteorDaysPerYear;

        // ───── Spawn ─────
        foreach (VisibleCelestialObject vco in celestialObjects)
        {
            CelestialObjectDefinition def = vco.Definition;
            if (def.Type != CelestialObjectType.MeteorShower) continue;
            if (def.MeteorShowerPeakRate <= 0f) continue;

            // Half-width is floored at half a day so the division below never uses zero or a tiny
            // value.
            float halfWidth = Math.Max(0.5f, def.MeteorShowerHalfWidthDays);
            // Wraps the difference into ±half a year. With 360 days per year, peak day 355 and
            // current day 3, delta starts at -352 and becomes 8. With a half-width of 10 that
            // gives a proximity of 0.2.
            float delta = (float)(currentDay - def.MeteorShowerPeakDay);
            if (delta > meteorDaysPerYear * 0.5) delta -= (float)meteorDaysPerYear;
            if (delta < -meteorDaysPerYear * 0.5) delta += (float)meteorDaysPerYear;
            float proximity = Math.Max(0f, 1f - Math.Abs(delta) / halfWidth);
            if (proximity <= 0f) continue;

            // Streaks are counted per shower by matching ShowerCode, and each shower is capped at
            // 50 live streaks.
            int activeForShower = 0;
            foreach (ActiveMeteorStreak s in activeStreaks)
                if (s.ShowerCode == def.Code) activeForShower++;
            if (activeForShower >= 50) continue;

            // Expected new streaks this frame is the peak rate divided by 3600, scaled by
            // proximity and deltaTime. With a rate of 3600, proximity 0.5 and deltaTime 0.02, the
            // result is 0.01.
            float expectedAlive = def.MeteorShowerPeakRate * proximity / 3600.0f * deltaTime;
            int spawnGuess = (int)expectedAlive;
            // The fractional part becomes a chance of one extra spawn. For 0.3 expected, one
            // streak spawns about 30% of the time. The result is then clipped to the room left
            // under the cap.
            if (meteorRng.NextDouble() < expectedAlive - spawnGuess) spawnGuess++;
            spawnGuess = Math.Min(spawnGuess, 50 - activeForShower);
            // Color is resolved once per shower and shared by all streaks spawned from it this
            // frame.
            Vec4f color = ResolveCelestialObjectColor(def, vco.ApparentBrightness * ConfigLoader.Internal.CelestialObjectBrightnessMultiplier);
            for (int i = 0; i < spawnGuess; i++)
            {
                // SpawnMeteorStreak may reject a streak whose head starts too far below the
                // horizon, so fewer than spawnGuess streaks can be added.
                SpawnMeteorStreak(def, skyFrame, observerLatitudeRad, localSiderealRad, color);
            }
        }

        // ───── Advance ─────
        // Rotate each head along its travel direction by the angular speed; cull by age.
        for (int i = activeStreaks.Count - 1; i >= 0; i--)
        {
            ActiveMeteorStreak streak = activeStreaks[i];
            streak.Age += deltaTime;
            if (streak.Age >= streak.MaxAge)
            {
                activeStreaks.RemoveAt(i);
                continue;
            }

            // Rotates head and travel together in the plane they span by angle step. Because the
            // two are orthonormal, the head follows a great circle and the travel vector stays
            // tangent to it.
            float step = streak.AngularSpeedRad * deltaTime;
            double cosStep = Math.Cos(step);
            double sinStep = Math.Sin(step);
            double nextX = cosStep * streak.HeadX + sinStep * streak.TravelX;
            double nextY = cosStep * streak.HeadY + sinStep * streak.TravelY;
            double nextZ = cosStep * streak.HeadZ + sinStep * streak.TravelZ;
            double nextTravelX = cosStep * streak.TravelX - sinStep * streak.HeadX;
            double nextTravelY = cosStep * streak.TravelY - sinStep * streak.HeadY;
            double nextTravelZ = cosStep * streak.TravelZ - sinStep * streak.HeadZ;
            // In exact arithmetic the rotated vectors stay unit length. Dividing by the head's
            // length removes rounding drift over many frames. A near-zero length leaves the old
            // values untouched.
            double nextLen = Math.Sqrt(nextX * nextX + nextY * nextY + nextZ * nextZ);
            if (nextLen > 1e-9)
            {
                streak.HeadX = nextX / nextLen;
                streak.HeadY = nextY / nextLen;
                streak.HeadZ = nextZ / nextLen;
                streak.TravelX = nextTravelX / nextLen;
                streak.TravelY = nextTravelY / nextLen;
                streak.TravelZ = nextTravelZ / nextLen;
            }
        }

        // Returning here skips the render-state toggles when there is nothing to draw.
        if (activeStreaks.Count == 0) return;

        // ───── Geometry ─────
        float placementDist = Math.Max(1f, ConfigLoader.Internal.StellarCelestialPlacementDistance);
        MeshRef cometTailMesh = GetCometTailMeshRef();
        IStandardShaderProgram prog = capi.Render.StandardShader;
        int starTexId = GetTextureId(ConfigLoader.Internal.DefaultStarTexturePath());

        // Blending on and culling and depth testing off let the streak quads draw over the sky
        // without being hidden. The finally block restores this state even if drawing throws.
        capi.Render.GlToggleBlend(true, EnumBlendMode.Standard);
        capi.Render.GlDisableCullFace();
        capi.Render.GLDisableDepthTest();
        try
        {
            OpenTK.Mathematics.Quaternion cameraRotation = ResolveCameraFacingRotation();
            // The camera's right and up axes are used below to find which way the tail points on
            // screen.
            OpenTK.Mathematics.Vector3 cameraRight = OpenTK.Mathematics.Vector3.Transform(OpenTK.Mathematics.Vector3.UnitX, cameraRotation);
            OpenTK.Mathematics.Vector3 cameraUp = OpenTK.Mathematics.Vector3.Transform(OpenTK.Mathematics.Vector3.UnitY, cameraRotation);
            // Raises the apparent horizon slightly with altitude. At 200 blocks above sea level
            // the quads move down by 0.02 units.
            float heightOffset = (float)((playerY - capi.World.SeaLevel) / 10000d);

            foreach (ActiveMeteorStreak streak in activeStreaks)
            {
                // Streaks are drawn until their head is slightly below the horizon, a tighter
                // limit than the -0.1 used at spawn.
                if (streak.HeadY < -0.04) continue;  // behind horizon

                float ageRatio = streak.Age / streak.MaxAge;
                // Quadratic fade over the streak's life. At half of MaxAge the opacity is 0.25 of
                // visibilityFactor.
                float opacity = (1f - ageRatio) * (1f - ageRatio) * visibilityFactor;
                if (opacity < 0.005f) continue;

                // LengthRad is converted back to degrees for ResolveCelestialWorldSizeFromDegrees.
                // Width is fixed at 6% of length.
                float streakLength = ResolveCelestialWorldSizeFromDegrees(streak.LengthRad / 0.017453292f, placementDist) * ConfigLoader.Config.CelestialBillboardSizeMultiplier;
                float streakWidth = streakLength * 0.06f;
                float posX = (float)(streak.HeadX * placementDist);
                float posY = (float)(streak.HeadY * placementDist) - heightOffset;
                float posZ = (float)(streak.HeadZ * placementDist);

                // The tail trails behind the head, opposite to the direction of travel.
                OpenTK.Mathematics.Vector3 tailDir = new(-(float)streak.TravelX, -(float)streak.TravelY, -(float)streak.TravelZ);
                // Projects the tail direction onto the camera plane. The atan2 gives the roll that
                // turns the quad's local +Y axis toward the tail: zero when the tail points
                // straight up on screen, and a quarter turn when it points right.
                float tailRight = OpenTK.Mathematics.Vector3.Dot(tailDir, cameraRight);
                float tailUp = OpenTK.Mathematics.Vector3.Dot(tailDir, cameraUp);
                float roll = -(float)Math.Atan2(tailRight, tailUp);

                // OpenTK multiplies row vectors, so these steps apply left to right. Length goes
                // on local Y, then the roll, then camera facing, then placement at the head.
                modelMatrixOpenTk = OpenTK.Mathematics.Matrix4.CreateScale(streakWidth, streakLength, 1f)
                    * OpenTK.Mathematics.Matrix4.CreateRotationZ(roll)
                    * OpenTK.Mathematics.Matrix4.CreateFromQuaternion(cameraRotation)
                    * OpenTK.Mathematics.Matrix4.CreateTranslation(posX, posY, posZ);

                Vec4f tint = new(streak.Color.R, streak.Color.G, streak.Color.B, opacity);
                prog.Use();
                prog.RgbaTint = tint;
                prog.RgbaAmbientIn = ColorUtil.WhiteRgbVec;
                prog.RgbaLightIn = new Vec4f(tint.R, tint.G, tint.B, 1f);
                prog.RgbaFogIn = capi.Render.FogColor;
                prog.ExtraGlow = 0;
                prog.FogMinIn = capi.Render.FogMin;
                prog.FogDensityIn = capi.Render.FogDensity;
                prog.DontWarpVertices = 0;
                prog.AddRenderFlags = 0;
                prog.ExtraZOffset = 0f;
                prog.NormalShaded = 0;
                prog.OverlayOpacity = 0f;
                prog.ExtraGodray = 0.15f;
                prog.AlphaTest = 0.005f;
                // The sky-specific view matrix is used when one is set, otherwise the camera
                // matrix at the origin.
                prog.ViewMatrix = skyViewMatrix ?? capi.Render.CameraMatrixOriginf;
                prog.ProjectionMatrix = capi.Render.CurrentProjectionMatrix;
                prog.Tex2D = starTexId;
                prog.UniformMatrix("modelMatrix", Matrix4ToArray(modelMatrixOpenTk));
                prog.Uniform("skyShaded", 1);
                capi.Render.RenderMesh(cometTailMesh);
                // ExtraGodray is reset before Stop so the 0.15 used for streaks does not carry
                // into later draws that share the standard shader.
                prog.ExtraGodray = 0f;
                prog.Stop();
            }
        }
        finally
        {
            capi.Render.GlToggleBlend(false, EnumBlendMode.Standard);
            capi.Render.GlEnableCullFace();
            capi.Render.GLEnableDepthTest();
        }
    }

    private void RenderMilkyWayLayer(
        float visibilityFactor,
        SkyFrame skyFrame,
        double localSiderealRad,
        double playerY,
        object sunMoonRenderer)
    {
        // Deep-sky blobs are refreshed before the early-out checks, so their cache keys are kept
        // current even when nothing is drawn.
        EnsureDeepSkyPatchBlobs();

        bool renderMilkyWay = ConfigLoader.Config.EnableMilkyWayLayer && milkyWayBlobs.Length > 0;
        bool renderDeepSky  = deepSkyPatchBlobs.Length > 0;
        if ((!renderMilkyWay && !renderDeepSky) || visibilityFactor < 0.01f) return;

        string[]? paths = ConfigLoader.Internal.MilkyWayBlobTexturePaths;
        if (paths is null || paths.Length == 0) return;
        // The Milky Way blobs are rebuilt whenever the number of configured texture paths differs
        // from the count they were built with. This keeps every stored TextureIdx inside paths.
        if (milkyWayBlobsTexCount != paths.Length) GenerateMilkyWayBlobs();

        float placementDist = Math.Max(1f, ConfigLoader.Internal.StellarCelestialPlacementDistance);
        // The sun/moon quad mesh is preferred, with a fallback to the celestial quad mesh.
        MeshRef quadMesh = GetSunMoonQuadMeshRef(sunMoonRenderer) ?? GetCelestialQuadMeshRef(sunMoonRenderer);
        int sunTexSize   = GetSunMoonImageSize(sunMoonRenderer);

        float blobSizeWorld = ResolveCelestialWorldSizeFromDegrees(ConfigLoader.Internal.MilkyWayBlobAngularSizeDegrees, placementDist);

        // When dark-vision adaptation is available it drives night visibility, ramping between 0.2
        // and 0.75. Otherwise sky visibility is ramped between 0.7 and 1.
        float nightVis = DarkVisionCompat.GetAdaptationLevel() is float darkVisionAmount
            ? SmoothStep(0.2f, 0.75f, darkVisionAmount)
            : SmoothStep(0.7f, 1f, visibilityFactor);
        if (nightVis <= 0f) return;

        // Sun position for the magnitude-based visibility of the deep-sky patches.
        IPlayer sunPlayer = capi.World.Player;
        EntityPos? sunPos = sunPlayer?.Entity?.Pos;
        // Without a player entity the sun is treated as pointing straight down, so it counts as
        // below the horizon.
        Vec3f sunDir = sunPos is not null
            ? ComputeNormalizedSunDirection(sunPos.X, sunPos.Y, sunPos.Z)
            : new Vec3f(0f, -1f, 0f);
        // Sun angle is taken against the up vector and feeds the magnitude-based fade of deep-sky
        // patches.
        float sunAngleDeg = ComputeSunAngleDeg(0d, 1d, 0d, sunDir);

        IStandardShaderProgram prog = capi.Render.StandardShader;

        // Glow blending is used for the soft blob layer. The finally block restores it together
        // with culling and depth testing.
        capi.Render.GlToggleBlend(true, EnumBlendMode.Glow);
        capi.Render.GlDisableCullFace();
        capi.Render.GLDisableDepthTest();
        try
        {
            if (renderMilkyWay)
            {
                float layerOpacity = ConfigLoader.Config.MilkyWayBlobOpacity * nightVis;
                foreach (MilkyWayBlob blob in milkyWayBlobs)
                {
                    // Hour angle is local sidereal time minus right ascension, so blobs turn with
                    // the sky like stars.
                    EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - blob.RaRad), blob.DecRad, skyFrame, out double dirX, out double dirY, out double dirZ);
                    // Blobs slightly below the horizon are still drawn so that quads straddling it
                    // do not pop.
                    if (dirY < -0.15) continue;

                    float blobAlpha = blob.BrightnessScale * layerOpacity;
                    if (blobAlpha < 0.002f) continue;

                    int texId = GetTextureId(paths[blob.TextureIdx]);
                    // A texture id of 0 is treated as unavailable, and that blob is skipped.
                    if (texId == 0) continue;

                    // The upload below reads the shared modelMatrixOpenTk field right after this
                    // call.
                    BuildSunStyleModelMatrix(dirX, dirY, dirZ, blobSizeWorld, playerY, placementDist, sunTexSize, skyFrame, 0f);
                    Vec4f tint = new(blob.TintR, blob.TintG, blob.TintB, blobAlpha);
                    prog.Use();
                    prog.RgbaTint = tint;
                    prog.RgbaAmbientIn = ColorUtil.WhiteRgbVec;
                    prog.RgbaLightIn = new Vec4f(blob.TintR, blob.TintG, blob.TintB, 1f);
                    prog.RgbaFogIn = capi.Render.FogColor;
                    prog.ExtraGlow = 0;
                    prog.FogMinIn = capi.Render.FogMin;
                    prog.FogDensityIn = capi.Render.FogDensity;
                    prog.DontWarpVertices = 0;
                    prog.AddRenderFlags = 0;
                    prog.ExtraZOffset = 0f;
                    prog.NormalShaded = 0;
                    prog.OverlayOpacity = 0f;
                    prog.ExtraGodray = 0f;
                    prog.AlphaTest = 0.002f;
                    prog.ViewMatrix = skyViewMatrix ?? capi.Render.CameraMatrixOriginf;
                    prog.ProjectionMatrix = capi.Render.CurrentProjectionMatrix;
                    prog.Tex2D = texId;
                    prog.UniformMatrix("modelMatrix", Matrix4ToArray(modelMatrixOpenTk));
                    prog.Uniform("skyShaded", 1);
                    capi.Render.RenderMesh(quadMesh);
                    prog.Stop();
                }
            }

            DeepSkyPatchConfig[]? patches = ConfigLoader.Internal.DeepSkyPatches;
            for (int pi = 0; pi < deepSkyPatchBlobs.Length; pi++)
            {
                MilkyWayBlob[] patchBlobs = deepSkyPatchBlobs[pi];
                if (patchBlobs.Length == 0) continue;

                // When the patch config array is missing or shorter than the generated blobs,
                // defaults of magnitude 5.5 and opacity 0.02 are used.
                float magnitude = patches is not null && pi < patches.Length ? patches[pi].Magnitude : 5.5f;
                // Fainter magnitudes need a darker sky and a lower sun before a patch shows, and
                // the whole patch is skipped when its opacity is negligible.
                float magnitudeVisibility = ResolveMagnitudeVisibility(visibilityFactor, sunAngleDeg, magnitude);
                float patchOpacity = (patches is not null && pi < patches.Length ? patches[pi].Opacity : 0.02f) * magnitudeVisibility * nightVis;
                if (patchOpacity < 0.001f) continue;

                foreach (MilkyWayBlob blob in patchBlobs)
                {
                    EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - blob.RaRad), blob.DecRad, skyFrame, out double dirX, out double dirY, out double dirZ);
                    if (dirY < -0.15) continue;

                    float blobAlpha = blob.BrightnessScale * patchOpacity;
                    if (blobAlpha < 0.002f) continue;

                    int texId = GetTextureId(paths[blob.TextureIdx]);
                    if (texId == 0) continue;

                    BuildSunStyleModelMatrix(dirX, dirY, dirZ, blobSizeWorld, playerY, placementDist, sunTexSize, skyFrame, 0f);
                    Vec4f tint = new(blob.TintR, blob.TintG, blob.TintB, blobAlpha);
                    prog.Use();
                    prog.RgbaTint = tint;
                    prog.RgbaAmbientIn = ColorUtil.WhiteRgbVec;
                    prog.RgbaLightIn = new Vec4f(blob.TintR, blob.TintG, blob.TintB, 1f);
                    prog.RgbaFogIn = capi.Render.FogColor;
                    prog.ExtraGlow = 0;
                    prog.FogMinIn = capi.Render.FogMin;
                    prog.FogDensityIn = capi.Render.FogDensity;
                    prog.DontWarpVertices = 0;
                    prog.AddRenderFlags = 0;
                    prog.ExtraZOffset = 0f;
                    prog.NormalShaded = 0;
                    prog.OverlayOpacity = 0f;
                    prog.ExtraGodray = 0f;
                    prog.AlphaTest = 0.002f;
                    prog.ViewMatrix = skyViewMatrix ?? capi.Render.CameraMatrixOriginf;
                    prog.ProjectionMatrix = capi.Render.CurrentProjectionMatrix;
                    prog.Tex2D = texId;
                    prog.UniformMatrix("modelMatrix", Matrix4ToArray(modelMatrixOpenTk));
                    prog.Uniform("skyShaded", 1);
                    capi.Render.RenderMesh(quadMesh);
                    prog.Stop();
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
    /// Builds the Milky Way blobs as points scattered around the galactic plane. Each blob gets a
    /// brightness and a warm-to-cool tint based on its galactic longitude. When the layer is off or
    /// unconfigured, it leaves an empty array and a texture count of 0.
    /// </summary>
    private void GenerateMilkyWayBlobs()
    {
        InternalConfig cfg = ConfigLoader.Internal;
        if (!ConfigLoader.Config.EnableMilkyWayLayer || cfg.MilkyWayBlobCount <= 0 || cfg.MilkyWayBlobTexturePaths.Length == 0)
        {
            milkyWayBlobs = Array.Empty<MilkyWayBlob>();
            milkyWayBlobsTexCount = 0;
            return;
        }

        // A stable string hash keeps this layout the same between sessions.
        Random rng = new(StableStringHash(cfg.MilkyWayBlobSeedSalt));

        // Galactic north pole direction in equatorial xyz.
        const double northDecRad = 0.4734729194810217;   // NGP dec ≈ 27.128°N
        const double northRaRad = 3.3659547289336635;    // NGP RA  ≈ 192.855°
        double cosNorthDecRad = Math.Cos(northDecRad), sinNorthDecRad = Math.Sin(northDecRad);
        double cosNorthRaRad = Math.Cos(northRaRad), sinNorthRaRad = Math.Sin(northRaRad);

        // Unit vector of the pole in this xyz convention: y carries sin(dec), and x and z carry
        // the RA components.
        double np0C = cosNorthDecRad * cosNorthRaRad;
        double np1C = sinNorthDecRad;
        double np2C = cosNorthDecRad * sinNorthRaRad;

        // Gram-Schmidt — build an orthonormal basis spanning the galactic plane
        // (perpendicular to the north pole direction): hillDir and c2.
        double hill0 = System.Math.Abs(np0C) < 0.9 ? 1.0 : 0.0;
        double hill1 = System.Math.Abs(np0C) < 0.9 ? 0.0 : 1.0;
        double hill2 = 0.0;

        // hillDir = hill - dot(hill, northDir) * northDir
        double dot = hill0 * np0C + hill1 * np1C + hill2 * np2C;
        hill0 -= dot * np0C; hill1 -= dot * np1C; hill2 -= dot * np2C;
        double hillLen = Math.Sqrt(hill0 * hill0 + hill1 * hill1 + hill2 * hill2);
        hill0 /= hillLen; hill1 /= hillLen; hill2 /= hillLen;

        // northDir × hillDir  (right-handed cross product)
        double c2X = np1C * hill2 - np2C * hill1;
        double c2Y = np2C * hill0 - np0C * hill2;
        double c2Z = np0C * hill1 - np1C * hill0;

        const double latitudeStddevRad = 0.13962633907794952;  // ≈ 8°
        const double latitudeClampRad = 0.5235987715423107;    // ≈ 30°
        int blobCount = cfg.MilkyWayBlobCount;
        milkyWayBlobs = new MilkyWayBlob[blobCount];

        for (int i = 0; i < blobCount; i++)
        {
            // Sample galactic longitude uniformly, with a small Gaussian latitude deviation
            // so the band reads as a band rather than a sharp ridge.
            double raDev = (rng.NextDouble() * 2 - 1) * Math.PI;
            // Box-Muller transform: sqrt(-2 ln u1)·cos(2π u2) is a standard normal. u1 is floored
            // at 1e-10 to keep the log finite.
            double u1 = Math.Max(1e-10, rng.NextDouble());
            double u2 = rng.NextDouble();
            double raNormal = System.Math.Clamp(
                System.Math.Sqrt(-2 * System.Math.Log(u1)) * System.Math.Cos(2 * Math.PI * u2) * latitudeStddevRad,
                -latitudeClampRad, latitudeClampRad);
            double cosRaN = Math.Cos(raNormal), sinRaN = Math.Sin(raNormal);
            double cosRa = Math.Cos(raDev), sinRa = Math.Sin(raDev);

            // blobDir = cosRaN * (cosRa * hillDir + sinRa * c2) + sinRaN * northDir
            double bX = cosRaN * (cosRa * hill0 + sinRa * c2X) + sinRaN * np0C;
            double bY = cosRaN * (cosRa * hill1 + sinRa * c2Y) + sinRaN * np1C;
            double bZ = cosRaN * (cosRa * hill2 + sinRa * c2Z) + sinRaN * np2C;

            // convert back to equatorial coordinates the same way stars are stored:
            //   decRad = asin(bY)
            //   raRad  = atan2(bZ, bX), nudged into 0..2π
            double decRad = System.Math.Asin(System.Math.Clamp(bY, -1.0, 1.0));
            double raRad = System.Math.Atan2(bZ, bX);
            if (raRad < 0) raRad += 2 * Math.PI;

            // Brightest toward longitude 0, fading to 0.35× on the opposite side.
            float scale = 0.35f + 0.65f * (float)(0.5 + 0.5 * Math.Cos(raDev));

            // 0 at longitude 0 and 1 at ±π. Red falls and blue rises along it, so the centre is
            // warm and the far side bluish. At a quarter turn the tint is about (0.8, 0.79, 0.79).
            float raBiasAngle = (float)(Math.Abs(raDev) / Math.PI);
            float tintR = Vintagestory.API.MathTools.GameMath.Lerp(1.0f, 0.6f, raBiasAngle);
            float tintG = Vintagestory.API.MathTools.GameMath.Lerp(0.82f, 0.76f, raBiasAngle);
            float tintB = Vintagestory.API.MathTools.GameMath.Lerp(0.58f, 1.0f, raBiasAngle);

            milkyWayBlobs[i] = new MilkyWayBlob
            {
                RaRad = (float)raRad,
                DecRad = (float)decRad,
                BrightnessScale = scale,
                TintR = tintR,
                TintG = tintG,
                TintB = tintB,
                TextureIdx = rng.Next(cfg.MilkyWayBlobTexturePaths.Length)
            };
        }

        // Records the path count that RenderMilkyWayLayer compares against before reusing these
        // blobs.
        milkyWayBlobsTexCount = cfg.MilkyWayBlobTexturePaths.Length;
    }

    private void EnsureDeepSkyPatchBlobs()
    {
        // A missing world falls back to seed 0.
        long worldSeed = capi.World?.Seed ?? 0;
        InternalConfig cfg = ConfigLoader.Internal;
        int deepPatchCount  = cfg.DeepSkyPatches?.Length ?? 0;
        int deepTexCount    = cfg.MilkyWayBlobTexturePaths.Length;

        // Reuses the cached patches only while the world seed, the configured patch count and the
        // texture count are all unchanged.
        if (generatedDeepSkyForSeed == worldSeed &&
            deepSkyPatchBlobs.Length == deepPatchCount &&
            deepSkyBlobsTexCount == deepTexCount)
            return;

        GenerateDeepSkyPatchBlobs(worldSeed);
    }

    /// <summary>
    /// Creates one blob array per configured patch, clustered around a center drawn from the world
    /// seed and the patch's salt. The seed and texture count are recorded before the early return,
    /// so an empty setup is also remembered.
    /// </summary>
    private void GenerateDeepSkyPatchBlobs(long worldSeed)
    {
        InternalConfig cfg = ConfigLoader.Internal;
        DeepSkyPatchConfig[]? patches = cfg.DeepSkyPatches;
        string[] paths = cfg.MilkyWayBlobTexturePaths;

        generatedDeepSkyForSeed = worldSeed;
        deepSkyBlobsTexCount = paths.Length;

        if (patches is null || patches.Length == 0 || paths.Length == 0)
        {
            deepSkyPatchBlobs = Array.Empty<MilkyWayBlob[]>();
            return;
        }

        deepSkyPatchBlobs = new MilkyWayBlob[patches.Length][];

        for (int pi = 0; pi < patches.Length; pi++)
        {
            DeepSkyPatchConfig patch = patches[pi];
            if (patch.BlobCount <= 0)
            {
                deepSkyPatchBlobs[pi] = Array.Empty<MilkyWayBlob>();
                continue;
            }

            // A null or empty salt contributes 0, so those patches differ only by world seed.
            int saltHash = string.IsNullOrEmpty(patch.SeedSalt) ? 0 : StableStringHash(patch.SeedSalt);
            // Mixes the low and high 32 bits of the world seed, multiplying by 397 at each step,
            // then folds in the salt hash. unchecked lets the multiplications wrap instead of
            // throwing.
            int baseSeed = unchecked(((((int)worldSeed * 397) ^ (int)(worldSeed >> 32)) * 397) ^ saltHash);
            Random rng = new(baseSeed);

            // Uniform random direction on the sky sphere as fixed patch center.
            double cRaRad = rng.NextDouble() * 2.0 * Math.PI;
            double cDecRad = Math.Asin(rng.NextDouble() * 2.0 - 1.0);
            double cD0 = Math.Cos(cDecRad) * Math.Cos(cRaRad);
            double cD1 = Math.Sin(cDecRad);
            double cD2 = Math.Cos(cDecRad) * Math.Sin(cRaRad);

            // Build orthonormal basis perpendicular to patch center (Gram-Schmidt on helper).
            double bx = Math.Abs(cD1) < 0.9 ? 0.0 : 1.0;
            double by = Math.Abs(cD1) < 0.9 ? 1.0 : 0.0;
            double bz = 0.0;
            double bDot = bx * cD0 + by * cD1 + bz * cD2;
            bx -= bDot * cD0; by -= bDot * cD1; bz -= bDot * cD2;
            double bLen = Math.Sqrt(bx * bx + by * by + bz * bz);
            bx /= bLen; by /= bLen; bz /= bLen;
            // e2 = cross(center, helper)
            double e2x = cD1 * bz - cD2 * by;
            double e2y = cD2 * bx - cD0 * bz;
            double e2z = cD0 * by - cD1 * bx;

            // Spread is floored at 0.001 rad so the brightness formula never divides by zero.
            double spreadRad = Math.Max(0.001, (double)(patch.SpreadDegrees * 0.017453292f));
            // Separate generator for the per-blob scatter around the patch center.
            Random blobRng = new(baseSeed ^ 0x5A3C9F1E);

            MilkyWayBlob[] blobs = new MilkyWayBlob[patch.BlobCount];
            for (int i = 0; i < patch.BlobCount; i++)
            {
                // Uniform azimuthal angle around the center axis.
                double phi = blobRng.NextDouble() * 2.0 * Math.PI;

                // Circular Gaussian deviation from center axis (Box-Muller).
                // Some blobs are pushed into the tails, producing an irregular organic boundary.
                double u1 = Math.Max(1e-10, blobRng.NextDouble());
                double u2 = blobRng.NextDouble();
                // The absolute value folds the normal deviation onto one side, since phi already
                // supplies the direction around the center.
                double normal = Math.Abs(Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2) * spreadRad);
                normal = Math.Clamp(normal, 0.0, 1.413716694115407);  // cap to 81 degrees, avoids blowout

                double cNorm = Math.Cos(normal);
                double sNorm = Math.Sin(normal);
                double cosPhi = Math.Cos(phi);
                double sinPhi = Math.Sin(phi);

                // final = cosNorm * center + sinNorm * (cosPhi * e1 + sinPhi * e2)
                double fd0 = cD0 * cNorm + (bx * cosPhi + e2x * sinPhi) * sNorm;
                double fd1 = cD1 * cNorm + (by * cosPhi + e2y * sinPhi) * sNorm;
                double fd2 = cD2 * cNorm + (bz * cosPhi + e2z * sinPhi) * sNorm;

                // Renormalizing removes rounding drift before the conversion back to RA and dec.
                double fLen = Math.Sqrt(fd0 * fd0 + fd1 * fd1 + fd2 * fd2);
                fd0 /= fLen; fd1 /= fLen; fd2 /= fLen;

                double decRad = Math.Asin(Math.Clamp(fd1, -1.0, 1.0));
                double raRad = Math.Atan2(fd2, fd0);
                if (raRad < 0) raRad += 2.0 * Math.PI;

                // Blobs near the patch center are brighter.
                float seedBrightness = (float)(0.3 + 0.7 * Math.Exp(-0.5 * (normal / spreadRad) * (normal / spreadRad)));

                blobs[i] = new MilkyWayBlob
                {
                    RaRad = (float)raRad,
                    DecRad = (float)decRad,
                    BrightnessScale = seedBrightness,
                    TintR = patch.TintR,
                    TintG = patch.TintG,
                    TintB = patch.TintB,
                    TextureIdx = blobRng.Next(paths.Length)
                };
            }

            deepSkyPatchBlobs[pi] = blobs;
        }
    }

    /// <summary>
    /// Adds one streak that starts a random angle away from the shower's radiant
    /// and travels directly away from it.
    /// </summary>
    private void SpawnMeteorStreak(CelestialObjectDefinition def, SkyFrame skyFrame, double observerLatitudeRad, double localSiderealRad, Vec4f color)
    {
        // Converts the radiant's RA from hours and its dec from degrees, then to a world direction
        // at the current sidereal time.
        double radiantRaRad = def.RightAscensionHours * 0.2617993877991494;  // 15° per hour
        double radiantDecRad = def.DeclinationDegrees * 0.017453292f;
        EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - radiantRaRad), radiantDecRad, skyFrame, out double radiantX, out double radiantY, out double radiantZ);

        GetRandomPerpendicular(radiantX, radiantY, radiantZ, out double perpX, out double perpY, out double perpZ);

        float spreadRad = def.MeteorSpreadRadiusDegrees * 0.017453292f;
        // Offset from the radiant falls between 5% and 95% of the spread radius. A 20° spread
        // gives 1° to 19°, so heads never sit exactly on the radiant.
        float offsetRad = (float)(meteorRng.NextDouble() * spreadRad * 0.9 + spreadRad * 0.05);
        double cosOffset = Math.Cos(offsetRad);
        double sinOffset = Math.Sin(offsetRad);

        // Head: radiant rotated towards the perpendicular by the offset angle.
        double headX = cosOffset * radiantX + sinOffset * perpX;
        double headY = cosOffset * radiantY + sinOffset * perpY;
        double headZ = cosOffset * radiantZ + sinOffset * perpZ;

        // Travel: tangent at the head, pointing away from the radiant.
        double travelX = -sinOffset * radiantX + cosOffset * perpX;
        double travelY = -sinOffset * radiantY + cosOffset * perpY;
        double travelZ = -sinOffset * radiantZ + cosOffset * perpZ;

        // Heads far below the horizon are discarded without a replacement.
        if (headY < -0.1) return;

        activeStreaks.Add(new ActiveMeteorStreak
        {
            HeadX = headX,
            HeadY = headY,
            HeadZ = headZ,
            TravelX = travelX,
            TravelY = travelY,
            TravelZ = travelZ,
            AngularSpeedRad = def.MeteorStreakSpeedDegreesPerSecond * 0.017453292f,
            LengthRad = def.MeteorStreakLengthDegrees * 0.017453292f,
            Color = color,
            Age = 0f,
            MaxAge = def.MeteorStreakFadeSeconds,
            ShowerCode = def.Code
        });
    }

    /// <summary>
    /// Returns a unit vector perpendicular to (rx, ry, rz), rotated by a random angle around it.
    /// </summary>
    private void GetRandomPerpendicular(double rx, double ry, double rz, out double px, out double py, out double pz)
    {
        // Ties resolve toward X, then Y. The chosen axis has the smallest component, so its cross
        // product with the input stays well away from zero.
        double absX = Math.Abs(rx);
        double absY = Math.Abs(ry);
        double absZ = Math.Abs(rz);

        // Cross with the axis least aligned with the input for a stable result.
        double axisX, axisY, axisZ;
        if (absX <= absY && absX <= absZ)
        {
            axisX = 1d; axisY = 0d; axisZ = 0d;
        }
        else if (absY <= absZ)
        {
            axisX = 0d; axisY = 1d; axisZ = 0d;
        }
        else
        {
            axisX = 0d; axisY = 0d; axisZ = 1d;
        }

        Cross(rx, ry, rz, axisX, axisY, axisZ, out px, out py, out pz);
        Normalize(ref px, ref py, ref pz);

        double angle = meteorRng.NextDouble() * Math.PI * 2d;
        double sinAngle = Math.Sin(angle);
        double cosAngle = Math.Cos(angle);
        // q = r × p is perpendicular to both. When r is unit length, p·cos + q·sin stays a unit
        // vector perpendicular to r while its direction around r is randomized.
        Cross(rx, ry, rz, px, py, pz, out double qx, out double qy, out double qz);
        px = px * cosAngle + qx * sinAngle;
        py = py * cosAngle + qy * sinAngle;
        pz = pz * cosAngle + qz * sinAngle;
    }

    /// <summary>
    /// Deterministic string hash: each UTF-16 char is XORed in and the result multiplied by a fixed
    /// prime. Overflow wraps under unchecked, so the same string yields the same seed across runs.
    /// </summary>
    private static int StableStringHash(string s)
    {
        int hash = unchecked((int)2166136261);
        foreach (char c in s)
        {
            hash = unchecked((hash ^ c) * 16777619);
        }
        return hash;
    }
}
