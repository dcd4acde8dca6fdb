/*
 * Implements a fertilizing spell that restores soil nutrients in a 5 by 3 by 5 box around a traced
 * block. OnCastStep shows a selection sphere on each tick, and OnCastStop walks the box. A
 * fruiting bush gets the nutrients its current health state uses added back to the soil block
 * beneath it. A farmland block gets two of its three nutrients raised by the spell's modified
 * stats, capped at 150. Mana is charged only when at least one bush or farmland block was handled;
 * otherwise the caster gets a wrong-block message.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.general
{
    public class Fertilize3 : SpellBase
    {
        public Fertilize3() : base(ESpellNames.fertilize3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.FERTILIZE3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FERTILIZE3_BASE_CASTTIME;
            Stats = DravoLor.configSpell.FERTILIZE3_BASE_STATS;
            Range = DravoLor.configSpell.FERTILIZE3_BASE_RANGE;
            RunParticlesCasting= EParticleSpellEffects.castingdarkbuff.ToString();
            // School is "general", so the completion sound is
            // dravolor:sounds/effects/castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
        }
        #region "Events"
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {}
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                // The preview only appears while a block is within Range. The trace runs twice,
                // once for the null test and once for the position.
                if (RayTraceDestinationSelectedBlockPosition(entityplayer, this.Range) != null)
                {
                    Vec3d pos = RayTraceDestinationSelectedBlockPosition(entityplayer, this.Range).ToVec3d();
                    int colorr = 20;
                    int colorg = 40;
                    int colorb = 20;
                    int colora = 220;
                    // The preview uses 10 particles in RGBA 20, 40, 20, 220, followed by the
                    // values 25, 115, 25, 35 and 0.75.
                    TrySpawnParticlesBlockPosSelectionSphere(entityplayer, 10, false, pos.AsBlockPos, colorr, colorg, colorb, colora, 25, 115, 25, 35, 0.75f);
                }
            }
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // Fetched once per cast and added unchanged to every farmland nutrient that is
                // raised.
                float newstats = GetModifiedStats(player, Id);
                // Stays true until at least one bush or farmland block is handled. It gates both
                // the failure message and the mana charge.
                bool errormessage = true;

                BlockPos pos = RayTraceDestinationSelectedBlockPosition(player, this.Range);

                // With no target the caster gets a failure message, and no sound is played and no
                // mana is charged.
                if (pos == null)
                {
                    this.PlayerMessageSpellFailed(byEntity as EntityPlayer, $"-noblockselected");
                }
                else
                {
                    ICachingBlockAccessor blockAccess = byEntity.World.GetCachingBlockAccessor(synchronize: false, relight: false);
                    // The box spans -2 to +2 on X and Z and -1 to +1 on Y around the target, so 5
                    // × 3 × 5 = 75 blocks are visited.
                    BlockPos CornerA = pos.AddCopy(-2, -1, -2);
                    BlockPos CornerB = pos.AddCopy(+2, +1, +2);
                    // Begin is called on the caching accessor before the walk. Block entities
                    // inside the callback are read through the world's ordinary BlockAccessor.
                    blockAccess.Begin();
                    blockAccess.WalkBlocks(CornerA, CornerB, delegate (Block block, int x, int y, int z)
                    {
                        BlockEntity blockentity = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));
                        // The bush check comes first. A block whose block entity has the
                        // fruiting-bush behavior returns at the end of that branch, so it is never
                        // also treated as farmland.
                        BEBehaviorFruitingBush bebfruitbush = blockentity?.GetBehavior<BEBehaviorFruitingBush>();
                        if (bebfruitbush != null)
                        {
                            // Soil nutrition is read from the block directly below the bush.
                            // Without it nothing is added and the flag stays set.
                            BlockEntitySoilNutrition besn = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z).DownCopy(1)) as BlockEntitySoilNutrition;
                            if (besn != null)
                            {
                                if (block.HasBehavior<BlockBehaviorFruitingBush>())
                                {
                                    BlockBehaviorFruitingBush bbfruitbush = block.GetBehavior<BlockBehaviorFruitingBush>();
                                    EnumFruitingBushHealthState enumHealthState = bebfruitbush.GetHealthState();
                                    // The nutrient-use table is keyed by the lowercased
                                    // health-state name, and the multiplications below act on the
                                    // clone returned here.
                                    NpkNutrients nutrientsCost = bbfruitbush.nutrientUseByHealthState[enumHealthState.ToString().ToLowerInvariant()].Clone();
                                    nutrientsCost *= getNutrientUseMul(bebfruitbush.BState);
                                    // The days past MatureTotalDays are divided by DaysPerYear, so
                                    // the value is in years. It is negative before the bush
                                    // matures.
                                    double overmatureDeltaDays = (double)((float)(player.World.Calendar.TotalDays - bebfruitbush.BState.MatureTotalDays) / player.World.Calendar.DaysPerYear);
                                    // Example: two years past maturity gives 0.85^2 = 0.7225. An N
                                    // use of 10 on a weakrooted bush therefore becomes 10 × 1.3 ×
                                    // 0.7225 ≈ 9.39. Before maturity the exponent is negative, so
                                    // the factor is above 1.
                                    nutrientsCost *= (float)Math.Pow(0.85000002384185791, overmatureDeltaDays);
                                    // Each computed cost is added back to the soil, and
                                    // AddNutrients clamps every nutrient separately.
                                    AddNutrients(besn, EnumSoilNutrient.N, nutrientsCost.N);
                                    AddNutrients(besn, EnumSoilNutrient.P, nutrientsCost.P);
                                    AddNutrients(besn, EnumSoilNutrient.K, nutrientsCost.K);
                                    besn.MarkDirty(true);
                                    // Only a bush that has soil below it and the block behavior
                                    // counts as a success.
                                    errormessage = false;
                                }
                            }
                            // The bush's block entity is marked dirty even when no soil was found.
                            blockentity.MarkDirty(true);
                            return;
                        }
                        // Farmland counts as a success even when its block entity is missing.
                        if (block is BlockFarmland)
                        {
                            BlockEntityFarmland farmland = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityFarmland;
                            if (farmland != null)
                            {
                                // Nutrients are edited through the block entity's serialized
                                // attributes and written back with FromTreeAttributes after each
                                // change.
                                TreeAttribute nutritionTree = new TreeAttribute();
                                farmland.ToTreeAttributes(nutritionTree);
                                // Nutrient changes happen only on the server. The message, dirty
                                // mark and effect packet below run on both sides.
                                if (player.World.Side == EnumAppSide.Server)
                                {
                                    // Next(1, 4) returns 1, 2 or 3 and picks which pair is raised:
                                    // 1 raises p and k, 2 raises k and n, and any other value
                                    // raises n and p.
                                    int type = player.World.Rand.Next(1, 4);
                                    if (type == 1)
                                    {
                                        if (nutritionTree.HasAttribute("p"))
                                        {
                                            // Example: p at 140 with newstats 20 becomes 160 and
                                            // is capped to 150. A nutrient is only touched if its
                                            // attribute exists.
                                            nutritionTree.SetFloat("p", nutritionTree.GetFloat("p") + newstats);
                                            if (nutritionTree.GetFloat("p") > 150)
                                            {
                                                nutritionTree.SetFloat("p", 150);
                                            }
                                            farmland.FromTreeAttributes(nutritionTree, player.World);
                                        }
                                        if (nutritionTree.HasAttribute("k"))
                                        {
                                            nutritionTree.SetFloat("k", nutritionTree.GetFloat("k") + newstats);
                                            if (nutritionTree.GetFloat("k") > 150)
                                            {
                                                nutritionTree.SetFloat("k", 150);
                                            }
                                            farmland.FromTreeAttributes(nutritionTree, player.World);
                                        }
                                    }
                                    else if (type == 2)
                                    {
                                        if (nutritionTree.HasAttribute("k"))
                                        {
                                            nutritionTree.SetFloat("k", nutritionTree.GetFloat("k") + newstats);
                                            if (nutritionTree.GetFloat("k") > 150)
                                            {
                                                nutritionTree.SetFloat("k", 150);
                                            }
                                            farmland.FromTreeAttributes(nutritionTree, player.World);
                                        }
                                        if (nutritionTree.HasAttribute("n"))
                                        {
                                            nutritionTree.SetFloat("n", nutritionTree.GetFloat("n") + newstats);
                                            if (nutritionTree.GetFloat("n") > 150)
                                            {
                                                nutritionTree.SetFloat("n", 150);
                                            }
                                            farmland.FromTreeAttributes(nutritionTree, player.World);
                                        }
                                    }
                                    else
                                    {
                                        if (nutritionTree.HasAttribute("n"))
                                        {
                                            nutritionTree.SetFloat("n", nutritionTree.GetFloat("n") + newstats);
                                            if (nutritionTree.GetFloat("n") > 150)
                                            {
                                                nutritionTree.SetFloat("n", 150);
                                            }
                                            farmland.FromTreeAttributes(nutritionTree, player.World);
                                        }
                                        if (nutritionTree.HasAttribute("p"))
                                        {
                                            nutritionTree.SetFloat("p", nutritionTree.GetFloat("p") + newstats);
                                            if (nutritionTree.GetFloat("p") > 150)
                                            {
                                                nutritionTree.SetFloat("p", 150);
                                            }
                                            farmland.FromTreeAttributes(nutritionTree, player.World);
                                        }
                                    }
                                }
                                // Sent once per farmland block in the box, so one cast can produce
                                // several messages.
                                this.PlayerMessageGeneric(player, "msg-world-startspelleffect-fertilize3");
                                farmland.MarkDirty(true);
                            }
                            // Effect packet 4 targets the block above each farmland block, whether
                            // or not its block entity was found.
                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 1, 0), 4, this.Id);
                            errormessage = false;
                        }
                    });
                    // Failure is reported only when no usable bush or farmland was found anywhere
                    // in the box.
                    if (errormessage)
                    {
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, $"-wrongblockselected");
                    }
                    // The completion sound plays on the server even when nothing was fertilized.
                    if (byEntity.World.Side.IsServer())
                    {
                        byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, pos.X, pos.Y, pos.Z);
                    }
                    if (!errormessage)
                    {
                        // Mana is charged only after at least one block was handled.
                        this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                    }
                }
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
        #endregion "Events"
        /// <summary>
        /// Root traits scale a bush's nutrient use: weakrooted gives 1.3, strongrooted gives 0.7,
        /// and any other bush gives 1. Weakrooted is checked first, so it wins if both traits are
        /// present.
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
            return 1f;
        }
        /// <summary>
        /// Clamps the result to [0, OriginalFertility] of the nutrient being raised.
        /// </summary>
        public void AddNutrients(BlockEntitySoilNutrition besnIn, EnumSoilNutrient nutrientIn, float amountIn)
        {
            // Example: with a current value of 40, OriginalFertility of 60 and an amount of 30,
            // the sum of 70 exceeds 60, so the nutrient is set to 60. With a current value of 5
            // and an amount of -10, the result is clamped to 0.
            float nutrientstemp = besnIn.Nutrients[(int)nutrientIn];
            if (Math.Max(0f, nutrientstemp + amountIn) > besnIn.OriginalFertility[(int)nutrientIn])
            {
                besnIn.Nutrients[(int)nutrientIn] = besnIn.OriginalFertility[(int)nutrientIn];
            }
            else
            {
                besnIn.Nutrients[(int)nutrientIn] = Math.Max(0f, nutrientstemp + amountIn);
            }
            // Marks the soil dirty after each nutrient, in addition to the caller's MarkDirty
            // after all three.
            besnIn.MarkDirty(true);
        }
    }
}
