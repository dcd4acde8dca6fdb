// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumFoodCategory { NoNutrition = -1, Fruit = 0, Vegetable = 1, Protein = 2, Grain = 3, Dairy = 4, Unknown = 5 }
}
