/*
 * Particle provider that spawns each particle at a random point in the box from BasePos spanning
 * AddPos and throws it upward with a random sideways spread.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spellcasting.innate;

public class ParticleSpellEffectCustomPoint : dravolor.src.client.particle.spelleffect.buff.ParticleSpellEffectBase {
	public float QuantityMul;

	public override Vec3d Pos => new Vec3d(this.BasePos.X + this.rand.NextDouble() * this.AddPos.X, this.BasePos.Y + this.rand.NextDouble() * this.AddPos.Y, this.BasePos.Z + this.rand.NextDouble() * this.AddPos.Z);

    /// <summary>
    /// X and Z fall in [-0.5, 0.5) and Y in [0.5, 0.6), each plus AddVelocity, so particles rise
    /// for any AddVelocity.Y above -0.5.
    /// </summary>
    public override Vec3f GetVelocity(Vec3d pos) {
        return new Vec3f(
          1f * (float)rand.NextDouble() - 0.5f + AddVelocity.X,
          0.1f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y,
          1f * (float)rand.NextDouble() - 0.5f + AddVelocity.Z
          );
    }
}
