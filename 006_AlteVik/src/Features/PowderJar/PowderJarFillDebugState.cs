/*
 * Per-slot fill-box overrides for powder jars are kept here on the client, in a static dictionary
 * keyed by row count and slot index. Reads fall back to the default that PowderJarFillLayout
 * derives from the slot's layout box. Boxes are cloned on the way in and out, so callers never
 * share a stored instance. Nothing in this class saves the overrides. RefreshNearby makes jar
 * block entities around the player reload their fill bounds and redraw.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace AlteVik.Features.PowderJar;

internal static class PowderJarFillDebugState
{
    /// <summary>
    /// Keys look like "2:5". The row count is floored at 1 before keying, so row counts 0 and 1
    /// share the same entries.
    /// </summary>
    private static readonly Dictionary<string, Cuboidf> FillBoxOverrides = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// This returns a clone of the override stored for the key if there is one, otherwise a clone
    /// of the given default.
    /// </summary>
    public static Cuboidf GetFillBox(int rowCount, int slotIndex, Cuboidf defaultBox)
    {
        rowCount = NormalizeRowCount(rowCount);
        string key = ComposeKey(rowCount, slotIndex);
        if (!FillBoxOverrides.TryGetValue(key, out var box))
        {
            return CloneBox(defaultBox);
        }

        return CloneBox(box);
    }

    public static Cuboidf GetBoxForDebug(int rowCount, int slotIndex)
    {
        var defaultBox = GetDefaultBoxForDebug(rowCount, slotIndex);
        return GetFillBox(rowCount, slotIndex, defaultBox);
    }

    /// <summary>
    /// The slot index is clamped into the layout here, but GetFillBox keys by the unclamped index.
    /// So an index past the end reads the last slot's default under its own key. An empty layout
    /// gives a zero-sized box.
    /// </summary>
    public static Cuboidf GetDefaultBoxForDebug(int rowCount, int slotIndex)
    {
        rowCount = NormalizeRowCount(rowCount);
        var slots = PowderJarLayout.GetNorthSlots(rowCount);
        if (slots.Length == 0)
        {
            return new Cuboidf();
        }

        int clampedIndex = Math.Clamp(slotIndex, 0, slots.Length - 1);
        return PowderJarFillLayout.GetFillBox(rowCount, clampedIndex, slots[clampedIndex].Box);
    }

    public static int GetSlotCount(int rowCount)
    {
        return PowderJarLayout.GetNorthSlots(NormalizeRowCount(rowCount)).Length;
    }

    public static void SetBoxForDebug(int rowCount, int slotIndex, Cuboidf box)
    {
        rowCount = NormalizeRowCount(rowCount);
        // Stored boxes are normalized, so min never exceeds max on any axis.
        FillBoxOverrides[ComposeKey(rowCount, slotIndex)] = Normalize(CloneBox(box));
    }

    public static void ResetSlot(int rowCount, int slotIndex)
    {
        rowCount = NormalizeRowCount(rowCount);
        FillBoxOverrides.Remove(ComposeKey(rowCount, slotIndex));
    }

    public static void ResetAll()
    {
        FillBoxOverrides.Clear();
    }

    public static void RefreshNearby(ICoreClientAPI capi)
    {
        // Without a player entity there is no center to scan around, so nothing is refreshed.
        if (capi.World?.Player?.Entity == null)
        {
            return;
        }

        var center = capi.World.Player.Entity.Pos.AsBlockPos;
        // One BlockPos is reused through Set for every position scanned. The scan covers 49 × 25 ×
        // 49 = 60,025 block positions around the player.
        var pos = center.Copy();
        for (int dx = -24; dx <= 24; dx++)
        {
            for (int dy = -12; dy <= 12; dy++)
            {
                for (int dz = -24; dz <= 24; dz++)
                {
                    pos.Set(center.X + dx, center.Y + dy, center.Z + dz);
                    if (capi.World.BlockAccessor.GetBlockEntity(pos) is not BlockEntityPowderJar blockEntity)
                    {
                        continue;
                    }

                    blockEntity.ReloadFillBoundsForDebug();
                    capi.World.BlockAccessor.MarkBlockDirty(pos);
                }
            }
        }
    }

    public static string Export(int rowCount, int slotIndex)
    {
        rowCount = NormalizeRowCount(rowCount);
        var defaultBox = GetDefaultBoxForDebug(rowCount, slotIndex);
        // The current box is the override if present, otherwise the default.
        var currentBox = GetBoxForDebug(rowCount, slotIndex);
        var builder = new System.Text.StringBuilder();
        builder.AppendLine("Powder jar fill bounds");
        builder.AppendLine($"rowCount: {rowCount}");
        builder.AppendLine($"slotIndex: {slotIndex}");
        builder.AppendLine($"default: {FormatBox(defaultBox)}");
        builder.AppendLine($"current: {FormatBox(currentBox)}");
        builder.AppendLine("fill-only candidate:");
        // In this line, Y1 is printed as yBottom and Y2 as yTop. The slotIndex lines print the
        // zero-based index as given, without clamping.
        builder.AppendLine($"x1={currentBox.X1:0.######}f, x2={currentBox.X2:0.######}f, z1={currentBox.Z1:0.######}f, z2={currentBox.Z2:0.######}f, yBottom={currentBox.Y1:0.######}f, yTop={currentBox.Y2:0.######}f, isSmallJar={GetIsSmallJar(rowCount, slotIndex).ToString().ToLowerInvariant()}");
        // TrimEnd drops the newline left by the last AppendLine.
        return builder.ToString().TrimEnd();
    }

    private static bool GetIsSmallJar(int rowCount, int slotIndex)
    {
        var slots = PowderJarLayout.GetNorthSlots(NormalizeRowCount(rowCount));
        if (slots.Length == 0)
        {
            return false;
        }

        int clampedIndex = Math.Clamp(slotIndex, 0, slots.Length - 1);
        return slots[clampedIndex].IsSmallJar;
    }

    private static int NormalizeRowCount(int rowCount)
    {
        // Row counts are floored at 1 and not capped above.
        return Math.Max(1, rowCount);
    }

    private static string ComposeKey(int rowCount, int slotIndex)
    {
        return $"{rowCount}:{slotIndex}";
    }

    private static Cuboidf CloneBox(Cuboidf box)
    {
        return new Cuboidf(box.X1, box.Y1, box.Z1, box.X2, box.Y2, box.Z2);
    }

    private static Cuboidf Normalize(Cuboidf box)
    {
        return new Cuboidf(
            Math.Min(box.X1, box.X2),
            Math.Min(box.Y1, box.Y2),
            Math.Min(box.Z1, box.Z2),
            Math.Max(box.X1, box.X2),
            Math.Max(box.Y1, box.Y2),
            Math.Max(box.Z1, box.Z2)
        );
    }

    private static string FormatBox(Cuboidf box)
    {
        return $"x1 {box.X1:0.######}, y1 {box.Y1:0.######}, z1 {box.Z1:0.######}, x2 {box.X2:0.######}, y2 {box.Y2:0.######}, z2 {box.Z2:0.######}";
    }
}
