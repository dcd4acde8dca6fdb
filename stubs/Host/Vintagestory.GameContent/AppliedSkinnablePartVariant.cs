// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>The variant chosen for a skin part.</summary>
    public class AppliedSkinnablePartVariant : SkinnablePartVariant
    {
        public string PartCode;
    }
}
