/*
 * Builds a station gateway ring around a core block, then checks two things in a hosted world.
 * First, stairs placed by a joined player take their facing and half from where the player stands
 * and which part of the block was clicked, and the gateway reports its structure complete only
 * once all four corner stairs are in. Second, a client-spawned spell orb gets its renderer and
 * runs without logged errors.
 */
using System.Collections.Generic;
using System.Linq;
using dravolor.src;
using dravolor.src.client.renderer;
using dravolor.src.common.block;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Xunit;

namespace Tests.P028
{
    /// <summary>What the host does for 028: its stairs place as the host's stairs, and its entities get their renderers.</summary>
    public class P028HostJoinTests
    {
        [Fact]
        public void StairsPlaceByFacingAndHalfAndCompleteTheGatewayRing()
        {
            // Every ring piece is placed at an (dx, dy) offset from this core, in the core's Z
            // plane.
            var core = new BlockPos(30, 10, 30);
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            Block Put(string cls, string code, int dx, int dy, string entityClass = null)
                => P028StationTests.Station(host.Server, world, cls, code, entityClass, core.AddCopy(dx, dy, 0));
            // The core gets a block entity class, so its MultiblockStructureComplete flag can be
            // read later.
            Put(BlockStationGatewayCoreRM.NAME, "magicstationgateway-core-north", 0, 0, BlockEntityStationGatewayCoreRM.NAME);
            foreach (var (dx, dy) in new[] { (-2, -1), (-2, -3), (2, -1), (2, -3) }) Put(BlockRunestoneRM.NAME, "runestone-basic", dx, dy);
            foreach (var (dx, dy) in new[] { (-1, 0), (1, 0), (2, -2), (-2, -2), (1, -4), (-1, -4) }) Put(BlockEnchantedStoneRM.NAME, "enchantedstone-frame", dx, dy);
            Put(BlockEnchantedStoneRM.NAME, "enchantedstone-frame-chiseled", 0, -4);
            Block stairs = null;
            foreach (var half in new[] { "up", "down" })
            foreach (var facing in new[] { "north", "east", "south", "west" })
            {
                // Each of the eight variants is registered by overwriting the same spare cell five
                // above the core. This keeps the stair variants out of the ring while making them
                // all known to the world.
                var variant = Put(BlockStairsRM.NAME, $"enchantedstonestairs-{half}-{facing}-free", 0, 5);
                variant.VariantStrict = new Dictionary<string, string> { ["updown"] = half, ["horizontalorientation"] = facing, ["cover"] = "free" };
                // Only the first variant, up-north, is kept as the block to place. The placement
                // logic picks the final variant from the player and the hit.
                stairs ??= variant;
            }
            var player = host.Join("Builder");

            // The player stands west of the right-hand corners (facing east), then east of the left-hand ones;
            // a click on a side's upper half or on an underside gives upside-down ("down") stairs.
            string Place(int dx, int dy, double standX, BlockFacing face, double hitY)
            {
                var pos = core.AddCopy(dx, dy, 0);
                // Standing at core.X + standX: for dx = 1 with standX = -3, the player is at x =
                // 27, west of the corner at x = 31, and so faces east.
                player.Entity.Pos.SetPos(core.X + standX, pos.Y, pos.Z + 0.5);
                string failure = null;
                // The assertion fails the test when placement is refused, and `failure` then holds
                // the reason.
                Assert.True(stairs.TryPlaceBlock(world, player, new ItemStack(stairs), new BlockSelection { Position = pos, Face = face, HitPosition = new Vec3d(0.5, hitY, 0.5) }, ref failure));
                return world.BlockAccessor.GetBlock(pos).Code.Path;
            }
            // A hit at height 0.8 on the west face is in the upper half, so the east-facing stairs
            // come out "down".
            Assert.Equal("enchantedstonestairs-down-east-free", Place(1, -1, -3, BlockFacing.WEST, 0.8));
            Assert.Equal("enchantedstonestairs-up-east-free", Place(1, -3, -3, BlockFacing.WEST, 0.2));
            Assert.Equal("enchantedstonestairs-down-west-free", Place(-1, -1, 3, BlockFacing.DOWN, 0));
            // The fourth corner is left out on purpose, so the flag must still be false after
            // ticking.
            var gateway = (BlockEntityStationGatewayCoreRM)world.BlockAccessor.GetBlockEntity(core);
            host.Tick(1100);
            Assert.False(gateway.MultiblockStructureComplete);

            Assert.Equal("enchantedstonestairs-up-west-free", Place(-1, -3, 3, BlockFacing.EAST, 0.2));
            // The flag is only read after the host has ticked past the placement, giving the
            // gateway time to react to the new block.
            host.Tick(1100);
            Assert.True(gateway.MultiblockStructureComplete);
        }

        [Fact]
        public void ClientEntitiesGetTheRendererTheirTypeNamesEachFrame()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            host.Join("Mage");
            var me = host.Client.WorldImpl.Player.Entity;
            // The entity type is looked up on the client, so the renderer is chosen by the
            // client's class registry.
            var type = host.Client.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-fire"));
            var orb = host.Client.ClassRegistry.CreateEntity(type);
            orb.Pos.SetPos(me.Pos.X + 2, me.Pos.Y + 1, me.Pos.Z);
            host.Client.WorldImpl.SpawnEntity(orb);

            var renderer = Assert.IsType<ShapeEntityRendererSpellRustOrbRM>(orb.Properties.Client.Renderer);
            // The test checks both that the renderer has the right type and that it is in the
            // client's per-frame render list.
            Assert.Contains(host.Client.EventImpl.Renderers, r => r.renderer == renderer);
            host.Tick(200);
            // Ticking with the orb alive exercises the renderer, and any error it logs fails the
            // test.
            Assert.Empty(host.AllErrors);
        }
    }
}
