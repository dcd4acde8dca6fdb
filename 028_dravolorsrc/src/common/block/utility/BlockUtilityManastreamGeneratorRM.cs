/*
 * Draws the client-side particle stream of an active manastream generator. On each async particle
 * tick it finds the generator's block entity and stops if that entity is paused or the block code
 * lacks "-active". It then looks at the blocks directly above and below. Particles appear only
 * when at least one of those neighbours is a moonstone, bloodstone or runestone block, and the
 * neighbour below decides their direction. TrySpawnParticlesBlockPosSelectionSphere does the
 * spawning: it builds one particle template and re-randomises its colour, position and velocity
 * before each spawn.
 */
using System.Text;
using dravolor.src.common.blockentity.utility;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.utility;

/// <summary>
/// Only the particle tick and the spawn helper add behaviour; the other overrides just forward to
/// BlockUtilityGenericRM.
/// </summary>
public class BlockUtilityManastreamGeneratorRM : BlockUtilityGenericRM
{

    public static string NAME { get; } = "BlockUtilityManastreamGeneratorRM";
    public BlockUtilityManastreamGeneratorRM() { }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

    }

    public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
    {
        base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);

    }

    // Called when the block is looked at
    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        base.OnBeingLookedAt(byPlayer, blockSel, firstTick);

    }

    /// <summary>
    /// Runs on the client's async particle thread, so the block entity is read through
    /// manager.BlockAccess. A missing or different block entity, a paused one, or a block code
    /// without "-active" ends the tick with nothing spawned.
    /// </summary>
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        
        // New way of passive particles.....Basically its the same as the new way of two-block particles but instead of getting the entities within a range of the block's position, it gets the block's position it self(As its an entity)
        if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityManastreamGeneratorRM be)
        {
            
            // Only spawn particles if block is actively working/running(And not paused)
            if (!be.IsUtilityBlockPaused)
            {
                if (Code.Path.Contains("-active"))
                {
                    
                    // this is a simple block, so its position will not have to be double checked to make sure that its not out of the map
                    BlockPos particlePos = pos.AddCopy(0, 1, 0);
                    // particlePos is one block above pos and selfPos is one block below; AddCopy
                    // leaves pos itself unchanged.
                    BlockPos selfPos    = pos.AddCopy(0, -1, 0);
                
                    // first we create a value for forceful upwards particles only...
                    bool forceupwardsparticles = true;
                
                    // then we need a counter for number of neighbours that are not special blocks
                    int specialblockcount = 0;
                
                    // initialize the above block pos
                    // and check if it has a transcendent block stacked on top of it(Latest update check), if it has a transcendent block stacked on top of it, donm't force the particles upwards(Its an exception case)
                    Block blockAbove = manager.BlockAccess.GetBlock(new BlockPos(particlePos.X, particlePos.Y, particlePos.Z, pos.dimension));
                    if ((blockAbove.Code.Path.Contains("-moonstone") || blockAbove.Code.Path.Contains("-bloodstone")) || blockAbove is BlockRunestoneRM)
                    {
                        // A matching block above keeps the flag true and does not raise the count.
                        forceupwardsparticles = true;
                    }
                    else
                    {
                        // No match above counts as the first ordinary neighbour.
                        specialblockcount++;
                    }
                    // initialize the below block pos
                    // and check if it has a transcendent block stacked just below it(Latest update check), if it has a transcendent block stacked just below it, don't force the particles upwards(Its an exception case)
                    Block blockBelow = manager.BlockAccess.GetBlock(new BlockPos(selfPos.X, selfPos.Y, selfPos.Z, pos.dimension));
                    if ((blockBelow.Code.Path.Contains("-moonstone") || blockBelow.Code.Path.Contains("-bloodstone")) || blockBelow is BlockRunestoneRM)
                    {
                        // A matching block below clears the flag, and that flag is passed on as
                        // downwardparticles. So here the particles start just above the base and
                        // rise.
                        forceupwardsparticles = false;
                    }
                    else
                    {
                        // No match below counts as the second ordinary neighbour and leaves the
                        // flag true, so the particles start just below the base and fall.
                        specialblockcount++;
                    }
                
                    // Only spawn the particles if a special block is stacked just above or just below self BlockEntity
                    if (specialblockcount >= 2)
                    {
                        // A count of 2 means neither neighbour matched (for example air above and
                        // dirt below), so nothing spawns. Counts of 0 or 1 carry on.
                        return;
                    }
                
                    // Otherwise spawn particles as normal
                    int customalpha = 180;
                    int customred = 180;
                    int customgreen = 180;
                    int custombblue = 220;

                    // Ten particles per tick normally, one when reduced-particle mode is on.
                    int loops = 10;
                    if (DravoLor.config.REDUCEDPARTICLES_MODE)
                    {
                        loops = 1;
                    }

                    // The values bind by position: 180, 180 and 180 go to rIn, gIn and bIn, and
                    // 220 goes to aIn. With the extras 15, 15, 15 and 35, red lands in 180..194
                    // and alpha in 220..254. The base is pos one block up, centred in X and Z, so
                    // particles start around the generator's top face on a disc of radius 0.5.
                    this.TrySpawnParticlesBlockPosSelectionSphere(this.api.World, loops, false, pos.AddCopy(0, 1, 0), customalpha, customred, customgreen, custombblue, 15, 15, 15, 35, 0.5f, forceupwardsparticles);
                }
            }
        }
    }

    /// <summary>
    /// Spawns maxloopIn particles around the X/Z centre of blockposIn. The template is shared
    /// across the loop, and each pass overwrites its colour, base position, velocity, life and size
    /// before spawning, so every particle gets fresh random values.
    /// </summary>
    protected void TrySpawnParticlesBlockPosSelectionSphere(IWorldAccessor worldIn, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn, bool downwardparticles)
    {
        // Only the client spawns particles; the server returns at once.
        if (worldIn.Side == EnumAppSide.Server)
        {
            return;
        }
        BlockPos blockPos = blockposIn;

        var particle_object = new AdvancedParticleProperties
        {
            Quantity = NatFloat.createUniform(0.25f, 0.1f),

            Size = NatFloat.createUniform(0.14f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 250,
            GravityEffect = NatFloat.createUniform(.0f, .0f),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false,
        };
        particle_object.Velocity[1].avg = (float)(0.3 +  0.3 * worldIn.Rand.NextDouble()) * 2f;
        particle_object.Velocity[0].avg = ((float)worldIn.Rand.NextDouble() - 0.5f) / 4f;
        particle_object.Velocity[2].avg = ((float)worldIn.Rand.NextDouble() - 0.5f) / 4f;
        particle_object.PosOffset[0].var = 0f;
        particle_object.PosOffset[1].var = 0f;
        particle_object.PosOffset[2].var = 0f;
        // Centre of the block in X and Z, at the block's lower Y.
        Vec3d basePosition = blockPos.ToVec3d().Add(0.5, 0, 0.5);
        for (int i = 0; i < maxloopIn; i++)
        {

            // Random.Next(n) returns 0 to n-1, so each channel gets its base plus a random extra
            // below the range value.
            int randi_red = rIn + worldIn.Rand.Next(randomrIn);
            int randi_green = gIn + worldIn.Rand.Next(randomgIn);
            int randi_blue = bIn + worldIn.Rand.Next(randombIn);
            int randi_alpha = aIn + worldIn.Rand.Next(randomaIn);
            // The particle colour is given as HSV plus alpha, so the RGB result is converted. Zero
            // variance fixes the colour for this particle.
            int[] randi_hsv = ColorUtil.RgbToHsvInts(randi_red, randi_green, randi_blue);
            particle_object.HsvaColor = new NatFloat[4]
            {
                NatFloat.createUniform((float)randi_hsv[0], 0f),
                NatFloat.createUniform((float)randi_hsv[1], 0f),
                NatFloat.createUniform((float)randi_hsv[2], 0f),
                NatFloat.createUniform((float)randi_alpha, 0f)
            };

            // only used for sphere radius
            double randangle = worldIn.Rand.NextDouble() * 2d * Math.PI;
            // The random angle and distance pick a point on a flat disc in X and Z. Because the
            // distance is uniform, points gather more often near the centre.
            double dist = worldIn.Rand.NextDouble() * radiusIn;
            double randx = Math.Cos(randangle) * dist;
            double randz = Math.Sin(randangle) * dist;


            double particlepos = 0.05;
            // Starts 0.05 above the base height, or 0.05 below it for downward particles.
            if (downwardparticles == true)
            {
                particlepos = -0.05;
            }

            Vec3d pos = basePosition.AddCopy(randx, particlepos, randz);
            particle_object.basePos.Set(pos.X, pos.Y, pos.Z);


            // Vertical speed is 1.5..2.0, negated when downward. Sideways drift lies within ±0.05,
            // with a further 0.1 of variance applied by the NatFloat.
            float velocity_upwardamount = 1.5f + (float)worldIn.Rand.NextDouble() * 0.5f;
            float velocity_xzmovements1 = ((float)worldIn.Rand.NextDouble() - 0.5f) * 0.1f;
            float velocity_xzmovements2 = ((float)worldIn.Rand.NextDouble() - 0.5f) * 0.1f;
            
            if (downwardparticles == true)
            {
                velocity_upwardamount = -(1.5f + (float)worldIn.Rand.NextDouble() * 0.5f);
            }


            particle_object.Velocity = new NatFloat[3]
            {
                NatFloat.createUniform(velocity_xzmovements1, 0.1f),
                NatFloat.createUniform(velocity_upwardamount, 1f),
                NatFloat.createUniform(velocity_xzmovements2, 0.1f)
            };


            // Every spawned particle ends up with life 0.5 (variance 0.2) and size 0.1 (variance
            // 0.05). It grows linearly and fades out linearly.
            particle_object.LifeLength = NatFloat.createUniform(0.5f, 0.2f);
            particle_object.Size = NatFloat.createUniform(0.1f, 0.05f);

            particle_object.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.05f);
            particle_object.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f);
            worldIn.SpawnParticles(particle_object);
        }
    }

}
