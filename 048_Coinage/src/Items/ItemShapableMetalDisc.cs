using Vintagestory.API.Common;

namespace Coinage.Items;

/// <summary>
/// A metal disc item that can be shaped; ground storage holding one is drawn by <see cref="BlockEntityRenderers.GroundStorageCoinStackRenderer"/>.
/// </summary>
internal abstract class ItemShapableMetalDisc : Item
{
}
