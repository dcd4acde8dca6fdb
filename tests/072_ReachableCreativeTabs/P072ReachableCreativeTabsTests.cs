/*
 * Tests that the creative inventory's right column of tabs is paged once it holds more than 16
 * tabs: a page shows up to 16 tabs plus a ">>" or "<<" tab that turns the page, the column is
 * widened, and a click on a shown tab selects the matching tab of the whole list. Each test starts
 * a host with the mod system and builds its tabs through OpenInventory. RightColumn is looked up
 * again after every click, so each assertion sees the column as the dialog now holds it.
 */
using System.Linq;
using ReachableCreativeTabs;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Xunit;

namespace Tests.P072
{
    public class P072ReachableCreativeTabsTests
    {
        /// <summary>Items listed in tabCount creative tabs tab00, tab01 ..., and the creative inventory opened on the client.</summary>
        static GuiDialogInventory OpenInventory(GameHost host, int tabCount)
        {
            // One item per tab. The name is zero-padded to two digits, so 40 tabs run tab00 to
            // tab39; from tab10 upward this matches the unpadded $"tab{i}" used in the assertions.
            for (int i = 0; i < tabCount; i++)
                host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:thing" + i), CreativeInventoryTabs = new[] { $"tab{i:00}" } });
            var dialog = new GuiDialogInventory(host.Client);
            dialog.TryOpen();
            return dialog;
        }

        static GuiElementVerticalTabs RightColumn(GuiDialogInventory dialog) => dialog.Composers["maininventory"].GetVerticalTab("verticalTabsR");

        static string[] Names(GuiElementVerticalTabs column) => column.Tabs.Select(t => t.Name).ToArray();

        [Fact]
        public void RightColumnShowsOnePageWithNextTabAndWidens()
        {
            using var host = TestHost.Start(typeof(ReachableCreativeTabsModSystem), "072_ReachableCreativeTabs");
            var right = RightColumn(OpenInventory(host, 40));

            // With 40 tabs the right column starts at tab16, so tab00 to tab15 are not in it. Its
            // first page holds tab16 to tab31, which is 16 tabs, and ends with ">>", 17 entries in
            // all.
            Assert.Equal(Enumerable.Range(16, 16).Select(i => $"tab{i}").Append(">>"), Names(right));
            Assert.Equal(126, right.Bounds.fixedWidth);
        }

        [Fact]
        public void NextTabTurnsPageAndClickOnItSelectsTheTabOfThatPage()
        {
            using var host = TestHost.Start(typeof(ReachableCreativeTabsModSystem), "072_ReachableCreativeTabs");
            var dialog = OpenInventory(host, 40);

            // Index 16 is the ">>" tab. Page two holds the remaining 40 - 32 = 8 tabs, tab32 to
            // tab39, then "<<". Turning the page does not change the current tab.
            RightColumn(dialog).SetValue(16);
            Assert.Equal(Enumerable.Range(32, 8).Select(i => $"tab{i}").Append("<<"), Names(RightColumn(dialog)));
            Assert.Equal("tab00", dialog.CurrentTab);

            // Index 1 on page two is the second shown tab, tab33. Its index in the whole column is
            // 17, and it is mapped back to 1 on the shown page.
            RightColumn(dialog).SetValue(1);
            Assert.Equal("tab33", dialog.CurrentTab);
            // Recomposing selects the current tab silently: its index in the whole right column is mapped to the shown page.
            Assert.Equal(1, RightColumn(dialog).ActiveElement);
            Assert.True(RightColumn(dialog).Tabs[1].Active);

            // Page two has 8 tabs, so index 8 is "<<", which returns to the first page.
            RightColumn(dialog).SetValue(8);
            Assert.Equal("tab16", Names(RightColumn(dialog))[0]);

            // The current tab of the first page is highlighted nowhere on the next page.
            RightColumn(dialog).SetValue(1);
            // Index 1 on the first page selects tab17, and index 16 then turns to page two, where
            // tab17 is not shown.
            RightColumn(dialog).SetValue(16);
            Assert.Equal("tab17", dialog.CurrentTab);
            Assert.DoesNotContain(RightColumn(dialog).Tabs, t => t.Active);
        }

        [Fact]
        public void RightColumnOfAtMostOnePageIsLeftAsItIs()
        {
            using var host = TestHost.Start(typeof(ReachableCreativeTabsModSystem), "072_ReachableCreativeTabs");
            var dialog = OpenInventory(host, 32);

            // Exactly 32 tabs leave 16 in the right column, tab16 to tab31, with no page tab.
            // Index 3 therefore maps straight to tab19.
            Assert.Equal(Enumerable.Range(16, 16).Select(i => $"tab{i}"), Names(RightColumn(dialog)));
            RightColumn(dialog).SetValue(3);
            Assert.Equal("tab19", dialog.CurrentTab);
        }
    }
}
