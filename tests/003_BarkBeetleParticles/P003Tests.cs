/*
 * Checks that, on the client only, a resin log block gains one cube-model beetle particle entry
 * that ignores terrain collision. The entry is appended after any particle properties the block
 * already had. Plain logs, and the server's copy of a resin log, are left without particles.
 */
using BarkBeetleParticles;
using Vintagestory.API.Common;
using Xunit;

namespace Tests.P003
{
    public class P003Tests
    {
        static Block AddBlock(Vintagestory.Common.WorldImpl world, string code)
            => world.AddBlock(new Block { Code = new AssetLocation(code) });

        [Fact]
        public void ClientResinLogsGetBeetleCubesBesideTheirOwnParticles()
        {
            Block resin = null, plain = null, withOwn = null, serverResin = null;
            var own = new AdvancedParticleProperties();
            // All four blocks are registered in the setup callback passed to Start, so they
            // already exist when the mod's startup code runs over the block list.
            using var host = TestHost.Start(typeof(BarkBeetleParticlesMod), "003_BarkBeetleParticles", h =>
            {
                resin = AddBlock(h.Client.WorldImpl, "game:log-resin-pine-ud");
                plain = AddBlock(h.Client.WorldImpl, "game:log-grown-pine-ud");
                withOwn = AddBlock(h.Client.WorldImpl, "game:log-resin-acacia-ud");
                withOwn.ParticleProperties = new[] { own };
                serverResin = AddBlock(h.Server.WorldImpl, "game:log-resin-pine-ud");
            });

            var beetles = Assert.Single(resin.ParticleProperties);
            Assert.Equal(EnumParticleModel.Cube, beetles.ParticleModel);
            Assert.False(beetles.TerrainCollision);
            Assert.Null(plain.ParticleProperties);
            Assert.Null(serverResin.ParticleProperties);
            // The acacia log's own entry keeps first place, and the beetle entry is appended after
            // it rather than replacing the array.
            Assert.Equal(new[] { own, beetles }, withOwn.ParticleProperties);
        }
    }
}
