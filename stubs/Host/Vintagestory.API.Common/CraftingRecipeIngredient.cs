// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>An ingredient of a recipe: an item or block code (wildcards allowed) and a quantity; a tool stays in the grid.</summary>
    public class CraftingRecipeIngredient : IRecipeIngredient
    {
        public EnumItemClass Type;
        public AssetLocation Code;
        public int Quantity = 1;
        public bool IsTool;
        /// <summary>The stack the code resolved to (Resolve).</summary>
        public ItemStack ResolvedItemStack;
        public ItemStack ResolvedItemstack { get => ResolvedItemStack; set => ResolvedItemStack = value; }
        /// <summary>Attributes the ingredient's stack must carry (e.g. a tool mode).</summary>
        public Vintagestory.API.Datastructures.JsonObject RecipeAttributes;

        AssetLocation IRecipeIngredient.Code { get => Code; set => Code = value; }
        int IRecipeIngredient.Quantity { get => Quantity; set => Quantity = value; }

        /// <summary>Looks the code up in the world; false when no such item or block exists.</summary>
        public bool Resolve(IWorldAccessor world, string sourceForErrorLogging)
        {
            CollectibleObject collectible = Type == EnumItemClass.Block ? world.GetBlock(Code) : world.GetItem(Code);
            ResolvedItemStack = collectible == null ? null : new ItemStack(collectible, Quantity);
            return ResolvedItemStack != null;
        }
    }
}
