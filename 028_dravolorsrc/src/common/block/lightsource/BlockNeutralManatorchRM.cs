/*
 * A mana torch subclass that only replaces the map color, with a second value used when colorblind
 * mode is on.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.lightsource
{
	public class BlockNeutralManatorchRM : BlockManatorchRM
	{	
		public static string NAME { get; } = "BlockNeutralManatorchRM";


		public BlockNeutralManatorchRM() : base()
		{
		}

		public override int GetColor(ICoreClientAPI capi, BlockPos pos)
		{
			int color = 16777076;

			if (DravoLor.config.COLORBLIND_MODE)
			{
				color = 11094806;
			}

			return color;
		}


	}
}
