/*
 * The summoned arrow: a summoned object like the summoned tools, decaying the same way.
 */
namespace dravolor.src.common.item
{
    public class ItemSummonedObjectArrowRM : ItemSummonedObjectRM
    {
        public static new string NAME { get; } = "ItemSummonedObjectArrowRM";
    }
}
