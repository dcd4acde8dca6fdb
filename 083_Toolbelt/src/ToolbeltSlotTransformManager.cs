using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Toolbelt;

/// <summary>
/// Slot-based transform tuner for the toolbelt.
///
/// A slot's transform is independent from the bone it's attached to:
///   - BoneName tells us WHICH bone the slot is anchored under (coordinate frame)
///   - SlotTransform describes the per-slot translation + rotation added on top
///
/// Each slot has a base transform plus optional tool and item override dictionaries.
/// </summary>
public sealed class ToolbeltSlotTransformManager
{

    /// <summary>
    /// Position + rotation for a single toolbelt slot, in the toolbelt's own
    /// authored coordinate frame (not a Vintage Story bone coordinate frame).
    /// Rotation is stored in DEGREES so the UI can display human-readable values;
    /// use the Radians-returning getter when radians are needed.
    /// </summary>
    public struct SlotTransform
    {
        public float PosX;
        public float PosY;
        public float PosZ;

        public float RotXDeg;
        public float RotYDeg;
        public float RotZDeg;
    }
    private readonly int slotCount;

    // ------------------------------------------------------------------
    // Belt layout config used by the default per-slot math.
    // ------------------------------------------------------------------
    private readonly float beltRadius;
    private readonly float beltForwardBias;
    private readonly float beltBoneYOffset;
    private readonly float defaultPitchDeg;

    private readonly SlotTransform[] transforms;
    private readonly Dictionary<EnumTool, SlotTransform>?[] toolOverrides;
    private readonly Dictionary<string, SlotTransform>?[] itemOverrides;
    private const string DefaultConfigFilename = "ToolbeltSlotTransforms.json";

    // Optional reference kept so SaveClientConfig() can write from anywhere.
    private ICoreClientAPI? capiPersistence;

    private readonly SlotTransform[] factorySlotDefaults;
    private readonly Dictionary<EnumTool, SlotTransform>?[] factoryToolOverrides;
    private readonly Dictionary<string, SlotTransform>?[] factoryItemOverrides;

    private string configFilename = DefaultConfigFilename;

    public ToolbeltSlotTransformManager(
        int slotCount,
        float beltRadius,
        float beltForwardBias,
        float beltBoneYOffset,
        float defaultPitchDeg)
    {
        // Clamped to at least one slot, so every per-slot array is non-empty and index 0 is always
        // valid even when a caller passes zero or a negative count.
        this.slotCount = Math.Max(1, slotCount);

        this.beltRadius = beltRadius;
        this.beltForwardBias = beltForwardBias;
        this.beltBoneYOffset = beltBoneYOffset;
        this.defaultPitchDeg = defaultPitchDeg;

        transforms = new SlotTransform[this.slotCount];
        toolOverrides = new Dictionary<EnumTool, SlotTransform>?[this.slotCount];
        itemOverrides = new Dictionary<string, SlotTransform>?[this.slotCount];

        for (int i = 0; i < transforms.Length; i++)
        {
            // Computed defaults are written first so every slot holds a usable value even when the
            // hardcoded table below does not apply, which is whenever the slot count is not 4.
            transforms[i] = ComputeDefaultSlotTransform(i, this.slotCount);
                               
        }
// Overwrite defaults with tuned-in-game values (hardcoded for new worlds).
        TryApplyHardcodedDefaultsV1();

        // Capture "factory defaults" after hardcoded defaults so future tuning
        // doesn't clobber the built-in fallback.
        factorySlotDefaults = new SlotTransform[this.slotCount];
        // These arrays are filled by copying, never by aliasing, so later edits to the live
        // override dictionaries cannot change what a reset restores.
        factoryToolOverrides = new Dictionary<EnumTool, SlotTransform>?[this.slotCount];
        factoryItemOverrides = new Dictionary<string, SlotTransform>?[this.slotCount];
        // This must run after the hardcoded defaults have been applied: the reset methods copy
        // from these snapshots, so capturing earlier would make a reset fall back to the computed
        // ring instead of the tuned values.
        CaptureFactoryDefaults();
    }

    /// <summary>
    /// Optional: initialize manager with a client-side config file so the tuned values persist
    /// outside of the VintagestoryData folder (survives game updates).
    /// 
    /// Stored in your usual config location:
    ///   VintagestoryData/ModConfig/ToolbeltSlotTransforms.json
    /// </summary>
    public void LoadClientConfig(ICoreClientAPI capi, string? configFilename = null)
    {
        // The API is kept so that a later SaveClientConfig call can write without being given it
        // again; until this method runs, saving does nothing.
        capiPersistence = capi ?? throw new ArgumentNullException(nameof(capi));

        if (!string.IsNullOrEmpty(configFilename))
            this.configFilename = configFilename;

        ToolbeltSlotTransformConfig? cfg = null;
        // An unreadable or malformed file is logged and left untouched on disk; the in-memory
        // defaults are kept for this session.
        try
        {
            cfg = capiPersistence.LoadModConfig<ToolbeltSlotTransformConfig>(this.configFilename);
        }
        catch (Exception e)
        {
            capiPersistence.Logger.Error("Could not read {0}, keeping the file unchanged: {1}", this.configFilename, e);
            return;
        }

        // With no usable file on disk, the in-memory defaults stay as they are and are written out
        // so players can edit the file by hand.
        if (cfg == null)
        {
            // First run: write out current values so the file exists for manual edits too.
            try
            {
                capiPersistence.StoreModConfig(CreateSnapshotConfig(), this.configFilename);
            }
            catch
            {
                // swallow: config store failures are non-fatal
            }

            // The method returns here without applying anything, so the values in memory are
            // exactly what was just written to the file.
            return;
        }

        // SlotTransformChanged is not raised while a config is applied, so listeners have to
        // re-read every slot themselves after loading.
        ApplyConfig(cfg);
    }

    /// <summary>
    /// Save the current slot transforms to the client config file (if LoadClientConfig was called).
    /// </summary>
    public void SaveClientConfig()
    {
        if (capiPersistence == null)
            return;

        try
        {
            capiPersistence.StoreModConfig(CreateSnapshotConfig(), configFilename);
        }
        catch
        {
            // ignore
        }
    }

    private ToolbeltSlotTransformConfig CreateSnapshotConfig()
    {
        // The version number is written out here, but ApplyConfig never reads it.
        return new ToolbeltSlotTransformConfig
        {
            Version = 2,
            SlotTransforms = BuildDefaultSlots(),
            ToolOverrides = BuildToolOverridesList(),
            ItemOverrides = BuildItemOverridesList()
        };

        SlotTransform[] BuildDefaultSlots()
        {
            // The array is copied so the snapshot handed to the config store does not share
            // storage with the live transforms.
            var arr = new SlotTransform[transforms.Length];
            for (int i = 0; i < transforms.Length; i++)
            {
                arr[i] = transforms[i];
            }

            return arr;
        }

        List<ToolbeltSlotTransformToolOverrideEntry> BuildToolOverridesList()
        {
            var list = new List<ToolbeltSlotTransformToolOverrideEntry>();
            for (int slot = 0; slot < toolOverrides.Length; slot++)
            {
                var dict = toolOverrides[slot];
                if (dict == null) continue;

                foreach (var kv in dict)
                {
                    list.Add(new ToolbeltSlotTransformToolOverrideEntry
                    {
                        SlotIndex = slot,
                        Tool = kv.Key.ToString(),
                        Transform = kv.Value
                    });
                }
            }

            return list;
        }

        List<ToolbeltSlotTransformItemOverrideEntry> BuildItemOverridesList()
        {
            var list = new List<ToolbeltSlotTransformItemOverrideEntry>();
            for (int slot = 0; slot < itemOverrides.Length; slot++)
            {
                var dict = itemOverrides[slot];
                if (dict == null) continue;

                foreach (var kv in dict)
                {
                    // Empty keys are skipped because ApplyConfig would reject them anyway, and the
                    // setters never create them.
                    if (string.IsNullOrEmpty(kv.Key)) continue;
                    list.Add(new ToolbeltSlotTransformItemOverrideEntry
                    {
                        SlotIndex = slot,
                        Key = kv.Key,
                        Transform = kv.Value
                    });
                }
            }

            return list;
        }
    }

    private void ApplyConfig(ToolbeltSlotTransformConfig cfg)
    {
        // A missing or empty slot array leaves the current base transforms as they are; when the
        // lengths differ, only the shared prefix is applied, so extra file entries are dropped and
        // extra slots keep their defaults.
        if (cfg.SlotTransforms != null && cfg.SlotTransforms.Length > 0)
        {
            int n = Math.Min(transforms.Length, cfg.SlotTransforms.Length);
            for (int i = 0; i < n; i++)
            {
                // A slot whose values include NaN or infinity is skipped one entry at a time and
                // keeps its previous value instead of being zeroed.
                if (TrySanitize(cfg.SlotTransforms[i], out SlotTransform sanitized))
                {
                    transforms[i] = sanitized;
                }
            }
        }

        // Apply overrides. Unknown slots/tools are ignored for forward/backward compatibility.
        // Clear existing overrides first so removed entries don't linger.
        for (int i = 0; i < toolOverrides.Length; i++) toolOverrides[i] = null;
        // Tool overrides were cleared just above even when this list is missing, so a file with no
        // tool overrides ends up with none, including no factory ones. Item overrides below are
        // cleared the same way.
        if (cfg.ToolOverrides != null && cfg.ToolOverrides.Count > 0)
        {
            foreach (var e in cfg.ToolOverrides)
            {
                if (e.SlotIndex < 0 || e.SlotIndex >= transforms.Length) continue;
                if (string.IsNullOrEmpty(e.Tool)) continue;

                // Tool names are stored as enum names and parsed without regard to case. A name
                // this build does not know is skipped rather than failing the whole load.
                if (!Enum.TryParse<EnumTool>(e.Tool, ignoreCase: true, out var tool)) continue;
                if (!TrySanitize(e.Transform, out var sanitized)) continue;

                var dict = toolOverrides[e.SlotIndex] ??= new Dictionary<EnumTool, SlotTransform>();
                // When the file has duplicate slot and tool entries, the last one wins.
                dict[tool] = sanitized;
            }
        }

        for (int i = 0; i < itemOverrides.Length; i++) itemOverrides[i] = null;
        if (cfg.ItemOverrides != null && cfg.ItemOverrides.Count > 0)
        {
            foreach (var e in cfg.ItemOverrides)
            {
                if (e.SlotIndex < 0 || e.SlotIndex >= transforms.Length) continue;
                if (string.IsNullOrEmpty(e.Key)) continue;
                if (!TrySanitize(e.Transform, out var sanitized)) continue;

                // Item keys are matched exactly and case-sensitively, so "Lantern" and "lantern"
                // are separate overrides.
                var dict = itemOverrides[e.SlotIndex] ??= new Dictionary<string, SlotTransform>(StringComparer.Ordinal);
                dict[e.Key] = sanitized;
            }
        }
    }

    private static bool IsFinite(float v) => !float.IsNaN(v) && !float.IsInfinity(v);

    /// <summary>
    /// Only the finite check is done here. Values are not clamped or normalized, so a rotation such
    /// as 275 degrees is kept exactly as given.
    /// </summary>
    private static bool TrySanitize(in SlotTransform src, out SlotTransform dst)
    {
        if (!IsFinite(src.PosX) || !IsFinite(src.PosY) || !IsFinite(src.PosZ) ||
            !IsFinite(src.RotXDeg) || !IsFinite(src.RotYDeg) || !IsFinite(src.RotZDeg))
        {
            dst = default;
            return false;
        }

        dst = src;
        return true;
    }

    /// <summary>Number of slots this manager was configured with.</summary>
    public int SlotCount => slotCount;

    /// <summary>
    /// Fires when any slot's transform, tool override, or item override
    /// changes. Argument is the slot index affected. Not fired by
    /// LoadClientConfig.
    /// </summary>
    public event Action<int>? SlotTransformChanged;

    // ------------------------------------------------------------------
    // Getters (main thread / GL render thread)
    // ------------------------------------------------------------------

    /// <summary>
    /// Returns the slot's position + rotation in degrees.
    /// </summary>
    public SlotTransform GetSlotTransform(int slotIndex)
    {
        // Casting to uint turns a negative index into a huge value, so this single comparison
        // rejects both below-zero and too-large indexes.
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        return transforms[slotIndex];
    }

    // ------------------------------------------------------------------
    // Tool override getters (main thread / GL render thread)
    // ------------------------------------------------------------------

    /// <summary>
    /// Returns the slot transform for a given tool if an override exists,
    /// otherwise the base slot transform.
    /// </summary>
    public SlotTransform GetSlotTransformForTool(int slotIndex, EnumTool tool)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        var dict = toolOverrides[slotIndex];
        // A tool override replaces the whole transform, with no blending against the base:
        // position and rotation both come from the override.
        if (dict != null && dict.TryGetValue(tool, out var t))
            return t;

        return transforms[slotIndex];
    }

    /// <summary>
    /// Item override getter: returns slot transform override for the given item key if present
    /// (ex: "lantern" -> SlotTransform), otherwise the base slot transform.
    /// </summary>
    public SlotTransform GetSlotTransformForItemKey(int slotIndex, string itemKey)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        // A null or empty key never matches an override and quietly falls back to the base
        // transform instead of throwing, unlike the item setters.
        if (string.IsNullOrEmpty(itemKey))
            return transforms[slotIndex];

        var dict = itemOverrides[slotIndex];
        if (dict != null && dict.TryGetValue(itemKey, out var t))
            return t;

        return transforms[slotIndex];
    }

    /// <summary>Safe getter for callers that need to know whether the slot index is valid.</summary>
    public bool TryGetSlotTransform(int slotIndex, out SlotTransform transform)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
        {
            transform = default;
            return false;
        }

        transform = transforms[slotIndex];
        return true;
    }

    /// <summary>
    /// Safe tool-aware getter: returns the override if present, otherwise the base slot transform.
    /// </summary>
    public bool TryGetSlotTransformForTool(int slotIndex, EnumTool tool, out SlotTransform transform)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
        {
            transform = default;
            return false;
        }

        var dict = toolOverrides[slotIndex];
        if (dict != null && dict.TryGetValue(tool, out var t))
        {
            transform = t;
            return true;
        }

        transform = transforms[slotIndex];
        // The return is true both when an override is found and when the base is used; false means
        // only that the slot index is out of range.
        return true;
    }

    public bool TryGetSlotTransformForItemKey(int slotIndex, string itemKey, out SlotTransform transform)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
        {
            transform = default;
            return false;
        }

        if (string.IsNullOrEmpty(itemKey))
        {
            transform = transforms[slotIndex];
            return true;
        }

        var dict = itemOverrides[slotIndex];
        if (dict != null && dict.TryGetValue(itemKey, out var t))
        {
            transform = t;
            return true;
        }

        transform = transforms[slotIndex];
        return true;
    }

    // ------------------------------------------------------------------
    // Setters (main thread / GL render thread)
    //   immediate write, no throttle.
    // ------------------------------------------------------------------

    public void SetSlotTransform(int slotIndex, SlotTransform transform)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        // No finiteness check is made here, so NaN values set through code are accepted and only
        // get filtered out when a config is loaded.
        transforms[slotIndex] = transform;
        SlotTransformChanged?.Invoke(slotIndex);
    }
    /// <summary>
    /// Set/replace a tool-specific slot transform override.
    /// The base slot transform is left untouched.
    /// </summary>
    public void SetToolTransform(int slotIndex, EnumTool tool, SlotTransform transform)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        var dict = toolOverrides[slotIndex] ?? (toolOverrides[slotIndex] = new Dictionary<EnumTool, SlotTransform>());
        dict[tool] = transform;
        SlotTransformChanged?.Invoke(slotIndex);
    }

    public void SetItemTransform(int slotIndex, string itemKey, SlotTransform transform)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        if (string.IsNullOrEmpty(itemKey))
            throw new ArgumentException("itemKey must not be null/empty", nameof(itemKey));

        var dict = itemOverrides[slotIndex] ?? (itemOverrides[slotIndex] = new Dictionary<string, SlotTransform>(StringComparer.Ordinal));
        dict[itemKey] = transform;
        SlotTransformChanged?.Invoke(slotIndex);
    }

    public void SetSlotPosition(int slotIndex, float posX, float posY, float posZ)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        var t = transforms[slotIndex];
        t.PosX = posX; t.PosY = posY; t.PosZ = posZ;
        // SlotTransform is a struct, so t is a copy and the changed value has to be stored back
        // into the array.
        transforms[slotIndex] = t;
        SlotTransformChanged?.Invoke(slotIndex);
    }

    public void SetToolPosition(int slotIndex, EnumTool tool, float posX, float posY, float posZ)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        // A tool with no override yet is first seeded from the current base slot, so setting only
        // the position keeps the base rotation, and the reverse holds for rotation setters.
        var t = EnsureToolOverrideSeeded(slotIndex, tool);
        t.PosX = posX; t.PosY = posY; t.PosZ = posZ;
        // The seeding call above guarantees this dictionary exists, so the null-forgiving operator
        // holds. The struct is a copy, which is why it has to be written back.
        var dict = toolOverrides[slotIndex]!;
        dict[tool] = t;
        SlotTransformChanged?.Invoke(slotIndex);
    }

    public void SetItemPosition(int slotIndex, string itemKey, float posX, float posY, float posZ)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        if (string.IsNullOrEmpty(itemKey))
            throw new ArgumentException("itemKey must not be null/empty", nameof(itemKey));

        var t = EnsureItemOverrideSeeded(slotIndex, itemKey);
        t.PosX = posX; t.PosY = posY; t.PosZ = posZ;
        var dict = itemOverrides[slotIndex]!;
        dict[itemKey] = t;
        SlotTransformChanged?.Invoke(slotIndex);
    }

    /// <summary>Rotation is in DEGREES.</summary>
    public void SetSlotRotationDegrees(int slotIndex, float rotXDeg, float rotYDeg, float rotZDeg)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        var t = transforms[slotIndex];
        t.RotXDeg = rotXDeg; t.RotYDeg = rotYDeg; t.RotZDeg = rotZDeg;
        transforms[slotIndex] = t;
        SlotTransformChanged?.Invoke(slotIndex);
    }

    public void SetToolRotationDegrees(int slotIndex, EnumTool tool, float rotXDeg, float rotYDeg, float rotZDeg)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        var t = EnsureToolOverrideSeeded(slotIndex, tool);
        t.RotXDeg = rotXDeg; t.RotYDeg = rotYDeg; t.RotZDeg = rotZDeg;
        var dict = toolOverrides[slotIndex]!;
        dict[tool] = t;
        SlotTransformChanged?.Invoke(slotIndex);
    }

    public void SetItemRotationDegrees(int slotIndex, string itemKey, float rotXDeg, float rotYDeg, float rotZDeg)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        if (string.IsNullOrEmpty(itemKey))
            throw new ArgumentException("itemKey must not be null/empty", nameof(itemKey));

        var t = EnsureItemOverrideSeeded(slotIndex, itemKey);
        t.RotXDeg = rotXDeg; t.RotYDeg = rotYDeg; t.RotZDeg = rotZDeg;
        var dict = itemOverrides[slotIndex]!;
        dict[itemKey] = t;
        SlotTransformChanged?.Invoke(slotIndex);
    }

    // ------------------------------------------------------------------
    // Reset helpers (main thread / GL render thread)
    // ------------------------------------------------------------------

    public void ResetSlotToDefault(int slotIndex)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        // Only the base transform is reset here; tool and item overrides for the slot are kept.
        transforms[slotIndex] = factorySlotDefaults[slotIndex];
        SlotTransformChanged?.Invoke(slotIndex);
    }

    public void ResetAllToDefault()
    {
        for (int i = 0; i < transforms.Length; i++)
        {
            transforms[i] = factorySlotDefaults[i];

            // Overrides are replaced with the factory set, so user-added overrides are dropped and
            // factory ones that were removed come back.
            RestoreFactoryToolOverridesForSlot(i);
            RestoreFactoryItemOverridesForSlot(i);
            // The event fires once per slot, so a 4-slot belt raises it four times.
            SlotTransformChanged?.Invoke(i);
        }
    }

    // ------------------------------------------------------------------
    // Per-tool override management (main thread / GL render thread)
    // ------------------------------------------------------------------

    /// <summary>True if the slot has an override dictionary entry for this tool.</summary>
    public bool HasToolOverride(int slotIndex, EnumTool tool)
    {
        if ((uint)slotIndex >= (uint)transforms.Length) return false;
        var dict = toolOverrides[slotIndex];
        return dict != null && dict.ContainsKey(tool);
    }

    /// <summary>
    /// Remove the override entry for this tool so the slot falls back to the
    /// base slot transform. No-op if no override is present.
    /// </summary>
    public void ClearToolOverride(int slotIndex, EnumTool tool)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        var dict = toolOverrides[slotIndex];
        if (dict == null) return;

        if (dict.Remove(tool))
        {
            // The empty dictionary is set back to null so the slot matches the state from before
            // any override existed, which the lookups and snapshot code treat the same way.
            if (dict.Count == 0) toolOverrides[slotIndex] = null;
            // The event fires only when an entry was actually removed, so clearing a missing
            // override sends no notification.
            SlotTransformChanged?.Invoke(slotIndex);
        }
    }

    /// <summary>
    /// Reset a tool override to the current *factory default* for that tool.
    /// If the factory defaults had no override for this tool, this removes the override.
    /// </summary>
    public void ResetToolOverrideToDefault(int slotIndex, EnumTool tool)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        var dict = factoryToolOverrides[slotIndex];
        if (dict != null && dict.TryGetValue(tool, out var t))
        {
            // This goes through the public setter, so the event fires and the live dictionary gets
            // its own stored copy of the factory value.
            SetToolTransform(slotIndex, tool, t);
        }
        else
        {
            ClearToolOverride(slotIndex, tool);
        }
    }

    /// <summary>True if the slot has an override dictionary entry for this item key.</summary>
    public bool HasItemOverride(int slotIndex, string itemKey)
    {
        if ((uint)slotIndex >= (uint)transforms.Length) return false;
        if (string.IsNullOrEmpty(itemKey)) return false;
        var dict = itemOverrides[slotIndex];
        return dict != null && dict.ContainsKey(itemKey);
    }

    /// <summary>
    /// Remove the override entry for this item key so the slot falls back to the base slot transform.
    /// No-op if no override is present.
    /// </summary>
    public void ClearItemOverride(int slotIndex, string itemKey)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        // An empty key returns quietly here, while the setters throw on the same input.
        if (string.IsNullOrEmpty(itemKey)) return;

        var dict = itemOverrides[slotIndex];
        if (dict == null) return;

        if (dict.Remove(itemKey))
        {
            if (dict.Count == 0) itemOverrides[slotIndex] = null;
            SlotTransformChanged?.Invoke(slotIndex);
        }
    }

    /// <summary>
    /// Reset an item override to the current *factory default* for that item.
    /// If the factory defaults had no override for this item, this removes the override.
    /// </summary>
    public void ResetItemOverrideToDefault(int slotIndex, string itemKey)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        if (string.IsNullOrEmpty(itemKey)) return;

        var dict = factoryItemOverrides[slotIndex];
        if (dict != null && dict.TryGetValue(itemKey, out var t))
        {
            SetItemTransform(slotIndex, itemKey, t);
        }
        else
        {
            ClearItemOverride(slotIndex, itemKey);
        }
    }


    // ------------------------------------------------------------------
    // Consume API (main thread / GL render thread)
    // ------------------------------------------------------------------

    /// <summary>
    /// Returns translation and rotation in panel-bone-local space, with rotation
    /// pre-converted to radians.
    /// </summary>
    public bool TryGetSlotTransformRadians(int slotIndex,
        out float posX, out float posY, out float posZ,
        out float rotXRad, out float rotYRad, out float rotZRad)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
        {
            posX = posY = posZ = 0f;
            rotXRad = rotYRad = rotZRad = 0f;
            return false;
        }

        var t = transforms[slotIndex];
        posX = t.PosX; posY = t.PosY; posZ = t.PosZ;
        // The conversion factor is about 0.017453; for example, 90 degrees becomes about 1.5708
        // radians.
        const float DegToRad = MathF.PI / 180f;
        rotXRad = t.RotXDeg * DegToRad;
        rotYRad = t.RotYDeg * DegToRad;
        rotZRad = t.RotZDeg * DegToRad;
        return true;
    }

    /// <summary>
    /// Tool-aware version: returns override if present for this tool, otherwise base.
    /// </summary>
    public bool TryGetSlotTransformRadians(int slotIndex, EnumTool tool,
        out float posX, out float posY, out float posZ,
        out float rotXRad, out float rotYRad, out float rotZRad)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
        {
            posX = posY = posZ = 0f;
            rotXRad = rotYRad = rotZRad = 0f;
            return false;
        }

        // The index was already checked above, so this call cannot throw.
        var t = GetSlotTransformForTool(slotIndex, tool);
        posX = t.PosX; posY = t.PosY; posZ = t.PosZ;
        const float DegToRad = MathF.PI / 180f;
        rotXRad = t.RotXDeg * DegToRad;
        rotYRad = t.RotYDeg * DegToRad;
        rotZRad = t.RotZDeg * DegToRad;
        return true;
    }

    /// <summary>
    /// Item-aware version: returns override if present for this item key, otherwise base.
    /// </summary>
    public bool TryGetSlotTransformRadians(int slotIndex, string itemKey,
        out float posX, out float posY, out float posZ,
        out float rotXRad, out float rotYRad, out float rotZRad)
    {
        if ((uint)slotIndex >= (uint)transforms.Length)
        {
            posX = posY = posZ = 0f;
            rotXRad = rotYRad = rotZRad = 0f;
            return false;
        }

        var t = GetSlotTransformForItemKey(slotIndex, itemKey);
        posX = t.PosX; posY = t.PosY; posZ = t.PosZ;
        const float DegToRad = MathF.PI / 180f;
        rotXRad = t.RotXDeg * DegToRad;
        rotYRad = t.RotYDeg * DegToRad;
        rotZRad = t.RotZDeg * DegToRad;
        return true;
    }

    // ------------------------------------------------------------------
    // Override seeding: creates the override from the base slot transform
    // when none exists yet.
    // ------------------------------------------------------------------
    private SlotTransform EnsureToolOverrideSeeded(int slotIndex, EnumTool tool)
    {
        var dict = toolOverrides[slotIndex];
        if (dict == null)
        {
            dict = new Dictionary<EnumTool, SlotTransform>();
            toolOverrides[slotIndex] = dict;
        }

        if (dict.TryGetValue(tool, out var existing))
            return existing;

        // The seed is a snapshot of the base taken at this moment. Later base edits do not carry
        // into this override once it exists.
        var seed = transforms[slotIndex];
        dict[tool] = seed;
        return seed;
    }

    private SlotTransform EnsureItemOverrideSeeded(int slotIndex, string itemKey)
    {
        var dict = itemOverrides[slotIndex];
        if (dict == null)
        {
            dict = new Dictionary<string, SlotTransform>(StringComparer.Ordinal);
            itemOverrides[slotIndex] = dict;
        }

        if (dict.TryGetValue(itemKey, out var existing))
            return existing;

        var seed = transforms[slotIndex];
        dict[itemKey] = seed;
        return seed;
    }

    // ------------------------------------------------------------------
    // Default slot transforms.
    //   - Each slot occupies a distinct angular position around the engine bone.
    //   - PosY = BeltBoneYOffset.
    // ------------------------------------------------------------------
    private SlotTransform ComputeDefaultSlotTransform(int slotIndex, int totalSlots)
    {
        // IMPORTANT:
        // The original renderer uses hardcoded 4-slot positions (itemSlots 1..4 -> layout 0..3),
        // NOT a generic angle-based distribution. Mapping slotIndex (0..3) to the original layout
        // ensures the initial defaults match the pre-manager build.
        int layoutIndex = GetLayoutIndexForSlot(slotIndex, totalSlots);
        // The layout index, not the slot index, decides the geometry, so in the 4-slot case slot 0
        // gets the index-2 offset.
        GetBeltOffset(layoutIndex, totalSlots, out float offsetX, out float offsetZ);

        // Forward bias is added to offsetZ, which is then negated into X;
        // offsetX becomes Z.
        float adjZ = offsetZ + beltForwardBias;
        // The offset's Z plus the forward bias becomes negative X, and its X becomes Z. For
        // example, with radius 1 and bias 0.1, layout 0 gives offsets (-0.95, 0), so PosX is -0.1
        // and PosZ is -0.95.
        float posX = -adjZ;
        float posZ = offsetX;

        var t = new SlotTransform
        {
            PosX = posX,
            PosY = beltBoneYOffset,
            PosZ = posZ,
            RotXDeg = defaultPitchDeg,
            RotYDeg = MathF.Atan2(posX, posZ) * (180f / MathF.PI),
            RotZDeg = 0f
        };

        return t;
    }

    // IMPORTANT:
    // The original renderer uses hardcoded 4-slot positions (itemSlots 1..4 -> layout 0..3),
    // NOT a generic angle-based distribution. Mapping slotIndex (0..3) to the original layout
    // ensures the initial defaults match the pre-manager build.
    private static int GetLayoutIndexForSlot(int slotIndex, int total)
    {
        // Only the 4-slot case needs remapping; larger sizes use the angle-based ring.
        if (total == 4)
        {
            // slot1 -> left
            if (slotIndex == 0) return 2;
            // slot2 -> right
            if (slotIndex == 1) return 0;
            // slot3 -> back-left
            if (slotIndex == 2) return 3;
            // slot4 -> back-right
            if (slotIndex == 3) return 1;
        }

        return slotIndex;
    }

    // ------------------------------------------------------------------
    // Belt angles/offsets (XZ plane)
    // ------------------------------------------------------------------
    private void GetBeltOffset(int index, int total, out float ox, out float oz)
    {
        // The total is always at least 1 here because of the clamp in the constructor, so this
        // branch never runs in practice.
        if (total <= 0)
        {
            ox = 0; oz = 0; return;
        }
        // Indexes 0 to 3 use fixed fractions of the radius whatever the total is, so the ring
        // spacing below only starts at index 4.
        if (index == 0)
        {
            ox = -beltRadius * 0.95f;
            oz = 0;
            return;
        }
        if (index == 1)
        {
            ox = beltRadius * 0.95f;
            oz = 0;
            return;
        }
        if (index == 2)
        {
            ox = -beltRadius * 0.7f;
            oz = -beltRadius * 0.85f;
            return;
        }
        if (index == 3)
        {
            ox = beltRadius * 0.7f;
            oz = -beltRadius * 0.85f;
            return;
        }

        const double deg1 = 210.0;
        const double deg2 = 330.0;
        int rest = index - 4;
        int restCount = Math.Max(1, total - 4);
        // Indexes from 4 up are spread evenly from 210 to 330 degrees. A single extra slot sits at
        // the midpoint, 270 degrees; with three extras they land at 210, 270 and 330.
        double t = restCount <= 1 ? 0.5 : (double)rest / (restCount - 1);
        double deg = deg1 + (deg2 - deg1) * t;
        double a = deg * (MathF.PI / 180f);

        // Sin gives X and cos gives Z, so at 270 degrees the offset is (-radius, 0), the same
        // direction as layout 0.
        ox = (float)(Math.Sin(a) * beltRadius);
        oz = (float)(Math.Cos(a) * beltRadius);
    }

    // If you tune toolbelt slots/overrides in-game and "Store" them, those values are saved to the
    // normal ToolbeltSlotTransforms.json path. When no file exists yet, the manager uses the
    // defaults below instead of programmatically generated defaults.
    private bool TryApplyHardcodedDefaultsV1()
    {
        // Only a belt with exactly 4 slots gets the tuned table; with any other count the computed
        // ring defaults stay in place and no overrides exist.
        if (transforms.Length != 4) return false;

        transforms[0] = new SlotTransform { PosX = -0.352f, PosY = 0.1f, PosZ = 0.099f, RotXDeg = 2f, RotYDeg = 93f, RotZDeg = -85f };
        transforms[1] = new SlotTransform { PosX = -0.532f, PosY = 0.1f, PosZ = 0.088f, RotXDeg = 6f, RotYDeg = 90f, RotZDeg = -83f };
        transforms[2] = new SlotTransform { PosX = -0.378f, PosY = -0.235f, PosZ = -0.161f, RotXDeg = 2f, RotYDeg = 0f, RotZDeg = 86f };
        transforms[3] = new SlotTransform { PosX = 0.042f, PosY = -0.457f, PosZ = -0.041f, RotXDeg = -5f, RotYDeg = 90f, RotZDeg = 85f };

        // Every override is cleared before the table is written, so only entries from this table
        // become part of the factory defaults.
        for (int i = 0; i < toolOverrides.Length; i++) toolOverrides[i] = null;
        for (int i = 0; i < itemOverrides.Length; i++) itemOverrides[i] = null;

        // -------------------------
        // Tool overrides (by slot)
        // -------------------------

        // Slot 1 (index 0)
        SetToolOverride(0, EnumTool.Pickaxe, 0.265f, -0.398f, -0.169f, 1f, -93f, 87f);
        SetToolOverride(0, EnumTool.Knife, -0.004f, 0.173f, 0.113f, -5f, 181f, -93f);
        SetToolOverride(0, EnumTool.Axe, -0.592f, -0.48f, -0.073f, -3f, 124f, 94f);
        SetToolOverride(0, EnumTool.Sword, 0.202f, 0.199f, -0.263f, 12f, 275f, -97f);
        SetToolOverride(0, EnumTool.Shovel, -0.001f, 0.525f, 0.036f, 18f, 171f, -89f);
        SetToolOverride(0, EnumTool.Hammer, -0.101f, -0.412f, 0.099f, -8f, -95f, 87f);
        SetToolOverride(0, EnumTool.Spear, 0.002f, 0.1f, 0.262f, 24f, 189f, 95f);
        SetToolOverride(0, EnumTool.Bow, -0.612f, 0.071f, -0.183f, -36f, 93f, -88f);
        SetToolOverride(0, EnumTool.Shears, -0.569f, 0.308f, -0.135f, 2f, 95f, -84f);
        SetToolOverride(0, EnumTool.Hoe, 0.242f, 0.1f, -0.252f, 0f, 271f, -92f);
        SetToolOverride(0, EnumTool.Chisel, -0.335f, 0.236f, -0.132f, -3f, 93f, -84f);
        SetToolOverride(0, EnumTool.Scythe, -0.052f, 0.339f, -0.158f, 29f, 0f, -92f);
        SetToolOverride(0, EnumTool.Sling, -0.577f, 0.293f, -0.223f, 2f, 90f, -90f);
        SetToolOverride(0, EnumTool.Wrench, -0.592f, -0.449f, -0.255f, 2f, 93f, 94f);

        // Slot 2 (index 1)
        SetToolOverride(1, EnumTool.Pickaxe, -0.058f, -0.423f, -0.252f, -3f, -81f, 84f);
        SetToolOverride(1, EnumTool.Knife, -0.335f, 0.176f, 0.131f, -8f, -188f, -92f);
        SetToolOverride(1, EnumTool.Axe, 0.153f, -0.506f, -0.041f, -8f, -120f, 90f);
        SetToolOverride(1, EnumTool.Sword, 0.005f, 0.1f, -0.32f, -12f, -74f, -97f);
        SetToolOverride(1, EnumTool.Shovel, 0.279f, 0.253f, -0.255f, 0f, -80f, -97f);
        SetToolOverride(1, EnumTool.Hammer, -0.078f, -0.318f, -0.492f, 171f, -180f, -92f);
        SetToolOverride(1, EnumTool.Spear, 0.122f, 0.1f, 0.139f, 12f, -144.94057f, 100f);
        SetToolOverride(1, EnumTool.Bow, -0.641f, 0.296f, -0.181f, 0f, -266f, -90f);
        SetToolOverride(1, EnumTool.Shears, -0.323f, 0.273f, 0.191f, -4f, -183f, -85f);
        SetToolOverride(1, EnumTool.Hoe, -0.05f, -0.018f, -0.332f, -7f, -68f, -94f);
        SetToolOverride(1, EnumTool.Chisel, -0.324f, 0.219f, 0.246f, -11f, 180f, -90f);
        SetToolOverride(1, EnumTool.Scythe, -0.052f, 0.396f, -0.255f, 19f, 0f, -90f);
        SetToolOverride(1, EnumTool.Sling, -0.383f, 0.282f, 0.171f, -2f, 180f, -90f);
        SetToolOverride(1, EnumTool.Wrench, -0.398f, -0.452f, -0.415f, 177f, 190f, -92f);

        // Slot 3 (index 2)
        SetToolOverride(2, EnumTool.Pickaxe, -0.092f, -0.486f, 0.276f, -8f, -94f, 95f);
        SetToolOverride(2, EnumTool.Knife, -0.38f, 0.182f, -0.106f, -3f, 9f, -99f);
        SetToolOverride(2, EnumTool.Axe, 0.138f, -0.51f, 0.01f, -7f, -40f, 91f);
        SetToolOverride(2, EnumTool.Sword, -0.018f, 0.1f, 0.105000004f, -7f, -80f, -86f);
        SetToolOverride(2, EnumTool.Shovel, 0.133f, 0.259f, -0.081f, -2f, -38f, -88f);
        SetToolOverride(2, EnumTool.Hammer, -0.126f, -0.286f, -0.209f, 5f, 14.676397f, 91f);
        SetToolOverride(2, EnumTool.Spear, 0.027500011f, 0.248f, -0.246f, 28f, -2f, 91f);
        SetToolOverride(2, EnumTool.Bow, -0.617f, -0.309f, 0.176f, -4f, 83f, 88f);
        SetToolOverride(2, EnumTool.Shears, 0.022f, 0.302f, 0.191f, 2f, -93f, -86f);
        SetToolOverride(2, EnumTool.Hoe, -0.021f, -0.004f, 0.248f, -4f, -104f, -89f);
        SetToolOverride(2, EnumTool.Chisel, -0.352f, 0.165f, -0.238f, -17f, 0f, -93f);
        SetToolOverride(2, EnumTool.Scythe, 0.019f, 0.328f, 0.225f, 16f, 180f, -90f);
        SetToolOverride(2, EnumTool.Wrench, -0.378f, -0.466f, -0.161f, 2f, 0f, 86f);
        SetToolOverride(2, EnumTool.Saw, -0.101f, -0.449f, -0.161f, 2f, 0f, 86f);
        SetToolOverride(2, EnumTool.Sling, -0.387f, -0.235f, -0.161f, 2f, 0f, 86f);

        // Slot 4 (index 3)
        SetToolOverride(3, EnumTool.Pickaxe, 0.242f, -0.409f, 0.233f, -3f, -89f, 92f);
        SetToolOverride(3, EnumTool.Knife, -0.089f, 0.182f, -0.106f, -3f, 9f, -99f);
        SetToolOverride(3, EnumTool.Axe, -0.56f, -0.483f, -0.015f, 0f, 55f, 88f);
        SetToolOverride(3, EnumTool.Sword, 0.248f, 0.165f, 0.173f, 0f, -95f, -85f);
        SetToolOverride(3, EnumTool.Shovel, -0.112f, 0.562f, -0.044f, 34f, 22f, -80f);
        SetToolOverride(3, EnumTool.Hammer, -0.627f, -0.318f, -0.083f, 7f, 90f, 88f);
        SetToolOverride(3, EnumTool.Spear, -0.001f, 0.1f, -0.232f, 14f, 5f, 87f);
        SetToolOverride(3, EnumTool.Bow, -0.243f, -0.352f, 0.216f, -36f, 91f, 88f);
        SetToolOverride(3, EnumTool.Shears, -0.309f, 0.333f, 0.388f, 171f, -2f, 96f);
        SetToolOverride(3, EnumTool.Hoe, 0.262f, 0.065f, 0.148f, -3f, -88f, -86f);
        SetToolOverride(3, EnumTool.Chisel, -0.34f, 0.248f, 0.196f, -2f, 90f, -95f);
        SetToolOverride(3, EnumTool.Scythe, -0.009f, 0.382f, 0.151f, 155f, 0f, 90f);
        SetToolOverride(3, EnumTool.Sling, -0.566f, -0.28f, 0.239f, -5f, 90f, 90f);
        SetToolOverride(3, EnumTool.Wrench, -0.606f, -0.457f, 0.242f, 4f, 90f, 85f);
        SetToolOverride(3, EnumTool.Saw, -0.38f, -0.457f, -0.041f, -5f, 90f, 85f);
        // -------------------------
        // Item overrides (by slot)
        // -------------------------

        // Slot 1 (index 0)
        SetItemOverride(0, "lantern", -0.249f, -0.452f, 0.128f, -16f, 90f, 0f);

        // Slot 2 (index 1)
        SetItemOverride(1, "lantern", -0.734f, -0.28f, 0.156f, 23f, 90f, 0f);

        // Slot 3 (index 2)
        SetItemOverride(2, "lantern", -0.709f, -0.3f, -0.138f, 0f, 0f, -20f);

        // Slot 4 (index 3)
        SetItemOverride(3, "lantern", -0.198f, -0.489f, -0.181f, 0f, 0f, 15f);

        // The return value is never read by the constructor; reaching this line only means the
        // 4-slot table was applied.
        return true;

        // ----
        void SetToolOverride(int slot, EnumTool tool, float px, float py, float pz, float rx, float ry, float rz)
        {
            var dict = toolOverrides[slot] ?? (toolOverrides[slot] = new Dictionary<EnumTool, SlotTransform>());
            dict[tool] = new SlotTransform { PosX = px, PosY = py, PosZ = pz, RotXDeg = rx, RotYDeg = ry, RotZDeg = rz };
        }

        void SetItemOverride(int slot, string key, float px, float py, float pz, float rx, float ry, float rz)
        {
            var dict = itemOverrides[slot] ?? (itemOverrides[slot] = new Dictionary<string, SlotTransform>(StringComparer.Ordinal));
            dict[key] = new SlotTransform { PosX = px, PosY = py, PosZ = pz, RotXDeg = rx, RotYDeg = ry, RotZDeg = rz };
        }
    }

    // ------------------------------------------------------------------
    // Factory defaults helpers (used by ResetAllToDefault and ResetToolOverrideToDefault)
    // ------------------------------------------------------------------
    private void CaptureFactoryDefaults()
    {
        for (int i = 0; i < transforms.Length; i++)
        {
            factorySlotDefaults[i] = transforms[i];
        }

// Snapshot current override state (hardcoded defaults etc.) as factory defaults.
        for (int i = 0; i < toolOverrides.Length; i++)
        {
            var src = toolOverrides[i];
            if (src == null)
            {
                factoryToolOverrides[i] = null;
                continue;
            }

            // A new dictionary is made so the factory snapshot is a separate object from the live
            // override that the setters keep mutating.
            factoryToolOverrides[i] = new Dictionary<EnumTool, SlotTransform>(src);
        }

        for (int i = 0; i < itemOverrides.Length; i++)
        {
            var src = itemOverrides[i];
            if (src == null)
            {
                factoryItemOverrides[i] = null;
                continue;
            }

            // The ordinal comparer is passed again because the copy constructor does not otherwise
            // guarantee the same key comparison the live item dictionaries use.
            factoryItemOverrides[i] = new Dictionary<string, SlotTransform>(src, StringComparer.Ordinal);
        }
    }

    private void RestoreFactoryToolOverridesForSlot(int slotIndex)
    {
        var dict = factoryToolOverrides[slotIndex];
        if (dict == null)
        {
            toolOverrides[slotIndex] = null;
            return;
        }

        // The copy is made again on restore, so edits after a reset never write back into the
        // factory snapshot and a second reset still returns the original values.
        toolOverrides[slotIndex] = new Dictionary<EnumTool, SlotTransform>(dict);
    }

    private void RestoreFactoryItemOverridesForSlot(int slotIndex)
    {
        var dict = factoryItemOverrides[slotIndex];
        if (dict == null)
        {
            itemOverrides[slotIndex] = null;
            return;
        }

        itemOverrides[slotIndex] = new Dictionary<string, SlotTransform>(dict, StringComparer.Ordinal);
    }

    /// <summary>
    /// Collects every per-slot item override currently held in memory.
    /// </summary>
    public void CollectItemOverrides(List<(int slotIndex, string itemKey, SlotTransform transform)> target)
    {
        if (target == null) throw new ArgumentNullException(nameof(target));

        for (int slotIndex = 0; slotIndex < itemOverrides.Length; slotIndex++)
        {
            var dict = itemOverrides[slotIndex];
            if (dict == null) continue;

            foreach (var kv in dict)
            {
                // Keys stay in dictionary order within each slot, and slots are visited in
                // ascending order. The target list is added to rather than cleared first.
                if (string.IsNullOrEmpty(kv.Key)) continue;
                target.Add((slotIndex, kv.Key, kv.Value));
            }
        }
    }
}
