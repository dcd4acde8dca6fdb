/*
 * Tests a mod that lowers the hunger rate, and with HydrateOrDie loaded also the thirst rate,
 * while a player sits on the floor or rides a configured mount. The host is kept in a field so
 * Dispose can dispose it and then remove the Harmony patches by id. StartWithHungryPlayer starts a
 * host, joins "Bob", and returns his hunger behavior for the saturation checks.
 */
using System;
using System.IO;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using RestfulSit;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P075
{
    /// <summary>The part never unpatches, so each test removes its patch by the harmony id (the mod id).</summary>
    public class P075RestfulSitTests : IDisposable
    {
        /// <summary>
        /// A minimal seat. Only its entity is set, and the entity's code is what gets matched
        /// against the configured mount codes.
        /// </summary>
        class P075Seat : IMountableSeat
        {
            public Entity Entity { get; set; }
        }

        GameHost host;

        public void Dispose()
        {
            host?.Dispose();
            new Harmony("075_restfulsit").UnpatchAll("075_restfulsit");
        }

        EntityBehaviorHunger StartWithHungryPlayer(out EntityPlayer player, Action<GameHost> beforeStart = null)
        {
            host = TestHost.Start(typeof(RestfulSitModSystem), "075_RestfulSit", beforeStart);
            player = host.Join("Bob").Entity;
            return player.GetBehavior<EntityBehaviorHunger>();
        }

        [Fact]
        public void SittingSlowsHungerUntilStandingUp()
        {
            var hunger = StartWithHungryPlayer(out var player);

            player.Controls.FloorSitting = true;
            host.Tick(1000);
            // Starting from 1500, one second of sitting costs 0.75 and the next second of standing
            // costs 1. The totals are 1500 - 0.75 and then 1500 - 1.75, which matches a rate of
            // 0.75 while sitting and 1 otherwise.
            Assert.Equal(1500 - 0.75f, hunger.Saturation, 3);

            player.Controls.FloorSitting = false;
            host.Tick(1000);
            Assert.Equal(1500 - 1.75f, hunger.Saturation, 3);
        }

        [Fact]
        public void OnlyConfiguredMountsRest()
        {
            StartWithHungryPlayer(out var player);
            var seat = new P075Seat { Entity = new EntityAgent { Code = new AssetLocation("game:raft") } };
            player.MountedOn = seat;

            // A raft matches no configured code, so the rate stays 1. The same seat renamed to
            // boat-sailed-oak is lowered to 0.75, as the default "boat-sailed-*" matches it.
            host.Tick(50);
            Assert.Equal(1f, player.Stats.GetBlended("hungerrate"));

            seat.Entity.Code = new AssetLocation("game:boat-sailed-oak");
            host.Tick(50);
            Assert.Equal(0.75f, player.Stats.GetBlended("hungerrate"));
        }

        [Fact]
        public void ThirstSlowsOnlyWithHydrateOrDie()
        {
            // A mod entry with ID "hydrateordiedrate" is added to the mod list before start. This
            // alone makes the thirst multiplier stat follow sitting: 0.75 while sitting, then 1.
            StartWithHungryPlayer(out var player, h => h.Server.ModLoaderImpl.ModList.Add(new Mod { Info = new ModInfo { ModID = "hydrateordiedrate" } }));
            player.Controls.FloorSitting = true;
            host.Tick(50);
            Assert.Equal(0.75f, player.Stats.GetBlended("HoD:ThirstRateMul"));

            player.Controls.FloorSitting = false;
            host.Tick(50);
            Assert.Equal(1f, player.Stats.GetBlended("HoD:ThirstRateMul"));
        }

        [Fact]
        public void DefaultMountCodesAreSeededOnce()
        {
            // The config file is written before start with the flag already false, so the custom
            // code list is loaded as it stands.
            host = TestHost.Start(typeof(RestfulSitModSystem), "075_RestfulSit", h =>
                File.WriteAllText(Path.Combine(h.Server.GetOrCreateDataPath("ModConfig"), "RestfulSitConfig.json"),
                    "{\"OneTimeGenerateDefaultMountCodes\": false, \"RestfulMountCodes\": [\"cart-*\"]}"));
            Assert.Equal(new[] { "cart-*" }, RestfulSitModSystem.Config.RestfulMountCodes);

            host.Dispose();
            host = TestHost.Start(typeof(RestfulSitModSystem), "075_RestfulSit");
            // A new host's stored config starts with "boat-sailed-*" and has the flag set to
            // false, so the defaults are written once and are not added again.
            var stored = JObject.Parse(File.ReadAllText(Path.Combine(host.DataPath, "ModConfig", "RestfulSitConfig.json")));
            Assert.Equal("boat-sailed-*", (string)stored["RestfulMountCodes"][0]);
            Assert.False((bool)stored["OneTimeGenerateDefaultMountCodes"]);
        }
    }
}
