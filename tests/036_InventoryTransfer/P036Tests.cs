/*
 * Tests an inventory export and import command pair for admins: /exportinv gathers the player's
 * own inventories, nearby containers, decor blocks and, with --all, crafted building blocks into a
 * manifest json stored in mod config under the player's name, and /importinv reads it back,
 * placing import chests for what does not fit. The helpers register items and blocks on the server
 * world, fill inventories to force overflow, and encode tree attributes as Base64 the way manifest
 * entries carry them. Each test starts its own host, builds the world or writes a manifest
 * directly, runs one command line and checks the reported counts, the stored entries and the
 * resulting slots.
 */
using System;
using System.IO;
using System.Linq;
using InventoryTransfer;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Xunit;

namespace Tests.P036
{
    /// <summary>A carried pouch: its contents are the stacks kept under "slots" in the pouch stack's attributes.</summary>
    class P036Pouch : Item, IHeldBag
    {
        /// <summary>
        /// Reads the "slots" tree and clones each stored stack, so callers get copies; a missing
        /// slots tree, or one that is not a TreeAttribute, gives an empty array. Each value under
        /// slots is cast to ItemstackAttribute.
        /// </summary>
        public ItemStack[] GetContents(ItemStack bagstack, IWorldAccessor world)
            => (bagstack.Attributes.GetTreeAttribute("slots") as TreeAttribute)?.Values.Select(a => ((ItemstackAttribute)a).value.Clone()).ToArray() ?? new ItemStack[0];
        /// <summary>
        /// Passes a null world, which GetContents does not use.
        /// </summary>
        public bool IsEmpty(ItemStack bagstack) => GetContents(bagstack, null).Length == 0;
    }

    public class P036Tests
    {
        /// <summary>
        /// Manifest file name for the player named P036; the import test copies it to the same
        /// pattern with another player's name, since each player's manifest is found by name.
        /// </summary>
        const string Manifest = "calvoza_inventory_transfer_P036.json";

        static GameHost Start() => TestHost.Start(typeof(TransferSystem), "036_InventoryTransfer");

        /// <summary>
        /// EntityClass is set only for blocks that need a block entity, such as the chest used as a
        /// scanned container.
        /// </summary>
        static Block AddBlock(GameHost host, string code, EnumBlockMaterial mat, string entityClass = null)
            => host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation(code), BlockMaterial = mat, EntityClass = entityClass });

        /// <summary>Fills the player's hotbar and backpack with flint (so nothing more fits) and adds the stick item; gives the flint.</summary>
        static Item FillBagsWithFlint(GameHost host, IPlayer player)
        {
            var flint = AddItem(host, "game:flint");
            // The stick is registered though only the flint is returned, so manifests naming
            // game:stick refer to a known item during import.
            AddItem(host, "game:stick");
            foreach (var name in new[] { "hotbar", "backpack" })
                foreach (var slot in player.InventoryManager.GetOwnInventory(name)) slot.Itemstack = new ItemStack(flint, 64);
            return flint;
        }

        static Item AddItem(GameHost host, string code) => host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation(code) });

        /// <summary>
        /// Writes the tree with its own ToBytes into a memory stream and returns it as Base64, the
        /// form TransferableItem.AttributesBase64 holds. The writer is disposed before ToArray,
        /// which a MemoryStream still allows after it is closed.
        /// </summary>
        static string Base64(ITreeAttribute tree)
        {
            using var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms)) tree.ToBytes(w);
            return Convert.ToBase64String(ms.ToArray());
        }

        [Fact]
        public void ExportWritesPlayerContainerAndDecorItemsAndFiltersRawBlocks()
        {
            using var host = Start();
            var player = host.Join("P036", "admin");
            var flint = AddItem(host, "game:flint");
            var stick = AddItem(host, "game:stick");
            var granite = AddBlock(host, "game:rock-granite", EnumBlockMaterial.Stone);
            var chest = AddBlock(host, "game:chest-east", EnumBlockMaterial.Wood, "ImportChest");
            var banner = AddBlock(host, "game:banner-red", EnumBlockMaterial.Cloth);
            AddBlock(host, "game:planks-oak", EnumBlockMaterial.Wood);

            var hotbar = player.InventoryManager.GetOwnInventory("hotbar");
            hotbar[0].Itemstack = new ItemStack(flint, 5);
            hotbar[0].Itemstack.Attributes.SetString("note", "kept");
            // Granite is a stone block with a rock code, so the export leaves it out and reports
            // its stack size of 10 under Filtered.
            hotbar[1].Itemstack = new ItemStack(granite, 10);
            var acc = host.Server.World.BlockAccessor;
            var at = player.Entity.Pos.AsBlockPos;
            acc.SetBlock(chest.Id, at.AddCopy(2, 0, 0));
            ((IBlockEntityContainer)acc.GetBlockEntity(at.AddCopy(2, 0, 0))).Inventory[0].Itemstack = new ItemStack(stick, 4);
            acc.SetBlock(banner.Id, at.AddCopy(0, 0, 2));
            // Planks above the player are not in the plain export's expected list; only the --all
            // test picks them up.
            acc.SetBlock(host.Server.World.GetBlock(new AssetLocation("game:planks-oak")).Id, at.AddCopy(0, 1, 0));

            var result = host.RunServerLine("/exportinv", player);

            Assert.Contains("Scanned 1 containers.", result);
            Assert.Contains("Picked 1 decor blocks.", result);
            Assert.Contains("Saved 4 items.", result);
            Assert.Contains("Filtered 10 blocks.", result);
            var items = host.Server.LoadModConfig<SavedInventoryData>(Manifest).Items;
            // Expected order: the chest block as container_block, the player's flint, the chest's
            // stick as container, then the banner as decor.
            Assert.Equal(new[] { "game:chest-east/container_block", "game:flint/player", "game:stick/container", "game:banner-red/decor" },
                items.Select(i => i.ItemCode + "/" + i.Source));
            Assert.Equal(5, items[1].Quantity);
            Assert.Equal("Item", items[1].ItemType);
            Assert.Equal("Block", items[0].ItemType);
        }

        [Fact]
        public void ExportAllAddsCraftedBuildBlocksButNotLogsOrRock()
        {
            using var host = Start();
            var player = host.Join("P036", "admin");
            var at = player.Entity.Pos.AsBlockPos;
            var acc = host.Server.World.BlockAccessor;
            acc.SetBlock(AddBlock(host, "game:planks-oak", EnumBlockMaterial.Wood).Id, at.AddCopy(1, 0, 0));
            acc.SetBlock(AddBlock(host, "game:log-oak", EnumBlockMaterial.Wood).Id, at.AddCopy(2, 0, 0));
            acc.SetBlock(AddBlock(host, "game:rock-granite", EnumBlockMaterial.Stone).Id, at.AddCopy(3, 0, 0));
            acc.SetBlock(AddBlock(host, "game:stonebricks-granite", EnumBlockMaterial.Stone).Id, at.AddCopy(4, 0, 0));

            Assert.DoesNotContain("build blocks", host.RunServerLine("/exportinv", player));
            // The final assert reads the manifest written by this --all run.
            var result = host.RunServerLine("/exportinv --all", player);

            Assert.Contains("Picked 2 build blocks (--all).", result);
            Assert.Equal(new[] { "game:planks-oak", "game:stonebricks-granite" },
                host.Server.LoadModConfig<SavedInventoryData>(Manifest).Items.Select(i => i.ItemCode));
        }

        [Fact]
        public void ImportGivesExportedStacksBackWithAttributes()
        {
            using var host = Start();
            var player = host.Join("P036", "admin");
            var hotbar = player.InventoryManager.GetOwnInventory("hotbar");
            hotbar[0].Itemstack = new ItemStack(AddItem(host, "game:flint"), 5);
            hotbar[0].Itemstack.Attributes.SetString("note", "kept");
            host.RunServerLine("/exportinv", player);
            // Cleared so the import must refill the slot instead of finding the stack still there.
            hotbar[0].Itemstack = null;
            // A second admin's export afterwards keeps to his own manifest.
            var admin2 = host.Join("Q036", "admin");
            var hotbar2 = admin2.InventoryManager.GetOwnInventory("hotbar");
            hotbar2[0].Itemstack = new ItemStack(AddItem(host, "game:stick"), 2);
            host.RunServerLine("/exportinv", admin2);
            hotbar2[0].Itemstack = null;

            var result = host.RunServerLine("/importinv", player);

            Assert.Contains("player: 1 / 1  [OK]", result);
            Assert.Contains("Result: 100% PERFECT TRANSFER.", result);
            Assert.Equal(5, hotbar[0].StackSize);
            Assert.Equal("kept", hotbar[0].Itemstack.Attributes.GetString("note"));
            host.RunServerLine("/importinv", admin2);
            Assert.Equal("game:stick", hotbar2[0].Itemstack.Collectible.Code.ToString());
            Assert.Equal(2, hotbar2[0].StackSize);

            // The commands are the server keeper's: a plain player gets nothing from a manifest under his name.
            var other = host.Join("Other");
            // Copies P036's manifest under the plain player's name, so a manifest exists for him
            // and only the command's refusal leaves his hotbar empty.
            host.Server.StoreModConfig(host.Server.LoadModConfig<SavedInventoryData>(Manifest), "calvoza_inventory_transfer_Other.json");
            host.RunServerLine("/importinv", other);
            Assert.True(other.InventoryManager.GetOwnInventory("hotbar")[0].Empty);
        }

        [Fact]
        public void ImportOverflowFillsImportChestsSteppingEast()
        {
            using var host = Start();
            var player = host.Join("P036", "admin");
            FillBagsWithFlint(host, player);
            var data = new SavedInventoryData();
            data.Items.Add(new TransferableItem { ItemCode = "game:stick", ItemType = "Item", Quantity = 17 * 64, Source = "container" });
            host.Server.StoreModConfig(data, Manifest);
            var acc = host.Server.World.BlockAccessor;
            var at = player.Entity.Pos.AsBlockPos;
            // A wall east of the player is stepped over, not replaced.
            var wall = AddBlock(host, "game:planks-oak", EnumBlockMaterial.Wood);
            acc.SetBlock(wall.Id, at.EastCopy());

            var result = host.RunServerLine("/importinv", player);

            // This is the exact line the report is expected to contain for this overflow.
            Assert.Contains(" - In Chests: 1", result);
            var first = Assert.IsType<BlockEntityImportChest>(acc.GetBlockEntity(at));
            Assert.All(first.Inventory, s => Assert.Equal(64, s.StackSize));
            Assert.Same(wall, acc.GetBlock(at.EastCopy()));
            var second = Assert.IsType<BlockEntityImportChest>(acc.GetBlockEntity(at.EastCopy(2)));
            Assert.Equal(64, second.Inventory.Sum(s => s.StackSize));
        }

        [Fact]
        public void ImportListsWhatNoChestCouldTakeAsMissing()
        {
            using var host = Start();
            var player = host.Join("P036", "admin");
            var flint = FillBagsWithFlint(host, player);
            // Full chests fill the whole row the import may step along, so no chest can be placed.
            var acc = host.Server.World.BlockAccessor;
            var chest = host.Server.World.GetBlock(new AssetLocation("inventorytransfer:importchest-east"));
            // 256 positions along +X, starting at the player's own block.
            for (int i = 0; i < 256; i++)
            {
                var pos = player.Entity.Pos.AsBlockPos.AddCopy(i, 0, 0);
                acc.SetBlock(chest.Id, pos);
                foreach (var slot in ((IBlockEntityContainer)acc.GetBlockEntity(pos)).Inventory) slot.Itemstack = new ItemStack(flint, 64);
            }
            var data = new SavedInventoryData();
            data.Items.Add(new TransferableItem { ItemCode = "game:stick", ItemType = "Item", Quantity = 10, Source = "container" });
            host.Server.StoreModConfig(data, Manifest);

            var result = host.RunServerLine("/importinv", player);

            Assert.Contains("container: 0 / 1  [MISSING 1]", result);
            Assert.Contains(" - In Chests: 0", result);
            Assert.Contains("[!] game:stick", result);
            Assert.DoesNotContain("PERFECT", result);
        }

        [Fact]
        public void ImportEmptiesVesselsSwapsMealBowlsAndReportsUnknownCodes()
        {
            using var host = Start();
            var player = host.Join("P036", "admin");
            AddItem(host, "game:bucket-wood");
            AddItem(host, "game:bowl-meal");
            AddItem(host, "game:bowl-empty");
            var bucketTree = new TreeAttribute();
            // The contents tree holds a string rather than a stack; the assert only checks that
            // the contents key is gone after import.
            bucketTree.GetOrAddTreeAttribute("contents").SetString("0", "water");
            var mealTree = new TreeAttribute();
            mealTree.SetString("recipeCode", "soup");
            var data = new SavedInventoryData();
            data.Items.Add(new TransferableItem { ItemCode = "game:bucket-wood", ItemType = "Item", Quantity = 1, Source = "player", AttributesBase64 = Base64(bucketTree) });
            data.Items.Add(new TransferableItem { ItemCode = "game:bowl-meal", ItemType = "Item", Quantity = 1, Source = "player", AttributesBase64 = Base64(mealTree) });
            data.Items.Add(new TransferableItem { ItemCode = "game:nosuchthing", ItemType = "Item", Quantity = 1, Source = "bag" });
            host.Server.StoreModConfig(data, Manifest);

            var result = host.RunServerLine("/importinv", player);

            Assert.Contains("Liquid vessels emptied: 1", result);
            Assert.Contains("bag: 0 / 1  [MISSING 1]", result);
            Assert.Contains("[!] game:nosuchthing", result);
            var landed = player.InventoryManager.GetOwnInventory("hotbar").Where(s => !s.Empty).Select(s => s.Itemstack).ToList();
            // Hotbar order: the bucket first, then the swapped bowl; the unknown item adds
            // nothing.
            Assert.Equal(new[] { "game:bucket-wood", "game:bowl-empty" }, landed.Select(s => s.Collectible.Code.ToString()));
            Assert.False(landed[0].Attributes.HasAttribute("contents"));
        }

        [Fact]
        public void CreativeModeRefusesBothCommands()
        {
            using var host = Start();
            var player = host.Join("P036", "admin");
            player.WorldData.CurrentGameMode = EnumGameMode.Creative;

            Assert.Contains("Export aborted", host.RunServerLine("/exportinv", player));
            Assert.Contains("Import aborted", host.RunServerLine("/importinv", player));
            Assert.Null(host.Server.LoadModConfig<SavedInventoryData>(Manifest));
        }

        [Fact]
        public void ExportPullsTheContentsOutOfHeldBagsAndBagsWithinThem()
        {
            using var host = Start();
            var player = host.Join("P036", "admin");
            var pouch = host.Server.WorldImpl.AddItem(new P036Pouch { Code = new AssetLocation("game:pouch") });
            var flint = AddItem(host, "game:flint");
            var stick = AddItem(host, "game:stick");
            var inner = new ItemStack(pouch);
            inner.Attributes.GetOrAddTreeAttribute("slots").SetItemstack("0", new ItemStack(stick, 2));
            var outer = new ItemStack(pouch);
            outer.Attributes.GetOrAddTreeAttribute("slots").SetItemstack("0", new ItemStack(flint, 3));
            outer.Attributes.GetOrAddTreeAttribute("slots").SetItemstack("1", inner);
            var hotbar = player.InventoryManager.GetOwnInventory("hotbar");
            hotbar[0].Itemstack = outer;
            hotbar[1].Itemstack = new ItemStack(pouch);

            var result = host.RunServerLine("/exportinv", player);

            Assert.Contains("Extracted 3 items from held bags.", result);
            var items = host.Server.LoadModConfig<SavedInventoryData>(Manifest).Items;
            // Sorted ordinally, so the assert does not depend on the order in which the export
            // writes entries.
            Assert.Equal(new[] { "game:flint/bag/3", "game:pouch/bag/1", "game:pouch/player/1", "game:pouch/player/1", "game:stick/bag/2" },
                items.Select(i => i.ItemCode + "/" + i.Source + "/" + i.Quantity).OrderBy(x => x, StringComparer.Ordinal));
        }
    }
}
