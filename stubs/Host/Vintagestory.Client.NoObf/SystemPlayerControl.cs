// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;

namespace Vintagestory.Client.NoObf
{
    /// <summary>The client system that turns held keys into the own player's controls, once per client tick.</summary>
    public class SystemPlayerControl
    {
        private ClientMain game;

        public SystemPlayerControl(ClientMain game) { this.game = game; }

        /// <summary>The jump control (the mount's while mounted) follows the Space key.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameTick(float dt)
        {
            var player = game.EntityPlayer;
            if (player == null) return;
            var controls = player.MountedOn == null ? player.Controls : player.MountedOn.Controls;
            if (controls != null) controls.Jump = game.IsKeyDown(GlKeys.Space);
        }
    }
}
