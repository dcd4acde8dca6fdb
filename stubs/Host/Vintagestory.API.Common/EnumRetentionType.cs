// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>What a block face holds in a room: heat or sound.</summary>
    public enum EnumRetentionType
    {
        Heat,
        Sound
    }
}
