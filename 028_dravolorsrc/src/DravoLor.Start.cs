/*
 * Starts the mod on both client and server by binding every custom class to the string name that
 * game asset files use for it. Start stores the api in a static field and loads the general and
 * spell configurations first. It then applies the Harmony patches once per process and registers
 * all items, blocks, block entities, behaviours, entities and AI tasks by name. On the client it
 * uses reflection to enlarge two private shader-registry arrays, and it leaves Start early if they
 * cannot be found. Last, it registers the void-vault inventory type and builds the spell, recipe,
 * meditation-insight and pet-name data.
 */
using HarmonyLib;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// The game calls Start once for each side that loads the mod, so in a process that hosts
        /// both client and server it runs twice, once per ModSystem instance. Everything here must
        /// tolerate that. The registrations must happen here rather than later, because the
        /// asset-loading stage that follows looks up each item, block and entity class by the names
        /// registered below. A name that is missing at that point cannot be resolved for its asset.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            // Runs the ModSystem base implementation before any of the mod's own setup.
            base.Start(api);
            // The static field is written with its class name because the parameter has the same
            // name. The field is static, so when client and server run in one process each call to
            // Start overwrites it, and the side whose Start runs last leaves its api there.
            DravoLor.api = api;

            // Both configurations are loaded before anything else in Start, so every later step in
            // this method sees settled values in the shared config and configSpell fields. The
            // loaders are given the api, which is how they reach the game's config storage.
            config = RMModConfig.Load(api);
            configSpell = RMModConfigSpells.Load(api);

            // Harmony patches are global to the process, not to a ModSystem instance. When Start
            // runs a second time in the same process, patches from the first run are already
            // present under this owner ID. The check then skips patching, so no method is patched
            // twice. On a dedicated server or a remote client the check is false the first time
            // and patching happens once.
            if (!Harmony.HasAnyPatches("dravolor"))
            {
                harmony = new Harmony(base.Mod.Info.ModID);
                // The Harmony instance is created with the same literal owner ID that the check
                // above queries. That keeps the check and the patches it guards keyed to one name.
                harmony = new Harmony("dravolor");
                // With no argument, PatchAll scans the calling assembly for classes that carry
                // Harmony patch attributes and applies them all under this instance's owner ID.
                harmony.PatchAll();
            }

            // Each item type exposes a static NAME constant, which becomes the registry key. An
            // item asset whose class property holds that string is built as this type when assets
            // load. The key is the string and not the namespace, so moving a type to another
            // namespace does not change which assets use it. Renaming a NAME value does, and the
            // assets must then be changed to match.
            api.RegisterItemClass(common.item.ItemGenericRM.NAME, typeof(common.item.ItemGenericRM));
            api.RegisterItemClass(common.item.ItemGenericBigRM.NAME, typeof(common.item.ItemGenericBigRM));
            api.RegisterItemClass(common.item.ItemSpellIconRM.NAME, typeof(common.item.ItemSpellIconRM));
            api.RegisterItemClass(common.item.ItemSoulboundRM.NAME, typeof(common.item.ItemSoulboundRM));
            api.RegisterItemClass(common.item.ItemToolAdminRM.NAME, typeof(common.item.ItemToolAdminRM));
            // Wearable items live in their own namespace but share the same item class registry as
            // every other item here. Only the NAME string decides which asset uses this type.
            api.RegisterItemClass(common.item.wearable.ItemWearableSoulboundRM.NAME, typeof(common.item.wearable.ItemWearableSoulboundRM));
            api.RegisterItemClass(common.item.ItemRiftbloomTeaRM.NAME, typeof(common.item.ItemRiftbloomTeaRM));
            // The resource items from here on are sorted into neutral, light and dark
            // sub-namespaces, with a few left at the top resource level. The namespace is only for
            // code organisation. Each entry still registers one class under its own NAME.
            api.RegisterItemClass(common.item.resource.ItemArtifactCoreRM.NAME, typeof(common.item.resource.ItemArtifactCoreRM));
            api.RegisterItemClass(common.item.resource.neutral.ItemEnchantedStoneRM.NAME, typeof(common.item.resource.neutral.ItemEnchantedStoneRM));
            api.RegisterItemClass(common.item.resource.light.ItemRadiantGemRM.NAME, typeof(common.item.resource.light.ItemRadiantGemRM));
            api.RegisterItemClass(common.item.resource.dark.ItemShadowGemRM.NAME, typeof(common.item.resource.dark.ItemShadowGemRM));
            api.RegisterItemClass(common.item.resource.neutral.ItemXegoniteRM.NAME, typeof(common.item.resource.neutral.ItemXegoniteRM));
            api.RegisterItemClass(common.item.resource.light.ItemAstralithRM.NAME, typeof(common.item.resource.light.ItemAstralithRM));
            api.RegisterItemClass(common.item.resource.dark.ItemNetheriteRM.NAME, typeof(common.item.resource.dark.ItemNetheriteRM));
            api.RegisterItemClass(common.item.resource.ItemAbysiumRM.NAME, typeof(common.item.resource.ItemAbysiumRM));
            api.RegisterItemClass(common.item.resource.ItemRusticCompoundRM.NAME, typeof(common.item.resource.ItemRusticCompoundRM));
            api.RegisterItemClass(common.item.resource.ItemEssenceAshRM.NAME, typeof(common.item.resource.ItemEssenceAshRM));
            api.RegisterItemClass(common.item.resource.neutral.ItemNeutralEssenceAshRM.NAME, typeof(common.item.resource.neutral.ItemNeutralEssenceAshRM));
            api.RegisterItemClass(common.item.resource.light.ItemLightEssenceAshRM.NAME, typeof(common.item.resource.light.ItemLightEssenceAshRM));
            api.RegisterItemClass(common.item.resource.dark.ItemDarkEssenceAshRM.NAME, typeof(common.item.resource.dark.ItemDarkEssenceAshRM));
            api.RegisterItemClass(common.item.resource.ItemMagicTallowwaxRM.NAME, typeof(common.item.resource.ItemMagicTallowwaxRM));
            api.RegisterItemClass(common.item.resource.light.ItemLunarSigilRM.NAME, typeof(common.item.resource.light.ItemLunarSigilRM));
            api.RegisterItemClass(common.item.resource.light.ItemMoonstoneRM.NAME, typeof(common.item.resource.light.ItemMoonstoneRM));
            api.RegisterItemClass(common.item.ItemSoulstoneRM.NAME, typeof(common.item.ItemSoulstoneRM));
            api.RegisterItemClass(common.item.ItemBloodstoneRM.NAME, typeof(common.item.ItemBloodstoneRM));
            api.RegisterItemClass(common.item.resource.ItemEssenceCoreRM.NAME, typeof(common.item.resource.ItemEssenceCoreRM));
            api.RegisterItemClass(common.item.ItemGuidebookRM.NAME, typeof(common.item.ItemGuidebookRM));
            api.RegisterItemClass(common.item.resource.ItemEldrathiumIngotRM.NAME, typeof(common.item.resource.ItemEldrathiumIngotRM));
            api.RegisterItemClass(common.item.ItemToolResonatorRM.NAME, typeof(common.item.ItemToolResonatorRM));
            api.RegisterItemClass(common.item.ItemGrimoireRM.NAME, typeof(common.item.ItemGrimoireRM));
            // The four research journals are separate classes, each with its own NAME. An asset
            // must name the exact journal class it wants.
            api.RegisterItemClass(common.item.ItemResearchJournalEvocationRM.NAME, typeof(common.item.ItemResearchJournalEvocationRM));
            api.RegisterItemClass(common.item.ItemResearchJournalAlterationRM.NAME, typeof(common.item.ItemResearchJournalAlterationRM));
            api.RegisterItemClass(common.item.ItemResearchJournalIncantationRM.NAME, typeof(common.item.ItemResearchJournalIncantationRM));
            api.RegisterItemClass(common.item.ItemResearchJournalConjurationRM.NAME, typeof(common.item.ItemResearchJournalConjurationRM));
            // The spell-casting tools follow. Each wand, staff and scroll is a distinct class, so
            // each one's asset chooses its behaviour by naming that class directly.
            api.RegisterItemClass(common.item.tool.spellcasting.ItemToolProtoWandRM.NAME, typeof(common.item.tool.spellcasting.ItemToolProtoWandRM));
            api.RegisterItemClass(common.item.tool.spellcasting.ItemToolStaffRM.NAME, typeof(common.item.tool.spellcasting.ItemToolStaffRM));
            api.RegisterItemClass(common.item.tool.spellcasting.ItemToolSpellScrollRM.NAME, typeof(common.item.tool.spellcasting.ItemToolSpellScrollRM));
            api.RegisterItemClass(common.item.tool.spellcasting.ItemToolSummoningStaffRM.NAME, typeof(common.item.tool.spellcasting.ItemToolSummoningStaffRM));
            api.RegisterItemClass(common.item.tool.spellcasting.ItemToolBasicWandRM.NAME, typeof(common.item.tool.spellcasting.ItemToolBasicWandRM));
            api.RegisterItemClass(common.item.tool.ItemCompanionMageWeaponRM.NAME, typeof(common.item.tool.ItemCompanionMageWeaponRM));
            // Focus tools are registered as ordinary item classes. Nothing in this method links
            // them to the casting tools above; any such link lies in the classes themselves.
            api.RegisterItemClass(common.item.tool.focus.ItemToolFocusEnshroudingRM.NAME, typeof(common.item.tool.focus.ItemToolFocusEnshroudingRM));
            api.RegisterItemClass(common.item.tool.focus.ItemToolFocusManaShieldingRM.NAME, typeof(common.item.tool.focus.ItemToolFocusManaShieldingRM));
            api.RegisterItemClass(common.item.tool.wipdisabled.ItemToolFocusManaRegenRM.NAME, typeof(common.item.tool.wipdisabled.ItemToolFocusManaRegenRM));
            api.RegisterItemClass(common.item.resource.ItemTemporalFragmentRM.NAME, typeof(common.item.resource.ItemTemporalFragmentRM));
            api.RegisterItemClass(common.item.resource.ItemArcanusRM.NAME, typeof(common.item.resource.ItemArcanusRM));
            api.RegisterItemClass(common.item.spell.ItemRunicScrollRM.NAME, typeof(common.item.spell.ItemRunicScrollRM));
            api.RegisterItemClass(common.item.resource.ItemSoulShardRM.NAME, typeof(common.item.resource.ItemSoulShardRM));
            api.RegisterItemClass(common.item.resource.ItemCompanionVesselRM.NAME, typeof(common.item.resource.ItemCompanionVesselRM));
            api.RegisterItemClass(common.item.resource.ItemCompanionCallingRM.NAME, typeof(common.item.resource.ItemCompanionCallingRM));
            api.RegisterItemClass(common.item.resource.ItemCompanionTrainingWeaponRM.NAME, typeof(common.item.resource.ItemCompanionTrainingWeaponRM));
            api.RegisterItemClass(common.item.resource.ItemAnimusSoulRM.NAME, typeof(common.item.resource.ItemAnimusSoulRM));
            api.RegisterItemClass(common.item.tool.ItemMagicChalkRM.NAME, typeof(common.item.tool.ItemMagicChalkRM));
            api.RegisterItemClass(common.item.spell.ItemSpellCipherRM.NAME, typeof(common.item.spell.ItemSpellCipherRM));
            api.RegisterItemClass(common.item.ItemSpellCipherEmptyRM.NAME, typeof(common.item.ItemSpellCipherEmptyRM));
            api.RegisterItemClass(common.item.resource.ItemRustyDustRM.NAME, typeof(common.item.resource.ItemRustyDustRM));
            api.RegisterItemClass(common.item.resource.ItemShiftingFibersRM.NAME, typeof(common.item.resource.ItemShiftingFibersRM));
            api.RegisterItemClass(common.item.resource.ItemMagicalRepairKitRM.NAME, typeof(common.item.resource.ItemMagicalRepairKitRM));
            api.RegisterItemClass(common.item.wearable.ItemMageweaveBagRM.NAME, typeof(common.item.wearable.ItemMageweaveBagRM));
            api.RegisterItemClass(common.item.wearable.ItemBagOfHoldingRM.NAME, typeof(common.item.wearable.ItemBagOfHoldingRM));
            api.RegisterItemClass(common.item.resource.ItemCrystallizedMemoriesRM.NAME, typeof(common.item.resource.ItemCrystallizedMemoriesRM));
            api.RegisterItemClass(common.item.tool.ItemToolTransmogStoneRM.NAME, typeof(common.item.tool.ItemToolTransmogStoneRM));
            api.RegisterItemClass(common.item.tool.ItemManaLacrimaRM.NAME, typeof(common.item.tool.ItemManaLacrimaRM));
            api.RegisterItemClass(common.item.tool.ItemEssenceLacrimaRM.NAME, typeof(common.item.tool.ItemEssenceLacrimaRM));
            api.RegisterItemClass(common.item.resource.ItemRiftChargeRM.NAME, typeof(common.item.resource.ItemRiftChargeRM));
            api.RegisterItemClass(common.item.ItemToolScrollOfBindingRM.NAME, typeof(common.item.ItemToolScrollOfBindingRM));
            // A creature-related item class is registered here among the items, separate from the
            // entity classes further down. It is an item type, not an entity type.
            api.RegisterItemClass(common.item.resource.ItemCreatureRM.NAME, typeof(common.item.resource.ItemCreatureRM));
            api.RegisterItemClass(common.item.tool.ItemToolKeystoneRM.NAME, typeof(common.item.tool.ItemToolKeystoneRM));
            api.RegisterItemClass(common.item.resource.ItemPrimordialFragmentRM.NAME, typeof(common.item.resource.ItemPrimordialFragmentRM));
            // Nine summoned-object classes come next: a base one and eight named variants for
            // arrow, knife, hoe, shovel, axe, saw, pickaxe and weapon. Each is registered under
            // its own NAME, so an asset picks exactly one variant and does not inherit a
            // registration from the base class.
            api.RegisterItemClass(common.item.ItemSummonedObjectRM.NAME, typeof(common.item.ItemSummonedObjectRM));
            api.RegisterItemClass(common.item.ItemSummonedObjectArrowRM.NAME, typeof(common.item.ItemSummonedObjectArrowRM));
            api.RegisterItemClass(common.item.ItemSummonedObjectKnifeRM.NAME, typeof(common.item.ItemSummonedObjectKnifeRM));
            api.RegisterItemClass(common.item.ItemSummonedObjectHoeRM.NAME, typeof(common.item.ItemSummonedObjectHoeRM));
            api.RegisterItemClass(common.item.ItemSummonedObjectShovelRM.NAME, typeof(common.item.ItemSummonedObjectShovelRM));
            api.RegisterItemClass(common.item.ItemSummonedObjectAxeRM.NAME, typeof(common.item.ItemSummonedObjectAxeRM));
            api.RegisterItemClass(common.item.ItemSummonedObjectSawRM.NAME, typeof(common.item.ItemSummonedObjectSawRM));
            api.RegisterItemClass(common.item.ItemSummonedObjectPickaxeRM.NAME, typeof(common.item.ItemSummonedObjectPickaxeRM));
            api.RegisterItemClass(common.item.ItemSummonedObjectUltimateWeaponRM.NAME, typeof(common.item.ItemSummonedObjectUltimateWeaponRM));
            api.RegisterItemClass(common.item.resource.ItemToolRemoveMagicRM.NAME, typeof(common.item.resource.ItemToolRemoveMagicRM));
            api.RegisterItemClass(common.item.ItemPetRM.NAME, typeof(common.item.ItemPetRM));
            // The blank tablets come in one class per material, followed by the foundry tablet,
            // each keyed by its own NAME.
            api.RegisterItemClass(common.item.ItemToolBlankTabletFlintRM.NAME, typeof(common.item.ItemToolBlankTabletFlintRM));
            api.RegisterItemClass(common.item.ItemToolBlankTabletEnchantedStoneRM.NAME, typeof(common.item.ItemToolBlankTabletEnchantedStoneRM));
            api.RegisterItemClass(common.item.ItemToolBlankTabletAstralithRM.NAME, typeof(common.item.ItemToolBlankTabletAstralithRM));
            api.RegisterItemClass(common.item.ItemToolBlankTabletNetheriteRM.NAME, typeof(common.item.ItemToolBlankTabletNetheriteRM));
            api.RegisterItemClass(common.item.ItemToolBlankTabletEldrathiumRM.NAME, typeof(common.item.ItemToolBlankTabletEldrathiumRM));
            api.RegisterItemClass(common.item.ItemToolThaumicFoundryTabletRM.NAME, typeof(common.item.ItemToolThaumicFoundryTabletRM));

            // Block classes are keyed the same way. A block asset's class property picks one of
            // these types. The block's tile-entity type is chosen separately, by name, from the
            // block-entity list below.
            api.RegisterBlockClass(common.block.BlockDebugRM.NAME, typeof(common.block.BlockDebugRM));
            api.RegisterBlockClass(common.block.BlockGenericRM.NAME, typeof(common.block.BlockGenericRM));
            api.RegisterBlockClass(common.block.plant.BlockRiftbloomRM.NAME, typeof(common.block.plant.BlockRiftbloomRM));
            api.RegisterBlockClass(common.block.BlockStairsRM.NAME, typeof(common.block.BlockStairsRM));
            api.RegisterBlockClass(common.block.BlockCompressedRustyDustRM.NAME, typeof(common.block.BlockCompressedRustyDustRM));
            api.RegisterBlockClass(common.block.BlockEnchantedStoneRM.NAME, typeof(common.block.BlockEnchantedStoneRM));
            api.RegisterBlockClass(common.block.BlockXegoniteRM.NAME, typeof(common.block.BlockXegoniteRM));
            api.RegisterBlockClass(common.block.BlockAstralithRM.NAME, typeof(common.block.BlockAstralithRM));
            api.RegisterBlockClass(common.block.BlockNetheriteRM.NAME, typeof(common.block.BlockNetheriteRM));
            api.RegisterBlockClass(common.block.BlockAbysiumRM.NAME, typeof(common.block.BlockAbysiumRM));
            api.RegisterBlockClass(common.block.BlockRiftAnchorRM.NAME, typeof(common.block.BlockRiftAnchorRM));
            // The station blocks start here. Most of them have a block entity of matching name
            // registered further down, such as the obelisk, arclight furnace, gateway core and
            // pedestal. A block and its block entity are registered under two separate keys, so a
            // station that needs per-position state must have both entries present.
            api.RegisterBlockClass(common.block.station.BlockStationGenericRM.NAME, typeof(common.block.station.BlockStationGenericRM));
            api.RegisterBlockClass(common.block.station.BlockStationObeliskRM.NAME, typeof(common.block.station.BlockStationObeliskRM));
            api.RegisterBlockClass(common.block.station.BlockStationArclightFurnaceRM.NAME, typeof(common.block.station.BlockStationArclightFurnaceRM));
            api.RegisterBlockClass(common.block.BlockMoonstoneRM.NAME, typeof(common.block.BlockMoonstoneRM));
            api.RegisterBlockClass(common.block.BlockBloodstoneRM.NAME, typeof(common.block.BlockBloodstoneRM));
            // The mimic glass block sits in the crystal namespace, while its block entity is
            // registered from the plain blockentity namespace. The registry only cares about each
            // NAME.
            api.RegisterBlockClass(common.block.crystal.BlockMimicGlassRM.NAME, typeof(common.block.crystal.BlockMimicGlassRM));
            api.RegisterBlockClass(common.block.station.BlockStationGatewayCoreRM.NAME, typeof(common.block.station.BlockStationGatewayCoreRM));
            api.RegisterBlockClass(common.block.station.BlockStationGatewayPedestalRM.NAME, typeof(common.block.station.BlockStationGatewayPedestalRM));
            api.RegisterBlockClass(common.block.BlockStationRiftWeaverRM.NAME, typeof(common.block.BlockStationRiftWeaverRM));
            api.RegisterBlockClass(common.block.BlockStationAncientArtifactRM.NAME, typeof(common.block.BlockStationAncientArtifactRM));
            api.RegisterBlockClass(common.block.lightsource.BlockMageCandleRM.NAME, typeof(common.block.lightsource.BlockMageCandleRM));
            api.RegisterBlockClass(common.block.lightsource.BlockEnchantedChandelierRM.NAME, typeof(common.block.lightsource.BlockEnchantedChandelierRM));
            api.RegisterBlockClass(common.block.sigil.BlockRitualSigilRM.NAME, typeof(common.block.sigil.BlockRitualSigilRM));
            api.RegisterBlockClass(common.block.sigil.BlockRitualSigilEldrathiumRM.NAME, typeof(common.block.sigil.BlockRitualSigilEldrathiumRM));
            api.RegisterBlockClass(common.block.BlockRunestoneRM.NAME, typeof(common.block.BlockRunestoneRM));
            api.RegisterBlockClass(common.block.BlockMagicRuneRM.NAME, typeof(common.block.BlockMagicRuneRM));
            api.RegisterBlockClass(common.block.BlockEldrathiumRM.NAME, typeof(common.block.BlockEldrathiumRM));
            api.RegisterBlockClass(common.block.BlockArcanusCrystalRM.NAME, typeof(common.block.BlockArcanusCrystalRM));
            api.RegisterBlockClass(common.block.crystal.BlockElementalCrystalRM.NAME, typeof(common.block.crystal.BlockElementalCrystalRM));
            api.RegisterBlockClass(common.block.crystal.BlockElementalCrystalNeutralRM.NAME, typeof(common.block.crystal.BlockElementalCrystalNeutralRM));
            api.RegisterBlockClass(common.block.crystal.BlockElementalCrystalLightRM.NAME, typeof(common.block.crystal.BlockElementalCrystalLightRM));
            api.RegisterBlockClass(common.block.crystal.BlockElementalCrystalDarkRM.NAME, typeof(common.block.crystal.BlockElementalCrystalDarkRM));
            api.RegisterBlockClass(common.block.station.BlockStationSanctumRM.NAME, typeof(common.block.station.BlockStationSanctumRM));
            api.RegisterBlockClass(common.block.station.BlockStationDevouringVoidRM.NAME, typeof(common.block.station.BlockStationDevouringVoidRM));
            api.RegisterBlockClass(common.block.station.BlockStationCelestialPrismRM.NAME, typeof(common.block.station.BlockStationCelestialPrismRM));
            api.RegisterBlockClass(common.block.station.BlockStationEssenceNexusRM.NAME, typeof(common.block.station.BlockStationEssenceNexusRM));
            api.RegisterBlockClass(common.block.station.BlockStationManaVaultRM.NAME, typeof(common.block.station.BlockStationManaVaultRM));
            api.RegisterBlockClass(common.block.station.BlockStationManaDistilleryRM.NAME, typeof(common.block.station.BlockStationManaDistilleryRM));
            api.RegisterBlockClass(common.block.station.BlockStationSpellforgeRM.NAME, typeof(common.block.station.BlockStationSpellforgeRM));
            api.RegisterBlockClass(common.block.station.BlockStationOculusCoreRM.NAME, typeof(common.block.station.BlockStationOculusCoreRM));
            api.RegisterBlockClass(common.block.station.BlockStationOculusPedestalRM.NAME, typeof(common.block.station.BlockStationOculusPedestalRM));
            // The portal blocks live in station.extra. Each of them has a same-named block entity
            // in blockentity.station.extra, registered below.
            api.RegisterBlockClass(common.block.station.extra.BlockStationOculusPortalRM.NAME, typeof(common.block.station.extra.BlockStationOculusPortalRM));
            api.RegisterBlockClass(common.block.station.extra.BlockStationGatewayPortalRM.NAME, typeof(common.block.station.extra.BlockStationGatewayPortalRM));
            // The utility blocks. Ten of them, from magic ward to antimagic generator, are matched
            // one for one by block entities of matching name in the utility block-entity group
            // below.
            api.RegisterBlockClass(common.block.utility.BlockUtilityMagicWardRM.NAME, typeof(common.block.utility.BlockUtilityMagicWardRM));
            api.RegisterBlockClass(common.block.utility.BlockUtilityStabilityStabilizerRM.NAME, typeof(common.block.utility.BlockUtilityStabilityStabilizerRM));
            api.RegisterBlockClass(common.block.utility.BlockUtilityManastreamGeneratorRM.NAME, typeof(common.block.utility.BlockUtilityManastreamGeneratorRM));
            api.RegisterBlockClass(common.block.utility.BlockUtilityBotanicalMatrixRM.NAME, typeof(common.block.utility.BlockUtilityBotanicalMatrixRM));
            api.RegisterBlockClass(common.block.utility.BlockUtilityPermafrostMatrixRM.NAME, typeof(common.block.utility.BlockUtilityPermafrostMatrixRM));
            api.RegisterBlockClass(common.block.utility.BlockUtilityEternalForgeRM.NAME, typeof(common.block.utility.BlockUtilityEternalForgeRM));
            api.RegisterBlockClass(common.block.utility.BlockUtilityArcaneRotorRM.NAME, typeof(common.block.utility.BlockUtilityArcaneRotorRM));
            api.RegisterBlockClass(common.block.utility.BlockUtilityPortcullisRM.NAME, typeof(common.block.utility.BlockUtilityPortcullisRM));
            api.RegisterBlockClass(common.block.utility.BlockUtilityMagicBridgeRM.NAME, typeof(common.block.utility.BlockUtilityMagicBridgeRM));
            api.RegisterBlockClass(common.block.utility.BlockUtilityAntimagicGeneratorRM.NAME, typeof(common.block.utility.BlockUtilityAntimagicGeneratorRM));
            // Barrier and water-walking surface have block entities of matching name below.
            // Elevator and bridge have none in this method, so they are registered here only as
            // block classes.
            api.RegisterBlockClass(common.block.utility.extras.BlockBarrierRM.NAME, typeof(common.block.utility.extras.BlockBarrierRM));
            api.RegisterBlockClass(common.block.utility.extras.BlockElevatorRM.NAME, typeof(common.block.utility.extras.BlockElevatorRM));
            api.RegisterBlockClass(common.block.utility.extras.BlockBridgeRM.NAME, typeof(common.block.utility.extras.BlockBridgeRM));
            api.RegisterBlockClass(common.block.utility.extras.BlockWaterWalkingSurfaceRM.NAME, typeof(common.block.utility.extras.BlockWaterWalkingSurfaceRM));
            api.RegisterBlockClass(common.block.station.BlockStationMagitrixRM.NAME, typeof(common.block.station.BlockStationMagitrixRM));
            api.RegisterBlockClass(common.block.station.extra.BlockStationDuplicationArrayRM.NAME, typeof(common.block.station.extra.BlockStationDuplicationArrayRM));
            // The light-source blocks. Of these, only the manatorch has a block entity registered
            // here, and it is registered under the plain name BlockEntityManatorchRM.
            api.RegisterBlockClass(common.block.lightsource.BlockRusticManatorchRM.NAME, typeof(common.block.lightsource.BlockRusticManatorchRM));
            api.RegisterBlockClass(common.block.lightsource.BlockLightManatorchRM.NAME, typeof(common.block.lightsource.BlockLightManatorchRM));
            api.RegisterBlockClass(common.block.lightsource.BlockNeutralManatorchRM.NAME, typeof(common.block.lightsource.BlockNeutralManatorchRM));
            api.RegisterBlockClass(common.block.lightsource.BlockDarkManatorchRM.NAME, typeof(common.block.lightsource.BlockDarkManatorchRM));
            api.RegisterBlockClass(common.block.lightsource.BlockLightManaLanternRM.NAME, typeof(common.block.lightsource.BlockLightManaLanternRM));
            api.RegisterBlockClass(common.block.lightsource.BlockNeutralManaLanternRM.NAME, typeof(common.block.lightsource.BlockNeutralManaLanternRM));
            api.RegisterBlockClass(common.block.lightsource.BlockDarkManaLanternRM.NAME, typeof(common.block.lightsource.BlockDarkManaLanternRM));
            api.RegisterBlockClass(common.block.BlockManatorchHolderRM.NAME, typeof(common.block.BlockManatorchHolderRM));
            api.RegisterBlockClass(common.block.lightsource.BlockElementalBrazierRM.NAME, typeof(common.block.lightsource.BlockElementalBrazierRM));
            api.RegisterBlockClass(common.block.station.BlockStationMagicStationBurnedRM.NAME, typeof(common.block.station.BlockStationMagicStationBurnedRM));
            api.RegisterBlockClass(common.block.station.BlockStationThaumicFoundryCoreRM.NAME, typeof(common.block.station.BlockStationThaumicFoundryCoreRM));
            api.RegisterBlockClass(common.block.station.extra.BlockStationThaumicFoundryPortalRM.NAME, typeof(common.block.station.extra.BlockStationThaumicFoundryPortalRM));
            // The spell-summoned blocks follow. Summon light, summon portal and void vault each
            // have a block entity counterpart registered below.
            api.RegisterBlockClass(common.block.spell.BlockSpellSummonLightRM.NAME, typeof(common.block.spell.BlockSpellSummonLightRM));
            api.RegisterBlockClass(common.block.spell.BlockSpellSummonPortalRM.NAME, typeof(common.block.spell.BlockSpellSummonPortalRM));
            api.RegisterBlockClass(common.block.spell.BlockSpellSummonVoidVaultRM.NAME, typeof(common.block.spell.BlockSpellSummonVoidVaultRM));
           
            // The talismans and the golem chest each pair with a block entity of matching name at
            // the end of the block-entity group.
            api.RegisterBlockClass(common.block.utility.BlockTalismanOfWardingRM.NAME, typeof(common.block.utility.BlockTalismanOfWardingRM));
            api.RegisterBlockClass(common.block.utility.BlockTalismanOfGraceRM.NAME, typeof(common.block.utility.BlockTalismanOfGraceRM));
            api.RegisterBlockClass(common.block.utility.BlockTalismanOfResonanceRM.NAME, typeof(common.block.utility.BlockTalismanOfResonanceRM));
            api.RegisterBlockClass(common.block.tool.BlockGolemChestRM.NAME, typeof(common.block.tool.BlockGolemChestRM));

            // Block entities are registered by name. A block asset names one of these in its
            // entity class field, and the game then creates that type at each placed position to
            // hold state and tick. If the name is not registered, no block entity can be created
            // for that block.
            api.RegisterBlockEntityClass(common.blockentity.BlockEntityDebugRM.NAME, typeof(common.blockentity.BlockEntityDebugRM));
            api.RegisterBlockEntityClass(common.blockentity.plant.BlockEntityRiftbloomRM.NAME, typeof(common.blockentity.plant.BlockEntityRiftbloomRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationObeliskRM.NAME, typeof(common.blockentity.station.BlockEntityStationObeliskRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationArclightFurnaceRM.NAME, typeof(common.blockentity.station.BlockEntityStationArclightFurnaceRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationGatewayCoreRM.NAME, typeof(common.blockentity.station.BlockEntityStationGatewayCoreRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationGatewayPedestalRM.NAME, typeof(common.blockentity.station.BlockEntityStationGatewayPedestalRM));
            api.RegisterBlockEntityClass(common.blockentity.BlockEntityStationAncientArtifactRM.NAME, typeof(common.blockentity.BlockEntityStationAncientArtifactRM));
            // The two spell-summon block entities live in the station namespace, while their
            // blocks live in block.spell. Only the NAME strings tie them to assets.
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntitySpellSummonPortalRM.NAME, typeof(common.blockentity.station.BlockEntitySpellSummonPortalRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntitySpellSummonVoidVaultRM.NAME, typeof(common.blockentity.station.BlockEntitySpellSummonVoidVaultRM));
            api.RegisterBlockEntityClass(common.blockentity.sigil.BlockEntityRitualSigilRM.NAME, typeof(common.blockentity.sigil.BlockEntityRitualSigilRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationThaumicFoundryCoreRM.NAME, typeof(common.blockentity.station.BlockEntityStationThaumicFoundryCoreRM));
            api.RegisterBlockEntityClass(common.blockentity.station.extra.BlockEntityStationThaumicFoundryPortalRM.NAME, typeof(common.blockentity.station.extra.BlockEntityStationThaumicFoundryPortalRM));
            api.RegisterBlockEntityClass(common.blockentity.BlockEntityStationRiftWeaverRM.NAME, typeof(common.blockentity.BlockEntityStationRiftWeaverRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationSanctumRM.NAME, typeof(common.blockentity.station.BlockEntityStationSanctumRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationDevouringVoidRM.NAME, typeof(common.blockentity.station.BlockEntityStationDevouringVoidRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationCelestialPrismRM.NAME, typeof(common.blockentity.station.BlockEntityStationCelestialPrismRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationEssenceNexusRM.NAME, typeof(common.blockentity.station.BlockEntityStationEssenceNexusRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationManaVaultRM.NAME, typeof(common.blockentity.station.BlockEntityStationManaVaultRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationManaDistilleryRM.NAME, typeof(common.blockentity.station.BlockEntityStationManaDistilleryRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationSpellforgeRM.NAME, typeof(common.blockentity.station.BlockEntityStationSpellforgeRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationOculusCoreRM.NAME, typeof(common.blockentity.station.BlockEntityStationOculusCoreRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationOculusPedestalRM.NAME, typeof(common.blockentity.station.BlockEntityStationOculusPedestalRM));
            api.RegisterBlockEntityClass(common.blockentity.station.extra.BlockEntityStationOculusPortalRM.NAME, typeof(common.blockentity.station.extra.BlockEntityStationOculusPortalRM));
            api.RegisterBlockEntityClass(common.blockentity.station.extra.BlockEntityStationGatewayPortalRM.NAME, typeof(common.blockentity.station.extra.BlockEntityStationGatewayPortalRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityBarrierRM.NAME, typeof(common.blockentity.utility.BlockEntityBarrierRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.extras.BlockEntityWaterWalkingSurfaceRM.NAME, typeof(common.blockentity.utility.extras.BlockEntityWaterWalkingSurfaceRM));
            api.RegisterBlockEntityClass(common.blockentity.BlockEntityElementalCrystalRM.NAME, typeof(common.blockentity.BlockEntityElementalCrystalRM));
            api.RegisterBlockEntityClass(common.blockentity.BlockEntityMimicGlassRM.NAME, typeof(common.blockentity.BlockEntityMimicGlassRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityUtilityMagicWardRM.NAME, typeof(common.blockentity.utility.BlockEntityUtilityMagicWardRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityUtilityManastreamGeneratorRM.NAME, typeof(common.blockentity.utility.BlockEntityUtilityManastreamGeneratorRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityUtilityStabilityStabilizerRM.NAME, typeof(common.blockentity.utility.BlockEntityUtilityStabilityStabilizerRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityUtilityBotanicalMatrixRM.NAME, typeof(common.blockentity.utility.BlockEntityUtilityBotanicalMatrixRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityUtilityPermafrostMatrixRM.NAME, typeof(common.blockentity.utility.BlockEntityUtilityPermafrostMatrixRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityUtilityEternalForgeRM.NAME, typeof(common.blockentity.utility.BlockEntityUtilityEternalForgeRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityUtilityArcaneRotorRM.NAME, typeof(common.blockentity.utility.BlockEntityUtilityArcaneRotorRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityUtilityPortcullisRM.NAME, typeof(common.blockentity.utility.BlockEntityUtilityPortcullisRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityUtilityMagicBridgeRM.NAME, typeof(common.blockentity.utility.BlockEntityUtilityMagicBridgeRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityUtilityAntimagicGeneratorRM.NAME, typeof(common.blockentity.utility.BlockEntityUtilityAntimagicGeneratorRM));
            api.RegisterBlockEntityClass(common.blockentity.station.extra.BlockEntityStationDuplicationArrayRM.NAME, typeof(common.blockentity.station.extra.BlockEntityStationDuplicationArrayRM));
            // This block-entity type is reached through the common.block namespace, unlike its
            // neighbours. It is still registered as a block entity, because
            // RegisterBlockEntityClass is the call used.
            api.RegisterBlockEntityClass(common.block.BlockEntityManatorchRM.NAME, typeof(common.block.BlockEntityManatorchRM));
            api.RegisterBlockEntityClass(common.blockentity.station.BlockEntityStationMagitrixRM.NAME, typeof(common.blockentity.station.BlockEntityStationMagitrixRM));
            api.RegisterBlockEntityClass(common.blockentity.spell.BlockEntitySpellSummonLightRM.NAME, typeof(common.blockentity.spell.BlockEntitySpellSummonLightRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityTalismanOfWardingRM.NAME, typeof(common.blockentity.utility.BlockEntityTalismanOfWardingRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityTalismanOfGraceRM.NAME, typeof(common.blockentity.utility.BlockEntityTalismanOfGraceRM));
            api.RegisterBlockEntityClass(common.blockentity.utility.BlockEntityTalismanOfResonanceRM.NAME, typeof(common.blockentity.utility.BlockEntityTalismanOfResonanceRM));
            api.RegisterBlockEntityClass(common.blockentity.tool.BlockEntityGolemChestRM.NAME, typeof(common.blockentity.tool.BlockEntityGolemChestRM));

            // Block behaviours are reusable pieces of logic. Any block asset can attach them by
            // listing these names among its behaviours, whatever its own block class is.
            api.RegisterBlockBehaviorClass(common.blockbehavior.BlockBehaviorTransmuteRM.NAME, typeof(common.blockbehavior.BlockBehaviorTransmuteRM));
            api.RegisterBlockBehaviorClass(common.blockbehavior.BlockBehaviorMeditationInsightRM.NAME, typeof(common.blockbehavior.BlockBehaviorMeditationInsightRM));

            // Entity classes are keyed by NAME as well. An entity type asset names its class, and
            // spawning that entity builds this type. The projectile types come first and share the
            // one registry with creatures.
            api.RegisterEntity(common.entity.projectile.EntityProjectileBaseRM.NAME, typeof(common.entity.projectile.EntityProjectileBaseRM));
            api.RegisterEntity(common.entity.projectile.EntityProjectileSpellRustOrbRM.NAME, typeof(common.entity.projectile.EntityProjectileSpellRustOrbRM));
            api.RegisterEntity(common.entity.projectile.EntityProjectileSpellSummonLightRM.NAME, typeof(common.entity.projectile.EntityProjectileSpellSummonLightRM));
            api.RegisterEntity(common.entity.projectile.EntityProjectileSpellRegenerationOrbRM.NAME, typeof(common.entity.projectile.EntityProjectileSpellRegenerationOrbRM));
            api.RegisterEntity(common.entity.projectile.EntityProjectileSpellRegenerationBubbleRM.NAME, typeof(common.entity.projectile.EntityProjectileSpellRegenerationBubbleRM));
            api.RegisterEntity(common.entity.projectile.EntityProjectileSpellRustNovaRM.NAME, typeof(common.entity.projectile.EntityProjectileSpellRustNovaRM));
            api.RegisterEntity(common.entity.projectile.EntityProjectileSpellCorpseExplosionRM.NAME, typeof(common.entity.projectile.EntityProjectileSpellCorpseExplosionRM));
            api.RegisterEntity(common.entity.projectile.EntityProjectileSpellSerenityRM.NAME, typeof(common.entity.projectile.EntityProjectileSpellSerenityRM));
            api.RegisterEntity(common.entity.projectile.EntityProjectileSpellCleansingLightRM.NAME, typeof(common.entity.projectile.EntityProjectileSpellCleansingLightRM));
            api.RegisterEntity(common.entity.projectile.EntityProjectileSpellMagicMissilesRM.NAME, typeof(common.entity.projectile.EntityProjectileSpellMagicMissilesRM));

            // Creatures and companions follow. The companions come in three families, rock golem,
            // skeleton and treant, and each family has five roles: servitor, warrior, mage, cleric
            // and warden. That gives fifteen separate classes, and each needs its own entry for
            // its asset to resolve.
            api.RegisterEntity(common.entity.EntityRustWatcherRM.NAME, typeof(common.entity.EntityRustWatcherRM));
            api.RegisterEntity(common.entity.familiar.EntityPetRM.NAME, typeof(common.entity.familiar.EntityPetRM));
            api.RegisterEntity(common.entity.companion.rockgolem.EntityCompanionRockGolemServitorRM.NAME, typeof(common.entity.companion.rockgolem.EntityCompanionRockGolemServitorRM));
            api.RegisterEntity(common.entity.companion.rockgolem.EntityCompanionRockGolemWarriorRM.NAME, typeof(common.entity.companion.rockgolem.EntityCompanionRockGolemWarriorRM));
            api.RegisterEntity(common.entity.companion.rockgolem.EntityCompanionRockGolemMageRM.NAME, typeof(common.entity.companion.rockgolem.EntityCompanionRockGolemMageRM));
            api.RegisterEntity(common.entity.companion.rockgolem.EntityCompanionRockGolemClericRM.NAME, typeof(common.entity.companion.rockgolem.EntityCompanionRockGolemClericRM));
            api.RegisterEntity(common.entity.companion.rockgolem.EntityCompanionRockGolemWardenRM.NAME, typeof(common.entity.companion.rockgolem.EntityCompanionRockGolemWardenRM));
            api.RegisterEntity(common.entity.companion.skeleton.EntityCompanionSkeletonServitorRM.NAME, typeof(common.entity.companion.skeleton.EntityCompanionSkeletonServitorRM));
            api.RegisterEntity(common.entity.companion.skeleton.EntityCompanionSkeletonWarriorRM.NAME, typeof(common.entity.companion.skeleton.EntityCompanionSkeletonWarriorRM));
            api.RegisterEntity(common.entity.companion.skeleton.EntityCompanionSkeletonMageRM.NAME, typeof(common.entity.companion.skeleton.EntityCompanionSkeletonMageRM));
            api.RegisterEntity(common.entity.companion.skeleton.EntityCompanionSkeletonClericRM.NAME, typeof(common.entity.companion.skeleton.EntityCompanionSkeletonClericRM));
            api.RegisterEntity(common.entity.companion.skeleton.EntityCompanionSkeletonWardenRM.NAME, typeof(common.entity.companion.skeleton.EntityCompanionSkeletonWardenRM));
            api.RegisterEntity(common.entity.companion.treant.EntityCompanionTreantServitorRM.NAME, typeof(common.entity.companion.treant.EntityCompanionTreantServitorRM));
            api.RegisterEntity(common.entity.companion.treant.EntityCompanionTreantWarriorRM.NAME, typeof(common.entity.companion.treant.EntityCompanionTreantWarriorRM));
            api.RegisterEntity(common.entity.companion.treant.EntityCompanionTreantMageRM.NAME, typeof(common.entity.companion.treant.EntityCompanionTreantMageRM));
            api.RegisterEntity(common.entity.companion.treant.EntityCompanionTreantClericRM.NAME, typeof(common.entity.companion.treant.EntityCompanionTreantClericRM));
            api.RegisterEntity(common.entity.companion.treant.EntityCompanionTreantWardenRM.NAME, typeof(common.entity.companion.treant.EntityCompanionTreantWardenRM));
            api.RegisterEntity(common.entity.golem.EntityGolemClayRM.NAME, typeof(common.entity.golem.EntityGolemClayRM));
            api.RegisterEntity(common.entity.EntityPolymorphedRM.NAME, typeof(common.entity.EntityPolymorphedRM));
            api.RegisterEntity(common.entity.EntityDroneRM.NAME, typeof(common.entity.EntityDroneRM));
            api.RegisterEntity(common.entity.EntitySentryRM.NAME, typeof(common.entity.EntitySentryRM));
            api.RegisterEntity(common.entity.EntityRavagerRM.NAME, typeof(common.entity.EntityRavagerRM));
            api.RegisterEntity(common.entity.EntitySentinelRM.NAME, typeof(common.entity.EntitySentinelRM));
            api.RegisterEntity(common.entity.projectile.EntityThrownMagiciansBrickRM.NAME, typeof(common.entity.projectile.EntityThrownMagiciansBrickRM));

            //Spell/Non Entity
            api.RegisterEntity(common.entity.projectile.EntitySpellDebug1RM.NAME, typeof(common.entity.projectile.EntitySpellDebug1RM));
            api.RegisterEntity(common.entity.EntityDummySpellEffectsRM.NAME, typeof(common.entity.EntityDummySpellEffectsRM));
            // Spell effects that exist in the world as objects are registered through
            // RegisterEntity too. To the game they are entities, even though they sit under the
            // projectile namespace.
            api.RegisterEntity(common.entity.projectile.EntitySpellSummonedObjectRM.NAME, typeof(common.entity.projectile.EntitySpellSummonedObjectRM));
            api.RegisterEntity(common.entity.projectile.EntitySpellAttackingObjectRM.NAME, typeof(common.entity.projectile.EntitySpellAttackingObjectRM));
            api.RegisterEntity(common.entity.projectile.EntitySpellManaRegenObjectRM.NAME, typeof(common.entity.projectile.EntitySpellManaRegenObjectRM));
            api.RegisterEntity(common.entity.projectile.EntitySpellDecomposeObjectRM.NAME, typeof(common.entity.projectile.EntitySpellDecomposeObjectRM));
            api.RegisterEntity(common.entity.projectile.EntitySpellAnimateObjectRM.NAME, typeof(common.entity.projectile.EntitySpellAnimateObjectRM));
            api.RegisterEntity(common.entity.projectile.EntitySpellGravityWellRM.NAME, typeof(common.entity.projectile.EntitySpellGravityWellRM));

            // Entity behaviours are attached by name from an entity asset's behaviour lists. Start
            // runs on each side, so each side registers its own copy, and every behaviour named in
            // an asset must appear in this list on that side.
            api.RegisterEntityBehaviorClass(common.entitybehavior.EntityBehaviorMagicalUnderstandingsRM.NAME, typeof(common.entitybehavior.EntityBehaviorMagicalUnderstandingsRM));
            api.RegisterEntityBehaviorClass(common.entitybehavior.EntityBehaviorMagicKnowledgeRM.NAME, typeof(common.entitybehavior.EntityBehaviorMagicKnowledgeRM));
            api.RegisterEntityBehaviorClass(common.entitybehavior.EntityBehaviorBuffSystemRM.NAME, typeof(common.entitybehavior.EntityBehaviorBuffSystemRM));
            api.RegisterEntityBehaviorClass(common.entitybehavior.EntityBehaviorElementalDamageModifiersRM.NAME, typeof(common.entitybehavior.EntityBehaviorElementalDamageModifiersRM));
            api.RegisterEntityBehaviorClass(common.entitybehavior.EntityBehaviorSpecialStatusEffectRM.NAME, typeof(common.entitybehavior.EntityBehaviorSpecialStatusEffectRM));
            api.RegisterEntityBehaviorClass(common.entitybehavior.EntityBehaviorPetInventoryRM.NAME, typeof(common.entitybehavior.EntityBehaviorPetInventoryRM));
            api.RegisterEntityBehaviorClass(common.entitybehavior.EntityBehaviorPetSystemRM.NAME, typeof(common.entitybehavior.EntityBehaviorPetSystemRM));
            api.RegisterEntityBehaviorClass(common.entitybehavior.EntityBehaviorMagicParticlesRM.NAME, typeof(common.entitybehavior.EntityBehaviorMagicParticlesRM));
            api.RegisterEntityBehaviorClass(common.entitybehavior.EntityBehaviorPlayerHeadlessRM.NAME, typeof(common.entitybehavior.EntityBehaviorPlayerHeadlessRM));
            api.RegisterEntityBehaviorClass(common.entitybehavior.EntityBehaviorRustWatcherRM.NAME, typeof(common.entitybehavior.EntityBehaviorRustWatcherRM));
            api.RegisterEntityBehaviorClass(common.entitybehavior.companion.EntityBehaviorCompanionRideableAccessoriesRM.NAME, typeof(common.entitybehavior.companion.EntityBehaviorCompanionRideableAccessoriesRM));

            // Collectible behaviours work like block behaviours, but for items and blocks in their
            // collectible form. Any item or block asset can list them by name to gain the
            // behaviour's logic.
            api.RegisterCollectibleBehaviorClass(common.collectiblebehavior.CollectibleBehaviorHandbookExtraInfoRM.NAME, typeof(common.collectiblebehavior.CollectibleBehaviorHandbookExtraInfoRM));
            api.RegisterCollectibleBehaviorClass(common.collectiblebehavior.CollectibleBehaviorHeldBagRM.NAME, typeof(common.collectiblebehavior.CollectibleBehaviorHeldBagRM));
            api.RegisterCollectibleBehaviorClass(common.collectiblebehavior.CollectibleBehaviorManaInfusionRM.NAME, typeof(common.collectiblebehavior.CollectibleBehaviorManaInfusionRM));
            api.RegisterCollectibleBehaviorClass(common.collectiblebehavior.CollectibleBehaviorCatalystRM.NAME, typeof(common.collectiblebehavior.CollectibleBehaviorCatalystRM));
            api.RegisterCollectibleBehaviorClass(common.collectiblebehavior.CollectibleBehaviorRecoverManaRM.NAME, typeof(common.collectiblebehavior.CollectibleBehaviorRecoverManaRM));
            api.RegisterCollectibleBehaviorClass(common.collectiblebehavior.CollectibleBehaviorMagicEquipStatsDisplayRM.NAME, typeof(common.collectiblebehavior.CollectibleBehaviorMagicEquipStatsDisplayRM));
            api.RegisterCollectibleBehaviorClass(common.collectiblebehavior.CollectibleBehaviorWearableSoulbindRM.NAME, typeof(common.collectiblebehavior.CollectibleBehaviorWearableSoulbindRM));
            api.RegisterCollectibleBehaviorClass(common.collectiblebehavior.wipdisabled.CollectibleBehaviorMageArmorRepairRM.NAME, typeof(common.collectiblebehavior.wipdisabled.CollectibleBehaviorMageArmorRepairRM));
            api.RegisterCollectibleBehaviorClass(common.collectiblebehavior.CollectibleBehaviorThaumicFoundryUpgradeSlotRM.NAME, typeof(common.collectiblebehavior.CollectibleBehaviorThaumicFoundryUpgradeSlotRM));

            // AI tasks go into the game's static AiTaskRegistry rather than the api. Register<T>
            // ties the code string to a task type. An entity whose AI task list names that code
            // gets an instance of T.
            AiTaskRegistry.Register<common.entity.aitask.AiTaskFollowOwnerRM>(common.entity.aitask.AiTaskFollowOwnerRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.AiTaskSeekEntityRM>(common.entity.aitask.AiTaskSeekEntityRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.AiTaskMeleeAttackRM>(common.entity.aitask.AiTaskMeleeAttackRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.AiTaskSeekEntityWhileFlyingRM>(common.entity.aitask.AiTaskSeekEntityWhileFlyingRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.AiTaskShootMagicProjectileRM>(common.entity.aitask.AiTaskShootMagicProjectileRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.AiTaskRavagerExplosionRM>(common.entity.aitask.AiTaskRavagerExplosionRM.NAME);
            // The daze, root and fear tasks sit in an aitask.unique namespace but register the
            // same way as the rest. An entity has such a task only if its AI task list names the
            // code.
            AiTaskRegistry.Register<common.entity.aitask.unique.AiTaskSpellEffectDazeRM>(common.entity.aitask.unique.AiTaskSpellEffectDazeRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.unique.AiTaskSpellEffectRootRM>(common.entity.aitask.unique.AiTaskSpellEffectRootRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.unique.AiTaskSpellEffectFearRM>(common.entity.aitask.unique.AiTaskSpellEffectFearRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.entityspecific.sentinel.AiTaskSentinelAttackRM>(common.entity.aitask.entityspecific.sentinel.AiTaskSentinelAttackRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.entityspecific.sentinel.AiTaskSentinelRangeRM>(common.entity.aitask.entityspecific.sentinel.AiTaskSentinelRangeRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.entityspecific.sentinel.AiTaskSentinelSummonMinionRM>(common.entity.aitask.entityspecific.sentinel.AiTaskSentinelSummonMinionRM.NAME);
            // The animate-object spell gets two tasks of its own, one to seek the targeted entity
            // and one for melee attacks. Each has its own code, so an asset lists whichever it
            // needs.
            AiTaskRegistry.Register<common.entity.aitask.spell.animateobject.AiTaskAnimateObjectSeekTargetedEntityRM>(common.entity.aitask.spell.animateobject.AiTaskAnimateObjectSeekTargetedEntityRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.spell.animateobject.AiTaskAnimateObjectMeleeAttackTargetedEntityRM>(common.entity.aitask.spell.animateobject.AiTaskAnimateObjectMeleeAttackTargetedEntityRM.NAME);
            // The companion tasks end the list. The three training variants come first, each under
            // its own code, separate from the untrained cleave, projectile and shield-bash tasks
            // registered after them.
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionTrainingCleaveRM>(common.entity.aitask.companion.AiTaskCompanionTrainingCleaveRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionTrainingShootMagicProjectileRM>(common.entity.aitask.companion.AiTaskCompanionTrainingShootMagicProjectileRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionTrainingShieldBashRM>(common.entity.aitask.companion.AiTaskCompanionTrainingShieldBashRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionFollowOwnerRM>(common.entity.aitask.companion.AiTaskCompanionFollowOwnerRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionSeekTargetRM>(common.entity.aitask.companion.AiTaskCompanionSeekTargetRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionMeleeAttackRM>(common.entity.aitask.companion.AiTaskCompanionMeleeAttackRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionReturnToStayRM>(common.entity.aitask.companion.AiTaskCompanionReturnToStayRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionShootMagicProjectileRM>(common.entity.aitask.companion.AiTaskCompanionShootMagicProjectileRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionCastSpellRM>(common.entity.aitask.companion.AiTaskCompanionCastSpellRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionChargeTargetRM>(common.entity.aitask.companion.AiTaskCompanionChargeTargetRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionCleaveRM>(common.entity.aitask.companion.AiTaskCompanionCleaveRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionMageSeekTargetRM>(common.entity.aitask.companion.AiTaskCompanionMageSeekTargetRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionMageKeepDistanceRM>(common.entity.aitask.companion.AiTaskCompanionMageKeepDistanceRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionWardenTauntRM>(common.entity.aitask.companion.AiTaskCompanionWardenTauntRM.NAME);
            AiTaskRegistry.Register<common.entity.aitask.companion.AiTaskCompanionWardenShieldBashRM>(common.entity.aitask.companion.AiTaskCompanionWardenShieldBashRM.NAME);

            // Shader setup touches client-only types, so it runs only when Start is called for the
            // client side. The server side skips straight to the inventory registration.
            if (api.Side == EnumAppSide.Client)
            {
                // The registry type is fetched by its full name from the assembly that holds
                // ShaderRegistry. Its private members are then read through reflection, because
                // they cannot be reached directly.
                System.Type shaderRegistry = Assembly.GetAssembly(typeof(ShaderRegistry)).GetType("Vintagestory.Client.NoObf.ShaderRegistry");
                // Both fields are private and static, so the lookup uses NonPublic together with
                // Static. If either field has another name, or is not static, GetField returns
                // null.
                FieldInfo shaderNames = shaderRegistry.GetField("shaderNames", BindingFlags.NonPublic | BindingFlags.Static);
                FieldInfo shaderPrograms = shaderRegistry.GetField("shaderPrograms", BindingFlags.NonPublic | BindingFlags.Static);
                // If either field cannot be found, the method logs an error and returns at once.
                // That return ends all of Start on this client, not just the shader step. The
                // void-vault inventory class and the spell, recipe, insight and pet-name lists
                // below are then never set up on that client.
                if (shaderNames == null || shaderPrograms == null)
                {
                    base.Mod.Logger.Error("Unable to get references for shader registry fields");
                    return;
                }
                // Both arrays are given the same target size of 1000. The helper receives the
                // FieldInfo rather than the array, so it works through the static field itself.
                extendArraySize(shaderNames, 1000);
                extendArraySize(shaderPrograms, 1000);
                // The notification is logged only after both arrays have gone through the helper.
                // A client that logged the error above never reaches this line.
                base.Mod.Logger.Notification("Shader Registry patched!");
            }

            // Start receives the api as an interface, so it is cast to the server or the client
            // concrete type to reach ClassRegistryNative. The null-conditional casts try the
            // server type first and fall back to the client type. If the api is neither type,
            // classRegistry stays null.
            ClassRegistry classRegistry = (api as ServerCoreAPI)?.ClassRegistryNative ?? (api as ClientCoreAPI)?.ClassRegistryNative;
            // The inventory type is registered under the plain name voidvault. That string is the
            // key the class registry uses when an inventory of this class is created. The
            // registration happens on both sides, because only a client whose shader lookup failed
            // returns before this line.
            classRegistry.RegisterInventoryClass("voidvault", typeof(system.craftingtables.thaumicworkbench.inventory.InventoryPlayerVoidVaultRM));

            // The data builders run last, after configuration, patching and every class
            // registration are done. They run once per call to Start, so on each side that reaches
            // this point; a client that returned early never runs them.
            SpellList();
            OculusRecipeList();
            ArclightFurnaceRecipeList();
            ThaumicFoundryRecipeList();
            InitMeditationInsight();
            InitNamesForUnlockedPets();
        }
    }
}
