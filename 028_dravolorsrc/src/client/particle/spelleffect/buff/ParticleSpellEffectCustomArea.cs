/*
 * Keeps the base's flat X/Z spawn rectangle at BasePos.Y and its upward velocity of 0.5 to 0.6
 * plus AddVelocity.Y. Both overrides repeat the inherited code unchanged.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.buff
{
    public class ParticleSpellEffectCustomArea : ParticleSpellEffectBase
    {
        public override Vec3d Pos => new Vec3d(
    BasePos.X + rand.NextDouble() * AddPos.X,
    BasePos.Y,
    BasePos.Z + rand.NextDouble() * AddPos.Z
);

public override Vec3f GetVelocity(Vec3d pos)
    => new Vec3f(
        0f,
        0.100f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y,
        0f
    );
    }
}
