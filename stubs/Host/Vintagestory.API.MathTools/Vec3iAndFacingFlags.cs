// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>A neighbour's offset and the face flags the ambient-occlusion test asks about.</summary>
    public class Vec3iAndFacingFlags
    {
    }
}
