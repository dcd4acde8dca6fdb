/*
 * Drives the charged jump mod through a test host that runs a client and a server together. Each
 * test starts the host, and may first write a ChargedJumpConfig.json into the host's ModConfig
 * folder. It then joins one player, presses and releases the key code with Key, and advances time
 * with Tick. The assertions read the client entity's vertical and forward motion and the animation
 * state on both the client and the server entity, so a test can see whether the animations reach
 * the server side.
 */
using System.IO;
using ChargedJumpMod;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Xunit;

namespace Tests.P012
{
    public class P012ChargedJumpTests
    {
        const string Part = "012_ChargedJumpMod";
        const int Space = 51;

        static GameHost Start(string config = null) => TestHost.Start(typeof(ChargedJump), Part, host =>
        {
            // With config null nothing is written, and the tests rely on the mod's defaults.
            if (config == null) return;
            var dir = Directory.CreateDirectory(Path.Combine(host.DataPath, "ModConfig")).FullName;
            File.WriteAllText(Path.Combine(dir, "ChargedJumpConfig.json"), config);
        });

        /// <summary>
        /// Returns the same player twice: the client's own entity, whose controls the tests set,
        /// and the server's entity, which shows what the server side sees.
        /// </summary>
        static (EntityPlayer me, EntityPlayer onServer) Join(GameHost host)
        {
            var sp = host.Join("Jumper");
            return (host.Client.WorldImpl.Player.Entity, sp.Entity);
        }

        /// <summary>
        /// The key events carry only the key code; the tests expect the mod to start charging on
        /// down and jump on up.
        /// </summary>
        static void Key(GameHost host, bool down)
        {
            if (down) host.Client.EventImpl.TriggerKeyDown(new KeyEvent { KeyCode = Space });
            else host.Client.EventImpl.TriggerKeyUp(new KeyEvent { KeyCode = Space });
        }

        [Fact]
        public void HoldingSpaceWhileSneakingChargesAHigherJumpUpToTheCap()
        {
            using var host = Start();
            var (me, onServer) = Join(host);
            me.Controls.Sneak = true;

            Key(host, true);
            Assert.True(me.AnimManager.IsAnimationActive("chargingjump"));
            Assert.True(onServer.AnimManager.IsAnimationActive("chargingjump"));
            host.Tick(2000);
            Key(host, false);

            // A two-second hold expects the default cap, base 0.08 plus 0.15, so holding longer
            // adds nothing.
            Assert.Equal(0.08 + 0.15, me.Pos.Motion.Y, 4);
            Assert.False(me.AnimManager.IsAnimationActive("chargingjump"));
            Assert.False(onServer.AnimManager.IsAnimationActive("chargingjump"));
            Assert.True(onServer.AnimManager.IsAnimationActive("chargedjump"));
        }

        [Fact]
        public void ASprintTapJumpsWithThirtyPercentAndPushesForwardAfterTheDelay()
        {
            using var host = Start();
            var (me, _) = Join(host);
            me.Controls.Sprint = true;
            me.Controls.Forward = true;

            Key(host, true);
            Assert.True(me.AnimManager.IsAnimationActive("chargingjumpsprint"));
            Key(host, false);
            // A sprint tap expects 0.08 plus 0.045 times 0.8, that is 0.116 upward motion.
            Assert.Equal(0.08 + 0.045 * 0.8, me.Pos.Motion.Y, 4);
            // At 130 ms the forward push has not begun, so Z is still zero. After a further 1200
            // ms, Z is expected just under 0.054 and X stays zero.
            host.Tick(130);
            Assert.Equal(0, me.Pos.Motion.Z);
            host.Tick(1200);
            Assert.InRange(me.Pos.Motion.Z, 0.054 - 0.001, 0.054);
            Assert.Equal(0, me.Pos.Motion.X, 6);
        }

        [Fact]
        public void TheJumpAnimationStopsOnLandingOrOnALedgeGrab()
        {
            using var host = Start();
            var (me, onServer) = Join(host);
            me.Controls.Sneak = true;
            me.OnGround = true;

            Key(host, true);
            Key(host, false);
            host.Tick(100);
            Assert.True(me.AnimManager.IsAnimationActive("chargedjump"));
            me.OnGround = false;
            host.Tick(100);
            Assert.True(me.AnimManager.IsAnimationActive("chargedjump"));
            me.OnGround = true;
            host.Tick(100);
            Assert.False(me.AnimManager.IsAnimationActive("chargedjump"));
            Assert.False(onServer.AnimManager.IsAnimationActive("chargedjump"));

            // Motion is reset so that the second jump starts from rest; the ledge-hanging watched
            // attribute alone is then expected to end the animation.
            me.Pos.Motion.Y = 0;
            Key(host, true);
            Key(host, false);
            me.WatchedAttributes.SetBool("catchledge:hanging", true);
            host.Tick(100);
            Assert.False(me.AnimManager.IsAnimationActive("chargedjump"));
        }

        [Fact]
        public void TheConfiguredChargeRateAndCapApply()
        {
            using var host = Start("{\"maxCharge\":0.3,\"chargeRate\":0.1,\"enableSprintJump\":true}");
            var (me, _) = Join(host);
            me.Controls.Sneak = true;

            Key(host, true);
            host.Tick(40);
            Key(host, false);
            // With chargeRate 0.1 and maxCharge 0.3, a 40 ms hold is expected to add 0.2, while a
            // 200 ms hold stops at the 0.3 cap.
            Assert.Equal(0.08 + 0.2, me.Pos.Motion.Y, 4);

            me.Pos.Motion.Y = 0;
            Key(host, true);
            host.Tick(200);
            Key(host, false);
            Assert.Equal(0.08 + 0.3, me.Pos.Motion.Y, 4);
        }

        [Fact]
        public void TheGamesSprintJumpIsClearedUnlessSneaking()
        {
            using var host = Start();
            var (me, _) = Join(host);
            // Confirms that the mod patched SystemPlayerControl.OnGameTick. The raw key state is
            // set directly instead of sending a key event, so the game's own jump input path is
            // what gets tested.
            Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(typeof(SystemPlayerControl), nameof(SystemPlayerControl.OnGameTick))));
            host.Client.InputImpl.KeyboardKeyStateRaw[Space] = true;
            me.Controls.Sprint = true;
            me.Controls.Forward = true;

            // Sprinting forward without sneak, the patched tick is expected to clear Jump; once
            // sneak is added, the game's Jump stays set.
            host.Tick(50);
            Assert.False(me.Controls.Jump);

            me.Controls.Sneak = true;
            host.Tick(50);
            Assert.True(me.Controls.Jump);
        }
    }
}
