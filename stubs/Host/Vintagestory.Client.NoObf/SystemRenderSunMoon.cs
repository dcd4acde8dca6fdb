// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;

namespace Vintagestory.Client.NoObf
{
    /// <summary>The client system that draws the sun and moon on one quad each 3D frame; the stand-in draws nothing and counts its frames.</summary>
    public class SystemRenderSunMoon
    {
        private ClientMain game;
        private MeshRef quadModel;
        /// <summary>The edge length in units of the sun and moon quad.</summary>
        public int ImageSize = 32;
        public int FramesRendered;

        public SystemRenderSunMoon(ClientMain game, MeshRef quadModel) { this.game = game; this.quadModel = quadModel; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnRenderFrame3D(float dt) => FramesRendered++;
    }
}
