/*
 * Holding this tier-1 spell shows particles at the targeted block; releasing it affects every
 * block in a 5×5×5 cube centred on that block. On each cube position it sends an effect packet,
 * breaks decor on the server, puts out anything with a burning behaviour and adds moisture to
 * farmland. OnCastStep handles the particles while the cast is held, and OnCastStop does all of
 * the world changes. Both trace the target again on every call rather than keeping it between
 * calls. A failure message is sent when nothing in the cube counted as a hit. Mana is charged
 * whenever a target position was found.
 */
using dravolor;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
#nullable disable
namespace dravolor.src.system.spells.researched.tier1.general;
public class Hydration1 : SpellBase
{
    /// <summary>
    /// Every tuning value is read from DravoLor.configSpell here, so that config must already
    /// be loaded when an instance is created.
    /// </summary>
    public Hydration1() : base(ESpellNames.hydration1.ToString())
    {
        Tier = 1;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.general.ToString();
        ManaCost = DravoLor.configSpell.HYDRATION1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.HYDRATION1_BASE_CASTTIME;
        Stats = DravoLor.configSpell.HYDRATION1_BASE_STATS;
        Range = DravoLor.configSpell.HYDRATION1_BASE_RANGE;
        RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
        // The sound path comes from the lowercased school, so the general school gives
        // "castcomplete-general.ogg".
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }
    /// <summary>
    /// Nothing is prepared at cast start; the target is traced again in each step and at stop.
    /// </summary>
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }
    /// <summary>
    /// Runs repeatedly while the cast is held, and re-traces the target each time so the particles
    /// follow the player's aim; it always returns false.
    /// </summary>
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;
            BlockPos pos = RayTraceDestinationSelectedBlockPosition(player, Range);
            // Each RGB channel gets a random offset of 0–14 on a fixed base, so red falls in
            // 60–74; alpha uses Next(35), giving 220–254.
            int r = 60 + player.World.Rand.Next(15);
            int g = 100 + player.World.Rand.Next(15);
            int b = 150 + player.World.Rand.Next(15);
            int a = 220 + player.World.Rand.Next(35);
            // The spawner places these values in HsvaColor, so the RGB colour is converted to HSV
            // first.
            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
            TrySpawnSphereSelectParticlesDig(player, 10, false, pos, hsv[0], hsv[1], hsv[2], a);
        }
        return false;
    }
    /// <summary>
    /// Applies the spell's effect once, at the position found when the cast is released.
    /// </summary>
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;
            bool errormessage = true;
            BlockPos pos = RayTraceDestinationSelectedBlockPosition(player, Range);
            // Without a target the spell stops here, before any mana is spent or any sound is
            // played.
            if (pos == null)
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                return;
            }
            ICachingBlockAccessor blockaccessor = player.World.GetCachingBlockAccessor(false, false);
            // Offsets of −2 and +2 on each axis give a 5×5×5 cube, which is 125 positions.
            BlockPos minpos = pos.AddCopy(-2, -2, -2);
            BlockPos maxpos = pos.AddCopy(2, 2, 2);
            // Begin readies the caching accessor for this walk; it is called before WalkBlocks
            // uses the accessor.
            blockaccessor.Begin();
            blockaccessor.WalkBlocks(minpos, maxpos, delegate (Block block, int x, int y, int z)
            {
                // Only the server breaks decor. Because this step also clears the failure flag,
                // every visited position counts as a hit on the server.
                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    blockaccessor.BreakDecor(new BlockPos(x, y, z, player.Pos.Dimension), null);
                    errormessage = false;
                }
                // An effect packet is sent for every position in the cube, whatever is there;
                // Add(0, 0, 0) leaves the position unchanged.
                RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, player.Pos.Dimension).Add(0, 0, 0), 3, Id);
                BlockEntity blockentity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, player.Pos.Dimension));
                // Any block entity that carries a burning behaviour has its fire put out, and that
                // counts as a hit.
                BEBehaviorBurning cat = blockentity != null ? blockentity.GetBehavior<BEBehaviorBurning>() : null;
                if (cat != null)
                {
                    cat.KillFire(false);
                    errormessage = false;
                }
                if (block is BlockFarmland)
                {
                    BlockEntityFarmland be = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, player.Pos.Dimension)) as BlockEntityFarmland;
                    if (be != null)
                    {
                        // Moisture is changed by writing the farmland's state to a tree, editing
                        // it and reading it back. For example, 0.7 plus a Stats of 0.5 gives 1.2,
                        // which is clamped to 1. If the attribute is missing, nothing is changed.
                        TreeAttribute tree = new TreeAttribute();
                        be.ToTreeAttributes(tree);
                        if (tree.HasAttribute("moistureLevel"))
                        {
                            tree.SetFloat("moistureLevel", tree.GetFloat("moistureLevel", 0) + Stats);
                            if (tree.GetFloat("moistureLevel", 0) > 1)
                            {
                                tree.SetFloat("moistureLevel", 1);
                            }
                            be.FromTreeAttributes(tree, player.World);
                        }
                        // The block entity is marked dirty even when the tree had no
                        // moistureLevel.
                        be.MarkDirty(true, null);
                    }
                    // Any farmland block counts as a hit, even if it has no block entity.
                    errormessage = false;
                }
            }, false);
            if (errormessage)
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
            }
            // The completion sound plays only on the server, at the target, with a range of 16
            // blocks.
            if (byEntity.World.Side.IsServer())
            {
                byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, pos.X, pos.Y, pos.Z, null, volume: 1f, range: 16f, pitch: 1f);
            }
            // Mana is charged after the walk whether or not the failure message was sent;
            // isspellscrollIn is passed through to the charge.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }
    /// <summary>
    /// A cancel is always accepted, and nothing needs to be undone because all changes happen at
    /// stop.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
    /// <summary>
    /// Works only on the client and does nothing for a null position. The four colour arguments are
    /// used as hue, saturation, value and alpha.
    /// </summary>
    protected void TrySpawnSphereSelectParticlesDig(EntityPlayer player, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn)
    {
        if (player.World.Side.IsServer() || blockposIn == null)
        {
            return;
        }

        BlockPos blockpos = blockposIn;
        int r = rIn;
        int g = gIn;
        int b = bIn;
        int a = aIn;

        // Every colour channel has zero variance, so all particles spawned in one call share the
        // exact colour passed in.
        AdvancedParticleProperties particlesspnwawn = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[4] {
                NatFloat.createUniform(r,0),
                NatFloat.createUniform(g,0),
                NatFloat.createUniform(b,0),
                NatFloat.createUniform(a,0)
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[3] {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]{
                EvolvingNatFloat.create (EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create (EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create (EnumTransformFunction.QUADRATIC, -0.2f),
            },
            Size = NatFloat.createUniform(0.14f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 150,
            GravityEffect = NatFloat.createUniform(0, 0),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false,
        };
        particlesspnwawn.Quantity.avg = 1.2f;
        particlesspnwawn.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2f;
        particlesspnwawn.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5f) * 0.25f;
        particlesspnwawn.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5f) * 0.25f;
        // This replaces the whole Velocity array with new, wider uniform ranges.
        particlesspnwawn.Velocity = new NatFloat[3]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        // Position variance is set to zero so that each particle starts exactly at basePos.
        particlesspnwawn.PosOffset[0].var = 0;
        particlesspnwawn.PosOffset[1].var = 0;
        particlesspnwawn.PosOffset[2].var = 0;

        for (int i = 0; i < maxloopIn; i++)
        {
            // Each particle starts at a random point on a sphere around the block centre. The
            // radius is 0.75, or 0.25 when finishedIn is set. The direction comes from three
            // random components in −0.5 to 0.5, normalised.
            Vec3d pos = blockpos.ToVec3d().Add(0.5, 0.5, 0.5);
            Vec3f dir = new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5f), (float)(player.Api.World.Rand.NextDouble() - 0.5f), (float)(player.Api.World.Rand.NextDouble() - 0.5f)).Normalize(); // direction from block centre towards selection box surface
            float dist = 0.75f;
            if (finishedIn) dist = 0.25f;
            Vec3d startVec = pos.AddCopy(dir.X * dist, dir.Y * dist, dir.Z * dist);
            particlesspnwawn.basePos.Set(startVec.X, startVec.Y, startVec.Z); // select a random start position for particle
            // This unit vector points from the start position back toward the centre. It only
            // becomes the particle's velocity in the finishedIn branch.
            Vec3f velocity = new Vec3f((float)(pos.X - startVec.X), (float)(pos.Y - startVec.Y), (float)(pos.Z - startVec.Z)).Normalize(); // get direction of travel
            if (finishedIn)
            {
                // When finished, particles rush inward at a random speed from 0 to 250 along that
                // vector and live longer, about 0.25. In this file the caller always passes false,
                // so that branch is not used here.
                float speedfinal = 250f * (float)player.Api.World.Rand.NextDouble();
                Vec3f speed = velocity * speedfinal;
                particlesspnwawn.Velocity[0].avg = speed.X;
                particlesspnwawn.Velocity[1].avg = speed.Y;
                particlesspnwawn.Velocity[2].avg = speed.Z;
                particlesspnwawn.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                particlesspnwawn.TerrainCollision = false;
            }
            player.World.SpawnParticles(particlesspnwawn);
        }
    }
}
