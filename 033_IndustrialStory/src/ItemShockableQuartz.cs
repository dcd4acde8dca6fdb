using Vintagestory.API.Common;

namespace IndustrialStory;

/// <summary>
/// Shockable quartz item.
/// </summary>
public class ItemShockableQuartz : Item
{
}
