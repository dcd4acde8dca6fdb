// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Lets a listener change an entity's shape before its mesh is built.</summary>
    public delegate void OnEntityShapeTesselationDelegate(ref Shape entityShape, string shapePathForLogging);
}
