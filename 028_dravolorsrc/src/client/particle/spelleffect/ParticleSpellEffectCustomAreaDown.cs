/*
 * Spawns particles on a flat rectangle at height BasePos.Y, spread over AddPos on X and Z. Each
 * falls straight down at 0.5 to 0.6 plus AddVelocity.Y, so a positive AddVelocity.Y makes it fall
 * faster.
 */
using dravolor.src.client.particle.spelleffect.buff;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect
{
    public class ParticleSpellEffectCustomAreaDown : ParticleSpellEffectBase
    {
        public override Vec3d Pos => new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
        public override Vec3f GetVelocity(Vec3d pos)
        {
            return new Vec3f(0.0f, (float)-(0.1 * rand.NextDouble() + 0.5) - AddVelocity.Y, 0.0f);
        }
    }
}
