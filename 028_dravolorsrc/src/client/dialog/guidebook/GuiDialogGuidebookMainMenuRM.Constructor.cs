/*
 * Builds the state of a guidebook dialog for the local player when it opens. The constructor reads
 * everything from the player entity's watched attributes. These supply the stored companion name,
 * type and active flag, a list of unlocked milestone trigger names that each switch on one
 * HasUnlocked flag, and a list of researched structure names that switch on monolith, spire,
 * marker and pylon flags numbered 1 to 16. It also narrows the special companion style lists to
 * what the player's UID earns, clears every info-section flag, then restores the last tab and page
 * from two more watched attributes. Only after all of that does it call the setup routine, so the
 * layout is built from finished state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cairo;
using dravolor.src.system.enums;
using dravolor.src.system.effects;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.client.dialog.guidebook;

public partial class GuiDialogGuidebookMainMenuRM : GuiDialogGeneric
{
    /// <summary>
    /// Fixed string keys held as get-only properties, so nothing outside construction can reassign
    /// them.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
    protected string GuiDialogGuidebookTextOnly { get; } = "gui-dialog-guidebook_rm";

    /// <summary>
    /// Each dialog instance owns its own StatusEffectsRM, created by the field initializer before
    /// the constructor body runs.
    /// </summary>
    private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();

    /// <summary>
    /// Three string-keyed maps that start empty for every dialog instance. The constructor adds
    /// nothing to them, so anything they hold is added after construction.
    /// </summary>
    private Dictionary<string, double> understandingOriginalY = new Dictionary<string, double>();
    private Dictionary<string, ElementBounds> understandingIconBounds = new Dictionary<string, ElementBounds>();
    private Dictionary<string, ElementBounds> understandingHoverBounds = new Dictionary<string, ElementBounds>();
    /// <summary>
    /// Placeholder text for a companion without a name. The constructor's fallback for the stored
    /// name is a single space, not this text.
    /// </summary>
    private string DefaultPetName = "<no name selected!>";

    /// <summary>
    /// Names of the two watched attributes that hold the open tab and the left page number. The
    /// constructor reads both, so renaming either loses the player's saved place.
    /// </summary>
    private string attributeTab = "attributeTab";
    private string attributePage = "attributePage";

    /// <summary>
    /// Light direction built from (-1, -1, 0) with only x, y and z normalized. The length is the
    /// square root of 2, so x and y become about -0.707, z stays 0 and w stays 0.
    /// </summary>
    Vec4f lighPos = new Vec4f(-1, -1, 0, 0).NormalizeXYZ();
    Matrixf mat = new Matrixf();

    /// <summary>
    /// Fills all state in a fixed order and only then builds the layout. itemstackIn is the item
    /// stack the dialog keeps as Guidebook, and the title and client API go straight to the base
    /// dialog.
    /// </summary>
    public GuiDialogGuidebookMainMenuRM(ItemStack itemstackIn, string DialogTitle, ICoreClientAPI capi) : base(DialogTitle, capi)
    {

        // The dialog always belongs to the local client player, whose watched attributes supply
        // every value read below.
        OwningPlayer = capi.World.Player.Entity;
        Guidebook = itemstackIn;

        // Companion settings with fallbacks used when the attribute is missing: a single-space
        // name, type bear-1, and not active. Each key must match, character for character, the
        // name under which the value was stored.
        FamiliarNameInput = OwningPlayer.WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm", " ");
        FamiliarType = OwningPlayer.WatchedAttributes.GetString("player-watchedattributes-pet-activetype_rm", "bear-1");
        SummonButton = OwningPlayer.WatchedAttributes.GetBool("player-watchedattributes-pet-isactive_rm", false);


        // Display names for the three tester styles are translated once here through Lang.Get, in
        // the same order as their codes below.
        alphatestervalues = new string[]
        {
            Lang.Get("dravolor:item-creature-entityfamiliar-alphatester1-1"),
            Lang.Get("dravolor:item-creature-entityfamiliar-alphatester1-2"),
            Lang.Get("dravolor:item-creature-entityfamiliar-alphatester1-3")
        };

        // Codes stay in the same order as the display names, so index i in one array pairs with
        // index i in the other.
        alphatestercodes = new string[]
        {
            "alphatester1-1",
            "alphatester1-2",
            "alphatester1-3"
        };

        supportervalues = new string[]
        {
            Lang.Get("dravolor:item-creature-entityfamiliar-supporter1-1"),
            Lang.Get("dravolor:item-creature-entityfamiliar-supporter1-2")
        };

        // Supporter codes pair with supportervalues by index, in the same way as the tester
        // arrays.
        supportercodes = new string[]
        {
            "supporter1-1",
            "supporter1-2"
        };

        // Both arrays are rebuilt from scratch. A player earns entries only by appearing in the
        // lists below, and each block is added to names and codes together so the two stay
        // aligned.
        List<string> newsupportervalues = new List<string>();
        List<string> newsupportercodes = new List<string>();

        // UID matching uses string.Equals, which is exact and case-sensitive. Supporter styles are
        // added before tester styles, so a player in both lists gets five entries: supporter1-1,
        // supporter1-2, then alphatester1-1 to 1-3. A UID listed twice adds its block twice.
        foreach (string name in RMReferences.SUPPORTERS)
        {
            if (OwningPlayer.PlayerUID.Equals(name))
            {
                newsupportervalues.AddRange(supportervalues);
                newsupportercodes.AddRange(supportercodes);
            }
        }

        foreach (string name2 in RMReferences.ALPHATESTERS)
        {
            if (OwningPlayer.PlayerUID.Equals(name2))
            {
                newsupportervalues.AddRange(alphatestervalues);
                newsupportercodes.AddRange(alphatestercodes);
            }
        }

        // Replaces the full supporter arrays with the filtered result. A player in neither list
        // ends with two empty arrays, not null.
        supportervalues = newsupportervalues.ToArray();
        supportercodes = newsupportercodes.ToArray();


        // Milestone triggers are stored as enum member names, so each check compares against
        // ToString() of an EAchievementTriggers value. If the attribute is absent the array is
        // null and every flag keeps the value it already had.
        string[] unlockedAchievementTriggers = OwningPlayer.WatchedAttributes.GetStringArray("entitybehavior-player-magicalachievements_rm");
        if (unlockedAchievementTriggers != null)
        {
            // Each check can only set a flag to true and nothing here clears one. Each flag
            // depends on its own Contains test, so the order of the checks does not change the
            // result.
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementharvestriftbloom.ToString()))
            {
                HasUnlockedHarvestRiftbloom = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementunlockmagic.ToString()))
            {
                HasUnlockedUnlockMagic = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementmanainfusioncraftwand.ToString()))
            {
                HasUnlockedManaInfusedWand = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementcraftthaumicfoundry.ToString()))
            {
                HasUnlockedThaumicFoundry = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementanimuscompanion.ToString()))
            {
                HasUnlockedAnimusCompanions = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementcraftarcanus.ToString()))
            {
                HasUnlockedCraftArcanus = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementcraftarclightfurnace.ToString()))
            {
                HasUnlockedArclightFurnace = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementbasicrituals.ToString()))
            {
                HasUnlockedBasicRituals = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementessenceandleylines.ToString()))
            {
                HasUnlockedEssenceAndLeylines = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementcelestialprism.ToString()))
            {
                HasUnlockedCelestialPrism = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementdevouringvoid.ToString()))
            {
                HasUnlockedDevouringVoid = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementcreaterunestone.ToString()))
            {
                HasUnlockedCreateRunestone = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementspellforge.ToString()))
            {
                HasUnlockedSpellforge = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementoculusandgrimoire.ToString()))
            {
                HasUnlockedOculusAndGrimoire = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementsanctum.ToString()))
            {
                HasUnlockedSanctum = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementmagearmor.ToString()))
            {
                HasUnlockedMageArmor = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementlunarmagic.ToString()))
            {
                HasUnlockedLunarMagic = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementsoulmagic.ToString()))
            {
                HasUnlockedSoulMagic = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementspellduplication.ToString()))
            {
                HasUnlockedSpellDuplication = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementelementalattunement.ToString())) 
            {
                HasUnlockedEssenceAttunement = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementutilityblock.ToString()))
            {
                HasUnlockedUtilityBlock = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementelementalcrystal.ToString()))
            {
                HasUnlockedElementalCrystal = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementelementalattunement.ToString()))
            {
                HasUnlockedElementalAttunement = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementrunicscroll1.ToString()))
            {
                HasUnlockedRunicScroll1 = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementrunicscroll2.ToString()))
            {
                HasUnlockedRunicScroll2 = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementrunicscroll3.ToString()))
            {
                HasUnlockedRunicScroll3 = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementastralith.ToString()))
            {
                HasUnlockedAstralith = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementxegonite.ToString()))
            {
                HasUnlockedXegonite = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementnetherite.ToString()))
            {
                HasUnlockedNetherite = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementcraftgatewaycore.ToString()))
            {
                HasUnlockedGateways = true;
            }
            // Tier flags are independent: holding the tier 3 trigger without the tier 2 trigger
            // sets only HasUnlockedMagicTier3.
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementunlockplayermagictier2.ToString()))
            {
                HasUnlockedMagicTier2 = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementunlockplayermagictier3.ToString()))
            {
                HasUnlockedMagicTier3 = true;
            }
            // The three meditation insight flags are likewise read each from its own trigger name,
            // with no ordering between them.
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementmeditationinsightfirstresearch.ToString()))
            {
                HasUnlockedMeditationInsightFirstResearch = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementmeditationinsightmagicalblockscomplete.ToString()))
            {
                HasUnlockedMeditationInsightMagicalBlocksComplete = true;
            }
            if (unlockedAchievementTriggers.Contains(EAchievementTriggers.achievementmeditationinsightancientartifactscomplete.ToString()))
            {
                HasUnlockedMeditationInsightAncientArtifactsComplete = true;
            }
        }

        // Researched structures come from a separate attribute holding EMagicalTraits names. A
        // missing attribute leaves every structure flag untouched.
        string[] ExtraResearchedMaxManaTraits = OwningPlayer.WatchedAttributes.GetStringArray("extraResearchedMaxManaTraits");
        if (ExtraResearchedMaxManaTraits != null)
        {
            // Sixteen monoliths come first, then sixteen each of spires, markers and pylons, with
            // each number mapped to its own flag. A name such as researchancientmonolith3 sets
            // only HasUnlockedMonolith3 and implies nothing about lower numbers.
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith1.ToString()))
            {
                HasUnlockedMonolith1 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith2.ToString()))
            {
                HasUnlockedMonolith2 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith3.ToString()))
            {
                HasUnlockedMonolith3 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith4.ToString()))
            {
                HasUnlockedMonolith4 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith5.ToString()))
            {
                HasUnlockedMonolith5 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith6.ToString()))
            {
                HasUnlockedMonolith6 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith7.ToString()))
            {
                HasUnlockedMonolith7 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith8.ToString()))
            {
                HasUnlockedMonolith8 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith9.ToString()))
            {
                HasUnlockedMonolith9 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith10.ToString()))
            {
                HasUnlockedMonolith10 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith11.ToString()))
            {
                HasUnlockedMonolith11 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith12.ToString()))
            {
                HasUnlockedMonolith12 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith13.ToString()))
            {
                HasUnlockedMonolith13 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith14.ToString()))
            {
                HasUnlockedMonolith14 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith15.ToString()))
            {
                HasUnlockedMonolith15 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith16.ToString()))
            {
                HasUnlockedMonolith16 = true;
            }
            // Spire flags follow the same rule of one stored name to one flag.
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire1.ToString()))
            {
                HasUnlockedSpire1 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire2.ToString()))
            {
                HasUnlockedSpire2 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire3.ToString()))
            {
                HasUnlockedSpire3 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire4.ToString()))
            {
                HasUnlockedSpire4 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire5.ToString()))
            {
                HasUnlockedSpire5 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire6.ToString()))
            {
                HasUnlockedSpire6 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire7.ToString()))
            {
                HasUnlockedSpire7 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire8.ToString()))
            {
                HasUnlockedSpire8 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire9.ToString()))
            {
                HasUnlockedSpire9 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire10.ToString()))
            {
                HasUnlockedSpire10 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire11.ToString()))
            {
                HasUnlockedSpire11 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire12.ToString()))
            {
                HasUnlockedSpire12 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire13.ToString()))
            {
                HasUnlockedSpire13 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire14.ToString()))
            {
                HasUnlockedSpire14 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire15.ToString()))
            {
                HasUnlockedSpire15 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire16.ToString()))
            {
                HasUnlockedSpire16 = true;
            }
            // Marker flags follow the same rule, numbered 1 to 16.
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker1.ToString()))
            {
                HasUnlockedMarker1 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker2.ToString()))
            {
                HasUnlockedMarker2 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker3.ToString()))
            {
                HasUnlockedMarker3 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker4.ToString()))
            {
                HasUnlockedMarker4 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker5.ToString()))
            {
                HasUnlockedMarker5 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker6.ToString()))
            {
                HasUnlockedMarker6 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker7.ToString()))
            {
                HasUnlockedMarker7 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker8.ToString()))
            {
                HasUnlockedMarker8 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker9.ToString()))
            {
                HasUnlockedMarker9 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker10.ToString()))
            {
                HasUnlockedMarker10 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker11.ToString()))
            {
                HasUnlockedMarker11 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker12.ToString()))
            {
                HasUnlockedMarker12 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker13.ToString()))
            {
                HasUnlockedMarker13 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker14.ToString()))
            {
                HasUnlockedMarker14 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker15.ToString()))
            {
                HasUnlockedMarker15 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker16.ToString()))
            {
                HasUnlockedMarker16 = true;
            }
            // Pylon flags close the set, again numbered 1 to 16 with one name per flag.
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon1.ToString()))
            {
                HasUnlockedPylon1 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon2.ToString()))
            {
                HasUnlockedPylon2 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon3.ToString()))
            {
                HasUnlockedPylon3 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon4.ToString()))
            {
                HasUnlockedPylon4 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon5.ToString()))
            {
                HasUnlockedPylon5 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon6.ToString()))
            {
                HasUnlockedPylon6 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon7.ToString()))
            {
                HasUnlockedPylon7 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon8.ToString()))
            {
                HasUnlockedPylon8 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon9.ToString()))
            {
                HasUnlockedPylon9 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon10.ToString()))
            {
                HasUnlockedPylon10 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon11.ToString()))
            {
                HasUnlockedPylon11 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon12.ToString()))
            {
                HasUnlockedPylon12 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon13.ToString()))
            {
                HasUnlockedPylon13 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon14.ToString()))
            {
                HasUnlockedPylon14 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon15.ToString()))
            {
                HasUnlockedPylon15 = true;
            }
            if (ExtraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon16.ToString()))
            {
                HasUnlockedPylon16 = true;
            }
        }



        // Every info-section flag is cleared so the dialog opens with none shown. This must come
        // before the tab restore below, or the restored flag would be cleared again.
        ShowInfoMeditationInsightDiscoveries = false;
        ShowInfoSpellResearchDiscoveries = false;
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
        ShowInfoAnimusCompanions = false;

        // Default place is the first tab with pages 1 and 2 open side by side.
        curTab = 0;
        leftPageNumber = 1;
        rightPageNumber = 2;

        // Restores the last tab by name: the stored string is looked up as a property and set to
        // true. It must name a public, writable bool property. An unknown name gives null and is
        // skipped, leaving every info flag false.
        if (OwningPlayer.WatchedAttributes.HasAttribute(attributeTab))
        {
            String attribute = OwningPlayer.WatchedAttributes.GetString(attributeTab);
            // GetType returns the runtime type, so a matching property declared on a derived
            // dialog is found as well.
            Type type = GetType();
            System.Reflection.PropertyInfo info = type.GetProperty(attribute);
            if (info != null)
                info.SetValue(this, true);
        }

        // The stored number becomes the left page and the right page is always one more, so a
        // stored 5 opens pages 5 and 6. Without the attribute the defaults of 1 and 2 stand.
        if (OwningPlayer.WatchedAttributes.HasAttribute(attributePage))
        {
            leftPageNumber = OwningPlayer.WatchedAttributes.GetInt(attributePage, 0);
            rightPageNumber = leftPageNumber + 1;
        }

        // The layout is built only after every flag, list and page number above is final, because
        // setup runs on this state.
        RunAllSetupDialogs();
        // Records the client's elapsed milliseconds as the starting point for timing later
        // redraws.
        lastRedrawMs = capi.ElapsedMilliseconds;
    }

    /// <summary>
    /// Single entry point for layout setup. The constructor calls it once, after all state is in
    /// place.
    /// </summary>
    private void RunAllSetupDialogs()
    {
        SetupDialogGuidebook();
    }
}
