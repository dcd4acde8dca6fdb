/*
 * Spawns particles at random points in the box from BasePos to BasePos plus AddPos. Each particle
 * rises at 0.5 to 0.6 plus AddVelocity.Y and drifts sideways by -0.5 to 0.5 plus AddVelocity on X
 * and Z.
 */
using dravolor.src.client.particle.spelleffect.buff;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spellcasting.innate
{
    public class ParticleSpellEffectCustomPoint : ParticleSpellEffectBase
    {
        public float QuantityMul;
        public override Vec3d Pos => new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y + rand.NextDouble() * AddPos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
        public override Vec3f GetVelocity(Vec3d pos)
        {
            return new Vec3f(
                (float)(1f * rand.NextDouble() - 0.5) + AddVelocity.X,
                (float)(0.1 * rand.NextDouble() + 0.5) + AddVelocity.Y,
                (float)(1f * rand.NextDouble() - 0.5) + AddVelocity.Z);
        }
    }
}
