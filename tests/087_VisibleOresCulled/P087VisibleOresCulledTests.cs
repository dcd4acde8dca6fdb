/*
 * Tests that the ore culling mod drops shape elements of ore blocks whose side lies against an
 * opaque neighbour. Start registers one shape asset, then an ore block and a granite block that
 * both use it. Tesselate fills a 34-cube block array with only the north neighbour set and
 * tesselates the centre block.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using VisibleOresCulled;
using Xunit;

namespace Tests.P087
{
    public class P087VisibleOresCulledTests
    {
        // Each element is drawn once: base Cube + "North" (48 vertices); the north side adds Face_North and n1 (48)
        // under the face-less Cube; the up side adds U_top (24). The stand-in tesselator counts 24 vertices per element.
        const string OreShape = "{\"elements\":[{\"name\":\"Cube\",\"children\":[{\"name\":\"Face_North\",\"children\":[{\"name\":\"n1\"}]}]},{\"name\":\"U_top\"},{\"name\":\"North\"}]}";
        /// <summary>
        /// Index of the cell at 17, 17, 17 in a 34-wide cube: (17 * 34 + 17) * 34 + 17 = 20247, and
        /// subtracting 34 steps one cell along the middle axis, which Tesselate uses as north.
        /// </summary>
        const int Center = (17 * 34 + 17) * 34 + 17;

        static GameHost Start(out Block ore, out Block granite)
        {
            Block o = null, g = null;
            var host = TestHost.Start(typeof(VisibleOresCulledModSystem), "087_VisibleOresCulled", h =>
            {
                h.Client.AssetsImpl.Add(new AssetLocation("game", "shapes/block/p087ore.json"), Encoding.UTF8.GetBytes(OreShape));
                o = h.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:ore-poor-copper-granite"), Shape = new CompositeShape { Base = new AssetLocation("game:block/p087ore") } });
                g = h.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), Shape = new CompositeShape { Base = new AssetLocation("game:block/p087ore") } });
            });
            ore = o; granite = g;
            return host;
        }

        static MeshData Tesselate(Block block, Block northNeighbour)
        {
            // Every other cell stays null, so the only neighbour present is the one placed to the
            // north.
            var ext = new Block[34 * 34 * 34];
            ext[Center - 34] = northNeighbour;
            var mesh = new MeshData();
            int[] light = null;
            block.OnJsonTesselation(ref mesh, ref light, new BlockPos(0, 0, 0), ext, Center);
            return mesh;
        }

        [Fact]
        public void OreFaceBuriedAgainstOpaqueNeighbourIsCulled()
        {
            using var host = Start(out var ore, out _);
            var stone = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            // An opaque north neighbour removes the 48 north-side vertices, so 120 drops to 72.
            Assert.Equal(72, Tesselate(ore, stone).VerticesCount);
            Assert.Equal(120, Tesselate(ore, null).VerticesCount);
        }

        [Fact]
        public void OnlyTheNeighboursFacingSideDecides()
        {
            using var host = Start(out var ore, out _);
            // Bit 2 is the south side, the side of the north neighbour that faces the ore: opaque
            // everywhere but there keeps all 120 vertices, and opaque only there culls to 72.
            var glassFacing = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:p087a"), SideOpaque = new SmallBoolArray(SmallBoolArray.OnAllSides & ~(1 << 2)) });
            var opaqueFacing = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:p087b"), SideOpaque = new SmallBoolArray(1 << 2) });
            Assert.Equal(120, Tesselate(ore, glassFacing).VerticesCount);
            Assert.Equal(72, Tesselate(ore, opaqueFacing).VerticesCount);
        }

        [Fact]
        public void NonOreBlockKeepsItsMesh()
        {
            using var host = Start(out _, out var granite);
            var ext = new Block[34 * 34 * 34];
            var mesh = new MeshData();
            var before = mesh;
            int[] light = null;
            granite.OnJsonTesselation(ref mesh, ref light, new BlockPos(0, 0, 0), ext, Center);
            // A block that is not an ore keeps the very same mesh object.
            Assert.Same(before, mesh);
        }
    }
}
