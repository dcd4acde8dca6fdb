// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumHandHandling { NotHandled, Default = NotHandled, Handled, PreventDefault, PreventDefaultAnimation, PreventDefaultAction }
}
