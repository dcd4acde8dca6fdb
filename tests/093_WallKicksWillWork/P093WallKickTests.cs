/*
 * Tests a wall-kick mod by placing the player in the air beside a stone block, pressing Space and
 * stepping the player's physics watcher. StartBesideWall needs this order: register the jump
 * hotkey, join, place the block, take one grounded step, then one airborne step moving into the
 * wall. Each test then jumps with a chosen facing, speed or extra wall, and checks the resulting
 * motion, the played sounds, or the config the server sends.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using WallKicksWillWork;
using Xunit;

namespace Tests.P093
{
    public class P093WallKickTests
    {
        /// <summary>Starts, joins the own player airborne 0.05 from a stone wall on +X, facing and moving into it.</summary>
        static GameHost StartBesideWall(out EntityPlayer player)
        {
            var host = TestHost.Start(typeof(WallKicksWillWorkModSystem), "093_WallKicksWillWork");
            // The hotkey is registered before joining so the mod can read Space as jump.
            host.Client.InputImpl.RegisterHotKey("jump", "Jump", GlKeys.Space);
            host.Join("Bob");
            player = host.Client.WorldImpl.Player.Entity;
            var rock = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock"), Sounds = new BlockSounds { Walk = new AssetLocation("game:walk/stone") } });
            host.Client.World.BlockAccessor.SetBlock(rock.BlockId, new BlockPos(1001, 121, 1000));
            player.Pos.SetPos(1000.65, 121, 1000.5);
            player.Pos.Yaw = GameMath.PIHALF;
            // A grounded step comes first, then an airborne step moving 0.1 toward +X. The player
            // touches the wall in the air before any jump.
            player.OnGround = true;
            Step(player);
            player.OnGround = false;
            player.Pos.Motion.Set(0.1, 0, 0);
            Step(player);
            return host;
        }

        /// <summary>
        /// Each step advances 0.05 seconds from the player's current position.
        /// </summary>
        static void Step(EntityPlayer player) => player.PhysicsUpdateWatcher(0.05f, player.Pos.XYZ);

        static void Jump(GameHost host, EntityPlayer player)
        {
            // Setting the raw key state and taking one step lets a single physics update see the
            // held jump key.
            host.Client.InputImpl.KeyboardKeyStateRaw[(int)GlKeys.Space] = true;
            Step(player);
        }

        [Fact]
        public void JumpFacingTheWallKicksStraightUp()
        {
            using var host = StartBesideWall(out var player);

            Jump(host, player);

            Assert.Equal(0, player.Pos.Motion.X, 9);
            // Facing the wall cancels horizontal motion and gives 0.1 × 1.5 = 0.15 upward.
            Assert.Equal(0.1 * 1.5, player.Pos.Motion.Y, 9);
            Assert.Contains("game:walk/stone", host.Client.WorldImpl.Sounds);
        }

        [Fact]
        public void JumpFacingAwayKicksOffMirroredAndPitched()
        {
            using var host = StartBesideWall(out var player);
            player.Pos.Yaw = -GameMath.PIHALF;
            player.Pos.Pitch = GameMath.PI;
            host.Client.InputImpl.KeyboardKeyStateRaw[(int)GlKeys.Space] = true;

            // Here the whole host ticks 50 ms instead of a single physics step.
            host.Tick(50);

            // The length is 0.1 × 1.15 = 0.115. X becomes −0.115·sin75° ≈ −0.111 (away from the +X
            // wall) and Y becomes cos75°·0.115·1.9 ≈ 0.0566.
            double length = 0.1 * 1.15;
            Assert.Equal(-length * System.Math.Sin(75 * GameMath.DEG2RAD), player.Pos.Motion.X, 6);
            Assert.Equal(System.Math.Cos(75 * GameMath.DEG2RAD) * length * 1.9, player.Pos.Motion.Y, 6);
            Assert.Equal(0, player.Pos.Motion.Z, 6);
        }

        [Fact]
        public void AWallOnTheOtherAxisAfterLeavingTheFirstIsNoCorner()
        {
            using var host = StartBesideWall(out var player);
            var rock = host.Client.World.GetBlock(new AssetLocation("game:rock"));
            host.Client.World.BlockAccessor.SetBlock(rock.BlockId, new BlockPos(1000, 121, 1002));
            // Away from the wall on +X, 0.05 from one on +Z, facing and moving into it.
            player.Pos.SetPos(1000.5, 121, 1001.65);
            player.Pos.Yaw = 0;
            player.Pos.Motion.Set(0, 0, 0.2);
            // This step moves the player at 0.2 toward the +Z wall so that wall becomes the
            // touched one.
            Step(player);

            Jump(host, player);

            // A single wall: no corner boost.
            Assert.Equal(0.2 * 1.5, player.Pos.Motion.Y, 9);
        }

        [Fact]
        public void FallingTooFastLosesTheKicks()
        {
            using var host = StartBesideWall(out var player);
            // A downward speed of 0.2 per step is too fast for a kick, so the jump leaves Y
            // unchanged and plays no sound.
            player.Pos.Motion.Set(0.1, -0.2, 0);
            Step(player);

            Jump(host, player);

            Assert.Equal(-0.2, player.Pos.Motion.Y);
            Assert.Empty(host.Client.WorldImpl.Sounds);
        }

        [Fact]
        public void ServerConfigReachesTheJoiningClient()
        {
            using var host = TestHost.Start(typeof(WallKicksWillWorkModSystem), "093_WallKicksWillWork");
            // The config is static. Raising maxKicks before the join sets the value the server
            // sends.
            var local = WallKicksWillWorkModSystem.config;
            local.maxKicks = 3;

            host.Join("Bob");

            // After the join the static holds a different object that still reads 3, so the value
            // was sent to the client.
            Assert.NotSame(local, WallKicksWillWorkModSystem.config);
            Assert.Equal(3, WallKicksWillWorkModSystem.config.maxKicks);
        }
    }
}
