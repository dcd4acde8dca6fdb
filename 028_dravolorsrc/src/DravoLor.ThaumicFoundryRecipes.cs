/*
 * Builds a name-keyed table of Thaumic Foundry recipes on the DravoLor mod system.
 * ThaumicFoundryRecipeList empties the shared ThaumicFoundryRecipes collection and then refills
 * it, one recipe object per call. Each key is the name of an EThaumicFoundryRecipes enum member,
 * and the value is a new recipe instance passed as a ThaumicFoundryRecipes. All insertions go
 * through AddThaumicFoundryRecipeToDictionary, which skips a null collection and ignores a key
 * that is already present. Callers can therefore call the list method again to rebuild the table
 * from scratch.
 */
using System;
using Vintagestory.API.Common;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using dravolor.src.system.recipes.thaumicfoundry.flint;
using dravolor.src.system.recipes.thaumicfoundry.enchantedstone;
using dravolor.src.system.recipes.thaumicfoundry.astralith;
using dravolor.src.system.recipes.thaumicfoundry.netherite;
using dravolor.src.system.recipes.thaumicfoundry.eldrathium;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// Rebuilds the whole recipe table in a fixed sequence of calls. Because the table is
        /// cleared first, the result is the same whether this runs once or many times.
        /// ThaumicFoundryRecipes must already be non-null here, since Clear is called on it
        /// directly. Only the insertions below check for null.
        /// </summary>
        public void ThaumicFoundryRecipeList()
        {
            // Clearing first drops entries left by an earlier call, so the table holds exactly the
            // recipes listed below. Without it, every key from a previous run would block the
            // matching insertion, because the add helper keeps existing keys.
            ThaumicFoundryRecipes.Clear();
            // Each key is the enum member's own name as a string, produced by Enum.GetName. For
            // example, EThaumicFoundryRecipes.rusticcompound yields the key "rusticcompound".
            // Lookups must use that exact spelling. Renaming an enum member silently changes its
            // key.
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.riftanchorriftbloomrustfree), new RecipeThaumicFoundryFlintRiftAnchorRiftbloomRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.riftanchorrustcrystalrustfree), new RecipeThaumicFoundryFlintRiftAnchorRustCrystalRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.rusticcompound), new RecipeThaumicFoundryFlintRusticCompoundRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magicchalknormal), new RecipeThaumicFoundryFlintMagicChalkRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolresonatornormal), new RecipeThaumicFoundryFlintResonatorRM());
            // The recipe class named on each line need not match its key in wording. Here the
            // magecandleritualup key maps to RecipeThaumicFoundryMageCandleRM. Only the enum
            // member decides the key under which the object is stored.
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magecandleritualup), new RecipeThaumicFoundryMageCandleRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.arcanusnormal), new RecipeThaumicFoundryArcanusRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.runicscrolltier1), new RecipeThaumicFoundryRunicScroll1RM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.grimoireblanknormal), new RecipeThaumicFoundryBlankGrimoireNormalRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolspellcastingapprenticestaffcrudeplain), new RecipeThaumicFoundryApprenticeStaffRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armorheadbasicplaintier1), new RecipeThaumicFoundryApprenticeHatRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armorbodybasicplaintier1), new RecipeThaumicFoundryApprenticeRobeRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armorlegsbasicplaintier1), new RecipeThaumicFoundryApprenticeTrousersRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magicalrepairkit), new RecipeThaumicFoundryMagicalRepairKitRM());
            // These three keys each map to their own recipe class, although their enum names
            // differ only in the slot part (arm, waist, neck).
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armorarmtier1eldrathiumgeneric), new RecipeThaumicFoundryAccessoryArmRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armorwaisttier1eldrathiumgeneric), new RecipeThaumicFoundryAccessoryWaistRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armornecktier1eldrathiumgeneric), new RecipeThaumicFoundryAccessoryNeckRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magicstationspellforgenormalnorth), new RecipeThaumicFoundrySpellforgeRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magicstationoculusnormalpedestalnorth), new RecipeThaumicFoundryOculusPedestalRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magicstationoculusnormalcorenorth), new RecipeThaumicFoundryOculusCoreRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magicstationsanctumnormalnorth), new RecipeThaumicFoundrySanctumRM());
            // Tier 1 of this key family is registered here, while tiers 2 and 3 appear further
            // down. Position in this method has no effect on lookup, since entries are found by
            // name, not by order.
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolmanalacrimatier1), new RecipeThaumicFoundryManaLacrimaTier1RM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magicstationriftweaverinertnorth), new RecipeThaumicFoundryRiftweaverRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.etheriumnormal), new RecipeThaumicFoundryEtheriumRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolspellcastingmagicianstaffcrudeplain), new RecipeThaumicFoundryMagicianStaffRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolfocusbasicenshrouding), new RecipeThaumicFoundryFocusOfEnshroudingRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magicstationmagitrixnormalnorth), new RecipeThaumicFoundryMagitrixRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolscrollofbinding), new RecipeThaumicFoundryScrollOfBindingRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolresonatortemporal), new RecipeThaumicFoundryTemporalResonatorRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.utilityblockmagicwardoffnorth), new RecipeThaumicFoundryUtilityBlockMagicWardRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.utilityblockstabilitystabilizeroffnorth), new RecipeThaumicFoundryUtilityBlockStabilityStabilizerRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.utilityblockmanastreamgeneratoroffnorth), new RecipeThaumicFoundryUtilityBlockManastreamGeneratorRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.utilityblockbotanicalmatrixoffnorth), new RecipeThaumicFoundryUtilityBlockBotanicalMatrixRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.utilityblockmagicbridgeoffnorth), new RecipeThaumicFoundryUtilityBlockMagicBridgeRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.utilityblockantimagicgeneratoroffnorth), new RecipeThaumicFoundryUtilityBlockAntiMagicGeneratorRM());
            // If this enum member were accidentally repeated on a later line, that later recipe
            // would be built and then dropped. The add helper keeps whichever object reached the
            // key first.
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolmanalacrimatier2), new RecipeThaumicFoundryManaLacrimaTier2RM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.tooltransmogstonestaffcolor), new RecipeThaumicFoundryTransmogstoneStaffColorRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.tooltransmogstonemagearmorcolor), new RecipeThaumicFoundryTransmogstoneMagearmorColorRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.metalbiteldrathium), new RecipeThaumicFoundryEldrathiumBitsRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.runicscrolltier2), new RecipeThaumicFoundryRunicScroll2RM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.inventorybagmageweavebag), new RecipeThaumicFoundryMageweaveBagRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolkeystonegateway), new RecipeThaumicFoundryGatewayKeystoneRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magicstationgatewaynormalpedestalnorth), new RecipeThaumicFoundryGatewayPedestalRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magicstationgatewaynormalcorenorth), new RecipeThaumicFoundryGatewayCoreRM());
            // A recipe object is constructed on every line before the helper runs. An object whose
            // key is already taken is created and then simply discarded.
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.enchantedchalixtier1), new RecipeThaumicFoundryEnchantedChalixTier1RM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.essencelacrimainert), new RecipeThaumicFoundryInertEssenceLacrimaRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.magicchalktemporal), new RecipeThaumicFoundryTemporalMagicChalkRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armorheadbasicplaintier2), new RecipeThaumicFoundryMagicianHatRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armorbodybasicplaintier2), new RecipeThaumicFoundryMagicianRobeRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armorlegsbasicplaintier2), new RecipeThaumicFoundryMagicianTrousersRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.tooltransmogstonestaffshape), new RecipeThaumicFoundryTransmogstoneStaffShapeRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.tooltransmogstonemagearmorshape), new RecipeThaumicFoundryTransmogstoneMagearmorShapeRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.chimeritenormal), new RecipeThaumicFoundryChimeriteRM());
            // Tiered keys such as runicscrolltier1 to runicscrolltier3 are independent entries.
            // Nothing in this method links one tier to another.
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.runicscrolltier3), new RecipeThaumicFoundryRunicScroll3RM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.inventorybagbagofholding), new RecipeThaumicFoundryBagOfHoldingRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolspellcastingarchmagestaffcrudeplain), new RecipeThaumicFoundryArchmageStaffRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.enchantedchalixtier2), new RecipeThaumicFoundryEnchantedChalixTier2RM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armorheadbasicplaintier3), new RecipeThaumicFoundryArchmageHatRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armorbodybasicplaintier3), new RecipeThaumicFoundryArchmageRobeRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.armorlegsbasicplaintier3), new RecipeThaumicFoundryArchmageTrousersRM());
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolmanalacrimatier3), new RecipeThaumicFoundryManaLacrimaTier3RM());
            // Final entry. An enum member with no line in this method gets no recipe registered
            // here, so adding a recipe means both adding the enum member and adding a matching
            // call.
            AddThaumicFoundryRecipeToDictionary(Enum.GetName(typeof(EThaumicFoundryRecipes), EThaumicFoundryRecipes.toolfocusbasicmanashielding), new RecipeThaumicFoundryFocusOfManaShieldingRM());
        }

        /// <summary>
        /// Inserts one recipe under the given name. It does nothing when the collection is null and
        /// does nothing when the name is already present. It returns no result, so a caller cannot
        /// tell whether the insertion happened.
        /// </summary>
        public void AddThaumicFoundryRecipeToDictionary(string recipenameIn, ThaumicFoundryRecipes recipesIn)
        {
            // With a null collection every insertion is skipped without an error. Note that
            // ThaumicFoundryRecipeList would already have failed on Clear before reaching this
            // point.
            if (ThaumicFoundryRecipes != null)
            {
                // The check makes the first insertion for a name win. Later calls with the same
                // name leave the stored recipe unchanged. For example, two calls with
                // "etheriumnormal" keep the first object.
                if (!ThaumicFoundryRecipes.ContainsKey(recipenameIn))
                {
                    // The collection stores the recipe object that was passed in, so later changes
                    // to that object's state are visible through the table.
                    ThaumicFoundryRecipes.Add(recipenameIn, recipesIn);
                }
            }
        }
    }
}
