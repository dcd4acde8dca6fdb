/*
 * Turns a held spell cast into a water effect on the looked-at block and the 5×5×5 cube around it.
 * While the cast is held, OnCastStep ray traces to a target block every step and sprays bluish
 * particles there through TrySpawnSphereSelectParticlesDig, which does nothing on the server. When
 * the cast ends, OnCastStop traces again and walks the cube. In that cube it breaks decor on the
 * server, puts out burning block entities and raises farmland moisture by Stats. It then plays the
 * success sound on the server and charges mana once. A missing target aborts before any mana is
 * spent.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.ability;
using dravolor.src.system.enums.attribute;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier1.general
{
    public class Hydration1 : SpellBase
    {
        /// <summary>
        /// Cost, cast time, strength and range come from the spell config. Stats is the moisture
        /// added per farmland block, and Range limits both ray traces. The success sound path is
        /// built from the lower-cased school name.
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

            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Only players get visuals; any other caster skips the block and returns false.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (byEntity as EntityPlayer);
                BlockPos blockpos = RayTraceDestinationSelectedBlockPosition(player, Range);

                if (blockpos == null)
                {
                    return false;
                }

                // Random.Next(15) yields 0–14 and Next(35) yields 0–34, so r is 60–74, g 100–114,
                // b 150–164 and alpha 220–254, giving a blue tint that varies each step.
                int r = 60 + player.World.Rand.Next(15);
                int g = 100 + player.World.Rand.Next(15);
                int b = 150 + player.World.Rand.Next(15);
                int a = 220 + player.World.Rand.Next(35);

                // The particle helper expects HSV, so the RGB triple is converted here and
                // hsv[0..2] are passed as its colour arguments.
                int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

                // Ten particles per step, with finishedIn false so they sit on the outer
                // 0.75-block sphere and keep their default drift.
                TrySpawnSphereSelectParticlesDig(player, 10, false, blockpos, hsv[0], hsv[1], hsv[2], a);
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (byEntity as EntityPlayer);

                // The delegate captures this local, so any branch inside the walk that finds
                // something to affect clears it for the check after the walk.
                bool errormessage = true;

                BlockPos blockpos = RayTraceDestinationSelectedBlockPosition(player, Range);

                if (blockpos == null)
                {
                    // Returning here skips ConsumeManaForSpell, so a cast with no target block
                    // costs nothing.
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                    return;
                }

                ICachingBlockAccessor blockaccessor = player.World.GetCachingBlockAccessor(false, false);

                // The corners are offset by ±2 on every axis, so the walk spans 5×5×5 = 125
                // positions centred on the target.
                BlockPos npos = blockpos.AddCopy(-2, -2, -2);
                BlockPos npos2 = blockpos.AddCopy(2, 2, 2);

                // Begin is called before WalkBlocks so the caching accessor starts from a fresh
                // chunk cache.
                blockaccessor.Begin();
                blockaccessor.WalkBlocks(npos, npos2, delegate (Block block, int x, int y, int z)
                {

                    // Decor is only broken on the server. On the client this branch never clears
                    // errormessage, so only fire or farmland can.
                    if (byEntity.World.Side == EnumAppSide.Server)
                    {
                        blockaccessor.BreakDecor(new BlockPos(x, y, z));
                        errormessage = false;
                    }


                    // One effect packet is sent per walked position, which makes 125 per cast,
                    // whether or not anything there changed.
                    RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 3f, this.Id);


                    // Block entities are read through the world's normal accessor. The
                    // null-conditional returns null for positions with no entity, so the behaviour
                    // check below covers those too.
                    BlockEntity blockentity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));
                    BEBehaviorBurning behavior = blockentity?.GetBehavior<BEBehaviorBurning>();

                    if (behavior != null)
                    {
                        behavior.KillFire(false);
                        errormessage = false;
                    }


                    // Farmland is edited by round-tripping through tree attributes: serialize,
                    // change moistureLevel, then load back into the same entity.
                    if (block is BlockFarmland)
                    {
                        BlockEntityFarmland blockEntity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityFarmland;
                        if (blockEntity != null)
                        {
                            TreeAttribute treeAttribute = new TreeAttribute();
                            blockEntity.ToTreeAttributes(treeAttribute);

                            if (treeAttribute.HasAttribute("moistureLevel"))
                            {
                                // The addition is capped at 1. For example, 0.8 plus a Stats of
                                // 0.3 gives 1.1, which becomes 1; 0.4 plus 0.3 stays 0.7.
                                treeAttribute.SetFloat("moistureLevel", treeAttribute.GetFloat("moistureLevel", 0) + Stats);

                                if (treeAttribute.GetFloat("moistureLevel", 0) > 1)
                                {
                                    treeAttribute.SetFloat("moistureLevel", 1);
                                }

                                // Loading the edited tree back is what applies the new moisture;
                                // changing treeAttribute alone would have no effect on the entity.
                                blockEntity.FromTreeAttributes(treeAttribute, player.World);
                            }

                            blockEntity.MarkDirty(true);
                        }
                        // Farmland clears the error even when its block entity is missing or has
                        // no moistureLevel.
                        errormessage = false;
                    }

                }, false);

                // This message can appear even though effects ran elsewhere. In either case, once
                // a target exists, the following lines still play the sound and call
                // ConsumeManaForSpell.
                if (errormessage)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                }

                // The sound plays only on the server, at the target block, with volume 1 and range
                // 16.
                if (byEntity.World.Side.IsServer())
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, (double)blockpos.X, (double)blockpos.Y, (double)blockpos.Z, null, 1f, 16f, 1f);
                }

                //Consume Spells Mana Cost
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Accepts every cancel reason and does no cleanup, since OnCastStart and OnCastStep keep
        /// no state.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Spawns maxloopIn particles on a sphere around blockposIn, in the colour given as HSV
        /// plus alpha. When finishedIn is true, they start closer in and shoot toward the centre.
        /// </summary>
        protected void TrySpawnSphereSelectParticlesDig(EntityPlayer player, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn)
        {
            // Particles are only shown on the client, so the server returns at once.
            if (player.World.Side.IsServer())
            {
                return;
            }

            BlockPos blokpos = blockposIn;
            // Despite the names, r, g and b carry the hue, saturation and value passed in, and
            // they fill HsvaColor below.
            int r = rIn;
            int g = gIn;
            int b = bIn;
            int a = aIn;

            // Blue
            AdvancedParticleProperties bps = new AdvancedParticleProperties
            {
                HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(r, 0f),
                    NatFloat.createUniform(g, 0f),
                    NatFloat.createUniform(b, 0f),
                    NatFloat.createUniform(a, 0f)
                },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[] {
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                },
                VelocityEvolve = new EvolvingNatFloat[] {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                },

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

            // particles refers to the same object as bps, so every change here and in the loop is
            // to the one instance reused for all spawns.
            AdvancedParticleProperties particles = bps;
            particles.Quantity.avg = 1.2f;
            particles.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2;
            particles.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4.0f;
            particles.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4.0f;
            // The velocity array is replaced wholesale, with each axis set to a uniform spread of
            // 0.8 around -0.4.
            particles.Velocity = new NatFloat[] { NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f) };
            // Zeroing the offset variance makes each particle start exactly at basePos instead of
            // scattered around it.
            particles.PosOffset[0].var = 0;
            particles.PosOffset[1].var = 0;
            particles.PosOffset[2].var = 0;

            Vec3d blockEdgePoint = blokpos.ToVec3d();

            // basePos is reset every pass, so the single property object yields maxloopIn
            // particles at different points.
            for (int i = 0; i < maxloopIn; i++)
            {
                Vec3d blockCenter = blokpos.ToVec3d().Add(0.5, 0.5, 0.5);
                // Three uniform values in -0.5..0.5 are normalized into a random unit direction
                // from the block centre.
                Vec3f normal = new Vec3f(((float)player.Api.World.Rand.NextDouble() - 0.5f), ((float)player.Api.World.Rand.NextDouble() - 0.5f), ((float)player.Api.World.Rand.NextDouble() - 0.5f)).Normalize();
                // The radius is 0.75 normally and 0.25 when finished. It is measured from the
                // block centre, so 0.75 lies just outside the block faces.
                float selectionBoxRadiusAvg = 0.5f + 0.25f;
                if (finishedIn)
                {
                    selectionBoxRadiusAvg = 0.5f - 0.25f;
                }
                // For example, block (10,64,10) has centre (10.5,64.5,10.5). With normal (1,0,0),
                // the particle starts at (11.25,64.5,10.5).
                Vec3d endPos = blockCenter.AddCopy(normal.X * selectionBoxRadiusAvg, normal.Y * selectionBoxRadiusAvg, normal.Z * selectionBoxRadiusAvg);
                particles.basePos.Set(endPos.X, endPos.Y, endPos.Z);
                // This is the unit vector pointing back at the centre; in the example above it is
                // (-1,0,0). It is only applied in the finished branch.
                Vec3f velo = new Vec3f((float)(blockCenter.X - endPos.X), (float)(blockCenter.Y - endPos.Y), (float)(blockCenter.Z - endPos.Z)).Normalize();

                // Finished particles get an inward speed of 0–250, a lifetime of 0.25±0.05 and no
                // terrain collision. These settings stay on the shared object for later passes.
                if (finishedIn)
                {
                    float speedFactor = 250 * (float)player.Api.World.Rand.NextDouble();
                    Vec3f newVel = velo * speedFactor;
                    particles.Velocity[0].avg = newVel.X;
                    particles.Velocity[1].avg = newVel.Y;
                    particles.Velocity[2].avg = newVel.Z;
                    particles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    particles.TerrainCollision = false;
                }


                // Each call spawns from the current basePos and velocity, so the particles differ
                // only in where they start.
                player.World.SpawnParticles(particles);
            }
        }
    }
}
