// Stand-in for the host game's API.
namespace Vintagestory.Client.NoObf
{
    /// <summary>The client's settings that parts read.</summary>
    public class ClientSettings
    {
        /// <summary>How far the client sees, in blocks.</summary>
        public static int ViewDistance { get; set; } = 256;
    }
}
