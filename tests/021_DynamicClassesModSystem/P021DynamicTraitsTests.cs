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
        static GameHost Start() => TestHost.Start(typeof(DynamicClassesModSystem.DynamicClassesModSystem), "021_DynamicClassesModSystem");

        // Rows are group headers or traits: the row of the healthy trait.
        static int Healthy(GuiElementFlatList list) => list.elements.FindIndex(e => Traverse.Create(e).Field("Code").GetValue() as string == "healthy");

        static GuiDialogDynamicTraitsCreate OpenDialog(GameHost host) => host.Client.Gui.OpenedGuis.OfType<GuiDialogDynamicTraitsCreate>().SingleOrDefault();

        [Fact]
        public void P021_StartWritesTheTraitConfigWithTheBuiltInTraits()
        {
            using var host = Start();
            var cfg = host.Server.LoadModConfig<DynamicTraitsConfig>("sonitodynamictraitsrebirth/core-traits.json");
            Assert.NotNull(cfg);
            Assert.Contains(cfg.Traits, t => t.Code == "healthy" && t.Points == -12);
        }

        [Fact]
        public void P021_JoinSendsTheCatalogAndOpensTheTraitsDialogInsteadOfTheHostOne()
        {
            using var host = Start();
            host.Join("Ann");
            host.Tick(100);

            var dlg = OpenDialog(host);
            Assert.NotNull(dlg);
            Assert.True(dlg.Composers["createcharacter"].Composed);
            Assert.False(host.Client.ModLoader.GetModSystem<CharacterSystem>().CreateCharacterShown);

            // The traits tab lists the catalog the server sent; picking one and confirming applies it on the server.
            dlg.Composers["createcharacter"].GetHorizontalTabs("tabs").SetValue(1);
            var compo = dlg.Composers["createcharacter"];
            var pos = compo.GetFlatList("poslist");
            Assert.NotEmpty(pos.elements);
            pos.onLeftClick(Healthy(pos));
            compo = dlg.Composers["createcharacter"];
            Assert.True(compo.FindButton("+").Click());
            compo = dlg.Composers["createcharacter"];
            Assert.Single(compo.GetFlatList("chlist").elements);
            Assert.True(compo.FindButton("Confirm").Click());
            host.Tick(100);

            var extra = host.Server.World.AllOnlinePlayers.Single(p => p.PlayerName == "Ann").Entity.WatchedAttributes.GetStringArray("extraTraits");
            Assert.Equal(new[] { "healthy" }, extra);

            // The host's character dialog shows the chosen traits through the patched trait text.
            var text = (string)AccessTools.Method(typeof(CharacterSystem), "getClassTraitText").Invoke(host.Client.ModLoader.GetModSystem<CharacterSystem>(), null);
            Assert.StartsWith("Healthy", text);
        }

        [Fact]
        public void P021_SelectionKeepsWithinPointsAndSkipsIncompatibleTraits()
        {
            using var host = Start();
            var ann = host.Join("Ann");
            host.Tick(100);

            // healthy costs 12 of 30, sickly conflicts with it, fast (20) no longer fits.
            ((ICoreClientAPI)host.Client).Network.GetChannel("dynamictraits").SendPacket(new TraitsSelectPacket { Traits = new[] { "healthy", "sickly", "fast" }, GearCode = "__random__" });
            host.Tick(100);

            Assert.Equal(new[] { "healthy" }, ann.Entity.WatchedAttributes.GetStringArray("extraTraits"));
            Assert.Equal(6f, ann.Entity.Stats.Values["maxhealth"]["trait_mirror"]);
            Assert.Contains("trait:healthy", ann.Entity.Stats.Values["maxhealthExtraPoints"].Keys);

        }

        [Fact]
        public void P021_ChangeTraitsNeedsAOneTimeAllowance()
        {
            using var host = Start();
            var ann = host.Join("Ann");
            host.Tick(100);
            OpenDialog(host)?.TryClose();

            Assert.StartsWith("Error", host.RunServerLine("/changetraits", ann));
            Assert.Contains("Granted", host.RunLine("/allowchangetraitsonce Ann"));
            Assert.Contains("Opening", host.RunServerLine("/changetraits", ann));
            host.Tick(100);
            Assert.NotNull(OpenDialog(host));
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
            compo.FindButton("Save").Click();

            var file = host.Client.LoadModConfig<LoadoutFile>("sonitodynamictraitsrebirth/loadouts.json");
            var saved = Assert.Single(file.Loadouts);
            Assert.Equal("miner", saved.Name);
            Assert.Single(saved.TraitCodes);

            // Removing the trait and loading the loadout brings it back.
            compo = dlg.Composers["createcharacter"];
            compo.GetFlatList("chlist").onLeftClick(0);
            dlg.Composers["createcharacter"].FindButton("-").Click();
            Assert.Empty(dlg.Composers["createcharacter"].GetFlatList("chlist").elements);
            dlg.Composers["createcharacter"].FindButton("Load").Click();
            Assert.Single(dlg.Composers["createcharacter"].GetFlatList("chlist").elements);
        }
    }
}
