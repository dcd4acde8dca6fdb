/*
 * Tests the land claim GUI through the client. Open joins Ann, presses the "openclaimgui" hotkey
 * and takes the single ClaimMainProgram dialog. Click presses a named button on the current screen
 * and checks the dialog was composed again, optionally by its title. Type fills text inputs by
 * index. The tests cover the screen flow, the chat commands the buttons send, the area and
 * highlight while marking corners, the nearby-claim outlines and help scrolling.
 */
using System.Collections.Generic;
using System.Linq;
using LandClaimandGroupGui.ModRelease;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P057
{
    public class P057ClaimGuiTests
    {
        static GameHost Start() => TestHost.Start(typeof(ClaimGUIMod), "057_LandClaimandGroupGuiModRelease");

        static ClaimMainProgram Open(GameHost host)
        {
            host.Join("Ann");
            // The hotkey must report itself handled, and exactly one claim dialog must then be
            // open.
            Assert.True(host.Client.InputImpl.Press("openclaimgui"));
            return host.Client.Gui.OpenedGuis.OfType<ClaimMainProgram>().Single();
        }

        /// <summary>
        /// The screen in view is identified by its title bar text.
        /// </summary>
        static string Title(ClaimMainProgram dlg) => dlg.SingleComposer.Elements.OfType<GuiElementDialogTitleBar>().Single().GetText();

        static void Click(ClaimMainProgram dlg, string button, string expectedTitle = null)
        {
            // Each press rebuilds the screen, so Composed is checked after every click and buttons
            // are looked up fresh on the new screen.
            Assert.True(dlg.SingleComposer.FindButton(button).Click());
            Assert.True(dlg.SingleComposer.Composed);
            if (expectedTitle != null) Assert.Equal(expectedTitle, Title(dlg));
        }

        /// <summary>
        /// The index counts text inputs in order on the current screen, so 0 is the first.
        /// </summary>
        static void Type(ClaimMainProgram dlg, int input, string text) => dlg.SingleComposer.Elements.OfType<GuiElementTextInput>().ElementAt(input).SetValue(text);

        /// <summary>
        /// Sets only the client player's position, which the corner buttons use.
        /// </summary>
        static void MoveTo(GameHost host, int x, int y, int z) => host.Client.WorldImpl.Player.Entity.Pos.SetPos(x, y, z);

        [Fact]
        public void BracketKeyOpensTheMenuAndEveryScreenComposes()
        {
            using var host = Start();
            var dlg = Open(host);
            Assert.Equal("Main Menu", Title(dlg));
            // Of all this navigation, only two clicks send chat. "Create Land Claim" sends "/land
            // claim new", and "Remove" with nothing typed sends "/land free " with a trailing
            // space.
            Click(dlg, "Create Land Claim", "Claim: Create or Add To Your Claim");
            Click(dlg, "Continue", "Claim: Group and Player Settings");
            Click(dlg, "Create A Group", "Group Commands");
            Click(dlg, "Rename");
            Assert.Contains(dlg.SingleComposer.Elements.OfType<GuiElementStaticText>(), t => t.GetText() == "Old Name");
            Click(dlg, "MainMenu", "Main Menu");
            Click(dlg, "Manage Claims", "Manage Claims");
            Click(dlg, " Player and Group Settings", "Claim: Group and Player Settings");
            Click(dlg, "Back", "Manage Claims");
            Click(dlg, "Remove");
            Assert.Contains(dlg.SingleComposer.Elements.OfType<GuiElementStaticText>(), t => t.GetText().StartsWith("Pressing Confirm"));
            Click(dlg, "Back", "Manage Claims");
            Click(dlg, "Back", "Main Menu");
            Click(dlg, "Help Screen", "Help Window");
            Click(dlg, "Back", "Main Menu");

            Assert.Equal(new[] { "/land claim new", "/land free " }, host.Client.SentChatMessages);
            // Pressing the hotkey again closes the open dialog.
            Assert.True(host.Client.InputImpl.Press("openclaimgui"));
            Assert.False(dlg.IsOpened());
        }

        [Fact]
        public void ButtonsSendLandAndGroupCommandsWithWhatWasTyped()
        {
            using var host = Start();
            var dlg = Open(host);
            Click(dlg, "Manage Claims");
            // Typed text is appended to each command: "2" gives "/land list 2" and "/land free 2",
            // and "Confirm" adds "confirm" to the free command.
            Type(dlg, 0, "2");
            Click(dlg, "List");
            Click(dlg, "Remove");
            Click(dlg, "Confirm", "Manage Claims");
            Click(dlg, " Player and Group Settings");
            Type(dlg, 0, "Bob");
            Type(dlg, 1, "Home");
            Click(dlg, "All");
            Click(dlg, "Save");
            Click(dlg, "Create A Group");
            Type(dlg, 0, "Smiths");
            Type(dlg, 1, "Bob");
            Click(dlg, "OP");
            Click(dlg, "Everyone");

            Assert.Equal(new[] { "/land list 2", "/land free 2", "/land free 2 confirm", "/land claim grant Bob all", "/land claim save Home", "/group op Smiths Bob", "/group joinpolicy everyone" }, host.Client.SentChatMessages);
            // The host has no group command, so its last reply reports that.
            Assert.Contains("No such command: group", host.Client.ChatLines.Last());
        }

        [Fact]
        public void MarkedCornersGiveTheAreaAndTheDaytimeBoxFollowsResizes()
        {
            using var host = Start();
            var dlg = Open(host);
            Click(dlg, "Create Land Claim");
            // Marking the opposite corner before the starting one is refused with a chat hint.
            Click(dlg, "Opposing");
            Assert.Contains("Set your starting point first", host.Client.ChatLines);

            // The corners (100,60,100) and (110,65,104) span 10 × 5 × 4, so the area shows 200.
            MoveTo(host, 100, 60, 100);
            Click(dlg, "Starting");
            MoveTo(host, 110, 65, 104);
            Click(dlg, "Opposing");
            var area = dlg.SingleComposer.GetDynamicText("currentAreaText");
            Assert.Equal("200", area.GetText());

            // The one toggle on this screen turns on the daytime box. With step 5, "U+" raises the
            // top by 5, giving 10 × 10 × 4 = 400 and a highlight from Y 60 to 70.
            dlg.SingleComposer.Elements.OfType<GuiElementToggleButton>().Single().Toggle();
            Click(dlg, "5");
            Click(dlg, "U+");
            Assert.Equal("400", area.GetText());
            Assert.Equal(new[] { 60, 70 }, host.Client.WorldImpl.Highlights[1001].Blocks.Select(b => b.Y));

            // Shrinking east by 5 through chat updates the shown area to 5 × 10 × 4 = 200.
            host.Client.SendChatMessage("/land claim shrink east 5");
            Assert.Equal("200", area.GetText());

            // After "Add", highlight 1001 is removed and a later grow no longer changes the area
            // text.
            Click(dlg, "Add");
            Assert.False(host.Client.WorldImpl.Highlights.ContainsKey(1001));
            host.Client.SendChatMessage("/land claim grow east 5");
            Assert.Equal("200", area.GetText());
        }

        [Fact]
        public void GKeyOutlinesOnlyClaimsWithinViewDistanceAndClearsThemAgain()
        {
            using var host = Start();
            host.Join("Ann");
            MoveTo(host, 0, 100, 0);
            var claims = host.Client.WorldImpl.ClaimsImpl.All;
            // One nearby claim has two areas, one claim lies far away at 5000, and one has no
            // areas. Only the two nearby areas are outlined, as highlights 2000 and 2001.
            claims.Add(new LandClaim { Areas = new List<Cuboidi> { new Cuboidi(10, 90, 10, 20, 110, 20), new Cuboidi(21, 90, 10, 30, 110, 20) } });
            claims.Add(new LandClaim { Areas = new List<Cuboidi> { new Cuboidi(5000, 90, 5000, 5010, 110, 5010) } });
            claims.Add(new LandClaim());

            Assert.True(host.Client.InputImpl.Press("showallnearbyclaims"));
            var shown = host.Client.WorldImpl.Highlights;
            Assert.Equal(new[] { 2000, 2001 }, shown.Keys.OrderBy(k => k));
            Assert.Equal(EnumHighlightShape.Cube, shown[2001].Shape);
            // The second area's cube is given by two corner blocks, at X 21 and 30.
            Assert.Equal(new[] { 21, 30 }, shown[2001].Blocks.Select(b => b.X));

            // A second press clears all outlines.
            Assert.True(host.Client.InputImpl.Press("showallnearbyclaims"));
            Assert.Empty(shown);
        }

        [Fact]
        public void HelpScreenScrollsItsText()
        {
            using var host = Start();
            var dlg = Open(host);
            Click(dlg, "Help Screen");
            var text = dlg.SingleComposer.GetRichtext("HelpWindow");
            Assert.Contains("Creating a Land Claim", text.GetText());
            // Moving the scrollbar shifts the help text upward through its fixed Y.
            dlg.SingleComposer.GetScrollbar("ScrollBar").SetScrollbarPosition(100);
            Assert.Equal(-90, text.Bounds.fixedY);
        }
    }
}
