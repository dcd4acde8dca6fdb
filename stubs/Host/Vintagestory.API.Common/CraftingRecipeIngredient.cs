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

        /// <summary>Whether the stack is of the ingredient's code (wildcards allowed) and, when checkStackSize, holds at least Quantity.</summary>
        public bool SatisfiesAsIngredient(ItemStack inputStack, bool checkStackSize = true)
        {
            if (inputStack?.Collectible?.Code == null || Code == null) return false;
            if (inputStack.Class != Type) return false;
            if (!inputStack.Collectible.WildCardMatch(Code)) return false;
            return !checkStackSize || inputStack.StackSize >= Quantity;
        }
    }
}
