// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Any recipe the crafting calls hand to the collectibles.</summary>
    public interface IRecipeBase
    {
        AssetLocation Name { get; set; }
    }
}
