/*
 * The selection sphere under the parameter names that the tier 3 touch spells (TemporalTouch3 and its element
 * variants) call it with. It takes the caster as an EntityAgent, which keeps its signature apart from the
 * EntityPlayer overload with the same other parameters, and hands every value on, in order, to that overload.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.abstracts
{
    public abstract partial class SpellBase
    {
        protected void TrySpawnParticlesEntitySelectionSphere(EntityAgent pplayerIn, int pParticleCount, bool pBackwards, float pForwardOffset, Vec3d pCoords,
            int pColorR, int pColorG, int pColorB, int pColorIntensity, int pMaxQuantitySpawn, int pQuantityColors, int pMaxQuantityFrames, int pResolution,
            float pSphereMinRadius, float pSphereMaxRadius, float pSparkLength, float pParticleRadius, float pGravityStrength, float pSpeedStrengthIn)
        {
            TrySpawnParticlesEntitySelectionSphere((EntityPlayer)pplayerIn, pParticleCount, pBackwards, pForwardOffset, pCoords,
                pColorR, pColorG, pColorB, pColorIntensity, pMaxQuantitySpawn, pQuantityColors, pMaxQuantityFrames, pResolution,
                pSphereMinRadius, pSphereMaxRadius, pSparkLength, pParticleRadius, pGravityStrength, pSpeedStrengthIn);
        }
    }
}
