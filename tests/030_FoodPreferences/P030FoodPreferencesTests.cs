/*
 * Tests for the food preferences mod on a test host. P030World starts the mod with twelve foods
 * across four categories, joins one player whose saturation is zeroed, and removes the mod's
 * Harmony patches when disposed. Tests look up a food by tier through FoodOfTier, eat it with Eat,
 * which calls the item's held-use stop as the game does, and then check satiety, discovery,
 * cravings, rewards, tooltips, commands and the optional hydration integration through the service
 * and the synced watched attributes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using FoodPreferences;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P030
{
    /// <summary>The part started on the stand-in with twelve foods and a stone; unpatches the part's Harmony patches on dispose (the part keeps them for the session).</summary>
    sealed class P030World : IDisposable
    {
        /// <summary>
        /// Food i gets Categories[i % 4], so the twelve foods give three of each category.
        /// </summary>
        public static readonly EnumFoodCategory[] Categories = { EnumFoodCategory.Fruit, EnumFoodCategory.Vegetable, EnumFoodCategory.Grain, EnumFoodCategory.Protein };
        public readonly GameHost Host;
        public readonly IPlayer Player;
        public readonly EntityBehaviorHunger Hunger;

        public P030World(Action<GameHost> beforeStart = null)
        {
            // Entity ids repeat from host to host: forget the last host's eating, which the part keeps for 250 ms of wall-clock time to drop repeats.
            ((System.Collections.IDictionary)AccessTools.Field(AccessTools.TypeByName("FoodPreferences.harmony.FoodConsumptionInference"), "RecentConsumptions").GetValue(null)).Clear();
            Host = TestHost.Start(typeof(FoodPreferencesModSystem), "030_FoodPreferences", beforeStart);
            for (int i = 0; i < 12; i++)
            {
                foreach (var world in new[] { Host.Server.WorldImpl, Host.Client.WorldImpl })
                    world.AddItem(new Item { Code = new AssetLocation("game:food" + i), NutritionProps = new FoodNutritionProperties { Satiety = 100, FoodCategory = Categories[i % 4] } });
            }
            // The stone has no NutritionProps and exists only on the server. It is the non-food
            // that must stay out of the preferences.
            Host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stone") });
            Player = Host.Join("eater");
            Hunger = Player.Entity.GetBehavior<EntityBehaviorHunger>();
            // Saturation starts at zero, so one eaten food's full scaled satiety can be read back
            // from Saturation.
            Hunger.Saturation = 0;
        }

        public FoodPreferenceService Service => Host.Server.ModLoader.GetModSystem<FoodPreferencesModSystem>().Service;
        public Item Food(int i) => Host.Server.WorldImpl.GetItem(new AssetLocation("game:food" + i));

        /// <summary>The first food the player has in the tier.</summary>
        public int FoodOfTier(FoodPreferenceTier tier) => Enumerable.Range(0, 12).First(i => Service.GetTier(Player, "food" + i) == tier);

        /// <summary>Holds a stack of the food and finishes eating it, as the game's held-use does.</summary>
        public void Eat(int food, float seconds = 1f)
        {
            var slot = Player.InventoryManager.ActiveHotbarSlot;
            // A stack of five is held, so a finished meal leaves four.
            slot.Itemstack = new ItemStack(Food(food), 5);
            // With default seconds of 1 the use counts as finished, while the 0.5 that one test
            // passes is too short to discover the food.
            Food(food).OnHeldInteractStop(seconds, slot, Player.Entity, null, null);
        }

        /// <summary>One frame passes, in which the server's watched attributes reach the client player.</summary>
        public IPlayer SyncedClientPlayer()
        {
            Host.Tick(50);
            return Host.Client.WorldImpl.Player;
        }

        public void Dispose()
        {
            // The host is disposed before the patches are removed.
            Host.Dispose();
            new Harmony("com.bratenor.foodpreferences").UnpatchAll("com.bratenor.foodpreferences");
        }
    }

    public class P030FoodPreferencesTests
    {
        [Fact]
        public void JoiningGivesEachFoodAFixedTierAndSkipsNonFood()
        {
            string[] tiers;
            using (var w = new P030World())
            {
                var prefs = w.Service.GetPreferences(w.Player);
                // Twelve entries means every food got a tier and the stone did not.
                Assert.Equal(12, prefs.Count);
                Assert.DoesNotContain(prefs.Keys, k => k.Contains("stone"));
                Assert.Equal(5, prefs.Values.Count(t => t == FoodPreferenceTier.Favorite));
                // Five favorites and five hated foods leave two foods in other tiers.
                Assert.Equal(5, prefs.Values.Count(t => t == FoodPreferenceTier.Hated));
                Assert.NotNull(w.Player.Entity.WatchedAttributes.GetTreeAttribute("foodpreferences").GetTreeAttribute("preferences"));
                // The tiers are stored as strings so they can be compared after this world is
                // gone.
                tiers = Enumerable.Range(0, 12).Select(i => w.Service.GetTier(w.Player, "food" + i).ToString()).ToArray();
            }
            // Same player, same world seed: the same tiers.
            using (var w = new P030World())
                Assert.Equal(tiers, Enumerable.Range(0, 12).Select(i => w.Service.GetTier(w.Player, "food" + i).ToString()).ToArray());
        }

        [Theory]
        [InlineData(FoodPreferenceTier.Favorite, 115f)]
        [InlineData(FoodPreferenceTier.Hated, 87.5f)]
        public void EatingScalesSatietyByTheFoodsTier(FoodPreferenceTier tier, float expected)
        {
            using var w = new P030World();
            w.Eat(w.FoodOfTier(tier));
            // Each food has Satiety 100, so the expected 115 and 87.5 mean the favorite tier
            // scales satiety by 1.15 and the hated tier by 0.875, compared to three decimals.
            Assert.Equal(expected, w.Hunger.Saturation, 3);
            // One item of the held five was eaten.
            Assert.Equal(4, w.Player.InventoryManager.ActiveHotbarSlot.StackSize);
        }

        [Fact]
        public void FinishedEatingDiscoversTheFoodButATooShortUseDoesNot()
        {
            using var w = new P030World();
            int food = w.FoodOfTier(FoodPreferenceTier.Favorite);
            w.Eat(food, 0.5f);
            Assert.False(w.Service.IsDiscovered(w.Player, "food" + food));
            w.Eat(food);
            Assert.True(w.Service.IsDiscovered(w.Player, "food" + food));
            // Exactly one list entry exists, because only one food has been discovered.
            Assert.Single(w.Service.GetListEntries(w.Player, w.Host.Server.World));
        }

        [Fact]
        public void EnoughSaturationFromAHatedFoodMakesItDisliked()
        {
            using var w = new P030World();
            int food = w.FoodOfTier(FoodPreferenceTier.Hated);
            var stack = new ItemStack(w.Food(food));
            // Only 10 % of the threshold counts per 30-hour window.
            w.Service.RecordAcquiredTasteFromSaturation(w.Player, stack, w.Host.Server.World, 12780f);
            Assert.Equal(FoodPreferenceTier.Hated, w.Service.GetTier(w.Player, "food" + food));
            // The first call plus ten more, each one 30 calendar hours after the last, turn the
            // hated food into a disliked one.
            for (int i = 0; i < 10; i++)
            {
                w.Host.Server.WorldImpl.CalendarImpl.Add(30f);
                w.Service.RecordAcquiredTasteFromSaturation(w.Player, stack, w.Host.Server.World, 12780f);
            }
            Assert.Equal(FoodPreferenceTier.Disliked, w.Service.GetTier(w.Player, "food" + food));
        }

        [Fact]
        public void AWeeklyCravingSatisfiedByEatingGrantsAReward()
        {
            using var w = new P030World();
            // Eating all twelve foods discovers them, which gives a later craving foods to choose
            // from.
            for (int i = 0; i < 12; i++) w.Eat(i);
            w.Host.Tick(3100);
            // No craving exists within the first week.
            Assert.Empty(w.Service.GetActiveCravings(w.Player, w.Host.Server.World));
            // The calendar is moved on by seven days of 24 hours, and the next ticks produce
            // exactly one craving.
            w.Host.Server.WorldImpl.CalendarImpl.Add(7 * 24);
            w.Host.Tick(3100);
            var craving = Assert.Single(w.Service.GetActiveCravings(w.Player, w.Host.Server.World));
            Assert.Null(w.Service.GetActiveFoodCravingReward(w.Player));

            // Saturation is reset to zero as at the start before the craved food is eaten.
            w.Hunger.Saturation = 0;
            // Finds the index of the craved food from its code.
            w.Eat(Enumerable.Range(0, 12).First(i => craving.Code == "food" + i));
            Assert.Empty(w.Service.GetActiveCravings(w.Player, w.Host.Server.World));
            Assert.NotNull(w.Service.GetActiveFoodCravingReward(w.Player));
        }

        [Fact]
        public void TooltipShowsTheTierOnlyOnceTheFoodIsDiscovered()
        {
            using var w = new P030World();
            int food = w.FoodOfTier(FoodPreferenceTier.Favorite);
            var clientFood = w.Host.Client.WorldImpl.GetItem(new AssetLocation("game:food" + food));
            // Every call first syncs the watched attributes, so the tooltip reflects the state the
            // server has just changed.
            string Tooltip()
            {
                w.SyncedClientPlayer();
                var sb = new StringBuilder();
                clientFood.GetHeldItemInfo(new DummySlot(new ItemStack(clientFood)), sb, w.Host.Client.World, false);
                return sb.ToString();
            }
            // The stand-in has no translations, so the lines show their language keys.
            Assert.Contains("foodpreferences:undiscoveredhint", Tooltip());
            w.Eat(food);
            var tooltip = Tooltip();
            Assert.Contains("foodpreferences:tooltip.preferencewithmodifier", tooltip);
            Assert.DoesNotContain("foodpreferences:undiscoveredhint", tooltip);
        }

        [Fact]
        public void CharacterTraitsTextGetsTheActiveCravingRewardLine()
        {
            using var w = new P030World();
            // Grants the tool speed reward directly, without a craving.
            w.Service.ApplyFoodCravingReward((Vintagestory.API.Server.IServerPlayer)w.Player, FoodCravingRewardType.ToolSpeed);
            w.SyncedClientPlayer();
            var chars = new CharacterSystem();
            chars.StartClientSide(w.Host.Client);
            // The private trait-text method runs on the client CharacterSystem, which the mod is
            // expected to extend with the reward line.
            var text = (string)typeof(CharacterSystem).GetMethod("getClassTraitText", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(chars, null);
            Assert.Contains("foodpreferences:traits.cravingbonusline", text);
        }

        [Fact]
        public void HotkeyLTogglesThePreferencesDialog()
        {
            using var w = new P030World();
            w.Eat(0);
            w.SyncedClientPlayer();
            w.Host.Client.InputImpl.Press("foodpreferences.toggle");
            // Single fails unless exactly one open GUI has that type name.
            var dialog = w.Host.Client.GuiImpl.OpenedGuis.Single(g => g.GetType().Name == "FoodPreferencesDialog");
            Assert.True(dialog.IsOpened());
            w.Host.Client.InputImpl.Press("foodpreferences.toggle");
            Assert.False(dialog.IsOpened());
        }

        [Fact]
        public void ResetCommandRerollsTheCallersPreferencesAndForgetsDiscoveries()
        {
            using var w = new P030World();
            w.Eat(0);
            // The reward changes miningSpeedMul, which is checked below to drop back to 1 after
            // the reset.
            w.Service.ApplyFoodCravingReward((Vintagestory.API.Server.IServerPlayer)w.Player, FoodCravingRewardType.ToolSpeed);
            Assert.NotEqual(1f, w.Player.Entity.Stats.GetBlended("miningSpeedMul"));
            var result = w.Host.RunServerLine("/foodprefs reset", (ServerPlayer)w.Player);
            Assert.Contains("reset", result);
            // The reset raises resetVersion to 1 in the player's watched tree.
            Assert.Equal(1, w.Player.Entity.WatchedAttributes.GetTreeAttribute("foodpreferences").GetInt("resetVersion"));
            Assert.False(w.Service.IsDiscovered(w.Player, "food0"));
            // The reset leaves twelve rerolled tiers in place of an empty map.
            Assert.Equal(12, w.Service.GetPreferences(w.Player).Count);
            // The reset drops the active reward, and its bonus with it.
            Assert.Equal(1f, w.Player.Entity.Stats.GetBlended("miningSpeedMul"));
        }

        [Fact]
        public void AdminsOnlyConfigKeepsPlayersFromResetting()
        {
            // The config is stored through the start callback, so the mod reads it when it starts.
            using var w = new P030World(host => host.Server.StoreModConfig(new FoodPreferencesConfig { CommandAccessMode = "adminsonly" }, "foodpreferences.json"));
            var before = w.Service.GetPreferences(w.Player);
            w.Host.RunServerLine("/foodprefs reset", (ServerPlayer)w.Player);
            // Under adminsonly the player's command changes nothing: the version stays 0 and the
            // tiers stay equal.
            Assert.Equal(0, w.Player.Entity.WatchedAttributes.GetTreeAttribute("foodpreferences").GetInt("resetVersion"));
            Assert.Equal(before, w.Service.GetPreferences(w.Player));
            // RunLine runs the command as the other online player, whose own version then becomes
            // 1.
            w.Host.RunLine("/foodprefs reset");
            var admin = w.Host.Server.World.AllOnlinePlayers.First(p => p.PlayerName != "eater");
            Assert.Equal(1, admin.Entity.WatchedAttributes.GetTreeAttribute("foodpreferences").GetInt("resetVersion"));
        }

        [Fact]
        public void WithHydrateOrDiedrateHydrationFollowsTheTierAndWaterIsNoFood()
        {
            // Loads the hydration stub mod next to this mod. The next line checks that its
            // GetHydration method is patched.
            using var w = new P030World(host => host.AddMod(typeof(HydrateOrDiedrate.HydrationManager).Assembly, System.IO.Path.Combine(TestHost.RepoRoot, "stubs", "HydrateOrDiedrate")));
            Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method("HydrateOrDiedrate.HydrationManager:GetHydration")));
            int food = w.FoodOfTier(FoodPreferenceTier.Favorite);
            // Gives the favorite food 100 hydration, which is scaled to 115 like satiety.
            w.Food(food).Attributes = new JsonObject(Newtonsoft.Json.Linq.JToken.Parse("{ hydration: 100 }"));
            w.Eat(food);
            Assert.Equal(115f, w.Player.Entity.WatchedAttributes.GetFloat("hydration"), 3);

            // Plain water is left out of preferences: drinking it discovers nothing.
            var water = w.Host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:waterportion"), NutritionProps = new FoodNutritionProperties { Satiety = 10 } });
            var slot = w.Player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(water, 5);
            water.OnHeldInteractStop(1f, slot, w.Player.Entity, null, null);
            Assert.False(w.Service.IsDiscovered(w.Player, "waterportion"));
        }
    }
}
