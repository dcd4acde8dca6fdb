// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A pot holding cooked servings.</summary>
    public class BlockCookedContainerBase : BlockContainer
    {
        /// <summary>Serves one serving of the pot's meal into the empty meal container (a bowl) in bowlSlot; false when the pot is empty or the target can't take it.</summary>
        public bool ServeIntoStack(Vintagestory.API.Common.ItemSlot bowlSlot, Vintagestory.API.Common.ItemSlot potSlot, Vintagestory.API.Common.IWorldAccessor world)
        {
            var pot = potSlot?.Itemstack;
            var bowl = bowlSlot?.Itemstack;
            if (pot == null || bowl?.Block is not IBlockMealContainer meal || meal.GetNonEmptyContents(world, bowl)?.Length > 0) return false;
            float servings = pot.Attributes.GetFloat("quantityServings");
            if (servings <= 0) return false;
            meal.SetContents(pot.Attributes.GetString("recipeCode"), bowl, GetNonEmptyContents(world, pot), System.Math.Min(1, servings));
            pot.Attributes.SetFloat("quantityServings", System.Math.Max(0, servings - 1));
            potSlot.MarkDirty();
            bowlSlot.MarkDirty();
            return true;
        }
    }
}
