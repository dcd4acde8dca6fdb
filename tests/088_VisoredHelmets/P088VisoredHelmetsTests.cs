/*
 * Tests for a mod that opens and closes helmet visors and darkens the screen while one is worn. A
 * key press on the client makes the server replace the worn helmet with the item whose code ends
 * in "opened" or "closed". The helmet the client wears sets the "percentZoomed" uniform of the
 * "visoroverlay" shader program. Start joins player Vic. Helmet registers a helmet item, or reuses
 * one, on the world it is given: the server for toggle tests and the client for vignette tests.
 * Toggle tests register the "opened" variant first, so that item code exists on the server. The
 * Combat Overhaul tests start that mod as well, which moves the worn helmet into its armour slots.
 */
using System.Collections.Generic;
using System.IO;
using CombatOverhaul.Armor;
using CombatOverhaul.DamageSystems;
using ConfigLib;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using VisoredHelmets;
using Xunit;

namespace Tests.P088
{
    public class P088VisoredHelmetsTests
    {
        /// <summary>The part started with player Vic joined; helmets helmet-construction-material-visor are made on each side as asked.</summary>
        static GameHost Start(System.Action<GameHost> beforeStart = null)
        {
            // beforeStart is passed through to TestHost.Start, so a test can add other mods before
            // the mods start.
            var host = TestHost.Start(typeof(VisorActionsNetwork), "088_VisoredHelmets", beforeStart);
            host.Join("Vic");
            return host;
        }

        /// <summary>
        /// The code joins the variant values in the order they were added, construction then
        /// material then visor: ("plate", "iron", "closed") gives game:helmet-plate-iron-closed,
        /// and a null visor gives game:helmet-leather-brown. If the world already has that code,
        /// its item is returned, so two calls on one world give the same item rather than a second
        /// registration.
        /// </summary>
        static Item Helmet(WorldImpl world, string construction, string material, string visor, string attributes = "{}")
        {
            var variants = new Dictionary<string, string> { ["construction"] = construction, ["material"] = material };
            if (visor != null) variants["visor"] = visor;
            var code = new AssetLocation("game:helmet-" + string.Join("-", variants.Values));
            return world.GetItem(code) ?? world.AddItem(new Item { Code = code, VariantStrict = variants, Attributes = JsonObject.FromJson(attributes) });
        }

        /// <summary>
        /// Index 12 of the character inventory is used as the head slot throughout these tests.
        /// </summary>
        static ItemSlot HeadSlot(IPlayer player) => player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName)[12];

        /// <summary>
        /// The server's copy of the player is looked up by the uid "uid-Vic", which Start's Join
        /// gives it.
        /// </summary>
        static ItemSlot ServerHead(GameHost host) => HeadSlot(host.Server.World.PlayerByUid("uid-Vic"));

        /// <summary>Puts a helmet on the own client player's head, as the server's slot update does, and renders a frame.</summary>
        static object VignetteFor(GameHost host, Item clientHelmet)
        {
            // The slot belongs to the client's own player, so the shader reads it without any
            // server round trip.
            var slot = HeadSlot(host.Client.WorldImpl.Player);
            slot.Itemstack = new ItemStack(clientHelmet);
            slot.MarkDirty();
            // The 50 ms tick renders a frame so the overlay picks up the new helmet. The uniform
            // is returned as a boxed object, so callers compare it by exact equality.
            host.Tick(50);
            return ((ShaderAPI.ShaderProgram)host.Client.ShaderImpl.Programs["visoroverlay"]).Uniforms["percentZoomed"];
        }

        [Fact]
        public void VKeyTogglesTheVisorKeepingTheStackAttributes()
        {
            using var host = Start();
            Helmet(host.Server.WorldImpl, "plate", "iron", "opened");
            var head = ServerHead(host);
            head.Itemstack = new ItemStack(Helmet(host.Server.WorldImpl, "plate", "iron", "closed"));
            // The durability value of 42 shows that swapping the item keeps the stack's
            // attributes.
            head.Itemstack.Attributes.SetInt("durability", 42);

            Assert.True(host.Client.InputImpl.Press("visorhelmets:visor"));
            // The same slot now holds a stack of the opened variant; the toggle changes the item
            // in place and does not move the stack.
            Assert.Equal("game:helmet-plate-iron-opened", head.Itemstack.Collectible.Code.ToString());
            Assert.Equal(42, head.Itemstack.Attributes.GetInt("durability"));

            host.Client.InputImpl.Press("visorhelmets:visor");
            Assert.Equal("game:helmet-plate-iron-closed", head.Itemstack.Collectible.Code.ToString());
            // Each press plays one wearable sound on the server. Two presses leave exactly these
            // two sounds, in this order.
            Assert.Equal(new[] { "game:sounds/wearable/plate3.ogg", "game:sounds/wearable/plate4.ogg" }, host.Server.WorldImpl.Sounds);
        }

        [Fact]
        public void VKeyTellsThePlayerWhenThereIsNothingToToggle()
        {
            using var host = Start();
            // The first press comes with an empty head slot. The second comes with a helmet that
            // has no visor variant, and each press gives its own chat key.
            host.Client.InputImpl.Press("visorhelmets:visor");
            ServerHead(host).Itemstack = new ItemStack(Helmet(host.Server.WorldImpl, "leather", "brown", null));
            host.Client.InputImpl.Press("visorhelmets:visor");

            Assert.Equal(new[] { "visorhelmets:ingameerror-nohelmetinslot", "visorhelmets:ingameerror-novisorinslot" }, host.Client.ChatLines);
        }

        /// <summary>
        /// A closed visor gives 1, an opened one 0, and a visorless plate helmet 1. The antique
        /// bronze-damaged one gives 0.6 and leather gives 0. A vignetteIntensity attribute on the
        /// item replaces the closed value with 0.3.
        /// </summary>
        [Theory]
        [InlineData("plate", "iron", "closed", "{}", 1f)]
        [InlineData("plate", "iron", "closed", "{\"vignetteIntensity\": 0.3}", 0.3f)]
        [InlineData("plate", "iron", "opened", "{}", 0f)]
        [InlineData("plate", "iron", null, "{}", 1f)]
        [InlineData("antique", "bronze-damaged", null, "{}", 0.6f)]
        [InlineData("leather", "brown", null, "{}", 0f)]
        public void WornHelmetSetsTheVignette(string construction, string material, string visor, string attributes, float expected)
        {
            using var host = Start();
            Assert.Equal(expected, VignetteFor(host, Helmet(host.Client.WorldImpl, construction, material, visor, attributes)));
        }

        [Fact]
        public void SwappingAClosedVisorForAPlainHelmetClearsTheVignette()
        {
            using var host = Start();
            Assert.Equal(1f, VignetteFor(host, Helmet(host.Client.WorldImpl, "plate", "iron", "closed")));
            // Putting on a plain helmet brings the uniform back to 0 rather than keeping the last
            // helmet's value.
            Assert.Equal(0f, VignetteFor(host, Helmet(host.Client.WorldImpl, "leather", "brown", null)));
        }

        [Fact]
        public void ConfigLibSettingTurnsTheVignetteOff()
        {
            using var host = Start();
            // SetSetting returns true here, so the setting exists. After it, even a closed visor
            // leaves the uniform at 0.
            Assert.True(host.Client.ModLoader.GetModSystem<ConfigLibModSystem>().SetSetting("visorhelmets", "vignetteShaderEnabled", false));

            Assert.Equal(0f, VignetteFor(host, Helmet(host.Client.WorldImpl, "plate", "iron", "closed")));
        }

        [Fact]
        public void WithCombatOverhaulItsPatchesFallBackToTheHeadSlotOfAPlainInventory()
        {
            // Adding any mod under the id "combatoverhaulfork" makes the mod put Harmony prefixes,
            // owned by "visorhelmets", on OnClientRequest and HUDCheck.
            using var host = Start(h => h.AddMod(typeof(object).Assembly, "combatoverhaulfork"));
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(VisorActionsNetwork), "OnClientRequest")).Prefixes, p => p.owner == "visorhelmets");
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(VisorActionsNetwork), "HUDCheck")).Prefixes, p => p.owner == "visorhelmets");
            Helmet(host.Server.WorldImpl, "plate", "iron", "opened");
            ServerHead(host).Itemstack = new ItemStack(Helmet(host.Server.WorldImpl, "plate", "iron", "closed"));

            host.Client.InputImpl.Press("visorhelmets:visor");

            // The character inventory here is still the plain one, so the patched paths fall back
            // to head slot 12 for both the toggle and the vignette.
            Assert.Equal("game:helmet-plate-iron-opened", ServerHead(host).Itemstack.Collectible.Code.ToString());
            Assert.Equal(1f, VignetteFor(host, Helmet(host.Client.WorldImpl, "plate", "iron", "closed")));
        }

        /// <summary>The part started beside 060_CombatOverhaul, whose armour inventory is the players' character inventory.</summary>
        static GameHost StartWithCombatOverhaul() => Start(h => h.AddMod(typeof(CombatOverhaul.CombatOverhaulSystem).Assembly, Path.Combine(TestHost.RepoRoot, "060_CombatOverhaul")));

        /// <summary>
        /// Combat Overhaul's armour inventory maps each (layer, zone) pair to an index in the
        /// character inventory through IndexFromArmorType.
        /// </summary>
        static ItemSlot ArmorSlot(IPlayer player, ArmorLayers layer, DamageZone zone)
            => player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName)[ArmorInventory.IndexFromArmorType(layer, zone)];

        [Fact]
        public void WithCombatOverhaulVKeyTogglesTheFirstVisoredHelmetOfItsHelmetSlots()
        {
            using var host = StartWithCombatOverhaul();
            var vic = host.Server.World.PlayerByUid("uid-Vic");
            Helmet(host.Server.WorldImpl, "plate", "iron", "opened");
            // The outer head slot holds a leather helmet with no visor, and the middle face slot
            // holds a closed plate helmet.
            ArmorSlot(vic, ArmorLayers.Outer, DamageZone.Head).Itemstack = new ItemStack(Helmet(host.Server.WorldImpl, "leather", "brown", null));
            var face = ArmorSlot(vic, ArmorLayers.Middle, DamageZone.Face);
            face.Itemstack = new ItemStack(Helmet(host.Server.WorldImpl, "plate", "iron", "closed"));

            host.Client.InputImpl.Press("visorhelmets:visor");

            // The press skips the leather helmet and opens the face slot's helmet, leaving the
            // leather one unchanged.
            Assert.Equal("game:helmet-plate-iron-opened", face.Itemstack.Collectible.Code.ToString());
            Assert.Equal("game:helmet-leather-brown", ArmorSlot(vic, ArmorLayers.Outer, DamageZone.Head).Itemstack.Collectible.Code.ToString());
        }

        [Fact]
        public void WithCombatOverhaulTheFirstWornHelmetOfItsHelmetSlotsSetsTheVignette()
        {
            using var host = StartWithCombatOverhaul();
            var player = host.Client.WorldImpl.Player;
            // A closed visor worn in the middle neck slot is enough to give the full vignette of
            // 1.
            var neck = ArmorSlot(player, ArmorLayers.Middle, DamageZone.Neck);
            neck.Itemstack = new ItemStack(Helmet(host.Client.WorldImpl, "plate", "iron", "closed"));
            neck.MarkDirty();
            host.Tick(50);
            Assert.Equal(1f, ((ShaderAPI.ShaderProgram)host.Client.ShaderImpl.Programs["visoroverlay"]).Uniforms["percentZoomed"]);

            // Putting an opened helmet in the outer face slot drops the uniform to 0, so that slot
            // comes before the middle neck slot when the worn helmet is chosen.
            var outerFace = ArmorSlot(player, ArmorLayers.Outer, DamageZone.Face);
            outerFace.Itemstack = new ItemStack(Helmet(host.Client.WorldImpl, "plate", "iron", "opened"));
            outerFace.MarkDirty();
            host.Tick(50);
            Assert.Equal(0f, ((ShaderAPI.ShaderProgram)host.Client.ShaderImpl.Programs["visoroverlay"]).Uniforms["percentZoomed"]);
        }
    }
}
