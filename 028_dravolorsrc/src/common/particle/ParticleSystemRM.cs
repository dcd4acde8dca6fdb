/*
 * Builds and spawns client-side particle effects around block positions: an orbiting ritual ring,
 * an inward barrier pulse, a rising swirl column, and smoke and mote emissions for a furnace and a
 * brazier. Every method spawns nothing when the world is the server side, so callers can invoke
 * them from shared code. The ritual method configures two ring emitters held on the class
 * instance. It also advances an instance counter each time it fires, so repeated calls walk the
 * spawn point around a circle. The other methods each build one AdvancedParticleProperties per
 * call and reuse it across a short loop, rewriting its base position and velocity before every
 * manager.Spawn. Colours are either drawn at random per call or passed in as RGB plus alpha, then
 * converted to HSV because the properties take HsvaColor.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.client.particle.spelleffect.buff;
using dravolor.src.client.particle;

namespace dravolor.src.common.particle;

public partial class ParticleSystemRM
{

    /// <summary>
    /// Spawns particles around a block position like an orbital or electron effect
    /// </summary>
    public void SpawnParticleRitualSpellCompletionEffects(IWorldAccessor worldIn, BlockPos posIn, string selectedspellIn, bool final, float distIn, bool reverseIn)
    {
        //Spawning on client side only to prevent huge cpu use on server side and huge amounts of lag... particles would also be out of sync between client and server...
        if (worldIn.Side.IsServer())
        {

        }
        else
        {
            //*********************
            //***Ring1Type1 Vars****
            //*********************
            //Set particle size
            float NumberRing1Type1_SetSizeParticle = 0.75f;
            //Set vertex flags
            int NumberRing1Type1_SetVertexParticle = 100;
            //Set particle quantity modifier
            float NumberRing1Type1_SetQuantityModifier = 1f;
            //Set particle lifelength modifier
            float NumberRing1Type1_SetLifeLengthModifier = 0.25f;


            //*********************
            //***Ring1Type2 Vars****
            //*********************
            //Set particle size
            float NumberRing1Type2_SetSizeParticle = 0.75f;
            //Set vertex flags
            int NumberRing1Type2_SetVertexParticle = 100;

            // Horizontal centre of the block at its base height; the ring is placed in the XZ
            // plane at this Y, with no vertical offset.
            var posVec = posIn.ToVec3f().AddCopy(0.5f, 0f, 0.5f);

            //Randomly spawn new ritual spell completion effects
            if (final || worldIn.Rand.NextDouble() > 0.80)
            {
                // This branch runs on every final call and otherwise only when NextDouble exceeds
                // 0.80, so about one non-final call in five spawns anything. On the other calls
                // the shared rotation counter does not advance either.
                var random = worldIn.Rand;


                // Ring1Type1: Spell color
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.RedColor = 130 + worldIn.Rand.Next(125);
                // Each colour channel is 130 + Next(125), and Next's upper bound is exclusive, so
                // every channel falls in 130 to 254.
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.GreenColor = 130 + worldIn.Rand.Next(125);
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.BlueColor = 130 + worldIn.Rand.Next(125);
                // Alpha is 220 + Next(35), giving 220 to 254.
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.AlphaColor = 220 + worldIn.Rand.Next(35);

                // Ring1Type2: Spell color
                ParticleSpellEffectRitualCustomRing_SolidRing1Type2.RedColor = 130 + worldIn.Rand.Next(125);
                // The second ring makes its own four draws, so its colour is independent of the
                // first ring's on each firing.
                ParticleSpellEffectRitualCustomRing_SolidRing1Type2.GreenColor = 130 + worldIn.Rand.Next(125);
                ParticleSpellEffectRitualCustomRing_SolidRing1Type2.BlueColor = 130 + worldIn.Rand.Next(125);
                ParticleSpellEffectRitualCustomRing_SolidRing1Type2.AlphaColor = 220 + worldIn.Rand.Next(35);

                // Ring1Type1: Set particle size and vertex flags
                SetSize_ParticleSpellEffectCustom(ParticleSpellEffectRitualCustomRing_SolidRing1Type1, NumberRing1Type1_SetSizeParticle);
                SetVertexFlag_ParticleSpellEffect(ParticleSpellEffectRitualCustomRing_SolidRing1Type1, NumberRing1Type1_SetVertexParticle);

                // Ring1Type2: Set particle size and vertex flags
                SetSize_ParticleSpellEffectCustom(ParticleSpellEffectRitualCustomRing_SolidRing1Type2, NumberRing1Type2_SetSizeParticle);
                SetVertexFlag_ParticleSpellEffect(ParticleSpellEffectRitualCustomRing_SolidRing1Type2, NumberRing1Type2_SetVertexParticle);

                var distanceVariable = distIn;
                // Base orbit radius is 0.7 plus the caller's distance, so distIn = 0.3 puts the
                // ring 1.0 block from the centre.
                var distanceFormula = 0.7f + distanceVariable;
                // All three offset ranges are 0, so the random terms below contribute nothing and
                // the radius is exactly distanceFormula; raising any of them adds per-spawn
                // jitter.
                var NumberUpToPlusMinusOffsetX = 0f;
                var NumberUpToPlusMinusOffsetZ = 0f;
                var NumberUpToPlusMinusOffsetDist = 0f;
                
                // Random distance variation
                var SetParticleDist = distanceFormula + (float)random.NextDouble() * NumberUpToPlusMinusOffsetX;
                // This is the second leg of the radius; with both offsets at zero it is 0, which
                // reduces the hypotenuse below to |distanceFormula|.
                var SetParticleDistZ = NumberUpToPlusMinusOffsetZ + (float)random.NextDouble() * NumberUpToPlusMinusOffsetDist;

                // Calculate orbital angle (counter-clockwise)
                var SetAngleRing1Type1 = counter_RotatingRing1Type1++ * 0.1f;

                // The forward angle above has already advanced the instance counter by one, at 0.1
                // radian per step, which is about 63 spawning calls per full circle. Taking this
                // branch advances it again, so in reverse the counter moves by two per call and
                // the negated angle steps by 0.2 radian. The counter lives on the instance, so
                // every caller using the same object shares one orbit phase.
                if (reverseIn)
                {
                    //Sets reversed orbital angle (clockwise)
                    SetAngleRing1Type1 = -(counter_RotatingRing1Type1++ * 0.1f);
                }

                // Orbit radius is the length of the (dist, distZ) pair; for example, distIn 0.3
                // gives sqrt(1.0² + 0²) = 1.0. Sin drives X and Cos drives Z below, so angle 0
                // sits at +Z from the centre and angle π/2 at +X.
                var SetAngleDiameter = Math.Sqrt(SetParticleDist * SetParticleDist + SetParticleDistZ * SetParticleDistZ);



                // Ring1Type1: Set new particle spawn position
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.BasePos.Set(
                    posVec.X + Math.Sin(SetAngleRing1Type1) * SetAngleDiameter,
                    posVec.Y,
                    posVec.Z + Math.Cos(SetAngleRing1Type1) * SetAngleDiameter
                );

                // Ring1Type1: Set quantity modifier
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.QuantityModifier = NumberRing1Type1_SetQuantityModifier;
                // Ring1Type1: Set lifelength modifier
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.LifeLengthModifier = NumberRing1Type1_SetLifeLengthModifier;

                // Ring1Type1: Set gravity drift
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.GravityEffectModifier = -1.5f;
     
                // Ring1Type1: Set size evolution
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.SizeEvolveModifier = -0.20f;
      
                //---------Apply Vertex Flags to particles---------

                // Ring1Type1: Set Vertex Flag
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.VertexFlagsModifier = 250;

                // Ring1Type2: Set Vertex Flag
                ParticleSpellEffectRitualCustomRing_SolidRing1Type2.VertexFlagsModifier = 250;

                // Ring1Type2: Set new particle spawn position, opposite Ring1Type1 on the orbit
                ParticleSpellEffectRitualCustomRing_SolidRing1Type2.BasePos.Set(
                    posVec.X + Math.Sin(SetAngleRing1Type1 + Math.PI) * SetAngleDiameter,
                    posVec.Y,
                    posVec.Z + Math.Cos(SetAngleRing1Type1 + Math.PI) * SetAngleDiameter
                );

                // Spawn Particles
                worldIn.SpawnParticles(ParticleSpellEffectRitualCustomRing_SolidRing1Type1);
                worldIn.SpawnParticles(ParticleSpellEffectRitualCustomRing_SolidRing1Type2);
            }

        }
    }

    /// <summary>
    /// Spawns barrier particles for TestBarrier
    /// </summary>
    /// <param name="manager">The particle manager</param>
    /// <param name="worldIn">The world accessor</param>
    /// <param name="posIn">The block position</param>
    /// <param name="final">Whether this is the final particle spawn</param>
    public void SpawnParticleTestBarrier(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final)
    {
        // Spawning on client side only to prevent huge cpu use on server side
        if (worldIn.Side.IsServer())
        {

        }
        else
        {
            // Centre of the block volume; both the spawn shell and the inward target are measured
            // from it.
            var posVec = new Vec3d(posIn.X + 0.5, posIn.Y + 0.5, posIn.Z + 0.5);

            // Color variables
            var colorRedInHsv = 0;
            var colorGreenInHsv = 0; 
            var colorBlueInHsv = 0;
            var colorAlphaInHsv = 0;

            // Random colors
            colorRedInHsv = 30 + worldIn.Api.World.Rand.Next(25);
            // Channels are drawn from fixed bands, with red 30–54, green 170–194 and blue 200–224.
            // They are drawn once per call, so all ten particles of one pulse share a colour.
            colorGreenInHsv = 170 + worldIn.Api.World.Rand.Next(25);
            colorBlueInHsv = 200 + worldIn.Api.World.Rand.Next(25);
            // Alpha is 220 to 254 and bypasses the HSV conversion.
            colorAlphaInHsv = 220 + worldIn.Api.World.Rand.Next(35);

            // RgbToHsvInts returns hue, saturation and value as an int array read by index below;
            // alpha is supplied separately because the conversion takes only three channels.
            int[] hsvColor = ColorUtil.RgbToHsvInts(colorRedInHsv, colorGreenInHsv, colorBlueInHsv);

            // Create particle properties for barrier effect
            AdvancedParticleProperties BarrierParticles = new AdvancedParticleProperties();
            // Zero variance on every channel fixes the colour exactly for each spawned particle.
            BarrierParticles.HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsvColor[0], 0), // Hue
                NatFloat.createUniform(hsvColor[1], 0), // Saturation
                NatFloat.createUniform(hsvColor[2], 0), // Value
                NatFloat.createUniform(colorAlphaInHsv, 0) // Alpha
            };

            // Particle properties for inward movement
            BarrierParticles.Quantity = NatFloat.createUniform(1, 0); // Number of particles
            // Curves are in X, Y, Z order, and the same negative quadratic curve on all three axes
            // slows the particle equally whichever way it is heading.
            BarrierParticles.VelocityEvolve = new EvolvingNatFloat[] { //Speed evolution of particles
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f) };
            // createUniform(avg, var) spans avg ± var, so sizes range from 0.1 to 0.3.
            BarrierParticles.Size = NatFloat.createUniform(0.2f, 0.1f); // Size of particles
            BarrierParticles.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f); // Shrink over time
            BarrierParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f); // Fade out
            BarrierParticles.GravityEffect = NatFloat.createUniform(0, 0); // No gravity
            // Lifetimes range from 0.7 to 1.3.
            BarrierParticles.LifeLength = NatFloat.createUniform(1, 0.3f);
            BarrierParticles.ParticleModel = EnumParticleModel.Quad; // Quad model
            BarrierParticles.DieInAir = false;
            BarrierParticles.DieInLiquid = false;
            BarrierParticles.SelfPropelled = true;
            BarrierParticles.VertexFlags = 250; // Vertex flags

            // Spawn particles in a spherical radius
            for (int i = 0; i < 10; i++)
            {
                // Generate random direction from center
                Vec3f direction = new Vec3f(
                    (float)(worldIn.Rand.NextDouble() - 0.5),
                    (float)(worldIn.Rand.NextDouble() - 0.5),
                    (float)(worldIn.Rand.NextDouble() - 0.5)
                ).Normalize();

                // Spawn radius
                float spawnRadius = 0.6f;

                // Calculate spawn position at spawnRadius distance away from center
                Vec3d spawnPosition = posVec.AddCopy(
                    direction.X * spawnRadius,
                    direction.Y * spawnRadius,
                    direction.Z * spawnRadius
                );

                // Calculate velocity pointing inward toward center
                Vec3f inwardDirection = new Vec3f(
                    (float)(posVec.X - spawnPosition.X),
                    (float)(posVec.Y - spawnPosition.Y),
                    (float)(posVec.Z - spawnPosition.Z)
                ).Normalize();

                // Speed is drawn per particle from 0.3 to 0.5, so the ten particles of one pulse
                // reach the centre at slightly different times.
                float velocityMagnitude = 0.3f + 0.2f * (float)worldIn.Rand.NextDouble();
                // The spawn point is exactly direction × 0.6 from the centre, so inwardDirection
                // equals the negated direction; scaling it gives this particle's velocity.
                Vec3f velocity = inwardDirection * velocityMagnitude;

                // Set particle position and velocity
                BarrierParticles.basePos.Set(spawnPosition.X, spawnPosition.Y, spawnPosition.Z);
                // Position and velocity are replaced on the one properties object each iteration
                // before Spawn, so each call to Spawn sees this particle's own values. Moving
                // Spawn above these assignments would reuse the previous iteration's position and
                // heading.
                BarrierParticles.Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(velocity.X, 0),
                    NatFloat.createUniform(velocity.Y, 0),
                    NatFloat.createUniform(velocity.Z, 0)
                };

                // Terrain collision is off, so particles pass through the block they converge on.
                BarrierParticles.TerrainCollision = false;

                // Spawn the particle
                manager.Spawn(BarrierParticles);
            }
        }
    }

    /// <summary>
    /// Spawns tornado particles for TestTornado
    /// </summary>
    /// <param name="manager">The particle manager</param>
    /// <param name="worldIn">The world accessor</param>
    /// <param name="posIn">The block position</param>
    /// <param name="final">Whether this is the final particle spawn</param>
    public void SpawnParticleTestTornado(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final)
    {
        // Spawning on client side only to prevent huge cpu use on server side
        if (worldIn.Side.IsServer())
        {

        }
        else
        {
            // Block centre; only its X and Z place the particles, while its Y feeds the upward
            // direction below.
            var posVec = new Vec3d(posIn.X + 0.5, posIn.Y + 0.5, posIn.Z + 0.5);
            // Spawn height is 0.75 above the block base, which is 0.25 above posVec.Y.
            float startingOffsetY = posIn.Y + 0.75f;

            // Color variables
            var colorRedInHsv = 0;
            var colorGreenInHsv = 0; 
            var colorBlueInHsv = 0;
            var colorAlphaInHsv = 0;

            // Random colors
            colorRedInHsv = 30 + worldIn.Api.World.Rand.Next(25);
            // Colour uses the same bands as the barrier and is drawn once per call, so the ten
            // particles share a colour.
            colorGreenInHsv = 170 + worldIn.Api.World.Rand.Next(25);
            colorBlueInHsv = 200 + worldIn.Api.World.Rand.Next(25);
            colorAlphaInHsv = 220 + worldIn.Api.World.Rand.Next(35);

            int[] hsvColor = ColorUtil.RgbToHsvInts(colorRedInHsv, colorGreenInHsv, colorBlueInHsv);

            // Create particle properties for tornado effect
            AdvancedParticleProperties TornadoParticles = new AdvancedParticleProperties();
            TornadoParticles.HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsvColor[0], 0), // Hue
                NatFloat.createUniform(hsvColor[1], 0), // Saturation
                NatFloat.createUniform(hsvColor[2], 0), // Value
                NatFloat.createUniform(colorAlphaInHsv, 0) // Alpha
            };

            // Each Spawn produces one particle, and the loop supplies ten per call.
            TornadoParticles.Quantity = NatFloat.createUniform(1, 0);
            TornadoParticles.Size = NatFloat.createUniform(0.2f, 0.1f);
            TornadoParticles.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f);
            TornadoParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f);
            TornadoParticles.GravityEffect = NatFloat.createUniform(0, 0);
            // This 1 ± 0.3 lifetime is replaced by a fixed 0.5 inside the loop before any particle
            // is spawned.
            TornadoParticles.LifeLength = NatFloat.createUniform(1, 0.3f);
            TornadoParticles.ParticleModel = EnumParticleModel.Quad;
            TornadoParticles.DieInAir = false;
            TornadoParticles.DieInLiquid = false;
            TornadoParticles.SelfPropelled = true;
            TornadoParticles.VertexFlags = 250;

            // Spawn particles in a circular radius around the block at 0.75f height
            for (int i = 0; i < 10; i++)
            {
                // Random angle around the circle (0 to 2π)
                double angle = worldIn.Rand.NextDouble() * Math.PI * 2;

                // Radius (scalar 0.3f)
                double scalar = 0.3f;
                // The spawn point lies on a circle of radius 0.3 around the block centre at a
                // uniformly random angle; for example, angle π/2 gives offsets (0, 0.3).
                float radiusX = (float)(Math.Cos(angle) * scalar);
                float radiusZ = (float)(Math.Sin(angle) * scalar);

                // Calculate spawn position at low height around circular area
                Vec3d spawnPosition = new Vec3d(
                    posVec.X + radiusX,
                    startingOffsetY,
                    posVec.Z + radiusZ
                );

                // Calculate velocity pointing upward
                Vec3f upwardDirection = new Vec3f(
                    0,
                    Math.Abs((float)(posVec.Y - startingOffsetY)),
                    0
                ).Normalize();

                // The upward vector is |posVec.Y − startingOffsetY| = 0.25 on Y only and
                // normalises to (0, 1, 0), so this 0.4 to 0.7 magnitude is the entire vertical
                // speed.
                float velocityMagnitude = 0.4f + 0.3f * (float)worldIn.Rand.NextDouble();
                Vec3f upwardVelocity = upwardDirection * velocityMagnitude;

                // Add tangential velocity for swirling effect
                Vec3f radialDirection = new Vec3f(
                    (float)(-Math.Sin(angle)),
                    0,
                    (float)(Math.Cos(angle))
                ).Normalize() * 0.5f;

                // Adds a horizontal part of length 0.5 along (−sin, cos), which is perpendicular
                // to the spawn offset (cos, sin). Every particle therefore circles in the same
                // rotational sense while rising; for example, angle 0 spawns at +X and moves
                // toward +Z.
                upwardVelocity += radialDirection;

                // Set particle position and velocity
                TornadoParticles.basePos.Set(spawnPosition.X, spawnPosition.Y, spawnPosition.Z);
                // Zero variance on each axis makes every particle's velocity exactly the computed
                // vector.
                TornadoParticles.Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(upwardVelocity.X, 0),
                    NatFloat.createUniform(upwardVelocity.Y, 0),
                    NatFloat.createUniform(upwardVelocity.Z, 0)
                };
                // Rewritten each pass with the same value set before the loop.
                TornadoParticles.SelfPropelled = true;
                // A fixed 0.5 lifetime with no variance overrides the 1 ± 0.3 set before the loop.
                TornadoParticles.LifeLength = NatFloat.createUniform(0.5f, 0);
                TornadoParticles.TerrainCollision = false;

                // Spawn the particle
                manager.Spawn(TornadoParticles);
            }
        }
    }

    /// <summary>
    /// Spawns idle particles for the Arclight Furnace
    /// </summary>
    /// <param name="manager">The particle manager</param>
    /// <param name="worldIn">The world accessor</param>
    /// <param name="posIn">The block position</param>
    /// <param name="rIn">Red color component</param>
    /// <param name="gIn">Green color component</param>
    /// <param name="bIn">Blue color component</param>
    /// <param name="aIn">Alpha color component</param>
    public void SpawnParticleArclightFurnaceIdle(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
    {
        // Spawning on client side only to prevent huge cpu use on server side
        if (worldIn.Side.IsServer())
        {
            // Returns before any allocation, so nothing below runs on the server.
            return;
        }

        // Center position slightly above the block (smokestack area)
        var posVec = new Vec3d(posIn.X + 0.5, posIn.Y + 0.66, posIn.Z + 0.5);

        // Spawn radius - narrow at top of smokestack
        float spawnRadius = 0.38f;

        // RGBA color
        int colorRedInHsv = rIn;
        // The caller's channels go straight into the conversion and the alpha slot with no
        // clamping, on the same 0–255 scale as the random picks in the other methods.
        int colorGreenInHsv = gIn;
        int colorBlueInHsv = bIn;
        int colorAlphaInHsv = aIn;

        int[] hsvColor = ColorUtil.RgbToHsvInts(colorRedInHsv, colorGreenInHsv, colorBlueInHsv);

        // Create particle properties for arclight furnace idle effect
        // Normal rising smoke that spreads outward when hitting top
        AdvancedParticleProperties IdleSmokeParticles = new AdvancedParticleProperties();
        IdleSmokeParticles.HsvaColor = new NatFloat[]
        {
            NatFloat.createUniform(hsvColor[0], 0), // Hue
            NatFloat.createUniform(hsvColor[1], 0), // Saturation
            NatFloat.createUniform(hsvColor[2], 0), // Value
            NatFloat.createUniform(colorAlphaInHsv, 0) // Alpha
        };

        // Particle properties for smoke rising and spreading
        IdleSmokeParticles.Quantity = NatFloat.createUniform(1, 0); // Number of particles
        // Curves are in X, Y, Z order: a small negative quadratic on both horizontals and a
        // positive linear curve on Y.
        IdleSmokeParticles.VelocityEvolve = new EvolvingNatFloat[] { 
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f), // Spread out
            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f), // Rise upward
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f) // Spread out
        };
        // Sizes range from 0.2 to 0.5.
        IdleSmokeParticles.Size = NatFloat.createUniform(0.35f, 0.15f); // Size of particles
        IdleSmokeParticles.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3f); // Shrink over time
        IdleSmokeParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f); // Fade out
        // Lifetimes range from 0.2 to 0.4, so each puff is brief.
        IdleSmokeParticles.LifeLength = NatFloat.createUniform(0.3f, 0.1f);
        IdleSmokeParticles.GravityEffect = NatFloat.createUniform(0, 0); // No gravity
        IdleSmokeParticles.DieInAir = false; // Don't die in air immediately - let them rise
        IdleSmokeParticles.DieInLiquid = false;
        IdleSmokeParticles.SelfPropelled = true;
        IdleSmokeParticles.ParticleModel = EnumParticleModel.Quad;
        IdleSmokeParticles.VertexFlags = 250; // Vertex flags
        IdleSmokeParticles.TerrainCollision = false; // Allow particles to go through blocks

        // Spawn particles in a circular radius
        for (int i = 0; i < 3; i++)
        {
            // Generate random angle around circle for position
            double angle1 = worldIn.Rand.NextDouble() * Math.PI * 2;
            // Generate random distance from center (discount formula to keep particles closer to center)
            double randomRadius = spawnRadius * Math.Sqrt(worldIn.Rand.NextDouble());

            // Calculate spawn position at random radius from center around circle
            // Spawn particles slightly above block center for rising effect
            var smokePart1 = new Vec3d(
                posVec.X + Math.Cos(angle1) * randomRadius,
                posVec.Y,
                posVec.Z + Math.Sin(angle1) * randomRadius
            );

            // The spawn radius above is 0.38 × sqrt(draw), and the square root spreads spawn
            // points evenly over the disc's area rather than bunching them at the centre. For
            // example, a draw of 0.25 gives radius 0.19 and a draw of 0.81 gives 0.342.
            Vec3d directionVec = new Vec3d(
                    0f, 
                    .1f + 0.05f * (float)worldIn.Rand.NextDouble(), 
                    0f
                );

            // Vertical speed is 1.1 to 1.15; the velocity has no horizontal part, so any sideways
            // drift comes only from the per-axis evolve curves.
            var magnitude = 1.1f + 0.05f * (float)worldIn.Rand.NextDouble();

            // Calculate velocity
            Vec3d velocity = new Vec3d(
                    0f, 
                    magnitude, 
                    0f
                );

            // Set particle position and velocity
            IdleSmokeParticles.Velocity = new NatFloat[]
            {
                NatFloat.createUniform((float)velocity.X, 0), // X velocity
                NatFloat.createUniform((float)velocity.Y, 0), // Y velocity
                NatFloat.createUniform((float)velocity.Z, 0) // Z velocity
            };
            // Velocity and base position are reassigned on the one properties object before each
            // Spawn, so each of the three particles carries its own draw.
            IdleSmokeParticles.basePos.Set(smokePart1.X, smokePart1.Y, smokePart1.Z);

            // Spawn the particle
            manager.Spawn(IdleSmokeParticles);
        }
    }

    /// <summary>
    /// Spawns processing particles for the Arclight Furnace
    /// </summary>
    /// <param name="manager">The particle manager</param>
    /// <param name="worldIn">The world accessor</param>
    /// <param name="posIn">The block position</param>
    /// <param name="rIn">Red color component</param>
    /// <param name="gIn">Green color component</param>
    /// <param name="bIn">Blue color component</param>
    /// <param name="aIn">Alpha color component</param>
    public void SpawnParticleArclightFurnaceProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
    {
        // Spawning on client side only to prevent huge cpu use on server side
        if (worldIn.Side.IsServer())
        {
            // Returns before any allocation, so nothing below runs on the server.
            return;
        }

        // Center position of the pipe outlet, near the top of the pipe
        var posVec = new Vec3d(posIn.X + 0.5, posIn.Y + 0.5, posIn.Z + 0.5);

        // Color variables
        var colorRedInHsv = 0;
        var colorGreenInHsv = 0; 
        var colorBlueInHsv = 0;
        var colorAlphaInHsv = 0;

        // Color Set
        colorRedInHsv = rIn;
        // The caller's channels go straight into the conversion and the alpha slot with no
        // clamping.
        colorGreenInHsv = gIn;
        colorBlueInHsv = bIn;
        colorAlphaInHsv = aIn;

        // Convert rgb colors to HSV color system for AdvancedParticleProperties
        int[] hsvColor = ColorUtil.RgbToHsvInts(colorRedInHsv, colorGreenInHsv, colorBlueInHsv);

        // Create particle properties for arclight furnace effect
        AdvancedParticleProperties FurnaceProcessingParticles = new AdvancedParticleProperties();
        FurnaceProcessingParticles.HsvaColor = new NatFloat[]
        {
            NatFloat.createUniform(hsvColor[0], 0), // Hue
            NatFloat.createUniform(hsvColor[1], 0), // Saturation
            NatFloat.createUniform(hsvColor[2], 0), // Value
            NatFloat.createUniform(colorAlphaInHsv, 0) // Alpha
        };

        // Particle properties for outward movement
        FurnaceProcessingParticles.Quantity = NatFloat.createUniform(1, 0); // Number of particles
        // Sizes range from 0.2 to 0.3.
        FurnaceProcessingParticles.Size = NatFloat.createUniform(0.25f, 0.05f); // Size of particles
        FurnaceProcessingParticles.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f); // Shrink over time
        FurnaceProcessingParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f); // Fade out
        FurnaceProcessingParticles.GravityEffect = NatFloat.createUniform(0, 0); // No gravity
        // This 1 ± 0.3 lifetime is overridden to 0.5 ± 0.05 inside the loop before any particle is
        // spawned.
        FurnaceProcessingParticles.LifeLength = NatFloat.createUniform(1, 0.3f);
        FurnaceProcessingParticles.ParticleModel = EnumParticleModel.Quad; // Quad model
        FurnaceProcessingParticles.DieInAir = false;
        FurnaceProcessingParticles.DieInLiquid = false;
        FurnaceProcessingParticles.SelfPropelled = true;
        FurnaceProcessingParticles.VertexFlags = 250; // Vertex flags

        // Spawn particles in a circular spread from pipe outlet
        for (int i = 0; i < 3; i++)
        {
            // Generate random angle around the pipe perimeter
            double angle = worldIn.Rand.NextDouble() * Math.PI * 2;

            // Random spawn distance from pipe edge (circular like bonfire)
            float distance = 0.33f + 0.05f * (float)worldIn.Rand.NextDouble();

            // Calculate circular spawn position
            float offsetX = (float)(Math.Cos(angle) * distance);
            // The spawn offset lies on a ring of radius 0.33 to 0.38 around the centre at a random
            // angle.
            float offsetZ = (float)(Math.Sin(angle) * distance);
            // Particles spawn 0.85 above the block base, not at posVec.Y, which is 0.5 above it.
            Vec3d spawnPosition = new Vec3d(
                posVec.X + offsetX,
                posIn.Y + 0.85f, // Slightly above pipe outlet for upward effect
                posVec.Z + offsetZ
            );

            // Calculate velocity with tangential spread
            float cone = -(float)Math.Sin(angle);
            // (cone, cone2) = (−sin, cos) is the unit tangent to the spawn circle at this angle.
            float cone2 = (float)Math.Cos(angle);
            // Base vertical speed is 3.2 to 3.3, before the ±0.5 variance applied in the Velocity
            // array below.
            float initialVelocity = 3.2f + 0.1f * (float)worldIn.Rand.NextDouble();
            // Tangential speed scales with both the spawn distance and the vertical speed; for
            // example, distance 0.33 and initialVelocity 3.2 give 1.056.
            float radius = distance * (initialVelocity * 1f);
            Vec3f velocity = new Vec3f(
                cone * radius,
                initialVelocity,
                cone2 * radius
            );

            // Centre minus spawn point points inward, so multiplying the normalised vector by −2.5
            // turns it outward with length 2.5. Traced at angle 0 with the smallest draws: the
            // offset is (0.33, 0) and the tangent is (0, 1), so the velocity is (0, 3.2, 1.056) +
            // (2.5, 0, 0) = (2.5, 3.2, 1.056).
            Vec3f directionVec = new Vec3f(
                   (float)(posVec.X - spawnPosition.X),
                   0,
                   (float)(posVec.Z - spawnPosition.Z)
               ).Normalize() * -2.5f; // Direction multiplier pushes outward

            velocity += directionVec;

            // Set particle position and velocity with velocity evolution
            FurnaceProcessingParticles.basePos.Set(spawnPosition.X, spawnPosition.Y, spawnPosition.Z);
            // Only Y carries variance, 0.5, so vertical speed ranges from about 2.7 to 3.8 while
            // the horizontal components are exact.
            FurnaceProcessingParticles.Velocity = new NatFloat[]
            {
                NatFloat.createUniform(velocity.X, 0), // Horizontal spread
                NatFloat.createUniform(velocity.Y, 0.5f), // Vertical initial velocity
                NatFloat.createUniform(velocity.Z, 0) // Horizontal spread
            };

            // Velocity evolution over time
            FurnaceProcessingParticles.VelocityEvolve = new EvolvingNatFloat[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f), // X velocity decay
                EvolvingNatFloat.create(EnumTransformFunction.SMOOTHSTEP, 0), // Vertical velocity
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f) // Z velocity decay
            };
            // Replaces the SMOOTHSTEP entry just created, so the vertical axis uses a positive
            // quadratic curve of 0.4 while X and Z keep the linear −0.1 decay.
            FurnaceProcessingParticles.VelocityEvolve[1] = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.4f);
            FurnaceProcessingParticles.SelfPropelled = true;
            // Final lifetime is 0.45 to 0.55.
            FurnaceProcessingParticles.LifeLength = NatFloat.createUniform(0.5f, 0.05f);
            FurnaceProcessingParticles.TerrainCollision = false;

            // Spawn the particle
            manager.Spawn(FurnaceProcessingParticles);
        }
    }

    /// <summary>
    /// Spawns idle particles for the Elemental Brazier
    /// </summary>
    /// <param name="manager">The particle manager</param>
    /// <param name="worldIn">The world accessor</param>
    /// <param name="posIn">The block position</param>
    /// <param name="rIn">Red color component</param>
    /// <param name="gIn">Green color component</param>
    /// <param name="bIn">Blue color component</param>
    /// <param name="aIn">Alpha color component</param>
    public void SpawnParticleElementalBrazierIdle(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
    {
        // Spawning on client side only to prevent huge cpu use on server side
        if (worldIn.Side.IsServer())
        {
            // Returns before any allocation, so nothing below runs on the server.
            return;
        }

        // Center position of the brazier (top, coal block to pillar transition)
        var posVec = new Vec3d(posIn.X + 0.5, posIn.Y + 0.66, posIn.Z + 0.5);

        // Spawn radius - narrow at top
        float spawnRadius = 0.38f;

        // RGBA color
        int colorRedInHsv = rIn;
        // The caller's channels go straight into the conversion and the alpha slot with no
        // clamping.
        int colorGreenInHsv = gIn;
        int colorBlueInHsv = bIn;
        int colorAlphaInHsv = aIn;

        int[] hsvColor = ColorUtil.RgbToHsvInts(colorRedInHsv, colorGreenInHsv, colorBlueInHsv);

        // Create particle properties for elemental brazier idle effect
        AdvancedParticleProperties IdleSmokeParticles = new AdvancedParticleProperties();
        IdleSmokeParticles.HsvaColor = new NatFloat[]
        {
            NatFloat.createUniform(hsvColor[0], 0), // Hue
            NatFloat.createUniform(hsvColor[1], 0), // Saturation
            NatFloat.createUniform(hsvColor[2], 0), // Value
            NatFloat.createUniform(colorAlphaInHsv, 0) // Alpha
        };

        // Particle properties for smoke rising and spreading
        IdleSmokeParticles.Quantity = NatFloat.createUniform(1, 0); // Number of particles
        IdleSmokeParticles.VelocityEvolve = new EvolvingNatFloat[] { 
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f), // Spread out
            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f), // Rise upward
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f) // Spread out
        };
        // These size, evolve and lifetime values, along with the velocity curves, are all replaced
        // inside the loop before the first spawn. Only model, flags, gravity, collision and the
        // die flags keep the values set here.
        IdleSmokeParticles.Size = NatFloat.createUniform(0.5f, 0.05f); // Size of particles
        IdleSmokeParticles.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3f); // Shrink over time
        IdleSmokeParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f); // Fade out
        IdleSmokeParticles.LifeLength = NatFloat.createUniform(0.3f, 0.1f);
        IdleSmokeParticles.GravityEffect = NatFloat.createUniform(0, 0); // No gravity
        IdleSmokeParticles.DieInAir = false; // Don't die in air immediately - let them rise
        IdleSmokeParticles.DieInLiquid = false;
        IdleSmokeParticles.SelfPropelled = true;
        IdleSmokeParticles.ParticleModel = EnumParticleModel.Quad;
        IdleSmokeParticles.VertexFlags = 250; // Vertex flags
        IdleSmokeParticles.TerrainCollision = false; // Allow particles to go through blocks

        // Spawn particles in a spherical radius
        int quantityOfParticles = 1;
        // Radius of the hemisphere that the single particle is placed on, centred 0.08 above
        // posVec.
        double spawnRadiusScalar = 0.4;
        // quantityOfParticles is 1, so each call spawns exactly one mote, and the emission density
        // depends on how often the method is called.
        for (int i = 0; i < quantityOfParticles; i++)
        {
            // Generate random angle around circle for position
            double angle1 = worldIn.Rand.NextDouble() * Math.PI * 2;
            // Generate random height within the radius
            double randomRadius = worldIn.Rand.NextDouble()*spawnRadiusScalar;
            // randomRadius is the height above the hemisphere centre, uniform in [0, 0.4). The
            // horizontal radius sqrt(0.16 − h²) keeps the point on the sphere of radius 0.4 and
            // stays real because h never reaches 0.4. For example, h = 0.24 gives a horizontal
            // radius of 0.32.
            double randomWeightDist = Math.Sqrt(spawnRadiusScalar*spawnRadiusScalar - randomRadius*randomRadius);

            // Calculate spawn position on the sphere surface above the center
            var smokePart1 = new Vec3d(
                posVec.X + Math.Cos(angle1) * randomWeightDist,
                posVec.Y + 0.08 + randomRadius,
                posVec.Z + Math.Sin(angle1) * randomWeightDist
            );

            // All velocity terms are zero, replacing the rising set-up above.
            IdleSmokeParticles.Velocity = new NatFloat[]
            {
                NatFloat.createUniform(0, 0), // No X velocity
                NatFloat.createUniform(0, 0), // No Y velocity
                NatFloat.createUniform(0, 0) // No Z velocity
            };

            // Zero curves on every axis keep the velocity at zero for the mote's whole life.
            IdleSmokeParticles.VelocityEvolve = new EvolvingNatFloat[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0)
            };

            // Sizes range from 0.05 to 0.08 and shrink slowly, while opacity fades at −0.65 rather
            // than the −1 used elsewhere.
            IdleSmokeParticles.Size = NatFloat.createUniform(0.065f, 0.015f);
            IdleSmokeParticles.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.015f);
            IdleSmokeParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -.65f);
            // Lifetimes range from 0.35 to 0.55.
            IdleSmokeParticles.LifeLength = NatFloat.createUniform(0.45f, 0.1f);
            // The −0.1 lowers the spawn below the computed sphere point. With h = 0.24 the mote
            // lands 0.66 + 0.08 + 0.24 − 0.1 = 0.88 above the block base, and the lowest possible
            // spawn (h = 0) is 0.64 above it.
            IdleSmokeParticles.basePos.Set(smokePart1.X, smokePart1.Y - 0.1f, smokePart1.Z);

            // Spawn the particle
            manager.Spawn(IdleSmokeParticles);
        }
    }

}
