/*
 * Light variant of the mana torch that overrides only the map color: a fixed integer, swapped for
 * a second fixed value when the mod config's COLORBLIND_MODE is on.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.lightsource
{
    public class BlockLightManatorchRM : BlockManatorchRM
    {
        public static string NAME { get; } = "BlockLightManatorchRM";

        public BlockLightManatorchRM() : base()
        {
        }

        public override int GetColor(ICoreClientAPI capi, BlockPos pos)
        {
            int ColorIn = 9895935;
            if (DravoLor.config.COLORBLIND_MODE)
            {
                ColorIn = 990141;
            }

            return ColorIn;
        }
    }
}
