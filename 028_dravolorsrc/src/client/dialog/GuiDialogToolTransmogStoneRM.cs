using System;
using System.Linq;
using dravolor.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace dravolor.src.client.dialog;

/// <summary>
/// The transmog stone's picker: lists the variants the off-hand staff or armour piece exists in
/// (its "model" for a shape stone; "colorprimary" for a staff, "color" for armour with a colour
/// stone) and stores the chosen one on the stone, here and on the server through
/// PCItemTransmogStone. The stone's held interaction then swaps the off-hand item to it.
/// </summary>
public class GuiDialogToolTransmogStoneRM : GuiDialogGeneric
{
    private const string ChangeTypeAttribute = "itementity-watchedattribute-transmogstone-changetype_rm";
    private const string ComposerName = "guidialog-transmogstone-main_rm";

    private readonly EntityPlayer Player;
    private readonly ItemStack Stone;
    private readonly int rows;
    private readonly int cols;
    private string[] codes = Array.Empty<string>();
    private string[] values = Array.Empty<string>();
    private string selectedchange;

    public override double DrawOrder => 0.2;

    public GuiDialogToolTransmogStoneRM(EntityPlayer playerIn, ItemStack itemIn, ICoreClientAPI capi, int rows = 4, int cols = 4)
        : base(Lang.Get("dravolor:gui-transmogstone-name"), capi)
    {
        Player = playerIn;
        Stone = itemIn;
        this.rows = rows;
        this.cols = cols;

        CollectibleObject offhand = playerIn.LeftHandItemSlot?.Itemstack?.Collectible;
        string path = itemIn.Collectible.Code.Path;
        string variantKey = path.Contains("shape") ? "model" : offhand?.Code.Path.Contains("armor") == true ? "color" : "colorprimary";
        if (offhand?.Variant[variantKey] != null)
        {
            codes = capi.World.SearchItems(offhand.CodeWithVariant(variantKey, "*"))
                .Select(item => item.Variant[variantKey]).Where(code => code != null).Distinct().ToArray();
        }
        string fcp0 = itemIn.Collectible.FirstCodePart();
        values = codes.Select(code => Lang.Get($"dravolor:tooltip-item-{fcp0}-" + code)).ToArray();
        selectedchange = itemIn.Attributes.GetString(ChangeTypeAttribute, codes.FirstOrDefault());
    }

    public override void OnGuiOpened()
    {
        base.OnGuiOpened();
        ComposeGuis();
    }

    private void ComposeGuis()
    {
        ElementBounds listBounds = ElementBounds.Fixed(0, 30, cols * 80, 30);
        ElementBounds buttonBounds = ElementBounds.Fixed(0, 70 + rows * 5, cols * 80, 30);
        ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
        bgBounds.BothSizing = ElementSizing.FitToChildren;
        bgBounds.WithChildren(listBounds, buttonBounds);
        ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);

        int selected = Math.Max(0, Array.IndexOf(codes, selectedchange));
        Composers[ComposerName] = capi.Gui.CreateCompo(ComposerName, dialogBounds)
            .AddShadedDialogBG(bgBounds)
            .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
            .BeginChildElements(bgBounds)
            .AddDropDown(codes, values, selected, OnSelectionChanged, listBounds, CairoFont.WhiteSmallText(), "changetype")
            .AddSmallButton(Lang.Get("dravolor:gui-transmogstone-confirm"), OnConfirm, buttonBounds, EnumButtonStyle.Normal, "confirm")
            .EndChildElements()
            .Compose();
    }

    private void OnSelectionChanged(string code, bool selected)
    {
        selectedchange = code;
    }

    /// <summary>Stores the selection on the stone and closes; without any variant nothing is stored.</summary>
    private bool OnConfirm()
    {
        if (selectedchange != null)
        {
            NetworkHandlerRM.clientChannel.SendPacket(new PCItemTransmogStone { inputMessage = selectedchange });
            Stone.Attributes.SetString(ChangeTypeAttribute, selectedchange);
        }
        TryClose();
        return true;
    }
}
