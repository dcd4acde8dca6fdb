// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.GameContent
{
    /// <summary>The item transform editor; mods add their own transforms to extraTransforms.</summary>
    public class GuiDialogTransformEditor
    {
        public static List<TransformConfig> extraTransforms = new List<TransformConfig>();
    }
}
