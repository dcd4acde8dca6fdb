/*
 * Ties string names to the part's block, block entity, item, entity and entity behavior classes.
 * It runs in Start, so client and server build the same name table, and assets that name a class
 * by string resolve to the type registered here.
 */
using Vintagestory.API.Common;

namespace Esoterica
{
    /// <summary>Registers the part's block, block entity, item, entity and entity behavior classes on both sides.</summary>
    public class EsotericaModSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            // Each block class is registered under a string equal to its type name. Renaming a
            // type is harmless while the string stays the same, but changing a string breaks any
            // asset still using the old one.
            api.RegisterBlockClass("BlockMansusPortal", typeof(BlockMansusPortal));
            api.RegisterBlockClass("BlockMasterpiece", typeof(BlockMasterpiece));
            api.RegisterBlockClass("BlockProporticant", typeof(BlockProporticant));
            api.RegisterBlockClass("BlockReconciliarch", typeof(BlockReconciliarch));
            api.RegisterBlockClass("BlockStoneDoor", typeof(BlockStoneDoor));
            api.RegisterBlockClass("BlockStudy", typeof(BlockStudy));
            api.RegisterBlockClass("BlockTotem", typeof(BlockTotem));
            api.RegisterBlockClass("BlockoEsotericaEdge", typeof(BlockoEsotericaEdge));
            api.RegisterBlockClass("BlockoEsotericaForge", typeof(BlockoEsotericaForge));
            api.RegisterBlockClass("BlockoEsotericaGrail", typeof(BlockoEsotericaGrail));
            api.RegisterBlockClass("BlockoEsotericaHeart", typeof(BlockoEsotericaHeart));
            api.RegisterBlockClass("BlockoEsotericaKnock", typeof(BlockoEsotericaKnock));
            api.RegisterBlockClass("BlockoEsotericaMoth", typeof(BlockoEsotericaMoth));
            api.RegisterBlockClass("BlockoEsotericaWinter", typeof(BlockoEsotericaWinter));

            // Block entity names also equal their type names, with the BlockEntity prefix kept in
            // the registered string.
            api.RegisterBlockEntityClass("BlockEntityAlchemicaTools", typeof(BlockEntityAlchemicaTools));
            api.RegisterBlockEntityClass("BlockEntityEasel", typeof(BlockEntityEasel));
            api.RegisterBlockEntityClass("BlockEntityGrailGate", typeof(BlockEntityGrailGate));
            api.RegisterBlockEntityClass("BlockEntityMansusPortal", typeof(BlockEntityMansusPortal));
            api.RegisterBlockEntityClass("BlockEntityProporticant", typeof(BlockEntityProporticant));
            api.RegisterBlockEntityClass("BlockEntityReconciliarch", typeof(BlockEntityReconciliarch));
            api.RegisterBlockEntityClass("BlockEntityStudy", typeof(BlockEntityStudy));
            api.RegisterBlockEntityClass("BlockEntityTotem", typeof(BlockEntityTotem));

            // Item classes follow the same rule, with the string matching the type name.
            api.RegisterItemClass("ItemBieddesBlade", typeof(ItemBieddesBlade));
            api.RegisterItemClass("ItemFrangiclave", typeof(ItemFrangiclave));
            api.RegisterItemClass("ItemSubsaEsotericaHeart", typeof(ItemSubsaEsotericaHeart));
            api.RegisterItemClass("ItemSubsaEsotericaMoth", typeof(ItemSubsaEsotericaMoth));

            // Entity classes go through RegisterEntity rather than a Register...Class method.
            api.RegisterEntity("EntityCaligine", typeof(EntityCaligine));
            api.RegisterEntity("EntityHinter", typeof(EntityHinter));
            // This is the only registration here whose string differs from its type name; assets
            // must attach the behavior as gazedeath.
            api.RegisterEntityBehaviorClass("gazedeath", typeof(EntityBehaviorGazeDeath));
        }
    }
}
