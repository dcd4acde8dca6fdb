/*
 * Tests an instant pickup mod: a hotkey toggles a per-player flag kept in the watched attribute
 * "instantpickup:on", a Harmony transpiler patches the collect-entities tick, and a ModConfig json
 * sets the expiry time and whether sneaking is still needed. StartWithItem writes the config
 * before the host starts, joins a named player and spawns a stick three blocks east. Each test
 * then only presses the toggle, ticks and checks the flag, the chat lines or whether the stick
 * entity is still alive.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using InstantPickUp;
using Vintagestory.API.Common;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P035
{
    /// <summary>The toggle state is static and kept by player uid, so each test that toggles joins its own player.</summary>
    public class P035InstantPickUpTests
    {
        /// <summary>Starts with the config json (if any), joins a collecting player and drops a stick 3 blocks away.</summary>
        static GameHost StartWithItem(string name, string config, out EntityPlayer player, out EntityItem item)
        {
            var host = TestHost.Start(typeof(InstantPickUpModSystem), "035_InstantPickUp", h =>
            {
                // Runs in the host's setup callback, before the mod system starts, so the mod
                // finds the file when it loads; a null config leaves no file and the defaults
                // apply.
                if (config != null) File.WriteAllText(Path.Combine(h.Server.GetOrCreateDataPath("ModConfig"), "InstantPickup.json"), config);
            });
            player = host.Join(name).Entity;
            var stick = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stick") });
            // At three blocks away the stick is not collected without the toggle, as the first
            // pickup test shows by keeping it alive after a tick.
            item = (EntityItem)host.Server.World.SpawnItemEntity(new ItemStack(stick), player.ServerPos.XYZ.Add(3, 0, 0));
            return host;
        }

        [Fact]
        public void HotkeyTogglesServerStateAndTellsThePlayer()
        {
            using var host = TestHost.Start(typeof(InstantPickUpModSystem), "035_InstantPickUp");
            var bob = host.Join("Bob");

            Assert.True(host.Client.InputImpl.Press("instantpickup-toggle"));

            Assert.Contains("Instant pickup enabled.", host.Client.ChatLines);
            Assert.True(bob.Entity.WatchedAttributes.GetBool("instantpickup:on"));
        }

        [Fact]
        public void ServerStateReachesTheClientWhichAnnouncesOnlyAChange()
        {
            // With a one-second expiry the client sees the flag on after 100 ms and shows one
            // enabled line; after another 1000 ms it adds exactly one disabled line, so it
            // announces a change and not every sync.
            using var host = StartWithItem("Ann", "{\"AutoDisableSeconds\": 1}", out _, out _);
            host.Client.InputImpl.Press("instantpickup-toggle");
            host.Tick(100);
            Assert.True(host.Client.WorldImpl.Player.Entity.WatchedAttributes.GetBool("instantpickup:on"));
            Assert.Equal(new[] { "Instant pickup enabled." }, host.Client.ChatLines);

            host.Tick(1000);
            Assert.Equal(new[] { "Instant pickup enabled.", "Instant pickup disabled." }, host.Client.ChatLines);
        }

        [Fact]
        public void ToggledPlayerCollectsFreshItemsWithinWideRadiusWithoutSneaking()
        {
            using var host = StartWithItem("Cid", null, out var player, out var item);
            // Checks that a transpiler on EntityBehaviorCollectEntities.OnGameTick is registered
            // under the mod's Harmony id.
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(EntityBehaviorCollectEntities), "OnGameTick")).Transpilers, p => p.owner == "com.lansatia.instantpickup");

            host.Tick(50);
            Assert.True(item.Alive);

            host.Client.InputImpl.Press("instantpickup-toggle");
            host.Tick(50);

            Assert.False(item.Alive);
            // The null-conditional makes an empty first hotbar slot fail the equality instead of
            // throwing.
            Assert.Equal("stick", player.Player.InventoryManager.GetHotbarInventory()[0].Itemstack?.Collectible.Code.Path);
        }

        [Fact]
        public void KeptSneakRequirementStillNeedsSneak()
        {
            using var host = StartWithItem("Dan", "{\"DisableSneakRequirement\": false}", out var player, out var item);
            host.Client.InputImpl.Press("instantpickup-toggle");

            host.Tick(50);
            Assert.True(item.Alive);
            player.Controls.Sneak = true;
            host.Tick(50);
            Assert.False(item.Alive);
        }

        [Fact]
        public void ToggleExpiresAfterConfiguredSeconds()
        {
            using var host = StartWithItem("Eve", "{\"AutoDisableSeconds\": 2}", out var player, out var item);
            item.ServerPos.SetPos(player.ServerPos.XYZ.Add(20, 0, 0));
            host.Client.InputImpl.Press("instantpickup-toggle");

            // 1900 ms leaves the flag on and the next 100 ms, reaching the 2 seconds, turns it
            // off, so the expiry is checked to within one tick.
            host.Tick(1900);
            Assert.True(player.WatchedAttributes.GetBool("instantpickup:on"));
            host.Tick(100);
            Assert.False(player.WatchedAttributes.GetBool("instantpickup:on"));
        }

        [Fact]
        public void AConfigFileWithASyntaxSlipIsKeptAsTheUserWroteIt()
        {
            // The trailing comma makes the json invalid; the test expects the file to stay byte
            // for byte as written rather than be replaced with defaults.
            const string slip = "{\"AutoDisableSeconds\": 2,}";
            using var host = StartWithItem("Fay", slip, out _, out _);
            Assert.Equal(slip, File.ReadAllText(Path.Combine(host.Server.GetOrCreateDataPath("ModConfig"), "InstantPickup.json")));
        }
    }
}
