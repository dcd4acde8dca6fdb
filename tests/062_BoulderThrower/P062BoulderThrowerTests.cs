/*
 * Tests for a throwable boulder item and two entity effects loaded from the same mod. Hold builds
 * the boulder from its registered item class with a throw force, damage and sound, then joins a
 * player and gives a loose slot of three boulders. The throw tests call the held-interact start,
 * cancel and stop hooks in the order the game uses, then check the thrown stone entity or its
 * absence. Character spawns villager entities with the "REAttributes" behavior and hunger, a
 * character class and a preset sober counter. After ticking, the tests read the counter and the
 * beerwithdrawal stat modifiers, plus the hunger saturation cap.
 */
using System;
using System.Linq;
using BoulderThrower;
using ModTemplate;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P062
{
    public class P062BoulderThrowerTests
    {
        /// <summary>
        /// The boulder item type only locates the mod's assembly to load.
        /// </summary>
        static GameHost Start() => TestHost.Start(typeof(ItemBoulderThrower), "062_BoulderThrower");

        /// <summary>The boulder item made from its registered class, held in the joined player's hand.</summary>
        static (ItemSlot slot, EntityPlayer player) Hold(GameHost host)
        {
            var world = host.Server.WorldImpl;
            // Made through the class registered under this name; throwForce 2, damage 7 and the
            // sound path are what the throw test reads back.
            var item = (Item)Activator.CreateInstance(host.Server.ClassRegistry.GetItemClass("racialequality.ItemBoulderThrower"));
            item.Code = new AssetLocation("racialequality:boulder");
            item.Attributes = new JsonObject(JToken.Parse("{ throwForce: 2, damage: 7, throwSound: 'sounds/thud' }"));
            world.AddItem(item);
            var player = (EntityPlayer)host.Join("Thrower").Entity;
            // A loose slot of three, not the player's inventory, so its stack size shows what a
            // throw used.
            var slot = new DummySlot(new ItemStack(item, 3));
            return (slot, player);
        }

        [Fact]
        public void AimThenReleaseThrowsOneBoulder()
        {
            using var host = Start();
            var (slot, player) = Hold(host);
            var handling = EnumHandHandling.NotHandled;
            // Starting use takes over the click (PreventDefault) and marks the player as aiming
            // with attribute 1.
            slot.Itemstack.Collectible.OnHeldInteractStart(slot, player, null, null, true, ref handling);
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
            Assert.Equal(1, player.Attributes.GetInt("aiming"));

            // Cancel then stop, as on a real release; the ReleasedMouse reason leads to a throw.
            slot.Itemstack.Collectible.OnHeldInteractCancel(1, slot, player, null, null, EnumItemUseCancelReason.ReleasedMouse);
            slot.Itemstack.Collectible.OnHeldInteractStop(1, slot, player, null, null);

            // Exactly one thrown stone exists; it has damage 7, the player as thrower, a
            // one-boulder stack, and the slot drops from 3 to 2.
            var boulder = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityThrownStone>().Single();
            Assert.Equal(0, player.Attributes.GetInt("aiming"));
            Assert.Equal(7f, boulder.Damage);
            Assert.Same(player, boulder.FiredBy);
            Assert.Equal(1, boulder.ProjectileStack.StackSize);
            Assert.Equal(2, slot.StackSize);
            // A motion length of 2.0 matches throwForce 2; the relative sound path comes back with
            // the game: domain.
            Assert.Equal(2.0, boulder.ServerPos.Motion.Length(), 5);
            Assert.Contains("game:sounds/thud", host.Server.WorldImpl.Sounds);
        }

        [Fact]
        public void AbortedAimThrowsNothing()
        {
            using var host = Start();
            var (slot, player) = Hold(host);
            var handling = EnumHandHandling.NotHandled;
            slot.Itemstack.Collectible.OnHeldInteractStart(slot, player, null, null, true, ref handling);
            // Death as the cancel reason aborts the aim.
            slot.Itemstack.Collectible.OnHeldInteractCancel(1, slot, player, null, null, EnumItemUseCancelReason.Death);
            slot.Itemstack.Collectible.OnHeldInteractStop(1, slot, player, null, null);

            // The cancel is marked with aimingCancel 1, no stone exists, and all three boulders
            // stay.
            Assert.Equal(1, player.Attributes.GetInt("aimingCancel"));
            Assert.Empty(host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityThrownStone>());
            Assert.Equal(3, slot.StackSize);
        }

        /// <summary>An entity with the registered "REAttributes" behavior (and hunger) of the given class, with its sober counter preset.</summary>
        static Entity Character(GameHost host, string classCode, int lastAlcoholTime, float intoxication = 0)
        {
            // The drunkard class carries the alcohol-addiction trait; any other class code, such
            // as farmer, lacks it.
            host.Server.ModLoader.GetModSystem<CharacterSystem>().characterClasses.Add(new CharacterClass { Code = "drunkard", Traits = { "alcohol-addiction" } });
            // A villager with the behavior under test; hunger is added so the hunger-rate and
            // saturation tests have something to act on.
            var e = host.Server.CreateEntity("EntityAgent", new AssetLocation("game:villager"), "REAttributes");
            e.AddBehavior(new EntityBehaviorHunger(e));
            e.WatchedAttributes.SetString("characterClass", classCode);
            // lastAlcoholTime is the sober counter the tiers are chosen from.
            e.WatchedAttributes.SetInt("lastAlcoholTime", lastAlcoholTime);
            e.WatchedAttributes.SetFloat("intoxication", intoxication);
            host.Server.World.SpawnEntity(e);
            return e;
        }

        /// <summary>
        /// Returns NaN when the category or its beerwithdrawal entry is missing, so "no modifier"
        /// is told apart from a modifier of 0.
        /// </summary>
        static float Stat(Entity e, string category) => e.Stats.Values.TryGetValue(category, out var s) && s.TryGetValue("beerwithdrawal", out var v) ? v : float.NaN;

        [Fact]
        public void AddictsStatsFollowTimeSinceLastDrink()
        {
            using var host = Start();
            var fresh = Character(host, "drunkard", 0);
            var longSober = Character(host, "drunkard", 1440);
            var middle = Character(host, "drunkard", 400);
            // In these tests 10050 ms moves every counter up by one: 0 to 1, 1440 to 1441, 400 to
            // 401.
            host.Tick(10050);

            Assert.Equal(1, fresh.WatchedAttributes.GetInt("lastAlcoholTime"));
            // At a count of 1 walkspeed gets +0.05.
            Assert.Equal(0.05f, Stat(fresh, "walkspeed"));
            Assert.Equal(1441, longSober.WatchedAttributes.GetInt("lastAlcoholTime"));
            // At 1441 walkspeed gets -0.1 and miningSpeedMul gets -0.4, while at 401 mining gets
            // -0.2 only.
            Assert.Equal(-0.1f, Stat(longSober, "walkspeed"));
            Assert.Equal(-0.4f, Stat(longSober, "miningSpeedMul"));
            Assert.Equal(-0.2f, Stat(middle, "miningSpeedMul"));
        }

        [Fact]
        public void DrinkingCutsTheCounterByHundredDownToZero()
        {
            using var host = Start();
            // An intoxication of 0.5 counts as a drink on the next update.
            var drinker = Character(host, "drunkard", 150, intoxication: 0.5f);
            var heavy = Character(host, "drunkard", 40, intoxication: 0.5f);
            var other = Character(host, "farmer", 1440);
            host.Tick(10050);

            // 150 minus 100 leaves 50, where the walkspeed modifier is 0; 40 minus 100 stops at 0.
            Assert.Equal(50, drinker.WatchedAttributes.GetInt("lastAlcoholTime"));
            Assert.Equal(0f, Stat(drinker, "walkspeed"));
            Assert.Equal(0, heavy.WatchedAttributes.GetInt("lastAlcoholTime"));
            // A farmer has no addiction: the counter stays at 1440 and no modifier is set.
            Assert.Equal(1440, other.WatchedAttributes.GetInt("lastAlcoholTime"));
            Assert.True(float.IsNaN(Stat(other, "walkspeed")));
        }

        [Fact]
        public void HungerPenaltyOfTheLongSoberTierGoesWithTheNextDrink()
        {
            using var host = Start();
            var addict = Character(host, "drunkard", 1440);
            host.Tick(10050);
            // The long-sober tier adds 0.2 to hungerrate under the woodbreaking key.
            Assert.Equal(0.2f, addict.Stats.Values["hungerrate"]["woodbreaking"]);

            addict.WatchedAttributes.SetFloat("intoxication", 0.5f);
            host.Tick(10050);
            // 1441 minus 100 gives 1341, and the hunger penalty falls to 0.
            Assert.Equal(1341, addict.WatchedAttributes.GetInt("lastAlcoholTime"));
            Assert.Equal(0f, addict.Stats.Values["hungerrate"]["woodbreaking"]);
        }

        [Fact]
        public void SaturationCapFollowsMaxSaturationStat()
        {
            using var host = Start();
            var e = Character(host, "farmer", 0);
            var hunger = e.GetBehavior<EntityBehaviorHunger>();
            // Without the stat the cap is 2000.
            Assert.Equal(2000f, hunger.MaxSaturation);

            e.Stats.Set("maxsaturation", "trait", 0.5f);
            host.Tick(10050);
            // The 0.5 stat is added as-is after a tick: 2000 + 0.5 = 2000.5.
            Assert.Equal(2000.5f, hunger.MaxSaturation);
        }
    }
}
