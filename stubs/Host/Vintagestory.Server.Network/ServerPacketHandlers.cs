// Stand-in for the host game's API.
namespace Vintagestory.Server.Network
{
    /// <summary>The namespace of the server's packet handling, which parts name in using directives; no part calls into it.</summary>
    public static class ServerPacketHandlers
    {
    }
}
