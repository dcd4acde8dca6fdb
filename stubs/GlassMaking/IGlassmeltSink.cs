// Replaces the outside glass-making plug-in GlassMaking: what a block entity implements to take poured molten glass.
using Vintagestory.API.Common;

namespace GlassMaking.Blocks
{
    public interface IGlassmeltSink
    {
        bool IsLiquid { get; }
        bool CanReceiveGlass(AssetLocation code, int amount);
        /// <summary>Takes what it can of <paramref name="amount"/> units and lowers it by that.</summary>
        void ReceiveGlass(EntityAgent byEntity, AssetLocation code, ref int amount, float temperature);
        void OnPourOver();
    }
}
