// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>How shiny a face is drawn.</summary>
    public enum EnumReflectiveMode { None, Weak, Medium, Strong, Sparkly, Mild, Max }
}
