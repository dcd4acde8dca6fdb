// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
namespace Vintagestory.GameContent
{
    /// <summary>How a plant shows in a plant container (its "plantContainable" attribute).</summary>
    public class PlantContainerProps
    {
        public CompositeShape Shape;
        public Dictionary<string, CompositeTexture> Textures;
        public ModelTransform Transform;
        public bool RandomRotate = true;
    }
}
