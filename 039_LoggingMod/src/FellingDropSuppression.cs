/*
 * Keeps a process-wide set of block positions whose drops are suppressed; marking adds positions,
 * and each TryConsume removes one and reports whether it was marked.
 */
using System.Collections.Generic;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    public static class FellingDropSuppression
    {
        private static readonly HashSet<BlockPos> _suppressed = new HashSet<BlockPos>();

        public static void MarkRange(IEnumerable<BlockPos> positions)
        {
            foreach (BlockPos p in positions) _suppressed.Add(p);
        }

        public static bool TryConsume(BlockPos pos) => _suppressed.Remove(pos);
    }
}
