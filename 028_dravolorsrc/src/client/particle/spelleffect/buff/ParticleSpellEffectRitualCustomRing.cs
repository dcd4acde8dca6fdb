/*
 * Uses the base's flat X/Z spawn rectangle but gives every particle a zero starting velocity. All
 * other settings come from the inherited modifier fields.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.buff
{
    public class ParticleSpellEffectRitualCustomRing : ParticleSpellEffectBase
    {
        public override Vec3d Pos => new Vec3d(
    BasePos.X + rand.NextDouble() * AddPos.X,
    BasePos.Y,
    BasePos.Z + rand.NextDouble() * AddPos.Z
);

public override Vec3f GetVelocity(Vec3d pos)
{
    Vec3f returnVal = new Vec3f(
        0f,
        0f,
        0f
    );

    return returnVal;
}
    }
}
