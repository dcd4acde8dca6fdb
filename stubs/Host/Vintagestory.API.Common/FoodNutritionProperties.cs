// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>What eating a collectible gives.</summary>
    public class FoodNutritionProperties
    {
        public EnumFoodCategory FoodCategory;
        public float Satiety;
        public float Health;
        /// <summary>What is left after eating (e.g. a bowl), given back to the eater.</summary>
        public JsonItemStack EatenStack;
    }
}
