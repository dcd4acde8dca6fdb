/*
 * Draws the sky renderer's screen-space overlays and derives the sky frame those overlays project
 * through. Debug markers and atlas labels turn equatorial or world directions into points 10000
 * blocks out from the viewer, project them to pixels and draw squares or text plates. Label
 * textures are generated on demand and kept in labelTexturesByText under prefixed keys. Each HUD
 * readout keeps its own texture, rebuilt only when its formatted text changes. ResolveSkyFrame can
 * replace the latitude-based celestial pole with one measured from the game's daily sun path, and
 * it caches that pole by player Z. The latitude it derives is reused by the latitude HUD, and the
 * same sun sampling also feeds a one-time vernal equinox detection.
 */
using System;
using System.Collections.Generic;
using AdAstra.Celestial;
using AdAstra.Config;
using AdAstra.Constellations;
using AdAstra.Items;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace AdAstra.Rendering;

/// <summary>
/// Client-side renderer for the night sky.
/// </summary>
public partial class ConstellationSkyRenderer : IRenderer, IDisposable
{
    /// <summary>
    /// Accepts "RRGGBB" or "RRGGBBAA", with or without a leading '#' and surrounding whitespace,
    /// and scales each byte to 0..1. For example "#FF8000" gives (1, 0.502, 0, 1) because 0x80 is
    /// 128 and 128/255 is about 0.502.
    /// </summary>
    private static bool TryParseHexColor(string colorHex, out Vec4f color)
    {
        // Set before any early return, so every false result leaves the out value as opaque white.
        color = new Vec4f(1f, 1f, 1f, 1f);
        if (string.IsNullOrWhiteSpace(colorHex))
        {
            return false;
        }

        string trimmed = colorHex.Trim();
        if (trimmed.StartsWith("#", StringComparison.Ordinal))
        {
            trimmed = trimmed[1..];
        }

        // Only six or eight digits pass; a three-digit shorthand such as "fff" is rejected here
        // before any conversion.
        if (trimmed.Length != 6 && trimmed.Length != 8)
        {
            return false;
        }

        try
        {
            byte r = Convert.ToByte(trimmed.Substring(0, 2), 16);
            byte g = Convert.ToByte(trimmed.Substring(2, 2), 16);
            byte b = Convert.ToByte(trimmed.Substring(4, 2), 16);
            // With only six digits, alpha defaults to 255, which is fully opaque.
            byte a = trimmed.Length == 8 ? Convert.ToByte(trimmed.Substring(6, 2), 16) : (byte)255;
            color = new Vec4f(r / 255f, g / 255f, b / 255f, a / 255f);
            return true;
        }
        catch (FormatException)
        {
            // Non-hex characters make Convert.ToByte throw, and that becomes a false result
            // instead of an exception for the caller.
            return false;
        }
        catch (OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Values above 1 are read as 0–255 channel values and divided by 255, then every value is
    /// clamped to 0..1. For example 128 becomes about 0.502, 0.5 is kept as it is, and -3 becomes
    /// 0. An input of exactly 1 is treated as full intensity, not as 1/255.
    /// </summary>
    private static float NormalizeColorChannel(float value)
    {
        if (value > 1f)
        {
            value /= 255f;
        }

        return GameMath.Clamp(value, 0f, 1f);
    }

    /// <summary>
    /// Draws five declination circles from -60° to +60° in 30° steps, each sampled every 5° of
    /// right ascension, which gives 72 dots per circle plus a labelled dot at RA 0. It then draws
    /// twelve hour circles every 30° of RA, each with dots from dec -75° to +75° (31 dots) and a
    /// label on the equator. Last come two pole markers at ±89°.
    /// </summary>
    private void RenderDebugSkyGrid(
        SkyFrame skyFrame,
        double localSiderealRad,
        double playerX,
        double playerY,
        double playerZ,
        double[] viewMat,
        double[] projMat)
    {
        for (int declinationDegrees = -60; declinationDegrees <= 60; declinationDegrees += 30)
        {
            // The unchecked casts reinterpret hex literals above int.MaxValue as int colour
            // values. The equator gets its own colour and larger 3 px dots so it stands out from
            // the other circles.
            int color = declinationDegrees == 0 ? unchecked((int)0xAA66FF66) : unchecked((int)0x8866AAFF);
            // Despite its name, rah counts degrees of right ascension here; it is converted to
            // radians in the call.
            for (int rah = 0; rah < 360; rah += 5)
            {
                RenderDebugGridPoint(
                    rah * GameMath.DEG2RAD,
                    declinationDegrees * GameMath.DEG2RAD,
                    skyFrame,
                    localSiderealRad,
                    playerX,
                    playerY,
                    playerZ,
                    viewMat,
                    projMat,
                    color,
                    declinationDegrees == 0 ? 3f : 2f,
                    null);
            }

            // The format "+0;-0;0" adds an explicit sign to positive values, so the labels read
            // "+30 deg", "-60 deg" and plain "0 deg".
            RenderDebugGridPoint(
                0.0,
                declinationDegrees * GameMath.DEG2RAD,
                skyFrame,
                localSiderealRad,
                playerX,
                playerY,
                playerZ,
                viewMat,
                projMat,
                color,
                4f,
                $"{declinationDegrees:+0;-0;0} deg");
        }

        for (int rah = 0; rah < 360; rah += 30)
        {
            // The meridians at RA 0° and 180° share a highlight colour, and the remaining ten use
            // the grid colour.
            int meridianColor = rah == 0 || rah == 180
                ? unchecked((int)0xAAFFCC66)
                : unchecked((int)0x8866AAFF);
            for (int decDeg = -75; decDeg <= 75; decDeg += 5)
            {
                RenderDebugGridPoint(
                    rah * GameMath.DEG2RAD,
                    decDeg * GameMath.DEG2RAD,
                    skyFrame,
                    localSiderealRad,
                    playerX,
                    playerY,
                    playerZ,
                    viewMat,
                    projMat,
                    meridianColor,
                    2f,
                    null);
            }

            RenderDebugGridPoint(
                rah * GameMath.DEG2RAD,
                0.0,
                skyFrame,
                localSiderealRad,
                playerX,
                playerY,
                playerZ,
                viewMat,
                projMat,
                meridianColor,
                4f,
                $"{rah} deg");
        }

        // Two larger markers sit one degree short of each celestial pole, in different colours so
        // north and south can be told apart.
        RenderDebugGridPoint(0.0, 89f * GameMath.DEG2RAD, skyFrame, localSiderealRad, playerX, playerY, playerZ, viewMat, projMat, unchecked((int)0xFFFF4444), 6f, "+90 deg");
        RenderDebugGridPoint(0.0, -89f * GameMath.DEG2RAD, skyFrame, localSiderealRad, playerX, playerY, playerZ, viewMat, projMat, unchecked((int)0xFF44AAFF), 6f, "-90 deg");
    }

    /// <summary>
    /// The hour angle is local sidereal angle minus right ascension, wrapped by NormalizeRadians.
    /// For example, sidereal 1.0 rad and RA 0.5 rad give HA 0.5 rad. The hour angle and declination
    /// become a world direction in the given sky frame, and RenderDebugDirectionPoint draws it.
    /// </summary>
    private void RenderDebugGridPoint(
        double rightAscensionRad,
        double declinationRad,
        SkyFrame skyFrame,
        double localSiderealRad,
        double playerX,
        double playerY,
        double playerZ,
        double[] viewMat,
        double[] projMat,
        int color,
        float size,
        string label)
    {
        double starHourAngleRad = NormalizeRadians(localSiderealRad - rightAscensionRad);
        EquatorialToWorldDirection(
            starHourAngleRad,
            declinationRad,
            skyFrame,
            out double worldX,
            out double worldY,
            out double worldZ);
        RenderDebugDirectionPoint(worldX, worldY, worldZ, playerX, playerY, playerZ, viewMat, projMat, color, size, label);
    }

    /// <summary>
    /// Places the point 10000 blocks from the player along the direction so it projects like a
    /// point at infinity. It then projects that point to screen pixels and draws a square of the
    /// given size centred on it, with an optional label.
    /// </summary>
    private void RenderDebugDirectionPoint(
        double worldX,
        double worldY,
        double worldZ,
        double playerX,
        double playerY,
        double playerZ,
        double[] viewMat,
        double[] projMat,
        int color,
        float size,
        string label)
    {
        // Normalizing first makes the 10000-block offset independent of the length of the input
        // vector; the calendar vectors passed in are not unit length by contract.
        Normalize(ref worldX, ref worldY, ref worldZ);
        double worldPosX = playerX + worldX * 10000d;
        double worldPosY = playerY + worldY * 10000d;
        double worldPosZ = playerZ + worldZ * 10000d;

        if (!ProjectWorldToScreen(
            worldPosX,
            worldPosY,
            worldPosZ,
            viewMat,
            projMat,
            capi.Render.FrameWidth,
            capi.Render.FrameHeight,
            out float screenX,
            out float screenY))
        {
            return;
        }

        // Points more than 8 px outside the frame are dropped, so markers that straddle an edge
        // still draw partially.
        if (screenX < -8f || screenY < -8f || screenX > capi.Render.FrameWidth + 8 || screenY > capi.Render.FrameHeight + 8)
        {
            return;
        }

        capi.Render.RenderRectangle(screenX - size / 2f, screenY - size / 2f, 0f, size, size, color);
        if (!string.IsNullOrWhiteSpace(label))
        {
            // The label sits size + 3 px to the right of the marker centre and 8 px above it.
            RenderDebugLabel(label, screenX + size + 3f, screenY - 8f);
        }
    }

    /// <summary>
    /// Shows the game's own sun and moon directions from the calendar, plus the sun's track over
    /// the current day. The track uses 48 samples taken 1/48 day apart, starting at the floor of
    /// TotalDays. For example, TotalDays 12.7 gives samples at 12.0, 12.0208, … 12.979.
    /// </summary>
    private void RenderVanillaSolarDebug(
        double playerX,
        double playerY,
        double playerZ,
        double[] viewMat,
        double[] projMat)
    {
        IGameCalendar calendar = capi.World.Calendar;
        Vec3d viewerPos = new(playerX, playerY, playerZ);
        double totalDays = calendar.TotalDays;
        Vec3f currentSunPos = calendar.GetSunPosition(viewerPos, totalDays);
        RenderDebugDirectionPoint(currentSunPos.X, currentSunPos.Y, currentSunPos.Z, playerX, playerY, playerZ, viewMat, projMat, unchecked((int)0xFFFFDD44), 8f, "sun now");
        Vec3f currentMoonPos = calendar.GetMoonPosition(viewerPos, totalDays);
        RenderDebugDirectionPoint(currentMoonPos.X, currentMoonPos.Y, currentMoonPos.Z, playerX, playerY, playerZ, viewMat, projMat, unchecked((int)0xFFDDDDFF), 7f, "moon now");

        double dayStart = Math.Floor(totalDays);
        for (int sample = 0; sample < 48; sample++)
        {
            double sampleTime = dayStart + sample / 48d;
            Vec3f sunPos = calendar.GetSunPosition(viewerPos, sampleTime);
            RenderDebugDirectionPoint(sunPos.X, sunPos.Y, sunPos.Z, playerX, playerY, playerZ, viewMat, projMat, 0x66FFDD44, 3f, null);
        }
    }

    /// <summary>
    /// Labels only objects whose code is in the player's atlas, and only when the cached opaque
    /// view and projection matrices exist. A constellation is anchored at the normalized mean of
    /// its stars' world directions, and a celestial object at its own resolved direction. Anything
    /// lower than a y component of 0.08, about 4.6° altitude, is skipped.
    /// </summary>
    private void RenderAtlasLabels(
        AtlasData atlas,
        IReadOnlyCollection<VisibleConstellation> constellations,
        IReadOnlyCollection<VisibleCelestialObject> celestialObjects,
        SkyFrame skyFrame,
        double latRad,
        double siderealRad,
        double playerX, double playerY, double playerZ)
    {
        if (cachedOpaqueViewMat == null || cachedOpaqueProjMat == null) return;
        float fw = capi.Render.FrameWidth;
        float fh = capi.Render.FrameHeight;

        foreach (VisibleConstellation vc in constellations)
        {
            if (!atlas.Contains(vc.Definition.Code)) continue;

            // Sums unit direction vectors; stars whose equatorial coordinates cannot be resolved
            // are skipped and not counted.
            double sumX = 0, sumY = 0, sumZ = 0;
            int count = 0;
            foreach (var star in vc.Definition.Stars)
            {
                if (!TryResolveEquatorial(star, out double ra, out double dec)) continue;
                EquatorialToWorldDirection(NormalizeRadians(siderealRad - ra), dec, skyFrame, out double wx, out double wy, out double wz);
                sumX += wx; sumY += wy; sumZ += wz; count++;
            }
            if (count == 0) continue;

            double mag = Math.Sqrt(sumX * sumX + sumY * sumY + sumZ * sumZ);
            // A near-zero sum means the star directions cancel out, for example two opposite
            // stars, so there is no usable centre to label.
            if (mag < 1e-6) continue;
            // sumY/mag is the sine of the centroid's altitude; 0.08 corresponds to roughly 4.6°.
            if (sumY / mag < 0.08) continue;

            sumX /= mag; sumY /= mag; sumZ /= mag;

            if (!ProjectWorldToScreen(sumX * 10000.0, sumY * 10000.0, sumZ * 10000.0,
                    cachedOpaqueViewMat, cachedOpaqueProjMat, fw, fh, out float lx, out float ly))
                continue;

            float labelY = ly - 20f;
            // Name precedence is the player-assigned atlas name first, then a localization that
            // differs from the raw key, and finally the definition code.
            string? playerName = atlas.GetEntry(vc.Definition.Code)?.PlayerName;
            string displayName = !string.IsNullOrEmpty(playerName)
                ? playerName
                : (Lang.GetIfExists(vc.Definition.NameLangKey) is { } resolved
                    && resolved != vc.Definition.NameLangKey
                    && !string.IsNullOrEmpty(resolved)
                    ? resolved
                    : vc.Definition.Code);
            RenderAtlasLabel(displayName, lx, labelY);
        }

        foreach (VisibleCelestialObject coord in celestialObjects)
        {
            if (!atlas.Contains(coord.Definition.Code)) continue;

            // Unlike constellations, the direction is compared against 0.08 without being
            // normalized here.
            ResolveCelestialWorldDirection(coord, skyFrame, latRad, siderealRad, playerX, playerY, playerZ, out double dx, out double dy, out double dz);
            if (dy < 0.08) continue;

            if (!ProjectWorldToScreen(dx * 10000.0, dy * 10000.0, dz * 10000.0,
                    cachedOpaqueViewMat, cachedOpaqueProjMat, fw, fh, out float cx, out float cy))
                continue;

            // Object labels sit 18 px above the projected point, and constellation labels sit 20
            // px above theirs.
            float labelY = cy - 18f;
            string? playerName = atlas.GetEntry(coord.Definition.Code)?.PlayerName;
            string displayName = !string.IsNullOrEmpty(playerName)
                ? playerName
                : (Lang.GetIfExists(coord.Definition.NameLangKey) is { } resolved
                    && resolved != coord.Definition.NameLangKey
                    && !string.IsNullOrEmpty(resolved)
                    ? resolved
                    : coord.Definition.Code);
            RenderAtlasLabel(displayName, cx, labelY);
        }
    }

    /// <summary>
    /// Keys are prefixed with "atlas:" so this warm-coloured texture never collides with a debug
    /// label of the same text in the shared labelTexturesByText cache. Each distinct text is
    /// rendered once and reused. The backing plate is 8 px wider and 6 px taller than the text,
    /// centred on cx, with the text inset by 4 px.
    /// </summary>
    private void RenderAtlasLabel(string text, float cx, float y)
    {
        string cacheKey = "atlas:" + text;
        if (!labelTexturesByText.TryGetValue(cacheKey, out LoadedTexture? tex))
        {
            CairoFont font = CairoFont.WhiteSmallText().WithColor(new double[] { 1.0, 0.95, 0.72, 0.92 }).WithRenderTwice();
            tex = capi.Gui.TextTexture.GenTextTexture(text, font);
            labelTexturesByText[cacheKey] = tex;
        }
        float plateW = tex.Width + 8f;
        float plateH = tex.Height + 6f;
        float plateX = cx - plateW / 2f;
        capi.Render.RenderRectangle(plateX, y - 3f, 0f, plateW, plateH, unchecked((int)0xAA0D1520));
        capi.Render.Render2DLoadedTexture(tex, plateX + 4f, y, 0f);
    }

    private void RenderDebugLabel(string text, float x, float y)
    {
        // Debug labels use the raw text as their cache key, while atlas and hover labels add a
        // prefix. Equal strings from those callers therefore get separate textures in different
        // colours.
        if (!labelTexturesByText.TryGetValue(text, out LoadedTexture? tex))
        {
            CairoFont font = CairoFont.WhiteSmallText().WithColor(new double[] { 0.78, 0.92, 1.0, 0.9 }).WithRenderTwice();
            tex = capi.Gui.TextTexture.GenTextTexture(text, font);
            labelTexturesByText[text] = tex;
        }
        capi.Render.Render2DLoadedTexture(tex, x, y, 0f);
    }

    /// <summary>
    /// Unlike atlas labels, this one is left-aligned at x; the plate extends 4 px to the left and 3
    /// px above the text.
    /// </summary>
    private void RenderHoverLabel(string text, float x, float y)
    {
        if (!labelTexturesByText.TryGetValue("hover:" + text, out LoadedTexture? tex))
        {
            CairoFont font = CairoFont.WhiteSmallText().WithColor(new double[] { 1.0, 0.94, 0.82, 0.96 }).WithRenderTwice();
            tex = capi.Gui.TextTexture.GenTextTexture(text, font);
            labelTexturesByText["hover:" + text] = tex;
        }
        float plateW = tex.Width + 8f;
        float plateH = tex.Height + 6f;
        capi.Render.RenderRectangle(x - 4f, y - 3f, 0f, plateW, plateH, unchecked((int)0xAA101018));
        capi.Render.Render2DLoadedTexture(tex, x, y, 0f);
    }

    /// <summary>
    /// Shown only while the active hotbar item is an ItemDebugSextant. The readout is centred
    /// horizontally, 58 px above the bottom edge.
    /// </summary>
    private void RenderSextantLatitudeHud()
    {
        if (capi.World?.Player?.Entity?.Pos == null)
        {
            return;
        }

        ItemSlot? hotbarSlot = capi.World.Player.InventoryManager?.ActiveHotbarSlot;
        if (hotbarSlot?.Itemstack?.Collectible is not ItemDebugSextant)
        {
            return;
        }

        // Prefers the latitude that ResolveSkyFrame derived from the solar pole. Without it, the
        // latitude comes from the sextant's own resolver for the player's Z.
        double latitudeDegrees = cachedSolarLatitudeRad.HasValue
            ? cachedSolarLatitudeRad.Value * GameMath.RAD2DEG
            : ItemDebugSextant.ResolveObserverLatitudeDegrees(capi, capi.World.Player.Entity.Pos.Z);
        string hudText = ItemDebugSextant.FormatLatitudeHud(latitudeDegrees);
        // The texture is disposed and regenerated only when the formatted text changes, so an
        // unchanged reading costs no new texture each frame.
        if (!string.Equals(sextantLatitudeText, hudText, StringComparison.Ordinal))
        {
            sextantLatitudeTexture?.Dispose();
            CairoFont font = CairoFont.WhiteSmallText().WithColor(new double[] { 0.92, 0.97, 1.0, 0.96 }).WithRenderTwice();
            sextantLatitudeTexture = capi.Gui.TextTexture.GenTextTexture(hudText, font);
            sextantLatitudeText = hudText;
        }

        if (sextantLatitudeTexture == null)
        {
            return;
        }

        float plateW = sextantLatitudeTexture.Width + 16f;
        float plateH = sextantLatitudeTexture.Height + 10f;
        float plateX = capi.Render.FrameWidth * 0.5f - plateW * 0.5f;
        float plateY = capi.Render.FrameHeight - plateH - 58f;
        capi.Render.RenderRectangle(plateX, plateY, 0f, plateW, plateH, unchecked((int)0xAA101018));
        capi.Render.Render2DLoadedTexture(sextantLatitudeTexture, plateX + 8f, plateY + 5f, 0f);
    }

    /// <summary>
    /// Gated on the same debug sextant. Reports the player and the primary beacon anchor relative
    /// to the default spawn, plus the beacon's altitude, on a plate 12 px from the left and 18 px
    /// above the bottom.
    /// </summary>
    private void RenderBeaconDebugHud()
    {
        if (capi.World?.Player?.Entity?.Pos == null)
        {
            return;
        }

        ItemSlot? hotbarSlot = capi.World.Player.InventoryManager?.ActiveHotbarSlot;
        if (hotbarSlot?.Itemstack?.Collectible is not ItemDebugSextant)
        {
            return;
        }

        CelestialObjectDefinition? definition = TryGetPrimaryBeaconDefinition();
        if (definition == null)
        {
            return;
        }

        ResolveBeaconAnchorWorldPosition(definition, out double anchorWorldX, out double anchorWorldZ);
        double defaultSpawnX = GetDefaultSpawnX();
        double defaultSpawnZ = GetDefaultSpawnZ();
        double playerRelativeX = capi.World.Player.Entity.Pos.X - defaultSpawnX;
        double playerRelativeZ = capi.World.Player.Entity.Pos.Z - defaultSpawnZ;
        double anchorRelativeX = anchorWorldX - defaultSpawnX;
        double anchorRelativeZ = anchorWorldZ - defaultSpawnZ;
        ResolveBeaconWorldDirection(
            definition,
            capi.World.Player.Entity.Pos.X,
            capi.World.Player.Entity.Pos.Z,
            out _,
            out double yNorm,
            out _);
        // The y component of the unit beacon direction is the sine of its altitude; clamping keeps
        // Asin defined for rounding just past ±1. For example, yNorm 0.5 gives 30.00°.
        double altitudeDeg = Math.Asin(GameMath.Clamp(yNorm, -1.0, 1.0)) * GameMath.RAD2DEG;

        string hudText = $"Beacon debug  Player rel ({playerRelativeX:0.0}, {playerRelativeZ:0.0})  Anchor rel ({anchorRelativeX:0.0}, {anchorRelativeZ:0.0})  Alt {altitudeDeg:0.00} deg";
        if (!string.Equals(beaconDebugText, hudText, StringComparison.Ordinal))
        {
            beaconDebugTexture?.Dispose();
            CairoFont font = CairoFont.WhiteSmallText().WithColor(new double[] { 1.0, 0.9, 0.72, 0.96 }).WithRenderTwice();
            beaconDebugTexture = capi.Gui.TextTexture.GenTextTexture(hudText, font);
            beaconDebugText = hudText;
        }

        if (beaconDebugTexture == null)
        {
            return;
        }

        float plateW = beaconDebugTexture.Width + 16f;
        float plateH = beaconDebugTexture.Height + 10f;
        float plateX = 12f;
        float plateY = capi.Render.FrameHeight - plateH - 18f;
        capi.Render.RenderRectangle(plateX, plateY, 0f, plateW, plateH, unchecked((int)0xAA16120E));
        capi.Render.Render2DLoadedTexture(beaconDebugTexture, plateX + 8f, plateY + 5f, 0f);
    }

    /// <summary>
    /// While an astronomical sextant is held, the azimuth and altitude readout is shown on every
    /// frame. Sighting only happens while the player is aiming and the stack's toolMode is not 1.
    /// Within that cone, it picks the visible celestial object with the highest sighting priority,
    /// draws a corner-bracket box on it, and once the object is within the lock radius writes its
    /// name and coordinates to the HUD and to the item stack.
    /// </summary>
    private void RenderAstronomicalSextantHud()
    {
        IClientPlayer? player = capi.World?.Player;
        if (player?.Entity?.Pos == null) return;

        ItemSlot? hotbarSlot = player.InventoryManager?.ActiveHotbarSlot;
        if (hotbarSlot?.Itemstack?.Collectible is not ItemAstronomicalSextant sextant) return;

        Vec3f viewVector = player.Entity.Pos.GetViewVector();
        // Atan2(x, -z) makes looking along -Z read 0° and looking along +X read 90°, and negative
        // results wrap into 0–360. For example, a view of (-1, 0, 0) gives -90°, which becomes
        // 270°.
        float azimuthDeg = MathF.Atan2(viewVector.X, -viewVector.Z) * GameMath.RAD2DEG;
        if (azimuthDeg < 0f) azimuthDeg += 360f;
        float altitudeDeg = MathF.Asin(GameMath.Clamp(viewVector.Y, -1f, 1f)) * GameMath.RAD2DEG;

        string azEl = $"Az {azimuthDeg:0.0}°  ·  Alt {altitudeDeg:0.0}°";
        if (!string.Equals(sextantAzAltText, azEl, StringComparison.Ordinal))
        {
            sextantAzAltTexture?.Dispose();
            CairoFont font = CairoFont.WhiteSmallText().WithColor(new double[] { 0.78, 0.93, 1.0, 0.95 }).WithRenderTwice();
            sextantAzAltTexture = capi.Gui.TextTexture.GenTextTexture(azEl, font);
            sextantAzAltText = azEl;
        }

        if (sextantAzAltTexture != null)
        {
            float plateW = sextantAzAltTexture.Width + 16f;
            float plateH = sextantAzAltTexture.Height + 10f;
            float plateX = capi.Render.FrameWidth * 0.5f - plateW * 0.5f;
            // The readout sits 30 px below the screen centre.
            float plateY = capi.Render.FrameHeight * 0.5f + 30f;
            capi.Render.RenderRectangle(plateX, plateY, 0f, plateW, plateH, unchecked((int)0xAA0D1520));
            capi.Render.Render2DLoadedTexture(sextantAzAltTexture, plateX + 8f, plateY + 5f, 0f);
        }

        // toolMode 1 is treated as plot mode, in which the readout stays but sighting and
        // attribute updates are skipped.
        bool isPlotMode = (hotbarSlot.Itemstack.Attributes.GetInt("toolMode", 0) == 1);
        if (!sextant.IsAiming || isPlotMode)
        {
            return;
        }

        if (capi.World?.Calendar == null) return;
        double playerX = player.Entity.Pos.X, playerY = player.Entity.Pos.Y, playerZ = player.Entity.Pos.Z;
        double latRad = ResolveObserverLatitudeRadians(playerZ);
        double siderealRad = ResolveLocalSiderealRadians(playerX);
        // The sky frame is rebuilt from the player's current position, the same way the main
        // renderer resolves it, so the sighting directions match the drawn sky.
        SkyFrame skyFrame = ResolveSkyFrame(latRad, playerX, playerY, playerZ);

        // Objects within 20° of the view direction are candidates, with cos 20° about 0.940.
        // Within 4°, the cos is about 0.9976 and the sighting locks.
        float fovDeg = 20f;
        float radiusDeg = 4f;
        double centerCos = Math.Cos(fovDeg * GameMath.DEG2RAD);
        double minCos = Math.Cos(radiusDeg * GameMath.DEG2RAD);

        // Find best object: highest sighting priority first, closest to center as tiebreaker
        CelestialObjectDefinition? bestCoord = null;
        int bestPriority = -1;
        double bestDot = centerCos;
        // The default direction points straight up and is only a placeholder until a candidate is
        // found.
        double bestWx = 0, bestWy = 1, bestWz = 0;

        foreach (VisibleCelestialObject coord in modSystem.GetVisibleCelestialObjectsNow(capi))
        {
            ResolveCelestialWorldDirection(coord, skyFrame, latRad, siderealRad, playerX, playerY, playerZ, out double wx, out double wy, out double wz);
            // With unit vectors, the dot product is the cosine of the angle between the view
            // direction and the object, so a larger value means closer to the centre.
            double dot = viewVector.X * wx + viewVector.Y * wy + viewVector.Z * wz;
            if (dot < centerCos) continue;

            int priority = coord.Definition.SightingPriority;
            bool betterPriority = priority > bestPriority;
            bool sameTierCloser = priority == bestPriority && dot > bestDot;
            // The first candidate is always taken. After that a higher priority wins, and a tie
            // goes to the closer object. For example, a priority-2 object 15° off-centre beats a
            // priority-1 object 2° off, and the box stays unlocked because 15° exceeds 4°.
            if (bestCoord == null || betterPriority || sameTierCloser)
            {
                bestPriority = priority;
                bestDot = dot;
                bestCoord = coord.Definition;
                bestWx = wx; bestWy = wy; bestWz = wz;
            }
        }

        // With nothing in the cone, any earlier sighting is cleared from the HUD and the item, so
        // a stale name does not persist.
        if (bestCoord == null)
        {
            ClearSighting(hotbarSlot);
            return;
        }

        bool locked = bestDot >= minCos;
        // The box shrinks as the sextant zoom grows; a ZoomRatio of 2 gives a 26 px box.
        float boxSize = 52f / SextantZoomPatch.ZoomRatio;
        int boxColor = locked ? unchecked((int)0xEEFFD87A) : unchecked((int)0x99B88DFF);

        // Both cached matrices must hold at least 16 entries before projection. If projection
        // fails, the box is skipped, but locking still proceeds.
        if (cachedOpaqueViewMat?.Length >= 16 && cachedOpaqueProjMat?.Length >= 16
            && ProjectWorldToScreen(
                bestWx, bestWy, bestWz,
                cachedOpaqueViewMat, cachedOpaqueProjMat,
                capi.Render.FrameWidth, capi.Render.FrameHeight, out float boxCx, out float boxCy))
        {
            RenderSightingBox(boxCx, boxCy, boxSize, boxColor);
        }

        if (locked)
        {
            string displayName = ResolveSextantDisplayName(bestCoord);
            int raHour = (int)bestCoord.RightAscensionHours;
            // Fractional hours are turned into minutes, and a value that rounds to 60 is carried
            // into the hour. For example, 5.999 h becomes 6h 00m, not 5h 60m.
            int raMin = (int)MathF.Round((bestCoord.RightAscensionHours - raHour) * 60f);
            if (raMin >= 60) { raHour++; raMin = 0; }
            // "0.0" formatting omits a plus sign, so positive declinations get one explicitly;
            // negative values already carry their minus.
            string coordLine = bestCoord.DeclinationDegrees >= 0f
                ? $"RA {raHour}h {raMin:00}m  ·  Dec +{bestCoord.DeclinationDegrees:0.0}°"
                : $"RA {raHour}h {raMin:00}m  ·  Dec {bestCoord.DeclinationDegrees:0.0}°";
            sextantObjectInfoHud?.SetContent(displayName, coordLine);
            // Stored on the stack's attributes so the sighting stays with the item itself, not
            // only with the HUD.
            hotbarSlot.Itemstack.Attributes.SetString("sightedName", displayName);
            hotbarSlot.Itemstack.Attributes.SetString("sightedCoords", coordLine);
        }
        else
        {
            ClearSighting(hotbarSlot);
        }
    }

    /// <summary>
    /// Clears the on-screen sighting panel and removes both stored attributes together, so the two
    /// never disagree.
    /// </summary>
    private void ClearSighting(ItemSlot hotbarSlot)
    {
        sextantObjectInfoHud?.SetContent(null, null);
        hotbarSlot.Itemstack.Attributes.RemoveAttribute("sightedName");
        hotbarSlot.Itemstack.Attributes.RemoveAttribute("sightedCoords");
    }

    /// <summary>
    /// Draws four L-shaped corners from eight rectangles. Each arm is 28% of the box size and its
    /// thickness is 6% of the size, but at least 1.5 px. For example, size 52 gives half 26, arm
    /// 14.56 and thickness 3.12.
    /// </summary>
    private void RenderSightingBox(float cx, float cy, float size, int color)
    {
        float half  = size / 2f;
        float arm   = size * 0.28f;
        float thick = MathF.Max(1.5f, size * 0.06f);

        // Top-left
        capi.Render.RenderRectangle(cx - half,     cy - half,     0f, arm,   thick, color);
        capi.Render.RenderRectangle(cx - half,     cy - half,     0f, thick, arm,   color);
        // Top-right
        capi.Render.RenderRectangle(cx + half - arm,  cy - half,  0f, arm,   thick, color);
        capi.Render.RenderRectangle(cx + half - thick,cy - half,  0f, thick, arm,   color);
        // Bottom-left
        capi.Render.RenderRectangle(cx - half,     cy + half - thick, 0f, arm, thick, color);
        capi.Render.RenderRectangle(cx - half,     cy + half - arm,   0f, thick, arm, color);
        // Bottom-right
        capi.Render.RenderRectangle(cx + half - arm,  cy + half - thick, 0f, arm,   thick, color);
        capi.Render.RenderRectangle(cx + half - thick,cy + half - arm,   0f, thick, arm,   color);
    }

    /// <summary>
    /// Returns the localized name when the lookup yields something other than the key itself.
    /// Otherwise it builds a coordinate label.
    /// </summary>
    private static string ResolveSextantDisplayName(CelestialObjectDefinition definition)
    {
        if (!string.IsNullOrWhiteSpace(definition.NameLangKey))
        {
            string resolved = Lang.GetIfExists(definition.NameLangKey);
            if (!string.IsNullOrWhiteSpace(resolved) && resolved != definition.NameLangKey)
            {
                return resolved;
            }
        }

        // Fall back to coordinates as a readable label — never show the raw lang key
        int raHour = (int)definition.RightAscensionHours;
        int raMin = (int)MathF.Round((definition.RightAscensionHours - raHour) * 60f);
        if (raMin >= 60) { raHour++; raMin = 0; }
        string decSign = definition.DeclinationDegrees >= 0f ? "+" : "";
        // Declination is rounded to whole degrees here. For example, RA 5.5 h and Dec 12.3° give
        // "Unknown · 5h30m +12°".
        return $"Unknown · {raHour}h{raMin:00}m {decSign}{definition.DeclinationDegrees:0}°";
    }

    /// <summary>
    /// Uses the localized name when it differs from its key, otherwise the code, and appends the
    /// object type in brackets, as in "code [Type]".
    /// </summary>
    private static string ResolveCelestialDebugLabel(VisibleCelestialObject celestialObject)
    {
        CelestialObjectDefinition definition = celestialObject.Definition;
        string localized = string.IsNullOrWhiteSpace(definition.NameLangKey)
            ? string.Empty
            : Lang.GetIfExists(definition.NameLangKey);

        string resolved = string.IsNullOrWhiteSpace(localized) || localized == definition.NameLangKey
            ? definition.Code
            : localized;
        return $"{resolved} [{definition.Type}]";
    }

    /// <summary>
    /// Builds the pole, east and north axes used to place equatorial coordinates in the world. The
    /// default pole is the direction of declination 89.999° at the given latitude. Under SolarPlane
    /// alignment with a resolved solar pole, that pole replaces the default and latitude is
    /// re-derived from it. East is made perpendicular to the pole, and north is pole × east.
    /// </summary>
    private SkyFrame ResolveSkyFrame(double latitudeRad, double playerX, double playerY, double playerZ)
    {
        EquatorialToWorldDirection(0.0, 89.999f * GameMath.DEG2RAD, latitudeRad, out double poleX, out double poleY, out double poleZ);

        if (ConfigLoader.Config.CelestialNorthAlignment == AdAstra.Config.CelestialNorthAlignmentMode.SolarPlane &&
            TryResolveCachedSolarPole(
                playerX,
                playerY,
                playerZ,
                poleX,
                poleY,
                poleZ,
                out double solarPoleX,
                out double solarPoleY,
                out double solarPoleZ))
        {
            poleX = solarPoleX;
            poleY = solarPoleY;
            poleZ = solarPoleZ;
            // The pole's elevation above the horizon equals the observer's latitude, so latitude
            // is asin(poleY); for example, poleY 0.5 gives 30°. The result is cached for the
            // latitude HUD.
            latitudeRad = Math.Asin(Math.Clamp(poleY, -1.0, 1.0));
            cachedSolarLatitudeRad = latitudeRad;
        }

        EquatorialToWorldDirection(0.0, 0.0, latitudeRad, out double eastX, out double eastY, out double eastZ);
        ProjectPerpendicularToAxis(ref eastX, ref eastY, ref eastZ, poleX, poleY, poleZ);
        // Normalize fails when the east candidate is nearly parallel to the pole, leaving almost
        // no length after projection. Straight up is then tried, and world +X is used as a last
        // resort.
        if (!Normalize(ref eastX, ref eastY, ref eastZ))
        {
            eastX = 0.0;
            eastY = 1.0;
            eastZ = 0.0;
            ProjectPerpendicularToAxis(ref eastX, ref eastY, ref eastZ, poleX, poleY, poleZ);
            if (!Normalize(ref eastX, ref eastY, ref eastZ))
            {
                eastX = 1.0;
                eastY = 0.0;
                eastZ = 0.0;
            }
        }

        // Crossing the pole with the perpendicular east axis yields the third axis of the frame;
        // normalizing absorbs rounding.
        Cross(poleX, poleY, poleZ, eastX, eastY, eastZ, out double northX, out double northY, out double northZ);
        Normalize(ref northX, ref northY, ref northZ);
        return new SkyFrame(poleX, poleY, poleZ, eastX, eastY, eastZ, northX, northY, northZ);
    }

    /// <summary>
    /// Returns the cached pole while the player stays within 512 blocks in Z of where it was
    /// measured; movement in X or Y does not invalidate it. Otherwise it samples again and caches
    /// and logs the result on success. A failed sample leaves the cache as it was and returns
    /// false, so the next call tries again.
    /// </summary>
    private bool TryResolveCachedSolarPole(
        double playerX,
        double playerY,
        double playerZ,
        double fallbackPoleX,
        double fallbackPoleY,
        double fallbackPoleZ,
        out double poleX,
        out double poleY,
        out double poleZ)
    {
        // Re-derive the solar pole only when the observer moves a real distance north/south;
        // pole detection is loop-heavy and the pole barely changes within a few hundred blocks.
        bool cacheValid = cachedSolarPoleX.HasValue
            && !double.IsNaN(cachedPoleForPlayerZ)
            && Math.Abs(playerZ - cachedPoleForPlayerZ) < 512.0;

        if (cacheValid)
        {
            // Only the X component is tested for a value, because Y and Z are always assigned
            // together with it below.
            poleX = cachedSolarPoleX!.Value;
            poleY = cachedSolarPoleY!.Value;
            poleZ = cachedSolarPoleZ!.Value;
            return true;
        }

        bool found = TryResolveVanillaDailyPole(
            playerX,
            playerY,
            playerZ,
            fallbackPoleX,
            fallbackPoleY,
            fallbackPoleZ,
            out poleX,
            out poleY,
            out poleZ);

        if (found)
        {
            cachedSolarPoleX = poleX;
            cachedSolarPoleY = poleY;
            cachedSolarPoleZ = poleZ;
            cachedPoleForPlayerZ = playerZ;
            capi.Logger.Notification(
                "[AdAstra] Solar pole detected: ({0:F4}, {1:F4}, {2:F4}), derived latitude {3:F2} deg at Z={4:F0}.",
                poleX, poleY, poleZ, Math.Asin(Math.Clamp(poleY, -1.0, 1.0)) * GameMath.RAD2DEG, playerZ);
        }

        return found;
    }

    /// <summary>
    /// Samples the calendar's sun direction 49 times across the current game day, in 1/48-day steps
    /// from the floor of TotalDays. It sums the cross products of consecutive unit sun vectors.
    /// Each cross product points along the axis the sun turned about, with length equal to the sine
    /// of that step's angle, so the sum points along the daily rotation axis.
    /// </summary>
    private bool TryResolveVanillaDailyPole(
        double playerX,
        double playerY,
        double playerZ,
        double fallbackPoleX,
        double fallbackPoleY,
        double fallbackPoleZ,
        out double poleX,
        out double poleY,
        out double poleZ)
    {
        // The outs start at zero because they double as the accumulators and as the result when
        // the method returns false.
        poleX = 0.0;
        poleY = 0.0;
        poleZ = 0.0;

        IGameCalendar? calendar = capi.World?.Calendar;
        if (calendar == null)
        {
            return false;
        }

        Vec3d viewerPos = new(playerX, playerY, playerZ);
        double dayStart = Math.Floor(calendar.TotalDays);
        Vec3f previousSunPos = calendar.GetSunPosition(viewerPos, dayStart);
        // Unit sun vectors make each cross product depend only on the angle swept, not on how far
        // away the calendar places the sun.
        Normalize(previousSunPos);

        for (int sample = 1; sample <= 48; sample++)
        {
            Vec3f currentSunPos = calendar.GetSunPosition(viewerPos, dayStart + sample / 48d);
            Normalize(currentSunPos);
            Cross(previousSunPos.X, previousSunPos.Y, previousSunPos.Z, currentSunPos.X, currentSunPos.Y, currentSunPos.Z, out double rotationX, out double rotationY, out double rotationZ);
            poleX += rotationX;
            poleY += rotationY;
            poleZ += rotationZ;
            previousSunPos = currentSunPos;
        }

        // A zero sum, such as a sun that does not move over the day, gives no axis and fails the
        // detection.
        if (!Normalize(ref poleX, ref poleY, ref poleZ))
        {
            return false;
        }

        // The summed axis points one way or the other depending on the sun's sense of motion, so
        // it is flipped into the same hemisphere as the latitude-based pole.
        if (Dot(poleX, poleY, poleZ, fallbackPoleX, fallbackPoleY, fallbackPoleZ) < 0.0)
        {
            poleX = -poleX;
            poleY = -poleY;
            poleZ = -poleZ;
        }

        return true;
    }

    /// <summary>
    /// Runs the detection at most once, because any result, including the fallback, is stored in
    /// cachedVanillaEquinoxDay. A missing calendar returns without storing, so the detection is
    /// retried on a later call. The pole comes from daily sun sampling, or from the latitude-based
    /// pole if sampling fails.
    /// </summary>
    private void EnsureVanillaEquinoxDetected(double observerLatitudeRad, double playerX, double playerY, double playerZ)
    {
        if (cachedVanillaEquinoxDay.HasValue)
        {
            return;
        }

        // A manually configured EquinoxDayOfYear always wins; leave the detector untouched.
        if (ConfigLoader.Config.EquinoxDayOfYear != 0f)
        {
            return;
        }

        if (capi.World?.Calendar == null)
        {
            return;
        }

        EquatorialToWorldDirection(0.0, 89.999f * GameMath.DEG2RAD, observerLatitudeRad, out double fallbackX, out double fallbackY, out double fallbackZ);
        if (!TryResolveVanillaDailyPole(playerX, playerY, playerZ, fallbackX, fallbackY, fallbackZ, out double poleX, out double poleY, out double poleZ))
        {
            poleX = fallbackX;
            poleY = fallbackY;
            poleZ = fallbackZ;
        }

        if (TryDetectVanillaEquinoxDay(playerX, playerY, playerZ, poleX, poleY, poleZ, out double detectedEquinoxDay))
        {
            cachedVanillaEquinoxDay = detectedEquinoxDay;
            // The logged year phase is the detected day divided by days per year; for example, day
            // 30 of 120 logs 0.250.
            capi.Logger.Notification(
                "[AdAstra] Auto-detected vernal equinox at day {0:F2} of {1} (year phase {2:F3}).",
                detectedEquinoxDay,
                capi.World.Calendar.DaysPerYear,
                detectedEquinoxDay / capi.World.Calendar.DaysPerYear);
            return;
        }

        // Storing 0.0 marks detection as done even on failure, so the costly search is not
        // repeated on every frame.
        cachedVanillaEquinoxDay = 0.0;
        capi.Logger.Warning("[AdAstra] Could not auto-detect vernal equinox; using day 0 as fallback.");
    }
}
