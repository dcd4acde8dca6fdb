/*
 * Spawns particles at random points inside the box from BasePos to BasePos plus AddPos and sends
 * them upward and outward.
 */
using dravolor.src.client.particle.spelleffect.buff;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect
{
    public class ParticleSpellEffectCustomBurst : ParticleSpellEffectBase
    {
        public override Vec3d Pos => new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y + rand.NextDouble() * AddPos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
        public override Vec3f GetVelocity(Vec3d pos)
        {
            // Y is 0.5 to 0.6 plus AddVelocity.Y. X and Z span -0.5 to 0.5 plus AddVelocity, so
            // with zero AddVelocity the particles spread evenly around a rising column.
            return new Vec3f(
                (float)(1f * rand.NextDouble() - 0.5) + AddVelocity.X,
                (float)(0.1 * rand.NextDouble() + 0.5) + AddVelocity.Y,
                (float)(1f * rand.NextDouble() - 0.5) + AddVelocity.Z);
        }
    }
}
