// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Any recipe ingredient: an item or block code and a quantity.</summary>
    public interface IRecipeIngredient
    {
        AssetLocation Code { get; set; }
        int Quantity { get; set; }
    }
}
