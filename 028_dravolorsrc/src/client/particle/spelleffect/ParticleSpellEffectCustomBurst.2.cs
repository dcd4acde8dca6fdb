/*
 * Particle provider that scatters spawn points through the box from BasePos spanning AddPos and
 * bursts particles upward and outward at random.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect;

//SPELL, LINE
public class ParticleSpellEffectCustomBurst : dravolor.src.client.particle.spelleffect.buff.ParticleSpellEffectBase {

    public override Vec3d Pos => new Vec3d(this.BasePos.X + this.rand.NextDouble() * this.AddPos.X, this.BasePos.Y + this.rand.NextDouble() * this.AddPos.Y, this.BasePos.Z + this.rand.NextDouble() * this.AddPos.Z);

    public override Vec3f GetVelocity(Vec3d pos)
    {
        // Sideways parts land in [-0.5, 0.5) plus AddVelocity.X/Z; vertical in [0.5, 0.6) plus
        // AddVelocity.Y, so particles rise for any AddVelocity.Y above -0.5.
        return new Vec3f(
          1f * (float)rand.NextDouble() - 0.5f + AddVelocity.X,
          0.1f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y,
          1f * (float)rand.NextDouble() - 0.5f + AddVelocity.Z
          );
    }
}
