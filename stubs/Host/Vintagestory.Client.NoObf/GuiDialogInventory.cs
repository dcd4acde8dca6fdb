// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.Client.NoObf
{
    /// <summary>
    /// The player's inventory dialog in its creative layout (the survival layout is not modelled): one tab per creative tab code
    /// of the known collectibles, the first 16 in the left column ("verticalTabs"), the rest in the right one ("verticalTabsR").
    /// A click on a tab makes it the current tab, whose code is CurrentTab.
    /// </summary>
    public class GuiDialogInventory : GuiDialog
    {
        const int LeftColumnTabs = 16;
        int currentTabIndex;
        string[] tabCodes = new string[0];

        public GuiDialogInventory(ICoreClientAPI capi) : base(capi) { }

        public override string ToggleKeyCombinationCode => "inventorydialog";

        /// <summary>The code of the tab shown.</summary>
        public string CurrentTab => currentTabIndex < tabCodes.Length ? tabCodes[currentTabIndex] : null;
        /// <summary>The codes of all tabs, in their order.</summary>
        public string[] TabCodes => tabCodes;

        public override void OnGuiOpened() => ComposeGui(true);
        public override void OnGuiClosed() => Composers.ClearComposers();

        public void ComposeGui(bool firstBuild)
        {
            tabCodes = capi.World.Collectibles.SelectMany(c => c.CreativeInventoryTabs ?? new string[0]).Distinct().ToArray();
            ComposeCreativeInvDialog();
        }

        void OnTabClicked(GuiTab tab)
        {
            currentTabIndex = tab.DataInt;
            ComposeGui(false);
        }

        static ElementBounds TabColumn(double x) => ElementBounds.Fixed(x, 0, 120, LeftColumnTabs * GuiElementVerticalTabs.TabHeight);

        static GuiTab[] Tabs(IEnumerable<string> codes, int firstIndex) => codes.Select((code, i) => new GuiTab { Name = code, DataInt = firstIndex + i }).ToArray();

        void ComposeCreativeInvDialog()
        {
            GuiTab[] tabs = Tabs(tabCodes, 0);
            ElementBounds bounds = ElementBounds.Fixed(0, 0, 640, LeftColumnTabs * GuiElementVerticalTabs.TabHeight);
            Composers["maininventory"] = capi.Gui.CreateCompo("inventory-creative", bounds)
                // The right column's handler adds the 16 tabs of the left column to the clicked position.
                .AddVerticalTabs(tabs.Skip(LeftColumnTabs).ToArray(), TabColumn(520), (index, tab) => OnTabClicked(tabs[index + LeftColumnTabs]), "verticalTabsR")
                .AddVerticalTabs(tabs.Take(LeftColumnTabs).ToArray(), TabColumn(0), (index, tab) => OnTabClicked(tabs[index]), "verticalTabs")
                .Compose();
            // The current tab is shown selected without calling the handler again.
            if (currentTabIndex >= LeftColumnTabs) Composers["maininventory"].GetVerticalTab("verticalTabsR").SetValue(currentTabIndex - LeftColumnTabs, false);
            else if (currentTabIndex < tabs.Length) Composers["maininventory"].GetVerticalTab("verticalTabs").SetValue(currentTabIndex, false);
        }
    }
}
