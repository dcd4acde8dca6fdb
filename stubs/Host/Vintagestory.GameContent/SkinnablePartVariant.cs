// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    public class SkinnablePartVariant
    {
        public string Code;
        public string Category = "standard";
        /// <summary>The colour shown in a colour picker.</summary>
        public int Color;
    }
}
