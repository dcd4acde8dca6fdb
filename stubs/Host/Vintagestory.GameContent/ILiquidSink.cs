// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A container stack liquid can be put into.</summary>
    public interface ILiquidSink
    {
        /// <summary>Puts up to desiredLitres of the liquid into the container stack; returns the items moved.</summary>
        float CapacityLitres { get; }
        /// <summary>Whether liquid may be poured into it while held.</summary>
        bool AllowHeldLiquidTransfer => true;
        float TransferSizeLitres { get; }
        int TryPutLiquid(ItemStack containerStack, ItemStack liquidStack, float desiredLitres);
    }
}
