/*
 * Tests for a shearing library whose "shearable" entity behaviour grows a yield over the game
 * hours since its "lastShear" value. TryShear, reached from OnInteract in Interact mode, pays out
 * that yield. Shears add a bonus and wear by one point of durability. Other tools scratch: they
 * keep part of each drop and set "onHurt". Animal builds the entity with JSON attributes, a
 * generation and a back-dated lastShear, and creates the behaviour through the class registry.
 * Shepherd fixes the server's random source through P090Roll, so the scratch roll is the same on
 * every run. Refusals on the client come with chat keys that say why, while the server refusals in
 * these tests post none.
 */
using System;
using System.Linq;
using System.Text;
using ShearLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P090
{
    public class P090ShearLibTests
    {
        /// <summary>Fixes the scratch roll.</summary>
        sealed class P090Roll : Random
        {
            /// <summary>
            /// Only NextDouble is overridden; it returns Value on every call.
            /// </summary>
            public double Value;
            public override double NextDouble() => Value;
        }

        /// <summary>
        /// Tools get 10 durability and other items 0, so a single use of the shears leaves 9.
        /// </summary>
        static Item AddItem(CoreAPIBase api, string code, EnumTool? tool = null)
            => api.WorldImpl.AddItem(new Item { Code = new AssetLocation(code), Tool = tool, Durability = tool == null ? 0 : 10 });

        /// <summary>An animal with the "shearable" behavior, made through the registry, last shorn hoursAgo game hours ago.</summary>
        static EntityAgent Animal(CoreAPIBase api, string json, int generation, double hoursAgo)
        {
            var sheep = new EntityAgent { Code = new AssetLocation("game:sheep") };
            sheep.Properties = new EntityProperties { Code = sheep.Code, Attributes = JsonObject.FromJson(json) };
            sheep.WatchedAttributes.SetInt("generation", generation);
            var tree = new TreeAttribute();
            // lastShear is set hoursAgo game hours before the calendar's current total, so the
            // animal has grown for exactly that long.
            tree.SetDouble("lastShear", api.World.Calendar.TotalHours - hoursAgo);
            sheep.WatchedAttributes.SetAttribute("shearable", tree);
            // The behaviour is created after the properties and the lastShear tree are in place on
            // the entity.
            sheep.AddBehavior(api.World.ClassRegistry.CreateEntityBehavior(sheep, "shearable"));
            api.WorldImpl.SpawnEntity(sheep);
            return sheep;
        }

        /// <summary>Joins a player holding a new tool; the scratch roll is fixed to roll.</summary>
        static (EntityPlayer player, ItemSlot slot) Shepherd(GameHost host, double roll, string toolCode, EnumTool tool)
        {
            // The fixed roll goes in before the player joins and before any shearing call that
            // reads it.
            host.Server.WorldImpl.Rand = new P090Roll { Value = roll };
            var player = (EntityPlayer)host.Join("Shepherd").Entity;
            var slot = player.Player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(AddItem(host.Server, toolCode, tool));
            return (player, slot);
        }

        /// <summary>
        /// The yield lands in the player's hotbar, so the count sums every hotbar stack with that
        /// code.
        /// </summary>
        static int Count(EntityPlayer player, string code)
            => player.Player.InventoryManager.GetHotbarInventory().Where(s => s.Itemstack?.Collectible.Code.ToString() == code).Sum(s => s.StackSize);

        [Fact]
        public void ShearsGiveGrownWoolPlusBonusResetGrowthAndWearTheTool()
        {
            using var host = TestHost.Start(typeof(ShearLib.Core), "090_ShearLib");
            var api = host.Server;
            AddItem(api, "game:wool");
            var (player, slot) = Shepherd(host, 0.99, "game:shears", EnumTool.Shears);
            // 100 hours at 24 per unit grow 4 units; shears add 4.
            var sheep = Animal(api, "{ drop: 'game:wool', shearSound: 'game:sounds/shear' }", 1, 100);

            sheep.OnInteract(player, slot, new Vec3d(), EnumInteractMode.Interact);

            // 4 units grown plus the shears' bonus of 4 makes 8.
            Assert.Equal(8, Count(player, "game:wool"));
            // lastShear is reset to the current hour, so growth starts again from zero.
            Assert.Equal(api.World.Calendar.TotalHours, sheep.WatchedAttributes.GetTreeAttribute("shearable").GetDouble("lastShear"));
            Assert.Equal(9, slot.Itemstack.Collectible.GetRemainingDurability(slot.Itemstack));
            Assert.Contains("game:sounds/shear", api.WorldImpl.Sounds);
            // Shears leave no "onHurt" attribute, unlike the scratch in the next test.
            Assert.False(sheep.WatchedAttributes.HasAttribute("onHurt"));
            // The growth is used up, so a second try yields nothing.
            Assert.False(sheep.GetBehavior<EntityBehaviorShearable>().TryShear(player, slot));
        }

        [Fact]
        public void AttackingAReadyAnimalWithShearsDoesNotShearIt()
        {
            using var host = TestHost.Start(typeof(ShearLib.Core), "090_ShearLib");
            AddItem(host.Server, "game:wool");
            var (player, slot) = Shepherd(host, 0.99, "game:shears", EnumTool.Shears);
            var sheep = Animal(host.Server, "{ drop: 'game:wool' }", 1, 100);

            // The same click in Attack mode does not reach the shearing path, so no wool is given.
            sheep.OnInteract(player, slot, new Vec3d(), EnumInteractMode.Attack);

            Assert.Equal(0, Count(player, "game:wool"));
        }

        [Fact]
        public void ScratchKeepsAThirdOfEachDropAndHurtsTheAnimal()
        {
            using var host = TestHost.Start(typeof(ShearLib.Core), "090_ShearLib");
            var api = host.Server;
            AddItem(api, "game:wool");
            AddItem(api, "game:fibre");
            var (player, slot) = Shepherd(host, 0, "game:knife", EnumTool.Knife);
            // Fully grown: 12 units, a quarter (3) goes to the second drop; the scratch leaves 9/3 and 3/3.
            var sheep = Animal(api, "{ drop: 'game:wool', dropSecond: 'game:fibre', dropSecondPercentage: 0.25 }", 1, 1000);

            Assert.True(sheep.GetBehavior<EntityBehaviorShearable>().TryShear(player, slot));

            Assert.Equal(3, Count(player, "game:wool"));
            // The fibre goes from 3 to 1, a third rounded down, and the wool from 9 to 3.
            Assert.Equal(1, Count(player, "game:fibre"));
            Assert.Equal(1f, sheep.WatchedAttributes.GetFloat("onHurt"));
        }

        [Fact]
        public void ServerRefusesUnreadyAnimalsAndTheClientSaysWhy()
        {
            using var host = TestHost.Start(typeof(ShearLib.Core), "090_ShearLib");
            var knife = AddItem(host.Server, "game:knife", EnumTool.Knife);
            var player = (EntityPlayer)host.Join("Shepherd").Entity;
            // A DummySlot holds the knife without using the player's hotbar.
            var slot = new DummySlot(new ItemStack(knife));
            // Chat lines from the join are cleared, so the test checks only the lines these calls
            // add.
            host.Client.ChatLines.Clear();

            // Ten hours of growth is not yet one unit, and generation 0 counts as too wild, so the
            // server refuses both.
            var shorn = Animal(host.Server, "{}", 1, 10);
            var wild = Animal(host.Server, "{}", 0, 1000);
            Assert.False(shorn.GetBehavior<EntityBehaviorShearable>().TryShear(player, slot));
            Assert.False(wild.GetBehavior<EntityBehaviorShearable>().TryShear(player, slot));
            Assert.Equal(0, Count(player, "game:wool"));
            // No tool: nothing happens on either side.
            Assert.False(Animal(host.Client, "{}", 0, 1000).GetBehavior<EntityBehaviorShearable>().TryShear(player, new DummySlot()));
            // The server refusals above added no chat lines either.
            Assert.Empty(host.Client.ChatLines);

            Animal(host.Client, "{}", 1, 10).GetBehavior<EntityBehaviorShearable>().TryShear(player, slot);
            Animal(host.Client, "{}", 0, 1000).GetBehavior<EntityBehaviorShearable>().TryShear(player, slot);
            var onFire = Animal(host.Client, "{}", 1, 1000);
            // A burning animal counts as too stressed, even when fully grown and tame.
            onFire.IsOnFire = true;
            Assert.False(onFire.GetBehavior<EntityBehaviorShearable>().TryShear(player, slot));
            // Each client refusal posts its own key, in the order the calls were made.
            Assert.Equal(new[] { "shearlib:animalinsufficientwoolclient", "shearlib:animaltoowildclient", "shearlib:animaltoostressedclient" }, host.Client.ChatLines);
        }

        [Fact]
        public void InfoTextCountsGenerationBonusesAndShowsLongWaitsInDays()
        {
            using var host = TestHost.Start(typeof(ShearLib.Core), "090_ShearLib");
            string[] keys = { "shearlib:shearable", "shearlib:shearsbonus", "shearlib:dayswaitmaxwool", "shearlib:hoursuntilshearable", "shearlib:daysmaxwool" };
            // Each key gets a test translation: its text after the 9-character "shearlib:" prefix,
            // with two placeholders for keys ending in "wool" or "untilshearable" and one for the
            // rest. The finally block removes them again so other tests see no such entries.
            foreach (var k in keys) Lang.Translations[k] = k.Substring(9) + (k.EndsWith("wool") || k.EndsWith("until" + "shearable") ? " {0} {1}" : " {0}");
            try
            {
                // Generation 5: 22 hours per unit, max 12+8 = 20. 100 hours grow 4; 16 more take 352 hours = 14 days.
                var text = new StringBuilder();
                Animal(host.Server, "{}", 5, 100).GetBehavior<EntityBehaviorShearable>().GetInfoText(text);
                // The final line break leaves an empty last element after Split.
                Assert.Equal(new[] { "shearable 4", "shearsbonus 4", "dayswaitmaxwool 14 20", "" }, text.ToString().Split(Environment.NewLine));

                // Not ready: the 13.5 hours left of one 23.5-hour unit show in hours, the 460 left of the full 20 units in days.
                text.Clear();
                Animal(host.Server, "{ minQuantity: 1 }", 2, 10).GetBehavior<EntityBehaviorShearable>().GetInfoText(text);
                Assert.Equal(new[] { "hoursuntilshearable 14 0", "daysmaxwool 19 20", "" }, text.ToString().Split(Environment.NewLine));
            }
            finally { foreach (var k in keys) Lang.Translations.Remove(k); }
        }
    }
}
