/*
 * Defines a tier-2 light spell that speeds plant growth in a 3×3×3 cube around the block the
 * caster looks at. While casting, it only shows a particle sphere at the ray-traced block; the
 * effect runs when casting stops. OnCastStop walks the cube and handles each block in one of three
 * ways: it pushes fruiting bushes toward ripeness, swaps crops for their next stage block, or cuts
 * growth timers stored on saplings and other block entities by 24 hours per point of Stats. A flag
 * shared across the walk decides between a failure message and spending mana.
 */
using dravolor.src.common.block.plant;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.general
{
    public class Growth2 : SpellBase
    {
        /// <summary>
        /// Registers under the growth2 spell name and reads cost, cast time, Stats and Range from
        /// the spell config. The success sound path is built from the lowercased school name, so
        /// general gives castcomplete-general.ogg.
        /// </summary>
        public Growth2() : base(nameof(ESpellNames.growth2))
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.GROWTH2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.GROWTH2_BASE_CASTTIME;
            Stats = DravoLor.configSpell.GROWTH2_BASE_STATS;
            Range = DravoLor.configSpell.GROWTH2_BASE_RANGE;

            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Runs on every cast step and does no growth. It only draws a particle sphere at the
        /// targeted block, so nothing changes in the world until OnCastStop.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    // The ray trace is repeated here instead of reusing the checked result, so the
                    // target is computed twice per step.
                    var blockPos = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int minR = 120;
                    int maxR = 200;
                    int minG = 120;
                    int maxG = 220;
                    // The particle bounds are fixed literals rather than config values.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 30, false, blockPos.AsBlockPos, minR, maxR, minG, maxG, 25, 115, 25, 35, 1.75f);
                }
            }
            // Returns false on every step, whether or not a block was hit.
            return false;
        }

        /// <summary>
        /// Applies the growth effect. A single cast can change up to 27 blocks, and mana is charged
        /// once only if at least one of them changed.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                var player = (EntityPlayer)byEntity;
                // This stays true unless a bush, crop, sapling or timed block entity is changed.
                // It decides between the failure message and spending mana.
                var errormessage = true;
                // A null result means nothing is within Range, and the cast ends with only the
                // failure message: no mana spent and no sound.
                var blockpos = RayTraceDestinationSelectedBlockPosition(player, Range);

                if (blockpos == null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                }
                else
                {
                    // The caching accessor is started with Begin before the walk. It supplies the
                    // block for each position, while block-entity reads and SetBlock go through
                    // World.BlockAccessor.
                    var blockaccessor = player.World.GetCachingBlockAccessor(false, false);

                    // Offsets of one in each direction give a 3×3×3 cube of 27 positions centred
                    // on the target.
                    var range_from = blockpos.AddCopy(-1, -1, -1);
                    var range_to = blockpos.AddCopy(1, 1, 1);
                    // This is the exact ray hit point. Every changed block sends its effect packet
                    // to this same point, not to its own position.
                    var particlepos = RayTraceDestination(player, Range);

                    blockaccessor.Begin();
                    blockaccessor.WalkBlocks(range_from, range_to, (block, x, y, z) =>
                    {
                        // When riftbloom interaction is disabled in config, riftbloom blocks are
                        // skipped before any other check.
                        if (!DravoLor.config.BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION)
                        {
                            if (block is BlockRiftbloomRM)
                            {
                                return;
                            }
                        }

                        var entity = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));
                        if (entity != null)
                        {
                            var bh = entity.GetBehavior<BEBehaviorFruitingBush>();
                            if (bh != null)
                            {
                                // Ripe bushes get no time taken off here and do not clear the
                                // failure flag. The cast can still fail if ripe bushes are the
                                // only plants in range.
                                if (!bh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.Ripe))
                                {
                                    // Bushes lose a fixed 24 hours; Stats is not applied on this
                                    // path.
                                    bh.BState.TransitionHoursLeft = bh.BState.TransitionHoursLeft - 24;
                                    errormessage = false;
                                }
                                // Seed and Young jump straight to Mature with a fresh stage timer.
                                // This overwrites the 24-hour cut just made, so the cut only
                                // counts for Mature and Flowering.
                                if (bh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.Seed) || bh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.Young))
                                {
                                    bh.BState.Growthstate = EnumFruitingBushGrowthState.Mature;
                                    bh.BState.TransitionHoursLeft = bh.GetHoursForNextStage();
                                    bh.onUpdate();
                                }
                                // Example: a Mature bush with 20 hours left drops to -4, so it
                                // becomes Flowering. A bush with 30 hours left drops to 6 and
                                // keeps its stage.
                                if (bh.BState.TransitionHoursLeft <= 0)
                                {
                                    if (bh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.Mature))
                                    {
                                        bh.BState.Growthstate = EnumFruitingBushGrowthState.Flowering;
                                    }
                                    else if (bh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.Flowering))
                                    {
                                        bh.BState.Growthstate = EnumFruitingBushGrowthState.Ripe;
                                        // Ripening draws nutrients from the soil block entity
                                        // directly below the bush. If there is none, the bush
                                        // still ripens without any cost.
                                        var be = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z).DownCopy()) as BlockEntitySoilNutrition;
                                        if (be != null)
                                        {
                                            if (block.HasBehavior<BlockBehaviorFruitingBush>())
                                            {
                                                var bhb = block.GetBehavior<BlockBehaviorFruitingBush>();
                                                var healthState = bh.GetHealthState();
                                                // The base use is cloned from the block behaviour's
                                                // table, keyed by the lowercased health state, so
                                                // the scaling below doesn't alter the shared table.
                                                var use = bhb.nutrientUseByHealthState[healthState.ToString().ToLowerInvariant()].Clone();
                                                use *= getNutrientUseMul(bh.BState);
                                                // Years since the bush matured shrink the cost by
                                                // 0.85 per year. Example: after two years, 0.85² =
                                                // 0.7225; with the weakrooted 1.3 multiplier the
                                                // cost is about 0.94 of the base.
                                                var years = ((float)(player.World.Calendar.TotalDays - bh.BState.MatureTotalDays) / player.World.Calendar.DaysPerYear);
                                                use *= (float)Math.Pow(0.85f, years);
                                                be.ConsumeNutrients(EnumSoilNutrient.N, use.N);
                                                be.ConsumeNutrients(EnumSoilNutrient.P, use.P);
                                                be.ConsumeNutrients(EnumSoilNutrient.K, use.K);
                                                be.MarkDirty(true, null);
                                            }
                                        }
                                    }
                                    // The timer is reset for any stage that reached zero or less,
                                    // including a Ripe bush whose timer had already run out.
                                    bh.BState.TransitionHoursLeft = bh.GetHoursForNextStage();
                                    bh.onUpdate();
                                }
                                entity.MarkDirty(true, null);
                                // Returning here means a block entity with a fruiting-bush
                                // behaviour never reaches the crop or plant branches.
                                return;
                            }
                        }

                        if (block is BlockCrop crop)
                        {
                            // The check looks Stats stages ahead (Stats is truncated to int), but
                            // the replacement below advances only one stage. Example: at stage 3
                            // with Stats 2, stage 5 must exist before the crop moves to stage 4.
                            int currentstage = CurrentStage(block) + (int)Stats;
                            if (byEntity.World.GetBlock(block.CodeWithParts(currentstage.ToString())) != null)
                            {
                                // The new block is set through the world accessor; the caching
                                // accessor is only marked dirty for the position.
                                var growblock = GetNextGrowthStageBlock(byEntity.World, block);
                                byEntity.World.BlockAccessor.SetBlock(growblock.Id, new BlockPos(x, y, z));
                                blockaccessor.MarkBlockDirty(new BlockPos(x, y, z), null);

                                RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3f, Id);

                                errormessage = false;
                            }
                        }
                        else if (block is BlockPlant)
                        {
                            // Saplings are changed by round-tripping their state through a
                            // TreeAttribute and editing the stored growth hours.
                            var be = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntitySapling;
                            if (be != null)
                            {
                                TreeAttribute tree = new TreeAttribute();
                                be.ToTreeAttributes(tree);
                                if (tree.HasAttribute("totalHoursTillGrowth"))
                                {
                                    // Example: with Stats 2, 48 hours come off
                                    // totalHoursTillGrowth.
                                    tree.SetDouble("totalHoursTillGrowth", tree.GetDouble("totalHoursTillGrowth", 0d) - 24 * Stats);
                                    be.FromTreeAttributes(tree, byEntity.World);
                                    be.MarkDirty(true, null);
                                }

                                blockaccessor.MarkBlockDirty(new BlockPos(x, y, z), null);
                                blockaccessor.MarkBlockEntityDirty(new BlockPos(x, y, z));

                                RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3f, Id);

                                // A sapling clears the failure flag and sends an effect even when
                                // it has no totalHoursTillGrowth attribute.
                                errormessage = false;
                            }
                            else
                            {
                                var bentre = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));
                                if (be == null)
                                {
                                    if (bentre != null)
                                    {
                                        TreeAttribute tree = new TreeAttribute();
                                        bentre.ToTreeAttributes(tree);
                                        if (tree.HasAttribute("totalHoursTillGrowth"))
                                        {
                                            tree.SetDouble("totalHoursTillGrowth", tree.GetDouble("totalHoursTillGrowth", 0d) - 24 * Stats);
                                            bentre.FromTreeAttributes(tree, byEntity.World);
                                            bentre.MarkDirty(true, null);
                                        }

                                        // This value is kept in days, so it is moved back by Stats
                                        // days rather than 24 × Stats hours.
                                        if (tree.HasAttribute("lastCheckAtTotalDays"))
                                        {
                                            tree.SetDouble("lastCheckAtTotalDays", tree.GetDouble("lastCheckAtTotalDays", 0d) - 1 * Stats);
                                            // The same tree collects every edit, so each
                                            // FromTreeAttributes call reapplies all the earlier
                                            // changes along with the new one.
                                            bentre.FromTreeAttributes(tree, byEntity.World);
                                            bentre.MarkDirty(true, null);
                                        }

                                        if (tree.HasAttribute("blossomAt"))
                                        {
                                            tree.SetDouble("blossomAt", tree.GetDouble("blossomAt", 0d) - 24 * Stats);
                                            bentre.FromTreeAttributes(tree, byEntity.World);
                                            bentre.MarkDirty(true, null);
                                        }

                                        // Only a block entity that had at least one of the three
                                        // timers counts as grown, which clears the flag and sends
                                        // the effect.
                                        if (tree.HasAttribute("totalHoursTillGrowth") || tree.HasAttribute("lastCheckAtTotalDays") || tree.HasAttribute("blossomAt"))
                                        {
                                            blockaccessor.MarkBlockDirty(new BlockPos(x, y, z), null);
                                            blockaccessor.MarkBlockEntityDirty(new BlockPos(x, y, z));

                                            RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3f, Id);

                                            errormessage = false;
                                        }
                                    }
                                }
                            }
                        }
                        else if (block.Id != 0)
                        {
                            var bentr = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));
                            if (bentr != null)
                            {
                                TreeAttribute tree = new TreeAttribute();
                                bentr.ToTreeAttributes(tree);
                                if (tree.HasAttribute("totalHoursTillGrowth"))
                                {
                                    tree.SetDouble("totalHoursTillGrowth", tree.GetDouble("totalHoursTillGrowth", 0d) - 24 * Stats);
                                    bentr.FromTreeAttributes(tree, byEntity.World);
                                    bentr.MarkDirty(true, null);
                                }

                                if (tree.HasAttribute("blossomAt"))
                                {
                                    tree.SetDouble("blossomAt", tree.GetDouble("blossomAt", 0d) - 24 * Stats);
                                    bentr.FromTreeAttributes(tree, byEntity.World);
                                    bentr.MarkDirty(true, null);
                                }

                                if (tree.HasAttribute("totalHoursTillGrowth") || tree.HasAttribute("blossomAt"))
                                {
                                    blockaccessor.MarkBlockDirty(new BlockPos(x, y, z), null);
                                    blockaccessor.MarkBlockEntityDirty(new BlockPos(x, y, z));

                                    RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3f, Id);

                                    errormessage = false;
                                }
                            }
                        }
                    }, false);

                    // The same message key as for no target is used when the cube held nothing
                    // that could grow.
                    if (errormessage)
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                    }
                    else
                    {
                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                    }

                    // The sound plays on the server whenever a block was targeted, even if nothing
                    // grew.
                    if (byEntity.World.Side.IsServer())
                    {
                        byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, blockpos.X, blockpos.Y, blockpos.Z, null, 1f, 16f, 1f);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for every cancel reason and changes nothing.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Reads the stage from the last part of the block code. If that part is not an integer,
        /// TryParse leaves 0.
        /// </summary>
        private int CurrentStage(Block blockIn)
        {
            int.TryParse(blockIn.LastCodePart(), out int stageInt);
            return stageInt;
        }

        /// <summary>
        /// Builds the block code for the current stage plus one. If no block has that code, it
        /// wraps to stage 1, so a crop at its last stage comes back as stage 1.
        /// </summary>
        private Block GetNextGrowthStageBlock(IWorldAccessor world, Block blockIn)
        {
            var currentStageInt = CurrentStage(blockIn);

            var nextBlockLowest = currentStageInt + 1;


            if (world.GetBlock(blockIn.CodeWithParts(nextBlockLowest.ToString())) == null)
            {
                nextBlockLowest = 1;
            }

            return world.GetBlock(blockIn.CodeWithParts(nextBlockLowest.ToString()));
        }

        /// <summary>
        /// Scales a ripening bush's nutrient cost by its root trait. Weakrooted is checked first,
        /// so a bush with both traits uses 1.3.
        /// </summary>
        protected virtual float getNutrientUseMul(FruitingBushState bState)
        {
            if (bState.Traits.Contains("weakrooted"))
            {
                return 1.3f;
            }
            if (bState.Traits.Contains("strongrooted"))
            {
                return 0.7f;
            }
            return 1;
        }
    }
}
