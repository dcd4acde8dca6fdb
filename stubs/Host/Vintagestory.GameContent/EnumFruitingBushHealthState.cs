// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    public enum EnumFruitingBushHealthState { Healthy }
}
