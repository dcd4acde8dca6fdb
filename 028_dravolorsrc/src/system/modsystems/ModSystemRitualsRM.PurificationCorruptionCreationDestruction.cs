/*
 * Runs the server side of four rituals at a sigil station block at a given position. Each one
 * scans a 3.5-block radius around the station for dropped reagent items, checks the block pattern
 * and, for purification and corruption, an obelisk two blocks away in the sigil's facing
 * direction. When every check passes, it consumes the sigil and pattern blocks, then the reagent
 * stacks, grants magic experience and plays particles and a sound. Purification and corruption
 * then replace the sigil with a new station one block higher and unlock an achievement. Creation
 * and destruction spawn the produced item stack and report success as a bool.
 */
using dravolor.src.system.enums;
using dravolor.src.system.rituals;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

#nullable disable
namespace dravolor.src.system.modsystems;

public partial class ModSystemRitualsRM : ModSystem
{
    /// <summary>
    /// Validates and performs the purification ritual. Succeeds only with one full reagent amount,
    /// a matching pattern and an obelisk. It always consumes exactly one reagent amount, and
    /// batchamountIn and outputIn play no part here.
    /// </summary>
    public void TriggerRitualOfPurification(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
    {
        // A local copy of the reagent name, which the item filter lambda below captures and
        // compares against.
        var reagentIn1 = reagentIn;
        string compType = "celestialprism";
        // obeliskPresent records that the obelisk is present and enoughReagent that enough reagent is present; both
        // must be true, together with the pattern check, before anything is consumed.
        bool obeliskPresent = false;
        bool enoughReagent = false;
        // Returns at once on the client, so world edits, item consumption and experience gain
        // happen only on the server.
        if (worldIn.Api.Side != EnumAppSide.Server)
            return;
        if (posIn != null)
        {
            // The last code part of the sigil block is its facing, and it picks which horizontal
            // neighbour two blocks away must hold the obelisk.
            string firstCodePart = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart();
            // Used as the fallback when the last code part is none of the four directions, so an
            // unrecognised facing checks the south-side offset (0,0,2).
            BlockPos blockPos = posIn.AddCopy(0, 0, 2);
            if (firstCodePart.Equals("north"))
                blockPos = posIn.AddCopy(0, 0, -2);
            if (firstCodePart.Equals("south"))
                blockPos = posIn.AddCopy(0, 0, 2);
            if (firstCodePart.Equals("east"))
                blockPos = posIn.AddCopy(2, 0, 0);
            if (firstCodePart.Equals("west"))
                blockPos = posIn.AddCopy(-2, 0, 0);
            var obeliskblock = worldIn.BlockAccessor.GetBlock(blockPos);
            // A substring match on the path, so any obelisk variant whose path contains this
            // prefix counts, whatever its trailing facing.
            if (obeliskblock.Code.Path.Contains("magicstationobelisk-normal-"))
                obeliskPresent = true;
            // Collects item entities within 3.5 blocks horizontally and vertically of the block
            // centre whose reagent-name variant equals the requested reagent. An item without that
            // variant fails the match and is not counted.
            var entityArray1 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, entityIn => entityIn is EntityItem && ((EntityItem)entityIn).Itemstack.Collectible.Code.ToString().Contains(reagentIn1));
            // reagentCount sums stack sizes over all matching entities, so reagent split across several
            // dropped stacks still counts toward one total.
            int reagentCount = 0;
            foreach (Entity entity in entityArray1)
            {
                if (entity is EntityItem entityItem)
                    reagentCount += entityItem.Itemstack.StackSize;
            }
            // If the reagent is short, the player gets an error naming the missing count. For
            // example, 1 on the ground against 3 needed reports 2. The error is sent whether or
            // not the pattern and obelisk checks later pass.
            if (reagentCount >= reagentamountIn)
                enoughReagent = true;
            else if (playerIn is EntityPlayer player2)
                SendMissingRitualReagentError(worldIn, player2, reagentIn1, reagentamountIn - reagentCount);
            // Uses the non-short-circuit &, so the pattern check always runs even when reagent or
            // obelisk is missing. The ritual body runs only when all three are true.
            if (RunPatternCheckForRitualOfPurification(worldIn, posIn) & enoughReagent & obeliskPresent)
            {
                Block sigilBlock = worldIn.BlockAccessor.GetBlock(posIn);
                // The sigil at posIn is consumed first, and the pattern blocks follow. Each offset
                // from the pattern dictionary is relative to posIn.
                RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, sigilBlock, posIn);
                // The runes, torches and magecandles groups are consumed in that order, at the
                // same offsets the pattern check inspected.
                foreach (Vec3i position in PatternForRitualOfPurification["runes"].Positions)
                {
                    BlockPos posIn2 = posIn.AddCopy(position.X, position.Y, position.Z);
                    var block = worldIn.BlockAccessor.GetBlock(posIn2);
                    AttemptBlockConsumption(playerIn, blockaccessorIn, block, posIn2);
                }
                foreach (Vec3i position in PatternForRitualOfPurification["torches"].Positions)
                {
                    BlockPos posIn3 = posIn.AddCopy(position.X, position.Y, position.Z);
                    var block = worldIn.BlockAccessor.GetBlock(posIn3);
                    AttemptBlockConsumption(playerIn, blockaccessorIn, block, posIn3);
                }
                foreach (Vec3i position in PatternForRitualOfPurification["magecandles"].Positions)
                {
                    BlockPos posIn4 = posIn.AddCopy(position.X, position.Y, position.Z);
                    var block = worldIn.BlockAccessor.GetBlock(posIn4);
                    AttemptBlockConsumption(playerIn, blockaccessorIn, block, posIn4);
                }
                // Removes the obelisk at the facing-dependent position that was checked above.
                RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, obeliskblock, blockPos);
                // The amount still owed, starting at one reagent amount. Each stack gives up at
                // most what is owed, and the loop stops at zero. For example, with stacks of 2 and
                // 5 and 3 owed, it takes 2 and then 1, leaving 4 of the second stack.
                int valueOrDefault = reagentamountIn;
                foreach (Entity entity in entityArray1)
                {
                    if (entity is EntityItem entityItem)
                    {
                        int amount = Math.Min(entityItem.Itemstack.StackSize, valueOrDefault);
                        ConsumeRitualEntityItem(entityItem, amount);
                        valueOrDefault -= amount;
                        if (valueOrDefault <= 0)
                            break;
                    }
                }
                // Experience goes only to a player entity. The effects below still read
                // playerIn.World.
                if (playerIn != null && playerIn is EntityPlayer)
                    ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);
                // The replacement station block is always looked up with north facing, whatever
                // the facing of the consumed sigil.
                Block block1 = worldIn.GetBlock(new AssetLocation("dravolor:magicstation" + compType + "-normal-north"));
                // Clears the sigil position to air, drops its block entity and light, and notifies
                // neighbours before the new block is placed.
                blockaccessorIn.SetBlock(0, posIn);
                blockaccessorIn.MarkBlockDirty(posIn);
                blockaccessorIn.RemoveBlockEntity(posIn);
                blockaccessorIn.RemoveBlockLight(block1.LightHsv, posIn);
                blockaccessorIn.MarkBlockModified(posIn);
                blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
                // The new station goes one block above the old sigil position, not in its place,
                // and that position's block entity is marked dirty so clients receive it.
                blockaccessorIn.SetBlock(block1.Id, posIn.AddCopy(0, 1, 0));
                blockaccessorIn.MarkBlockDirty(posIn.AddCopy(0, 1, 0));
                blockaccessorIn.MarkBlockEntityDirty(posIn.AddCopy(0, 1, 0));
                blockaccessorIn.MarkBlockModified(posIn.AddCopy(0, 1, 0));
                blockaccessorIn.TriggerNeighbourBlockUpdate(posIn.AddCopy(0, 1, 0));
                // The celestialprism achievement unlock is sent for playerIn cast as EntityPlayer,
                // so a non-player trigger passes null here.
                RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(worldIn, playerIn as EntityPlayer, EAchievementTriggers.achievementcelestialprism.ToString(), true);
            }
        }
    }

    /// <summary>
    /// Validates and performs the corruption ritual. It works like purification, except that
    /// reagent is counted in whole batches and part of the pattern to consume depends on the
    /// sigil's facing.
    /// </summary>
    public void TriggerRitualOfCorruption(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
    {
        var reagentIn1 = reagentIn;
        string compType = "devouringvoid";
        bool obeliskPresent = false;
        bool enoughReagent = false;
        int batchCount = 0;
        if (worldIn.Api.Side != EnumAppSide.Server)
            return;
        if (posIn != null)
        {
            string firstCodePart = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart();
            BlockPos blockPos = posIn.AddCopy(0, 0, 2);
            if (firstCodePart.Equals("north"))
                blockPos = posIn.AddCopy(0, 0, -2);
            if (firstCodePart.Equals("south"))
                blockPos = posIn.AddCopy(0, 0, 2);
            if (firstCodePart.Equals("east"))
                blockPos = posIn.AddCopy(2, 0, 0);
            if (firstCodePart.Equals("west"))
                blockPos = posIn.AddCopy(-2, 0, 0);
            Block obeliskblock = worldIn.BlockAccessor.GetBlock(blockPos);
            if (obeliskblock.Code.Path.Contains("magicstationobelisk-normal-"))
                obeliskPresent = true;
            var entityArray1 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, entityIn => entityIn is EntityItem && ((EntityItem)entityIn).Itemstack.Collectible.Code.ToString().Contains(reagentIn1));
            int reagentCount = 0;
            foreach (Entity entity in entityArray1)
            {
                if (entity is EntityItem entityItem)
                    reagentCount += entityItem.Itemstack.StackSize;
            }
            // The number of full batches the ground reagent covers, capped at batchamountIn, and 0
            // when reagentamountIn is not positive. For example, 7 on the ground at 3 per batch
            // with a cap of 5 gives min(2, 5) = 2 batches.
            int TotalBatchSizeForItemCount = reagentamountIn > 0 ? Math.Min(reagentCount / reagentamountIn, batchamountIn) : 0;
            if (TotalBatchSizeForItemCount > 0)
                enoughReagent = true;
            else if (playerIn is EntityPlayer player2)
                SendMissingRitualReagentError(worldIn, player2, reagentIn1, reagentamountIn - reagentCount);
            if (RunPatternCheckForRitualOfCorruption(worldIn, posIn) & enoughReagent & obeliskPresent)
            {
                Block sigilBlock = worldIn.BlockAccessor.GetBlock(posIn);
                RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, sigilBlock, posIn);
                // Picks the facing-specific pattern part. North, south and any unrecognised facing
                // use the north-south layout; east and west use the east-west layout.
                Dictionary<string, RitualPatternPartRM> dictionary = ModSystemRitualsRM.PatternForRitualOfCorruptionNorthSouth;
                if (firstCodePart.Equals("east") || firstCodePart.Equals("west"))
                    dictionary = ModSystemRitualsRM.PatternForRitualOfCorruptionEastWest;
                // The shared pattern's runes and torches are consumed first, then the
                // facing-specific runes and magecandles, so both dictionaries' positions are
                // cleared.
                foreach (Vec3i position in ModSystemRitualsRM.PatternForRitualOfCorruption["runes"].Positions)
                {
                    BlockPos posIn2 = posIn.AddCopy(position.X, position.Y, position.Z);
                    var block = worldIn.BlockAccessor.GetBlock(posIn2);
                    AttemptBlockConsumption(playerIn, blockaccessorIn, block, posIn2);
                }
                foreach (Vec3i position in ModSystemRitualsRM.PatternForRitualOfCorruption["torches"].Positions)
                {
                    BlockPos posIn3 = posIn.AddCopy(position.X, position.Y, position.Z);
                    var block = worldIn.BlockAccessor.GetBlock(posIn3);
                    AttemptBlockConsumption(playerIn, blockaccessorIn, block, posIn3);
                }
                foreach (Vec3i position in dictionary["runes"].Positions)
                {
                    BlockPos posIn4 = posIn.AddCopy(position.X, position.Y, position.Z);
                    var block = worldIn.BlockAccessor.GetBlock(posIn4);
                    AttemptBlockConsumption(playerIn, blockaccessorIn, block, posIn4);
                }
                foreach (Vec3i position in dictionary["magecandles"].Positions)
                {
                    BlockPos posIn5 = posIn.AddCopy(position.X, position.Y, position.Z);
                    Block block = worldIn.BlockAccessor.GetBlock(posIn5);
                    AttemptBlockConsumption(playerIn, blockaccessorIn, block, posIn5);
                }
                RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, obeliskblock, blockPos);
                batchCount = TotalBatchSizeForItemCount;
                // Consumes reagent for every batch counted, not just one. With 2 batches at 3
                // each, 6 items are taken from the ground stacks in order.
                int valueOrDefault = reagentamountIn * batchCount;
                foreach (Entity entity in entityArray1)
                {
                    if (entity is EntityItem entityItem)
                    {
                        int amount = Math.Min(entityItem.Itemstack.StackSize, valueOrDefault);
                        ConsumeRitualEntityItem(entityItem, amount);
                        valueOrDefault -= amount;
                        if (valueOrDefault <= 0)
                            break;
                    }
                }
                if (playerIn != null && playerIn is EntityPlayer)
                    ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);
                Block block1 = worldIn.GetBlock(new AssetLocation("dravolor:magicstation" + compType + "-normal-north"));
                blockaccessorIn.SetBlock(0, posIn);
                blockaccessorIn.MarkBlockDirty(posIn);
                blockaccessorIn.RemoveBlockEntity(posIn);
                blockaccessorIn.RemoveBlockLight(block1.LightHsv, posIn);
                blockaccessorIn.MarkBlockModified(posIn);
                blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
                blockaccessorIn.SetBlock(block1.Id, posIn.AddCopy(0, 1, 0));
                blockaccessorIn.MarkBlockDirty(posIn.AddCopy(0, 1, 0));
                blockaccessorIn.MarkBlockEntityDirty(posIn.AddCopy(0, 1, 0));
                blockaccessorIn.MarkBlockModified(posIn.AddCopy(0, 1, 0));
                blockaccessorIn.TriggerNeighbourBlockUpdate(posIn.AddCopy(0, 1, 0));
                // Unlocks the devouringvoid achievement, and the new station block above uses the
                // same compType prefix.
                RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(worldIn, playerIn as EntityPlayer, EAchievementTriggers.achievementdevouringvoid.ToString(), true);
            }
        }
    }

    /// <summary>
    /// Validates and performs the first creation ritual. No obelisk is involved, only the pattern
    /// and the batched reagent count. It returns true only when the ritual ran and an output stack
    /// was spawned, and false on the client, for a null position or when any check fails.
    /// </summary>
    public bool TriggerRitualOfCreation1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int outputamountIn, int batchamountIn, bool isblockIn)
    {
        var reagentIn1 = reagentIn;
        bool enoughReagent = false;
        int batchCount = 0;
        if (worldIn.Api.Side != EnumAppSide.Server)
            return false;
        if (posIn != null)
        { 
            // Item entities within 3.5 blocks of the station centre whose reagent-name variant
            // matches are the reagent pool counted and consumed below.
            var entityArray1 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, entityIn => entityIn is EntityItem && ((EntityItem)entityIn).Itemstack.Collectible.Code.ToString().Contains(reagentIn1));
            int reagentCount = 0;
            foreach (Entity entity in entityArray1)
            {
                if (entity is EntityItem entityItem)
                    reagentCount += entityItem.Itemstack.StackSize;
            }
            // Batches are limited both by available reagent and by batchamountIn. For example, 10
            // on the ground at 4 per batch with a cap of 1 gives 1 batch, consuming 4.
            int TotalBatchSizeForItemCount = reagentamountIn > 0 ? Math.Min(reagentCount / reagentamountIn, batchamountIn) : 0;
            if (TotalBatchSizeForItemCount > 0)
                enoughReagent = true;
            else if (playerIn is EntityPlayer player2)
                SendMissingRitualReagentError(worldIn, player2, reagentIn1, reagentamountIn - reagentCount);
            // Uses the non-short-circuit &, so the pattern check always runs. Consumption happens
            // only when at least one batch is available and the pattern matches.
            if (RunPatternCheckForRitualOfCreation1(worldIn, posIn) & enoughReagent)
            {
                Block sigilBlock = worldIn.BlockAccessor.GetBlock(posIn);
                RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, sigilBlock, posIn);
                // This pattern's groups are runes and manatorches, consumed after the sigil and at
                // positions relative to posIn.
                foreach (Vec3i position in PatternForRitualOfCreation1["runes"].Positions)
                {
                    BlockPos posIn2 = posIn.AddCopy(position.X, position.Y, position.Z);
                    var block = worldIn.BlockAccessor.GetBlock(posIn2);
                    AttemptBlockConsumption(playerIn, blockaccessorIn, block, posIn2);
                }
                foreach (Vec3i position in PatternForRitualOfCreation1["manatorches"].Positions)
                {
                    BlockPos posIn3 = posIn.AddCopy(position.X, position.Y, position.Z);
                    var block = worldIn.BlockAccessor.GetBlock(posIn3);
                    AttemptBlockConsumption(playerIn, blockaccessorIn, block, posIn3);
                }
                batchCount = TotalBatchSizeForItemCount;
                // The total to remove is reagentamountIn times the batch count, taken stack by
                // stack until nothing remains owed.
                int valueOrDefault = reagentamountIn * batchCount;
                foreach (Entity entity in entityArray1)
                {
                    if (entity is EntityItem entityItem)
                    {
                        int amount = Math.Min(entityItem.Itemstack.StackSize, valueOrDefault);
                        ConsumeRitualEntityItem(entityItem, amount);
                        valueOrDefault -= amount;
                        if (valueOrDefault <= 0)
                            break;
                    }
                }
                if (playerIn != null && playerIn is EntityPlayer)
                    ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);
                // isblockIn chooses whether outputIn is resolved as a block or as an item code.
                // The stack size is batches times outputamountIn; for example, 2 batches at 3 each
                // spawn one stack of 6.
                if (isblockIn)
                {
                    ItemStack itemStack = new ItemStack(worldIn.GetBlock(new AssetLocation(outputIn)), batchCount * outputamountIn);
                    // The output spawns with zero velocity just above the centre of the station
                    // block.
                    worldIn.SpawnItemEntity(itemStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d());
                }
                else
                {
                    ItemStack itemStack = new ItemStack(worldIn.GetItem(new AssetLocation(outputIn)), batchCount * outputamountIn);
                    worldIn.SpawnItemEntity(itemStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d());
                }
                return true;
            }
        }
        // Reached on a null position or when a check failed. In that case nothing was consumed,
        // although a missing-reagent message may already have been sent.
        return false;
    }

    /// <summary>
    /// Validates and performs the first destruction ritual. It follows the same steps and return
    /// contract as the first creation ritual but checks and consumes the destruction pattern's
    /// runes and manatorches.
    /// </summary>
    public bool TriggerRitualOfDestruction1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int outputamountIn, int batchamountIn, bool isblockIn)
    {
        var reagentIn1 = reagentIn;
        bool enoughReagent = false;
        int batchCount = 0;
        if (worldIn.Api.Side != EnumAppSide.Server)
            return false;
        if (posIn != null)
        {
            var entityArray1 = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, entityIn => entityIn is EntityItem && ((EntityItem)entityIn).Itemstack.Collectible.Code.ToString().Contains(reagentIn1));
            int reagentCount = 0;
            foreach (Entity entity in entityArray1)
            {
                if (entity is EntityItem entityItem)
                    reagentCount += entityItem.Itemstack.StackSize;
            }
            // The batch count is the whole number of reagent amounts on the ground, capped at
            // batchamountIn; a non-positive reagentamountIn gives 0 and the ritual fails.
            int TotalBatchSizeForItemCount = reagentamountIn > 0 ? Math.Min(reagentCount / reagentamountIn, batchamountIn) : 0;
            if (TotalBatchSizeForItemCount > 0)
                enoughReagent = true;
            else if (playerIn is EntityPlayer player2)
                SendMissingRitualReagentError(worldIn, player2, reagentIn1, reagentamountIn - reagentCount);
            // The pattern check and the reagent flag are both required, and the pattern check runs
            // even when reagent is short.
            if (RunPatternCheckForRitualOfDestruction1(worldIn, posIn) & enoughReagent)
            {
                Block sigilBlock = worldIn.BlockAccessor.GetBlock(posIn);
                RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, sigilBlock, posIn);
                foreach (Vec3i position in PatternForRitualOfDestruction1["runes"].Positions)
                {
                    BlockPos posIn2 = posIn.AddCopy(position.X, position.Y, position.Z);
                    var block = worldIn.BlockAccessor.GetBlock(posIn2);
                    AttemptBlockConsumption(playerIn, blockaccessorIn, block, posIn2);
                }
                foreach (Vec3i position in PatternForRitualOfDestruction1["manatorches"].Positions)
                {
                    BlockPos posIn3 = posIn.AddCopy(position.X, position.Y, position.Z);
                    var block = worldIn.BlockAccessor.GetBlock(posIn3);
                    AttemptBlockConsumption(playerIn, blockaccessorIn, block, posIn3);
                }
                batchCount = TotalBatchSizeForItemCount;
                // Stacks are drained in the order GetEntitiesAround returned them until batches
                // times reagentamountIn items are removed.
                int valueOrDefault = reagentamountIn * batchCount;
                foreach (Entity entity in entityArray1)
                {
                    if (entity is EntityItem entityItem)
                    {
                        int amount = Math.Min(entityItem.Itemstack.StackSize, valueOrDefault);
                        ConsumeRitualEntityItem(entityItem, amount);
                        valueOrDefault -= amount;
                        if (valueOrDefault <= 0)
                            break;
                    }
                }
                if (playerIn != null && playerIn is EntityPlayer)
                    ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);
                // Output is spawned as a block or item stack by isblockIn, sized batches times
                // outputamountIn, at the same point above the station as in creation.
                if (isblockIn)
                {
                    ItemStack itemStack = new ItemStack(worldIn.GetBlock(new AssetLocation(outputIn)), batchCount * outputamountIn);
                    worldIn.SpawnItemEntity(itemStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d());
                }
                else
                {
                    ItemStack itemStack = new ItemStack(worldIn.GetItem(new AssetLocation(outputIn)), batchCount * outputamountIn);
                    worldIn.SpawnItemEntity(itemStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d());
                }
                // True only after the output stack has been spawned.
                return true;
            }
        }
        return false;
    }
}
