/*
 * Builds the guidebook dialog's starting state from the player's watched attributes. The
 * constructor reads the stored pet name, type and active flag. It narrows the cosmetic arrays to
 * the entries this player's UID qualifies for, and raises an unlock flag for each achievement and
 * research name found in two string arrays. It then clears every info toggle, restores the last
 * open tab by reflection and the page pair from saved numbers, and only then runs setup. Setup
 * comes after all of these fields are written, and lastRedrawMs is stamped once at the very end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using dravolor.src.system.enums;

namespace dravolor.src.client.dialog.guidebook
{
    public partial class GuiDialogGuidebookMainMenuRM : GuiDialogGeneric
    {
        /// <summary>
        /// A plain literal, not looked up through Lang.Get the way the cosmetic labels in the
        /// constructor are, so it is not translated by this code.
        /// </summary>
        string DefaultPetName = "<no name selected!>";


        /// <summary>
        /// Watched-attribute key whose string value is treated as the name of a public property on
        /// this dialog; the constructor sets that property to true to reopen the saved tab.
        /// </summary>
        string attributeTab = "attributeTab";

        /// <summary>
        /// Watched-attribute key holding the saved left page number; the right page is always
        /// derived from it as one higher.
        /// </summary>
        string attributePage = "attributePage";

        /// <summary>
        /// The direction (-1, -1, 0) scaled to unit length over X, Y and Z gives about (-0.707,
        /// -0.707, 0), since each component is divided by the square root of 2; W stays 0.
        /// </summary>
        Vec4f lighPos = new Vec4f(-1, -1, 0, 0).NormalizeXYZ();

        Matrixf mat = new Matrixf();

        /// <summary>
        /// A getter-only auto-property with an initializer, so its key string is fixed when the
        /// object is built and neither this class nor a subclass can reassign it.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        protected string GuiDialogGuidebookTextOnly { get; } = "gui-dialog-guidebook_rm";



        /// <summary>
        /// Precondition: capi.World.Player.Entity must be an EntityPlayer, otherwise the cast
        /// throws InvalidCastException before any state is read. Every other value is derived from
        /// that entity's WatchedAttributes. The item stack is only stored as Guidebook and is not
        /// inspected here.
        /// </summary>
        public GuiDialogGuidebookMainMenuRM(ItemStack itemstackIn, string DialogTitle, ICoreClientAPI capi) : base(DialogTitle, capi)
        {
            OwningPlayer = (EntityPlayer)capi.World.Player.Entity;
            Guidebook = itemstackIn;
            // When the attribute is missing the stored name falls back to a single space, not to
            // DefaultPetName.
            FamiliarNameInput = OwningPlayer.WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm", " ");
            // With no saved type the familiar type defaults to "bear-1".
            FamiliarType = OwningPlayer.WatchedAttributes.GetString("player-watchedattributes-pet-activetype_rm", "bear-1");
            // GetBool without a default yields false when the attribute is absent, so a player
            // with no saved state starts with the summon flag off.
            SummonButton = OwningPlayer.WatchedAttributes.GetBool("player-watchedattributes-pet-isactive_rm");
            // Labels and codes are parallel arrays: index 0 of alphatestervalues belongs to index
            // 0 of alphatestercodes, and so on. Any edit must keep both arrays the same length and
            // order.
            alphatestervalues = new string[] { Lang.Get("dravolor:item-creature-entityfamiliar-alphatester1-1"), Lang.Get("dravolor:item-creature-entityfamiliar-alphatester1-2"), Lang.Get("dravolor:item-creature-entityfamiliar-alphatester1-3") };
            alphatestercodes = new string[] { "alphatester1-1", "alphatester1-2", "alphatester1-3" };
            // Same pairing rule for the supporter entries: two labels matched by position to two
            // codes.
            supportervalues = new string[] { Lang.Get("dravolor:item-creature-entityfamiliar-supporter1-1"), Lang.Get("dravolor:item-creature-entityfamiliar-supporter1-2") };
            supportercodes = new string[] { "supporter1-1", "supporter1-2" };

            // The two lists grow in lockstep so that label i and code i still describe the same
            // cosmetic after filtering.
            List<string> supportCosmeticsTemp = new List<string>();
            List<string> supportCosmeticsCodeTemp = new List<string>();
            // Each list entry equal to the player's UID appends the whole supporter set. A UID
            // that appears twice in the list therefore adds the entries twice, and a UID with no
            // match adds nothing.
            foreach (string supporter in RMReferences.SUPPORTERS)
            {
                if (OwningPlayer.PlayerUID.Equals(supporter))
                {
                    supportCosmeticsTemp.AddRange(supportervalues);
                    supportCosmeticsCodeTemp.AddRange(supportercodes);
                }
            }
            // Alphatester entries are appended after any supporter entries. Example: a UID found
            // once in each list yields five pairs, the two supporter ones first and then the three
            // alphatester ones.
            foreach (string alphatester in RMReferences.ALPHATESTERS)
            {
                if (OwningPlayer.PlayerUID.Equals(alphatester))
                {
                    supportCosmeticsTemp.AddRange(alphatestervalues);
                    supportCosmeticsCodeTemp.AddRange(alphatestercodes);
                }
            }

            // Overwrites the full supporter arrays with the filtered, combined result, which is
            // empty for a player in neither list. The alphatester arrays keep all three entries.
            supportervalues = supportCosmeticsTemp.ToArray();
            supportercodes = supportCosmeticsCodeTemp.ToArray();

            // GetStringArray returns null when the attribute was never written, which is why the
            // achievement block is guarded.
            string[] getres = OwningPlayer.WatchedAttributes.GetStringArray("entitybehavior-player-magicalachievements_rm");

            //Achievements
            if (getres != null)
            {
                // Each check is an exact, case-sensitive string match between an array entry and
                // the enum member's name produced by ToString. The checks are independent and
                // order does not matter. Flags are only ever raised here and never lowered, so a
                // name missing from the array leaves its flag at its prior value.
                if (getres.Contains(EAchievementTriggers.achievementharvestriftbloom.ToString()))
                {
                    HasUnlockedHarvestRiftbloom = true;
                }

                if (getres.Contains(EAchievementTriggers.achievementunlockmagic.ToString()))
                {
                    HasUnlockedUnlockMagic = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementmanainfusioncraftwand.ToString()))
                {
                    HasUnlockedManaInfusedWand = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementcraftthaumicfoundry.ToString()))
                {
                    HasUnlockedThaumicFoundry = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementcraftarcanus.ToString()))
                {
                    HasUnlockedCraftArcanus = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementcraftarclightfurnace.ToString()))
                {
                    HasUnlockedArclightFurnace = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementbasicrituals.ToString()))
                {
                    HasUnlockedBasicRituals = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementessenceandleylines.ToString()))
                {
                    HasUnlockedEssenceAndLeylines = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementcelestialprism.ToString()))
                {
                    HasUnlockedCelestialPrism = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementdevouringvoid.ToString()))
                {
                    HasUnlockedDevouringVoid = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementcreaterunestone.ToString()))
                {
                    HasUnlockedCreateRunestone = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementspellforge.ToString()))
                {
                    HasUnlockedSpellforge = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementoculusandgrimoire.ToString()))
                {
                    HasUnlockedOculusAndGrimoire = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementsanctum.ToString()))
                {
                    HasUnlockedSanctum = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementmagearmor.ToString()))
                {
                    HasUnlockedMageArmor = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementlunarmagic.ToString()))
                {
                    HasUnlockedLunarMagic = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementsoulmagic.ToString()))
                {
                    HasUnlockedSoulMagic = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementspellduplication.ToString()))
                {
                    HasUnlockedSpellDuplication = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementelementalattunement.ToString()))
                {
                    HasUnlockedEssenceAttunement = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementutilityblock.ToString()))
                {
                    HasUnlockedUtilityBlock = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementelementalcrystal.ToString()))
                {
                    HasUnlockedElementalCrystal = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementelementalattunement.ToString()))
                {
                    HasUnlockedElementalAttunement = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementrunicscroll1.ToString()))
                {
                    HasUnlockedRunicScroll1 = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementrunicscroll2.ToString()))
                {
                    HasUnlockedRunicScroll2 = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementrunicscroll3.ToString()))
                {
                    HasUnlockedRunicScroll3 = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementastralith.ToString()))
                {
                    HasUnlockedAstralith = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementxegonite.ToString()))
                {
                    HasUnlockedXegonite = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementnetherite.ToString()))
                {
                    HasUnlockedNetherite = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementcraftgatewaycore.ToString()))
                {
                    HasUnlockedGateways = true;
                }
                // Tier flags are read separately: a stored tier 3 name does not raise the tier 2
                // flag unless its own name is present too.
                if (getres.Contains(EAchievementTriggers.achievementunlockplayermagictier2.ToString()))
                {
                    HasUnlockedMagicTier2 = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementunlockplayermagictier3.ToString()))
                {
                    HasUnlockedMagicTier3 = true;
                }
                // The three meditation-insight flags also follow their own names only; none
                // implies another.
                if (getres.Contains(EAchievementTriggers.achievementmeditationinsightfirstresearch.ToString()))
                {
                    HasUnlockedMeditationInsightFirstResearch = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementmeditationinsightmagicalblockscomplete.ToString()))
                {
                    HasUnlockedMeditationInsightMagicalBlocksComplete = true;
                }
                if (getres.Contains(EAchievementTriggers.achievementmeditationinsightancientartifactscomplete.ToString()))
                {
                    HasUnlockedMeditationInsightAncientArtifactsComplete = true;
                }
            }

            //Researched
            string[] researchgetres = OwningPlayer.WatchedAttributes.GetStringArray("extraResearchedMaxManaTraits");


            // The research array is read the same way: a null array skips the whole block. It
            // covers four families of sixteen names each (monolith, spire, marker and pylon), and
            // name n of a family raises flag n. Example: an array holding only the name of
            // researchancientspire3 raises HasUnlockedSpire3 and nothing else.
            if (researchgetres != null)
            {
                // Numbered checks run 1 to 16 with no gaps, so adding a seventeenth entry needs
                // both a new enum member and a new flag.
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith1.ToString()))
                {
                    HasUnlockedMonolith1 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith2.ToString()))
                {
                    HasUnlockedMonolith2 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith3.ToString()))
                {
                    HasUnlockedMonolith3 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith4.ToString()))
                {
                    HasUnlockedMonolith4 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith5.ToString()))
                {
                    HasUnlockedMonolith5 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith6.ToString()))
                {
                    HasUnlockedMonolith6 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith7.ToString()))
                {
                    HasUnlockedMonolith7 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith8.ToString()))
                {
                    HasUnlockedMonolith8 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith9.ToString()))
                {
                    HasUnlockedMonolith9 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith10.ToString()))
                {
                    HasUnlockedMonolith10 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith11.ToString()))
                {
                    HasUnlockedMonolith11 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith12.ToString()))
                {
                    HasUnlockedMonolith12 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith13.ToString()))
                {
                    HasUnlockedMonolith13 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith14.ToString()))
                {
                    HasUnlockedMonolith14 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith15.ToString()))
                {
                    HasUnlockedMonolith15 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmonolith16.ToString()))
                {
                    HasUnlockedMonolith16 = true;
                }
                // The spire checks mirror the monolith ones: one enum name and one flag per
                // number, 1 to 16.
                if (researchgetres.Contains(EMagicalTraits.researchancientspire1.ToString()))
                {
                    HasUnlockedSpire1 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire2.ToString()))
                {
                    HasUnlockedSpire2 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire3.ToString()))
                {
                    HasUnlockedSpire3 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire4.ToString()))
                {
                    HasUnlockedSpire4 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire5.ToString()))
                {
                    HasUnlockedSpire5 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire6.ToString()))
                {
                    HasUnlockedSpire6 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire7.ToString()))
                {
                    HasUnlockedSpire7 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire8.ToString()))
                {
                    HasUnlockedSpire8 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire9.ToString()))
                {
                    HasUnlockedSpire9 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire10.ToString()))
                {
                    HasUnlockedSpire10 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire11.ToString()))
                {
                    HasUnlockedSpire11 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire12.ToString()))
                {
                    HasUnlockedSpire12 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire13.ToString()))
                {
                    HasUnlockedSpire13 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire14.ToString()))
                {
                    HasUnlockedSpire14 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire15.ToString()))
                {
                    HasUnlockedSpire15 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientspire16.ToString()))
                {
                    HasUnlockedSpire16 = true;
                }

                //Markers
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker1.ToString()))
                {
                    // Marker research follows the same sixteen-slot numbering.
                    HasUnlockedMarker1 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker2.ToString()))
                {
                    HasUnlockedMarker2 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker3.ToString()))
                {
                    HasUnlockedMarker3 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker4.ToString()))
                {
                    HasUnlockedMarker4 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker5.ToString()))
                {
                    HasUnlockedMarker5 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker6.ToString()))
                {
                    HasUnlockedMarker6 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker7.ToString()))
                {
                    HasUnlockedMarker7 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker8.ToString()))
                {
                    HasUnlockedMarker8 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker9.ToString()))
                {
                    HasUnlockedMarker9 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker10.ToString()))
                {
                    HasUnlockedMarker10 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker11.ToString()))
                {
                    HasUnlockedMarker11 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker12.ToString()))
                {
                    HasUnlockedMarker12 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker13.ToString()))
                {
                    HasUnlockedMarker13 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker14.ToString()))
                {
                    HasUnlockedMarker14 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker15.ToString()))
                {
                    HasUnlockedMarker15 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientmarker16.ToString()))
                {
                    HasUnlockedMarker16 = true;
                }

                //Pylons
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon1.ToString()))
                {
                    // Pylon research completes the fourth sixteen-slot family, numbered 1 to 16.
                    HasUnlockedPylon1 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon2.ToString()))
                {
                    HasUnlockedPylon2 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon3.ToString()))
                {
                    HasUnlockedPylon3 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon4.ToString()))
                {
                    HasUnlockedPylon4 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon5.ToString()))
                {
                    HasUnlockedPylon5 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon6.ToString()))
                {
                    HasUnlockedPylon6 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon7.ToString()))
                {
                    HasUnlockedPylon7 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon8.ToString()))
                {
                    HasUnlockedPylon8 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon9.ToString()))
                {
                    HasUnlockedPylon9 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon10.ToString()))
                {
                    HasUnlockedPylon10 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon11.ToString()))
                {
                    HasUnlockedPylon11 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon12.ToString()))
                {
                    HasUnlockedPylon12 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon13.ToString()))
                {
                    HasUnlockedPylon13 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon14.ToString()))
                {
                    HasUnlockedPylon14 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon15.ToString()))
                {
                    HasUnlockedPylon15 = true;
                }
                if (researchgetres.Contains(EMagicalTraits.researchancientpylon16.ToString()))
                {
                    HasUnlockedPylon16 = true;
                }
            }

            // Every info toggle is cleared before the saved tab is restored. This order matters:
            // the reflection step further down sets just one property to true, and clearing after
            // it would wipe out the restored tab.
            ShowInfoMeditationInsightDiscoveries = false;
            ShowInfoGeneral = false;
            ShowInfoUnlockMagic = false;
            ShowInfoCraftBasicWand = false;
            ShowInfoBasicRituals = false;
            ShowInfoEssenceAndLeylines = false;
            ShowInfoSpellforge = false;
            ShowInfoOculusAndGrimoires = false;
            ShowInfoSanctum = false;
            ShowInfoElementalAttunement = false;
            ShowInfoLunarMagic = false;
            ShowInfoSoulMagic = false;
            ShowInfoSpellDuplication = false;
            ShowInfoGateways = false;
            ShowInfoEssenceAttunement = false;

            // These defaults apply whenever no tab or page was saved: tab 0 with pages 1 and 2
            // facing each other.
            curTab = 0; // the default or old tab..
            leftPageNumber = 1;
            rightPageNumber = 2;
            // GetType returns the runtime type, so a property declared on a subclass can be found
            // too. GetProperty(string) matches only public properties and is case-sensitive. An
            // unknown name gives null and is skipped, leaving every toggle false.
            if (OwningPlayer.WatchedAttributes.HasAttribute(attributeTab))
            {
                string tab = OwningPlayer.WatchedAttributes.GetString(attributeTab);
                Type p = GetType();
                System.Reflection.PropertyInfo resultantproperty = p.GetProperty(tab);

                if (resultantproperty != null)
                {
                    // SetValue passes a boxed true, so the named property has to be a writable
                    // bool; any other property type makes the call throw instead of being skipped.
                    resultantproperty.SetValue(this, true);
                }
            }
            if (OwningPlayer.WatchedAttributes.HasAttribute(attributePage))
            {
                // No range check is made here. Example: a saved value of 5 opens pages 5 and 6,
                // and the right page is always the left page plus one.
                leftPageNumber = OwningPlayer.WatchedAttributes.GetInt(attributePage);
                rightPageNumber = leftPageNumber + 1;
            }
            // Setup runs last, after the unlock flags, toggles, tab and page numbers are all in
            // place.
            RunAllSetupDialogs();
            // The redraw timestamp is taken from the client's elapsed-milliseconds clock after
            // setup has finished.
            lastRedrawMs = capi.ElapsedMilliseconds;
        }

        /// <summary>
        /// A single entry point for dialog construction; today it only delegates to
        /// SetupDialogGuidebook.
        /// </summary>
        private void RunAllSetupDialogs()
        {
            SetupDialogGuidebook();
        }
    }
}
