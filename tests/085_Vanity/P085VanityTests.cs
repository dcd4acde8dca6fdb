/*
 * Tests the Vanity mod, which lets a player hide equipment slots from rendering. A client command
 * and an options dialog change slot visibility, and the choices are saved to Vanity.json. Server
 * permissions in Vanity-Server.json deny hiding some slots, and a denied slot stays drawn. Patched
 * tesselation and Harmony transpilers skip hidden gear. The server masks each received state
 * against the permissions, keeps it and relays it to other clients, including players who join
 * later. The helpers register items on the client world, fetch the own character inventory, and
 * invoke the mod's internal server packet handlers by reflection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CombatOverhaul.Armor;
using CombatOverhaul.DamageSystems;
using Newtonsoft.Json.Linq;
using PlayerModelLib;
using Vanity;
using Vanity.Data;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P085
{
    public class P085VanityTests
    {
        /// <summary>
        /// Server permissions are stored only when given, and each content mod is added by id
        /// alone, using the tests' own assembly and a temp folder.
        /// </summary>
        static GameHost Start(Dictionary<EquipmentSlot, bool> serverPermissions = null, params string[] contentMods) => TestHost.Start(typeof(VanitySystem), "085_Vanity", h =>
        {
            if (serverPermissions != null) h.Server.StoreModConfig(serverPermissions, "Vanity-Server.json");
            // Mods with no code of their own (only their mod id matters here).
            foreach (var id in contentMods) h.AddMod(typeof(P085VanityTests).Assembly, Path.Combine(Path.GetTempPath(), id));
        });

        /// <summary>
        /// Maps every slot to allowed except the one named, so AllBut(Head) leaves only Head
        /// denied.
        /// </summary>
        static Dictionary<EquipmentSlot, bool> AllBut(EquipmentSlot denied) => System.Enum.GetValues<EquipmentSlot>().ToDictionary(s => s, s => s != denied);

        static ItemStack Stack(GameHost host, string code, string attributes = null)
        {
            var item = new Item { Code = new AssetLocation(code) };
            // Newtonsoft's parser accepts the relaxed form the tests use, with unquoted names and
            // single quotes such as {disableElements:['hair']}.
            if (attributes != null) item.Attributes = new JsonObject(JObject.Parse(attributes));
            return new ItemStack(host.Client.WorldImpl.AddItem(item));
        }

        /// <summary>
        /// The own player's character inventory, which the tests index by EnumCharacterDressType.
        /// </summary>
        static IInventory Gear(GameHost host) => host.Client.WorldImpl.Player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName);

        [Fact]
        public void VanityCommandHidesTheOwnSlotAndStoresTheChoice()
        {
            using var host = Start();
            host.Join("P085");
            // Slot words are matched regardless of case, since ARMORHEAD here and armorhead below
            // name the same slot; the reply is a language key.
            Assert.Equal("vanity:command-hidden", host.RunLine(".vanity hide ARMORHEAD"));
            Assert.False(VanitySystem.Client.IsSlotVisible(EquipmentSlot.ArmorHead));
            Assert.False(host.Client.LoadModConfig<Dictionary<EquipmentSlot, bool>>("Vanity.json")[EquipmentSlot.ArmorHead]);
            // The slot overload of ShouldRenderSlot also reports the hidden armour head slot as
            // not drawn.
            Assert.False(VanitySystem.Client.ShouldRenderSlot(host.Client.WorldImpl.Player.Entity, Gear(host)[(int)EnumCharacterDressType.ArmorHead]));
            // toggle flips the stored choice back to visible.
            Assert.Equal("vanity:command-visible", host.RunLine(".vanity toggle armorhead"));
            Assert.True(VanitySystem.Client.IsSlotVisible(EquipmentSlot.ArmorHead));
        }

        [Fact]
        public void ServerDeniedSlotCannotBeHiddenAndStaysDrawn()
        {
            using var host = Start(AllBut(EquipmentSlot.Head));
            host.Join("P085");
            // A denied slot is refused with an error-prefixed key and keeps its visibility, while
            // other slots can still be hidden.
            Assert.Equal("Error: vanity:command-denied", host.RunLine(".vanity hide head"));
            Assert.True(VanitySystem.Client.IsSlotVisible(EquipmentSlot.Head));
            Assert.Equal("vanity:command-hidden", host.RunLine(".vanity hide face"));
        }

        [Fact]
        public void UnknownSlotWordIsRejected()
        {
            using var host = Start();
            host.Join("P085");
            Assert.Contains("Invalid word", host.RunLine(".vanity hide nose"));
            // A number names a slot only when the slot exists.
            Assert.Contains("Invalid word", host.RunLine(".vanity hide 99"));
            // A number that matches an existing slot is accepted like a slot word.
            Assert.Equal("vanity:command-hidden", host.RunLine(".vanity hide 3"));
        }

        [Fact]
        public void SlotsMissingFromTheConfigFilesAreVisibleAndAllowed()
        {
            // Each file lists a single slot, so Back is missing from both.
            using var host = TestHost.Start(typeof(VanitySystem), "085_Vanity", h =>
            {
                h.Client.StoreModConfig(new Dictionary<EquipmentSlot, bool> { [EquipmentSlot.ArmorHead] = false }, "Vanity.json");
                h.Server.StoreModConfig(new Dictionary<EquipmentSlot, bool> { [EquipmentSlot.Head] = false }, "Vanity-Server.json");
            });
            host.Join("P085");
            Assert.True(host.Client.InputImpl.Press("vanity:options"));
            Assert.True(VanitySystem.Client.IsSlotVisible(EquipmentSlot.Back));
            // A slot missing from the server file counts as allowed, and one missing from the
            // client file counts as visible.
            Assert.Equal("vanity:command-hidden", host.RunLine(".vanity hide back"));
            Assert.Equal("Error: vanity:command-denied", host.RunLine(".vanity hide head"));
        }

        [Fact]
        public void HiddenGearIsLeftOutOfShapeSkinAndClothing()
        {
            using var host = Start();
            host.Join("P085");
            var entity = host.Client.WorldImpl.Player.Entity;
            var skin = entity.GetBehavior<EntityBehaviorExtraSkinnable>();
            var helmet = Stack(host, "game:armor-head-plate");
            var shirt = Stack(host, "game:clothes-upperbody-shirt");
            var bag = Stack(host, "game:backpack");
            Gear(host)[(int)EnumCharacterDressType.ArmorHead].Itemstack = helmet;
            Gear(host)[(int)EnumCharacterDressType.UpperBody].Itemstack = shirt;
            host.Client.WorldImpl.Player.InventoryManager.GetOwnInventory(GlobalConstants.backpackInvClassName)[0].Itemstack = bag;
            host.RunLine(".vanity hide armorhead");
            // Hides the helmet's slot and the back slot that holds the backpack, but not the
            // shirt's slot.
            host.RunLine(".vanity hide back");

            Shape shape = new Shape();
            bool cloned = false;
            string[] delete = null;
            // The skin behaviour runs before the inventory behaviour, and both share the same
            // shape, clone flag and delete list.
            skin.OnTesselation(ref shape, "p085", ref cloned, ref delete);
            var inv = entity.GetBehavior<EntityBehaviorPlayerInventory>();
            inv.OnTesselation(ref shape, "p085", ref cloned, ref delete);

            // Only the shirt survives in all three lists: on the skin, in clothing, and in the
            // gear drawn on the shape.
            Assert.Equal(new[] { shirt }, skin.GearOnSkin);
            Assert.Equal(new[] { shirt }, inv.ClothingOnSkin);
            Assert.Equal(new[] { shirt }, inv.GearOnShape);

            host.RunLine(".vanity show back");
            inv.OnTesselation(ref shape, "p085", ref cloned, ref delete);
            // After showing back again, the backpack is drawn after the shirt.
            Assert.Equal(new[] { shirt, bag }, inv.GearOnShape);
        }

        /// <summary>A gear loop whose slot load is a branch target, as at the start of a block.</summary>
        class LabelledGearLoop : Vintagestory.API.Common.Entities.EntityBehavior
        {
            public LabelledGearLoop(Vintagestory.API.Common.Entities.Entity entity) : base(entity) { }
            public override string PropertyName() => "p085gearloop";
            /// <summary>
            /// Returns the slot count when all is set plus the number of slots holding a
            /// collectible, with c and d staying 0. The if (all) test jumps to the slot load that
            /// starts the empty check, so that load carries a label.
            /// </summary>
            public int Count(IInventory inv, bool all)
            {
                int a = 0, b = 0, c = 0, d = 0;
                foreach (ItemSlot slot in inv)
                {
                    if (all) a++;
                    if (slot.Empty || slot.Itemstack.Collectible == null) continue;
                    b++;
                }
                return a + b + c + d;
            }
        }

        [Fact]
        public void GearCheckKeepsTheLabelsOfABranchTargetSlotLoadOnce()
        {
            // Takes Count's compiled instructions and an IL generator, which the transpiler needs
            // to make new labels.
            var code = HarmonyLib.PatchProcessor.GetOriginalInstructions(typeof(LabelledGearLoop).GetMethod(nameof(LabelledGearLoop.Count)), out var generator);
            // The transpiler is found by type name in the mod's assembly and invoked as a static
            // method.
            var inject = typeof(VanitySystem).Assembly.GetType("Vanity.Patch.VintageStory.EntityBehaviorExtraSkinnablePatch").GetMethod("InjectShouldRenderGear");
            var patched = ((IEnumerable<HarmonyLib.CodeInstruction>)inject.Invoke(null, new object[] { code, generator })).ToList();
            // A call to ShouldRenderSlot has to be inserted into the loop.
            Assert.Contains(patched, c => c.operand is System.Reflection.MethodInfo m && m.Name == "ShouldRenderSlot");
            // The total label count must not change, so labels on the branch target are moved and
            // neither dropped nor copied.
            Assert.Equal(code.Sum(c => c.labels.Count), patched.Sum(c => c.labels.Count));
        }

        [Fact]
        public void HotkeyOpensTheOptionsWhoseSwitchHidesTheSlot()
        {
            using var host = Start();
            host.Join("P085");
            Assert.True(host.Client.InputImpl.Press("vanity:options"));
            var dialog = host.Client.GuiImpl.OpenedGuis.Single(d => d.ToggleKeyCombinationCode == "vanity:options");
            // The dialog's first switch controls the armour head slot and starts on, meaning
            // visible.
            var first = dialog.SingleComposer.Elements.OfType<GuiElementSwitch>().First();
            Assert.True(first.On);
            first.OnMouseDownOnElement(host.Client, new MouseEvent());
            Assert.False(VanitySystem.Client.IsSlotVisible(EquipmentSlot.ArmorHead));
        }

        [Fact]
        public void PermissionsMaskShowsDeniedSlotsAgain()
        {
            using var host = Start();
            // The state is loaded straight from a named file, so no player has to join.
            var state = VanityState.FromFile(host.Client, "P085-state.json");
            state.SetSlotVisible(EquipmentSlot.Waist, false);
            state.SetSlotVisible(EquipmentSlot.Hand, false);
            // A mask that denies every slot makes the hidden slots visible again.
            state.ApplyPermissionsMask(VanityPermissions.DenyAll());
            Assert.True(state.IsSlotVisible(EquipmentSlot.Waist));
            Assert.True(state.IsSlotVisible(EquipmentSlot.Hand));
        }

        /// <summary>Another player's client sends a packet (the packet types are the part's own, internal) to the server.</summary>
        static void FromPlayer(GameHost host, Vintagestory.API.Server.IServerPlayer from, string packet, params (string, object)[] values)
        {
            // The packet type is found by name in the mod's Net namespace, and the true argument
            // allows its non-public constructor.
            var type = typeof(VanitySystem).Assembly.GetType("Vanity.Net." + packet);
            var message = System.Activator.CreateInstance(type, true);
            foreach (var (name, value) in values) type.GetProperty(name).SetValue(message, value);
            // The server channel is keyed by the mod id, and its handlers are keyed by packet
            // type; the handler is invoked as if the packet came from the given player.
            host.Hub.ServerChannels[VanitySystem.ModId].Handlers[type].DynamicInvoke(from, message);
        }

        static VanityState Hiding(GameHost host, params EquipmentSlot[] hidden)
        {
            // The state file is loaded through the server side, unlike the client-side state in
            // the masking test.
            var state = VanityState.FromFile(host.Server, "P085-other.json");
            foreach (var slot in hidden) state.SetSlotVisible(slot, false);
            return state;
        }

        /// <summary>
        /// Reads the named player's entity as the client sees it, which shows what the relay
        /// delivered.
        /// </summary>
        static Vintagestory.API.Common.Entities.Entity OnClient(GameHost host, string name) => host.Client.World.AllOnlinePlayers.First(p => p.PlayerName == name).Entity;

        [Fact]
        public void ServerMasksAndRelaysAnotherPlayersChoices()
        {
            using var host = Start(AllBut(EquipmentSlot.Head));
            host.Join("Ann");
            var bob = host.Join("Bob");
            // Bob hides Head, which the server denies, and Waist, which it allows.
            var state = Hiding(host, EquipmentSlot.Head, EquipmentSlot.Waist);
            FromPlayer(host, bob, "VanityStatePacket", ("State", state));
            // The server shows the denied slot again before it keeps and relays the state.
            Assert.True(state.IsSlotVisible(EquipmentSlot.Head));
            // The relayed state hides Bob's waist on the client.
            Assert.False(VanitySystem.Client.ShouldRenderSlot(OnClient(host, "Bob"), EquipmentSlot.Waist));

            FromPlayer(host, bob, "VanitySlotPacket", ("Slot", EquipmentSlot.Waist), ("Visible", true));
            Assert.True(VanitySystem.Client.ShouldRenderSlot(OnClient(host, "Bob"), EquipmentSlot.Waist));
            // A change of a denied slot, or one that changes nothing, is not relayed.
            int relayed = host.Hub.Log.Count(l => l.EndsWith("VanitySlotPacket"));
            FromPlayer(host, bob, "VanitySlotPacket", ("Slot", EquipmentSlot.Head), ("Visible", false));
            FromPlayer(host, bob, "VanitySlotPacket", ("Slot", EquipmentSlot.Waist), ("Visible", true));
            Assert.Equal(relayed, host.Hub.Log.Count(l => l.EndsWith("VanitySlotPacket")));
        }

        [Fact]
        public void JoiningPlayerGetsTheStatesOfThoseOnline()
        {
            using var host = Start();
            // The stand-in client is Ann's, while she is online.
            host.Hub.ClientPlayer = () => host.Server.ServerImpl.Players.FirstOrDefault(p => p.PlayerName == "Ann");
            host.Join("Ann");
            var bob = host.Join("Bob");
            // Ann leaves before Bob's state arrives, so her client does not receive it.
            host.Leave("Ann");
            FromPlayer(host, bob, "VanityStatePacket", ("State", Hiding(host, EquipmentSlot.Waist)));
            Assert.True(VanitySystem.Client.ShouldRenderSlot(OnClient(host, "Bob"), EquipmentSlot.Waist));

            host.Join("Ann");
            // When Ann joins again she is sent the states of players online, and Bob's waist is
            // then hidden.
            Assert.False(VanitySystem.Client.ShouldRenderSlot(OnClient(host, "Bob"), EquipmentSlot.Waist));
        }

        [Fact]
        public void BrokenConfigIsReplacedByDefaults()
        {
            using var host = TestHost.Start(typeof(VanitySystem), "085_Vanity", h =>
                File.WriteAllText(Path.Combine(h.Client.GetOrCreateDataPath("ModConfig"), "Vanity.json"), "{ not json"));
            Assert.True(VanitySystem.Client.IsSlotVisible(EquipmentSlot.Back));
            // The bad file is replaced, and the default it gets has Back visible.
            Assert.True(host.Client.LoadModConfig<Dictionary<EquipmentSlot, bool>>("Vanity.json")[EquipmentSlot.Back]);
        }

        [Fact]
        public void CompatResolversMapBackpacksAndArmorZones()
        {
            // The two content mod ids switch on the compat resolvers for backpack items and armour
            // zones.
            using var host = Start(null, "backpacks", "overhaulliblegacycompat");
            host.Join("P085");
            var entity = host.Client.WorldImpl.Player.Entity;
            host.RunLine(".vanity hide back");
            host.RunLine(".vanity hide armorhead");
            var pack = new DummySlot(Stack(host, "backpacks:pack-leather"));
            // A face-zone armour slot resolves to the hidden armour head slot, while the legs zone
            // stays drawn.
            var face = new ArmorSlot(null, DamageZone.Face) { Itemstack = Stack(host, "game:mask") };
            var legs = new ArmorSlot(null, DamageZone.Legs) { Itemstack = Stack(host, "game:greaves") };
            Assert.False(VanitySystem.Client.ShouldRenderSlot(entity, pack));
            Assert.False(VanitySystem.Client.ShouldRenderSlot(entity, face));
            Assert.True(VanitySystem.Client.ShouldRenderSlot(entity, legs));
        }

        [Fact]
        public void PlayerModelLibSkipsHiddenWearablesAndElements()
        {
            using var host = Start();
            host.Join("P085");
            var entity = host.Client.WorldImpl.Player.Entity;
            Gear(host)[(int)EnumCharacterDressType.Head].Itemstack = Stack(host, "game:hat", "{disableElements:['hair']}");
            Gear(host)[(int)EnumCharacterDressType.Foot].Itemstack = Stack(host, "game:boots", "{disableElements:['toes']}");
            // Hiding head removes the hat, so only the boots' disabled element remains.
            host.RunLine(".vanity hide head");
            var skin = new PlayerSkinBehavior(entity);
            skin.RemoveHiddenElements(new Shape(), Gear(host));
            Assert.Equal(new[] { "toes" }, skin.HiddenElements);
            var tess = new WearablesTesselatorBehavior(entity);
            Shape shape = new Shape();
            string[] delete = null;
            tess.TesselateWearables(Gear(host), ref shape, ref delete);
            // Only the boots are tesselated, since the hat's slot is hidden.
            Assert.Single(tess.TesselatedGear);
        }
    }
}
