/*
 * Spawns particles on a flat rectangle at height BasePos.Y, spread over AddPos.X and AddPos.Z, and
 * sends them straight down.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect;

//SPELL SIMPLES
public class ParticleSpellEffectCustomAreaDown : dravolor.src.client.particle.spelleffect.buff.ParticleSpellEffectBase {

    public override Vec3d Pos => new Vec3d(this.BasePos.X + this.rand.NextDouble() * this.AddPos.X, this.BasePos.Y, this.BasePos.Z + this.rand.NextDouble() * this.AddPos.Z);

    public override Vec3f GetVelocity(Vec3d pos)
    {
        // Downward speed is 0.5 to 0.6 plus AddVelocity.Y; X and Z stay 0.
        return new Vec3f(0f,-(0.1f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y), 0f);
    }
}
