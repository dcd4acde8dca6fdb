/*
 * Places and spawns spell particle effects around an entity by reconfiguring a set of shared
 * effect templates and handing each one to the world's particle spawner. Every Generate method
 * follows the same sequence: apply colour, size and vertex flags through the helpers, compute a
 * base position from the entity's position and facing, set the quantity and lifetime modifiers,
 * then call SpawnParticles. The templates and the wisp and ring counters are fields of this
 * ParticleSystemRM instance. Calls therefore overwrite each other's settings, and entities that
 * use these effects share one sequence. Only the values set before SpawnParticles are in force for
 * that spawn.
 */
using dravolor.src.client.particle.spellcasting.innate;
using dravolor.src.client.particle.spelleffect;
using dravolor.src.client.particle.spelleffect.buff;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Spawns the first downward burst at the entity's own position. The entity's horizontal
        /// motion is carried into the particles' velocity, so the burst trails a moving caster.
        /// </summary>
        protected void GenerateBottomBurstDownType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            EntityPos entityPos = entityIn.Pos;
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_BurstDown1Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_BurstDown1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_BurstDown1Type1, vertexflagIn);
            // BasePos takes the entity's position unchanged, with no height offset, so the burst
            // starts at the entity's position coordinates.
            ParticleSpellEffect_BurstDown1Type1.BasePos.Set(entityPos.X, entityPos.Y, entityPos.Z);
            // Horizontal motion is scaled by 20 but vertical motion is not. For example, a motion
            // of (0.05, -0.08, 0) becomes an added velocity of (1.0, -0.08, 0), so falling or
            // jumping barely changes the burst while walking pushes it sideways.
            ParticleSpellEffect_BurstDown1Type1.AddVelocity.Set((float)entityPos.Motion.X * 20f, (float)entityPos.Motion.Y, (float)entityPos.Motion.Z * 20f);
            // AddPos is reset to zero on every call instead of trusting whatever the shared
            // template last held.
            ParticleSpellEffect_BurstDown1Type1.AddPos.Set(0.0, 0.0, 0.0);
            ParticleSpellEffect_BurstDown1Type1.QuantityModifier = quantityIn;
            ParticleSpellEffect_BurstDown1Type1.LifeLengthModifier = lifelengthIn;
            // The template is read when this call is made, so every modifier must already be set
            // above it.
            worldIn.SpawnParticles(ParticleSpellEffect_BurstDown1Type1, null);
        }

        /// <summary>
        /// Same steps as GenerateBottomBurstDownType1, applied to the second burst-down template,
        /// so the two can be configured and spawned independently.
        /// </summary>
        protected void GenerateBottomBurstDownType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            EntityPos entityPos = entityIn.Pos;
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_BurstDown1Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_BurstDown1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_BurstDown1Type2, vertexflagIn);
            ParticleSpellEffect_BurstDown1Type2.BasePos.Set(entityPos.X, entityPos.Y, entityPos.Z);
            ParticleSpellEffect_BurstDown1Type2.AddVelocity.Set((float)entityPos.Motion.X * 20f, (float)entityPos.Motion.Y, (float)entityPos.Motion.Z * 20f);
            ParticleSpellEffect_BurstDown1Type2.AddPos.Set(0.0, 0.0, 0.0);
            ParticleSpellEffect_BurstDown1Type2.QuantityModifier = quantityIn;
            ParticleSpellEffect_BurstDown1Type2.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_BurstDown1Type2, null);
        }

        /// <summary>
        /// Spawns the first hand burst at a point 0.7 blocks from the entity, rotated with its yaw
        /// and raised 0.65 above its position, so the burst tracks the direction the entity faces.
        /// </summary>
        protected void GenerateHandBurstType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            EntityPos entityPos = entityIn.Pos;
            Random random = worldIn.Rand;
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_HandBurstPoint1Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_HandBurstPoint1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_HandBurstPoint1Type1, vertexflagIn);

            float xx = 0.7f;
            float randomRangeX = 0.0f;
            float yy = 0f;
            
            float randomRangeY = 0f;
            // Both random ranges are zero, so offsetX is always exactly 0.7 and offsetY exactly 0,
            // whatever NextDouble returns; widening randomRangeX or randomRangeY is what would
            // scatter the point.
            float offsetX = xx + (float)random.NextDouble() * randomRangeX;
            float offsetY = yy + (float)random.NextDouble() * randomRangeY;
            // Atan2(0.7, 0) is about 1.5708, so rad is yaw plus about 6.7458 (0.5 + 4.675 +
            // 1.5708). For a yaw of 0, rad ≈ 6.7458, sin ≈ 0.44 and cos ≈ 0.90. Changing the 0.5
            // or 4.675 constants rotates the hand point around the entity.
            double rad = entityPos.Yaw + 0.5 + 4.675f + Math.Atan2(offsetX, offsetY);
            // len is the distance of the offset from the entity, 0.7 while the random ranges stay
            // zero.
            double len = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);

            // Sin feeds X and Cos feeds Z. With yaw 0 the point lands about (+0.31, +0.65, +0.63)
            // from the entity's position.
            ParticleSpellEffect_HandBurstPoint1Type1.BasePos.Set(entityPos.X + Math.Sin(rad) * len, entityPos.Y + 0.65f, entityPos.Z + Math.Cos(rad) * len);
            ParticleSpellEffect_HandBurstPoint1Type1.QuantityModifier = quantityIn;
            ParticleSpellEffect_HandBurstPoint1Type1.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_HandBurstPoint1Type1, null);
        }

        /// <summary>
        /// Same placement as GenerateHandBurstType1, about 0.7 out and 0.65 up at yaw plus about
        /// 6.7458 rad, but it configures and spawns the second hand-burst template.
        /// </summary>
        protected void GenerateHandBurstType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            EntityPos entityPos = entityIn.Pos;
            Random random = worldIn.Rand;
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_HandBurstPoint1Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_HandBurstPoint1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_HandBurstPoint1Type2, vertexflagIn);

            float xx = 0.7f;
            float randomRangeX = 0.0f;
            float yy = 0f;

            float randomRangeY = 0f;
            float offsetX = xx + (float)random.NextDouble() * randomRangeX;
            float offsetY = yy + (float)random.NextDouble() * randomRangeY;
            double rad = entityPos.Yaw + 0.5 + 4.675f + Math.Atan2(offsetX, offsetY);
            double len = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);

            ParticleSpellEffect_HandBurstPoint1Type2.BasePos.Set(entityPos.X + Math.Sin(rad) * len, entityPos.Y + 0.65f, entityPos.Z + Math.Cos(rad) * len);
            ParticleSpellEffect_HandBurstPoint1Type2.QuantityModifier = quantityIn;
            ParticleSpellEffect_HandBurstPoint1Type2.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_HandBurstPoint1Type2, null);
        }

        /// <summary>
        /// Same placement as the other hand bursts, applied to the third hand-burst template, so
        /// all three hand burst types appear at the same point.
        /// </summary>
        protected void GenerateHandBurstType3(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            EntityPos entityPos = entityIn.Pos;
            Random random = worldIn.Rand;
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_HandBurstPoint1Type3, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_HandBurstPoint1Type3, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_HandBurstPoint1Type3, vertexflagIn);

            float xx = 0.7f;
            float randomRangeX = 0.0f;
            float yy = 0f;
            
            float randomRangeY = 0f;
            float offsetX = xx + (float)random.NextDouble() * randomRangeX;
            float offsetY = yy + (float)random.NextDouble() * randomRangeY;
            double rad = entityPos.Yaw + 0.5 + 4.675f + Math.Atan2(offsetX, offsetY);
            double len = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);

            ParticleSpellEffect_HandBurstPoint1Type3.BasePos.Set(entityPos.X + Math.Sin(rad) * len, entityPos.Y + 0.65f, entityPos.Z + Math.Cos(rad) * len);
            ParticleSpellEffect_HandBurstPoint1Type3.QuantityModifier = quantityIn;
            ParticleSpellEffect_HandBurstPoint1Type3.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_HandBurstPoint1Type3, null);
        }

        /// <summary>
        /// Spawns one wisp per call on a circle of radius 0.7 around the entity. Each call steps
        /// the angle by 0.75 rad and the height through a repeating cycle, so repeated calls trace
        /// a rising spiral.
        /// </summary>
        protected void GenerateAreaOfEffectSuspendedWispsType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            EntityPos entityPos = entityIn.Pos;
            Random random = worldIn.Rand;
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1, vertexflagIn);

            float xx = 0.7f;
            float randomRangeX = 0.0f;
            float yy = 0f;
            float randomRangeY = 0f;
            // With zero random ranges the radius is fixed at 0.7.
            float offsetX = xx + (float)random.NextDouble() * randomRangeX;
            float offsetY = yy + (float)random.NextDouble() * randomRangeY;
    
            // The counter is read before it is incremented: the angle uses the old value and the
            // height uses the new one. On the first call, the angle is 0 and the height comes from
            // counter 1.
            float previousCounter = counter_AreaOfEffectSuspendedWisps1Type1;
            counter_AreaOfEffectSuspendedWisps1Type1 = previousCounter + 1f;
            // A step of 0.75 rad gives about 8.4 calls per full turn (2π / 0.75).
            double angle = previousCounter * 0.75f;

            double len = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);

            // The height is (counter % 3.5) × 0.65. Counters 1, 2, 3 give 0.65, 1.3, 1.95; counter
            // 4 gives 0.5 × 0.65 = 0.325; counter 7 gives 0. The cycle repeats every 7 calls and
            // always stays below 2.275.
            ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1.BasePos.Set(entityPos.X + (Math.Sin(angle) * len), entityPos.Y + ((double)counter_AreaOfEffectSuspendedWisps1Type1 % 3.5 * 0.65f), entityPos.Z + (Math.Cos(angle) * len));
            ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1.QuantityModifier = quantityIn;
            ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1.LifeLengthModifier = lifelengthIn;
            // SizeEvolveModifier is set on every call, along with the other modifiers, so this
            // template always spawns with a size evolve modifier of -0.5.
            ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1.SizeEvolveModifier = -0.5f;
            worldIn.SpawnParticles(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1, null);
        }

        /// <summary>
        /// Same spiral as GenerateAreaOfEffectSuspendedWispsType1, but with its own counter and a
        /// smaller angle step, on the second wisp template.
        /// </summary>
        protected void GenerateAreaOfEffectSuspendedWispsType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            EntityPos entityPos = entityIn.Pos;
            Random random = worldIn.Rand;
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2, vertexflagIn);

            float xx = 0.7f;
            float randomRangeX = 0.0f;
            float yy = 0f;
            float randomRangeY = 0f;
            float offsetX = xx + (float)random.NextDouble() * randomRangeX;
            float offsetY = yy + (float)random.NextDouble() * randomRangeY;
    
            float previousCounter = counter_AreaOfEffectSuspendedWisps1Type2;
            counter_AreaOfEffectSuspendedWisps1Type2 = previousCounter + 1f;
            // A step of 0.5 rad gives about 12.6 calls per full turn, a tighter ring of points
            // than the 0.75 step used in the first wisp type.
            double angle = previousCounter * 0.5f;

            double len = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);

            // The height cycle is the same as in the first type: (counter % 3.5) × 0.65, repeating
            // every 7 calls.
            ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2.BasePos.Set(entityPos.X + (Math.Sin(angle) * len), entityPos.Y + ((double)counter_AreaOfEffectSuspendedWisps1Type2 % 3.5 * 0.65f), entityPos.Z + (Math.Cos(angle) * len));
            ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2.QuantityModifier = quantityIn;
            ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2.LifeLengthModifier = lifelengthIn;
            ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2.SizeEvolveModifier = -0.5f;
            worldIn.SpawnParticles(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2, null);
        }

        /// <summary>
        /// Spawns one twinkle per call on a 0.7-radius circle at the entity's position height. Its
        /// own counter steps the angle by 0.75 rad, so a ring builds up over roughly 8.4 calls.
        /// </summary>
        protected void GenerateBottomRingTwinkleType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            EntityPos entityPos = entityIn.Pos;
            Random random = worldIn.Rand;
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_BottomRingTwinkleType1, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_BottomRingTwinkleType1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_BottomRingTwinkleType1, vertexflagIn);

            float xx = 0.7f;
            float randomRangeX = 0.0f;
            float yy = 0f;
            float randomRangeY = 0f;
            float offsetX = xx + (float)random.NextDouble() * randomRangeX;
            float offsetY = yy + (float)random.NextDouble() * randomRangeY;
    
            // As in the wisps, the angle comes from the value before the increment, so the first
            // call places the point at angle 0, straight along +Z.
            float previousCounter = counter_BottomRingTwinkleType1;
            counter_BottomRingTwinkleType1 = previousCounter + 1f;
            double angle = previousCounter * 0.75f;

            double len = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);

            // Unlike the wisps, Y is left at the entity's position, so every point stays in one
            // flat ring.
            ParticleSpellEffect_BottomRingTwinkleType1.BasePos.Set(entityPos.X + (Math.Sin(angle) * len), entityPos.Y, entityPos.Z + (Math.Cos(angle) * len));
            ParticleSpellEffect_BottomRingTwinkleType1.QuantityModifier = quantityIn;
            ParticleSpellEffect_BottomRingTwinkleType1.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_BottomRingTwinkleType1, null);
        }

        /// <summary>
        /// Same flat ring as GenerateBottomRingTwinkleType1 with a 0.5 rad step (about 12.6 calls
        /// per turn), using its own counter and template.
        /// </summary>
        protected void GenerateBottomRingTwinkleType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            EntityPos entityPos = entityIn.Pos;
            Random random = worldIn.Rand;
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_BottomRingTwinkleType2, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_BottomRingTwinkleType2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_BottomRingTwinkleType2, vertexflagIn);

            float xx = 0.7f;
            float randomRangeX = 0.0f;
            float yy = 0f;
            float randomRangeY = 0f;
            float offsetX = xx + (float)random.NextDouble() * randomRangeX;
            float offsetY = yy + (float)random.NextDouble() * randomRangeY;
    
            float previousCounter = counter_BottomRingTwinkleType2;
            counter_BottomRingTwinkleType2 = previousCounter + 1f;
            double angle = previousCounter * 0.5f;

            double len = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);

            ParticleSpellEffect_BottomRingTwinkleType2.BasePos.Set(entityPos.X + (Math.Sin(angle) * len), entityPos.Y, entityPos.Z + (Math.Cos(angle) * len));
            ParticleSpellEffect_BottomRingTwinkleType2.QuantityModifier = quantityIn;
            ParticleSpellEffect_BottomRingTwinkleType2.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_BottomRingTwinkleType2, null);
        }

        /// <summary>
        /// Writes the vertex flags straight onto the shared template, where they stay until the
        /// next call overwrites them.
        /// </summary>
        private void SetVertexFlag_ParticleSpellEffect(ParticleSpellEffectBase particleIn, int vertexflagIn)
        {
            particleIn.VertexFlagsModifier = vertexflagIn;
        }

        /// <summary>
        /// Stores the caller's size as the template's SizeModifier, replacing any earlier value,
        /// since every Generate method reuses the same template objects.
        /// </summary>
        private void SetSize_ParticleSpellEffectCustom(ParticleSpellEffectBase particleIn, float sizeIn)
        {
            particleIn.SizeModifier = sizeIn;
        }
    }
}
