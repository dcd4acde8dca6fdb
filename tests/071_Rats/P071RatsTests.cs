using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Xunit;

namespace Tests.P071
{
    public class P071RatsTests
    {
        /// <summary>Spawns a rat whose genetics behavior carries the given genome and the "Rat" interpreter; returns its coat index.</summary>
        static int CoatOf(string genome)
        {
            using var host = TestHost.Start(typeof(Rats.RatsModSystem), "071_Rats");
            var rat = new EntityAgent { Code = new AssetLocation("rats:rat") };
            rat.Properties = new EntityProperties { Code = rat.Code, Attributes = JsonObject.FromJson("{ interpreters: ['Rat'], genome: " + genome + " }") };
            rat.AddBehavior(host.Server.ClassRegistry.CreateEntityBehavior(rat, "genelib.genetics"));
            host.Server.World.SpawnEntity(rat);
            return rat.WatchedAttributes.GetInt("textureIndex", -1);
        }

        [Fact]
        public void P071SpawnedRatGetsTheCoatOfItsGenome()
        {
            // Agouti (one copy is enough), chinchilla, blue and chocolate on both copies.
            Assert.Equal(7, CoatOf("{ agouti: ['agouti','nonagouti'], albino: ['chinchilla','chinchilla'], blue: ['blue','blue'], brown: ['chocolate','chocolate'] }"));
        }

        [Theory]
        [InlineData("{ albino: ['albino','albino'], agouti: ['agouti','agouti'], blue: ['blue','blue'] }", 0)]   // albino hides all
        [InlineData("{ albino: ['albino','chinchilla'], agouti: ['nonagouti','nonagouti'], brown: ['chocolate','chocolate'] }", 3)] // one chinchilla is not enough
        [InlineData("{ agouti: ['agouti','agouti'], blue: ['blue','normal'] }", 1)]   // blue needs both copies
        [InlineData("{ albino: ['chinchilla','chinchilla'], blue: ['blue','blue'] }", 9)]
        [InlineData("{ }", 2)]
        public void P071CoatFollowsTheLoci(string genome, int coat)
        {
            Assert.Equal(coat, CoatOf(genome));
        }
    }
}
