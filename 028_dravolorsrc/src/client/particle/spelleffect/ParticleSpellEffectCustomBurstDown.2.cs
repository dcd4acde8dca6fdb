/*
 * Scatters particles through the box from BasePos spanning AddPos and bursts them downward with a
 * random sideways spread.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect;

//SPELL
public class ParticleSpellEffectCustomBurstDown : dravolor.src.client.particle.spelleffect.buff.ParticleSpellEffectBase {

    public override Vec3d Pos => new Vec3d(this.BasePos.X + this.rand.NextDouble() * this.AddPos.X, this.BasePos.Y + this.rand.NextDouble() * this.AddPos.Y, this.BasePos.Z + this.rand.NextDouble() * this.AddPos.Z);

    public override Vec3f GetVelocity(Vec3d pos)
    {
        // The Y term is negated, so a positive AddVelocity.Y makes particles fall faster: with it
        // at 1, Y lies in (-1.6, -1.5].
        return new Vec3f(
          1f * (float)rand.NextDouble() - 0.5f + AddVelocity.X,
          -(0.1f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y),
          1f * (float)rand.NextDouble() - 0.5f + AddVelocity.Z
          );
    }
}
