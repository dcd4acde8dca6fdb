/*
 * Computes repeatable poses for a pile of identical items on a display surface. A string key is
 * hashed to a seed, and each per-item jitter comes from hashing the seed, the item index and a
 * salt, so the same key and counts give the same pile. Items are spread either in a golden-angle
 * spiral that widens with the index or, with fillBottomFirst, in a grid of rows running front to
 * back on one layer. The last item can be drawn smaller to show a partly filled pile, and the
 * second overload moves offsets into box coordinates and can flip items over.
 */
using System;
using System.Numerics;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

internal static class DisplayPileLayout
{
    /// <summary>
    /// Turning each successive item by this angle spreads the points around the spiral without
    /// lining them up in spokes.
    /// </summary>
    private const float GoldenAngleDeg = 137.50777f;

    public static DisplayPilePose[] GenerateOrganicPile(
        Cuboidf box,
        DisplayMeshBounds bounds,
        string? seedKey,
        int visibleCount,
        int actualCount,
        int itemsPerVisualPile,
        float baseScale,
        float fillWidth = 0.88f,
        float fillDepth = 0.88f,
        float spreadMultiplier = 1f,
        float baseRise = 0.004f,
        float stackRise = 0.0025f,
        bool fillBottomFirst = false,
        float layoutBaseScale = 0f,
        bool useSparseGroundColumns = false)
    {
        // No visible items, or a non-positive scale, yields an empty array.
        if (visibleCount <= 0 || baseScale <= 0f)
            return Array.Empty<DisplayPilePose>();

        DisplayPilePose[] poses = new DisplayPilePose[visibleCount];
        // A null key is hashed as an empty string, so all piles without a key share one seed.
        uint seed = StableHash(seedKey ?? string.Empty);
        float boxWidth = Math.Max(box.X2 - box.X1, 0.001f);
        float boxDepth = Math.Max(box.Z2 - box.Z1, 0.001f);
        // The seed picks the spiral's start angle in whole degrees from 0 to 359.
        float baseAngle = seed % 360;
        float aspect = bounds.Width / Math.Max(bounds.Depth, 0.001f);
        // An item whose width is more than about 1.45 times its depth, or less than about 0.69
        // times it, counts as long and gets stronger pitch and roll jitter below.
        bool highLongSpectrum = aspect > 1.45f || aspect < 0.69f;
        float clampedSpreadMultiplier = Math.Clamp(spreadMultiplier, 0.1f, 8f);
        float availableX = boxWidth * fillWidth * 0.5f;
        float availableZ = boxDepth * fillDepth * 0.5f;
        // Spacing can be worked out for a different scale than the one drawn; zero or less falls
        // back to baseScale.
        float layoutScale = layoutBaseScale > 0f ? layoutBaseScale : baseScale;
        int bottomFirstColumns = fillBottomFirst
            ? EstimateGroundedLayerColumns(bounds, layoutScale, availableX, visibleCount, useSparseGroundColumns)
            : 1;
        // With fillBottomFirst, all items form one layer, so layerIndex stays 0. Otherwise each
        // item is its own layer and layerIndex equals index.
        int layerSize = fillBottomFirst ? visibleCount : 1;

        for (int index = 0; index < visibleCount; index++)
        {
            // Only the last item is shrunk to show how full the final pile is; all others use tier
            // 1.
            float tier = index == visibleCount - 1
                ? GetTrailingPileProgress(actualCount, itemsPerVisualPile)
                : 1f;
            int layerIndex = index / layerSize;
            int layerOffset = index % layerSize;
            int layerVisibleCount = Math.Min(layerSize, visibleCount - layerIndex * layerSize);
            float itemScaleJitter = GetScaleJitter(seed, index);
            // Tier maps to 78% to 100% of the size, which is then multiplied by a 0.92 to 1.08
            // jitter. For example, tier 0.5 with jitter 1 gives 0.89 × baseScale.
            float scale = baseScale * (0.78f + 0.22f * tier) * itemScaleJitter;
            float layoutScaleForItem = layoutScale * (0.78f + 0.22f * tier) * itemScaleJitter;
            float layoutHalfWidth = Math.Max(bounds.Width * layoutScaleForItem * 0.5f, 0.001f);
            float layoutHalfDepth = Math.Max(bounds.Depth * layoutScaleForItem * 0.5f, 0.001f);
            // The edge margin pulls the spread radius in by part of the item's half-size, capped
            // at 55% of the half area so small boxes still leave room.
            float edgeWidthMargin = Math.Min(layoutHalfWidth * 0.28f, availableX * 0.55f);
            float edgeDepthMargin = Math.Min(layoutHalfDepth * 0.28f, availableZ * 0.55f);
            // Before spreading, the radius never falls below 38% of the half area. After the
            // multiplier it stays between 4% of the box width and 125% of the half area.
            float radiusX = Math.Clamp(Math.Max(availableX - edgeWidthMargin, availableX * 0.38f) * clampedSpreadMultiplier, boxWidth * 0.04f, availableX * 1.25f);
            float radiusZ = Math.Clamp(Math.Max(availableZ - edgeDepthMargin, availableZ * 0.38f) * clampedSpreadMultiplier, boxDepth * 0.04f, availableZ * 1.25f);
            float angle = baseAngle + index * GoldenAngleDeg;
            float angleRadians = angle * (MathF.PI / 180f);
            // A small wobble around each position, at most 4% of the box size, or the radius if
            // that is smaller.
            float offsetX = GetSignedJitter(seed, index, 11u) * Math.Min(radiusX, boxWidth * 0.04f);
            float offsetZ = GetSignedJitter(seed, index, 23u) * Math.Min(radiusZ, boxDepth * 0.04f);

            if (fillBottomFirst)
            {
                GetFrontToBackLayerOffset(layerOffset, layerVisibleCount, bottomFirstColumns, radiusX, radiusZ, offsetX, offsetZ, useSparseGroundColumns, out offsetX, out offsetZ);
            }
            else
            {
                // The square root of the index fraction keeps the density roughly even by area.
                // With 5 items, item 0 sits at sqrt(0.35/4.8) ≈ 0.27 of the radius and item 4 at
                // sqrt(4.35/4.8) ≈ 0.95, while a single item gets 0 and sits at the centre plus
                // wobble.
                float radialFactor = visibleCount > 1
                    ? MathF.Sqrt((index + 0.35f) / Math.Max(visibleCount - 0.2f, 1f))
                    : 0f;
                offsetX = MathF.Cos(angleRadians) * radiusX * radialFactor + offsetX;
                offsetZ = MathF.Sin(angleRadians) * radiusZ * radialFactor + offsetZ;
            }

            // Long items turn 90 degrees further than the spiral angle. Each jitter uses its own
            // salt, so yaw, pitch and roll vary independently of each other and of the position
            // wobble.
            float yaw = highLongSpectrum
                ? angle + 90f + GetSignedJitter(seed, index, 31u) * 18f
                : angle + GetSignedJitter(seed, index, 37u) * 42f;
            float pitch = highLongSpectrum
                ? GetSignedJitter(seed, index, 41u) * 18f
                : GetSignedJitter(seed, index, 43u) * 8f;
            float roll = highLongSpectrum
                ? GetSignedJitter(seed, index, 47u) * 16f
                : GetSignedJitter(seed, index, 53u) * 10f;
            // Grid layouts stay on one level, while spiral layouts lift each item by stackRise
            // times its index.
            float offsetY = fillBottomFirst
                ? baseRise * tier
                : baseRise * tier + stackRise * layerIndex;

            // Yaw is wrapped into -180..180, and pitch and roll stay within their jitter ranges.
            poses[index] = new DisplayPilePose(offsetX, offsetY, offsetZ, NormalizeAngle(yaw), pitch, roll, scale);
        }

        return poses;
    }

    /// <summary>
    /// The same pile for callers that name the tray and spread values. Offsets are from the box
    /// centre when centerAnchoredOffsets, else from the box's own origin; forceUpsideDown turns each
    /// item over.
    /// </summary>
    public static DisplayPilePose[] GenerateOrganicPile(
        Cuboidf sourceBox,
        DisplayMeshBounds bounds,
        string? itemKey,
        int itemCount,
        int actualCount,
        int itemsPerVisualPile,
        float uniformBaseScale,
        float trayInsetX,
        float trayInsetZ,
        float separationMultiplier,
        float baseRise,
        float stackRise,
        bool centerAnchoredOffsets,
        bool forceUpsideDown,
        float neutralShapeClassScale)
    {
        // fillBottomFirst keeps its default of false here, so this overload always uses the spiral
        // layout.
        DisplayPilePose[] poses = GenerateOrganicPile(sourceBox, bounds, itemKey, itemCount, actualCount, itemsPerVisualPile, uniformBaseScale,
            trayInsetX, trayInsetZ, separationMultiplier, baseRise, stackRise, layoutBaseScale: neutralShapeClassScale);
        // Spiral offsets are measured from the box centre; for example, a box from 0.2 to 0.8
        // shifts X by 0.5.
        float shiftX = centerAnchoredOffsets ? 0f : (sourceBox.X1 + sourceBox.X2) * 0.5f;
        float shiftZ = centerAnchoredOffsets ? 0f : (sourceBox.Z1 + sourceBox.Z2) * 0.5f;
        for (int i = 0; i < poses.Length; i++)
        {
            DisplayPilePose p = poses[i];
            // Adding 180 to the roll turns the item over, and the result is wrapped back into
            // -180..180.
            poses[i] = new DisplayPilePose(p.OffsetX + shiftX, p.OffsetY, p.OffsetZ + shiftZ, p.YawDeg, p.PitchDeg, forceUpsideDown ? NormalizeAngle(p.RollDeg + 180f) : p.RollDeg, p.Scale);
        }

        return poses;
    }

    /// <summary>
    /// Here columns counts items per X row, column indexes rows from front to back, and row is the
    /// slot within a row. For example, 5 items in 3 columns give rows of 3 and 2, with item 4 at
    /// column 1, row 1.
    /// </summary>
    private static void GetFrontToBackLayerOffset(
        int layerOffset,
        int layerVisibleCount,
        int columns,
        float availableX,
        float availableZ,
        float wobbleX,
        float wobbleZ,
        bool staggerSingleColumnRows,
        out float offsetX,
        out float offsetZ)
    {
        columns = Math.Clamp(columns, 1, Math.Max(layerVisibleCount, 1));
        int column = layerOffset / columns;
        int row = layerOffset % columns;
        int rows = Math.Max(1, (layerVisibleCount + columns - 1) / columns);
        int rowVisibleCount = Math.Clamp(layerVisibleCount - column * columns, 1, columns);
        int effectiveRow = Math.Clamp(row, 0, rowVisibleCount - 1);
        // A full row spans twice the X radius, and shorter rows keep the same spacing but are
        // centred. With a radius of 0.3 in the example above, spacing is 0.3, so the 2-item row
        // sits at -0.15 and 0.15.
        float spacingX = rowVisibleCount <= 1 ? 0f : (availableX * 2f) / Math.Max(columns - 1, 1);
        float startX = -spacingX * (rowVisibleCount - 1) * 0.5f;
        // Runs from 0 for the first row to 1 for the last and is mapped to -availableZ..availableZ
        // below.
        float front = rows <= 1 ? 0f : column / (float)(rows - 1);

        // Rows holding a single item are scattered across 72% of the width by the fractional parts
        // of multiples of the golden-ratio fraction, rather than all sitting at the centre.
        if (staggerSingleColumnRows && rowVisibleCount == 1 && rows > 1)
        {
            float stagger = column * 0.618034f;
            stagger -= MathF.Floor(stagger);
            offsetX = GameMath.Lerp(-availableX * 0.72f, availableX * 0.72f, stagger) + wobbleX;
        }
        else
        {
            offsetX = startX + spacingX * effectiveRow + wobbleX;
        }
        offsetZ = -availableZ + (availableZ * 2f) * front + wobbleZ;

        // The wobble can push a position past the radius, so both offsets are clamped back to it.
        offsetX = Math.Clamp(offsetX, -availableX, availableX);
        offsetZ = Math.Clamp(offsetZ, -availableZ, availableZ);
    }

    private static int EstimateGroundedLayerColumns(DisplayMeshBounds bounds, float baseScale, float halfFillWidth, int visibleCount, bool useLongAxisFootprint)
    {
        // Sparse mode measures the longer horizontal side and adds 12% room. Otherwise each item
        // claims only 72% of its width, so items may overlap: a 0.5 width with 0.2-wide items
        // gives floor(0.5/0.144) = 3 columns.
        float itemFootprintX = Math.Max((useLongAxisFootprint ? Math.Max(bounds.Width, bounds.Depth) : bounds.Width) * baseScale, 0.001f);
        float availableWidth = Math.Max(halfFillWidth * 2f, 0.001f);
        float footprintMultiplier = useLongAxisFootprint ? 1.12f : 0.72f;
        int columns = Math.Max(1, (int)MathF.Floor(availableWidth / (itemFootprintX * footprintMultiplier)));
        // There are never more columns than items.
        return Math.Clamp(columns, 1, Math.Max(visibleCount, 1));
    }

    private static float GetTrailingPileProgress(int actualCount, int itemsPerVisualPile)
    {
        // Zero or negative counts give progress 0, the smallest size.
        if (actualCount <= 0)
            return 0f;

        int safeItemsPerPile = Math.Max(itemsPerVisualPile, 1);
        // A full last pile counts as 1 rather than 0. For example, 10 items at 4 per pile leave 2,
        // giving 0.5, while 8 items give 1.
        int remainder = actualCount % safeItemsPerPile;
        if (remainder == 0)
            remainder = safeItemsPerPile;

        return remainder / (float)safeItemsPerPile;
    }

    private static float GetScaleJitter(uint seed, int index)
    {
        // Scale jitter lies between 0.92 and 1.08.
        return 0.92f + GetUnitJitter(seed, index, 7u) * 0.16f;
    }

    private static float GetSignedJitter(uint seed, int index, uint salt)
    {
        return GetUnitJitter(seed, index, salt) * 2f - 1f;
    }

    private static float GetUnitJitter(uint seed, int index, uint salt)
    {
        // Mixes seed, index and salt by multiplying and xoring, and unchecked lets the products
        // wrap. The low 16 bits divided by 65535 give a value from 0 to 1 inclusive.
        int value = unchecked((int)seed ^ (index * 374761393) ^ (int)(salt * 668265263u));
        // >>> is an unsigned shift, so the sign bit does not spread into the mixed bits.
        value = unchecked((value ^ (value >>> 13)) * 1274126177);
        return ((value ^ (value >>> 16)) & 0xffff) / 65535f;
    }

    private static uint StableHash(string value)
    {
        unchecked
        {
            // A fixed multiply-xor hash over the string's chars gives the same seed in every run,
            // unlike string.GetHashCode.
            uint hash = 2166136261u;
            for (int i = 0; i < value.Length; i++)
            {
                hash ^= value[i];
                hash *= 16777619u;
            }

            // A zero hash is replaced by the start value, so the seed is never zero.
            return hash == 0 ? 2166136261u : hash;
        }
    }

    private static float NormalizeAngle(float angle)
    {
        // C# % keeps the sign of the dividend: -190 stays -190 here and then becomes 170, while
        // 540 becomes 180 and is left as is.
        angle %= 360f;
        if (angle < -180f)
            angle += 360f;
        else if (angle > 180f)
            angle -= 360f;

        return angle;
    }
}

/// <summary>
/// One item's placement: offsets in the box's units, angles in degrees, and one uniform scale.
/// </summary>
internal readonly struct DisplayPilePose
{
    public readonly float OffsetX;
    public readonly float OffsetY;
    public readonly float OffsetZ;
    public readonly float YawDeg;
    public readonly float PitchDeg;
    public readonly float RollDeg;
    public readonly float Scale;

    public DisplayPilePose(float offsetX, float offsetY, float offsetZ, float yawDeg, float pitchDeg, float rollDeg, float scale)
    {
        OffsetX = offsetX;
        OffsetY = offsetY;
        OffsetZ = offsetZ;
        YawDeg = yawDeg;
        PitchDeg = pitchDeg;
        RollDeg = rollDeg;
        Scale = scale;
    }
}
