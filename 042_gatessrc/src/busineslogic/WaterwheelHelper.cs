using System.Collections.Generic;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.busineslogic
{
    /// <summary>Shared state of the water wheels of the running world, dropped at server shutdown.</summary>
    public static class WaterwheelHelper
    {
        public static readonly Dictionary<BlockPos, float> PowerByWheel = new();

        public static void Dispose()
        {
            PowerByWheel.Clear();
        }
    }
}
