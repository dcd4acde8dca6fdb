// Replaces the outside plug-in FromGoldenCombs: a stack of Langstroth hive boxes, as far as its bee particles and harvest time go.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace FromGoldenCombs.BlockEntities
{
    public class BELangstrothStack : BlockEntity
    {
        protected bool _isActiveHive;
        protected float _activityLevel;
        protected Vec3d startPos = new Vec3d();
        protected Vec3d endPos = new Vec3d();
        protected Vec3f minVelo = new Vec3f();
        /// <summary>Hours from one harvest to the next.</summary>
        protected float harvestBase;

        /// <summary>The lowest box of the stack this box stands in: the boxes below it are walked down.</summary>
        public BELangstrothStack GetBottomStack()
        {
            var bottom = this;
            while (Api.World.BlockAccessor.GetBlockEntity(bottom.Pos.DownCopy()) is BELangstrothStack below) bottom = below;
            return bottom;
        }

        /// <summary>By daylight, an active box sends bees out of its front, as many as its activity level.</summary>
        protected void SpawnBeeParticles(float dt)
        {
            if (_isActiveHive) BECeramicBroodPot.SpawnBees(Api, Pos, 0.5, _activityLevel, startPos, minVelo);
        }
    }
}
