// Stand-in for the host game's API.
using System.Text;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A pie: a meal block whose contents are crust and fillings.</summary>
    public class BlockPie : BlockMeal
    {
        private static readonly string[] TopCrustTypes = { "full", "square", "diagonal" };

        /// <summary>The pie's baking state variant: raw, partbaked, perfect, charred.</summary>
        public string State => Variant["state"];

        /// <summary>The pie's top crust kind ("full" when unset).</summary>
        public static string GetTopCrustType(ItemStack pieStack) => pieStack?.Attributes?.GetString("topCrustType") ?? "full";

        /// <summary>Sets the next top crust kind on the pie stack and returns it.</summary>
        public static ItemStack CycleTopCrustType(ItemStack pieStack)
        {
            int index = System.Array.IndexOf(TopCrustTypes, GetTopCrustType(pieStack));
            pieStack.Attributes.SetString("topCrustType", TopCrustTypes[(index + 1) % TopCrustTypes.Length]);
            return pieStack;
        }

        /// <summary>The food category of a filling stack.</summary>
        public static EnumFoodCategory FillingFoodCategory(ItemStack stack) => stack?.Collectible?.NutritionProps?.FoodCategory ?? EnumFoodCategory.Unknown;
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }
}
