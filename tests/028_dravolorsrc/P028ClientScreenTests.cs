using System.Linq;
using dravolor.src;
using dravolor.src.client;
using dravolor.src.client.dialog;
using dravolor.src.client.dialog.guidebook;
using dravolor.src.client.dialog.stations;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.item;
using Vintagestory.API.MathTools;
using dravolor.src.common.item.tool;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Common;
using Xunit;

namespace Tests.P028
{
    public class P028ClientScreenTests
    {
        static GuiElementTextButton Button(GuiComposer composer, string key) => Assert.IsType<GuiElementTextButton>(composer.GetElement(key));

        static GuiDialogGuidebookMainMenuRM OpenGuidebook(GameHost host)
        {
            var book = host.Client.WorldImpl.AddItem(new ItemGuidebookRM { Code = new AssetLocation("dravolor", "guidebook") });
            var handling = EnumHandHandling.NotHandled;
            book.OnHeldInteractStart(new DummySlot(new ItemStack(book)), host.Client.WorldImpl.Player.Entity, null, null, true, ref handling);
            return host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogGuidebookMainMenuRM>().Last();
        }

        [Fact]
        public void GuidebookOpensFromItsItemShowsUnlockedTopicsAndReopensAtTheLastTopic()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            host.Join("Reader");
            var me = host.Client.WorldImpl.Player.Entity;
            me.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", new[] { "achievementunlockmagic" });

            var book = OpenGuidebook(host);
            Assert.True(book.IsOpened());
            Assert.True(book.SingleComposer.Composed);

            // An earned topic shows its pages in the unlocked colour and can be paged through.
            Assert.True(Button(book.SingleComposer, "topic-unlockmagic").Click());
            Assert.Equal("ShowInfoUnlockMagic", me.WatchedAttributes.GetString("attributeTab"));
            Assert.Contains("#0dd473", book.SingleComposer.GetRichtext("leftpage").GetText());
            Assert.True(Button(book.SingleComposer, "nextpage").Click());
            Assert.Equal(3, me.WatchedAttributes.GetInt("attributePage"));
            Assert.Contains("unlockmagic-page4", book.SingleComposer.GetRichtext("rightpage").GetText());

            // A topic not yet earned shows only its locked title, without pages.
            Assert.True(Button(book.SingleComposer, "topic-gateways").Click());
            Assert.Contains("#d6cc0d", book.SingleComposer.GetRichtext("leftpage").GetText());
            Assert.Null(book.SingleComposer.GetElement("nextpage"));

            // The book opens again at the topic that was open last.
            book.TryClose();
            var again = OpenGuidebook(host);
            Assert.NotSame(book, again);
            Assert.True(again.ShowInfoGateways);
            Assert.Contains("#d6cc0d", again.SingleComposer.GetRichtext("leftpage").GetText());
        }

        [Fact]
        public void GuidebookTabsComposeTheirPages()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            host.Join("Reader");
            var book = OpenGuidebook(host);
            var tabs = (GuiElementVerticalTabs)book.SingleComposer.GetElement("tabs");

            tabs.SetValue(1);
            Assert.NotNull(book.SingleComposer.GetElement("meditationinsight"));
            Assert.True(Button(book.SingleComposer, "meditationinsight").Click());
            Assert.NotNull(book.SingleComposer.GetRichtext("discoveries-pylon"));

            // The familiar picker lists the unlocked familiars; summoning one swaps the button for dismiss.
            var me = host.Client.WorldImpl.Player.Entity;
            me.WatchedAttributes.SetStringArray("player-watchedattributes-pet-unlockedpets_rm", new[] { "wolf-1", "hare-2" });
            tabs.SetValue(2);
            var familiars = (GuiElementDropDown)book.SingleComposer.GetElement("familiartype");
            Assert.Equal(new[] { "wolf-1", "hare-2" }, familiars.Values);
            familiars.Select(1);
            Assert.Null(book.SingleComposer.GetElement("dismissfamiliar"));
            Assert.True(Button(book.SingleComposer, "summonfamiliar").Click());
            Assert.Equal("hare-2", me.WatchedAttributes.GetString("player-watchedattributes-pet-activetype_rm"));
            Assert.NotNull(book.SingleComposer.GetElement("dismissfamiliar"));

            tabs.SetValue(3);
            Assert.NotNull(book.SingleComposer.GetStatbar("understandingbar-fire"));
        }

        [Fact]
        public void TransmogStoneDialogListsTheOffhandVariantsAndStoresTheChoiceOnBothSides()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var sp = host.Join("Mage");
            var me = host.Client.WorldImpl.Player.Entity;
            foreach (var world in new[] { host.Client.WorldImpl, host.Server.WorldImpl })
            {
                foreach (var model in new[] { "oak", "ash" })
                {
                    var staff = new Item { Code = new AssetLocation("dravolor", "toolstaff-" + model) };
                    staff.VariantStrict["model"] = model;
                    world.AddItem(staff);
                }
            }
            var stone = host.Client.WorldImpl.AddItem(new ItemToolTransmogStoneRM { Code = new AssetLocation("dravolor", "transmogstone-staff-shape") });
            me.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", true);
            me.LeftHandItemSlot = new DummySlot(new ItemStack(host.Client.World.GetItem(new AssetLocation("dravolor", "toolstaff-oak"))));
            var stoneSlot = new DummySlot(new ItemStack(stone));
            sp.Entity.RightHandItemSlot = new DummySlot(new ItemStack(host.Server.WorldImpl.AddItem(new ItemToolTransmogStoneRM { Code = stone.Code })));

            var handling = EnumHandHandling.NotHandled;
            stone.OnHeldInteractStart(stoneSlot, me, null, null, true, ref handling);
            var dlg = host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogToolTransmogStoneRM>().Single();
            var list = (GuiElementDropDown)dlg.Composers["guidialog-transmogstone-main_rm"].GetElement("changetype");
            Assert.Equal(new[] { "oak", "ash" }, list.Values);

            list.Select(1);
            Assert.True(Button(dlg.Composers["guidialog-transmogstone-main_rm"], "confirm").Click());
            Assert.False(dlg.IsOpened());
            Assert.Equal("ash", stoneSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"));
            host.Tick(50);
            Assert.Equal("ash", sp.Entity.RightHandItemSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"));
        }

        [Fact]
        public void StationDialogsOpenFromTheirBlocksOnTheClient()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            host.Join("Mage");
            var player = host.Client.WorldImpl.Player;
            var world = host.Client.World;
            var obeliskAt = new BlockPos(512000, 120, 512000);
            var portalAt = new BlockPos(512004, 120, 512000);
            var obelisk = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("dravolor", "obelisk-north"), EntityClass = BlockEntityStationObeliskRM.NAME });
            var portal = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("dravolor", "thaumicfoundryportal-north"), EntityClass = BlockEntityStationThaumicFoundryPortalRM.NAME, Shape = new CompositeShape() });
            world.BlockAccessor.SetBlock(obelisk.BlockId, obeliskAt);
            world.BlockAccessor.SetBlock(portal.BlockId, portalAt);
            var obeliskBe = (BlockEntityStationObeliskRM)world.BlockAccessor.GetBlockEntity(obeliskAt);
            var portalBe = (BlockEntityStationThaumicFoundryPortalRM)world.BlockAccessor.GetBlockEntity(portalAt);

            // Without unlocked magic the obelisk keeps its window shut.
            Assert.False(obeliskBe.OnPlayerRightClick(player, new BlockSelection { Position = obeliskAt.Copy() }));
            Assert.Empty(host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogStationObeliskRM>());

            player.Entity.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", true);
            Assert.True(obeliskBe.OnPlayerRightClick(player, new BlockSelection { Position = obeliskAt.Copy() }));
            Assert.True(host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogStationObeliskRM>().Single().SingleComposer.Composed);

            portalBe.OnPlayerRightClick(player, new BlockSelection { Position = portalAt.Copy() });
            var portalDialog = host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogStationThaumicFoundryPortalRM>().Single();
            Assert.Equal(16, ((GuiElementItemSlotGrid)portalDialog.SingleComposer.GetElement("portalslots")).inventory.Count);
        }

        [Fact]
        public void HudsAreRegisteredAtTheClientStartAndComposeForTheJoinedPlayer()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var guis = host.Client.GuiImpl.LoadedGuis;
            Assert.Single(guis.OfType<HudPlayerManaBarRM>());
            Assert.Single(guis.OfType<HudPlayerCastBarRM>());
            Assert.Single(guis.OfType<HudPlayerMaxManaExpBarRM>());
            Assert.Single(guis.OfType<HudPlayerBuffListRM>());
            Assert.Single(guis.OfType<HudPlayerCompanionRM>());
            Assert.Single(guis.OfType<HudCompanionBuffListRM>());
            Assert.Empty(guis.OfType<HudPlayerRustAttentionBarRM>());

            var sp = host.Join("Mage");
            sp.Entity.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", true);
            host.SyncWatchedAttributes();
            host.Tick(200);
            Assert.Empty(host.AllErrors);
            var bar = guis.OfType<HudPlayerManaBarRM>().Single();
            Assert.True(bar.IsOpened());
            Assert.Contains(bar.Composers.Values, c => c.Composed && c.GetStatbar("manastatbar") != null);
        }
    }
}
