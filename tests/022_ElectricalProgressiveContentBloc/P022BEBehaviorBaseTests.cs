/*
 * Checks how BEBehaviorBase.IsBurned reads the block code. Burned builds a bare block entity with
 * a block of the given code, attaches a minimal subclass of the behavior, and returns IsBurned.
 * Only a lowercase "burned" part in the code counts.
 */
using ElectricalProgressive.Content.Block;
using Vintagestory.API.Common;
using Xunit;

namespace Tests.P022
{
    public class P022BEBehaviorBaseTests
    {
        sealed class P022Cable : BlockEntity { }

        sealed class P022CableBehavior : BEBehaviorBase
        {
            public P022CableBehavior(BlockEntity be) : base(be) { }
        }

        static bool Burned(string code)
        {
            var be = new P022Cable { Block = new Block { Code = new AssetLocation(code) } };
            var behavior = new P022CableBehavior(be);
            be.Behaviors.Add(behavior);
            return behavior.IsBurned;
        }

        [Fact]
        public void BurnedIsACaseSensitiveWordInTheBlocksName()
        {
            Assert.True(Burned("electricalprogressive:cable-copper-burned-ns"));
            Assert.False(Burned("electricalprogressive:cable-copper-ns"));
            // "Burned" with a capital letter is not matched, which shows the check is
            // case-sensitive.
            Assert.False(Burned("electricalprogressive:cable-Burned"));
        }
    }
}
