/*
 * A lantern subclass with its own map colors. It asks for client particle ticks that wind does not
 * affect, and on each tick emits four inward-drawn particles around the lantern unless its code is
 * inert.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.lightsource
{
	public class BlockNeutralManaLanternRM : BlockManaLanternRM
	{
		public static string NAME { get; } = "BlockNeutralManaLanternRM";


		public BlockNeutralManaLanternRM() : base()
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

		public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
		{
			isWindAffected = false;

			return true;
		}

		public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
		{
			if (Code.Path.Contains("-inert"))
			{
				return;
			}

			// The offset puts the centre in the middle of the block horizontally and a quarter
			// block below it; the helper then raises it by half a block.
			Vec3d blockpos = pos.ToVec3d().AddCopy(0.5f, -0.25f, 0.5f);

			TrySpawnParticlesEntitySelectionSphere(manager, api.World, 4, true, 10, blockpos, 0, 150, 200, 135, 50, 70, 50, 35, 0.25f);

			base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
		}


	}
}
