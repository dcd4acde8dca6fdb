/*
 * Runs a server-only ritual centred on a sigil block. The sigil's facing picks the position two
 * blocks behind it, where a chiseled enchanted stone is required. Dropped reagent within 3.5
 * blocks must cover at least one batch, and the pattern check must pass. Only when all three hold
 * are the sigil, pattern blocks, stone and reagent consumed, experience granted, effects and
 * thunder played and one output block dropped. ConsumePatternPart walks the offsets stored under
 * one key of PatternForRitualOfRunicPower3, relative to the sigil.
 */
using dravolor.src.system.enums;
using dravolor.src.system.rituals;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;


namespace dravolor.src.system.modsystems
{
    public partial class ModSystemRitualsRM : ModSystem
    {

        public void TriggerRitualOfRunicPower3(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            bool hasChiseledStone = false;
            bool hasReagents = false;
            int batches = 0;

            if (worldIn.Api.Side != EnumAppSide.Server) return;
            if (posIn == null) return;

            // The facing is the last dash-separated part of the sigil's code; any value other than
            // the four directions leaves stonePos at +2 on Z, the same as south.
            string facing = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart(0);
            BlockPos stonePos = posIn.AddCopy(0, 0, 2);
            if (facing.Equals("north")) stonePos = posIn.AddCopy(0, 0, -2);
            if (facing.Equals("south")) stonePos = posIn.AddCopy(0, 0, 2);
            if (facing.Equals("east")) stonePos = posIn.AddCopy(2, 0, 0);
            if (facing.Equals("west")) stonePos = posIn.AddCopy(-2, 0, 0);

            Block stoneBlock = worldIn.BlockAccessor.GetBlock(stonePos);
            if (stoneBlock.Code.Path.Contains("enchantedstone-chiseled-"))
            {
                hasChiseledStone = true;
            }

            // The search is centred on the middle of the sigil block and keeps only item entities
            // whose full collectible code string equals reagentIn.
            Entity[] reagentEntities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f,
                entity => entity is EntityItem item && item.Itemstack.Collectible.Code.ToString().Equals(reagentIn));

            int reagentTotal = 0;
            foreach (Entity entity in reagentEntities)
            {
                if (entity is EntityItem item)
                {
                    reagentTotal += item.Itemstack.StackSize;
                }
            }

            // Batches are the whole number of reagent sets on the ground, capped by batchamountIn;
            // for example 10 reagent at 4 per batch with a cap of 5 gives min(2, 5) = 2. A zero or
            // negative per-batch amount yields 0 instead of dividing by zero.
            int possibleBatches = reagentamountIn > 0 ? Math.Min(reagentTotal / reagentamountIn, batchamountIn) : 0;
            if (possibleBatches > 0)
            {
                hasReagents = true;
            }
            else if (playerIn is EntityPlayer entityPlayer)
            {
                // Reports the shortfall against one batch, e.g. 1 reagent found with 4 needed
                // reports 3; it is sent only to player entities and only when not even one batch
                // fits.
                SendMissingRitualReagentError(worldIn, entityPlayer, reagentIn, reagentamountIn - reagentTotal);
            }

            // The non-short-circuit & means the pattern check always runs, even when the stone or
            // reagent is already missing.
            if (RunPatternCheckForRitualOfRunicPower3(worldIn, posIn, facing) & hasReagents & hasChiseledStone)
            {
                Block sigilBlock = worldIn.BlockAccessor.GetBlock(posIn);
                RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, sigilBlock, posIn);

                string lightTorchesKey = "lightmanatorches-" + facing;
                string darkTorchesKey = "darkmanatorches-" + facing;

                ConsumePatternPart(playerIn, worldIn, posIn, blockaccessorIn, "runes");
                ConsumePatternPart(playerIn, worldIn, posIn, blockaccessorIn, "manatorches");
                ConsumePatternPart(playerIn, worldIn, posIn, blockaccessorIn, "magecandles");
                ConsumePatternPart(playerIn, worldIn, posIn, blockaccessorIn, lightTorchesKey);
                ConsumePatternPart(playerIn, worldIn, posIn, blockaccessorIn, darkTorchesKey);

                // Crystals, artifacts and the stone go through the erase-based removal rather than
                // AttemptBlockConsumption, which handles the other pattern parts.
                foreach (Vec3i offset in PatternForRitualOfRunicPower3["largerustcrystals"].Positions)
                {
                    BlockPos partPos = posIn.AddCopy(offset.X, offset.Y, offset.Z);
                    RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, worldIn.BlockAccessor.GetBlock(partPos), partPos);
                }
                foreach (Vec3i offset in PatternForRitualOfRunicPower3["inertartifacts"].Positions)
                {
                    BlockPos partPos = posIn.AddCopy(offset.X, offset.Y, offset.Z);
                    RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, worldIn.BlockAccessor.GetBlock(partPos), partPos);
                }
                RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, stoneBlock, stonePos);

                batches = possibleBatches;
                // Only enough reagent for the computed batches is taken: with 4 per batch and 2
                // batches, stacks of 5 and 5 lose 5 and then 3, and the loop stops once the count
                // reaches 0, leaving the rest on the ground.
                int remaining = reagentamountIn * batches;
                foreach (Entity entity in reagentEntities)
                {
                    if (!(entity is EntityItem item)) continue;
                    int take = Math.Min(item.Itemstack.StackSize, remaining);
                    ConsumeRitualEntityItem(item, take);
                    remaining -= take;
                    if (remaining <= 0) break;
                }

                if (playerIn is EntityPlayer expPlayer)
                {
                    ApplyPlayerMagicExpGain(expPlayer, exptierIn);
                }

                RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, soundType: EnumSoundType.Weather, volume: 1f, range: 32f, pitch: 0.5f);

                // A single output block is spawned half a block in from the sigil corner and three
                // quarters up, with no velocity, whatever the batch count.
                Block blockgiven2 = worldIn.GetBlock(new AssetLocation(outputIn));
                ItemStack blockstack2 = new ItemStack(blockgiven2, 1);
                worldIn.SpawnItemEntity(blockstack2, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
            }
        }

        /// <summary>
        /// Looks up each pattern block fresh from the world at the sigil position plus the offset,
        /// so it sees blocks already changed by earlier consumption steps.
        /// </summary>
        private void ConsumePatternPart(Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string partKey)
        {
            foreach (Vec3i offset in PatternForRitualOfRunicPower3[partKey].Positions)
            {
                BlockPos partPos = posIn.AddCopy(offset.X, offset.Y, offset.Z);
                AttemptBlockConsumption(playerIn, blockaccessorIn, worldIn.BlockAccessor.GetBlock(partPos), partPos);
            }
        }

    }
}
