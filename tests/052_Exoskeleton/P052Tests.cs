/*
 * Tests two exoskeleton item classes on a test game host: the armour type, resistances and player
 * stat changes read from item attributes, the tooltip text, and the worn light with its
 * temporal-gear fuel. Each test starts a fresh host with the exoskeleton mod system. It registers
 * items through Load, using the shared Stats JSON or an override, and builds unequipped worn
 * stacks through Worn. The last test also loads the combat mod, so the character inventory has
 * armour slots and the toggle-light input exists. It then moves the calendar and ticks the host to
 * watch fuel pass between two worn exoskeletons.
 */
using System;
using System.IO;
using System.Text;
using CombatOverhaul;
using CombatOverhaul.Armor;
using CombatOverhaul.DamageSystems;
using Exoskeleton;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Xunit;

namespace Tests.P052
{
    public class P052Tests
    {
        /// <summary>
        /// Shared attributes. The untyped BluntAttack resist of 0.1 is replaced by 0.4 for codes
        /// matching "*-heavy". Fire -0.2 and miningSpeedMul 0 test that the tooltip drops values
        /// that are not positive. Turned-on walkspeed is 0.05 and turned-off walkspeed is -0.1.
        /// </summary>
        const string Stats = @"{
            ""layers"": [""Outer""], ""zones"": [""Torso"", ""Arms""],
            ""resists"": { ""BluntAttack"": 0.1 }, ""flatReduction"": { ""PiercingAttack"": 1 },
            ""resistsByType"": { ""*-heavy"": { ""BluntAttack"": 0.4, ""Fire"": -0.2 } },
            ""statsWhenTurnedOn"": { ""walkspeed"": 0.05, ""miningSpeedMul"": 0 },
            ""statsWhenTurnedOff"": { ""walkspeed"": -0.1 } }";

        /// <summary>
        /// Creates the class registered under itemClass through Activator, so that class needs a
        /// parameterless constructor. The code goes in the exoskeletons domain, which is the path
        /// the "*-heavy" pattern is matched against. Attributes are set before AddItem, so they are
        /// in place when the world registers the item.
        /// </summary>
        static Item Load(GameHost host, string itemClass, string code, string attributes = Stats)
        {
            var item = (Item)Activator.CreateInstance(host.Server.Registered.GetItemClass(itemClass));
            item.Code = new AssetLocation("exoskeletons", code);
            item.Attributes = JsonObject.FromJson(attributes);
            return host.Server.WorldImpl.AddItem(item);
        }

        /// <summary>
        /// The DummySlot belongs to no inventory. It only carries a stack whose switch flag and
        /// fuel hours are stored under the keys the light-source class reads, so one item can be
        /// tested on, off, fuelled or empty.
        /// </summary>
        static DummySlot Worn(Item item, bool on, double fuel)
        {
            var stack = new ItemStack(item);
            stack.Attributes.SetBool(WearableFueledLightSource.TurnedOnAttribute, on);
            stack.Attributes.SetDouble(WearableFueledLightSource.FuelHoursAttribute, fuel);
            return new DummySlot(stack);
        }

        [Fact]
        public void LightExoskeletonIsArmourWithStatsByItsSwitch()
        {
            using var host = TestHost.Start(typeof(ExoskeletonSystem), "052_Exoskeleton");
            var player = host.Join("Tom").Entity;
            var exo = (LightSourceExoskeleton)Load(host, "Exoskeleton:LightSourceExoskeleton", "exoskeleton-heavy");

            // Outer is the only layer, and both zones are OR-ed into one flag value.
            Assert.Equal(new ArmorType(ArmorLayers.Outer, DamageZone.Torso | DamageZone.Arms), exo.ArmorType);
            // The "*-heavy" wildcard wins over the untyped resists; the flat reduction has no typed entry.
            Assert.Equal(0.4f, exo.Resists.Resists[EnumDamageType.BluntAttack]);
            Assert.Equal(1f, exo.Resists.FlatDamageReduction[EnumDamageType.PiercingAttack]);
            // On with 3 hours of fuel gives the turned-on stats. Off gives the turned-off ones. On
            // with 0 hours also gives the turned-off ones, so a lit switch counts only while fuel
            // remains.
            Assert.Equal(0.05f, exo.PlayerStats(Worn(exo, true, 3), player)["walkspeed"]);
            Assert.Equal(-0.1f, exo.PlayerStats(Worn(exo, false, 3), player)["walkspeed"]);
            Assert.Equal(-0.1f, exo.PlayerStats(Worn(exo, true, 0), player)["walkspeed"]);
        }

        [Fact]
        public void TooltipListsFallbackTextCoverageAndOnlyPositiveValues()
        {
            using var host = TestHost.Start(typeof(ExoskeletonSystem), "052_Exoskeleton");
            var exo = Load(host, "Exoskeleton:LightSourceExoskeleton", "exoskeleton-heavy");
            var dsc = new StringBuilder();
            // Only the layer and zone format strings get translations, so their lines are easy to
            // find. Every other key shows as its raw key, which is what the Contains checks match.
            Vintagestory.API.Config.Lang.Translations["combatoverhaul:armor-layers-info"] = "Layers: {0}";
            Vintagestory.API.Config.Lang.Translations["combatoverhaul:armor-zones-info"] = "Zones: {0}";

            exo.GetHeldItemInfo(Worn(exo, true, 2.5), dsc, host.Server.World, false);

            string text = dsc.ToString();
            Assert.StartsWith("Produces light when equipped.", text);
            Assert.Contains("Layers: combatoverhaul:armor-layer-outer", text);
            Assert.Contains("Zones: combatoverhaul:damage-zone-torso, combatoverhaul:damage-zone-arms", text);
            Assert.Contains("combatoverhaul:damage-type-BluntAttack: 0.4", text);
            Assert.DoesNotContain("damage-type-Fire", text);
            // 0.05 walkspeed is shown as a percentage with one decimal: 5.0%.
            Assert.Contains("combatoverhaul:stat-walkspeed: 5.0%", text);
            Assert.DoesNotContain("stat-miningSpeedMul", text);
            Assert.Contains("exoskeletons:fuel-hours-left", text);
        }

        [Fact]
        public void WithoutLayersTheItemGivesNoArmour()
        {
            using var host = TestHost.Start(typeof(ExoskeletonSystem), "052_Exoskeleton");
            // The attributes have no "layers" key. So although zones and a Fire resist are given,
            // the item reports the default armour type and an empty resist table.
            var exo = (IArmor)Load(host, "Exoskeleton:LightSourceExoskeleton", "exoskeleton-light", @"{ ""zones"": [""Torso""], ""resists"": { ""Fire"": 0.5 } }");

            Assert.Equal(default, exo.ArmorType);
            Assert.Empty(exo.Resists.Resists);
        }

        [Fact]
        public void PlainExoskeletonGivesTurnedOnStatsWhileFueled()
        {
            using var host = TestHost.Start(typeof(ExoskeletonSystem), "052_Exoskeleton");
            var player = host.Join("Tom").Entity;
            var exo = Load(host, "Exoskeleton:Exoskeleton", "exoskeleton-heavy");

            // The plain class on the same "-heavy" code keeps the untyped 0.1. Here only the
            // light-source class applies the "*-heavy" override.
            Assert.Equal(0.1f, ((IArmor)exo).Resists.Resists[EnumDamageType.BluntAttack]);
            // The switch is off but 1 hour of fuel is left, and the turned-on walkspeed is still
            // returned. The plain class goes by fuel alone: at 0 hours it falls back to -0.1.
            Assert.Equal(0.05f, ((IAffectsPlayerStats)exo).PlayerStats(Worn(exo, false, 1), player)["walkspeed"]);
            Assert.Equal(-0.1f, ((IAffectsPlayerStats)exo).PlayerStats(Worn(exo, false, 0), player)["walkspeed"]);
        }

        [Fact]
        public void LKeySwitchesTheWornLightWhichBurnsItsGearsAndRefuelsTheOtherExoskeleton()
        {
            // Adds the combat mod assembly and its folder, so the character inventory has armour
            // slots and the togglelight input is registered.
            using var host = TestHost.Start(typeof(ExoskeletonSystem), "052_Exoskeleton",
                h => h.AddMod(typeof(CombatOverhaulSystem).Assembly, Path.Combine(TestHost.RepoRoot, "060_CombatOverhaul")));
            var tom = host.Join("Tom");
            var light = Load(host, "Exoskeleton:LightSourceExoskeleton", "exoskeleton-light");
            // A known colour, so the entity's light can be compared with the item's.
            light.LightHsv = new byte[] { 7, 3, 14 };
            var worn = tom.InventoryManager.GetOwnInventory("character");
            // Armour slot indices come from layer and zone: the light goes in outer torso and the
            // plain exoskeleton in middle torso.
            var lightSlot = worn[ArmorInventory.IndexFromArmorType(ArmorLayers.Outer, DamageZone.Torso)];
            var plainSlot = worn[ArmorInventory.IndexFromArmorType(ArmorLayers.Middle, DamageZone.Torso)];
            lightSlot.Itemstack = new ItemStack(light);
            plainSlot.Itemstack = new ItemStack(Load(host, "Exoskeleton:Exoskeleton", "exoskeleton-heavy"));
            var gears = new DummySlot(new ItemStack(host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:gear-temporal") }), 3));
            // Merging all 3 gears onto the worn light empties the source slot. The light stays
            // dark because its switch is still off.
            light.TryMergeStacks(new ItemStackMergeOperation(host.Server.World, default, default, EnumMergePriority.DirectMerge, 3) { SourceSlot = gears, SinkSlot = lightSlot });
            Assert.True(gears.Empty);
            Assert.Null(tom.Entity.LightHsv);

            host.Client.InputImpl.Press("combatoverhaul:togglelight");
            host.Tick(1000);
            Assert.Equal(new byte[] { 7, 3, 14 }, tom.Entity.LightHsv);
            // Assert.Equal's third argument is decimal precision, so 24 is compared to one decimal
            // place. After the first toggle, two of the three gears are gone: the plain
            // exoskeleton now holds 24 hours and the light keeps 1 gear.
            Assert.Equal(24, WearableFueledLightSource.FuelHours(plainSlot.Itemstack), 1);
            Assert.Equal(1, WearableFueledLightSource.FuelGears(lightSlot.Itemstack));

            // 30 hours later the light took its last gear and the plain exoskeleton found none left.
            host.Server.WorldImpl.CalendarImpl.Add(30);
            host.Tick(1000);
            Assert.Equal(24, WearableFueledLightSource.FuelHours(lightSlot.Itemstack), 1);
            Assert.Equal(0, WearableFueledLightSource.FuelHours(plainSlot.Itemstack));
            Assert.Equal(0, WearableFueledLightSource.FuelGears(lightSlot.Itemstack));

            // The second press turns the light off. The 30 hours that follow must then burn
            // nothing, so the light still reads 24 hours.
            host.Client.InputImpl.Press("combatoverhaul:togglelight");
            host.Server.WorldImpl.CalendarImpl.Add(30);
            host.Tick(1000);
            // A switched-off light reports an all-zero colour, and the entity light is cleared.
            Assert.Equal(new byte[3], light.GetLightHsv(host.Server.World.BlockAccessor, null, lightSlot.Itemstack));
            Assert.Null(tom.Entity.LightHsv);
            Assert.Equal(24, WearableFueledLightSource.FuelHours(lightSlot.Itemstack), 1);
        }
    }
}
