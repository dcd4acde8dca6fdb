/*
 * Checks the compat mod, which wires skill data into the tree-felling hooks of LoggingMod (loaded
 * from the 039 folder). Each test starts a fresh host with one pine log block, a tree-trunk block
 * and a felling axe registered, then joins a player who carries a skill set with the forestry
 * skill. Some tests fell a stack of pine logs with the axe and read the single dropped trunk item.
 * Others call the static hooks on FellingListener and BlockTreeTrunk directly. The last test
 * checks that disposing the host sets those hooks back to null.
 */
using System.IO;
using System.Linq;
using LoggingMod;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.GameContent;
using XLib.XLeveling;
using XSkills;
using Xunit;

namespace Tests.P040
{
    public class P040LoggingXSkillsCompatTests
    {
        /// <summary>
        /// Foot of the felled stack; FellPine places the lowest log here and breaks this position.
        /// </summary>
        static readonly BlockPos Stump = new BlockPos(512003, 120, 512003);

        /// <summary>The compat part with the felling part it hooks into, and the pine logs, trunk block and axe the felling works on.</summary>
        static GameHost Start() => TestHost.Start(typeof(LoggingXSkillsCompatMod.Core), "040_LoggingXSkillsCompatMod", h =>
        {
            var world = h.Server.WorldImpl;
            // The treeFellingGroupCode attribute puts this log in the 'pine' felling group, which
            // the hooks receive as the wood type.
            world.AddBlock(new Block { Code = new AssetLocation("game:log-grown-pine-ud"), Attributes = new JsonObject(JObject.Parse("{treeFellingGroupCode:'pine'}")) });
            // The trunk block that felling produces, with the TreeTrunk entity class.
            world.AddBlock(new BlockTreeTrunk { Code = new AssetLocation("loggingmod:treetrunk-pine-sm-no-north"), EntityClass = "TreeTrunk" });
            world.AddItem(new ItemAxe { Code = new AssetLocation("game:axe-felling-flint"), Tool = EnumTool.Axe });
            // LoggingMod is added as a second mod because the compat part only attaches to its
            // hooks.
            h.AddMod(typeof(LoggingMod.Core).Assembly, Path.Combine(TestHost.RepoRoot, "039_LoggingMod"));
        });

        static void FellPine(GameHost host, IServerPlayer player, int logs)
        {
            var acc = host.Server.World.BlockAccessor;
            // Stacks the logs upward from Stump with offsets 0 to logs-1, so logs = 5 fills Stump
            // through Stump+4.
            for (int y = 0; y < logs; y++) acc.SetBlock(acc.GetBlock(new AssetLocation("game:log-grown-pine-ud")).BlockId, Stump.UpCopy(y));
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(host.Server.World.GetItem(new AssetLocation("game:axe-felling-flint")));
            float mul = 1;
            // Breaking the bottom log with an axe in the active slot starts the felling; mul is
            // the break-speed multiplier passed by ref.
            host.Server.EventImpl.TriggerBreakBlock(player, new BlockSelection { Position = Stump }, ref mul);
        }

        /// <summary>A player with the skill set behavior its entity type gives it, and the forestry skill.</summary>
        static (IServerPlayer, PlayerSkill, Forestry) Forester(GameHost host)
        {
            var player = host.Join("P040");
            var skills = new PlayerSkillSet(player.Entity);
            player.Entity.AddBehavior(skills);
            // Skill levels and tiers are read from the player's skill set at the forestry skill's
            // id.
            var forestry = (Forestry)XLeveling.Instance(host.Server).GetSkill("forestry");
            return (player, skills[forestry.Id], forestry);
        }

        /// <summary>
        /// Single throws unless exactly one item entity is loaded, so each felling must drop
        /// exactly one trunk.
        /// </summary>
        static ItemStack Trunk(GameHost host) => host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Single().Itemstack;

        [Fact]
        public void LumberjackAndResinFarmerEnlargeTheFelledTrunk()
        {
            using var host = Start();
            var (player, forestry, ids) = Forester(host);
            // Lumberjack tier 2 adds one log to the 5 felled, giving 6. Resin farmer tier 1 scales
            // resin capacity by 1.25.
            forestry[ids.LumberjackId].Tier = 2;
            forestry[ids.ResinFarmerId].Tier = 1;
            FellPine(host, player, 5);
            var trunk = Trunk(host);
            var inv = new TreeTrunkInventory(host.Server, null);
            inv.FromTreeAttributes(trunk.Attributes);
            Assert.Equal(6, inv.LogCount);
            // Expected resin is MlPerLog × 6 logs × 1.25, so the capacity uses the enlarged log
            // count.
            Assert.Equal(LoggingConfig.Current.MlPerLog * 6 * 1.25f, trunk.Attributes.GetFloat("resinMaxMl"), 2);
        }

        [Fact]
        public void WithoutTiersTheFellingIsUnchanged()
        {
            using var host = Start();
            var (player, _, _) = Forester(host);
            FellPine(host, player, 5);
            var inv = new TreeTrunkInventory(host.Server, null);
            inv.FromTreeAttributes(Trunk(host).Attributes);
            Assert.Equal(5, inv.LogCount);
        }

        [Fact]
        public void OtherWoodsGetBatchResinScaledByFarmerAndExtractor()
        {
            using var host = Start();
            var (player, forestry, ids) = Forester(host);
            forestry[ids.ResinFarmerId].Tier = 1;
            forestry[ids.ResinExtractor].Tier = 1;
            // For oak with 5 logs, 10 per log and no incoming capacity, the result is 5 × 10 = 50,
            // × 1.25 (farmer) × 1.1 (extractor) = 68.75.
            Assert.Equal(5 * 10 * 1.25f * 1.1f, FellingListener.ResinCapacityModifier(player, "oak", 5, 10, 0), 3);
            // With an incoming capacity of 100 for acacia, the expected value is 100 × 1.25 = 125,
            // with no extractor factor.
            Assert.Equal(100f * 1.25f, FellingListener.ResinCapacityModifier(player, "acacia", 5, 10, 100), 3);
        }

        [Fact]
        public void MoreLaddersScalesSticksWithTheSkillLevel()
        {
            using var host = Start();
            var (player, forestry, ids) = Forester(host);
            Assert.Equal(10, BlockTreeTrunk.StickYieldModifier(player, 10));
            forestry[ids.MoreLaddersId].Tier = 1;
            forestry.Level = 5;
            // With tier 1, 10 sticks become 12 at level 5 and 13 at level 20, so the bonus grows
            // with the skill level.
            Assert.Equal(12, BlockTreeTrunk.StickYieldModifier(player, 10));
            forestry.Level = 20;
            Assert.Equal(13, BlockTreeTrunk.StickYieldModifier(player, 10));
        }

        [Fact]
        public void AfforestationGrantsTheBonusSaplingAtFullChanceOnlyWithATier()
        {
            using var host = Start();
            var (player, forestry, ids) = Forester(host);
            Assert.False(BlockTreeTrunk.BonusSaplingRoll(player));
            forestry[ids.AfforestationId].Tier = 3;
            // With an afforestation tier of 3 the roll succeeds every time, while with no tier it
            // fails.
            Assert.True(BlockTreeTrunk.BonusSaplingRoll(player));
        }

        [Fact]
        public void DisposingClearsTheHooks()
        {
            // No using here, because the test itself calls Dispose and then checks the hooks
            // afterwards.
            var host = Start();
            Assert.NotNull(FellingListener.LogYieldModifier);
            host.Dispose();
            Assert.Null(FellingListener.LogYieldModifier);
            Assert.Null(BlockTreeTrunk.BonusSaplingRoll);
        }
    }
}
