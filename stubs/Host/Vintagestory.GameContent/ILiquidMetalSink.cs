// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A block entity that molten metal can be poured into (a mold).</summary>
    public interface ILiquidMetalSink
    {
        bool CanReceiveAny { get; }
        bool CanReceive(ItemStack metal);
        void BeginFill(Vec3d hitPosition);
        /// <summary>Takes what it can of <paramref name="amount"/> units and lowers it by that.</summary>
        void ReceiveLiquidMetal(ItemStack metal, ref int amount, float temperature);
        void OnPourOver();
        bool IsLiquid { get; }
    }
}
