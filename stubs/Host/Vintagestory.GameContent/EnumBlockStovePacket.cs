// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>Packet ids of stove-like block entities (firepit, oven ...).</summary>
    public enum EnumBlockStovePacket { OpenGUI = 1000, CloseGUI = 1001, UpdateGUI = 1002 }
}
