// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;

namespace Vintagestory.Client.NoObf
{
    /// <summary>The client system that turns held keys into the own player's controls, once per client tick.</summary>
    public class SystemPlayerControl
    {
        private ClientMain game;
        /// <summary>The key codes of the movement controls, from the hotkeys' default mappings.</summary>
        private int forwardKey = (int)GlKeys.W, backwardKey = (int)GlKeys.S, leftKey = (int)GlKeys.A, rightKey = (int)GlKeys.D;
        private int sneakKey = (int)GlKeys.ShiftLeft, sprintKey = (int)GlKeys.ControlLeft, jumpKey = (int)GlKeys.Space;
        private int sittingKey = (int)GlKeys.G, ctrlKey = (int)GlKeys.ControlLeft, shiftKey = (int)GlKeys.ShiftLeft;

        public SystemPlayerControl(ClientMain game) { this.game = game; }

        /// <summary>The jump control (the mount's while mounted) follows the jump key (Space).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameTick(float dt)
        {
            var player = game.EntityPlayer;
            if (player == null) return;
            var controls = player.MountedOn == null ? player.Controls : player.MountedOn.Controls;
            if (controls != null) controls.Jump = game.IsKeyDown((GlKeys)jumpKey);
        }
    }
}
