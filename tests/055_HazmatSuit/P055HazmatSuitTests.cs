/*
 * Tests the hazmat suit item and its config on a test host with one joined player, "Suit". Pieces
 * are built from the registered ItemWearableHazmatSuit class and worn in the server player's
 * character inventory with a set "powerHours" charge. The tests then read charge tiers, the
 * temporal stability hook, the entity light, walk speed and blended stats. Config tests write
 * hazmatsuitconfig.json in the start callback and check the clamped file, the world config and the
 * static values.
 */
using System;
using System.IO;
using System.Text;
using HazmatSuit;
using HazmatSuit.Config;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P055
{
    public class P055HazmatSuitTests
    {
        /// <summary>
        /// Name under which the test host finds this part.
        /// </summary>
        const string Part = "055_HazmatSuit";

        static GameHost Start(Action<GameHost> beforeStart = null)
        {
            // beforeStart runs before the mods load, which is where the config tests write their
            // file.
            var host = TestHost.Start(typeof(ItemWearableHazmatSuit), Part, beforeStart);
            host.Join("Suit");
            return host;
        }

        /// <summary>A suit piece made from the registered item class, e.g. "armor-head-hazmat".</summary>
        static ItemWearableHazmatSuit Piece(WorldImpl world, ICoreAPI api, string path)
        {
            // The piece is created from the class the mod registered rather than with new, then
            // given its code and added to the server world.
            var item = (ItemWearableHazmatSuit)Activator.CreateInstance(((CoreAPIBase)api).Registered.GetItemClass("ItemWearableHazmatSuit"));
            item.Code = new AssetLocation("hazmatsuit", path);
            return world.AddItem(item);
        }

        /// <summary>Wears the piece on the server player with the given charge.</summary>
        static void Wear(GameHost host, string path, int slot, double powerHours)
        {
            // The tests use slots 0, 1 and 2 for the head, body and legs pieces.
            var stack = new ItemStack(Piece(host.Server.WorldImpl, host.Server, path));
            stack.Attributes.SetDouble("powerHours", powerHours);
            Player(host).InventoryManager.GetOwnInventory("character")[slot].Itemstack = stack;
        }

        /// <summary>
        /// The server player's UID is "uid-" plus the name given to Join.
        /// </summary>
        static IPlayer Player(GameHost host) => host.Server.World.PlayerByUid("uid-Suit");

        [Fact]
        public void ChargeTiersAndTooltipFollowTheConfiguredCapacity()
        {
            using var host = Start();
            var head = Piece(host.Server.WorldImpl, host.Server, "armor-head-hazmat");
            var stack = new ItemStack(head);

            // With the default 48-hour capacity, 13 hours is powered and 12 is low. Taking away 20
            // more clamps the charge at 0, which is dead and unpowered.
            head.AddPowerHours(stack, 13);
            Assert.Equal("powered", head.GetPowerVariant(stack));
            head.AddPowerHours(stack, -1);
            Assert.Equal("low", head.GetPowerVariant(stack));
            head.AddPowerHours(stack, -20);
            Assert.Equal(0, head.GetPowerHours(stack));
            Assert.False(head.HasPower(stack));
            Assert.Equal("dead", head.GetPowerVariant(stack));
            Assert.Equal(48, ItemWearableHazmatSuit.GetMaxPowerHours(stack));

            // At 12 hours the tooltip shows two lines, the low-power warning and the remaining
            // charge, as language keys.
            head.SetPowerHours(stack, 12);
            var dsc = new StringBuilder();
            head.GetHeldItemInfo(new DummySlot(stack), dsc, host.Server.World, false);
            Assert.Equal(new[] { "hazmatsuit:visor-low-power", "hazmatsuit:power-remaining" }, dsc.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void ItemChargeCapacityOverridesTheConfig()
        {
            using var host = Start();
            var item = (ItemWearableHazmatSuit)Activator.CreateInstance(host.Server.Registered.GetItemClass("ItemWearableHazmatSuit"));
            item.Code = new AssetLocation("hazmatsuit", "armor-body-enhanced");
            // A ChargeCapacity attribute on the item wins over the config, making the maximum 96.
            // Then 24 of 96 counts as low, just as 12 of 48 does.
            item.Attributes = new Vintagestory.API.Datastructures.JsonObject(JToken.Parse("{ ChargeCapacity: 96 }"));
            host.Server.WorldImpl.AddItem(item);
            var stack = new ItemStack(item);
            stack.Attributes.SetDouble("powerHours", 24);

            Assert.Equal(96, ItemWearableHazmatSuit.GetMaxPowerHours(stack));
            Assert.Equal("low", item.GetPowerVariant(stack));
        }

        [Fact]
        public void PoweredPiecesCutTemporalStabilityLossByTheirShares()
        {
            using var host = Start();
            var entity = Player(host).Entity;
            // The behaviour is built directly on the player entity. Writing OwnStability goes
            // through the suit's hook, so each assignment below is one change to be filtered.
            var stability = new EntityBehaviorTemporalStabilityAffected(entity);
            stability.OwnStability = 0.8;

            // Unprotected, a drop from 0.8 to 0.7 is kept as it is.
            stability.OwnStability = 0.7;
            Assert.Equal(0.7, stability.OwnStability, 6);

            // With powered body and legs, the drop from 0.7 to 0.6 shrinks from 0.1 to 0.02. These
            // two pieces together cut 80% of the loss.
            Wear(host, "armor-body-hazmat", 1, 5);
            Wear(host, "armor-legs-hazmat", 2, 5);
            stability.OwnStability = 0.6;
            Assert.Equal(0.68, stability.OwnStability, 6);

            // Recovery passes unchanged; a powered helmet completes full protection.
            stability.OwnStability = 0.9;
            Assert.Equal(0.9, stability.OwnStability, 6);
            Wear(host, "armor-head-hazmat", 0, 5);
            // A drop from 0.9 all the way to 0.1 leaves the value at 0.9.
            stability.OwnStability = 0.1;
            Assert.Equal(0.9, stability.OwnStability, 6);
        }

        [Fact]
        public void PoweredVisorLightsThePlayerWithTheConfiguredHue()
        {
            // The config sets hue 99 and saturation 5, which the visor light uses once the helmet
            // has charge.
            using var host = Start(h =>
            {
                Directory.CreateDirectory(GamePaths.ModConfig);
                File.WriteAllText(Path.Combine(GamePaths.ModConfig, "hazmatsuitconfig.json"), "{ HazmatSuitLightHsvHue: 99, HazmatSuitLightHsvSaturation: 5 }");
            });
            var entity = Player(host).Entity;
            Assert.Null(entity.LightHsv);

            // A helmet with 0 hours gives no light. With 1 hour the entity carries the configured
            // light.
            Wear(host, "armor-head-hazmat", 0, 0);
            Assert.Null(entity.LightHsv);
            Wear(host, "armor-head-hazmat", 0, 1);
            Assert.Equal(new byte[] { 54, 5, 18 }, entity.LightHsv);
        }

        [Fact]
        public void ABrighterHeldLightWinsOverTheVisorWhateverTheOtherHandHolds()
        {
            using var host = Start();
            var entity = Player(host).Entity;
            Wear(host, "armor-head-hazmat", 0, 1);
            // With a lantern in the active hotbar slot and an ember in the left hand, the visor
            // light is not applied, so LightHsv stays null.
            var lantern = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:lantern"), LightHsv = new byte[] { 7, 4, 20 } });
            var ember = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:ember"), LightHsv = new byte[] { 4, 4, 5 } });
            Player(host).InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(lantern);
            entity.LeftHandItemSlot = new DummySlot(new ItemStack(ember));

            Assert.Null(entity.LightHsv);
        }

        [Fact]
        public void UnpoweredPiecesSlowAndWeakenThePlayer()
        {
            using var host = Start();
            var entity = Player(host).Entity;
            // Legs and head have 0 hours and the body has 3. Walk speed drops to 0.7, healing to
            // 0.5 and hunger rises to 1.5, while ranged accuracy stays 1.
            Wear(host, "armor-legs-hazmat", 2, 0);
            Wear(host, "armor-body-hazmat", 1, 3);
            Wear(host, "armor-head-hazmat", 0, 0);

            Assert.Equal(0.7, entity.GetWalkSpeedMultiplier(), 6);
            // Stats are checked after a second of ticks, while walk speed is read at once.
            host.Tick(1000);
            Assert.Equal(1, entity.Stats.GetBlended("rangedWeaponsAcc"), 6);
            Assert.Equal(0.5, entity.Stats.GetBlended("healingeffectivness"), 6);
            Assert.Equal(1.5, entity.Stats.GetBlended("hungerrate"), 6);

            // With only the body empty, walk speed and hunger go back to 1 and ranged accuracy
            // drops to 0.7.
            Wear(host, "armor-legs-hazmat", 2, 3);
            Wear(host, "armor-body-hazmat", 1, 0);
            Wear(host, "armor-head-hazmat", 0, 3);
            Assert.Equal(1, entity.GetWalkSpeedMultiplier(), 6);
            host.Tick(1000);
            Assert.Equal(0.7, entity.Stats.GetBlended("rangedWeaponsAcc"), 6);
            Assert.Equal(1, entity.Stats.GetBlended("hungerrate"), 6);
        }

        [Fact]
        public void PublishedPenaltiesReplaceTheDefaults()
        {
            using var host = Start(h =>
            {
                Directory.CreateDirectory(GamePaths.ModConfig);
                // Each configured penalty is added to a base of 1. Walk -0.5 gives 0.5, accuracy
                // -0.1 gives 0.9, speed -0.4 gives 0.6, healing -0.2 gives 0.8 and hunger 0.25
                // gives 1.25.
                File.WriteAllText(Path.Combine(GamePaths.ModConfig, "hazmatsuitconfig.json"), "{ HazmatSuitWalkSpeed: -0.5, HazmatRangedWeaponAccuracy: -0.1, HazmatSuitRangedWeaponSpeed: -0.4, HazmatSuitHealingEffectivness: -0.2, HazmatSuitHungerRate: 0.25 }");
            });
            var entity = Player(host).Entity;
            Wear(host, "armor-legs-hazmat", 2, 0);
            Wear(host, "armor-body-hazmat", 1, 0);
            Wear(host, "armor-head-hazmat", 0, 0);

            Assert.Equal(0.5, entity.GetWalkSpeedMultiplier(), 6);
            host.Tick(1000);
            Assert.Equal(0.9, entity.Stats.GetBlended("rangedWeaponsAcc"), 6);
            Assert.Equal(0.6, entity.Stats.GetBlended("rangedWeaponsSpeed"), 6);
            Assert.Equal(0.8, entity.Stats.GetBlended("healingeffectivness"), 6);
            Assert.Equal(1.25, entity.Stats.GetBlended("hungerrate"), 6);
        }

        [Fact]
        public void VariantFollowsTheChargeAndKeepsTheAttributes()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var unpowered = Piece(world, host.Server, "armor-body-hazmat-unpowered");
            // The powered variant is registered as well, so the swap below has an item to turn
            // into.
            Piece(world, host.Server, "armor-body-hazmat-powered");
            var slot = new DummySlot(new ItemStack(unpowered));
            slot.Itemstack.Attributes.SetDouble("powerHours", 5);

            // With 5 hours the unpowered piece becomes the powered one and keeps its powerHours. A
            // second call leaves it as it is, and at 0 hours it turns back.
            unpowered.UpdateItemVariant(slot, true);
            Assert.Equal("armor-body-hazmat-powered", slot.Itemstack.Collectible.Code.Path);
            Assert.Equal(5, unpowered.GetPowerHours(slot.Itemstack));

            unpowered.UpdateItemVariant(slot, true);
            Assert.Equal("armor-body-hazmat-powered", slot.Itemstack.Collectible.Code.Path);
            unpowered.SetPowerHours(slot.Itemstack, 0);
            unpowered.UpdateItemVariant(slot, true);
            Assert.Equal("armor-body-hazmat-unpowered", slot.Itemstack.Collectible.Code.Path);
        }

        [Fact]
        public void GlowTextureOfSuitShapesIsHandedOutAsACopy()
        {
            using var host = Start();
            // A game-domain glow texture is handed out as the same object on each lookup. Once a
            // hazmatsuit texture is present, the glow lookup returns a new object, while the suit
            // texture itself stays shared.
            var source = new ShapeTextureSource();
            source.textures["rustyglow"] = new CompositeTexture(new AssetLocation("game:block/glow"));
            var shared = source["rustyglow"];
            Assert.Same(shared, source["rustyglow"]);

            source.textures["suit"] = new CompositeTexture(new AssetLocation("hazmatsuit:item/suit"));
            Assert.NotSame(shared, source["rustyglow"]);
            Assert.Same(source["suit"], source["suit"]);
        }

        [Fact]
        public void ConfigIsClampedRewrittenAndPublishedToBothSides()
        {
            using var host = Start(h =>
            {
                Directory.CreateDirectory(GamePaths.ModConfig);
                // Durability 1200 is clamped to 1000 and saturation 0 is raised to 2 in the
                // rewritten file. Protection 0.456 is published rounded to 0.46, and capacity 24
                // reaches the world config and the static maximum.
                File.WriteAllText(Path.Combine(GamePaths.ModConfig, "hazmatsuitconfig.json"), "{ HazmatSuitheadDurability: 1200, HazmatSuitRelativeProtection: 0.456, HazmatSuitSetChargeCapacity: 24, HazmatSuitLightHsvSaturation: 0 }");
            });

            var file = JObject.Parse(File.ReadAllText(Path.Combine(GamePaths.ModConfig, "hazmatsuitconfig.json")));
            Assert.Equal(1000, (float)file["HazmatSuitheadDurability"]);
            Assert.Equal(2, (int)file["HazmatSuitLightHsvSaturation"]);
            Assert.Equal(0.46f, host.Server.World.Config.GetFloat("HazmatSuitRelativeProtection"));
            Assert.Equal(24, host.Server.World.Config.GetInt("HazmatSuitSetChargeCapacity"));
            Assert.Equal(2, HazmatSuitConfig.Current.HazmatSuitLightHsvSaturation);
            Assert.Equal(24, ItemWearableHazmatSuit.ConfigMaxPowerHours);
        }
    }
}
