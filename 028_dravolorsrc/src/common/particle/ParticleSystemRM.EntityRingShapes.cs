/*
 * Spawns particle rings and flat area effects around an entity by reusing particle property
 * objects held in fields of this class. Each method first restyles its property objects through
 * the shared color, size and vertex-flag helpers. It then places them relative to the entity's
 * position, sets quantity and life-length modifiers, and passes them to the world's
 * SpawnParticles. Ring methods put their points on a horizontal circle of radius about 0.7 around
 * the entity, and advance a per-ring counter field on every call so that repeated calls move the
 * emission point. The gated rotating variants share one call counter, oneSecAccum, while the
 * Type1, Type2 and Type3 variants repeat the same steps on different property objects and
 * counters.
 */
using dravolor.src.common.entity;
using System;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;

namespace dravolor.src.common.particle;

public partial class ParticleSystemRM
{
    /// <summary>
    /// Spawns two particle points on a circle of radius about 0.7 at the entity's Y, on every call.
    /// Each counter advances 20 radians per call, which is about 1.15 rad (roughly 66 degrees)
    /// modulo a full turn. Successive calls therefore jump around the circle rather than sweep it
    /// smoothly.
    /// </summary>
    protected void GenerateSolidRingType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        // Both NextDouble calls below draw from the world's shared Random on every call, even
        // though the zero jitter values cancel their results.
        System.Random random = entityIn.Api.World.Rand;

        // The property objects are fields reused by every call, so color, size and vertex flag are
        // set again before each spawn. Anything an earlier caller left on them is overwritten
        // here.
        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_SolidRing1Type1, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SolidRing1Type1, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SolidRing1Type1, vertexflagIn);

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_SolidRing2Type1, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SolidRing2Type1, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SolidRing2Type1, vertexflagIn);

        // With every jitter at zero the random terms vanish: jitteredVelocity stays 0.7 and
        // heightOffset stays 0.
        float baseVelocity = 0.7f;
        float speedJitter = 0f;
        float heightJitter = 0f;
        float radiusJitter = 0f;

        float jitteredVelocity = baseVelocity + (float)random.NextDouble() * speedJitter;
        float heightOffset     = heightJitter + (float)random.NextDouble() * radiusJitter;

        // Post-increment means the angle uses the counter value from before this call, read in
        // radians as Math.Sin and Math.Cos expect. Counter 0 gives 0 rad and counter 1 gives 20
        // rad.
        double angle1 = (float)(counter_SolidRing1Type1++ * 20.0);
        double angle2 = (float)(counter_SolidRing2Type1++ * 20.0);
        // The radius is sqrt(0.7² + 0²), which is about 0.7 and the same on every call while the
        // jitters stay zero.
        double radius = System.Math.Sqrt((jitteredVelocity * jitteredVelocity) + (heightOffset * heightOffset));


        // Sin drives X and Cos drives Z, so angle 0 puts ring one at (X, Y, Z + 0.7). At 20 rad,
        // sin is about 0.913 and cos about 0.408, giving about (X + 0.64, Y, Z + 0.29).
        ParticleSpellEffect_SolidRing1Type1.BasePos.Set(entityPosition.X + Math.Sin(angle1) * radius, entityPosition.Y, entityPosition.Z + Math.Cos(angle1) * radius);
        ParticleSpellEffect_SolidRing1Type1.QuantityModifier = quantityIn;
        ParticleSpellEffect_SolidRing1Type1.LifeLengthModifier = lifelengthIn;

        // Ring two subtracts the same terms, so whenever both counters are equal it sits directly
        // opposite ring one across the entity. Angle 0 gives (X, Y, Z - 0.7).
        ParticleSpellEffect_SolidRing2Type1.BasePos.Set(entityPosition.X - Math.Sin(angle2) * radius, entityPosition.Y, entityPosition.Z - Math.Cos(angle2) * radius);
        ParticleSpellEffect_SolidRing2Type1.QuantityModifier = quantityIn;
        ParticleSpellEffect_SolidRing2Type1.LifeLengthModifier = lifelengthIn;

        // Both points spawn on every call; this method has no oneSecAccum gate.
        entityIn.World.SpawnParticles(ParticleSpellEffect_SolidRing1Type1);
        entityIn.World.SpawnParticles(ParticleSpellEffect_SolidRing2Type1);

    }

    /// <summary>
    /// Runs the same steps as GenerateSolidRingType1 on the Type2 property objects and their own
    /// counters, so the two types keep separate positions on the circle.
    /// </summary>
    protected void GenerateSolidRingType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_SolidRing1Type2, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SolidRing1Type2, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SolidRing1Type2, vertexflagIn);

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_SolidRing2Type2, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SolidRing2Type2, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SolidRing2Type2, vertexflagIn);

        float baseVelocity = 0.7f;
        float speedJitter = 0f;
        float heightJitter = 0f;
        float radiusJitter = 0f;

        // As in Type1, both random terms are scaled by zero, leaving 0.7 and 0.
        float jitteredVelocity = baseVelocity + (float)random.NextDouble() * speedJitter;
        float heightOffset = heightJitter + (float)random.NextDouble() * radiusJitter;

        // The 20 rad step is applied to the value from before the increment, so the first call on
        // a zero counter lands at angle 0.
        double angle1 = (float)(counter_SolidRing1Type2++ * 20.0);
        double angle2 = (float)(counter_SolidRing2Type2++ * 20.0);
        // Casting the float sum to double before Sqrt still yields a radius of about 0.7.
        double radius = System.Math.Sqrt((double)(jitteredVelocity * jitteredVelocity + heightOffset * heightOffset));

        ParticleSpellEffect_SolidRing1Type2.BasePos.Set(entityPosition.X + Math.Sin(angle1) * radius, entityPosition.Y, entityPosition.Z + Math.Cos(angle1) * radius);
        ParticleSpellEffect_SolidRing1Type2.QuantityModifier = quantityIn;
        ParticleSpellEffect_SolidRing1Type2.LifeLengthModifier = lifelengthIn;

        // Negating both offsets mirrors ring two through the entity's center whenever the two
        // Type2 counters match.
        ParticleSpellEffect_SolidRing2Type2.BasePos.Set(entityPosition.X - Math.Sin(angle2) * radius, entityPosition.Y, entityPosition.Z - Math.Cos(angle2) * radius);
        ParticleSpellEffect_SolidRing2Type2.QuantityModifier = quantityIn;
        ParticleSpellEffect_SolidRing2Type2.LifeLengthModifier = lifelengthIn;

        // Both Type2 points spawn unconditionally on every call.
        entityIn.World.SpawnParticles(ParticleSpellEffect_SolidRing1Type2);
        entityIn.World.SpawnParticles(ParticleSpellEffect_SolidRing2Type2);

    }

    /// <summary>
    /// Moves one ring point 0.1 rad (about 5.7 degrees) per call, so about 63 calls complete a
    /// turn. The point is raised by yoffsetIn above the entity's Y. The shared gate lets only every
    /// second call spawn, so the points actually emitted sit about 0.2 rad apart.
    /// </summary>
    protected void GenerateSingleRotatingRingType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, double yoffsetIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_SingleRotatingRing1Type1, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SingleRotatingRing1Type1, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SingleRotatingRing1Type1, vertexflagIn);

        float baseVelocity = 0.7f;
        float speedJitter = 0f;
        float heightJitter = 0f;
        float radiusJitter = 0f;

        float jitteredVelocity = baseVelocity + (float)random.NextDouble() * speedJitter;
        float heightOffset = heightJitter + (float)random.NextDouble() * radiusJitter;

        // Counter 0 gives 0 rad and counter 10 gives 1.0 rad. At 1.0 rad and radius 0.7 the point
        // lands at about (X + 0.59, Z + 0.38).
        double angle1 = (float)(counter_SingleRotatingRing1Type1++ * 0.1F);

        double radius = System.Math.Sqrt((jitteredVelocity * jitteredVelocity) + (heightOffset * heightOffset));

        // yoffsetIn is added straight to the entity's Y, so 0 keeps the ring at entity height and
        // 1.0 lifts it one block.
        ParticleSpellEffect_SingleRotatingRing1Type1.BasePos.Set(entityPosition.X + Math.Sin(angle1) * radius, entityPosition.Y + yoffsetIn, entityPosition.Z + Math.Cos(angle1) * radius);
        ParticleSpellEffect_SingleRotatingRing1Type1.QuantityModifier = quantityIn;
        ParticleSpellEffect_SingleRotatingRing1Type1.LifeLengthModifier = lifelengthIn;

        // oneSecAccum counts calls, not time. After a reset to 0, the next call raises it to 1,
        // which is not above 1.0, and the call after raises it to 2, which spawns and resets it.
        // The counter and position above advance on every call, so a skipped call still moves the
        // angle. The field is shared by all six gated methods: starting from 0, two of them called
        // in strict alternation leave the first never spawning.
        if(++oneSecAccum > 1.0F) {
            oneSecAccum = 0;
            entityIn.World.SpawnParticles(ParticleSpellEffect_SingleRotatingRing1Type1);
        }
    }

    /// <summary>
    /// Runs the same steps as GenerateSingleRotatingRingType1 on the Type2 property object and
    /// counter, with yoffsetIn raising the point the same way.
    /// </summary>
    protected void GenerateSingleRotatingRingType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, double yoffsetIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_SingleRotatingRing1Type2, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SingleRotatingRing1Type2, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SingleRotatingRing1Type2, vertexflagIn);

        float baseVelocity = 0.7f;
        float speedJitter = 0f;
        float heightJitter = 0f;
        float radiusJitter = 0f;

        float jitteredVelocity = baseVelocity + (float)random.NextDouble() * speedJitter;
        float heightOffset = heightJitter + (float)random.NextDouble() * radiusJitter;

        // The step is 0.1 rad per call from the pre-increment value, so counters 0, 1 and 2 give
        // 0, 0.1 and 0.2 rad.
        double angle1 = (float)(counter_SingleRotatingRing1Type2++ * 0.1F);

        double radius = System.Math.Sqrt((double)(jitteredVelocity * jitteredVelocity + heightOffset * heightOffset));

        // Y is lifted by yoffsetIn, while X and Z follow sin and cos of the angle times a radius
        // of about 0.7.
        ParticleSpellEffect_SingleRotatingRing1Type2.BasePos.Set(entityPosition.X + Math.Sin(angle1) * radius, entityPosition.Y + yoffsetIn, entityPosition.Z + Math.Cos(angle1) * radius);
        ParticleSpellEffect_SingleRotatingRing1Type2.QuantityModifier = quantityIn;
        ParticleSpellEffect_SingleRotatingRing1Type2.LifeLengthModifier = lifelengthIn;

        // This call bumps the same oneSecAccum as the Type1 ring and the other gated methods, so
        // it shares their alternation.
        if (++oneSecAccum > 1.0F)
        {
            oneSecAccum = 0;
            entityIn.World.SpawnParticles(ParticleSpellEffect_SingleRotatingRing1Type2);
        }

    }

    /// <summary>
    /// Mirrors the single rotating ring with the angle negated, so the point travels the opposite
    /// way around the circle at Y + yoffsetIn. Counter 1 gives -0.1 rad and places it at about (X -
    /// 0.07, Z + 0.70).
    /// </summary>
    protected void GenerateSingleReverseRotatingRingType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, double yoffsetIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_ReverseRotatingRing1Type1, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_ReverseRotatingRing1Type1, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_ReverseRotatingRing1Type1, vertexflagIn);

        float baseVelocity = 0.7f;
        float speedJitter = 0f;
        float heightJitter = 0f;
        float radiusJitter = 0f;

        float jitteredVelocity = baseVelocity + (float)random.NextDouble() * speedJitter;
        float heightOffset = heightJitter + (float)random.NextDouble() * radiusJitter;

        // The minus sign applies to the whole product, so as the counter goes 0, 1, 2 the angles
        // run 0, -0.1, -0.2 rad.
        double angle1 = (float)-(counter_ReverseRotatingRing1Type1++ * 0.1F);

        double angle2 = (float)-(counter_ReverseRotatingRing2Type1++ * 0.1F);
        double radius = System.Math.Sqrt((jitteredVelocity * jitteredVelocity) + (heightOffset * heightOffset));

        // A negative angle makes the sin term negative, so early calls place the point on the -X
        // side of the entity.
        ParticleSpellEffect_ReverseRotatingRing1Type1.BasePos.Set(entityPosition.X + Math.Sin(angle1) * radius, entityPosition.Y + yoffsetIn, entityPosition.Z + Math.Cos(angle1) * radius);
        ParticleSpellEffect_ReverseRotatingRing1Type1.QuantityModifier = quantityIn;
        ParticleSpellEffect_ReverseRotatingRing1Type1.LifeLengthModifier = lifelengthIn;

        // This is the same shared gate: only every second call across the gated methods reaches
        // SpawnParticles.
        if (++oneSecAccum > 1.0F)
        {
            oneSecAccum = 0;
            entityIn.World.SpawnParticles(ParticleSpellEffect_ReverseRotatingRing1Type1);
        }
    }

    /// <summary>
    /// Runs the same steps as GenerateSingleReverseRotatingRingType1 on the Type2 property object
    /// and counter.
    /// </summary>
    protected void GenerateSingleReverseRotatingRingType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, double yoffsetIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_ReverseRotatingRing1Type2, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_ReverseRotatingRing1Type2, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_ReverseRotatingRing1Type2, vertexflagIn);

        float baseVelocity = 0.7f;
        float speedJitter = 0f;
        float heightJitter = 0f;
        float radiusJitter = 0f;

        float jitteredVelocity = baseVelocity + (float)random.NextDouble() * speedJitter;
        float heightOffset = heightJitter + (float)random.NextDouble() * radiusJitter;

        // The negated 0.1 rad step matches Type1, but it is driven by its own counter field.
        double angle1 = (float)-(counter_ReverseRotatingRing1Type2++ * 0.1F);

        double angle2 = (float)-(counter_ReverseRotatingRing2Type2++ * 0.1F);
        double radius = System.Math.Sqrt((double)(jitteredVelocity * jitteredVelocity + heightOffset * heightOffset));

        // Y is offset by yoffsetIn as in Type1, and the negated angle moves the point against the
        // direction of the non-reverse rings.
        ParticleSpellEffect_ReverseRotatingRing1Type2.BasePos.Set(entityPosition.X + Math.Sin(angle1) * radius, entityPosition.Y + yoffsetIn, entityPosition.Z + Math.Cos(angle1) * radius);
        ParticleSpellEffect_ReverseRotatingRing1Type2.QuantityModifier = quantityIn;
        ParticleSpellEffect_ReverseRotatingRing1Type2.LifeLengthModifier = lifelengthIn;

        // This gate is shared with the other five gated methods through the single oneSecAccum
        // field.
        if (++oneSecAccum > 1.0F)
        {
            oneSecAccum = 0;
            entityIn.World.SpawnParticles(ParticleSpellEffect_ReverseRotatingRing1Type2);
        }
    }

    /// <summary>
    /// Places two points on opposite sides of the entity at its Y, each advancing 0.1 rad per call
    /// from its own counter. Both spawn together, but only on calls that pass the shared gate.
    /// </summary>
    protected void GenerateRotatingRingType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_RotatingRing1Type1, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_RotatingRing1Type1, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_RotatingRing1Type1, vertexflagIn);

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_RotatingRing2Type1, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_RotatingRing2Type1, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_RotatingRing2Type1, vertexflagIn);

        float baseVelocity = 0.7f;
        float speedJitter = 0f;
        float heightJitter = 0f;
        float radiusJitter = 0f;

        float jitteredVelocity = baseVelocity + (float)random.NextDouble() * speedJitter;
        float heightOffset = heightJitter + (float)random.NextDouble() * radiusJitter;

        // Counter 0 gives 0 rad and counter 31 gives 3.1 rad, just short of half a turn.
        double angle1 = (float)(counter_RotatingRing1Type1++ * 0.1F);

        double angle2 = (float)(counter_RotatingRing2Type1++ * 0.1F);
        double radius = System.Math.Sqrt((jitteredVelocity * jitteredVelocity) + (heightOffset * heightOffset));

        // With the angle at about half a turn, ring one is near (X, Y, Z - 0.7); at 0 rad it is at
        // (X, Y, Z + 0.7).
        ParticleSpellEffect_RotatingRing1Type1.BasePos.Set(entityPosition.X + Math.Sin(angle1) * radius, entityPosition.Y, entityPosition.Z + Math.Cos(angle1) * radius);
        ParticleSpellEffect_RotatingRing1Type1.QuantityModifier = quantityIn;
        ParticleSpellEffect_RotatingRing1Type1.LifeLengthModifier = lifelengthIn;

        // Ring two uses negated offsets, so at equal counters it is always the point opposite ring
        // one.
        ParticleSpellEffect_RotatingRing2Type1.BasePos.Set(entityPosition.X - Math.Sin(angle2) * radius, entityPosition.Y, entityPosition.Z - Math.Cos(angle2) * radius);
        ParticleSpellEffect_RotatingRing2Type1.QuantityModifier = quantityIn;
        ParticleSpellEffect_RotatingRing2Type1.LifeLengthModifier = lifelengthIn;

        // Both rings are spawned inside one gate check, so they appear together on the same call
        // or not at all.
        if (++oneSecAccum > 1.0F)
        {
            oneSecAccum = 0;
            entityIn.World.SpawnParticles(ParticleSpellEffect_RotatingRing1Type1);
            entityIn.World.SpawnParticles(ParticleSpellEffect_RotatingRing2Type1);
        }
    }

    /// <summary>
    /// Runs the same steps as GenerateRotatingRingType1 on the Type2 property objects and counters.
    /// </summary>
    protected void GenerateRotatingRingType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_RotatingRing1Type2, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_RotatingRing1Type2, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_RotatingRing1Type2, vertexflagIn);

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_RotatingRing2Type2, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_RotatingRing2Type2, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_RotatingRing2Type2, vertexflagIn);

        float baseVelocity = 0.7f;
        float speedJitter = 0f;
        float heightJitter = 0f;
        float radiusJitter = 0f;

        float jitteredVelocity = baseVelocity + (float)random.NextDouble() * speedJitter;
        float heightOffset = heightJitter + (float)random.NextDouble() * radiusJitter;

        // Both Type2 angles step 0.1 rad per call from their pre-increment counter values.
        double angle1 = (float)(counter_RotatingRing1Type2++ * 0.1F);

        double angle2 = (float)(counter_RotatingRing2Type2++ * 0.1F);
        double radius = System.Math.Sqrt((double)(jitteredVelocity * jitteredVelocity + heightOffset * heightOffset));

        ParticleSpellEffect_RotatingRing1Type2.BasePos.Set(entityPosition.X + Math.Sin(angle1) * radius, entityPosition.Y, entityPosition.Z + Math.Cos(angle1) * radius);
        ParticleSpellEffect_RotatingRing1Type2.QuantityModifier = quantityIn;
        ParticleSpellEffect_RotatingRing1Type2.LifeLengthModifier = lifelengthIn;

        // Ring two mirrors ring one through the entity whenever the two Type2 counters are equal.
        ParticleSpellEffect_RotatingRing2Type2.BasePos.Set(entityPosition.X - Math.Sin(angle2) * radius, entityPosition.Y, entityPosition.Z - Math.Cos(angle2) * radius);
        ParticleSpellEffect_RotatingRing2Type2.QuantityModifier = quantityIn;
        ParticleSpellEffect_RotatingRing2Type2.LifeLengthModifier = lifelengthIn;

        // Both Type2 rings share one gate check, and therefore also share the global oneSecAccum
        // alternation.
        if (++oneSecAccum > 1.0F)
        {
            oneSecAccum = 0;
            entityIn.World.SpawnParticles(ParticleSpellEffect_RotatingRing1Type2);
            entityIn.World.SpawnParticles(ParticleSpellEffect_RotatingRing2Type2);
        }
    }

    /// <summary>
    /// Two opposite ring points whose angle step per call is counteroffsetIn radians, and whose
    /// height climbs in 0.1 steps. They spawn on every call, with no gate. With counteroffsetIn at
    /// 0, both points stay at angle 0, at (X, Z + 0.7) and (X, Z - 0.7), while the height still
    /// cycles.
    /// </summary>
    protected void GenerateRotatingRingMoveUpType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, float counteroffsetIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_RisingRotatingRing1Type1, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_RisingRotatingRing1Type1, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_RisingRotatingRing1Type1, vertexflagIn);

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_RisingRotatingRing2Type1, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_RisingRotatingRing2Type1, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_RisingRotatingRing2Type1, vertexflagIn);

        float baseVelocity = 0.7f;
        float speedJitter = 0f;
        float heightJitter = 0f;
        float radiusJitter = 0f;

        float jitteredVelocity = baseVelocity + (float)random.NextDouble() * speedJitter;
        float heightOffset = heightJitter + (float)random.NextDouble() * radiusJitter;

        // The angle uses the counter value from before the increment; with counteroffsetIn 0.5,
        // the first two calls give 0 and 0.5 rad.
        double angle1 = (float)(counter_RisingRotatingRing1Type1++ * counteroffsetIn);

        double angle2 = (float)(counter_RisingRotatingRing2Type1++ * counteroffsetIn);
        double radius = System.Math.Sqrt((jitteredVelocity * jitteredVelocity) + (heightOffset * heightOffset));

        // The counter has already been incremented by this line, so the height uses the new value.
        // A counter that went from 0 to 1 gives Y + 0.1. The cycle runs 0.1 up to 0.6, drops to
        // 0.0 when the counter reaches 7, then climbs again. With counteroffsetIn 0.5, the second
        // call lands at about (X + 0.34, Y + 0.2, Z + 0.61).
        ParticleSpellEffect_RisingRotatingRing1Type1.BasePos.Set(entityPosition.X + Math.Sin(angle1) * radius, entityPosition.Y + (float)(counter_RisingRotatingRing1Type1 % 7)* 0.1F, entityPosition.Z + Math.Cos(angle1) * radius);
        ParticleSpellEffect_RisingRotatingRing1Type1.QuantityModifier = quantityIn;
        ParticleSpellEffect_RisingRotatingRing1Type1.LifeLengthModifier = lifelengthIn;

        // Ring two applies the same height cycle from its own counter and negates the X and Z
        // offsets.
        ParticleSpellEffect_RisingRotatingRing2Type1.BasePos.Set(entityPosition.X - Math.Sin(angle2) * radius, entityPosition.Y + (float)(counter_RisingRotatingRing2Type1 % 7) * 0.1F, entityPosition.Z - Math.Cos(angle2) * radius);
        ParticleSpellEffect_RisingRotatingRing2Type1.QuantityModifier = quantityIn;
        ParticleSpellEffect_RisingRotatingRing2Type1.LifeLengthModifier = lifelengthIn;

        
            // Both points spawn on every call, so this pattern emits twice as often as the gated
            // rotating rings.
            entityIn.World.SpawnParticles(ParticleSpellEffect_RisingRotatingRing1Type1);
            entityIn.World.SpawnParticles(ParticleSpellEffect_RisingRotatingRing2Type1);
        
    }

    /// <summary>
    /// Runs the same steps as GenerateRotatingRingMoveUpType1 on the Type2 property objects and
    /// counters, with the same angle step and height cycle.
    /// </summary>
    protected void GenerateRotatingRingMoveUpType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, float counteroffsetIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_RisingRotatingRing1Type2, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_RisingRotatingRing1Type2, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_RisingRotatingRing1Type2, vertexflagIn);

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_RisingRotatingRing2Type2, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_RisingRotatingRing2Type2, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_RisingRotatingRing2Type2, vertexflagIn);

        float baseVelocity = 0.7f;
        float speedJitter = 0f;
        float heightJitter = 0f;
        float radiusJitter = 0f;

        float jitteredVelocity = baseVelocity + (float)random.NextDouble() * speedJitter;
        float heightOffset = heightJitter + (float)random.NextDouble() * radiusJitter;

        // The angle is counter times counteroffsetIn using the pre-increment value, exactly as in
        // Type1.
        double angle1 = (float)(counter_RisingRotatingRing1Type2++ * counteroffsetIn);

        double angle2 = (float)(counter_RisingRotatingRing2Type2++ * counteroffsetIn);
        double radius = System.Math.Sqrt((double)(jitteredVelocity * jitteredVelocity + heightOffset * heightOffset));

        // The height again reads the already-incremented counter modulo 7, giving offsets from 0.0
        // to 0.6 in 0.1 steps.
        ParticleSpellEffect_RisingRotatingRing1Type2.BasePos.Set(entityPosition.X + Math.Sin(angle1) * radius, entityPosition.Y + (float)(counter_RisingRotatingRing1Type2 % 7) * 0.1F, entityPosition.Z + Math.Cos(angle1) * radius);
        ParticleSpellEffect_RisingRotatingRing1Type2.QuantityModifier = quantityIn;
        ParticleSpellEffect_RisingRotatingRing1Type2.LifeLengthModifier = lifelengthIn;

        ParticleSpellEffect_RisingRotatingRing2Type2.BasePos.Set(entityPosition.X - Math.Sin(angle2) * radius, entityPosition.Y + (float)(counter_RisingRotatingRing2Type2 % 7) * 0.1F, entityPosition.Z - Math.Cos(angle2) * radius);
        ParticleSpellEffect_RisingRotatingRing2Type2.QuantityModifier = quantityIn;
        ParticleSpellEffect_RisingRotatingRing2Type2.LifeLengthModifier = lifelengthIn;


        // There is no gate, so each call emits both Type2 points.
        entityIn.World.SpawnParticles(ParticleSpellEffect_RisingRotatingRing1Type2);
        entityIn.World.SpawnParticles(ParticleSpellEffect_RisingRotatingRing2Type2);

    }

    /// <summary>
    /// Spawns one flat square of particles centered on the entity, with an upward velocity term, on
    /// every call.
    /// </summary>
    protected void GenerateAreaOfEffectType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_AreaOfEffect1Type1, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_AreaOfEffect1Type1, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_AreaOfEffect1Type1, vertexflagIn);

        // BasePos is one corner of a 1.5 by 1.5 square centered on the entity, at (X + 0.75, Z -
        // 0.75), level with the entity's Y.
        ParticleSpellEffect_AreaOfEffect1Type1.BasePos.Set(entityPosition.X + 0.75, entityPosition.Y, entityPosition.Z - 0.75);
        // Only Y gets a velocity term: the entity's current vertical motion plus one random value
        // in [0, 1) drawn per call. An entity at Motion.Y = -0.2 with a draw of 0.5 gives 0.3.
        ParticleSpellEffect_AreaOfEffect1Type1.AddVelocity.Set(0, (float)entityPosition.Motion.Y + (float)random.NextDouble(), 0);
        // AddPos reaches from the BasePos corner to the opposite corner, (X - 0.75, Z + 0.75). Its
        // Y extent of 0 keeps the spread flat.
        ParticleSpellEffect_AreaOfEffect1Type1.AddPos.Set(-1.5, 0, 1.5);
        ParticleSpellEffect_AreaOfEffect1Type1.QuantityModifier = quantityIn;
        ParticleSpellEffect_AreaOfEffect1Type1.LifeLengthModifier = lifelengthIn;

        entityIn.World.SpawnParticles(ParticleSpellEffect_AreaOfEffect1Type1);

    }

    /// <summary>
    /// Runs the same square, velocity and modifiers as GenerateAreaOfEffectType1 on the Type2
    /// property object.
    /// </summary>
    protected void GenerateAreaOfEffectType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_AreaOfEffect1Type2, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_AreaOfEffect1Type2, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_AreaOfEffect1Type2, vertexflagIn);

        ParticleSpellEffect_AreaOfEffect1Type2.BasePos.Set(entityPosition.X + 0.75, entityPosition.Y, entityPosition.Z - 0.75);
        // Vertical motion and one random draw in [0, 1) set the Y velocity term, as in Type1.
        ParticleSpellEffect_AreaOfEffect1Type2.AddVelocity.Set(0, (float)entityPosition.Motion.Y + (float)random.NextDouble(), 0);
        ParticleSpellEffect_AreaOfEffect1Type2.AddPos.Set(-1.5, 0, 1.5);
        ParticleSpellEffect_AreaOfEffect1Type2.QuantityModifier = quantityIn;
        ParticleSpellEffect_AreaOfEffect1Type2.LifeLengthModifier = lifelengthIn;

        entityIn.World.SpawnParticles(ParticleSpellEffect_AreaOfEffect1Type2);

    }

    /// <summary>
    /// Runs the same square, velocity and modifiers as GenerateAreaOfEffectType1 on the Type3
    /// property object.
    /// </summary>
    protected void GenerateAreaOfEffectType3(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_AreaOfEffect1Type3, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_AreaOfEffect1Type3, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_AreaOfEffect1Type3, vertexflagIn);

        // The square's corner sits at (X + 0.75, Z - 0.75) at the entity's Y, matching the other
        // area types.
        ParticleSpellEffect_AreaOfEffect1Type3.BasePos.Set(entityPosition.X + 0.75, entityPosition.Y, entityPosition.Z - 0.75);
        ParticleSpellEffect_AreaOfEffect1Type3.AddVelocity.Set(0, (float)entityPosition.Motion.Y + (float)random.NextDouble(), 0);
        ParticleSpellEffect_AreaOfEffect1Type3.AddPos.Set(-1.5, 0, 1.5);
        ParticleSpellEffect_AreaOfEffect1Type3.QuantityModifier = quantityIn;
        ParticleSpellEffect_AreaOfEffect1Type3.LifeLengthModifier = lifelengthIn;

        entityIn.World.SpawnParticles(ParticleSpellEffect_AreaOfEffect1Type3);

    }

    /// <summary>
    /// Uses the same square and velocity as the area effect methods, but lifts BasePos 0.5 above
    /// the entity's Y.
    /// </summary>
    protected void GenerateAreaOfEffectDownType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
    {
        EntityPos entityPosition = entityIn.Pos;
        System.Random random = entityIn.Api.World.Rand;

        SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_AreaOfEffectDown1Type1, colorIn);
        SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_AreaOfEffectDown1Type1, sizeIn);
        SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_AreaOfEffectDown1Type1, vertexflagIn);

        // The 0.5 lift applies only to Y; the square still spans X ± 0.75 and Z ± 0.75 around the
        // entity.
        ParticleSpellEffect_AreaOfEffectDown1Type1.BasePos.Set(entityPosition.X + 0.75, entityPosition.Y + 0.5f, entityPosition.Z - 0.75);
        // The entity's vertical motion plus one draw in [0, 1) sets the Y velocity term, so a draw
        // of 0.5 on a still entity gives 0.5.
        ParticleSpellEffect_AreaOfEffectDown1Type1.AddVelocity.Set(0, (float)entityPosition.Motion.Y + (float)random.NextDouble(), 0);
        ParticleSpellEffect_AreaOfEffectDown1Type1.AddPos.Set(-1.5, 0, 1.5);
        ParticleSpellEffect_AreaOfEffectDown1Type1.QuantityModifier = quantityIn;
        ParticleSpellEffect_AreaOfEffectDown1Type1.LifeLengthModifier = lifelengthIn;

        // This method spawns on every call, with no gate or counter involved.
        entityIn.World.SpawnParticles(ParticleSpellEffect_AreaOfEffectDown1Type1);

    }
}
