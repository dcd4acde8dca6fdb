/*
 * Tests the tailoring part on a fresh GameHost started through TestHost.Start, optionally
 * alongside the spinning wheel and knitting stubs, with the server's random source replaced so
 * chance rolls always succeed. Each test joins a player, attaches a PlayerSkillSet, sets ability
 * tiers directly and builds items and grid recipes with the small helpers. It then drives
 * crafting, tool wear, barrels, spinning, weaving or knitting and checks experience, refunds and
 * durability. Ability ids read through T come from a static that each Start refreshes, so they are
 * valid only after Start; tests run one at a time because TestHost disables parallelization.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Knitting.Items;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using SpinningWheel.BlockEntities;
using SpinningWheel.Items;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using XLib.XLeveling;
using XSkillsTailoring;
using Xunit;

namespace Tests.P100
{
    /// <summary>A random source whose every roll is 0, so each chance above 0 hits.</summary>
    class P100ZeroRandom : Random
    {
        public override double NextDouble() => 0;
        /// <summary>
        /// Returning 0 for Next(maxValue) means any random pick among several candidates lands on
        /// the first one.
        /// </summary>
        public override int Next(int maxValue) => 0;
    }

    public class P100XSkillsTailoringTests
    {
        /// <summary>The part on its own, or with the spinning wheel and knitting plug-ins loaded; rolls always hit.</summary>
        static GameHost Start(bool withOptionalMods = false) => TestHost.Start(typeof(XSkillsTailoringModSystem), "100_XSkillsTailoring", h =>
        {
            // The stubs are added inside beforeStart, ahead of host.Start, so the part sees them
            // while registering; the optional-mods test observes this as 15 abilities instead of
            // 13.
            if (withOptionalMods)
            {
                h.AddMod(typeof(ItemDropSpindle).Assembly, Path.Combine(TestHost.RepoRoot, "stubs", "SpinningWheel"));
                h.AddMod(typeof(ItemKnittingNeedles).Assembly, Path.Combine(TestHost.RepoRoot, "stubs", "Knitting"));
            }
            // The random source is swapped before the server starts, so every roll made during
            // start and during the test returns 0.
            h.Server.WorldImpl.Rand = new P100ZeroRandom();
        });

        static Tailoring T => XSkillsTailoringModSystem.Tailoring;

        /// <summary>
        /// Joins a player named P100, attaches a new PlayerSkillSet as an entity behaviour and
        /// returns its tailoring entry, looked up by the id on the current Tailoring instance.
        /// </summary>
        static (ServerPlayer, PlayerSkill) Tailor(GameHost host)
        {
            var player = host.Join("P100");
            var set = new PlayerSkillSet(player.Entity);
            player.Entity.AddBehavior(set);
            return (player, set[T.Id]);
        }

        /// <summary>
        /// The code is set before AddItem so the item is registered under it; attributes stay unset
        /// when the JSON is null, and the caller gets back whatever AddItem returns.
        /// </summary>
        static T2 Add<T2>(GameHost host, T2 item, string code, string attributes = null) where T2 : Item
        {
            item.Code = new AssetLocation(code);
            if (attributes != null) item.Attributes = new JsonObject(JObject.Parse(attributes));
            return host.Server.WorldImpl.AddItem(item);
        }

        /// <summary>
        /// Sums stack sizes over every inventory the player owns, matching the exact Item instance
        /// and skipping empty slots, so a refund counts wherever it lands.
        /// </summary>
        static int Count(ServerPlayer player, Item item) => player.InventoryManager.Inventories.Values.SelectMany(i => i).Where(s => s.Itemstack?.Collectible == item).Sum(s => s.StackSize);

        /// <summary>
        /// IsTool marks the ingredient as a tool, which the crafting tests use to tell shears apart
        /// from consumed materials.
        /// </summary>
        static GridRecipeIngredient Ing(Item item, int qty, bool tool = false) => new GridRecipeIngredient { Type = EnumItemClass.Item, Code = item.Code, Quantity = qty, IsTool = tool };

        /// <summary>
        /// Ingredients and output are given already resolved, so the recipe needs no asset lookup
        /// before ConsumeInput or OnCreatedByCrafting uses it.
        /// </summary>
        static GridRecipe Recipe(Item output, params GridRecipeIngredient[] ings) => new GridRecipe
        {
            Name = new AssetLocation("p100:recipe"),
            ResolvedIngredients = ings,
            Output = new CraftingRecipeIngredient { Type = EnumItemClass.Item, Code = output.Code, ResolvedItemStack = new ItemStack(output) },
        };

        /// <summary>
        /// Fills the first stacks.Length slots of the crafting grid in order, with null clearing a
        /// slot, and leaves later slots as they were; all nine slots are returned so the craft
        /// always sees a full 3x3 grid.
        /// </summary>
        static ItemSlot[] Grid(ServerPlayer player, params ItemStack[] stacks)
        {
            var grid = player.InventoryManager.GetOwnInventory("craftinggrid");
            for (int i = 0; i < stacks.Length; i++) grid[i].Itemstack = stacks[i];
            return Enumerable.Range(0, 9).Select(i => grid[i]).ToArray();
        }

        [Fact]
        public void StartRegistersTheSkillWithItsAbilitiesAndCurve()
        {
            using var host = Start();
            var skill = XLeveling.Instance(host.Server).GetSkill("tailoring");
            Assert.NotNull(skill);
            Assert.Equal(13, skill.Abilities.Count);
            // Without the optional mods, -1 marks that Needlewise and Fibercraft Master were not
            // registered.
            Assert.Equal(-1, T.NeedlewiseId);
            Assert.Equal(-1, T.FibercraftMasterId);
            Assert.Equal(T.TailorId, skill.SpecialisationID);
            Assert.Equal("frogger", skill[T.FroggerId].Name);
            Assert.Equal(3, skill[T.FroggerId].Requirements.Count);
            // The curve is checked at one point only: level 1 needs 40 experience.
            Assert.Equal(40f, skill.RequiredExperience(1));
            Assert.True(Harmony.HasAnyPatches("xskillstailoring"));
        }

        [Fact]
        public void OptionalModsAddNeedlewiseAndFibercraftMaster()
        {
            using var host = Start(true);
            Assert.Equal(15, XLeveling.Instance(host.Server).GetSkill("tailoring").Abilities.Count);
            Assert.Equal(1, T.NeedlewiseId);
            // Fibercraft Master is registered after Scraps, so its id is larger.
            Assert.True(T.FibercraftMasterId > T.ScrapsId);
        }

        [Fact]
        public void ClassMultiplierScalesTheExperience()
        {
            using var host = Start();
            var (player, skill) = Tailor(host);
            // With the blacksmith class, 1 point of experience is expected to become 0.85.
            player.Entity.WatchedAttributes.SetString("characterClass", "blacksmith");
            skill.AddExperience(1f);
            Assert.Equal(0.85f, skill.Experience, 3);
        }

        [Fact]
        public void GridCraftingGivesXpPerIngredientAndRefundsOnceWithSwiftFingers()
        {
            using var host = Start();
            var (player, skill) = Tailor(host);
            var twine = Add(host, new Item(), "game:flaxtwine");
            var linen = Add(host, new Item(), "game:linen-normal-down");
            skill[T.SwiftFingersId].Tier = 1;
            // Eight twine across two slots feed a recipe that asks for two per craft.
            var slots = Grid(player, new ItemStack(twine, 4), new ItemStack(twine, 4));
            Assert.True(Recipe(linen, Ing(twine, 2)).ConsumeInput(player, slots, 3));
            // A single craft is expected to give 0.4 experience.
            Assert.Equal(0.4f, skill.Experience, 3);
            // The expected count is exactly one above four, so Swift Fingers hands back a single
            // twine for the craft rather than one per slot.
            Assert.Equal(1, Count(player, twine) - 4);
        }

        [Fact]
        public void ClothingCraftRefundsClothAndPatternClothGivesABonusCopy()
        {
            using var host = Start();
            var (player, skill) = Tailor(host);
            var cloth = Add(host, new Item(), "game:cloth-plain");
            var shirt = Add(host, new ItemWearable(), "game:clothes-shirt");
            var shears = Add(host, new Item { Tool = EnumTool.Shears }, "game:shears-iron");
            var panel = Add(host, new Item(), "tailorsdelight:panel-cloth-red");
            skill[T.ThreadkeeperId].Tier = 1;
            skill[T.PatternCutterId].Tier = 1;
            skill[T.ScrapsId].Tier = 1;
            var slots = Grid(player, new ItemStack(shears), new ItemStack(cloth, 3));
            Recipe(shirt, Ing(shears, 1, true), Ing(cloth, 2)).ConsumeInput(player, slots, 3);
            // The shears are a tool ingredient, so one pair must still be in the inventory after
            // the craft.
            Assert.Equal(1, Count(player, shears));
            // Three cloth go in and the expected count is three again, so Threadkeeper is expected
            // to return the two cloth the shirt used.
            Assert.Equal(2, Count(player, cloth) - 1);
            // Passing null clears slot 1, which still holds the shears from the shirt craft.
            slots = Grid(player, new ItemStack(cloth, 3), null);
            Recipe(panel, Ing(cloth, 1)).ConsumeInput(player, slots, 3);
            // ConsumeInput does not place the recipe output, so the one panel counted is the bonus
            // copy from Pattern Cutter.
            Assert.Equal(1, Count(player, panel));
        }

        [Fact]
        public void DarnItRepairsTheCraftedGarmentOnTheNextTick()
        {
            using var host = Start();
            var (player, skill) = Tailor(host);
            var cloth = Add(host, new Item(), "game:cloth-plain");
            var shirt = Add(host, new ItemWearable { Durability = 100 }, "game:clothes-shirt");
            skill[T.DarnItId].Tier = 1;
            var damaged = new ItemStack(shirt);
            damaged.Attributes.SetInt("durability", 50);
            var slots = Grid(player, new ItemStack(cloth, 2), damaged);
            var crafted = new ItemStack(shirt);
            crafted.Attributes.SetInt("durability", 50);
            // The crafted shirt is placed in hotbar slot 0 so it is in the player's inventory when
            // the repair runs.
            player.InventoryManager.GetHotbarInventory()[0].Itemstack = crafted;
            Recipe(shirt, Ing(cloth, 1), Ing(shirt, 1)).ConsumeInput(player, slots, 3);
            // Durability is still 50 right after the craft; the repair waits for a tick.
            Assert.Equal(50, crafted.Attributes.GetInt("durability"));
            host.Tick(50);
            // After a 50 ms tick the shirt goes from 50 to 65 out of a maximum of 100.
            Assert.Equal(65, crafted.Attributes.GetInt("durability"));
        }

        [Fact]
        public void ExactInputsStillTriggerTheAbilities()
        {
            using var host = Start();
            var (player, skill) = Tailor(host);
            var twine = Add(host, new Item(), "game:flaxtwine");
            var linen = Add(host, new Item(), "game:linen-normal-down");
            var cloth = Add(host, new Item(), "game:cloth-plain");
            var shirt = Add(host, new ItemWearable { Durability = 100 }, "game:clothes-shirt");
            skill[T.SwiftFingersId].Tier = 1;
            skill[T.DarnItId].Tier = 1;
            // The grid holds exactly the two twine the recipe needs, so no input is left over.
            Recipe(linen, Ing(twine, 2)).ConsumeInput(player, Grid(player, new ItemStack(twine, 2), null), 3);
            // The one twine left is the Swift Fingers refund, given even though the grid held
            // nothing extra.
            Assert.Equal(1, Count(player, twine));
            var damaged = new ItemStack(shirt);
            damaged.Attributes.SetInt("durability", 50);
            var crafted = new ItemStack(shirt);
            crafted.Attributes.SetInt("durability", 50);
            player.InventoryManager.GetHotbarInventory()[0].Itemstack = crafted;
            // Only one cloth and the damaged shirt are supplied, exactly what the recipe asks for.
            Recipe(shirt, Ing(cloth, 1), Ing(shirt, 1)).ConsumeInput(player, Grid(player, new ItemStack(cloth, 1), damaged), 3);
            host.Tick(50);
            Assert.Equal(65, crafted.Attributes.GetInt("durability"));
        }

        [Fact]
        public void FroggerRefundsTheGarmentsRecipeWithoutTools()
        {
            using var host = Start();
            var (player, skill) = Tailor(host);
            var cloth = Add(host, new Item(), "game:cloth-plain");
            var shears = Add(host, new Item { Tool = EnumTool.Shears }, "game:shears-iron");
            var shirt = Add(host, new ItemWearable(), "game:clothes-shirt");
            var rag = Add(host, new Item(), "game:rag");
            // The shirt's own recipe is added to the world's grid recipes, where Frogger can look
            // up what to return.
            host.Server.WorldImpl.GridRecipes.Add(Recipe(shirt, Ing(cloth, 4), Ing(shears, 1, true)));
            var slots = Grid(player, new ItemStack(shirt));
            var output = new DummySlot(new ItemStack(rag));
            rag.OnCreatedByCrafting(slots, output, Recipe(rag, Ing(shirt, 1)));
            // With Frogger at tier 0, cutting up the shirt returns nothing.
            Assert.Equal(0, Count(player, cloth));
            skill[T.FroggerId].Tier = 1;
            rag.OnCreatedByCrafting(slots, output, Recipe(rag, Ing(shirt, 1)));
            // At tier 1 the same call returns the recipe's four cloth; the shears, a tool
            // ingredient, are expected to stay at zero.
            Assert.Equal(4, Count(player, cloth));
            Assert.Equal(0, Count(player, shears));
        }

        [Fact]
        public void FroggerTakesTheGarmentsOwnRecipeOverAShorterPrefix()
        {
            using var host = Start();
            var (player, skill) = Tailor(host);
            var cloth = Add(host, new Item(), "game:cloth-plain");
            var rag = Add(host, new Item(), "game:rag");
            var shirt = Add(host, new ItemWearable(), "game:clothes-shirt");
            // A recipe for game:clothes that takes rags is added first; its code is a prefix of
            // the shirt's code.
            host.Server.WorldImpl.GridRecipes.Add(Recipe(Add(host, new Item(), "game:clothes"), Ing(rag, 2)));
            host.Server.WorldImpl.GridRecipes.Add(Recipe(shirt, Ing(cloth, 4)));
            skill[T.FroggerId].Tier = 1;
            rag.OnCreatedByCrafting(Grid(player, new ItemStack(shirt)), new DummySlot(new ItemStack(rag)), Recipe(rag, Ing(shirt, 1)));
            // Four cloth and no rags show that the shirt's exact recipe was chosen over the prefix
            // match.
            Assert.Equal(4, Count(player, cloth));
            Assert.Equal(0, Count(player, rag));
        }

        [Fact]
        public void AwlAwareReducesWearButNeverBelowOne()
        {
            using var host = Start();
            var (player, skill) = Tailor(host);
            var awl = Add(host, new Item { Durability = 100 }, "tailorsdelight:awl-bone");
            var slot = new DummySlot(new ItemStack(awl));
            // Awl Aware at tier 2 is applied to an item whose code marks it as an awl.
            skill[T.AwlAwareId].Tier = 2;
            awl.DamageItem(host.Server.World, player.Entity, slot, 10);
            // A hit of 10 costs only 7 durability, leaving 93 of 100.
            Assert.Equal(93, awl.GetRemainingDurability(slot.Itemstack));
            awl.DamageItem(host.Server.World, player.Entity, slot, 1);
            // A hit of 1 still costs 1, taking durability from 93 to 92, so wear is never reduced
            // to zero.
            Assert.Equal(92, awl.GetRemainingDurability(slot.Itemstack));
        }

        [Fact]
        public void SealedDyeBarrelGivesXpNoticeAndDyerUsage()
        {
            using var host = Start();
            var (player, skill) = Tailor(host);
            var red = Add(host, new Item(), "game:cloth-red");
            var plain = Add(host, new Item(), "game:cloth-plain");
            var dye = Add(host, new Item(), "game:dyeportion-red");
            skill[T.DyerId].Tier = 1;
            skill[T.SenseOfDyingId].Tier = 1;
            var barrel = new BlockEntityBarrel { Pos = new BlockPos(512000, 120, 512002) };
            barrel.Initialize(host.Server);
            barrel.Inventory[0].Itemstack = new ItemStack(plain);
            barrel.Inventory[1].Itemstack = new ItemStack(dye, 10);
            barrel.CurrentRecipe = new BarrelRecipe { Code = "dye-red", Output = new CraftingRecipeIngredient { Type = EnumItemClass.Item, Code = red.Code, ResolvedItemStack = new ItemStack(red) } };
            // After this client packet, Dyer is expected to have set the dye stack's usage
            // attribute to 0.9.
            barrel.OnReceivedClientPacket(player, 1337, null);
            Assert.Equal(0.9f, barrel.Inventory[1].Itemstack.Attributes.GetFloat("usage"), 3);
            // After 3000 ms of ticks the barrel is no longer sealed, the player has 0.2 experience
            // and has received the Sense of Dying notice.
            host.Tick(3000);
            Assert.False(barrel.Sealed);
            Assert.Equal(0.2f, skill.Experience, 3);
            Assert.Contains("xskillstailoring:senseofdying-notify", player.Messages);
        }

        [Fact]
        public void DropSpindleSpinGivesXpAndFibercraftBonus()
        {
            using var host = Start(true);
            var (player, skill) = Tailor(host);
            var twine = Add(host, new Item(), "game:flaxtwine");
            var fibers = Add(host, new Item(), "game:flaxfibers", "{spinningProps:{output:'game:flaxtwine',quantity:1}}");
            // One spin per completion, so each finished spin produces one twine from one fiber.
            var spindle = Add(host, new ItemDropSpindle(), "spinningwheel:dropspindle", "{spinsPerCompletion:1}");
            skill[T.FibercraftMasterId].Tier = 1;
            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(fibers, 2);
            var slot = new DummySlot(new ItemStack(spindle));
            // A hold of 1 second gives no experience; only the longer 2-second hold below counts.
            spindle.OnHeldInteractStop(1f, slot, player.Entity, null, null);
            Assert.Equal(0f, skill.Experience);
            spindle.OnHeldInteractStop(2f, slot, player.Entity, null, null);
            Assert.Equal(0.15f, skill.Experience, 3);
            // Two twine are expected after a single 2-second spin, which is where the Fibercraft
            // Master bonus shows up.
            Assert.Equal(2, Count(player, twine));
        }

        [Fact]
        public void SpinningWheelAndLoomGiveXpToTheMountedPlayer()
        {
            using var host = Start(true);
            var (player, skill) = Tailor(host);
            Add(host, new Item(), "game:flaxtwine");
            var fibers = Add(host, new Item(), "game:flaxfibers", "{spinningProps:{output:'game:flaxtwine',quantity:1}}");
            var wheel = new BlockEntitySpinningWheel { Pos = new BlockPos(512000, 120, 512004), MountedBy = player.Entity };
            wheel.Initialize(host.Server);
            wheel.InputSlot.Itemstack = new ItemStack(fibers, 2);
            // SpinInput is private, so reflection calls it directly on a wheel mounted by the
            // player; 0.1 experience is expected.
            typeof(BlockEntitySpinningWheel).GetMethod("SpinInput", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wheel, null);
            Assert.Equal(0.1f, skill.Experience, 3);
            var loom = new BlockEntityFlyShuttleLoom { Pos = new BlockPos(512000, 120, 512005), MountedBy = player.Entity };
            loom.Initialize(host.Server);
            // The loom is given no input here, and WeaveInput is still expected to add another
            // 0.1, for a total of 0.2.
            typeof(BlockEntityFlyShuttleLoom).GetMethod("WeaveInput", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(loom, null);
            Assert.Equal(0.2f, skill.Experience, 3);
        }

        [Fact]
        public void KnittingALoopGivesXpAndNeedlewiseSavesNeedleWear()
        {
            using var host = Start(true);
            var (player, skill) = Tailor(host);
            var twine = Add(host, new Item(), "game:flaxtwine");
            var needles = Add(host, new ItemKnittingNeedles { Durability = 100 }, "knitting:needles-bone");
            skill[T.NeedlewiseId].Tier = 3;
            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(twine, 3);
            var slot = new DummySlot(new ItemStack(needles));
            // A 4-second hold gives no experience; the 5-second hold below gives 0.4.
            needles.OnHeldInteractStop(4f, slot, player.Entity, null, null);
            Assert.Equal(0f, skill.Experience);
            needles.OnHeldInteractStop(5f, slot, player.Entity, null, null);
            Assert.Equal(0.4f, skill.Experience, 3);
            needles.DamageItem(host.Server.World, player.Entity, slot, 10);
            // Needlewise at tier 3 turns a hit of 10 into a loss of 6, leaving 94 of 100.
            Assert.Equal(94, needles.GetRemainingDurability(slot.Itemstack));
        }

        [Fact]
        public void SwiftFingersOnKnittingRefundsNoNonTwineOffHandItem()
        {
            using var host = Start(true);
            var (player, skill) = Tailor(host);
            var stick = Add(host, new Item(), "game:stick");
            var needles = Add(host, new ItemKnittingNeedles { Durability = 100 }, "knitting:needles-bone");
            skill[T.SwiftFingersId].Tier = 1;
            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(stick, 3);
            needles.OnHeldInteractStop(5f, new DummySlot(new ItemStack(needles)), player.Entity, null, null);
            // One stick knitted away from the off hand, none handed back.
            Assert.Equal(2, Count(player, stick));
            // No dropped item entity appears in the world either, so the stick was not dropped in
            // place of a refund.
            Assert.Empty(host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>());
        }

        [Fact]
        public void WoolKneedleWearIsReducedOnceItsPatchIsApplied()
        {
            using var host = Start(true);
            var (player, skill) = Tailor(host);
            var kneedle = Add(host, new Item { Durability = 100 }, "wool:kneedle-bone");
            skill[T.NeedlewiseId].Tier = 3;
            // A separate Harmony id means UnpatchAll in the finally block removes only this test's
            // patch and leaves the xskillstailoring patches in place.
            var harmony = new Harmony("p100-wool");
            try
            {
                WoolNeedleDurabilityPatch.Apply(harmony, host.Server);
                var slot = new DummySlot(new ItemStack(kneedle));
                kneedle.DamageItem(host.Server.World, player.Entity, slot, 10);
                // After the patch is applied, the kneedle at Needlewise tier 3 loses 5 from a hit
                // of 10, leaving 95 of 100.
                Assert.Equal(95, kneedle.GetRemainingDurability(slot.Itemstack));
            }
            finally { harmony.UnpatchAll("p100-wool"); }
        }
    }
}
