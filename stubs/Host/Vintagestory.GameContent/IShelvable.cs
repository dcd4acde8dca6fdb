// Stand-in for the host game's API.
using Vintagestory.API.Common;
namespace Vintagestory.GameContent
{
    /// <summary>An item that tells how it sits on a shelf.</summary>
    public interface IShelvable
    {
        ModelTransform GetOnShelfTransform(ItemStack stack);
    }
}
