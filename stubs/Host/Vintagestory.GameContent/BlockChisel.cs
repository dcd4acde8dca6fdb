// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The block of a chiselled block (its block entity is a BlockEntityChisel).</summary>
    public class BlockChisel : Block
    {
    }
}
