/*
 * Serializes per-slot base transforms, per-tool overrides and per-item overrides into a
 * little-endian binary snapshot and parses it back. The layout is an int version and an int slot
 * count, then six floats per slot, then an int tool-override count with entries of slot byte, tool
 * int and six floats. Version 2 only adds an int item-override count with entries of slot byte,
 * length-prefixed UTF-8 key and six floats. EncodeFromManager gathers data from a manager,
 * EncodeLatest picks the version, and TryDecodeAny reverses the layout. Both directions replace
 * NaN or infinite floats with zero and keep counts within the Max constants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Vintagestory.API.Common;

namespace Toolbelt;

internal static class ToolbeltTransformCodec
{
    // v1: per-slot base + per-tool overrides
    public const int SnapshotVersionV1 = 1;
    // v2: v1 + per-slot per-item overrides
    public const int SnapshotVersionV2 = 2;

    /// <summary>
    /// Encoders truncate larger slot arrays to this many and the decoder rejects larger counts; it
    /// also keeps every slot index within the single byte it is written as.
    /// </summary>
    public const int MaxSlotCount = 64;
    /// <summary>
    /// Encoders write only the first 4096 tool overrides; a decoded count above this makes the
    /// whole decode fail.
    /// </summary>
    public const int MaxOverrideCount = 4096;
    /// <summary>
    /// Limits item keys both in characters (SanitizeItemKey) and in bytes (WriteItemKey,
    /// ReadItemKey), so the length always fits its one-byte prefix.
    /// </summary>
    public const int MaxItemKeyLength = 64;
    public const int MaxItemOverrideCount = 4096;

    /// <summary>
    /// A null manager yields an empty array. Otherwise at least one base transform is taken even
    /// when SlotCount is 0, so EncodeV1 and EncodeV2 never see an empty base array and the result
    /// is never empty.
    /// </summary>
    public static byte[] EncodeFromManager(ToolbeltSlotTransformManager manager)
    {
        if (manager == null) return Array.Empty<byte>();

        int count = Math.Max(1, manager.SlotCount);
        var bases = new ToolbeltSlotTransformManager.SlotTransform[count];
        for (int i = 0; i < count; i++)
        {
            bases[i] = manager.GetSlotTransform(i);
        }

        var overrides = new List<(int slotIndex, EnumTool tool, ToolbeltSlotTransformManager.SlotTransform transform)>();
        // Every declared EnumTool value is probed on every slot, so the work is slot count times
        // tool count, and only tools the manager reports as overridden are kept.
        Array enumValues = Enum.GetValues(typeof(EnumTool));

        for (int i = 0; i < count; i++)
        {
            for (int e = 0; e < enumValues.Length; e++)
            {
                var tool = (EnumTool)enumValues.GetValue(e);
                if (!manager.HasToolOverride(i, tool)) continue;

                var t = manager.GetSlotTransformForTool(i, tool);
                overrides.Add((i, tool, t));
            }
        }

        var itemOverrides = new List<(int slotIndex, string key, ToolbeltSlotTransformManager.SlotTransform transform)>();
        // The list is handed to the manager to fill; an empty result makes EncodeLatest fall back
        // to version 1.
        manager.CollectItemOverrides(itemOverrides);

        return EncodeLatest(bases, overrides, itemOverrides);
    }

    /// <summary>
    /// Same as the overload above, but uses the caller's item overrides instead of asking the
    /// manager; a null list is treated as having none.
    /// </summary>
    public static byte[] EncodeFromManager(
        ToolbeltSlotTransformManager manager,
        List<(int slotIndex, string key, ToolbeltSlotTransformManager.SlotTransform transform)> itemOverrides)
    {
        if (manager == null) return Array.Empty<byte>();

        int count = Math.Max(1, manager.SlotCount);
        var bases = new ToolbeltSlotTransformManager.SlotTransform[count];
        for (int i = 0; i < count; i++)
        {
            bases[i] = manager.GetSlotTransform(i);
        }

        var overrides = new List<(int slotIndex, EnumTool tool, ToolbeltSlotTransformManager.SlotTransform transform)>();
        Array enumValues = Enum.GetValues(typeof(EnumTool));
        for (int i = 0; i < count; i++)
        {
            for (int e = 0; e < enumValues.Length; e++)
            {
                var tool = (EnumTool)enumValues.GetValue(e);
                if (!manager.HasToolOverride(i, tool)) continue;
                var t = manager.GetSlotTransformForTool(i, tool);
                overrides.Add((i, tool, t));
            }
        }

        return EncodeLatest(bases, overrides, itemOverrides);
    }

    /// <summary>
    /// Chooses version 2 only when there is at least one item override; a null or empty item list
    /// produces version 1.
    /// </summary>
    public static byte[] EncodeLatest(
        ToolbeltSlotTransformManager.SlotTransform[] baseTransforms,
        List<(int slotIndex, EnumTool tool, ToolbeltSlotTransformManager.SlotTransform transform)> toolOverrides,
        List<(int slotIndex, string key, ToolbeltSlotTransformManager.SlotTransform transform)> itemOverrides)
    {
        int itemCount = itemOverrides?.Count ?? 0;
        if (itemCount > 0)
        {
            return EncodeV2(baseTransforms, toolOverrides, itemOverrides);
        }

        // Keep emitting v1 when there are no item overrides to remain compatible with v1-only builds.
        return EncodeV1(baseTransforms, toolOverrides);
    }

    /// <summary>
    /// Null or empty bases give an empty array, which TryDecodeAny rejects as too short.
    /// </summary>
    public static byte[] EncodeV1(
        ToolbeltSlotTransformManager.SlotTransform[] baseTransforms,
        List<(int slotIndex, EnumTool tool, ToolbeltSlotTransformManager.SlotTransform transform)> overrides)
    {
        if (baseTransforms == null || baseTransforms.Length == 0) return Array.Empty<byte>();

        int slotCount = baseTransforms.Length;
        if (slotCount > MaxSlotCount) slotCount = MaxSlotCount;

        int overrideCount = overrides?.Count ?? 0;
        if (overrideCount < 0) overrideCount = 0;
        if (overrideCount > MaxOverrideCount) overrideCount = MaxOverrideCount;

        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);

        bw.Write(SnapshotVersionV1);
        bw.Write(slotCount);

        for (int i = 0; i < slotCount; i++)
        {
            var t = baseTransforms[i];
            WriteSanitizedTransform(bw, t);
        }

        bw.Write(overrideCount);
        // Only the first overrideCount entries are written, so anything past 4096 is dropped
        // silently.
        for (int i = 0; i < overrideCount; i++)
        {
            var entry = overrides[i];
            int slotIndex = entry.slotIndex;
            // Out-of-range indexes are moved onto the nearest slot rather than dropped: with 8
            // slots, 10 becomes 7 and -3 becomes 0.
            if (slotIndex < 0) slotIndex = 0;
            if (slotIndex >= slotCount) slotIndex = slotCount - 1;

            bw.Write((byte)slotIndex);
            // The tool is stored as its int value and the decoder casts it straight back to
            // EnumTool.
            bw.Write((int)entry.tool);
            WriteSanitizedTransform(bw, entry.transform);
        }

        return ms.ToArray();
    }

    /// <summary>
    /// Writes the same header, bases and tool section as EncodeV1, then appends the item-override
    /// section that only version 2 readers expect.
    /// </summary>
    public static byte[] EncodeV2(
        ToolbeltSlotTransformManager.SlotTransform[] baseTransforms,
        List<(int slotIndex, EnumTool tool, ToolbeltSlotTransformManager.SlotTransform transform)> toolOverrides,
        List<(int slotIndex, string key, ToolbeltSlotTransformManager.SlotTransform transform)> itemOverrides)
    {
        if (baseTransforms == null || baseTransforms.Length == 0) return Array.Empty<byte>();

        int slotCount = baseTransforms.Length;
        if (slotCount > MaxSlotCount) slotCount = MaxSlotCount;

        int toolOverrideCount = toolOverrides?.Count ?? 0;
        if (toolOverrideCount < 0) toolOverrideCount = 0;
        if (toolOverrideCount > MaxOverrideCount) toolOverrideCount = MaxOverrideCount;

        int itemOverrideCount = itemOverrides?.Count ?? 0;
        if (itemOverrideCount < 0) itemOverrideCount = 0;
        if (itemOverrideCount > MaxItemOverrideCount) itemOverrideCount = MaxItemOverrideCount;

        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);

        bw.Write(SnapshotVersionV2);
        bw.Write(slotCount);

        for (int i = 0; i < slotCount; i++)
        {
            var t = baseTransforms[i];
            WriteSanitizedTransform(bw, t);
        }

        bw.Write(toolOverrideCount);
        for (int i = 0; i < toolOverrideCount; i++)
        {
            var entry = toolOverrides[i];
            int slotIndex = entry.slotIndex;
            if (slotIndex < 0) slotIndex = 0;
            if (slotIndex >= slotCount) slotIndex = slotCount - 1;

            bw.Write((byte)slotIndex);
            bw.Write((int)entry.tool);
            WriteSanitizedTransform(bw, entry.transform);
        }

        bw.Write(itemOverrideCount);
        for (int i = 0; i < itemOverrideCount; i++)
        {
            var entry = itemOverrides[i];
            int slotIndex = entry.slotIndex;
            if (slotIndex < 0) slotIndex = 0;
            if (slotIndex >= slotCount) slotIndex = slotCount - 1;

            // Keys are trimmed, cut to 64 characters and lowercased here, and an entry whose key
            // ends up empty is still written so the entry count stays correct.
            string key = SanitizeItemKey(entry.key) ?? "";
            if (key.Length == 0)
            {
                // If sanitization killed it, still keep a fixed format by writing an empty string.
                key = "";
            }

            bw.Write((byte)slotIndex);
            // WriteItemKey sanitizes again, which leaves an already sanitized key unchanged.
            WriteItemKey(bw, key);
            WriteSanitizedTransform(bw, entry.transform);
        }

        return ms.ToArray();
    }

    /// <summary>
    /// Accepts both version 1 and version 2 data despite its name; any item overrides present are
    /// discarded.
    /// </summary>
    public static bool TryDecodeV1(
        byte[] data,
        out int slotCount,
        out ToolbeltSlotTransformManager.SlotTransform[] baseTransforms,
        out Dictionary<EnumTool, ToolbeltSlotTransformManager.SlotTransform>[] toolOverrides)
    {
        return TryDecodeAny(data, out slotCount, out baseTransforms, out toolOverrides, out _);
    }

    /// <summary>
    /// All outputs are set to empty arrays first, so on failure callers get empty arrays, never
    /// null.
    /// </summary>
    public static bool TryDecodeAny(
        byte[] data,
        out int slotCount,
        out ToolbeltSlotTransformManager.SlotTransform[] baseTransforms,
        out Dictionary<EnumTool, ToolbeltSlotTransformManager.SlotTransform>[] toolOverrides,
        out Dictionary<string, ToolbeltSlotTransformManager.SlotTransform>[] itemOverrides)
    {
        slotCount = 0;
        baseTransforms = Array.Empty<ToolbeltSlotTransformManager.SlotTransform>();
        toolOverrides = Array.Empty<Dictionary<EnumTool, ToolbeltSlotTransformManager.SlotTransform>>();
        itemOverrides = Array.Empty<Dictionary<string, ToolbeltSlotTransformManager.SlotTransform>>();

        // Anything shorter than three int32 values is rejected up front; other truncated input
        // throws while reading and is caught below.
        if (data == null || data.Length < 12) return false;

        try
        {
            using var ms = new MemoryStream(data);
            using var br = new BinaryReader(ms);

            int version = br.ReadInt32();
            if (version != SnapshotVersionV1 && version != SnapshotVersionV2) return false;

            int sc = br.ReadInt32();
            if (sc <= 0 || sc > MaxSlotCount) return false;

            var bases = new ToolbeltSlotTransformManager.SlotTransform[sc];
            for (int i = 0; i < sc; i++)
            {
                bases[i] = ReadSanitizedTransform(br);
            }

            int overrideCount = br.ReadInt32();
            if (overrideCount < 0 || overrideCount > MaxOverrideCount) return false;

            // Indexed by slot; a slot with no overrides keeps a null dictionary, so callers must
            // check for null.
            var ovr = new Dictionary<EnumTool, ToolbeltSlotTransformManager.SlotTransform>[sc];
            for (int n = 0; n < overrideCount; n++)
            {
                // The whole entry is read before the slot check so that skipping an entry leaves
                // the stream aligned on the next one.
                int slotIndex = br.ReadByte();
                int toolInt = br.ReadInt32();
                var t = ReadSanitizedTransform(br);

                // ReadByte returns 0 to 255, so only the upper bound needs checking: with sc = 8,
                // slot byte 200 is skipped.
                if (slotIndex >= sc) continue;

                var tool = (EnumTool)toolInt;

                var dict = ovr[slotIndex];
                if (dict == null) ovr[slotIndex] = dict = new Dictionary<EnumTool, ToolbeltSlotTransformManager.SlotTransform>();
                // If the same tool appears twice for one slot, the later entry wins.
                dict[tool] = t;
            }

            var iovr = new Dictionary<string, ToolbeltSlotTransformManager.SlotTransform>[sc];
            if (version == SnapshotVersionV2)
            {
                int itemOverrideCount = br.ReadInt32();
                if (itemOverrideCount < 0 || itemOverrideCount > MaxItemOverrideCount) return false;

                for (int n = 0; n < itemOverrideCount; n++)
                {
                    int slotIndex = br.ReadByte();
                    string key = ReadItemKey(br);
                    var t = ReadSanitizedTransform(br);

                    if (slotIndex >= sc) continue;

                    key = SanitizeItemKey(key);
                    if (key.Length == 0) continue;

                    var dict = iovr[slotIndex];
                    // The comparison ignores case, although stored keys are already lowercased by
                    // SanitizeItemKey.
                    if (dict == null) iovr[slotIndex] = dict = new Dictionary<string, ToolbeltSlotTransformManager.SlotTransform>(StringComparer.OrdinalIgnoreCase);
                    dict[key] = t;
                }
            }

            // Outputs are assigned only after the whole buffer parses, so a failed decode never
            // exposes partial data.
            slotCount = sc;
            baseTransforms = bases;
            toolOverrides = ovr;
            itemOverrides = iovr;
            return true;
        }
        catch
        {
            // Any read error, such as reaching the end of a truncated buffer, returns false with
            // the empty outputs set above.
            return false;
        }
    }

    /// <summary>
    /// The field order here must match ReadSanitizedTransform exactly, because the format has no
    /// field tags.
    /// </summary>
    private static void WriteSanitizedTransform(BinaryWriter bw, ToolbeltSlotTransformManager.SlotTransform t)
    {
        bw.Write(Sanitize(t.PosX));
        bw.Write(Sanitize(t.PosY));
        bw.Write(Sanitize(t.PosZ));
        bw.Write(Sanitize(t.RotXDeg));
        bw.Write(Sanitize(t.RotYDeg));
        bw.Write(Sanitize(t.RotZDeg));
    }

    private static ToolbeltSlotTransformManager.SlotTransform ReadSanitizedTransform(BinaryReader br)
    {
        var t = new ToolbeltSlotTransformManager.SlotTransform
        {
            PosX = Sanitize(br.ReadSingle()),
            PosY = Sanitize(br.ReadSingle()),
            PosZ = Sanitize(br.ReadSingle()),
            RotXDeg = Sanitize(br.ReadSingle()),
            RotYDeg = Sanitize(br.ReadSingle()),
            RotZDeg = Sanitize(br.ReadSingle()),
        };
        return t;
    }

    /// <summary>
    /// Turns NaN and positive or negative infinity into 0, so a corrupt value becomes a zero offset
    /// or angle instead of spreading into rendering.
    /// </summary>
    private static float Sanitize(float v)
    {
        if (float.IsNaN(v) || float.IsInfinity(v)) return 0f;
        return v;
    }

    /// <summary>
    /// Null or whitespace-only input gives an empty string; otherwise the key is trimmed, cut to 64
    /// characters and lowercased, so "  Axe-Copper  " becomes "axe-copper".
    /// </summary>
    private static string SanitizeItemKey(string key)
    {
        if (key == null) return "";

        key = key.Trim();
        if (key.Length == 0) return "";

        if (key.Length > MaxItemKeyLength) key = key.Substring(0, MaxItemKeyLength);

        // Keep this simple: codes are lowercase; normalize to lowercase.
        key = key.ToLowerInvariant();
        return key;
    }

    private static void WriteItemKey(BinaryWriter bw, string key)
    {
        key = SanitizeItemKey(key);
        if (key.Length == 0)
        {
            bw.Write((byte)0);
            return;
        }

        // A 64-character key can need more than 64 UTF-8 bytes, so the byte count is capped
        // separately; only the first 64 bytes are written.
        byte[] bytes = Encoding.UTF8.GetBytes(key);
        int len = bytes.Length;
        if (len < 0) len = 0;
        if (len > MaxItemKeyLength) len = MaxItemKeyLength;

        bw.Write((byte)len);
        if (len > 0)
        {
            bw.Write(bytes, 0, len);
        }
    }

    private static string ReadItemKey(BinaryReader br)
    {
        int len = br.ReadByte();
        if (len <= 0) return "";
        // Caps the length the same way the writer does, so at most 64 bytes are read for a key.
        if (len > MaxItemKeyLength) len = MaxItemKeyLength;

        // ReadBytes returns fewer bytes instead of throwing when the stream ends early.
        byte[] bytes = br.ReadBytes(len);
        if (bytes == null || bytes.Length == 0) return "";

        try
        {
            return Encoding.UTF8.GetString(bytes);
        }
        catch
        {
            return "";
        }
    }
}
