/*
 * Two tests drive the esoterica creatures through a started test host. The first spawns a hinter
 * and a caligine on the client and checks their wind and swoosh sounds and their particle
 * spawning. It then checks that the hinter's being_watched flag turns on only once the joined
 * player aims at it. The second builds a dummy on the server with a health behavior and the
 * registered gazedeath behavior, then turns the player's yaw to show that damage comes only while
 * the player looks its way.
 */
using System.Linq;
using Esoterica;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P025
{
    /// <summary>The two shadows and the gaze death behavior.</summary>
    public class P025EntityTests
    {
        [Fact]
        public void ShadowsSoundAndSmokeAndAHinterStaredAtIsMarkedWatched()
        {
            using var host = P025WorkstationTests.Start();
            host.Join("Watcher");
            var world = host.Client.WorldImpl;
            var hinter = host.Client.CreateEntity("EntityHinter", new AssetLocation("esoterica:hinter"));
            var caligine = host.Client.CreateEntity("EntityCaligine", new AssetLocation("esoterica:caligine"));
            // The two creatures are set five blocks off the same point on different axes, and
            // their positions are set before spawning so they enter the world already there.
            hinter.ServerPos.SetPos(512000, 120, 511995);
            caligine.ServerPos.SetPos(512005, 120, 512000);
            world.SpawnEntity(hinter);
            world.SpawnEntity(caligine);
            // The wind sound must be loaded and already playing right after spawning; the swoosh
            // on the next line only has to be loaded.
            Assert.Contains(world.LoadedSounds, s => s.Params.Location.ToString() == "game:sounds/effect/wind" && s.IsPlaying);
            Assert.Contains(world.LoadedSounds, s => s.Params.Location.ToString() == "game:effect/swoosh");
            // The particle count is sampled before the ticks, so only spawns during the next 300
            // ms count.
            int before = world.ParticleSpawnCount;
            host.Tick(300);
            Assert.True(world.ParticleSpawnCount > before);
            // With no aiming, the flag stays false through those ticks.
            Assert.False(hinter.WatchedAttributes.GetBool("being_watched"));

            // Aim takes the hinter's mid-height point as the target and a spot 3 blocks along +Z
            // and 1 up as the eye; 900 ms of ticks must then be enough to set the flag.
            TestHost.Aim(host, hinter.Pos.XYZ.AddCopy(0, hinter.CollisionBox.Y2 / 2, 0), hinter.Pos.XYZ.AddCopy(0, 1, 3));
            host.Tick(900);
            Assert.True(hinter.WatchedAttributes.GetBool("being_watched"));
        }

        [Fact]
        public void GazeDeathHurtsItsEntityOnlyWhileAPlayerNearbyLooksAtIt()
        {
            using var host = P025WorkstationTests.Start();
            var player = host.Join("Watcher").Entity;
            var world = host.Server.WorldImpl;
            // A P025Dummy is used so that each damage tick lands; health is added before
            // gazedeath.
            var shade = new P025Dummy { Code = new AssetLocation("esoterica:shade") };
            var health = new EntityBehaviorHealth(shade);
            shade.AddBehavior(health);
            shade.AddBehavior(host.Server.ClassRegistry.CreateEntityBehavior(shade, "gazedeath"));
            shade.ServerPos.SetPos(512000, 120, 511990);
            world.SpawnEntity(shade);
            // Health is set after spawning, so 20 is the starting value the assertions compare
            // against.
            health.Health = 20;
            // Both ServerPos and Pos get the yaw, so either side that reads it sees the same
            // facing; with PI the player looks away, and a full second leaves health at 20.
            player.ServerPos.Yaw = player.Pos.Yaw = GameMath.PI;
            host.Tick(1000);
            Assert.Equal(20f, health.Health);

            // Yaw 0 turns the player toward the shade: 250 ms take some health but not all of it,
            // and 500 ms more kill it.
            player.ServerPos.Yaw = player.Pos.Yaw = 0;
            host.Tick(250);
            Assert.True(health.Health < 20 && health.Health > 0);
            host.Tick(500);
            Assert.False(shade.Alive);
        }
    }
}
