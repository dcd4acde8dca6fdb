/*
 * Runs the server-side outcome of five block rituals: rust, pyrolysis, orebringer, warding and
 * grace. Each method searches for dropped item entities around a center block and requires at
 * least reagentamountIn of them. It also requires the matching RunPatternCheckFor method to pass.
 * It then removes single-item reagent entities in groups of reagentamountIn, counting finished
 * groups up to batchamountIn. With no finished group it returns; otherwise it grants experience
 * through ApplyPlayerMagicExpGain, plays particles and a thunder sound at the center, and applies
 * its own outcome: rift weather and a rift, a charcoal drop, a tally over the ground below, or a
 * new block above the center.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using System;
using System.Linq;
using System.Numerics;
using System.Reflection.Metadata;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace dravolor.src.system
{
    public partial class ModSystemWorldMagic : ModSystem
    {
        /// <summary>
        /// Acts only when the pattern check passes and at least one full reagent group was removed;
        /// its own outcome is a rift weather change followed by a rift spawned at the center.
        /// </summary>
        public void TriggerRitualOfTheRust1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            bool pass1thingfound = false;
            int counter1 = 0;
            int spellcastscounter = 0;
            int size1 = reagentamountIn;

            // Everything below, including removing entities, runs only on the server; on the
            // client the method returns with no effect.
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // The corners span a 7 by 7 square on the center's own layer (offsets -3 to +3
                    // on x and z).
                    BlockPos ritpos1 = posIn.AddCopy(-3, 0, -3);
                    BlockPos ritpos2 = posIn.AddCopy(3, 0, 3);
                    // The search is centered on the middle of the block, posIn plus 0.5 on each
                    // axis, with a horizontal and vertical range of 3.5, so drops on the ritual
                    // area and a little above it are found.
                    var entities100 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, ((e) => e is EntityItem));
                    // The count includes every item entity, whatever its code or stack size, so
                    // passing here does not prove enough reagent is present; the removal loop
                    // below decides that.
                    if (entities100.Count() >= size1) { pass1thingfound = true; } //we find at least enough required amount, no need to be exact, since we can just consume it without trouble.

                    //run nodependsorthings when everything is ready!
                    if (RunPatternCheckForRitualOfTheRust1(worldIn, posIn) && pass1thingfound)
                    {
                        // The walk's callback is empty, so visiting the square reads blocks but
                        // changes nothing and does not affect the outcome.
                        blockaccessorIn.Begin();
                        blockaccessorIn.WalkBlocks(ritpos1, ritpos2, (block, x, y, z) =>
                        {
                        });
                        if (entities100 != null)
                        {
                            counter1 = 0;
                            int counter2 = 0;
                            // Every item entity in range is visited, so no reagent is skipped.
                            counter2 = entities100.Count();

                            for (int i = 0; i < counter2; i++)
                            {
                                if (entities100.GetValue(i) is EntityItem)
                                {
                                    var entityforitem = (entities100.GetValue(i)) as EntityItem;
                                    // Only entities holding a stack of exactly 1 take part; a
                                    // dropped stack of two or more reagents is neither counted nor
                                    // removed.
                                    if (entityforitem.Itemstack.StackSize == 1)
                                    {
                                        // The batch limit is checked before each single-item
                                        // entity, so once batchamountIn groups are finished the
                                        // remaining entities stay in the world; a limit of 0 or
                                        // less stops at the first one.
                                        if (spellcastscounter >= batchamountIn) { break; }
                                        // Matching is a substring test on the full collectible
                                        // code, so any code containing reagentIn counts; each
                                        // match is removed and adds 1 toward the current group.
                                        if (entityforitem.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && counter1 < size1)
                                        {
                                            counter1 += entityforitem.Itemstack.StackSize;
                                            entityforitem.Die(Vintagestory.API.Common.Entities.EnumDespawnReason.Removed);
                                        }

                                        // This runs right after the removal in the same pass, so
                                        // the entity that fills a group also closes it. Example
                                        // with reagentamountIn 3, batchamountIn 2 and seven
                                        // matching items: items 1 to 3 make group 1, items 4 to 6
                                        // make group 2, and item 7 meets the batch check and
                                        // stays. With reagentamountIn 0 nothing is removed and
                                        // each match closes a group at once.
                                        if (entityforitem.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && !(counter1 < size1))
                                        {
                                            spellcastscounter++;
                                            counter1 = 0;
                                        }
                                    }
                                }
                            }
                        }

                        // Returning here skips experience, effects and the rift, while entities
                        // removed toward an unfinished group stay removed; two matches with a
                        // group size of 3 end this way.
                        if (spellcastscounter == 0) { return; }

                        // Apply player exp gain
                        if (playerIn != null && playerIn is EntityPlayer) { ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn); }

                        //particles field
                        RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        // Add changes posIn in place, but with a zero offset its coordinates stay
                        // the same, so the later sound and rift calls use the same position.
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());

                        //sound
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, Vintagestory.API.Common.EnumSoundType.Weather, 1f, 32f, 0.5f);

                        //weather start
                        if (worldIn.Side.IsServer())
                        {
                            // Uses the class's api field instead of worldIn; the as cast yields
                            // null if that field does not hold a server API.
                            RMHelpers.ServerSideTriggerRiftWeatherChange(api as ICoreServerAPI);
                        }

                        //rift spawn
                        SpawnRiftAtLocation(posIn, 3f, 150d);

                    }
                }
            }
        }

        /// <summary>
        /// Needs, besides the pattern and the reagents, a firewood pile two blocks from the center;
        /// on success it drops one charcoal stack at the center and updates the neighbours.
        /// </summary>
        public void TriggerRitualOfPyrolysis1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            bool pass1thingfound = false;
            bool pass2thingfound = false;
            int counter1 = 0;
            int spellcastscounter = 0;
            int size1 = reagentamountIn;

            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    BlockPos ritpos1 = posIn.AddCopy(-3, 0, -3);
                    BlockPos ritpos2 = posIn.AddCopy(3, 0, 3);

                    // LastCodePart(0) reads the last dash-separated part of the center block's
                    // code, which the checks below compare with compass names to pick the side
                    // holding the pile.
                    var getrotatedstate = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart(0);
                    // The default of two blocks toward +z is used for south and for any code
                    // ending other than the four names; a code ending in east gives posIn plus (2,
                    // 0, 0).
                    BlockPos comparepos = posIn.AddCopy(0, 0, 2);
                    if (getrotatedstate.Equals("north"))
                    {
                        comparepos = posIn.AddCopy(0, 0, -2);
                    }

                    if (getrotatedstate.Equals("south"))
                    {
                        comparepos = posIn.AddCopy(0, 0, 2); ;
                    }

                    if (getrotatedstate.Equals("east"))
                    {
                        comparepos = posIn.AddCopy(2, 0, 0); ;
                    }

                    if (getrotatedstate.Equals("west"))
                    {
                        comparepos = posIn.AddCopy(-2, 0, 0); ;
                    }

                    var blockforblockensity = worldIn.BlockAccessor.GetBlock(comparepos);
                    // Only a ground storage block at that spot is examined, with its block entity
                    // read through blockaccessorIn; any other block leaves the firewood
                    // requirement unmet.
                    if (blockforblockensity is BlockGroundStorage)
                    {
                        BlockEntityGroundStorage bgsa = blockaccessorIn.GetBlockEntity(comparepos) as BlockEntityGroundStorage;
                        if (bgsa != null)
                        {
                            foreach (var itemSlot in bgsa.Inventory)
                            {
                                if (!itemSlot.Empty)
                                {
                                    if (itemSlot.Itemstack.Class == EnumItemClass.Item)
                                    {

                                        if (itemSlot.Itemstack.Item is ItemFirewood)
                                        {
                                            // A single slot must hold at least 32 firewood items;
                                            // smaller piles split across slots do not add up. The
                                            // firewood is only checked here, not taken.
                                            if (itemSlot.StackSize >= 32)
                                            {
                                                pass2thingfound = true;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }

                    // The same item search as the other rituals, made after the firewood check;
                    // the pattern, item count and firewood must all hold before anything is
                    // removed.
                    var entities100 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, ((e) => e is EntityItem));
                    if (entities100.Count() >= size1) { pass1thingfound = true; }
                    if (RunPatternCheckForRitualOfPyrolysis1(worldIn, posIn) && pass1thingfound && pass2thingfound)
                    {
                        bool runthisonce = true;
                        BlockPos blocktoconsumepos = comparepos;
                        blockaccessorIn.Begin();
                        blockaccessorIn.WalkBlocks(ritpos1, ritpos2, (block, x, y, z) =>
                        {
                        });

                        if (entities100 != null)
                        {
                            counter1 = 0;
                            int counter2 = 0;
                            counter2 = entities100.Count();

                            for (int i = 0; i < counter2; i++)
                            {
                                if (entities100.GetValue(i) is EntityItem)
                                {
                                    var entityforitem = (entities100.GetValue(i)) as EntityItem;
                                    if (entityforitem.Itemstack.StackSize == 1)
                                    {
                                        if (spellcastscounter >= batchamountIn) { break; }
                                        if (entityforitem.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && counter1 < size1)
                                        {
                                            counter1 += entityforitem.Itemstack.StackSize;
                                            entityforitem.Die(Vintagestory.API.Common.Entities.EnumDespawnReason.Removed);
                                        }

                                        if (entityforitem.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && !(counter1 < size1))
                                        {
                                            spellcastscounter++;
                                            counter1 = 0;
                                        }
                                    }
                                }
                            }
                        }

                        if (spellcastscounter == 0) { return; }

                        // Apply player exp gain
                        if (playerIn != null && playerIn is EntityPlayer) { ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn); }

                        //particles field
                        RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        // play sound at player in world
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, Vintagestory.API.Common.EnumSoundType.Weather, 1f, 32f, 0.5f);
                        // change the world
                        ItemStack spawnstack = new ItemStack(worldIn.GetItem(new AssetLocation("game:charcoal")), (DravoLor.config.WORLDMAGIC_RITUALOFPYROLYSIS1_CONVERSION_AMOUNT));
                        // One stack of game:charcoal sized by the configured conversion amount is
                        // spawned at the block's middle, 0.75 up, with no velocity, whatever the
                        // number of finished groups.
                        worldIn.SpawnItemEntity(spawnstack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vintagestory.API.MathTools.Vec3d(0, 0, 0));
                        // Notifies the blocks around the center once the drop is made.
                        blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the common steps, but its walk reaches downward and tallies a value over the
        /// rock below the center; its outcome ends with the particles and sound.
        /// </summary>
        public void TriggerRitualOfOrebringer1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            bool pass1thingfound = false;
            int counter1 = 0;
            int spellcastscounter = 0;
            int size1 = reagentamountIn;

            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // The walked area is 9 by 9 (offsets -4 to +4) and reaches from the center's
                    // layer down to WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH below it.
                    BlockPos ritpos1 = posIn.AddCopy(-4, 0, -4);
                    BlockPos ritpos2 = posIn.AddCopy(4, -(DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH), 4);
                    var entities100 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, ((e) => e is EntityItem));
                    if (entities100.Count() >= size1) { pass1thingfound = true; } //we find at least enough required amount, no need to be exact, since we can just consume it without trouble.

                    //run nodependsorthings when everything is ready!
                    if (RunPatternCheckForRitualOfOrebringer1(worldIn, posIn) && pass1thingfound)
                    {
                        int maxamount = 0;
                        blockaccessorIn.Begin();
                        // The callback adds an estimate for each rock block into maxamount; the
                        // trailing false is passed as the walk's last argument.
                        blockaccessorIn.WalkBlocks(ritpos1, ritpos2, (block, x, y, z) =>
                        {
                            // After the running total reaches ORE_AMOUNT, later blocks add nothing,
                            // though the walk still visits them.
                            if (maxamount < (DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_ORE_AMOUNT))
                            {
                                // Blocks with no rock variant, or whose rock variant contains air,
                                // add nothing.
                                if (block.Variant["rock"] != null && !(block.Variant["rock"]).Contains("air"))
                                {
                                    // Per block: ((AREA_SIZE + 1) * 2) squared, divided by 100 for
                                    // ore or 50 otherwise, then by the absolute value of the y the
                                    // walk passes in. With AREA_SIZE 4 the square is 100, so an
                                    // ore block at y 40 gives 100 / 100 / 40 = 0.025 and a rock
                                    // block at y 20 gives 100 / 50 / 20 = 0.1.
                                    var orevalue1 = 
                                        Math.Pow
                                        (((DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_SIZE) + 1) * 2, 2) / //size of the pyramid, breakdown:(28) / size of layers with x,z. two becomes 4, five becomes 7. sqare meters of layers added together
                                        (block.BlockMaterial == EnumBlockMaterial.Ore ? 100 : 50) / //density of blocks being orespawns and stone. 2x denstiy is 50/50, normal density is 1 ore per 100 stone.
                                        ((y < 0 ? -1 : 1) * y) //layers of pyramid, basically every layer is smaller than the previous layer, which is default pyramid structure.
                                        ; 

                                    // The cap is checked before adding, so the total can pass
                                    // ORE_AMOUNT by the last addition: with a cap of 10, a total
                                    // of 9 plus 3 gives 12.
                                    if (block.BlockMaterial == EnumBlockMaterial.Ore)
                                    {
                                        // Ore values round to nearest with halves away from zero,
                                        // so 0.5 becomes 1 and 2.5 becomes 3.
                                        maxamount += Convert.ToInt32(Math.Round(orevalue1, MidpointRounding.AwayFromZero));
                                    }
                                    else
                                    {
                                        // Convert.ToInt32 on a double also rounds to nearest but
                                        // sends halves to the even number, so 0.5 becomes 0 and
                                        // 2.5 becomes 2. At y 0 the division gives infinity and
                                        // either conversion throws an OverflowException.
                                        maxamount += Convert.ToInt32((orevalue1));
                                    }
                                }
                            }

                        }, false);
                        if (entities100 != null)
                        {
                            counter1 = 0;
                            int counter2 = 0;
                            counter2 = entities100.Count();

                            for (int i = 0; i < counter2; i++)
                            {
                                if (entities100.GetValue(i) is EntityItem)
                                {
                                    var entityforitem = (entities100.GetValue(i)) as EntityItem;
                                    if (entityforitem.Itemstack.StackSize == 1)
                                    {
                                        if (spellcastscounter >= batchamountIn) { break; }
                                        if (entityforitem.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && counter1 < size1)
                                        {
                                            counter1 += entityforitem.Itemstack.StackSize;
                                            entityforitem.Die(Vintagestory.API.Common.Entities.EnumDespawnReason.Removed);
                                        }

                                        if (entityforitem.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && !(counter1 < size1))
                                        {
                                            spellcastscounter++;
                                            counter1 = 0;
                                        }
                                    }
                                }
                            }
                        }

                        // Past this check the ritual only grants experience and plays effects; no
                        // items or blocks are created.
                        if (spellcastscounter == 0) { return; }

                        // Apply player exp gain
                        if (playerIn != null && playerIn is EntityPlayer) { ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn); }

                        //particles field
                        RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        // play sound at player in world
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, Vintagestory.API.Common.EnumSoundType.Weather, 1f, 32f, 0.5f);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the common steps; its outcome is a block resolved from outputIn, handed over for
        /// the spot above the center.
        /// </summary>
        public void TriggerRitualOfWarding1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            bool pass1thingfound = false;
            int counter1 = 0;
            int spellcastscounter = 0;
            int size1 = reagentamountIn;

            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                   
                    // The 9 by 9 square on the center layer is walked with an empty callback, so
                    // reagents still come only from the 3.5 range search.
                    BlockPos ritpos1 = posIn.AddCopy(-4, 0, -4);
                    BlockPos ritpos2 = posIn.AddCopy(4, 0, 4);
                    var entities100 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, ((e) => e is EntityItem));
                    if (entities100.Count() >= size1) { pass1thingfound = true; } //we find at least enough required amount, no need to be exact, since we can just consume it without trouble.

                    //run nodependsorthings when everything is ready!
                    if (RunPatternCheckForRitualOfWarding1(worldIn, posIn) && pass1thingfound)
                    {
                        blockaccessorIn.Begin();
                        blockaccessorIn.WalkBlocks(ritpos1, ritpos2, (block, x, y, z) =>
                        {
                        });
                        if (entities100 != null)
                        {
                            counter1 = 0;
                            int counter2 = 0;
                            counter2 = entities100.Count();

                            for (int i = 0; i < counter2; i++)
                            {
                                if (entities100.GetValue(i) is EntityItem)
                                {
                                    var entityforitem = (entities100.GetValue(i)) as EntityItem;
                                    if (entityforitem.Itemstack.StackSize == 1)
                                    {
                                        if (spellcastscounter >= batchamountIn) { break; }
                                        if (entityforitem.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && counter1 < size1)
                                        {
                                            counter1 += entityforitem.Itemstack.StackSize;
                                            entityforitem.Die(Vintagestory.API.Common.Entities.EnumDespawnReason.Removed);
                                        }

                                        if (entityforitem.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && !(counter1 < size1))
                                        {
                                            spellcastscounter++;
                                            counter1 = 0;
                                        }
                                    }
                                }
                            }
                        }

                        if (spellcastscounter == 0) { return; }

                        // Apply player exp gain
                        if (playerIn != null && playerIn is EntityPlayer) { ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn); }

                        //particles field
                        RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        // play sound at player in world
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, Vintagestory.API.Common.EnumSoundType.Weather, 1f, 32f, 0.5f);
                        // change the world
                        var sourceblock = worldIn.GetBlock(new AssetLocation(outputIn));
                        // Passes blockaccessorIn, the block resolved from outputIn and the
                        // position one block above the center to RunBlockCenterUpdateToNewBlock.
                        RunBlockCenterUpdateToNewBlock(blockaccessorIn, sourceblock, posIn.AddCopy(0,1,0));

                    }
                }
            }
        }

        /// <summary>
        /// Takes the same steps and has the same outcome as the warding ritual, differing only in
        /// the pattern check it calls.
        /// </summary>
        public void TriggerRitualOfGrace1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            bool pass1thingfound = false;
            int counter1 = 0;
            int spellcastscounter = 0;
            int size1 = reagentamountIn;

            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {

                    // Like warding, the walked square is 9 by 9 on the center layer while the item
                    // search keeps its 3.5 range.
                    BlockPos ritpos1 = posIn.AddCopy(-4, 0, -4);
                    BlockPos ritpos2 = posIn.AddCopy(4, 0, 4);
                    var entities100 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, ((e) => e is EntityItem));
                    if (entities100.Count() >= size1) { pass1thingfound = true; } //we find at least enough required amount, no need to be exact, since we can just consume it without trouble.

                    //run nodependsorthings when everything is ready!
                    if (RunPatternCheckForRitualOfGrace1(worldIn, posIn) && pass1thingfound)
                    {
                        blockaccessorIn.Begin();
                        blockaccessorIn.WalkBlocks(ritpos1, ritpos2, (block, x, y, z) =>
                        {
                        });
                        if (entities100 != null)
                        {
                            counter1 = 0;
                            int counter2 = 0;
                            counter2 = entities100.Count();

                            for (int i = 0; i < counter2; i++)
                            {
                                if (entities100.GetValue(i) is EntityItem)
                                {
                                    var entityforitem = (entities100.GetValue(i)) as EntityItem;
                                    if (entityforitem.Itemstack.StackSize == 1)
                                    {
                                        if (spellcastscounter >= batchamountIn) { break; }
                                        if (entityforitem.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && counter1 < size1)
                                        {
                                            counter1 += entityforitem.Itemstack.StackSize;
                                            entityforitem.Die(Vintagestory.API.Common.Entities.EnumDespawnReason.Removed);
                                        }

                                        if (entityforitem.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && !(counter1 < size1))
                                        {
                                            spellcastscounter++;
                                            counter1 = 0;
                                        }
                                    }
                                }
                            }
                        }

                        // As in the other rituals, returning here leaves any entities already
                        // removed toward an unfinished group removed.
                        if (spellcastscounter == 0) { return; }

                        // Apply player exp gain
                        if (playerIn != null && playerIn is EntityPlayer) { ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn); }

                        //particles field
                        RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        // play sound at player in world
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, Vintagestory.API.Common.EnumSoundType.Weather, 1f, 32f, 0.5f);
                        // change the world
                        var sourceblock = worldIn.GetBlock(new AssetLocation(outputIn));
                        // outputIn must be a full block code; worldIn.GetBlock resolves it before
                        // it is handed over for the position one above the center.
                        RunBlockCenterUpdateToNewBlock(blockaccessorIn, sourceblock, posIn.AddCopy(0, 1, 0));

                    }
                }
            }
        }



    }
}
