/*
 * Spawns particles in the same box as the upward burst, but sends them falling and spreading
 * outward.
 */
using dravolor.src.client.particle.spelleffect.buff;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect
{
    public class ParticleSpellEffectCustomBurstDown : ParticleSpellEffectBase
    {
        public override Vec3d Pos => new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y + rand.NextDouble() * AddPos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
        public override Vec3f GetVelocity(Vec3d pos)
        {
            // Y is the negated 0.5 to 0.6 range minus AddVelocity.Y, so AddVelocity.Y of 0.3 gives
            // -0.8 to -0.9. X and Z still spread -0.5 to 0.5 plus AddVelocity.
            return new Vec3f(
                (float)(1f * rand.NextDouble() - 0.5) + AddVelocity.X,
                (float)-(0.1 * rand.NextDouble() + 0.5) - AddVelocity.Y,
                (float)(1f * rand.NextDouble() - 0.5) + AddVelocity.Z);
        }
    }
}
