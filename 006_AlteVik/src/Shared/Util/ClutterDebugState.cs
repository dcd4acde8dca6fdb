/*
 * Holds client-side debug tuning for how display blocks lay out their item piles, kept in static
 * dictionaries keyed by profile key plus either a held item code or a shape class. Getters create
 * an entry the first time a key is read, seeded from the profile's preset and default delegates,
 * so reading a value can also store it. Per-item settings hold four parallel per-pile arrays that
 * EnsureCapacity grows together whenever an index or count goes past their length. Export,
 * ExportClass, CreatePreset and ApplyPreset turn settings into text or presets and back.
 * RefreshNearby then marks nearby display blocks dirty so the edited values are redrawn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteVik.Features.BakeryDisplayLadder;
using AlteVik.Features.LittleThings;
using AlteVik.Features.MushroomBaskets;
using AlteVik.Features.ProduceBin;
using AlteVik.Features.ProduceStalls;
using AlteVik.Features.VeggieBasketRack;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

/// <summary>
/// All state lives in static fields, so every caller in the process shares and sees the same
/// settings.
/// </summary>
internal static class ClutterDebugState
{
    /// <summary>
    /// Tuning for one profile and item code; PileOffsets, PileScales, PileRotX and PileRotZ are
    /// parallel arrays indexed by pile, and they are always created or resized together so they
    /// keep the same length.
    /// </summary>
    private sealed class ItemDebugSettings
    {
        /// <summary>
        /// X, Y and Z are the pile position; W holds the pile's Y rotation, as Export and
        /// CreatePreset label it rotY.
        /// </summary>
        public Vec4f[] PileOffsets = Array.Empty<Vec4f>();
        public float[] PileScales = Array.Empty<float>();
        public float[] PileRotX = Array.Empty<float>();
        public float[] PileRotZ = Array.Empty<float>();
        public float ExtraScaleMultiplier = 1f;
        public float ExtraSeparationMultiplier = 1f;
        public float SurfacePitchDeg;
        public float WholePileYOffset;
        public float WholePileXOffset;
        public float WholePileZOffset;
        public float WholePileRotationX;
        public float WholePileRotationY;
        public float WholePileRotationZ;
        /// <summary>
        /// Zero or less means no override; positive values have already been passed through
        /// ClampVisiblePileCount.
        /// </summary>
        public int VisiblePileCountOverride;
        /// <summary>
        /// Kept so EnsureCapacity can ask the profile's preset delegates about this item when it
        /// seeds new piles.
        /// </summary>
        public string? Code;
        /// <summary>
        /// Set by Reset, EnsureEditableOverride and ApplyPreset; once set, EnsureCapacity seeds new
        /// piles from presets even when the profile has custom profiles disabled.
        /// </summary>
        public bool EditableOverride;
        /// <summary>
        /// Set to true by every per-pile setter; ApplyPreset instead works it out from the pile
        /// values themselves.
        /// </summary>
        public bool HasManualPileEdits;
    }

    /// <summary>
    /// Tuning shared by every item of one shape class within a profile; the multipliers start at 1
    /// and all other values at 0 unless ApplyDefaultClassSettings changes them.
    /// </summary>
    private sealed class ClassDebugSettings
    {
        public float SurfacePitchDeg;
        public float WholePileYOffset;
        public float WholePileXOffset;
        public float WholePileZOffset;
        public float WholePileRotationX;
        public float WholePileRotationY;
        public float WholePileRotationZ;
        public float ExtraScaleMultiplier = 1f;
        public float ExtraSeparationMultiplier = 1f;
    }

    /// <summary>
    /// Keyed "profileKey|itemCode" by ComposeKey; keys compare case-insensitively, so codes
    /// differing only in case share an entry.
    /// </summary>
    private static readonly Dictionary<string, ItemDebugSettings> PerItem = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed "profileKey|class|ShapeClass" by ComposeClassKey; because these keys also begin with
    /// "profileKey|", ClearProfile removes them along with the item entries.
    /// </summary>
    private static readonly Dictionary<string, ClassDebugSettings> PerClass = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Shape class chosen by hand for an item, set and cleared through SetItemShapeClassOverride.
    /// </summary>
    private static readonly Dictionary<string, DisplayItemShapeClass> PerItemClass = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Shape class most recently recorded for an item by RecordResolvedClass, or copied in by
    /// SetItemShapeClassOverride.
    /// </summary>
    private static readonly Dictionary<string, DisplayItemShapeClass> LastResolvedClass = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Returns null when any link from world to player, hotbar slot, stack or code is missing, for
    /// example when the active slot is empty; the result is lowercased.
    /// </summary>
    public static string? TryGetHeldItemCode(ICoreClientAPI capi)
    {
        return capi.World?.Player?.InventoryManager?.ActiveHotbarSlot?.Itemstack?.Collectible?.Code?.ToString()?.ToLowerInvariant();
    }

    /// <summary>
    /// Null, empty and whitespace-only codes count as no target, and most public methods do nothing
    /// or return defaults for them.
    /// </summary>
    public static bool HasTarget(string? code)
    {
        return !string.IsNullOrWhiteSpace(code);
    }

    /// <summary>
    /// Replaces the item's settings with a fresh preset-seeded, editable entry and drops its shape
    /// class override and last resolved class, unlike EnsureEditableOverride, which keeps an
    /// existing editable entry.
    /// </summary>
    public static void Reset(ClutterDebugProfile profile, string? code)
    {
        if (!HasTarget(code))
        {
            return;
        }

        var key = ComposeKey(profile, code!);
        PerItem[key] = Create(profile, code!, forcePreset: true, editableOverride: true);
        PerItemClass.Remove(key);
        LastResolvedClass.Remove(key);
    }

    /// <summary>
    /// Only rebuilds when the item has no entry yet or its entry is not editable, so edits already
    /// made on an editable entry are kept.
    /// </summary>
    public static void EnsureEditableOverride(ClutterDebugProfile profile, string? code)
    {
        if (!HasTarget(code))
        {
            return;
        }

        var key = ComposeKey(profile, code!);
        if (!PerItem.TryGetValue(key, out var settings) || !settings.EditableOverride)
        {
            PerItem[key] = Create(profile, code!, forcePreset: true, editableOverride: true);
        }
    }

    public static bool IsEditableOverride(ClutterDebugProfile profile, string? code)
    {
        return HasTarget(code) && PerItem.TryGetValue(ComposeKey(profile, code!), out var settings) && settings.EditableOverride;
    }

    /// <summary>
    /// No entry yet reads as false here, because TryGetValue is used instead of GetSettings and
    /// nothing is created.
    /// </summary>
    public static bool HasManualPileEdits(ClutterDebugProfile profile, string? code)
    {
        return HasTarget(code) && PerItem.TryGetValue(ComposeKey(profile, code!), out var settings) && settings.HasManualPileEdits;
    }

    /// <summary>
    /// The prefix includes the separator, so clearing "producestall" leaves keys of a profile such
    /// as "producestallx" alone.
    /// </summary>
    public static void ClearProfile(ClutterDebugProfile profile)
    {
        // Keys are collected before removing them because a Dictionary cannot be changed while its
        // Keys are being enumerated; the same list is cleared and reused for each dictionary.
        var prefix = profile.Key + "|";
        var clutterKeys = new List<string>();
        foreach (var key in PerItem.Keys)
        {
            if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                clutterKeys.Add(key);
            }
        }
        foreach (var key in clutterKeys)
        {
            PerItem.Remove(key);
        }
        clutterKeys.Clear();

        foreach (var key in PerClass.Keys)
        {
            if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                clutterKeys.Add(key);
            }
        }
        foreach (var key in clutterKeys)
        {
            PerClass.Remove(key);
        }
        clutterKeys.Clear();

        foreach (var key in PerItemClass.Keys)
        {
            if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                clutterKeys.Add(key);
            }
        }
        foreach (var key in clutterKeys)
        {
            PerItemClass.Remove(key);
        }
        clutterKeys.Clear();

        foreach (var key in LastResolvedClass.Keys)
        {
            if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                clutterKeys.Add(key);
            }
        }
        foreach (var key in clutterKeys)
        {
            LastResolvedClass.Remove(key);
        }
    }

    /// <summary>
    /// Overwrites any earlier value for the item; calls with no target are ignored.
    /// </summary>
    public static void RecordResolvedClass(ClutterDebugProfile profile, string? code, DisplayItemShapeClass shapeClass)
    {
        if (!HasTarget(code))
        {
            return;
        }

        LastResolvedClass[ComposeKey(profile, code!)] = shapeClass;
    }

    /// <summary>
    /// When nothing is recorded, shapeClass is set to Standard and false is returned, so callers
    /// must check the result rather than the out value.
    /// </summary>
    public static bool TryGetLastResolvedClass(ClutterDebugProfile profile, string? code, out DisplayItemShapeClass shapeClass)
    {
        if (HasTarget(code) && LastResolvedClass.TryGetValue(ComposeKey(profile, code!), out shapeClass))
        {
            return true;
        }

        shapeClass = DisplayItemShapeClass.Standard;
        return false;
    }

    public static bool TryGetItemShapeClassOverride(ClutterDebugProfile profile, string? code, out DisplayItemShapeClass shapeClass)
    {
        if (HasTarget(code) && PerItemClass.TryGetValue(ComposeKey(profile, code!), out shapeClass))
        {
            return true;
        }

        shapeClass = DisplayItemShapeClass.Standard;
        return false;
    }

    /// <summary>
    /// A value sets both the override and the last resolved class, so TryGetLastResolvedClass
    /// reflects the choice at once; null removes both entries.
    /// </summary>
    public static void SetItemShapeClassOverride(ClutterDebugProfile profile, string? code, DisplayItemShapeClass? shapeClass)
    {
        if (!HasTarget(code))
        {
            return;
        }

        var key = ComposeKey(profile, code!);
        if (shapeClass.HasValue)
        {
            PerItemClass[key] = shapeClass.Value;
            LastResolvedClass[key] = shapeClass.Value;
        }
        else
        {
            PerItemClass.Remove(key);
            LastResolvedClass.Remove(key);
        }
    }

    /// <summary>
    /// Overwrites the class entry with fresh defaults, including the fixed values
    /// ApplyDefaultClassSettings gives the "producestall" profile.
    /// </summary>
    public static void ResetClass(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        PerClass[ComposeClassKey(profile, shapeClass)] = CreateClassSettings(profile, shapeClass);
    }

    public static float GetClassExtraScaleMultiplier(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        return GetClassSettings(profile, shapeClass).ExtraScaleMultiplier;
    }

    public static void SetClassExtraScaleMultiplier(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass, float value)
    {
        // Class multipliers are kept between 0.01 and 20, so a typed 0 becomes 0.01 and 50 becomes
        // 20.
        GetClassSettings(profile, shapeClass).ExtraScaleMultiplier = Math.Clamp(value, 0.01f, 20f);
    }

    public static float GetClassExtraSeparationMultiplier(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        return GetClassSettings(profile, shapeClass).ExtraSeparationMultiplier;
    }

    public static void SetClassExtraSeparationMultiplier(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass, float value)
    {
        GetClassSettings(profile, shapeClass).ExtraSeparationMultiplier = Math.Clamp(value, 0.01f, 20f);
    }

    public static float GetClassSurfacePitchDeg(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        return GetClassSettings(profile, shapeClass).SurfacePitchDeg;
    }

    public static void SetClassSurfacePitchDeg(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass, float value)
    {
        // Class-level ranges: pitch ±45 degrees, whole-pile offsets ±1 and whole-pile rotations
        // ±180 degrees.
        GetClassSettings(profile, shapeClass).SurfacePitchDeg = Math.Clamp(value, -45f, 45f);
    }

    public static float GetClassWholePileYOffset(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        return GetClassSettings(profile, shapeClass).WholePileYOffset;
    }

    public static void SetClassWholePileYOffset(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass, float value)
    {
        GetClassSettings(profile, shapeClass).WholePileYOffset = Math.Clamp(value, -1f, 1f);
    }

    public static float GetClassWholePileXOffset(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        return GetClassSettings(profile, shapeClass).WholePileXOffset;
    }

    public static void SetClassWholePileXOffset(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass, float value)
    {
        GetClassSettings(profile, shapeClass).WholePileXOffset = Math.Clamp(value, -1f, 1f);
    }

    public static float GetClassWholePileZOffset(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        return GetClassSettings(profile, shapeClass).WholePileZOffset;
    }

    public static void SetClassWholePileZOffset(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass, float value)
    {
        GetClassSettings(profile, shapeClass).WholePileZOffset = Math.Clamp(value, -1f, 1f);
    }

    public static float GetClassWholePileRotationX(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        return GetClassSettings(profile, shapeClass).WholePileRotationX;
    }

    public static void SetClassWholePileRotationX(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass, float value)
    {
        GetClassSettings(profile, shapeClass).WholePileRotationX = Math.Clamp(value, -180f, 180f);
    }

    public static float GetClassWholePileRotationY(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        return GetClassSettings(profile, shapeClass).WholePileRotationY;
    }

    public static void SetClassWholePileRotationY(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass, float value)
    {
        GetClassSettings(profile, shapeClass).WholePileRotationY = Math.Clamp(value, -180f, 180f);
    }

    public static float GetClassWholePileRotationZ(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        return GetClassSettings(profile, shapeClass).WholePileRotationZ;
    }

    public static void SetClassWholePileRotationZ(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass, float value)
    {
        GetClassSettings(profile, shapeClass).WholePileRotationZ = Math.Clamp(value, -180f, 180f);
    }

    /// <summary>
    /// Reading the class settings creates the class entry with defaults if it did not exist yet.
    /// </summary>
    public static string ExportClass(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        var settings = GetClassSettings(profile, shapeClass);
        var builder = new StringBuilder();
        builder.AppendLine($"profile: {profile.Key}");
        builder.AppendLine($"class: {shapeClass}");
        builder.AppendLine($"extraScaleMultiplier: {settings.ExtraScaleMultiplier:0.###}");
        builder.AppendLine($"extraSeparationMultiplier: {settings.ExtraSeparationMultiplier:0.###}");
        builder.AppendLine($"surfacePitchDeg: {settings.SurfacePitchDeg:0.###}");
        builder.AppendLine($"wholePileYOffset: {settings.WholePileYOffset:0.###}");
        builder.AppendLine($"wholePileXOffset: {settings.WholePileXOffset:0.###}");
        builder.AppendLine($"wholePileZOffset: {settings.WholePileZOffset:0.###}");
        builder.AppendLine($"wholePileRotX: {settings.WholePileRotationX:0.###}");
        builder.AppendLine($"wholePileRotY: {settings.WholePileRotationY:0.###}");
        builder.AppendLine($"wholePileRotZ: {settings.WholePileRotationZ:0.###}");
        // TrimEnd drops the newline left by the last AppendLine.
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// The per-item getters and setters go through GetSettings, so they act on a stored entry only
    /// when code has a target; with no target, reads return fresh defaults and writes land on an
    /// unstored copy and are lost.
    /// </summary>
    public static float GetExtraScaleMultiplier(ClutterDebugProfile profile, string? code)
    {
        return GetSettings(profile, code).ExtraScaleMultiplier;
    }

    public static void SetExtraScaleMultiplier(ClutterDebugProfile profile, string? code, float value)
    {
        GetSettings(profile, code).ExtraScaleMultiplier = value;
    }

    public static float GetExtraSeparationMultiplier(ClutterDebugProfile profile, string? code)
    {
        return GetSettings(profile, code).ExtraSeparationMultiplier;
    }

    public static void SetExtraSeparationMultiplier(ClutterDebugProfile profile, string? code, float value)
    {
        GetSettings(profile, code).ExtraSeparationMultiplier = value;
    }

    public static float GetSurfacePitchDeg(ClutterDebugProfile profile, string? code)
    {
        return GetSettings(profile, code).SurfacePitchDeg;
    }

    public static void SetSurfacePitchDeg(ClutterDebugProfile profile, string? code, float value)
    {
        GetSettings(profile, code).SurfacePitchDeg = Math.Clamp(value, -45f, 45f);
    }

    public static float GetWholePileYOffset(ClutterDebugProfile profile, string? code)
    {
        return GetSettings(profile, code).WholePileYOffset;
    }

    public static void SetWholePileYOffset(ClutterDebugProfile profile, string? code, float value)
    {
        // The per-item Y offset is kept within ±0.5, a narrower range than the ±1 used for the
        // class value and the X and Z offsets.
        GetSettings(profile, code).WholePileYOffset = Math.Clamp(value, -0.5f, 0.5f);
    }

    public static float GetWholePileXOffset(ClutterDebugProfile profile, string? code)
    {
        return GetSettings(profile, code).WholePileXOffset;
    }

    public static void SetWholePileXOffset(ClutterDebugProfile profile, string? code, float value)
    {
        GetSettings(profile, code).WholePileXOffset = Math.Clamp(value, -1f, 1f);
    }

    public static float GetWholePileZOffset(ClutterDebugProfile profile, string? code)
    {
        return GetSettings(profile, code).WholePileZOffset;
    }

    public static void SetWholePileZOffset(ClutterDebugProfile profile, string? code, float value)
    {
        GetSettings(profile, code).WholePileZOffset = Math.Clamp(value, -1f, 1f);
    }

    public static float GetWholePileRotationX(ClutterDebugProfile profile, string? code)
    {
        return GetSettings(profile, code).WholePileRotationX;
    }

    public static void SetWholePileRotationX(ClutterDebugProfile profile, string? code, float value)
    {
        GetSettings(profile, code).WholePileRotationX = Math.Clamp(value, -180f, 180f);
    }

    public static float GetWholePileRotationY(ClutterDebugProfile profile, string? code)
    {
        return GetSettings(profile, code).WholePileRotationY;
    }

    public static void SetWholePileRotationY(ClutterDebugProfile profile, string? code, float value)
    {
        GetSettings(profile, code).WholePileRotationY = Math.Clamp(value, -180f, 180f);
    }

    public static float GetWholePileRotationZ(ClutterDebugProfile profile, string? code)
    {
        return GetSettings(profile, code).WholePileRotationZ;
    }

    public static void SetWholePileRotationZ(ClutterDebugProfile profile, string? code, float value)
    {
        GetSettings(profile, code).WholePileRotationZ = Math.Clamp(value, -180f, 180f);
    }

    public static int GetVisiblePileCountOverride(ClutterDebugProfile profile, string? code)
    {
        return GetSettings(profile, code).VisiblePileCountOverride;
    }

    /// <summary>
    /// Zero or negative input stores 0, meaning no override; a positive count is capped as
    /// ClampVisiblePileCount allows and the pile arrays are grown to at least that length.
    /// </summary>
    public static void SetVisiblePileCountOverride(ClutterDebugProfile profile, string? code, int value)
    {
        var settings = GetSettings(profile, code);
        settings.VisiblePileCountOverride = ClampVisiblePileCount(profile, value);
        if (settings.VisiblePileCountOverride > 0)
        {
            EnsureCapacity(settings, profile, settings.VisiblePileCountOverride);
        }
    }

    /// <summary>
    /// The index must be zero or more; the arrays are grown to index + 1 first, so reading pile 6
    /// of a four-pile item seeds piles 4 to 6 from the profile before returning pile 6.
    /// </summary>
    public static Vec4f GetPileOffset(ClutterDebugProfile profile, string? code, int index)
    {
        var settings = GetSettings(profile, code);
        EnsureCapacity(settings, profile, index + 1);
        return settings.PileOffsets[index];
    }

    /// <summary>
    /// Growing first lets a write go to a pile beyond the current array; the flag marks the item as
    /// hand-edited.
    /// </summary>
    public static void SetPileOffset(ClutterDebugProfile profile, string? code, int index, Vec4f offset)
    {
        var settings = GetSettings(profile, code);
        EnsureCapacity(settings, profile, index + 1);
        settings.PileOffsets[index] = offset;
        settings.HasManualPileEdits = true;
    }

    public static float GetPileScale(ClutterDebugProfile profile, string? code, int index)
    {
        var settings = GetSettings(profile, code);
        EnsureCapacity(settings, profile, index + 1);
        return settings.PileScales[index];
    }

    public static void SetPileScale(ClutterDebugProfile profile, string? code, int index, float scale)
    {
        var settings = GetSettings(profile, code);
        EnsureCapacity(settings, profile, index + 1);
        settings.PileScales[index] = scale;
        settings.HasManualPileEdits = true;
    }

    public static float GetPileRotationX(ClutterDebugProfile profile, string? code, int index)
    {
        var settings = GetSettings(profile, code);
        EnsureCapacity(settings, profile, index + 1);
        return settings.PileRotX[index];
    }

    public static void SetPileRotationX(ClutterDebugProfile profile, string? code, int index, float rotationDeg)
    {
        var settings = GetSettings(profile, code);
        EnsureCapacity(settings, profile, index + 1);
        settings.PileRotX[index] = rotationDeg;
        settings.HasManualPileEdits = true;
    }

    public static float GetPileRotationZ(ClutterDebugProfile profile, string? code, int index)
    {
        var settings = GetSettings(profile, code);
        EnsureCapacity(settings, profile, index + 1);
        return settings.PileRotZ[index];
    }

    public static void SetPileRotationZ(ClutterDebugProfile profile, string? code, int index, float rotationDeg)
    {
        var settings = GetSettings(profile, code);
        EnsureCapacity(settings, profile, index + 1);
        settings.PileRotZ[index] = rotationDeg;
        settings.HasManualPileEdits = true;
    }

    /// <summary>
    /// With a target, GetSettings creates and stores the entry if needed, so exporting an item
    /// never seen before records its default settings.
    /// </summary>
    public static string Export(ClutterDebugProfile profile, string? code)
    {
        if (!HasTarget(code))
        {
            return "No held item selected.";
        }

        var settings = GetSettings(profile, code);
        var builder = new StringBuilder();
        builder.AppendLine($"profile: {profile.Key}");
        builder.AppendLine($"item: {code}");
        if (TryGetItemShapeClassOverride(profile, code, out var classOverride))
        {
            builder.AppendLine($"autoClassOverride: {classOverride}");
        }
        // Lines for optional profile features appear only when the profile supplies the matching
        // delegate.
        if (profile.GetCustomProfilesDisabled != null)
        {
            builder.AppendLine($"customProfilesDisabled: {profile.GetCustomProfilesDisabled()}");
        }
        builder.AppendLine($"extraScaleMultiplier: {settings.ExtraScaleMultiplier:0.###}");
        builder.AppendLine($"extraSeparationMultiplier: {settings.ExtraSeparationMultiplier:0.###}");
        // Pitch and Y offset are printed only when the profile supplies either a global or a
        // preset delegate for them.
        if (profile.GetSurfacePitchDeg != null || profile.GetPresetSurfacePitchDeg != null)
        {
            builder.AppendLine($"surfacePitchDeg: {GetSurfacePitchDeg(profile, code):0.###}");
        }
        if (profile.GetWholePileYOffset != null || profile.GetPresetWholePileYOffset != null)
        {
            builder.AppendLine($"wholePileYOffset: {GetWholePileYOffset(profile, code):0.###}");
        }
        builder.AppendLine($"wholePileXOffset: {settings.WholePileXOffset:0.###}");
        builder.AppendLine($"wholePileZOffset: {settings.WholePileZOffset:0.###}");
        builder.AppendLine($"wholePileRotX: {settings.WholePileRotationX:0.###}");
        builder.AppendLine($"wholePileRotY: {settings.WholePileRotationY:0.###}");
        builder.AppendLine($"wholePileRotZ: {settings.WholePileRotationZ:0.###}");
        builder.AppendLine($"visiblePileCountOverride: {settings.VisiblePileCountOverride}");
        builder.AppendLine("pileOffsets:");
        // An override above zero decides how many piles are listed; otherwise the current array
        // length does, and either is capped by ClampPileCount.
        var pileCount = settings.VisiblePileCountOverride > 0
            ? ClampPileCount(profile, settings.VisiblePileCountOverride)
            : ClampPileCount(profile, settings.PileOffsets.Length);
        // Needed because the override may exceed the array length; for example an override of 6 on
        // a four-pile item seeds piles 4 and 5 so the loop can index them.
        EnsureCapacity(settings, profile, pileCount);
        for (var i = 0; i < pileCount; i++)
        {
            var offset = settings.PileOffsets[i];
            builder.AppendLine($"  {i}: x={offset.X:0.###}, y={offset.Y:0.###}, z={offset.Z:0.###}, rotY={offset.W:0.###}, rotX={settings.PileRotX[i]:0.###}, rotZ={settings.PileRotZ[i]:0.###}, scale={settings.PileScales[i]:0.###}");
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// No target check is done here: with no target GetSettings returns unstored defaults, so the
    /// preset captures those.
    /// </summary>
    public static ClutterDebugPreset CreatePreset(string name, ClutterDebugProfile profile, string? code)
    {
        var settings = GetSettings(profile, code);
        // Without an override the count is the larger of the array length and the profile's
        // default offset count, so a preset lists at least every default pile.
        var pileCount = settings.VisiblePileCountOverride > 0
            ? ClampPileCount(profile, settings.VisiblePileCountOverride)
            : ClampPileCount(profile, Math.Max(settings.PileOffsets.Length, profile.DefaultOffsets.Length));
        // A preset always holds at least one pile, even when every count above is zero.
        pileCount = Math.Max(pileCount, 1);
        EnsureCapacity(settings, profile, pileCount);

        var preset = new ClutterDebugPreset
        {
            Name = name,
            ProfileKey = profile.Key,
            ExtraScaleMultiplier = settings.ExtraScaleMultiplier,
            ExtraSeparationMultiplier = settings.ExtraSeparationMultiplier,
            SurfacePitchDeg = settings.SurfacePitchDeg,
            WholePileYOffset = settings.WholePileYOffset,
            WholePileXOffset = settings.WholePileXOffset,
            WholePileZOffset = settings.WholePileZOffset,
            WholePileRotationX = settings.WholePileRotationX,
            WholePileRotationY = settings.WholePileRotationY,
            WholePileRotationZ = settings.WholePileRotationZ,
            VisiblePileCountOverride = settings.VisiblePileCountOverride,
            Piles = new List<ClutterDebugPilePreset>(pileCount)
        };

        for (var i = 0; i < pileCount; i++)
        {
            var offset = settings.PileOffsets[i];
            preset.Piles.Add(new ClutterDebugPilePreset
            {
                X = offset.X,
                Y = offset.Y,
                Z = offset.Z,
                RotY = offset.W,
                RotX = settings.PileRotX[i],
                RotZ = settings.PileRotZ[i],
                Scale = settings.PileScales[i]
            });
        }

        return preset;
    }

    /// <summary>
    /// Builds a new editable entry from the profile presets, lays the preset on top with the same
    /// limits as the setters, and replaces any existing entry; the shape class override is left as
    /// it was.
    /// </summary>
    public static void ApplyPreset(ClutterDebugProfile profile, string? code, ClutterDebugPreset preset)
    {
        if (!HasTarget(code))
        {
            return;
        }

        // A preset with a null pile list counts as zero piles.
        var presetPileCount = preset.Piles?.Count ?? 0;
        // At least one pile is kept; with a cap of 8, a preset of 12 piles gives 8, and one with
        // none gives 1.
        var pileCount = Math.Max(ClampPileCount(profile, presetPileCount), 1);
        var settings = Create(profile, code!, forcePreset: true, editableOverride: true);
        // A multiplier of zero or less in the preset falls back to 1.
        settings.ExtraScaleMultiplier = preset.ExtraScaleMultiplier > 0f ? preset.ExtraScaleMultiplier : 1f;
        settings.ExtraSeparationMultiplier = preset.ExtraSeparationMultiplier > 0f ? preset.ExtraSeparationMultiplier : 1f;
        settings.SurfacePitchDeg = Math.Clamp(preset.SurfacePitchDeg, -45f, 45f);
        settings.WholePileYOffset = Math.Clamp(preset.WholePileYOffset, -0.5f, 0.5f);
        settings.WholePileXOffset = Math.Clamp(preset.WholePileXOffset, -1f, 1f);
        settings.WholePileZOffset = Math.Clamp(preset.WholePileZOffset, -1f, 1f);
        settings.WholePileRotationX = Math.Clamp(preset.WholePileRotationX, -180f, 180f);
        settings.WholePileRotationY = Math.Clamp(preset.WholePileRotationY, -180f, 180f);
        settings.WholePileRotationZ = Math.Clamp(preset.WholePileRotationZ, -180f, 180f);
        // Goes through the same clamp as SetVisiblePileCountOverride, so a negative count becomes
        // 0 and a large one is capped.
        settings.VisiblePileCountOverride = ClampVisiblePileCount(profile, preset.VisiblePileCountOverride);
        EnsureCapacity(settings, profile, pileCount);
        // The bound is the smaller count because pileCount can be 1 for a preset with no piles, or
        // capped below the preset's count; piles not copied keep the values Create or
        // EnsureCapacity seeded.
        for (var i = 0; i < Math.Min(pileCount, presetPileCount); i++)
        {
            var pile = preset.Piles[i];
            settings.PileOffsets[i] = new Vec4f(pile.X, pile.Y, pile.Z, pile.RotY);
            settings.PileRotX[i] = pile.RotX;
            settings.PileRotZ[i] = pile.RotZ;
            // A pile scale of zero or less falls back to 1.
            settings.PileScales[i] = pile.Scale > 0f ? pile.Scale : 1f;
        }

        // A preset counts as hand-edited only when some pile differs from zero offset, zero
        // rotation and scale 1.
        settings.HasManualPileEdits = HasNonNeutralPileEdits(settings, pileCount);
        settings.Code = code;
        settings.EditableOverride = true;
        PerItem[ComposeKey(profile, code!)] = settings;
    }

    /// <summary>
    /// Does nothing when the client has no player entity, for example before the player has
    /// spawned.
    /// </summary>
    public static void RefreshNearby(ICoreClientAPI capi)
    {
        if (capi.World?.Player?.Entity == null)
        {
            return;
        }

        // The player's block position is the centre of the scan; one candidate position is reused
        // and moved with Set inside the loops.
        var playerPos = capi.World.Player.Entity.Pos.AsBlockPos;
        var candidate = playerPos.Copy();

        // Scans a 49 by 25 by 49 block box, 60,025 positions in all, on the calling thread.
        for (var dx = -24; dx <= 24; dx++)
        for (var dy = -12; dy <= 12; dy++)
        for (var dz = -24; dz <= 24; dz++)
        {
            candidate.Set(playerPos.X + dx, playerPos.Y + dy, playerPos.Z + dz);
            var blockEntity = capi.World.BlockAccessor.GetBlockEntity(candidate);

            // Block entities of other types, and empty positions, fall through the switch and are
            // left alone.
            switch (blockEntity)
            {
                case BlockEntityProduceStall:
                case BlockEntityVeggieBasketRack:
                case BlockEntityProduceBin:
                case BlockEntityBakeryDisplayLadder:
                case BlockEntityMushroomBaskets:
                    // Mushroom baskets use their own DebugRefreshVisuals instead of MarkDirty;
                    // every matched block is then also marked dirty in the block accessor so it is
                    // redrawn.
                    if (blockEntity is BlockEntityMushroomBaskets mushroomBaskets)
                    {
                        mushroomBaskets.DebugRefreshVisuals();
                    }
                    else
                    {
                        blockEntity.MarkDirty(true);
                    }
                    capi.World.BlockAccessor.MarkBlockDirty(candidate);
                    break;
                // Little things take the MarkDirty path directly, like the non-mushroom types
                // above.
                case BlockEntityLittleThings:
                    blockEntity.MarkDirty(true);
                    capi.World.BlockAccessor.MarkBlockDirty(candidate);
                    break;
            }
        }
    }

    /// <summary>
    /// Creates and stores an entry on first use of a key, seeded from presets unless the profile
    /// has custom profiles disabled.
    /// </summary>
    private static ItemDebugSettings GetSettings(ClutterDebugProfile profile, string? code)
    {
        if (!HasTarget(code))
        {
            // With no target the new settings are returned without being stored, so edits made to
            // them are not kept.
            return Create(profile, code, forcePreset: false);
        }

        var key = ComposeKey(profile, code!);
        if (!PerItem.TryGetValue(key, out var settings))
        {
            settings = Create(profile, code, forcePreset: false);
            PerItem[key] = settings;
        }

        return settings;
    }

    /// <summary>
    /// Creates and stores the class entry on first use, so the class getters also insert entries.
    /// </summary>
    private static ClassDebugSettings GetClassSettings(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        var key = ComposeClassKey(profile, shapeClass);
        if (!PerClass.TryGetValue(key, out var settings))
        {
            settings = CreateClassSettings(profile, shapeClass);
            PerClass[key] = settings;
        }

        return settings;
    }

    private static ClassDebugSettings CreateClassSettings(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        var settings = new ClassDebugSettings();
        ApplyDefaultClassSettings(profile, shapeClass, settings);
        return settings;
    }

    /// <summary>
    /// Only the "producestall" profile gets built-in class values; all other profiles keep the
    /// ClassDebugSettings defaults.
    /// </summary>
    private static void ApplyDefaultClassSettings(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass, ClassDebugSettings settings)
    {
        if (!string.Equals(profile.Key, "producestall", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        switch (shapeClass)
        {
            // Each listed class sets all nine values, so ResetClass brings back exactly these
            // numbers.
            case DisplayItemShapeClass.Long:
                settings.ExtraScaleMultiplier = 1.14f;
                settings.ExtraSeparationMultiplier = 1.07f;
                settings.SurfacePitchDeg = 0.0f;
                settings.WholePileYOffset = 0.016f;
                settings.WholePileXOffset = -0.001f;
                settings.WholePileZOffset = 0f;
                settings.WholePileRotationX = -22f;
                settings.WholePileRotationY = 0f;
                settings.WholePileRotationZ = 0f;
                break;
            case DisplayItemShapeClass.SmallRound:
            case DisplayItemShapeClass.BdSmallRound:
                settings.ExtraScaleMultiplier = 2.17f;
                settings.ExtraSeparationMultiplier = 0.93f;
                settings.SurfacePitchDeg = 0.0f;
                settings.WholePileYOffset = 0f;
                settings.WholePileXOffset = 0f;
                settings.WholePileZOffset = -0.054f;
                settings.WholePileRotationX = 0f;
                settings.WholePileRotationY = 0f;
                settings.WholePileRotationZ = 0f;
                break;
            case DisplayItemShapeClass.Tall:
                settings.ExtraScaleMultiplier = 1.07f;
                settings.ExtraSeparationMultiplier = 0.9f;
                settings.SurfacePitchDeg = 0.0f;
                settings.WholePileYOffset = 0.045f;
                settings.WholePileXOffset = 0f;
                settings.WholePileZOffset = 0.016f;
                settings.WholePileRotationX = 0f;
                settings.WholePileRotationY = 0f;
                settings.WholePileRotationZ = 0f;
                break;
            // Flat, and any class not listed, keeps multipliers of 1 and zero for everything else.
            case DisplayItemShapeClass.Flat:
                break;
        }
    }

    /// <summary>
    /// Preset values are used when forcePreset is set, when the profile has no disable delegate, or
    /// when that delegate returns false; otherwise piles start neutral and only the global pitch
    /// and Y offset delegates are consulted.
    /// </summary>
    private static ItemDebugSettings Create(ClutterDebugProfile profile, string? code, bool forcePreset = false, bool editableOverride = false)
    {
        var useProfilePresets = forcePreset || profile.GetCustomProfilesDisabled is null || !profile.GetCustomProfilesDisabled();
        var presetVisiblePileCount = useProfilePresets
            ? ClampVisiblePileCount(profile, profile.GetPresetVisiblePileCountOverride?.Invoke(code) ?? 0)
            : 0;
        var presetPileCount = useProfilePresets
            ? profile.GetPresetPileCount?.Invoke(code) ?? 0
            : 0;
        // The pile count is the largest of the default offset count, the preset pile count and the
        // preset visible count; for example 4, 6 and 3 give 6 piles.
        var pileCount = Math.Max(Math.Max(profile.DefaultOffsets.Length, presetPileCount), presetVisiblePileCount);
        var offsets = new Vec4f[pileCount];
        var scales = new float[pileCount];
        var rotX = new float[pileCount];
        var rotZ = new float[pileCount];
        for (var i = 0; i < pileCount; i++)
        {
            // Each pile prefers the item's preset offset and falls back to the profile default for
            // that index; with presets off it is a zero offset.
            offsets[i] = useProfilePresets
                ? CloneOffset(profile.GetPresetPileOffset?.Invoke(code, i) ?? profile.GetDefaultOffsetForIndex(i))
                : new Vec4f(0f, 0f, 0f, 0f);
            scales[i] = useProfilePresets ? profile.GetPresetPileScale?.Invoke(code, i) ?? 1f : 1f;
            rotX[i] = useProfilePresets ? profile.GetPresetPileRotationX?.Invoke(code, i) ?? 0f : 0f;
            rotZ[i] = useProfilePresets ? profile.GetPresetPileRotationZ?.Invoke(code, i) ?? 0f : 0f;
        }

        // Pitch and Y offset fall back from the item preset to the profile-wide delegate and then
        // to 0, so they keep the profile-wide value even when item presets are off.
        return new ItemDebugSettings
        {
            PileOffsets = offsets,
            PileScales = scales,
            PileRotX = rotX,
            PileRotZ = rotZ,
            ExtraScaleMultiplier = useProfilePresets ? profile.GetPresetExtraScaleMultiplier?.Invoke(code) ?? 1f : 1f,
            ExtraSeparationMultiplier = useProfilePresets ? profile.GetPresetExtraSeparationMultiplier?.Invoke(code) ?? 1f : 1f,
            SurfacePitchDeg = useProfilePresets ? profile.GetPresetSurfacePitchDeg?.Invoke(code) ?? profile.GetSurfacePitchDeg?.Invoke() ?? 0f : profile.GetSurfacePitchDeg?.Invoke() ?? 0f,
            WholePileYOffset = useProfilePresets ? profile.GetPresetWholePileYOffset?.Invoke(code) ?? profile.GetWholePileYOffset?.Invoke() ?? 0f : profile.GetWholePileYOffset?.Invoke() ?? 0f,
            WholePileXOffset = useProfilePresets ? profile.GetPresetWholePileXOffset?.Invoke(code) ?? 0f : 0f,
            WholePileZOffset = useProfilePresets ? profile.GetPresetWholePileZOffset?.Invoke(code) ?? 0f : 0f,
            WholePileRotationX = useProfilePresets ? profile.GetPresetWholePileRotationX?.Invoke(code) ?? 0f : 0f,
            WholePileRotationY = useProfilePresets ? profile.GetPresetWholePileRotationY?.Invoke(code) ?? 0f : 0f,
            WholePileRotationZ = useProfilePresets ? profile.GetPresetWholePileRotationZ?.Invoke(code) ?? 0f : 0f,
            VisiblePileCountOverride = presetVisiblePileCount,
            Code = code,
            EditableOverride = editableOverride,
            HasManualPileEdits = false
        };
    }

    /// <summary>
    /// Checks only piles that exist in the arrays, and treats differences of 0.0001 or less from
    /// neutral as none.
    /// </summary>
    private static bool HasNonNeutralPileEdits(ItemDebugSettings settings, int pileCount)
    {
        var checkCount = Math.Min(pileCount, settings.PileOffsets.Length);

        for (var i = 0; i < checkCount; i++)
        {
            var offset = settings.PileOffsets[i];
            if (Math.Abs(offset.X) > 0.0001f || Math.Abs(offset.Y) > 0.0001f || Math.Abs(offset.Z) > 0.0001f || Math.Abs(offset.W) > 0.0001f ||
                Math.Abs(settings.PileRotX[i]) > 0.0001f || Math.Abs(settings.PileRotZ[i]) > 0.0001f ||
                Math.Abs(settings.PileScales[i] - 1f) > 0.0001f)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Array.Resize keeps the existing values, so only the newly added slots are filled here.
    /// </summary>
    private static void EnsureCapacity(ItemDebugSettings settings, ClutterDebugProfile profile, int requiredLength)
    {
        // Checking the offsets array alone is enough because all four arrays always share one
        // length.
        if (requiredLength <= settings.PileOffsets.Length)
        {
            return;
        }

        // For example, growing from 4 to 6 fills indexes 4 and 5 only.
        var previousLength = settings.PileOffsets.Length;
        Array.Resize(ref settings.PileOffsets, requiredLength);
        Array.Resize(ref settings.PileScales, requiredLength);
        Array.Resize(ref settings.PileRotX, requiredLength);
        Array.Resize(ref settings.PileRotZ, requiredLength);

        for (var i = previousLength; i < requiredLength; i++)
        {
            // Here EditableOverride plays the role forcePreset has in Create, so editable entries
            // keep seeding new piles from presets.
            var useProfilePresets = settings.EditableOverride || profile.GetCustomProfilesDisabled is null || !profile.GetCustomProfilesDisabled();
            settings.PileOffsets[i] = useProfilePresets ? CloneOffset(profile.GetPresetPileOffset?.Invoke(settings.Code, i) ?? profile.GetDefaultOffsetForIndex(i)) : new Vec4f(0f, 0f, 0f, 0f);
            settings.PileScales[i] = useProfilePresets ? profile.GetPresetPileScale?.Invoke(settings.Code, i) ?? 1f : 1f;
            settings.PileRotX[i] = useProfilePresets ? profile.GetPresetPileRotationX?.Invoke(settings.Code, i) ?? 0f : 0f;
            settings.PileRotZ[i] = useProfilePresets ? profile.GetPresetPileRotationZ?.Invoke(settings.Code, i) ?? 0f : 0f;
        }
    }

    private static string ComposeKey(ClutterDebugProfile profile, string code)
    {
        return profile.Key + "|" + code;
    }

    private static string ComposeClassKey(ClutterDebugProfile profile, DisplayItemShapeClass shapeClass)
    {
        return $"{profile.Key}|class|{shapeClass}";
    }

    /// <summary>
    /// Zero and negative input become 0, meaning no override; larger values are capped at
    /// MaxDebugPiles unless the profile allows uncapped counts, so with a cap of 8, 12 becomes 8.
    /// </summary>
    private static int ClampVisiblePileCount(ClutterDebugProfile profile, int value)
    {
        if (value <= 0)
        {
            return 0;
        }

        return profile.AllowUncappedVisiblePileCount ? value : Math.Min(value, profile.MaxDebugPiles);
    }

    /// <summary>
    /// Follows the same rule as ClampVisiblePileCount, used where a number of piles to list or copy
    /// is needed.
    /// </summary>
    private static int ClampPileCount(ClutterDebugProfile profile, int value)
    {
        if (value <= 0)
        {
            return 0;
        }

        return profile.AllowUncappedVisiblePileCount ? value : Math.Min(value, profile.MaxDebugPiles);
    }

    /// <summary>
    /// Copies the four components into a new Vec4f so the stored offset is a different instance
    /// from the one the profile delegate returned.
    /// </summary>
    private static Vec4f CloneOffset(Vec4f offset)
    {
        return new Vec4f(offset.X, offset.Y, offset.Z, offset.W);
    }
}
