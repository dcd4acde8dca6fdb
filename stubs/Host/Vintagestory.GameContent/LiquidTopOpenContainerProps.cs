// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A top-open liquid container's settings from its "liquidContainerProps" attribute.</summary>
    public class LiquidTopOpenContainerProps
    {
        public float LiquidMaxYTranslate;
        public float LiquidYTranslatePerLitre;
        public string ViewShapeCode;
    }
}
