/*
 * Client-side visual effects and gameplay checks shared by all spells. Three particle routines
 * pick random points on a sphere around a block's centre or a creature's block and emit one
 * particle per point. When the effect is finished, the particles burst towards that centre.
 * ConsumeOnePortion harvests one portion from a harvestable block by dropping its items, playing
 * its sound and swapping in the block's "state=empty" variant. The remaining helpers decide
 * whether a target may be hurt under the player-versus-player setting, whether a saved buff
 * duration means a buff is being restored, and whether an entity can be animated.
 */
using Newtonsoft.Json;
using dravolor.src.common.entity;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using dravolor.src.system.modsystems;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.abstracts
{
    public abstract partial class SpellBase : ISpell
    {
        /// <summary>
        /// Emits maxloopIn particles on a sphere of radius radiusIn around the centre of
        /// blockposIn, each with its own random RGBA colour. The single protopart object is reused
        /// and mutated every pass, so settings written in one pass (burst velocity, lifetime) carry
        /// into the next SpawnParticles call. Random.Next throws on a negative spread argument, and
        /// a spread of 0 adds nothing, giving a fixed colour channel.
        /// </summary>
        protected void TrySpawnParticlesBlockPosSelectionSphere(EntityPlayer player, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // Particles are purely visual and are spawned only on the client; a server call
            // returns without doing anything.
            if (player.World.Side.IsServer())
            {
                return;
            }

            BlockPos blockPos = blockposIn;
            // Base template for every particle: small quads with no gravity that shrink and fade
            // quadratically over a very short life, and that don't die in air or liquid.
            AdvancedParticleProperties protopart = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[3]
                {
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new EvolvingNatFloat[3]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.2f)
                },
                Size = NatFloat.createUniform(0.14f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.04f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATICREDUCE, -1f),
                VertexFlags = 150,
                HsvaColor = new NatFloat[4]
                {
                    NatFloat.createUniform(30f, 20f),
                    NatFloat.createUniform(255f, 50f),
                    NatFloat.createUniform(255f, 50f),
                    NatFloat.createUniform(255f, 0f)
                },
                DeathParticles = null,
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // Loop to spawn particles
            protopart.Quantity.avg = 1.2f;
            // Upward drift averages between 0.6 and 1.2, i.e. (0.3 + 0.3·r)·2 for r in [0,1); the
            // two sideways axes below average between -0.125 and 0.125.
            protopart.Velocity[1].avg = ((float)(0.30000001192092896 + 0.30000001192092896 * player.World.Rand.NextDouble())) * 2f;
            protopart.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
            protopart.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
            // Zero position spread makes each particle appear exactly at the basePos set in the
            // loop, so the sphere shape is not blurred.
            protopart.PosOffset[0].var = 0.0f;
            protopart.PosOffset[1].var = 0.0f;
            protopart.PosOffset[2].var = 0.0f;
            Vec3d blockCenter = blockPos.ToVec3d();
            // Each pass spawns one particle through the shared template, so maxloopIn of 0 or less
            // spawns nothing.
            for (int i = 0; i < maxloopIn; i++) // Spawn particles
            {
                // Generate random RGBA values - INTEGER CONTROL ONLY
                int randomR = rIn + player.World.Rand.Next(randomrIn); // Red: 0-255
                // Each channel is the base value plus Next(spread), which returns 0 to spread-1;
                // e.g. gIn 100 with randomgIn 50 gives green between 100 and 149, and nothing here
                // caps the sum at 255.
                int randomG = gIn + player.World.Rand.Next(randomgIn); // Green: 0-255
                int randomB = bIn + player.World.Rand.Next(randombIn);  // Blue: 0-255
                int randomA = aIn + player.World.Rand.Next(randomaIn); // Alpha: 0-255

                // Convert RGB to HSV for HsvaColor property
                int[] hsv = ColorUtil.RgbToHsvInts(randomR, randomG, randomB);

                // Set particle color using NatFloat.createUniform() for random HSV values
                protopart.HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(hsv[0], 0f), // Hue
                    NatFloat.createUniform(hsv[1], 0f), // Saturation
                    NatFloat.createUniform(hsv[2], 0f), // Value
                    NatFloat.createUniform(randomA, 0f) // Alpha (opacity)
                };

                // Calculate line points for this particle
                Vec3d particleCenter = blockPos.ToVec3d().Add(0.5, 0.5, 0.5);
                // The direction comes from three uniform offsets in [-0.5,0.5) and is normalised
                // to unit length, so scaling it by the radius lands the point on the sphere
                // surface.
                Vec3f direction = new Vec3f(
                    (float)(player.World.Rand.NextDouble() - 0.5),
                    (float)(player.World.Rand.NextDouble() - 0.5),
                    (float)(player.World.Rand.NextDouble() - 0.5))
                    .Normalize();

                float pointSurface = 0.75f;
                if (finishedIn == true)
                {
                    pointSurface = 0.25f;
                }
                pointSurface = radiusIn;
                // For a block at (10,64,5) with radius 2 and direction (1,0,0), the centre is
                // (10.5,64.5,5.5) and pointA is (12.5,64.5,5.5).
                Vec3d pointA = particleCenter.AddCopy(
                    direction.X * pointSurface,
                    direction.Y * pointSurface,
                    direction.Z * pointSurface);

                // Set particle position and velocity
                protopart.basePos.Set(pointA.X, pointA.Y,
                    pointA.Z);
                // This is the unit vector from the surface point back to the centre; in the
                // example above it is (-1,0,0).
                Vec3f directionDelta = new Vec3f(
                    (float)(particleCenter.X - pointA.X),
                    (float)(particleCenter.Y - pointA.Y),
                    (float)(particleCenter.Z - pointA.Z))
                    .Normalize();

                // On completion, burst particles towards the center
                if (finishedIn == true)
                {
                    // The burst speed is drawn afresh per particle in [0,250), so the inward rush
                    // is uneven; with the example direction a roll of 0.5 gives velocity
                    // (-125,0,0).
                    float speedMultiplier = 250 * (float)player.World.Rand.NextDouble(); // Speed control
                    Vec3f finalVelocity = directionDelta * speedMultiplier;

                    protopart.Velocity[0].avg = finalVelocity.X;
                    protopart.Velocity[1].avg = finalVelocity.Y;
                    protopart.Velocity[2].avg = finalVelocity.Z;
                    // The lifetime is shortened and terrain collision turned off so burst
                    // particles pass through blocks and vanish quickly near the centre.
                    protopart.LifeLength = NatFloat.createUniform(0.25f, 0.05f); // Particle lifetime - seconds
                    protopart.TerrainCollision = false;
                }
                // Spawn this particle
                player.World.SpawnParticles(protopart);
            }
        }
        /// <summary>
        /// Same sphere-and-burst routine as the selection sphere, with larger, longer-lived
        /// particles and a Vec3d centre input; the radius is always radiusIn whether or not the
        /// effect is finished.
        /// </summary>
        protected void TrySpawnParticlesBlockPosCompletionSphere(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            if (player.World.Side.IsServer())
            {
                return;
            }

            // The exact position is reduced to the block that contains it, so the sphere is always
            // centred on a block middle rather than on the original point.
            BlockPos blockPos = blockposIn.AsBlockPos;
            AdvancedParticleProperties protopart = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[3]
                {
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new EvolvingNatFloat[3]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.2f)
                },
                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.4f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATICREDUCE, -1f),
                VertexFlags = 100,
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.35f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // Loop to spawn particles
            protopart.Quantity.avg = 1.2f;
            protopart.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
            protopart.Velocity[1].avg = ((float)(0.30000001192092896 + 0.30000001192092896 * player.World.Rand.NextDouble())) * 2f;
            protopart.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
     
            protopart.PosOffset[0].var = 0.0f;
            protopart.PosOffset[1].var = 0.0f;
            protopart.PosOffset[2].var = 0.0f;

            // Widen the velocity spread (done once before loop)
            protopart.Velocity = new NatFloat[3]
            {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };
            Vec3d blockCenter = blockPos.ToVec3d();

            // The template is shared across passes exactly as in the selection sphere, so a burst
            // pass leaves its velocity, lifetime and collision settings on the object.
            for (int i = 0; i < maxloopIn; i++) // Spawn particles
            {
                // Generate random RGBA values - INTEGER CONTROL ONLY
                int randomR = rIn + player.World.Rand.Next(randomrIn); // Red: 0-255
                int randomG = gIn + player.World.Rand.Next(randomgIn); // Green: 0-255
                int randomB = bIn + player.World.Rand.Next(randombIn);  // Blue: 0-255
                int randomA = aIn + player.World.Rand.Next(randomaIn); // Alpha: 0-255

                // Convert RGB to HSV for HsvaColor property
                int[] hsv = ColorUtil.RgbToHsvInts(randomR, randomG, randomB);

                // Set particle color using NatFloat.createUniform() for random HSV values
                protopart.HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(hsv[0], 0f), // Hue
                    NatFloat.createUniform(hsv[1], 0f), // Saturation
                    NatFloat.createUniform(hsv[2], 0f), // Value
                    NatFloat.createUniform(randomA, 0f) // Alpha (opacity)
                };

                // The sphere is centred on the middle of the block (+0.5 on each axis), not on its
                // corner.
                Vec3d particleCenter = blockPos.ToVec3d().Add(0.5, 0.5, 0.5);
                Vec3f direction = new Vec3f(
                    (float)(player.World.Rand.NextDouble() - 0.5),
                    (float)(player.World.Rand.NextDouble() - 0.5),
                    (float)(player.World.Rand.NextDouble() - 0.5))
                    .Normalize();

                // For radiusIn 1.5 and direction (0,1,0), the particle starts 1.5 blocks straight
                // above the block centre.
                float pointSurface = radiusIn;
                
                
                    Vec3d pointA = particleCenter.AddCopy(
                    direction.X * pointSurface,
                    direction.Y * pointSurface,
                    direction.Z * pointSurface);

                // Set particle position and velocity
                protopart.basePos.Set(pointA.X, pointA.Y,
                    pointA.Z);
                // The unit vector from the start point back to the centre; it is used only when
                // finishedIn asks for the inward burst.
                Vec3f directionDelta = new Vec3f(
                    (float)(particleCenter.X - pointA.X),
                    (float)(particleCenter.Y - pointA.Y),
                    (float)(particleCenter.Z - pointA.Z))
                    .Normalize();

                // On completion, burst particles towards the center
                if (finishedIn == true)
                {
                    // The burst speed per particle is in [0,250); with a roll of 0.2 and the
                    // upward example it becomes (0,-50,0).
                    float speedMultiplier = 250 * (float)player.World.Rand.NextDouble(); // Speed control
                    Vec3f finalVelocity = directionDelta * speedMultiplier;

                    protopart.Velocity[0].avg = finalVelocity.X;
                    protopart.Velocity[1].avg = finalVelocity.Y;
                    protopart.Velocity[2].avg = finalVelocity.Z;
                    protopart.LifeLength = NatFloat.createUniform(0.25f, 0.05f); // Particle lifetime - seconds
                    protopart.TerrainCollision = false;
                }

                // Spawn this particle
                player.World.SpawnParticles(protopart);
            }
        }
        /// <summary>
        /// Sphere around the block containing entityIn, in a single colour for every particle. Here
        /// rIn, gIn, bIn and aIn are placed straight into the HSVA colour as hue, saturation, value
        /// and alpha, with no RGB conversion and no random spread.
        /// </summary>
        protected void TrySpawnSphereSelectParticlesOuterShellStationaryTier3(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {
            if (entityIn.World.Side.IsServer())
            {
                return;
            }

            // The entity position is reduced to its block, so the sphere centre snaps to that
            // block's middle rather than following the entity's exact coordinates.
            BlockPos blockPos = entityIn.Pos.AsBlockPos;
            // The fixed colour is set once in the template and never changed in the loop, so every
            // particle shares it.
            int hue = rIn;
            int saturation = gIn;
            int value = bIn;
            int alpha = aIn;

            // Set up particle properties before entering the loop
            AdvancedParticleProperties protopart = new AdvancedParticleProperties
            {
                HsvaColor = new NatFloat[4]
                {
                    NatFloat.createUniform(hue, 0f),
                    NatFloat.createUniform(saturation, 0f),
                    NatFloat.createUniform(value, 0f),
                    NatFloat.createUniform(alpha, 0f)
                },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[3]
                {
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new EvolvingNatFloat[3]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.2f)
                },
                Size = NatFloat.createUniform(0.4f, 0.15f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, -0.4f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATICREDUCE, -1f),
                VertexFlags = 150,
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.45f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // Loop to spawn particles
            protopart.Quantity.avg = 1.2f;
            protopart.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
            protopart.Velocity[1].avg = ((float)(0.30000001192092896 + 0.30000001192092896 * entityIn.World.Rand.NextDouble())) * 2f;
            protopart.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;

            protopart.Velocity = new NatFloat[3]
            {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };
            protopart.PosOffset[0].var = 0.0f;
            protopart.PosOffset[1].var = 0.0f;
            protopart.PosOffset[2].var = 0.0f;
            Vec3d blockCenter = blockPos.ToVec3d();

            // Each pass picks a new random direction; the colour stays the same and only the
            // position, plus the burst velocity when finished, varies.
            for (int i = 0; i < maxloopIn; i++) // Spawn particles
            {
                // Calculate particle position on sphere surface (outer shell)
                Vec3d particleCenter = blockPos.ToVec3d().Add(0.5, 0.5, 0.5);
                Vec3f direction = new Vec3f(
                    (float)(entityIn.World.Rand.NextDouble() - 0.5),
                    (float)(entityIn.World.Rand.NextDouble() - 0.5),
                    (float)(entityIn.World.Rand.NextDouble() - 0.5))
                    .Normalize();

                // Outer ring effect
                float pointSurface = 0.75f; // Outer point distance
                // The shell stays at 0.75 blocks while the effect is in progress and moves out to
                // radiusIn only for the finishing burst.
                if (finishedIn)
                {
                    pointSurface = radiusIn; // Point distance for burst effect
                }

                // For direction (0,0,1) at the 0.75 default, the particle starts 0.75 blocks from
                // the block centre along +Z.
                Vec3d pointA = particleCenter.AddCopy(direction.X * pointSurface, direction.Y * pointSurface, direction.Z * pointSurface);

                protopart.basePos.Set(pointA.X, pointA.Y, pointA.Z);
                Vec3f directionDelta = new Vec3f(
                    (float)(particleCenter.X - pointA.X),
                    (float)(particleCenter.Y - pointA.Y),
                    (float)(particleCenter.Z - pointA.Z))
                    .Normalize();

                // On completion, burst particles towards the center
                if (finishedIn == true)
                {
                    // The burst here is slower than in the block spheres, with speed in [0,100).
                    float speedMultiplier = 100 * (float)entityIn.World.Rand.NextDouble(); // Speed control
                    Vec3f finalVelocity = directionDelta * speedMultiplier;
                    protopart.Velocity[0].avg = finalVelocity.X;
                    protopart.Velocity[1].avg = finalVelocity.Y;
                    protopart.Velocity[2].avg = finalVelocity.Z;
                    protopart.LifeLength = NatFloat.createUniform(0.25f, 0.05f); // Particle lifetime - seconds
                    protopart.TerrainCollision = false;
                }
                // Spawn this particle
                entityIn.World.SpawnParticles(protopart);

            }

        }
        /// <summary>
        /// Harvests one portion from block at Pos. The returned value is only ever 0.1 after a
        /// successful swap or 0 when nothing happened. The drops are spawned at droppos, the
        /// harvest sound plays at Pos, and Pos is then exchanged for the block's "state=empty"
        /// variant. The entity argument is not used.
        /// </summary>
        public float ConsumeOnePortion(IWorldAccessor world, Block block, Vec3d droppos, BlockPos Pos, Entity entity)
        {
            // Try To Remove BlockEntity
            AssetLocation emptyCode = block.CodeWithVariant("state", "empty");
            // If the block has no valid empty-state code, only the block entity at Pos is removed;
            // nothing is dropped, no sound plays, and the block itself is left unchanged.
            if (!emptyCode.Valid)
            {
                world.BlockAccessor.RemoveBlockEntity(Pos);
                return 0f;
            }

            // When the empty variant is not registered, the method returns before any drop or
            // sound, so items are never produced without the swap.
            Block emptyBlock = world.GetBlock(emptyCode);
            if (emptyBlock?.Code == null)
            {
                return 0f;
            }

            // Spawn the drop item for this pass
            var behavior = block.GetBehavior<BlockBehaviorHarvestable>();

            // Each configured harvest stack is rolled afresh and dropped at droppos unless it rolls
            // empty; a block without the harvestable behaviour or without stacks drops nothing.
            behavior?.harvestedStacks?.Foreach(stack => { ItemStack next = stack.GetNextItemStack(); if (next != null) world.SpawnItemEntity(next, droppos); });

            // Play a sound at the block
            world.PlaySoundAt(behavior?.harvestingSound, Pos, 0, null, randomizePitch: true);
            // The block is swapped to its empty variant and then marked dirty, along with its
            // block entity, so the change is redrawn and sent out.
            world.BlockAccessor.ExchangeBlock(emptyBlock.BlockId, Pos);
            world.BlockAccessor.MarkBlockDirty(Pos);
            world.BlockAccessor.MarkBlockEntityDirty(Pos);
            // A non-zero result signals that a portion was consumed.
            return 0.1f;
        }
        /// <summary>
        /// The checks run in a fixed order: a missing or dead target is refused first, then any
        /// non-player target is allowed, then a player hit by a non-player is allowed. Only a
        /// player hitting a player depends on MAGICSYSTEM_PVP_ENABLED in the mod config.
        /// </summary>
        protected bool CanDamageTarget(EntityAgent attacker, Entity target)
        {
            // This check comes first, so a null target never reaches the type tests; an already
            // dead creature is refused as well.
            if (target == null || !target.Alive) return false;

            // If not a player, always valid
            if (target is not EntityPlayer) return true;

            // Target is a player:
            // If attacker is NOT a player → allow damage (PVE)
            if (attacker is not EntityPlayer) return true;
            

            // Attacker is a player → check config
            return DravoLor.config.MAGICSYSTEM_PVP_ENABLED;
        }
        /// <summary>
        /// Treats any saved duration other than exactly 0 as a buff being restored; for example,
        /// 12.5 and -1 both return true, while 0 returns false.
        /// </summary>
        protected bool IsRestoringExistingBuff(float durationleftafterlogoutIn)
        {
            bool restoring = true;
            // The comparison is exact floating-point equality, so a tiny leftover such as 0.0001
            // still counts as restoring.
            if (durationleftafterlogoutIn == 0f)
            {
                return false;
            }
            return restoring;
        }

        /// <summary>
        /// Players are never animatable. For any other entity the result rests on
        /// ItemMatchesRequiredStringsForAnimateObject, tried first with the entity as an EntityItem
        /// and then with the entity itself.
        /// </summary>
        private bool IsAnimatableTarget(Entity e)
        {
            // The cast yields null for entities that are not EntityItem, and || stops at the first
            // call that returns true, so the second call runs only when the first one fails.
            return !(e is EntityPlayer) && (ItemMatchesRequiredStringsForAnimateObject((e as EntityItem)) || ItemMatchesRequiredStringsForAnimateObject(e));
        }
    }
}
