/*
 * Advances plant growth in a five-by-five-by-five cube centred on the block the casting player is
 * looking at. The constructor loads tier, cost, cast time, strength (Stats) and range from the
 * spell config. OnCastStep only shows particles at the target while channelling, and OnCastStop
 * does the work. Inside the block walk, fruiting bushes, crops, plants with a block entity and
 * other block entities with timing attributes each take their own branch, and any branch that
 * changes something clears a flag shared across the walk. After the walk that flag decides between
 * a failure message and consuming mana.
 */
using ProtoBuf;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.general
{
    /// <summary>Active spell: advances the growth of plants, crops and bushes around the selected block.</summary>
    public class Growth3 : SpellBase
    {
        /// <summary>Crop/plant growth-stage advance spell (Tier 3).</summary>
        public Growth3() : base(ESpellNames.growth3.ToString())
        {
            
            // Numeric tuning comes from the spell config rather than constants, so Stats, which
            // scales every growth amount below, can change without editing this class.
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.GROWTH3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.GROWTH3_BASE_CASTTIME;
            Stats = DravoLor.configSpell.GROWTH3_BASE_STATS;
            Range = DravoLor.configSpell.GROWTH3_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // The sound path is built from the school in lower case, so for the general school it
            // becomes dravolor:sounds/effects/castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>Starts the cast; no action is taken here.</summary>
        public override void OnCastStart(
          ItemSlot itemslot,
          EntityAgent byEntity,
          BlockSelection blockSel,
          EntitySelection entitySel,
          bool firstEvent,
          ref EnumHandHandling handling,
    bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>Per-tick while channeling; spawns cast particles.</summary>
        public override bool OnCastStep(
          float secondsUsed,
          ItemSlot slot,
          EntityAgent byEntity,
          BlockSelection blockSel,
          EntitySelection entitySel,
          bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Only players can aim this spell, because both the ray trace and the particle helper
            // take an EntityPlayer.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The ray trace runs twice, once for this null check and again for the position,
                // so a tick with no block in Range spawns nothing.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    BlockPos targetPos = RayTraceDestinationSelectedBlockPosition(player, Range);
                    Vec3d SpawnPos = targetPos.ToVec3d();
                    int particleRed = 120;
                    int particleGreen = 200;
                    int particleBlue = 120;
                    int particleAplpha = 220;
                    // Particles are spawned around the targeted block's position in a green tint;
                    // the trailing numbers are passed to the helper unchanged.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 90, false, SpawnPos.AsBlockPos, particleRed, particleGreen, particleBlue, particleAplpha, 25, 115, 25, 35, 2.75f);
                }


            }
            // Returns false on every tick, whatever the target.
            return false;
        }

        /// <summary>Completes the spell: resolves hit, applies effects, consumes mana.</summary>
        public override void OnCastStop(
          float secondsUsed,
          ItemSlot slot,
          EntityAgent byEntity,
          BlockSelection blockSel,
          EntitySelection entitySel,
          bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn,
          float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Every effect is centred on this ray-traced block, not on the blockSel argument,
                // which this method never reads.
                BlockPos selectedpos = RayTraceDestinationSelectedBlockPosition(player, Range);

                // Starts as a failure and is cleared by the first block any branch changes, so one
                // affected block anywhere in the cube is enough for the cast to count.
                bool errormessage = true;

                if (selectedpos == null)
                {
                    PlayerMessageSpellFailed((byEntity as EntityPlayer), "-noblockselected");
                }
                else
                {
                    IWorldAccessor world = player.World;

                    ICachingBlockAccessor blockaccessor = player.World.GetCachingBlockAccessor(false, false);

                    // Offsets of -2 and +2 on each axis give an inclusive 5x5x5 cube, 125
                    // positions. For example, a target at (10, 64, 10) walks from (8, 62, 8) to
                    // (12, 66, 12).
                    BlockPos blockstart = selectedpos.AddCopy(-2, -2, -2);
                    BlockPos blockend = selectedpos.AddCopy(2, 2, 2);

                    // This is the exact hit point rather than the block position; every effect
                    // packet below is sent from here, so a cast touching several blocks sends
                    // several packets to the same point.
                    Vec3d particlepos = RayTraceDestination(player, Range);


                    // Begin starts a fresh caching pass on this accessor before the walk reads
                    // blocks through it.
                    blockaccessor.Begin();
                    blockaccessor.WalkBlocks(blockstart, blockend, delegate (Block block, int x, int y, int z)
                    {
                        // With riftbloom growth interaction turned off in the config, riftbloom
                        // blocks are skipped entirely and take no branch.
                        if (!DravoLor.config.BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION)
                        {
                            if (block is dravolor.src.common.block.plant.BlockRiftbloomRM)
                            {
                                return;
                            }
                        }

                        // Block entities are fetched through the world's plain block accessor at a
                        // new position each time, not through the caching accessor used for the
                        // walk.
                        BlockEntity be2 = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));

                        if (be2 != null)
                        {


                            // Fruiting bushes are handled here and always return early, so they
                            // never reach the crop, plant or generic branches below; only an
                            // Unripe bush leaves the failure flag set.
                            BEBehaviorFruitingBush beh = be2.GetBehavior<BEBehaviorFruitingBush>();

                            if (beh != null)
                            {
                                if (!beh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.Unripe))
                                {
                                    // Each cast takes 24 transition hours off a bush that is not
                                    // Unripe, whatever Stats is.
                                    beh.BState.TransitionHoursLeft = beh.BState.TransitionHoursLeft - 24d;
                                    errormessage = false;
                                }

                                // Seeds and saplings jump straight to Growing with a fresh
                                // transition timer, which replaces the 24-hour reduction applied
                                // just above.
                                if (beh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.Sapling) || beh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.Seed))
                                {
                                    beh.BState.Growthstate = EnumFruitingBushGrowthState.Growing;
                                    beh.BState.TransitionHoursLeft = beh.GetHoursForNextStage();
                                    beh.onUpdate();
                                }

                                // Example: a Growing bush with 20 hours left drops to -4, so it
                                // becomes Ripe and gets a new timer below. An Unripe bush whose
                                // timer is already at or below zero changes no state here but
                                // still gets its timer reset.
                                if (beh.BState.TransitionHoursLeft <= 0d)
                                {
                                    if (beh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.Growing))
                                    {
                                        beh.BState.Growthstate = EnumFruitingBushGrowthState.Ripe;
                                    }
                                    else if (beh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.Ripe))
                                    {
                                        beh.BState.Growthstate = EnumFruitingBushGrowthState.Unripe;
                                        // Ripening to Unripe takes nutrients from the soil block
                                        // entity directly below the bush; without soil there, the
                                        // stage changes and nothing is consumed.
                                        BlockEntitySoilNutrition becrop = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z).DownCopy()) as BlockEntitySoilNutrition;

                                        if (becrop != null)
                                        {
                                            if (block.HasBehavior(typeof(BlockBehaviorFruitingBush)))
                                            {
                                                BlockBehaviorFruitingBush behavior = block.GetBehavior<BlockBehaviorFruitingBush>();

                                                EnumFruitingBushHealthState stat = beh.GetHealthState();
                                                // The nutrient table is looked up by the health
                                                // state's name in lower case, then cloned before the
                                                // multiplications below.
                                                NpkNutrients required = behavior.nutrientUseByHealthState[stat.ToString().ToLowerInvariant()].Clone();

                                                // The trait multiplier comes from getNutrientUseMul:
                                                // 1.3 for weakrooted, 0.7 for strongrooted,
                                                // otherwise 1.
                                                required *= getNutrientUseMul(beh.BState);

                                                float ageMonths = (float)(player.World.Calendar.TotalDays - beh.BState.MatureTotalDays) / player.World.Calendar.DaysPerYear;
                                                // The exponent is the days since the bush matured
                                                // divided by the calendar's days per year, so a bush
                                                // that matured one DaysPerYear ago uses 0.85 times
                                                // the amount and an older one uses less.
                                                required *= (float)Math.Pow(0.85f, ageMonths);

                                                becrop.ConsumeNutrients(EnumSoilNutrient.N, required.N);
                                                becrop.ConsumeNutrients(EnumSoilNutrient.P, required.P);
                                                becrop.ConsumeNutrients(EnumSoilNutrient.K, required.K);
                                                becrop.MarkDirty(true, null);
                                            }
                                        }
                                    }

                                    beh.BState.TransitionHoursLeft = beh.GetHoursForNextStage();
                                    beh.onUpdate();
                                }

                                // The bush's block entity is marked dirty even when nothing
                                // changed; the return then keeps the bush out of the crop, plant
                                // and generic branches.
                                be2.MarkDirty(true, null);
                                return;
                            }

                        }

                        if ((block) is BlockCrop)
                        {
                            // CurrentStage parses the numeric last code part, so a crop ending in
                            // 3 with Stats 2 checks whether a stage 5 variant exists. A fully
                            // grown crop fails this check and is left alone.
                            int maxAddedGrowthStage = CurrentStage(block) + (int)Stats;
                            if (world.GetBlock(block.CodeWithParts(maxAddedGrowthStage + "")) != null)
                            {
                                // Although the check above looks Stats stages ahead, the block
                                // placed is the next single stage (3 to 4 in the example).
                                Block blockgrowthstage = GetNextGrowthStageBlock(byEntity.World, block);

                                // The block is replaced through the world accessor; the dirty mark
                                // then goes through the caching accessor at the same position.
                                byEntity.World.BlockAccessor.SetBlock(blockgrowthstage.Id, new BlockPos(x, y, z));
                                blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));

                                
                                RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3, Id);
                                errormessage = false;
                            }
                            else
                            {
                                //do nothing if crop is fully grown
                            }
                        }
                        else
                        if ((block) is BlockPlant)
                        {
                            BlockEntitySapling be = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntitySapling;

                            if (be != null)
                            {
                                // The sapling is changed by serialising it to a tree, editing the
                                // tree and loading it back, since the value is read only from its
                                // attributes here.
                                TreeAttribute bemodify = new TreeAttribute();
                                be.ToTreeAttributes(bemodify);
                                if (bemodify.HasAttribute("totalHoursTillGrowth"))
                                {
                                    // Stats days are subtracted as hours, so Stats 2 takes 48
                                    // hours off the remaining growth time.
                                    bemodify.SetDouble("totalHoursTillGrowth", bemodify.GetDouble("totalHoursTillGrowth", 0) - 24f * Stats);
                                    be.FromTreeAttributes(bemodify, byEntity.World);
                                    be.MarkDirty(true, null);
                                }

                                blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));
                                blockaccessor.MarkBlockEntityDirty(new BlockPos(x, y, z));

                                RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3, Id);
                                errormessage = false;
                            }
                            else
                            {
                                // A plant without a sapling entity may still have some other block
                                // entity; only the three timing attributes below are touched on
                                // it.
                                BlockEntity beplant = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));

                                if (be == null && beplant != null)
                                {
                                   

                                    TreeAttribute bemodify = new TreeAttribute();
                                    beplant.ToTreeAttributes(bemodify);
                                    if (bemodify.HasAttribute("totalHoursTillGrowth"))
                                    {
                                        bemodify.SetDouble("totalHoursTillGrowth", bemodify.GetDouble("totalHoursTillGrowth", 0) - 24f * Stats);
                                        beplant.FromTreeAttributes(bemodify, byEntity.World);
                                        beplant.MarkDirty(true, null);
                                    }

                                    if (bemodify.HasAttribute("lastCheckAtTotalDays"))
                                    {
                                        // This value is counted in days, so it moves back by Stats
                                        // itself instead of by 24 times Stats.
                                        bemodify.SetDouble("lastCheckAtTotalDays", bemodify.GetDouble("lastCheckAtTotalDays", 0) - 1f * Stats);
                                        // Each load reads the same tree, which already holds the
                                        // earlier edits, so later loads keep the changes made
                                        // above.
                                        beplant.FromTreeAttributes(bemodify, byEntity.World);
                                        beplant.MarkDirty(true, null);
                                    }

                                    if (bemodify.HasAttribute("blossomAt"))
                                    {
                                        bemodify.SetDouble("blossomAt", bemodify.GetDouble("blossomAt", 0) - 24f * Stats);
                                        beplant.FromTreeAttributes(bemodify, byEntity.World);
                                        beplant.MarkDirty(true, null);
                                    }

                                    // Only a plant entity with at least one of the three
                                    // attributes counts as affected; a block entity with none of
                                    // them leaves the flag set.
                                    if (bemodify.HasAttribute("totalHoursTillGrowth") || bemodify.HasAttribute("lastCheckAtTotalDays") || bemodify.HasAttribute("blossomAt"))
                                    {
                                        blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));
                                        blockaccessor.MarkBlockEntityDirty(new BlockPos(x, y, z));

                                        RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3, Id);
                                        errormessage = false;
                                    }
                                }
                            }
                        }
                        else if (block.Id != 0)
                        {
                            //all other blocks that arent air

                            BlockEntity be3 = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));

                            if (be3 != null)
                            {
                                // Any other block entity with a growth or blossom timer, such as
                                // one that is not a crop or plant block, is sped up the same way,
                                // by 24 times Stats hours.
                                TreeAttribute bemodify = new TreeAttribute();
                                be3.ToTreeAttributes(bemodify);
                                if (bemodify.HasAttribute("totalHoursTillGrowth"))
                                {
                                    bemodify.SetDouble("totalHoursTillGrowth", bemodify.GetDouble("totalHoursTillGrowth", 0) - 24f * Stats);
                                    be3.FromTreeAttributes(bemodify, byEntity.World);
                                    be3.MarkDirty(true, null);
                                }

                                if (bemodify.HasAttribute("blossomAt"))
                                {
                                    bemodify.SetDouble("blossomAt", bemodify.GetDouble("blossomAt", 0) - 24f * Stats);
                                    be3.FromTreeAttributes(bemodify, byEntity.World);
                                    be3.MarkDirty(true, null);
                                }

                                if (bemodify.HasAttribute("totalHoursTillGrowth") || bemodify.HasAttribute("blossomAt"))
                                {
                                    blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));
                                    blockaccessor.MarkBlockEntityDirty(new BlockPos(x, y, z));

                                    RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3, Id);
                                    errormessage = false;
                                }
                            }
                        }
                    }, false);

                    // Mana is spent once per successful cast, however many blocks in the cube
                    // changed; a cast that changed nothing shows the same message as having no
                    // target.
                    if (errormessage)
                    {
                        PlayerMessageSpellFailed((byEntity as EntityPlayer), "-noblockselected");
                    }
                    else
                    {
                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                    }

                    // The completion sound plays on the server for any cast that had a target,
                    // whether or not a block was affected.
                    if (byEntity.World.Side.IsServer())
                    {
                        byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, selectedpos.X, selectedpos.Y, selectedpos.Z, null, 1f, 16f, 1f);
                    }



                }



            }
        }

        /// <summary>Cancels the in-progress cast without firing.</summary>
        public override bool OnCastCancel(
          float secondsUsed,
          ItemSlot slot,
          EntityAgent byEntity,
          BlockSelection blockSel,
          EntitySelection entitySel,
          EnumItemUseCancelReason cancelReason,
    bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn
    )
        {
            // Always reports the cancel as accepted; nothing set up by the cast needs undoing,
            // since OnCastStart does nothing.
            return true;
        }

        /// <summary>
        /// Reads the growth stage from the last part of the block code; if that part is not a
        /// number, TryParse leaves the result at 0.
        /// </summary>
        private int CurrentStage(Block blockIn)
        {
            int.TryParse(blockIn.LastCodePart(), out int outvalue);
            return outvalue;
        }
        /// <summary>
        /// Returns the next stage's block, or stage 1 if the next stage does not exist. The crop
        /// branch only calls this after its own existence check, so it gets the next stage there.
        /// </summary>
        private Block GetNextGrowthStageBlock(IWorldAccessor world, Block blockIn)
        {
            int currentgrowthstage = CurrentStage(blockIn) + 1;

            if (world.GetBlock(blockIn.CodeWithParts(currentgrowthstage + "")) == null)
            {
                return world.GetBlock(blockIn.CodeWithParts(1 + ""));
            }

            return world.GetBlock(blockIn.CodeWithParts(currentgrowthstage + ""));
        }

        /// <summary>
        /// Both trait checks use the bush state's trait list; weakrooted is tested first, so a bush
        /// with both traits uses 1.3.
        /// </summary>
        protected virtual float getNutrientUseMul(FruitingBushState bState)
        {
            // Weakroot branches need more fertilizer
            if (bState.Traits.Contains("weakrooted")) return 1.3f;

            // strongroot branches need less fertilizer
            if (bState.Traits.Contains("strongrooted")) return 0.7f;

            return 1f;
        }
    }
}
