// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A reed or cattail block.</summary>
    public class BlockReeds : BlockPlant { }
}
