/*
 * Draws the mod's sky into Vintage Story: constellation stars, explicit celestial objects, Milky
 * Way, meteor and comet layers, plus screen-space debug overlays and sextant HUDs. The game calls
 * OnRenderFrame once per render stage. The Opaque stage copies the camera and projection matrices,
 * and later Ortho-stage projectors read those copies. The Ortho stage draws HUDs, debug markers,
 * lines, the ecliptic and atlas labels. A second entry,
 * RenderExplicitCelestialObjectsInSunMoonPass, receives the sun/moon renderer and a phase. It
 * draws explicit objects in every phase and the ambient layers only in BeforeSunMoon. Both entries
 * update the same smoothedSkyDarkness value before drawing, and OnConfigReloaded and Dispose
 * release the cached textures and meshes.
 */
using AdAstra.Config;
using AdAstra.Constellations;
using AdAstra.Celestial;
using AdAstra.Items;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace AdAstra.Rendering;

public partial class ConstellationSkyRenderer : IRenderer, IDisposable
{
    private const double EarthAxialTiltFallbackRadians = 0.40910518;
    private const float BillboardReferenceDistance = 512f;
    private const float DaytimeSunAngleCurve = 0.5f;
    private readonly ICoreClientAPI capi;
    private readonly AdAstraModSystem modSystem;
    /// <summary>
    /// Set on the first OnRenderFrame call so the startup log line and chat message appear only
    /// once per renderer instance.
    /// </summary>
    private bool notifiedFirstFrame;
    private int debugTextureId;
    /// <summary>
    /// One-shot logging flags: once set, the matching diagnostic is not written again. Neither
    /// OnConfigReloaded nor Dispose clears them, so each message appears once per renderer
    /// lifetime.
    /// </summary>
    private bool loggedDebugTextureId;
    private bool loggedBillboardCount;
    private bool loggedProjectedDebugCount;
    private bool loggedProjectedOverlayCount;
    private bool loggedSunContractDistance;
    private bool loggedVanillaQuadReuse;
    private bool loggedImageSizeReuse;
    private bool loggedSunContractSkipSummary;
    private bool loggedSkySpriteSize;
    /// <summary>
    /// Rebuilt by every debug-squares pass: it is set to null first, then holds the code of the
    /// nearest marker under the mouse.
    /// </summary>
    private string? hoveredDebugCelestialCode;
    /// <summary>
    /// Persistent pick copied from the hovered code by SelectHoveredCelestialDebugTarget; a config
    /// reload leaves it in place.
    /// </summary>
    private string? selectedDebugCelestialCode;
    /// <summary>
    /// Rendered label textures keyed by their exact text (ordinal comparison). Dispose releases
    /// each of them, but OnConfigReloaded does not touch this cache.
    /// </summary>
    private readonly Dictionary<string, LoadedTexture> labelTexturesByText = new(StringComparer.Ordinal);
    /// <summary>
    /// Texture id lookups and known-missing paths use case-insensitive keys, so paths differing
    /// only in letter case share one entry. OnConfigReloaded clears all three sets so paths are
    /// resolved again.
    /// </summary>
    private readonly Dictionary<string, int> textureIdByPath = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> missingTexturePaths = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> loggedTexturePaths = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Read once in the constructor and never changed afterwards.
    /// </summary>
    private readonly double axialTiltRad;
    /// <summary>
    /// Nullable caches where null means "not computed yet"; Dispose resets the solar pole and
    /// latitude entries to null.
    /// </summary>
    private double? cachedVanillaEquinoxDay;
    private double? cachedSolarPoleX;
    private double? cachedSolarPoleY;
    private double? cachedSolarPoleZ;
    private double? cachedSolarLatitudeRad;
    private readonly float[] modelMatrix = Mat4f.Create();
    private MeshRef? celestialQuadMeshRef;
    private MeshRef? cometTailMeshRef;
    /// <summary>
    /// NaN compares unequal to every value, itself included, so it marks the pole cache as empty;
    /// Dispose restores it.
    /// </summary>
    private double cachedPoleForPlayerZ = double.NaN;
    private long lastCometParticleTickMs;
    /// <summary>
    /// Starts at -1 before the first UpdateSmoothedSkyDarkness call; both render entries read it
    /// straight after that update.
    /// </summary>
    private float smoothedSkyDarkness = -1f;
    private readonly List<ActiveMeteorStreak> activeStreaks = new();
    private readonly Random meteorRng = new();
    private readonly Dictionary<string, ActiveCometParticle[]> cometParticlePools = new();
    private readonly Random cometParticleRng = new();
    private FieldInfo? sunMoonQuadModelField;
    private FieldInfo? sunMoonImageSizeField;
    /// <summary>
    /// Filled during the Opaque stage and null until the first such frame; the constellation-line
    /// and ecliptic overlays return early while these are null.
    /// </summary>
    private double[]? cachedOpaqueViewMat;
    private double[]? cachedOpaqueProjMat;
    /// <summary>
    /// The camera matrix with its translation zeroed, so sky geometry turns with the view but stays
    /// centred on the viewer.
    /// </summary>
    private float[]? skyViewMatrix;
    private const float StarBrightAnchorMagnitude = -1.5f;
    private OpenTK.Mathematics.Matrix4 modelMatrixOpenTk;

    private MilkyWayBlob[] milkyWayBlobs = Array.Empty<MilkyWayBlob>();
    private MilkyWayBlob[][] deepSkyPatchBlobs = Array.Empty<MilkyWayBlob[]>();
    /// <summary>
    /// long.MinValue is a sentinel that matches no real seed; OnConfigReloaded writes it back so
    /// the deep-sky patches count as not yet generated.
    /// </summary>
    private long generatedDeepSkyForSeed = long.MinValue;
    private int milkyWayBlobsTexCount = 0;
    private int deepSkyBlobsTexCount = 0;

    /// <summary>
    /// Resolves the axial tilt once and logs it in radians and degrees; dividing by DEG2RAD
    /// converts, e.g. 0.4091 rad to about 23.44°. Then builds the object-info HUD and the first
    /// Milky Way blob set.
    /// </summary>
    public ConstellationSkyRenderer(ICoreClientAPI capi, AdAstraModSystem modSystem)
    {
        this.capi = capi;
        this.modSystem = modSystem;
        axialTiltRad = ResolveBuiltInAxialTiltRadians(capi);
        capi.Logger.Notification(
            "[AdAstra] Vintage Story axial tilt observed: {0:0.0000} rad / {1:0.00} degrees.",
            axialTiltRad,
            axialTiltRad / GameMath.DEG2RAD);
        sextantObjectInfoHud = new SextantObjectInfoHud(capi);
        GenerateMilkyWayBlobs();
    }

    private LoadedTexture? sextantLatitudeTexture;
    private string? sextantLatitudeText;
    private LoadedTexture? beaconDebugTexture;
    private string? beaconDebugText;
    private LoadedTexture? sextantAzAltTexture;
    private string? sextantAzAltText;
    private SextantObjectInfoHud? sextantObjectInfoHud;

    public double RenderOrder => 0.21;
    public int RenderRange => 99999;

    /// <summary>
    /// Called by the game for each registered stage. The Ortho work near the top runs before the
    /// calendar, player and config early returns, so the HUDs still draw when the celestial layer
    /// is switched off.
    /// </summary>
    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        if (!notifiedFirstFrame)
        {
            notifiedFirstFrame = true;
            capi.Logger.Notification(
                "[AdAstra] Constellation renderer first frame at stage {0}.",
                stage);
            capi.ShowChatMessage("[AdAstra] Sky controller is active.");
        }

        // Debug beacon: a small rectangle in the top-left corner plus the debug texture centred on
        // screen.
        if (stage == EnumRenderStage.Ortho && ConfigLoader.Config.RenderConstellationsInDayForDebug)
        {
            capi.Render.RenderRectangle(8, 8, 0, 18, 18, unchecked((int)0xFFFF0000));

            int textureId = GetDebugTextureId();
            if (!loggedDebugTextureId)
            {
                loggedDebugTextureId = true;
                capi.Logger.Notification("[AdAstra] Debug texture id: {0}", textureId);
            }

            if (textureId != 0)
            {
                // Subtracting half the 24-pixel size centres the texture; for a 1920-wide frame x
                // = 960 - 12 = 948.
                float x = capi.Render.FrameWidth * 0.5f - 12f;
                float y = capi.Render.FrameHeight * 0.5f - 12f;
                capi.Render.Render2DTexture(textureId, x, y, 24, 24, 0f, new Vec4f(1f, 1f, 1f, 1f));
            }
        }

        if (stage == EnumRenderStage.Ortho)
        {
            RenderSextantLatitudeHud();
            RenderBeaconDebugHud();
            RenderAstronomicalSextantHud();
        }

        // Cache the camera and projection matrices on every Opaque frame so the ortho-frame
        // projectors have matrices to work with.
        if (stage == EnumRenderStage.Opaque)
        {
            float[] camMat = capi.Render.CameraMatrixOriginf;
            float[] projMat = capi.Render.CurrentProjectionMatrix;
            // Both matrices must hold a full 4x4 (16 entries); otherwise the previous frame's
            // copies stay in use.
            if (camMat != null && camMat.Length >= 16 && projMat != null && projMat.Length >= 16)
            {
                // Each array is allocated once and overwritten in place on every Opaque frame; the
                // float entries are widened to double for the projection helpers.
                cachedOpaqueViewMat ??= new double[16];
                cachedOpaqueProjMat ??= new double[16];
                for (int i = 0; i < 16; i++) cachedOpaqueViewMat[i] = camMat[i];
                for (int i = 0; i < 16; i++) cachedOpaqueProjMat[i] = projMat[i];

                skyViewMatrix ??= new float[16];
                camMat.CopyTo(skyViewMatrix, 0);
                // In OpenGL's column-major 4x4 layout, entries 12 to 14 hold the translation;
                // zeroing them leaves only the camera rotation.
                skyViewMatrix[12] = 0f;
                skyViewMatrix[13] = 0f;
                skyViewMatrix[14] = 0f;
            }
        }

        // Everything below needs a calendar, a player entity and both celestial toggles enabled.
        bool shouldRenderSlowUpdates = ConfigLoader.Config.EnableCelestialBillboardLayer && ConfigLoader.Internal.EnableCelestialObjects;
        if (capi.World?.Calendar == null)
        {
            return;
        }

        EntityPos? playerPos = capi.World?.Player?.Entity?.Pos;
        if (!shouldRenderSlowUpdates || playerPos == null)
        {
            return;
        }

        Vec3f sunDir = ComputeNormalizedSunDirection(playerPos.X, playerPos.Y, playerPos.Z);
        // The sun direction is a unit vector, so asin of its Y component is the elevation: Y = 0.5
        // gives 30°. The clamp stops rounding just past ±1 from turning Asin into NaN.
        float sunElevationAngleDeg = System.MathF.Asin(Math.Clamp(sunDir.Y, -1f, 1f)) * GameMath.RAD2DEG;
        // Either debug flag forces full visibility; otherwise darkness is derived from the sun's
        // elevation and then eased toward that target over time.
        float targetVisibility = ConfigLoader.Config.RenderConstellationsInDayForDebug || ConfigLoader.Config.IgnoreCelestialDayFadeForDebug
            ? 1f
            : GetSkyDarknessFromSunElevation(sunElevationAngleDeg);
        UpdateSmoothedSkyDarkness(deltaTime, targetVisibility);
        float visibilityFactor = smoothedSkyDarkness;
        // Latitude is resolved first because equinox detection takes it as input; sidereal time
        // depends only on the player's X.
        double observerLatitudeRad = ResolveObserverLatitudeRadians(playerPos.Z);
        EnsureVanillaEquinoxDetected(observerLatitudeRad, playerPos.X, playerPos.Y, playerPos.Z);
        double localSiderealRad = ResolveLocalSiderealRadians(playerPos.X);
        var skyFrame = ResolveSkyFrame(observerLatitudeRad, playerPos.X, playerPos.Y, playerPos.Z);

        // On the Ortho layer, draw the projected debug overlays and atlas labels over the UI.
        if (stage == EnumRenderStage.Ortho)
        {
            IReadOnlyCollection<VisibleCelestialObject> celestialObjects = modSystem.GetVisibleCelestialObjectsNow(capi);
            // Debug squares take precedence; the plain projected overlay draws only when the
            // squares are off.
            if (ConfigLoader.Config.CelestialBillboardDebugSquares)
            {
                RenderProjectedCelestialDebugSquares(celestialObjects, visibilityFactor, skyFrame, observerLatitudeRad, localSiderealRad, playerPos.X, playerPos.Y, playerPos.Z);
            }
            else if (ConfigLoader.Config.EnableProjectedCelestialOverlay)
            {
                RenderProjectedCelestialOverlay(celestialObjects, visibilityFactor, sunDir, skyFrame, observerLatitudeRad, localSiderealRad, playerPos.X, playerPos.Y, playerPos.Z);
            }
            if (ConfigLoader.Config.RenderConstellationLinesDebug)
            {
                RenderConstellationDebugLines(modSystem.GetVisibleConstellationsNow(capi), skyFrame, localSiderealRad);
            }
            if (ConfigLoader.Config.RenderEclipticDebug)
            {
                RenderEclipticDebugOverlay(skyFrame, localSiderealRad, playerPos.X, playerPos.Y, playerPos.Z);
            }

            AtlasData? activeAtlas = modSystem.GetActiveAtlasData(capi);
            // Atlas labels draw only when an atlas is active and has its name display turned on.
            if (activeAtlas != null && activeAtlas.ShowNames)
            {
                RenderAtlasLabels(activeAtlas, modSystem.GetVisibleConstellationsNow(capi), modSystem.GetVisibleCelestialObjectsNow(capi), skyFrame, observerLatitudeRad, localSiderealRad, playerPos.X, playerPos.Y, playerPos.Z);
            }
        }
    }

    /// <summary>
    /// Releases label and HUD textures, the HUD dialog and both GPU meshes, nulling each reference.
    /// A repeated call finds empty collections and null fields, so nothing is freed twice.
    /// </summary>
    public void Dispose()
    {
        foreach (LoadedTexture texture in labelTexturesByText.Values)
        {
            texture.Dispose();
        }

        labelTexturesByText.Clear();
        cachedSolarPoleX = null;
        cachedSolarPoleY = null;
        cachedSolarPoleZ = null;
        cachedPoleForPlayerZ = double.NaN;
        cachedSolarLatitudeRad = null;

        sextantLatitudeTexture?.Dispose();
        sextantLatitudeTexture = null;
        sextantLatitudeText = null;

        beaconDebugTexture?.Dispose();
        beaconDebugTexture = null;
        beaconDebugText = null;

        sextantAzAltTexture?.Dispose();
        sextantAzAltTexture = null;
        sextantAzAltText = null;

        sextantObjectInfoHud?.TryClose();
        sextantObjectInfoHud?.Dispose();
        sextantObjectInfoHud = null;

        if (celestialQuadMeshRef != null)
        {
            capi.Render.DeleteMesh(celestialQuadMeshRef);
            celestialQuadMeshRef = null;
        }
        if (cometTailMeshRef != null)
        {
            capi.Render.DeleteMesh(cometTailMeshRef);
            cometTailMeshRef = null;
        }
    }

    /// <summary>
    /// Drops cached texture ids and missing-path records so they are looked up again, and disposes
    /// the HUD textures so their text is redrawn. The object-info HUD is closed and set to null
    /// here, not recreated. Also clears meteor streaks, regenerates the Milky Way blobs and resets
    /// the deep-sky seed sentinel.
    /// </summary>
    public void OnConfigReloaded()
    {
        debugTextureId = 0;
        textureIdByPath.Clear();
        missingTexturePaths.Clear();
        loggedTexturePaths.Clear();

        sextantLatitudeTexture?.Dispose();
        sextantLatitudeTexture = null;
        sextantLatitudeText = null;

        beaconDebugTexture?.Dispose();
        beaconDebugTexture = null;
        beaconDebugText = null;

        sextantAzAltTexture?.Dispose();
        sextantAzAltTexture = null;
        sextantAzAltText = null;

        sextantObjectInfoHud?.TryClose();
        sextantObjectInfoHud?.Dispose();
        sextantObjectInfoHud = null;

        activeStreaks.Clear();
        GenerateMilkyWayBlobs();
        generatedDeepSkyForSeed = long.MinValue;
    }

    /// <summary>
    /// Promotes the currently hovered debug object to the persistent selection. When nothing is
    /// hovered it returns null and leaves any earlier selection untouched.
    /// </summary>
    public string? SelectHoveredCelestialDebugTarget()
    {
        if (string.IsNullOrWhiteSpace(hoveredDebugCelestialCode))
        {
            return null;
        }

        selectedDebugCelestialCode = hoveredDebugCelestialCode;
        return selectedDebugCelestialCode;
    }

    /// <summary>
    /// Entry point driven by the sun/moon renderer. It repeats OnRenderFrame's visibility,
    /// latitude, equinox and sidereal steps, then draws through that renderer's contract.
    /// </summary>
    public void RenderExplicitCelestialObjectsInSunMoonPass(float deltaTime, object sunMoonRenderer, CelestialRenderPhase phase)
    {
        if (!ConfigLoader.Config.EnableCelestialBillboardLayer || !ConfigLoader.Internal.EnableCelestialObjects || capi.World?.Calendar == null)
        {
            return;
        }

        EntityPos? playerPos = capi.World?.Player?.Entity?.Pos;
        if (playerPos == null)
        {
            return;
        }

        float sunElevationAngleDeg = System.MathF.Asin(Math.Clamp(ComputeNormalizedSunDirection(playerPos.X, playerPos.Y, playerPos.Z).Y, -1f, 1f)) * GameMath.RAD2DEG;
        float targetVisibility = ConfigLoader.Config.RenderConstellationsInDayForDebug || ConfigLoader.Config.IgnoreCelestialDayFadeForDebug
            ? 1f
            : GetSkyDarknessFromSunElevation(sunElevationAngleDeg);
        UpdateSmoothedSkyDarkness(deltaTime, targetVisibility);
        float visibilityFactor = smoothedSkyDarkness;
        double observerLatitudeRad = ResolveObserverLatitudeRadians(playerPos.Z);
        EnsureVanillaEquinoxDetected(observerLatitudeRad, playerPos.X, playerPos.Y, playerPos.Z);
        double localSiderealRad = ResolveLocalSiderealRadians(playerPos.X);
        // The player's Y is passed on under the name animationHours to the sky frame and to every
        // drawing call below.
        double animationHours = playerPos.Y;
        var skyFrame = ResolveSkyFrame(observerLatitudeRad, playerPos.X, animationHours, playerPos.Z);
        AtlasData? activeAtlas = modSystem.GetActiveAtlasData(capi);
        RenderExplicitCelestialObjectsUsingSunContract(modSystem.GetVisibleCelestialObjectsNow(capi), visibilityFactor, skyFrame, observerLatitudeRad, localSiderealRad, playerPos.X, animationHours, playerPos.Z, sunMoonRenderer, phase, activeAtlas);
        // Ambient background layers are drawn only in the BeforeSunMoon phase; explicit objects
        // above are drawn in every phase.
        if (phase == CelestialRenderPhase.BeforeSunMoon)
        {
            // Ambient layers are drawn in this order: Milky Way, meteors, comets, constellation
            // stars, then procedural minor constellations.
            RenderMilkyWayLayer(visibilityFactor, skyFrame, localSiderealRad, animationHours, sunMoonRenderer);
            RenderMeteorShowersUsingSunContract(modSystem.GetVisibleCelestialObjectsNow(capi), deltaTime, visibilityFactor, skyFrame, observerLatitudeRad, localSiderealRad, playerPos.X, animationHours, playerPos.Z, sunMoonRenderer);
            RenderCometObjectsUsingSunContract(modSystem.GetVisibleCelestialObjectsNow(capi), visibilityFactor, skyFrame, observerLatitudeRad, localSiderealRad, playerPos.X, animationHours, playerPos.Z, sunMoonRenderer);
            RenderConstellationStarsUsingSunContract(modSystem.GetVisibleConstellationsNow(capi), visibilityFactor, skyFrame, localSiderealRad, playerPos.X, animationHours, playerPos.Z, sunMoonRenderer, activeAtlas);
            RenderProceduralMinorConstellations(visibilityFactor, skyFrame, localSiderealRad, playerPos.X, animationHours, playerPos.Z, sunMoonRenderer);
        }
    }

    /// <summary>
    /// Projects each non-generated object to screen, draws a marker and tracks the marker nearest
    /// the mouse. It then runs path trackers for the selected and hovered objects and labels the
    /// hovered one. It uses the live perspective matrices, not the Opaque-stage copies.
    /// </summary>
    private void RenderProjectedCelestialDebugSquares(
        System.Collections.Generic.IReadOnlyCollection<VisibleCelestialObject> celestialObjects,
        float visibilityFactor,
        SkyFrame skyFrame,
        double observerLatitudeRad,
        double localSiderealRad,
        double playerX,
        double playerY,
        double playerZ)
    {
        double[] view = capi.Render.PerspectiveViewMat;
        double[] projection = capi.Render.PerspectiveProjectionMat;
        if (view == null || projection == null || view.Length < 16 || projection.Length < 16)
        {
            return;
        }

        int renderCount = 0;
        int squareColor = ColorToArgb(ResolveDebugSquareColor());
        // The configured size is floored at 2 pixels so markers never disappear.
        float squareSize = System.Math.Max(2f, ConfigLoader.Config.CelestialBillboardDebugSquareSize);
        bool filledSquares = ConfigLoader.Config.CelestialBillboardDebugSquares;
        // Hover is recomputed from scratch every call, so it clears as soon as the mouse leaves
        // all markers.
        hoveredDebugCelestialCode = null;
        VisibleCelestialObject? hoveredCelestialObject = null;
        float hoveredDistanceSq = float.MaxValue;
        float mouseX = capi.Input.MouseX;
        float mouseY = capi.Input.MouseY;
        foreach (VisibleCelestialObject visible in celestialObjects)
        {
            var definition = visible.Definition;
            // Generated objects are skipped, as are objects whose sprite centre cannot be
            // projected.
            if (definition.Generated || !TryProjectCelestialSpriteCenter(visible, skyFrame, observerLatitudeRad, localSiderealRad, playerX, playerY, playerZ, view, projection, out float screenX, out float screenY))
            {
                continue;
            }

            // Culling allows a margin of one marker size, so markers partly off-screen are still
            // drawn.
            if (screenX < -squareSize || screenY < -squareSize || screenX > capi.Render.FrameWidth + squareSize || screenY > capi.Render.FrameHeight + squareSize)
            {
                continue;
            }

            // Filled markers use the fixed config size; outlines use the object's own marker size,
            // at least 8 pixels.
            float markerSize = filledSquares
                ? squareSize
                : System.Math.Max(8f, ResolveProjectedCelestialMarkerSize(visible));
            if (filledSquares)
            {
                capi.Render.RenderRectangle(screenX - markerSize * 0.5f, screenY - markerSize * 0.5f, 0f, markerSize, markerSize, squareColor);
            }
            else
            {
                RenderDebugOutline(screenX, screenY, markerSize, squareColor);
            }
            float dx = screenX - mouseX;
            float dy = screenY - mouseY;
            // The hit radius is at least 8 pixels. With size 6 the radius is max(4.5, 8) = 8, so a
            // marker at dx = 5, dy = 5 (distance² 50 ≤ 64) counts as hovered. The strict < keeps
            // the first of equally near markers.
            float hoverRadius = System.Math.Max(markerSize * 0.75f, 8f);
            float distanceSq = dx * dx + dy * dy;
            if (distanceSq <= hoverRadius * hoverRadius && distanceSq < hoveredDistanceSq)
            {
                hoveredCelestialObject = visible;
                hoveredDistanceSq = distanceSq;
                hoveredDebugCelestialCode = definition.Code;
            }
            renderCount++;
        }

        if (!string.IsNullOrWhiteSpace(selectedDebugCelestialCode))
        {
            VisibleCelestialObject? selectedObject = null;
            // The selection is matched case-insensitively and the first match wins; if the
            // selected object is not visible now, no tracker is drawn.
            foreach (VisibleCelestialObject visible in celestialObjects)
            {
                if (string.Equals(visible.Definition.Code, selectedDebugCelestialCode, StringComparison.OrdinalIgnoreCase))
                {
                    selectedObject = visible;
                    break;
                }
            }

            if (selectedObject != null && ConfigLoader.Config.RenderCelestialPathDebug)
            {
                // The selected object's tracker uses the Selected* past/future/sample settings and
                // persists; the hover tracker below uses the general settings.
                RenderProjectedCelestialPathTracker(
                    selectedObject.Value,
                    skyFrame,
                    observerLatitudeRad,
                    playerX,
                    playerY,
                    playerZ,
                    view,
                    projection,
                    ConfigLoader.Config.SelectedCelestialPathDebugPastHours,
                    ConfigLoader.Config.SelectedCelestialPathDebugFutureHours,
                    ConfigLoader.Config.SelectedCelestialPathDebugSamples,
                    persistentSelection: true);
            }
        }

        if (hoveredCelestialObject != null)
        {
            if (ConfigLoader.Config.RenderCelestialPathDebug)
            {
                RenderProjectedCelestialPathTracker(
                    hoveredCelestialObject.Value,
                    skyFrame,
                    observerLatitudeRad,
                    playerX,
                    playerY,
                    playerZ,
                    view,
                    projection,
                    ConfigLoader.Config.CelestialPathDebugPastHours,
                    ConfigLoader.Config.CelestialPathDebugFutureHours,
                    ConfigLoader.Config.CelestialPathDebugSamples,
                    persistentSelection: false);
            }

            // The label sits 16 px right and 14 px below the cursor so the pointer does not cover
            // it.
            RenderHoverLabel(ResolveCelestialDebugLabel(hoveredCelestialObject.Value), mouseX + 16f, mouseY + 14f);
        }

        if (!loggedProjectedDebugCount)
        {
            loggedProjectedDebugCount = true;
            capi.Logger.Notification("[AdAstra] Projected {0} celestial debug squares in Ortho.", renderCount);
        }
    }

    /// <summary>
    /// Draws the line figure of each constellation. Stars are converted to world directions using
    /// hour angle = local sidereal time minus right ascension, projected with the Opaque-stage
    /// matrices, and then joined.
    /// </summary>
    private void RenderConstellationDebugLines(
        System.Collections.Generic.IReadOnlyCollection<VisibleConstellation> constellations,
        SkyFrame skyFrame,
        double localSiderealRad)
    {
        double[]? view = cachedOpaqueViewMat;
        double[]? projection = cachedOpaqueProjMat;
        if (view == null || projection == null) return;
        // Iterate constellations

        int lineColor = unchecked((int)0xFF80FF40);
        float screenW = capi.Render.FrameWidth;
        float screenH = capi.Render.FrameHeight;

        foreach (var cst in constellations)
        {
            var def = cst.Definition;
            // Constellations with no connections have nothing to draw and skip star projection
            // entirely.
            if (def.Connections.Count == 0) continue;

            // Resolve all stars into world directions, then project them to screen
            var screenPos = new System.Collections.Generic.Dictionary<string, (float x, float y)>(def.Stars.Count);
            foreach (var star in def.Stars)
            {
                double worldX, worldY, worldZ;
                // Stars with equatorial coordinates use them directly; otherwise X and Y are
                // treated as azimuth and altitude and fed through the same conversion.
                if (TryResolveEquatorial(star, out double ra, out double dec))
                {
                    EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - ra), dec, skyFrame, out worldX, out worldY, out worldZ);
                }
                else
                {
                    EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - ResolveAzimuthRadians(star.X)), ResolveAltitudeRadians(star.Y), skyFrame, out worldX, out worldY, out worldZ);
                }

                // Do not draw stars that sit below the horizon.
                if (worldY < -0.04) continue;

                // Unlike the projected overlay, no player position is added here; the cached view
                // matrix comes from CameraMatrixOriginf.
                const double worldDistanceToProject = 10000.0;

                if (!ProjectWorldToScreen(worldX * worldDistanceToProject, worldY * worldDistanceToProject, worldZ * worldDistanceToProject,
                    view, projection, screenW, screenH, out float sx, out float sy)) continue;
                // A duplicate star id overwrites the earlier entry, so the later star's position
                // is used.
                screenPos[star.Id] = (sx, sy);
            }

            // Draw connection lines between resolved star pairs
            foreach (var conn in def.Connections)
            {
                // A line is drawn only when both endpoints resolved, so any connection touching a
                // star below the horizon is dropped whole.
                if (!screenPos.TryGetValue(conn.From, out var a)) continue;
                if (!screenPos.TryGetValue(conn.To, out var b)) continue;
                RenderScreenLine(a.x, a.y, b.x, b.y, 1.5f, lineColor);
            }
        }
    }

    /// <summary>
    /// Debug view of the modelled ecliptic: a great-circle trace, eight checkpoints, vanilla sun
    /// samples across the current year, and today's vanilla sun.
    /// </summary>
    private void RenderEclipticDebugOverlay(SkyFrame skyFrame, double localSiderealRad, double playerX, double playerY, double playerZ)
    {
        double[]? view = cachedOpaqueViewMat;
        double[]? projection = cachedOpaqueProjMat;
        if (view == null || projection == null) return;

        float screenW = capi.Render.FrameWidth;
        float screenH = capi.Render.FrameHeight;

        // 1. Draw the ecliptic great circle where it is above the horizon
        const int Segments = 72;
        // Null marks a break; it is set whenever a point is hidden, so no segment crosses the
        // horizon or joins points on either side of a failed projection.
        float? lastX = null;
        float? lastY = null;
        // 72 segments of 5° each; the loop runs to i = Segments inclusive, so the last point (2π)
        // meets the first and closes the circle.
        for (int i = 0; i <= Segments; i++)
        {
            double angle = i * (2.0 * Math.PI) / Segments;
            EclipticToEquatorial(angle, out double ra, out double dec);
            EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - ra), dec, skyFrame, out double wx, out double wy, out double wz);
            if (wy < 0.01 || !ProjectWorldToScreen(wx * 10000.0, wy * 10000.0, wz * 10000.0, view, projection, screenW, screenH, out float sx, out float sy))
            {
                lastX = null;
                lastY = null;
                continue;
            }

            if (lastX.HasValue && lastY.HasValue)
            {
                RenderScreenLine(lastX.Value, lastY.Value, sx, sy, 1.5f, unchecked((int)0xBF00FFFF)); // Cyan semi-transparent
            }
            lastX = sx;
            lastY = sy;
        }

        // 2. Draw 8 evenly spaced checkpoints along the ecliptic
        for (int i = 0; i < 8; i++)
        {
            // i·π/4 places the checkpoints 45° apart at 0°, 45°, …, 315° of ecliptic longitude.
            double angle = i * (Math.PI / 4.0); // 45-degree intervals split
            EclipticToEquatorial(angle, out double ra, out double dec);
            EquatorialToWorldDirection(NormalizeRadians(localSiderealRad - ra), dec, skyFrame, out double wx, out double wy, out double wz);
            if (wy < 0.01) continue; // Skip if below horizon

            if (!ProjectWorldToScreen(wx * 10000.0, wy * 10000.0, wz * 10000.0, view, projection, screenW, screenH, out float sx, out float sy)) continue;

            // Draw a small square marker
            capi.Render.RenderRectangle(sx - 6f, sy - 6f, 0f, 12f, 12f, unchecked((int)0xFFFFE000));
        }

        // Cross-check the ecliptic track against the vanilla calendar's sun path over one year
        if (capi.World?.Calendar is IGameCalendar calendar)
        {
            double daysPerYear = calendar.DaysPerYear;
            // 12 / HoursPerDay is half a day expressed in days; with 24 hours per day each sample
            // lands at day + 0.5.
            double vanillaHoursOfDay = 12.0 / calendar.HoursPerDay;
            // The current year's start: with 120 days per year and TotalDays 250, yearsElapsed is
            // 2 and yearStart is 240. Sample i = 36 then reads day 240 + 60 + 0.5.
            double yearsElapsed = Math.Floor(calendar.TotalDays / daysPerYear);
            double yearStart = yearsElapsed * daysPerYear;
            Vec3d playerVec = new Vec3d(playerX, playerY, playerZ);

            for (int i = 0; i < 72; i++)
            {
                double testDayOffset = i / 72.0 * daysPerYear;
                Vec3f vanillaSun = calendar.GetSunPosition(playerVec, yearStart + testDayOffset + vanillaHoursOfDay);
                double vx = vanillaSun.X;
                double vy = vanillaSun.Y;
                double vz = vanillaSun.Z;
                // Samples whose vector cannot be normalised or that sit below the horizon are
                // skipped.
                if (Normalize(ref vx, ref vy, ref vz))
                {
                    if (vy < 0.01) continue;
                    if (ProjectWorldToScreen(vx * 10000.0, vy * 10000.0, vz * 10000.0, view, projection, screenW, screenH, out float vnx, out float vny))
                    {
                        // Draw a small dot showing the vanilla solar path
                        capi.Render.RenderRectangle(vnx - 4f, vny - 4f, 0f, 8f, 8f, unchecked((int)0xBF00CC44));
                    }
                }
            }
        }

        // 3. Draw the current vanilla sun position
        Vec3f sun = ComputeNormalizedSunDirection(playerX, playerY, playerZ);
        // The current sun marker is drawn only while the sun is above the horizon.
        if (sun.Y > 0.01f)
        {
            if (ProjectWorldToScreen(sun.X * 10000.0, sun.Y * 10000.0, sun.Z * 10000.0, view, projection, screenW, screenH, out float sx, out float sy))
            {
                capi.Render.RenderRectangle(sx - 10f, sy - 10f, 0f, 20f, 20f, unchecked((int)0xFFFF6000)); // Orange
            }
        }
    }

    /// <summary>
    /// Draws each visible celestial object as a screen-space sprite. Each object is faded by sky
    /// darkness, sun proximity and magnitude, tinted by atmospheric scatter, and falls back to a
    /// plain rectangle when its texture is missing.
    /// </summary>
    private void RenderProjectedCelestialOverlay(
        System.Collections.Generic.IReadOnlyCollection<VisibleCelestialObject> celestialObjects,
        float visibilityFactor,
        Vec3f sunDir,
        SkyFrame skyFrame,
        double observerLatitudeRad,
        double localSiderealRad,
        double playerX,
        double playerY,
        double playerZ)
    {
        double[] view = capi.Render.PerspectiveViewMat;
        double[] projection = capi.Render.PerspectiveProjectionMat;
        if (view == null || projection == null || view.Length < 16 || projection.Length < 16)
        {
            return;
        }

        int renderCount = 0;
        foreach (VisibleCelestialObject visible in celestialObjects)
        {
            CelestialObjectDefinition definition = visible.Definition;
            // Objects are resolved to a unit direction; anything more than slightly below the
            // horizon is skipped.
            ResolveCelestialWorldDirection(visible, skyFrame, observerLatitudeRad, localSiderealRad, playerX, playerY, playerZ, out double directionX, out double directionY, out double directionZ);
            if (directionY < -0.04)
            {
                continue;
            }

            float angleFromSunDeg = ComputeSunAngleDeg(directionX, directionY, directionZ, sunDir);
            // Zero or negative magnitude visibility (for example a faint object near the sun or in
            // a bright sky) skips the object before any projection work.
            float magnitudeVisibility = ResolveMagnitudeVisibility(visibilityFactor, angleFromSunDeg, definition.Magnitude);
            if (magnitudeVisibility <= 0f)
            {
                continue;
            }

            float adjustedVisibility = AdjustDarknessForSunAngle(visibilityFactor, directionX, directionY, directionZ, sunDir);
            // The unit direction is pushed 10000 units out from the player so the absolute
            // perspective view matrix places it in the right spot on screen.
            double worldX = playerX + directionX * 10000.0;
            double worldY = playerY + directionY * 10000.0;
            double worldZ = playerZ + directionZ * 10000.0;
            if (!ProjectWorldToScreen(worldX, worldY, worldZ, view, projection, capi.Render.FrameWidth, capi.Render.FrameHeight, out float screenX, out float screenY))
            {
                continue;
            }

            // The angular size in degrees is scaled by the config multiplier and floored at 1
            // pixel.
            float size = System.Math.Max(1f, ResolveCelestialObjectAngularSizeDegrees(definition) * ConfigLoader.Config.ProjectedCelestialOverlaySizeMultiplier);
            if (screenX < -size || screenY < -size || screenX > capi.Render.FrameWidth + size || screenY > capi.Render.FrameHeight + size)
            {
                continue;
            }

            // Apparent brightness times the global multiplier is clamped to 0–2.5, which then
            // drives both colour and alpha.
            float brightnessFactor = GameMath.Clamp(visible.ApparentBrightness * ConfigLoader.Internal.CelestialObjectBrightnessMultiplier, 0f, 2.5f);
            Vec4f color = ResolveCelestialObjectColor(definition, brightnessFactor);
            // After scattering, alpha is raised to at least brightness × 0.55 and scaled by
            // magnitude visibility and opacity. For example, A 0.3 and brightness 1 give 0.55;
            // with visibility 0.8 and opacity 1 the result is 0.44.
            color = ApplyAtmosphericScatter(color, directionY, adjustedVisibility, ConfigLoader.Config.AtmosphericScatterStrength);
            // Tie alpha to apparent brightness, magnitude fade and object opacity.
            color.A = GameMath.Clamp(
                System.Math.Max(color.A, brightnessFactor * 0.55f) * magnitudeVisibility * definition.Opacity,
                0f, 1f);
            int textureId = GetTextureId(ResolveCelestialObjectTexturePath(definition));
            // Texture id 0 means no texture was found, so a rectangle in the packed ARGB colour is
            // drawn instead.
            if (textureId != 0)
            {
                capi.Render.Render2DTexture(textureId, screenX - size * 0.5f, screenY - size * 0.5f, size, size, 0f, color);
            }
            else
            {
                capi.Render.RenderRectangle(screenX - size * 0.5f, screenY - size * 0.5f, 0f, size, size, ColorToArgb(color));
            }

            renderCount++;
        }

        // Logs the sprite count from the first overlay pass only.
        if (!loggedProjectedOverlayCount)
        {
            loggedProjectedOverlayCount = true;
            capi.Logger.Notification("[AdAstra] Projected {0} celestial overlay sprites in Ortho.", renderCount);
        }
    }
}
