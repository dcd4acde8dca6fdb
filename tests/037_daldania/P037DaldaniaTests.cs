/*
 * Tests a mod's kitchen blocks: a stove with a firebox, four burners and a door, a galileo block
 * that steps through shape states, and a knife block. Place builds a block of a registered class,
 * with its entity class and selection boxes, in both the server and client worlds at one fixed
 * position. Use performs an interaction on a chosen selection box with an optional held stack and
 * the control key. LitStove brings a stove to burning through fuel, door and firestarter steps,
 * and the stove tests build on it to check heat, cooking, liquids, smelting and saved state.
 */
using System;
using System.Text;
using daldania;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P037
{
    public class P037DaldaniaTests
    {
        /// <summary>
        /// One fixed position shared by every placement, so each test holds a single placed block
        /// there.
        /// </summary>
        static readonly BlockPos At = new BlockPos(512002, 120, 512002);

        static GameHost Start() => TestHost.Start(typeof(GalileoBlock), "037_daldania");

        /// <summary>A block of a registered class with its block entity, placed in both worlds as a blocktype would give it.</summary>
        static T Place<T>(GameHost host, string blockClass, string entityClass, string code, Cuboidf[] selectionBoxes = null) where T : BlockEntity
        {
            // Done on both sides so server and client each have the block and its entity at At;
            // the entity returned is the server's.
            foreach (var api in new CoreAPIBase[] { host.Server, host.Client })
            {
                // Created from the class registered under the given name, as a blocktype naming
                // that class would be.
                var block = (Block)Activator.CreateInstance(api.ClassRegistry.GetBlockClass(blockClass));
                block.Code = new AssetLocation("daldania", code);
                block.EntityClass = entityClass;
                block.Shape = new CompositeShape();
                // The order of these boxes is what Use's box index selects.
                block.SelectionBoxes = selectionBoxes;
                api.WorldImpl.AddBlock(block);
                api.World.BlockAccessor.SetBlock(block.BlockId, At);
            }
            return (T)host.Server.World.BlockAccessor.GetBlockEntity(At);
        }

        static Item AddItem(GameHost host, string code, EnumTool? tool = null)
            => host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation(code), Tool = tool });

        static bool Use(GameHost host, IServerPlayer player, int box, ItemStack inHand = null, bool ctrl = false)
        {
            // A null stack leaves the slot as it is, so a call without inHand acts with whatever
            // the previous call left in hand.
            if (inHand != null) player.InventoryManager.ActiveHotbarSlot.Itemstack = inHand;
            // Set on every call, so the control key is off unless a call asks for it.
            player.Entity.Controls.CtrlKey = ctrl;
            var block = host.Server.World.BlockAccessor.GetBlock(At);
            // Returns the block's own result, which the tests read as whether the interaction was
            // taken.
            return block.OnBlockInteractStart(host.Server.World, player, new BlockSelection { Position = At, SelectionBoxIndex = box });
        }

        static BlockEntityStove LitStove(GameHost host, IServerPlayer player)
        {
            // The firebox, four burners on top, the door in front (north).
            var stove = Place<BlockEntityStove>(host, "blockstove", "blockentitystove", "stove", new[] { new Cuboidf(0, 0, 0.1f, 1, 0.8f, 1),
                new Cuboidf(0, 0.8f, 0.1f, 0.5f, 1, 0.55f), new Cuboidf(0.5f, 0.8f, 0.1f, 1, 1, 0.55f), new Cuboidf(0, 0.8f, 0.55f, 0.5f, 1, 1),
                new Cuboidf(0.5f, 0.8f, 0.55f, 1, 1, 1), new Cuboidf(0.2f, 0.1f, 0, 0.8f, 0.7f, 0.1f) });
            // With the door still closed, adding firewood to the firebox is refused.
            Assert.False(Use(host, player, 0, new ItemStack(AddItem(host, "game:firewood"), 10)));
            // Box 5 is the door; a use with the control key opens it, and only then does firewood
            // go in.
            Assert.True(Use(host, player, 5, ctrl: true));
            Assert.True(stove.IsDoorOpen());
            // Ten uses add the stack of 10 firewood and an eleventh is refused; the burn test
            // later expects the count to reach 0.
            for (int i = 0; i < 10; i++) Assert.True(Use(host, player, 0));
            Assert.False(Use(host, player, 0));
            // A firestarter used on the firebox lights the stove.
            Assert.True(Use(host, player, 0, new ItemStack(AddItem(host, "game:firestarter"))));
            // Cleared so that later Use calls without a stack start empty-handed.
            player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            return stove;
        }

        [Fact]
        public void StoveBurnsItsFirewoodAndHeatsOnlyWhileBurning()
        {
            using var host = Start();
            var player = host.Join("P037");
            var stove = LitStove(host, player);
            Assert.Equal(10f, stove.GetHeatStrength(host.Server.World, At, At.UpCopy()));

            host.Tick(10 * 24 * 1000 + 500);
            Assert.Equal(0f, stove.GetHeatStrength(host.Server.World, At, At.UpCopy()));
            var tree = new TreeAttribute();
            stove.ToTreeAttributes(tree);
            Assert.Equal(0, tree.GetInt("firewoodCount"));
            Assert.False(tree.GetBool("isBurning"));
        }

        [Fact]
        public void FiredPotWithRecipeIngredientsCooksIntoTheCookedPot()
        {
            using var host = Start();
            var player = host.Join("P037");
            var carrot = AddItem(host, "game:vegetable-carrot");
            // The cooked container block is registered so that the game:claypot-blue-cooked code
            // exists when the pot turns into it.
            host.Server.WorldImpl.AddBlock(new BlockCookedContainer { Code = new AssetLocation("game:claypot-blue-cooked") });
            var pot = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:claypot-blue-fired") });
            host.Server.GetCookingRecipes().Add(new CookingRecipe
            {
                Code = "vegetablestew",
                Ingredients = new[] { new CookingRecipeIngredient { Code = "veg", MinQuantity = 1, MaxQuantity = 4, ValidStacks = new[] { new CookingRecipeStack { Type = EnumItemClass.Item, Code = new AssetLocation("game:vegetable-*") } } } }
            });
            var stove = LitStove(host, player);

            Assert.True(Use(host, player, 1, new ItemStack(pot)));
            Assert.False(Use(host, player, 1, new ItemStack(AddItem(host, "game:stone"))));
            Assert.True(Use(host, player, 1, new ItemStack(carrot, 2)));
            Assert.True(Use(host, player, 1));
            host.Tick(60000);

            // Burner box 1 keeps its pot in Inventory[0]; in these tests the slot index is always
            // one below the box index (box 2 uses slot 1, box 3 slot 2).
            var cooked = stove.Inventory[0].Itemstack;
            Assert.Equal("claypot-blue-cooked", cooked.Collectible.Code.Path);
            Assert.Equal("vegetablestew", cooked.Attributes.GetString("recipeCode"));
            // Two carrots give 2 servings, within the recipe's range of 1 to 4.
            Assert.Equal(2f, cooked.Attributes.GetFloat("quantityServings"));
            Assert.Equal(2, cooked.Attributes.GetTreeAttribute("contents").GetItemstack("0").StackSize);
        }

        [Fact]
        public void BlacklistedRecipeNeverCooksAndTakingThePotDropsItsIngredients()
        {
            using var host = Start();
            var player = host.Join("P037");
            var ash = AddItem(host, "game:ash");
            var pot = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:claypot-blue-fired") });
            host.Server.GetCookingRecipes().Add(new CookingRecipe
            {
                Code = "Potash",
                Ingredients = new[] { new CookingRecipeIngredient { MinQuantity = 1, MaxQuantity = 1, ValidStacks = new[] { new CookingRecipeStack { Type = EnumItemClass.Item, Code = ash.Code } } } }
            });
            var stove = LitStove(host, player);
            Use(host, player, 2, new ItemStack(pot));
            Use(host, player, 2, new ItemStack(ash));
            host.Tick(60000);
            Assert.Equal("claypot-blue-fired", stove.Inventory[1].Itemstack.Collectible.Code.Path);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            int before = host.Server.WorldImpl.LoadedEntities.Count;
            Assert.True(Use(host, player, 2));
            Assert.True(stove.Inventory[1].Empty);
            Assert.Equal(before + 1, host.Server.WorldImpl.LoadedEntities.Count);
        }

        [Fact]
        public void LiquidIsPouredIntoThePotInTensAndTakenBackWithAnEmptyBowl()
        {
            using var host = Start();
            var player = host.Join("P037");
            var world = host.Server.WorldImpl;
            var water = world.AddItem(new Item { Code = new AssetLocation("game:waterportion"), Attributes = new JsonObject(Newtonsoft.Json.Linq.JObject.Parse("{waterTightContainerProps:{itemsPerLitre:100}}")) });
            var bucket = (BlockLiquidContainerBase)world.AddBlock(new BlockLiquidContainerBase { Code = new AssetLocation("game:woodbucket") });
            var bowl = world.AddBlock(new BlockLiquidContainerBase { Code = new AssetLocation("game:bowl-blue-fired") });
            var pot = world.AddBlock(new Block { Code = new AssetLocation("game:claypot-blue-fired") });
            var stove = LitStove(host, player);
            Assert.True(Use(host, player, 1, new ItemStack(pot)));
            var full = new ItemStack(bucket);
            bucket.SetContents(full, new[] { new ItemStack(water, 50) });

            Assert.True(Use(host, player, 1, full));
            // No stack is given, so the bucket from the previous call is still in hand and pours a
            // second 10.
            Assert.True(Use(host, player, 1));
            Assert.Equal(30, bucket.GetContent(full).StackSize);
            var tree = new TreeAttribute();
            stove.ToTreeAttributes(tree);
            // The pot's liquid is saved under recipe_item_0_0 for burner box 1, matching
            // recipe_item_3_0 for box 4 in the save test.
            Assert.Equal(20, tree.GetItemstack("recipe_item_0_0").StackSize);

            var emptyBowl = new ItemStack(bowl);
            Assert.True(Use(host, player, 1, emptyBowl));
            // The bowl is read through the bucket's GetContent, since both are
            // BlockLiquidContainerBase blocks.
            Assert.Equal(20, bucket.GetContent(emptyBowl).StackSize);
            tree = new TreeAttribute();
            stove.ToTreeAttributes(tree);
            Assert.Null(tree.GetItemstack("recipe_item_0_0"));

            // A bucket with less than ten left gives the pot only what it holds.
            var rest = new ItemStack(bucket);
            bucket.SetContents(rest, new[] { new ItemStack(water, 15) });
            Assert.True(Use(host, player, 1, rest));
            Assert.True(Use(host, player, 1));
            tree = new TreeAttribute();
            stove.ToTreeAttributes(tree);
            Assert.Equal(15, tree.GetItemstack("recipe_item_0_0").StackSize);
        }

        [Fact]
        public void CookTypeItemTurnsIntoItsSmeltedStackAfterItsDuration()
        {
            using var host = Start();
            var player = host.Join("P037");
            var bread = AddItem(host, "game:bread-spelt");
            var dough = AddItem(host, "game:dough-spelt");
            dough.CombustibleProps = new CombustibleProperties { SmeltingType = EnumSmeltType.Cook, MeltingPoint = 150, MeltingDuration = 10, SmeltedStack = new JsonItemStack { Type = EnumItemClass.Item, Code = bread.Code } };
            // Resolve looks up the bread item in the server world so the smelted stack has a
            // collectible to produce.
            dough.CombustibleProps.SmeltedStack.Resolve(host.Server.World, "test");
            var stove = LitStove(host, player);

            Assert.True(Use(host, player, 3, new ItemStack(dough, 3)));
            host.Tick(5000);
            Assert.Equal("dough-spelt", stove.Inventory[2].Itemstack.Collectible.Code.Path);
            host.Tick(60000);
            Assert.Equal("bread-spelt", stove.Inventory[2].Itemstack.Collectible.Code.Path);
            Assert.Equal(1, stove.Inventory[2].Itemstack.StackSize);

            var info = new StringBuilder();
            // Aimed at the north face, where the door box is, before asking for block info, which
            // is expected to mention the control right click.
            TestHost.Aim(host, At, BlockFacing.NORTH);
            stove.GetBlockInfo(player, info);
            Assert.Contains("control right click", info.ToString());
        }

        [Fact]
        public void StoveStateSurvivesSavingWithTheBurnerIngredients()
        {
            using var host = Start();
            var player = host.Join("P037");
            var carrot = AddItem(host, "game:vegetable-carrot");
            var pot = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:claypot-blue-fired") });
            host.Server.GetCookingRecipes().Add(new CookingRecipe { Code = "stew", Ingredients = new[] { new CookingRecipeIngredient { MinQuantity = 1, MaxQuantity = 4, ValidStacks = new[] { new CookingRecipeStack { Type = EnumItemClass.Item, Code = carrot.Code } } } } });
            var stove = LitStove(host, player);
            Use(host, player, 4, new ItemStack(pot));
            Use(host, player, 4, new ItemStack(carrot, 2));
            Use(host, player, 4);

            var tree = new TreeAttribute();
            stove.ToTreeAttributes(tree);
            var copy = new BlockEntityStove();
            copy.FromTreeAttributes(tree, host.Server.World);
            var again = new TreeAttribute();
            copy.ToTreeAttributes(again);
            Assert.Equal(2, again.GetItemstack("recipe_item_3_0").StackSize);
            Assert.True(again.GetBool("isDoorOpen"));
            Assert.Equal(240f, again.GetFloat("fuelBurnTime"));
        }

        [Fact]
        public void GalileoCyclesThroughTheStatesItHasShapesFor()
        {
            using var host = Start();
            var player = host.Join("P037");
            foreach (var n in new[] { 1, 2 }) host.Server.AssetsImpl.Add(new AssetLocation("daldania", $"shapes/block/galileo-{n}.json"), Encoding.UTF8.GetBytes("{}"));
            var galileo = Place<BlockEntityGalileo>(host, "blockgalileo", "blockentitygalileo", "galileo");

            Assert.Equal(1, galileo.State);
            Assert.True(Use(host, player, 0));
            Assert.Equal(2, galileo.State);
            Assert.True(Use(host, player, 0));
            Assert.Equal(1, galileo.State);

            var block = (BlockGalileo)galileo.Block;
            var capi = (ICoreClientAPI)host.Client;
            var mesh = block.GetOrCreateMeshData(capi, 2);
            Assert.Same(mesh, block.GetOrCreateMeshData(capi, 2));
            Assert.NotSame(mesh, block.GetOrCreateMeshData(capi, 3));
            block.OnUnloaded(host.Client);
            Assert.NotSame(mesh, block.GetOrCreateMeshData(capi, 2));
        }

        [Fact]
        public void KnifeBlockHoldsFourKnivesAndGivesBackTheLast()
        {
            using var host = Start();
            var player = host.Join("P037");
            var knife = AddItem(host, "game:knife-flint", EnumTool.Knife);
            var stick = AddItem(host, "game:stick");
            var be = Place<BlockEntityKnifeBlock>(host, "blockknifeblock", "blockentityknifeblock", "knifeblock");

            Assert.False(Use(host, player, 0, new ItemStack(stick)));
            Assert.True(Use(host, player, 0, new ItemStack(knife, 5)));
            for (int i = 0; i < 3; i++) Assert.True(Use(host, player, 0));
            Assert.False(Use(host, player, 0));
            Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            Assert.True(Use(host, player, 0));
            Assert.True(be.Inventory[3].Empty);
            Assert.False(be.Inventory[2].Empty);
            Assert.Equal("knife-flint", player.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Path);
        }
    }
}
