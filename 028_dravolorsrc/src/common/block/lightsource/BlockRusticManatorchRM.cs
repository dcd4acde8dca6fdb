/*
 * A mana torch subclass that only replaces the map color: it keeps the base torch's default but
 * has its own colorblind-mode value.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.lightsource
{
	public class BlockRusticManatorchRM : BlockManatorchRM
	{	
		public static string NAME { get; } = "BlockRusticManatorchRM";


		public BlockRusticManatorchRM() : base()
		{
		}

		public override int GetColor(ICoreClientAPI capi, BlockPos pos)
		{
			int color = 34559;

			if (DravoLor.config.COLORBLIND_MODE)
			{
				color = 1660157;
			}

			return color;
		}


	}
}
