/*
 * One test walks a player across five pads in a row at x 0 to 4 on y 1. It checks each pad's
 * effect through the player's health, a held pickaxe's durability and the blended walkspeed stat.
 * Each move sets the server position above a pad and ticks 50 ms. The Moth boost and the Winter
 * slow are then timed off the pads, and a last pass checks that dying clears the Moth boost.
 */
using Esoterica;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P025
{
    /// <summary>The pressure pads act on a player who stands on their top face.</summary>
    public class P025PadTests
    {
        [Fact]
        public void PadsCutHealRepairSpeedUpAndSlowAPlayerStandingOnThem()
        {
            using var host = P025WorkstationTests.Start();
            var world = host.Server.WorldImpl;
            var player = host.Join("Walker");
            var e = player.Entity;
            var health = e.GetBehavior<EntityBehaviorHealth>();
            health.Health = 10;
            // The pickaxe has a maximum durability of 100 and starts at 90, which leaves room for
            // the Forge pad's repair.
            var pick = new ItemStack(P025WorkstationTests.Item(host, "game:pickaxe-iron", 100));
            pick.Attributes.SetInt("durability", 90);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = pick;
            host.Tick(5100);
            // Standing on the pad at x, the host's physics has the pad hear of it in the next frame.
            void Step(int x) { e.ServerPos.SetPos(x + 0.5, 2, 0.5); host.Tick(50); }
            string[] pads = { "Edge", "Heart", "Forge", "Moth", "Winter" };
            // Pad i sits at x = i on y 1, so a player at y 2 stands on its top face: Edge 0, Heart
            // 1, Forge 2, Moth 3, Winter 4.
            for (int i = 0; i < pads.Length; i++) P025WorkstationTests.Place(host, "BlockoEsoterica" + pads[i], "esoterica:pad-" + pads[i], null, new BlockPos(i, 1, 0));

            // The player starts half a block before the Edge pad, on the ground and walking +X, so
            // the physics carries it onto the pad.
            e.ServerPos.SetPos(-0.5, 2, 0.5);
            e.OnGround = true;
            e.Controls.WalkVector.X = 0.05;
            host.Tick(50);
            // The first 50 ms frame brings no cut; the second takes 1.5, from 10 to 8.5.
            Assert.Equal(10f, health.Health);
            host.Tick(50);
            Assert.Equal(8.5f, health.Health);
            e.Controls.WalkVector.X = 0;
            // With the walk vector cleared, stepping onto Edge again does no further harm.
            Step(0);
            Assert.Equal(8.5f, health.Health);
            Step(1);
            // Heart adds 1, from 8.5 to 9.5, and plays a drum sound.
            Assert.Equal(9.5f, health.Health);
            Assert.Contains(world.Sounds, s => s.StartsWith("esoterica:sounds/drum"));
            Step(2);
            // Forge repairs the held pick by 1, from 90 to 91.
            Assert.Equal(91, pick.Attributes.GetInt("durability"));
            Step(3);
            // Moth raises walkspeed to 1.5, and Winter then brings it back to 1.
            Assert.Equal(1.5f, e.Stats.GetBlended("walkspeed"));
            Step(4);
            Assert.Equal(1f, e.Stats.GetBlended("walkspeed"));
            // Lifted to y 10, the player is off every pad: 3.1 s later the speed reads 1.5 again
            // and 2 s after that it reads 1, so Winter's effect ends first and Moth's later.
            e.ServerPos.SetPos(0.5, 10, 0.5);
            host.Tick(3100);
            Assert.Equal(1.5f, e.Stats.GetBlended("walkspeed"));
            host.Tick(2000);
            Assert.Equal(1f, e.Stats.GetBlended("walkspeed"));

            // A player who dies while boosted loses the boost all the same.
            Step(3);
            Assert.Equal(1.5f, e.Stats.GetBlended("walkspeed"));
            // After the death, 5.1 s of ticks leave walkspeed at 1.
            e.Die();
            host.Tick(5100);
            Assert.Equal(1f, e.Stats.GetBlended("walkspeed"));
        }
    }
}
