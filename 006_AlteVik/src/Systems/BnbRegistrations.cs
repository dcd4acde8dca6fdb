/*
 * Binds each block, block entity and block entity behavior type to the class name that block
 * definitions use to refer to it. RegisterAll runs the three lists in turn, and each list can also
 * be called on its own. Most names come from nameof, so they equal the simple type name and change
 * when a type is renamed, which leaves any definition using the old name unresolved. Two kinds of
 * entry use fixed strings instead: "AlteVikDisplayRack" names both the accessory display rack
 * block and its entity, and behavior names drop the BEBehavior prefix.
 */
using AlteVik.Features.AccessoryDisplay;
using AlteVik.Features.BakeryDisplayLadder;
using AlteVik.Features.BasicBench;
using AlteVik.Features.BeekeepingShelves;
using AlteVik.Features.BlockPalet;
using AlteVik.Features.ChefsCounter;
using AlteVik.Features.ChunkDisplay;
using AlteVik.Features.ClaymakersBench;
using AlteVik.Features.CrockShelf;
using AlteVik.Features.DeliDisplay;
using AlteVik.Features.FirewoodHolder;
using AlteVik.Features.GardenersBags;
using AlteVik.Features.GardenerBench;
using AlteVik.Features.GemShelf;
using AlteVik.Features.HangingShelf;
using AlteVik.Features.IngotDisplay;
using AlteVik.Features.LargeBarrelSpout;
using AlteVik.Features.LittleThings;
using AlteVik.Features.MetalToolDisplay;
using AlteVik.Features.MushroomBaskets;
using AlteVik.Features.PeltWallGlue;
using AlteVik.Features.PowderJar;
using AlteVik.Features.ProduceBin;
using AlteVik.Features.ProduceStalls;
using AlteVik.Features.StorageDrawers;
using AlteVik.Features.StoneStorage;
using AlteVik.Features.TailorBench;
using AlteVik.Features.VeggieBasketRack;
using AlteVik.Features.Collectibles;
using AlteVik.Features.Workbench;
using AlteVik.Features.WallDisplayCase;
using AlteVik.Features.WallHook;
using Vintagestory.API.Common;

namespace AlteVik.Systems;

/// <summary>
/// Single registration entry point for block classes, block entity classes,
/// and behavior classes.
/// </summary>
public static class BnbRegistrations
{

    /// <summary>
    /// Only chains the three lists; a new class belongs in one of the methods below, not here.
    /// </summary>
    public static void RegisterAll(ICoreAPI api)
    {
        RegisterBlockClasses(api);
        RegisterBlockEntityClasses(api);
        RegisterBlockEntityBehaviorClasses(api);
    }

    /// <summary>
    /// Block class names, 34 entries. Each is the code a block definition's class field must match
    /// exactly.
    /// </summary>
    public static void RegisterBlockClasses(ICoreAPI api)
    {
        // nameof yields the simple name without namespace, here "BlockMetalToolDisplay", so the
        // registered code never carries the feature namespace.
        api.RegisterBlockClass(nameof(BlockMetalToolDisplay), typeof(BlockMetalToolDisplay));
        api.RegisterBlockClass(nameof(BlockIngotDisplay), typeof(BlockIngotDisplay));
        api.RegisterBlockClass(nameof(BlockPowderJar), typeof(BlockPowderJar));
        api.RegisterBlockClass(nameof(BlockBasicBench), typeof(BlockBasicBench));
        api.RegisterBlockClass(nameof(BlockPalet), typeof(BlockPalet));
        api.RegisterBlockClass(nameof(BlockFirewoodHolder), typeof(BlockFirewoodHolder));
        api.RegisterBlockClass(nameof(BlockStoneStorage), typeof(BlockStoneStorage));
        api.RegisterBlockClass(nameof(BlockGardenersBags), typeof(BlockGardenersBags));
        api.RegisterBlockClass(nameof(BlockLargeBarrelSpout), typeof(BlockLargeBarrelSpout));
        api.RegisterBlockClass(nameof(BlockStorageDrawers), typeof(BlockStorageDrawers));
        api.RegisterBlockClass(nameof(BlockPeltWallGlue), typeof(BlockPeltWallGlue));
        api.RegisterBlockClass(nameof(BlockVeggieBasketRack), typeof(BlockVeggieBasketRack));
        api.RegisterBlockClass(nameof(BlockProduceBin), typeof(BlockProduceBin));
        api.RegisterBlockClass(nameof(BlockProduceStall), typeof(BlockProduceStall));
        api.RegisterBlockClass(nameof(BlockBeekeepingShelves), typeof(BlockBeekeepingShelves));
        api.RegisterBlockClass(nameof(BlockChunkDisplay), typeof(BlockChunkDisplay));
        api.RegisterBlockClass(nameof(BlockClaymakersBench), typeof(BlockClaymakersBench));
        api.RegisterBlockClass(nameof(BlockBakeryDisplayLadder), typeof(BlockBakeryDisplayLadder));
        api.RegisterBlockClass(nameof(BlockMushroomBaskets), typeof(BlockMushroomBaskets));
        api.RegisterBlockClass(nameof(BlockDeliDisplay), typeof(BlockDeliDisplay));
        api.RegisterBlockClass(nameof(BlockCrockShelf), typeof(BlockCrockShelf));
        api.RegisterBlockClass(nameof(BlockChefsCounter), typeof(BlockChefsCounter));
        api.RegisterBlockClass(nameof(BlockCollectiblesDisplay), typeof(BlockCollectiblesDisplay));
        api.RegisterBlockClass(nameof(BlockGemShelf), typeof(BlockGemShelf));
        api.RegisterBlockClass(nameof(BlockLittleThings), typeof(BlockLittleThings));
        api.RegisterBlockClass(nameof(BlockHangingShelf), typeof(BlockHangingShelf));
        api.RegisterBlockClass(nameof(BlockWorkbench), typeof(BlockWorkbench));
        api.RegisterBlockClass(nameof(BlockTailorBench), typeof(BlockTailorBench));
        api.RegisterBlockClass(nameof(BlockGardenerBench), typeof(BlockGardenerBench));
        api.RegisterBlockClass(nameof(BlockWallDisplayCase), typeof(BlockWallDisplayCase));
        // BlockWallPlanter and BlockAnvilMount have no namespace of their own in the using list,
        // so they resolve through one of the feature namespaces imported above.
        api.RegisterBlockClass(nameof(BlockWallPlanter), typeof(BlockWallPlanter));
        api.RegisterBlockClass(nameof(BlockAnvilMount), typeof(BlockAnvilMount));
        api.RegisterBlockClass(nameof(BlockWallHook), typeof(BlockWallHook));
        // A fixed string keeps this code apart from the C# type name, so renaming
        // BlockAccessoryDisplayRack leaves existing definitions working; the entity registration
        // below reuses the same string.
        api.RegisterBlockClass("AlteVikDisplayRack", typeof(BlockAccessoryDisplayRack));
    }

    /// <summary>
    /// Block entity class names in the same order as the block list, 34 entries matching the 34
    /// blocks, which makes a missing partner easy to spot when adding a feature.
    /// </summary>
    public static void RegisterBlockEntityClasses(ICoreAPI api)
    {
        api.RegisterBlockEntityClass(nameof(BlockEntityMetalToolDisplay), typeof(BlockEntityMetalToolDisplay));
        api.RegisterBlockEntityClass(nameof(BlockEntityIngotDisplay), typeof(BlockEntityIngotDisplay));
        api.RegisterBlockEntityClass(nameof(BlockEntityPowderJar), typeof(BlockEntityPowderJar));
        api.RegisterBlockEntityClass(nameof(BlockEntityBasicBench), typeof(BlockEntityBasicBench));
        api.RegisterBlockEntityClass(nameof(BlockEntityPalet), typeof(BlockEntityPalet));
        api.RegisterBlockEntityClass(nameof(BlockEntityFirewoodHolder), typeof(BlockEntityFirewoodHolder));
        api.RegisterBlockEntityClass(nameof(BlockEntityStoneStorage), typeof(BlockEntityStoneStorage));
        api.RegisterBlockEntityClass(nameof(BlockEntityGardenersBags), typeof(BlockEntityGardenersBags));
        api.RegisterBlockEntityClass(nameof(BlockEntityLargeBarrelSpout), typeof(BlockEntityLargeBarrelSpout));
        api.RegisterBlockEntityClass(nameof(BlockEntityStorageDrawers), typeof(BlockEntityStorageDrawers));
        api.RegisterBlockEntityClass(nameof(BlockEntityPeltWallGlue), typeof(BlockEntityPeltWallGlue));
        api.RegisterBlockEntityClass(nameof(BlockEntityVeggieBasketRack), typeof(BlockEntityVeggieBasketRack));
        api.RegisterBlockEntityClass(nameof(BlockEntityProduceBin), typeof(BlockEntityProduceBin));
        api.RegisterBlockEntityClass(nameof(BlockEntityProduceStall), typeof(BlockEntityProduceStall));
        api.RegisterBlockEntityClass(nameof(BlockEntityBeekeepingShelves), typeof(BlockEntityBeekeepingShelves));
        api.RegisterBlockEntityClass(nameof(BlockEntityChunkDisplay), typeof(BlockEntityChunkDisplay));
        api.RegisterBlockEntityClass(nameof(BlockEntityClaymakersBench), typeof(BlockEntityClaymakersBench));
        api.RegisterBlockEntityClass(nameof(BlockEntityBakeryDisplayLadder), typeof(BlockEntityBakeryDisplayLadder));
        api.RegisterBlockEntityClass(nameof(BlockEntityMushroomBaskets), typeof(BlockEntityMushroomBaskets));
        api.RegisterBlockEntityClass(nameof(BlockEntityDeliDisplay), typeof(BlockEntityDeliDisplay));
        api.RegisterBlockEntityClass(nameof(BlockEntityCrockShelf), typeof(BlockEntityCrockShelf));
        api.RegisterBlockEntityClass(nameof(BlockEntityChefsCounter), typeof(BlockEntityChefsCounter));
        api.RegisterBlockEntityClass(nameof(BlockEntityCollectiblesDisplay), typeof(BlockEntityCollectiblesDisplay));
        api.RegisterBlockEntityClass(nameof(BlockEntityGemShelf), typeof(BlockEntityGemShelf));
        api.RegisterBlockEntityClass(nameof(BlockEntityLittleThings), typeof(BlockEntityLittleThings));
        api.RegisterBlockEntityClass(nameof(BlockEntityHangingShelf), typeof(BlockEntityHangingShelf));
        api.RegisterBlockEntityClass(nameof(BlockEntityWorkbench), typeof(BlockEntityWorkbench));
        api.RegisterBlockEntityClass(nameof(BlockEntityTailorBench), typeof(BlockEntityTailorBench));
        api.RegisterBlockEntityClass(nameof(BlockEntityGardenerBench), typeof(BlockEntityGardenerBench));
        api.RegisterBlockEntityClass(nameof(BlockEntityWallDisplayCase), typeof(BlockEntityWallDisplayCase));
        api.RegisterBlockEntityClass(nameof(BlockEntityWallPlanter), typeof(BlockEntityWallPlanter));
        api.RegisterBlockEntityClass(nameof(BlockEntityAnvilMount), typeof(BlockEntityAnvilMount));
        api.RegisterBlockEntityClass(nameof(BlockEntityWallHook), typeof(BlockEntityWallHook));
        // Same string as the block registration above, so the rack block and its entity share the
        // code "AlteVikDisplayRack".
        api.RegisterBlockEntityClass("AlteVikDisplayRack", typeof(BlockEntityAccessoryDisplayRack));
    }

    /// <summary>
    /// Behavior names are literals without the BEBehavior prefix, and definitions must use these
    /// exact strings. Only five features register a display behavior here: storage drawers, chef's
    /// counter, collectibles, hanging shelf and workbench.
    /// </summary>
    public static void RegisterBlockEntityBehaviorClasses(ICoreAPI api)
    {
        // Unlike the nameof entries above, renaming a behavior type leaves its registered name
        // unchanged, and renaming the string breaks definitions that use it.
        api.RegisterBlockEntityBehaviorClass("StorageDrawersDisplay", typeof(BEBehaviorStorageDrawersDisplay));
        api.RegisterBlockEntityBehaviorClass("ChefsCounterDisplay", typeof(BEBehaviorChefsCounterDisplay));
        api.RegisterBlockEntityBehaviorClass("CollectiblesDisplay", typeof(BEBehaviorCollectiblesDisplay));
        api.RegisterBlockEntityBehaviorClass("HangingShelfDisplay", typeof(BEBehaviorHangingShelfDisplay));
        api.RegisterBlockEntityBehaviorClass("WorkbenchDisplay", typeof(BEBehaviorWorkbenchDisplay));
    }
}
