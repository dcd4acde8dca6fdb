// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A pot that cooks a meal from the ingredients in a firepit's cooking slots.</summary>
    public class BlockCookingContainer : BlockContainer, IInFirepitRendererSupplier
    {
        /// <summary>Nothing is drawn in the stand-in.</summary>
        public virtual IInFirepitRenderer GetRendererWhenInFirepit(ItemStack stack, BlockEntityFirepit firepit, bool forOutputSlot) => null;
        public virtual EnumFirepitModel GetDesiredFirepitModel(ItemStack stack, BlockEntityFirepit firepit, bool forOutputSlot) => EnumFirepitModel.Wide;
    }
}
