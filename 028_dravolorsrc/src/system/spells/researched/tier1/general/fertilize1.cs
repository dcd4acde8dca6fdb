/*
 * Feeds nutrients to fruiting bushes and farmland in the three-by-three-by-three block cube around
 * the block the caster looks at, as a tier 1 dark spell. While casting, each step draws a particle
 * sphere at the traced block. On stop, the cube is walked once. A fruiting bush over nutrient soil
 * has its soil topped up by the amount it would consume, worked out from health state, root traits
 * and age. On the server, farmland has one randomly chosen P, K or N value raised by the modified
 * spell strength. Mana is charged only if the walk counted some block as affected; otherwise a
 * wrong-block message is sent.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using System.Linq;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier1.general
{//====================================
 //-----------------SPELLDEF-----------
 //====================================

    public class Fertilize1 : SpellBase
    {

        public Fertilize1() : base(ESpellNames.fertilize1.ToString())
        {
            Tier = 1;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.FERTILIZE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FERTILIZE1_BASE_CASTTIME;
            Stats = DravoLor.configSpell.FERTILIZE1_BASE_STATS;
            Range = DravoLor.configSpell.FERTILIZE1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        //====================================
        //-------------SPELLFUNCS-------------
        //====================================

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {


        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d destinationvector = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int colorgreen = 20;
                    int colorblue = 40;

                    int colortransparancy = 220;

                    int sizecolorrandomizer = 115;

                    // The third color channel is half of colorblue, so here it is 20.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, destinationvector.AsBlockPos, colorgreen, colorblue, colorblue / 2, colortransparancy, 25, sizecolorrandomizer, 25, 35, 0.75f);
                }
            }

            return false; //prevent infinite animation loops
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            BlockPos pos;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                //calculated stats

                float newstats = GetModifiedStats(player, Id);
                // Starts true and is cleared by any block the walk counts as affected. It decides
                // both the failure message and whether mana is charged.
                bool errormessage = true;

                //target position
                pos = RayTraceDestinationSelectedBlockPosition(player, Range);

                //no block selected
                if (pos == null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                }

                //block selected
                else
                {


                    // The caching accessor drives the walk and must be primed with Begin before
                    // WalkBlocks. Block entities inside the callback are still fetched through the
                    // world's regular BlockAccessor.
                    ICachingBlockAccessor blockAccessor = player.World.GetCachingBlockAccessor(false, false);

                    // The corners lie one block on each side of pos, so the walk visits 27
                    // positions.
                    BlockPos minPos = pos.AddCopy(-1, -1, -1);
                    BlockPos maxPos = pos.AddCopy(1, 1, 1);

                    blockAccessor.Begin();

                    blockAccessor.WalkBlocks(minPos, maxPos, (block, x, y, z) =>
                    {
                        BlockEntity be = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));
                        if (be != null)
                        {
                            BEBehaviorFruitingBush beFruitBush = be.GetBehavior<BEBehaviorFruitingBush>();

                            if (beFruitBush != null)
                            {
                                // The soil has to sit directly beneath the bush. Without a
                                // soil-nutrition entity there, the bush is skipped and
                                // errormessage is not cleared.
                                BlockEntitySoilNutrition beSoil = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z).DownCopy()) as BlockEntitySoilNutrition;

                                if (beSoil != null)
                                {
                                    if (block.HasBehavior<BlockBehaviorFruitingBush>(false))
                                    {
                                        var bushBh = block.GetBehavior<BlockBehaviorFruitingBush>();
                                        EnumFruitingBushHealthState state = beFruitBush.GetHealthState();
                                        // The base use is looked up by the bush's health state
                                        // name in lower case and cloned before the root and age
                                        // scaling below is applied.
                                        NpkNutrients nutrientUse = bushBh.nutrientUseByHealthState[state.ToString().ToLowerInvariant()].Clone();

                                        // Root length mul - weak rooted bushes need more nutrients
                                        nutrientUse *= getNutrientUseMul(beFruitBush.BState);
                                        // age is in days since the bush matured, and dividing by
                                        // DaysPerYear gives fractional years. Each year cuts the
                                        // amount by 15%. With 12 days per year and an age of 24
                                        // days, the factor is 0.85^2 = 0.7225. A weakrooted bush
                                        // with base N of 10 then gets 10 × 1.3 × 0.7225 ≈ 9.39.
                                        float age = (float)(player.World.Calendar.TotalDays - beFruitBush.BState.MatureTotalDays);
                                        float fullYears = age / player.World.Calendar.DaysPerYear;
                                        nutrientUse *= (float)Math.Pow(0.85000002384185791, fullYears);

                                        // Each of N, P and K is refilled by its scaled amount,
                                        // within the limits AddNutrients applies.
                                        AddNutrients(beSoil, EnumSoilNutrient.N, nutrientUse.N);
                                        AddNutrients(beSoil, EnumSoilNutrient.P, nutrientUse.P);
                                        AddNutrients(beSoil, EnumSoilNutrient.K, nutrientUse.K);

                                        beSoil.MarkDirty();

                                        errormessage = false;
                                    }

                                }
                                // Marking the bush entity and returning ends this position's
                                // callback, so a bush position is never also checked as farmland,
                                // even when its soil was missing.
                                be.MarkDirty();
                                return;
                            }
                        }

                        // Farmland counts as affected even when its block entity is missing, or
                        // when the client side skips the nutrient change.
                        if (block is BlockFarmland)
                        {
                            BlockEntityFarmland farmland = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityFarmland;
                            if (farmland != null)
                            {
                                // The farmland state goes round through a tree attribute: it is
                                // serialized, edited by key, then loaded back with
                                // FromTreeAttributes.
                                TreeAttribute tree = new TreeAttribute();
                                farmland.ToTreeAttributes(tree);

                                if (player.World.Side.IsServer())
                                {
                                    // Next(0, 3) gives 0, 1 or 2, which picks P, K or N with equal
                                    // chance, so only one nutrient is raised per farmland block
                                    // per cast.
                                    int randnum = player.World.Rand.Next(0, 3);

                                    if (randnum == 0)
                                    {
                                        // If the chosen key is missing from the tree, that
                                        // farmland block is left unchanged for this cast.
                                        if (tree.HasAttribute("p"))
                                        {
                                            tree.SetFloat("p", tree.GetFloat("p", 0) + newstats);

                                            // The value is capped at 150: with p at 140 and
                                            // newstats of 20, it becomes 150.
                                            if (tree.GetFloat("p", 0) > 150)
                                            {
                                                tree.SetFloat("p", 150);
                                            }

                                            farmland.FromTreeAttributes(tree, player.World);
                                        }

                                    }
                                    else if (randnum == 1)
                                    {
                                        if (tree.HasAttribute("k"))
                                        {
                                            tree.SetFloat("k", tree.GetFloat("k", 0) + newstats);

                                            if (tree.GetFloat("k", 0) > 150)
                                            {
                                                tree.SetFloat("k", 150);
                                            }

                                            farmland.FromTreeAttributes(tree, player.World);
                                        }

                                    }
                                    else
                                    {
                                        if (tree.HasAttribute("n"))
                                        {
                                            tree.SetFloat("n", tree.GetFloat("n", 0) + newstats);

                                            if (tree.GetFloat("n", 0) > 150)
                                            {
                                                tree.SetFloat("n", 150);
                                            }

                                            farmland.FromTreeAttributes(tree, player.World);
                                        }

                                    }
                                }

                                farmland.MarkDirty();
                            }

                            //particle packets
                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z).Add(0, 1, 0), 4, Id);

                            errormessage = false;
                        }
                    }, false);

                    if (errormessage)
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");
                    }
                    // On the server, the sound plays at the traced block whether or not anything
                    // was affected.
                    if (byEntity.World.Side.IsServer()) player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, pos.X, pos.Y, pos.Z, null, 1.0f, 16.0f, 1.0f); //play sound, attenuation set for fairly long range heard, The number is the avg block range of sound obstruction and the last number is how much the sound obstuction will reduce the sound traveling, lower=better at travelling

                    if (!errormessage)
                    {
                        //consume mana
                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                    }

                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
        /// <summary>
        /// Multiplier on nutrient use: 1.3 for weakrooted, 0.7 for strongrooted, otherwise 1.
        /// Weakrooted is checked first, so a bush with both traits gets 1.3.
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
        /// Writes directly into the soil entity's Nutrients array and marks that entity dirty.
        /// </summary>
        public void AddNutrients(BlockEntitySoilNutrition besnIn, EnumSoilNutrient nutrientIn, float amountIn)
        {
            // The enum's integer value indexes both Nutrients and OriginalFertility, and negative
            // amounts are accepted as reductions.
            float currentnutrient = besnIn.Nutrients[(int)nutrientIn];
            // The result is never below 0 and never above the soil's original fertility
            // value for that nutrient, so for a nutrient at 40 with a cap of 50, adding 20 sets it to 50.
            if (Math.Max(0, currentnutrient + amountIn) > besnIn.OriginalFertility[(int)nutrientIn])
            {
                besnIn.Nutrients[(int)nutrientIn] = besnIn.OriginalFertility[(int)nutrientIn];
            }

            else
            {
                besnIn.Nutrients[(int)nutrientIn] = Math.Max(0, currentnutrient + amountIn);
            }

            besnIn.MarkDirty();
        }
    }
}
