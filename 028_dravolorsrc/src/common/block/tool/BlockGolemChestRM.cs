/*
 * A typed container block that adds nothing to the generic typed container.
 */
namespace dravolor.src.common.block.tool
{
    using Vintagestory.GameContent;

    public class BlockGolemChestRM : BlockGenericTypedContainer
    {
        public static string NAME {
            get;
        } = "BlockGolemChestRM";

        public BlockGolemChestRM() { }
    }
}
