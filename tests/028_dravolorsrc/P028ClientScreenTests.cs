/*
 * Runs the magic mod on a test host and drives its client screens through the items, blocks,
 * entities and HUDs that open them. The tests check what each dialog composes and which choices
 * reach the player's watched attributes or the server. Most tests join one player and set watched
 * attributes such as the magic-unlocked flag to open gated content. They then trigger a use or a
 * right click and look the dialog up among the client's opened GUIs. Helpers place station blocks
 * on the client, find the single open dialog of a type with all composers built, and fetch text
 * buttons by key.
 */
using System.Linq;
using dravolor.src;
using dravolor.src.client;
using dravolor.src.client.dialog;
using dravolor.src.client.dialog.guidebook;
using dravolor.src.client.dialog.entities.companions;
using dravolor.src.client.dialog.stations;
using dravolor.src.common.entity;
using dravolor.src.common.entity.companion.skeleton;
using dravolor.src.common.entitybehavior.companion;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.item;
using Vintagestory.API.MathTools;
using dravolor.src.common.item.resource;
using dravolor.src.common.item.tool;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Common.Entities;
using Vintagestory.Common;
using Xunit;

namespace Tests.P028
{
    public class P028ClientScreenTests
    {
        /// <summary>
        /// Fetches an element by key and fails the test unless it is a text button, so a missing
        /// button shows up as a type failure.
        /// </summary>
        static GuiElementTextButton Button(GuiComposer composer, string key) => Assert.IsType<GuiElementTextButton>(composer.GetElement(key));

        /// <summary>
        /// Registers the guidebook item on the client world and uses it with no selections as a
        /// first event; the newest guidebook dialog is returned, so a reopened book is not confused
        /// with an older instance.
        /// </summary>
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
            // A topic is unlocked by listing its achievement code under the player's magical
            // achievements attribute.
            me.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", new[] { "achievementunlockmagic" });

            var book = OpenGuidebook(host);
            Assert.True(book.IsOpened());
            Assert.True(book.SingleComposer.Composed);

            // An earned topic shows its pages in the unlocked colour and can be paged through.
            Assert.True(Button(book.SingleComposer, "topic-unlockmagic").Click());
            // Clicking a topic stores its tab name on the player's watched attributes.
            Assert.Equal("ShowInfoUnlockMagic", me.WatchedAttributes.GetString("attributeTab"));
            Assert.Contains("#0dd473", book.SingleComposer.GetRichtext("leftpage").GetText());
            Assert.True(Button(book.SingleComposer, "nextpage").Click());
            // One next-page click stores page 3, and the right page text then contains
            // unlockmagic-page4.
            Assert.Equal(3, me.WatchedAttributes.GetInt("attributePage"));
            Assert.Contains("unlockmagic-page4", book.SingleComposer.GetRichtext("rightpage").GetText());

            // A topic not yet earned shows only its locked title, without pages.
            Assert.True(Button(book.SingleComposer, "topic-gateways").Click());
            Assert.Contains("#d6cc0d", book.SingleComposer.GetRichtext("leftpage").GetText());
            // With no pages to show, the next-page button is not composed at all.
            Assert.Null(book.SingleComposer.GetElement("nextpage"));

            // The book opens again at the topic that was open last.
            book.TryClose();
            var again = OpenGuidebook(host);
            // A new dialog instance still opens on the gateways topic in its locked colour, so the
            // open topic survives closing the book.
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
            // Tab indexes used below: 1 holds meditation insight, 2 the familiar picker, 3 the
            // understanding bars.
            var tabs = (GuiElementVerticalTabs)book.SingleComposer.GetElement("tabs");

            tabs.SetValue(1);
            Assert.NotNull(book.SingleComposer.GetElement("meditationinsight"));
            Assert.True(Button(book.SingleComposer, "meditationinsight").Click());
            // The insight button leads to a view with the pylon discoveries entry.
            Assert.NotNull(book.SingleComposer.GetRichtext("discoveries-pylon"));

            // The familiar picker lists the unlocked familiars; summoning one swaps the button for dismiss.
            var me = host.Client.WorldImpl.Player.Entity;
            me.WatchedAttributes.SetStringArray("player-watchedattributes-pet-unlockedpets_rm", new[] { "wolf-1", "hare-2" });
            tabs.SetValue(2);
            var familiars = (GuiElementDropDown)book.SingleComposer.GetElement("familiartype");
            // The dropdown values follow the unlocked array in order, so index 1 selects hare-2.
            Assert.Equal(new[] { "wolf-1", "hare-2" }, familiars.Values);
            familiars.Select(1);
            Assert.Null(book.SingleComposer.GetElement("dismissfamiliar"));
            Assert.True(Button(book.SingleComposer, "summonfamiliar").Click());
            // Summoning writes the chosen familiar as the active type.
            Assert.Equal("hare-2", me.WatchedAttributes.GetString("player-watchedattributes-pet-activetype_rm"));
            Assert.NotNull(book.SingleComposer.GetElement("dismissfamiliar"));

            tabs.SetValue(3);
            // The fire understanding statbar is composed on the last tab.
            Assert.NotNull(book.SingleComposer.GetStatbar("understandingbar-fire"));
        }

        [Fact]
        public void ItemDialogsOpenFromTheirItemsAndTheTransmogChoiceReachesTheServer()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var sp = host.Join("Mage");
            var me = host.Client.WorldImpl.Player.Entity;
            // Staff items for the oak and ash models are registered on both sides, so the choice
            // made on the client names an item the server knows too.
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
            // The magic flag is set on the server entity and synced to the client before the stone
            // is used.
            sp.Entity.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", true);
            host.SyncWatchedAttributes();
            // The client's left hand holds an oak staff while the stone is used.
            me.LeftHandItemSlot = new DummySlot(new ItemStack(host.Client.World.GetItem(new AssetLocation("dravolor", "toolstaff-oak"))));
            var stoneSlot = new DummySlot(new ItemStack(stone));
            // The server's right hand holds its own stone stack, built from a server-registered
            // item of the same code, to receive the choice.
            sp.Entity.RightHandItemSlot = new DummySlot(new ItemStack(host.Server.WorldImpl.AddItem(new ItemToolTransmogStoneRM { Code = stone.Code })));

            var handling = EnumHandHandling.NotHandled;
            stone.OnHeldInteractStart(stoneSlot, me, null, null, true, ref handling);
            var dlg = host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogToolTransmogStoneRM>().Single();
            var list = (GuiElementDropDown)dlg.Composers["guidialog-transmogstone-main_rm"].GetElement("changetype");
            Assert.Equal(new[] { "oak", "ash" }, list.Values);

            // Choosing ash and confirming closes the dialog and writes ash into the used stone
            // stack on the client.
            list.Select(1);
            Assert.True(Button(dlg.Composers["guidialog-transmogstone-main_rm"], "confirm").Click());
            Assert.False(dlg.IsOpened());
            Assert.Equal("ash", stoneSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"));
            // After a few ticks the same change type must appear on the server's right-hand stone,
            // so the choice was sent over.
            host.Tick(50);
            Assert.Equal("ash", sp.Entity.RightHandItemSlot.Itemstack.Attributes.GetString("itementity-watchedattribute-transmogstone-changetype_rm"));

            // The essence core opens its school picker on a plain use, the keystone its lock dialog on a sneaking one.
            var core = host.Client.WorldImpl.AddItem(new ItemEssenceCoreRM { Code = new AssetLocation("dravolor", "essencecore-light") });
            me.RightHandItemSlot = new DummySlot(new ItemStack(core));
            core.OnHeldInteractStart(me.RightHandItemSlot, me, null, null, true, ref handling);
            // Opened fails unless exactly one essence core dialog is open and fully composed.
            Opened<GuiDialogEssenceCoreRM>(host);
            var keystone = host.Client.WorldImpl.AddItem(new ItemToolKeystoneRM { Code = new AssetLocation("dravolor", "toolkeystone-gateway") });
            me.Controls.Sneak = true;
            keystone.OnHeldInteractStart(new DummySlot(new ItemStack(keystone)), me, null, null, true, ref handling);
            var keystoneDialog = Opened<GuiDialogToolKeystoneRM>(host);

            // The server runs the same uses too, where no window opens.
            var server = host.Server.WorldImpl;
            // Keystone, essence core and transmog stone are each used on the server, with sneak on
            // only for the keystone; handling must read NotHandled after each.
            foreach (var item in new Item[] { server.AddItem(new ItemToolKeystoneRM { Code = keystone.Code }), server.AddItem(new ItemEssenceCoreRM { Code = core.Code }), sp.Entity.RightHandItemSlot.Itemstack.Item })
            {
                sp.Entity.Controls.Sneak = item is ItemToolKeystoneRM;
                item.OnHeldInteractStart(new DummySlot(new ItemStack(item)), sp.Entity, null, null, true, ref handling);
                Assert.Equal(EnumHandHandling.NotHandled, handling);
            }

            // Locking the code of a keystone that is not private sends it with no owner, and its tooltip still reads.
            sp.Entity.RightHandItemSlot = new DummySlot(new ItemStack(server.GetItem(keystone.Code)));
            // The enable button is found by its localized text in the name-change composer of the
            // keystone dialog.
            Assert.True(keystoneDialog.Composers["guidialog-namechange-main_rm"].Elements.OfType<GuiElementTextButton>().First(b => b.Text == Lang.Get("dravolor:gui-keystone-enable")).Click());
            var info = new System.Text.StringBuilder();
            // The tooltip is built from the stack in the server player's right hand.
            keystone.GetHeldItemInfo(new DummySlot(sp.Entity.RightHandItemSlot.Itemstack), info, host.Client.World, false);
            Assert.Contains("Private", info.ToString());
        }

        /// <summary>
        /// Registers the block on the client with an empty shape and empty attributes and sets it x
        /// blocks east of a fixed base cell. It returns whatever block entity its entity class
        /// created, which callers cast to the station type.
        /// </summary>
        static BlockEntity Place(GameHost host, Block block, int x)
        {
            var at = new BlockPos(512000 + x, 120, 512000);
            block.Shape = new CompositeShape();
            block.Attributes = new Vintagestory.API.Datastructures.JsonObject(Newtonsoft.Json.Linq.JToken.Parse("{}"));
            host.Client.WorldImpl.AddBlock(block);
            host.Client.World.BlockAccessor.SetBlock(block.BlockId, at);
            return host.Client.World.BlockAccessor.GetBlockEntity(at);
        }

        /// <summary>
        /// Returns the only open dialog of type T and fails if there is none or several, or if any
        /// of its composers is not yet composed.
        /// </summary>
        static T Opened<T>(GameHost host) where T : GuiDialog
        {
            var dialog = host.Client.GuiImpl.OpenedGuis.OfType<T>().Single();
            Assert.All(dialog.Composers.Values, c => Assert.True(c.Composed));
            return dialog;
        }

        [Fact]
        public void StationDialogsOpenFromTheirBlocksOnTheClient()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            host.Join("Mage");
            var player = host.Client.WorldImpl.Player;
            // An empty selection serves for every block-entity right click here.
            var click = new BlockSelection();
            var obelisk = (BlockEntityStationObeliskRM)Place(host, new Block { Code = new AssetLocation("dravolor", "obelisk-north"), EntityClass = BlockEntityStationObeliskRM.NAME }, 0);

            // Without unlocked magic the obelisk keeps its window shut.
            Assert.False(obelisk.OnPlayerRightClick(player, click));
            Assert.Empty(host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogStationObeliskRM>());

            player.Entity.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", true);
            Assert.True(obelisk.OnPlayerRightClick(player, click));
            // The essence providers show their stored essence in an overlay over the main screen.
            Assert.Contains(Opened<GuiDialogStationObeliskRM>(host).Composers.Keys, k => k.EndsWith("-overlay"));
            // Each station is placed four blocks further east than the last, so no two share a
            // cell.
            Assert.True(((BlockEntityStationDevouringVoidRM)Place(host, new Block { Code = new AssetLocation("dravolor", "devouringvoid-north"), EntityClass = BlockEntityStationDevouringVoidRM.NAME }, 4)).OnPlayerRightClick(player, click));
            Assert.Contains(Opened<GuiDialogStationDevouringVoidRM>(host).Composers.Keys, k => k.EndsWith("-overlay"));
            Assert.True(((BlockEntityStationCelestialPrismRM)Place(host, new Block { Code = new AssetLocation("dravolor", "celestialprism-north"), EntityClass = BlockEntityStationCelestialPrismRM.NAME }, 8)).OnPlayerRightClick(player, click));
            Assert.Contains(Opened<GuiDialogStationCelestialPrismRM>(host).Composers.Keys, k => k.EndsWith("-overlay"));
            // The gateway pedestal with a keystone lists the other gateways whose keystones agree with it.
            var pedestal = (BlockEntityStationGatewayPedestalRM)Place(host, new Block { Code = new AssetLocation("dravolor", "gatewaypedestal-north"), EntityClass = BlockEntityStationGatewayPedestalRM.NAME }, 12);
            var keystone = host.Client.WorldImpl.AddItem(new ItemToolKeystoneRM { Code = new AssetLocation("dravolor", "toolkeystone-gateway") });
            // The pedestal is linked to a core two blocks above its own cell.
            pedestal.ConnectedGatewayCorePos = new Vec3i(512012, 122, 512000);
            pedestal.inventory[pedestal.SlotKeystone].Itemstack = new ItemStack(keystone);
            // A second keystone named Far, held in a separate one-slot inventory at a distant
            // position, is registered in the gateway dictionary as another gateway.
            var farPos = new BlockPos(600, 10, 600);
            var far = new InventoryGeneric(1, "gatewayfar", host.Client);
            far[0].Itemstack = new ItemStack(keystone);
            far[0].Itemstack.Attributes.SetString("item-attribute-toolkeystonegateway-name_rm", "Far");
            DravoLor.SyncFullGatewayInfoToDictionary(farPos, far, host.Client);
            Assert.True(pedestal.OnPlayerRightClick(player, click));
            var gateway = Opened<GuiDialogStationGatewaySystemRM>(host);
            // The chosen destination stays selected when the dialog is rebuilt.
            gateway.SingleComposer.GetDropDown("duration").Select(0);
            // Marking the keystone slot dirty and running main-thread tasks rebuilds the dialog.
            pedestal.inventory[pedestal.SlotKeystone].MarkDirty();
            host.Client.EventImpl.RunMainThreadTasks();
            Assert.Equal(0, gateway.SingleComposer.GetDropDown("duration").SelectedIndex);
            // The Far entry is removed from the dictionary before the names are read, and the
            // dropdown still lists it, since no rebuild ran after the removal.
            DravoLor.FullGatewayDictionary.Remove(farPos);
            // The keystone slot grid is bound to the pedestal's own inventory object.
            Assert.Same(pedestal.inventory, gateway.SingleComposer.GetSlotGrid("keystoneslot").inventory);
            Assert.Equal(new[] { "Far" }, gateway.SingleComposer.GetDropDown("duration").Names);

            ((BlockEntityStationThaumicFoundryPortalRM)Place(host, new Block { Code = new AssetLocation("dravolor", "thaumicfoundryportal-north"), EntityClass = BlockEntityStationThaumicFoundryPortalRM.NAME }, 16)).OnPlayerRightClick(player, click);
            var portal = Opened<GuiDialogStationThaumicFoundryPortalRM>(host);
            // The portal dialog shows a grid of 16 slots.
            Assert.Equal(16, ((GuiElementItemSlotGrid)portal.SingleComposer.GetElement("portalslots")).inventory.Count);

            var sanctum = new BlockStationSanctumRM { Code = new AssetLocation("dravolor", "sanctum-north"), EntityClass = BlockEntityStationSanctumRM.NAME };
            Place(host, sanctum, 20);
            // The sanctum opens through its block's interact handler rather than its block entity,
            // at the cell Place used for x = 20.
            Assert.True(sanctum.OnBlockInteractStart(host.Client.World, player, new BlockSelection { Position = new BlockPos(512020, 120, 512000) }));
            Opened<GuiDialogStationSanctumRM>(host);
        }

        [Fact]
        public void HudsAreRegisteredAtTheClientStartAndComposeForTheJoinedPlayer()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            // Before any player joins, each of these HUDs is loaded exactly once and the rust
            // attention bar not at all.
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
            // After the flag is synced and ticks run, no errors may have been logged and the mana
            // bar must be open with its statbar composed.
            host.Tick(200);
            Assert.Empty(host.AllErrors);
            var bar = guis.OfType<HudPlayerManaBarRM>().Single();
            Assert.True(bar.IsOpened());
            Assert.Contains(bar.Composers.Values, c => c.Composed && c.GetStatbar("manastatbar") != null);
        }

        [Fact]
        public void CastBarStaysOpenForABasicWand()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var sp = host.Join("Mage");
            sp.Entity.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", true);
            // The wand goes into the client's active hotbar slot; in this test the magic flag is
            // set only on the server entity.
            var wand = host.Client.WorldImpl.AddItem(new dravolor.src.common.item.tool.spellcasting.ItemToolBasicWandRM { Code = new AssetLocation("dravolor", "basicwand-wood-magiciansbrick0") });
            host.Client.WorldImpl.Player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(wand);
            host.Tick(200);
            var castBar = host.Client.GuiImpl.LoadedGuis.OfType<HudPlayerCastBarRM>().Single();
            // The cast bar must stay open after the ticks and hold its cast statbar.
            Assert.True(castBar.IsOpened());
            Assert.Contains(castBar.Composers.Values, c => c.Composed && c.GetStatbar("caststatbar") != null);
            Assert.Empty(host.AllErrors);
        }

        [Fact]
        public void CompanionInventoryOpensOnlyOnItsOwnersShiftClick()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            host.Join("Owner");
            var me = host.Client.WorldImpl.Player.Entity;
            // The companion is spawned on the client one block east of the player, and its
            // inventory behaviour is added and initialized by hand with no attributes.
            EntityCompanionRM companion = new EntityCompanionSkeletonWardenRM { Code = new AssetLocation("dravolor", "companion-skeleton-warden") };
            companion.Pos.SetPos(me.Pos.X + 1, me.Pos.Y, me.Pos.Z);
            host.Client.WorldImpl.SpawnEntity(companion);
            var inventory = new EntityBehaviorCompanionInventoryRM(companion);
            companion.AddBehavior(inventory);
            inventory.Initialize(companion.Properties, null);
            var handled = EnumHandling.PassThrough;
            // Shift is held for both interactions; only the owner uid changes between them.
            me.Controls.ShiftKey = true;

            // A companion that belongs to someone else keeps its bags shut.
            companion.WatchedAttributes.SetString("companionownerplayeruid_rm", "someone-else");
            inventory.OnInteract(me, me.RightHandItemSlot, companion.Pos.XYZ, EnumInteractMode.Interact, ref handled);
            Assert.Empty(host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogCompanionInventoryRM>());

            companion.WatchedAttributes.SetString("companionownerplayeruid_rm", me.PlayerUID);
            inventory.OnInteract(me, me.RightHandItemSlot, companion.Pos.XYZ, EnumInteractMode.Interact, ref handled);
            var dialog = host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogCompanionInventoryRM>().Single();
            Assert.All(dialog.Composers.Values, c => Assert.True(c.Composed));
            // Opening for the owner also marks the interaction PreventSubsequent, so later
            // handlers are skipped.
            Assert.Equal(EnumHandling.PreventSubsequent, handled);
        }
    }
}
