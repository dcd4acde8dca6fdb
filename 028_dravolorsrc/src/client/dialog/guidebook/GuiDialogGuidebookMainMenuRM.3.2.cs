/*
 * Handles the input events of the guidebook main menu dialog: tab clicks, page-turn buttons,
 * section toggles and familiar controls. Each section toggle calls DisableAllShowInfos to clear
 * every other section flag and reset the pages, then flips its own flag. It then records the open
 * section's name (or "disabled") and page 1 in the owning player's watched attributes, and
 * rebuilds the dialog with RunAllSetupDialogs. The familiar handlers send packets through
 * RMHelpers, using the typed name held in FamiliarNameInput and the type held in FamiliarType,
 * which the text and selection callbacks at the end fill in. Page numbers are kept as a left/right
 * pair two apart, and they return to 1 and 2 whenever the tab or section changes.
 */
using dravolor.src.system;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.client.dialog.guidebook
{
    public partial class GuiDialogGuidebookMainMenuRM : GuiDialogGeneric
    {
        /// <summary>
        /// Switching tabs resets the spread to pages 1 and 2 before rebuilding, so a page position
        /// from the previous tab never carries over into the new one.
        /// </summary>
        private void OnTabClicked(int index, GuiTab tab)
        {
            curTab = index;
            leftPageNumber = 1;
            rightPageNumber = 2;
            RunAllSetupDialogs();
        }

        /// <summary>
        /// Closing from the title bar goes through TryClose, so it follows the same close path as
        /// any other close request.
        /// </summary>
        private void OnTitleBarClose()
        {
            TryClose();
        }

        /// <summary>
        /// Sends an empty name to the server and clears the local input as well, then rebuilds so
        /// the emptied field is what the dialog shows. The true result is returned as the button
        /// handler's outcome.
        /// </summary>
        private bool OnToggleClearFamiliarName()
        {
            RMHelpers.SendPacketPlayerRenameFamiliar(OwningPlayer.World, "");
            FamiliarNameInput = "";
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// A rename packet is sent only when the typed text differs from DefaultPetName, but the
        /// dialog is rebuilt either way. FamiliarNameInput must be non-null here, because Equals is
        /// called on it.
        /// </summary>
        private bool OnToggleRenameFamiliar()
        {
            if (!FamiliarNameInput.Equals(DefaultPetName))
            {
                RMHelpers.SendPacketPlayerRenameFamiliar(OwningPlayer.World, FamiliarNameInput);
            }
            RunAllSetupDialogs();
            return true;
        }
        private bool OnToggleSummonFamiliar()
        {
            // isSelf is recomputed on every click by comparing the local player's entity id with
            // the owning player's. Only in that case is the summon packet sent, carrying the local
            // player's UID, and SummonButton set.
            isSelf = capi.World.Player.Entity.EntityId == OwningPlayer.EntityId;
            if (isSelf)
            {
                RMHelpers.SendPacketPlayerSummonFamiliar(OwningPlayer.World, FamiliarType, capi.World.Player.PlayerUID);
                SummonButton = true;
            }
            // The active familiar type attribute is written even when isSelf is false, so it can
            // change on this side without any summon packet going out.
            OwningPlayer.WatchedAttributes.SetString("player-watchedattributes-pet-activetype_rm", FamiliarType);
            RunAllSetupDialogs();
            return true;
        }

        private bool OnToggleDismissFamiliar()
        {
            // Reads the stored familiar entity id, which falls back to 0 when the attribute is
            // absent. That id and the current FamiliarType go into the dismiss packet, and
            // SummonButton is cleared whether or not an id was found.
            long entityID = OwningPlayer.WatchedAttributes.GetLong("player-watchedattributes-pet-entityid_rm", 0);
            RMHelpers.SendPacketPlayerDismissFamiliar(OwningPlayer.World, entityID, FamiliarType);
            SummonButton = false;
            RunAllSetupDialogs();
            return true;
        }


        /// <summary>
        /// DisableAllShowInfos(0) clears every flag except index 0 and resets the pages, and then
        /// this flag is flipped. As a result, clicking an open section closes it, and clicking a
        /// closed one opens it as the only open section.
        /// </summary>
        private bool OnToggleShowInfoGeneral()
        {
            DisableAllShowInfos(0);
            ShowInfoGeneral = !ShowInfoGeneral;

            // The tab attribute holds the name of the open section, or "disabled" when none is
            // open. The page attribute is set to 1 to match the page reset done by
            // DisableAllShowInfos.
            if(ShowInfoGeneral)
            {
                OwningPlayer.WatchedAttributes.SetString(attributeTab, "ShowInfoGeneral");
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
        /// Follows the same toggle pattern with index 1. The string written to the tab attribute
        /// matches the flag's name.
        /// </summary>
        private bool OnToggleShowInfoUnlockMagic()
        {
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

        /// <summary>
        /// Index 2 pairs with ShowInfoCraftBasicWand in DisableAllShowInfos, so that flag is the
        /// only one spared while the others are cleared.
        /// </summary>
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

        /// <summary>
        /// Index 4 keeps ShowInfoEssenceAndLeylines alive during the clear. The same
        /// toggle-then-record sequence follows.
        /// </summary>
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

      
        /// <summary>
        /// Index 7 corresponds to ShowInfoSanctum. Opening it writes "ShowInfoSanctum" to the tab
        /// attribute, and closing it writes "disabled".
        /// </summary>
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
            // Passes index 16, not 12, because DisableAllShowInfos pairs 16 with
            // ShowInfoEssenceAttunement and 12 with the meditation insight flag.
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

        /// <summary>
        /// Unlike the information sections, this handler and the two familiar menu handlers always
        /// write "disabled" to the tab attribute, even when opening. The saved tab name therefore
        /// never refers to these three views.
        /// </summary>
        private bool OnToggleMeditationInsightDiscovery()
        {
            DisableAllShowInfos(12);
            ShowInfoMeditationInsightDiscoveries = !ShowInfoMeditationInsightDiscoveries;
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
            OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Index 13 spares ShowInfoFamiliarsMenu, so opening the familiars menu closes any open
        /// information section.
        /// </summary>
        private bool OnToggleFamiliarsMenu()
        {
            DisableAllShowInfos(13);
            ShowInfoFamiliarsMenu = !ShowInfoFamiliarsMenu;
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
            OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
            RunAllSetupDialogs();
            return true;
        }

        private bool OnToggleSupporterFamiliarsMenu()
        {
            DisableAllShowInfos(14);
            ShowInfoSupporterFamiliarsMenu = !ShowInfoSupporterFamiliarsMenu;
            OwningPlayer.WatchedAttributes.SetString(attributeTab, "disabled");
            OwningPlayer.WatchedAttributes.SetInt(attributePage, 1);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Index 15 pairs with ShowInfoGateways. Its saved tab name is written only while the
        /// section is open.
        /// </summary>
        private bool OnToggleShowInfoGateways()
        {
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

        /// <summary>
        /// Clears all seventeen section flags except the one whose index equals ignoreIn. The
        /// mapping runs from 0 for ShowInfoGeneral to 16 for ShowInfoEssenceAttunement, and an
        /// index outside 0 to 16 clears every flag.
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

            // Every section change lands on the first spread, which keeps the left page odd and
            // the right page one higher.
            leftPageNumber = 1;
            rightPageNumber = 2;
        }


        /// <summary>
        /// Steps back one spread. For example, left 3 and right 4 become 1 and 2. From 1 and 2 they
        /// would become -1 and 0, which the checks clamp back to 1 and 2.
        /// </summary>
        private bool OnTogglePrev()
        {
            leftPageNumber -= 2;
            rightPageNumber -= 2;
            if (!(leftPageNumber > 0)) leftPageNumber = 1;
            if (!(rightPageNumber > 1)) rightPageNumber = 2;
            RunAllSetupDialogs();


            // The page attribute is written after the rebuild and stores only the left page
            // number, matching the value the section toggles reset to 1.
            OwningPlayer.WatchedAttributes.SetInt(attributePage, leftPageNumber);
            return true;
        }

        /// <summary>
        /// Steps forward one spread, for example from 1 and 2 to 3 and 4. This method applies no
        /// upper bound to either number.
        /// </summary>
        private bool OnToggleNext()
        {
            leftPageNumber += 2;
            rightPageNumber += 2;
            RunAllSetupDialogs();


            OwningPlayer.WatchedAttributes.SetInt(attributePage, leftPageNumber);
            return true;
        }

        public override void OnBeforeRenderFrame3D(float deltaTime)
        {
        }

        /// <summary>
        /// Rebuilds the dialog contents each time it opens, so it reflects the current section
        /// flags and page numbers.
        /// </summary>
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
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

        /// <summary>
        /// Builds a rich-text block with a bold bracketed title in #0dd473 on one line and the
        /// description in #ffffff below it. The whole composed markup string is passed to Lang.Get
        /// as the key.
        /// </summary>
        private string UnlockedTitleAndDescription(string titleIn, string descriptionIn)
        {
            string grnTitle = "<font color=\"#0dd473\">";
            string whtDescription = "<font color=\"#ffffff\">";
            return Lang.Get("<strong>" + grnTitle + "[ " + titleIn + " ]</font></strong>\n" + whtDescription + descriptionIn + "</font>");
        }
        /// <summary>
        /// Uses the same layout as UnlockedTitleAndDescription, but with #d6cc0d for the title and
        /// #d1d1d1 for the description.
        /// </summary>
        private string LockedTitleAndDescription(string titleIn, string descriptionIn)
        {
            string redTitle = "<font color=\"#d6cc0d\">";
            string greyDescription = "<font color=\"#d1d1d1\">";
            return Lang.Get("<strong>" + redTitle + "[ " + titleIn + " ]</font></strong>\n" + greyDescription + descriptionIn + "</font>");
        }

        public override void OnRenderGUI(float deltaTime)
        {
            base.OnRenderGUI(deltaTime);
        }

        /// <summary>
        /// Stores the raw text on every change. Nothing is sent to the server until the rename
        /// button handler runs.
        /// </summary>
        private void OnTextChanged(string text)
        {
            FamiliarNameInput = text;
        }

        public override void OnMouseDown(MouseEvent args)
        {
            base.OnMouseDown(args);
        }

        /// <summary>
        /// The chosen code becomes FamiliarType, which the summon and dismiss handlers later read.
        /// The selected flag is ignored.
        /// </summary>
        private void onDurationChanged(string code, bool selected)
        {
            FamiliarType = code;
        }
    }
}
