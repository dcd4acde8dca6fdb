/*
 * Tests the stew mod on a test host. A stove on ground is fuelled and lit, and a pot on top is
 * filled by hand with water and ingredients. Ticks then move the stew from Raw through Simmering
 * to KeptWarm and, once the fuel is gone, Cooling. Other tests serve bowls, cook in a firepit with
 * the pot as input, save and restore, resolve ingredient rules from a config file, mesh bowls on
 * the client, apply eating bonuses and check dialogs and config. The World helper gathers the
 * blocks and items for one side. HotPot, CookedPot and BrothPotAndFirepit build on it, and
 * TickUntil advances time until a condition holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EternalStew;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P051
{
    public class P051EternalStewTests
    {
        /// <summary>
        /// The stove sits here, with ground one block below, the pot one block above, and the
        /// firepit three blocks east.
        /// </summary>
        static readonly BlockPos At = new BlockPos(512000, 110, 512000);

        /// <summary>
        /// Holds the blocks and items of one side's world; PlaceStove and Use act on that same
        /// world.
        /// </summary>
        sealed class World
        {
            public readonly GameHost Host;
            public readonly Block Ground;
            public readonly BlockEternalStewStove Stove;
            public readonly BlockEternalStewPot Pot;
            public readonly Item Firewood, Water, Meat;
            public readonly Block EmptyBowl;
            public readonly BlockMealEternalStewBowl MealBowl;

            /// <summary>
            /// The server or the client world, chosen once in the constructor.
            /// </summary>
            readonly WorldImpl world;

            /// <summary>The blocks and items on the server's world, or on the client's.</summary>
            public World(GameHost host, bool client = false)
            {
                Host = host;
                world = client ? host.Client.WorldImpl : host.Server.WorldImpl;
                Ground = world.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
                Stove = (BlockEternalStewStove)world.GetBlock(new AssetLocation("eternalstew:eternalstewstove"));
                Pot = (BlockEternalStewPot)world.GetBlock(new AssetLocation("eternalstew:eternalstewpot-north"));
                // With a 10-second burn, one log gives a 10-second fuel buffer. Tests change
                // BurnDuration on this item, and the change only counts if it is made before the
                // fuel goes in.
                Firewood = world.AddItem(new Item { Code = new AssetLocation("game:firewood"), CombustibleProps = new CombustibleProperties { BurnDuration = 10, BurnTemperature = 700 } });
                // One item per litre, so ten uses of a ten-item stack pour ten litres.
                Water = world.AddItem(new Item { Code = new AssetLocation("game:waterportion"), Attributes = JsonObject.FromJson("{waterTightContainerProps:{itemsPerLitre:1}}") });
                Meat = world.AddItem(new Item { Code = new AssetLocation("game:redmeat-raw"), NutritionProps = new FoodNutritionProperties { FoodCategory = EnumFoodCategory.Protein, Satiety = 400 } });
                // A red bowl: the bowl type comes in each clay colour of the host's fired bowls.
                EmptyBowl = world.AddBlock(new Block { Code = new AssetLocation("game:bowl-red-fired") });
                // The colour variant is set by hand so the red meal bowl looked up next matches
                // this empty bowl.
                EmptyBowl.VariantStrict["color"] = "red";
                MealBowl = (BlockMealEternalStewBowl)world.GetBlock(new AssetLocation("eternalstew:bowl-red-meal"));
            }

            /// <summary>Ground, the stove on it and, when asked, the pot on the stove.</summary>
            public BlockEntityEternalStewStove PlaceStove(bool withPot = false)
            {
                var ba = world.BlockAccessor;
                ba.SetBlock(Ground.BlockId, At.DownCopy());
                ba.SetBlock(Stove.BlockId, At);
                if (withPot) ba.SetBlock(Pot.BlockId, At.UpCopy());
                // Read back after placement, so this is the block entity that the stove block
                // created.
                return (BlockEntityEternalStewStove)ba.GetBlockEntity(At);
            }

            /// <summary>
            /// Interacts with the block's top face at the position and returns whether the block
            /// handled it.
            /// </summary>
            public bool Use(Block block, IPlayer player, BlockPos pos) => block.OnBlockInteractStart(world, player, new BlockSelection { Position = pos, Face = BlockFacing.UP });
        }

        static GameHost Start() => TestHost.Start(typeof(EternalStewSystem), "051_EternalStew");

        /// <summary>
        /// One of two logs moves into the stove's buffer as 10 seconds; igniting through IIgnitable
        /// takes over the default handling and starts the burn, which warms the stove and uses up
        /// fuel over two seconds.
        /// </summary>
        [Fact]
        public void FuelAddedByHandIsLitAndHeatsTheStove()
        {
            using var host = Start();
            var w = new World(host);
            var stove = w.PlaceStove();
            var player = host.Join("Cook");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(w.Firewood, 2);

            Assert.True(w.Use(w.Stove, player, At));
            Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);
            Assert.Equal(10f, stove.FuelBufferSeconds);

            var handling = EnumHandling.PassThrough;
            ((IIgnitable)w.Stove).OnTryIgniteBlockOver(player.Entity, At, 3f, ref handling);
            Assert.Equal(EnumHandling.PreventDefault, handling);
            Assert.True(stove.IsBurning);
            host.Tick(2000);
            Assert.InRange(stove.CurrentTemperatureC, 30f, 33f);
            Assert.True(stove.FuelBufferSeconds < 10f);
        }

        /// <summary>A lit stove hot enough to simmer, with the pot on it.</summary>
        static BlockEntityEternalStewPot HotPot(World w, IServerPlayer player, int burnSeconds = 1000)
        {
            var stove = w.PlaceStove(withPot: true);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(w.Firewood, 1);
            w.Firewood.CombustibleProps.BurnDuration = burnSeconds;
            Assert.True(w.Use(w.Stove, player, At));
            Assert.True(stove.TryIgnite(player));
            w.Host.Tick(13000);
            Assert.True(stove.CurrentTemperatureC >= 95f);
            return (BlockEntityEternalStewPot)w.Host.Server.World.BlockAccessor.GetBlockEntity(At.UpCopy());
        }

        /// <summary>Ten litres of water and four meat by hand into the hot pot, then ticks until the stew simmers and is kept warm.</summary>
        static BlockEntityEternalStewPot CookedPot(World w, IServerPlayer player, int burnSeconds = 1000)
        {
            var pot = HotPot(w, player, burnSeconds);
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(w.Water, 10);
            for (int i = 0; i < 10; i++) Assert.True(w.Use(w.Pot, player, At.UpCopy()));
            Assert.Equal(10f, pot.Stew.BaseLiquidLitres, 3);
            Assert.Equal(EsStewState.Raw, pot.Stew.State);

            hand.Itemstack = new ItemStack(w.Meat, 4);
            for (int i = 0; i < 4; i++) Assert.True(w.Use(w.Pot, player, At.UpCopy()));
            Assert.Equal(4f, pot.PendingIngredientUnits);
            TickUntil(w.Host, () => pot.Stew.State == EsStewState.Simmering);
            TickUntil(w.Host, () => pot.Stew.State != EsStewState.Simmering);
            Assert.Equal(EsStewState.KeptWarm, pot.Stew.State);
            Assert.Equal(2, pot.Stew.ServingsRemaining);
            return pot;
        }

        /// <summary>Ten litres of broth poured into the pot on a cold stove, picked up as a stack, and a firepit three blocks east.</summary>
        static (BlockEntityFirepit firepit, ItemStack pot) BrothPotAndFirepit(World w, IServerPlayer player)
        {
            w.PlaceStove(withPot: true);
            var placed = (BlockEntityEternalStewPot)w.Host.Server.World.BlockAccessor.GetBlockEntity(At.UpCopy());
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(w.Water, 10);
            for (int i = 0; i < 10; i++) w.Use(w.Pot, player, At.UpCopy());
            w.Host.Server.RegisterBlockEntityClass("Firepit", typeof(BlockEntityFirepit));
            var pit = w.Host.Server.WorldImpl.AddBlock(new BlockFirepit { Code = new AssetLocation("game:firepit"), EntityClass = "Firepit" });
            w.Host.Server.World.BlockAccessor.SetBlock(pit.BlockId, At.EastCopy(3));
            return ((BlockEntityFirepit)w.Host.Server.World.BlockAccessor.GetBlockEntity(At.EastCopy(3)), placed.CreatePickupStack());
        }

        /// <summary>
        /// Runs at most 1000 one-second ticks and stops early once the condition holds; the final
        /// assert fails the test if it never holds.
        /// </summary>
        static void TickUntil(GameHost host, Func<bool> done)
        {
            for (int s = 0; s < 1000 && !done(); s++) host.Tick(1000);
            Assert.True(done());
        }

        /// <summary>
        /// Using an empty bowl on the cooked pot turns it into a meal bowl with stew contents and
        /// the meaty-stew look, and takes at least part of a serving from the pot.
        /// </summary>
        [Fact]
        public void WaterAndMeatSimmerIntoAStewThatIsLadledIntoABowl()
        {
            using var host = Start();
            var w = new World(host);
            var player = host.Join("Cook");
            var pot = CookedPot(w, player);
            var hand = player.InventoryManager.ActiveHotbarSlot;

            hand.Itemstack = new ItemStack(w.EmptyBowl, 1);
            Assert.True(w.Use(w.Pot, player, At.UpCopy()));
            Assert.Same(w.MealBowl, hand.Itemstack.Collectible);
            Assert.NotEmpty(w.MealBowl.GetNonEmptyContents(host.Server.World, hand.Itemstack));
            Assert.True(pot.Stew.ServingsRemaining < 2);
            Assert.Equal(EsMealVisualLayout.MeatyStew, EsVisualDescriptor.FromAttributes(hand.Itemstack.Attributes).Layout);

            // Half the bowl eaten, then topped up: it holds one serving again, and the pot gives
            // only the half serving that the bowl lacked.
            var hunger = player.Entity.GetBehavior<EntityBehaviorHunger>();
            // Leaves room for exactly half of the bowl's satiety, so eating stops after half a
            // serving.
            hunger.Saturation = hunger.MaxSaturation - w.MealBowl.GetContentNutritionProperties(host.Server.World, hand, player.Entity).Sum(p => p.Satiety) / 2;
            w.MealBowl.OnHeldInteractStop(2f, hand, player.Entity, null, null);
            Assert.Equal(0.5f, w.MealBowl.GetQuantityServings(host.Server.World, hand.Itemstack), 3);
            // The pot's satiety mass is recorded before the top-up, so the difference equals half
            // of a full bowl's satiety.
            var satietyMass = pot.Stew.TotalSatietyMass;
            Assert.True(w.Use(w.Pot, player, At.UpCopy()));
            Assert.Equal(1f, w.MealBowl.GetQuantityServings(host.Server.World, hand.Itemstack), 3);
            var toppedUp = w.MealBowl.GetContentNutritionProperties(host.Server.World, hand, player.Entity).Sum(p => p.Satiety);
            Assert.Equal(toppedUp / 2, satietyMass - pot.Stew.TotalSatietyMass, 1);
        }

        /// <summary>
        /// Ten seconds of simmering after the fire is hot enough turn four meat in the firepit's
        /// cooking slots into two servings in the pot, and the slots end up empty.
        /// </summary>
        [Fact]
        public void APotOfBrothCooksTheIngredientsInItsCookingSlotsInAFirepit()
        {
            using var host = Start();
            var w = new World(host);
            var (firepit, pot) = BrothPotAndFirepit(w, host.Join("Cook"));

            // No pot, no cooking slots.
            Assert.Empty(firepit.Inventory.CookingSlots);
            // The cooking slots only appear once the pot is in the firepit's input slot.
            new DummySlot(pot).TryPutInto(host.Server.World, firepit.inputSlot);
            new DummySlot(new ItemStack(w.Meat, 4)).TryPutInto(host.Server.World, firepit.Inventory.CookingSlots[0], 4);
            // Set on the shared log before lighting, so the fire lasts through the 15 seconds of
            // ticks.
            w.Firewood.CombustibleProps.BurnDuration = 100;
            firepit.igniteWithFuel(new ItemStack(w.Firewood));
            // Hot enough within two seconds, then it simmers for ten.
            host.Tick(15000);

            Assert.Same(w.Pot, firepit.inputSlot.Itemstack?.Collectible);
            Assert.Equal(2, EsStewData.FromItem(firepit.inputSlot.Itemstack, host.Server).ServingsRemaining);
            Assert.All(firepit.Inventory.CookingSlots, s => Assert.True(s.Empty));
        }

        [Fact]
        public void AFirepitCookTakesOnlyWhatThePotHasRoomForAndLeavesTheRestInItsSlots()
        {
            using var host = Start();
            var w = new World(host);
            // 32 servings at two items each take 64 of the 80 meat; the other 16 stay in the
            // cooking slots.
            var (firepit, pot) = BrothPotAndFirepit(w, host.Join("Cook"));
            new DummySlot(pot).TryPutInto(host.Server.World, firepit.inputSlot);
            // 80 meat, 16 more than the 64 items (32 servings) the pot holds.
            new DummySlot(new ItemStack(w.Meat, 40)).TryPutInto(host.Server.World, firepit.Inventory.CookingSlots[0], 40);
            new DummySlot(new ItemStack(w.Meat, 40)).TryPutInto(host.Server.World, firepit.Inventory.CookingSlots[1], 40);
            w.Firewood.CombustibleProps.BurnDuration = 100;
            firepit.igniteWithFuel(new ItemStack(w.Firewood));
            host.Tick(15000);

            Assert.Equal(32, EsStewData.FromItem(firepit.inputSlot.Itemstack, host.Server).ServingsRemaining);
            Assert.Equal(16, firepit.Inventory.CookingSlots.Sum(s => s.StackSize));
        }

        /// <summary>
        /// Runs on the data alone, with no host. Perishing the last serving of a pot with no broth
        /// adds no litres, reports a change and leaves it Empty.
        /// </summary>
        [Fact]
        public void SpoilingAServingAddsNoBrothAndEmptiesAPotWithout()
        {
            var data = new EsStewData { ServingsRemaining = 1, TotalSatietyMass = 100, BaseLiquidLitres = 0f, State = EsStewState.Cooling };
            Assert.True(data.ApplyPerishedServings(1));
            Assert.Equal(0f, data.BaseLiquidLitres);
            Assert.Equal(EsStewState.Empty, data.State);
        }

        /// <summary>
        /// After a 120-second burn the stove goes cold and the stew starts Cooling. Jumping the
        /// calendar spoils one of its two servings, and a rotten stew is refused at the bowl with a
        /// message.
        /// </summary>
        [Fact]
        public void AStewLeftToCoolSpoilsAServingPerPerishSpanAndIsNotServed()
        {
            using var host = Start();
            var w = new World(host);
            var player = host.Join("Cook");
            // The stove's one piece of fuel runs out soon after the stew is cooked.
            var pot = CookedPot(w, player, burnSeconds: 120);

            TickUntil(host, () => pot.Stew.State == EsStewState.Cooling);
            // Moving the total hours forward by 50 and then ticking lets the pot apply the elapsed
            // perish time.
            host.Server.WorldImpl.CalendarImpl.TotalHoursValue += 50;
            host.Tick(300);
            Assert.Equal(1, pot.Stew.ServingsRemaining);
            Assert.True(pot.Stew.IsRotten);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(w.EmptyBowl, 1);
            // The use still counts as handled, but the hand keeps its empty bowl.
            Assert.True(w.Use(w.Pot, player, At.UpCopy()));
            Assert.Same(w.EmptyBowl, player.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible);
            Assert.Contains("The stew has spoiled.", player.Messages);
        }

        /// <summary>
        /// Saving and loading the trees keeps the stove's remaining fuel and burning state and the
        /// pot's raw stew with its queued ingredients.
        /// </summary>
        [Fact]
        public void StoveFuelAndPotStewAreKeptThroughASave()
        {
            using var host = Start();
            var w = new World(host);
            var player = host.Join("Cook");
            var pot = HotPot(w, player);
            var stove = (BlockEntityEternalStewStove)host.Server.World.BlockAccessor.GetBlockEntity(At);
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(w.Water, 7);
            for (int i = 0; i < 7; i++) w.Use(w.Pot, player, At.UpCopy());
            hand.Itemstack = new ItemStack(w.Meat, 3);
            for (int i = 0; i < 3; i++) w.Use(w.Pot, player, At.UpCopy());
            // The trees are taken while the stove burns, with seven litres and three meat added
            // but not yet cooked.
            TreeAttribute stoveTree = new TreeAttribute(), potTree = new TreeAttribute();
            stove.ToTreeAttributes(stoveTree);
            pot.ToTreeAttributes(potTree);

            var ba = host.Server.World.BlockAccessor;
            // Setting block id 0 clears the pot and then the stove, so PlaceStove creates new
            // block entities for the trees to load into.
            ba.SetBlock(0, At.UpCopy());
            ba.SetBlock(0, At);
            w.PlaceStove(withPot: true);
            var stove2 = (BlockEntityEternalStewStove)ba.GetBlockEntity(At);
            var pot2 = (BlockEntityEternalStewPot)ba.GetBlockEntity(At.UpCopy());
            Assert.NotSame(stove, stove2);
            stove2.FromTreeAttributes(stoveTree, host.Server.World);
            pot2.FromTreeAttributes(potTree, host.Server.World);
            // Checked on the original stove, so the equality that follows is not a trivial zero
            // against zero.
            Assert.True(stove.FuelBufferSeconds > 0);
            Assert.Equal(stove.FuelBufferSeconds, stove2.FuelBufferSeconds);
            Assert.True(stove2.IsBurning);
            Assert.Equal(7f, pot2.Stew.BaseLiquidLitres);
            Assert.Equal(EsStewState.Raw, pot2.Stew.State);
            Assert.Equal(3f, pot2.PendingIngredientUnits);
            Assert.Same(w.Meat, pot2.PendingIngredients[0].Collectible);
        }

        /// <summary>
        /// The rule file is written by the setup callback before the mod starts. A rule matching an
        /// exact code refuses carrots, and a wildcard rule sets the acorn's category and visual
        /// token. The reject tag refuses with its own reason code. Items without rules fall back to
        /// heuristics that depend on their codes.
        /// </summary>
        [Fact]
        public void UserRulesWinOverHeuristicsAndTheRejectTagRefuses()
        {
            const string rules = "{\"rules\":[{\"id\":\"no-carrots\",\"codes\":[\"game:carrot\"],\"accept\":false},{\"id\":\"acorn\",\"codes\":[\"acorn-*\"],\"broadCategory\":\"fruit\",\"visualToken\":\"fruit.acorn\"}]}";
            using var host = TestHost.Start(typeof(EternalStewSystem), "051_EternalStew", h =>
            {
                Directory.CreateDirectory(Path.Combine(h.DataPath, "ModConfig"));
                File.WriteAllText(Path.Combine(h.DataPath, "ModConfig", "eternalstew_ingredient_rules.json"), rules);
            });
            var world = host.Server.WorldImpl;
            // The resolver is read from a static that the mod set up when it started.
            var resolver = EsIngredientResolver.Current;

            var carrot = resolver.Resolve(new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:carrot") })));
            Assert.False(carrot.Accepted);
            Assert.Equal("no-carrots", carrot.MatchedRuleId);
            var acorn = resolver.Resolve(new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:acorn-oak") })));
            Assert.Equal("fruit.acorn", acorn.VisualToken);
            var onion = resolver.Resolve(new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:onion"), Tags = new TagSet("eternalstew-reject") })));
            Assert.Equal("tag-reject", onion.ReasonCode);
            Assert.Equal("vegetable.onion", resolver.Resolve(new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:onion-wild") }))).VisualToken);
            Assert.Equal("fruit.generic", resolver.Resolve(new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:pressedmash-pear") }))).VisualToken);
            Assert.False(resolver.Resolve(new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:spear-generic-flint") }))).Accepted);
        }

        [Fact]
        public void AServedBowlIsMeshedWithItsStewAndOnceRottenWithRotOnTheClient()
        {
            using var host = Start();
            var w = new World(host);
            var player = host.Join("Cook");
            CookedPot(w, player);
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(w.EmptyBowl, 1);
            Assert.True(w.Use(w.Pot, player, At.UpCopy()));
            // The client gets the served bowl; the game's claypot lends the textures, and its shapes have 1 (bowl), 2 (meaty stew) and 3 (rot) boxes of 24 vertices.
            var client = new World(host, client: true);
            // The bowl is sent to the client as bytes and resolved against the client world, like
            // a stack received from the server.
            var bowl = new ItemStack(hand.Itemstack.ToBytes());
            bowl.ResolveBlockOrItem(host.Client.World);
            host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:claypot-blue-cooked") });
            var rot = host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:rot") });
            // The client meal bowl's shape is set to the plain bowl so GenMesh has a base shape
            // from the assets added below.
            client.MealBowl.Shape = new CompositeShape { Base = new AssetLocation("game:block/clay/bowl") };
            foreach (var (path, boxes) in new[] { ("block/clay/bowl", 1), ("block/food/meal/meaty-stew", 2), ("block/food/meal/rot", 3) })
                host.Client.AssetsImpl.Add(new AssetLocation("game:shapes/" + path + ".json"), Encoding.UTF8.GetBytes("{ \"elements\": [" + string.Join(",", Enumerable.Repeat("{ \"from\": [0, 0, 0], \"to\": [1, 1, 1] }", boxes)) + "] }"));
            int Vertices(ItemStack stack) => client.MealBowl.GenMesh(new DummySlot(stack), host.Client.BlockTextureAtlas).VerticesCount;

            // The bowl (1 box) plus the meaty-stew layer (2 boxes) make 3 boxes of 24 vertices:
            // 72.
            Assert.Equal(24 + 48, Vertices(bowl));
            // Perished, its meat turns into rot while the bowl keeps the stew's stored look.
            var rotten = bowl.Clone();
            client.MealBowl.SetContents(rotten, new[] { new ItemStack(rot, 4) });
            // With rot as contents, the bowl (1 box) and the rot layer (3 boxes) give 4 × 24 = 96
            // vertices.
            Assert.Equal(24 + 72, Vertices(rotten));
        }

        /// <summary>
        /// The three es* attributes on a one-serving bowl are applied when it is eaten. Warmth goes
        /// from 35 to 36 °C and the hunger rate from 1 to 0.95. A chat message is sent, and a HUD
        /// appears on the client after a tick.
        /// </summary>
        [Fact]
        public void EatingAnAgedStewBowlWarmsSlowsHungerAndShowsTheHud()
        {
            using var host = Start();
            var w = new World(host);
            var player = host.Join("Eater");
            var body = player.Entity.GetBehavior<EntityBehaviorBodyTemperature>();
            body.CurBodyTemperature = 35f;
            player.Entity.GetBehavior<EntityBehaviorHunger>().Saturation = 0;
            var bowl = new ItemStack(w.MealBowl);
            // One meat as one full serving, so finishing the meal needs no partial handling.
            w.MealBowl.SetContents(null, bowl, new[] { new ItemStack(w.Meat, 1) }, 1f);
            bowl.Attributes.SetFloat("esWarmBonusC", 1f);
            bowl.Attributes.SetFloat("esHungerRateBonus", -0.05f);
            bowl.Attributes.SetInt("esHungerRateDurationSec", 300);
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = bowl;

            w.MealBowl.OnHeldInteractStop(2f, hand, player.Entity, null, null);
            Assert.Equal(36f, body.CurBodyTemperature, 3);
            Assert.Equal(0.95f, player.Entity.Stats.GetBlended("hungerrate"), 3);
            Assert.Contains(player.Messages, m => m.StartsWith("Eternal Stew bonuses"));

            // The HUD does not show right away; it is open only after the 600 ms tick.
            Assert.Empty(host.Client.Gui.OpenedGuis.OfType<GuiHudEternalStewBuffs>());
            host.Tick(600);
            var hud = host.Client.Gui.OpenedGuis.OfType<GuiHudEternalStewBuffs>().Single();
            Assert.StartsWith("Warmth +1 C", hud.SingleComposer.GetDynamicText("stewbuffs").GetText());
        }

        /// <summary>
        /// Runs on the client world: an empty hand on an empty pot opens the info dialog, which
        /// begins with its Empty state.
        /// </summary>
        [Fact]
        public void EmptyHandOnThePotOpensItsInfoDialogOnTheClient()
        {
            using var host = Start();
            host.Join("Cook");
            var w = new World(host, client: true);
            w.PlaceStove(withPot: true);

            Assert.True(w.Use(w.Pot, host.Client.WorldImpl.Player, At.UpCopy()));
            var dialog = host.Client.Gui.OpenedGuis.OfType<GuiDialogEternalStewInfo>().Single();
            Assert.StartsWith("State: Empty", dialog.SingleComposer.GetDynamicText("infoText").GetText());
        }

        /// <summary>
        /// Starting the mod writes the config file with the default values asserted here, and
        /// creates the user rule file at the path the resolver reports.
        /// </summary>
        [Fact]
        public void StartWritesTheDefaultConfigAndUserRuleFile()
        {
            using var host = Start();
            var config = Path.Combine(host.DataPath, "ModConfig", "eternalstew_config.json");
            Assert.True(File.Exists(config));
            Assert.Equal(32, EsConfig.Current.MaxFuelItems);
            Assert.Equal(3f, EsConfig.Current.SimmerDurationMult);
            Assert.True(File.Exists(EsIngredientResolver.GetUserRuleFilePath(host.Server)));
        }

        /// <summary>
        /// The bowl's item info lists the warmth bonus in °C and shows the hunger rate bonus of
        /// -0.075 as -7.5%.
        /// </summary>
        [Fact]
        public void BowlInfoBehaviourListsTheAgeBonuses()
        {
            using var host = Start();
            var bowl = new World(host).MealBowl;
            var stack = new ItemStack(bowl);
            stack.Attributes.SetFloat("esWarmBonusC", 1.5f);
            stack.Attributes.SetFloat("esHungerRateBonus", -0.075f);
            stack.Attributes.SetInt("esHungerRateDurationSec", 600);
            var dsc = new StringBuilder();

            bowl.GetHeldItemInfo(new DummySlot(stack), dsc, host.Server.World, false);
            Assert.Contains("Age bonuses", dsc.ToString());
            Assert.Contains("Warmth +1.5 C", dsc.ToString());
            Assert.Contains("-7.5%", dsc.ToString());
        }
    }
}
