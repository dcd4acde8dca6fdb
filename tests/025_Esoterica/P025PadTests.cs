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
            var pick = new ItemStack(P025WorkstationTests.Item(host, "game:pickaxe-iron", 100));
            pick.Attributes.SetInt("durability", 90);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = pick;
            host.Tick(5100);
            void Step(string cls, int x) => world.GetBlock(new AssetLocation("esoterica:pad-" + cls))?.OnEntityCollide(world, e, new BlockPos(x, 1, 0), BlockFacing.UP, new Vec3d(), false);
            string[] pads = { "Edge", "Heart", "Forge", "Moth", "Winter" };
            for (int i = 0; i < pads.Length; i++) P025WorkstationTests.Place(host, "BlockoEsoterica" + pads[i], "esoterica:pad-" + pads[i], null, new BlockPos(i, 1, 0));

            Step("Edge", 0);
            Assert.Equal(8.5f, health.Health);
            Step("Edge", 0);
            Assert.Equal(8.5f, health.Health);
            Step("Heart", 1);
            Assert.Equal(9.5f, health.Health);
            Assert.Contains(world.Sounds, s => s.StartsWith("esoterica:sounds/drum"));
            Step("Forge", 2);
            Assert.Equal(91, pick.Attributes.GetInt("durability"));
            Step("Moth", 3);
            Assert.Equal(1.5f, e.Stats.GetBlended("walkspeed"));
            Step("Winter", 4);
            Assert.Equal(1f, e.Stats.GetBlended("walkspeed"));
            host.Tick(3100);
            Assert.Equal(1.5f, e.Stats.GetBlended("walkspeed"));
            host.Tick(2000);
            Assert.Equal(1f, e.Stats.GetBlended("walkspeed"));
        }
    }
}
