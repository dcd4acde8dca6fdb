// Stand-in for the host game's API.
using Vintagestory.API.Common;
namespace Vintagestory.GameContent
{
    /// <summary>A glass display case; height is the inner height (from the "height" attribute) an item may need.</summary>
    public class BlockDisplayCase : Block
    {
        public float height = 0.5f;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            height = Attributes?["height"].AsFloat(0.5f) ?? 0.5f;
        }
    }
}
