// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Config;

namespace Vintagestory.Client.NoObf
{
    /// <summary>The character dialog (hotkey C): its "playerstats" composer lists the player's stats as label/value rows.</summary>
    public class GuiDialogCharacter : GuiDialogCharacterBase
    {
        public GuiDialogCharacter(ICoreClientAPI capi) : base(capi) { }

        public override string ToggleKeyCombinationCode => "characterdialog";

        public override void OnGuiOpened()
        {
            var font = CairoFont.WhiteDetailText();
            var composer = capi.Gui.CreateCompo("playerstats", ElementStdBounds.AutosizedMainDialog)
                .AddShadedDialogBG(ElementBounds.Fill)
                .AddDialogTitleBar(Lang.Get("Stats"), () => TryClose());
            string[] stats = { "Health Points", "Satiety", "Body temperature" };
            for (int i = 0; i < stats.Length; i++)
            {
                composer.AddStaticText(Lang.Get(stats[i]), font, ElementBounds.Fixed(0, 30 + i * 20, 150, 20), "stat-label-" + i)
                    .AddStaticText("", font, ElementBounds.Fixed(165, 30 + i * 20, 120, 20), "stat-value-" + i);
            }
            Composers["playerstats"] = composer.Compose();
            OnComposeExtraGuis();
        }
    }
}
