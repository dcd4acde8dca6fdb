/*
 * Lists the oculus recipes, with implicit values from zero. Unlike the furnace recipe list, there
 * is no none member. The default value 0 is therefore grimoiretier1, and an unassigned field
 * cannot be told apart from that recipe.
 */
namespace dravolor.src.system.enums
{
    public enum EOculusRecipes
    {
        grimoiretier1,
        grimoiretier2,
        grimoiretier3,
        grimoiretier4,
        /// <summary>
        /// Staff, hat, trousers and robe appear as a group of four for each of apprentice (4 to 7),
        /// magician (17 to 20), spellweaver (40 to 43) and archmage (50 to 53).
        /// </summary>
        toolstaffapprentice,
        armorhatapprentice,
        armortrousersapprentice,
        armorrobeapprentice,
        magicalrepairkit,
        rustygear,
        sigilofawakening,
        runicscroll1,
        magicchalkarcane,
        stationspellforge,
        stationsanctum,
        utilitymagicward,
        utilitystabilitystabilizer,
        toolstaffmagician,
        armorhatmagician,
        armortrousersmagician,
        armorrobemagician,
        tooltransmogstonestaffcolor,
        tooltransmogstonearmorcolor,
        /// <summary>
        /// Each bulk entry is its own member, separate from its single counterpart. For example,
        /// rustygear is 9 and rustygearbulk is 23, and temporalgear is 24 while temporalgearbulk is
        /// 45.
        /// </summary>
        rustygearbulk,
        temporalgear,
        manatorchneutral,
        manatorchlight,
        manatorchdark,
        manatorchholder,
        essencelacrimaneutral,
        essencelacrimalight,
        essencelacrimadark,
        inventoryarcanebag,
        runicscroll2,
        toolscrollofbinding,
        stationprismofduplication,
        stationessencevault,
        stationritualaltar,
        utilitymanastreamgenerator,
        utilitybotanicalmatrix,
        toolstaffspellweaver,
        armorhatspellweaver,
        armortrousersspellweaver,
        armorrobespellweaver,
        tooltransmogstonestaffmodel,
        temporalgearbulk,
        manatorchneutralbulk,
        manatorchlightbulk,
        manatorchdarkbulk,
        runicscroll3,
        toolstaffarchmage,
        armorhatarchmage,
        armortrousersarchmage,
        armorrobearchmage,
        manalanterninert,
        inventorybagofholding,
    } // Close enum EOculusRecipes
} // Close namespace dravolor.src.system.enums
