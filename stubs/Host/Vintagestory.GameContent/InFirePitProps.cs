// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>How an item is shown sitting in a firepit.</summary>
    public class InFirePitProps
    {
        public ModelTransform Transform;
        public EnumFirepitModel UseFirepitModel;
    }
}
