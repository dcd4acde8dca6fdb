/*
 * Places and spawns spell particle effects around a creature on each call, using effect objects
 * held as fields of this partial class. Every method takes the same path: it reads the creature's
 * position from entityIn.Pos, passes colour, size and render flag to the chosen effect through the
 * shared setter helpers, writes position, velocity, quantity and lifetime onto that same object,
 * then hands it to worldIn.SpawnParticles. The effect objects are reused, so anything a method
 * writes stays on the object until a later call overwrites it, and overloads that target the same
 * object see each other's leftover values. The ring methods keep per-ring counters across calls,
 * and each call advances a ring by one angular step, so the rings only move when called
 * repeatedly.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.API.Server;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Two effects share one colour, size and flag and sit on opposite sides of a horizontal
        /// circle around the creature's feet. Each call turns both by 0.1 radian, so a full turn
        /// takes about 63 calls (2π / 0.1 ≈ 62.8).
        /// </summary>
        protected void GenerateRotatingRingType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;

            // Both ring effects are styled from the same arguments before any position is set, so
            // the two halves always match in look.
            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_RotatingRing1Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_RotatingRing1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_RotatingRing1Type1, vertexflagIn);

            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_RotatingRing2Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_RotatingRing2Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_RotatingRing2Type1, vertexflagIn);

            // With these bounds the random terms are multiplied by zero, so the radius is fixed.
            // Changing addx or addy is what would make it vary from call to call.
            var minx = 0.7f;
            var addx = 0f;
            var miny = 0f;
            var addy = 0f;

            // Each line still draws a random number, but its value has no effect while the add
            // term is 0. rdx is always 0.7 and rdy is always 0.
            float rdx = minx + (float)random.NextDouble() * addx;
            float rdy = miny + (float)random.NextDouble() * addy;

            // The post-increment uses the counter's old value for the angle and stores the new one
            // for the next call. Example: counter 10 gives angle1 = 1.0 radian and leaves the counter
            // at 11.
            double angle1 = this.counter_RotatingRing1Type1++ * 0.1f;
            double angle2 = this.counter_RotatingRing2Type1++ * 0.1f;
            // Worked value: sqrt(0.7 * 0.7 + 0 * 0) = 0.7 blocks from the creature's centre.
            double distance = Math.Sqrt(rdx * rdx + rdy * rdy);
            // Sine drives X and cosine drives Z, which traces a circle in the horizontal plane. At
            // angle1 = 1.0 the offset is about (+0.589, 0, +0.378). Y stays at the creature's feet.
            this.ParticleSpellEffect_RotatingRing1Type1.BasePos.Set((pos.X + Math.Sin(angle1) * distance), pos.Y, pos.Z + Math.Cos(angle1) * distance);
            this.ParticleSpellEffect_RotatingRing1Type1.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_RotatingRing1Type1.LifeLengthModifier = lifelengthIn;

            // Subtracting the same offsets puts the second ring point-mirrored through the
            // creature whenever both counters hold equal values. Example at angle2 = 1.0: offset about
            // (-0.589, 0, -0.378).
            this.ParticleSpellEffect_RotatingRing2Type1.BasePos.Set((pos.X - Math.Sin(angle2) * distance), pos.Y, pos.Z - Math.Cos(angle2) * distance);
            this.ParticleSpellEffect_RotatingRing2Type1.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_RotatingRing2Type1.LifeLengthModifier = lifelengthIn;

            // oneSecAccum is shared by both flat ring methods, and it counts calls, not time.
            // Starting from 0, the first call makes it 1 and spawns nothing, and the second makes
            // it 2, resets it and spawns. Positions still advance on every call, so spawned rings
            // move 0.2 radian between bursts. Calls to Type1 and Type2 step the same counter, so
            // interleaving them changes which call spawns.
            if (++oneSecAccum > 1)
            {
                oneSecAccum = 0;
                // Both halves spawn together on the same call, which keeps them opposite each
                // other on screen.
                worldIn.SpawnParticles(ParticleSpellEffect_RotatingRing1Type1, null);
                worldIn.SpawnParticles(ParticleSpellEffect_RotatingRing2Type1, null);
            }
        }

        /// <summary>
        /// Same orbit, radius, step and shared spawn gate as the first ring method, but it drives
        /// the Type2 effect objects and their own pair of angle counters. Only the effects differ.
        /// </summary>
        protected void GenerateRotatingRingType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;

            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_RotatingRing1Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_RotatingRing1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_RotatingRing1Type2, vertexflagIn);

            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_RotatingRing2Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_RotatingRing2Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_RotatingRing2Type2, vertexflagIn);

            var minx = 0.7f;
            var addx = 0f;
            var miny = 0f;
            var addy = 0f;

            float rdx = minx + (float)random.NextDouble() * addx;
            float rdy = miny + (float)random.NextDouble() * addy;

            // These counters are separate from the Type1 ring counters, so the two ring styles
            // keep independent angles even though they share oneSecAccum.
            double angle1 = this.counter_RotatingRing1Type2++ * 0.1f;
            double angle2 = this.counter_RotatingRing2Type2++ * 0.1f;
            double distance = Math.Sqrt(rdx * rdx + rdy * rdy);
            this.ParticleSpellEffect_RotatingRing1Type2.BasePos.Set((pos.X + Math.Sin(angle1) * distance), pos.Y, pos.Z + Math.Cos(angle1) * distance);
            this.ParticleSpellEffect_RotatingRing1Type2.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_RotatingRing1Type2.LifeLengthModifier = lifelengthIn;

            this.ParticleSpellEffect_RotatingRing2Type2.BasePos.Set((pos.X - Math.Sin(angle2) * distance), pos.Y, pos.Z - Math.Cos(angle2) * distance);
            this.ParticleSpellEffect_RotatingRing2Type2.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_RotatingRing2Type2.LifeLengthModifier = lifelengthIn;

            // This is the same oneSecAccum that the Type1 ring uses, so a Type1 call can consume
            // or trigger this method's spawn turn.
            if (++oneSecAccum > 1)
            {
                oneSecAccum = 0;
                worldIn.SpawnParticles(ParticleSpellEffect_RotatingRing1Type2, null);
                worldIn.SpawnParticles(ParticleSpellEffect_RotatingRing2Type2, null);
            }
        }

        /// <summary>
        /// The same two mirrored orbiting points at radius 0.7, but each point also climbs in small
        /// steps and spawns on every call, with no shared gate. counteroffsetIn sets the angle step
        /// per call in radians, so 0.1 matches the flat rings and a larger value turns faster.
        /// </summary>
        protected void GenerateRotatingRingMoveUpType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, float counteroffsetIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;

            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_RisingRotatingRing1Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_RisingRotatingRing1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_RisingRotatingRing1Type1, vertexflagIn);

            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_RisingRotatingRing2Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_RisingRotatingRing2Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_RisingRotatingRing2Type1, vertexflagIn);

            // The same fixed-radius setup as the flat rings: the random draws are scaled by zero,
            // so the distance is again 0.7.
            var minx = 0.7f;
            var addx = 0f;
            var miny = 0f;
            var addy = 0f;

            float rdx = minx + (float)random.NextDouble() * addx;
            float rdy = miny + (float)random.NextDouble() * addy;

            // The angle uses the counter before its increment. The height on the next lines uses
            // the counter after it, so on one call the angle and the height come from neighbouring
            // counts.
            double b = this.counter_RisingRotatingRing1Type1++ * counteroffsetIn;
            double b2 = this.counter_RisingRotatingRing2Type1++ * counteroffsetIn;
            double distance = Math.Sqrt(rdx * rdx + rdy * rdy);
            // The height offset cycles through 0.1 steps from 0 to 0.6 and then drops back.
            // Example: counter 5 becomes 6 here, giving +0.6. The next call turns 6 into 7, and 7
            // % 7 gives 0, so that point returns to the feet.
            this.ParticleSpellEffect_RisingRotatingRing1Type1.BasePos.Set((pos.X + Math.Sin(b) * distance), pos.Y + this.counter_RisingRotatingRing1Type1 % 7f * 0.1f, pos.Z + Math.Cos(b) * distance);
            this.ParticleSpellEffect_RisingRotatingRing1Type1.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_RisingRotatingRing1Type1.LifeLengthModifier = lifelengthIn;

            // Mirrored horizontally like the flat ring, but it takes its height from its own
            // counter. The two points stay level only while both counters hold equal values.
            this.ParticleSpellEffect_RisingRotatingRing2Type1.BasePos.Set((pos.X - Math.Sin(b2) * distance), pos.Y + this.counter_RisingRotatingRing2Type1 % 7f * 0.1f, pos.Z - Math.Cos(b2) * distance);
            this.ParticleSpellEffect_RisingRotatingRing2Type1.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_RisingRotatingRing2Type1.LifeLengthModifier = lifelengthIn;

            // Unlike the flat rings, nothing gates these calls, so particles appear on every call.
            // The quantity argument is the only limit on density.
            worldIn.SpawnParticles(ParticleSpellEffect_RisingRotatingRing1Type1, null);
            worldIn.SpawnParticles(ParticleSpellEffect_RisingRotatingRing2Type1, null);

        }

        /// <summary>
        /// Identical rising spiral driven by the Type2 rising effects and their own counters. Its
        /// step count and climb are independent of the Type1 spiral.
        /// </summary>
        protected void GenerateRotatingRingMoveUpType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, float counteroffsetIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;

            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_RisingRotatingRing1Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_RisingRotatingRing1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_RisingRotatingRing1Type2, vertexflagIn);

            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_RisingRotatingRing2Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_RisingRotatingRing2Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_RisingRotatingRing2Type2, vertexflagIn);

            var minx = 0.7f;
            var addx = 0f;
            var miny = 0f;
            var addy = 0f;

            float rdx = minx + (float)random.NextDouble() * addx;
            float rdy = miny + (float)random.NextDouble() * addy;

            // Separate counters mean the Type1 and Type2 spirals can sit at different angles and
            // heights when both run at once.
            double b = this.counter_RisingRotatingRing1Type2++ * counteroffsetIn;
            double b2 = this.counter_RisingRotatingRing2Type2++ * counteroffsetIn;
            double distance = Math.Sqrt(rdx * rdx + rdy * rdy);
            // The same 0-to-0.6 step climb as the Type1 spiral. A counter value of 13 becomes 14,
            // and 14 % 7 = 0, so the point sits at foot level.
            this.ParticleSpellEffect_RisingRotatingRing1Type2.BasePos.Set((pos.X + Math.Sin(b) * distance), pos.Y + this.counter_RisingRotatingRing1Type2 % 7f * 0.1f, pos.Z + Math.Cos(b) * distance);
            this.ParticleSpellEffect_RisingRotatingRing1Type2.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_RisingRotatingRing1Type2.LifeLengthModifier = lifelengthIn;

            this.ParticleSpellEffect_RisingRotatingRing2Type2.BasePos.Set((pos.X - Math.Sin(b2) * distance), pos.Y + this.counter_RisingRotatingRing2Type2 % 7f * 0.1f, pos.Z - Math.Cos(b2) * distance);
            this.ParticleSpellEffect_RisingRotatingRing2Type2.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_RisingRotatingRing2Type2.LifeLengthModifier = lifelengthIn;

            worldIn.SpawnParticles(ParticleSpellEffect_RisingRotatingRing1Type2, null);
            worldIn.SpawnParticles(ParticleSpellEffect_RisingRotatingRing2Type2, null);

        }

        /// <summary>
        /// Scatters the Type1 area effect over a fixed square around the creature's feet and gives
        /// it an upward push. This overload never writes SizeEvolveModifier, so the object keeps
        /// whatever value the randomised overload last set.
        /// </summary>
        protected void GenerateAreaOfEffectType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;


            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_AreaOfEffect1Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_AreaOfEffect1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_AreaOfEffect1Type1, vertexflagIn);

            // The base corner is offset +0.75 in X and -0.75 in Z. Paired with the span on the
            // span line, this describes a 1.5-block square centred on the creature: X runs from
            // +0.75 down to -0.75, and Z from -0.75 up to +0.75.
            this.ParticleSpellEffect_AreaOfEffect1Type1.BasePos.Set(pos.X + 0.75, pos.Y, pos.Z - 0.75);
            // Vertical speed is the creature's own vertical motion plus a random 0 to 1, redrawn
            // on every call. Example: a creature falling at -0.1 with a draw of 0.4 gives 0.3.
            this.ParticleSpellEffect_AreaOfEffect1Type1.AddVelocity.Set(0, (float)pos.Motion.Y + (float)random.NextDouble(), 0);
            // The negative X span cancels the +0.75 X base and the positive Z span cancels the
            // -0.75 Z base. Changing one without the other moves the square off centre.
            this.ParticleSpellEffect_AreaOfEffect1Type1.AddPos.Set(-1.5, 0, 1.5);
            this.ParticleSpellEffect_AreaOfEffect1Type1.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_AreaOfEffect1Type1.LifeLengthModifier = lifelengthIn;
            // One call produces one spawn. Repeated calls each redraw the vertical speed, so each
            // burst rises a little differently.
            worldIn.SpawnParticles(ParticleSpellEffect_AreaOfEffect1Type1, null);
        }

        /// <summary>
        /// Same square, upward push and fixed colour as the Type1 area method, applied to the Type2
        /// area effect.
        /// </summary>
        protected void GenerateAreaOfEffectType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;


            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_AreaOfEffect1Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_AreaOfEffect1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_AreaOfEffect1Type2, vertexflagIn);

            // Identical 1.5-block square centred on the creature, built from a +0.75 / -0.75
            // corner and a -1.5 / +1.5 span.
            this.ParticleSpellEffect_AreaOfEffect1Type2.BasePos.Set(pos.X + 0.75, pos.Y, pos.Z - 0.75);
            this.ParticleSpellEffect_AreaOfEffect1Type2.AddVelocity.Set(0, (float)pos.Motion.Y + (float)random.NextDouble(), 0);
            this.ParticleSpellEffect_AreaOfEffect1Type2.AddPos.Set(-1.5, 0, 1.5);
            this.ParticleSpellEffect_AreaOfEffect1Type2.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_AreaOfEffect1Type2.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_AreaOfEffect1Type2, null);
        }

        /// <summary>
        /// Same square, upward push and fixed colour again, applied to the Type3 area effect. Like
        /// the other string-colour overloads, it leaves SizeEvolveModifier untouched.
        /// </summary>
        protected void GenerateAreaOfEffectType3(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;


            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_AreaOfEffect1Type3, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_AreaOfEffect1Type3, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_AreaOfEffect1Type3, vertexflagIn);

            // The same centred 1.5-block square as the other fixed area methods.
            this.ParticleSpellEffect_AreaOfEffect1Type3.BasePos.Set(pos.X + 0.75, pos.Y, pos.Z - 0.75);
            this.ParticleSpellEffect_AreaOfEffect1Type3.AddVelocity.Set(0, (float)pos.Motion.Y + (float)random.NextDouble(), 0);
            this.ParticleSpellEffect_AreaOfEffect1Type3.AddPos.Set(-1.5, 0, 1.5);
            this.ParticleSpellEffect_AreaOfEffect1Type3.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_AreaOfEffect1Type3.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_AreaOfEffect1Type3, null);
        }

        /// <summary>
        /// Overload of the Type1 area method that builds the colour from a base plus a random extra
        /// per channel, and takes the square's half-width and a size-evolve value as arguments. It
        /// writes the same effect object as the string overload, so the two overloads share
        /// position, colour and size-evolve state.
        /// </summary>
        protected void GenerateAreaOfEffectType1(IWorldAccessor worldIn, Entity entityIn, int redIn, int greenIn, int blueIn, int alphaIn, int rngredIn, int rnggreenIn, int rngblueIn, int rngalphaIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, float areaIn, float sizeevolveIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;


            // SetColor is not called here, so the string-based colour path is skipped and the four
            // channels below are written directly.
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_AreaOfEffect1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_AreaOfEffect1Type1, vertexflagIn);

            // Random.Next(n) returns 0 to n-1, so rngredIn is an exclusive upper bound on the
            // extra. Example: red 200 with rng 56 gives 200 to 255. A range of 0 gives no
            // variation, and a negative range makes Random.Next throw.
            this.ParticleSpellEffect_AreaOfEffect1Type1.RedColor = redIn + worldIn.Rand.Next(rngredIn);
            this.ParticleSpellEffect_AreaOfEffect1Type1.GreenColor = greenIn + worldIn.Rand.Next(rnggreenIn);
            this.ParticleSpellEffect_AreaOfEffect1Type1.BlueColor = blueIn + worldIn.Rand.Next(rngblueIn);
            // Each channel takes its own draw, so the tint varies between spawns as well as the
            // brightness. Nothing here clamps the sum, so a base of 250 with a range of 20 can
            // reach 269.
            this.ParticleSpellEffect_AreaOfEffect1Type1.AlphaColor = alphaIn + worldIn.Rand.Next(rngalphaIn);

            // The corner sits areaIn back in both X and Z. Example: areaIn 2 puts the corner at
            // (X-2, Z-2).
            this.ParticleSpellEffect_AreaOfEffect1Type1.BasePos.Set(pos.X - areaIn, pos.Y, pos.Z - areaIn);
            this.ParticleSpellEffect_AreaOfEffect1Type1.AddVelocity.Set(0, (float)pos.Motion.Y + (float)random.NextDouble(), 0);
            // The span is twice the half-width, so with the corner above the square runs from
            // -areaIn to +areaIn around the creature. Example: areaIn 2 covers a 4 by 4 block
            // square centred on it.
            this.ParticleSpellEffect_AreaOfEffect1Type1.AddPos.Set(areaIn * 2, 0, areaIn * 2);
            this.ParticleSpellEffect_AreaOfEffect1Type1.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_AreaOfEffect1Type1.LifeLengthModifier = lifelengthIn;
            // This value stays on the shared object after the call, and the string overload never
            // clears it.
            this.ParticleSpellEffect_AreaOfEffect1Type1.SizeEvolveModifier = sizeevolveIn;
            worldIn.SpawnParticles(ParticleSpellEffect_AreaOfEffect1Type1, null);
        }

        /// <summary>
        /// Randomised-colour, variable-area overload for the Type2 area effect. It behaves the same
        /// as the Type1 overload and shares its object with the string-colour Type2 method.
        /// </summary>
        protected void GenerateAreaOfEffectType2(IWorldAccessor worldIn, Entity entityIn, int redIn, int greenIn, int blueIn, int alphaIn, int rngredIn, int rnggreenIn, int rngblueIn, int rngalphaIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, float areaIn, float sizeevolveIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;


            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_AreaOfEffect1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_AreaOfEffect1Type2, vertexflagIn);

            // Each channel is its base plus 0 to rng-1. Ranges of 0 give the exact base colour,
            // and negative ranges throw.
            this.ParticleSpellEffect_AreaOfEffect1Type2.RedColor = redIn + worldIn.Rand.Next(rngredIn);
            this.ParticleSpellEffect_AreaOfEffect1Type2.GreenColor = greenIn + worldIn.Rand.Next(rnggreenIn);
            this.ParticleSpellEffect_AreaOfEffect1Type2.BlueColor = blueIn + worldIn.Rand.Next(rngblueIn);
            this.ParticleSpellEffect_AreaOfEffect1Type2.AlphaColor = alphaIn + worldIn.Rand.Next(rngalphaIn);

            this.ParticleSpellEffect_AreaOfEffect1Type2.BasePos.Set(pos.X - areaIn, pos.Y, pos.Z - areaIn);
            this.ParticleSpellEffect_AreaOfEffect1Type2.AddVelocity.Set(0, (float)pos.Motion.Y + (float)random.NextDouble(), 0);
            this.ParticleSpellEffect_AreaOfEffect1Type2.AddPos.Set(areaIn * 2, 0, areaIn * 2);
            this.ParticleSpellEffect_AreaOfEffect1Type2.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_AreaOfEffect1Type2.LifeLengthModifier = lifelengthIn;
            this.ParticleSpellEffect_AreaOfEffect1Type2.SizeEvolveModifier = sizeevolveIn;
            worldIn.SpawnParticles(ParticleSpellEffect_AreaOfEffect1Type2, null);
        }

        /// <summary>
        /// Randomised-colour, variable-area overload for the Type3 area effect, sharing its object
        /// and leftover values with the string-colour Type3 method.
        /// </summary>
        protected void GenerateAreaOfEffectType3(IWorldAccessor worldIn, Entity entityIn, int redIn, int greenIn, int blueIn, int alphaIn, int rngredIn, int rnggreenIn, int rngblueIn, int rngalphaIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, float areaIn, float sizeevolveIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;


            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_AreaOfEffect1Type3, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_AreaOfEffect1Type3, vertexflagIn);

            // Same per-channel draw as the other randomised overloads. Example: blue 100 with rng
            // 1 always gives exactly 100, because Next(1) returns 0.
            this.ParticleSpellEffect_AreaOfEffect1Type3.RedColor = redIn + worldIn.Rand.Next(rngredIn);
            this.ParticleSpellEffect_AreaOfEffect1Type3.GreenColor = greenIn + worldIn.Rand.Next(rnggreenIn);
            this.ParticleSpellEffect_AreaOfEffect1Type3.BlueColor = blueIn + worldIn.Rand.Next(rngblueIn);
            this.ParticleSpellEffect_AreaOfEffect1Type3.AlphaColor = alphaIn + worldIn.Rand.Next(rngalphaIn);

            this.ParticleSpellEffect_AreaOfEffect1Type3.BasePos.Set(pos.X - areaIn, pos.Y, pos.Z - areaIn);
            this.ParticleSpellEffect_AreaOfEffect1Type3.AddVelocity.Set(0, (float)pos.Motion.Y + (float)random.NextDouble(), 0);
            this.ParticleSpellEffect_AreaOfEffect1Type3.AddPos.Set(areaIn * 2, 0, areaIn * 2);
            this.ParticleSpellEffect_AreaOfEffect1Type3.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_AreaOfEffect1Type3.LifeLengthModifier = lifelengthIn;
            this.ParticleSpellEffect_AreaOfEffect1Type3.SizeEvolveModifier = sizeevolveIn;
            worldIn.SpawnParticles(ParticleSpellEffect_AreaOfEffect1Type3, null);
        }

        /// <summary>
        /// Same centred 1.5-block square and vertical push as the fixed area methods, but the
        /// particles start half a block above the creature's feet and use the AreaOfEffectDown
        /// Type1 effect.
        /// </summary>
        protected void GenerateAreaOfEffectDownType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;


            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_AreaOfEffectDown1Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_AreaOfEffectDown1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_AreaOfEffectDown1Type1, vertexflagIn);

            // Only the +0.5 in Y differs from the fixed area base. The X and Z corner still pairs
            // with the span to centre the square.
            this.ParticleSpellEffect_AreaOfEffectDown1Type1.BasePos.Set(pos.X + 0.75, pos.Y + 0.5, pos.Z - 0.75);
            // The vertical term is the creature's vertical motion plus 0 to 1, as in the area
            // methods. Any downward motion in this effect has to come from the creature falling or
            // from the effect object's own settings.
            this.ParticleSpellEffect_AreaOfEffectDown1Type1.AddVelocity.Set(0, (float)pos.Motion.Y + (float)random.NextDouble(), 0);
            this.ParticleSpellEffect_AreaOfEffectDown1Type1.AddPos.Set(-1.5, 0, 1.5);
            this.ParticleSpellEffect_AreaOfEffectDown1Type1.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_AreaOfEffectDown1Type1.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_AreaOfEffectDown1Type1, null);
        }

        /// <summary>
        /// Same raised, centred square as the Down Type1 method, applied to the Down Type2 effect.
        /// </summary>
        protected void GenerateAreaOfEffectDownType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;


            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_AreaOfEffectDown1Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_AreaOfEffectDown1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_AreaOfEffectDown1Type2, vertexflagIn);

            // Starts half a block up and covers the same 1.5-block square as the other Down
            // methods.
            this.ParticleSpellEffect_AreaOfEffectDown1Type2.BasePos.Set(pos.X + 0.75, pos.Y + 0.5, pos.Z - 0.75);
            this.ParticleSpellEffect_AreaOfEffectDown1Type2.AddVelocity.Set(0, (float)pos.Motion.Y + (float)random.NextDouble(), 0);
            this.ParticleSpellEffect_AreaOfEffectDown1Type2.AddPos.Set(-1.5, 0, 1.5);
            this.ParticleSpellEffect_AreaOfEffectDown1Type2.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_AreaOfEffectDown1Type2.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_AreaOfEffectDown1Type2, null);
        }

        /// <summary>
        /// Same raised square and vertical push again, applied to the Down Type3 effect.
        /// </summary>
        protected void GenerateAreaOfEffectDownType3(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;


            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_AreaOfEffectDown1Type3, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_AreaOfEffectDown1Type3, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_AreaOfEffectDown1Type3, vertexflagIn);

            this.ParticleSpellEffect_AreaOfEffectDown1Type3.BasePos.Set(pos.X + 0.75, pos.Y + 0.5, pos.Z - 0.75);
            this.ParticleSpellEffect_AreaOfEffectDown1Type3.AddVelocity.Set(0, (float)pos.Motion.Y + (float)random.NextDouble(), 0);
            this.ParticleSpellEffect_AreaOfEffectDown1Type3.AddPos.Set(-1.5, 0, 1.5);
            this.ParticleSpellEffect_AreaOfEffectDown1Type3.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_AreaOfEffectDown1Type3.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_AreaOfEffectDown1Type3, null);
        }

        /// <summary>
        /// Spawns the Type1 burst at a single point at the creature's position, with a velocity
        /// that follows the creature's movement. It uses no random values of its own.
        /// </summary>
        protected void GenerateBottomBurstType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;


            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_Burst1Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_Burst1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_Burst1Type1, vertexflagIn);

            // The spawn point is the creature's own position with no offset, so the burst starts
            // at its feet.
            this.ParticleSpellEffect_Burst1Type1.BasePos.Set(pos.X, pos.Y, pos.Z);
            // Horizontal motion is scaled by 20 while vertical motion is passed unscaled, so the
            // burst trails mostly sideways. Example: motion X 0.05 gives an X velocity of 1.0. A
            // standing creature gives zero added velocity.
            this.ParticleSpellEffect_Burst1Type1.AddVelocity.Set((float)pos.Motion.X * 20.0F, (float)pos.Motion.Y, (float)pos.Motion.Z * 20.0F);
            // A zero span collapses the spawn area to a point. It also clears any span left on
            // this reused object by an earlier call.
            this.ParticleSpellEffect_Burst1Type1.AddPos.Set(0, 0, 0);
            this.ParticleSpellEffect_Burst1Type1.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_Burst1Type1.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_Burst1Type1, null);
        }

        /// <summary>
        /// Same point burst and movement-scaled velocity as the Type1 burst, applied to the Type2
        /// burst effect.
        /// </summary>
        protected void GenerateBottomBurstType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            var pos = entityIn.Pos;
            var random = worldIn.Rand;


            SetColor_ParticleSpellEffectCustom(worldIn, this.ParticleSpellEffect_Burst1Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(this.ParticleSpellEffect_Burst1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(this.ParticleSpellEffect_Burst1Type2, vertexflagIn);

            this.ParticleSpellEffect_Burst1Type2.BasePos.Set(pos.X, pos.Y, pos.Z);
            // X and Z are multiplied by 20 and Y is not, matching the Type1 burst. Example: motion
            // (0, -0.08, 0.1) gives (0, -0.08, 2.0).
            this.ParticleSpellEffect_Burst1Type2.AddVelocity.Set((float)pos.Motion.X * 20.0F, (float)pos.Motion.Y, (float)pos.Motion.Z * 20.0F);
            this.ParticleSpellEffect_Burst1Type2.AddPos.Set(0, 0, 0);
            this.ParticleSpellEffect_Burst1Type2.QuantityModifier = quantityIn;
            this.ParticleSpellEffect_Burst1Type2.LifeLengthModifier = lifelengthIn;
            worldIn.SpawnParticles(ParticleSpellEffect_Burst1Type2, null);
        }
    }
}
