// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumAppSide { Server = 1, Client = 2, Universal = 3 }

    public static class EnumAppSideExtensions
    {
        public static bool IsServer(this EnumAppSide side) => (side & EnumAppSide.Server) != 0;
        public static bool IsClient(this EnumAppSide side) => (side & EnumAppSide.Client) != 0;
        public static bool IsUniversal(this EnumAppSide side) => side == EnumAppSide.Universal;
    }
}
