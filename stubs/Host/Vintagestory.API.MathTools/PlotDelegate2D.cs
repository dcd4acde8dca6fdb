// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public delegate void PlotDelegate2D(int x, int z);
}
