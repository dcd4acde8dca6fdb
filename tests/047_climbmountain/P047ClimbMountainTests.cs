/*
 * Tests the climbing mod through keyboard input on the client: holding jump against a wall of a
 * climbable material sets a climbing flag in the player's watched attributes, and the server's
 * copy of the player then carries it as well. Setup joins a player, builds a granite wall eight
 * blocks tall to its east and turns the player to face it. Key sets the raw key state, and
 * host.Tick advances time. Start can write a server config that reaches the client, and
 * StartWithVigor also loads a stamina mod whose stamina attribute pays for climbing and pushing
 * off.
 */
using System;
using System.IO;
using System.Linq;
using climbmountain;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P047
{
    public class P047ClimbMountainTests
    {
        /// <summary>
        /// Watched-attribute key of the climbing flag, read on both the client entity and the
        /// server entity.
        /// </summary>
        const string ClimbingKey = "climbmountain:climbing";
        /// <summary>
        /// The wall's block sits one block east of the player's x, and the wall spans y 116 to 123
        /// at that spot.
        /// </summary>
        static readonly BlockPos Wall = new BlockPos(512001, 120, 512000);

        static GameHost Start(string serverConfig = null) => TestHost.Start(typeof(ClimbMountainModSystem), "047_climbmountain", h =>
        {
            if (serverConfig == null) return;
            var dir = Directory.CreateDirectory(Path.Combine(h.DataPath, "ModConfig")).FullName;
            File.WriteAllText(Path.Combine(dir, "ClimbMountain.json"), serverConfig);
        });

        /// <summary>A granite wall (y 116 to 123) east of the joined player, who faces it from the near half of its block.</summary>
        static (ServerPlayer sp, EntityPlayer me) Setup(GameHost host, EnumBlockMaterial material = EnumBlockMaterial.Stone)
        {
            var sp = host.Join("climber");
            var world = host.Client.WorldImpl;
            // The material decides whether the wall can be climbed under the active config, and
            // the full collision box gives the player a solid face to cling to.
            var rock = world.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), BlockMaterial = material, CollisionBoxes = new[] { new Cuboidf(0, 0, 0, 1, 1, 1) } });
            for (int dy = -4; dy <= 3; dy++) world.BlockAccessor.SetBlock(rock.BlockId, Wall.UpCopy(dy));
            var me = world.Player.Entity;
            // At x 512000.7 the player stands 0.3 blocks from the wall's west face, and the yaw
            // turns them to face it.
            me.Pos.SetPos(512000.7, 120, 512000.5);
            me.Pos.Yaw = (float)(Math.PI / 2);
            return (sp, me);
        }

        static void Key(GameHost host, GlKeys key, bool down) => host.Client.InputImpl.KeyboardKeyStateRaw[(int)key] = down;

        [Fact]
        public void HoldingJumpAtARockWallClingsClimbsUpAndSneakLetsGo()
        {
            using var host = Start();
            var (sp, me) = Setup(host);

            // 300 ms of held jump are not enough to cling; 200 ms more, 500 in all, are.
            Key(host, GlKeys.Space, true);
            host.Tick(300);
            Assert.False(me.WatchedAttributes.GetBool(ClimbingKey));
            host.Tick(200);
            Key(host, GlKeys.Space, false);
            Assert.True(me.WatchedAttributes.GetBool(ClimbingKey));
            Assert.True(sp.Entity.WatchedAttributes.GetBool(ClimbingKey));

            // Listeners at interval 0 run once a frame: ten 50 ms frames climb ten steps.
            Key(host, GlKeys.W, true);
            host.Tick(500);
            Key(host, GlKeys.W, false);
            // Ten steps of 0.015 take y from 120 to 120.15, and vertical motion is held at zero.
            Assert.Equal(120 + 10 * 0.015, me.Pos.Y, 3);
            Assert.Equal(0, me.Pos.Motion.Y);
            // The up animation plays locally and is relayed through the server to the client's copy.
            Assert.True(me.AnimManager.IsAnimationActive("mountainclimbingup"));

            // Sneak releases the cling on both the client entity and the server entity within 100
            // ms.
            Key(host, GlKeys.ShiftLeft, true);
            host.Tick(100);
            Assert.False(me.WatchedAttributes.GetBool(ClimbingKey));
            Assert.False(sp.Entity.WatchedAttributes.GetBool(ClimbingKey));
        }

        [Fact]
        public void NoClingOnANonClimbableWallOrWhileCrawling()
        {
            using (var host = Start())
            {
                // Wood can't be climbed under the default config, so holding jump at it gives no
                // cling.
                var (_, me) = Setup(host, EnumBlockMaterial.Wood);
                Key(host, GlKeys.Space, true);
                host.Tick(600);
                Assert.False(me.WatchedAttributes.GetBool(ClimbingKey));
            }
            using (var host = Start())
            {
                var (_, me) = Setup(host);
                // A crawling flag kept under another mod's key blocks the cling even on rock.
                me.WatchedAttributes.SetBool("crawlanddive:crawling", true);
                Key(host, GlKeys.Space, true);
                host.Tick(600);
                Assert.False(me.WatchedAttributes.GetBool(ClimbingKey));
            }
        }

        [Fact]
        public void ServerConfigMakesWoodClimbableOnTheClient()
        {
            // The config adds wood and an unknown material name and sets a negative speed; wood
            // then becomes climbable and the speed falls back to its default.
            using var host = Start("{ \"ClimbableMaterials\": [ \"wood\", \"nonsense\" ], \"ClimbSpeedPerTick\": -1 }");
            var (_, me) = Setup(host, EnumBlockMaterial.Wood);
            Key(host, GlKeys.Space, true);
            host.Tick(500);
            Key(host, GlKeys.Space, false);
            Assert.True(me.WatchedAttributes.GetBool(ClimbingKey));
            // A negative speed went back to the default 0.015 per step.
            Key(host, GlKeys.W, true);
            host.Tick(500);
            Assert.Equal(120 + 10 * 0.015, me.Pos.Y, 3);
        }

        [Fact]
        public void AnEmptyServerMaterialListLeavesNothingClimbableOnTheClient()
        {
            // protobuf-net sends an empty array as no field, so the client reads null.
            using var host = Start("{ \"ClimbableMaterials\": [] }");
            // With the list empty, even the default rock wall gives no cling.
            var (_, me) = Setup(host);
            Key(host, GlKeys.Space, true);
            host.Tick(600);
            Assert.False(me.WatchedAttributes.GetBool(ClimbingKey));
        }

        [Fact]
        public void ClingingHoldsWhereTheBlockAheadIsGoneButTheWallGoesOnBesideIt()
        {
            using var host = Start();
            var (_, me) = Setup(host);
            var world = host.Client.WorldImpl;
            int rock = world.BlockAccessor.GetBlock(Wall).BlockId;
            // The wall is widened to five blocks along z, so clearing the two blocks ahead still
            // leaves wall beside the player.
            for (int dz = -2; dz <= 2; dz++)
                for (int dy = -4; dy <= 3; dy++) world.BlockAccessor.SetBlock(rock, Wall.AddCopy(0, dy, dz));
            Key(host, GlKeys.Space, true);
            host.Tick(500);
            Key(host, GlKeys.Space, false);
            Assert.True(me.WatchedAttributes.GetBool(ClimbingKey));

            // Block id 0 clears the wall at the player's level and the block above it.
            world.BlockAccessor.SetBlock(0, Wall);
            world.BlockAccessor.SetBlock(0, Wall.UpCopy());
            host.Tick(200);
            Assert.True(me.WatchedAttributes.GetBool(ClimbingKey));
        }

        /// <summary>With the stamina plug-in (the Vigor stand-in) loaded as well.</summary>
        static GameHost StartWithVigor(string serverConfig = "{}") => TestHost.Start(typeof(ClimbMountainModSystem), "047_climbmountain", h =>
        {
            // The stamina mod's assembly is added from its folder in the repository before start,
            // and the server config defaults to an empty object.
            h.AddMod(System.Reflection.Assembly.Load("Vigor"), Path.Combine(TestHost.RepoRoot, "stubs", "Vigor"));
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(h.DataPath, "ModConfig")).FullName, "ClimbMountain.json"), serverConfig);
        });

        /// <summary>
        /// Watched-attribute key under which the stamina mod keeps the player's stamina on the
        /// server entity.
        /// </summary>
        const string StaminaKey = "vigor:stamina";

        [Fact]
        public void ClimbingDrainsStaminaUntilThePlayerCannotPayAndIsLetGo()
        {
            using var host = StartWithVigor();
            var (sp, me) = Setup(host);
            Key(host, GlKeys.Space, true);
            host.Tick(500);
            Key(host, GlKeys.Space, false);
            Assert.True(sp.Entity.WatchedAttributes.GetBool(ClimbingKey));

            // 5 a second: 12, 7, 2, then 2 cannot pay for another second.
            sp.Entity.WatchedAttributes.SetFloat(StaminaKey, 12);
            // 3500 ms cover three paid seconds, and with 2 left the flag is cleared on both sides.
            host.Tick(3500);
            Assert.Equal(2f, sp.Entity.WatchedAttributes.GetFloat(StaminaKey));
            Assert.False(sp.Entity.WatchedAttributes.GetBool(ClimbingKey));
            Assert.False(me.WatchedAttributes.GetBool(ClimbingKey));
        }

        [Fact]
        public void PushingOffNeedsAndCostsTheJumpStamina()
        {
            // Climbing costs nothing here, so only the push-off spends stamina.
            using var host = StartWithVigor("{ \"ClimbStaminaPerSecond\": 0 }");
            var (sp, me) = Setup(host);
            Key(host, GlKeys.Space, true);
            host.Tick(500);
            Key(host, GlKeys.Space, false);
            // With 19 stamina and 2.2 s past the start lock, a jump press leaves the player
            // clinging because 19 can't pay for the push-off.
            sp.Entity.WatchedAttributes.SetFloat(StaminaKey, 19);
            host.Tick(2200);

            Key(host, GlKeys.Space, true);
            host.Tick(50);
            Key(host, GlKeys.Space, false);
            Assert.True(me.WatchedAttributes.GetBool(ClimbingKey));

            // With 30 stamina the jump pushes off and takes 20, leaving 10.
            sp.Entity.WatchedAttributes.SetFloat(StaminaKey, 30);
            host.Tick(50);
            Key(host, GlKeys.Space, true);
            host.Tick(50);
            Assert.False(me.WatchedAttributes.GetBool(ClimbingKey));
            Assert.Equal(10f, sp.Entity.WatchedAttributes.GetFloat(StaminaKey));
        }

        [Fact]
        public void JumpAloneAfterTheStartLockPushesOffTheWall()
        {
            using var host = Start();
            var (sp, me) = Setup(host);
            Key(host, GlKeys.Space, true);
            host.Tick(500);
            Key(host, GlKeys.Space, false);
            // Waiting 2.2 s passes the start lock, after which a lone jump press pushes off with
            // an upward motion of 0.18 and clears the flag on both sides.
            host.Tick(2200);
            Assert.True(me.WatchedAttributes.GetBool(ClimbingKey));

            Key(host, GlKeys.Space, true);
            host.Tick(50);
            Assert.Equal(0.18, me.Pos.Motion.Y, 3);
            Assert.False(me.WatchedAttributes.GetBool(ClimbingKey));
            Assert.False(sp.Entity.WatchedAttributes.GetBool(ClimbingKey));
        }

        [Fact]
        public void ClicksIntoTheWorldAreSwallowedWhileClinging()
        {
            using var host = Start();
            var (_, me) = Setup(host);
            Key(host, GlKeys.Space, true);
            host.Tick(500);
            Key(host, GlKeys.Space, false);
            // The warning is shown at most every 1.5 s of world time.
            host.Tick(1100);

            // A left click while clinging is marked handled, so it doesn't act on the world, and
            // the chat shows the warning.
            var click = new MouseEvent { Button = EnumMouseButton.Left };
            host.Client.EventImpl.TriggerMouseDown(click);
            Assert.True(click.Handled);
            Assert.Contains("can't interact while climbing", host.Client.ChatLines);
        }

        [Fact]
        public void FallingOntoTheWallSlidesDownWithDustAndSound()
        {
            using var host = Start();
            var (_, me) = Setup(host);
            // A downward motion of -1 when the cling starts makes the player slide: within 200 ms
            // y drops below 120, particles spawn and the sliding sound plays.
            me.Pos.Motion.Y = -1;
            Key(host, GlKeys.Space, true);
            host.Tick(500);
            Key(host, GlKeys.Space, false);
            Assert.True(me.WatchedAttributes.GetBool(ClimbingKey));

            int before = host.Client.WorldImpl.ParticleSpawnCount;
            host.Tick(200);
            Assert.True(me.Pos.Y < 120, "slid down: " + me.Pos.Y);
            Assert.True(host.Client.WorldImpl.ParticleSpawnCount > before);
            var sound = host.Client.WorldImpl.LoadedSounds.Single(s => s.Params.Location.ToString() == "climbmountain:sounds/sliding");
            Assert.True(sound.IsPlaying);
        }
    }
}
