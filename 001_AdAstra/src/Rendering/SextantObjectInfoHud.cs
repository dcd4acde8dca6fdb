/*
 * A passive HUD panel at the top centre of the screen that shows a name line and a coordinates
 * line. It receives no keyboard or mouse events. SetContent both updates the two dynamic texts and
 * opens or closes the panel, so callers control visibility by passing a name or null.
 */
using Vintagestory.API.Client;

namespace AdAstra.Rendering;

public class SextantObjectInfoHud : HudElement
{
    public override string ToggleKeyCombinationCode => null;

    public override bool ShouldReceiveKeyboardEvents()
    {
        return false;
    }

    public override bool ShouldReceiveMouseEvents()
    {
        return false;
    }

    public override double DrawOrder => 0.11;

    public SextantObjectInfoHud(ICoreClientAPI capi) : base(capi)
    {
        ComposeHud();
    }

    private void ComposeHud()
    {
        ElementBounds dialogBounds = new ElementBounds
        {
            Alignment = EnumDialogArea.CenterTop,
            BothSizing = ElementSizing.Fixed,
            fixedWidth = 380.0,
            fixedHeight = 50.0,
            fixedX = 0.0,
            fixedY = 5.0
        };
        ElementBounds nameBounds = ElementBounds.Fixed(10.0, 10.0, 360.0, 20.0);
        ElementBounds coordsBounds = ElementBounds.Fixed(10.0, 32.0, 360.0, 18.0);
        CairoFont nameFont = CairoFont.WhiteSmallText().WithColor(new[] { 1.0, 0.87, 0.5, 1.0 });
        CairoFont coordsFont = CairoFont.WhiteSmallText().WithColor(new[] { 0.85, 0.85, 0.9, 0.9 });

        // Composed once in the constructor under the "sextant-info" key; SetContent reuses this
        // composer instead of rebuilding it.
        Composers["sextant-info"] = capi.Gui
            .CreateCompo("adastra:sextant-info", dialogBounds)
            .AddShadedDialogBG(ElementBounds.Fill, false, 5.0, 0.75f)
            .BeginChildElements()
            .AddDynamicText("", nameFont, nameBounds, "name")
            .AddDynamicText("", coordsFont, coordsBounds, "coords")
            .EndChildElements()
            .Compose(true);
    }

    public void SetContent(string name, string coords)
    {
        // A null name hides the panel. A name with null coords shows an empty second line.
        if (name == null)
        {
            if (IsOpened())
            {
                TryClose();
            }
            return;
        }

        Composers["sextant-info"].GetDynamicText("name")?.SetNewText(name, true, false, false);
        Composers["sextant-info"].GetDynamicText("coords")?.SetNewText(coords ?? "", true, false, false);

        if (!IsOpened())
        {
            TryOpen();
        }
    }
}
