/*
 * Holds a versioned set of slot transforms: one base transform per slot, plus per-slot overrides
 * keyed either by a tool name string or by an item key string. Every collection defaults to an
 * empty array or list rather than null.
 */
namespace Toolbelt;

public sealed class ToolbeltSlotTransformConfig
{
    public int Version { get; set; } = 2;

    public ToolbeltSlotTransformManager.SlotTransform[] SlotTransforms { get; set; } = System.Array.Empty<ToolbeltSlotTransformManager.SlotTransform>();

    public System.Collections.Generic.List<ToolbeltSlotTransformToolOverrideEntry> ToolOverrides { get; set; } =
        new();

    public System.Collections.Generic.List<ToolbeltSlotTransformItemOverrideEntry> ItemOverrides { get; set; } =
        new();
}

public sealed class ToolbeltSlotTransformToolOverrideEntry
{
    public int SlotIndex { get; set; }

    /// <summary>
    /// Defaults to an empty string, not null, as Key does in the item entry.
    /// </summary>
    public string Tool { get; set; } = "";

    public ToolbeltSlotTransformManager.SlotTransform Transform { get; set; }
}

public sealed class ToolbeltSlotTransformItemOverrideEntry
{
    public int SlotIndex { get; set; }

    public string Key { get; set; } = "";

    public ToolbeltSlotTransformManager.SlotTransform Transform { get; set; }
}
