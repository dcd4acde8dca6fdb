// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>The shape a firepit takes for what sits in it.</summary>
    public enum EnumFirepitModel { Normal, Spit, Wide }
}
