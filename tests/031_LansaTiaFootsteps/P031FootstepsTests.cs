/*
 * Tests for a footsteps mod that plays walkback, walkleft and walkright animations. For the own
 * player these follow the held movement keys, and for a remote player they follow its motion. The
 * animations stop under the overhead camera or when the player is off the ground. xUnit builds a
 * fresh instance for each test, so every test gets its own host from the field initializer, and
 * Dispose removes the mod's Harmony patches afterwards.
 */
using System;
using HarmonyLib;
using LansaTia.Footsteps;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Common;
using Xunit;

namespace Tests.P031
{
    /// <summary>The part never unpatches, so each test removes its patch by the harmony id.</summary>
    public class P031FootstepsTests : IDisposable
    {
        readonly GameHost host = TestHost.Start(typeof(FootstepsModSystem), "031_LansaTiaFootsteps");

        public void Dispose()
        {
            host.Dispose();
            new Harmony("lansatia.footsteps").UnpatchAll("lansatia.footsteps");
        }

        /// <summary>
        /// Joins a player, then finds the client world's copy by name and marks it on the ground so
        /// walking animations can run.
        /// </summary>
        PlayerAnimationManager AnimatedPlayer(string name, out EntityPlayer entity)
        {
            host.Join(name);
            entity = Array.Find(host.Client.WorldImpl.AllPlayers, p => p.PlayerName == name).Entity;
            entity.OnGround = true;
            return (PlayerAnimationManager)entity.AnimManager;
        }

        [Fact]
        public void OwnPlayerWalksBackwardAndSidewaysFromHeldKeys()
        {
            // Bob is the first to join, so he is the client's own player and is steered through
            // PerformAction.
            var anims = AnimatedPlayer("Bob", out var bob);

            // Each key change is followed by one 50 ms frame before the animation state is read.
            host.Client.PerformAction(EnumEntityAction.Backward, true);
            host.Tick(50);
            Assert.True(anims.IsAnimationActive("walkback"));

            host.Client.PerformAction(EnumEntityAction.Backward, false);
            host.Client.PerformAction(EnumEntityAction.Left, true);
            host.Tick(50);
            Assert.False(anims.IsAnimationActive("walkback"));
            Assert.True(anims.IsAnimationActive("walkleft"));

            // Adding forward alongside left stops all three directional walks.
            host.Client.PerformAction(EnumEntityAction.Forward, true);
            host.Tick(50);
            Assert.False(anims.IsAnimationActive("walkback", "walkleft", "walkright"));
        }

        [Fact]
        public void RemotePlayerDirectionComesFromMotionAgainstYaw()
        {
            // Joining Bob first makes Ann a remote player on the client, so her direction comes
            // from Pos.Motion.
            AnimatedPlayer("Bob", out _);
            var anims = AnimatedPlayer("Ann", out var ann);

            // A motion of -0.05 on Z gives walkback, and 0.05 on X gives walkright.
            ann.Pos.Motion.Set(0, 0, -0.05);
            host.Tick(50);
            Assert.True(anims.IsAnimationActive("walkback"));

            ann.Pos.Motion.Set(0.05, 0, 0);
            host.Tick(50);
            Assert.True(anims.IsAnimationActive("walkright"));

            // A motion of 0.001 is too small to start any directional walk.
            ann.Pos.Motion.Set(0.001, 0, 0);
            host.Tick(50);
            Assert.False(anims.IsAnimationActive("walkback", "walkleft", "walkright"));
        }

        [Fact]
        public void OverheadCameraOrAirStopsDirectionalWalks()
        {
            var anims = AnimatedPlayer("Bob", out var bob);
            var camera = (ClientPlayer)host.Client.WorldImpl.Player;
            // Backward is held directly on the controls, so each check below changes only the
            // camera or ground state.
            bob.Controls.Backward = true;
            host.Tick(50);

            camera.CameraMode = EnumCameraMode.Overhead;
            host.Tick(50);
            Assert.False(anims.IsAnimationActive("walkback"));

            camera.CameraMode = EnumCameraMode.FirstPerson;
            host.Tick(50);
            bob.OnGround = false;
            host.Tick(50);
            Assert.False(anims.IsAnimationActive("walkback"));
        }
    }
}
