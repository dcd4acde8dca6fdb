/*
 * Builds the in-game server info panel: a scrolling rich-text area that switches between the
 * server description, the rules and the mods loaded on this client, plus a row of link buttons and
 * a startup toggle. SetupPanel reads the mod system's ServerConfig and ClientConfig once, when the
 * panel is constructed. SelectTab fills the rich text, then UpdateScrollbar sizes it and resets
 * the scroll to the top. The scrollbar callback then moves the text by changing its fixedY. The
 * toggle flips the client setting and saves it through the mod system.
 */
using System.Linq;
using System.Text;
using VSServerPanel.System;
using VSServerPanel.System.Managers;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace VSServerPanel.Gui;

public class GuiServerPanel : GuiDialog
{
    /// <summary>
    /// Source of both configs; SetupPanel reads ServerConfig directly, so on the client the config
    /// packet must already have arrived before a panel is constructed.
    /// </summary>
    private readonly VsServerPanelMod _modSystem;
    private CairoFont _contentFont;
    /// <summary>
    /// Kept so UpdateScrollbar can use the clip's fixed height as the scrollbar's visible height.
    /// </summary>
    private ElementBounds VisibleClipBounds { get; set; }
    public override string ToggleKeyCombinationCode => "VSServerPanel";
    /// <summary>
    /// Label beside the startup toggle; CheckShowOnLoad rewrites it from ClientConfig before it is
    /// shown.
    /// </summary>
    private string _showOnLoadText = "Show On Startup";

    public GuiServerPanel(ICoreClientAPI capi) : base(capi)
    {
        _modSystem = capi.ModLoader.GetModSystem<VsServerPanelMod>();
        _contentFont = CairoFont.WhiteMediumText().WithFontSize(20);

        SetupPanel();
    }


    private void SetupPanel()
    {
        CheckShowOnLoad();

        // Calculate element bounds
        var textHolderBounds = ElementBounds
            .Fixed(0, 62, 1024, 500)
            .WithFixedWidth(1024)
            .WithAlignment(EnumDialogArea.CenterFixed);

        // The clip copies the text holder's bounds, so the inset and scrollbar placed in it share
        // its 500 pixel height; the 994 wide inset, a 10 pixel gap and the 20 wide scrollbar at x
        // 1004 fill the 1024 width.
        var clipBounds = textHolderBounds.FlatCopy();
        VisibleClipBounds = clipBounds;

        var insetBounds = ElementBounds
            .Fixed(0, 0, 994, 500)
            .WithParent(clipBounds)
            .WithAlignment(EnumDialogArea.LeftTop);

        var scrollBarBounds = ElementBounds
            .Fixed(1004, 0, 20, 500)
            .WithParent(clipBounds)
            .WithAlignment(EnumDialogArea.LeftTop);

        var showOnLoadButtonBounds = ElementBounds
            .Fixed(-35, 26, 140, 40)
            .WithAlignment(EnumDialogArea.RightTop);

        var showOnLoadButtonTextBounds = ElementBounds
            .Fixed(0, 20, 30, 30)
            .WithAlignment(EnumDialogArea.RightTop);

        var socialButtonsBounds = ElementBounds
            .Fixed(0, 590, 1024, 40);


        // Social tabs setup
        var noSocialsSetText = new GuiElementStaticText(capi, _modSystem.ServerConfig.NoSocialsText,
            EnumTextOrientation.Center, ElementBounds
                .Fixed(0, 0, 1024, 30), CairoFont.WhiteMediumText().WithFontSize(18));

        var socialButtonsContainer = new GuiElementContainer(capi, socialButtonsBounds);

        // Check if socials are enabled
        if (_modSystem.ServerConfig.DisableAllSocials.Equals(false))
        {
            var xOffset = 0;
            // The query is lazy: each Select runs only when the foreach below pulls the next item,
            // after the previous pass added 140 to xOffset. Buttons therefore land at x 0, 140,
            // 280 and so on, each 120 wide with 20 between them. The indexer needs every Socials
            // key to exist in ActiveSocials, or a KeyNotFoundException is thrown.
            var enabledSocials = _modSystem.ServerConfig.Socials
                .Where(social => _modSystem.ServerConfig.ActiveSocials[social.Key])
                .Select(social => new
                {
                    social,
                    buttonBounds = ElementBounds.Fixed(xOffset, 0, 120, 40)
                })
                .Select(n => new GuiElementTextButton(capi, n.social.Key,
                    CairoFont.WhiteMediumText().WithFontSize(19),
                    CairoFont.WhiteMediumText().WithFontSize(22),
                    () =>
                    {
                        UrlManager.OpenUrl(capi, n.social.Value);
                        return false;
                    },
                    n.buttonBounds,
                    EnumButtonStyle.Normal));

            foreach (var button in enabledSocials)
            {
                socialButtonsContainer.Add(button);
                xOffset += 140;

                // The row's bounds are refitted to their children and recentred after each button,
                // so the whole row stays centred however many socials are enabled.
                socialButtonsBounds.horizontalSizing = ElementSizing.FitToChildren;
                socialButtonsBounds.WithChildren(button.Bounds);
                socialButtonsBounds.WithAlignment(EnumDialogArea.CenterFixed);
            }
        }
        // If no tabs are enabled
        else
        {
            // With all socials disabled, the row holds only the configured NoSocialsText, centred
            // the same way.
            socialButtonsContainer.Add(noSocialsSetText);

            socialButtonsBounds.horizontalSizing = ElementSizing.FitToChildren;
            socialButtonsBounds.WithChildren(noSocialsSetText.Bounds);
            socialButtonsBounds.WithAlignment(EnumDialogArea.CenterFixed);
        }


        // The three tab buttons sit side by side at x 0, 120 and 240, each 120 wide, and each
        // calls SelectTab with its own code.
        var tabDescriptonButton = new GuiElementTextButton(capi, "Description",
            CairoFont.WhiteMediumText().WithFontSize(20), CairoFont.WhiteMediumText().WithFontSize(22),
            OnDescriptionClick,
            ElementBounds.Fixed(0, 20, 120, 40).WithAlignment(EnumDialogArea.LeftTop), EnumButtonStyle.Normal);

        var tabRulesButton = new GuiElementTextButton(capi, "Rules List", CairoFont.WhiteMediumText().WithFontSize(20),
            CairoFont.WhiteMediumText().WithFontSize(22),
            OnRulesClick,
            ElementBounds.Fixed(120, 20, 120, 40).WithAlignment(EnumDialogArea.LeftTop), EnumButtonStyle.Normal);

        var tabModsButton = new GuiElementTextButton(capi, "Mod List", CairoFont.WhiteMediumText().WithFontSize(20),
            CairoFont.WhiteMediumText().WithFontSize(22), OnModsClick,
            ElementBounds.Fixed(240, 20, 120, 40).WithAlignment(EnumDialogArea.LeftTop), EnumButtonStyle.Normal);


        var backgroundBounds = ElementBounds
            .Fill
            .WithFixedPadding(GuiStyle.ElementToDialogPadding);
        backgroundBounds.BothSizing = ElementSizing.FitToChildren;
        // Every bounds in the dialog is made a child of the background, so FitToChildren can size
        // the background around all of them.
        backgroundBounds.WithChildren(textHolderBounds, insetBounds, clipBounds, scrollBarBounds,
            socialButtonsBounds, showOnLoadButtonBounds, showOnLoadButtonTextBounds);


        var title = GetServerNameFromConfig();
        var dialogBounds = ElementStdBounds
            .AutosizedMainDialog
            .WithAlignment(EnumDialogArea.CenterMiddle);

        // The rich text sits inside a clip, so text moved above or below the 500 pixel window is
        // cut off. The keys given here are the ones that later lookups such as
        // GetRichtext("textPanel") depend on.
        SingleComposer = capi.Gui.CreateCompo(title, dialogBounds)
            .AddShadedDialogBG(backgroundBounds)
            .AddDialogTitleBar(title, OnTitleBarCloseClicked, CairoFont.WhiteMediumText().WithFontSize(26))
            .BeginChildElements(backgroundBounds)
            .BeginClip(clipBounds)
            .AddInset(ElementBounds.Fill, 3, 0.85f)
            .AddRichtext("", _contentFont, insetBounds, "textPanel")
            .EndClip()
            .AddVerticalScrollbar(OnNewScrollbarValue, scrollBarBounds, "textAreaScrollbar")
            .AddInteractiveElement(tabDescriptonButton, "descriptionButton")
            .AddInteractiveElement(tabRulesButton, "rulesListButton")
            .AddInteractiveElement(tabModsButton, "modsListButton")
            .AddDynamicText(_showOnLoadText, CairoFont.WhiteMediumText().WithFontSize(18)
                .WithOrientation(EnumTextOrientation.Right), showOnLoadButtonBounds,
                "showOnLoadButtonText")
            .AddToggleButton("", CairoFont.WhiteMediumText().WithFontSize(18), ToggleShowOnLoad,
                showOnLoadButtonTextBounds,
                "showOnLoadButton")
            .AddInteractiveElement(socialButtonsContainer, "SocialButtonBounds")
            .EndChildElements()
            .Compose();
        
        // The rich text is composed empty, so Description is loaded once composition is done, and
        // then the label and toggle are synced to ClientConfig.
        OnDescriptionClick(); // Force on load
        SingleComposer.GetDynamicText("showOnLoadButtonText").SetNewText(_showOnLoadText);
        SingleComposer.GetToggleButton("showOnLoadButton").SetValue(_modSystem.ClientConfig.ShowOnLoad);
    }

    private bool OnDescriptionClick()
    {
        SelectTab("Description");
        return true;
    }

    private bool OnRulesClick()
    {
        SelectTab("Rules");
        return true;
    }

    private bool OnModsClick()
    {
        SelectTab("Mods");
        return true;
    }

    private void CheckShowOnLoad()
    {
        _showOnLoadText = _modSystem.ClientConfig.ShowOnLoad ? "Show On Startup" : "Hide On Startup";
    }

    /// <summary>
    /// The incoming value is not read; the stored setting is flipped, and then the label, the
    /// toggle state and the saved client config file are updated to match it.
    /// </summary>
    private void ToggleShowOnLoad(bool value)
    {
        _modSystem.ClientConfig.ShowOnLoad = !_modSystem.ClientConfig.ShowOnLoad;
        CheckShowOnLoad();

        SingleComposer.GetDynamicText("showOnLoadButtonText").SetNewText(_showOnLoadText);
        SingleComposer.GetToggleButton("showOnLoadButton").SetValue(_modSystem.ClientConfig.ShowOnLoad);
        _modSystem.UpdateClientConfig(_modSystem.CoreClientApi);
    }

    private void OnNewScrollbarValue(float value)
    {
        var richTextElement = SingleComposer.GetRichtext("textPanel");
        // Moving the text up inside the clip produces the scroll. For example, a value of 120 sets
        // fixedY to -120, hiding the first 120 pixels above the clip.
        richTextElement.Bounds.fixedY = 0 - value;
        richTextElement.Bounds.CalcWorldBounds();
    }

    /// <summary>
    /// Passed to SetNewText so that VTML links, such as the mod list entries, open through the
    /// game's link handler.
    /// </summary>
    private void OnLinkClick(LinkTextComponent comp)
    {
        capi.Gui.OpenLink(comp.Href);
    }

    private void SelectTab(string code)
    {
        // An unrecognised code shows "Unknown tab" instead of throwing.
        var tabText = code switch
        {
            "Description" => GetDescriptionFromConfig(),
            "Rules" => GetRulesFromConfig(),
            "Mods" => GetModsInfo(),
            _ => "Unknown tab"
        };

        var richText = SingleComposer.GetRichtext("textPanel");
        richText.SetNewText(tabText, _contentFont, OnLinkClick);
        // Heights must be computed here, because UpdateScrollbar reads TotalHeight next.
        richText.CalcHeightAndPositions();

        UpdateScrollbar();
    }

    private void UpdateScrollbar()
    {
        var richText = SingleComposer.GetRichtext("textPanel");
        var textAreaScrollbar = SingleComposer.GetScrollbar("textAreaScrollbar");

        // Stretching the element to the full text height leaves the clip to decide what is
        // visible.
        richText.Bounds.fixedHeight = richText.TotalHeight;
        richText.Bounds.CalcWorldBounds();

        // The visible height is the clip's height and the total is the text height, for example
        // 500 visible of 1500 total.
        textAreaScrollbar.SetHeights((float)VisibleClipBounds.fixedHeight,
            (float)richText.TotalHeight);

        // Each tab switch starts scrolled to the top, with the scrollbar and text offset reset
        // together.
        textAreaScrollbar.CurrentYPosition = 0;
        richText.Bounds.fixedY = 0;
        richText.Bounds.CalcWorldBounds();
    }

    private string GetServerNameFromConfig()
    {
        return _modSystem.ServerConfig.ServerName;
    }

    private string GetDescriptionFromConfig()
    {
        // Each config entry becomes one VTML line by joining with <br>; a null array leaves the
        // panel empty.
        return _modSystem.ServerConfig.ServerDescription != null
            ? string.Join("<br>", _modSystem.ServerConfig.ServerDescription)
            : "";
    }

    private string GetRulesFromConfig()
    {
        return _modSystem.ServerConfig.Rules != null
            ? string.Join("<br>", _modSystem.ServerConfig.Rules)
            : "";
    }

    private string GetModsInfo()
    {
        var modDetails = new StringBuilder();
        // Lists this client's loaded mods, numbered from 1, each linked by its mod ID and shown
        // with name, version and ID.
        modDetails.AppendLine("<strong>Loaded Mods:</strong><br>");

        var modCounter = 1;
        foreach (var mod in capi.ModLoader.Mods)
        {
            modDetails.Append($"{modCounter}. <a href=\"https://mods.vintagestory.at/{mod.Info.ModID}\">");
            modDetails.Append($"<strong>{mod.Info.Name}</strong></a>");
            modDetails.Append($"(v{mod.Info.Version}) - ");
            modDetails.Append($"<font color=\"#cccccc\">ID: {mod.Info.ModID}</font><br>");

            modCounter++;
        }

        return modDetails.ToString();
    }

    private void OnTitleBarCloseClicked()
    {
        TryClose();
    }
}
