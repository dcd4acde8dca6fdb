// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A container block (chest, crate) whose type is a variant.</summary>
    public class BlockGenericTypedContainer : Block
    {
    }
}
