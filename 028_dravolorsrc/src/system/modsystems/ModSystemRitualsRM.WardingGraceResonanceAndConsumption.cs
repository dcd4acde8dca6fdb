/*
 * Resolves ritual circles on the server. The Warding, Grace and Resonance triggers each gather
 * matching reagent items dropped near the circle's centre and work out how many batches they
 * cover. When the circle's pattern check passes and at least one batch is covered, they clear the
 * centre and the pattern blocks and take exactly the reagents those batches need. They then grant
 * magic experience, play particles and a sound, and place the output block one block above the
 * centre. Binding instead spends the player's mana and finishes with a shader effect, placing no
 * block. The private helpers share one step sequence for removing or swapping a block: set the
 * block, mark it dirty, clear its light, update the neighbours, mark it modified.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;

using dravolor.src.system.rituals;
using dravolor.src.system.enums;

namespace dravolor.src.system.modsystems
{
    public partial class ModSystemRitualsRM: ModSystem
    {
        /// <summary>
        /// Warding ritual: every reagent stack within 3.5 blocks of the centre counts toward the
        /// batch total, the whole circle is consumed once, and the output block goes at posIn plus
        /// one on Y. Only as many reagents as the batches need are taken.
        /// </summary>
        public void TriggerRitualOfWarding1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn,int batchamountIn)
        {
            var reagentIn2 = reagentIn;

            bool dopatterneffect = false;


            // Only the server runs the ritual, so block changes, item consumption and experience
            // are applied once and reach clients through the usual sync. On a client the call does
            // nothing.
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // The search is centred on the middle of the centre block, with a reach of 3.5
                    // horizontally and vertically. The filter keeps only dropped items whose code
                    // path, the text after the colon, equals the reagent. For a code "game:flint"
                    // it compares "flint", so the domain is ignored.
                    Entity[] loadedEntities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, delegate (Entity entity)
                    {
                        EntityItem entItem9 = entity as EntityItem;

                        if (entItem9 != null)
                        {
                            string[] parts = entItem9.Itemstack.Collectible.Code.ToString().Split(':');

                            // A code that splits into fewer than two parts has no path to compare,
                            // so the item is rejected.
                            if (parts.Length > 1)
                            {
                                return parts[1] == reagentIn2;
                            }

                            return false;
                        }

                        return false;
                    });

                    // Sums the stack sizes of all matching stacks, so several small piles count
                    // together.
                    int totalamouttocaculatebatches = 0;

                    foreach (var item in loadedEntities)
                    {
                        if (item is EntityItem entItemIn9)
                        {
                            totalamouttocaculatebatches += entItemIn9.Itemstack.StackSize;
                        }
                    }

                    // Integer division floors the batch count, and batchamountIn caps it. Example:
                    // 7 items, 3 per batch, cap 4 gives 7/3 = 2, then min(2, 4) = 2 batches with 1
                    // item left over. A reagent amount of zero or less gives 0 batches, which
                    // avoids dividing by zero and keeps the ritual from firing.
                    int entitiescounttoconsume = reagentamountIn > 0 ? Math.Min(totalamouttocaculatebatches / reagentamountIn, batchamountIn) : 0;

                    if (entitiescounttoconsume > 0)
                    {
                        dopatterneffect = true;
                    }
                    // Both conditions must hold: a valid pattern alone, with too few reagents,
                    // changes nothing. The pattern check is evaluated first either way.
                    if (RunPatternCheckForRitualOfWarding1(worldIn, posIn) && dopatterneffect)
                    {
                        // The centre block is read before it is removed, so its LightHsv is still
                        // available for clearing light at that position.
                        var blockritualbase = worldIn.BlockAccessor.GetBlock(posIn);
                        this.RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, blockritualbase, posIn);

                        // Pattern positions are offsets from the centre, and AddCopy leaves posIn
                        // unchanged for later steps. Runes, torches and mage candles go through
                        // AttemptBlockConsumption, one block at a time.
                        foreach (var position in PatternForRitualOfWarding1["runes"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        foreach (var position in PatternForRitualOfWarding1["torches"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        foreach (var position in PatternForRitualOfWarding1["magecandles"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        // Large rust crystals go through the erase path instead, which also
                        // removes any block entity at each position.
                        foreach (var position in PatternForRitualOfWarding1["largerustcrystals"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        int batchestorun = 0;
                        batchestorun = entitiescounttoconsume;

                        // The reagents to take equal the reagent amount times the batch count; in
                        // the example above, 3 x 2 = 6. Stacks are drained in the order the search
                        // returned them. With stacks of 4 and 3, the first loses 4 and the second
                        // loses 2, leaving 1. The batch total never exceeds the summed stacks, so
                        // the loop always finds enough items before the list runs out.
                        int itemsToDrop = reagentamountIn * batchestorun;
                        foreach (var entity in loadedEntities)
                        {
                            if (entity is EntityItem entItem)
                            {
                                int toConsume = Math.Min(entItem.Itemstack.StackSize, itemsToDrop);
                                this.ConsumeRitualEntityItem(entItem, toConsume);
                                itemsToDrop -= toConsume;
                                // Stops as soon as the requirement is met, so later stacks keep
                                // their full size.
                                if (itemsToDrop <= 0)
                                    break;
                            }
                        }
                       
                        // Experience is only granted when the triggering entity is a player; other
                        // entities still complete the ritual.
                        if (playerIn != null && playerIn is EntityPlayer opEntity1)
                        {
                            this.ApplyPlayerMagicExpGain(opEntity1, exptierIn);
                        }
                        // Two particle effects mark the centre: the transmutation effect and the
                        // world-magic centre effect.
                        this.RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        this.RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());

                        // The sound plays at the block's corner coordinates with no dual-call
                        // player. It is heard within a 32-block range at half volume.
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), (double)posIn.X, (double)posIn.Y, (double)posIn.Z, null, EnumSoundType.Weather, 1.0f, 32.0f, 0.5f);

                        // The output block is looked up from the full code string passed in and
                        // placed one block above the circle's centre. This is the same position as
                        // the sigil that was just cleared, shifted up one block.
                        var outputblockiteration = worldIn.GetBlock(new AssetLocation(outputIn));
                        this.RunBlockCenterUpdateToNewBlock(blockaccessorIn, outputblockiteration, posIn.AddCopy(0, 1, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Grace ritual: the same reagent counting, batch limits, circle consumption and output
        /// placement as Warding, but validated with its own pattern check and consuming the blocks
        /// listed in its own pattern groups.
        /// </summary>
        public void TriggerRitualOfGrace1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            var reagentIn2 = reagentIn;

            bool dopatterneffect = false;


            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    Entity[] loadedEntities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, delegate (Entity entity)
                    {
                        EntityItem entItem11 = entity as EntityItem;

                        if (entItem11 != null)
                        {
                            string[] parts = entItem11.Itemstack.Collectible.Code.ToString().Split(':');

                            if (parts.Length > 1)
                            {
                                return parts[1] == reagentIn2;
                            }

                            return false;
                        }

                        return false;
                    });

                    int totalamouttocaculatebatches = 0;

                    foreach (var item in loadedEntities)
                    {
                        if (item is EntityItem entItemIn11)
                        {
                            totalamouttocaculatebatches += entItemIn11.Itemstack.StackSize;
                        }
                    }

                    // Same batch rule: for example, 10 items at 4 per batch with a cap of 1 gives
                    // min(2, 1) = 1 batch, so only 4 items are taken.
                    int entitiescounttoconsume = reagentamountIn > 0 ? Math.Min(totalamouttocaculatebatches / reagentamountIn, batchamountIn) : 0;

                    if (entitiescounttoconsume > 0)
                    {
                        dopatterneffect = true;
                    }
                    if (RunPatternCheckForRitualOfGrace1(worldIn, posIn) && dopatterneffect)
                    {
                        var blockritualbase = worldIn.BlockAccessor.GetBlock(posIn);
                        this.RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, blockritualbase, posIn);

                        foreach (var position in PatternForRitualOfGrace1["runes"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        foreach (var position in PatternForRitualOfGrace1["torches"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        foreach (var position in PatternForRitualOfGrace1["magecandles"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        // Crystal positions in this pattern are fully erased, including any block
                        // entity, before the reagents are consumed.
                        foreach (var position in PatternForRitualOfGrace1["largerustcrystals"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        int batchestorun = 0;
                        batchestorun = entitiescounttoconsume;

                        // The requirement cannot exceed the matching items found, because the
                        // batch count was derived from their sum.
                        int itemsToDrop = reagentamountIn * batchestorun;
                        foreach (var entity in loadedEntities)
                        {
                            if (entity is EntityItem entItem)
                            {
                                int toConsume = Math.Min(entItem.Itemstack.StackSize, itemsToDrop);
                                this.ConsumeRitualEntityItem(entItem, toConsume);
                                itemsToDrop -= toConsume;
                                if (itemsToDrop <= 0)
                                    break;
                            }
                        }
                       
                        if (playerIn != null && playerIn is EntityPlayer opEntity1)
                        {
                            this.ApplyPlayerMagicExpGain(opEntity1, exptierIn);
                        }
                        this.RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        this.RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());

                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), (double)posIn.X, (double)posIn.Y, (double)posIn.Z, null, EnumSoundType.Weather, 1.0f, 32.0f, 0.5f);

                        var outputblockiteration = worldIn.GetBlock(new AssetLocation(outputIn));
                        this.RunBlockCenterUpdateToNewBlock(blockaccessorIn, outputblockiteration, posIn.AddCopy(0, 1, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Resonance ritual: follows the Warding and Grace flow step for step, with its own pattern
        /// check and pattern groups deciding which surrounding blocks are consumed.
        /// </summary>
        public void TriggerRitualOfResonance1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            var reagentIn2 = reagentIn;

            bool dopatterneffect = false;


            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    Entity[] loadedEntities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, delegate (Entity entity)
                    {
                        EntityItem entItem13 = entity as EntityItem;

                        if (entItem13 != null)
                        {
                            string[] parts = entItem13.Itemstack.Collectible.Code.ToString().Split(':');

                            if (parts.Length > 1)
                            {
                                return parts[1] == reagentIn2;
                            }

                            return false;
                        }

                        return false;
                    });

                    int totalamouttocaculatebatches = 0;

                    foreach (var item in loadedEntities)
                    {
                        if (item is EntityItem entItemIn13)
                        {
                            totalamouttocaculatebatches += entItemIn13.Itemstack.StackSize;
                        }
                    }

                    // A reagent amount of zero or less yields no batches, so the circle stays
                    // untouched whatever items lie around it.
                    int entitiescounttoconsume = reagentamountIn > 0 ? Math.Min(totalamouttocaculatebatches / reagentamountIn, batchamountIn) : 0;

                    if (entitiescounttoconsume > 0)
                    {
                        dopatterneffect = true;
                    }
                    if (RunPatternCheckForRitualOfResonance1(worldIn, posIn) && dopatterneffect)
                    {
                        var blockritualbase = worldIn.BlockAccessor.GetBlock(posIn);
                        this.RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, blockritualbase, posIn);

                        foreach (var position in PatternForRitualOfResonance1["runes"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        foreach (var position in PatternForRitualOfResonance1["torches"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        foreach (var position in PatternForRitualOfResonance1["magecandles"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        // Large rust crystals here are also erased directly rather than passed
                        // through AttemptBlockConsumption.
                        foreach (var position in PatternForRitualOfResonance1["largerustcrystals"].Positions)
                        {
                            BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                            var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);
                            this.RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, blockIteration, blockPos);
                        }

                        int batchestorun = 0;
                        batchestorun = entitiescounttoconsume;

                        // Example: 2 per batch and 3 batches means 6 items are taken across
                        // however many stacks are needed.
                        int itemsToDrop = reagentamountIn * batchestorun;
                        foreach (var entity in loadedEntities)
                        {
                            if (entity is EntityItem entItem)
                            {
                                int toConsume = Math.Min(entItem.Itemstack.StackSize, itemsToDrop);
                                this.ConsumeRitualEntityItem(entItem, toConsume);
                                itemsToDrop -= toConsume;
                                if (itemsToDrop <= 0)
                                    break;
                            }
                        }
                       
                        if (playerIn != null && playerIn is EntityPlayer opEntity1)
                        {
                            this.ApplyPlayerMagicExpGain(opEntity1, exptierIn);
                        }
                        this.RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        this.RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());

                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), (double)posIn.X, (double)posIn.Y, (double)posIn.Z, null, EnumSoundType.Weather, 1.0f, 32.0f, 0.5f);

                        var outputblockiteration = worldIn.GetBlock(new AssetLocation(outputIn));
                        this.RunBlockCenterUpdateToNewBlock(blockaccessorIn, outputblockiteration, posIn.AddCopy(0, 1, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Binding ritual completion: it checks no pattern, reagents or mana itself, so it must
        /// only be called once those are settled. It consumes the circle, including crystals
        /// through AttemptBlockConsumption, and ends with the ritual-complete shader effect instead
        /// of placing an output block.
        /// </summary>
        private void CompleteRitualOfBinding(int manaCostIn, int exptierIn, EntityPlayer playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn)
        {
            this.ApplyPlayerMagicExpGain(playerIn, exptierIn);

            // Mana lives in a watched attribute on the player. Example: 50 current mana and a cost
            // of 20 leaves 30. No lower bound is applied here, so the caller must ensure the
            // player has enough.
            int currentmanaamount = playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm");
            playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", currentmanaamount - manaCostIn);
            // Marking the path dirty sends the changed mana value to clients; without it, the
            // client would keep showing the old amount.
            playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");

            var blockritualbase = worldIn.BlockAccessor.GetBlock(posIn);

            this.RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, blockritualbase, posIn);

            foreach (var position in PatternForRitualOfBinding["runes"].Positions)
            {
                BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);

                this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
            }

            foreach (var position in PatternForRitualOfBinding["torches"].Positions)
            {
                BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);

                this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
            }

            foreach (var position in PatternForRitualOfBinding["magecandles"].Positions)
            {
                BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);

                this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
            }

            // Unlike the other rituals, crystals in the binding pattern are handled by
            // AttemptBlockConsumption rather than being erased outright.
            foreach (var position in PatternForRitualOfBinding["crystals"].Positions)
            {
                BlockPos blockPos = posIn.AddCopy(position.X, position.Y, position.Z);
                var blockIteration = worldIn.BlockAccessor.GetBlock(blockPos);

                this.AttemptBlockConsumption(playerIn, blockaccessorIn, blockIteration, blockPos);
            }

            this.RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
            this.RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
            worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), (double)posIn.X, (double)posIn.Y, (double)posIn.Z, null, EnumSoundType.Weather, 1.0f, 32.0f, 0.5f);
            
            // The shader effect is positioned at the centre block's corner, converted to a Vec3d.
            this.RunShaderWorldEffect(worldIn, posIn.ToVec3d(), EShaderWorldEffectType.RitualComplete);
        }

        /// <summary>
        /// Removes a number of items from a dropped item stack. A null stack or a non-positive
        /// amount is ignored. A stack that reaches zero or below despawns with reason Removed;
        /// otherwise all watched attributes are marked dirty so clients see the smaller stack.
        /// Example: a stack of 5 minus 5 reaches 0 and the entity dies.
        /// </summary>
        private void ConsumeRitualEntityItem(EntityItem entityItem, int amount)
        {
            if (entityItem?.Itemstack == null || amount <= 0) return;

            entityItem.Itemstack.StackSize -= amount;

            if (entityItem.Itemstack.StackSize <= 0)
            {
                entityItem.Die(EnumDespawnReason.Removed);
            }
            else
            {
                entityItem.WatchedAttributes.MarkAllDirty();
            }
        }

        /// <summary>
        /// Forwards the block coordinates and effect name to RMHelpers.RunBlockParticleSpawning,
        /// always passing 3 as its last argument.
        /// </summary>
        private void RunSpellEffectBlockPos(IWorldAccessor worldIn, BlockPos blockposIn, float timetoliveIn, string attributeIn)
        {
            RMHelpers.RunBlockParticleSpawning(worldIn, blockposIn.X, blockposIn.Y, blockposIn.Z, attributeIn, 3);
        }

        /// <summary>
        /// Replaces the block at posIn with blockIn. The following calls redraw the block, clear
        /// light at that position using the new block's light value, notify the neighbours and
        /// record the change.
        /// </summary>
        private void RunBlockCenterUpdateToNewBlock(ICachingBlockAccessor blockaccessorIn, Block blockIn, BlockPos posIn)
        {
            blockaccessorIn.SetBlock(blockIn.Id, posIn);
            blockaccessorIn.MarkBlockDirty(posIn, null);
            blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
            blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
            blockaccessorIn.MarkBlockModified(posIn);
        }

        /// <summary>
        /// Turns the torch position into air (block id 0) with the shared update sequence, then
        /// shows the rune particle effect there.
        /// </summary>
        private void RunBlockConsumptionLitTorch(Entity playerIn, ICachingBlockAccessor blockaccessorIn, Block blockIn, BlockPos posIn)
        {
            blockaccessorIn.SetBlock(0, posIn);
            blockaccessorIn.MarkBlockDirty(posIn, null);
            blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
            blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
            blockaccessorIn.MarkBlockModified(posIn);

            this.RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1f, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
        }

        /// <summary>
        /// Clears the ritual centre to air with the same sequence. The caller passes in the block
        /// read before removal, so its light value can be cleared.
        /// </summary>
        private void RunBlockConsumptionRitualSigil(Entity playerIn, ICachingBlockAccessor blockaccessorIn, Block blockIn, BlockPos posIn)
        {
            blockaccessorIn.SetBlock(0, posIn);
            blockaccessorIn.MarkBlockDirty(posIn, null);
            blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
            blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
            blockaccessorIn.MarkBlockModified(posIn);

            this.RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1f, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
        }

        /// <summary>
        /// Full erase: sets air, updates neighbours, then removes the block entity and marks it
        /// dirty. Without that, a block entity could stay behind at a position whose block is now
        /// air.
        /// </summary>
        private void RunBlockConsumptionEraseBasedOnPos(Entity playerIn, ICachingBlockAccessor blockaccessorIn, Block blockIn, BlockPos posIn)
        {
            blockaccessorIn.SetBlock(0, posIn);
            blockaccessorIn.MarkBlockDirty(posIn, null); 
            blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
            blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
            blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
            blockaccessorIn.MarkBlockModified(posIn);
            blockaccessorIn.RemoveBlockEntity(posIn);
            blockaccessorIn.MarkBlockEntityDirty(posIn);

            this.RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1f, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
        }

        /// <summary>
        /// Next(1, 101) returns 1 to 100 inclusive. A temporal rune is removed only when the roll
        /// is at or below the configured chance, so a chance of 25 removes it on rolls 1 to 25, a
        /// 25% probability. A normal rune is always removed. The particle effect plays in every
        /// case, even when nothing is removed.
        /// </summary>
        private void RunBlockConsumptionMagicRune(Entity playerIn, ICachingBlockAccessor blockaccessorIn, Block blockIn, BlockPos posIn)
        {
            int randomnumber = playerIn.World.Rand.Next(1, 101);

            if (blockIn.Code.Path.Contains("-temporal") && randomnumber <= DravoLor.config.BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE)
            {
                blockaccessorIn.SetBlock(0, posIn);
                blockaccessorIn.MarkBlockDirty(posIn, null);
                blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
                blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);     
                blockaccessorIn.MarkBlockModified(posIn);
            }

            if (blockIn.Code.Path.Contains("-normal"))
            {
                blockaccessorIn.SetBlock(0, posIn);
                blockaccessorIn.MarkBlockDirty(posIn, null);
                blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
                blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);     
                blockaccessorIn.MarkBlockModified(posIn);
            }

            this.RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1f, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
        }

        /// <summary>
        /// Uses the same 1 to 100 roll against the configured lantern chance. On success the
        /// lantern becomes its "inert" variant rather than air, so it stays in place. No particle
        /// effect is shown either way.
        /// </summary>
        private void RunBlockConsumptionManaLantern(Entity playerIn, ICachingBlockAccessor blockaccessorIn, Block blockIn, BlockPos posIn)
        {
            int randomnumber = playerIn.World.Rand.Next(1, 101);

            if (randomnumber <= DravoLor.config.BLOCK_MANALANTERN_CONSUMPTIONCHANCE)
            {
                // CodeWithVariant swaps only the "type" variant and keeps the lantern's other
                // variant values, so the inert block keeps the same form.
                Block blockIteration = playerIn.World.GetBlock(blockIn.CodeWithVariant("type", "inert"));

                blockaccessorIn.SetBlock(blockIteration.Id, posIn);
                blockaccessorIn.MarkBlockDirty(posIn, null);
                blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
                blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
                blockaccessorIn.MarkBlockModified(posIn);
            }
        }

    }
}
