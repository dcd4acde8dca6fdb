/*
 * Handles every interaction of the magic guidebook dialog: tab and topic selection, page turning,
 * summoning, dismissing and renaming a familiar, and scrolling the understanding list. Each topic
 * toggle clears all other topic flags through DisableAllShowInfos and flips its own flag. It then
 * writes the open topic's name, or "disabled", plus page 1 into the owning player's watched
 * attributes under attributeTab and attributePage. Finally it calls RunAllSetupDialogs to rebuild
 * the dialog from that state. Pages are shown as a spread held in leftPageNumber and
 * rightPageNumber, which always move together two apart. Scrolling shifts each list element from
 * the original Y stored in understandingOriginalY.
 */
using dravolor.src.system.enums.magicsystem;
using System;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.API.Config;

namespace dravolor.src.client.dialog.guidebook;

public partial class GuiDialogGuidebookMainMenuRM : GuiDialogGeneric
{
    private void OnTabClicked(int index, GuiTab tab)
    {
        // Switching tabs resets the view to the first spread (pages 1 and 2) before rebuilding.
        // Unlike the topic toggles, it leaves the watched attributes unchanged.
        curTab = index;
        leftPageNumber = 1;
        rightPageNumber = 2;
        RunAllSetupDialogs();
    }

    private void OnTitleBarClose()
    {
        // Closing through the title bar goes through the same TryClose path as any other close.
        TryClose();
    }
    private bool OnToggleClearFamiliarName()
    {
        // Sends an empty name to the server, then blanks the local input as well, so the text
        // field rebuilt by RunAllSetupDialogs shows empty instead of the old text.
        RMHelpers.SendPacketPlayerRenameFamiliar(OwningPlayer.World, "");
        FamiliarNameInput = "";
        RunAllSetupDialogs();
        return true;
    }
    private bool OnToggleRenameFamiliar()
    {
        // No packet is sent while the input still equals DefaultPetName, so an untouched field
        // never renames the familiar. The dialog is rebuilt in either case.
        if (!FamiliarNameInput.Equals(DefaultPetName))
        {
            RMHelpers.SendPacketPlayerRenameFamiliar(OwningPlayer.World, FamiliarNameInput);
        }
        RunAllSetupDialogs();
        return true;
    }
    private bool OnToggleSummonFamiliar()
    {
        // Compares the client's own player entity with OwningPlayer. Only when they match is the
        // summon packet sent and SummonButton set.
        isSelf = (capi.World.Player.Entity).EntityId == OwningPlayer.EntityId;

        if (isSelf)
        {
            RMHelpers.SendPacketPlayerSummonFamiliar(OwningPlayer.World, FamiliarType, capi.World.Player.PlayerUID);
            SummonButton = true;
        }
        // The chosen FamiliarType is recorded as the active type on OwningPlayer even when isSelf
        // is false and no summon packet was sent.
        OwningPlayer.WatchedAttributes.SetString("player-watchedattributes-pet-activetype_rm", FamiliarType);
        RunAllSetupDialogs();
        return true;
    }
    private bool OnToggleDismissFamiliar()
    {
        // The familiar's entity id comes from the owner's watched attributes. If it was never set,
        // GetLong yields its default value, and that is what gets sent with the dismiss packet.
        long petid = OwningPlayer.WatchedAttributes.GetLong("player-watchedattributes-pet-entityid_rm");
        RMHelpers.SendPacketPlayerDismissFamiliar(OwningPlayer.World, petid, FamiliarType);
        SummonButton = false;
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoGeneral()
    {
        // The index passed must match this flag's position in DisableAllShowInfos so that the flag
        // survives the reset. A second click on an open topic therefore turns it off:
        // DisableAllShowInfos(0) leaves ShowInfoGeneral true, the next line flips it to false, and
        // "disabled" is stored.
        DisableAllShowInfos(0);
        ShowInfoGeneral = !ShowInfoGeneral;
        if (ShowInfoGeneral)
        {
            // The tab attribute holds the name of the open topic's flag, or "disabled" when no
            // topic is open.
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoGeneral");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        // The page attribute goes back to 1 on every toggle, matching the spread reset done inside
        // DisableAllShowInfos.
        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoUnlockMagic()
    {
        // Index 1 keeps ShowInfoUnlockMagic; the same toggle-and-store pattern follows.
        DisableAllShowInfos(1);
        ShowInfoUnlockMagic = !ShowInfoUnlockMagic;
        if (ShowInfoUnlockMagic)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoUnlockMagic");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoCraftBasicWand()
    {
        DisableAllShowInfos(2);
        ShowInfoCraftBasicWand = !ShowInfoCraftBasicWand;
        if (ShowInfoCraftBasicWand)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoCraftBasicWand");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoBasicRituals()
    {
        DisableAllShowInfos(3);
        ShowInfoBasicRituals = !ShowInfoBasicRituals;
        if (ShowInfoBasicRituals)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoBasicRituals");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoEssenceAndLeylines()
    {
        DisableAllShowInfos(4);
        ShowInfoEssenceAndLeylines = !ShowInfoEssenceAndLeylines;
        if (ShowInfoEssenceAndLeylines)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoEssenceAndLeylines");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoSpellforge()
    {
        DisableAllShowInfos(5);
        ShowInfoSpellforge = !ShowInfoSpellforge;
        if (ShowInfoSpellforge)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoSpellforge");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoOculusAndGrimoires()
    {
        DisableAllShowInfos(6);
        ShowInfoOculusAndGrimoires = !ShowInfoOculusAndGrimoires;
        if (ShowInfoOculusAndGrimoires)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoOculusAndGrimoires");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoSanctum()
    {
        DisableAllShowInfos(7);
        ShowInfoSanctum = !ShowInfoSanctum;
        if (ShowInfoSanctum)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoSanctum");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoElementalAttunement()
    {
        DisableAllShowInfos(8);
        ShowInfoElementalAttunement = !ShowInfoElementalAttunement;
        if (ShowInfoElementalAttunement)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoElementalAttunement");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoLunarMagic()
    {
        DisableAllShowInfos(9);
        ShowInfoLunarMagic = !ShowInfoLunarMagic;
        if (ShowInfoLunarMagic)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoLunarMagic");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoSoulMagic()
    {
        DisableAllShowInfos(10);
        ShowInfoSoulMagic = !ShowInfoSoulMagic;
        if (ShowInfoSoulMagic)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoSoulMagic");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoSpellDuplication()
    {
        DisableAllShowInfos(11);
        ShowInfoSpellDuplication = !ShowInfoSpellDuplication;
        if (ShowInfoSpellDuplication)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoSpellDuplication");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }
    private bool OnToggleShowInfoEssenceAttunement()
    {
        // Index 16 is not in sequence with the surrounding handlers; it matches
        // ShowInfoEssenceAttunement's slot in DisableAllShowInfos.
        DisableAllShowInfos(16);
        ShowInfoEssenceAttunement = !ShowInfoEssenceAttunement;
        if (ShowInfoEssenceAttunement)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoEssenceAttunement");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }
    private bool OnToggleMeditationInsightDiscovery()
    {
        // The list-style views (discoveries and familiar menus) always store "disabled" as the
        // tab, even when opening, so the stored topic never names one of these views.
        DisableAllShowInfos(12);
        ShowInfoMeditationInsightDiscoveries = !ShowInfoMeditationInsightDiscoveries;
        OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }
    private bool OnToggleSpellResearchDiscoveries()
    {
        // Index 18 matches ShowInfoSpellResearchDiscoveries' slot in DisableAllShowInfos.
        DisableAllShowInfos(18);
        ShowInfoSpellResearchDiscoveries = !ShowInfoSpellResearchDiscoveries;
        OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }
    private bool OnToggleFamiliarsMenu()
    {
        // Index 13 keeps ShowInfoFamiliarsMenu so it can be toggled off; the tab is stored as
        // "disabled" as with the other list views.
        DisableAllShowInfos(13);
        ShowInfoFamiliarsMenu = !ShowInfoFamiliarsMenu;
        OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }
    private bool OnToggleSupporterFamiliarsMenu()
    {
        // Index 14 keeps ShowInfoSupporterFamiliarsMenu.
        DisableAllShowInfos(14);
        ShowInfoSupporterFamiliarsMenu = !ShowInfoSupporterFamiliarsMenu;
        OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }
    private bool OnToggleShowInfoGateways()
    {
        // Index 15 matches ShowInfoGateways' slot.
        DisableAllShowInfos(15);
        ShowInfoGateways = !ShowInfoGateways;
        if (ShowInfoGateways)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoGateways");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    private bool OnToggleShowInfoAnimusCompanions()
    {
        // Index 17 matches ShowInfoAnimusCompanions' slot.
        DisableAllShowInfos(17);
        ShowInfoAnimusCompanions = !ShowInfoAnimusCompanions;
        if (ShowInfoAnimusCompanions)
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoAnimusCompanions");
        }
        else
        {
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
        }

        OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
        RunAllSetupDialogs();
        return true;
    }

    /// <summary>
    /// Clears every topic flag except the one whose number equals ignoreIn. A value outside 0 to 18
    /// clears them all. It also resets the spread to pages 1 and 2, so every caller lands on the
    /// first pages.
    /// </summary>
    private void DisableAllShowInfos(int ignoreIn)
    {
        if (ignoreIn != 0) ShowInfoGeneral = false;
        if (ignoreIn != 1) ShowInfoUnlockMagic = false;
        if (ignoreIn != 2) ShowInfoCraftBasicWand = false;
        if (ignoreIn != 3) ShowInfoBasicRituals = false;
        if (ignoreIn != 4) ShowInfoEssenceAndLeylines = false;
        if (ignoreIn != 5) ShowInfoSpellforge = false;
        if (ignoreIn != 6) ShowInfoOculusAndGrimoires = false;
        if (ignoreIn != 7) ShowInfoSanctum = false;
        if (ignoreIn != 8) ShowInfoElementalAttunement = false;
        if (ignoreIn != 9) ShowInfoLunarMagic = false;
        if (ignoreIn != 10) ShowInfoSoulMagic = false;
        if (ignoreIn != 11) ShowInfoSpellDuplication = false;
        if (ignoreIn != 12) ShowInfoMeditationInsightDiscoveries = false;
        if (ignoreIn != 13) ShowInfoFamiliarsMenu = false;
        if (ignoreIn != 14) ShowInfoSupporterFamiliarsMenu = false;
        if (ignoreIn != 15) ShowInfoGateways = false;
        if (ignoreIn != 16) ShowInfoEssenceAttunement = false;
        if (ignoreIn != 17) ShowInfoAnimusCompanions = false;
        if (ignoreIn != 18) ShowInfoSpellResearchDiscoveries = false;
        leftPageNumber = 1;
        rightPageNumber = 2;
    }

    private bool OnTogglePrev()
    {
        // Steps back one spread, clamping the left page at 1 and the right page at 2. From pages 3
        // and 4 this gives 1 and 2. From 1 and 2 it first gives -1 and 0, which are clamped back
        // to 1 and 2.
        leftPageNumber -= 2;
        rightPageNumber -= 2;
        if (!(leftPageNumber > 0))
        {
            leftPageNumber = 1;
        }

        if (!(rightPageNumber > 1))
        {
            rightPageNumber = 2;
        }

        RunAllSetupDialogs();
        // The page attribute stores only the left page number, and it is written after the rebuild
        // has already run.
        OwningPlayer.WatchedAttributes.SetInt(attributePage, leftPageNumber);
        return true;
    }

    private bool OnToggleNext()
    {
        // Advances one spread, for example from 1 and 2 to 3 and 4. No upper bound is applied in
        // this method.
        leftPageNumber += 2;
        rightPageNumber += 2;
        RunAllSetupDialogs();
        OwningPlayer.WatchedAttributes.SetInt(attributePage, leftPageNumber);
        return true;
    }
    /// <summary>
    /// The empty override does not call the base implementation, so no per-frame 3D rendering
    /// happens for this dialog.
    /// </summary>
    public override void OnBeforeRenderFrame3D(float deltaTime)
    {
    }
    public override void OnGuiOpened()
    {
        base.OnGuiOpened();
        // Rebuilding on open makes the dialog reflect the current flags, pages and familiar state.
        RunAllSetupDialogs();
    }
    public override void OnGuiClosed()
    {
        base.OnGuiClosed();
    }
    public override bool TryClose()
    {
        return base.TryClose();
    }
    public override bool TryOpen()
    {
        return base.TryOpen();
    }

    private string UnlockedTitleAndDescription(string titleIn, string descriptionIn)
    {
        // Unlocked entries use a green bold bracketed title and a white description, separated by
        // a newline. The whole markup string is passed through Lang.Get.
        string openingTagTitles = "<font color=\"#0dd473\">";
        string openingTagDesc = "<font color=\"#ffffff\">";
        return Lang.Get($"<strong>{openingTagTitles}[ {titleIn} ]</font></strong>\n{openingTagDesc}{descriptionIn}</font>");
    }
    private string LockedTitleAndDescription(string titleIn, string descriptionIn)
    {
        // The locked variant differs only in colors: a yellow title and a grey description.
        string openingTagTitles = "<font color=\"#d6cc0d\">";
        string openingTagDesc = "<font color=\"#d1d1d1\">";
        return Lang.Get($"<strong>{openingTagTitles}[ {titleIn} ]</font></strong>\n{openingTagDesc}{descriptionIn}</font>");
    }

    public override void OnRenderGUI(float deltaTime)
    {
        base.OnRenderGUI(deltaTime);
    }

    private void OnTextChanged(string text)
    {
        // Only the local field is updated on each keystroke. Nothing is sent until the rename
        // toggle runs.
        FamiliarNameInput = text;
    }
    public override void OnMouseDown(MouseEvent args)
    {

        base.OnMouseDown(args);
    }

    void onDurationChanged(string code, bool selected)
    {
        // The selected dropdown code becomes FamiliarType, which the summon, dismiss and
        // active-type writes then use.
        FamiliarType = code;
    }

    /// <summary>
    /// Every understanding list element was laid out at an original Y stored in
    /// understandingOriginalY under its element key. Scrolling sets fixedY to that original minus
    /// the scroll value; an original of 120 with value 40 gives 80. Elements missing from a
    /// dictionary or composer are skipped.
    /// </summary>
    void OnUnderstandingScrollbarChanged(float value)
    {
        // Update understanding icons
        foreach (EMagicalUnderstanding understanding in Enum.GetValues(typeof(EMagicalUnderstanding)))
        {
            // The element keys use the lowercase enum name as their suffix, so these lookups must
            // use the same casing as the code that stored them.
            string underKey = understanding.ToString().ToLowerInvariant();

            string iconKey = $"understandingicon-{underKey}";
            // Icons and hover areas are kept as bounds in their own dictionaries. Names, bars and
            // progress text are instead looked up from the composer by key.
            if (understandingIconBounds.TryGetValue(iconKey, out var iconBounds))
            {
                if (understandingOriginalY.TryGetValue(iconKey, out var originalY))
                {
                    iconBounds.fixedY = originalY - value;
                    // CalcWorldBounds recomputes the absolute position from the changed fixedY;
                    // without it the element would stay drawn where it was.
                    iconBounds.CalcWorldBounds();
                }
            }

            // Update understanding names
            var nameElement = SingleComposer.GetRichtext($"understandingname-{underKey}");
            if (nameElement != null)
            {
                string nameKey = $"understandingname-{underKey}";
                if (understandingOriginalY.TryGetValue(nameKey, out var originalY))
                {
                    // Each element type moves by the same offset, so a row's icon, name, bar,
                    // progress text and hover area stay aligned.
                    nameElement.Bounds.fixedY = originalY - value;
                    nameElement.Bounds.CalcWorldBounds();
                }
            }

            var barElement = SingleComposer.GetStatbar($"understandingbar-{underKey}");
            if (barElement != null)
            {
                string barKey = $"understandingbar-{underKey}";
                if (understandingOriginalY.TryGetValue(barKey, out var originalY))
                {
                    barElement.Bounds.fixedY = originalY - value;
                    barElement.Bounds.CalcWorldBounds();
                }
            }

            var progressRichtext = SingleComposer.GetRichtext($"understandingprogress-{underKey}");
            if (progressRichtext != null)
            {
                string progKey = $"understandingprogress-{underKey}";
                if (understandingOriginalY.TryGetValue(progKey, out var originalY))
                {
                    progressRichtext.Bounds.fixedY = originalY - value;
                    progressRichtext.Bounds.CalcWorldBounds();
                }
            }

            // The hover area moves with its icon so that mouse-over still lands on the visible row
            // after scrolling.
            string hoverKey = $"understandinghover-{underKey}";
            if (understandingHoverBounds.TryGetValue(hoverKey, out var hoverBounds))
            {
                if (understandingOriginalY.TryGetValue(hoverKey, out var originalY))
                {
                    hoverBounds.fixedY = originalY - value;
                    hoverBounds.CalcWorldBounds();
                }
            }
        }

        // Update section headers
        foreach (var kvp in understandingOriginalY)
        {
            // Group headers are not tied to enum values, so they are found by their key prefix in
            // the original-Y dictionary and shifted by the same offset.
            if (!kvp.Key.StartsWith("understandinggroup-")) continue;
            var groupText = SingleComposer.GetRichtext(kvp.Key);
            if (groupText != null)
            {
                groupText.Bounds.fixedY = kvp.Value - value;
                groupText.Bounds.CalcWorldBounds();
            }
        }
    }


}
