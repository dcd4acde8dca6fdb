/*
 * Binds the mod's custom C# types to string keys at mod start, after storing the core API, loading
 * two config objects and applying Harmony patches once per process. Start works through the game's
 * registries in one pass: items, blocks, block entities, block behaviors, entities, entity
 * behaviors, collectible behaviors, then AI tasks, each keyed by the string in the class's own
 * NAME constant so asset files can name it. An inventory class goes through the native class
 * registry, reached by casting to the concrete server or client API. Six helpers of this partial
 * class, called with no arguments, run last, once config and every registration are in place.
 */
using cairo;
using HarmonyLib;
using dravolor.src.common.block;
using dravolor.src.common.block.plant;
using dravolor.src.common.block.utility;
using dravolor.src.common.block.utility.extras;
using dravolor.src.common.block.station;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.block.crystal;
using dravolor.src.common.block.lightsource;
using dravolor.src.common.block.spell;
using dravolor.src.common.block.sigil;
using dravolor.src.common.blockentity;
using dravolor.src.common.blockentity.plant;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.blockentity.sigil;
using dravolor.src.common.blockentity.utility;
using dravolor.src.common.blockentity.spell;
using dravolor.src.common.blockbehavior;
using dravolor.src.common.collectiblebehavior;
using dravolor.src.common.collectiblebehavior.wipdisabled;
using dravolor.src.common.entity;
using dravolor.src.common.entity.familiar;
using dravolor.src.common.entity.aitask;
using dravolor.src.common.entity.aitask.spell.animateobject;
using dravolor.src.common.entity.aitask.entityspecific.sentinel;
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.entity.projectile;
using dravolor.src.common.item;
using dravolor.src.common.item.wearable;
using dravolor.src.common.item.tool;
using dravolor.src.common.item.tool.wipdisabled;
using dravolor.src.common.item.resource;
using dravolor.src.common.item.resource.dark;
using dravolor.src.common.item.resource.neutral;
using dravolor.src.common.item.resource.light;
using dravolor.src.common.item.spell;
using dravolor.src.system.craftingtables.thaumicworkbench.inventory;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Vintagestory.Common.Database;
using Vintagestory.GameContent;
using Vintagestory.Server;
using static System.Net.Mime.MediaTypeNames;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// Vintage Story calls Start on each side that loads the mod, so a single-player game runs
        /// it twice in one process, once for the server and once for the client; every step below
        /// executes on both calls, which is why patching is guarded while registrations are simply
        /// repeated per side.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            // Calling the base implementation first keeps the ModSystem parent's Start behavior
            // ahead of the mod's own setup.
            base.Start(api);
            // The static field is reassigned on each Start call, so with both sides in one process
            // it ends up holding the API of whichever side started last; static code that reads
            // DravoLor.api is not guaranteed to get the API of its own side.
            DravoLor.api = api;

            //mod config load
            config = RMModConfig.Load(api);
            // Both config objects are loaded before any registration and before the closing helper
            // calls, so those helpers can read config and configSpell; each Start call assigns
            // them again from the api it was given.
            configSpell = RMModConfigSpells.Load(api);

            // HasAnyPatches reports whether any method in the process already has a patch owned by
            // that id. When the first side has patched, the second side skips the block, so
            // patches are not applied twice and the harmony field is not assigned by that call.
            if (!Harmony.HasAnyPatches("dravolor"))
            {
                // This instance is replaced on the next line, so the id checked above and the one
                // used for patching are always the literal "dravolor", not the mod info id.
                harmony = new Harmony(Mod.Info.ModID);
                harmony = new Harmony("dravolor");
                // PatchAll with no arguments scans the calling assembly for Harmony patch classes
                // and applies them under this instance's id; that ownership is what the
                // HasAnyPatches check finds on the next Start.
                harmony.PatchAll();
            }

            // RegisterItemClass maps the string in the class's NAME constant to its type; an item
            // asset whose class field holds that string is built as this type when assets load, so
            // these mappings must exist before then, which registering in Start ensures. A new
            // item class needs its own line here or assets naming it will not resolve to it.
            api.RegisterItemClass(ItemGenericRM.NAME, typeof(ItemGenericRM));
            api.RegisterItemClass(ItemGenericBigRM.NAME, typeof(ItemGenericBigRM));
            api.RegisterItemClass(ItemSpellIconRM.NAME, typeof(ItemSpellIconRM));
            api.RegisterItemClass(ItemSoulboundRM.NAME, typeof(ItemSoulboundRM));
            api.RegisterItemClass(ItemToolAdminRM.NAME, typeof(ItemToolAdminRM));
            api.RegisterItemClass(ItemWearableSoulboundRM.NAME, typeof(ItemWearableSoulboundRM));

            api.RegisterItemClass(ItemRiftbloomTeaRM.NAME, typeof(ItemRiftbloomTeaRM));

            // Order inside these lists does not affect lookup, since each entry is found by its
            // key; the blank lines and groups only aid reading.
            api.RegisterItemClass(ItemArtifactCoreRM.NAME, typeof(ItemArtifactCoreRM));
            api.RegisterItemClass(ItemEnchantedStoneRM.NAME, typeof(ItemEnchantedStoneRM));
            api.RegisterItemClass(ItemRadiantGemRM.NAME, typeof(ItemRadiantGemRM));
            api.RegisterItemClass(ItemShadowGemRM.NAME, typeof(ItemShadowGemRM));
            api.RegisterItemClass(ItemXegoniteRM.NAME, typeof(ItemXegoniteRM));
            api.RegisterItemClass(ItemAstralithRM.NAME, typeof(ItemAstralithRM));
            api.RegisterItemClass(ItemNetheriteRM.NAME, typeof(ItemNetheriteRM));
            api.RegisterItemClass(ItemAbysiumRM.NAME, typeof(ItemAbysiumRM));
            api.RegisterItemClass(ItemRusticCompoundRM.NAME, typeof(ItemRusticCompoundRM));
            api.RegisterItemClass(ItemEssenceAshRM.NAME, typeof(ItemEssenceAshRM));
            api.RegisterItemClass(ItemNeutralEssenceAshRM.NAME, typeof(ItemNeutralEssenceAshRM));
            api.RegisterItemClass(ItemLightEssenceAshRM.NAME, typeof(ItemLightEssenceAshRM));
            api.RegisterItemClass(ItemDarkEssenceAshRM.NAME, typeof(ItemDarkEssenceAshRM));
            api.RegisterItemClass(ItemMagicTallowwaxRM.NAME, typeof(ItemMagicTallowwaxRM));
            api.RegisterItemClass(ItemLunarSigilRM.NAME, typeof(ItemLunarSigilRM));
            api.RegisterItemClass(ItemMoonstoneRM.NAME, typeof(ItemMoonstoneRM));
            api.RegisterItemClass(ItemSoulstoneRM.NAME, typeof(ItemSoulstoneRM));
            api.RegisterItemClass(ItemBloodstoneRM.NAME, typeof(ItemBloodstoneRM));

            api.RegisterItemClass(ItemEssenceCoreRM.NAME, typeof(ItemEssenceCoreRM));

            api.RegisterItemClass(ItemGuidebookRM.NAME, typeof(ItemGuidebookRM));

            api.RegisterItemClass(ItemEldrathiumIngotRM.NAME, typeof(ItemEldrathiumIngotRM));

            api.RegisterItemClass(ItemToolResonatorRM.NAME, typeof(ItemToolResonatorRM));

            api.RegisterItemClass(ItemToolSpellcastingRM.NAME, typeof(ItemToolSpellcastingRM));

            api.RegisterItemClass(ItemGrimoireRM.NAME, typeof(ItemGrimoireRM));

            api.RegisterItemClass(ItemToolBasicWandRM.NAME, typeof(ItemToolBasicWandRM));

            api.RegisterItemClass(ItemToolProtoWandRM.NAME, typeof(ItemToolProtoWandRM));

            api.RegisterItemClass(ItemToolFocusRM.NAME, typeof(ItemToolFocusRM));

            api.RegisterItemClass(ItemToolFocusManaRegenRM.NAME, typeof(ItemToolFocusManaRegenRM));
            api.RegisterItemClass(ItemTemporalFragmentRM.NAME, typeof(ItemTemporalFragmentRM));
            api.RegisterItemClass(ItemArcanusRM.NAME, typeof(ItemArcanusRM));

            api.RegisterItemClass(ItemRunicScrollRM.NAME, typeof(ItemRunicScrollRM));

            api.RegisterItemClass(ItemSoulShardRM.NAME, typeof(ItemSoulShardRM));

            api.RegisterItemClass(ItemMagicChalkRM.NAME, typeof(ItemMagicChalkRM));

            api.RegisterItemClass(ItemSpellCipherRM.NAME, typeof(ItemSpellCipherRM));

            api.RegisterItemClass(ItemSpellCipherEmptyRM.NAME, typeof(ItemSpellCipherEmptyRM));

            api.RegisterItemClass(ItemRustyDustRM.NAME, typeof(ItemRustyDustRM));
            api.RegisterItemClass(ItemShiftingFibersRM.NAME, typeof(ItemShiftingFibersRM));

            api.RegisterItemClass(ItemMagicalRepairKitRM.NAME, typeof(ItemMagicalRepairKitRM));

            api.RegisterItemClass(ItemMageweaveBagRM.NAME, typeof(ItemMageweaveBagRM));
            // Both bag types are keyed here as item classes; the held-bag collectible behavior
            // registered further down is a separate key that an asset lists in addition to its
            // class.
            api.RegisterItemClass(ItemBagOfHoldingRM.NAME, typeof(ItemBagOfHoldingRM));

            api.RegisterItemClass(ItemCrystallizedMemoriesRM.NAME, typeof(ItemCrystallizedMemoriesRM));

            api.RegisterItemClass(ItemToolTransmogStoneRM.NAME, typeof(ItemToolTransmogStoneRM));

            api.RegisterItemClass(ItemToolSpellScrollRM.NAME, typeof(ItemToolSpellScrollRM));
            api.RegisterItemClass(ItemManaLacrimaRM.NAME, typeof(ItemManaLacrimaRM));
            api.RegisterItemClass(ItemEssenceLacrimaRM.NAME, typeof(ItemEssenceLacrimaRM));

            api.RegisterItemClass(ItemRiftChargeRM.NAME, typeof(ItemRiftChargeRM));

            api.RegisterItemClass(ItemToolScrollOfBindingRM.NAME, typeof(ItemToolScrollOfBindingRM));

            api.RegisterItemClass(ItemCreatureRM.NAME, typeof(ItemCreatureRM));

            api.RegisterItemClass(ItemToolKeystoneRM.NAME, typeof(ItemToolKeystoneRM));

            api.RegisterItemClass(ItemPrimordialFragmentRM.NAME, typeof(ItemPrimordialFragmentRM));

            api.RegisterItemClass(ItemSummonedObjectRM.NAME, typeof(ItemSummonedObjectRM));
            api.RegisterItemClass(ItemSummonedObjectKnifeRM.NAME, typeof(ItemSummonedObjectKnifeRM));
            api.RegisterItemClass(ItemSummonedObjectHoeRM.NAME, typeof(ItemSummonedObjectHoeRM));
            api.RegisterItemClass(ItemSummonedObjectShovelRM.NAME, typeof(ItemSummonedObjectShovelRM));
            api.RegisterItemClass(ItemSummonedObjectAxeRM.NAME, typeof(ItemSummonedObjectAxeRM));
            api.RegisterItemClass(ItemSummonedObjectSawRM.NAME, typeof(ItemSummonedObjectSawRM));
            api.RegisterItemClass(ItemSummonedObjectPickaxeRM.NAME, typeof(ItemSummonedObjectPickaxeRM));
            api.RegisterItemClass(ItemSummonedObjectUltimateWeaponRM.NAME, typeof(ItemSummonedObjectUltimateWeaponRM));

            api.RegisterItemClass(ItemToolRemoveMagicRM.NAME, typeof(ItemToolRemoveMagicRM));

            // ItemPetRM is one of several pet-related keys: EntityPetRM and the pet inventory and
            // pet system entity behaviors are registered later, each in its own registry, so names
            // may match across registries without clashing.
            api.RegisterItemClass(ItemPetRM.NAME, typeof(ItemPetRM));

            api.RegisterItemClass(ItemToolBlankTabletFlintRM.NAME, typeof(ItemToolBlankTabletFlintRM));
            api.RegisterItemClass(ItemToolBlankTabletEnchantedStoneRM.NAME, typeof(ItemToolBlankTabletEnchantedStoneRM));
            api.RegisterItemClass(ItemToolBlankTabletAstralithRM.NAME, typeof(ItemToolBlankTabletAstralithRM));
            api.RegisterItemClass(ItemToolBlankTabletNetheriteRM.NAME, typeof(ItemToolBlankTabletNetheriteRM));
            api.RegisterItemClass(ItemToolBlankTabletEldrathiumRM.NAME, typeof(ItemToolBlankTabletEldrathiumRM));
            // The foundry tablet is bound with the items, while the foundry core and portal are
            // bound below both as blocks and as block entities, so that feature spans three
            // registries.
            api.RegisterItemClass(ItemToolThaumicFoundryTabletRM.NAME, typeof(ItemToolThaumicFoundryTabletRM));

            // RegisterBlockClass fills a map separate from the item one, keyed by the class field
            // of block assets; a string used for both an item class and a block class therefore
            // resolves independently in each.
            api.RegisterBlockClass(BlockDebugRM.NAME, typeof(BlockDebugRM));
            api.RegisterBlockClass(BlockGenericRM.NAME, typeof(BlockGenericRM));

            api.RegisterBlockClass(BlockRiftbloomRM.NAME, typeof(BlockRiftbloomRM));
            api.RegisterBlockClass(BlockStairsRM.NAME, typeof(BlockStairsRM));
            api.RegisterBlockClass(BlockCompressedRustyDustRM.NAME, typeof(BlockCompressedRustyDustRM));
            api.RegisterBlockClass(BlockEnchantedStoneRM.NAME, typeof(BlockEnchantedStoneRM));
            api.RegisterBlockClass(BlockXegoniteRM.NAME, typeof(BlockXegoniteRM));
            api.RegisterBlockClass(BlockAstralithRM.NAME, typeof(BlockAstralithRM));
            api.RegisterBlockClass(BlockNetheriteRM.NAME, typeof(BlockNetheriteRM));
            api.RegisterBlockClass(BlockAbysiumRM.NAME, typeof(BlockAbysiumRM));
            api.RegisterBlockClass(BlockRiftAnchorRM.NAME, typeof(BlockRiftAnchorRM));

            api.RegisterBlockClass(BlockStationGenericRM.NAME, typeof(BlockStationGenericRM));
            api.RegisterBlockClass(BlockStationObeliskRM.NAME, typeof(BlockStationObeliskRM));
            api.RegisterBlockClass(BlockStationArclightFurnaceRM.NAME, typeof(BlockStationArclightFurnaceRM));

            api.RegisterBlockClass(BlockMoonstoneRM.NAME, typeof(BlockMoonstoneRM));
            api.RegisterBlockClass(BlockBloodstoneRM.NAME, typeof(BlockBloodstoneRM));

            // portal machine
            api.RegisterBlockClass(BlockStationGatewayCoreRM.NAME, typeof(BlockStationGatewayCoreRM));
            // The gateway core and pedestal each have a block entity class of matching name
            // registered under the ritual gateway heading further down.
            api.RegisterBlockClass(BlockStationGatewayPedestalRM.NAME, typeof(BlockStationGatewayPedestalRM));

            // riftweaver
            api.RegisterBlockClass(BlockStationRiftWeaverRM.NAME, typeof(BlockStationRiftWeaverRM));

            // ancient artifact
            api.RegisterBlockClass(BlockStationAncientArtifactRM.NAME, typeof(BlockStationAncientArtifactRM));

            // candle
            api.RegisterBlockClass(BlockMageCandleRM.NAME, typeof(BlockMageCandleRM));

            // stone ritual sigils
            api.RegisterBlockClass(BlockRitualSigilRM.NAME, typeof(BlockRitualSigilRM));
            // Of the two ritual sigil block classes, only BlockRitualSigilRM has a same-named
            // block entity registered in this method, BlockEntityRitualSigilRM; an asset for
            // either block can point its entityClass at that one key.
            api.RegisterBlockClass(BlockRitualSigilEldrathiumRM.NAME, typeof(BlockRitualSigilEldrathiumRM));

            // magic runes
            api.RegisterBlockClass(BlockRunestoneRM.NAME, typeof(BlockRunestoneRM));
            api.RegisterBlockClass(BlockMagicRuneRM.NAME, typeof(BlockMagicRuneRM));

            api.RegisterBlockClass(BlockEldrathiumRM.NAME, typeof(BlockEldrathiumRM));
            api.RegisterBlockClass(BlockArcanusCrystalRM.NAME, typeof(BlockArcanusCrystalRM));

            api.RegisterBlockClass(BlockElementalCrystalRM.NAME, typeof(BlockElementalCrystalRM));
            api.RegisterBlockClass(BlockElementalCrystalNeutralRM.NAME, typeof(BlockElementalCrystalNeutralRM));
            api.RegisterBlockClass(BlockElementalCrystalLightRM.NAME, typeof(BlockElementalCrystalLightRM));
            api.RegisterBlockClass(BlockElementalCrystalDarkRM.NAME, typeof(BlockElementalCrystalDarkRM));

            // Each of the seven station blocks in this run has a block entity class of matching
            // name registered further down, so both halves of each station resolve.
            api.RegisterBlockClass(BlockStationSanctumRM.NAME, typeof(BlockStationSanctumRM));
            api.RegisterBlockClass(BlockStationDevouringVoidRM.NAME, typeof(BlockStationDevouringVoidRM));
            api.RegisterBlockClass(BlockStationCelestialPrismRM.NAME, typeof(BlockStationCelestialPrismRM));
            api.RegisterBlockClass(BlockStationEssenceNexusRM.NAME, typeof(BlockStationEssenceNexusRM));
            api.RegisterBlockClass(BlockStationManaVaultRM.NAME, typeof(BlockStationManaVaultRM));
            api.RegisterBlockClass(BlockStationManaDistilleryRM.NAME, typeof(BlockStationManaDistilleryRM));
            api.RegisterBlockClass(BlockStationSpellforgeRM.NAME, typeof(BlockStationSpellforgeRM));

            // oculus
            api.RegisterBlockClass(BlockStationOculusCoreRM.NAME, typeof(BlockStationOculusCoreRM));
            // The oculus and gateway portal blocks in this group likewise each have a block entity
            // of matching name in the block entity list.
            api.RegisterBlockClass(BlockStationOculusPedestalRM.NAME, typeof(BlockStationOculusPedestalRM));
            api.RegisterBlockClass(BlockStationOculusPortalRM.NAME, typeof(BlockStationOculusPortalRM));
            api.RegisterBlockClass(BlockStationGatewayPortalRM.NAME, typeof(BlockStationGatewayPortalRM));

            // special
            api.RegisterBlockClass(BlockUtilityMagicWardRM.NAME, typeof(BlockUtilityMagicWardRM));
            // Each of the ten utility blocks in this run, the magic ward just above included, has
            // a block entity of matching name registered later; the two lists differ slightly in
            // order, which does not matter for lookup.
            api.RegisterBlockClass(BlockUtilityStabilityStabilizerRM.NAME, typeof(BlockUtilityStabilityStabilizerRM));
            api.RegisterBlockClass(BlockUtilityManastreamGeneratorRM.NAME, typeof(BlockUtilityManastreamGeneratorRM));
            api.RegisterBlockClass(BlockUtilityBotanicalMatrixRM.NAME, typeof(BlockUtilityBotanicalMatrixRM));
            api.RegisterBlockClass(BlockUtilityPermafrostMatrixRM.NAME, typeof(BlockUtilityPermafrostMatrixRM));
            api.RegisterBlockClass(BlockUtilityEternalForgeRM.NAME, typeof(BlockUtilityEternalForgeRM));
            api.RegisterBlockClass(BlockUtilityArcaneRotorRM.NAME, typeof(BlockUtilityArcaneRotorRM));
            api.RegisterBlockClass(BlockUtilityPortcullisRM.NAME, typeof(BlockUtilityPortcullisRM));
            api.RegisterBlockClass(BlockUtilityMagicBridgeRM.NAME, typeof(BlockUtilityMagicBridgeRM));
            api.RegisterBlockClass(BlockUtilityAntimagicGeneratorRM.NAME, typeof(BlockUtilityAntimagicGeneratorRM));

            // Only the barrier block in this trio has a block entity class registered in this
            // method, BlockEntityBarrierRM.
            api.RegisterBlockClass(BlockBarrierRM.NAME, typeof(BlockBarrierRM));
            api.RegisterBlockClass(BlockElevatorRM.NAME, typeof(BlockElevatorRM));
            api.RegisterBlockClass(BlockBridgeRM.NAME, typeof(BlockBridgeRM));

            api.RegisterBlockClass(BlockStationMagitrixRM.NAME, typeof(BlockStationMagitrixRM));
            api.RegisterBlockClass(BlockStationDuplicationArrayRM.NAME, typeof(BlockStationDuplicationArrayRM));

            // manatorch
            api.RegisterBlockClass(BlockRusticManatorchRM.NAME, typeof(BlockRusticManatorchRM));
            // The torch blocks here share one block entity class registered below,
            // BlockEntityManatorchRM, so several block assets can point their entityClass at the
            // same key.
            api.RegisterBlockClass(BlockLightManatorchRM.NAME, typeof(BlockLightManatorchRM));
            api.RegisterBlockClass(BlockNeutralManatorchRM.NAME, typeof(BlockNeutralManatorchRM));
            api.RegisterBlockClass(BlockDarkManatorchRM.NAME, typeof(BlockDarkManatorchRM));
            // manalantern
            api.RegisterBlockClass(BlockLightManaLanternRM.NAME, typeof(BlockLightManaLanternRM));
            api.RegisterBlockClass(BlockNeutralManaLanternRM.NAME, typeof(BlockNeutralManaLanternRM));
            api.RegisterBlockClass(BlockDarkManaLanternRM.NAME, typeof(BlockDarkManaLanternRM));

            api.RegisterBlockClass(BlockManatorchHolderRM.NAME, typeof(BlockManatorchHolderRM));

            api.RegisterBlockClass(BlockElementalBrazierRM.NAME, typeof(BlockElementalBrazierRM));
            api.RegisterBlockClass(BlockStationMagicStationBurnedRM.NAME, typeof(BlockStationMagicStationBurnedRM));

            api.RegisterBlockClass(BlockStationThaumicFoundryCoreRM.NAME, typeof(BlockStationThaumicFoundryCoreRM));
            api.RegisterBlockClass(BlockStationThaumicFoundryPortalRM.NAME, typeof(BlockStationThaumicFoundryPortalRM));

            api.RegisterBlockClass(BlockSpellSummonLightRM.NAME, typeof(BlockSpellSummonLightRM));

            api.RegisterBlockClass(BlockSpellSummonPortalRM.NAME, typeof(BlockSpellSummonPortalRM));
            api.RegisterBlockClass(BlockSpellSummonVoidVaultRM.NAME, typeof(BlockSpellSummonVoidVaultRM));

            api.RegisterBlockClass(BlockTalismanOfWardingRM.NAME, typeof(BlockTalismanOfWardingRM));
            api.RegisterBlockClass(BlockTalismanOfGraceRM.NAME, typeof(BlockTalismanOfGraceRM));
            api.RegisterBlockClass(BlockTalismanOfResonanceRM.NAME, typeof(BlockTalismanOfResonanceRM));

            // Block entity classes go into their own registry; the game attaches one to a placed
            // block when that block's asset names the key in its entityClass field, so both the
            // block key and the block entity key must be registered for the pair to work.
            api.RegisterBlockEntityClass(BlockEntityDebugRM.NAME, typeof(BlockEntityDebugRM));

            api.RegisterBlockEntityClass(BlockEntityRiftbloomRM.NAME, typeof(BlockEntityRiftbloomRM));

            api.RegisterBlockEntityClass(BlockEntityStationObeliskRM.NAME, typeof(BlockEntityStationObeliskRM));
            api.RegisterBlockEntityClass(BlockEntityStationArclightFurnaceRM.NAME, typeof(BlockEntityStationArclightFurnaceRM));

            // ritual gateway
            api.RegisterBlockEntityClass(BlockEntityStationGatewayCoreRM.NAME, typeof(BlockEntityStationGatewayCoreRM));
            api.RegisterBlockEntityClass(BlockEntityStationGatewayPedestalRM.NAME, typeof(BlockEntityStationGatewayPedestalRM));

            // ancient artifact
            api.RegisterBlockEntityClass(BlockEntityStationAncientArtifactRM.NAME, typeof(BlockEntityStationAncientArtifactRM));

            // spell stuffs
            api.RegisterBlockEntityClass(BlockEntitySpellSummonPortalRM.NAME, typeof(BlockEntitySpellSummonPortalRM));
            api.RegisterBlockEntityClass(BlockEntitySpellSummonVoidVaultRM.NAME, typeof(BlockEntitySpellSummonVoidVaultRM));

            // ritual sigils
            api.RegisterBlockEntityClass(BlockEntityRitualSigilRM.NAME, typeof(BlockEntityRitualSigilRM));

            // thaumic foundry
            api.RegisterBlockEntityClass(BlockEntityStationThaumicFoundryCoreRM.NAME, typeof(BlockEntityStationThaumicFoundryCoreRM));
            api.RegisterBlockEntityClass(BlockEntityStationThaumicFoundryPortalRM.NAME, typeof(BlockEntityStationThaumicFoundryPortalRM));

            // riftweaver
            api.RegisterBlockEntityClass(BlockEntityStationRiftWeaverRM.NAME, typeof(BlockEntityStationRiftWeaverRM));

            api.RegisterBlockEntityClass(BlockEntityStationSanctumRM.NAME, typeof(BlockEntityStationSanctumRM));
            api.RegisterBlockEntityClass(BlockEntityStationDevouringVoidRM.NAME, typeof(BlockEntityStationDevouringVoidRM));
            api.RegisterBlockEntityClass(BlockEntityStationCelestialPrismRM.NAME, typeof(BlockEntityStationCelestialPrismRM));
            api.RegisterBlockEntityClass(BlockEntityStationEssenceNexusRM.NAME, typeof(BlockEntityStationEssenceNexusRM));
            api.RegisterBlockEntityClass(BlockEntityStationManaVaultRM.NAME, typeof(BlockEntityStationManaVaultRM));
            api.RegisterBlockEntityClass(BlockEntityStationManaDistilleryRM.NAME, typeof(BlockEntityStationManaDistilleryRM));
            api.RegisterBlockEntityClass(BlockEntityStationSpellforgeRM.NAME, typeof(BlockEntityStationSpellforgeRM));

            // oculus
            api.RegisterBlockEntityClass(BlockEntityStationOculusCoreRM.NAME, typeof(BlockEntityStationOculusCoreRM));
            api.RegisterBlockEntityClass(BlockEntityStationOculusPedestalRM.NAME, typeof(BlockEntityStationOculusPedestalRM));
            api.RegisterBlockEntityClass(BlockEntityStationOculusPortalRM.NAME, typeof(BlockEntityStationOculusPortalRM));
            api.RegisterBlockEntityClass(BlockEntityStationGatewayPortalRM.NAME, typeof(BlockEntityStationGatewayPortalRM));

            // special
            api.RegisterBlockEntityClass(BlockEntityBarrierRM.NAME, typeof(BlockEntityBarrierRM));
            api.RegisterBlockEntityClass(BlockEntityElementalCrystalRM.NAME, typeof(BlockEntityElementalCrystalRM));
            api.RegisterBlockEntityClass(BlockEntityUtilityMagicWardRM.NAME, typeof(BlockEntityUtilityMagicWardRM));
            api.RegisterBlockEntityClass(BlockEntityUtilityManastreamGeneratorRM.NAME, typeof(BlockEntityUtilityManastreamGeneratorRM));
            api.RegisterBlockEntityClass(BlockEntityUtilityStabilityStabilizerRM.NAME, typeof(BlockEntityUtilityStabilityStabilizerRM));
            api.RegisterBlockEntityClass(BlockEntityUtilityBotanicalMatrixRM.NAME, typeof(BlockEntityUtilityBotanicalMatrixRM));
            api.RegisterBlockEntityClass(BlockEntityUtilityPermafrostMatrixRM.NAME, typeof(BlockEntityUtilityPermafrostMatrixRM));
            api.RegisterBlockEntityClass(BlockEntityUtilityEternalForgeRM.NAME, typeof(BlockEntityUtilityEternalForgeRM));
            api.RegisterBlockEntityClass(BlockEntityUtilityArcaneRotorRM.NAME, typeof(BlockEntityUtilityArcaneRotorRM));
            api.RegisterBlockEntityClass(BlockEntityUtilityPortcullisRM.NAME, typeof(BlockEntityUtilityPortcullisRM));
            api.RegisterBlockEntityClass(BlockEntityUtilityMagicBridgeRM.NAME, typeof(BlockEntityUtilityMagicBridgeRM));
            api.RegisterBlockEntityClass(BlockEntityUtilityAntimagicGeneratorRM.NAME, typeof(BlockEntityUtilityAntimagicGeneratorRM));
            //magitrix necessities
            api.RegisterBlockEntityClass(BlockEntityStationDuplicationArrayRM.NAME, typeof(BlockEntityStationDuplicationArrayRM));

            api.RegisterBlockEntityClass(BlockEntityManatorchRM.NAME, typeof(BlockEntityManatorchRM));

            api.RegisterBlockEntityClass(BlockEntityStationMagitrixRM.NAME, typeof(BlockEntityStationMagitrixRM));

            // The summon-light spell appears in three registries: as a block, as this block entity
            // and as a projectile entity; each uses its own class's NAME, so the keys stay
            // independent even if their strings match.
            api.RegisterBlockEntityClass(BlockEntitySpellSummonLightRM.NAME, typeof(BlockEntitySpellSummonLightRM));

            // The three talisman block entities match the three talisman block classes one to one.
            api.RegisterBlockEntityClass(BlockEntityTalismanOfWardingRM.NAME, typeof(BlockEntityTalismanOfWardingRM));
            api.RegisterBlockEntityClass(BlockEntityTalismanOfGraceRM.NAME, typeof(BlockEntityTalismanOfGraceRM));
            api.RegisterBlockEntityClass(BlockEntityTalismanOfResonanceRM.NAME, typeof(BlockEntityTalismanOfResonanceRM));

            // Block behaviors attach by name to any block whose asset lists the key among its
            // behaviors, so one class here can serve many blocks on top of their own block class.
            api.RegisterBlockBehaviorClass(BlockBehaviorTransmuteRM.NAME, typeof(BlockBehaviorTransmuteRM));
            api.RegisterBlockBehaviorClass(BlockBehaviorMeditationInsightRM.NAME, typeof(BlockBehaviorMeditationInsightRM));

            //entities
            api.RegisterEntity(EntityDummySpellEffectsRM.NAME, typeof(EntityDummySpellEffectsRM));
            // RegisterEntity maps entity classes the same way, keyed by the class field of entity
            // assets.
            api.RegisterEntity(EntityProjectileBaseRM.NAME, typeof(EntityProjectileBaseRM));
            api.RegisterEntity(EntityProjectileSpellRustOrbRM.NAME, typeof(EntityProjectileSpellRustOrbRM));
            api.RegisterEntity(EntityProjectileSpellSummonLightRM.NAME, typeof(EntityProjectileSpellSummonLightRM));
            api.RegisterEntity(EntityProjectileSpellRegenerationOrbRM.NAME, typeof(EntityProjectileSpellRegenerationOrbRM));
            api.RegisterEntity(EntityProjectileSpellRegenerationBubbleRM.NAME, typeof(EntityProjectileSpellRegenerationBubbleRM));
            api.RegisterEntity(EntityProjectileSpellRustNovaRM.NAME, typeof(EntityProjectileSpellRustNovaRM));
            api.RegisterEntity(EntityProjectileSpellCorpseExplosionRM.NAME, typeof(EntityProjectileSpellCorpseExplosionRM));
            api.RegisterEntity(EntityProjectileSpellCleansingLightRM.NAME, typeof(EntityProjectileSpellCleansingLightRM));
            // Each projectile type gets its own key, so a projectile asset picks its class
            // individually rather than through a shared one.
            api.RegisterEntity(EntityProjectileSpellMagicMissilesRM.NAME, typeof(EntityProjectileSpellMagicMissilesRM));
            api.RegisterEntity(EntityPetRM.NAME, typeof(EntityPetRM));
            api.RegisterEntity(EntityDroneRM.NAME, typeof(EntityDroneRM));
            api.RegisterEntity(EntitySentryRM.NAME, typeof(EntitySentryRM));
            api.RegisterEntity(EntityRavagerRM.NAME, typeof(EntityRavagerRM));
            api.RegisterEntity(EntitySentinelRM.NAME, typeof(EntitySentinelRM));
            api.RegisterEntity(EntityThrownMagiciansBrickRM.NAME, typeof(EntityThrownMagiciansBrickRM));
            api.RegisterEntity(EntitySpellDebug1RM.NAME, typeof(EntitySpellDebug1RM));
            api.RegisterEntity(EntitySpellSummonedObjectRM.NAME, typeof(EntitySpellSummonedObjectRM));
            api.RegisterEntity(EntitySpellAttackingObjectRM.NAME, typeof(EntitySpellAttackingObjectRM));
            api.RegisterEntity(EntitySpellManaRegenObjectRM.NAME, typeof(EntitySpellManaRegenObjectRM));
            api.RegisterEntity(EntitySpellDecomposeObjectRM.NAME, typeof(EntitySpellDecomposeObjectRM));
            // The animate-object entity and the two animate-object AI tasks further down are
            // registered separately, so an asset for that entity names its class here and its
            // tasks through the task registry.
            api.RegisterEntity(EntitySpellAnimateObjectRM.NAME, typeof(EntitySpellAnimateObjectRM));

            // Entity behaviors are attached by the key listed in an entity asset's behavior lists,
            // and since Start runs per side, both the client and the server list can refer to
            // them.
            api.RegisterEntityBehaviorClass(EntityBehaviorMagicKnowledgeRM.NAME, typeof(EntityBehaviorMagicKnowledgeRM));
            api.RegisterEntityBehaviorClass(EntityBehaviorBuffSystemRM.NAME, typeof(EntityBehaviorBuffSystemRM));
            api.RegisterEntityBehaviorClass(EntityBehaviorElementalDamageModifiersRM.NAME, typeof(EntityBehaviorElementalDamageModifiersRM));
            api.RegisterEntityBehaviorClass(EntityBehaviorSpecialStatusEffectRM.NAME, typeof(EntityBehaviorSpecialStatusEffectRM));
            api.RegisterEntityBehaviorClass(EntityBehaviorPetInventoryRM.NAME, typeof(EntityBehaviorPetInventoryRM));
            api.RegisterEntityBehaviorClass(EntityBehaviorPetSystemRM.NAME, typeof(EntityBehaviorPetSystemRM));

            //collectible behaviours
            api.RegisterCollectibleBehaviorClass(CollectibleBehaviorHeldBagRM.NAME, typeof(CollectibleBehaviorHeldBagRM));
            // Collectible behaviors can be listed on item and block assets alike, since both
            // derive from CollectibleObject; they add to the collectible's own class rather than
            // replacing it.
            api.RegisterCollectibleBehaviorClass(CollectibleBehaviorManaInfusionRM.NAME, typeof(CollectibleBehaviorManaInfusionRM));
            api.RegisterCollectibleBehaviorClass(CollectibleBehaviorCatalystRM.NAME, typeof(CollectibleBehaviorCatalystRM));
            api.RegisterCollectibleBehaviorClass(CollectibleBehaviorRecoverManaRM.NAME, typeof(CollectibleBehaviorRecoverManaRM));
            api.RegisterCollectibleBehaviorClass(CollectibleBehaviorMagicEquipStatsDisplayRM.NAME, typeof(CollectibleBehaviorMagicEquipStatsDisplayRM));
            api.RegisterCollectibleBehaviorClass(CollectibleBehaviorWearableSoulbindRM.NAME, typeof(CollectibleBehaviorWearableSoulbindRM));
            api.RegisterCollectibleBehaviorClass(CollectibleBehaviorMageArmorRepairRM.NAME, typeof(CollectibleBehaviorMageArmorRepairRM));
            api.RegisterCollectibleBehaviorClass(CollectibleBehaviorThaumicFoundryUpgradeSlotRM.NAME, typeof(CollectibleBehaviorThaumicFoundryUpgradeSlotRM));

            //custom ai tasks
            AiTaskRegistry.Register<AiTaskFollowOwnerRM>(AiTaskFollowOwnerRM.NAME);
            // AiTaskRegistry is a static registry, not reached through the api argument, keyed by
            // the code an entity's task AI config uses for each task; on a single-player start
            // both sides register into the same static map.
            AiTaskRegistry.Register<AiTaskSeekEntityRM>(AiTaskSeekEntityRM.NAME);
            AiTaskRegistry.Register<AiTaskMeleeAttackRM>(AiTaskMeleeAttackRM.NAME);
            AiTaskRegistry.Register<AiTaskSeekEntityWhileFlyingRM>(AiTaskSeekEntityWhileFlyingRM.NAME);
            AiTaskRegistry.Register<AiTaskShootMagicProjectileRM>(AiTaskShootMagicProjectileRM.NAME);
            AiTaskRegistry.Register<AiTaskRavagerExplosionRM>(AiTaskRavagerExplosionRM.NAME);
            //unique ai tasks
            AiTaskRegistry.Register<AiTaskSpellEffectDazeRM>(AiTaskSpellEffectDazeRM.NAME);
            AiTaskRegistry.Register<AiTaskSpellEffectRootRM>(AiTaskSpellEffectRootRM.NAME);
            // The spell-effect tasks are registered like any other task; an entity gets one
            // through its task AI config listing that key.
            AiTaskRegistry.Register<AiTaskSpellEffectFearRM>(AiTaskSpellEffectFearRM.NAME);
            //entity specific ai tasks
            AiTaskRegistry.Register<AiTaskSentinelAttackRM>(AiTaskSentinelAttackRM.NAME);
            AiTaskRegistry.Register<AiTaskSentinelRangeRM>(AiTaskSentinelRangeRM.NAME);
            AiTaskRegistry.Register<AiTaskSentinelSummonMinionRM>(AiTaskSentinelSummonMinionRM.NAME);
            //animated items should get its own AI tasks
            AiTaskRegistry.Register<AiTaskAnimateObjectSeekTargetedEntityRM>(AiTaskAnimateObjectSeekTargetedEntityRM.NAME);
            AiTaskRegistry.Register<AiTaskAnimateObjectMeleeAttackTargetedEntityRM>(AiTaskAnimateObjectMeleeAttackTargetedEntityRM.NAME);

            // player void vault inventory
            ClassRegistry classRegistry = (((api as ServerCoreAPI)?.ClassRegistryNative) ?? (api as ClientCoreAPI)?.ClassRegistryNative);
            // The inventory registration goes through the native ClassRegistry, which the line
            // above gets by casting api to ServerCoreAPI or ClientCoreAPI and taking
            // ClassRegistryNative from whichever cast succeeds for this side. If api were neither
            // type, classRegistry would be null and this call would throw a
            // NullReferenceException. The key "voidvault" is what the class registry uses to
            // construct InventoryPlayerVoidVaultRM.
            classRegistry.RegisterInventoryClass("voidvault", typeof(InventoryPlayerVoidVaultRM));


            // The six helpers run after config, configSpell and all registrations above are set,
            // on each side's Start; moving them earlier would run them before that state exists.
            // They execute in the order written.
            SpellList();
            OculusRecipeList();
            ArclightFurnaceRecipeList();
            ThaumicFoundryRecipeList();
            InitMeditationInsight();
            InitNamesForUnlockedPets();
        }
    }
}
