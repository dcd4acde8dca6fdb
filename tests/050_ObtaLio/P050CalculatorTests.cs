/*
 * Tests the ore calculator dialog that the obtalio_open hotkey toggles on the client. The dialog
 * opens only once a player has joined and only in survival or creative mode. The result line comes
 * from the "resultText" rich text. The typed ingot count is clamped and remembered separately for
 * each alloy, nuggets are rounded per ingot, and moving a slider rebalances the other metals.
 */
using System.Linq;
using ObtaLio;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Common;
using Xunit;

namespace Tests.P050
{
    public class P050CalculatorTests
    {
        static GameHost Start() => TestHost.Start(typeof(ObtaLioMod), "050_ObtaLio");

        /// <summary>
        /// Joins a player, presses the hotkey and expects exactly one calculator dialog to be open.
        /// </summary>
        static GuiDialogOreCalculator Open(GameHost host)
        {
            host.Join("Ann");
            Assert.True(host.Client.InputImpl.Press("obtalio_open"));
            return host.Client.Gui.OpenedGuis.OfType<GuiDialogOreCalculator>().Single();
        }

        static string Result(GuiDialogOreCalculator dlg) => dlg.SingleComposer.GetRichtext("resultText").GetText();

        [Fact]
        public void F9TogglesTheComposedCalculatorOnlyForAPlayerInSurvivalOrCreative()
        {
            using var host = Start();
            Assert.Equal((int)GlKeys.F9, host.Client.Input.GetHotKeyByCode("obtalio_open").CurrentMapping.KeyCode);
            // With no player joined yet, the key press is not handled.
            Assert.False(host.Client.InputImpl.Press("obtalio_open"));

            var dlg = Open(host);
            Assert.True(dlg.SingleComposer.Composed);
            // The default alloy for one ingot: 18 + 2 = 20 nuggets.
            Assert.Equal("Copper: 18   Tin: 2", Result(dlg));

            Assert.True(host.Client.InputImpl.Press("obtalio_open"));
            Assert.False(dlg.IsOpened());

            host.Client.WorldImpl.Player.WorldData.CurrentGameMode = EnumGameMode.Spectator;
            Assert.False(host.Client.InputImpl.Press("obtalio_open"));
            Assert.False(dlg.IsOpened());
        }

        [Fact]
        public void IngotCountIsCappedAndKeptPerAlloy()
        {
            using var host = Start();
            var dlg = Open(host);
            var input = dlg.SingleComposer.GetNumberInput("ingotInput");
            input.SetValue("3");
            Assert.Equal("Copper: 54   Tin: 6", Result(dlg));

            input.SetValue("30");
            // 30 is written back into the field as 24; 24 ingots × 20 gives 480 nuggets, split 432
            // copper and 48 tin.
            Assert.Equal("24", input.GetText());
            Assert.Equal("Copper: 432   Tin: 48", Result(dlg));

            input.SetValue("abc");
            // Non-numeric text leaves the last valid count in effect.
            Assert.Equal("Copper: 432   Tin: 48", Result(dlg));

            dlg.SingleComposer.FindButton("Brass").Click();
            // Each alloy keeps its own count: Brass starts again at 1, and Tin Bronze comes back
            // at 24.
            Assert.Equal("1", dlg.SingleComposer.GetNumberInput("ingotInput").GetText());
            dlg.SingleComposer.FindButton("Tin Bronze").Click();
            Assert.Equal("24", dlg.SingleComposer.GetNumberInput("ingotInput").GetText());
        }

        [Fact]
        public void NuggetRoundingIsFixedUpToTwentyPerIngot()
        {
            using var host = Start();
            var dlg = Open(host);
            dlg.SingleComposer.FindButton("Pewter").Click();
            // 87/7/3 rounds up to 18 + 2 + 1 = 21 nuggets; the largest share gives one back.
            Assert.Equal("Tin: 17   Lead: 2   Copper: 1", Result(dlg));
        }

        [Fact]
        public void SliderRebalancesOtherMetalsWithinTheirRanges()
        {
            using var host = Start();
            var dlg = Open(host);
            dlg.SingleComposer.FindButton("Bismuth Bronze").Click();
            dlg.SingleComposer.GetSlider("slider_copper").TriggerOnlySetValue(70);

            Assert.Equal("70% (50-70%)", dlg.SingleComposer.GetStaticText("pct_copper").GetText());
            Assert.Equal("20% (20-30%)", dlg.SingleComposer.GetStaticText("pct_zinc").GetText());
            Assert.Equal(11, dlg.SingleComposer.GetSlider("slider_bismuth").GetValue());
            // The three metals still add up to one ingot's 20 nuggets (13 + 4 + 3).
            Assert.Equal("Copper: 13   Zinc: 4   Bismuth: 3", Result(dlg));
        }
    }
}
