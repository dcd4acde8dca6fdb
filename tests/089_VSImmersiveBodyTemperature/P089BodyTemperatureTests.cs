/*
 * Tests for a body temperature mod that patches the game's EntityBehaviorBodyTemperature. The
 * patch keeps one BodyTemperatureManager per entity in a static dictionary. It writes the felt
 * temperature, its label and its modifiers into the entity's "bodyTemp" watched tree, and it moves
 * the body temperature and heat-stroke strength as game hours pass. With VanillaCold in the server
 * config, cold is left to the game and no modifiers are written. Player joins a player, sets the
 * server climate, and hands back the behaviour so tests can call OnGameTick directly. The last two
 * tests are on the client: the character dialog's felt-temperature row, and the heat-stroke screen
 * effect.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Vintagestory.GameContent;
using VS_ImmersiveBodyTemperature;
using VS_ImmersiveBodyTemperature.Patches;
using Xunit;

namespace Tests.P089
{
    public class P089BodyTemperatureTests
    {
        /// <summary>
        /// With vanillaCold set, the config is stored before the host starts, so the mod finds it
        /// when it loads.
        /// </summary>
        static GameHost Start(bool vanillaCold = false) => TestHost.Start(typeof(VSImmersiveBodyTemperatureModSystem), "089_VSImmersiveBodyTemperature", h =>
        {
            if (vanillaCold) h.Server.StoreModConfig(new ModConfigServer { VanillaCold = true }, ModConfigServer.FileName);
        });

        /// <summary>A joined player whose server entity has the (patched) body temperature behavior, in a climate of the given temperature.</summary>
        static (ServerPlayer, EntityBehaviorBodyTemperature) Player(GameHost host, float climate)
        {
            var player = host.Join("P089");
            // The climate temperature is set on the server's block accessor, and the behaviour
            // reads it on its next tick.
            host.Server.WorldImpl.BlockAccessorImpl.Climate.Temperature = climate;
            var behavior = player.Entity.GetBehavior<EntityBehaviorBodyTemperature>();
            // Entity ids start over in each host, and the patch keeps its managers by id across hosts: the despawn drops one left by an earlier test.
            behavior.OnEntityDespawn(null);
            return (player, behavior);
        }

        static ITreeAttribute Tree(Entity entity) => entity.WatchedAttributes.GetTreeAttribute("bodyTemp");

        [Fact]
        public void HotClimateIsFeltAndHeatsTheBodyIntoHeatStroke()
        {
            using var host = Start();
            var (player, behavior) = Player(host, 45);
            behavior.OnGameTick(1);
            // The first tick at 45°C gives a felt temperature of 45, equal to its only modifier,
            // the environment, and the label "Hot".
            Assert.Equal(45f, Tree(player.Entity).GetFloat("apparentTempC"));
            Assert.Equal("Hot", Tree(player.Entity).GetString("apparentTemp"));
            Assert.Equal(45f, Tree(player.Entity).GetTreeAttribute("modifiers").GetFloat("modifier-environment"));
            // The second tick sees the calendar 4 game hours later. Afterwards the body is at
            // 40.8°C to two decimals and the heat-stroke strength has reached its full 1.
            host.Server.WorldImpl.CalendarImpl.TotalHoursValue += 4;
            behavior.OnGameTick(1);
            Assert.Equal(40.8f, behavior.CurBodyTemperature, 2);
            Assert.Equal(1f, player.Entity.WatchedAttributes.GetFloat("heatstrokeEffectStrength"));
        }

        [Fact]
        public void WetnessAndWornClothingChangeTheFeltTemperature()
        {
            using var host = Start();
            var (player, behavior) = Player(host, 5);
            // The coat has warmth 6 and is worn at half condition. With wetness 0.5 in a 5°C
            // climate, the felt temperature comes to 3°C within 0.001.
            var coat = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:clothes-coat"), Attributes = new JsonObject(JObject.Parse("{warmth: 6}")) });
            var stack = new ItemStack(coat);
            stack.Attributes.SetFloat("condition", 0.5f);
            player.InventoryManager.GetOwnInventory("character")[0].Itemstack = stack;
            behavior.Wetness = 0.5f;
            behavior.OnGameTick(1);
            Assert.Equal(3f, Tree(player.Entity).GetFloat("apparentTempC"), 3);
            Assert.Equal("Cold", Tree(player.Entity).GetString("apparentTemp"));
            // Classify's second argument shifts the bands: 1.9°C is Freezing at 0 but Comfy at
            // -11.
            Assert.Equal(ApparentTemperature.Freezing, BodyTemperatureManager.Classify(1.9f, 0));
            Assert.Equal(ApparentTemperature.Comfy, BodyTemperatureManager.Classify(1.9f, -11));
        }

        [Fact]
        public void VanillaColdHandsTheColdBackToTheGame()
        {
            using var host = Start(vanillaCold: true);
            var (player, behavior) = Player(host, 10);
            behavior.OnGameTick(1);
            Assert.Equal(10f, Tree(player.Entity).GetFloat("apparentTempC"));
            Assert.Equal("Comfy", Tree(player.Entity).GetString("apparentTemp"));
            // With VanillaCold the felt temperature is just the 10°C climate, and the "modifiers"
            // subtree is never written.
            Assert.Null(Tree(player.Entity).GetTreeAttribute("modifiers"));
        }

        [Fact]
        public void NewPlayerReadsTheWorldsColdResistance()
        {
            using var host = Start(vanillaCold: true);
            // The world config value is set before Join, so the new player picks up a cold
            // resistance of 4; at 2°C that still reads as "Cold".
            host.Server.WorldImpl.Config.SetString("bodyTemperatureResistance", "4");
            var (player, behavior) = Player(host, 2);
            behavior.OnGameTick(1);
            Assert.Equal("Cold", Tree(player.Entity).GetString("apparentTemp"));
        }

        [Fact]
        public void DespawnDropsTheEntitysManager()
        {
            using var host = Start();
            // The manager dictionary is a private static field, read by reflection and counted
            // through the non-generic IDictionary.
            var managers = (System.Collections.IDictionary)typeof(EntityBehaviorBodyTemperaturePatch).GetField("_bodyTemperatureManagers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var (_, behavior) = Player(host, 20);
            // The count is taken after a tick, so the player's manager is in the dictionary before
            // the despawn removes it.
            behavior.OnGameTick(1);
            int count = managers.Count;
            behavior.OnEntityDespawn(null);
            Assert.Equal(count - 1, managers.Count);
        }

        [Fact]
        public void ReviveResetsTemperatureAndWetness()
        {
            using var host = Start();
            var (_, behavior) = Player(host, 20);
            behavior.CurBodyTemperature = 30;
            behavior.Wetness = 0.7f;
            behavior.OnEntityRevive();
            // Revival sets the body back to 37°C and dries the player completely.
            Assert.Equal(37f, behavior.CurBodyTemperature);
            Assert.Equal(0f, behavior.Wetness);
        }

        [Fact]
        public void RepairFlagMendsWornClothingOnce()
        {
            using var host = Start();
            var (player, behavior) = Player(host, 20);
            var shirt = new Item { Code = new AssetLocation("game:clothes-shirt") };
            // The Wearable behaviour makes the shirt count as worn clothing when it sits in
            // character slot 0.
            shirt.CollectibleBehaviors = new CollectibleBehavior[] { new CollectibleBehaviorWearable(shirt) };
            var stack = new ItemStack(host.Server.WorldImpl.AddItem(shirt));
            stack.Attributes.SetFloat("condition", 0.5f);
            player.InventoryManager.GetOwnInventory("character")[0].Itemstack = stack;
            player.SetModData("repairCloth", true);
            // updateWearableConditions is private and is called by reflection, so the test does
            // not have to wait for the timer that would call it.
            var update = typeof(EntityBehaviorBodyTemperature).GetMethod("updateWearableConditions", BindingFlags.Instance | BindingFlags.NonPublic);
            update.Invoke(behavior, null);
            // With the flag set, the condition goes from 0.5 to 0.9.
            Assert.Equal(0.9f, stack.Attributes.GetFloat("condition"), 3);
            // The read uses true as its default, so false shows the flag was stored as false and
            // not just removed.
            Assert.False(player.GetModData("repairCloth", true));
        }

        [Fact]
        public void CharacterDialogShowsTheFeltTemperatureAndItsModifiers()
        {
            using var host = Start();
            var player = host.Join("P089");
            // The tree is built by hand on the client, as the server would sync it.
            var tree = new TreeAttribute();
            tree.SetString("apparentTemp", "Cold");
            tree.SetFloat("apparentTempC", 4);
            var modifiers = new TreeAttribute();
            modifiers.SetFloat("modifier-environment", 9);
            modifiers.SetFloat("modifier-wetness", -5);
            modifiers.SetFloat("modifier-room", 0.01f);
            tree["modifiers"] = modifiers;
            var entity = host.Client.WorldImpl.Player.Entity;
            entity.WatchedAttributes["bodyTemp"] = tree;
            var dialog = host.Client.GuiImpl.LoadedGuis.OfType<GuiDialogCharacterBase>().Single();
            Assert.True(dialog.TryOpen());
            var composer = dialog.Composers["playerstats"];
            // The value is shown as the language key of the lowercased label.
            Assert.Equal("vs_immersivebodytemperature:cold", composer.GetRichtext("apparentTempValue").text);
            var tooltip = composer.GetHoverText("apparentTempTooltip").text;
            // The tooltip lists each modifier as its key and value in °C. The 0.01 room modifier
            // is left out, while -5 is shown.
            Assert.Contains("vs_immersivebodytemperature:modifier-wetness: -5°C", tooltip);
            Assert.DoesNotContain("modifier-room", tooltip);
            tree.SetString("apparentTemp", "Hot");
            // Marking the path dirty updates the open dialog from "cold" to "hot" without
            // reopening it.
            entity.WatchedAttributes.MarkPathDirty("bodyTemp");
            Assert.Equal("vs_immersivebodytemperature:hot", composer.GetRichtext("apparentTempValue").text);
        }

        [Fact]
        public void HeatStrokeStrengthDrivesTheScreenEffect()
        {
            using var host = Start();
            host.Join("P089");
            // The strength is set on the client's own entity, and one render frame at the Before
            // stage reads it.
            host.Client.WorldImpl.Player.Entity.WatchedAttributes.SetFloat("heatstrokeEffectStrength", 0.3f);
            var system = host.Client.ModLoader.GetModSystem<VSImmersiveBodyTemperatureModSystem>();
            system.OnRenderFrame(0.05f, EnumRenderStage.Before);
            // A strength of 0.3 gives an intensity of 0.3, extra bloom of 0.6 and an ambient bloom
            // alpha of 0.3.
            Assert.Equal(0.3f, system.HeatStroke.Intensity);
            Assert.Equal(0.6f, host.Client.Render.ShaderUniforms.ExtraBloom, 3);
            Assert.Equal(0.3f, host.Client.Render.ShaderUniforms.AmbientBloomLevelAdd[3], 3);
        }
    }
}
