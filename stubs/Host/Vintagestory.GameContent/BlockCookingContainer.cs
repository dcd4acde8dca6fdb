// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A pot that cooks a meal from the ingredients in a firepit's cooking slots.</summary>
    public class BlockCookingContainer : BlockContainer, IInFirepitRendererSupplier
    {
        /// <summary>Nothing is drawn in the stand-in.</summary>
        public virtual IInFirepitRenderer GetRendererWhenInFirepit(ItemStack stack, BlockEntityFirepit firepit, bool forOutputSlot) => null;
        /// <summary>What cooking the ingredients would give; the stand-in knows no meal recipes, so null.</summary>
        public string GetOutputText(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot) => null;
        public virtual EnumFirepitModel GetDesiredFirepitModel(ItemStack stack, BlockEntityFirepit firepit, bool forOutputSlot) => EnumFirepitModel.Wide;
    }
}
