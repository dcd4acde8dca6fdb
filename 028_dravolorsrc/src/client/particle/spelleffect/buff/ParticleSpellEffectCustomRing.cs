/*
 * Spawns on the base's flat X/Z rectangle at BasePos.Y with zero starting velocity instead of
 * rising. Colour, size and life still come from the inherited modifier fields.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.buff
{
    public class ParticleSpellEffectCustomRing : ParticleSpellEffectBase
    {
        public override Vec3d Pos => new Vec3d(
    BasePos.X + rand.NextDouble() * AddPos.X,
    BasePos.Y,
    BasePos.Z + rand.NextDouble() * AddPos.Z
);

public override Vec3f GetVelocity(Vec3d pos)
    => new Vec3f(
        0f,
        0f,
        0f
    );
    }
}
