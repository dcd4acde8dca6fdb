// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumHand { Left = 0, Right = 1 }
}
