/*
 * Client-side spawners for meditation particle effects around an entity; every method returns at
 * once when the entity's world is the server side. The two basic overloads reconfigure the
 * particleBotanicalMatrix2Area field, which is kept across calls. They place it at the entity and
 * hand it to an async particle manager or to the world accessor, firing on a final call or on
 * about one call in five. The creation spawners instead build a new AdvancedParticleProperties on
 * each call and reuse that one object in a loop. Each pass moves its basePos onto a sphere around
 * a point half a block above the entity, then calls Spawn: 30 times for creation and 100 times for
 * each finish variant.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using dravolor.src.client.particle.block.utility;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Spawns one burst of the particleBotanicalMatrix2Area particles at the entity through the
        /// async particle manager; the flag final forces the burst instead of leaving it to chance.
        /// </summary>
        public void SpawnParticlePlayerMeditationBasic(IAsyncParticleManager manager, Entity entityIn, bool final)
        {
            if (entityIn.World.Side.IsServer())
            {
                return;
            }
            Random random = new Random();
            Random random2 = new Random();
            Random random3 = new Random();
            // A final call always spawns; otherwise the burst happens only when the world's random
            // draw exceeds 0.8, about 20% of calls.
            if (final || entityIn.World.Rand.NextDouble() > 0.8)
            {
                // The area object is a field that outlives this call, so every portal flag is
                // cleared here rather than keeping whatever an earlier use left on it.
                particleBotanicalMatrix2Area.IsPortalOn = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                // With both bounds at zero, Next(0, 0) returns 0, so each offset below reduces to
                // NextDouble() - 0.5, a value in [-0.5, 0.5).
                int num = 0;
                int num2 = 0;
                particleBotanicalMatrix2Area.BasePos.Set(entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z);
                // Jitters the spawn point by up to half a block on each axis; a draw of 0.7 gives
                // an offset of 0.2.
                particleBotanicalMatrix2Area.AddPos.Set((double)((float)random.Next(0, num) + (float)random.NextDouble() - 0.5f), (double)((float)random2.Next(0, num2) + (float)random2.NextDouble() - 0.5f), (double)((float)random3.Next(0, num) + (float)random3.NextDouble() - 0.5f));
                particleBotanicalMatrix2Area.AddVelocity.Set(0f, 0f, 0f);
                // Quantity is doubled fourfold normally and only twofold when the config asks for
                // reduced particles.
                float quantityMul = 4f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantityMul = 2f;
                }
                particleBotanicalMatrix2Area.QuantityMul = quantityMul;
                manager.Spawn(particleBotanicalMatrix2Area);
            }
        }

        /// <summary>
        /// Same burst as the manager overload, but spawned through the world accessor, and with the
        /// vertical jitter tripled.
        /// </summary>
        public void SpawnParticlePlayerMeditationBasic(IWorldAccessor worldIn, Entity entityIn, bool final)
        {
            if (entityIn.World.Side.IsServer())
            {
                return;
            }
            Random random = new Random();
            Random random2 = new Random();
            Random random3 = new Random();
            // A final call always spawns; otherwise only about one call in five passes the 0.8
            // threshold.
            if (final || entityIn.World.Rand.NextDouble() > 0.8)
            {
                // The flags are reset because the area object is a field whose state carries over
                // from earlier use.
                particleBotanicalMatrix2Area.IsPortalOn = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                int num = 0;
                int num2 = 0;
                particleBotanicalMatrix2Area.BasePos.Set(entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z);
                // The Y offset is multiplied by 3, so it spans [-1.5, 1.5): a draw of 0.7 becomes
                // (0.7 - 0.5) * 3 = 0.6, while X and Z stay within half a block.
                particleBotanicalMatrix2Area.AddPos.Set((double)((float)random.Next(0, num) + (float)random.NextDouble() - 0.5f), (double)(((float)random2.Next(0, num2) + (float)random2.NextDouble() - 0.5f) * 3f), (double)((float)random3.Next(0, num) + (float)random3.NextDouble() - 0.5f));
                particleBotanicalMatrix2Area.AddVelocity.Set(0f, 0f, 0f);
                // The quantity multiplier is 4, or 2 when reduced-particle mode is on.
                float quantityMul = 4f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantityMul = 2f;
                }
                particleBotanicalMatrix2Area.QuantityMul = quantityMul;
                worldIn.SpawnParticles(particleBotanicalMatrix2Area, null);
            }
        }

        /// <summary>
        /// Spawns 30 pale, short-lived quad particles on a sphere of radius 0.75 around a point
        /// half a block above the entity, all sharing one colour picked for this call.
        /// </summary>
        public void SpawnParticlePlayerMeditationCreation(IAsyncParticleManager manager, Entity entityIn, bool final)
        {
            if (entityIn.World.Side.IsServer())
            {
                return;
            }

            Vec3d anchor = entityIn.Pos.XYZ.Add(0D, 0.5, 0D);

            int red = 0;
            int green = 0;
            int blue = 0;
            int brightness = 0;

            // Each channel is 130 plus a value from 0 to 124, giving 130 to 254; brightness is 220
            // plus 0 to 34, giving 220 to 254.
            red = 130 + entityIn.Api.World.Rand.Next(125);
            green = 130 + entityIn.Api.World.Rand.Next(125);
            blue = 130 + entityIn.Api.World.Rand.Next(125);
            brightness = 220 + entityIn.Api.World.Rand.Next(35);

            // The colour is converted to HSV because the particle properties take an HsvaColor;
            // brightness becomes the fourth, alpha entry.
            int[] array = ColorUtil.RgbToHsvInts(red, green, blue);

            // The array holds a single properties object, and only element 0 is used below.
            AdvancedParticleProperties[] myParticles = new AdvancedParticleProperties[]{
                 new AdvancedParticleProperties {HsvaColor = new NatFloat[]{NatFloat.createUniform((float)array[0], 0f),
                 NatFloat.createUniform((float)array[1], 0f),NatFloat.createUniform((float)array[2], 0f), NatFloat.createUniform((float)brightness, 0f)},
                 Quantity = NatFloat.createUniform(0.8f, 0.1f),Velocity=new NatFloat[]{NatFloat.createUniform(-0.2f, 0.4f),NatFloat.createUniform(-0.2f, 0.4f),NatFloat.createUniform(-0.2f, 0.4f)},
                VelocityEvolve =new EvolvingNatFloat[]{EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f),EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f),EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f)},
                Size = NatFloat.createUniform(0.15f, 0.12f),SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 250,GravityEffect = NatFloat.createUniform(0f, 0f),LifeLength = NatFloat.createUniform(0.05f, 0.05f),ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true, DieInLiquid = false, DieInAir = false}
             };

            AdvancedParticleProperties prop = myParticles[0];
            prop.Quantity.avg = 1.2f;
            prop.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
            prop.Velocity[1].avg = (float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble()) * 2F;
            prop.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;

            // Replaces the whole Velocity array, so each axis draws uniformly around an average of
            // -0.4 with a variance of 0.8.
            prop.Velocity = new NatFloat[]{
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };

            // Zero position variance keeps each particle exactly at the basePos set in the loop,
            // so the sphere shape is not blurred.
            prop.PosOffset[0].var = 0f;
            prop.PosOffset[1].var = 0f;
            prop.PosOffset[2].var = 0f;

            Vec3d target = anchor;

            // The same prop object is mutated and spawned on every pass; only its basePos changes
            // between spawns.
            for (int index_everyparticle = 0; index_everyparticle < 30; index_everyparticle++)
            {
                var pos = anchor;
                // A random direction is built from three values in [-0.5, 0.5) and normalized to
                // unit length. For example, (0.3, 0, 0.4) becomes (0.6, 0, 0.8).
                var vel = new Vec3f((float)(entityIn.Api.World.Rand.NextDouble() - 0.5), (float)(entityIn.Api.World.Rand.NextDouble() - 0.5), (float)(entityIn.Api.World.Rand.NextDouble() - 0.5)).Normalize();

                float particlespeed = 0.75f;

                // AddCopy returns a new vector and leaves anchor unchanged, so every particle is
                // measured from the same centre. A unit direction of (0.6, 0, 0.8) scaled by 0.75
                // puts the particle at anchor + (0.45, 0, 0.6).
                Vec3d particleBasePos = pos.AddCopy(vel.X * particlespeed, vel.Y * particlespeed, vel.Z * particlespeed);

                prop.basePos.Set(particleBasePos.X,particleBasePos.Y,particleBasePos.Z);
    
                Vec3f moveVelocity = new Vec3f(
                    (float)(pos.X - particleBasePos.X),
                    (float)(pos.Y - particleBasePos.Y),
                    (float)(pos.Z - particleBasePos.Z)
                ).Normalize();


                // With terrain collision off, particles pass through blocks near the meditating
                // entity.
                prop.TerrainCollision = false;


                manager.Spawn(prop);
            }
        }

        /// <summary>
        /// Spawns 100 larger cyan-blue particles on a sphere of radius 0.8 around a point half a
        /// block above the entity, each pushed along the line toward the centre at a random speed.
        /// </summary>
        public void SpawnParticlePlayerMeditationCreationFinishShell(IAsyncParticleManager manager, Entity entityIn, bool final)
        {
            if (entityIn.World.Side.IsServer())
            {
                return;
            }

            Vec3d anchor = entityIn.Pos.XYZ.Add(0D, 0.5, 0D);

            int red = 0;
            int green = 0;
            int blue = 0;
            int brightness = 0;

            // The colour is kept in a narrow blue band: red 30 to 54, green 170 to 194 and blue
            // 200 to 224; brightness, used as alpha, is 220 to 254.
            red = 30 + entityIn.Api.World.Rand.Next(25);
            green = 170 + entityIn.Api.World.Rand.Next(25);
            blue = 200 + entityIn.Api.World.Rand.Next(25);
            brightness = 220 + entityIn.Api.World.Rand.Next(35);

            int[] array = ColorUtil.RgbToHsvInts(red, green, blue);

            AdvancedParticleProperties[] myParticles = new AdvancedParticleProperties[]{
                 new AdvancedParticleProperties {HsvaColor = new NatFloat[]{NatFloat.createUniform((float)array[0], 0f),
                 NatFloat.createUniform((float)array[1], 0f),NatFloat.createUniform((float)array[2], 0f), NatFloat.createUniform((float)brightness, 0f)},
                 Quantity = NatFloat.createUniform(0.8f, 0.1f),Velocity=new NatFloat[]{NatFloat.createUniform(-0.2f, 0.4f),NatFloat.createUniform(-0.2f, 0.4f),NatFloat.createUniform(-0.2f, 0.4f)},
                VelocityEvolve =new EvolvingNatFloat[]{EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f),EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f),EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f)},
                Size = NatFloat.createUniform(0.35f, 0.12f),SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 250,GravityEffect = NatFloat.createUniform(0f, 0f),LifeLength = NatFloat.createUniform(0.05f, 0.05f),ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true, DieInLiquid = false, DieInAir = false}
             };

            AdvancedParticleProperties prop = myParticles[0];
            prop.Quantity.avg = 1.2f;
            prop.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
            prop.Velocity[1].avg = (float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble()) * 2F;
            prop.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;

            prop.Velocity = new NatFloat[]{
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };

            // No position variance, so particles start exactly on the sphere computed in the loop.
            prop.PosOffset[0].var = 0f;
            prop.PosOffset[1].var = 0f;
            prop.PosOffset[2].var = 0f;

            Vec3d target = anchor;

            for (int index_everyparticle = 0; index_everyparticle < 100; index_everyparticle++)
            {
                var pos = anchor;
                var vel = new Vec3f((float)(entityIn.Api.World.Rand.NextDouble() - 0.5), (float)(entityIn.Api.World.Rand.NextDouble() - 0.5), (float)(entityIn.Api.World.Rand.NextDouble() - 0.5)).Normalize();

                float particlespeed = 0.8f;

                // Places the particle 0.8 from the anchor along a random unit direction; (0.6, 0,
                // 0.8) gives an offset of (0.48, 0, 0.64).
                Vec3d particleBasePos = pos.AddCopy(vel.X * particlespeed, vel.Y * particlespeed, vel.Z * particlespeed);

                prop.basePos.Set(particleBasePos.X,particleBasePos.Y,particleBasePos.Z);
    
                // Subtracting the base position from the centre and normalizing gives the unit
                // vector pointing back at the anchor, (-0.6, 0, -0.8) in the example above.
                Vec3f moveVelocity = new Vec3f(
                    (float)(pos.X - particleBasePos.X),
                    (float)(pos.Y - particleBasePos.Y),
                    (float)(pos.Z - particleBasePos.Z)
                ).Normalize();

                // The speed is drawn from 0 up to 250, so each particle in the burst moves at a
                // different rate.
                float shootSpeed = 250f * (float)entityIn.Api.World.Rand.NextDouble();
                Vec3f finalVelocity = moveVelocity * shootSpeed;

                // The velocity averages are overwritten on every pass, and the 0.8 variance from
                // the replaced array still applies. With speed 100 in the example, the average
                // becomes (-60, 0, -80).
                prop.Velocity[0].avg = (float)(finalVelocity.X);
                prop.Velocity[1].avg = (float)(finalVelocity.Y);
                prop.Velocity[2].avg = (float)(finalVelocity.Z);

                // Collision is disabled so the fast inward particles are not stopped by nearby
                // blocks.
                prop.TerrainCollision = false;


                manager.Spawn(prop);
            }
        }
        
        /// <summary>
        /// Builds the same particle setup as the shell spawner: colour band, size, 100 particles on
        /// a sphere of radius 0.8, and inward velocity at a random speed up to 250.
        /// </summary>
        public void SpawnParticlePlayerMeditationCreationFinishMovement(IAsyncParticleManager manager, Entity entityIn, bool final)
        {
            if (entityIn.World.Side.IsServer())
            {
                return;
            }

            Vec3d anchor = entityIn.Pos.XYZ.Add(0D, 0.5, 0D);

            int red = 0;
            int green = 0;
            int blue = 0;
            int brightness = 0;

            // Red 30 to 54, green 170 to 194 and blue 200 to 224, with alpha 220 to 254, matching
            // the shell colour band.
            red = 30 + entityIn.Api.World.Rand.Next(25);
            green = 170 + entityIn.Api.World.Rand.Next(25);
            blue = 200 + entityIn.Api.World.Rand.Next(25);
            brightness = 220 + entityIn.Api.World.Rand.Next(35);

            int[] array = ColorUtil.RgbToHsvInts(red, green, blue);

            AdvancedParticleProperties[] myParticles = new AdvancedParticleProperties[]{
                 new AdvancedParticleProperties {HsvaColor = new NatFloat[]{NatFloat.createUniform((float)array[0], 0f),
                 NatFloat.createUniform((float)array[1], 0f),NatFloat.createUniform((float)array[2], 0f), NatFloat.createUniform((float)brightness, 0f)},
                 Quantity = NatFloat.createUniform(0.8f, 0.1f),Velocity=new NatFloat[]{NatFloat.createUniform(-0.2f, 0.4f),NatFloat.createUniform(-0.2f, 0.4f),NatFloat.createUniform(-0.2f, 0.4f)},
                VelocityEvolve =new EvolvingNatFloat[]{EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f),EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f),EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f)},
                Size = NatFloat.createUniform(0.35f, 0.12f),SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 250,GravityEffect = NatFloat.createUniform(0f, 0f),LifeLength = NatFloat.createUniform(0.05f, 0.05f),ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true, DieInLiquid = false, DieInAir = false}
             };

            AdvancedParticleProperties prop = myParticles[0];
            prop.Quantity.avg = 1.2f;
            prop.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
            prop.Velocity[1].avg = (float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble()) * 2F;
            prop.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;

            prop.Velocity = new NatFloat[]{
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };

            // Zero variance keeps each particle exactly at the sphere point set in the loop.
            prop.PosOffset[0].var = 0f;
            prop.PosOffset[1].var = 0f;
            prop.PosOffset[2].var = 0f;

            Vec3d target = anchor;

            for (int index_everyparticle = 0; index_everyparticle < 100; index_everyparticle++)
            {
                var pos = anchor;
                var vel = new Vec3f((float)(entityIn.Api.World.Rand.NextDouble() - 0.5), (float)(entityIn.Api.World.Rand.NextDouble() - 0.5), (float)(entityIn.Api.World.Rand.NextDouble() - 0.5)).Normalize();

                float particlespeed = 0.8f;

                // The offset is the unit direction times 0.8, so every particle starts on the same
                // sphere around the anchor.
                Vec3d particleBasePos = pos.AddCopy(vel.X * particlespeed, vel.Y * particlespeed, vel.Z * particlespeed);

                prop.basePos.Set(particleBasePos.X,particleBasePos.Y,particleBasePos.Z);
    
                // Reversing the offset and normalizing gives a unit vector pointing back at the
                // anchor.
                Vec3f moveVelocity = new Vec3f(
                    (float)(pos.X - particleBasePos.X),
                    (float)(pos.Y - particleBasePos.Y),
                    (float)(pos.Z - particleBasePos.Z)
                ).Normalize();

                // A random factor in [0, 1) scales the inward speed, so a draw of 0.4 gives 100.
                float shootSpeed = 250f * (float)entityIn.Api.World.Rand.NextDouble();

                Vec3f finalVelocity = moveVelocity * shootSpeed;

                // Each particle's velocity average points at the anchor, scaled by that particle's
                // own speed.
                prop.Velocity[0].avg = (float)(finalVelocity.X);
                prop.Velocity[1].avg = (float)(finalVelocity.Y);
                prop.Velocity[2].avg = (float)(finalVelocity.Z);

                // Terrain collision is turned off, as in the other creation spawners.
                prop.TerrainCollision = false;


                manager.Spawn(prop);
            }
        }
    }
}
