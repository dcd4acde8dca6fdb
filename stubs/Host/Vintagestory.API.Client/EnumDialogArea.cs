// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public enum EnumDialogArea { None, LeftTop, LeftMiddle, LeftBottom, LeftFixed, CenterTop, CenterMiddle, CenterBottom, CenterFixed, RightTop, RightMiddle, RightBottom, RightFixed, FixedTop, FixedMiddle, FixedBottom, LeftAlign, CenterAlign, RightAlign }
    /// <summary>
    /// ElementSizing here lacks the game's PercentualSubtractFixed member.
    /// </summary>
    public enum ElementSizing { Fixed, Percentual, FitToChildren }
    public enum EnumButtonStyle { None, MainMenu, Normal, Small }
    public enum EnumTextOrientation { Left, Right, Center, Justify }
    public enum EnumDialogType { Dialog, HUD }
}
