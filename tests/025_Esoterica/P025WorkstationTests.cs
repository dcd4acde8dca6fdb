/*
 * Tests for the lore workstations, plus the helpers every P025 test file uses. Start builds a host
 * with EsotericaModSystem and the 025_Esoterica assets. Place and Item register a block or item on
 * both the server and client worlds and return the server's instance, and Be reads the server's
 * block entity at At. Each workstation test puts inputs straight into the block entity's
 * inventory, ticks the host past the work time and checks the slots; most also confirm that a
 * right click opens the station's dialog on the client.
 */
using System;
using System.Linq;
using Esoterica;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P025
{
    /// <summary>The lore workstations: each turns its inputs into its output over its time on the server, and a right click opens its dialog on the client.</summary>
    public class P025WorkstationTests
    {
        /// <summary>
        /// This is the shared spot for the workstations, and the only position Be reads.
        /// </summary>
        internal static readonly BlockPos At = new BlockPos(10, 5, 10);

        internal static GameHost Start() => TestHost.Start(typeof(EsotericaModSystem), "025_Esoterica");

        /// <summary>A block of the registered class (or a plain block) on both sides' worlds, placed at pos on each (pos null: not placed).</summary>
        internal static Block Place(GameHost host, string blockClass, string code, string entityClass, BlockPos pos)
        {
            Block block = null;
            // The server pair comes first in the array; the cast to CoreAPIBase gives both tuples
            // the same element type.
            foreach (var (api, world) in new[] { ((CoreAPIBase)host.Server, host.Server.WorldImpl), (host.Client, host.Client.WorldImpl) })
            {
                // A null blockClass gives a plain Block; otherwise each side's own registry
                // supplies the class.
                var b = blockClass == null ? new Block() : (Block)Activator.CreateInstance(api.ClassRegistry.GetBlockClass(blockClass));
                b.Code = new AssetLocation(code);
                b.EntityClass = entityClass;
                world.AddBlock(b);
                // A null pos registers the block without putting it in the world.
                if (pos != null) world.BlockAccessor.SetBlock(b.BlockId, pos);
                // Only the server's instance is returned, so block ids and references that tests
                // compare come from the server world.
                if (api == host.Server) block = b;
            }
            return block;
        }

        internal static Item Item(GameHost host, string code, int durability = 0)
        {
            // The client gets its own Item with the same code and durability; only the server's
            // instance is returned.
            var item = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation(code), Durability = durability });
            host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation(code), Durability = durability });
            return item;
        }

        /// <summary>
        /// The cast throws if the block entity at At is of another type.
        /// </summary>
        static T Be<T>(GameHost host) where T : BlockEntity => (T)host.Server.WorldImpl.BlockAccessor.GetBlockEntity(At);

        [Fact]
        public void StudyDeskWritesTheInksLoreBookFromHistoryLoreAndOpensItsDialog()
        {
            using var host = Start();
            var player = host.Join("Scholar");
            var block = Place(host, "BlockStudy", "esoterica:study", "BlockEntityStudy", At);
            var book = Item(host, "esoterica:lore3-heart3");
            var be = Be<BlockEntityStudy>(host);
            // The interaction runs against the server world, and the asserted dialog opens on the
            // client.
            Assert.True(block.OnBlockInteractStart(host.Server.WorldImpl, player, new BlockSelection { Position = At.Copy() }));
            Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogStudy>());

            // Slot 0 takes the history lore, slot 1 takes two heart inks, and slot 2 is the
            // output.
            be.Inventory[0].Itemstack = new ItemStack(Item(host, "esoterica:lore3-history3"));
            be.Inventory[1].Itemstack = new ItemStack(Item(host, "esoterica:scribaesoterica-heart"), 2);
            // 29 s is short of the work time; by 30.5 s the heart lore book has appeared, one ink
            // is used up and the history remains.
            host.Tick(29000);
            Assert.True(be.Inventory[2].Empty);
            host.Tick(1500);
            Assert.Same(book, be.Inventory[2].Itemstack.Collectible);
            Assert.Equal(1, be.Inventory[1].StackSize);
            Assert.Equal("lore3-history3", be.Inventory[0].Itemstack.Collectible.Code.Path);

            // With the ink in the first slot it is still the ink that is used up, not the history.
            var history = be.Inventory[0].Itemstack;
            // The swap puts the single remaining ink in slot 0 and the history in slot 1, and the
            // output is emptied for the next run.
            be.Inventory[0].Itemstack = be.Inventory[1].Itemstack;
            be.Inventory[1].Itemstack = history;
            be.Inventory[2].Itemstack = null;
            host.Tick(30500);
            Assert.Same(book, be.Inventory[2].Itemstack.Collectible);
            // The ink in slot 0 is consumed, and the history in slot 1 is kept.
            Assert.True(be.Inventory[0].Empty);
            Assert.Equal("lore3-history3", be.Inventory[1].Itemstack.Collectible.Code.Path);
        }

        [Fact]
        public void TotemWearsMatchingLoreIntoSaltsAndItsTypesItem()
        {
            using var host = Start();
            var player = host.Join("Scholar");
            var block = Place(host, "BlockTotem", "esoterica:totemaesoterica-forge-north", "BlockEntityTotem", At);
            var be = Be<BlockEntityTotem>(host);
            Assert.True(block.OnBlockInteractStart(host.Server.WorldImpl, player, new BlockSelection { Position = At.Copy() }));
            Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogTotem>());
            // Salts and charcoal are registered before the run, since the asserts later find them
            // in the output slots.
            Item(host, "esoterica:salts-forge");
            Item(host, "game:charcoal");
            var lore = new ItemStack(Item(host, "esoterica:lore4-forge4", 100));
            be.Inventory[0].Itemstack = lore;

            // 601 s of ticks yield three forge salts and one charcoal, and take 5 of the lore's
            // 100 durability.
            host.Tick(601000);
            Assert.Equal("salts-forge", be.Inventory[1].Itemstack.Collectible.Code.Path);
            Assert.Equal(3, be.Inventory[1].StackSize);
            Assert.Equal("charcoal", be.Inventory[2].Itemstack.Collectible.Code.Path);
            Assert.Equal(95, lore.Attributes.GetInt("durability"));
        }

        [Fact]
        public void TotemIgnoresLoreOfAnotherTypeOrBelowTierThree()
        {
            using var host = Start();
            Place(host, "BlockTotem", "esoterica:totemaesoterica-forge-north", "BlockEntityTotem", At);
            var be = Be<BlockEntityTotem>(host);
            Item(host, "esoterica:salts-forge");
            Item(host, "game:charcoal");
            // Heart lore fails the type match with the forge totem, and tier-2 forge lore fails
            // the tier check; each run leaves the output empty.
            be.Inventory[0].Itemstack = new ItemStack(Item(host, "esoterica:lore4-heart4", 100));
            host.Tick(601000);
            Assert.True(be.Inventory[1].Empty);
            be.Inventory[0].Itemstack = new ItemStack(Item(host, "esoterica:lore2-forge2", 100));
            host.Tick(601000);
            Assert.True(be.Inventory[1].Empty);
        }

        [Fact]
        public void ProporticantMakesHistoryLoreWithWinterAndGrayLoreWithEdge()
        {
            using var host = Start();
            var player = host.Join("Scholar");
            var block = Place(host, "BlockProporticant", "esoterica:proporticant", "BlockEntityProporticant", At);
            var be = Be<BlockEntityProporticant>(host);
            Assert.True(block.OnBlockInteractStart(host.Server.WorldImpl, player, new BlockSelection { Position = At.Copy() }));
            Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogProporticant>());
            Item(host, "esoterica:lore3-history3");
            Item(host, "esoterica:lore-gray");
            // Tier-3 moth lore with winter substance yields tier-3 history lore and uses up both
            // inputs.
            be.Inventory[0].Itemstack = new ItemStack(Item(host, "esoterica:lore3-moth3"));
            be.Inventory[1].Itemstack = new ItemStack(Item(host, "esoterica:subsaesoterica-winter"));
            host.Tick(30500);
            Assert.Equal("lore3-history3", be.Inventory[2].Itemstack.Collectible.Code.Path);
            Assert.True(be.Inventory[0].Empty && be.Inventory[1].Empty);

            be.Inventory[2].Itemstack = null;
            // Tier-2 edge lore with edge substance yields four gray lore.
            be.Inventory[0].Itemstack = new ItemStack(Item(host, "esoterica:lore2-edge2"));
            be.Inventory[1].Itemstack = new ItemStack(Item(host, "esoterica:subsaesoterica-edge"));
            host.Tick(30500);
            Assert.Equal("lore-gray", be.Inventory[2].Itemstack.Collectible.Code.Path);
            Assert.Equal(4, be.Inventory[2].StackSize);
        }

        [Fact]
        public void ReconciliarchTurnsTwoGrayLoreIntoTheCandlesLoreAndBurnsACandle()
        {
            using var host = Start();
            var player = host.Join("Scholar");
            var block = Place(host, "BlockReconciliarch", "esoterica:reconciliarch", "BlockEntityReconciliarch", At);
            // The one-candle bunch is registered and placed away from the station, and the
            // two-candle bunch goes above it; afterwards the block above is expected to be the
            // one-candle bunch.
            var fewer = Place(host, null, "esoterica:bunchocandles-pink-1", null, new BlockPos(0, 1, 0));
            Place(host, null, "esoterica:bunchocandles-pink-2", null, At.UpCopy());
            var be = Be<BlockEntityReconciliarch>(host);
            Assert.True(block.OnBlockInteractStart(host.Server.WorldImpl, player, new BlockSelection { Position = At.Copy() }));
            Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogReconciliarch>());
            Item(host, "esoterica:lore-heart");
            var gray = Item(host, "esoterica:lore-gray");
            // Both input slots hold stacks of the same gray item, and both are consumed.
            be.Inventory[0].Itemstack = new ItemStack(gray);
            be.Inventory[1].Itemstack = new ItemStack(gray);
            host.Tick(30500);
            Assert.Equal("lore-heart", be.Inventory[2].Itemstack.Collectible.Code.Path);
            Assert.Same(fewer, host.Server.WorldImpl.BlockAccessor.GetBlock(At.UpCopy()));
            Assert.True(be.Inventory[0].Empty && be.Inventory[1].Empty);
        }

        [Fact]
        public void AlchemicaToolsSublimateTwoSaltsIntoTheNextSubstanceInTheChain()
        {
            using var host = Start();
            var player = host.Join("Scholar");
            Place(host, null, "esoterica:alchemicatools", "BlockEntityAlchemicaTools", At);
            var be = Be<BlockEntityAlchemicaTools>(host);
            // This station is placed as a plain Block, so it is opened through its block entity's
            // right click.
            Assert.True(be.OnPlayerRightClick(player, new BlockSelection { Position = At.Copy() }));
            Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogAlchemicaTools>());
            Item(host, "esoterica:subsaesoterica-edge");
            be.Inventory[0].Itemstack = new ItemStack(Item(host, "esoterica:salts-forge"));
            be.Inventory[1].Itemstack = new ItemStack(Item(host, "esoterica:salts-edge"));
            host.Tick(30500);
            Assert.Equal("subsaesoterica-edge", be.Inventory[2].Itemstack.Collectible.Code.Path);
            Assert.True(be.Inventory[0].Empty && be.Inventory[1].Empty);
        }

        [Fact]
        public void AlchemicaToolsRefuseSaltsThatAreNotNeighboursInTheChain()
        {
            using var host = Start();
            Place(host, null, "esoterica:alchemicatools", "BlockEntityAlchemicaTools", At);
            var be = Be<BlockEntityAlchemicaTools>(host);
            Item(host, "esoterica:subsaesoterica-heart");
            // Forge and heart salts are not neighbours in the chain, so no work starts: the output
            // stays empty and alchemyTime stays 0.
            be.Inventory[0].Itemstack = new ItemStack(Item(host, "esoterica:salts-forge"));
            be.Inventory[1].Itemstack = new ItemStack(Item(host, "esoterica:salts-heart"));
            host.Tick(30500);
            Assert.True(be.Inventory[2].Empty);
            Assert.Equal(0, be.alchemyTime);
        }

        [Fact]
        public void EaselPaintsTheMasterpieceOfMatchingSubstanceAndLore()
        {
            using var host = Start();
            var player = host.Join("Scholar");
            Place(host, null, "esoterica:easel", "BlockEntityEasel", At);
            // The moth painting is registered and placed off to one side so that the output can be
            // compared with it.
            var painting = Place(host, "BlockMasterpiece", "esoterica:masterpiece-moth-north", null, new BlockPos(0, 1, 0));
            var be = Be<BlockEntityEasel>(host);
            Assert.True(be.OnPlayerRightClick(player, new BlockSelection { Position = At.Copy() }));
            Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogEasel>());
            // The slots are 0 sticks, 1 parchment, 2 substance, 3 lore and 4 output.
            be.Inventory[0].Itemstack = new ItemStack(Item(host, "game:stick"), 5);
            be.Inventory[1].Itemstack = new ItemStack(Item(host, "game:paper-parchment"));
            be.Inventory[2].Itemstack = new ItemStack(Item(host, "esoterica:subsaesoterica-moth"));
            be.Inventory[3].Itemstack = new ItemStack(Item(host, "esoterica:lore4-moth4"));
            // One painting uses 4 of the 5 sticks, the parchment and the substance, while the lore
            // stays in its slot.
            host.Tick(30500);
            Assert.Same(painting, be.Inventory[4].Itemstack.Collectible);
            Assert.Equal(1, be.Inventory[0].StackSize);
            Assert.True(be.Inventory[1].Empty && be.Inventory[2].Empty);
            Assert.Equal("lore4-moth4", be.Inventory[3].Itemstack.Collectible.Code.Path);
        }
    }
}
