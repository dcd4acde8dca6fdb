/*
 * Keeps a felled trunk's log inventory and branch count in a block entity, saves and loads both
 * through tree attributes, and shows the wood, log count and branches in the block info text.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace LoggingMod
{
    public class BETreeTrunk : BlockEntity
    {
        /// <summary>
        /// Null until Initialize or FromTreeAttributes creates it.
        /// </summary>
        public TreeTrunkInventory Inventory { get; private set; } = null;
        public int BranchCount { get; set; } = 0;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // Keeps an inventory already loaded by FromTreeAttributes instead of replacing it.
            Inventory ??= new TreeTrunkInventory(api, Pos);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            Inventory?.ToTreeAttributes(tree);
            tree.SetInt("branchCount", BranchCount);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            // Always builds a fresh inventory at the current position, taking the API from the
            // world accessor rather than the entity.
            Inventory = new TreeTrunkInventory(worldAccessForResolve.Api, Pos);
            Inventory.FromTreeAttributes(tree);
            BranchCount = tree.GetInt("branchCount", 0);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            if (Inventory == null || Inventory.Empty)
            {
                dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-empty"));
                return;
            }
            // The wood is shown through a "loggingmod:wood-<type>" translation when one exists,
            // otherwise as the raw code.
            string wood = Inventory.WoodType ?? "unknown";
            dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-wood", Lang.GetIfExists($"loggingmod:wood-{wood}") ?? wood));
            dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-logs", Inventory.LogCount));
            if (BranchCount > 0)
                dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-branches", BranchCount));
        }
    }
}
