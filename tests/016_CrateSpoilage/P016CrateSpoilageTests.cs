/*
 * Checks a spoilage hover text for containers. A four-slot container gets the "SpoilCrate"
 * behavior, which is looked up by its registered name and attached before initialization. Tests
 * then read the container's block info. Perishable stacks in the same spoilage state are shown as
 * one line with their counts summed. Stacks that do not perish add nothing. When only one state is
 * present, it is shown as a single capitalised line without a count.
 */
using System;
using System.Text;
using CrateSpoilage;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P016
{
    public class P016CrateSpoilageTests
    {
        /// <summary>A crate-like container the registered "SpoilCrate" behavior is attached to.</summary>
        sealed class P016Crate : BlockEntityContainer
        {
            public InventoryGeneric Inv;
            public override InventoryBase Inventory => Inv;
        }

        static (P016Crate crate, Item fish, Item stone) Crate(GameHost host)
        {
            var api = host.Client;
            // The fish stays fresh for 96 hours (four days) and then takes 48 hours to spoil. Both
            // ranges are uniform with zero spread, so the times are exact.
            var fish = api.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:fish"), TransitionableProps = new[] { new TransitionableProperties { Type = EnumTransitionType.Perish, FreshHours = NatFloat.createUniform(96, 0), TransitionHours = NatFloat.createUniform(48, 0) } } });
            var stone = api.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stone") });
            var crate = new P016Crate { Inv = new InventoryGeneric(4, "crate", "1", api) };
            // The behavior type is found through the class registry by name and built with the
            // container as its constructor argument. It is added before Initialize so that
            // initialization reaches it.
            var type = api.ClassRegistry.BlockEntityBehaviorClassToTypeMapping["SpoilCrate"];
            crate.Behaviors.Add((BlockEntityBehavior)Activator.CreateInstance(type, crate));
            crate.Initialize(api);
            return (crate, fish, stone);
        }

        static string Info(BlockEntity be)
        {
            var dsc = new StringBuilder();
            be.GetBlockInfo(null, dsc);
            // Line endings are normalised so the expected strings can use "\n" on any platform.
            return dsc.ToString().ReplaceLineEndings("\n");
        }

        [Fact]
        public void HoverInfoSumsStacksPerSpoilageState()
        {
            using var host = TestHost.Start(typeof(CrateSpoilageModSystem), "016_CrateSpoilage");
            var (crate, fish, stone) = Crate(host);
            crate.Inv[0].Itemstack = new ItemStack(fish, 12);
            // The first look starts the stack's clock; two days later it has two of its four fresh days left.
            fish.UpdateAndGetTransitionStates(host.Client.World, crate.Inv[0]);
            host.Client.WorldImpl.CalendarImpl.Add(48);
            // These stacks arrive after the 48 hours have passed, so they start with the full four
            // days. The two fish stacks of 3 and 2 add up to the "5x" line, and the 7 stones do
            // not appear.
            crate.Inv[1].Itemstack = new ItemStack(fish, 3);
            crate.Inv[2].Itemstack = new ItemStack(stone, 7);
            crate.Inv[3].Itemstack = new ItemStack(fish, 2);

            Assert.Equal("12x fresh for 2 days\n5x fresh for 4 days\n", Info(crate));
        }

        [Fact]
        public void SingleStateIsOneCapitalisedLineAndNothingPerishableAddsNothing()
        {
            using var host = TestHost.Start(typeof(CrateSpoilageModSystem), "016_CrateSpoilage");
            var (crate, fish, stone) = Crate(host);
            // An empty container produces no text, and a container holding only stone produces
            // none either.
            Assert.Equal("", Info(crate));
            crate.Inv[1].Itemstack = new ItemStack(stone, 7);
            Assert.Equal("", Info(crate));

            crate.Inv[0].Itemstack = new ItemStack(fish, 12);
            Assert.Equal("Fresh for 4 days\n", Info(crate));
            // Half way through the two spoiling days.
            host.Client.WorldImpl.CalendarImpl.Add(120);
            // 120 hours is the 96 fresh hours plus 24 of the 48 spoiling hours, so 24/48 gives
            // 50%.
            Assert.Equal("50% spoiled\n", Info(crate));
        }
    }
}
