/*
 * Runs once the game's assets are loaded, first registering spells and the recipe lists for the
 * three magic stations, then walking every loaded item and block and attaching magic behaviours to
 * the ones whose domain and path match fixed rules. Items are matched mostly by substrings in
 * their path, with exact paths for mana infusion. Blocks can also match by type, through
 * BlockLiquidContainerTopOpened and BlockElementalCrystalRM. Each attachment is guarded by a
 * HasBehavior check, so a collectible never gets a second copy of the same behaviour type from
 * this code. Disabled spell groups are applied last, after every spell has been registered.
 */
using dravolor.src.common.block.crystal;
using dravolor.src.common.blockbehavior;
using dravolor.src.common.collectiblebehavior;
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src
{
    // Main class of this mod.
    public partial class DravoLor : ModSystem
    {
        // Various registrations in here.
        public override void AssetsFinalize(ICoreAPI api)
        {
            // Register all Spells.
            SpellList();

            // Register all Oculus Recipes.
            OculusRecipeList();

            // Register all Arclight Furnace Recipes.
            ArclightFurnaceRecipeList();

            // Register all Thaumic Foundry Recipes.
            ThaumicFoundryRecipeList();

            // Called after the spell and recipe lists are registered and before any behaviour is
            // attached to items or blocks.
            InitMeditationInsight();

            InitNamesForUnlockedPets();

            // First pass covers items only. Blocks get their own pass below, with a different set
            // of rules.
            foreach (Item item in api.World.Items)
            {
                // An item without a code can't be matched by domain or path, so it is skipped.
                // This also keeps every Code.Domain and Code.Path access below from failing on a
                // null code.
                if (item.Code != null)
                {
                    // Dravolor Information Behavior
                    if (item.Code.Domain.Equals("dravolor") && !item.HasBehavior<CollectibleBehaviorHandbookExtraInfoRM>())
                    {
                        // Every item in the dravolor domain gets the handbook info
                        // behaviour, whatever its path.
                        CollectibleBehaviorHandbookExtraInfoRM handbookInfo = new CollectibleBehaviorHandbookExtraInfoRM(item);
                        // OnLoaded is called by hand because this behaviour is added after
                        // loading. None of the behaviours appended later in this method get this
                        // call.
                        handbookInfo.OnLoaded(api);
                        // Append gives back an array with the new behaviour at the end, which is
                        // why the result is assigned back to CollectibleBehaviors. Existing
                        // behaviours keep their order.
                        item.CollectibleBehaviors = item.CollectibleBehaviors.Append(handbookInfo);
                    }
                    // Each behaviour check stands alone, so one item can collect several
                    // behaviours, such as handbook info, upgrade slot and catalyst together.
                    if (!item.HasBehavior<CollectibleBehaviorThaumicFoundryUpgradeSlotRM>())
                    {
                        // Substring match in any domain, so any item path containing artifactcore-
                        // qualifies, wherever that text sits in the path.
                        if (item.Code.Path.Contains("artifactcore-"))
                        {
                            item.CollectibleBehaviors = item.CollectibleBehaviors.Append(new CollectibleBehaviorThaumicFoundryUpgradeSlotRM(item));
                        }
                    }
                    if (!item.HasBehavior<CollectibleBehaviorCatalystRM>())
                    {
                        // Substring match in any domain, with a veto. A path containing tooltablet
                        // is left out even if it also contains astralith or xegonite, so
                        // astralith-tooltablet gets nothing while astralith-ingot would qualify.
                        if ((item.Code.Path.Contains("rusticcompound") || item.Code.Path.Contains("essencecore") || item.Code.Path.Contains("runicscroll-") || item.Code.Path.Contains("astralith") || item.Code.Path.Contains("xegonite") || item.Code.Path.Contains("netherite") || item.Code.Path.Contains("abysium")) && !item.Code.Path.Contains("tooltablet"))
                        {
                            item.CollectibleBehaviors = item.CollectibleBehaviors.Append(new CollectibleBehaviorCatalystRM(item));
                        }
                    }
                    if (!item.HasBehavior<CollectibleBehaviorManaInfusionRM>())
                    {
                        // Unlike the other rules, this one uses exact path equality and is tied to
                        // a domain. For example, plank-oak qualifies only in the game domain, and
                        // rod-eldrathium only in the dravolor domain. A rod-silver in the
                        // dravolor domain, or a plank-oak-something path, does not match.
                        if ((item.Code.Domain.Equals("game") && (item.Code.Path.Equals("stick") || item.Code.Path.Equals("bamboostakes") || item.Code.Path.Equals("bone") || item.Code.Path.Equals("gear-rusty") || item.Code.Path.Equals("plank-birch") || item.Code.Path.Equals("plank-oak") || item.Code.Path.Equals("plank-maple") || item.Code.Path.Equals("plank-pine") || item.Code.Path.Equals("plank-acacia") || item.Code.Path.Equals("plank-kapok") || item.Code.Path.Equals("plank-baldcypress") || item.Code.Path.Equals("plank-larch") || item.Code.Path.Equals("plank-redwood") || item.Code.Path.Equals("plank-ebony") || item.Code.Path.Equals("plank-walnut") || item.Code.Path.Equals("plank-purpleheart") || item.Code.Path.Equals("rod-silver") || item.Code.Path.Equals("rod-bismuthbronze") || item.Code.Path.Equals("rod-cupronickel") || item.Code.Path.Equals("rod-meteoriciron") || item.Code.Path.Equals("rod-electrum"))) || (item.Code.Domain.Equals("dravolor") && (item.Code.Path.Equals("rod-eldrathium") || item.Code.Path.Equals("rod-bismuth"))))
                        {
                            item.CollectibleBehaviors = item.CollectibleBehaviors.Append(new CollectibleBehaviorManaInfusionRM(item));
                        }
                    }
                }
            }
            // Second pass over blocks, applying the same handbook rule as items plus block-only
            // rules for upgrade slots, mana recovery, meditation and transmutation.
            foreach (Block block in api.World.Blocks)
            {
                if (block.Code != null)
                {
                    // Dravolor Information Behavior
                    if (block.Code.Domain.Equals("dravolor") && !block.HasBehavior<CollectibleBehaviorHandbookExtraInfoRM>())
                    {
                        // Same manual OnLoaded step as for items. Without it, blocks in this
                        // domain would hold a handbook behaviour that was never loaded.
                        CollectibleBehaviorHandbookExtraInfoRM handbookInfo = new CollectibleBehaviorHandbookExtraInfoRM(block);
                        handbookInfo.OnLoaded(api);
                        block.CollectibleBehaviors = block.CollectibleBehaviors.Append(handbookInfo);
                    }

                    if (!block.HasBehavior<CollectibleBehaviorThaumicFoundryUpgradeSlotRM>())
                    {
                        // Ritual candles qualify by substring alone. Mana torches must contain
                        // both manatorch- and -lantern- and must not contain -inert-, so an inert
                        // lantern torch gets no upgrade slot.
                        if (block.Code.Path.Contains("magecandle-ritual-") || (block.Code.Path.Contains("manatorch-") && block.Code.Path.Contains("-lantern-") && !block.Code.Path.Contains("-inert-")))
                        {
                            block.CollectibleBehaviors = block.CollectibleBehaviors.Append(new CollectibleBehaviorThaumicFoundryUpgradeSlotRM(block));
                        }
                    }
                    // Recover Mana Action Behavior
                    if (!block.HasBehavior<CollectibleBehaviorRecoverManaRM>())
                    {
                        // This is the only rule here that matches on type: every
                        // BlockLiquidContainerTopOpened qualifies whatever its path. The other
                        // tests are plain substrings in any domain, so any path containing barrel
                        // or woodbucket also qualifies.
                        if (block is BlockLiquidContainerTopOpened || block.Code.Path.Contains("woodbucket") || block.Code.Path.Contains("barrel") || block.Code.Path.Contains("enchantedchalix"))
                        {
                            block.CollectibleBehaviors = block.CollectibleBehaviors.Append(new CollectibleBehaviorRecoverManaRM(block));
                        }
                    }
                    // Meditation Insight
                    if (!block.HasBehavior<BlockBehaviorMeditationInsightRM>())
                    {
                        // A long OR of substring tests. Broad entries like utilityblock or
                        // eldrathium- match every block whose path contains them. Xegonite,
                        // astralith, netherite and abysium blocks qualify unless the path also
                        // contains manatorchholder-. The four ancient station kinds qualify only
                        // in the unstable, inert or permanent states. Riftbloom qualifies only as
                        // permanent stage 3, and elemental crystals only in the small and large
                        // sizes of the eight listed elements.
                        if (block.Code.Path.Contains("riftbloom-permanent-3-") ||
                            block.Code.Path.Contains("elementalcrystals-fire-small-") ||
                            block.Code.Path.Contains("elementalcrystals-water-small-") ||
                            block.Code.Path.Contains("elementalcrystals-wind-small-") ||
                            block.Code.Path.Contains("elementalcrystals-earth-small-") ||
                            block.Code.Path.Contains("elementalcrystals-lightning-small-") ||
                            block.Code.Path.Contains("elementalcrystals-frost-small-") ||
                            block.Code.Path.Contains("elementalcrystals-nature-small-") ||
                            block.Code.Path.Contains("elementalcrystals-arcane-small-") ||
                            block.Code.Path.Contains("enchantedstone-") ||
                            block.Code.Path.Contains("magicstationobelisk-") ||
                            block.Code.Path.Contains("magicstationcelestialprism-") ||
                            block.Code.Path.Contains("magicstationdevouringvoid-") ||
                            block.Code.Path.Contains("runestone-basic") ||
                            block.Code.Path.Contains("utilityblock") ||
                            block.Code.Path.Contains("magicstationarclightfurnace-normal-") ||
                            block.Code.Path.Contains("magicstationthaumicfoundry-normal") ||
                            (block.Code.Path.Contains("xegonite-") && !block.Code.Path.Contains("manatorchholder-")) ||
                            (block.Code.Path.Contains("astralith-") && !block.Code.Path.Contains("manatorchholder-")) ||
                            (block.Code.Path.Contains("netherite-") && !block.Code.Path.Contains("manatorchholder-")) ||
                            block.Code.Path.Contains("runestone-advanced") || block.Code.Path.Contains("magicstationmagitrix-") || block.Code.Path.Contains("runestone-mastercraft") || block.Code.Path.Contains("elementalcrystals-fire-large-") || block.Code.Path.Contains("elementalcrystals-water-large-") || block.Code.Path.Contains("elementalcrystals-wind-large-") || block.Code.Path.Contains("elementalcrystals-earth-large-") || block.Code.Path.Contains("elementalcrystals-lightning-large-") || block.Code.Path.Contains("elementalcrystals-frost-large-") || block.Code.Path.Contains("elementalcrystals-nature-large-") || block.Code.Path.Contains("elementalcrystals-arcane-large-") || block.Code.Path.Contains("eldrathium-") ||
                            (block.Code.Path.Contains("abysium-") && !block.Code.Path.Contains("manatorchholder-")) ||
                            block.Code.Path.Contains("runestone-moonstone") || block.Code.Path.Contains("runestone-bloodstone") ||
                            (block.Code.Path.Contains("magicstationancientmonolith-") && block.Code.Path.Contains("-unstable-")) ||
                            (block.Code.Path.Contains("magicstationancientspire-") && block.Code.Path.Contains("-unstable-")) ||
                            (block.Code.Path.Contains("magicstationancientmarker-") && block.Code.Path.Contains("-unstable-")) ||
                            (block.Code.Path.Contains("magicstationancientpylon-") && block.Code.Path.Contains("-unstable-")) ||
                            (block.Code.Path.Contains("magicstationancientmonolith-") && block.Code.Path.Contains("-inert-")) ||
                            (block.Code.Path.Contains("magicstationancientspire-") && block.Code.Path.Contains("-inert-")) ||
                            (block.Code.Path.Contains("magicstationancientmarker-") && block.Code.Path.Contains("-inert-")) ||
                            (block.Code.Path.Contains("magicstationancientpylon-") && block.Code.Path.Contains("-inert-")) ||
                            (block.Code.Path.Contains("magicstationancientmonolith-") && block.Code.Path.Contains("-permanent-")) ||
                            (block.Code.Path.Contains("magicstationancientspire-") && block.Code.Path.Contains("-permanent-")) ||
                            (block.Code.Path.Contains("magicstationancientmarker-") && block.Code.Path.Contains("-permanent-")) ||
                            (block.Code.Path.Contains("magicstationancientpylon-") && block.Code.Path.Contains("-permanent-")))
                        {
                            // Two separate instances are created, one registered as a block
                            // behaviour and one as a collectible behaviour, so they share no
                            // instance fields.
                            block.BlockBehaviors = block.BlockBehaviors.Append(new BlockBehaviorMeditationInsightRM(block));
                            block.CollectibleBehaviors = block.CollectibleBehaviors.Append(new BlockBehaviorMeditationInsightRM(block));
                        }
                    }
                    //Transmute Behavior
                    if (!block.HasBehavior<BlockBehaviorTransmuteRM>())
                    {
                        // Transmutation matches mana torches by manatorch- alone, so inert and
                        // non-lantern torches qualify here even though the upgrade slot rule above
                        // excludes them. The campfire group matches vanilla-style paths in any
                        // domain, so every path containing leaves- or leavesbranchy- gets this
                        // behaviour. Any BlockElementalCrystalRM qualifies by type, whatever its
                        // path.
                        if (block.Code.Path.Contains("magicstationthaumicfoundry-burned-core-") ||
                            block.Code.Path.Contains("magicstationthaumicfoundry-normal-core-") ||
                            block.Code.Path.Contains("magicstationarclightfurnace-burned-core-") ||
                            //Oculus Core
                            block.Code.Path.Contains("magicstationoculus-normal-pedestal-") ||
                            //Obelisk
                            block.Code.Path.Contains("magicstationobelisk-normal-") ||
                            //Utility Blocks
                            block.Code.Path.Contains("utilityblockmagicward-") ||
                            block.Code.Path.Contains("utilityblockmanastreamgenerator-") ||
                            block.Code.Path.Contains("utilityblockstabilitystabilizer-") ||
                            block.Code.Path.Contains("utilityblockbotanicalmatrix-") ||
                            block.Code.Path.Contains("utilityblocketernalforge-") ||
                            block.Code.Path.Contains("utilityblockarcanerotor-") ||
                            block.Code.Path.Contains("utilityblockportcullis-") ||
                            block.Code.Path.Contains("magicstationmagitrix-") ||
                            //ManaTorch
                            block.Code.Path.Contains("manatorch-") ||
                            //Riftbloom
                            block.Code.Path.Contains("riftbloom-permanent-3-") ||
                            block.Code.Path.Contains("riftbloom-unstable-3-") ||
                            // Rust Elemental Crystal
                            (block.Code.Path.Contains("elementalcrystals-rust-") && block.Code.Path.Contains("-unstable-")) ||
                            // Campfire
                            (block.Code.Path.Contains("torch-basic-burnedout-") ||
                            block.Code.Path.Contains("torch-basic-extinct-") ||
                            block.Code.Path.Contains("firepit-construct1") ||
                            block.Code.Path.Contains("leaves-") ||
                            block.Code.Path.Contains("leavesbranchy-")) ||
                            //AncientLeyline
                            // Unstable ML Blocks
                            (block.Code.Path.Contains("magicstationancientmonolith-") && block.Code.Path.Contains("-unstable-")) ||
                            (block.Code.Path.Contains("magicstationancientspire-") && block.Code.Path.Contains("-unstable-")) ||
                            (block.Code.Path.Contains("magicstationancientmarker-") && block.Code.Path.Contains("-unstable-")) ||
                            (block.Code.Path.Contains("magicstationancientpylon-") && block.Code.Path.Contains("-unstable-")) ||
                            //Ritual
                            block.Code.Path.Contains("ritualsigil-") || block is BlockElementalCrystalRM)
                        {
                            // Same pairing as for meditation insight: a distinct instance goes
                            // into each behaviour list.
                            block.BlockBehaviors = block.BlockBehaviors.Append(new BlockBehaviorTransmuteRM(block));
                            block.CollectibleBehaviors = block.CollectibleBehaviors.Append(new BlockBehaviorTransmuteRM(block));
                        }
                    }
                }
            }

            // Auto-disables spells in the Disabled groups.
            InitializeDisabledSpellStatusToDictionary();
        }

        /// <summary>
        /// Returning true for every side loads the mod on both client and server. AssetsFinalize
        /// therefore runs on each side, and each side attaches behaviours to its own item and block
        /// lists.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide side)
        {
            return true;
        }
    }
}
