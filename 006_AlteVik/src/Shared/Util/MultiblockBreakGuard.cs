using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

/// <summary>
/// Guards multiblock breaks so the same source position cannot be entered again
/// while its break is still in progress.
/// </summary>
public static class MultiblockBreakGuard
{
    private static readonly HashSet<string> ActiveBreaks = [];

    public static bool TryEnter(IWorldAccessor world, BlockPos pos)
    {
        lock (ActiveBreaks)
        {
            // Returns false when the same side and position is already being broken; each
            // successful enter must be paired with Exit.
            return ActiveBreaks.Add(CreateKey(world.Side, pos));
        }
    }

    public static void Exit(IWorldAccessor world, BlockPos pos)
    {
        lock (ActiveBreaks)
        {
            ActiveBreaks.Remove(CreateKey(world.Side, pos));
        }
    }

    private static string CreateKey(EnumAppSide side, BlockPos pos)
    {
        // The side is part of the key, so client and server in one process do not block each
        // other.
        return $"{(int)side}:{pos.dimension}:{pos.X}:{pos.Y}:{pos.Z}";
    }
}
