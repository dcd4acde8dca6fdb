// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A container stack liquid can be taken from.</summary>
    public interface ILiquidInterface
    {
        /// <summary>The liquid in the container stack, not taken out.</summary>
        ItemStack GetContent(ItemStack containerStack);
    }

    public interface ILiquidSource : ILiquidInterface
    {
        /// <summary>How many litres one pour moves.</summary>
        float TransferSizeLitres { get; }
        float CapacityLitres { get; }
        /// <summary>Whether liquid may be poured from it while held.</summary>
        bool AllowHeldLiquidTransfer => true;
        /// <summary>Takes up to quantityItems of the liquid out of the container stack.</summary>
        ItemStack TryTakeContent(ItemStack containerStack, int quantityItems);
    }
}
