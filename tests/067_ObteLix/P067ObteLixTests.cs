/*
 * Tests the stove mod's heat chain: a fuel chamber lit with firewood, a heat distributor beside
 * it, and stovetop and baking top blocks that take heat and cook. AddContent builds every block
 * and item in code, including baking and smelting properties, and Start runs it on the server
 * before startup. Place sets a block and returns its block entity, and LitChamber ignites a
 * chamber at a fixed position so the other blocks can be placed relative to it. Later tests load
 * stub XSkills mods and check the written config file.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using ObteLix;
using ObteLix.Compat;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.GameContent;
using XLib.XLeveling;
using Xunit;

namespace Tests.P067
{
    public class P067ObteLixTests
    {
        /// <summary>
        /// The other blocks are placed relative to this position: the distributor one block east
        /// and the baking top two blocks east.
        /// </summary>
        static readonly BlockPos Chamber = new BlockPos(512000, 110, 512000);

        static void AddContent(WorldImpl world)
        {
            world.AddItem(new Item { Code = new AssetLocation("game:firewood"), CombustibleProps = new CombustibleProperties { BurnTemperature = 700, BurnDuration = 40 } });
            // The side variant is filled in by hand because the block is built in code rather than
            // loaded from assets.
            var chamber = new BlockObteLixFuelChamber { Code = new AssetLocation("obtelix:fuelchamber-north"), EntityClass = "ObteLixHeatsource" };
            chamber.VariantStrict["side"] = "north";
            world.AddBlock(chamber);
            foreach (var t in new[] { "cold", "hot" })
            {
                var d = new Block { Code = new AssetLocation("obtelix:heatdistributor-" + t), EntityClass = "ObteLixHeatdistrub" };
                d.VariantStrict["temperature"] = t;
                world.AddBlock(d);
            }
            world.AddBlock(new BlockHeatedCookingSurface { Code = new AssetLocation("obtelix:stovetop-iron"), EntityClass = "ObteLixStovetop" });
            var top = new BlockObteLixBakingSurface { Code = new AssetLocation("obtelix:bakingtop-north"), EntityClass = "ObteLixBakingtop" };
            top.VariantStrict["side"] = "north";
            world.AddBlock(top);
            world.AddItem(new Item { Code = new AssetLocation("game:bread-spelt") });
            world.AddItem(new Item
            {
                Code = new AssetLocation("game:dough-spelt"),
                Attributes = new JsonObject(JObject.Parse("{bakingProperties:{temp:160, levelFrom:0, levelTo:1, startScaleY:0.9, endScaleY:1, resultCode:'game:bread-spelt'}}"))
            });
            world.AddItem(new Item { Code = new AssetLocation("game:redmeat-cooked") });
            world.AddItem(new Item
            {
                Code = new AssetLocation("game:redmeat-raw"),
                CombustibleProps = new CombustibleProperties { SmeltingType = EnumSmeltType.Bake, MeltingPoint = 150, MeltingDuration = 10, SmeltedStack = new JsonItemStack { Type = EnumItemClass.Item, Code = new AssetLocation("game:redmeat-cooked") } }
            });
            world.AddBlock(new BlockCookedContainer { Code = new AssetLocation("game:claypot-cooked") });
            world.AddBlock(new BlockCookingContainer
            {
                Code = new AssetLocation("game:claypot-raw"),
                CombustibleProps = new CombustibleProperties { MeltingPoint = 100, MeltingDuration = 20, SmeltedStack = new JsonItemStack { Type = EnumItemClass.Block, Code = new AssetLocation("game:claypot-cooked") } }
            });
        }

        static GameHost Start() => TestHost.Start(typeof(ObteLixSystem), "067_ObteLix", h => AddContent(h.Server.WorldImpl));

        /// <summary>
        /// Looks a collectible up by its full code string; First throws if that content was not
        /// added to the world in use.
        /// </summary>
        static T Get<T>(GameHost host, string code) where T : CollectibleObject
            => (T)host.Server.World.Collectibles.First(c => c.Code.ToString() == code);

        static T Place<T>(GameHost host, string code, BlockPos pos) where T : BlockEntity
        {
            // The block entity is read back from the accessor, so the cast fails if the block's
            // EntityClass did not create the expected type.
            host.Server.World.BlockAccessor.SetBlock(Get<Block>(host, code).BlockId, pos);
            return (T)host.Server.World.BlockAccessor.GetBlockEntity(pos);
        }

        /// <summary>A lit fuel chamber with that many pieces of firewood.</summary>
        static BlockEntityObteLixHeatsource LitChamber(GameHost host, IServerPlayer player, int firewood)
        {
            var be = Place<BlockEntityObteLixHeatsource>(host, "obtelix:fuelchamber-north", Chamber);
            be.fuelSlot.Itemstack = new ItemStack(Get<Item>(host, "game:firewood"), firewood);
            IIgnitable block = Get<BlockObteLixFuelChamber>(host, "obtelix:fuelchamber-north");
            // Ignition takes two calls in order. OnTryIgniteBlock must answer IgniteNow, and
            // OnTryIgniteBlockOver must then claim the event with PreventDefault.
            Assert.Equal(EnumIgniteState.IgniteNow, block.OnTryIgniteBlock(player.Entity, Chamber, 4));
            var handling = EnumHandling.PassThrough;
            block.OnTryIgniteBlockOver(player.Entity, Chamber, 4, ref handling);
            Assert.Equal(EnumHandling.PreventDefault, handling);
            return be;
        }

        [Fact]
        public void LitFuelChamberBurnsItsFuelAndEmitsTheFireTemperature()
        {
            using var host = Start();
            var player = host.Join("P067");
            var be = LitChamber(host, player, 2);

            // After 20 s, one of the two firewood pieces has been used up, and the chamber gives
            // out the firewood's BurnTemperature of 700. The block info line reports the one piece
            // that remains.
            host.Tick(20_000);
            Assert.True(be.IsBurning);
            Assert.Equal(700, be.GetThermalOutput());
            Assert.Equal(1, be.fuelSlot.StackSize);
            var info = new StringBuilder();
            be.GetBlockInfo(player, info);
            Assert.Contains("Fuel: 1x", info.ToString());
            // A burning chamber cannot be lit again.
            Assert.Equal(EnumIgniteState.NotIgnitablePreventDefault, ((IIgnitable)be.Block).OnTryIgniteBlock(player.Entity, Chamber, 4));
        }

        [Fact]
        public void HeatDistributorTakesHeatFromTheChamberAndTurnsHot()
        {
            using var host = Start();
            LitChamber(host, host.Join("P067"), 2);
            var at = Chamber.EastCopy();
            Place<BlockEntityObteLixHeatdistrub>(host, "obtelix:heatdistributor-cold", at);

            host.Tick(30_000);
            Assert.Equal("heatdistributor-hot", host.Server.World.BlockAccessor.GetBlock(at).Code.Path);
            var distributor = (BlockEntityObteLixHeatdistrub)host.Server.World.BlockAccessor.GetBlockEntity(at);
            // The output must lie between 95 and 95 % of the chamber's 700, which is 665. The
            // block must also have switched to its hot variant.
            Assert.InRange(distributor.GetThermalOutput(), 95, (int)(700 * 0.95f));
        }

        [Fact]
        public void StovetopHeatedFromBelowCooksThePotAndKeepsItInTheVesselSlot()
        {
            using var host = Start();
            LitChamber(host, host.Join("P067"), 3);
            var stove = Place<BlockEntityObteLixStovetop>(host, "obtelix:stovetop-iron", Chamber.UpCopy());
            Assert.IsType<ItemSlotBlocked>(stove.Inventory[0]);
            Assert.IsType<ItemSlotCookingVessel>(stove.Inventory[1]);
            stove.Inventory[1].Itemstack = new ItemStack(Get<Block>(host, "game:claypot-raw"));
            // SmeltedStack is resolved by hand so the cooked pot can be created when cooking
            // finishes.
            Get<Block>(host, "game:claypot-raw").CombustibleProps.SmeltedStack.Resolve(host.Server.World, "test");

            host.Tick(60_000);
            // 95 % of the chamber's 700° is capped at the stovetop's 300°.
            Assert.Equal(300, stove.CurrentTemperature);
            Assert.Equal("claypot-cooked", stove.Inventory[1].Itemstack?.Collectible.Code.Path);
            // Slot 2 stays empty, so the cooked pot has replaced the raw one in the vessel slot
            // rather than moving elsewhere.
            Assert.True(stove.Inventory[2].Empty);
        }

        [Fact]
        public void StovetopReadsOnlyTheEmitterBelowIt()
        {
            using var host = Start();
            LitChamber(host, host.Join("P067"), 2);
            // Placed west of the chamber instead of on top of it, the stovetop must stay at 15 and
            // not burn.
            var stove = Place<BlockEntityObteLixStovetop>(host, "obtelix:stovetop-iron", Chamber.WestCopy());

            host.Tick(20_000);
            Assert.Equal(15, stove.CurrentTemperature);
            Assert.False(stove.IsBurning);
        }

        [Fact]
        public void RightClickOnTheStovetopOpensItsDialogOnTheClient()
        {
            using var host = Start();
            host.Join("P067");
            // The content is added to the client world as well, because this interaction runs on
            // the client.
            AddContent(host.Client.WorldImpl);
            var world = host.Client.WorldImpl;
            var block = (Block)world.Collectibles.First(c => c.Code.ToString() == "obtelix:stovetop-iron");
            world.BlockAccessor.SetBlock(block.BlockId, Chamber);

            Assert.True(block.OnBlockInteractStart(world, world.Player, new BlockSelection { Position = Chamber }));
            Assert.Contains(host.Client.Gui.OpenedGuis, g => g is GuiDialogBlockEntityStovetop);
        }

        [Fact]
        public void BakingTopBakesDoughIntoBreadAndHandsItBack()
        {
            using var host = Start();
            var player = host.Join("P067");
            LitChamber(host, player, 10);
            Place<BlockEntityObteLixHeatdistrub>(host, "obtelix:heatdistributor-cold", Chamber.EastCopy());
            var at = Chamber.EastCopy().EastCopy();
            var top = Place<BlockEntityObteLixBakingtop>(host, "obtelix:bakingtop-north", at);
            var block = Get<Block>(host, "obtelix:bakingtop-north");
            var sel = new BlockSelection { Position = at };
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:dough-spelt"), 2);

            // One right click places one dough from the stack of two, leaving 1 in the hand.
            Assert.True(block.OnBlockInteractStart(host.Server.World, player, sel));
            Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);
            // Without the stub mods the bridge reports XSkills as unavailable, so this bake runs
            // without skill effects.
            Assert.False(XSkillsBridge.IsAvailable);

            host.Tick(300_000);
            // After 300 s of ticks the sheet must read 300, and the dough in slot 0 must have
            // become bread.
            Assert.Equal(300, top.SheetTemperature);
            Assert.Equal("bread-spelt", top.Inventory[0].Itemstack?.Collectible.Code.Path);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            // Clicking with an empty hand must hand the bread back and leave the top's inventory
            // empty.
            Assert.True(block.OnBlockInteractStart(host.Server.World, player, sel));
            Assert.True(top.Inventory.Empty);
            Assert.Equal("bread-spelt", player.InventoryManager.ActiveHotbarSlot.Itemstack?.Collectible.Code.Path);
        }

        /// <summary>A baking top heated through a distributor from a chamber with that much firewood.</summary>
        static (BlockEntityObteLixBakingtop, Block, BlockSelection) HeatedTop(GameHost host, IServerPlayer player, int firewood)
        {
            LitChamber(host, player, firewood);
            Place<BlockEntityObteLixHeatdistrub>(host, "obtelix:heatdistributor-cold", Chamber.EastCopy());
            var at = Chamber.EastCopy().EastCopy();
            return (Place<BlockEntityObteLixBakingtop>(host, "obtelix:bakingtop-north", at), Get<Block>(host, "obtelix:bakingtop-north"), new BlockSelection { Position = at });
        }

        /// <summary>The bridge keeps what it found in statics for the whole process: each start probes afresh.</summary>
        static void ResetBridge()
        {
            // Resets every private static of the bridge: value-type fields to a fresh default
            // instance and reference fields to null.
            foreach (var f in typeof(XSkillsBridge).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                f.SetValue(null, f.FieldType.IsValueType ? System.Activator.CreateInstance(f.FieldType) : null);
        }

        [Fact]
        public void BakeTypeItemWithoutBakingPropertiesIsPlacedAndSmeltedOnTheTop()
        {
            using var host = Start();
            var player = host.Join("P067");
            var (top, block, sel) = HeatedTop(host, player, 10);
            Get<Item>(host, "game:redmeat-raw").CombustibleProps.SmeltedStack.Resolve(host.Server.World, "test");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:redmeat-raw"), 3);
            // CtrlKey is held while interacting, and all three raw meat pieces must go onto the
            // top at once, leaving the hand empty.
            player.Entity.Controls.CtrlKey = true;

            Assert.True(block.OnBlockInteractStart(host.Server.World, player, sel));
            Assert.True(player.InventoryManager.ActiveHotbarSlot.Empty);

            host.Tick(300_000);
            // Raw meat has no baking properties, so its Bake-type smelting result is what each of
            // the three top slots must hold.
            Assert.All(Enumerable.Range(0, 3), i => Assert.Equal("redmeat-cooked", top.Inventory[i].Itemstack?.Collectible.Code.Path));
        }

        [Fact]
        public void HotTopBurnsAnEntityStandingOnItAndAColdOneDoesNot()
        {
            using var host = Start();
            var player = host.Join("P067");
            var (top, block, sel) = HeatedTop(host, player, 10);
            // This first collision happens before any ticks, while the top is still cold, and must
            // not hurt the player.
            block.OnEntityCollide(host.Server.World, player.Entity, sel.Position, BlockFacing.DOWN, new Vec3d(), false);
            Assert.Equal(0, player.Entity.WatchedAttributes.GetFloat("onHurt"));

            host.Tick(60_000);
            Assert.True(top.SheetTemperature > 55);
            // Once the sheet is above 55, a collision with facing NORTH must still do no harm,
            // while one with facing DOWN must record 0.45 in onHurt.
            block.OnEntityCollide(host.Server.World, player.Entity, sel.Position, BlockFacing.NORTH, new Vec3d(), false);
            Assert.Equal(0, player.Entity.WatchedAttributes.GetFloat("onHurt"));
            block.OnEntityCollide(host.Server.World, player.Entity, sel.Position, BlockFacing.DOWN, new Vec3d(), false);
            Assert.Equal(0.45f, player.Entity.WatchedAttributes.GetFloat("onHurt"));
        }

        [Fact]
        public void WithXSkillsTheCookingAbilitiesSetTheSpeedAndTheBakedBreadGivesQualityAndExperience()
        {
            // The bridge is reset before the test and again in the finally block, so neither
            // earlier nor later tests see its probe result.
            ResetBridge();
            try
            {
                // A world without XSkills loaded earlier in the process does not keep the bridge off.
                using (Start()) Assert.False(XSkillsBridge.IsAvailable);
                // The stub XLib and XSkills mods are added before start so the bridge finds them
                // when it probes. AddContent still runs in the same callback.
                using var host = TestHost.Start(typeof(ObteLixSystem), "067_ObteLix", h =>
                {
                    h.AddMod(typeof(XLeveling).Assembly, Path.Combine(TestHost.RepoRoot, "stubs", "XLib"));
                    h.AddMod(typeof(XSkills.XSkillsSystem).Assembly, Path.Combine(TestHost.RepoRoot, "stubs", "XSkills"));
                    AddContent(h.Server.WorldImpl);
                });
                Assert.True(XSkillsBridge.IsAvailable);
                var player = host.Join("P067");
                var cooking = XLeveling.Instance(host.Server).GetPlayerSkillSet(player).FindSkill("cooking");
                cooking.FindAbility("fastfood").Tier = 2;
                cooking.FindAbility("welldone").Tier = 1;
                // The fastfood tier is 2 and the welldone and gourmet tiers are 1. The expected
                // multiplier in the following assertion is 0.89 * 1.1 = 0.979.
                cooking.FindAbility("gourmet").Tier = 1;
                // Fast food 10 % + 1 % per level at level 1, well done 10 % slower.
                Assert.Equal(0.89f * 1.1f, XSkillsBridge.GetCookingSpeedMultiplier(player.PlayerUID), 3);

                var (top, block, sel) = HeatedTop(host, player, 10);
                player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:dough-spelt"));
                Assert.True(block.OnBlockInteractStart(host.Server.World, player, sel));
                host.Tick(300_000);
                var bread = top.Inventory[0].Itemstack;
                Assert.Equal("bread-spelt", bread?.Collectible.Code.Path);
                // The bread baked with gourmet must carry a quality of 1.06, and the bake must add
                // 1 experience to the cooking skill.
                Assert.Equal(1.06f, bread.Attributes.GetFloat("quality"), 3);
                Assert.Equal(1f, cooking.Experience);
            }
            finally { ResetBridge(); }
        }

        [Fact]
        public void ConfigIsWrittenAndPicksTheCookSpeedByBlockCodeSuffix()
        {
            using var host = Start();
            // Starting the host must write obtelix.json into the ModConfig folder under the host's
            // data path.
            Assert.True(File.Exists(Path.Combine(host.DataPath, "ModConfig", "obtelix.json")));
            var config = ObteLixSystem.Config;
            // The steel, meteoriciron and copper suffixes map to 1.3, 1.2 and 1.0. An unlisted
            // suffix such as gold, or a null code, falls back to the default of 2 that is passed
            // in.
            Assert.Equal(1.3f, config.GetCookSpeed("stovetop-steel", 2f));
            Assert.Equal(1.2f, config.GetCookSpeed("stovetop-meteoriciron", 2f));
            Assert.Equal(1.0f, config.GetCookSpeed("stovetop-copper", 2f));
            Assert.Equal(2f, config.GetCookSpeed("stovetop-gold", 2f));
            Assert.Equal(2f, config.GetCookSpeed(null, 2f));
        }
    }
}
