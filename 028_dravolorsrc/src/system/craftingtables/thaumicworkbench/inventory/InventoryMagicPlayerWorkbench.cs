/*
 * The magic workbench's crafting inventory: a 3×3 grid (slots 0-8) and an output slot (9). After
 * the grid changes, FindMatchingRecipe looks through the "dravolorworkbenchrecipes" registry for a
 * recipe whose ingredients the filled grid slots supply, and shows its output.
 */
using System.Linq;
using Vintagestory.API.Common;

namespace dravolor.src.system.craftingtables.thaumicworkbench.inventory;

public class InventoryMagicPlayerWorkbench : InventoryGeneric
{
    public const int GridSlots = 9;
    public const int OutputSlot = 9;

    /// <summary>
    /// The recipe the grid matches now, or null.
    /// </summary>
    public GridRecipe MatchingRecipe { get; private set; }

    public InventoryMagicPlayerWorkbench(string inventoryID, ICoreAPI api) : base(GridSlots + 1, inventoryID, api) { }

    public void FindMatchingRecipe()
    {
        MatchingRecipe = null;
        ItemSlot[] grid = Enumerable.Range(0, GridSlots).Select(i => this[i]).ToArray();
        var filled = grid.Where(s => !s.Empty).ToList();
        var recipes = Api?.RegisterRecipeRegistry<RecipeRegistryGeneric<GridRecipe>>("dravolorworkbenchrecipes").Recipes;
        if (filled.Count > 0 && recipes != null)
        {
            MatchingRecipe = recipes.FirstOrDefault(r =>
                r.ResolvedIngredients != null
                && r.ResolvedIngredients.Count(i => i != null) == filled.Count
                && filled.All(s => r.IngredientFor(s.Itemstack) is GridRecipeIngredient ing && s.Itemstack.StackSize >= ing.Quantity));
        }
        this[OutputSlot].Itemstack = MatchingRecipe?.Output?.ResolvedItemstack?.Clone();
        this[OutputSlot].MarkDirty();
    }
}
