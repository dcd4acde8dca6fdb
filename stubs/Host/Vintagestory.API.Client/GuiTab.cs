// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>One tab of a vertical tab column: its name, a number the dialog gives it, and whether it is the selected one.</summary>
    public class GuiTab
    {
        public string Name;
        public int DataInt;
        public double PaddingTop;
        public bool Active;
    }
}
