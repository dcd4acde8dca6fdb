/*
 * Tests a combat mod's armour and gear inventory, its asset and mod-id compatibility and some of
 * its combat helpers, run inside a test host. Start loads the mod, optionally beside plug-in mods
 * loaded from a folder named after each given type's assembly, and joins the player Knight.
 * Several tests reach internal static helpers by type and method name through Call, so their
 * signatures must match the arguments passed. With PlayerInventoryLib loaded the character
 * inventory is a CharacterInventory built from registered slots; without it, or with the extended
 * inventory turned off, players wear the mod's ArmorInventory. The remaining tests cover legacy
 * mod ids and asset folders, potion effects, impale positioning and projectile trails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alchemy.Behavior;
using Alchemy.Utility;
using CombatOverhaul;
using CombatOverhaul.Armor;
using CombatOverhaul.DamageSystems;
using CombatOverhaul.RangedSystems;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using OpenTK.Mathematics;
using PlayerInventoryLib;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P060
{
    public class P060CombatOverhaulTests
    {
        const string Part = "060_CombatOverhaul";

        /// <summary>The part started beside the given outside plug-in stand-ins, with player Knight joined.</summary>
        static GameHost Start(params Type[] plugins)
        {
            // The configure callback runs before the host starts, so the plug-in mods are present
            // when the mod system loads.
            var host = TestHost.Start(typeof(CombatOverhaulSystem), Part, h =>
            {
                foreach (var plugin in plugins) h.AddMod(plugin.Assembly, Path.Combine(TestHost.RepoRoot, "stubs", plugin.Assembly.GetName().Name));
            });
            host.Join("Knight");
            return host;
        }

        /// <summary>
        /// Looks the joined player up by the uid formed from the name passed to Join in Start.
        /// </summary>
        static IServerPlayerLike Knight(GameHost host) => new IServerPlayerLike(host.Server.World.PlayerByUid("uid-Knight"));

        /// <summary>The player and its own inventories on the server.</summary>
        record IServerPlayerLike(IPlayer Player)
        {
            public EntityPlayer Entity => Player.Entity;
            public ItemSlot Hotbar(int i) => Player.InventoryManager.GetHotbarInventory()[i];
        }

        /// <summary>The player's character inventory, which PlayerInventoryLib builds from the registered slots.</summary>
        static CharacterInventory PlayerInventoryLibInventory(IPlayer player)
            => Assert.IsType<CharacterInventory>(player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName));

        /// <summary>
        /// Builds an item whose only collectible behaviour is an ArmorBehavior set up from the
        /// given JSON, which lists layers, zones and optional resists.
        /// </summary>
        static Item Armor(GameHost host, string code, string json)
        {
            var item = new Item { Code = new AssetLocation(code) };
            var behavior = new ArmorBehavior(item);
            behavior.Initialize(new JsonObject(JToken.Parse(json)));
            item.CollectibleBehaviors = new CollectibleBehavior[] { behavior };
            return host.Server.WorldImpl.AddItem(item);
        }

        /// <summary>Calls a static method of the part's internal helper classes.</summary>
        static T Call<T>(string type, string method, params object[] args)
            => (T)AccessTools.TypeByName(type).GetMethods().Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(null, args);

        const string Compat = "CombatOverhaul.Armor.PlayerInventoryLibCompatibility";
        const string Impale = "CombatOverhaul.MeleeSystems.ImpalePositioning";

        /// <summary>Armour whose own class gives its type and resists.</summary>
        class P060ArmorItem : Item, IArmor
        {
            public ArmorType ArmorType { get; set; }
            public DamageResistData Resists { get; set; } = DamageResistData.Empty;
        }

        [Fact]
        public void ArmorAndGearSlotsAndIconsAreRegisteredWithPlayerInventoryLib()
        {
            using var host = Start(typeof(CharacterSlotsSystem));
            var slots = host.Server.ModLoader.GetModSystem<CharacterSlotsSystem>();

            // The armour and gear groups are registered in this order with PlayerInventoryLib.
            Assert.True(slots.Ready);
            Assert.Equal(new[] { "combatoverhaul:armor", "combatoverhaul:gear" }, slots.Groups.Keys);
            // 24 armour slots and 17 gear slots make the 41 registered slots counted in the
            // inventory below.
            Assert.Equal(24, slots.Slots.Keys.Count(k => k.StartsWith("combatoverhaul:armor-")));
            Assert.Equal(17, slots.Slots.Keys.Count(k => k.StartsWith("combatoverhaul:gear-")));
            Assert.Equal("armorbody", slots.Slots["combatoverhaul:armor-outer-hands"].Icon);
            Assert.Equal(7, host.Client.ModLoader.GetModSystem<PlayerInventoryLibSystem>().SlotIcons.Count);
            var inv = PlayerInventoryLibInventory(Knight(host).Player);
            // The host's slot per dress type at its index, then the registered slots.
            Assert.Equal(15 + 41, inv.Count);
            Assert.Equal(EnumCharacterDressType.Head, ((ItemSlotCharacter)inv[(int)EnumCharacterDressType.Head]).Type);
            Assert.Equal("combatoverhaul:armor-skin-head", ((PlayerInventorySlot)inv[15]).SlotId);
            Assert.NotNull(inv.GetSlot("combatoverhaul:gear-addBackpack4"));
        }

        [Theory]
        [InlineData("{ ArmorSystemEnabled: false }", false, 17)]
        [InlineData("{ ExtendedCharacterInventory: false }", true, 0)]
        public void ConfigFlagsTurnOffTheArmorOrTheWholeExtendedInventory(string config, bool wearsArmorInventory, int gearSlots)
        {
            // Writes the config file before the host starts, so the mod reads it while loading.
            using var host = TestHost.Start(typeof(CombatOverhaulSystem), Part, h =>
            {
                h.AddMod(typeof(CharacterSlotsSystem).Assembly, Path.Combine(TestHost.RepoRoot, "stubs", "PlayerInventoryLib"));
                Directory.CreateDirectory(Path.Combine(h.DataPath, "ModConfig"));
                File.WriteAllText(Path.Combine(h.DataPath, "ModConfig", CombatOverhaulSystem.ConfigFile), config);
            });
            host.Join("Knight");
            var slots = host.Server.ModLoader.GetModSystem<CharacterSlotsSystem>();

            // Both flags leave out every armour slot, but only turning off ArmorSystemEnabled
            // keeps the 17 gear slots.
            Assert.DoesNotContain(slots.Slots.Keys, k => k.StartsWith("combatoverhaul:armor-"));
            Assert.Equal(gearSlots, slots.Slots.Keys.Count(k => k.StartsWith("combatoverhaul:gear-")));
            // With the extended inventory off the player wears the ArmorInventory even while
            // PlayerInventoryLib is loaded; with armour off it does not.
            Assert.Equal(wearsArmorInventory, Knight(host).Player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName) is ArmorInventory);
        }

        [Fact]
        public void CoSlotsOnlyFitMatchingArmorAndGearWithoutOverlap()
        {
            using var host = Start(typeof(CharacterSlotsSystem));
            var inv = PlayerInventoryLibInventory(Knight(host).Player);
            var coat = new ItemStack(Armor(host, "game:coat", "{ layers: ['Outer'], zones: ['Torso', 'Arms'] }"));
            var vest = new ItemStack(Armor(host, "game:vest", "{ layers: ['Outer'], zones: ['Torso'] }"));
            var stick = new ItemStack(host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stick") }));
            var bag = new ItemStack(host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:bag"), Attributes = new JsonObject(JToken.Parse("{ gearType: 'miscgear' }")) }));

            // A coat covering torso and arms fits an outer torso slot but not a skin slot, and a
            // plain stick fits no armour slot.
            Assert.True(inv.GetSlot("combatoverhaul:armor-outer-torso").FitsSlot(coat));
            Assert.False(inv.GetSlot("combatoverhaul:armor-skin-torso").FitsSlot(coat));
            Assert.False(inv.GetSlot("combatoverhaul:armor-outer-torso").FitsSlot(stick));
            // Gear slots match the item's gearType attribute, so a miscgear bag fits a numbered
            // miscgear slot but not the back slot.
            Assert.True(inv.GetSlot("combatoverhaul:gear-miscgear2").FitsSlot(bag));
            Assert.False(inv.GetSlot("combatoverhaul:gear-backgear").FitsSlot(bag));

            // Once the coat is worn in the arms slot it also covers the torso, so a vest no longer
            // fits the outer torso slot, while the coat still fits its own slot.
            inv.GetSlot("combatoverhaul:armor-outer-arms").Itemstack = coat;
            Assert.False(inv.GetSlot("combatoverhaul:armor-outer-torso").FitsSlot(vest));
            Assert.True(inv.GetSlot("combatoverhaul:armor-outer-arms").FitsSlot(coat));
        }

        [Fact]
        public void EquippingArmorSwapsOutOverlappingPiecesAndListsOuterFirst()
        {
            using var host = Start(typeof(CharacterSlotsSystem));
            var knight = Knight(host);
            var inv = PlayerInventoryLibInventory(knight.Player);
            var vest = host.Server.WorldImpl.AddItem(new P060ArmorItem { Code = new AssetLocation("game:vest"), ArmorType = new ArmorType(ArmorLayers.Outer, DamageZone.Torso), Resists = new DamageResistData(new Dictionary<EnumDamageType, float> { [EnumDamageType.PiercingAttack] = 0.2f }, new Dictionary<EnumDamageType, float> { [EnumDamageType.PiercingAttack] = 2 }) });
            var coat = Armor(host, "game:coat", "{ layers: ['Outer'], zones: ['Torso', 'Arms'], resists: { PiercingAttack: 0.4 } }");
            var shirt = Armor(host, "game:shirt", "{ layers: ['Skin'], zones: ['Torso'] }");

            knight.Hotbar(0).Itemstack = new ItemStack(vest);
            // The mod's equip helper is called with the armour type the item covers, and it
            // reports success.
            Assert.True(Call<bool>(Compat, "TryEquipArmor", knight.Hotbar(0), knight.Entity, knight.Player, new ArmorType(ArmorLayers.Outer, DamageZone.Torso)));
            knight.Hotbar(0).Itemstack = new ItemStack(shirt);
            Call<bool>(Compat, "TryEquipArmor", knight.Hotbar(0), knight.Entity, knight.Player, new ArmorType(ArmorLayers.Skin, DamageZone.Torso));
            // For one zone, worn pieces are listed outer layer first, here the vest before the
            // shirt.
            Assert.Equal(new[] { "game:vest", "game:shirt" }, Call<IEnumerable<ItemSlot>>(Compat, "GetNotEmptyArmorSlots", knight.Player, DamageZone.Torso).Select(s => s.Itemstack.Collectible.Code.ToString()));
            // The wearable list's order is not part of the rule, so it is sorted before comparing.
            Assert.Equal(new[] { "game:shirt", "game:vest" }, Call<IEnumerable<ItemSlot>>(Compat, "GetWearableSlots", knight.Entity).Select(s => s.Itemstack.Collectible.Code.ToString()).OrderBy(c => c));

            var worn = inv.GetSlot("combatoverhaul:armor-outer-torso");
            // Setting the protection multiplier to 1.5 on the worn vest scales both its values:
            // 0.2 piercing resist becomes 0.3 and 2 flat reduction becomes 3.
            worn.Itemstack.Attributes.SetFloat(QuenchableStatUtil.ProtectionMultiplierAttribute, 1.5f);
            var resists = Call<DamageResistData>(Compat, "GetResists", worn, DamageZone.Torso);
            Assert.Equal(0.3f, resists.Resists[EnumDamageType.PiercingAttack], 4);
            Assert.Equal(3f, resists.FlatDamageReduction[EnumDamageType.PiercingAttack], 4);

            knight.Hotbar(0).Itemstack = new ItemStack(coat);
            // The coat covers torso and arms, so it displaces the vest from the outer torso slot.
            Call<bool>(Compat, "TryEquipArmor", knight.Hotbar(0), knight.Entity, knight.Player, new ArmorType(ArmorLayers.Outer, DamageZone.Torso | DamageZone.Arms));
            Assert.Equal("game:coat", worn.Itemstack.Collectible.Code.ToString());
            // The displaced vest goes back to the player, in the first or second hotbar slot
            // depending on which one is free.
            Assert.Equal("game:vest", knight.Hotbar(0).Itemstack?.Collectible.Code.ToString() ?? knight.Hotbar(1).Itemstack.Collectible.Code.ToString());
            // The coat's protection comes from its armour behaviour.
            Assert.Equal(0.4f, Call<DamageResistData>(Compat, "GetResists", worn, DamageZone.Torso).Resists[EnumDamageType.PiercingAttack], 4);
        }

        [Fact]
        public void PlayersWearTheArmorInventoryWhichSwapsOverlappingPiecesAndListsAZoneOuterFirst()
        {
            // No PlayerInventoryLib is loaded, so the character inventory must be the mod's
            // ArmorInventory.
            using var host = Start();
            var knight = Knight(host);
            var inv = Assert.IsType<ArmorInventory>(knight.Player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName));
            var helmet = host.Server.WorldImpl.AddItem(new P060ArmorItem { Code = new AssetLocation("game:helmet"), ArmorType = new ArmorType(ArmorLayers.Outer, DamageZone.Head | DamageZone.Face), Resists = new DamageResistData(new Dictionary<EnumDamageType, float> { [EnumDamageType.BluntAttack] = 0.5f }, new Dictionary<EnumDamageType, float>()) });
            var cap = Armor(host, "game:cap", "{ layers: ['Skin'], zones: ['Head'] }");
            var visor = Armor(host, "game:visor", "{ layers: ['Outer'], zones: ['Face'] }");
            bool Equip(Item item, ArmorType type)
            {
                knight.Hotbar(0).Itemstack = new ItemStack(item);
                return Call<bool>(Compat, "TryEquipArmor", knight.Hotbar(0), knight.Entity, knight.Player, type);
            }

            Assert.True(Equip(cap, new ArmorType(ArmorLayers.Skin, DamageZone.Head)));
            Assert.True(Equip(helmet, new ArmorType(ArmorLayers.Outer, DamageZone.Head | DamageZone.Face)));
            var worn = Call<IEnumerable<ItemSlot>>(Compat, "GetNotEmptyArmorSlots", knight.Player, DamageZone.Head).ToList();
            Assert.Equal(new[] { "game:helmet", "game:cap" }, worn.Select(s => s.Itemstack.Collectible.Code.ToString()));
            // The listed outer slot is the same slot object the inventory holds at the index
            // IndexFromArmorType gives for outer head.
            Assert.Same(inv[ArmorInventory.IndexFromArmorType(ArmorLayers.Outer, DamageZone.Head)], worn[0]);
            worn[0].Itemstack.Attributes.SetFloat(QuenchableStatUtil.ProtectionMultiplierAttribute, 1.5f);
            // The helmet's 0.5 blunt resist times the 1.5 multiplier gives 0.75.
            Assert.Equal(0.75f, Call<DamageResistData>(Compat, "GetResists", worn[0], DamageZone.Head).Resists[EnumDamageType.BluntAttack], 4);

            // The visor only shares the face zone with the helmet, yet equipping it removes the
            // whole helmet, so the head list keeps only the cap.
            Assert.True(Equip(visor, new ArmorType(ArmorLayers.Outer, DamageZone.Face)));
            Assert.Equal(new[] { "game:cap" }, Call<IEnumerable<ItemSlot>>(Compat, "GetNotEmptyArmorSlots", knight.Player, DamageZone.Head).Select(s => s.Itemstack.Collectible.Code.ToString()));
            Assert.Equal("game:helmet", knight.Hotbar(0).Itemstack?.Collectible.Code.ToString() ?? knight.Hotbar(1).Itemstack.Collectible.Code.ToString());
        }

        [Fact]
        public void LegacyModIdsResolveToTheFork()
        {
            using var host = Start();
            var loader = host.Server.ModLoaderImpl;

            // The legacy id resolves to the same mod object as the fork's id and counts as
            // enabled, while the other legacy id does not and an unknown id gives null.
            Assert.Same(loader.GetMod("combatoverhaulfork"), loader.GetMod("combatoverhaul"));
            Assert.True(loader.IsModEnabled("combatoverhaul"));
            Assert.False(loader.IsModEnabled("overhaullib"));
            Assert.Null(loader.GetMod("somethingelse"));
        }

        [Fact]
        public void LegacyCompatibilityFoldersLoadAsNormalAssetsUnlessAlreadyPresent()
        {
            using var host = Start();
            var root = Path.Combine(host.DataPath, "p060assets");
            // Writes an empty JSON file at a path below the temporary root, creating its folders
            // first.
            void Write(string path) { Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, path))); File.WriteAllText(Path.Combine(root, path), "{}"); }
            Write("combatoverhaul/shapes/item/sword.json");
            Write("combatoverhaul/shapes/item/bow.json");
            Write("combatoverhaul/compatibility/overhaullib/shapes/item/Bow.json");
            Write("combatoverhaul/compatibility/overhaullib/shapes/item/spear.json");
            // A file whose name starts with a dot, placed in a compatibility folder.
            Write("combatoverhaul/compatibility/combatoverhaul/shapes/item/.hidden.json");

            var origin = new FolderOrigin(root);
            var folderAssets = origin.GetAssets(new AssetCategory("shapes"));
            // Spear is added from the compatibility folder, the capitalised bow does not add a
            // second bow beside the one already present, and the dot-named file is not listed.
            Assert.Equal(new[] { "combatoverhaul:shapes/item/bow.json", "combatoverhaul:shapes/item/spear.json", "combatoverhaul:shapes/item/sword.json" }, folderAssets.Select(a => a.Location.ToString()).OrderBy(s => s));
            // Reads the origin's private lookup to check that the spear's location points to the
            // compatibility file on disk.
            var lookup = AccessTools.FieldRefAccess<FolderOrigin, Dictionary<AssetLocation, string>>("_fileLookup")(origin);
            Assert.EndsWith("spear.json", lookup[new AssetLocation("combatoverhaul:shapes/item/spear.json")]);

            var pathAssets = new PathOrigin("combatoverhaul", Path.Combine(root, "combatoverhaul")).GetAssets(new AssetCategory("shapes"), false);
            var spear = (Asset)pathAssets.Single(a => a.Location.Path.EndsWith("spear.json"));
            // The path origin keeps the compatibility folder in the relative file path and does
            // not load the data yet.
            Assert.Equal("compatibility/overhaullib/shapes/item/spear.json", spear.FilePath);
            Assert.Null(spear.Data);
            // The stored path keeps the file name's case, so the file is found on disk.
            Write("combatoverhaul/compatibility/overhaullib/textures/item/Axe.png");
            // The texture is the only asset in that category, so Single finds the Axe.png just
            // written.
            var axe = (Asset)new PathOrigin("combatoverhaul", Path.Combine(root, "combatoverhaul")).GetAssets(new AssetCategory("textures"), false).Single();
            Assert.Equal("compatibility/overhaullib/textures/item/Axe.png", axe.FilePath);
        }

        [Fact]
        public void DrinkingAPotionGivesPlayersTheMissingPotionBehavior()
        {
            // Loads the potion plug-in so its entity behaviour class exists while the player's
            // entity does not yet carry it.
            using var host = Start(typeof(EntityBehaviorPotionEffect));
            var potion = new ItemStack(host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("alchemy:potion-speed"), Attributes = new JsonObject(JToken.Parse("{ potioninfo: { speed: 0.2 } }")) }));
            var knight = Knight(host).Entity;

            Assert.True(PotionConsumableLogic.TryProcessPotionEffects(potion, knight));
            // Processing the potion adds the behaviour to the player and records the speed value
            // from the potion's potioninfo.
            Assert.Equal(0.2f, knight.GetBehavior<EntityBehaviorPotionEffect>().Effects["speed"]);
        }

        [Fact]
        public void ImpaledTargetsAreHeldInFrontOfTheWeaponHand()
        {
            using var host = Start();
            var attacker = Knight(host).Entity;
            // Eye height 1.5 at (10, 5, 10) with yaw 0 fixes the reference point the attachment
            // offsets are measured from.
            attacker.LocalEyePos.Y = 1.5;
            attacker.ServerPos.SetPos(10, 5, 10);
            attacker.ServerPos.Yaw = 0;
            // The target is the same player entity as the attacker; only its selection box, 0.6
            // wide and 2 high, is used below.
            var target = host.Server.World.PlayerByUid("uid-Knight").Entity;
            target.SetSelectionBox(0.6f, 2f);
            var hold = new[] { 0.1f, 0f, 1.25f };
            var targetOffset = new[] { 0f, -0.6f, 0f };

            // The two calls differ only in the main-hand flag; the other arguments are the hold
            // offset, the target offset and a final flag set to true.
            Vec3d main = Call<Vec3d>(Impale, "GetAttachedPosition", attacker, target, true, hold, targetOffset, true);
            Vec3d off = Call<Vec3d>(Impale, "GetAttachedPosition", attacker, target, false, hold, targetOffset, true);

            // Facing -Z (right is +X): 1.25 forward, shoulder 1.35 less 0.6 less 45 % of the 2 high box,
            // 0.28 to the side plus the hold's 0.1, which mirrors for the off hand.
            Assert.Equal(10.38, main.X, 4);
            Assert.Equal(5 + 1.35 - 0.6 - 0.9, main.Y, 4);
            Assert.Equal(10 - 1.25, main.Z, 4);
            // The two hands end 0.2 apart on X, twice the hold's sideways 0.1, and 10.38 is 10 +
            // 0.28 + 0.1.
            Assert.Equal(10.18, off.X, 4);
            // A normalised offset given a one-element array returns the very fallback array passed
            // in, not a copy.
            Assert.Same(hold, Call<float[]>(Impale, "NormalizeOffset", new float[] { 1 }, hold));
        }

        [Fact]
        public void ProjectileTrailsJoinUpAndFadeOut()
        {
            using var host = Start();
            // The client player stands at the trail's start, so the drawn line coordinates are
            // relative to that point.
            host.Client.WorldImpl.Player.Entity.Pos.SetPos(512000, 120, 512000);
            var id = Guid.NewGuid();
            ProjectileTrailRenderer.RegisterProjectileStart(id, new Vector3d(512000, 120, 512000));
            ProjectileTrailRenderer.AddProjectileSegment(host.Client, id, new Vector3d(0, 0, 0), new Vector3d(512002, 121, 512000), 1f, 1f, 40);
            // Adding a segment registers both the trail renderer and the final trail renderer on
            // the client.
            Assert.Equal(new[] { "combatOverhaulProjectileTrails", "combatOverhaulProjectileTrailsFinal" }, host.Client.EventImpl.Renderers.Select(r => r.name).Where(n => n.StartsWith("combatOverhaul")));

            host.Client.RenderImpl.Drawn.Clear();
            host.Tick(50);
            // After 50 ms the segment is drawn twice from the player's position to 2,1,0, the
            // segment end minus the player's position.
            Assert.Equal(2, host.Client.RenderImpl.Drawn.Count(d => d.StartsWith("line at") && d.Contains("from 0,0,0 to 2,1,0 width 2")));
            host.Tick(1000);
            host.Client.RenderImpl.Drawn.Clear();
            // After another second the trail has faded and no more lines are drawn.
            host.Tick(50);
            Assert.DoesNotContain(host.Client.RenderImpl.Drawn, d => d.StartsWith("line at"));
        }
    }
}
