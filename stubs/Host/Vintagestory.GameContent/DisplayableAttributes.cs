// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
namespace Vintagestory.GameContent
{
    /// <summary>How an item shows on one display category (its "displayable" attribute per category): size in voxels, stacking category, behavior and transform.</summary>
    public class DisplayableAttributes
    {
        public Size3f Size;
        public string Category;
        public EnumDisplayableBehavior Behavior;
        public ModelTransform Transform;
    }
}
