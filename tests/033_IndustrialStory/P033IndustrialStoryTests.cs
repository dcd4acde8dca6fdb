using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HarmonyLib;
using IndustrialStory;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P033
{
    public class P033IndustrialStoryTests : IDisposable
    {
        static readonly BlockPos At = new BlockPos(512000, 120, 512000);

        public void Dispose() => new Harmony("industrialstory").UnpatchAll("industrialstory");

        static GameHost Start(Action<GameHost> beforeStart = null) => TestHost.Start(typeof(IndustrialStoryModSystem), "033_IndustrialStory", beforeStart);

        static JsonObject Json(string json) => new JsonObject(JToken.Parse(json));

        /// <summary>Adds the asset to both sides, as a shipped asset would be.</summary>
        static void AddAsset(GameHost host, string location, string json)
        {
            host.Server.AssetsImpl.Add(new AssetLocation(location), Encoding.UTF8.GetBytes(json));
            host.Client.AssetsImpl.Add(new AssetLocation(location), Encoding.UTF8.GetBytes(json));
        }

        static T Add<T>(GameHost host, T item) where T : Item => host.Server.WorldImpl.AddItem(item);

        static ItemStack Hot(GameHost host, ItemStack stack, float temperature)
        {
            stack.Collectible.SetTemperature(host.Server.World, stack, temperature);
            return stack;
        }

        sealed class CookingSlots : ISlotProvider
        {
            public ItemSlot[] Slots { get; }
            public CookingSlots(params ItemStack[] stacks) { this.Slots = stacks.Select(s => (ItemSlot)new DummySlot(s)).ToArray(); }
        }

        [Fact]
        public void StartPatchesTheHostCodeThePartExtends()
        {
            using var host = Start();
            var patched = Harmony.GetAllPatchedMethods()
                .Where(m => Harmony.GetPatchInfo(m).Owners.Contains("industrialstory"))
                .Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            foreach (var target in new[] { "ItemClay.OnHeldInteractStart", "BlockEntityGroundStorage.OnPlayerInteractStart", "BlockEntityAnvil.OnUseOver",
                "ItemWorkItem.GenMesh", "BlockSmeltingContainer.DoSmelt", "CollectibleBehaviorQuenchable.CoolToTemperature", "BlockEntityPitKiln.OnFired",
                "BlockEntityBeeHiveKiln.ConvertItemToBurned", "BlockEntityFirepit.canHeatInput", "CollectibleObject.DamageItem", "BlockLiquidContainerBase.TryPutLiquid" })
                Assert.Contains(target, patched);
        }

        [Fact]
        public void SilverGradeCommandSetsTheGradeOfHeldOreAndDebugInfoShowsIt()
        {
            using var host = Start();
            var ore = Add(host, new Item { Code = new AssetLocation("game:ore-galena") });
            var player = host.Join("Admin");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(ore);

            Assert.StartsWith("Set silver content to 35", host.RunServerLine("/amsilvergrade 35", player));
            Assert.Equal(0.35, slot.Itemstack.Attributes.GetDouble("silverGrade"), 6);
            var dsc = new StringBuilder();
            ore.GetHeldItemInfo(slot, dsc, host.Server.World, true);
            Assert.Contains("Silver content: 35 per 100", dsc.ToString());

            slot.Itemstack = new ItemStack(Add(host, new Item { Code = new AssetLocation("game:stick") }));
            Assert.StartsWith("Error", host.RunServerLine("/amsilvergrade 35", player));
        }

        [Fact]
        public void CrucibleSmeltsItsAlloyByTheRecipeAndCarriesTheSilver()
        {
            Item copper = null, tin = null;
            Item Nugget(GameHost h, string metal) => Add(h, new Item { Code = new AssetLocation("game:nugget-" + metal), CombustibleProps = new CombustibleProperties { SmeltedRatio = 20 } });
            using var host = Start(h =>
            {
                AddAsset(h, "industrialstory:recipes/crucible/bronze.json",
                    @"[{ ""code"": ""tinbronze"", ""ingredients"": [ { ""code"": ""game:nugget-copper"", ""minRatio"": 0.88, ""maxRatio"": 0.92 }, { ""code"": ""game:nugget-tin"", ""minRatio"": 0.08, ""maxRatio"": 0.12 } ],
                        ""output"": { ""type"": ""item"", ""code"": ""game:ingot-tinbronze"" } }]");
                copper = Nugget(h, "copper");
                tin = Nugget(h, "tin");
                Add(h, new Item { Code = new AssetLocation("game:ingot-tinbronze") });
            });
            var w = host.Server.World;
            var crucible = host.Server.WorldImpl.AddBlock(new BlockSmeltingContainer { Code = new AssetLocation("game:crucible-burned") });
            crucible.VariantStrict["type"] = "burned";
            host.Server.WorldImpl.AddBlock(new BlockSmeltedContainer { Code = new AssetLocation("game:crucible-smelted") });

            var copperStack = new ItemStack(copper, 18);
            copperStack.Attributes.SetDouble("silverGrade", 0.1);
            var slots = new CookingSlots(copperStack, new ItemStack(tin, 2));
            var input = new DummySlot(new ItemStack(crucible));
            var output = new DummySlot();
            Assert.True(crucible.CanSmelt(w, slots, input.Itemstack, null));
            crucible.DoSmelt(w, slots, input, output);

            var (metal, units) = ((BlockSmeltedContainer)output.Itemstack.Collectible).GetContents(w, output.Itemstack);
            Assert.Equal("game:ingot-tinbronze", metal.Collectible.Code.ToString());
            Assert.Equal(100, units);
            Assert.Equal(0.09, metal.Attributes.GetDouble("silverGrade"), 6);
            Assert.All(slots.Slots, s => Assert.True(s.Empty));

            // A mix outside the ratios matches no recipe: the crucible neither smelts it nor promises an output.
            var wrong = new CookingSlots(new ItemStack(copper, 20), new ItemStack(tin, 10));
            Assert.False(crucible.CanSmelt(w, wrong, input.Itemstack, null));
            Assert.Null(crucible.GetOutputText(w, wrong, input));
        }

        [Fact]
        public void LiquationMixtureSeparatesIntoLeadAndCopperBits()
        {
            using var host = Start();
            var w = host.Server.World;
            var mix = Add(host, new Item { Code = new AssetLocation("industrialstory:metalbit-liquationmixture") });
            mix.VariantStrict["metal"] = "liquationmixture";
            Add(host, new Item { Code = new AssetLocation("game:ingot-lead") });
            var bit = Add(host, new Item { Code = new AssetLocation("game:metalbit-copper") });
            var crucible = host.Server.WorldImpl.AddBlock(new BlockSmeltingContainer { Code = new AssetLocation("game:crucible-burned") });
            crucible.VariantStrict["type"] = "burned";
            host.Server.WorldImpl.AddBlock(new BlockSmeltedContainer { Code = new AssetLocation("game:crucible-smelted") });

            var stack = new ItemStack(mix, 20);
            stack.Attributes.SetDouble("silverGrade", 0.07);
            var slots = new CookingSlots(stack);
            var input = new DummySlot(new ItemStack(crucible));
            var output = new DummySlot();
            Assert.True(crucible.CanSmelt(w, slots, input.Itemstack, null));
            Assert.Equal("Will liquate into 70 units of lead and 6 copper bits", crucible.GetOutputText(w, slots, input));
            crucible.DoSmelt(w, slots, input, output);

            var (lead, units) = ((BlockSmeltedContainer)output.Itemstack.Collectible).GetContents(w, output.Itemstack);
            Assert.Equal("game:ingot-lead", lead.Collectible.Code.ToString());
            Assert.Equal(70, units);
            Assert.Equal(0.1, lead.Attributes.GetDouble("silverGrade"), 6);
            Assert.Equal(bit, input.Itemstack.Collectible);
            Assert.Equal(6, input.Itemstack.StackSize);
        }

        [Fact]
        public void MoltenLeadAbove950TurnsIntoLitharge()
        {
            using var host = Start();
            var w = host.Server.World;
            var lead = Add(host, new Item { Code = new AssetLocation("game:ingot-lead") });
            lead.VariantStrict["metal"] = "lead";
            var litharge = Add(host, new Item { Code = new AssetLocation("industrialstory:litharge") });
            var smelted = host.Server.WorldImpl.AddBlock(new BlockSmeltedContainer { Code = new AssetLocation("game:crucible-smelted"), CombustibleProps = new CombustibleProperties { MeltingPoint = 1200 } });
            var crucibleStack = new ItemStack(smelted);
            smelted.SetContents(crucibleStack, new ItemStack(lead), 95);
            var input = new DummySlot(crucibleStack);
            var output = new DummySlot();

            Assert.Equal(950f, smelted.GetMeltingPoint(w, null, input));
            smelted.DoSmelt(w, null, input, output);
            Assert.Equal(litharge, output.Itemstack.Collectible);
            Assert.Equal(9, output.Itemstack.StackSize);
            Assert.True(input.Empty);
        }

        [Fact]
        public void QuenchingHotShockableQuartzShocksItAndColderQuartzJustCools()
        {
            using var host = Start();
            var w = host.Server.World;
            var quartz = Add(host, new ItemShockableQuartz { Code = new AssetLocation("industrialstory:shockable-quartz") });
            var shocked = Add(host, new Item { Code = new AssetLocation("industrialstory:shocked-quartz") });
            var quench = new CollectibleBehaviorQuenchable(quartz);

            var slot = new DummySlot(Hot(host, new ItemStack(quartz, 3), 400));
            Assert.False(quench.CoolToTemperature(w, slot, new Vec3d(), 20));
            Assert.Equal(shocked, slot.Itemstack.Collectible);
            Assert.Equal(3, slot.Itemstack.StackSize);

            var cooler = new DummySlot(Hot(host, new ItemStack(quartz), 399));
            Assert.True(quench.CoolToTemperature(w, cooler, new Vec3d(), 20));
            Assert.Equal(quartz, cooler.Itemstack.Collectible);
        }

        [Fact]
        public void QuenchingUnannealedHotGlassShattersIt()
        {
            using var host = Start();
            var w = host.Server.World;
            var glass = Add(host, new Item { Code = new AssetLocation("glassmaking:glassbowl"), Attributes = Json(@"{ ""glassmaking:anneal"": { ""shatterShards"": 2 } }") });
            var shards = Add(host, new Item { Code = new AssetLocation("glassmaking:glassshards") });
            var quench = new CollectibleBehaviorQuenchable(glass);

            var slot = new DummySlot(Hot(host, new ItemStack(glass, 3), 101));
            Assert.False(quench.CoolToTemperature(w, slot, new Vec3d(), 20));
            Assert.Equal(shards, slot.Itemstack.Collectible);
            Assert.Equal(6, slot.Itemstack.StackSize);

            var warm = new DummySlot(Hot(host, new ItemStack(glass), 100));
            Assert.True(quench.CoolToTemperature(w, warm, new Vec3d(), 20));
            Assert.Equal(glass, warm.Itemstack.Collectible);
        }

        [Fact]
        public void BreakingACopperToolGivesThePlayerMetalBits()
        {
            using var host = Start();
            var pick = Add(host, new Item { Code = new AssetLocation("game:pickaxe-copper"), Durability = 5 });
            var bit = Add(host, new Item { Code = new AssetLocation("game:metalbit-copper") });
            var player = host.Join("P033");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(pick);

            pick.DamageItem(host.Server.World, player.Entity, slot, 4);
            Assert.Equal(pick, slot.Itemstack.Collectible);
            Assert.DoesNotContain(player.InventoryManager.GetHotbarInventory(), s => s.Itemstack?.Collectible == bit);

            pick.DamageItem(host.Server.World, player.Entity, slot, 1);
            Assert.DoesNotContain(player.InventoryManager.GetHotbarInventory(), s => s.Itemstack?.Collectible == pick);
            Assert.Equal(10, player.InventoryManager.GetHotbarInventory().Where(s => s.Itemstack?.Collectible == bit).Sum(s => s.StackSize));
        }

        [Fact]
        public void FirepitIsCappedAt600AndHeatsAnvilWorkablePieces()
        {
            using var host = Start();
            host.Server.RegisterBlockEntityClass("Firepit", typeof(BlockEntityFirepit));
            var pit = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:firepit-lit"), EntityClass = "Firepit" });
            var coal = Add(host, new Item { Code = new AssetLocation("game:charcoal"), CombustibleProps = new CombustibleProperties { BurnTemperature = 1300, BurnDuration = 40 } });
            var layer = Add(host, new ItemMeteoricIronLayer { Code = new AssetLocation("industrialstory:meteoriciron-layer") });
            host.Server.World.BlockAccessor.SetBlock(pit.BlockId, At);
            var be = (BlockEntityFirepit)host.Server.World.BlockAccessor.GetBlockEntity(At);
            be.inputSlot.Itemstack = new ItemStack(layer);

            be.igniteWithFuel(new ItemStack(coal));
            Assert.Equal(600, be.maxTemperature);
            host.Tick(1000);
            Assert.True(layer.GetTemperature(host.Server.World, be.inputSlot.Itemstack) > 20);

            var tree = new TreeAttribute();
            be.ToTreeAttributes(tree);
            tree.SetInt("maxTemperature", 1300);
            be.FromTreeAttributes(tree, host.Server.World);
            Assert.Equal(600, be.maxTemperature);
        }

        [Fact]
        public void PitKilnLeavesItemsThatNeedARealKilnUnfired()
        {
            using var host = Start();
            var w = host.Server.World;
            host.Server.RegisterBlockEntityClass("PitKiln", typeof(BlockEntityPitKiln));
            var kilnBlock = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:pitkiln"), EntityClass = "PitKiln" });
            var wall = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            var fired = Add(host, new Item { Code = new AssetLocation("game:bowl-fired") });
            Item Raw(string code, string attributes) => Add(host, new Item { Code = new AssetLocation(code), Attributes = Json(attributes),
                CombustibleProps = new CombustibleProperties { SmeltedStack = new JsonItemStack { Type = EnumItemClass.Item, Code = fired.Code }, SmeltedRatio = 1 } });
            var bowl = Raw("game:bowl-raw", "{}");
            var crucible = Raw("industrialstory:crucible-raw", @"{ ""requiresKiln"": true }");
            bowl.CombustibleProps.SmeltedStack.Resolve(w, "test");
            crucible.CombustibleProps.SmeltedStack.Resolve(w, "test");
            foreach (var face in BlockFacing.HORIZONTALS) w.BlockAccessor.SetBlock(wall.BlockId, At.AddCopy(face));
            w.BlockAccessor.SetBlock(kilnBlock.BlockId, At);
            var kiln = (BlockEntityPitKiln)w.BlockAccessor.GetBlockEntity(At);
            kiln.Inventory[0].Itemstack = new ItemStack(bowl, 2);
            kiln.Inventory[1].Itemstack = new ItemStack(crucible);
            var firestarter = Add(host, new ItemFirestarter { Code = new AssetLocation("game:firestarter") });
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(firestarter);
            var sel = new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP };
            var handling = EnumHandHandling.NotHandled;
            firestarter.OnHeldInteractStart(hand, player.Entity, sel, null, true, ref handling);
            Assert.False(firestarter.OnHeldInteractStep(2.5f, hand, player.Entity, sel, null));
            Assert.True(kiln.Lit);

            host.Server.WorldImpl.CalendarImpl.CalendarSpeedMul = 600;
            host.Tick(3000);
            Assert.Equal(fired, kiln.Inventory[0].Itemstack.Collectible);
            Assert.Equal(2, kiln.Inventory[0].StackSize);
            Assert.Equal(crucible, kiln.Inventory[1].Itemstack.Collectible);
            Assert.False(kiln.Lit);
        }

        [Fact]
        public void CorrosiveLiquidsAreRefusedByContainersThatAreNotAcidProof()
        {
            using var host = Start();
            var acid = Add(host, new Item { Code = new AssetLocation("industrialstory:sulfuricacidportion"),
                Attributes = Json(@"{ ""corrosive"": true, ""waterTightContainerProps"": { ""itemsPerLitre"": 100 } }") });
            var bucket = host.Server.WorldImpl.AddBlock(new BlockLiquidContainerTopOpened { Code = new AssetLocation("game:bucket") });
            var flask = host.Server.WorldImpl.AddBlock(new BlockLiquidContainerTopOpened { Code = new AssetLocation("industrialstory:flask"), Attributes = Json(@"{ ""acidProof"": true }") });

            Assert.Equal(0, bucket.TryPutLiquid(new ItemStack(bucket), new ItemStack(acid, 100), 1));
            Assert.Equal(100, flask.TryPutLiquid(new ItemStack(flask), new ItemStack(acid, 100), 1));
        }
            const string ApparatusRecipes = @"[
            { ""code"": ""burnsulfur"", ""device"": ""reactionvessel"", ""initiationType"": ""instantaneous"", ""ticksPerItem"": 2,
              ""solidInputs"": [ { ""type"": ""item"", ""code"": ""industrialstory:powder-sulfur"" } ],
              ""product"": { ""type"": ""item"", ""code"": ""industrialstory:ash"" }, ""gasOutput"": { ""code"": ""sulfurdioxide"", ""quantity"": 2 } },
            { ""code"": ""calcinesalt"", ""device"": ""reactionvessel"", ""initiationType"": ""heating"", ""requiredTemperature"": 300, ""ticksPerItem"": 2,
              ""solidInputs"": [ { ""type"": ""item"", ""code"": ""industrialstory:powder-salt"" } ], ""product"": { ""type"": ""item"", ""code"": ""industrialstory:ash"" } },
            { ""code"": ""absorbso2"", ""device"": ""receivingflask"", ""gasInput"": { ""code"": ""sulfurdioxide"", ""quantity"": 2 },
              ""endInput"": { ""type"": ""item"", ""code"": ""game:waterportion"", ""stackSize"": 100 },
              ""product"": { ""type"": ""item"", ""code"": ""industrialstory:sulfurousacidportion"", ""stackSize"": 100 } } ]";

        /// <summary>The recipe asset and its items on both sides, before the start registers the recipes.</summary>
        static void AddApparatusContent(GameHost h)
        {
            AddAsset(h, "industrialstory:recipes/apparatus/sulfur.json", ApparatusRecipes);
            foreach (var world in new[] { h.Server.WorldImpl, h.Client.WorldImpl })
            {
                world.AddItem(new Item { Code = new AssetLocation("industrialstory:powder-sulfur") });
                world.AddItem(new Item { Code = new AssetLocation("industrialstory:powder-salt") });
                world.AddItem(new Item { Code = new AssetLocation("industrialstory:ash") });
                world.AddItem(new Item { Code = new AssetLocation("game:waterportion"), Attributes = Json(@"{ ""waterTightContainerProps"": { ""itemsPerLitre"": 100 } }") });
                world.AddItem(new Item { Code = new AssetLocation("industrialstory:sulfurousacidportion"), Attributes = Json(@"{ ""waterTightContainerProps"": { ""itemsPerLitre"": 100 } }") });
            }
        }

        /// <summary>A reaction vessel facing north at At, with a receiving flask north of it.</summary>
        static (ApparatusReactionVesselEntity vessel, ApparatusReceivingFlaskEntity flask) PlaceApparatus(GameHost host)
        {
            var w = host.Server.World;
            var vessel = host.Server.WorldImpl.AddBlock(new ApparatusReactionVessel { Code = new AssetLocation("industrialstory:reactionvessel-north"), EntityClass = "ApparatusReactionVesselEntity" });
            vessel.VariantStrict["facing"] = "north";
            var flask = host.Server.WorldImpl.AddBlock(new ApparatusReceivingFlask { Code = new AssetLocation("industrialstory:receivingflask"), EntityClass = "ApparatusReceivingFlaskEntity" });
            w.BlockAccessor.SetBlock(vessel.BlockId, At);
            w.BlockAccessor.SetBlock(flask.BlockId, At.NorthCopy());
            return ((ApparatusReactionVesselEntity)w.BlockAccessor.GetBlockEntity(At), (ApparatusReceivingFlaskEntity)w.BlockAccessor.GetBlockEntity(At.NorthCopy()));
        }

        [Fact]
        public void ReactionVesselRunsItsRecipeAndTheReceivingFlaskTakesUpTheGas()
        {
            using var host = Start(AddApparatusContent);
            var w = host.Server.World;
            var (ve, fe) = PlaceApparatus(host);
            fe.WaterSlot.Itemstack = new ItemStack(w.GetItem(new AssetLocation("game:waterportion")), 300);
            ve.Inventory[0].Itemstack = new ItemStack(w.GetItem(new AssetLocation("industrialstory:powder-sulfur")), 2);
            // A joining client resolves the recipes in its own world; the server's stay its own.
            host.Join("P033");
            ve.Inventory[4].Itemstack = new ItemStack(w.GetItem(new AssetLocation("industrialstory:ash")), 1);
            fe.ProductSlot.Itemstack = new ItemStack(w.GetItem(new AssetLocation("industrialstory:sulfurousacidportion")), 100);

            host.Tick(500);

            Assert.True(ve.Inventory[0].Empty);
            Assert.Equal("industrialstory:ash", ve.Inventory[4].Itemstack.Collectible.Code.ToString());
            Assert.Equal(3, ve.Inventory[4].StackSize);
            Assert.Equal("industrialstory:sulfurousacidportion", fe.ProductSlot.Itemstack.Collectible.Code.ToString());
            Assert.Equal(300, fe.ProductSlot.StackSize);
            Assert.Equal(100, fe.WaterSlot.StackSize);
        }

        [Fact]
        public void ReactionVesselSpillsAProductItsSlotCannotTakeAndTheFlaskTakesNoOtherLiquidForWater()
        {
            using var host = Start(AddApparatusContent);
            var w = host.Server.World;
            var (ve, fe) = PlaceApparatus(host);
            var acid = w.GetItem(new AssetLocation("industrialstory:sulfurousacidportion"));
            fe.WaterSlot.Itemstack = new ItemStack(acid, 300);
            ve.Inventory[0].Itemstack = new ItemStack(w.GetItem(new AssetLocation("industrialstory:powder-sulfur")), 2);
            ve.Inventory[4].Itemstack = new ItemStack(w.GetItem(new AssetLocation("industrialstory:powder-salt")), 1);

            host.Tick(500);

            Assert.True(ve.Inventory[0].Empty);
            Assert.Equal("industrialstory:powder-salt", ve.Inventory[4].Itemstack.Collectible.Code.ToString());
            Assert.Equal(2, host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Where(e => e.Itemstack?.Collectible.Code.ToString() == "industrialstory:ash").Sum(e => e.Itemstack.StackSize));
            Assert.Equal(300, fe.WaterSlot.StackSize);
            Assert.True(fe.ProductSlot.Empty);
        }

        [Fact]
        public void ApparatusRecipesReachTheClientOnJoinAndAddTheHandbookSections()
        {
            using var host = Start(AddApparatusContent);
            var clientSulfur = host.Client.World.GetItem(new AssetLocation("industrialstory:powder-sulfur"));
            Assert.Null(clientSulfur.GetBehavior<CollectibleBehaviorChemistryHandbook>());

            host.Join("P033");

            Assert.NotNull(clientSulfur.GetBehavior<CollectibleBehaviorChemistryHandbook>());
            Assert.Equal(new[] { "absorbso2", "burnsulfur", "calcinesalt" }, ApparatusRecipeSystem.RecipesByCode(EnumAppSide.Client).Keys.OrderBy(k => k));
            Assert.Equal("burnsulfur", ApparatusRecipeSystem.GetRecipesConsuming(EnumAppSide.Client, new ItemStack(clientSulfur)).Single().code);
        }
            [Fact]
        public void SmallSmelterMeltsItsChargeByTheSmelterRecipe()
        {
            using var host = Start(h => AddAsset(h, "industrialstory:recipes/smelter/copper.json",
                @"[{ ""Code"": ""malachite"", ""InputCode"": ""game:nugget-malachite"", ""OutputMetal"": ""copper"", ""UnitsPerInputOverride"": 5, ""MeltingPointOverride"": 100 }]"));
            var w = host.Server.World;
            var ore = Add(host, new Item { Code = new AssetLocation("game:nugget-malachite") });
            var coal = Add(host, new Item { Code = new AssetLocation("game:charcoal"), CombustibleProps = new CombustibleProperties { BurnTemperature = 1300, BurnDuration = 40 } });
            var smelter = host.Server.WorldImpl.AddBlock(new BlockSmallSmelter { Code = new AssetLocation("industrialstory:smallsmelter-north"), EntityClass = "SmallSmelter" });
            var chimney = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("industrialstory:brickfurnacechimney") });
            w.BlockAccessor.SetBlock(smelter.BlockId, At);
            var be = (BlockEntitySmallSmelter)w.BlockAccessor.GetBlockEntity(At);
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;

            hand.Itemstack = new ItemStack(ore, 20);
            Assert.True(be.TryAdd(player, 20));
            hand.Itemstack = new ItemStack(coal, 1);
            Assert.True(be.TryAdd(player, 1));
            Assert.False(be.TryIgnite());
            w.BlockAccessor.SetBlock(chimney.BlockId, At.UpCopy());
            Assert.True(be.TryIgnite());

            host.Server.WorldImpl.CalendarImpl.CalendarSpeedMul = 60;
            host.Tick(6000);

            Assert.Equal(0, be.TotalOreCount);
            Assert.Equal("copper", be.moltenMetalType);
            Assert.Equal(100, be.moltenMetalUnits);
            Assert.False(be.IsBurning);
        }

        [Fact]
        public void SmallSmelterFireHeatsAllTheWayToItsCap()
        {
            using var host = Start();
            var w = host.Server.World;
            var coal = Add(host, new Item { Code = new AssetLocation("game:charcoal"), CombustibleProps = new CombustibleProperties { BurnTemperature = 1300, BurnDuration = 40 } });
            var smelter = host.Server.WorldImpl.AddBlock(new BlockSmallSmelter { Code = new AssetLocation("industrialstory:smallsmelter-north"), EntityClass = "SmallSmelter" });
            var chimney = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("industrialstory:brickfurnacechimney") });
            w.BlockAccessor.SetBlock(smelter.BlockId, At);
            w.BlockAccessor.SetBlock(chimney.BlockId, At.UpCopy());
            var be = (BlockEntitySmallSmelter)w.BlockAccessor.GetBlockEntity(At);
            be.OreSlot.Itemstack = new ItemStack(Add(host, new Item { Code = new AssetLocation("game:nugget-malachite") }), 20);
            be.FuelSlot.Itemstack = new ItemStack(coal, 1);
            Assert.True(be.TryIgnite());

            host.Tick(150000);

            Assert.True(be.IsBurning);
            Assert.Equal(BlockEntitySmallSmelter.BaseTempCap, be.furnaceTemperature);
        }
        [Fact]
        public void SmelterDrawsItsChargeAsHighAsItsFillLevel()
        {
            using var host = Start();
            host.Join("P033");
            var w = host.Client.World;
            var coal = host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:charcoal") });
            var ore = host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:nugget-malachite") });
            var smelter = host.Client.WorldImpl.AddBlock(new BlockSmallSmelter { Code = new AssetLocation("industrialstory:smallsmelter-north"), EntityClass = "SmallSmelter" });
            w.BlockAccessor.SetBlock(smelter.BlockId, At);
            var be = (BlockEntitySmallSmelter)w.BlockAccessor.GetBlockEntity(At);
            var shader = (RenderAPI.StandardShaderProgram)host.Client.Render.StandardShader;
            float Height() { host.Tick(200); return ((float[])shader.Uniforms["modelMatrix"])[5]; }

            be.FuelSlot.Itemstack = new ItemStack(coal, 1);
            Assert.Equal(10 / 16f / 14, Height(), 4);
            be.FuelSlot.Itemstack = new ItemStack(coal, 12);
            be.OreSlot.Itemstack = new ItemStack(ore, 240);
            Assert.Equal(10 / 16f, Height(), 4);
        }
            [Fact]
        public void ClayOnAFiveBlockBaseBuildsAPitFurnaceThatFiresOreIntoMetalMass()
        {
            using var host = Start();
            var w = host.Server.World;
            var clay = Add(host, new ItemClay { Code = new AssetLocation("game:clay-blue") });
            var boneash = Add(host, new Item { Code = new AssetLocation("game:boneash") });
            var ore = Add(host, new Item { Code = new AssetLocation("game:nugget-malachite") });
            var coal = Add(host, new Item { Code = new AssetLocation("game:charcoal"), CombustibleProps = new CombustibleProperties { BurnTemperature = 1300, BurnDuration = 40 } });
            var blowpipe = Add(host, new Item { Code = new AssetLocation("industrialstory:blowpipe") });
            var mass = Add(host, new ItemMetalMass { Code = new AssetLocation("industrialstory:metalmass-copper") });
            var furnace = host.Server.WorldImpl.AddBlock(new BlockPitFurnace { Code = new AssetLocation("industrialstory:pitfurnace-clay"), EntityClass = "PitFurnace" });
            furnace.VariantStrict["state"] = "clay";
            var rock = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            foreach (var pos in new[] { At.DownCopy(), At.NorthCopy(), At.EastCopy(), At.SouthCopy(), At.WestCopy() }) w.BlockAccessor.SetBlock(rock.BlockId, pos);
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(clay, 3);
            player.Entity.Controls.ShiftKey = true;

            var handling = EnumHandHandling.NotHandled;
            clay.OnHeldInteractStart(hand, player.Entity, new BlockSelection { Position = At.DownCopy(), Face = BlockFacing.UP }, null, true, ref handling);
            player.Entity.Controls.ShiftKey = false;

            Assert.Equal(furnace, w.BlockAccessor.GetBlock(At));
            Assert.Equal(2, hand.StackSize);
            var be = (BlockEntityPitFurnace)w.BlockAccessor.GetBlockEntity(At);
            var sel = new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP };
            void Use(Item item, int size) { hand.Itemstack = new ItemStack(item, size); furnace.OnBlockInteractStart(w, player, sel); }
            Use(boneash, 1);
            player.Entity.Controls.CtrlKey = true;
            for (int i = 0; i < 4; i++) Use(ore, 5);
            Use(coal, 5);
            Assert.Equal(20, be.OreSlot.StackSize);
            Assert.Equal(4, be.FuelSlot.StackSize);
            Assert.True(be.CanIgnite());
            be.TryIgnite(player);

            // Two blows hold a target of 1120 degrees, and the last small steps toward it count too, so the furnace gets
            // past copper's melting point (the calendar stands still, so the air does not fade).
            host.Server.WorldImpl.CalendarImpl.CalendarSpeedMul = 0;
            Use(blowpipe, 1);
            host.Tick(2000);
            Use(blowpipe, 1);
            host.Tick(150_000);
            Assert.True(be.furnaceTemperature >= BlockEntityPitFurnace.CopperMeltingPoint, $"T={be.furnaceTemperature}");

            // Blown with the blowpipe, the furnace gets past copper's melting point and fires for two game hours.
            host.Server.WorldImpl.CalendarImpl.CalendarSpeedMul = 1;
            for (int i = 0; i < 150 && be.OreSlot.StackSize > 0; i++)
            {
                Use(blowpipe, 1);
                host.Tick(2000);
            }

            Assert.True(be.IsComplete, $"T={be.furnaceTemperature} burn={be.fuelBurnTime} ore={be.OreSlot.StackSize} h={be.smeltElapsedHours}");
            Assert.True(be.OreSlot.Empty);
            var dropped = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Single(e => e.Itemstack?.Collectible == mass);
            Assert.Equal(1, dropped.Itemstack.StackSize);
        }
        [Fact]
        public void PlateGlassTableJudgesItsGlassByTheMeltingPointOfTheGlassTypes()
        {
            using var host = Start(h =>
            {
                AddAsset(h, "glassmaking:config/glasstypes.json", @"[{ ""code"": ""glass-green"", ""meltingPoint"": 1500 }]");
                AddAsset(h, "industrialstory:recipes/plateglass/panes.json", @"[{ ""GlassCode"": ""glassmaking:glass-*"", ""UnitsCost"": 100, ""Output"": { ""type"": ""item"", ""code"": ""industrialstory:plateglass-{glass}"" } }]");
            });
            var table = host.Server.WorldImpl.AddBlock(new BlockPlateGlassTable { Code = new AssetLocation("industrialstory:plateglasstable-north"), EntityClass = "PlateGlassTable" });
            host.Server.World.BlockAccessor.SetBlock(table.BlockId, At);
            var be = (BlockEntityPlateGlassTable)host.Server.World.BlockAccessor.GetBlockEntity(At);
            int amount = 50;
            be.ReceiveGlass(null, new AssetLocation("glassmaking:glass-green"), ref amount, 1100);

            // 1100° is below four fifths of green glass's 1500°: no longer liquid, so no more may be poured on.
            Assert.False(((GlassMaking.Blocks.IGlassmeltSink)be).IsLiquid);
            Assert.False(be.CanReceiveGlass(new AssetLocation("glassmaking:glass-green"), 10));
        }
            [Fact]
        public void PlateGlassTableTakesPouredGlassRollsItAndGivesThePaneOfItsRecipe()
        {
            using var host = Start(h => AddAsset(h, "industrialstory:recipes/plateglass/panes.json",
                @"[{ ""GlassCode"": ""glassmaking:glass-*"", ""UnitsCost"": 100, ""Output"": { ""type"": ""item"", ""code"": ""industrialstory:plateglass-{glass}"" } }]"));
            var w = host.Server.World;
            var pane = Add(host, new Item { Code = new AssetLocation("industrialstory:plateglass-green") });
            var table = host.Server.WorldImpl.AddBlock(new BlockPlateGlassTable { Code = new AssetLocation("industrialstory:plateglasstable-north"), EntityClass = "PlateGlassTable" });
            w.BlockAccessor.SetBlock(table.BlockId, At);
            var be = (BlockEntityPlateGlassTable)w.BlockAccessor.GetBlockEntity(At);
            var green = new AssetLocation("glassmaking:glass-green");
            var player = host.Join("P033");
            var sel = new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP };

            Assert.False(be.CanReceiveGlass(new AssetLocation("glassmaking:quartz"), 10));
            Assert.True(be.CanReceiveGlass(green, 150));
            int amount = 150;
            be.ReceiveGlass(null, green, ref amount, 1100);
            Assert.Equal(50, amount);
            Assert.Equal(100, be.FillLevel);
            Assert.False(be.CanReceiveGlass(green, 50));

            Assert.True(table.OnBlockInteractStart(w, player, sel));
            Assert.True(be.IsRolling);
            host.Tick(4500);
            Assert.True(be.IsReady);
            Assert.True(table.OnBlockInteractStart(w, player, sel));

            var got = player.InventoryManager.GetHotbarInventory().Single(s => !s.Empty).Itemstack;
            Assert.Equal(pane, got.Collectible);
            Assert.True(pane.GetTemperature(w, got) > 1000);
            Assert.True(be.IsEmpty);
        }
            static BlockEntityAnvil PlaceAnvil(GameHost host, int tier)
        {
            host.Server.RegisterBlockEntityClass("Anvil", typeof(BlockEntityAnvil));
            var anvil = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:anvil-iron"), EntityClass = "Anvil", Attributes = Json(@"{ ""tier"": " + tier + " }") });
            host.Server.World.BlockAccessor.SetBlock(anvil.BlockId, At);
            return (BlockEntityAnvil)host.Server.World.BlockAccessor.GetBlockEntity(At);
        }

        [Fact]
        public void HotMetalMassGoesOnTheAnvilAsAMetalAndSlagWorkItemWithItsOwnMesh()
        {
            using var host = Start();
            var w = host.Server.World;
            var mass = Add(host, new ItemMetalMass { Code = new AssetLocation("industrialstory:metalmass-copper"), CombustibleProps = new CombustibleProperties { MeltingPoint = 1084 } });
            mass.VariantStrict["metal"] = "copper";
            var be = PlaceAnvil(host, 2);
            var player = host.Join("P033");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = Hot(host, new ItemStack(mass, 2), 300);

            Assert.False(be.OnPlayerInteract(player));
            Hot(host, player.InventoryManager.ActiveHotbarSlot.Itemstack, 700);
            Assert.True(be.OnPlayerInteract(player));

            Assert.Equal(mass, be.WorkItemStack.Collectible);
            Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);
            var voxels = be.Voxels.Cast<byte>().ToList();
            Assert.Equal(16, voxels.Count(v => v == (byte)EnumVoxelMaterial.Metal));
            Assert.Equal(92, voxels.Count(v => v == (byte)EnumVoxelMaterial.Slag));

            var mesh = ItemWorkItem.GenMesh(host.Client, be.WorkItemStack, be.Voxels);
            Assert.Equal(24 * 108, mesh.VerticesCount);
        }

        [Fact]
        public void AHammerBelowTheAnvilsMetalTierCannotWorkIt()
        {
            using var host = Start();
            var hammer = Add(host, new Item { Code = new AssetLocation("industrialstory:stonehammer"), Tool = EnumTool.Hammer, Attributes = Json(@"{ ""maxAnvilTier"": 2 }") });
            var layer = Add(host, new ItemMeteoricIronLayer { Code = new AssetLocation("industrialstory:meteoriciron-layer") });
            var player = host.Join("P033");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(hammer);
            var slag = new Vec3i(5, 0, 5);
            foreach (int tier in new[] { 3, 2 })
            {
                var be = PlaceAnvil(host, tier);
                be.WorkItemStack = new ItemStack(layer);
                be.Voxels[slag.X, slag.Y, slag.Z] = (byte)EnumVoxelMaterial.Slag;
                be.OnUseOver(player, slag, new BlockSelection { Position = At.Copy() });
                Assert.Equal(tier == 3 ? EnumVoxelMaterial.Slag : EnumVoxelMaterial.Empty, (EnumVoxelMaterial)be.Voxels[slag.X, slag.Y, slag.Z]);
            }
        }

        [Fact]
        public void ChiselAndHammerSplitAHotDrawnMeteoricIronBarIntoTwoLayers()
        {
            using var host = Start();
            var drawn = Add(host, new ItemMeteoricIronDrawn { Code = new AssetLocation("industrialstory:meteoriciron-drawn"), CombustibleProps = new CombustibleProperties { MeltingPoint = 1500 } });
            var layer = Add(host, new ItemMeteoricIronLayer { Code = new AssetLocation("industrialstory:meteoriciron-layer") });
            var chisel = Add(host, new Item { Code = new AssetLocation("game:chisel-iron"), Tool = EnumTool.Chisel, Durability = 100 });
            var hammer = Add(host, new Item { Code = new AssetLocation("game:hammer-iron"), Tool = EnumTool.Hammer, Durability = 100 });
            var be = PlaceAnvil(host, 3);
            var player = host.Join("P033");
            var hotbar = player.InventoryManager.GetHotbarInventory();
            hotbar[0].Itemstack = new ItemStack(chisel);
            hotbar[1].Itemstack = new ItemStack(hammer);
            player.Entity.Controls.ShiftKey = true;

            be.WorkItemStack = Hot(host, new ItemStack(drawn), 700);
            Assert.True(be.OnPlayerInteract(player));
            Assert.Equal(drawn, be.WorkItemStack.Collectible);

            Hot(host, be.WorkItemStack, 800);
            Assert.True(be.OnPlayerInteract(player));
            Assert.Null(be.WorkItemStack);
            var layers = hotbar.Single(s => s.Itemstack?.Collectible == layer).Itemstack;
            Assert.Equal(2, layers.StackSize);
            Assert.Equal(800, layer.GetTemperature(host.Server.World, layers), 1);
            Assert.Equal(99, chisel.GetRemainingDurability(hotbar[0].Itemstack));
        }
            [Fact]
        public void FirewoodPileBecomesARoastingHeapThatBurnsSpreadsAndRoastsItsOre()
        {
            using var host = Start();
            var w = host.Server.World;
            host.Server.RegisterBlockEntityClass("GroundStorage", typeof(BlockEntityGroundStorage));
            host.Server.RegisterBlockEntityBehaviorClass("Burning", typeof(BEBehaviorBurning));
            var pile = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:groundstorage"), EntityClass = "GroundStorage" });
            var heap = host.Server.WorldImpl.AddBlock(new BlockRoastingHeap { Code = new AssetLocation("industrialstory:roastingheap"), EntityClass = "RoastingHeap",
                BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "Burning" } } });
            var firewood = Add(host, new ItemFirewood { Code = new AssetLocation("game:firewood") });
            var roasted = Add(host, new Item { Code = new AssetLocation("industrialstory:roasted-nugget-chalcopyrite") });
            var ore = Add(host, new ItemRoastableNugget { Code = new AssetLocation("game:nugget-chalcopyrite"), Attributes = Json(@"{ ""heapRoastable"": true }"),
                CombustibleProps = new CombustibleProperties { SmeltedStack = new JsonItemStack { Type = EnumItemClass.Item, Code = roasted.Code } } });
            ore.CombustibleProps.SmeltedStack.Resolve(w, "test");
            w.BlockAccessor.SetBlock(pile.BlockId, At);
            var storage = (BlockEntityGroundStorage)w.BlockAccessor.GetBlockEntity(At);
            storage.Inventory[0].Itemstack = new ItemStack(firewood, 16);
            w.BlockAccessor.SetBlock(heap.BlockId, At.EastCopy());
            var player = host.Join("P033");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(ore, 4);
            player.Entity.Controls.ShiftKey = true;

            Assert.True(storage.OnPlayerInteractStart(player, new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP }));
            Assert.Equal(heap, w.BlockAccessor.GetBlock(At));
            Assert.Equal(3, player.InventoryManager.ActiveHotbarSlot.StackSize);
            var be = (BlockEntityRoastingHeap)w.BlockAccessor.GetBlockEntity(At);
            var neighbour = (BlockEntityRoastingHeap)w.BlockAccessor.GetBlockEntity(At.EastCopy());

            var handling = EnumHandling.PassThrough;
            heap.OnTryIgniteBlockOver(player.Entity, At, 5, ref handling);
            Assert.True(be.Burning);
            host.Server.WorldImpl.CalendarImpl.CalendarSpeedMul = 60;
            host.Tick(3000);
            Assert.True(neighbour.Burning);
            host.Tick(12000);

            Assert.True(be.Burnt);
            Assert.False(be.Burning);
            w.BlockAccessor.BreakBlock(At, player);
            Assert.Contains(host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>(), e => e.Itemstack?.Collectible == roasted);
        }
            [Fact]
        public void SaggarContentsAreFiredOnceInTheBeehiveKiln()
        {
            using var host = Start();
            var w = host.Server.World;
            host.Server.RegisterBlockEntityClass("BeeHiveKiln", typeof(BlockEntityBeeHiveKiln));
            host.Server.RegisterBlockEntityClass("GroundStorage", typeof(BlockEntityGroundStorage));
            var kilnBlock = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:kiln"), EntityClass = "BeeHiveKiln" });
            var pile = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:groundstorage"), EntityClass = "GroundStorage" });
            w.BlockAccessor.SetBlock(kilnBlock.BlockId, At);
            w.BlockAccessor.SetBlock(pile.BlockId, At.UpCopy());
            var kiln = (BlockEntityBeeHiveKiln)w.BlockAccessor.GetBlockEntity(At);
            var slot = ((BlockEntityGroundStorage)w.BlockAccessor.GetBlockEntity(At.UpCopy())).Inventory[0];
            Item Pottery(string code, Item firesInto)
            {
                var item = Add(host, new Item { Code = new AssetLocation(code) });
                if (firesInto != null)
                {
                    item.CombustibleProps = new CombustibleProperties { SmeltedStack = new JsonItemStack { Type = EnumItemClass.Item, Code = firesInto.Code } };
                    item.CombustibleProps.SmeltedStack.Resolve(w, "test");
                }
                return item;
            }
            var overfired = Pottery("game:bowl-overfired", null);
            var fired = Pottery("game:bowl-fired", overfired);
            var raw = Pottery("game:bowl-raw", fired);
            var saggar = host.Server.WorldImpl.AddBlock(new BlockSaggar { Code = new AssetLocation("industrialstory:saggar-fired"), Attributes = Json(@"{ ""saggarContainer"": true }") });
            var stack = new ItemStack(saggar);
            saggar.SetContents(stack, new[] { new ItemStack(raw, 4) });
            slot.Itemstack = stack;
            var firestarter = Add(host, new ItemFirestarter { Code = new AssetLocation("game:firestarter") });
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(firestarter);
            var sel = new BlockSelection { Position = At.Copy(), Face = BlockFacing.NORTH };
            host.Server.WorldImpl.CalendarImpl.CalendarSpeedMul = 600;
            void Fire()
            {
                var handling = EnumHandHandling.NotHandled;
                firestarter.OnHeldInteractStart(hand, player.Entity, sel, null, true, ref handling);
                firestarter.OnHeldInteractStep(2.5f, hand, player.Entity, sel, null);
                Assert.True(kiln.Lit);
                host.Tick(2000);
                Assert.False(kiln.Lit);
            }

            Fire();
            Assert.Equal(fired, saggar.GetContents(w, slot.Itemstack)[0].Collectible);
            Assert.True(slot.Itemstack.Attributes.GetBool("contentsFired"));

            Fire();
            Assert.Equal(fired, saggar.GetContents(w, slot.Itemstack)[0].Collectible);
            Assert.Equal(4, saggar.GetContents(w, slot.Itemstack)[0].StackSize);
        }

        [Fact]
        public void LoadedSaggarKeepsItsBowlsWhenPickedUpAndPlacedAgain()
        {
            using var host = Start();
            var w = host.Server.World;
            var fired = Add(host, new Item { Code = new AssetLocation("game:bowl-fired") });
            var raw = Add(host, new Item { Code = new AssetLocation("game:bowl-raw"),
                CombustibleProps = new CombustibleProperties { SmeltingType = EnumSmeltType.Fire, SmeltedStack = new JsonItemStack { Type = EnumItemClass.Item, Code = fired.Code } } });
            raw.CombustibleProps.SmeltedStack.Resolve(w, "test");
            var storable = new CollectibleBehaviorGroundStorable(raw);
            storable.Initialize(Json(@"{ ""layout"": ""Quadrants"" }"));
            raw.CollectibleBehaviors = new CollectibleBehavior[] { storable };
            var saggar = host.Server.WorldImpl.AddBlock(new BlockSaggar { Code = new AssetLocation("industrialstory:saggar-fired"), EntityClass = "Saggar" });
            w.BlockAccessor.SetBlock(saggar.BlockId, At);
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            var sel = new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP };
            hand.Itemstack = new ItemStack(raw, 2);
            Assert.True(saggar.OnBlockInteractStart(w, player, sel));
            Assert.True(saggar.OnBlockInteractStart(w, player, sel));

            player.Entity.Controls.ShiftKey = true;
            Assert.True(saggar.OnBlockInteractStart(w, player, sel));
            Assert.Equal(0, w.BlockAccessor.GetBlock(At).Id);
            var picked = player.InventoryManager.GetHotbarInventory().Single(s => !s.Empty).Itemstack;
            Assert.Equal(2, saggar.GetNonEmptyContents(w, picked).Sum(s => s.StackSize));

            string failure = null;
            Assert.True(saggar.TryPlaceBlock(w, player, picked, sel, ref failure));
            var be = (BlockEntitySaggar)w.BlockAccessor.GetBlockEntity(At);
            Assert.Equal(new[] { raw, raw }, be.Inventory.Where(s => !s.Empty).Select(s => s.Itemstack.Collectible));
        }
            [Fact]
        public void CastingSandChannelRoutesPouredMetalIntoAStampedMoldThatGivesTheCastWhenCool()
        {
            using var host = Start();
            var w = host.Server.World;
            var sand = host.Server.WorldImpl.AddBlock(new BlockCastingSand { Code = new AssetLocation("industrialstory:castingsand"), EntityClass = "CastingSand" });
            var shovel = Add(host, new Item { Code = new AssetLocation("game:shovel-copper"), Durability = 100 });
            var head = Add(host, new Item { Code = new AssetLocation("game:pickaxehead-copper") });
            var bit = Add(host, new Item { Code = new AssetLocation("game:metalbit-copper"), CombustibleProps = new CombustibleProperties { MeltingPoint = 1084 } });
            w.BlockAccessor.SetBlock(sand.BlockId, At);
            w.BlockAccessor.SetBlock(sand.BlockId, At.WestCopy());
            var mold = (BlockEntityCastingSand)w.BlockAccessor.GetBlockEntity(At);
            var channel = (BlockEntityCastingSand)w.BlockAccessor.GetBlockEntity(At.WestCopy());
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;

            hand.Itemstack = new ItemStack(shovel);
            Assert.True(sand.OnBlockInteractStart(w, player, new BlockSelection { Position = At.WestCopy(), Face = BlockFacing.UP }));
            hand.Itemstack = new ItemStack(head);
            Assert.True(sand.OnBlockInteractStart(w, player, new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP }));
            Assert.True(channel.IsChannel);
            Assert.Equal("pickaxe", mold.BlockState);
            Assert.Equal("west", mold.MoldConnectionDirection);

            int amount = 150;
            channel.ReceiveLiquidMetal(new ItemStack(bit), ref amount, 1200);
            channel.OnPourOver();
            Assert.Equal(50, amount);
            Assert.Equal(100, mold.FillLevel);

            hand.Itemstack = null;
            Assert.True(mold.OnPlayerInteract(player, new BlockSelection { Position = At.Copy() }));
            Assert.Equal(100, mold.FillLevel);
            mold.CoolNow(40, null);
            Assert.True(mold.OnPlayerInteract(player, new BlockSelection { Position = At.Copy() }));
            Assert.True(mold.IsEmpty);
            Assert.Equal(head, player.InventoryManager.GetHotbarInventory().Single(s => !s.Empty).Itemstack.Collectible);
        }

        [Fact]
        public void DoubleIngotMoldGivesAnIngotPerHundredUnitsAndKeepsTheRest()
        {
            using var host = Start();
            var w = host.Server.World;
            var sand = host.Server.WorldImpl.AddBlock(new BlockCastingSand { Code = new AssetLocation("industrialstory:castingsand"), EntityClass = "CastingSand" });
            var ingot = Add(host, new Item { Code = new AssetLocation("game:ingot-copper") });
            var bit = Add(host, new Item { Code = new AssetLocation("game:metalbit-copper"), CombustibleProps = new CombustibleProperties { MeltingPoint = 1084 } });
            w.BlockAccessor.SetBlock(sand.BlockId, At);
            var mold = (BlockEntityCastingSand)w.BlockAccessor.GetBlockEntity(At);
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(ingot);
            Assert.True(sand.OnBlockInteractStart(w, player, new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP }));
            Assert.Equal("doubleingot", mold.BlockState);

            int amount = 150;
            mold.ReceiveLiquidMetal(new ItemStack(bit), ref amount, 1200);
            mold.OnPourOver();
            mold.CoolNow(40, null);
            hand.Itemstack = null;
            Assert.True(mold.OnPlayerInteract(player, new BlockSelection { Position = At.Copy() }));

            Assert.Equal(1, player.InventoryManager.GetHotbarInventory().Where(s => s.Itemstack?.Collectible == ingot).Sum(s => s.StackSize));
            Assert.Equal(50, mold.FillLevel);
        }

        [Fact]
        public void CastExportCommandWritesTheNearestStampedMoldsShape()
        {
            using var host = Start(h =>
            {
                AddAsset(h, "game:shapes/block/clay/mold/pickaxe.json", @"{ ""elements"": [ { ""name"": ""Mold"", ""from"": [1, 0, 1], ""to"": [15, 3, 15], ""faces"": { ""up"": { ""texture"": ""#ceramic"" } } } ] }");
                AddAsset(h, "industrialstory:shapes/block/casting/dynamiccastingsand-cavity-none.json",
                    @"{ ""elements"": [ { ""name"": ""Body"", ""from"": [0, 0, 0], ""to"": [16, 8, 16] }, { ""name"": ""Cavity"", ""from"": [2, 8, 2], ""to"": [14, 16, 14] } ] }");
            });
            var w = host.Server.World;
            var sand = host.Server.WorldImpl.AddBlock(new BlockDynamicCastingSand { Code = new AssetLocation("industrialstory:dynamiccastingsand"), EntityClass = "DynamicCastingSand" });
            var head = Add(host, new Item { Code = new AssetLocation("game:pickaxehead-copper") });
            var admin = host.Join("Admin");
            Assert.StartsWith("Error", host.RunServerLine("/amcastexport", admin));

            w.BlockAccessor.SetBlock(sand.BlockId, At.AddCopy(1, -1, 0));
            admin.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(head);
            Assert.True(sand.OnBlockInteractStart(w, admin, new BlockSelection { Position = At.AddCopy(1, -1, 0), Face = BlockFacing.UP }));

            string answer = host.RunServerLine("/amcastexport", admin);
            Assert.StartsWith("Shape exported to:", answer);
            string path = answer.Split('\n')[1];
            Assert.StartsWith(Path.Combine(host.DataPath, "ModData", "IndustrialStory", "shape_exports"), path);
            var shape = JObject.Parse(File.ReadAllText(path));
            Assert.Equal(new[] { "Body", "Cavity", "Mold" }, shape["elements"].Select(e => (string)e["name"]));
            Assert.Equal(13.0, (double)shape["elements"][0]["to"][1]);
        }
            [Fact]
        public void RetortOnALitSmelterNeedsCharcoalPowderAndSmeltsByTheRetortRecipe()
        {
            using var host = Start(h => AddAsset(h, "industrialstory:recipes/retort/zinc.json",
                @"[{ ""Code"": ""sphalerite"", ""InputCode"": ""game:crushed-sphalerite"", ""OutputMetal"": ""zinc"", ""UnitsPerInputOverride"": 5, ""MeltingPointOverride"": 100 }]"));
            var w = host.Server.World;
            var ore = Add(host, new Item { Code = new AssetLocation("game:crushed-sphalerite") });
            var powder = Add(host, new Item { Code = new AssetLocation("game:powder-charcoal") });
            var coal = Add(host, new Item { Code = new AssetLocation("game:charcoal"), CombustibleProps = new CombustibleProperties { BurnTemperature = 1300, BurnDuration = 40 } });
            var smelter = host.Server.WorldImpl.AddBlock(new BlockSmallSmelter { Code = new AssetLocation("industrialstory:smallsmelter-north"), EntityClass = "SmallSmelter" });
            var retort = host.Server.WorldImpl.AddBlock(new BlockRetortSmelter { Code = new AssetLocation("industrialstory:retortsmelter"), EntityClass = "RetortSmelter" });
            var chimney = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("industrialstory:brickfurnacechimney") });
            w.BlockAccessor.SetBlock(smelter.BlockId, At);
            w.BlockAccessor.SetBlock(retort.BlockId, At.UpCopy());
            w.BlockAccessor.SetBlock(chimney.BlockId, At.UpCopy(2));
            var tank = (BlockEntitySmallSmelter)w.BlockAccessor.GetBlockEntity(At);
            var be = (BlockEntityRetortSmelter)w.BlockAccessor.GetBlockEntity(At.UpCopy());
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(coal, 1);
            Assert.True(tank.TryAdd(player, 1));
            hand.Itemstack = new ItemStack(ore, 20);
            Assert.True(be.TryAdd(player, 20));
            Assert.False(tank.TryIgnite());

            hand.Itemstack = new ItemStack(powder, 4);
            Assert.True(be.TryAdd(player, 4));
            Assert.True(tank.TryIgnite());
            host.Tick(40000);

            Assert.True(be.OreSlot.Empty);
            Assert.Equal(2, be.CatalystSlot.StackSize);
            Assert.Equal("zinc", be.moltenMetalType);
            Assert.Equal(100, be.moltenMetalUnits);
        }
            [Fact]
        public void BrickFurnaceWithBellowsCupelsSilverOutOfLeadAndImpregnatesTheCupel()
        {
            using var host = Start();
            var w = host.Server.World;
            var coal = Add(host, new Item { Code = new AssetLocation("game:charcoal"), CombustibleProps = new CombustibleProperties { BurnTemperature = 1300, BurnDuration = 400 } });
            var ingot = Add(host, new Item { Code = new AssetLocation("game:ingot-lead") });
            var lead = Add(host, new Item { Code = new AssetLocation("game:metalbit-lead"),
                CombustibleProps = new CombustibleProperties { SmeltedRatio = 20, SmeltedStack = new JsonItemStack { Type = EnumItemClass.Item, Code = ingot.Code } } });
            lead.CombustibleProps.SmeltedStack.Resolve(w, "test");
            lead.VariantStrict["metal"] = "lead";
            var silver = Add(host, new Item { Code = new AssetLocation("game:metalbit-silver") });
            var cupel = host.Server.WorldImpl.AddBlock(new BlockCupel { Code = new AssetLocation("industrialstory:cupel-fired") });
            cupel.VariantStrict["type"] = "fired";
            var impregnated = host.Server.WorldImpl.AddBlock(new BlockImpregnatedCupel { Code = new AssetLocation("industrialstory:cupel-impregnated") });
            var furnace = host.Server.WorldImpl.AddBlock(new BlockBrickFurnace { Code = new AssetLocation("industrialstory:brickfurnace-north"), EntityClass = "BrickFurnace" });
            var chimney = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("industrialstory:brickfurnacechimney") });
            w.BlockAccessor.SetBlock(furnace.BlockId, At);
            w.BlockAccessor.SetBlock(chimney.BlockId, At.UpCopy());
            var be = (BlockEntityBrickFurnace)w.BlockAccessor.GetBlockEntity(At);
            be.Inventory[0].Itemstack = new ItemStack(coal, 2);
            be.Inventory[1].Itemstack = new ItemStack(cupel);
            var leadStack = new ItemStack(lead, 20);
            leadStack.Attributes.SetDouble("silverGrade", 0.05);
            be.Inventory[3].Itemstack = leadStack;

            // A click with an igniter on the cold, fuelled furnace is left to the igniter instead of opening it.
            var torch = Add(host, new Item { Code = new AssetLocation("game:torch-basic-lit-up"), Attributes = Json(@"{ ""flameable"": true }") });
            var player = host.Join("P033");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(torch);
            Assert.False(furnace.OnBlockInteractStart(w, player, new BlockSelection { Position = At.Copy(), Face = BlockFacing.NORTH }));
            Assert.True(be.TryIgnite());
            for (int i = 0; i < 40 && !be.Inventory[3].Empty && be.Inventory[1].Itemstack.Collectible == cupel; i++)
            {
                be.BlowAirInto(w, At, 0.5f, BlockFacing.NORTH);
                host.Tick(5000);
            }

            Assert.True(be.furnaceTemperature > 1000);
            Assert.Equal(impregnated, be.Inventory[1].Itemstack.Collectible);
            Assert.Equal(100, be.Inventory[1].Itemstack.Attributes.GetInt("absorbedLead"));
            Assert.Equal(silver, be.Inventory[3].Itemstack.Collectible);
            Assert.Equal(1, be.Inventory[3].StackSize);
        }
        [Fact]
        public void BrickFurnaceLoadingAnOlderSaveWithoutAContainerDropsNoContentsOfTheReplacedSlots()
        {
            using var host = Start();
            var w = host.Server.World;
            var copper = Add(host, new Item { Code = new AssetLocation("game:metalbit-copper") });
            var lead = Add(host, new Item { Code = new AssetLocation("game:metalbit-lead") });
            var furnace = host.Server.WorldImpl.AddBlock(new BlockBrickFurnace { Code = new AssetLocation("industrialstory:brickfurnace-north"), EntityClass = "BrickFurnace" });
            w.BlockAccessor.SetBlock(furnace.BlockId, At);
            var be = (BlockEntityBrickFurnace)w.BlockAccessor.GetBlockEntity(At);
            be.Inventory[3].Itemstack = new ItemStack(copper, 4);

            // A seven-slot save with lead bits heated directly in slot 1 and no contents.
            var tree = new TreeAttribute();
            be.ToTreeAttributes(tree);
            var inv = new TreeAttribute();
            inv.SetInt("qslots", 7);
            var saved = new TreeAttribute();
            saved.SetItemstack("1", new ItemStack(lead, 5));
            inv["slots"] = saved;
            tree["inventory"] = inv;
            be.FromTreeAttributes(tree, w);

            Assert.Equal(lead, be.Inventory[1].Itemstack.Collectible);
            Assert.DoesNotContain(host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>(), e => e.Itemstack?.Collectible == copper);
        }
            [Fact]
        public void StackKilnFormsFromItsStructureAndFiresThePotteryStackedInside()
        {
            using var host = Start();
            var w = host.Server.World;
            host.Server.RegisterBlockEntityClass("GroundStorage", typeof(BlockEntityGroundStorage));
            var bricks = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:claybricks-fire") });
            host.Server.WorldImpl.AddBlock(new BlockMultiblockDummy { Code = new AssetLocation("industrialstory:multiblock-dummy"), EntityClass = "BEMultiblockDummy" });
            var kilnBlock = new BlockStackKiln { Code = new AssetLocation("industrialstory:stackkiln-north"), EntityClass = "StackKiln" };
            var behavior = new MultiblockBehavior(kilnBlock);
            behavior.Initialize(Json(@"{ ""multiblockStructure"": { ""blockNumbers"": { ""game:claybricks-*"": 1 },
                ""offsets"": [ { ""x"": 1, ""y"": 0, ""z"": 0, ""w"": 1 }, { ""x"": -1, ""y"": 0, ""z"": 0, ""w"": 1 } ] } }"));
            kilnBlock.BlockBehaviors = new BlockBehavior[] { behavior };
            var kiln = host.Server.WorldImpl.AddBlock(kilnBlock);
            var pile = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:groundstorage"), EntityClass = "GroundStorage" });
            var coal = Add(host, new Item { Code = new AssetLocation("game:charcoal"), CombustibleProps = new CombustibleProperties { BurnTemperature = 1300, BurnDuration = 40 } });
            var daub = Add(host, new Item { Code = new AssetLocation("industrialstory:refractorydaub") });
            var fired = Add(host, new Item { Code = new AssetLocation("game:bowl-fired") });
            var raw = Add(host, new Item { Code = new AssetLocation("game:bowl-raw"),
                CombustibleProps = new CombustibleProperties { SmeltingType = EnumSmeltType.Fire, SmeltedStack = new JsonItemStack { Type = EnumItemClass.Item, Code = fired.Code } } });
            raw.CombustibleProps.SmeltedStack.Resolve(w, "test");
            w.BlockAccessor.SetBlock(kiln.BlockId, At);
            w.BlockAccessor.SetBlock(bricks.BlockId, At.EastCopy());
            var be = (BlockEntityStackKiln)w.BlockAccessor.GetBlockEntity(At);
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            var sel = new BlockSelection { Position = At.Copy(), Face = BlockFacing.NORTH };

            Assert.False(kiln.OnBlockInteractStart(w, player, sel));
            Assert.False(be.IsFormed);
            w.BlockAccessor.SetBlock(bricks.BlockId, At.WestCopy());
            Assert.True(kiln.OnBlockInteractStart(w, player, sel));
            Assert.True(be.IsFormed);
            Assert.IsType<BlockMultiblockDummy>(w.BlockAccessor.GetBlock(At.EastCopy()));

            w.BlockAccessor.SetBlock(pile.BlockId, At.AddCopy(0, 1, -1));
            var storage = (BlockEntityGroundStorage)w.BlockAccessor.GetBlockEntity(At.AddCopy(0, 1, -1));
            storage.Inventory[0].Itemstack = new ItemStack(raw, 2);
            hand.Itemstack = new ItemStack(coal, 12);
            kiln.OnBlockInteractStart(w, player, sel);
            hand.Itemstack = new ItemStack(daub, 4);
            kiln.OnBlockInteractStart(w, player, sel);
            Assert.True(be.CanIgnite());
            var handling = EnumHandling.PassThrough;
            kiln.OnTryIgniteBlockOver(player.Entity, At, 5, ref handling);
            Assert.True(be.IsBurning);

            host.Server.WorldImpl.CalendarImpl.CalendarSpeedMul = 60;
            host.Tick(14000);
            Assert.False(be.IsBurning);
            Assert.Equal(fired, storage.Inventory[0].Itemstack.Collectible);
            Assert.Equal(2, storage.Inventory[0].StackSize);
        }
            [Fact]
        public void HammeringOreLyingOnStoneCrushesItIntoNuggets()
        {
            using var host = Start();
            var w = host.Server.World;
            host.Server.RegisterBlockEntityClass("GroundStorage", typeof(BlockEntityGroundStorage));
            var pile = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:groundstorage"), EntityClass = "GroundStorage" });
            var rock = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), BlockMaterial = EnumBlockMaterial.Stone });
            var soil = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:soil-low"), BlockMaterial = EnumBlockMaterial.Soil });
            var ore = Add(host, new ItemOre { Code = new AssetLocation("game:ore-poor-malachite-granite"), Attributes = Json(@"{ ""metalUnits"": 10 }") });
            ore.VariantStrict["ore"] = "malachite";
            var nugget = Add(host, new Item { Code = new AssetLocation("game:nugget-malachite") });
            var hammer = Add(host, new Item { Code = new AssetLocation("game:hammer-copper"), Tool = EnumTool.Hammer, Durability = 50 });
            w.BlockAccessor.SetBlock(soil.BlockId, At.DownCopy());
            w.BlockAccessor.SetBlock(pile.BlockId, At);
            var storage = (BlockEntityGroundStorage)w.BlockAccessor.GetBlockEntity(At);
            storage.Inventory[0].Itemstack = new ItemStack(ore, 2);
            var player = host.Join("P033");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(hammer);
            player.Entity.Controls.ShiftKey = true;
            var sel = new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP, HitPosition = new Vec3d(0.25, 0.1, 0.25) };
            var slot = storage.Inventory[0];

            Assert.False(ore.OnContainedInteractStart(storage, slot, player, sel));
            w.BlockAccessor.SetBlock(rock.BlockId, At.DownCopy());
            Assert.True(ore.OnContainedInteractStart(storage, slot, player, sel));
            Assert.True(ore.OnContainedInteractStep(2.1f, storage, slot, player, sel));

            Assert.Equal(1, slot.StackSize);
            Assert.Equal(2, host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Count(e => e.Itemstack?.Collectible == nugget));
            Assert.Equal(49, hammer.GetRemainingDurability(player.InventoryManager.ActiveHotbarSlot.Itemstack));
        }
            [Fact]
        public void StoveCooksThePotSeatedOnItsCooktop()
        {
            using var host = Start();
            var w = host.Server.World;
            var coal = Add(host, new Item { Code = new AssetLocation("game:charcoal"), CombustibleProps = new CombustibleProperties { BurnTemperature = 1000, BurnDuration = 40 } });
            var cooked = Add(host, new Item { Code = new AssetLocation("game:claypot-cooked") });
            var pot = host.Server.WorldImpl.AddBlock(new BlockCookingContainer { Code = new AssetLocation("game:claypot-blue"),
                CombustibleProps = new CombustibleProperties { MeltingPoint = 200, MeltingDuration = 5, SmeltedStack = new JsonItemStack { Type = EnumItemClass.Item, Code = cooked.Code } } });
            pot.CombustibleProps.SmeltedStack.Resolve(w, "test");
            var stove = host.Server.WorldImpl.AddBlock(new BlockStove { Code = new AssetLocation("industrialstory:stove-north"), EntityClass = "Stove" });
            w.BlockAccessor.SetBlock(stove.BlockId, At);
            var be = (BlockEntityStove)w.BlockAccessor.GetBlockEntity(At);
            var player = host.Join("P033");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(pot);

            Assert.True(be.OnPlayerRightClick(player, new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 1 }));
            Assert.Equal(pot, be.SeatedPot(0).Collectible);
            Assert.False(be.CanIgnite());
            be.FuelSlot.Itemstack = new ItemStack(coal, 2);
            Assert.True(be.TryIgnite());

            host.Tick(40000);
            Assert.True(be.furnaceTemperature >= 200);
            Assert.Equal(cooked, be.inventory.OutputSlot(0).Itemstack?.Collectible);
        }
            [Fact]
        public void StoneHammerShapesAnAnvilRockIntoAStoneAnvil()
        {
            using var host = Start();
            var w = host.Server.World;
            var granite = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            var anvil = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("industrialstory:stoneanvil-granite") });
            var hammer = Add(host, new ItemStoneHammer { Code = new AssetLocation("industrialstory:stonehammer"), Tool = EnumTool.Hammer, Durability = 20 });
            w.BlockAccessor.SetBlock(granite.BlockId, At);
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(hammer);
            player.Entity.Controls.ShiftKey = true;

            var handling = EnumHandHandling.NotHandled;
            hammer.OnHeldInteractStart(hand, player.Entity, new BlockSelection { Position = At.Copy(), Face = BlockFacing.NORTH }, null, true, ref handling);
            Assert.Equal(granite, w.BlockAccessor.GetBlock(At));

            hammer.OnHeldInteractStart(hand, player.Entity, new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP }, null, true, ref handling);
            Assert.Equal(anvil, w.BlockAccessor.GetBlock(At));
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
            Assert.Equal(19, hammer.GetRemainingDurability(hand.Itemstack));
        }
            [Fact]
        public void ShiftHammeringCrushableStonesOnTheGroundCrushesThemOnStoneOnly()
        {
            using var host = Start();
            var w = host.Server.World;
            host.Server.RegisterBlockEntityClass("GroundStorage", typeof(BlockEntityGroundStorage));
            var pile = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:groundstorage"), EntityClass = "GroundStorage" });
            var rock = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), BlockMaterial = EnumBlockMaterial.Stone });
            var soil = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:soil-low"), BlockMaterial = EnumBlockMaterial.Soil });
            var gravel = Add(host, new Item { Code = new AssetLocation("industrialstory:crushedstone-granite") });
            var stone = new ItemCrushedStone { Code = new AssetLocation("game:stone-granite"), Attributes = Json(@"{ ""crushingProps"": { ""crushedStack"": { ""type"": ""item"", ""code"": ""industrialstory:crushedstone-granite"" }, ""hardnessTier"": 1 } }") };
            var crushing = new BehaviorAdvancedGroundProcessable(stone);
            crushing.Initialize(Json(@"{ ""tool"": ""hammer"", ""requiredSurfaceMaterials"": [""stone""], ""processTime"": 2, ""maxProcessedAtOnce"": 2 }"));
            stone.CollectibleBehaviors = new CollectibleBehavior[] { crushing };
            Add(host, stone);
            var hammer = Add(host, new Item { Code = new AssetLocation("game:hammer-copper"), Tool = EnumTool.Hammer, Durability = 50 });
            w.BlockAccessor.SetBlock(soil.BlockId, At.DownCopy());
            w.BlockAccessor.SetBlock(pile.BlockId, At);
            var storage = (BlockEntityGroundStorage)w.BlockAccessor.GetBlockEntity(At);
            storage.Inventory[0].Itemstack = new ItemStack(stone, 3);
            var player = host.Join("P033");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(hammer);
            player.Entity.Controls.ShiftKey = true;
            var sel = new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP, HitPosition = new Vec3d(0.25, 0.1, 0.25) };

            Assert.False(storage.OnPlayerInteractStart(player, sel));
            w.BlockAccessor.SetBlock(rock.BlockId, At.DownCopy());
            Assert.True(storage.OnPlayerInteractStart(player, sel));
            Assert.True(crushing.OnContainedInteractStep(2.1f, storage, storage.Inventory[0], player, sel));

            Assert.Equal(1, storage.Inventory[0].StackSize);
            Assert.Equal(2, host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Where(e => e.Itemstack?.Collectible == gravel).Sum(e => e.Itemstack.StackSize));
            Assert.Equal(48, hammer.GetRemainingDurability(player.InventoryManager.ActiveHotbarSlot.Itemstack));
        }
            [Fact]
        public void StoveWithASandFilledHeatingPanHostsAReactionVessel()
        {
            using var host = Start(AddApparatusContent);
            var w = host.Server.World;
            var sand = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:sand-granite"), BlockMaterial = EnumBlockMaterial.Sand });
            var pan = Add(host, new ItemHeatingPan { Code = new AssetLocation("industrialstory:heatingpan") });
            var vessel = host.Server.WorldImpl.AddBlock(new ApparatusReactionVessel { Code = new AssetLocation("industrialstory:reactionvessel-north") });
            var stove = host.Server.WorldImpl.AddBlock(new BlockStove { Code = new AssetLocation("industrialstory:stove-north"), EntityClass = "Stove" });
            w.BlockAccessor.SetBlock(stove.BlockId, At);
            var be = (BlockEntityStove)w.BlockAccessor.GetBlockEntity(At);
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            var cooktop = new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 1 };

            hand.Itemstack = new ItemStack(pan);
            be.OnPlayerRightClick(player, cooktop);
            Assert.True(be.InReactionMode);
            hand.Itemstack = new ItemStack(sand, 2);
            be.OnPlayerRightClick(player, cooktop);
            Assert.Equal(PanFill.Sand, be.PanFillState);
            Assert.Equal(1, hand.StackSize);
            hand.Itemstack = new ItemStack(vessel);
            be.OnPlayerRightClick(player, cooktop);
            Assert.True(be.HasVessel);
            Assert.NotNull(be.hostedVessel);

            // The salt reacts only at 300°, which the vessel has from the lit stove through the sand.
            be.inventory.VesselContentSlot(0).Itemstack = new ItemStack(w.GetItem(new AssetLocation("industrialstory:powder-salt")), 2);
            host.Tick(1000);
            Assert.Equal(2, be.inventory.VesselContentSlot(0).StackSize);
            be.FuelSlot.Itemstack = new ItemStack(Add(host, new Item { Code = new AssetLocation("game:charcoal"), CombustibleProps = new CombustibleProperties { BurnTemperature = 1000, BurnDuration = 400 } }), 4);
            Assert.True(be.TryIgnite());
            host.Tick(40000);
            Assert.True(be.furnaceTemperature >= 300);
            Assert.True(be.inventory.VesselContentSlot(0).Empty);
            Assert.Equal("industrialstory:ash", be.inventory.VesselContentSlot(4).Itemstack?.Collectible.Code.ToString());
        }
            [Fact]
        public void HandbookPageOfAnIngredientShowsTheReactionThatUsesItAndItsStacksOpenTheirPages()
        {
            using var host = Start(AddApparatusContent);
            host.Join("P033");
            var capi = host.Client;
            var sulfur = capi.World.GetItem(new AssetLocation("industrialstory:powder-sulfur"));
            var components = new List<Vintagestory.API.Client.RichTextComponentBase>();
            var opened = new List<string>();

            sulfur.GetBehavior<CollectibleBehaviorChemistryHandbook>().OnHandbookPageComposed(components, new DummySlot(new ItemStack(sulfur)), capi, new ItemStack[0], code => { opened.Add(code); return true; });

            var reaction = components.OfType<ReactionRecipeTextComponent>().Single();
            Assert.Contains(components.OfType<Vintagestory.API.Client.RichTextComponent>(), c => c.DisplayText.Contains("handbook-usedin-reactionvessel"));
            reaction.CalcBounds(new[] { new Vintagestory.API.Client.TextFlowPath(0, 0, 1000, 1000) }, 20, 0, 0, out _);
            var box = reaction.BoundsPerLine[0];
            reaction.OnMouseDown(new Vintagestory.API.Client.MouseEvent((int)(box.X + 10), (int)(box.Y + 10)));
            Assert.Equal(new[] { "item-industrialstory:powder-sulfur" }, opened);
        }
            [Fact]
        public void BrickFurnaceOpensItsDialogWithTheFurnaceValuesOnTheClient()
        {
            using var host = Start();
            var player = host.Join("P033");
            var serverFurnace = host.Server.WorldImpl.AddBlock(new BlockBrickFurnace { Code = new AssetLocation("industrialstory:brickfurnace-north"), EntityClass = "BrickFurnace" });
            host.Server.World.BlockAccessor.SetBlock(serverFurnace.BlockId, At);
            var serverBe = (BlockEntityBrickFurnace)host.Server.World.BlockAccessor.GetBlockEntity(At);
            bool OpenOnServer() { var tree = new TreeAttribute(); serverBe.ToTreeAttributes(tree); return tree.GetBool("isDeviceOpen"); }
            Assert.True(serverBe.OnPlayerRightClick(player, new BlockSelection { Position = At.Copy() }));
            Assert.True(OpenOnServer());
            var w = host.Client.World;
            var furnace = host.Client.WorldImpl.AddBlock(new BlockBrickFurnace { Code = new AssetLocation("industrialstory:brickfurnace-north"), EntityClass = "BrickFurnace" });
            w.BlockAccessor.SetBlock(furnace.BlockId, At);
            var be = (BlockEntityBrickFurnace)w.BlockAccessor.GetBlockEntity(At);
            be.furnaceTemperature = 850;

            Assert.True(be.OnPlayerRightClick(host.Client.WorldImpl.Player, new BlockSelection { Position = At.Copy() }));
            var dialog = host.Client.Gui.OpenedGuis.OfType<GuiDialogBrickFurnace>().Single();
            Assert.Equal(850, dialog.Attributes.GetFloat("furnaceTemperature"), 1);
            Assert.True(be.OnPlayerRightClick(host.Client.WorldImpl.Player, new BlockSelection { Position = At.Copy() }));
            Assert.False(dialog.IsOpened());
            Assert.False(OpenOnServer());
        }

        [Fact]
        public void StoveBodyOpensTheFuelDialogOnTheClientAndASecondClickClosesIt()
        {
            using var host = Start();
            host.Join("P033");
            var w = host.Client.World;
            var stove = host.Client.WorldImpl.AddBlock(new BlockStove { Code = new AssetLocation("industrialstory:stove-north"), EntityClass = "Stove" });
            w.BlockAccessor.SetBlock(stove.BlockId, At);
            var be = (BlockEntityStove)w.BlockAccessor.GetBlockEntity(At);
            be.furnaceTemperature = 420;
            var body = new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 0 };

            Assert.True(stove.OnBlockInteractStart(w, host.Client.WorldImpl.Player, body));
            var dialog = host.Client.Gui.OpenedGuis.OfType<GuiDialogStove>().Single();
            Assert.Equal(420, dialog.Attributes.GetFloat("furnaceTemperature"), 1);
            Assert.True(stove.OnBlockInteractStart(w, host.Client.WorldImpl.Player, body));
            Assert.False(dialog.IsOpened());
        }

        [Fact]
        public void StoveStationWithAPotOpensItsPotDialogAndAnotherStationReplacesIt()
        {
            using var host = Start();
            host.Join("P033");
            var w = host.Client.World;
            var pot = host.Client.WorldImpl.AddBlock(new BlockCookingContainer { Code = new AssetLocation("game:claypot-blue") });
            var stove = host.Client.WorldImpl.AddBlock(new BlockStove { Code = new AssetLocation("industrialstory:stove-north"), EntityClass = "Stove" });
            w.BlockAccessor.SetBlock(stove.BlockId, At);
            var be = (BlockEntityStove)w.BlockAccessor.GetBlockEntity(At);
            be.inventory.InputSlot(0).Itemstack = new ItemStack(pot);
            be.inventory.InputSlot(1).Itemstack = new ItemStack(pot);

            Assert.True(stove.OnBlockInteractStart(w, host.Client.WorldImpl.Player, new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 1 }));
            var first = host.Client.Gui.OpenedGuis.OfType<GuiDialogStovePot>().Single();
            Assert.True(stove.OnBlockInteractStart(w, host.Client.WorldImpl.Player, new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 2 }));
            var second = host.Client.Gui.OpenedGuis.OfType<GuiDialogStovePot>().Single();
            Assert.NotSame(first, second);
            Assert.False(first.IsOpened());
        }

        [Fact]
        public void ReactionVesselAndReceivingFlaskOpenTheirDialogsOnTheClient()
        {
            using var host = Start(AddApparatusContent);
            host.Join("P033");
            var w = host.Client.World;
            var vessel = host.Client.WorldImpl.AddBlock(new ApparatusReactionVessel { Code = new AssetLocation("industrialstory:reactionvessel-north"), EntityClass = "ApparatusReactionVesselEntity" });
            vessel.VariantStrict["facing"] = "north";
            var flask = host.Client.WorldImpl.AddBlock(new ApparatusReceivingFlask { Code = new AssetLocation("industrialstory:receivingflask"), EntityClass = "ApparatusReceivingFlaskEntity" });
            w.BlockAccessor.SetBlock(vessel.BlockId, At);
            w.BlockAccessor.SetBlock(flask.BlockId, At.NorthCopy());
            var player = host.Client.WorldImpl.Player;

            Assert.True(vessel.OnBlockInteractStart(w, player, new BlockSelection { Position = At.Copy() }));
            Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogReactionVessel>());
            Assert.True(flask.OnBlockInteractStart(w, player, new BlockSelection { Position = At.NorthCopy() }));
            Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogReceivingFlask>());
            Assert.True(flask.OnBlockInteractStart(w, player, new BlockSelection { Position = At.NorthCopy() }));
            Assert.Empty(host.Client.Gui.OpenedGuis.OfType<GuiDialogReceivingFlask>());
        }

        [Fact]
        public void StoveInReactionModeOpensTheVesselDialogWithAnEmptyHand()
        {
            using var host = Start(AddApparatusContent);
            var w = host.Server.World;
            var sand = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:sand-granite"), BlockMaterial = EnumBlockMaterial.Sand });
            var pan = Add(host, new ItemHeatingPan { Code = new AssetLocation("industrialstory:heatingpan") });
            var vessel = host.Server.WorldImpl.AddBlock(new ApparatusReactionVessel { Code = new AssetLocation("industrialstory:reactionvessel-north") });
            var stove = host.Server.WorldImpl.AddBlock(new BlockStove { Code = new AssetLocation("industrialstory:stove-north"), EntityClass = "Stove" });
            w.BlockAccessor.SetBlock(stove.BlockId, At);
            var be = (BlockEntityStove)w.BlockAccessor.GetBlockEntity(At);
            var player = host.Join("P033");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            var cooktop = new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 1 };
            foreach (var held in new ItemStack[] { new ItemStack(pan), new ItemStack(sand), new ItemStack(vessel) })
            {
                hand.Itemstack = held;
                be.OnPlayerRightClick(player, cooktop);
            }
            Assert.True(be.HasVessel);

            var cw = host.Client.World;
            host.Client.WorldImpl.AddBlock(new ApparatusReactionVessel { Code = new AssetLocation("industrialstory:reactionvessel-north") });
            var cstove = host.Client.WorldImpl.AddBlock(new BlockStove { Code = new AssetLocation("industrialstory:stove-north"), EntityClass = "Stove" });
            cw.BlockAccessor.SetBlock(cstove.BlockId, At);
            var cbe = (BlockEntityStove)cw.BlockAccessor.GetBlockEntity(At);
            var tree = new TreeAttribute();
            be.ToTreeAttributes(tree);
            cbe.FromTreeAttributes(tree, cw);

            Assert.True(cstove.OnBlockInteractStart(cw, host.Client.WorldImpl.Player, cooktop));
            Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogReactionVessel>());
        }

        [Fact]
        public void MultiblockCoreHighlightsItsMissingPartsOnTheClientUntilItIsComplete()
        {
            using var host = Start();
            host.Join("P033");
            var w = host.Client.World;
            var bricks = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:claybricks-fire") });
            host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:charcoal") });
            host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("industrialstory:refractorydaub") });
            var kilnBlock = new BlockStackKiln { Code = new AssetLocation("industrialstory:stackkiln-north"), EntityClass = "StackKiln" };
            var behavior = new MultiblockBehavior(kilnBlock);
            behavior.Initialize(Json(@"{ ""multiblockStructure"": { ""blockNumbers"": { ""game:claybricks-*"": 1 },
                ""offsets"": [ { ""x"": 1, ""y"": 0, ""z"": 0, ""w"": 1 }, { ""x"": -1, ""y"": 0, ""z"": 0, ""w"": 1 } ] } }"));
            kilnBlock.BlockBehaviors = new BlockBehavior[] { behavior };
            var kiln = host.Client.WorldImpl.AddBlock(kilnBlock);
            w.BlockAccessor.SetBlock(kiln.BlockId, At);
            w.BlockAccessor.SetBlock(bricks.BlockId, At.EastCopy());
            var sel = new BlockSelection { Position = At.Copy(), Face = BlockFacing.NORTH };

            Assert.False(kiln.OnBlockInteractStart(w, host.Client.WorldImpl.Player, sel));
            Assert.Equal(new[] { At.WestCopy() }, host.Client.WorldImpl.Highlights[23].Blocks);
            w.BlockAccessor.SetBlock(bricks.BlockId, At.WestCopy());
            Assert.True(kiln.OnBlockInteractStart(w, host.Client.WorldImpl.Player, sel));
            Assert.False(host.Client.WorldImpl.Highlights.ContainsKey(23));
        }
    }
}
