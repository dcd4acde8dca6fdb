/*
 * Speeds up plant growth on the one block the casting player looks at, as a tier-one light spell.
 * While the cast is held it only draws a particle sphere at the targeted block. On release it
 * traces the target again and picks one branch by what it finds: a fruiting bush has its stage
 * timer shortened, a crop is swapped for its next stage block, and other plants have
 * growth-related timestamps in their block entity moved back. A local flag, cleared from inside
 * the block-walk callback, records whether anything grew. After the walk, that flag decides
 * between spending mana and sending a failure message.
 */
using dravolor.src.common.block.plant;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier1.general
{
    /// <summary>
    /// Stats scales how far non-bush targets are pushed. It is worth 24 hours per point on
    /// hour-based timers and one day per point on lastCheckAtTotalDays, and it sets the stage
    /// lookahead for crops. Fruiting bushes always move a fixed 24 hours.
    /// </summary>
    public class Growth1 : SpellBase
    {
        /// <summary>
        /// The base receives the enum member's name as a string, for example "growth1".
        /// </summary>
        public Growth1() : base(ESpellNames.growth1.ToString())
        {
            this.Tier = 1;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.general.ToString();
            // Cost, cast time, Stats and Range are read from DravoLor.configSpell once, when the
            // spell object is constructed.
            this.ManaCost = DravoLor.configSpell.GROWTH1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.GROWTH1_BASE_CASTTIME;
            this.Stats = DravoLor.configSpell.GROWTH1_BASE_STATS;
            this.Range = DravoLor.configSpell.GROWTH1_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // The path is built from the lower-cased school name, so the general school gives
            // "dravolor:sounds/effects/castcomplete-general.ogg".
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
           
        }

        /// <summary>
        /// Only visual feedback happens while casting: nothing in the world changes and no mana is
        /// checked here.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            if (byEntity is EntityPlayer) 
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Can select a block and cast
                if (RayTraceDestinationSelectedBlockPosition(player, this.Range) != null)
                {
                  
                    // The ray trace runs a second time instead of reusing the checked result. Its
                    // block position is turned into a Vec3d and back via AsBlockPos for the
                    // particle call.
                    Vec3d blockpos = RayTraceDestinationSelectedBlockPosition(player, this.Range).ToVec3d();

                    // These four values are the red, green, blue and alpha passed as the particle
                    // colour.
                    int colorr = 120;
                    int colorg = 200;
                    int colorb = 120;
                    int colora = 220;

                   
                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, blockpos.AsBlockPos, colorr, colorg, colorb, colora, 25, 115, 25, 35, 0.75f);
                }
            }

            // False is returned for every entity and every outcome.
            return false;
        }

        /// <summary>
        /// All effects of the spell happen here. The flow is: trace the target, walk that single
        /// block, choose a growth branch, then either spend mana or report failure, and play the
        /// sound.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer) 
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Starts true and is cleared only inside the walk callback when a target actually
                // grew. It is the only result the walk passes back.
                bool errormessage = true;

                // Null means no block within Range was hit. In that case there is no walk, no mana
                // spent and no sound.
                BlockPos blockpos = RayTraceDestinationSelectedBlockPosition(player, this.Range);

                // Can select a block and cast
                if (blockpos == null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                }
                else
                {
                    // Begin must run before WalkBlocks. This accessor is used for the walk and for
                    // marking blocks dirty, while block entities are read and written through
                    // World.BlockAccessor.
                    ICachingBlockAccessor blockaccessor = player.World.GetCachingBlockAccessor(false, false);
                    // Min and max are copies of the same position, so the walk visits exactly the
                    // targeted block and nothing else.
                    BlockPos minpos = blockpos.AddCopy(0,0,0);
                    BlockPos maxpos = blockpos.AddCopy(0,0,0);
                    // The exact ray hit point is sent with each success effect packet. blockpos,
                    // the block's integer position, drives the walk and the sound.
                    Vec3d particlepos = RayTraceDestination(player, this.Range);   
                    
                    blockaccessor.Begin();

                    blockaccessor.WalkBlocks(minpos, maxpos, (block, x, y, z) =>
                    {
                            // With the config flag off, riftbloom blocks are skipped before any
                            // branch. They leave errormessage true, so the cast fails and no mana
                            // is spent.
                            if (!DravoLor.config.BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION)
                            {
                                if (block is BlockRiftbloomRM)
                                {
                                    return; // Skip this block
                                }
                            }
                            
                            BlockEntity bEntity = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));
                                
                            if (bEntity != null)
                            {
                                
                                // Any block entity with fruiting bush behaviour takes this branch,
                                // before the crop and plant checks below are reached.
                                BEBehaviorFruitingBush beh = bEntity.GetBehavior<BEBehaviorFruitingBush>();

                                if (beh != null)
                                {
                                        
                                        
                                    // Each non-mature state loses a fixed 24 hours per cast,
                                    // whatever Stats is. This is the only step in the bush branch
                                    // that clears errormessage.
                                    if (!beh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.Mature))
                                    {
                                        beh.BState.TransitionHoursLeft -= 24;
                                        errormessage = false;
                                    }
                                    
                                    // Revival runs after the subtraction, so a dead or empty bush
                                    // gets a fresh young-bush duration and the 24 hours just taken
                                    // off are discarded.
                                    if (beh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.NoBush) || beh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.DeadBush))
                                    {
                                        beh.BState.Growthstate = EnumFruitingBushGrowthState.YoungBush;
                                        beh.BState.TransitionHoursLeft = beh.GetHoursForNextStage();
                                        beh.onUpdate();
                                    }
                                   
                                    if (beh.BState.TransitionHoursLeft <= 0)  // some bushes can grow multiple stages in 1 block. this has to run on then because hours left is negative
                                    {
                                        // This is a single check, not a loop, so at most one stage
                                        // change happens per cast. States other than young and
                                        // sapling keep their state but still get a fresh timer
                                        // below.
                                        if (beh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.YoungBush))
                                        {
                                            beh.BState.Growthstate = EnumFruitingBushGrowthState.SaplingBush;
                                        }
                                        else if (beh.BState.Growthstate.Equals(EnumFruitingBushGrowthState.SaplingBush))
                                        {
                                            // Only the sapling-to-mature step uses up nutrients,
                                            // taken from the block entity directly below the bush.
                                            // If that block has no BlockEntitySoilNutrition,
                                            // nothing is consumed.
                                            beh.BState.Growthstate = EnumFruitingBushGrowthState.Mature;

                                            //  copied this soil nutrition removal mechanic from vanilla - base game version  1.21.6
                                            BlockEntitySoilNutrition behs = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z).DownCopy()) as BlockEntitySoilNutrition;

                                            if (behs != null)
                                            {
                                                if (block.HasBehavior<BlockBehaviorFruitingBush>(false))
                                                {
                                                    BlockBehaviorFruitingBush bcs = block.GetBehavior<BlockBehaviorFruitingBush>();
                                                    EnumFruitingBushHealthState healthState = beh.GetHealthState();
                                                    // The table is keyed by the lower-cased health state
                                                    // name. Clone keeps the multiplications below from
                                                    // altering the table held by the block behaviour.
                                                    NpkNutrients nutrientUse = bcs.nutrientUseByHealthState[healthState.ToString().ToLowerInvariant()].Clone();
                                                    nutrientUse *= this.getNutrientUseMul(beh.BState);
                                                    // aoe is the years elapsed since MatureTotalDays.
                                                    // For example, 730 days elapsed with 365 DaysPerYear
                                                    // gives aoe 2 and a factor of 0.85^2 ≈ 0.7225.
                                                    // Combined with weakrooted's 1.3, use comes to about
                                                    // 0.94 of the table value.
                                                    float aoe = (float)(player.World.Calendar.TotalDays - beh.BState.MatureTotalDays) / player.World.Calendar.DaysPerYear;
                                                    nutrientUse *= (float)Math.Pow(0.85000002384185791, (double)aoe);

                                                    // N, P and K are each consumed separately, and the
                                                    // soil entity is marked dirty afterwards so the
                                                    // change is saved and synced.
                                                    behs.ConsumeNutrients(EnumSoilNutrient.N, nutrientUse.N);
                                                    behs.ConsumeNutrients(EnumSoilNutrient.P, nutrientUse.P);
                                                    behs.ConsumeNutrients(EnumSoilNutrient.K, nutrientUse.K);

                                                    behs.MarkDirty(true);
                                                }
                                            }
                                        }

                                        // The timer is refilled for whatever stage the bush is now
                                        // in, so a negative surplus is dropped. For example, -10
                                        // hours left over is not carried into the next stage.
                                        beh.BState.TransitionHoursLeft = beh.GetHoursForNextStage();
                                        beh.onUpdate();
                                    }


                                    // The bush branch always returns here, so a bush never reaches
                                    // the crop and plant branches; only a mature bush leaves
                                    // errormessage set, so that message is shown and no mana is spent.
                                    bEntity.MarkDirty(true);
                                    return;
                                }
                            }
                                
                            // crops
                            if (block is BlockCrop)
                            {
                                // The existence check looks Stats stages ahead. With Stats 2, a
                                // crop at stage 3 grows only if a stage-5 variant exists, and it
                                // then becomes stage 4, since GetNextGrowthStageBlock advances by
                                // one.
                                int nextcropstage = CurrentStage(block) + (int)this.Stats;

                                if ((byEntity.World.GetBlock(block.CodeWithParts(nextcropstage.ToString())) != null))
                                {
                                    Block stageblock = this.GetNextGrowthStageBlock(byEntity.World, block);

                                    // The new stage block replaces the crop through the world's
                                    // accessor, the caching accessor marks the position dirty, and
                                    // the effect packet plays at the hit point.
                                    byEntity.World.BlockAccessor.SetBlock(stageblock.Id, new BlockPos(x, y, z));
                                    blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));
                                    RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3, this.Id);

                                    errormessage = false;
                                }
                                else
                                {
                                    // leaves a returning empty handed message for crops that can't be grown
                                    return;
                                }
                            }
                            // saplings
                            else if (block is BlockPlant)
                            {
                                // BlockPlant blocks whose entity is not a sapling fall through to
                                // the generic attribute branch below.
                                BlockEntitySapling saplingbType = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntitySapling;

                                if (saplingbType != null)
                                {
                                    // The timer is edited through a tree round trip: serialise,
                                    // change the value, load it back. Stats 1 removes 24 hours and
                                    // Stats 3 removes 72. Success is counted whenever a sapling
                                    // entity exists, even without the key.
                                    TreeAttribute tree = new TreeAttribute();
                                    saplingbType.ToTreeAttributes(tree);

                                    if (tree.HasAttribute("totalHoursTillGrowth"))
                                    {

                                        tree.SetDouble("totalHoursTillGrowth", tree.GetDouble("totalHoursTillGrowth", 0) - (24 * this.Stats));
                                        saplingbType.FromTreeAttributes(tree, byEntity.World);
                                        saplingbType.MarkDirty(true);
                                    }

                                    blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));
                                    blockaccessor.MarkBlockEntityDirty(new BlockPos(x, y, z));
                                    RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3, this.Id);
                                    errormessage = false;
                                }
                                else
                                {
                                    // Inside this else branch saplingbType is always null, so
                                    // whether the branch runs depends only on be existing.
                                    var be = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));

                                    // leaves a returning empty handed message for plants that can't be grown
                                    if (saplingbType == null && be != null)
                                    {
                                        BlockEntity blanket = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));
                                        TreeAttribute tree = new TreeAttribute();
                                        // The same tree carries every key. Each adjustment reloads
                                        // the whole tree, so later FromTreeAttributes calls
                                        // include the earlier edits.
                                        blanket.ToTreeAttributes(tree);  



                                        if (tree.HasAttribute("totalHoursTillGrowth"))
                                        {
                                            tree.SetDouble("totalHoursTillGrowth", tree.GetDouble("totalHoursTillGrowth", 0) - (24 * this.Stats));
                                            blanket.FromTreeAttributes(tree, byEntity.World);
                                            blanket.MarkDirty(true);
                                        }
                                        if (tree.HasAttribute("lastCheckAtTotalDays"))
                                        {
                                            // This value is in days, so it moves back by Stats
                                            // days, matching the 24 × Stats hours applied to the
                                            // hour-based keys.
                                            tree.SetDouble("lastCheckAtTotalDays", tree.GetDouble("lastCheckAtTotalDays", 0) - (1 * this.Stats));
                                            blanket.FromTreeAttributes(tree, byEntity.World);
                                            blanket.MarkDirty(true);
                                        }
                                        if (tree.HasAttribute("blossomAt"))
                                        {
                                            tree.SetDouble("blossomAt", tree.GetDouble("blossomAt", 0) - (24 * this.Stats));
                                            blanket.FromTreeAttributes(tree, byEntity.World);
                                            blanket.MarkDirty(true);
                                        }

                                        // The cast counts as successful only if at least one of
                                        // the three keys existed and was shifted.
                                        if (tree.HasAttribute("totalHoursTillGrowth") || tree.HasAttribute("lastCheckAtTotalDays") || tree.HasAttribute("blossomAt"))
                                        {
                                            blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));
                                            blockaccessor.MarkBlockEntityDirty(new BlockPos(x, y, z));
                                            RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3, this.Id);
                                            errormessage = false;
                                        }
                                    }
                                    else
                                    {
                                        // leaves a returning empty handed message
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                //block air check as other plants don't have block entities
                                if (block.Id != 0)
                                {
                                    // Non-air blocks with no block entity return without clearing
                                    // the flag, so they count as a failed cast.
                                    BlockEntity blankingct = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));

                                    if (blankingct != null)
                                    {
                                        TreeAttribute blankingb = new TreeAttribute();
                                        blankingct.ToTreeAttributes(blankingb); 

                                        //if block entityftreeattribute has key totalHoursTillGrowth, modify description in c# https://wiki.vintagestory.at/Modding:TreeAttribute
                                        if (blankingb.HasAttribute("totalHoursTillGrowth"))
                                        {
                                           
                                            // This branch shifts totalHoursTillGrowth and
                                            // blossomAt only; lastCheckAtTotalDays is not touched
                                            // here.
                                            blankingb.SetDouble("totalHoursTillGrowth", blankingb.GetDouble("totalHoursTillGrowth", 0) - (24 * this.Stats));
                                            blankingct.FromTreeAttributes(blankingb, byEntity.World);
                                            blankingct.MarkDirty(true);
                                        }
                                        if (blankingb.HasAttribute("blossomAt"))
                                        {
                                            
                                            blankingb.SetDouble("blossomAt", blankingb.GetDouble("blossomAt", 0) - (24 * this.Stats));
                                            blankingct.FromTreeAttributes(blankingb, byEntity.World);
                                            blankingct.MarkDirty(true);
                                        }
                                        
                                       
                                        if (blankingb.HasAttribute("totalHoursTillGrowth") || blankingb.HasAttribute("blossomAt"))
                                        {
                                            blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));
                                            blockaccessor.MarkBlockEntityDirty(new BlockPos(x, y, z));
                                            RMHelpers.SendPacketSpellEffectVec3f(player.World, particlepos.ToVec3f(), 3, this.Id);
                                            errormessage = false;
                                        }
                                    }
                                    else
                                    {
                                        // leaves a returning empty handed message
                                        return;
                                    }
                                }
                            }
                            // Every path through the callback ends in a return, and the only value
                            // it hands back is errormessage.
                            return;
                    }, false);

                    // A mature bush, a crop with no variant at the lookahead stage, or an entity
                    // without timing keys all end here. Each gets the same "-noblockselected"
                    // message even though a block was selected.
                    if (errormessage)
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                    }
                    else
                    {
                        // Mana is spent only when something grew, and the spell-scroll flag is
                        // passed through to the base method.
                        ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                    }

                    
                    // The sound plays on the server whenever a block was targeted, whether or not
                    // anything grew.
                    if(EnumAppSideExtensions.IsServer(byEntity.World.Side))  
                    {
                        byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, blockpos.X, blockpos.Y, blockpos.Z, null, 1f, 16, 1f);
                    }

                }
                
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancellation is accepted for every reason, and nothing is undone because the cast
            // step changes no state.
            return true;
        }


        /// <summary>
        /// The stage is parsed from the last part of the block code, so "…-3" gives 3. A
        /// non-numeric last part makes TryParse yield 0.
        /// </summary>
        private int CurrentStage(Block blockIn)
        {
            int currentstage;
            int.TryParse(blockIn.LastCodePart(), out currentstage);
            return currentstage;
        }

        private Block GetNextGrowthStageBlock(IWorldAccessor world, Block blockIn)
        {
  
            // One stage past the current one. If no such block exists, it wraps to stage 1, so a
            // crop at stage 7 with no stage 8 becomes stage 1.
            int nextgrowthstage = this.CurrentStage(blockIn) + 1;

            if (world.GetBlock(blockIn.CodeWithParts(nextgrowthstage.ToString())) == null)
            {
                nextgrowthstage = 1;
            }

            return world.GetBlock(blockIn.CodeWithParts(nextgrowthstage.ToString()));
        }

        /// <summary>
        /// Scales nutrient use by root traits. Weakrooted is checked first, so a bush with both
        /// traits gets 1.3. Without either trait the scale is 1.
        /// </summary>
        protected virtual float getNutrientUseMul(FruitingBushState bState)
        {
            if (((ReadOnlySpan<string>)bState.Traits).Contains("weakrooted"))
            {
                return 1.3f;
            }
            else if (((ReadOnlySpan<string>)bState.Traits).Contains("strongrooted"))
            {
                return 0.7f;
            }

            return 1f;
        }
    }
}
