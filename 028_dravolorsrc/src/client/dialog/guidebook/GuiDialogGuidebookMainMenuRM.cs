/*
 * Declares the client-side state of a guidebook dialog built on the game's generic dialog class:
 * the held guidebook stack, layout bounds, code lists, page and tab indices, companion input, and
 * many boolean flags for unlocked topics and open info panels. None of the members here has an
 * initializer, so a new instance starts with null references and arrays, zero numbers and every
 * flag false. Only DrawOrder carries behaviour, fixing where the dialog sits among other open
 * dialogs.
 */
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.dialog.guidebook
{
    public partial class GuiDialogGuidebookMainMenuRM : GuiDialogGeneric
    {
        /// <summary>
        /// Public field, so outside code can hand the dialog its guidebook stack directly; it stays
        /// null until assigned.
        /// </summary>
        public ItemStack Guidebook;
        /// <summary>
        /// Protected so derived dialogs can reuse these bounds; null until assigned.
        /// </summary>
        protected ElementBounds insetSlotBounds;
        private bool isSelf;
        /// <summary>
        /// Holds a millisecond timestamp as a long; starts at 0 until first written.
        /// </summary>
        private long lastRedrawMs;

        /// <summary>
        /// These two arrays, like the supporter and unprefixed pairs below, are separate references
        /// with no shared length or starting value; both begin null, so code reading one must
        /// handle the case where it has not been filled yet.
        /// </summary>
        private string[] alphatestervalues { get; set; }
        private string[] alphatestercodes { get; set; }

        private string[] supportervalues { get; set; }
        private string[] supportercodes { get; set; }

        private string[] values { get; set; }
        private string[] codes { get; set; }

        /// <summary>
        /// Both familiar strings start null rather than empty, so a read before any input yields
        /// null.
        /// </summary>
        private string FamiliarNameInput { get; set; }
        private string FamiliarType { get; set; }

        /// <summary>
        /// Only a bool, false by default.
        /// </summary>
        private bool SummonButton { get; set; }

        /// <summary>
        /// Tab index starts at 0 when the dialog is constructed.
        /// </summary>
        private int curTab { get; set; }
        /// <summary>
        /// Public get and set, so the inventory and the owning player can be swapped from outside
        /// after construction.
        /// </summary>
        public InventoryBase Inventory { get; set; }
        public EntityPlayer OwningPlayer { get; set; }

        /// <summary>
        /// The left and right page numbers are two independent ints, both 0 at first; nothing here
        /// keeps them a fixed distance apart.
        /// </summary>
        private int leftPageNumber { get; set; }
        private int rightPageNumber { get; set; }

        /// <summary>
        /// Topic unlock flags; each starts false, so a new instance treats every topic as locked
        /// until its flag is set.
        /// </summary>
        private bool HasUnlockedHarvestRiftbloom { get; set; }
        private bool HasUnlockedUnlockMagic { get; set; }
        private bool HasUnlockedManaInfusedWand { get; set; }
        private bool HasUnlockedThaumicFoundry { get; set; }
        private bool HasUnlockedArclightFurnace { get; set; }
        private bool HasUnlockedCraftArcanus { get; set; }
        private bool HasUnlockedBasicStaff { get; set; }
        private bool HasUnlockedBasicRituals { get; set; }
        private bool HasUnlockedEssenceAndLeylines { get; set; }
        private bool HasUnlockedCelestialPrism { get; set; }
        private bool HasUnlockedDevouringVoid { get; set; }
        private bool HasUnlockedCreateRunestone { get; set; }
        private bool HasUnlockedSpellforge { get; set; }
        private bool HasUnlockedOculusAndGrimoire { get; set; }
        private bool HasUnlockedSanctum { get; set; }
        private bool HasUnlockedMageArmor { get; set; }
        private bool HasUnlockedLunarMagic { get; set; }
        private bool HasUnlockedSoulMagic { get; set; }
        private bool HasUnlockedSpellDuplication { get; set; }
        private bool HasUnlockedEssenceAttunement { get; set; }
        private bool HasUnlockedUtilityBlock { get; set; }
        private bool HasUnlockedElementalCrystal { get; set; }
        private bool HasUnlockedElementalAttunement { get; set; }
        private bool HasUnlockedRunicScroll1 { get; set; }
        private bool HasUnlockedRunicScroll2 { get; set; }
        private bool HasUnlockedRunicScroll3 { get; set; }
        private bool HasUnlockedAstralith { get; set; }
        private bool HasUnlockedXegonite { get; set; }
        private bool HasUnlockedNetherite { get; set; }
        
        /// <summary>
        /// A second group of unlock flags, including three meditation-insight milestones, also
        /// false by default.
        /// </summary>
        private bool HasUnlockedGateways { get; set; }
        private bool HasUnlockedAnimusCompanions { get; set; }
        private bool HasUnlockedMagicTier2 { get; set; }
        private bool HasUnlockedMagicTier3 { get; set; }
        private bool HasUnlockedMeditationInsightFirstResearch { get; set; }
        private bool HasUnlockedMeditationInsightMagicalBlocksComplete { get; set; }
        private bool HasUnlockedMeditationInsightAncientArtifactsComplete { get; set; }

        /// <summary>
        /// These four panel flags are private, so only members of this class can change them,
        /// unlike the public ShowInfo flags that follow, which any holder of the dialog can set.
        /// Nothing here makes the flags exclusive of one another, so several can be true at once.
        /// </summary>
        private bool ShowInfoMeditationInsightDiscoveries { get; set; }
        private bool ShowInfoSpellResearchDiscoveries { get; set; }
        private bool ShowInfoFamiliarsMenu { get; set; }
        private bool ShowInfoSupporterFamiliarsMenu { get; set; }
        public bool ShowInfoGeneral { get; set; }
        public bool ShowInfoUnlockMagic { get; set; }
        public bool ShowInfoCraftBasicWand { get; set; }
        public bool ShowInfoBasicRituals { get; set; }
        public bool ShowInfoEssenceAndLeylines { get; set; }
        public bool ShowInfoSpellforge { get; set; }
        public bool ShowInfoOculusAndGrimoires { get; set; }
        public bool ShowInfoSanctum { get; set; }
        public bool ShowInfoElementalAttunement { get; set; }
        public bool ShowInfoLunarMagic { get; set; }
        public bool ShowInfoSoulMagic { get; set; }
        public bool ShowInfoSpellDuplication { get; set; }
        public bool ShowInfoGateways { get; set; }
        public bool ShowInfoEssenceAttunement { get; set; }
        public bool ShowInfoAnimusCompanions { get; set; }
        
        /// <summary>
        /// Bounds for the scrollable content region; null until assigned.
        /// </summary>
        private ElementBounds understandingScrollContentBounds;
        /// <summary>
        /// Using this one constant wherever the scrollbar is added to or looked up in a composer
        /// keeps both sides matching, since a composer finds elements by their exact key string.
        /// </summary>
        private const string UNDERSTANDING_SCROLLBAR_KEY = "understandings-scrollbar";

        /// <summary>
        /// Fixed at 0.2; the game orders open dialogs by this number when drawing them, so changing
        /// it moves this window relative to other dialogs.
        /// </summary>
        public override double DrawOrder => 0.2;
        /// <summary>
        /// Sixteen monolith flags numbered 1 to 16, not from 0; the spire, marker and pylon groups
        /// below repeat the same one-based scheme, 64 flags in all, each false until set.
        /// </summary>
        private bool HasUnlockedMonolith1 { get; set; }
        private bool HasUnlockedMonolith2 { get; set; }
        private bool HasUnlockedMonolith3 { get; set; }
        private bool HasUnlockedMonolith4 { get; set; }
        private bool HasUnlockedMonolith5 { get; set; }
        private bool HasUnlockedMonolith6 { get; set; }
        private bool HasUnlockedMonolith7 { get; set; }
        private bool HasUnlockedMonolith8 { get; set; }
        private bool HasUnlockedMonolith9 { get; set; }
        private bool HasUnlockedMonolith10 { get; set; }
        private bool HasUnlockedMonolith11 { get; set; }
        private bool HasUnlockedMonolith12 { get; set; }
        private bool HasUnlockedMonolith13 { get; set; }
        private bool HasUnlockedMonolith14 { get; set; }
        private bool HasUnlockedMonolith15 { get; set; }
        private bool HasUnlockedMonolith16 { get; set; }
        /// <summary>
        /// Spire flags, independent of the monolith flag with the same number.
        /// </summary>
        private bool HasUnlockedSpire1 { get; set; }
        private bool HasUnlockedSpire2 { get; set; }
        private bool HasUnlockedSpire3 { get; set; }
        private bool HasUnlockedSpire4 { get; set; }
        private bool HasUnlockedSpire5 { get; set; }
        private bool HasUnlockedSpire6 { get; set; }
        private bool HasUnlockedSpire7 { get; set; }
        private bool HasUnlockedSpire8 { get; set; }
        private bool HasUnlockedSpire9 { get; set; }
        private bool HasUnlockedSpire10 { get; set; }
        private bool HasUnlockedSpire11 { get; set; }
        private bool HasUnlockedSpire12 { get; set; }
        private bool HasUnlockedSpire13 { get; set; }
        private bool HasUnlockedSpire14 { get; set; }
        private bool HasUnlockedSpire15 { get; set; }
        private bool HasUnlockedSpire16 { get; set; }
        /// <summary>
        /// Marker flags, likewise separate from the monolith and spire flags of equal number.
        /// </summary>
        private bool HasUnlockedMarker1 { get; set; }
        private bool HasUnlockedMarker2 { get; set; }
        private bool HasUnlockedMarker3 { get; set; }
        private bool HasUnlockedMarker4 { get; set; }
        private bool HasUnlockedMarker5 { get; set; }
        private bool HasUnlockedMarker6 { get; set; }
        private bool HasUnlockedMarker7 { get; set; }
        private bool HasUnlockedMarker8 { get; set; }
        private bool HasUnlockedMarker9 { get; set; }
        private bool HasUnlockedMarker10 { get; set; }
        private bool HasUnlockedMarker11 { get; set; }
        private bool HasUnlockedMarker12 { get; set; }
        private bool HasUnlockedMarker13 { get; set; }
        private bool HasUnlockedMarker14 { get; set; }
        private bool HasUnlockedMarker15 { get; set; }
        private bool HasUnlockedMarker16 { get; set; }
        /// <summary>
        /// Pylon flags 1 to 16.
        /// </summary>
        private bool HasUnlockedPylon1 { get; set; }
        private bool HasUnlockedPylon2 { get; set; }
        private bool HasUnlockedPylon3 { get; set; }
        private bool HasUnlockedPylon4 { get; set; }
        private bool HasUnlockedPylon5 { get; set; }
        private bool HasUnlockedPylon6 { get; set; }
        private bool HasUnlockedPylon7 { get; set; }
        private bool HasUnlockedPylon8 { get; set; }
        private bool HasUnlockedPylon9 { get; set; }
        private bool HasUnlockedPylon10 { get; set; }
        private bool HasUnlockedPylon11 { get; set; }
        private bool HasUnlockedPylon12 { get; set; }
        private bool HasUnlockedPylon13 { get; set; }
        private bool HasUnlockedPylon14 { get; set; }
        private bool HasUnlockedPylon15 { get; set; }
        /// <summary>
        /// Last of the series; a seventeenth pylon would need a new property, since each one is a
        /// fixed field rather than an array entry.
        /// </summary>
        private bool HasUnlockedPylon16 { get; set; }
    }
}
