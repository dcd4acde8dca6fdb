// Replaces the outside plug-in FromGoldenCombs: the clay brood pot hive, as far as its bee particles go.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace FromGoldenCombs.BlockEntities
{
    public class BECeramicBroodPot : BlockEntity
    {
        public static SimpleParticleProperties Bees = new SimpleParticleProperties { LifeLength = 1 };

        protected bool isActiveHive;
        protected float _activityLevel;
        protected Vec3d startPos = new Vec3d();
        protected Vec3d endPos = new Vec3d();
        protected Vec3f minVelo = new Vec3f();

        /// <summary>By daylight, an active hive sends bees out of the pot's top, as many as its activity level.</summary>
        protected void SpawnBeeParticles(float dt)
        {
            if (isActiveHive) SpawnBees(Api, Pos, 1, _activityLevel, startPos, minVelo);
        }

        /// <summary>Bees fly out from yOffset above pos in random directions, the more the stronger the daylight.</summary>
        internal static void SpawnBees(ICoreAPI api, BlockPos pos, double yOffset, float activityLevel, Vec3d startPos, Vec3f minVelo)
        {
            var rand = api.World.Rand;
            if (rand.NextDouble() > 2f * api.World.Calendar.GetDayLightStrength(pos.X, pos.Z) - 0.5) return;
            startPos.Set(pos.X + 0.5, pos.Y + yOffset, pos.Z + 0.5);
            minVelo.Set((float)rand.NextDouble() * 3f - 1.5f, (float)rand.NextDouble() * 0.5f, (float)rand.NextDouble() * 3f - 1.5f);
            Bees.MinQuantity = activityLevel;
            Bees.MinPos = startPos;
            Bees.MinVelocity = minVelo;
            api.World.SpawnParticles(Bees, null);
        }
    }
}
