// Stand-in for the host game's API.
using System.Runtime.CompilerServices;

namespace Vintagestory.Client
{
    /// <summary>The client renderer's base; the stand-in's RenderAPI derives from it.</summary>
    public class RenderAPIBase
    {
        /// <summary>Set where the third-person camera is pushed against a wall.</summary>
        public bool CameraStuckValue;

        /// <summary>Whether the camera is stuck against a wall (the game then blocks some player actions).</summary>
        public bool CameraStuck
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return CameraStuckValue; }
        }
    }
}
