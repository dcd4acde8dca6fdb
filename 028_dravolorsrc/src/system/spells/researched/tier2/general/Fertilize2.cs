/*
 * Implements a tier-2 spell that adds nutrients to the ground around a targeted block. While
 * casting, OnCastStep only sprays particles at the targeted position. On cast stop, OnCastStop
 * walks a cube around the target. Farmland gets two of its three N/P/K values raised by the
 * modified spell stat. Fruiting bushes have nutrients returned to the soil block below them, using
 * getNutrientUseMul and AddNutrients. Mana is charged only when at least one farmland or
 * bush-with-soil block was affected, and a failure message is sent otherwise.
 */
using System;
using System.Linq;
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.general;

/// <summary>
/// Spell type registered under the fertilize2 name; all of its behaviour lives in the cast-step and
/// cast-stop overrides.
/// </summary>
public class Fertilize2 : SpellBase
{
    /// <summary>
    /// Fixed spell metadata comes from literals and enum names, while mana cost, cast time, stat
    /// value and range are read from the spell configuration.
    /// </summary>
    public Fertilize2() : base(nameof(ESpellNames.fertilize2))
    {
        Tier                  = 2;
        EssenceType           = ESpellEssenceType.dark.ToString();
        School                = ESpellSchool.general.ToString();
        ManaCost              = DravoLor.configSpell.FERTILIZE2_BASE_MANACOST;
        CastTime              = DravoLor.configSpell.FERTILIZE2_BASE_CASTTIME;
        Stats                 = DravoLor.configSpell.FERTILIZE2_BASE_STATS;
        Range                 = DravoLor.configSpell.FERTILIZE2_BASE_RANGE;
        RunParticlesCasting   = EParticleSpellEffects.castingdarkbuff.ToString();
        // The sound path is built from School, so it resolves to castcomplete-general.ogg because
        // School is set to the general enum name just above.
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    /// <summary>
    /// Nothing is prepared at cast start; targeting and effects are resolved later in OnCastStep
    /// and OnCastStop.
    /// </summary>
    public override void OnCastStart(
        ItemSlot itemslot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool firstEvent,
        ref EnumHandHandling handling,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn)
    {
    }

    /// <summary>
    /// Visual feedback only: it changes no world state and returns false in every case, whether or
    /// not particles were spawned.
    /// </summary>
    public override bool OnCastStep(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn)
    {
        // Only players can aim the raytrace, so other entities get no particles.
        if (byEntity is EntityPlayer { } player)
        {
            // The null check guards the ToVec3d call below, since the position is raytraced a
            // second time for the actual value.
            if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
            {
                Vec3d destinationSelectedPos =
                    RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                
                int         leftAgeForMoteMin    = 20;
                int         leftAgeForMoteMax    = 40;
                int         minDeviation         = 20;
                int         speedDeviation       = 220;
                
                TrySpawnParticlesBlockPosSelectionSphere(
                    player,
                    10,
                    false,
                    destinationSelectedPos.AsBlockPos,
                    leftAgeForMoteMin,
                    leftAgeForMoteMax,
                    minDeviation,
                    speedDeviation,
                    25,
                    115,
                    25,
                    35,
                    0.75f
                    );
            }
        }

        return false;
    }

    public override void OnCastStop(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn,
        float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer player)
        {
            // The modified stat is the flat amount added to each chosen farmland nutrient; for
            // bushes the amount comes from the bush's own nutrient-use table instead.
            float           newstats      = GetModifiedStats(player, Id);
            // It is cleared by any BlockFarmland or bush-with-soil hit, and it decides both the
            // failure message and whether mana is consumed.
            bool            errormessage  = true; // Default is true, because nothing happens at all
            BlockPos        dest          = RayTraceDestinationSelectedBlockPosition(player, Range);

            // With no target block, the cast ends with a message and no mana is spent.
            if (dest == null)
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                return;
            }

            // 1. caching block accessor and cube from dest -1,-1,-1 to dest. 1,1,1
            ICachingBlockAccessor bulkBlockAccessor = player.World.GetCachingBlockAccessor(false, false);
            // The cube spans one block on every side of dest, so blocks beside, above and below
            // the target are affected too.
            BlockPos cubeStart = dest.AddCopy(-1, -1, -1);
            BlockPos cubeEnd   = dest.AddCopy( 1,  1,  1);

            // Begin is called before WalkBlocks so the caching accessor is ready for the walk.
            bulkBlockAccessor.Begin();

            // 2. Walk the cube from cubeStart to cubeEnd and calls WalkBlocksLambda to Handle the logic
            bulkBlockAccessor.WalkBlocks(cubeStart, cubeEnd, (block, x, y, z) =>
            {
                // Look for fruiting bushes
                BlockEntity be = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z));
                // The fruiting-bush check comes first, so a block entity with that behaviour is
                // never treated as farmland even if the block is farmland.
                BEBehaviorFruitingBush fruitingBush = be?.GetBehavior<BEBehaviorFruitingBush>();
                if (fruitingBush == null)
                {
                    // Look for farmland to fertilize with nutrients
                    if (block is BlockFarmland)
                    {
                        // The as-cast yields null for any block entity that is not farmland, which
                        // the pattern match below then skips.
                        BlockEntity blockEntity = player.World.BlockAccessor.GetBlockEntity(
                            new BlockPos(x, y, z)
                            ) as BlockEntityFarmland;

                        if (blockEntity is BlockEntityFarmland blockEntityFarmland)
                        {
                            // The farmland state is copied into a tree, edited there, and loaded
                            // back with FromTreeAttributes; a key is edited only if the tree
                            // already has it.
                            TreeAttribute tree = new TreeAttribute();
                            blockEntityFarmland.ToTreeAttributes(tree);

                            // Nutrients change only on the server; the client side still reaches
                            // MarkDirty and clears errormessage.
                            if (player.World.Side.IsServer())
                            {
                                // Next(1, 4) returns 1, 2 or 3, so each nutrient pair has a
                                // one-in-three chance. 1 raises P and K, 2 raises K and N, and 3
                                // raises N and P.
                                int RandomInt = player.World.Rand.Next(1, 4);

                                if (RandomInt == 1)
                                {
                                    // P&K updated
                                    if (tree.HasAttribute("p"))
                                    {
                                        // Each raised nutrient is capped at 150, e.g. p = 140 with
                                        // newstats = 15 gives 155, which is clamped to 150.
                                        tree.SetFloat("p", tree.GetFloat("p") + newstats);

                                        if (tree.GetFloat("p") > 150f)
                                        {
                                            tree.SetFloat("p", 150f);
                                        }

                                        // Reloading after each single-key edit keeps the block
                                        // entity in step even if the second key is absent.
                                        blockEntityFarmland.FromTreeAttributes(tree, player.World);
                                    }

                                    if (tree.HasAttribute("k"))
                                    {
                                        tree.SetFloat("k", tree.GetFloat("k") + newstats);

                                        if (tree.GetFloat("k") > 150f)
                                        {
                                            tree.SetFloat("k", 150f);
                                        }

                                        blockEntityFarmland.FromTreeAttributes(tree, player.World);
                                    }
                                }
                                else if (RandomInt == 2)
                                {
                                    // N&K updated
                                    if (tree.HasAttribute("k"))
                                    {
                                        tree.SetFloat("k", tree.GetFloat("k") + newstats);

                                        if (tree.GetFloat("k") > 150f)
                                        {
                                            tree.SetFloat("k", 150f);
                                        }

                                        blockEntityFarmland.FromTreeAttributes(tree, player.World);
                                    }

                                    if (tree.HasAttribute("n"))
                                    {
                                        tree.SetFloat("n", tree.GetFloat("n") + newstats);

                                        if (tree.GetFloat("n") > 150f)
                                        {
                                            tree.SetFloat("n", 150f);
                                        }

                                        blockEntityFarmland.FromTreeAttributes(tree, player.World);
                                    }
                                }
                                else
                                {
                                    // N&P updated
                                    if (tree.HasAttribute("n"))
                                    {
                                        tree.SetFloat("n", tree.GetFloat("n") + newstats);

                                        if (tree.GetFloat("n") > 150f)
                                        {
                                            tree.SetFloat("n", 150f);
                                        }

                                        blockEntityFarmland.FromTreeAttributes(tree, player.World);
                                    }

                                    if (tree.HasAttribute("p"))
                                    {
                                        tree.SetFloat("p", tree.GetFloat("p") + newstats);

                                        if (tree.GetFloat("p") > 150f)
                                        {
                                            tree.SetFloat("p", 150f);
                                        }

                                        blockEntityFarmland.FromTreeAttributes(tree, player.World);
                                    }
                                }
                            }

                            // Marked dirty on both sides after the optional server-side edit. The
                            // particle packet that follows is sent one block above this farmland
                            // position.
                            blockEntity.MarkDirty(true);
                        }

                        // Send Particle to entire game because we used a server side loop then
                        RMHelpers.SendPacketSpellEffectBlockPos(
                            player.World,
                            new BlockPos(x, y, z).Add(0, 1, 0),
                            4f,
                            Id);

                        // Indicate that we did Something!
                        errormessage = false;
                    }
                }
                else
                {
                    // Always true here, since fruitingBush was obtained through be; the soil
                    // checked is the block directly beneath the bush.
                    if (be != null)
                    {
                        BlockEntitySoilNutrition blockEntitySoilNutrition = byEntity.World.BlockAccessor.GetBlockEntity(
                            new BlockPos(x, y, z).DownCopy(1)
                            ) as BlockEntitySoilNutrition;

                        if (blockEntitySoilNutrition is BlockEntitySoilNutrition soilNutrition)
                        {
                            // The block behaviour supplies the per-health-state nutrient table,
                            // while the block-entity behaviour supplies the current health state
                            // and bush state.
                            if (block.HasBehavior<BlockBehaviorFruitingBush>())
                            {
                                BlockBehaviorFruitingBush blockBehaviorFruitingBush = block.GetBehavior<BlockBehaviorFruitingBush>();

                                EnumFruitingBushHealthState fertilityState = fruitingBush.GetHealthState();

                                // The table key is the lowercased health-state enum name.
                                NpkNutrients nutrients = blockBehaviorFruitingBush.nutrientUseByHealthState[
                                    fertilityState.ToString().ToLowerInvariant()].Clone();

                                // Weak roots raise the amount by 30 percent, strong roots cut it
                                // by 30 percent, and other traits leave it unchanged.
                                nutrients *= getNutrientUseMul(fruitingBush.BState);
                                // Years since the bush matured, as a fraction: TotalDays minus
                                // MatureTotalDays, divided by DaysPerYear.
                                float totaldaysForWorldChunk = (float)(player.World.Calendar.TotalDays - fruitingBush.BState.MatureTotalDays) / player.World.Calendar.DaysPerYear;
                                // The amount decays by 15 percent per year of maturity, e.g. after
                                // two years it is multiplied by 0.85² = 0.7225.
                                nutrients *= (float)Math.Pow(0.85f, totaldaysForWorldChunk);

                                // This is where the-- Custom shit happens
                                AddNutrients(soilNutrition, EnumSoilNutrient.N, nutrients.N);
                                // Each of N, P and K is added separately, so each is clamped on
                                // its own by AddNutrients.
                                AddNutrients(soilNutrition, EnumSoilNutrient.P, nutrients.P);
                                AddNutrients(soilNutrition, EnumSoilNutrient.K, nutrients.K);

                                soilNutrition.MarkDirty(true);
                                
                                // Indicate that we did Something!
                                errormessage = false;
                            }
                        }

                        // The bush block entity is marked dirty even when no soil nutrition block
                        // was found below it.
                        be.MarkDirty(true);
                    }
                }
            });
            
            // Sent when no farmland or bush-with-soil was found anywhere in the cube.
            if (errormessage)
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");
            }

            // Play Sounds after every case
            if (byEntity.World.Side.IsServer())
            {
                // The sound plays at the target on the server even when the cast failed with the
                // wrong-block message.
                byEntity.World.PlaySoundAt(
                    SoundAssetLocationSpellCastingSuccessful,
                    dest.X,
                    dest.Y,
                    dest.Z,
                    null,
                    1f,
                    16f,
                    1f);
            }

            if (!errormessage)
            {
                // Mana is charged only after a successful effect; the scroll flag is forwarded so
                // ConsumeManaForSpell can treat scroll casts differently.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
    }


    /// <summary>
    /// Cancelling is always accepted, and nothing needs undoing because OnCastStep changes no
    /// state.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
    
    
    // Vintagestory do not offer these method so needing
    protected virtual float getNutrientUseMul(FruitingBushState bState)
    {
        // Weakrooted is checked first, so a bush with both traits gets 1.3.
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
    
    /// <summary>
    /// Adds amountIn (which may be negative) to one nutrient, then keeps it between 0 and that
    /// nutrient's OriginalFertility.
    /// </summary>
    public void AddNutrients(BlockEntitySoilNutrition besnIn, EnumSoilNutrient nutrientIn, float amountIn)
    {
        // The enum value cast to int is the index into both the Nutrients and OriginalFertility
        // arrays.
        float nutrientAmountNow = besnIn.Nutrients[(int)nutrientIn];
        
        // Clamp to Max
        if (Math.Max(0, nutrientAmountNow + amountIn) > besnIn.OriginalFertility[(int)nutrientIn])
        {
            // Over the cap it is set to the original fertility, e.g. now = 30, amount = 20,
            // original = 40: 50 > 40, so it becomes 40.
            besnIn.Nutrients[(int)nutrientIn] = besnIn.OriginalFertility[(int)nutrientIn];
        }
        else
        {
            // Below the cap it keeps the sum floored at zero, e.g. now = 30, amount = -40 gives
            // max(0, -10) = 0.
            besnIn.Nutrients[(int)nutrientIn] = Math.Max(0, nutrientAmountNow + amountIn);
        }
            
        // Each call marks the soil dirty itself, in addition to the MarkDirty the caller makes
        // after the three calls.
        besnIn.MarkDirty(true);
    }
}
