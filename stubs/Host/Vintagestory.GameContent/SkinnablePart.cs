// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A part of a player's skin that can be chosen (hair, eyes ...), with its variants.</summary>
    public class SkinnablePart
    {
        public string Code;
        public EnumSkinnableType Type;
        public bool UseDropDown;
        /// <summary>The dialog starts a new column after this part.</summary>
        public bool Colbreak;
        public SkinnablePartVariant[] Variants = new SkinnablePartVariant[0];
    }
}
