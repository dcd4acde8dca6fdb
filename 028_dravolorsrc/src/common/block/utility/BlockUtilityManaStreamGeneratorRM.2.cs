/*
 * Draws the client-side particle stream of a manastream generator block. The other overridden
 * hooks add nothing and defer to BlockUtilityGenericRM. On each async particle tick it finds the
 * matching block entity and skips it if it is paused or if the block variant is not active. It
 * then checks the blocks directly above and below for moonstone, bloodstone or a BlockRunestoneRM,
 * and draws nothing when neither qualifies. Otherwise it picks a direction and passes a colour
 * range, particle count and radius to TrySpawnParticlesBlockPosSelectionSphere, which mutates one
 * AdvancedParticleProperties object before each SpawnParticles call.
 */
using System;
using System.Text;
using dravolor.src.common.blockentity.utility;
using dravolor.src.common.particle;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.common.block.utility;

/// <summary>
/// Utility block that adds a stone-gated particle effect on top of BlockUtilityGenericRM.
/// </summary>
public class BlockUtilityManastreamGeneratorRM : BlockUtilityGenericRM
{
    public static string NAME { get; } = "BlockUtilityManastreamGeneratorRM";

    public BlockUtilityManastreamGeneratorRM()
    {


    }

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

    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        base.OnBeingLookedAt(byPlayer, blockSel, firstTick);
    }

    /// <summary>
    /// Returns the shared RunWorldInteraction help only when a generator block entity sits at the
    /// selected position; any other or missing entity falls back to the default block help.
    /// </summary>
    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (world.BlockAccessor.GetBlockEntity(selection.Position) is BlockEntityUtilityManastreamGeneratorRM rbm)
        {
            return RunWorldInteraction(rbm, world);
        }

        return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
    }

    /// <summary>
    /// Runs on the client particle thread; if the block entity is missing or of another type,
    /// nothing is drawn.
    /// </summary>
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityManastreamGeneratorRM rbm)
        {
            // A paused generator draws nothing, even when its block code is an active variant.
            if (rbm.IsUtilityBlockPaused == true)
            {
            }
            else
            {
                // The active state is read from the block code, not from the entity: only variants
                // whose path contains "-active" emit particles.
                if (Code.Path.Contains("-active"))
                {
                    // UPORDOWN is later passed as the downwardparticles argument, so true makes
                    // the particles travel down and false makes them travel up.
                    bool UPORDOWN = true; //default up

                    // Counts the neighbours, above and below, that are not a qualifying stone, so
                    // it reaches 2 only when neither one is.
                    int NumberOfRunestones = 0;

                    BlockPos PositionTriUP = pos.AddCopy(0, 1, 0);
                    Block blockAbove = manager.BlockAccess.GetBlock(new BlockPos(PositionTriUP.X, PositionTriUP.Y, PositionTriUP.Z, 0));
                    // A block qualifies if its code path contains "-moonstone" or "-bloodstone",
                    // or if it is a BlockRunestoneRM.
                    if (
                        blockAbove.Code.Path.Contains("-moonstone") ||
                        blockAbove.Code.Path.Contains("-bloodstone") ||
                        blockAbove is BlockRunestoneRM
                       )
                    {
                        UPORDOWN = true;
                    }
                    else
                    {
                        NumberOfRunestones++;
                    }

                    BlockPos PositionTriDOWN = pos.AddCopy(0, -1, 0);
                    Block blockBelow = manager.BlockAccess.GetBlock(new BlockPos(PositionTriDOWN.X, PositionTriDOWN.Y, PositionTriDOWN.Z, 0));
                    if (
                        blockBelow.Code.Path.Contains("-moonstone") ||
                        blockBelow.Code.Path.Contains("-bloodstone") ||
                        blockBelow is BlockRunestoneRM
                       )
                    {
                        // This check runs after the one above, so its result wins when both
                        // neighbours qualify: only above gives true (downward), only below gives
                        // false (upward), and both give false.
                        UPORDOWN = false;
                    }
                    else
                    {
                        NumberOfRunestones++;
                    }

                    // Neither neighbour qualifies, so nothing is drawn this tick.
                    if (NumberOfRunestones >= 2)
                    {
                        return;
                    }

                    // Base colour and alpha; the extras are added per particle. Rand.Next(n)
                    // returns 0 to n-1, so each RGB channel ends up between 180 and 194 and alpha
                    // between 220 and 254.
                    int colorR = 180;
                    int colorG = 180;
                    int colorB = 180;
                    int colorA = 220;

                    int randomColorR = 15; //extras
                    int randomColorG = 15; //extras
                    int randomColorB = 15; //extras

                    int randomColorA = (35); //extras

                    // Number of spawn batches per tick; it drops to 1 when the config's
                    // REDUCEDPARTICLES_MODE is on.
                    int amountParticles = 10;
                    if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                    {
                        amountParticles = 1;
                    }

                    // Particles are based on the block above the generator, within a 0.5-block
                    // radius of its centre column, whichever direction they travel.
                    TrySpawnParticlesBlockPosSelectionSphere(api.World, amountParticles, false, pos.AddCopy(0, 1, 0),
                    colorR, colorG, colorB, colorA,
                    randomColorR, randomColorG, randomColorB, randomColorA,
                    0.5f,
                    UPORDOWN);
                }
                else
                {
                }
            }
        }
    }
    /// <summary>
    /// Spawns maxloopIn batches around the horizontal centre of blockposIn, each with its own
    /// colour, start point and velocity.
    /// </summary>
    protected void TrySpawnParticlesBlockPosSelectionSphere(
     IWorldAccessor worldIn, int maxloopIn, bool finishedIn, BlockPos blockposIn,
     int rIn, int gIn, int bIn, int aIn,
     int randomrIn, int randomgIn, int randombIn, int randomaIn,
     float radiusIn, bool downwardparticles)
    {
        // Particles are only visual, so on the server side it returns without spawning.
        if (worldIn.Side.IsServer())
        {
            return;
        }
        BlockPos blockPos = blockposIn;


        // One properties object is built once and then mutated inside the loop before each spawn
        // call, so each value set in the loop applies to the batch spawned right after it.
        AdvancedParticleProperties ParticlesSecondaryOptional = new AdvancedParticleProperties()
        {

            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Size = NatFloat.createUniform(0.14f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 150,
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };

        // Raises the quantity average from 0.8 to 1.2 and keeps the 0.1 variance from the
        // initializer.
        ParticlesSecondaryOptional.Quantity.avg = 1.2f;
        ParticlesSecondaryOptional.Velocity[1].avg = (float)(0.3 + (0.3 * worldIn.Rand.NextDouble())) * 2; //float positive UP
        ParticlesSecondaryOptional.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4; //float NOT AROUND X
        ParticlesSecondaryOptional.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4; //float NOT AROUND Z
        // Zero position variance keeps each particle exactly at the basePos chosen in the loop.
        ParticlesSecondaryOptional.PosOffset[0].var = 0;
        ParticlesSecondaryOptional.PosOffset[1].var = 0;
        ParticlesSecondaryOptional.PosOffset[2].var = 0;


        // Adding 0.5 on X and Z moves the origin to the horizontal centre of the block; Y stays on
        // its bottom face.
        Vec3d pos = blockPos.ToVec3d().Add(0.5, 0, 0.5);
        for (int i = 0; i < maxloopIn; i++)
        {
            // Each channel is its base plus Rand.Next(extra); with the caller's 180 and 15, that
            // gives 180 to 194.
            int op = (rIn + worldIn.Rand.Next(randomrIn));
            int os = (gIn + worldIn.Rand.Next(randomgIn));
            int od = (bIn + worldIn.Rand.Next(randombIn));
            int oa = (aIn + worldIn.Rand.Next(randomaIn));
            // Converts the jittered RGB into hue, saturation and value ints in the order HsvaColor
            // expects; alpha is passed through as it is.
            int[] hsl = ColorUtil.RgbToHsvInts(op, os, od);

            // Zero variance locks this batch to exactly the colour just drawn.
            ParticlesSecondaryOptional.HsvaColor = new NatFloat[] {
                NatFloat.createUniform(hsl[0], 0),
                NatFloat.createUniform( hsl[1], 0),
                NatFloat.createUniform( hsl[2], 0),
                NatFloat.createUniform( oa, 0) };

            // Picks a random angle in 0..2π and a distance up to radiusIn, which gives a point on
            // a horizontal disc. Because the distance is uniform, points cluster near the centre.
            // For example, angle π/2 with r 0.4 gives x 0 and z 0.4.
            double _r = worldIn.Rand.NextDouble() * 2 * Math.PI;
            double r = worldIn.Rand.NextDouble() * radiusIn;
            double newx = Math.Cos(_r) * r;
            double newz = Math.Sin(_r) * r;
            // Starts 0.05 above the base Y, or 0.05 below it for downward particles.
            double newy = 0.05;
            if (downwardparticles)
            {
                newy = -0.05;
            }
            var posNew = pos.AddCopy(newx, newy, newz);
            ParticlesSecondaryOptional.basePos.Set(posNew.X, posNew.Y, posNew.Z);

            // Vertical speed is 1.5 to 2.0, negated for downward particles; horizontal drift
            // averages within ±0.05 before the 0.1 variance below is applied.
            float velocityY = 1.5f + (float)worldIn.Rand.NextDouble() * 0.5f;
            var velocityX = ((float)worldIn.Rand.NextDouble() - 0.5f) * 0.1f;
            var velocityZ = ((float)worldIn.Rand.NextDouble() - 0.5f) * 0.1f;

            if (downwardparticles)
            {
                velocityY = -(1.5f + (float)worldIn.Rand.NextDouble() * 0.5f);
            }

            // A new Velocity array is assigned on every iteration, so this one, not the averages
            // set before the loop, is what each spawn uses.
            ParticlesSecondaryOptional.Velocity = new NatFloat[] { NatFloat.createUniform(velocityX, 0.1f), NatFloat.createUniform(velocityY, 1), NatFloat.createUniform(velocityZ, 0.1f) };
            // Lifetime 0.5±0.2 and size 0.1±0.05 growing linearly, with opacity fading linearly;
            // these replace the initializer values for every spawn.
            ParticlesSecondaryOptional.LifeLength = NatFloat.createUniform(0.5f, 0.2f);
            ParticlesSecondaryOptional.Size = NatFloat.createUniform(0.1f, 0.05f);
            ParticlesSecondaryOptional.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.05f);
            ParticlesSecondaryOptional.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f);
            // Spawns one batch from the properties as they stand now; the next iteration then
            // mutates the same object.
            worldIn.SpawnParticles(ParticlesSecondaryOptional, null);
        }
    }
}
