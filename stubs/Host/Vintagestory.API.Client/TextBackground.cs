// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>The box drawn behind a text texture.</summary>
    public class TextBackground
    {
        public int HorPadding;
        public int VerPadding;
        public double[] FillColor;
    }
}
