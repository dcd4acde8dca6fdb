// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>A value with the weight it has when blended with others.</summary>
    public class WeightedFloat
    {
        public float Value;
        public float Weight;

        public WeightedFloat() { }
        public WeightedFloat(float value, float weight) { Value = value; Weight = weight; }
    }
}
