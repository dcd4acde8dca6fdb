/*
 * Swaps a block between its "cold" and "hot" temperature variants at a given position whenever the
 * supplied temperature disagrees with the current variant, judged against the threshold set in the
 * constructor; blocks already in the right variant, or with any other variant value, are left
 * untouched.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace ObteLix.Core;

public class SmokeStateManager
{
    private readonly int activationThreshold;

    public SmokeStateManager(int threshold)
    {
        activationThreshold = threshold;
    }

    public void UpdateBlockState(Block currentBlock, BlockPos pos, IWorldAccessor world, int temperature)
    {
        var currentState = currentBlock.Variant["temperature"];
        // A temperature equal to the threshold counts as hot.
        bool shouldBeHot = temperature >= activationThreshold;

        if (currentState == "cold" && shouldBeHot)
        {
            Block hotBlock = world.GetBlock(currentBlock.CodeWithVariant("temperature", "hot"));
            world.BlockAccessor.SetBlock(hotBlock.Id, pos);
        }
        else if (currentState == "hot" && !shouldBeHot)
        {
            Block coldBlock = world.GetBlock(currentBlock.CodeWithVariant("temperature", "cold"));
            world.BlockAccessor.SetBlock(coldBlock.Id, pos);
        }
    }
}
