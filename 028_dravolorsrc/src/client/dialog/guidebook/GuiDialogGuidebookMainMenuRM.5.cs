/*
 * Declares the state this partial dialog class keeps: the guidebook stack and inventory it works
 * with, the owning player, left and right page numbers, a current tab, and a large set of boolean
 * flags. The flags fall into two groups, HasUnlocked progress flags and ShowInfo toggles, and all
 * of them start false, so a fresh dialog has nothing unlocked and no toggle on until something
 * sets them. The string arrays and familiar fields hold no values until they are assigned. The
 * dialog's draw order is fixed at 0.2.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.dialog.guidebook
{
    public partial class GuiDialogGuidebookMainMenuRM : GuiDialogGeneric
    {
        /// <summary>
        /// These plain fields have no initializers, so isSelf starts false, lastRedrawMs at 0, and
        /// Guidebook and insetSlotBounds at null; any code that reads them must allow for those
        /// starting values.
        /// </summary>
        private bool isSelf;
        private long lastRedrawMs;
        /// <summary>
        /// Public, so code outside the dialog can replace the stack it reads.
        /// </summary>
        public ItemStack Guidebook;
        /// <summary>
        /// Protected, so derived dialogs can read or replace these bounds.
        /// </summary>
        protected ElementBounds insetSlotBounds;

        /// <summary>
        /// Inventory and OwningPlayer are public auto properties with setters; both are null until
        /// assigned.
        /// </summary>
        public InventoryBase Inventory { get; set; }

        public EntityPlayer OwningPlayer { get; set; }

        /// <summary>
        /// Both page numbers are ints that start at 0, and they are separate properties, so nothing
        /// here ties rightPageNumber to leftPageNumber; whoever sets one must keep the other in
        /// step.
        /// </summary>
        private int leftPageNumber { get; set; }

        private int rightPageNumber { get; set; }

        /// <summary>
        /// The progress flags from here down to
        /// HasUnlockedMeditationInsightAncientArtifactsComplete are private and have no
        /// initializer, so each one starts false.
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

        private bool HasUnlockedGateways { get; set; }

        private bool HasUnlockedMagicTier2 { get; set; }

        private bool HasUnlockedMagicTier3 { get; set; }

        private bool HasUnlockedMeditationInsightFirstResearch { get; set; }

        private bool HasUnlockedMeditationInsightMagicalBlocksComplete { get; set; }

        private bool HasUnlockedMeditationInsightAncientArtifactsComplete { get; set; }

        /// <summary>
        /// Unlike the HasUnlocked flags, the ShowInfo toggles are written with an explicit = false;
        /// this gives the same value the language default would.
        /// </summary>
        private bool ShowInfoMeditationInsightDiscoveries { get; set; } = false;

        private bool ShowInfoFamiliarsMenu { get; set; } = false;

        private bool ShowInfoSupporterFamiliarsMenu { get; set; } = false;

        /// <summary>
        /// From ShowInfoGeneral onward the toggles are public, so code outside this class can read
        /// and set them, while the three above stay private.
        /// </summary>
        public bool ShowInfoGeneral { get; set; } = false;

        public bool ShowInfoUnlockMagic { get; set; } = false;

        public bool ShowInfoCraftBasicWand { get; set; } = false;

        public bool ShowInfoBasicRituals { get; set; } = false;

        public bool ShowInfoEssenceAndLeylines { get; set; } = false;

        public bool ShowInfoSpellforge { get; set; } = false;

        public bool ShowInfoOculusAndGrimoires { get; set; } = false;

        public bool ShowInfoSanctum { get; set; } = false;

        public bool ShowInfoElementalAttunement { get; set; } = false;

        public bool ShowInfoLunarMagic { get; set; } = false;

        public bool ShowInfoSoulMagic { get; set; } = false;

        public bool ShowInfoSpellDuplication { get; set; } = false;

        public bool ShowInfoGateways { get; set; } = false;

        public bool ShowInfoEssenceAttunement { get; set; } = false;

        /// <summary>
        /// Four blocks of sixteen numbered flags follow (Monolith, Spire, Marker, Pylon), 64 in
        /// all, each a separate property rather than an array entry, so an index has to be mapped
        /// to its property name by hand.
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
        /// This is the last numbered block, and like the others it runs from 1 to 16 with no slot
        /// 0.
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

        private bool HasUnlockedPylon16 { get; set; }

        /// <summary>
        /// These are three pairs of arrays, values and codes, for alpha testers, supporters and a
        /// general set. None has an initializer, so each stays null until assigned, and reading
        /// Length or indexing before then throws NullReferenceException.
        /// </summary>
        private string[] alphatestervalues { get; set; }

        private string[] alphatestercodes { get; set; }

        private string[] supportervalues { get; set; }

        private string[] supportercodes { get; set; }

        private string[] values { get; set; }

        private string[] codes { get; set; }

        /// <summary>
        /// Both strings start as null, not as an empty string.
        /// </summary>
        private string FamiliarNameInput { get; set; }

        private string FamiliarType { get; set; }

        /// <summary>
        /// Despite its name this is a bool property, not a GUI element; it starts false.
        /// </summary>
        private bool SummonButton { get; set; }

        /// <summary>
        /// Starts at 0, so tab index 0 is the current tab unless it is changed first.
        /// </summary>
        private int curTab { get; set; }

        /// <summary>
        /// Overrides the base dialog's draw order with a fixed 0.2; the getter holds no state, so
        /// every read returns the same value.
        /// </summary>
        public override double DrawOrder
        {
            get
            {
                return 0.2;
            }
        }
    }
}
