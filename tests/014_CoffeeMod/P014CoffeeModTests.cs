/*
 * Tests the coffee and tea mod on a test host, using items and blocks built in code. The nested
 * World helper registers water, grounds, coffee, tea and stick items on the server, builds blocks
 * from the block classes the mod registered, and makes itemstacks at a set temperature. Tests
 * place blocks at one fixed position and drive time two ways: Tick for real milliseconds and the
 * calendar's TotalHoursValue for game hours. Covered areas are pot brewing over a lit firepit,
 * drinking buffs and their limits, freshness of pre-aged portions, inventory opening through block
 * entity packets, tea bush info text, and frost death of crops, including the warmth of a
 * glass-roofed room.
 */
using System;
using System.Linq;
using System.Text;
using CoffeeMod;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P014
{
    public class P014CoffeeModTests
    {
        /// <summary>A block entity with nothing of its own, to carry block entity behaviours.</summary>
        public class P014PlainBlockEntity : BlockEntity { }

        /// <summary>
        /// Liquid attributes shared by the water, coffee and tea items; at 100 items per litre, a
        /// stack of 100 is one litre.
        /// </summary>
        const string Liquid = "{waterTightContainerProps:{itemsPerLitre:100}}";
        /// <summary>
        /// Blocks go at this position or beside it; every test starts its own host, so the
        /// positions do not clash between tests.
        /// </summary>
        static readonly BlockPos At = new BlockPos(512000, 110, 512000);

        /// <summary>
        /// Holds one set of server-side items for a test; it must be built after the host starts,
        /// since each item is added through the host's server world.
        /// </summary>
        sealed class World
        {
            public readonly GameHost Host;
            public readonly Item Water, Grounds, Coffee, Tea, Stick;

            public World(GameHost host)
            {
                Host = host;
                Water = Add(new Item { Code = new AssetLocation("game:waterportion"), Attributes = JsonObject.FromJson(Liquid) });
                Grounds = Add(new Item { Code = new AssetLocation("coffeeandtea:coffee-grounds") });
                Coffee = Add(new ItemFreshLiquidPortion { Code = new AssetLocation("coffeeandtea:coffeeportion"), Attributes = JsonObject.FromJson(Liquid) });
                Tea = Add(new ItemFreshLiquidPortion { Code = new AssetLocation("coffeeandtea:teaportion"), Attributes = JsonObject.FromJson(Liquid) });
                Stick = Add(new Item { Code = new AssetLocation("game:stick") });
            }

            T Add<T>(T item) where T : Item => Host.Server.WorldImpl.AddItem(item);

            /// <summary>A block of one of the part's registered block classes.</summary>
            public BlockContainer Block(string cls, string code, string entityClass = null)
            {
                // The class name must be one the mod registered as a block class deriving from
                // BlockContainer, or the cast fails; passing entityClass null gives a block
                // without a block entity.
                var b = (BlockContainer)Activator.CreateInstance(Host.Server.ClassRegistry.GetBlockClass(cls));
                b.Code = new AssetLocation("coffeeandtea", code);
                b.EntityClass = entityClass;
                return Host.Server.WorldImpl.AddBlock(b);
            }

            public ItemStack Hot(Item item, int size, float temperature)
            {
                // The temperature is set on this stack through its item, and the brewing,
                // input-slot and drinking tests all depend on it.
                var s = new ItemStack(item, size);
                item.SetTemperature(Host.Server.World, s, temperature);
                return s;
            }
        }

        static GameHost Start() => TestHost.Start(typeof(CoffeeModSystem), "014_CoffeeMod");

        [Fact]
        public void PotOnAFirepitBrewsWaterAndGroundsIntoHotCoffee()
        {
            using var host = Start();
            var w = new World(host);
            // A plain block with the lit firepit code sits under each pot, with no firepit block
            // entity, so the pot has to judge the heat from the block below alone.
            var firepit = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:firepit-lit") });
            var pot = w.Block("Coffeepot", "coffeepot", "CoffeepotEntity");
            var ba = host.Server.World.BlockAccessor;
            // Two pots brew side by side, each on its own time.
            var invs = new[] { At, At.EastCopy(2) }.Select(pos =>
            {
                ba.SetBlock(firepit.BlockId, pos.DownCopy());
                ba.SetBlock(pot.BlockId, pos);
                var inv = ((BlockEntityContainer)ba.GetBlockEntity(pos)).Inventory;
                // Slot 0 takes the liquid and slot 1 the brewing input, which is marked dirty as a
                // normal slot change would be.
                inv[0].Itemstack = new ItemStack(w.Water, 100);
                inv[1].Itemstack = new ItemStack(w.Grounds, 1);
                inv[1].MarkDirty();
                return inv;
            }).ToArray();

            // After 200 ms with no game hours passed, both pots are expected to still hold water.
            host.Tick(200);
            Assert.All(invs, inv => Assert.Equal(w.Water, inv[0].Itemstack.Collectible));
            // Two brewing units (real minutes) at 100 °C.
            host.Server.WorldImpl.CalendarImpl.TotalHoursValue += 1;
            host.Tick(200);
            foreach (var inv in invs)
            {
                // Each pot is expected to turn all 100 water into 100 coffee at 100 degrees and
                // use up the grounds.
                Assert.Equal(w.Coffee, inv[0].Itemstack.Collectible);
                Assert.Equal(100, inv[0].StackSize);
                Assert.Equal(100f, w.Coffee.GetTemperature(host.Server.World, inv[0].Itemstack));
                Assert.True(inv[1].Empty);
            }
        }

        [Fact]
        public void PotInputTakesOnlyGroundsOrDriedTeaAndHoldsThemWhileHot()
        {
            using var host = Start();
            var w = new World(host);
            var pot = w.Block("Coffeepot", "coffeepot", "CoffeepotEntity");
            host.Server.World.BlockAccessor.SetBlock(pot.BlockId, At);
            var input = ((BlockEntityContainer)host.Server.World.BlockAccessor.GetBlockEntity(At)).Inventory[1];

            // The input refuses a stick and accepts grounds. At 60 degrees the grounds cannot be
            // taken out; after cooling to 20 they can.
            Assert.False(input.CanHold(new DummySlot(new ItemStack(w.Stick))));
            Assert.True(input.CanHold(new DummySlot(new ItemStack(w.Grounds))));
            input.Itemstack = w.Hot(w.Grounds, 2, 60);
            Assert.False(input.CanTake());
            w.Grounds.SetTemperature(host.Server.World, input.Itemstack, 20);
            Assert.True(input.CanTake());
        }

        [Fact]
        public void HotCoffeeFromThePotBuffsOnceUntilTheBuffRunsOut()
        {
            using var host = Start();
            var w = new World(host);
            var player = host.Join("Drinker");
            // No entity class is given: this pot is only a held item whose contents live on the
            // stack.
            var pot = w.Block("Coffeepot", "coffeepot");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            void Drink(float temperature)
            {
                // Each drink builds a fresh pot stack holding 200 coffee at the given temperature,
                // then finishes drinking with a one-second interact stop.
                var stack = new ItemStack(pot);
                pot.SetContents(stack, new[] { w.Hot(w.Coffee, 200, temperature) });
                slot.Itemstack = stack;
                pot.OnHeldInteractStop(1f, slot, player.Entity, null, null);
            }

            // Coffee at 40 degrees gives no buff. At 90 the pot drops from 200 to 100, and hunger
            // rate blends to 0.6 while the buff lasts.
            Drink(40);
            Assert.False(CoffeeWarmthSystem.IsCoffeeBuffActive(player.Entity));
            host.Tick(1300);
            Drink(90);
            Assert.Equal(100, ((BlockLiquidContainerBase)pot).GetContent(slot.Itemstack).StackSize);
            Assert.True(CoffeeWarmthSystem.IsCoffeeBuffActive(player.Entity));
            Assert.Equal(0.6f, player.Entity.Stats.GetBlended("hungerrate"), 3);

            // A second hot drink while the buff is active is expected to be refused with the
            // blocked chat message key.
            host.Tick(1300);
            Drink(90);
            Assert.Contains("coffeeandtea:buff-chat-blocked", player.Messages);

            // Four more game hours are expected to end the buff and bring hunger rate back to 1.
            host.Server.WorldImpl.CalendarImpl.TotalHoursValue += 4;
            host.Tick(1000);
            Assert.False(CoffeeWarmthSystem.IsCoffeeBuffActive(player.Entity));
            Assert.Equal(1f, player.Entity.Stats.GetBlended("hungerrate"), 3);
        }

        [Fact]
        public void HotTeaFromTheTankardBuffsAtMostTwiceAGameDay()
        {
            using var host = Start();
            var w = new World(host);
            var calendar = host.Server.WorldImpl.CalendarImpl;
            // The clock starts at hour 961, one hour into day 40 (24 × 40 = 960). Drinks fall at
            // 961, 965 and 969, all on day 40, so the third is refused. Then 973 plus 12 gives
            // 985, one hour into day 41, where drinking works again.
            calendar.TotalHoursValue = 24 * 40 + 1;
            var player = host.Join("Drinker");
            var tankard = w.Block("CoffeeTankard", "tankard");
            tankard.Attributes = JsonObject.FromJson("{canDrinkFrom:true}");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            // Reads the buff right after drinking, then moves the clock 4 game hours and ticks
            // 1300 ms, so every call drinks at a later time.
            bool Drink()
            {
                var stack = new ItemStack(tankard);
                tankard.SetContents(stack, new[] { w.Hot(w.Tea, 100, 80) });
                slot.Itemstack = stack;
                tankard.OnHeldInteractStop(1f, slot, player.Entity, null, null);
                bool active = CoffeeWarmthSystem.IsTeaBuffActive(player.Entity);
                calendar.TotalHoursValue += 4;
                host.Tick(1300);
                return active;
            }

            Assert.True(Drink());
            Assert.True(Drink());
            Assert.False(Drink());
            calendar.TotalHoursValue += 12;
            Assert.True(Drink()); // the next game day
        }

        [Fact]
        public void HotTeaFromABowlWithTheTeaBuffBehaviourBuffsAndWarmsACooledBody()
        {
            using var host = Start();
            var w = new World(host);
            var player = host.Join("Drinker");
            var bowl = new BlockLiquidContainerBase { Code = new AssetLocation("game:bowl-fired"), Attributes = JsonObject.FromJson("{canDrinkFrom:true}") };
            // The TeaBuff behaviour is made from the class the mod registered, with the bowl as
            // its collectible, so a plain liquid container can give the tea buff.
            bowl.CollectibleBehaviors = new[] { (CollectibleBehavior)Activator.CreateInstance(host.Server.ClassRegistry.GetCollectibleBehaviorClass("TeaBuff"), bowl) };
            host.Server.WorldImpl.AddBlock(bowl);
            var body = player.Entity.GetBehavior<EntityBehaviorBodyTemperature>();
            // The body starts cooled to 30 so that the warming shows. The bowl holds 300 tea at 80
            // degrees, and one drink is expected to leave 200.
            body.CurBodyTemperature = 30;
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(bowl);
            bowl.SetContents(slot.Itemstack, new[] { w.Hot(w.Tea, 300, 80) });

            bowl.OnHeldInteractStop(1f, slot, player.Entity, null, null);
            Assert.Equal(200, bowl.GetContent(slot.Itemstack).StackSize);
            Assert.True(CoffeeWarmthSystem.IsTeaBuffActive(player.Entity));
            // The warmth lasts five real seconds, a degree each second; then only the body's own slow return to normal goes on.
            host.Tick(10000);
            // From 30, five one-degree steps put the body between 34 and 35; the next 5000 ms may
            // add at most 0.1.
            Assert.InRange(body.CurBodyTemperature, 34f, 35f);
            float warmed = body.CurBodyTemperature;
            host.Tick(5000);
            Assert.InRange(body.CurBodyTemperature, warmed, warmed + 0.1f);
        }

        [Fact]
        public void PreAgedPortionIsMadeFreshAndThePotSaysHowLong()
        {
            using var host = Start();
            var w = new World(host);
            // The perish properties give 48 fresh hours, then 24 hours of transition.
            w.Coffee.TransitionableProps = new[] { new TransitionableProperties { Type = EnumTransitionType.Perish, FreshHours = new NatFloat(48, 0, EnumDistribution.UNIFORM), TransitionHours = new NatFloat(24, 0, EnumDistribution.UNIFORM) } };
            // The clock reads 100 hours while the stack's state says hour 0, so left as it is the
            // stack would be past both the 48 fresh and the 24 transition hours.
            host.Server.WorldImpl.CalendarImpl.TotalHoursValue = 100;
            var coffee = new ItemStack(w.Coffee, 100);
            // A stack made with a zero clock, as if created at hour 0.
            var tree = coffee.Attributes.GetOrAddTreeAttribute("transitionstate");
            tree.SetDouble("createdTotalHours", 0);
            tree.SetDouble("lastUpdatedTotalHours", 0);
            tree["freshHours"] = new FloatArrayAttribute(new[] { 48f });
            tree["transitionHours"] = new FloatArrayAttribute(new[] { 24f });
            tree["transitionedHours"] = new FloatArrayAttribute(new[] { 0f });

            var pot = w.Block("Coffeepot", "coffeepot", "CoffeepotEntity");
            host.Server.World.BlockAccessor.SetBlock(pot.BlockId, At);
            var inv = ((BlockEntityContainer)host.Server.World.BlockAccessor.GetBlockEntity(At)).Inventory;
            inv[0].Itemstack = coffee;
            // Once in the pot the stack is expected to be fresh again, shown as 2 days (48 hours)
            // and FreshHoursLeft 48; carriage returns are stripped so the line check works for
            // either newline style.
            string info = pot.GetPlacedBlockInfo(host.Server.World, At, null).Replace("\r", "");
            Assert.Contains("\nfresh for 2 days\n", info);
            Assert.Equal(48f, w.Coffee.UpdateAndGetTransitionStates(host.Server.World, inv[0])[0].FreshHoursLeft);
        }

        [Fact]
        public void RightClickedPotOpensItsInventoryForThePlayerOnTheServerUntilClosed()
        {
            using var host = Start();
            var w = new World(host);
            var serverPlayer = host.Join("Cook");
            Block clientPot = null;
            // The pot is registered and placed on both sides, so the client can call
            // OnBlockInteractStart and the server holds the matching block entity; clientPot ends
            // with the client's block.
            foreach (var api in new CoreAPIBase[] { host.Server, host.Client })
            {
                var b = (Block)Activator.CreateInstance(api.ClassRegistry.GetBlockClass("Coffeepot"));
                b.Code = new AssetLocation("coffeeandtea", "coffeepot");
                b.EntityClass = "CoffeepotEntity";
                api.WorldImpl.AddBlock(b);
                api.World.BlockAccessor.SetBlock(b.BlockId, At);
                clientPot = b;
            }
            var serverInv = ((BlockEntityContainer)host.Server.World.BlockAccessor.GetBlockEntity(At)).Inventory;
            // The inventory ID is built from the position, as coffeepot-X/Y/Z.
            Assert.Equal("coffeepot-" + At.X + "/" + At.Y + "/" + At.Z, serverInv.InventoryID);

            // Right-clicking on the client is expected to send block entity packet 1000, which
            // opens the server inventory for that player; packet 1001 from the client closes it.
            Assert.True(clientPot.OnBlockInteractStart(host.Client.World, ((Vintagestory.API.Client.ICoreClientAPI)host.Client).World.Player, new BlockSelection { Position = At }));
            Assert.Contains("client->server block entity " + At + " packet 1000", host.Hub.Log);
            Assert.True(serverInv.HasOpened(serverPlayer));

            ((Vintagestory.API.Client.ICoreClientAPI)host.Client).Network.SendBlockEntityPacket(At, 1001);
            Assert.False(serverInv.HasOpened(serverPlayer));
        }

        [Fact]
        public void HeldPotRightClickedOnAFirepitGoesIntoItsInput()
        {
            using var host = Start();
            var w = new World(host);
            // The firepit block entity class is registered so that the pot can land in its input
            // slot.
            host.Server.RegisterBlockEntityClass("Firepit", typeof(BlockEntityFirepit));
            var firepit = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:firepit-lit"), EntityClass = "Firepit" });
            host.Server.World.BlockAccessor.SetBlock(firepit.BlockId, At);
            var player = host.Join("Cook");
            var pot = w.Block("Coffeepot", "coffeepot");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(pot);
            var handling = EnumHandHandling.NotHandled;
            // With the selection on the firepit, starting the held interaction is expected to move
            // the pot from the hand into the firepit's input slot.
            pot.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = At }, null, true, ref handling);
            Assert.True(slot.Empty);
            Assert.Equal(pot, ((BlockEntityFirepit)host.Server.World.BlockAccessor.GetBlockEntity(At)).inputSlot.Itemstack.Collectible);
        }

        [Fact]
        public void RipeTeaBushSaysFreshTeaLeaves()
        {
            using var host = Start();
            // The plain block entity exists only to carry the TeaFruitingBush behaviour.
            host.Server.RegisterBlockEntityClass("P014Plain", typeof(P014PlainBlockEntity));
            var bush = host.Server.WorldImpl.AddBlock(new Block
            {
                Code = new AssetLocation("coffeeandtea:teabush"),
                EntityClass = "P014Plain",
                BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "TeaFruitingBush" } }
            });
            host.Server.World.BlockAccessor.SetBlock(bush.BlockId, At);
            var be = host.Server.World.BlockAccessor.GetBlockEntity(At);
            var bh = be.GetBehavior<BEBehaviorTeaFruitingBush>();
            // The bush is expected to take 24 hours per growth stage.
            Assert.Equal(24.0, bh.GetHoursForNextStage());
            // Set to ripe with 48 hours left, the info text is expected to add the growth label
            // and a line about fresh tea leaves for about 2 days.
            bh.BState.Growthstate = EnumFruitingBushGrowthState.Ripe;
            bh.BState.TransitionHoursLeft = 48;
            var sb = new StringBuilder("Tea bush\n");
            be.GetBlockInfo(null, sb);
            Assert.Equal("Tea bush\ngrowthstate-label\ncoffeeandtea:Fresh tea leaves for about 2 days.\n", sb.ToString().Replace("\r", ""));
        }

        [Fact]
        public void FrostKillsTheCropBelowItsMinimumTemperature()
        {
            using var host = Start();
            host.Server.RegisterBlockEntityClass("P014Plain", typeof(P014PlainBlockEntity));
            var ba = host.Server.WorldImpl.BlockAccessorImpl;
            var dead = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("coffeeandtea:deadcrop-free-1") });
            // FrostDeath checks every 5000 ms against a -2 minimum and swaps in a dead block named
            // from the template; for this crop the test expects the deadcrop-free-1 block
            // registered above.
            var crop = host.Server.WorldImpl.AddBlock(new Block
            {
                Code = new AssetLocation("coffeeandtea:coffeeplant-free"),
                EntityClass = "P014Plain",
                BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "FrostDeath", properties = JsonObject.FromJson("{minimumTemperature:-2,deadBlockCode:'coffeeandtea:deadcrop-{cover}-{variant}',checkIntervalMs:5000}") } }
            });
            ba.SetBlock(crop.BlockId, At);
            // At 5 degrees the check leaves the crop; at -5, below -2, the next check replaces it.
            ba.Climate.Temperature = 5;
            host.Tick(5000);
            Assert.Equal(crop, ba.GetBlock(At));
            ba.Climate.Temperature = -5;
            host.Tick(5000);
            Assert.Equal(dead, ba.GetBlock(At));
        }

        [Fact]
        public void AClosedGlassRoofedRoomKeepsTheCropFiveDegreesWarmer()
        {
            using var host = Start();
            host.Server.RegisterBlockEntityClass("P014Plain", typeof(P014PlainBlockEntity));
            var ba = host.Server.WorldImpl.BlockAccessorImpl;
            var dead = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("coffeeandtea:deadcrop-free-1") });
            var stone = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            // Glass has no opaque side, unlike the stone, and that is all that tells the two roofs
            // apart.
            var glass = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:glass-plain"), SideOpaque = new SmallBoolArray(0) });
            var crop = host.Server.WorldImpl.AddBlock(new Block
            {
                Code = new AssetLocation("coffeeandtea:coffeeplant-free"),
                EntityClass = "P014Plain",
                BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "FrostDeath", properties = JsonObject.FromJson("{minimumTemperature:-2,deadBlockCode:'coffeeandtea:deadcrop-{cover}-{variant}',checkIntervalMs:5000}") } }
            });
            // Builds a 5 by 4 by 5 box around the crop. The top layer at dy 2 is the given roof,
            // the bottom layer at dy -1 and the ring where dx or dz is ±2 are stone, and the 3 by
            // 2 by 3 inside is left alone.
            void Shell(Block roof)
            {
                for (int dx = -2; dx <= 2; dx++)
                    for (int dy = -1; dy <= 2; dy++)
                        for (int dz = -2; dz <= 2; dz++)
                            if (dy == 2) ba.SetBlock(roof.BlockId, At.AddCopy(dx, dy, dz));
                            else if (dy == -1 || Math.Abs(dx) == 2 || Math.Abs(dz) == 2) ba.SetBlock(stone.BlockId, At.AddCopy(dx, dy, dz));
            }
            Shell(glass);
            ba.SetBlock(crop.BlockId, At);
            // At -5 outside, five degrees warmer gives 0, above the -2 minimum, so the crop is
            // expected to survive.
            ba.Climate.Temperature = -5;
            host.Tick(5000);
            Assert.Equal(crop, ba.GetBlock(At));

            // A stone roof lets no sun in: no greenhouse.
            Shell(stone);
            host.Tick(5000);
            // Without the bonus the crop sits at -5, so the next check kills it.
            Assert.Equal(dead, ba.GetBlock(At));
        }
    }
}
