// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public interface IRandom
    {
        int NextInt(int max);
        int NextInt();
        float NextFloat();
        double NextDouble();
    }
}
