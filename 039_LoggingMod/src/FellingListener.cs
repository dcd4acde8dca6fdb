using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace LoggingMod;

/// <summary>
/// Listens for tree-felling events and converts a felled tree into portable
/// tree trunks with a logging-mod-owned block and a container-style inventory.
/// Each trunk carries a count of how many of its logs came from resin-bearing
/// logs. The breaking player is passed to the optional hooks below.
/// </summary>
public class FellingListener
{
    private readonly TreeManager _treeManager;

    /// <summary>
    /// Optional yield hook: given the felling player and the computed log count of
    /// the tree, returns the (possibly adjusted) count. Null leaves the count
    /// unchanged.
    /// </summary>
    public static Func<IServerPlayer, int, int>? LogYieldModifier;

    /// <summary>
    /// Optional tree-complete hook: fired after a tree is converted into
    /// trunks, with the stump position, the species name (without a "grown-"
    /// prefix) and the final (post-yield-modifier) log count.
    /// Null: nothing happens.
    /// </summary>
    public static Action<IServerPlayer, BlockPos, string, int>? OnTreeFelled;

    /// <summary>
    /// Optional resin capacity hook: given the felling player, the trunk's
    /// species code, its log count, the configured per-log mL,
    /// and our computed resin capacity, returns the (possibly adjusted) capacity
    /// to store on the trunk as ``resinMaxMl``.
    /// Null: our computed capacity is used unchanged.
    /// </summary>
    public static Func<IServerPlayer, string, int, float, float, float>? ResinCapacityModifier;

    /// <summary>
    /// The owning mod, set by the mod system.
    /// </summary>
    public Mod? Mod { get; set; }


    private ICoreServerAPI? _sapi;

    public FellingListener(TreeManager treeManager)
    {
        _treeManager = treeManager;
    }

    public void StartServerSide(ICoreServerAPI api)
    {
        _sapi = api;
        api.Event.BreakBlock += OnBreakBlock;
        api.Logger.Notification("[LoggingMod] FellingListener registered on BreakBlock.");
    }

    private void OnBreakBlock(IServerPlayer byPlayer, BlockSelection blockSel, ref float dropQuantityMultiplier, ref EnumHandling handling)
    {
        _sapi!.World.Logger.Notification("[LoggingMod] BreakBlock event entered, player={0}", byPlayer.PlayerName);
        var item = byPlayer.InventoryManager.ActiveHotbarSlot;
        // Any non-axe in the active hotbar slot (or an empty slot) leaves the break entirely to
        // vanilla, so trunks only come from axe felling.
        if (item?.Itemstack?.Collectible is not ItemAxe axe)
        {
            _sapi.World.Logger.Notification("[LoggingMod] Axe check failed: {0}", item?.Itemstack?.Collectible?.GetType().Name ?? "null");
            return;
        }

        var hitBlock = _sapi.World.BlockAccessor.GetBlock(blockSel.Position);
        _sapi.World.Logger.Notification("[LoggingMod] hitBlock at break pos: {0}", hitBlock?.Code);
        if (hitBlock?.Code == null) return;

        // Skip if not a relevant wood type
        var woodType = _treeManager.GetWoodType(hitBlock.Code);
        _sapi.World.Logger.Notification("[LoggingMod] woodType resolved: {0}", woodType ?? "null");
        // Only blocks that resolve to a tracked wood type start a felling; everything else is
        // ignored here.
        if (woodType == null) return;

        // Run the standard axe FindTree algorithm
        Stack<BlockPos> blocks;
        int leavesRemoved, leafBlocksRemoved;
        blocks = axe.FindTree(_sapi.World, blockSel.Position, out leavesRemoved, out leafBlocksRemoved);

        // If result is empty, retry with our own flood fill
        if (blocks.Count == 0)
        {
            // Fallback flood fill for trees whose blocks the axe's own search does not pick up; it
            // still yields an empty stack when the start block has no group code or a spread index
            // below 2.
            blocks = FindTreeCompat(_sapi.World, blockSel.Position);
        }

        if (blocks.Count == 0) return;

        var logCount = 0;
        var branchCount = 0;
        var resinLogCount = 0;
        var stumpPos = blockSel.Position;
        // A block counts as a log only when it resolves to the same species as the hit block (grown
        // "grown-pine" and resin "pine" logs alike), so mixed-species neighbours found by the search
        // don't inflate the yield.
        static string Species(string wood) => wood != null && wood.StartsWith("grown-", StringComparison.Ordinal) ? wood.Substring("grown-".Length) : wood;
        foreach (var spreadBlockPos in blocks)
        {
            // Stump position is the lowest point of the tree
            if (spreadBlockPos.Y < stumpPos.Y) stumpPos = spreadBlockPos;

            var spreadBlock = _sapi.World.BlockAccessor.GetBlock(spreadBlockPos);
            if (spreadBlock?.Code == null) continue;

            if (Species(_treeManager.GetWoodType(spreadBlock.Code)) == Species(woodType))
            {
                logCount++;
                if (_treeManager.IsResinBearingLog(spreadBlock.Code)) resinLogCount++;
            }
            // Branchy leaves of the same wood count as branches.
            else if (IsLeafBlock(spreadBlock.Code, woodType) && IsBranchyLeaf(spreadBlock.Code))
            {
                branchCount++;
            }
        }

        var minLogs = LoggingConfig.Current.MinLogsForTrunk;
        // Optional hook may adjust the log yield.
        logCount = LogYieldModifier?.Invoke(byPlayer, logCount) ?? logCount;

        _sapi.World.Logger.Debug(
            "[LoggingMod] FindTree found {0} blocks ({1} logs, woodType={2}, min={3}).",
            blocks.Count,
            logCount,
            woodType,
            minLogs);

        // Undersized trees return before any drops are suppressed, so vanilla felling and drops
        // proceed unchanged.
        if (logCount < minLogs)
        {
            _sapi.World.Logger.Debug("[LoggingMod] Tree too small, leaving to vanilla.");
            return;
        }

        // Suppress the felled blocks' drops and spawn trunks instead.
        FellingDropSuppression.MarkRange(blocks);
        SpawnTrunk(byPlayer, stumpPos, woodType, logCount, branchCount, resinLogCount);

        var speciesName = woodType.StartsWith("grown-", System.StringComparison.Ordinal)
            ? woodType.Substring("grown-".Length)
            : woodType;
        // Fired only when trunks were spawned; the count passed is the post-hook log count.
        OnTreeFelled?.Invoke(byPlayer, stumpPos, speciesName, logCount);
    }

    /// <summary>
    /// Tree-felling flood fill along the blocks' treeFellingGroupCode and
    /// treeFellingGroupSpreadIndex attributes, used when the axe's FindTree
    /// finds nothing.
    /// </summary>
    private Stack<BlockPos> FindTreeCompat(IWorldAccessor world, BlockPos startPos)
    {
        var block = world.BlockAccessor.GetBlock(startPos);
        if (block.Code == null) return new Stack<BlockPos>();

        var treeFellingGroupCode = block.Attributes?["treeFellingGroupCode"].AsString();
        var spreadIndex = block.Attributes?["treeFellingGroupSpreadIndex"].AsInt(0) ?? 0;

        if (block.Attributes?["treeFellingCanChop"].AsBool(true) == false) return new Stack<BlockPos>();
        // Spread index 0 or 1 marks blocks that never start a felling here (e.g. leaves), so the
        // fill refuses them as a start.
        if (spreadIndex < 2) return new Stack<BlockPos>();
        if (treeFellingGroupCode == null) return new Stack<BlockPos>();

        // `map` carries same-group spread, `spread` carries the leaves found
        // along the way. Both share checkedPos.
        var map = new Queue<Vec4i>();
        var spread = new Queue<Vec4i>();
        var checkedPos = new HashSet<BlockPos>();
        var result = new Stack<BlockPos>();

        map.Enqueue(new Vec4i(startPos, spreadIndex));
        checkedPos.Add(startPos);

        // Leaf-variant tally for this tree's own leaves, bucketed by height variant
        // (1..7).
        var adjacentLeaves = new int[7];

        while (map.Count > 0)
        {
            var node = map.Dequeue();
            result.Push(new BlockPos(node.X, node.Y, node.Z));
            // Caps the result at about 2500 positions so a huge or connected structure can't make
            // the fill unbounded.
            if (result.Count > 2500) break; // TREE_MAX_BLOCKS guard

            SpreadTreeCompat(node, world.BlockAccessor, checkedPos, startPos, treeFellingGroupCode, map, spread, adjacentLeaves);
        }

        // Height-variant propagation:
        // insert the most common leaf-variant digit at the front of the group code.
        var maxLeavesHeight = 0;
        var maxLeavesEnvironment = -1;
        for (var i = 0; i < adjacentLeaves.Length; i++)
        {
            if (adjacentLeaves[i] > maxLeavesHeight)
            {
                maxLeavesHeight = adjacentLeaves[i];
                maxLeavesEnvironment = i;
            }
        }
        if (maxLeavesEnvironment >= 0)
        {
            treeFellingGroupCode = (maxLeavesEnvironment + 1) + treeFellingGroupCode;
        }

        // Second pass spreads from the collected leaves using the height-prefixed code and passes
        // no leaf queue, so only exact matches of that code are added now.
        while (spread.Count > 0)
        {
            var node = spread.Dequeue();
            result.Push(new BlockPos(node.X, node.Y, node.Z));
            // The same 2500 cap applies to the combined log and leaf total.
            if (result.Count > 2500) break;

            SpreadTreeCompat(node, world.BlockAccessor, checkedPos, startPos, treeFellingGroupCode, spread, null, null);
        }

        return result;
    }

    private void SpreadTreeCompat(
        Vec4i pos, IBlockAccessor blockAccessor, HashSet<BlockPos> checkedPositions,
        BlockPos startPos, string treeFellingGroupCode,
        Queue<Vec4i> queue, Queue<Vec4i>? leafQueue, int[]? adjacentLeaves)
    {
        foreach (var face in Vec3i.DirectAndIndirectNeighbours)
        {
            var npos = new BlockPos(pos.X + face.X, pos.Y + face.Y, pos.Z + face.Z);

            // Stay within a cone widening upward from the start position
            var horDist = GameMath.Sqrt(npos.HorDistanceSqTo(startPos.X, startPos.Z));
            var trunkHeight = npos.Y - startPos.Y;
            // Cone test: a neighbour at horizontal distance 3 is accepted only once it is at least
            // 2 blocks above the start (3 - 1 < 2 * 2), so the fill can't wander sideways at
            // ground level.
            if (horDist - 1 >= 2 * trunkHeight) continue;

            // Skip positions already visited
            if (checkedPositions.Contains(npos)) continue;

            // Check if still part of the tree
            var block = blockAccessor.GetBlock(npos, BlockLayersAccess.Solid);
            if (block.Code == null || block.Id == 0) continue;

            var grp = block.Attributes?["treeFellingGroupCode"].AsString();
            Queue<Vec4i>? outQueue;
            if (grp != treeFellingGroupCode)
            {
                // Also accept leaf blocks whose group code is this group code
                // with one height digit in front.
                // Only collected while the leaf queue is passed (leafQueue non-null).
                if (grp == null || leafQueue == null || adjacentLeaves == null) continue;
                if (block.BlockMaterial != EnumBlockMaterial.Leaves) continue;
                // A leaf's code must be exactly one character longer and end with the group code,
                // i.e. one leading digit plus this tree's group code.
                if (grp.Length != treeFellingGroupCode.Length + 1 || !StringUtil.EndsWithOrdinal(grp, treeFellingGroupCode)) continue;

                outQueue = leafQueue;
                // Non-digit or out-of-range leading characters are clamped into 1..7 so the tally
                // index always stays within the 7-element array.
                var height = GameMath.Clamp(grp[0] - '0', 1, 7);
                adjacentLeaves[height - 1]++;
            }
            else
            {
                outQueue = queue;
            }

            var spreadIndex = block.Attributes?["treeFellingGroupSpreadIndex"].AsInt(0) ?? 0;
            // Spread may only go to blocks whose spread index does not exceed the current node's,
            // so it runs from trunk outward and never back up the chain.
            if (pos.W < spreadIndex) continue;

            // Positions are marked checked only when enqueued, so a block rejected from one
            // neighbour can still be reached from another.
            checkedPositions.Add(npos);
            outQueue.Enqueue(new Vec4i(npos, spreadIndex));
        }
    }

    /// <summary>
    /// Whether the block is a game-domain leaves or branchy-leaves block whose
    /// path contains the wood type (without a "grown-" prefix).
    /// </summary>
    private static bool IsLeafBlock(AssetLocation code, string woodType)
    {
        if (code.Domain != "game") return false;
        var path = code.Path;
        if (!path.StartsWith("leaves-") && !path.StartsWith("leavesbranchy-")) return false;

        var suffix = woodType.StartsWith("grown-", System.StringComparison.Ordinal)
            ? woodType.Substring("grown-".Length)
            : woodType;
        // Matches on "-species" anywhere in the path, so a species whose name is a suffix of
        // another's also matches those leaves.
        return path.Contains("-" + suffix);
    }

    private static bool IsBranchyLeaf(AssetLocation code)
    {
        return code.Path.StartsWith("leavesbranchy-");
    }

    /// <summary>
    /// Spawns the felled tree as tree trunks. A tree becomes trunks of at most
    /// LoggingConfig.MaxLogsPerTrunk logs each; the last trunk takes the rest.
    /// If a trunk block can't be resolved, plain logs are dropped instead.
    /// </summary>
    /// <param name="leakyLogCount">How many of the felled logs came from
    /// resin-bearing logs.</param>
    private void SpawnTrunk(IServerPlayer byPlayer, BlockPos stumpPos, string woodType, int logCount, int branchCount, int leakyLogCount)
    {
        var speciesName = woodType.StartsWith("grown-", StringComparison.Ordinal)
            ? woodType.Substring("grown-".Length)
            : woodType;

        var maxLogs = LoggingConfig.Current.MaxLogsPerTrunk;
        var remainingLogs = logCount;
        var remainingBranches = branchCount;
        var remainingLeakyLogs = leakyLogCount;
        var trunkCount = 0;

        var origin = stumpPos.ToVec3d().Add(0.5, 0.5, 0.5);

        while (remainingLogs > 0)
        {
            // Example: 23 logs with MaxLogsPerTrunk 10 gives trunks of 10, 10 and 3.
            var thisTrunkLogs = Math.Min(remainingLogs, maxLogs);
            remainingLogs -= thisTrunkLogs;

            // Spread the tree's branches and leaky logs across trunks in proportion
            // to each trunk's share of the logs, with the last trunk taking the
            // exact rest so nothing is lost to rounding across a split.
            var thisTrunkBranches = remainingLogs > 0
                ? Math.Min(remainingBranches, (int)Math.Round(branchCount * (thisTrunkLogs / (double)logCount)))
                : remainingBranches;
            remainingBranches -= thisTrunkBranches;
            var thisTrunkLeakyLogs = remainingLogs > 0
                ? Math.Min(remainingLeakyLogs, (int)Math.Round(leakyLogCount * (thisTrunkLogs / (double)logCount)))
                : remainingLeakyLogs;
            remainingLeakyLogs -= thisTrunkLeakyLogs;

            // The branch variant in the block code only records whether any branches are present;
            // the exact count goes in the branchCount attribute.
            var branchStateCode = thisTrunkBranches > 0 ? "yes" : "no";
            var sizeClass = BlockTreeTrunk.GetSizeClass(thisTrunkLogs);
            var trunkBlock = _sapi!.World.GetBlock(
                new AssetLocation($"loggingmod:treetrunk-{speciesName}-{sizeClass}-{branchStateCode}-north"));

            if (trunkBlock == null || trunkBlock.Id == 0)
            {
                _sapi.World.Logger.Error(
                    "[LoggingMod] Could not resolve treetrunk block for wood '{0}' size '{1}' branches '{2}', dropping logs as fallback.",
                    speciesName,
                    sizeClass,
                    branchStateCode);

                // A trunk that fails to resolve still consumes its share of logs, branches and
                // resin logs, so only the log count survives through plain log drops.
                DropLogsAsFallback(stumpPos, woodType, thisTrunkLogs);
                continue;
            }

            var trunkStack = new ItemStack(trunkBlock, 1);
            var inventory = new TreeTrunkInventory(_sapi, null);
            var success = inventory.TrySetLogs(speciesName, thisTrunkLogs);

            if (!success)
            {
                // The species-only name is tried first; the raw wood type (possibly "grown-"
                // prefixed) is the second attempt.
                success = inventory.TrySetLogs(woodType, thisTrunkLogs);
            }

            if (success)
            {
                inventory.ToTreeAttributes(trunkStack.Attributes);
            }

            if (thisTrunkBranches > 0)
            {
                trunkStack.Attributes.SetInt("branchCount", thisTrunkBranches);
            }
            if (thisTrunkLeakyLogs > 0)
            {
                trunkStack.Attributes.SetInt("resinLogCount", thisTrunkLeakyLogs);
            }
            // Maximum resin capacity scales with the trunk's log count
            // for pine and acacia; set as an item attribute on the stack.
            var config = LoggingConfig.Current;
            var perLog = config.MlPerLog;
            // Example: 10 logs at MlPerLog 50 plus 2 resin logs at MlPerLeakyLog 20 gives 540 mL;
            // species other than pine and acacia start from 0.
            var baseCapacity = speciesName is "pine" or "acacia"
                ? (perLog * thisTrunkLogs) + (config.MlPerLeakyLog * thisTrunkLeakyLogs)
                : 0f;
            var capacity = ResinCapacityModifier?.Invoke(byPlayer, speciesName, thisTrunkLogs, perLog, baseCapacity) ?? baseCapacity;
            // A capacity of zero or less writes no attribute at all rather than storing 0.
            if (capacity > 0f)
            {
                trunkStack.Attributes.SetFloat("resinMaxMl", capacity);
            }

            _sapi.World.SpawnItemEntity(trunkStack, origin, null);
            trunkCount++;
        }

        _sapi!.World.Logger.Notification(
            "[LoggingMod] Dropped {0} trunk(s) ({1} logs, {2} branches, {3} resin logs, wood={4}) at {5}",
            trunkCount,
            logCount,
            branchCount,
            leakyLogCount,
            speciesName,
            stumpPos);

        _sapi.World.PlaySoundAt(new AssetLocation("sounds/block/wood"), origin.X, origin.Y, origin.Z, null, true, 32f);
    }

    /// <summary>
    /// Fallback if the tree trunk block can't be resolved: drop plain logs
    /// so the break isn't lost.
    /// </summary>
    private void DropLogsAsFallback(BlockPos pos, string woodType, int logCount)
    {
        var speciesName = woodType.StartsWith("grown-", StringComparison.Ordinal)
            ? woodType.Substring("grown-".Length)
            : woodType;

        // Upright log of the species, falling back to the raw wood type.
        var logCode = _treeManager.GetUprightLogCode(speciesName) ?? _treeManager.GetUprightLogCode(woodType);

        // No log code for either name means nothing is dropped for this trunk.
        if (logCode == null) return;

        var logBlock = _sapi!.World.GetBlock(logCode);
        if (logBlock == null || logBlock.Id == 0) return;

        var stack = new ItemStack(logBlock, logCount);
        _sapi.World.SpawnItemEntity(stack, pos.ToVec3d().Add(0.5, 0.5, 0.5), null);
    }

    public void Dispose()
    {
        if (_sapi != null)
            _sapi.Event.BreakBlock -= OnBreakBlock;
    }
}
