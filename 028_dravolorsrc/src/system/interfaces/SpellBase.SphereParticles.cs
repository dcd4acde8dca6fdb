/*
 * Spawns sphere-shaped particle effects on the client for spells, and holds a block-harvest helper
 * and an entity filter in the shared SpellBase partial class. The three sphere methods each build
 * one AdvancedParticleProperties template and then loop maxloopIn times. Each pass picks a random
 * direction, moves the template's base position onto a sphere around a block center, and spawns
 * from the same template, which is changed again on the next pass. When the finished flag is set,
 * each particle's velocity instead points inward toward the center at a random speed, and its life
 * is shorter. ConsumeOnePortion drops a block's harvest items and swaps the block to its "empty"
 * state variant, and IsAnimatableNonPlayerEntity rules out players before calling a matching check
 * defined elsewhere in SpellBase.
 */
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Client.NoObf;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Vintagestory.API.Common.Entities;
using System;
using Vintagestory.API.Config;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace dravolor.src.system.interfaces;

public abstract partial class SpellBase : ISpell
{
    /// <summary>
    /// Spawns maxloopIn particles on a sphere of radiusIn around the center of blockposIn. Each
    /// particle gets its own random colour, made of base plus a random extra per channel. If
    /// maxloopIn is zero or negative, the loop is skipped and nothing spawns.
    /// </summary>
    protected void TrySpawnParticlesBlockPosSelectionSphere(EntityPlayer player, int maxloopIn, bool finishedIn,BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
    {
        // Particles are only spawned by the client here, so a server-side call returns at once and
        // does nothing.
        if (player.World.Side.IsServer())
        {
            return;
        }
        BlockPos blockPos = blockposIn;
        AdvancedParticleProperties MeditatingselectparticleOuterShellStationary = new AdvancedParticleProperties
        {
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
            NatFloat.createUniform (-0.2f, 0.4f),
            NatFloat.createUniform (-0.2f, 0.4f),
            NatFloat.createUniform (-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]
            {
            EvolvingNatFloat.create (EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create (EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create (EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.14f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 150,
            HsvaColor = new NatFloat[]
            {
            NatFloat.createUniform(30f, 20f),
            NatFloat.createUniform(255f,  50f),
            NatFloat.createUniform(255f,  50f),
            NatFloat.createUniform(255f,  0f),
            },
            DeathParticles = null as AdvancedParticleProperties[],
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Cube,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false,
        };
        // Raises the average count spawned per SpawnParticles call above the 0.8 given in the
        // initializer.
        MeditatingselectparticleOuterShellStationary.Quantity.avg = 1.2f;
        // These averages give a gentle upward drift with small sideways jitter. For example,
        // NextDouble 0.5 gives a Y average of (0.3 + 0.15) * 2 = 0.9. The finished branch
        // overwrites all three.
        MeditatingselectparticleOuterShellStationary.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2;
        MeditatingselectparticleOuterShellStationary.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
        MeditatingselectparticleOuterShellStationary.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
        // With zero variance, every particle starts exactly at basePos, so the sphere shape comes
        // only from the basePos set in the loop.
        MeditatingselectparticleOuterShellStationary.PosOffset[0].var = 0f;
        MeditatingselectparticleOuterShellStationary.PosOffset[1].var = 0f;
        MeditatingselectparticleOuterShellStationary.PosOffset[2].var = 0f;
        for (int i = 0; i < maxloopIn; i++)
        {
            // Random.Next(n) returns 0 to n-1, so rIn 200 with randomrIn 56 gives a red value of
            // 200 to 255. A random range of 0 adds nothing, and a negative one throws.
            int red = rIn + player.World.Rand.Next(randomrIn);
            int green = gIn + player.World.Rand.Next(randomgIn);
            int blue = bIn + player.World.Rand.Next(randombIn);
            int alpha = aIn + player.World.Rand.Next(randomaIn);
            // The template stores colour as HSVA, so the RGB result is converted here. Alpha is
            // passed through without conversion.
            int[] array = ColorUtil.RgbToHsvInts(red, green, blue);
            // Each value has zero variance, so every particle from this pass has exactly the
            // colour rolled above. This replaces the initializer's HsvaColor, which is never used
            // when the loop runs.
            MeditatingselectparticleOuterShellStationary.HsvaColor = new NatFloat[]
            {
                    NatFloat.createUniform((float)array[0], 0f),
                    NatFloat.createUniform((float)array[1], 0f),
                    NatFloat.createUniform((float)array[2], 0f),
                    NatFloat.createUniform((float)alpha, 0f)
            };
            // Adding 0.5 to each axis centers the sphere in the middle of the block rather than on
            // its corner.
            Vec3d particleCenter = blockPos.ToVec3d().Add(0.5, 0.5, 0.5);
            // A random vector in the unit cube, scaled to length 1, gives the direction from the
            // center to this particle's surface point.
            Vec3f direction = new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5)).Normalize();
            float pointSurface = radiusIn;
            // For example, center (10.5, 64.5, -2.5), direction (0.6, 0, 0.8) and radius 2 give
            // the point (11.7, 64.5, -0.9).
            Vec3d pointA = particleCenter.AddCopy((double)(direction.X * pointSurface), (double)(direction.Y * pointSurface), (double)(direction.Z * pointSurface));
            MeditatingselectparticleOuterShellStationary.basePos.Set(pointA.X, pointA.Y, pointA.Z);
            // Unit vector from the surface point back to the center. In the example above it is
            // (-0.6, 0, -0.8).
            Vec3f directionDelta = new Vec3f((float)(particleCenter.X - pointA.X), (float)(particleCenter.Y - pointA.Y), (float)(particleCenter.Z - pointA.Z)).Normalize();
            if (finishedIn == true)
            {
                // The speed is anywhere from 0 to 250. NextDouble 0.5 gives 125, so the example
                // velocity becomes (-75, 0, -100), pulling the particle toward the center.
                float speedMultiplier = 250f * (float)player.Api.World.Rand.NextDouble();
                Vec3f finalVelocity = directionDelta * speedMultiplier;
                MeditatingselectparticleOuterShellStationary.Velocity[0].avg = finalVelocity.X;
                MeditatingselectparticleOuterShellStationary.Velocity[1].avg = finalVelocity.Y;
                MeditatingselectparticleOuterShellStationary.Velocity[2].avg = finalVelocity.Z;
                // The shorter life keeps the fast inward particles from flying far past the
                // center. Turning off terrain collision lets them pass through blocks on the way.
                MeditatingselectparticleOuterShellStationary.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                MeditatingselectparticleOuterShellStationary.TerrainCollision = false;
            }
            // The same template object is passed on every pass. Its colour, position and, when
            // finished, velocity have just been overwritten for this particle.
            player.World.SpawnParticles(MeditatingselectparticleOuterShellStationary,null);
        }      
    }
    /// <summary>
    /// Works like the block-position sphere but takes a Vec3d. That Vec3d is reduced to its block,
    /// so the sphere is centered on the middle of the containing block, not on the exact point. Its
    /// particles are larger and live longer than in the selection sphere.
    /// </summary>
    protected void TrySpawnParticlesBlockPosCompletionSphere(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
    {
        if (player.World.Side.IsServer())
        {
            return;
        }
        BlockPos blockPos = blockposIn.AsBlockPos;
        AdvancedParticleProperties MeditatingselectparticleOuterShellStationary = new AdvancedParticleProperties
        {
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
            NatFloat.createUniform (-0.2f, 0.4f),
            NatFloat.createUniform (-0.2f, 0.4f),
            NatFloat.createUniform (-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]
            {
            EvolvingNatFloat.create (EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create (EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create (EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.35f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 100,
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.35f, 0.05f),
            ParticleModel = EnumParticleModel.Cube,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        MeditatingselectparticleOuterShellStationary.Quantity.avg = 1.2f;
        MeditatingselectparticleOuterShellStationary.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
        MeditatingselectparticleOuterShellStationary.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2;
        MeditatingselectparticleOuterShellStationary.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
        // A new array with average -0.4 and variance 0.8 per axis replaces the whole Velocity
        // array, so these are the velocities non-finished spawns use. The finished branch still
        // overwrites the averages on each pass.
        MeditatingselectparticleOuterShellStationary.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f,0.8f),
            NatFloat.createUniform (-0.4f, 0.8f),
            NatFloat.createUniform (-0.4f, 0.8f)
        };
        MeditatingselectparticleOuterShellStationary.PosOffset[0].var = 0f;
        MeditatingselectparticleOuterShellStationary.PosOffset[1].var = 0f;
        MeditatingselectparticleOuterShellStationary.PosOffset[2].var = 0f;
        for (int i = 0; i < maxloopIn; i++)
        {
            int red = rIn + player.World.Rand.Next(randomrIn);
            int green = gIn + player.World.Rand.Next(randomgIn);
            int blue = bIn + player.World.Rand.Next(randombIn);
            int alpha = aIn + player.World.Rand.Next(randomaIn);
            int[] array = ColorUtil.RgbToHsvInts(red, green, blue);
            MeditatingselectparticleOuterShellStationary.HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform((float)array[0], 0f),
                NatFloat.createUniform((float)array[1], 0f),
                NatFloat.createUniform((float)array[2], 0f),
                NatFloat.createUniform((float)alpha, 0f)
            };
            Vec3d particleCenter = blockPos.ToVec3d().Add(0.5, 0.5, 0.5);
            Vec3f direction = new Vec3f((float)(player.World.Rand.NextDouble() - 0.5), (float)(player.World.Rand.NextDouble() - 0.5), (float)(player.World.Rand.NextDouble() - 0.5)).Normalize();
            float pointSurface = radiusIn;
            Vec3d pointA = particleCenter.AddCopy((double)(direction.X * pointSurface), (double)(direction.Y * pointSurface), (double)(direction.Z * pointSurface));
            MeditatingselectparticleOuterShellStationary.basePos.Set(pointA.X, pointA.Y, pointA.Z);
            Vec3f directionDelta = new Vec3f((float)(particleCenter.X - pointA.X), (float)(particleCenter.Y - pointA.Y), (float)(particleCenter.Z - pointA.Z)).Normalize();
            if (finishedIn == true)
            {
                float speedMultiplier = 250f * (float)player.World.Rand.NextDouble();
                Vec3f finalVelocity = directionDelta * speedMultiplier;
                MeditatingselectparticleOuterShellStationary.Velocity[0].avg = finalVelocity.X;
                MeditatingselectparticleOuterShellStationary.Velocity[1].avg = finalVelocity.Y;
                MeditatingselectparticleOuterShellStationary.Velocity[2].avg = finalVelocity.Z;
                MeditatingselectparticleOuterShellStationary.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                MeditatingselectparticleOuterShellStationary.TerrainCollision = false;
            }
            player.World.SpawnParticles(MeditatingselectparticleOuterShellStationary,null);
        }      
    }
    /// <summary>
    /// Draws the sphere around the block the entity stands in. The shell is small (0.75) until
    /// finished, and then expands to radiusIn. Unlike the other two methods, the colour is fixed
    /// for every particle and has no random part.
    /// </summary>
    protected void TrySpawnSphereSelectParticlesOuterShellStationaryTier3(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        if (entityIn.World.Side.IsServer())
        {
            return;
        }
        // The entity position is reduced to its block, so the center is the middle of that block,
        // not the entity's exact position.
        BlockPos blockPos = entityIn.Pos.AsBlockPos;
        int red = rIn;
        int green = gIn;
        int blue = bIn;
        int alpha = aIn;
        // rIn, gIn and bIn are placed directly into HsvaColor without any RGB conversion, so
        // callers' values are read as hue, saturation and value.
        AdvancedParticleProperties MeditatingselectparticleOuterShellStationary = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform((float)red, 0f),
                NatFloat.createUniform((float)green, 0f),
                NatFloat.createUniform((float)blue, 0f),
                NatFloat.createUniform((float)alpha, 0f)
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.4f, 0.15f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 150,
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.45f, 0.05f),
            ParticleModel = EnumParticleModel.Cube,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        MeditatingselectparticleOuterShellStationary.Quantity.avg = 1.2f;
        MeditatingselectparticleOuterShellStationary.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;
        MeditatingselectparticleOuterShellStationary.Velocity[1].avg = (float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble()) * 2;
        MeditatingselectparticleOuterShellStationary.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;
        MeditatingselectparticleOuterShellStationary.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f,0.8f),
            NatFloat.createUniform (-0.4f, 0.8f),
            NatFloat.createUniform (-0.4f, 0.8f)
        };
        MeditatingselectparticleOuterShellStationary.PosOffset[0].var = 0f;
        MeditatingselectparticleOuterShellStationary.PosOffset[1].var = 0f;
        MeditatingselectparticleOuterShellStationary.PosOffset[2].var = 0f;
        for (int i = 0; i < maxloopIn; i++)
        {
            Vec3d particleCenter = blockPos.ToVec3d().Add(0.5, 0.5, 0.5);
            Vec3f direction = new Vec3f((float)(entityIn.World.Rand.NextDouble() - 0.5), (float)(entityIn.World.Rand.NextDouble() - 0.5), (float)(entityIn.World.Rand.NextDouble() - 0.5)).Normalize();
            // Non-finished spawns use a fixed shell radius of 0.75 blocks. radiusIn only takes
            // effect once finished is true.
            float pointSurface = 0.75f;
            if (finishedIn == true)
            {
                pointSurface = radiusIn;
            }
            Vec3d pointA = particleCenter.AddCopy((double)(direction.X * pointSurface), (double)(direction.Y * pointSurface), (double)(direction.Z * pointSurface));
            MeditatingselectparticleOuterShellStationary.basePos.Set(pointA.X, pointA.Y, pointA.Z);
            Vec3f directionDelta = new Vec3f((float)(particleCenter.X - pointA.X), (float)(particleCenter.Y - pointA.Y), (float)(particleCenter.Z - pointA.Z)).Normalize();
            if (finishedIn == true)
            {
                // The inward speed is capped at 100 here, lower than the 250 used by the two
                // block-based spheres.
                float speedMultiplier = 100f * (float)entityIn.World.Rand.NextDouble();
                Vec3f finalVelocity = directionDelta * speedMultiplier;
                MeditatingselectparticleOuterShellStationary.Velocity[0].avg = finalVelocity.X;
                MeditatingselectparticleOuterShellStationary.Velocity[1].avg = finalVelocity.Y;
                MeditatingselectparticleOuterShellStationary.Velocity[2].avg = finalVelocity.Z;
                MeditatingselectparticleOuterShellStationary.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                MeditatingselectparticleOuterShellStationary.TerrainCollision = false;
            }
            entityIn.World.SpawnParticles(MeditatingselectparticleOuterShellStationary, null);
        }      
    }
    /// <summary>
    /// Harvests the block at Pos by dropping its harvest items at droppos and swapping the block to
    /// its "empty" state variant. It returns 0.1 on success and 0 when no usable empty variant
    /// exists.
    /// </summary>
    public float ConsumeOnePortion(IWorldAccessor world, Block block, Vec3d droppos, BlockPos Pos, Entity entity = null)
    {
        IWorldAccessor world2 = world;
        // Builds the code of the same block with its "state" variant set to "empty". An invalid
        // result means the block has no such variant.
        AssetLocation assetLocation = block.CodeWithVariant("state", "empty");
        if (!assetLocation.Valid)
        {
            // When there is no empty variant, any block entity at Pos is removed and nothing
            // drops.
            world2.BlockAccessor.RemoveBlockEntity(Pos);
            return 0;
        }
        Block block2 = world2.GetBlock(assetLocation);
        // Stops with 0 and no drops when the empty variant code does not resolve to a real block.
        if (block2?.Code == (AssetLocation)null)
        {
            return 0;
        }

        BlockBehaviorHarvestable behavior = block.GetBehavior<BlockBehaviorHarvestable>();
        if (behavior != null)
        {
            BlockDropItemStack[] harvestedStacks = behavior.harvestedStacks;
            if (harvestedStacks != null)
            {
                // Each harvest drop entry rolls its own stack. An entry whose roll gives null
                // spawns nothing.
                harvestedStacks.Foreach(delegate(BlockDropItemStack hstack)
                {
                    ItemStack itemStack = hstack.GetNextItemStack();
                    if (itemStack != null)
                    {
                        world2.SpawnItemEntity(itemStack, droppos);
                    }
                });
            }
        }
        // Without a harvestable behavior, the sound argument is null.
        world2.PlaySoundAt(behavior?.harvestingSound, Pos, 0.0, null, randomizePitch: true, 32f, 1f);
        // The swap is done only after the drops, so the harvest stacks come from the original
        // block's behavior and not from the empty variant.
        world2.BlockAccessor.ExchangeBlock(block2.BlockId, Pos);
        // Marks both the block and its block entity dirty so the changed state is sent out and
        // redrawn.
        world2.BlockAccessor.MarkBlockDirty(Pos);
        world2.BlockAccessor.MarkBlockEntityDirty(Pos);
        return 0.1f;
    }
    private bool IsAnimatableNonPlayerEntity(Entity e)
    {
        // Players are always rejected. For other entities, the match is tried first with the
        // entity cast to EntityItem, which is null for anything that is not an item, and then with
        // the entity itself.
        return !(e is EntityPlayer) && (ItemMatchesRequiredStringsForAnimateObject(e as EntityItem) || ItemMatchesRequiredStringsForAnimateObject(e));
    }
}
