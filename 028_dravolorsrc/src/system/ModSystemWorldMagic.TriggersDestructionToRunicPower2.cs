/*
 * Runs four server-side world rituals centred on a block position. Each one checks a ritual
 * pattern and its input gates, removes reagent item entities lying within 3.5 blocks, grants magic
 * experience to the player, plays particle effects and a thunder sound, and drops an output stack.
 * Control goes from the entity scan and gate flags to the per-ritual pattern check, then through
 * the same consumption loop, which removes single-item reagents in groups of reagentamountIn until
 * batchamountIn groups are complete. Destruction and balance scale their drop by the number of
 * completed groups, and balance also builds a suffix for the output code from the items it scans.
 * The two runic power rituals also need a chiseled enchanted stone two blocks from posIn on the
 * side named by that block's facing; they remove the stone and drop a single block. All state is
 * local to each call, and the class members used are the pattern checks, ApplyPlayerMagicExpGain
 * and RunSpellEffectBlockPos.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system;

public partial class ModSystemWorldMagic : ModSystem
{
    /// <summary>
    /// Runs the destruction ritual at posIn. When the pattern check passes and enough entities are
    /// in range, it removes reagent items in groups of reagentamountIn, up to batchamountIn groups,
    /// and then drops outputamountIn of outputIn for each completed group. isblockIn chooses
    /// whether outputIn is looked up as a block or as an item. On the client, or with a null
    /// position, nothing happens.
    /// </summary>
    public void TriggerRitualOfDestruction1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int outputamountIn, int batchamountIn, bool isblockIn)
    {
        // Set once the entity count reaches the reagent amount; the ritual body runs only when
        // this flag and the pattern check both hold.
        bool ritalflag = false;
        // Reagent items removed toward the group in progress; it goes back to zero each time a
        // group completes.
        int countNE = 0;
        // Number of completed groups; it caps the loop at batchamountIn and multiplies the output
        // count.
        int ritualrepeatcount = 0;
        // Group size: how many single reagent items make up one completed group.
        int maxconsumedentities = reagentamountIn;

        // PERFORM WORLD CHECK TO CONSUME ENTITIES
        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            // A null position ends the call with no effect.
            if (posIn != null)
            {
                // AABB BOUNDS is 5x5 a central block
                BlockPos RMagicPatternSearchStart = posIn.AddCopy(-2, 0, -2);
                // Both corners sit on posIn's Y, so the walk below covers one flat layer from -2
                // to +2 on X and Z.
                BlockPos RMagicPatternSearchEnd = posIn.AddCopy(2, 0, 2);

                // CONSUME THE ENTITIES
                Entity[] arounndentities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (ActionConsumable<Entity>)(e => !(e is EntityPlayer)));
                // This gate compares the total number of non-player entities returned, of any
                // type, with reagentamountIn.
                if (arounndentities.Count() >= maxconsumedentities)
                {
                    ritalflag = true;
                }

                // The pattern check is evaluated first, so it is called even when ritalflag is
                // false.
                if (RunPatternCheckForRitualOfDestruction1(worldIn, posIn) && ritalflag)
                {
                    // BEGIN THE BLOCK ACCESS TO SET BLOCKS
                    blockaccessorIn.Begin();

                    // CONSUME THE BLOCKS
                    blockaccessorIn.WalkBlocks(RMagicPatternSearchStart, RMagicPatternSearchEnd, (b, x, y, z) =>
                    {
                        
                    });

                    if (arounndentities != null)
                    {
                        countNE = 0;
                        int maxloop = 0;
                        // Every nearby entity is examined, so no matching reagent is skipped.
                        maxloop = arounndentities.Count();
                        // Worked example with reagentamountIn 3, batchamountIn 2 and seven single
                        // reagent items: items one to three raise countNE to 3, and the third also
                        // completes group 1 and resets countNE; items four to six complete group
                        // 2; at item seven ritualrepeatcount equals 2, the loop breaks, and that
                        // item stays in the world.
                        for (int i = 0; i < maxloop; i++)
                        {
                            Entity currenttarget = arounndentities[i];
                            // Only dropped item entities take part; other entities in range are
                            // passed over.
                            if (currenttarget is EntityItem)
                            {
                                EntityItem currentitemstackref = (EntityItem)currenttarget;
                                // Items whose stack size is not 1 are neither consumed nor
                                // counted, so a stacked drop of reagents does not feed the ritual.
                                if (currentitemstackref.Itemstack.StackSize == 1)
                                {
                                    // Checked before the current item is touched, so once
                                    // batchamountIn groups are done, no further item is removed.
                                    if (ritualrepeatcount >= batchamountIn)
                                    {
                                        // Leaves the loop entirely, so entities after this one are
                                        // not examined.
                                        break;
                                    }
                                    // A substring test on the full code including its domain, so
                                    // any code that contains reagentIn qualifies.
                                    if (currentitemstackref.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && countNE < maxconsumedentities)
                                    {
                                        // StackSize is 1 here, so each consumed item adds exactly
                                        // one.
                                        countNE += currentitemstackref.Itemstack.StackSize;
                                        // Removes the entity from the world; the loop keeps its
                                        // local reference and still reads its stack in the check
                                        // that follows.
                                        currenttarget.Die(EnumDespawnReason.Removed, null);
                                    }

                                    // Runs right after the removal above for the same item, so the
                                    // item that fills a group also closes it.
                                    if (currentitemstackref.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && !(countNE < maxconsumedentities))
                                    {
                                        ritualrepeatcount++;
                                        // Restarts the count for the next group.
                                        countNE = 0;
                                    }
                                }
                            }
                        }
                    }


                    // Experience is granted once per successful ritual, however many groups
                    // completed.
                    if (playerIn != null && playerIn is EntityPlayer)
                    {
                        // NODE player magic exp gain
                        ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                    }

                    // Effects and sound happen after consumption, even when no full batch
                    // completed; the output drops only for completed batches.
                    RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                    // Add(0,0,0) shifts posIn in place by zero, so the sound and the spawn that
                    // follow keep the same coordinates.
                    RunSpellEffectBlockPos(worldIn, posIn.Add(0,0,0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());

                    // SPAWN IN THE SOUNDS
                    worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);

                    // Output drops only when at least one group completed; for example, 2 groups
                    // with outputamountIn 4 give one stack of 8.
                    if (ritualrepeatcount > 0 && isblockIn)
                    {
                        // SPAWN BLOCK
                        ItemStack itemstackhell = new ItemStack(worldIn.GetBlock(new AssetLocation(outputIn)), ritualrepeatcount * outputamountIn);

                        // Spawned at the horizontal centre of the block, three quarters of a block
                        // up, with zero velocity.
                        worldIn.SpawnItemEntity(itemstackhell, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                    }
                    else if (ritualrepeatcount > 0)
                    {
                        // SPAWN ITEM ENTITY
                        ItemStack itemstackshard = new ItemStack(worldIn.GetItem(new AssetLocation(outputIn)), ritualrepeatcount * outputamountIn);
                        // Same count and spawn point as the block branch, but outputIn is resolved
                        // as an item.
                        worldIn.SpawnItemEntity(itemstackshard, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                    }
                }
            }
        }
    }
    /// <summary>
    /// Follows the destruction ritual, but the output code is outputIn plus a suffix chosen from
    /// the item entities seen in the consumption loop, and each completed group yields exactly one
    /// output with no amount multiplier.
    /// </summary>
    public void TriggerRitualOfBalance1(int exptierIn,Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
    {
        bool ritalflag = false;
        int countNE = 0;
        int ritualrepeatcount = 0;
        int maxconsumedentities = reagentamountIn;
        // Starts true; any item whose path contains clay- switches the output lookup to items.
        bool isBlockFlag = true;
        // Suffix appended to outputIn. Each matching item below overwrites it, so the last
        // matching item reached before the loop ends or breaks decides the output. If none
        // matches, outputIn is used as given.
        string attireflowerpot = "";

        // PERFORM WORLD CHECK TO CONSUME ENTITIES
        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            // A null position ends the call with no effect.
            if (posIn != null)
            {
                // AABB BOUNDS is 5x5 a central block
                BlockPos RMagicPatternSearchStart = posIn.AddCopy(-2, 0, -2);
                // One flat layer from -2 to +2 on X and Z at posIn's Y, as in the destruction
                // ritual.
                BlockPos RMagicPatternSearchEnd = posIn.AddCopy(2, 0, 2);

                // CONSUME THE ENTITIES
                Entity[] arounndentities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (ActionConsumable<Entity>)(e => !(e is EntityPlayer)));
                // As in the destruction ritual, every non-player entity in range counts toward
                // this gate.
                if (arounndentities.Count() >= maxconsumedentities)
                {
                    ritalflag = true;
                }

                // The pattern check runs first; the ritual body needs both it and the entity gate.
                if (RunPatternCheckForRitualOfBalance1(worldIn, posIn) && ritalflag)
                {
                    // BEGIN THE BLOCK ACCESS TO SET BLOCKS
                    blockaccessorIn.Begin();

                    // CONSUME THE BLOCKS
                    blockaccessorIn.WalkBlocks(RMagicPatternSearchStart, RMagicPatternSearchEnd, (b, x, y, z) =>
                    {
                        
                    });

                    if (arounndentities != null)
                    {
                        countNE = 0;
                        int maxloop = 0;
                        // Every nearby entity is examined here as well, for suffix and
                        // consumption.
                        maxloop = arounndentities.Count();
                        // Every item entity in range is scanned here for its suffix, and single
                        // reagent items are also consumed.
                        for (int i = 0; i < maxloop; i++)
                        {
                            Entity currenttarget = arounndentities[i];
                            if (currenttarget is EntityItem)
                            {
                                // The suffix checks below run for every item entity, whatever its
                                // stack size, before the stack size and batch checks.
                                EntityItem currentitemstackref = (EntityItem)currenttarget;

                                // SAND, GRAVEL, CLAY, SAPLINGREAGENTS
                                if (currentitemstackref.Itemstack.Collectible.Code.Path.Contains("sand-") || currentitemstackref.Itemstack.Collectible.Code.Path.Contains("gravel-"))
                                {
                                    // Takes the code part after the first hyphen of the path; for
                                    // example, a path sand-x gives x.
                                    attireflowerpot = currentitemstackref.Itemstack.Collectible.FirstCodePart(1);
                                }
                                // FLOWERPOT
                                if (currentitemstackref.Itemstack.Collectible.Code.Path.Contains("flowerpot-"))
                                {
                                    // Next(0, 10) returns 0 to 9, so each of the ten names below
                                    // is picked with equal chance.
                                    int randReturn = worldIn.Rand.Next(0, 10); // big clay flower pot
                                    if (randReturn > 9) { randReturn = 0; }

                                    switch (randReturn)
                                    {
                                        case 0:
                                            attireflowerpot = "amber";
                                            break;
                                        case 1:
                                            attireflowerpot = "boneash";
                                            break;
                                        case 2:
                                            attireflowerpot = "celadon";
                                            break;
                                        case 3:
                                            attireflowerpot = "copper";
                                            break;
                                        case 4:
                                            attireflowerpot = "earthern";
                                            break;
                                        case 5:
                                            attireflowerpot = "moss";
                                            break;
                                        case 6:
                                            attireflowerpot = "ochre";
                                            break;
                                        case 7:
                                            attireflowerpot = "rutile";
                                            break;
                                        case 8:
                                            attireflowerpot = "seasalt";
                                            break;
                                        case 9:
                                            attireflowerpot = "tenmoku";
                                            break;                                      
                                    }
                                }
                                // CLAY PLANTERS
                                if (currentitemstackref.Itemstack.Collectible.Code.Path.Contains("clayplanter-"))
                                {
                                    // Next(0, 11) returns 0 to 10, one equal draw over the eleven
                                    // planter names below.
                                    int randReturn = worldIn.Rand.Next(0, 11); // clay planter
                                    if (randReturn > 10) { randReturn = 0; }
                                    switch (randReturn)
                                    {
                                        case 0:
                                            attireflowerpot = "amber";
                                            break;
                                        case 1:
                                            attireflowerpot = "ashforest";
                                            break;
                                        case 2:
                                            attireflowerpot = "copper";
                                            break;
                                        case 3:
                                            attireflowerpot = "cthonic";
                                            break;
                                        case 4:
                                            attireflowerpot = "earthern";
                                            break;
                                        case 5:
                                            attireflowerpot = "loam";
                                            break;
                                        case 6:
                                            attireflowerpot = "ochre";
                                            break;
                                        case 7:
                                            attireflowerpot = "rime";
                                            break;
                                        case 8:
                                            attireflowerpot = "seasalt";
                                            break;
                                        case 9:
                                            attireflowerpot = "tenmoku";
                                            break;
                                        case 10:
                                            attireflowerpot = "undergrowth";
                                            break;
                                    }
                                }

                                if (currentitemstackref.Itemstack.Collectible.Code.Path.Contains("storagevessel-"))
                                {
                                    // Next(0, 17) returns 0 to 16, one equal draw over the
                                    // seventeen vessel names below.
                                    int randReturn = worldIn.Rand.Next(0, 17);
                                    if (randReturn > 16) { randReturn = 0; }
                                    switch (randReturn)
                                    {
                                        case 0:
                                            attireflowerpot = "ashforest";
                                            break;
                                        case 1:
                                            attireflowerpot = "chthonic";
                                            break;
                                        case 2:
                                            attireflowerpot = "copper";
                                            break;
                                        case 3:
                                            attireflowerpot = "earthen";
                                            break;
                                        case 4:
                                            attireflowerpot = "rain";
                                            break;
                                        case 5:
                                            attireflowerpot = "cowrie";
                                            break;
                                        case 6:
                                            attireflowerpot = "rime";
                                            break;
                                        case 7:
                                            attireflowerpot = "oxblood";
                                            break;
                                        case 8:
                                            attireflowerpot = "loam";
                                            break;
                                        case 9:
                                            attireflowerpot = "undergrowth";
                                            break;
                                        case 10:
                                            attireflowerpot = "beehive";
                                            break;
                                        case 11:
                                            attireflowerpot = "harvest";
                                            break;
                                        case 12:
                                            attireflowerpot = "honeydew";
                                            break;
                                        case 13:
                                            attireflowerpot = "rutile";
                                            break;
                                        case 14:
                                            attireflowerpot = "seasalt";
                                            break;
                                        case 15:
                                            attireflowerpot = "springflowers";
                                            break;
                                        case 16:
                                            attireflowerpot = "volcanic";
                                            break;

                                    }
                                }

                                if (currentitemstackref.Itemstack.Collectible.Code.Path.Contains("sapling-") || currentitemstackref.Itemstack.Collectible.Code.Path.Contains("treeseed-"))
                                {
                                    attireflowerpot = "oak";
                                    // Next(0, 19) returns 0 to 18; larch sits on both 7 and 12, so
                                    // it comes up twice as often as each other name.
                                    int randReturn = worldIn.Rand.Next(0, 19);
                                    if (randReturn > 18) { randReturn = 0; }
                                    switch (randReturn)
                                    {
                                        case 0:
                                            attireflowerpot = "birch";
                                            break;
                                        case 1:
                                            attireflowerpot = "oak";
                                            break;
                                        case 2:
                                            attireflowerpot = "maple";
                                            break;
                                        case 3:
                                            attireflowerpot = "pine";
                                            break;
                                        case 4:
                                            attireflowerpot = "acacia";
                                            break;
                                        case 5:
                                            attireflowerpot = "kapok";
                                            break;
                                        case 6:
                                            attireflowerpot = "baldcypress";
                                            break;
                                        case 7:
                                            attireflowerpot = "larch";
                                            break;
                                        case 8:
                                            attireflowerpot = "redwood";
                                            break;
                                        case 9:
                                            attireflowerpot = "ebony";
                                            break;
                                        case 10:
                                            attireflowerpot = "walnut";
                                            break;
                                        case 11:
                                            attireflowerpot = "purpleheart";
                                            break;                                    
                                        case 12:
                                            attireflowerpot = "larch";
                                            break;
                                        case 13:
                                            attireflowerpot = "greenbamboo";
                                            break;
                                        case 14:
                                            attireflowerpot = "brownbamboo";
                                            break;
                                        case 15:
                                            attireflowerpot = "greenbambooshoots";
                                            break;
                                        case 16:
                                            attireflowerpot = "brownbambooshoots";
                                            break;
                                        case 17:
                                            attireflowerpot = "crimsonkingmaple";
                                            break;
                                        case 18:
                                            attireflowerpot = "greenspirecypress";
                                            break;
                                   }
                                    // The -free suffix follows the drawn name; for example, a draw
                                    // of 3 gives pine-free.
                                    attireflowerpot += "-free";
                                }

                                // Any item whose path contains clay- makes the output an item, and
                                // nothing switches this back later in the loop.
                                if (currentitemstackref.Itemstack.Collectible.Code.Path.Contains("clay-"))
                                {
                                    isBlockFlag = false;
                                }

                                // Consumption and grouping work here as in the destruction ritual.
                                if (currentitemstackref.Itemstack.StackSize == 1)
                                {
                                    if (ritualrepeatcount >= batchamountIn)
                                    {
                                        // Breaking here also stops the suffix scan, so items later
                                        // in the array no longer affect the output name.
                                        break;
                                    }
                                    if (currentitemstackref.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && countNE < maxconsumedentities)
                                    {
                                        countNE += currentitemstackref.Itemstack.StackSize;
                                        currenttarget.Die(EnumDespawnReason.Removed, null);
                                    }

                                    if (currentitemstackref.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && !(countNE < maxconsumedentities))
                                    {
                                        ritualrepeatcount++;
                                        countNE = 0;
                                    }
                                }
                            }
                        }
                    }


                    // Experience is granted once per successful ritual.
                    if (playerIn != null && playerIn is EntityPlayer)
                    {
                        // NODE player magic exp gain
                        ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                    }

                    // Effects and sound follow the same order as in the destruction ritual.
                    RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                    RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());

                    // SPAWN IN THE SOUNDS
                    worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);

                    // One output per completed group; for example, 3 groups give a stack of 3,
                    // looked up as a block or an item according to isBlockFlag.
                    if (ritualrepeatcount > 0 && isBlockFlag)
                    {
                        // SPAWN BLOCK
                        ItemStack itemstackhell = new ItemStack(worldIn.GetBlock(new AssetLocation(outputIn+ attireflowerpot)), ritualrepeatcount);
                        worldIn.SpawnItemEntity(itemstackhell, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                    }
                    else if (ritualrepeatcount > 0)
                    {
                        // SPAWN ITEM ENTITY
                        ItemStack itemstackshard = new ItemStack(worldIn.GetItem(new AssetLocation(outputIn + attireflowerpot)), ritualrepeatcount);
                        worldIn.SpawnItemEntity(itemstackshard, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runic power ritual. It needs a 7x7 pattern, a chiseled enchanted stone two blocks from posIn
    /// in the facing of the block at posIn, and enough single reagent items in range. On success it
    /// clears that stone, consumes reagents in groups, grants experience, drops one outputIn block
    /// whatever the group count, and sends the rune stone achievement unlock for playerIn. The as
    /// cast passes null there when playerIn is not an EntityPlayer.
    /// </summary>
    public void TriggerRitualOfRunicPower1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
    {
        // True when the block at the facing-dependent position is a chiseled enchanted stone.
        bool ritalflag = false;
        // True when enough single reagent items lie in range.
        bool ritalflagtwo = false;
        int countNE = 0;
        int ritualrepeatcount = 0;
        int maxconsumedentities = reagentamountIn;

        // PERFORM WORLD CHECK TO CONSUME ENTITIES
        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            // A null position ends the call with no effect.
            if (posIn != null)
            {
                // AABB BOUNDS is 7x7 a central block
                BlockPos RMagicPatternSearchStart = posIn.AddCopy(-3, 0, -3);
                // Both corners share posIn's Y, giving one layer from -3 to +3 on X and Z.
                BlockPos RMagicPatternSearchEnd = posIn.AddCopy(3, 0, 3);

                // The last hyphen part of the block code at posIn, used as the facing; for
                // example, a code ending in -east gives east.
                string foundblockface = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart(0); //facing

                // The default target is two blocks toward +Z, and it stays there for any facing
                // other than the four names below.
                BlockPos blocktoconsume = posIn.AddCopy(0, 0, 2);
                if (foundblockface.Equals("north"))
                {
                    // north maps to -Z, south to +Z, east to +X and west to -X, each two blocks
                    // from posIn.
                    blocktoconsume = posIn.AddCopy(0, 0, -2);
                }
                if (foundblockface.Equals("south"))
                {
                    blocktoconsume = posIn.AddCopy(0, 0, 2);
                }
                if (foundblockface.Equals("east"))
                {
                    blocktoconsume = posIn.AddCopy(2, 0, 0);
                }
                if (foundblockface.Equals("west"))
                {
                    blocktoconsume = posIn.AddCopy(-2, 0, 0);
                }

                // Read before any change is made, so the stone must already be in place when the
                // ritual is triggered.
                Block currentBlock = worldIn.BlockAccessor.GetBlock(blocktoconsume);
                // A substring test on the path, so any code containing this part passes.
                if (currentBlock.Code.Path.Contains("enchantedstone-chiseled-"))
                {
                    ritalflag = true;
                }

                // CONSUME THE ENTITIES
                Entity[] arounndentities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (ActionConsumable<Entity>)(e => !(e is EntityPlayer)));
                // This gate counts only the single reagent items in range, the ones consumed
                // below.
                if (arounndentities.Count(e => IsSingleReagent(e, reagentIn)) >= maxconsumedentities)
                {
                    ritalflagtwo = true;
                }

                // The pattern, reagent gate and stone gate must all hold; the pattern check is
                // evaluated first.
                if (RunPatternCheckForRitualOfRunicPower1(worldIn, posIn) && ritalflagtwo && ritalflag)
                {
                    // Makes sure the stone is removed only on the first walk callback, however
                    // many positions the walk visits.
                    bool runthisonce = true;
                    BlockPos blocktoconsumepos = blocktoconsume;

                    // BEGIN THE BLOCK ACCESS TO SET BLOCKS
                    blockaccessorIn.Begin();

                    // CONSUME THE BLOCKS
                    blockaccessorIn.WalkBlocks(RMagicPatternSearchStart, RMagicPatternSearchEnd, (b, x, y, z) =>
                    {
                        // NODE CONSUME BLOCK
                        if (runthisonce)
                        {
                            // Consume the chest and make it into an reuqisite state
                            worldIn.BlockAccessor.SetBlock(0, blocktoconsumepos);
                            // The stone was just set to block id 0 through worldIn.BlockAccessor
                            // rather than the caching accessor being walked; clearing the flag
                            // keeps later callbacks from repeating that.
                            runthisonce = false;
                        }
                        // NODE CONSUME BLOCK
                    });

                    if (arounndentities != null)
                    {
                        countNE = 0;
                        int maxloop = 0;
                        // Every nearby entity is examined.
                        maxloop = arounndentities.Count();
                        // Same grouping as in the other rituals, but here ritualrepeatcount only
                        // caps the loop, and the drop below does not depend on it.
                        for (int i = 0; i < maxloop; i++)
                        {
                            Entity currenttarget = arounndentities[i];
                            if (currenttarget is EntityItem)
                            {
                                EntityItem currentitemstackref = (EntityItem)currenttarget;
                                if (currentitemstackref.Itemstack.StackSize == 1)
                                {
                                    // Once batchamountIn groups are done, the remaining reagents
                                    // stay in the world.
                                    if (ritualrepeatcount >= batchamountIn)
                                    {
                                        break;
                                    }
                                    if (currentitemstackref.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && countNE < maxconsumedentities)
                                    {
                                        countNE += currentitemstackref.Itemstack.StackSize;
                                        currenttarget.Die(EnumDespawnReason.Removed, null);
                                    }

                                    if (currentitemstackref.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && !(countNE < maxconsumedentities))
                                    {
                                        ritualrepeatcount++;
                                        countNE = 0;
                                    }
                                }
                            }
                        }
                    }

                    // Experience is granted once per successful ritual.
                    if (playerIn != null && playerIn is EntityPlayer)
                    {
                        // NODE player magic exp gain
                        ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                    }

                    // Effects and sound follow the same order as in the destruction ritual.
                    RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                    RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());

                    // SPAWN IN THE SOUNDS
                    worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);

                    //Spawn the block
                    Block blockref = worldIn.GetBlock(new AssetLocation(outputIn));
                    // Exactly one block is dropped whatever ritualrepeatcount reached, and the
                    // achievement unlock follows right after the spawn.
                    ItemStack itemstackhell = new ItemStack(blockref, 1);
                    worldIn.SpawnItemEntity(itemstackhell, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));

                        // Drop achievement notes here
                        // NODE - DROP ACHIEVEMENT NOTES
                        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(worldIn, playerIn as EntityPlayer, EAchievementTriggers.achievementcreaterunestone.ToString(), true);
                }
            }
        }
    }

    /// <summary>
    /// Same steps as the first runic power ritual, except that the pattern check also receives the
    /// facing string and no achievement is sent.
    /// </summary>
    public void TriggerRitualOfRunicPower2(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
    {
        bool ritalflag = false;
        bool ritalflagtwo = false;
        int countNE = 0;
        int ritualrepeatcount = 0;
        int maxconsumedentities = reagentamountIn;

        // PERFORM WORLD CHECK TO CONSUME ENTITIES
        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            // A null position ends the call with no effect.
            if (posIn != null)
            {
                // AABB BOUNDS is 7x7 a central block
                BlockPos RMagicPatternSearchStart = posIn.AddCopy(-3, 0, -3);
                BlockPos RMagicPatternSearchEnd = posIn.AddCopy(3, 0, 3);

                // The facing is read the same way and passed on to the pattern check below.
                string foundblockface = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart(0); //facing

                // Defaults to two blocks toward +Z; north, south, east and west then move the
                // target as in the first runic ritual.
                BlockPos blocktoconsume = posIn.AddCopy(0, 0, 2);
                if (foundblockface.Equals("north"))
                {
                    blocktoconsume = posIn.AddCopy(0, 0, -2);
                }
                if (foundblockface.Equals("south"))
                {
                    blocktoconsume = posIn.AddCopy(0, 0, 2);
                }
                if (foundblockface.Equals("east"))
                {
                    blocktoconsume = posIn.AddCopy(2, 0, 0);
                }
                if (foundblockface.Equals("west"))
                {
                    blocktoconsume = posIn.AddCopy(-2, 0, 0);
                }

                // The target must be a chiseled enchanted stone before the ritual can run.
                Block currentBlock = worldIn.BlockAccessor.GetBlock(blocktoconsume);
                if (currentBlock.Code.Path.Contains("enchantedstone-chiseled-"))
                {
                    ritalflag = true;
                }

                // CONSUME THE ENTITIES
                Entity[] arounndentities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (ActionConsumable<Entity>)(e => !(e is EntityPlayer)));
                // The same single-reagent gate as in the first runic ritual.
                if (arounndentities.Count(e => IsSingleReagent(e, reagentIn)) >= maxconsumedentities)
                {
                    ritalflagtwo = true;
                }

                // Unlike the first runic ritual, the pattern check receives foundblockface as a
                // third argument.
                if (RunPatternCheckForRitualOfRunicPower2(worldIn, posIn, foundblockface) && ritalflagtwo && ritalflag)
                {
                    // Limits the stone removal to the first walk callback.
                    bool runthisonce = true;
                    BlockPos blocktoconsumepos = blocktoconsume;

                    // BEGIN THE BLOCK ACCESS TO SET BLOCKS
                    blockaccessorIn.Begin();

                    // CONSUME THE BLOCKS
                    blockaccessorIn.WalkBlocks(RMagicPatternSearchStart, RMagicPatternSearchEnd, (b, x, y, z) =>
                    {
                        // NODE CONSUME BLOCK
                        if (runthisonce)
                        {
                            // Consume the golden chest and make it into an reuqisite state
                            worldIn.BlockAccessor.SetBlock(0, blocktoconsumepos);
                            // Clearing the flag after the SetBlock to id 0 keeps the remaining
                            // callbacks from repeating it.
                            runthisonce = false;
                        }
                        // NODE CONSUME BLOCK
                    });

                    if (arounndentities != null)
                    {
                        countNE = 0;
                        int maxloop = 0;
                        // Every nearby entity is examined.
                        maxloop = arounndentities.Count();
                        // Same grouping and batch cap as in the other rituals; the group count
                        // does not change the drop.
                        for (int i = 0; i < maxloop; i++)
                        {
                            Entity currenttarget = arounndentities[i];
                            if (currenttarget is EntityItem)
                            {
                                EntityItem currentitemstackref = (EntityItem)currenttarget;
                                if (currentitemstackref.Itemstack.StackSize == 1)
                                {
                                    if (ritualrepeatcount >= batchamountIn)
                                    {
                                        break;
                                    }
                                    if (currentitemstackref.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && countNE < maxconsumedentities)
                                    {
                                        countNE += currentitemstackref.Itemstack.StackSize;
                                        currenttarget.Die(EnumDespawnReason.Removed, null);
                                    }

                                    if (currentitemstackref.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && !(countNE < maxconsumedentities))
                                    {
                                        ritualrepeatcount++;
                                        countNE = 0;
                                    }
                                }
                            }
                        }
                    }

                    // Experience is granted once per successful ritual.
                    if (playerIn != null && playerIn is EntityPlayer)
                    {
                        // NODE player magic exp gain
                        ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                    }

                    // Effects and sound follow the same order as in the other rituals.
                    RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                    RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());

                    // SPAWN IN THE SOUNDS
                    worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);

                    //Spawn the block
                    Block blockref = worldIn.GetBlock(new AssetLocation(outputIn));
                    // Exactly one block of outputIn, whatever ritualrepeatcount reached.
                    ItemStack itemstackhell = new ItemStack(blockref, 1);
                    // Same spawn point and zero velocity as in the other rituals.
                    worldIn.SpawnItemEntity(itemstackhell, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                }
            }
        }
    }
}
