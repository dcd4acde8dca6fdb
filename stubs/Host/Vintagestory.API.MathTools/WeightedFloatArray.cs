// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>An array value (e.g. a colour) with the weight it has when blended with others.</summary>
    public class WeightedFloatArray
    {
        public float[] Value;
        public float Weight;

        public WeightedFloatArray() { }
        public WeightedFloatArray(float[] value, float weight) { Value = value; Weight = weight; }
    }
}
