// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public enum EnumTransformFunction { IDENTICAL, LINEAR, QUADRATIC, LINEARREDUCE, SINUS, LINEARDOWNSLOW, QUADRATICREVERSE, IDENTITY, SMOOTHSTEP, QUADRATICREDUCE, PROGRESSIVE }
}
