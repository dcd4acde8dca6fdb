// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>One entry of a pan's drop table: the stack and the chance it drops per wash.</summary>
    public class PanningDrop : JsonItemStack
    {
        public NatFloat Chance;
    }
}
