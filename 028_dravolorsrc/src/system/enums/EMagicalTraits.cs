/*
 * Lists the research traits as an enum with implicit values counted from zero. Four families of
 * sixteen numbered entries come first. Then come single research entries and two eight-member
 * crystal runs. Because the families are regular, each numbered member's value follows from its
 * family and its number, and that arithmetic holds only while the order and the counts stay as
 * declared.
 */
namespace dravolor.src.system.enums
{
    public enum EMagicalTraits
    {
        none,
        /// <summary>
        /// Each family holds the numbers 1 to 16, so a member's value is 16 times the family's
        /// position plus its number. For example, researchancientmonolith5 is 5, and
        /// researchancientspire5 is 16 + 5 = 21.
        /// </summary>
        researchancientmonolith1,
        researchancientmonolith2,
        researchancientmonolith3,
        researchancientmonolith4,
        researchancientmonolith5,
        researchancientmonolith6,
        researchancientmonolith7,
        researchancientmonolith8,
        researchancientmonolith9,
        researchancientmonolith10,
        researchancientmonolith11,
        researchancientmonolith12,
        researchancientmonolith13,
        researchancientmonolith14,
        researchancientmonolith15,
        researchancientmonolith16,
        researchancientspire1,
        researchancientspire2,
        researchancientspire3,
        researchancientspire4,
        researchancientspire5,
        researchancientspire6,
        researchancientspire7,
        researchancientspire8,
        researchancientspire9,
        researchancientspire10,
        researchancientspire11,
        researchancientspire12,
        researchancientspire13,
        researchancientspire14,
        researchancientspire15,
        researchancientspire16,
        /// <summary>
        /// The markers span 33 to 48 and the pylons span 49 to 64. researchancientpylon16, at 64,
        /// is the last numbered family entry.
        /// </summary>
        researchancientmarker1,
        researchancientmarker2,
        researchancientmarker3,
        researchancientmarker4,
        researchancientmarker5,
        researchancientmarker6,
        researchancientmarker7,
        researchancientmarker8,
        researchancientmarker9,
        researchancientmarker10,
        researchancientmarker11,
        researchancientmarker12,
        researchancientmarker13,
        researchancientmarker14,
        researchancientmarker15,
        researchancientmarker16,
        researchancientpylon1,
        researchancientpylon2,
        researchancientpylon3,
        researchancientpylon4,
        researchancientpylon5,
        researchancientpylon6,
        researchancientpylon7,
        researchancientpylon8,
        researchancientpylon9,
        researchancientpylon10,
        researchancientpylon11,
        researchancientpylon12,
        researchancientpylon13,
        researchancientpylon14,
        researchancientpylon15,
        researchancientpylon16,
        /// <summary>
        /// The single research entries start at 65 with researchriftbloom, and
        /// researchthaumicfoundry follows at 66.
        /// </summary>
        researchriftbloom,
        researchthaumicfoundry,
        /// <summary>
        /// The eight small crystals run from fire at 67 to arcane at 74. The large crystals, at 91
        /// to 98, use the same element order, so a large crystal always sits 24 values above its
        /// small one; for example, fire goes from 67 to 91.
        /// </summary>
        researchsmallcrystalfire,
        researchsmallcrystalwater,
        researchsmallcrystalwind,
        researchsmallcrystalearth,
        researchsmallcrystallightning,
        researchsmallcrystalfrost,
        researchsmallcrystalnature,
        researchsmallcrystalarcane,
        researcharclightfurnace,
        researchenchantedstone,
        researchobelisk,
        researchcelestialprism,
        researchdevouringvoid,
        researchbasicrunestone,
        researchutilityblock,
        researchmanavault,
        researchmanadistillery,
        researchessencenexus,
        researchxegonite,
        researchastralith,
        researchnetherite,
        researchadvancedrunestone,
        researchmagitrix,
        researchmastercraftrunestone,
        researchlargecrystalfire,
        researchlargecrystalwater,
        researchlargecrystalwind,
        researchlargecrystalearth,
        researchlargecrystallightning,
        researchlargecrystalfrost,
        researchlargecrystalnature,
        researchlargecrystalarcane,
        /// <summary>
        /// The final four entries take 99 to 102, ending with researchbloodstone.
        /// </summary>
        researcheldrathium,
        researchabysium,
        researchmoonstone,
        researchbloodstone,
    } // Close enum EMagicalTraits
} // Close namespace dravolor.src.system.enums
