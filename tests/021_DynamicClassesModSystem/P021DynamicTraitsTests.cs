/*
 * Tests of the dynamic classes and traits flow on the test host. On start, the server writes a
 * trait config. A joining player gets the mod's create-character dialog instead of the game's own,
 * and choices reach the server as TraitsSelectPacket on the "dynamictraits" channel. There the
 * server checks points, conflicts, a one-time change allowance, class gear and known skin parts.
 * UI tests click through the dialog's traits tab and read the composer again after each click, so
 * they always work with the one the dialog holds at that moment. StartWithClasses adds a class
 * file, matching clothing items and the PlayerInventoryLib stub, so that gear can be worn.
 */
using System.Linq;
using DynamicClassesModSystem;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P021
{
    public class P021DynamicTraitsTests
    {
        /// <summary>
        /// Starts the host with only the mod's own assets; the class and gear tests use
        /// StartWithClasses instead.
        /// </summary>
        static GameHost Start() => TestHost.Start(typeof(DynamicClassesModSystem.DynamicClassesModSystem), "021_DynamicClassesModSystem");

        // Rows are group headers or traits: the row of the healthy trait.
        static int Healthy(GuiElementFlatList list) => list.elements.FindIndex(e => Traverse.Create(e).Field("Code").GetValue() as string == "healthy");

        /// <summary>
        /// SingleOrDefault gives null when no traits dialog is open and throws if more than one is.
        /// </summary>
        static GuiDialogDynamicTraitsCreate OpenDialog(GameHost host) => host.Client.Gui.OpenedGuis.OfType<GuiDialogDynamicTraitsCreate>().SingleOrDefault();

        [Fact]
        public void P021_StartWritesTheTraitConfigWithTheBuiltInTraits()
        {
            using var host = Start();
            // The config is read back from the path the mod writes on start, so a non-null result
            // shows the file was created.
            var cfg = host.Server.LoadModConfig<DynamicTraitsConfig>("sonitodynamictraitsrebirth/core-traits.json");
            Assert.NotNull(cfg);
            Assert.Contains(cfg.Traits, t => t.Code == "healthy" && t.Points == -12);
        }

        [Fact]
        public void P021_JoinSendsTheCatalogAndOpensTheTraitsDialogInsteadOfTheHostOne()
        {
            using var host = Start();
            host.Join("Ann");
            // The tick lets the join, the catalog packet and the dialog opening run through client
            // and server.
            host.Tick(100);

            var dlg = OpenDialog(host);
            Assert.NotNull(dlg);
            Assert.True(dlg.Composers["createcharacter"].Composed);
            // The game's own create-character dialog must not have been shown in place of the
            // mod's.
            Assert.False(host.Client.ModLoader.GetModSystem<CharacterSystem>().CreateCharacterShown);

            // The traits tab lists the catalog the server sent; picking one and confirming applies it on the server.
            dlg.Composers["createcharacter"].GetHorizontalTabs("tabs").SetValue(1);
            // The tab switch can rebuild the composer, so it is read from the dialog again before
            // the lists are used.
            var compo = dlg.Composers["createcharacter"];
            var pos = compo.GetFlatList("poslist");
            Assert.NotEmpty(pos.elements);
            // A left click on the healthy row selects it in the available list; "+" then moves it
            // into the chosen list "chlist".
            pos.onLeftClick(Healthy(pos));
            compo = dlg.Composers["createcharacter"];
            Assert.True(compo.FindButton("+").Click());
            compo = dlg.Composers["createcharacter"];
            Assert.Single(compo.GetFlatList("chlist").elements);
            Assert.True(compo.FindButton("Confirm").Click());
            host.Tick(100);

            // The server stores confirmed traits in the player's "extraTraits" watched attribute.
            var extra = host.Server.World.AllOnlinePlayers.Single(p => p.PlayerName == "Ann").Entity.WatchedAttributes.GetStringArray("extraTraits");
            Assert.Equal(new[] { "healthy" }, extra);

            // The host's character dialog shows the chosen traits through the patched trait text.
            var text = (string)AccessTools.Method(typeof(CharacterSystem), "getClassTraitText").Invoke(host.Client.ModLoader.GetModSystem<CharacterSystem>(), null);
            // getClassTraitText is private and is called by reflection; its text begins with the
            // chosen trait's name.
            Assert.StartsWith("Healthy", text);
            // Its traits tab shows them as a badge grid in place of the class text.
            var tab = GuiComposer.CreateEmpty(host.Client);
            // composeTraitsTab is filled into an empty composer so its elements can be checked on
            // their own.
            AccessTools.Method(typeof(CharacterSystem), "composeTraitsTab").Invoke(host.Client.ModLoader.GetModSystem<CharacterSystem>(), new object[] { tab });
            Assert.Equal("GuiElementTraitGrid", tab.GetElement("posgrid")?.GetType().Name);
            Assert.Null(tab.GetElement("traitText"));
        }

        [Fact]
        public void P021_SelectionKeepsWithinPointsAndSkipsIncompatibleTraits()
        {
            using var host = Start();
            var ann = host.Join("Ann");
            host.Tick(100);

            // healthy costs 12 of 30, sickly conflicts with it, fast (20) no longer fits.
            ((ICoreClientAPI)host.Client).Network.GetChannel("dynamictraits").SendPacket(new TraitsSelectPacket { Traits = new[] { "healthy", "sickly", "fast" }, GearCode = "__random__" });
            // The tick lets the server handle the packet and send back the result.
            host.Tick(100);

            // Of the three requested codes, only healthy is kept: sickly conflicts with it and
            // fast no longer fits the remaining points.
            Assert.Equal(new[] { "healthy" }, ann.Entity.WatchedAttributes.GetStringArray("extraTraits"));
            // Applying healthy writes 6 under the "trait_mirror" key of maxhealth and a
            // "trait:healthy" key under maxhealthExtraPoints.
            Assert.Equal(6f, ann.Entity.Stats.Values["maxhealth"]["trait_mirror"]);
            Assert.Contains("trait:healthy", ann.Entity.Stats.Values["maxhealthExtraPoints"].Keys);

        }

        [Fact]
        public void P021_ChangeTraitsNeedsAOneTimeAllowance()
        {
            using var host = Start();
            var ann = host.Join("Ann");
            host.Tick(100);
            // The dialog opened on join is closed so that the later check finds only the one
            // opened by /changetraits; the ?. allows for it being absent.
            OpenDialog(host)?.TryClose();

            // Without an admin's allowance, /changetraits refuses.
            Assert.StartsWith("Error", host.RunServerLine("/changetraits", ann));
            Assert.Contains("Granted", host.RunLine("/allowchangetraitsonce Ann"));
            Assert.Contains("Opening", host.RunServerLine("/changetraits", ann));
            host.Tick(100);
            Assert.NotNull(OpenDialog(host));
            // The allowance covers a single use, so a second /changetraits refuses again.
            Assert.StartsWith("Error", host.RunServerLine("/changetraits", ann));
        }

        [Fact]
        public void P021_LoadoutIsSavedAndLoadedBack()
        {
            using var host = Start();
            host.Join("Ann");
            host.Tick(100);
            var dlg = OpenDialog(host);
            dlg.Composers["createcharacter"].GetHorizontalTabs("tabs").SetValue(1);
            var compo = dlg.Composers["createcharacter"];
            compo.GetFlatList("poslist").onLeftClick(Healthy(compo.GetFlatList("poslist")));
            dlg.Composers["createcharacter"].FindButton("+").Click();
            compo = dlg.Composers["createcharacter"];
            compo.GetTextInput("loadoutname").SetValue("miner");
            // Save writes the loadout with its name and trait codes to the client-side
            // "loadouts.json" config.
            compo.FindButton("Save").Click();

            var file = host.Client.LoadModConfig<LoadoutFile>("sonitodynamictraitsrebirth/loadouts.json");
            var saved = Assert.Single(file.Loadouts);
            Assert.Equal("miner", saved.Name);
            Assert.Single(saved.TraitCodes);

            // Removing the trait and loading the loadout brings it back.
            compo = dlg.Composers["createcharacter"];
            // Row 0 is the one trait in the chosen list; selecting it lets "-" remove it.
            compo.GetFlatList("chlist").onLeftClick(0);
            dlg.Composers["createcharacter"].FindButton("-").Click();
            Assert.Empty(dlg.Composers["createcharacter"].GetFlatList("chlist").elements);
            // Load fills the chosen list again from the saved "miner" loadout.
            dlg.Composers["createcharacter"].FindButton("Load").Click();
            Assert.Single(dlg.Composers["createcharacter"].GetFlatList("chlist").elements);
        }

        /// <summary>
        /// Two classes in the game's class-file shape: hunter wears upperbody and foot clothes,
        /// miner wears upperbody and neck clothes. Only upperbody is shared between them.
        /// </summary>
        const string Classes = @"[
            { code: 'hunter', gear: [ { type: 'item', code: 'game:clothes-upperbody-hunter' }, { type: 'item', code: 'game:clothes-foot-boots' } ] },
            { code: 'miner', gear: [ { type: 'item', code: 'game:clothes-upperbody-miner' }, { type: 'item', code: 'game:clothes-neck-scarf' } ] } ]";

        /// <summary>Starts with the host's class file and its wearables, and PlayerInventoryLib as the start loads it.</summary>
        static GameHost StartWithClasses() => TestHost.Start(typeof(DynamicClassesModSystem.DynamicClassesModSystem), "021_DynamicClassesModSystem", h =>
        {
            h.AddMod(typeof(PlayerInventoryLib.CharacterSlotsSystem).Assembly, System.IO.Path.Combine(TestHost.RepoRoot, "stubs", "PlayerInventoryLib"));
            h.Server.AssetsImpl.Add(new AssetLocation("game:config/characterclasses/characterclasses.json"), System.Text.Encoding.UTF8.GetBytes(Classes));
            // Registers the four clothing items named by the class gear, each with the
            // clothescategory that decides its dress slot.
            foreach (var (code, category) in new[] { ("upperbody-hunter", "upperbody"), ("foot-boots", "foot"), ("upperbody-miner", "upperbody"), ("neck-scarf", "neck") })
                h.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:clothes-" + code), Attributes = Vintagestory.API.Datastructures.JsonObject.FromJson("{ clothescategory: '" + category + "' }") });
        });

        /// <summary>
        /// Reads the character inventory slot whose index is the dress type and gives the worn
        /// item's code path, or null when the slot is empty.
        /// </summary>
        static string Worn(Vintagestory.Common.ServerPlayer player, EnumCharacterDressType slot)
            => player.InventoryManager.GetOwnInventory("character")[(int)slot].Itemstack?.Collectible.Code.Path;

        static void Select(GameHost host, TraitsSelectPacket packet)
        {
            ((ICoreClientAPI)host.Client).Network.GetChannel("dynamictraits").SendPacket(packet);
            // The tick lets the server handle the packet before the test reads the result.
            host.Tick(100);
        }

        [Fact]
        public void P021_ConfirmAppliesTheClassItsGearOnceAndTheKnownSkinParts()
        {
            using var host = StartWithClasses();
            var ann = host.Join("Ann");
            var skin = ann.Entity.GetBehavior<EntityBehaviorExtraSkinnable>();
            // Only hairbase with the variant short is made available, so the "eyes" part in the
            // packet is unknown to the entity.
            skin.SetAvailableSkinParts(new[] { new SkinnablePart { Code = "hairbase", Variants = new[] { new SkinnablePartVariant { Code = "short" } } } });
            host.Tick(100);

            Select(host, new TraitsSelectPacket { ClassCode = "hunter", Skin = new() { ["hairbase"] = "short", ["eyes"] = "blue" } });

            Assert.Equal("hunter", ann.Entity.WatchedAttributes.GetString("characterClass"));
            Assert.Equal("clothes-upperbody-hunter", Worn(ann, EnumCharacterDressType.UpperBody));
            Assert.Equal("clothes-foot-boots", Worn(ann, EnumCharacterDressType.Foot));
            // Hunter gear has no neck piece, so that slot stays empty.
            Assert.Null(Worn(ann, EnumCharacterDressType.Neck));
            var applied = ann.Entity.WatchedAttributes.GetTreeAttribute("skinConfig").GetTreeAttribute("appliedParts");
            Assert.Equal("short", applied.GetString("hairbase"));
            // Skin parts the entity does not offer are dropped; only known parts end up in
            // "appliedParts".
            Assert.False(applied.HasAttribute("eyes"));

            // A later pick without an admin's allowance changes nothing.
            Select(host, new TraitsSelectPacket { ClassCode = "miner" });
            // This pick is made without an allowance, so the class stays hunter.
            Assert.Equal("hunter", ann.Entity.WatchedAttributes.GetString("characterClass"));

            // An allowed later pick changes the class but hands out no second set of gear.
            host.RunLine("/allowchangetraitsonce Ann");
            Assert.Contains("Opening", host.RunServerLine("/changetraits", ann));
            Select(host, new TraitsSelectPacket { ClassCode = "miner" });
            Assert.Equal("miner", ann.Entity.WatchedAttributes.GetString("characterClass"));
            // The hunter's upperbody is still worn and no miner scarf appears, so gear is handed
            // out only once.
            Assert.Equal("clothes-upperbody-hunter", Worn(ann, EnumCharacterDressType.UpperBody));
            Assert.Null(Worn(ann, EnumCharacterDressType.Neck));
        }

        [Fact]
        public void P021_RandomGearFillsEachSlotFromTheClassesGear()
        {
            using var host = StartWithClasses();
            var ann = host.Join("Ann");
            host.Tick(100);

            // The "__random__" gear code fills slots from all classes' gear instead of the chosen
            // class's own.
            Select(host, new TraitsSelectPacket { ClassCode = "hunter", GearCode = "__random__" });

            // Both classes have an upperbody piece, so either may be chosen here.
            Assert.StartsWith("clothes-upperbody-", Worn(ann, EnumCharacterDressType.UpperBody));
            // Boots are the only foot piece and the scarf is the only neck piece, so those two
            // slots have just one candidate each.
            Assert.Equal("clothes-foot-boots", Worn(ann, EnumCharacterDressType.Foot));
            Assert.Equal("clothes-neck-scarf", Worn(ann, EnumCharacterDressType.Neck));
        }
    }
}
