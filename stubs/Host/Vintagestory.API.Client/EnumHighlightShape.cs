// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public enum EnumHighlightShape { Arbitrary, Cube, Cylinder, Ball, Cubes }
}
