/*
 * Dark variant of the mana torch whose only change is its color: GetColor returns one fixed packed
 * color, or a different fixed color when the config's colorblind mode flag is set.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.lightsource
{
    public class BlockDarkManatorchRM : BlockManatorchRM
    {
        public static string NAME { get; } = $"{nameof(BlockDarkManatorchRM)}";

        public BlockDarkManatorchRM() : base()
        {
        }

        public override int GetColor(ICoreClientAPI capi, BlockPos pos)
        {
            int color = 14056116;

            if(DravoLor.config.COLORBLIND_MODE)
            {
                color = 3381336;
            }

            return color;
        }
    }
}
