/*
 * Registers the expanded table block class and its per-cell block entity class with the game when
 * the mod starts.
 */
using Vintagestory.API.Common;

namespace TableExpansion
{
    public class TableExpansionMod : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            api.RegisterBlockClass("BlockExpandedTable", typeof(BlockExpandedTable));
            api.RegisterBlockEntityClass("ExpandedTablePart", typeof(BEExpandedTablePart));
        }
    }
}
