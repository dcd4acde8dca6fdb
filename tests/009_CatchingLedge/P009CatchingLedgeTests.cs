/*
 * Drives the ledge-catch client mod through a test host. Each test builds a Session, which starts
 * the mod and joins a player. The Session then places one granite block as a ledge in the client
 * world and leaves the player airborne in front of it. Tests press the catch hotkey, write raw key
 * states and tick the host. They read the outcome from watched attributes, position, motion,
 * camera shake, chat lines and animation managers. Config files written in the beforeStart
 * callback switch to hold mode or change settings before the mod loads. Dispose lands the player,
 * leaves the world and removes the mod's Harmony patches so none carry into the next test.
 */
using System;
using System.IO;
using CatchingLedge;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P009
{
    public class P009CatchingLedgeTests
    {
        /// <summary>A started host with the client's own player airborne, facing +Z, one block short of a ledge whose top is at y 122.</summary>
        sealed class Session : IDisposable
        {
            public readonly GameHost Host;
            public readonly ServerPlayer Server;
            /// <summary>
            /// The client's own entity; Server is the same player on the server side, used where a
            /// test checks what the server mirrors.
            /// </summary>
            public readonly EntityPlayer Me;

            /// <summary>
            /// At the default 120.5 a press latches at once, while 120.2 only starts a wait.
            /// beforeStart runs before the mod starts, so any config file it writes is what the mod
            /// loads.
            /// </summary>
            public Session(double y = 120.5, Action<GameHost> beforeStart = null)
            {
                Host = TestHost.Start(typeof(CatchingLedgeModSystem), "009_CatchingLedge", beforeStart);
                Server = Host.Join("Climber");
                Host.Tick(50);
                // One full unit cube of collision makes the block solid from y 121 to 122, so its
                // top face is the ledge.
                var stone = Host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), CollisionBoxes = new[] { new Cuboidf(0, 0, 0, 1, 1, 1) } });
                // Only the client world gets the ledge, one block along +Z, which yaw 0 below
                // faces.
                Host.Client.World.BlockAccessor.SetBlock(stone.BlockId, new BlockPos(512000, 121, 512001));
                Me = Host.Client.WorldImpl.Player.Entity;
                Me.Pos.SetPos(512000.5, y, 512000.5);
                Me.Pos.Yaw = 0;
                // Leaving the player airborne lets a catch happen; setting OnGround true later
                // ends a hang or a wait, which Dispose relies on.
                Me.OnGround = false;
            }

            /// <summary>
            /// The hang is read from a watched attribute on the entity, the same place the wait
            /// flag "catchledge:grabbing" lives.
            /// </summary>
            public bool Hanging => Me.WatchedAttributes.GetBool("catchledge:hanging");
            /// <summary>
            /// One press of the catchledge hotkey; no test checks its return value.
            /// </summary>
            public bool Catch() => Host.Client.InputImpl.Press("catchledge");
            /// <summary>
            /// Writes the raw held state by key code; the following ticks see the key held until it
            /// is written false again.
            /// </summary>
            public void Key(GlKeys key, bool down) => Host.Client.InputImpl.KeyboardKeyStateRaw[(int)key] = down;

            public void Dispose()
            {
                // Landing ends any hang or wait, and leaving the world resets the part's client state, as in the game.
                Me.OnGround = true;
                Host.Tick(50);
                Host.Client.EventImpl.TriggerLeaveWorld();
                Host.Dispose();
                // Harmony patches stay on the process's methods after the host is gone, so this id
                // is unpatched or later tests would run with them.
                new Harmony("catchledge.alwaysifp").UnpatchAll("catchledge.alwaysifp");
            }
        }

        [Fact]
        public void CatchKeyLatchesOntoALedgeAtEyeLevelAndHoldsThePlayerThere()
        {
            using var s = new Session();
            s.Catch();
            Assert.True(s.Hanging);
            s.Host.Tick(50);
            // 0.2 is the shake when no client config sets CameraShake; the last test sets 0.5.
            Assert.Equal(0.2f, s.Host.Client.WorldImpl.CameraShake, 3);
            // Lowering the player 0.05, as a fall would; the next tick puts Y back to exactly
            // 120.5.
            s.Me.Pos.Y -= 0.05;
            s.Host.Tick(50);
            Assert.Equal(120.5, s.Me.Pos.Y, 6);

            // Landing ends the hang.
            s.Me.OnGround = true;
            s.Host.Tick(50);
            Assert.False(s.Hanging);
        }

        [Fact]
        public void CatchBelowTheLedgeWaitsUntilTheEyesReachItsTop()
        {
            // At 120.2 the press only sets the grabbing flag, and a tick at that height still does
            // not latch.
            using var s = new Session(y: 120.2);
            s.Catch();
            Assert.False(s.Hanging);
            Assert.True(s.Me.WatchedAttributes.GetBool("catchledge:grabbing"));
            s.Host.Tick(50);
            Assert.False(s.Hanging);
            // Rising to 120.4 lets the next tick latch, and the grabbing flag is cleared as the
            // hang begins.
            s.Me.Pos.Y = 120.4;
            s.Host.Tick(50);
            Assert.True(s.Hanging);
            Assert.False(s.Me.WatchedAttributes.GetBool("catchledge:grabbing"));
        }

        [Fact]
        public void CatchIsRefusedWhileCrawlingOrWithAnItemInHand()
        {
            using var s = new Session();
            // The crawl flag is raised only around the first press, so each refusal is tested
            // alone.
            s.Me.WatchedAttributes.SetBool("crawlanddive:crawling", true);
            s.Catch();
            s.Me.WatchedAttributes.SetBool("crawlanddive:crawling", false);
            // A stick in the active hotbar slot fills a hand; with the server setting at its
            // default this refuses the catch.
            s.Host.Client.WorldImpl.Player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(s.Host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stick") }));
            s.Catch();
            Assert.False(s.Hanging);
            // Exact equality shows each refused press printed one line and nothing else was
            // printed.
            Assert.Equal(new[] { "can't catch while crawling", "free both hands to grab" }, s.Host.Client.ChatLines);
        }

        [Fact]
        public void ForwardClimbsUpAndBackWithJumpLeapsAwayFromTheWall()
        {
            using var s = new Session();
            s.Catch();
            s.Host.Tick(50);
            // Holding forward for 100 ms climbs: 0.05 up and 0.05 along +Z, toward the wall.
            s.Key(GlKeys.W, true);
            s.Host.Tick(100);
            Assert.Equal(0.05, s.Me.Pos.Motion.Y, 6);
            Assert.Equal(0.05, s.Me.Pos.Motion.Z, 6);

            // Releasing forward near the ledge top hangs again.
            s.Key(GlKeys.W, false);
            s.Host.Tick(50);
            // Zero vertical motion after release shows the player hangs again instead of climbing
            // on.
            Assert.Equal(0, s.Me.Pos.Motion.Y);
            // Back plus jump lets go and leaps 0.13 up and 0.13 along -Z, away from the wall.
            s.Key(GlKeys.S, true);
            s.Key(GlKeys.Space, true);
            s.Host.Tick(50);
            Assert.False(s.Hanging);
            Assert.Equal(-0.13, s.Me.Pos.Motion.Z, 6);
            Assert.Equal(0.13, s.Me.Pos.Motion.Y, 6);
        }

        [Fact]
        public void SideKeysSlideAlongTheLedgeUntilABlockStandsInTheWay()
        {
            using var s = new Session();
            s.Catch();
            s.Host.Tick(50);
            s.Key(GlKeys.A, true);
            s.Host.Tick(50);
            // Only the size of the step, 0.03 per tick, is asserted, not which way A moves the
            // player.
            double step = s.Me.Pos.X - 512000.5;
            Assert.Equal(0.03, Math.Abs(step), 6);
            Assert.Equal(120.5, s.Me.Pos.Y, 6);
            s.Host.Tick(50);
            // A second tick adds the same step, so the slide is a fixed 0.03 per tick.
            Assert.Equal(512000.5 + 2 * step, s.Me.Pos.X, 6);

            // Both side keys cancel out.
            s.Key(GlKeys.D, true);
            s.Host.Tick(50);
            Assert.Equal(512000.5 + 2 * step, s.Me.Pos.X, 6);
            s.Key(GlKeys.D, false);

            // A block half a block to that side stops the slide.
            var stone = s.Host.Client.World.GetBlock(new AssetLocation("game:rock-granite"));
            // The block goes one whole block to the slide side at y 120; X then stays put and the
            // hang is kept, not dropped.
            s.Host.Client.World.BlockAccessor.SetBlock(stone.BlockId, new BlockPos(512000 + Math.Sign(step), 120, 512000));
            s.Host.Tick(50);
            Assert.Equal(512000.5 + 2 * step, s.Me.Pos.X, 6);
            Assert.True(s.Hanging);
        }

        [Fact]
        public void HoldModeHangsOnlyWhileTheCatchKeyIsHeld()
        {
            using var s = new Session(beforeStart: h =>
            {
                var dir = Path.Combine(h.DataPath, "ModConfig");
                Directory.CreateDirectory(dir);
                // HoldToCatch true switches the client from toggle to hold mode before the mod
                // loads.
                File.WriteAllText(Path.Combine(dir, "CatchingLedgeClient.json"), "{\"HoldToCatch\":true}");
            });
            // R held in the raw key state is what hold mode reads as the catch key being down.
            s.Key(GlKeys.R, true);
            s.Catch();
            s.Host.Tick(100);
            Assert.True(s.Hanging);
            // A second press does not let go as it does in toggle mode.
            s.Catch();
            Assert.True(s.Hanging);

            // Releasing R ends the hang on the next tick while the player is still airborne.
            s.Key(GlKeys.R, false);
            s.Host.Tick(50);
            Assert.False(s.Hanging);
        }

        [Fact]
        public void HoldModeReleasesAHangThatTheWaitBelowTheLedgeLatched()
        {
            using var s = new Session(y: 120.2, beforeStart: h =>
            {
                var dir = Path.Combine(h.DataPath, "ModConfig");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "CatchingLedgeClient.json"), "{\"HoldToCatch\":true}");
            });
            s.Key(GlKeys.R, true);
            s.Catch();
            // The press started a wait; rising to 120.4 latches it, and hold mode must still
            // release that hang when R goes up.
            s.Me.Pos.Y = 120.4;
            s.Host.Tick(50);
            Assert.True(s.Hanging);

            s.Key(GlKeys.R, false);
            s.Host.Tick(50);
            Assert.False(s.Hanging);
        }

        [Fact]
        public void WorldClicksAreBlockedWhileHanging()
        {
            using var s = new Session();
            // A long run of ticks comes first; OnGround is set false again afterwards so the catch
            // finds the player airborne.
            s.Host.Tick(1600);
            s.Me.OnGround = false;
            s.Catch();
            s.Host.Tick(50);
            var click = new MouseEvent(640, 300, EnumMouseButton.Right);
            // A right click while hanging comes back handled, so it does not reach the world, and
            // a chat line explains why.
            s.Host.Client.EventImpl.TriggerMouseDown(click);
            Assert.True(click.Handled);
            Assert.Contains("can't interact while hanging", s.Host.Client.ChatLines);
        }

        [Fact]
        public void HangingAnimationIsPlayedAndMirroredOnTheServerWhichDropsLocomotion()
        {
            using var s = new Session();
            // Separate managers for the client and the server entity show what each side plays.
            var local = new AnimationManager();
            var remote = new AnimationManager();
            s.Me.AnimManager = local;
            s.Server.Entity.AnimManager = remote;
            remote.StartAnimation("walk");
            remote.StartAnimation("sneakidle");
            remote.StartAnimation("wave");

            s.Catch();
            s.Host.Tick(50);
            Assert.True(local.IsAnimationActive("hanging"));
            Assert.True(remote.IsAnimationActive("hanging"));
            // The server stops walk and sneakidle but leaves wave playing, so only locomotion is
            // dropped.
            Assert.False(remote.IsAnimationActive("walk", "sneakidle"));
            Assert.True(remote.IsAnimationActive("wave"));

            s.Me.OnGround = true;
            s.Host.Tick(50);
            // Landing stops the mirrored hanging animation on the server too.
            Assert.False(remote.IsAnimationActive("hanging"));
        }

        [Fact]
        public void CameraIsNeverReportedStuck()
        {
            using var s = new Session();
            // With the stored value forced true, the getter still returns false while the mod is
            // loaded.
            s.Host.Client.RenderImpl.CameraStuckValue = true;
            Assert.False(s.Host.Client.RenderImpl.CameraStuck);
        }

        [Fact]
        public void ServerSettingsReachTheClientAndClientFileSetsTheShake()
        {
            using var s = new Session(beforeStart: h =>
            {
                var dir = Path.Combine(h.DataPath, "ModConfig");
                Directory.CreateDirectory(dir);
                // RequireEmptyHands false, set on the server, lets the stick-holding player below
                // catch; the client file raises the shake from 0.2 to 0.5.
                File.WriteAllText(Path.Combine(dir, "CatchingLedgeServer.json"), "{\"RequireEmptyHands\":false}");
                File.WriteAllText(Path.Combine(dir, "CatchingLedgeClient.json"), "{\"CameraShake\":0.5}");
            });
            s.Host.Client.WorldImpl.Player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(s.Host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stick") }));
            s.Catch();
            s.Host.Tick(50);
            Assert.True(s.Hanging);
            Assert.Equal(0.5f, s.Host.Client.WorldImpl.CameraShake, 3);
        }
    }
}
