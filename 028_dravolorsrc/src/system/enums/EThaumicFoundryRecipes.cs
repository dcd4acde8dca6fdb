/*
 * Lists the thaumic foundry recipes: 104 members with implicit values from 0 to 103. There is no
 * none member, so the default value 0 is riftanchorriftbloomrustfree and an unset field reads as
 * that recipe. Several names also appear in the furnace and oculus recipe enums. Each enum numbers
 * its members separately, so the same name carries different values across them.
 */
namespace dravolor.src.system.enums
{
    public enum EThaumicFoundryRecipes
    {
        /// <summary>
        /// rusticcompound is 2 here but 15 in EArclightFurnaceRecipes, and xegonite is 71 here
        /// against 31 there. Casting a value between the two enums would therefore land on a
        /// different recipe.
        /// </summary>
        riftanchorriftbloomrustfree,
        riftanchorrustcrystalrustfree,
        rusticcompound,
        magicchalknormal,
        toolresonatornormal,
        magecandleritualinertup,
        arcanusnormal,
        runicscrolltier1,
        grimoireblanknormal,
        toolstaffapprenticestaffcrudeplain,
        /// <summary>
        /// The basic plain armour sets come as head, body and legs for each tier. Tier 1 sits at 10
        /// to 12, tier 2 at 47 to 49 and tier 3 at 57 to 59, so the tiers are not evenly spaced.
        /// </summary>
        armorheadbasicplaintier1,
        armorbodybasicplaintier1,
        armorlegsbasicplaintier1,
        magicalrepairkit,
        armorarmtier1eldrathiumgeneric,
        armorwaisttier1eldrathiumgeneric,
        armornecktier1eldrathiumgeneric,
        magicstationspellforgenormalnorth,
        magicstationoculusnormalpedestalnorth,
        magicstationoculusnormalcorenorth,
        magicstationsanctumnormalnorth,
        toolmanalacrimatier1,
        magicstationriftweaverinertnorth,
        etheriumnormal,
        toolstaffmagicianstaffcrudeplain,
        toolfocusbasicenshrouding,
        magicstationmagitrixnormalnorth,
        toolscrollofbinding,
        toolresonatortemporal,
        utilityblockmagicwardoffnorth,
        utilityblockstabilitystabilizeroffup,
        utilityblockmanastreamgeneratoroffnorth,
        utilityblockbotanicalmatrixoffup,
        utilityblockmagicbridgeoffnorth,
        utilityblockantimagicgeneratoroffup,
        toolmanalacrimatier2,
        tooltransmogstonestaffcolor,
        tooltransmogstonemagearmorcolor,
        metalbiteldrathium,
        runicscrolltier2,
        inventorybagmageweavebag,
        toolkeystonegateway,
        magicstationgatewaynormalpedestalnorth,
        magicstationgatewaynormalcorenorth,
        enchantedchalixtier1,
        essencelacrimainert,
        magicchalktemporal,
        armorheadbasicplaintier2,
        armorbodybasicplaintier2,
        armorlegsbasicplaintier2,
        tooltransmogstonestaffshape,
        tooltransmogstonemagearmorshape,
        chimeritenormal,
        runicscrolltier3,
        inventorybagbagofholding,
        toolstaffarchmagestaffcrudeplain,
        enchantedchalixtier2,
        armorheadbasicplaintier3,
        armorbodybasicplaintier3,
        armorlegsbasicplaintier3,
        animussoulnormal,
        toolsummoningstaffstaffcrudeplain,
        toolfocusbasicmanashielding,
        toolmanalacrimatier3,
        arcanusprimal,
        arcanusseraphic,
        /// <summary>
        /// compoundtier1 to compoundtier3 take 66 to 68, and ingoteldrathium follows at 69.
        /// </summary>
        compoundtier1,
        compoundtier2,
        compoundtier3,
        ingoteldrathium,
        astralith,
        xegonite,
        netherite,
        abysium,
        magearmorheadtier2,
        magearmorlegstier2,
        magearmorbodytier2,
        magearmorheadtier3,
        magearmorlegstier3,
        magearmorbodytier3,
        /// <summary>
        /// The elemental crystals close the enum in three runs of eight that share one element
        /// order: small at 80 to 87, medium at 88 to 95 and large at 96 to 103. The same element in
        /// the next size is always 8 higher; for example, small fire is 80, medium fire 88 and
        /// large fire 96.
        /// </summary>
        elementalcrystalsfiresmallup,
        elementalcrystalswatersmallup,
        elementalcrystalswindsmallup,
        elementalcrystalsearthsmallup,
        elementalcrystalslightningsmallup,
        elementalcrystalsfrostsmallup,
        elementalcrystalsnaturesmallup,
        elementalcrystalsarcanesmallup,
        elementalcrystalsfiremediumup,
        elementalcrystalswatermediumup,
        elementalcrystalswindmediumup,
        elementalcrystalsearthmediumup,
        elementalcrystalslightningmediumup,
        elementalcrystalsfrostmediumup,
        elementalcrystalsnaturemediumup,
        elementalcrystalsarcanemediumup,
        elementalcrystalsfirelargeup,
        elementalcrystalswaterlargeup,
        elementalcrystalswindlargeup,
        elementalcrystalsearthlargeup,
        elementalcrystalslightninglargeup,
        elementalcrystalsfrostlargeup,
        elementalcrystalsnaturelargeup,
        elementalcrystalsarcanelargeup,
    } // Close enum EThaumicFoundryRecipes
} // Close namespace dravolor.src.system.enums
