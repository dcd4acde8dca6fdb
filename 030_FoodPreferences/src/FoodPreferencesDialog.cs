/*
 * Shows a client dialog with the player's foods sorted into preference-tier tabs, plus a final tab
 * listing active cravings. TryOpen builds the GUI before opening, and OnGuiOpened then listens for
 * changes to the player's watched "foodpreferences" attribute. A change only sets pendingRefresh,
 * and the next OnRenderGUI frame rebuilds the dialog. While the cravings tab is shown, OnRenderGUI
 * also rebuilds it every quarter in-game hour so the countdowns stay current. Every rebuild
 * replaces the whole composer with fresh service data, reselects the stored tab and scrolls back
 * to the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace FoodPreferences;

public sealed class FoodPreferencesDialog : GuiDialog
{
    /// <summary>
    /// Array position is the tab index held in activeTabIndex and passed to OnTabClicked. The last
    /// entry's null tier marks the cravings tab, and its empty name is unused because BuildTabs
    /// takes that label from the language file.
    /// </summary>
    private static readonly TabSpec[] TabSpecs =
    [
        new("Favorites", FoodPreferenceTier.Favorite),
        new("Liked", FoodPreferenceTier.Liked),
        new("Neutral", FoodPreferenceTier.Neutral),
        new("Disliked", FoodPreferenceTier.Disliked),
        new("Hated", FoodPreferenceTier.Hated),
        new("", null)
    ];

    /// <summary>
    /// Watched-attribute key whose changes trigger a refresh.
    /// </summary>
    private const string PreferencesRootKey = "foodpreferences";
    /// <summary>
    /// Keys for looking up composed elements after Compose.
    /// </summary>
    private const string TabsKey = "tabs";
    private const string ScrollbarKey = "scrollbar";
    private const string ContentKey = "content";

    private readonly ICoreClientAPI clientApi;
    private readonly FoodPreferenceService service;
    private int activeTabIndex;
    /// <summary>
    /// Set by each ComposeDialog; before the first one these are null, which the scroll methods
    /// check for.
    /// </summary>
    private ElementBounds clipBounds = null!;
    private ElementBounds contentBounds = null!;
    /// <summary>
    /// Unscrolled Y of the content; scrolling subtracts the offset from it.
    /// </summary>
    private double contentBaseY;
    /// <summary>
    /// Content height minus viewport height, never below zero.
    /// </summary>
    private double maxScrollOffset;
    /// <summary>
    /// Keeps the exact tree the listener was added to, so unregistering reaches it even if the
    /// player entity has changed since.
    /// </summary>
    private SyncedTreeAttribute? watchedAttributes;
    /// <summary>
    /// Set by the attribute listener or the cravings timer and consumed once per frame in
    /// OnRenderGUI.
    /// </summary>
    private bool pendingRefresh;
    /// <summary>
    /// In-game TotalHours of the next cravings rebuild; ComposeDialog sets it to -1 on preference
    /// tabs.
    /// </summary>
    private double nextCravingsRefreshTotalHours = -1;

    /// <summary>
    /// Null means the dialog has no hotkey of its own.
    /// </summary>
    public override string? ToggleKeyCombinationCode => null;

    public FoodPreferencesDialog(ICoreClientAPI capi, FoodPreferenceService service) : base(capi)
    {
        clientApi = capi;
        this.service = service;
    }

    public override bool TryOpen()
    {
        clientApi.Logger.Notification("[Food Preferences] TryOpen called.");
        // Composing first ensures SingleComposer exists when the base class opens the dialog.
        ComposeDialog();
        return base.TryOpen();
    }

    public override void OnGuiOpened()
    {
        clientApi.Logger.Notification("[Food Preferences] OnGuiOpened called.");
        base.OnGuiOpened();
        // The listener lives only while the dialog is open; OnGuiClosed and Dispose both remove
        // it.
        RegisterWatchedAttributesListener();
    }

    public override void OnGuiClosed()
    {
        UnregisterWatchedAttributesListener();
        base.OnGuiClosed();
    }

    public override void Dispose()
    {
        UnregisterWatchedAttributesListener();
        base.Dispose();
    }

    public override void OnRenderGUI(float deltaTime)
    {
        // Example: at TotalHours 10.0 the next rebuild is set for 10.25, so the craving countdowns
        // redraw every 0.25 in-game hours; a negative value fires at once.
        if (IsOpened() && IsCravingsTabActive())
        {
            // With no calendar the time counts as 0.
            var currentHours = clientApi.World?.Calendar?.TotalHours ?? 0;
            if (nextCravingsRefreshTotalHours < 0 || currentHours >= nextCravingsRefreshTotalHours)
            {
                pendingRefresh = true;
                nextCravingsRefreshTotalHours = currentHours + 0.25;
            }
        }

        // The flag is cleared before rebuilding so a listener call during composition still causes
        // another refresh.
        if (pendingRefresh && IsOpened())
        {
            pendingRefresh = false;
            ComposeDialog();
        }

        base.OnRenderGUI(deltaTime);
    }

    private void ComposeDialog()
    {
        clientApi.Logger.Notification("[Food Preferences] Composing dialog for tab {0}...", activeTabIndex);
        var player = clientApi.World.Player;
        var world = clientApi.World;
        var entries = service.GetListEntries(player, world);
        var cravings = service.GetActiveCravings(player, world);
        // Tiers with no entries are absent here; BuildTabs shows them as 0.
        var countsByTier = entries.GroupBy(entry => entry.Tier).ToDictionary(group => group.Key, group => group.Count());
        var selectedTab = TabSpecs[activeTabIndex];
        // The cravings tab gets no preference entries.
        var filteredEntries = selectedTab.Tier is null ? [] : entries.Where(entry => entry.Tier == selectedTab.Tier.Value).ToList();

        var dialogBounds = ElementStdBounds.AutosizedMainDialog;
        var bgBounds = ElementStdBounds.DialogBackground().WithFixedPadding(GuiStyle.ElementToDialogPadding, GuiStyle.ElementToDialogPadding);
        var tabBounds = ElementBounds.Fixed(0, 40, 760, 35);
        var mainBounds = ElementBounds.Fixed(0, 80, 760, 520);

        // clipBounds is the visible viewport; contentBounds is its child, so its fixedY is
        // relative to it and scrolling moves it inside the clip.
        clipBounds = ElementBounds.Fixed(10, 90, 725, 500);
        contentBounds = ElementBounds.Fixed(0, 0, 700, 500).WithParent(clipBounds);
        contentBaseY = contentBounds.fixedY;
        var scrollbarBounds = ElementStdBounds.VerticalScrollbar(clipBounds);
        var tabFont = CairoFont.WhiteSmallText();
        var tabActiveFont = CairoFont.WhiteSmallText().WithColor(GuiStyle.ActiveButtonTextColor);
        // The tab's tier picks the body: preference list for a tier, craving list for null.
        var contentComponents = selectedTab.Tier.HasValue ? BuildPreferenceComponents(filteredEntries) : BuildCravingComponents(cravings);

        // Restarts the quarter-hour timer on the cravings tab and disables it elsewhere.
        nextCravingsRefreshTotalHours = selectedTab.Tier.HasValue ? -1 : ((clientApi.World?.Calendar?.TotalHours ?? 0) + 0.25);

        // The rich text sits between BeginClip and EndClip, so content taller than clipBounds is
        // cut off and reached through the scrollbar.
        SingleComposer = clientApi.Gui
            .CreateCompo("foodpreferences.dialog", dialogBounds)
            .AddShadedDialogBG(bgBounds)
            .AddDialogTitleBar(
                Lang.Get("foodpreferences:title"),
                () => OnTitleBarClose())
            .BeginChildElements(bgBounds)
            .AddHorizontalTabs(BuildTabs(countsByTier, cravings.Count), tabBounds, OnTabClicked, tabFont, tabActiveFont, TabsKey)
            .AddInset(mainBounds)
            .AddVerticalScrollbar(OnScrollbarChanged, scrollbarBounds, ScrollbarKey)
            .BeginClip(clipBounds)
            .AddRichtext(contentComponents, contentBounds, ContentKey)
            .EndClip()
            .EndChildElements()
            .Compose();

        // Selects the stored tab in the new tab strip; false keeps this from calling OnTabClicked
        // and rebuilding again.
        SingleComposer.GetHorizontalTabs(TabsKey).SetValue(activeTabIndex, false);
        // The rich text's height is only known after Compose, so scroll sizes are set here.
        UpdateScrollbarHeights();
        clientApi.Logger.Notification("[Food Preferences] Dialog composition complete.");
    }

    private void OnTitleBarClose() => TryClose();

    private void RegisterWatchedAttributesListener()
    {
        // Removing any earlier registration first prevents a second listener when the dialog is
        // opened again.
        UnregisterWatchedAttributesListener();
        // If any link is null, no listener is added and watchedAttributes stays null.
        watchedAttributes = clientApi.World?.Player?.Entity?.WatchedAttributes;
        watchedAttributes?.RegisterModifiedListener(PreferencesRootKey, OnPreferencesChanged);
    }

    private void UnregisterWatchedAttributesListener()
    {
        if (watchedAttributes is null) return;
        watchedAttributes.UnregisterListener(OnPreferencesChanged);
        watchedAttributes = null;
    }

    private void OnPreferencesChanged() => pendingRefresh = true;

    private void OnTabClicked(int tabIndex)
    {
        // Out-of-range indices are ignored.
        if (tabIndex < 0 || tabIndex >= TabSpecs.Length) return;
        activeTabIndex = tabIndex;
        ComposeDialog();
    }

    /// <summary>
    /// Example: viewport 500 and text 820 tall give content 820 and max offset 320; text 300 tall
    /// gives content 500 and offset 0. It then scrolls to the top.
    /// </summary>
    private void UpdateScrollbarHeights()
    {
        if (SingleComposer is null || clipBounds is null) return;
        var richtext = SingleComposer.GetRichtext(ContentKey);
        var viewportHeight = (float)clipBounds.fixedHeight;
        var contentHeight = (float)Math.Max(viewportHeight, richtext.TotalHeight);
        maxScrollOffset = Math.Max(0, contentHeight - viewportHeight);
        SingleComposer.GetScrollbar(ScrollbarKey).SetHeights(viewportHeight, contentHeight);
        OnScrollbarChanged(0);
    }

    private void OnScrollbarChanged(float value)
    {
        if (contentBounds is null || SingleComposer is null) return;
        // Example: value 400 with max 320 gives offset 320, so fixedY becomes contentBaseY - 320.
        var scrollOffset = Math.Clamp((double)value, 0, maxScrollOffset);
        var bounds = SingleComposer.GetRichtext(ContentKey).Bounds;
        bounds.fixedY = contentBaseY - scrollOffset;
        // Recomputes the absolute position after fixedY changes so the move takes effect.
        bounds.CalcWorldBounds();
    }

    private GuiTab[] BuildTabs(IReadOnlyDictionary<FoodPreferenceTier, int> countsByTier, int activeCravingCount)
    {
        var tabs = new GuiTab[TabSpecs.Length];
        for (var index = 0; index < TabSpecs.Length; index++)
        {
            var spec = TabSpecs[index];
            // Tier tabs read like "Liked (3)", and the cravings tab shows the active craving
            // count.
            var name = spec.Tier is null
                ? $"{Lang.Get("foodpreferences:tab.cravings")} ({activeCravingCount})"
                : $"{spec.Name} ({(countsByTier.TryGetValue(spec.Tier.Value, out var count) ? count : 0)})";
            
            tabs[index] = new GuiTab { Name = name, DataInt = index };
        }
        return tabs;
    }

    /// <summary>
    /// Each entry adds an item icon floated right and a label coloured by its tier; an empty list
    /// gives a single grey message.
    /// </summary>
    private RichTextComponentBase[] BuildPreferenceComponents(List<FoodPreferenceListEntry> entries)
    {
        if (entries.Count == 0)
        {
            return new RichTextComponentBase[]
            {
                new RichTextComponent(clientApi, Lang.Get("foodpreferences:empty"), CairoFont.WhiteSmallText().WithColor(new[] { 0.6, 0.6, 0.6, 1.0 }))
            };
        }

        var player = clientApi.World.Player;
        var acquiredTasteEnabled = service.IsAcquiredTasteEnabled();
        var components = new List<RichTextComponentBase>(entries.Count * 2);
        foreach (var entry in entries)
        {
            components.Add(new ItemstackTextComponent(clientApi, entry.Stack, 24, 6, EnumFloat.Right));
            // The label shows the tier name and its formatted modifier from the service.
            var label = $"{entry.Name} - {entry.Tier.DisplayName()} ({FoodPreferenceFormatting.FormatPercent(service.GetTierModifier(entry.Tier))})";
            
            // Progress lines appear only when acquired taste is enabled, the tier can gain it, and
            // the progress is active.
            if (acquiredTasteEnabled && service.CanGainAcquiredTaste(entry.Tier))
            {
                var progress = service.GetAcquiredTasteProgressInfo(player, entry.Code, entry.Tier);
                if (progress.IsActive)
                {
                    label += $"\nAcquired Taste: {FoodPreferenceFormatting.FormatSatiety(progress.Progress)} / {FoodPreferenceFormatting.FormatSatiety(progress.Threshold)} saturation";
                    label += $"\nWindow cap: {FoodPreferenceFormatting.FormatSatiety(progress.WindowProgress)} / {FoodPreferenceFormatting.FormatSatiety(progress.WindowCap)} this {FoodPreferenceFormatting.FormatSatiety(progress.WindowHours)}h period";
                    label += "\nWindow refreshes in: " + FoodPreferenceFormatting.FormatInGameTimeRemaining(progress.WindowRefreshHoursRemaining);
                }
            }
            
            // The trailing newline separates one entry from the next.
            components.Add(new RichTextComponent(clientApi, label + "\n", CairoFont.WhiteSmallText().WithColor(FoodPreferenceColors.GetTierColor(entry.Tier))));
        }
        return components.ToArray();
    }

    /// <summary>
    /// Same layout as the preference list, with a fixed light-blue colour and an expiry countdown
    /// for each craving.
    /// </summary>
    private RichTextComponentBase[] BuildCravingComponents(IReadOnlyList<FoodCravingEntry> cravings)
    {
        if (cravings.Count == 0)
        {
            return new RichTextComponentBase[]
            {
                new RichTextComponent(clientApi, Lang.Get("foodpreferences:cravings.none"), CairoFont.WhiteSmallText().WithColor(new[] { 0.6, 0.6, 0.6, 1.0 }))
            };
        }

        var currentHours = clientApi.World?.Calendar?.TotalHours ?? 0;
        // Falls back to 24 hours per day when there is no calendar.
        var hpd = clientApi.World?.Calendar?.HoursPerDay ?? 24f;
        var components = new List<RichTextComponentBase>(cravings.Count * 2);
        foreach (var craving in cravings)
        {
            // Example: expiring at 130 with the time at 120.5 leaves 9.5 hours; cravings already
            // past expiry show 0.
            var hoursRemaining = Math.Max(0, craving.ExpiresTotalHours - currentHours);
            components.Add(new ItemstackTextComponent(clientApi, craving.Stack, 24, 6, EnumFloat.Right));
            components.Add(new RichTextComponent(
                clientApi,
                $"{craving.Name}\n{Lang.Get("foodpreferences:cravings.group")}: {GetCravingGroupLabel(craving.FoodGroup)}\n{Lang.Get("foodpreferences:cravings.expiresin")}: {FoodPreferenceFormatting.FormatInGameDaysHoursRemaining((float)hoursRemaining, hpd)}\n",
                CairoFont.WhiteSmallText().WithColor(new[] { 0.7, 0.85, 1.0, 1.0 })));
        }

        return components.ToArray();
    }

    /// <summary>
    /// Groups not listed fall back to the enum name.
    /// </summary>
    private static string GetCravingGroupLabel(FoodCravingGroup group) => group switch
    {
        FoodCravingGroup.Fruit => Lang.Get("foodpreferences:foodgroup.fruit"),
        FoodCravingGroup.Vegetable => Lang.Get("foodpreferences:foodgroup.vegetable"),
        FoodCravingGroup.Grain => Lang.Get("foodpreferences:foodgroup.grain"),
        FoodCravingGroup.Protein => Lang.Get("foodpreferences:foodgroup.protein"),
        FoodCravingGroup.Dairy => Lang.Get("foodpreferences:foodgroup.dairy"),
        _ => group.ToString()
    };

    /// <summary>
    /// True only for the null-tier tab, and false if the index is out of range.
    /// </summary>
    private bool IsCravingsTabActive()
    {
        if (activeTabIndex < 0 || activeTabIndex >= TabSpecs.Length) return false;
        return TabSpecs[activeTabIndex].Tier == null;
    }

    private sealed record TabSpec(string Name, FoodPreferenceTier? Tier);
}
