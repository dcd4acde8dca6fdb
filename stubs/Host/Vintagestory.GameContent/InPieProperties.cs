// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>How an ingredient goes into a pie (its "inPieProperties" attribute).</summary>
    public class InPieProperties
    {
        public string Texture;
        public EnumPiePartType PartType;
        public bool AllowMixing = true;
        /// <summary>The codes of fillings this one may be mixed with.</summary>
        public string[] MixingCodes = new string[0];
    }
}
