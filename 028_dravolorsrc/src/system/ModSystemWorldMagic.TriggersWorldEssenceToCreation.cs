/*
 * Runs the server side of four rituals centred on a block position. Each ritual counts the single
 * dropped reagent items within 3.5 blocks and runs a block pattern check. When these pass, it
 * removes reagent items in batches, gives magic experience to a player caster and plays particles
 * and a sound. The world essence ritual also needs a block whose path contains cobblestone- two
 * blocks out in the facing read from the centre block, and spawns one output block; purification
 * and corruption need a normal obelisk there instead, then clear the centre block and place a new
 * station one block above it. The creation ritual needs no such block and scales its output by the
 * batches it completed. All four share the same entity query, the IsSingleReagent count and a
 * near-identical removal loop, and act only when every check holds.
 */
using dravolor.src.system.enums;
using System;
using System.Linq;
using System.Text.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    public partial class ModSystemWorldMagic : ModSystem
    {
        /// <summary>
        /// True for a dropped single item whose code contains the reagent, the only kind the
        /// rituals consume.
        /// </summary>
        private static bool IsSingleReagent(Entity entity, string reagentIn)
        {
            // The match is a substring test on the full code string, so any code containing
            // reagentIn counts, while stacks of two or more never do.
            return entity is EntityItem item && item.Itemstack.StackSize == 1 && item.Itemstack.Collectible.Code.ToString().Contains(reagentIn);
        }

        /// <summary>
        /// Performs the world essence ritual at posIn. reagentamountIn is the number of reagents
        /// per batch and batchamountIn caps how many batches are removed. outputIn names a block of
        /// which exactly one is spawned, whatever the batch count.
        /// </summary>
        public void TriggerRitualOfWorldEssence(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            // Only the server side runs the ritual; on the client, or with a null posIn, the call
            // returns without any effect.
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // Together with endpoint this spans a 7 by 7 single-layer area around posIn,
                    // and is used only by the WalkBlocks call below.
                    BlockPos startingpoint = posIn.AddCopy(-3, 0, -3); //Adding items to make them negative is better.
                    BlockPos endpoint = posIn.AddCopy(3, 0, 3);
                    // The centre block's last code part is read as its facing; for example, a code
                    // ending in -east puts the checked block at posIn plus (2, 0, 0).
                    string direction = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart();
                    // The default is two blocks toward +Z, the same as south, so a last code part
                    // that is none of the four directions still checks the south side.
                    BlockPos placetoseeifconsumeblock = posIn.AddCopy(0, 0, 2);
                    // At most one of these four tests can match, since the code part equals at
                    // most one string; each moves the check two blocks along one horizontal axis.
                    if (direction.Equals("north")) { placetoseeifconsumeblock = posIn.AddCopy(0, 0, -2); }
                    if (direction.Equals("south")) { placetoseeifconsumeblock = posIn.AddCopy(0, 0, 2); }
                    if (direction.Equals("east")) { placetoseeifconsumeblock = posIn.AddCopy(2, 0, 0); }
                    if (direction.Equals("west")) { placetoseeifconsumeblock = posIn.AddCopy(-2, 0, 0); }

                    // This block is only read here; nothing later in the method removes or changes
                    // it.
                    Block blockchecktoconsume = worldIn.BlockAccessor.GetBlock(placetoseeifconsumeblock);

                    //Checking whether the block to consume is in place.
                    bool runthisonce = false;
                    // Contains on the path accepts any variant whose path holds cobblestone-
                    // followed by any suffix.
                    if (blockchecktoconsume.Code.Path.Contains("cobblestone-")) { runthisonce = true; }

                    //Checking entities around for the ingredient items.
                    bool foundreagent = false;

                    // Gathers entities within 3.5 blocks, horizontally and vertically, of the
                    // centre of the posIn block. The filter keeps only item entities whose entity
                    // code string contains their own stack's collectible code string.
                    Entity[] valuee2 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f,
                        entity => entity is EntityItem && entity != null && entity.Code != null
                 && entity.Code.ToString().Contains(((EntityItem)entity).Itemstack.Collectible.Code.ToString()));

                    // This counts only single item entities in range whose code contains the
                    // reagent, the ones the loop below can consume.
                    if (valuee2.Count(e => IsSingleReagent(e, reagentIn)) >= reagentamountIn)
                    {
                        // For example, with reagentamountIn 3, three single reagent items anywhere
                        // in range pass, while one stack of three does not.
                        foundreagent = true;
                    }

                    //If it finds the building pattern it runs attempting to change the block.
                    bool values3 = RunPatternCheckForRitualOfWorldEssence(worldIn, posIn);
                    // All three checks must hold; otherwise nothing is removed, no experience is
                    // given and no effect plays.
                    if (values3 && foundreagent && runthisonce)
                    {
                        blockaccessorIn.Begin();

                        blockaccessorIn.WalkBlocks(startingpoint, endpoint, (block, x, y, z) => { });

                        //Not necessary but removing entities around the block.
                        if (valuee2 != null)
                        {
                            // reagentcounter counts the reagents taken toward the current batch
                            // and batchcounter counts the completed batches; both start at zero on
                            // every call.
                            int reagentcounter = 0;
                            int batchcounter = 0;
                            // Every entity in range is walked, so no reagent is skipped.
                            int valuee6 = valuee2.Count();

                            // Trace with reagentamountIn 3, batchamountIn 2 and seven single
                            // reagents: items one to three are removed and close batch one, four
                            // to six close batch two, and the seventh reaches the break and stays.
                            // With five reagents, the first three make a batch and the next two
                            // are still removed, though they complete none.
                            for (int z = 0; z < valuee6; z++)
                            {
                                Entity entity = (Entity)valuee2.GetValue(z);
                                if (entity is EntityItem)
                                {
                                    EntityItem droppedItem = (EntityItem)entity;

                                    // Only entities holding a stack of exactly one are counted or
                                    // removed, as in the check that set foundreagent. Larger
                                    // stacks are skipped.
                                    if (droppedItem.Itemstack.StackSize == 1)
                                    {
                                        // The cap is checked before any reagent is taken, so at
                                        // most batchamountIn times reagentamountIn items are
                                        // removed; a batchamountIn of zero or less removes
                                        // nothing.
                                        if (batchcounter >= batchamountIn)
                                        {
                                            break;
                                        }
                                        // Single items that are not the reagent pass both tests
                                        // unchanged. The less-than test keeps a batch from taking
                                        // more than reagentamountIn items.
                                        if (((droppedItem.Itemstack.Collectible.Code)).ToString().Contains(reagentIn) && reagentcounter < reagentamountIn)
                                        {
                                            // StackSize is 1 inside this branch, so the counter
                                            // rises by exactly one per removed entity.
                                            reagentcounter += droppedItem.Itemstack.StackSize;
                                            // Dying with the Removed reason takes the dropped item
                                            // out of the world.
                                            droppedItem.Die(EnumDespawnReason.Removed);
                                        }
                                        // This is checked straight after the removal, so the item
                                        // that fills a batch also closes it, and the reset lets
                                        // the next reagent start a new batch.
                                        if (((droppedItem.Itemstack.Collectible.Code)).ToString().Contains(reagentIn) && reagentcounter >= reagentamountIn)
                                        {
                                            batchcounter += 1;
                                            reagentcounter = 0;
                                        }
                                    }
                                }//Second If end.
                            }
                        }

                        //Gains player experience using the method.
                        if (playerIn != null && playerIn is EntityPlayer)
                        {
                            // Experience is given once per ritual, not once per batch, with
                            // exptierIn passed through as the tier.
                            ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                        }

                        //Run following statements after it ends changing it.
                        RunSpellEffectBlockPos(worldIn, posIn, 2, EParticleSpellEffects.transmutation.ToString());
                        // posIn.Add(0, 0, 0) adds nothing, so this second effect also plays at
                        // posIn.
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        // The sound is placed at the block's integer corner coordinates rather
                        // than its centre.
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);
                        // outputIn is looked up as a block code, so the world essence output must
                        // be a block. Exactly one is made, however many batches were removed.
                        Block block = worldIn.GetBlock(new AssetLocation(outputIn));
                        ItemStack outputStack = new ItemStack(block, 1);
                        // It spawns half a block in and 0.75 above the base of posIn, with zero
                        // velocity, so it appears over the centre block.
                        worldIn.SpawnItemEntity(outputStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0.0, 0.0, 0.0));


                        // playerIn as EntityPlayer yields null when the caster is not a player
                        // entity, and the helper receives that value as is.
                        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(
                            worldIn,
                            playerIn as EntityPlayer,
                            EAchievementTriggers.achievementessenceandleylines.ToString(),
                            true);
                    }
                    //Logic ends.
                }
            }
        }

        /// <summary>
        /// Uses the same reagent check and batch loop as the world essence ritual, but the block
        /// two blocks out must be a normal obelisk. The result is a block change: the block at
        /// posIn is cleared and a celestial prism station facing north is placed one block above
        /// it.
        /// </summary>
        public void TriggerRitualOfPurification(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            // Joined into the code dravolor:magicstationcelestialprism-normal-north further down.
            string blockadded = "celestialprism";
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    BlockPos startingpoint = posIn.AddCopy(-3, 0, -3); //Adding items to make them negative is better.
                    BlockPos endpoint = posIn.AddCopy(3, 0, 3);
                    string direction = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart();
                    BlockPos placetoseeifconsumeblock = posIn.AddCopy(0, 0, 2);
                    if (direction.Equals("north")) { placetoseeifconsumeblock = posIn.AddCopy(0, 0, -2); }
                    if (direction.Equals("south")) { placetoseeifconsumeblock = posIn.AddCopy(0, 0, 2); }
                    if (direction.Equals("east")) { placetoseeifconsumeblock = posIn.AddCopy(2, 0, 0); }
                    if (direction.Equals("west")) { placetoseeifconsumeblock = posIn.AddCopy(-2, 0, 0); }

                    Block blockchecktoconsume = worldIn.BlockAccessor.GetBlock(placetoseeifconsumeblock);

                    //Checking whether the block to consume is in place.
                    bool runthisonce = false;
                    // The path must contain magicstationobelisk-normal-, so only that obelisk
                    // variant qualifies, whatever its remaining code parts are.
                    if (blockchecktoconsume.Code.Path.Contains("magicstationobelisk-normal-")) { runthisonce = true; }

                    //Checking entities around for the ingredient items.
                    bool foundreagent = false;

                    Entity[] valuee2 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f,
                        entity => entity is EntityItem && entity != null && entity.Code != null
                 && entity.Code.ToString().Contains(((EntityItem)entity).Itemstack.Collectible.Code.ToString()));

                    // The threshold is the same as for world essence: the single reagent items in
                    // range must number at least reagentamountIn.
                    if (valuee2.Count(e => IsSingleReagent(e, reagentIn)) >= reagentamountIn)
                    {
                        foundreagent = true;
                    }

                    //If it finds the building pattern it runs attempting to change the block.
                    bool values3 = RunPatternCheckForRitualOfPurification(worldIn, posIn);
                    // Only when all three checks pass are reagents removed and the station
                    // replaced.
                    if (values3 && foundreagent && runthisonce)
                    {
                        blockaccessorIn.Begin();

                        blockaccessorIn.WalkBlocks(startingpoint, endpoint, (block, x, y, z) => { });

                        //Not necessary but removing entities around the block.
                        if (valuee2 != null)
                        {
                            int reagentcounter = 0;
                            int batchcounter = 0;
                            // Every entity in range is walked, so no reagent is skipped.
                            int valuee6 = valuee2.Count();

                            // This is the same batch loop as in world essence: at most
                            // batchamountIn batches of reagentamountIn single reagents are
                            // removed, and a trailing partial batch is removed as well.
                            for (int z = 0; z < valuee6; z++)
                            {
                                Entity entity = (Entity)valuee2.GetValue(z);
                                if (entity is EntityItem)
                                {
                                    EntityItem droppedItem = (EntityItem)entity;

                                    if (droppedItem.Itemstack.StackSize == 1)
                                    {
                                        if (batchcounter >= batchamountIn)
                                        {
                                            break;
                                        }
                                        if (((droppedItem.Itemstack.Collectible.Code)).ToString().Contains(reagentIn) && reagentcounter < reagentamountIn)
                                        {
                                            reagentcounter += droppedItem.Itemstack.StackSize;
                                            droppedItem.Die(EnumDespawnReason.Removed);
                                        }
                                        if (((droppedItem.Itemstack.Collectible.Code)).ToString().Contains(reagentIn) && reagentcounter >= reagentamountIn)
                                        {
                                            batchcounter += 1;
                                            reagentcounter = 0;
                                        }
                                    }
                                }//Second If end.
                            }
                        }

                        //Gains player experience using the method.
                        if (playerIn != null && playerIn is EntityPlayer)
                        {
                            ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                        }

                        //Run following statements after it ends changing it.
                        RunSpellEffectBlockPos(worldIn, posIn, 2, EParticleSpellEffects.transmutation.ToString());
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);
                        // The new block always faces north, whatever facing was read from the old
                        // station.
                        Block block = worldIn.GetBlock(new AssetLocation("dravolor:magicstation" + blockadded + "-normal-north"));
                        // It is captured before the position is cleared, so the light removal
                        // below still has the old block's values.
                        Block oldblock = worldIn.BlockAccessor.GetBlock(posIn);
                        // Block id 0 clears posIn to air; the steps that follow drop its block
                        // entity and light and tell the neighbours of the change.
                        blockaccessorIn.SetBlock(0, posIn);
                        blockaccessorIn.MarkBlockDirty(posIn);
                        blockaccessorIn.RemoveBlockEntity(posIn);
                        // The light removed is the old station's LightHsv, taken before it is
                        // cleared.
                        blockaccessorIn.RemoveBlockLight(oldblock.LightHsv, posIn);
                        blockaccessorIn.MarkBlockModified(posIn);
                        blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
                        // The new station goes one block above posIn, not at posIn, so after the
                        // ritual posIn is empty with the station resting on top of it.
                        blockaccessorIn.SetBlock(block.Id, posIn.AddCopy(0, 1, 0));
                        blockaccessorIn.MarkBlockDirty(posIn.AddCopy(0, 1, 0));
                        // The block entity at the new position is marked dirty along with the
                        // block itself.
                        blockaccessorIn.MarkBlockEntityDirty(posIn.AddCopy(0, 1, 0));
                        blockaccessorIn.MarkBlockModified(posIn.AddCopy(0, 1, 0));
                        blockaccessorIn.TriggerNeighbourBlockUpdate(posIn.AddCopy(0, 1, 0));

                        // This sends the celestial prism achievement, where world essence sends
                        // the leyline one.
                        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(
                            worldIn,
                            playerIn as EntityPlayer,
                            EAchievementTriggers.achievementcelestialprism.ToString(),
                            true);
                    }
                    //Logic ends.
                }
            }
        }

        /// <summary>
        /// Matches the purification ritual step for step, except that it uses its own pattern
        /// check, places a devouring void station above posIn and sends its own achievement.
        /// </summary>
        public void TriggerRitualOfCorruption(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            // Joined into the code dravolor:magicstationdevouringvoid-normal-north further down.
            string blockadded = "devouringvoid";
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    BlockPos startingpoint = posIn.AddCopy(-3, 0, -3); //Adding items to make them negative is better.
                    BlockPos endpoint = posIn.AddCopy(3, 0, 3);
                    string direction = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart();
                    BlockPos placetoseeifconsumeblock = posIn.AddCopy(0, 0, 2);
                    if (direction.Equals("north")) { placetoseeifconsumeblock = posIn.AddCopy(0, 0, -2); }
                    if (direction.Equals("south")) { placetoseeifconsumeblock = posIn.AddCopy(0, 0, 2); }
                    if (direction.Equals("east")) { placetoseeifconsumeblock = posIn.AddCopy(2, 0, 0); }
                    if (direction.Equals("west")) { placetoseeifconsumeblock = posIn.AddCopy(-2, 0, 0); }

                    Block blockchecktoconsume = worldIn.BlockAccessor.GetBlock(placetoseeifconsumeblock);

                    //Checking whether the block to consume is in place.
                    bool runthisonce = false;
                    // The same obelisk requirement as purification, read at the same faced
                    // position.
                    if (blockchecktoconsume.Code.Path.Contains("magicstationobelisk-normal-")) { runthisonce = true; }

                    //Checking entities around for the ingredient items.
                    bool foundreagent = false;

                    Entity[] valuee2 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f,
                        entity => entity is EntityItem && entity != null && entity.Code != null
                 && entity.Code.ToString().Contains(((EntityItem)entity).Itemstack.Collectible.Code.ToString()));

                    if (valuee2.Count(e => IsSingleReagent(e, reagentIn)) >= reagentamountIn)
                    {
                        foundreagent = true;
                    }

                    //If it finds the building pattern it runs attempting to change the block.
                    bool values3 = RunPatternCheckForRitualOfCorruption(worldIn, posIn);
                    // The pattern check is the only condition that differs from purification; the
                    // reagent and obelisk checks are the same.
                    if (values3 && foundreagent && runthisonce)
                    {
                        blockaccessorIn.Begin();

                        blockaccessorIn.WalkBlocks(startingpoint, endpoint, (block, x, y, z) => { });

                        //Not necessary but removing entities around the block.
                        if (valuee2 != null)
                        {
                            int reagentcounter = 0;
                            int batchcounter = 0;
                            // As above, every entity in range is walked.
                            int valuee6 = valuee2.Count();

                            for (int z = 0; z < valuee6; z++)
                            {
                                Entity entity = (Entity)valuee2.GetValue(z);
                                if (entity is EntityItem)
                                {
                                    EntityItem droppedItem = (EntityItem)entity;

                                    if (droppedItem.Itemstack.StackSize == 1)
                                    {
                                        if (batchcounter >= batchamountIn)
                                        {
                                            break;
                                        }
                                        if (((droppedItem.Itemstack.Collectible.Code)).ToString().Contains(reagentIn) && reagentcounter < reagentamountIn)
                                        {
                                            reagentcounter += droppedItem.Itemstack.StackSize;
                                            droppedItem.Die(EnumDespawnReason.Removed);
                                        }
                                        if (((droppedItem.Itemstack.Collectible.Code)).ToString().Contains(reagentIn) && reagentcounter >= reagentamountIn)
                                        {
                                            batchcounter += 1;
                                            reagentcounter = 0;
                                        }
                                    }
                                }//Second If end.
                            }
                        }

                        //Gains player experience using the method.
                        if (playerIn != null && playerIn is EntityPlayer)
                        {
                            ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                        }

                        //Run following statements after it ends changing it.
                        RunSpellEffectBlockPos(worldIn, posIn, 2, EParticleSpellEffects.transmutation.ToString());
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);
                        // This station also always faces north, one block above the cleared posIn.
                        Block block = worldIn.GetBlock(new AssetLocation("dravolor:magicstation" + blockadded + "-normal-north"));
                        Block oldblock = worldIn.BlockAccessor.GetBlock(posIn);
                        // The same clear sequence as in purification: air at posIn, then block
                        // entity and light removal, then a neighbour update.
                        blockaccessorIn.SetBlock(0, posIn);
                        blockaccessorIn.MarkBlockDirty(posIn);
                        blockaccessorIn.RemoveBlockEntity(posIn);
                        blockaccessorIn.RemoveBlockLight(oldblock.LightHsv, posIn);
                        blockaccessorIn.MarkBlockModified(posIn);
                        blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
                        // It is placed one above posIn, after the old block has been cleared.
                        blockaccessorIn.SetBlock(block.Id, posIn.AddCopy(0, 1, 0));
                        blockaccessorIn.MarkBlockDirty(posIn.AddCopy(0, 1, 0));
                        blockaccessorIn.MarkBlockEntityDirty(posIn.AddCopy(0, 1, 0));
                        blockaccessorIn.MarkBlockModified(posIn.AddCopy(0, 1, 0));
                        blockaccessorIn.TriggerNeighbourBlockUpdate(posIn.AddCopy(0, 1, 0));


                        // This sends the devouring void achievement.
                        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(
                            worldIn,
                            playerIn as EntityPlayer,
                            EAchievementTriggers.achievementdevouringvoid.ToString(),
                            true);
                    }
                    //Logic ends.
                }
            }
        }

        /// <summary>
        /// Performs the creation ritual. No block beside posIn is checked, and the output is
        /// counter5 times outputamountIn of outputIn: a block stack when isblockIn is true, an item
        /// stack otherwise. Unlike the other three rituals, it removes only full batches and sends
        /// no achievement.
        /// </summary>
        public void TriggerRitualOfCreation1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int outputamountIn, int batchamountIn, bool isblockIn)
        {
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // The walked area here is 5 by 5, while the entity search below still reaches
                    // 3.5 blocks.
                    BlockPos startPos = posIn.AddCopy(-2, 0, -2);
                    BlockPos endPos = posIn.AddCopy(2, 0, 2);

                    //Checking entities around for the ingredient items.
                    bool foundreagent = false;
                    // counter4 counts reagents toward the current batch and counter5 counts
                    // completed batches; counter5 also multiplies the output.
                    int counter4 = 0; 
                    int counter5 = 0;

                    Entity[] valuee2 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f,                  
                        entity => entity is EntityItem && entity != null && entity.Code != null
                 && entity.Code.ToString().Contains(((EntityItem)entity).Itemstack.Collectible.Code.ToString()));

                    // It is held in a variable because the loop below also uses it to limit
                    // removal to the full batches present.
                    int singlereagents = valuee2.Count(e => IsSingleReagent(e, reagentIn));
                    if (singlereagents >= reagentamountIn)
                    {
                        foundreagent = true;
                    }

                    //If it finds the building pattern it runs attempting to change the block.
                    bool values3 = RunPatternCheckForRitualOfCreation1(worldIn, posIn);
                    // Only the pattern and the reagents are required here; no block beside posIn
                    // is checked.
                    if (values3 && foundreagent)
                    {
                        blockaccessorIn.Begin();

                        blockaccessorIn.WalkBlocks(startPos, endPos, (block, x, y, z) => { });

                        //Not necessary but removing entities around the block.
                        if (valuee2 != null)
                        {
                            // It is reset before the loop, so each batch count starts from zero.
                            counter4 = 0;
                            // Every entity in range is walked, so no reagent is skipped, and only
                            // the full batches present are consumed.
                            int valuee6 = valuee2.Count();

                            // Integer division drops a partial batch; for example, 10 single
                            // reagents with reagentamountIn 4 give 2. reagentamountIn must be
                            // above zero, because with zero the check above passes and this
                            // division throws DivideByZeroException.
                            int fullbatches = singlereagents / reagentamountIn;
                            // Trace with reagentamountIn 4, batchamountIn 3 and 10 single
                            // reagents: fullbatches is 2, so the first eight reagents close two
                            // batches and the ninth reaches the break, leaving two items on the
                            // ground.
                            for (int z = 0; z < valuee6; z++)
                            {
                                Entity entity = (Entity)valuee2.GetValue(z);
                                if (entity is EntityItem)
                                {
                                    EntityItem entitytoconsider = (EntityItem)entity;

                                    if (entitytoconsider.Itemstack.StackSize == 1)
                                    {
                                        // counter5 counts finished batches and caps them at
                                        // batchamountIn and at the full batches present.
                                        if (counter5 >= batchamountIn || counter5 >= fullbatches)
                                        {
                                            // Because of the fullbatches limit, reagents left over
                                            // from a partial batch are never removed.
                                            break;
                                        }
                                        if (((entitytoconsider.Itemstack.Collectible.Code)).ToString().Contains(reagentIn) && counter4 < reagentamountIn)
                                        {
                                            counter4 += entitytoconsider.Itemstack.StackSize;
                                            // Each removed entity held exactly one item, so
                                            // counter4 tracks entities removed in the current
                                            // batch.
                                            entitytoconsider.Die(EnumDespawnReason.Removed);
                                        }
                                        if (((entitytoconsider.Itemstack.Collectible.Code)).ToString().Contains(reagentIn) && counter4 >= reagentamountIn)
                                        {
                                            // The item that fills a batch also closes it here, and
                                            // the reset starts the next batch.
                                            counter5 += 1;
                                            counter4 = 0;
                                        }
                                    }
                                }//Second If end.
                            }
                        }

                        //Gains player experience using the method.
                        if (playerIn != null && playerIn is EntityPlayer)
                        {
                            // Experience is given even when counter5 ends at zero. Since
                            // foundreagent means at least one full batch is present, that happens
                            // only when batchamountIn is zero or less.
                            ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                        }

                        //Run following statements after it ends changing it.
                        RunSpellEffectBlockPos(worldIn, posIn, 2, EParticleSpellEffects.transmutation.ToString());
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0,0,0), 3, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);                        
                        // No stack is spawned without a finished batch; for example,
                        // outputamountIn 2 with two batches gives one stack of 4.
                        if (isblockIn && counter5 > 0)
                        {
                            // outputIn is looked up as a block only when isblockIn is true.
                            Block block = worldIn.GetBlock(new AssetLocation(outputIn));
                            ItemStack outputStack = new ItemStack(block, counter5 * outputamountIn);
                            worldIn.SpawnItemEntity(outputStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0.0, 0.0, 0.0));
                        }
                        else if (counter5 > 0)
                        {
                            // Otherwise outputIn is looked up as an item code, and the stack is
                            // spawned at the same spot with the same zero velocity.
                            Item item = worldIn.GetItem(new AssetLocation(outputIn));
                            ItemStack outputStack = new ItemStack(item, counter5 * outputamountIn);
                            worldIn.SpawnItemEntity(outputStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0.0, 0.0, 0.0));
                        }                        
                    }
                    //Logic ends.
                }
            }
        }
    }
}
