/*
 * Runs a server-side transmutation ritual that trades reagent items for blocks. Before anything
 * happens, three checks must pass: the pattern check, a chiseled enchanted stone two blocks from
 * the ritual block in the direction named by its code, and enough single dropped reagent items
 * nearby. When they pass, the stone is removed and reagent is consumed in whole batches. One
 * output block is then dropped at the centre for each completed batch. The facing read from the
 * ritual block decides both the stone's position and what the pattern check is given.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;
using dravolor.src.system.enums;

namespace dravolor.src.system
{
    public partial class ModSystemWorldMagic: ModSystem
    {
        /* Ritual of Runic Power 3
         * Exchange N-Many of Item T for 1-Item Y
         *
         * Ritual of Runic Power 3 takes our input amount of t
         * removes it and grants the result N in Y Item
         * 
         * If on a server checks for intact structure and then removes n of input x for YOutputResult
         */
        public void TriggerRitualOfRunicPower3(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            // All three flags must be true before anything is consumed, and successCount counts
            // finished batches and sets the output stack size.
            bool hasValidstructure = false;
            bool hasEnoughReagent = false;
            int reagentMetCount = 0;
            int successCount = 0;
            int toconsume = reagentamountIn;
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // Min and Max share posIn's Y, so the walk below covers only the 9 by 9 layer
                    // at the ritual block's height, which is where the stone sits.
                    BlockPos Min = posIn.AddCopy(-4, 0, -4);
                    BlockPos Max = posIn.AddCopy(4, 0, 4);
                    // The last dash-separated part of the ritual block's code is taken as its
                    // facing; any value other than the four sides leaves the stone at the south
                    // offset.
                    string orientation = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart(0);
                    BlockPos BlockToConsumePos = posIn.AddCopy(0, 0, 2);
                    // A code ending in north puts the stone at Z minus 2; for example, posIn (10,
                    // 5, 10) gives (10, 5, 8).
                    if (orientation.Equals("north")){
                        BlockToConsumePos = posIn.AddCopy(0, 0, -2);
                    }
                    if (orientation.Equals("south"))
                    {
                        BlockToConsumePos = posIn.AddCopy(0, 0, 2);
                    }
                    if (orientation.Equals("east"))
                    {
                        BlockToConsumePos = posIn.AddCopy(2, 0, 0);
                    }
                    if (orientation.Equals("west"))
                    {
                        BlockToConsumePos = posIn.AddCopy(-2, 0, 0);
                    }
                    Block structureblock = worldIn.BlockAccessor.GetBlock(BlockToConsumePos);
                    // Only the path is tested, so any variant whose path holds this text counts,
                    // whatever its domain.
                    if (structureblock.Code.Path.Contains("enchantedstone-chiseled-"))
                    {
                        hasValidstructure = true;
                    }
                    // The search is centred on the middle of the block and reaches 3.5 blocks
                    // horizontally and vertically, gathering every dropped item, not only reagent.
                    Entity[] acceptableentities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f,0.5f,0.5f).ToVec3d(), 3.5f, 3.5f, (e) => e is EntityItem);
                    // The count covers only single dropped items in range that match the reagent.
                    int reagentAvailable = acceptableentities.Count((e) => IsSingleReagent(e, reagentIn));
                    if (reagentAvailable >= toconsume)
                    {
                        hasEnoughReagent = true;
                    }
                    if (RunPatternCheckForRitualOfRunicPower3(worldIn, posIn, orientation) && hasEnoughReagent && hasValidstructure)
                    {
                        bool runThisOnce = true;
                        blockaccessorIn.Begin();
                        // The walk visits the whole layer but acts only at the stone's position,
                        // and runThisOnce keeps that removal to a single call.
                        blockaccessorIn.WalkBlocks(Min, Max,(block_walked,x_walked,y_walked,z_walked)=>
                        {
                            if (runThisOnce && x_walked == BlockToConsumePos.X && y_walked == BlockToConsumePos.Y && z_walked == BlockToConsumePos.Z)
                            {
                                //Start Destruction
                                blockaccessorIn.SetBlock(0, BlockToConsumePos);
                                runThisOnce = false;
                            }
                        },false);
                        if(acceptableentities != null)
                        {
                            reagentMetCount = 0;
                            int objectCount = 0;
                            // Every entity is examined; only whole batches are taken, limited by
                            // the matching reagent count. A toconsume of zero would throw on the
                            // division below.
                            objectCount = acceptableentities.Count();
                            for (int i = 0; i < objectCount; i++)
                            {
                                Entity entityinposition = (Entity)acceptableentities.GetValue(i);
                                if (entityinposition is EntityItem)
                                {
                                    EntityItem item_examined = (EntityItem)entityinposition;
                                    // Stacks larger than one are passed over untouched. For single
                                    // items the limit is the smaller of the batch cap and the
                                    // whole batches the counted reagent covers: with toconsume 3,
                                    // reagentAvailable 7 and batchamountIn 5 it is 2, so six items
                                    // are removed and the loop breaks at the next single item.
                                    if (item_examined.Itemstack.StackSize == 1)
                                    {
                                        //Check counts against what we expect (batchamount in is that limiter value)
                                        if (successCount < Math.Min(batchamountIn, reagentAvailable / toconsume))
                                        {
                                            // A matching item is removed while the current batch
                                            // is short, and the second test closes the batch in
                                            // the same pass, so with toconsume 1 each matching
                                            // item completes a batch by itself.
                                            if (item_examined.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && (reagentMetCount < toconsume))
                                            {
                                                reagentMetCount += item_examined.Itemstack.StackSize;
                                                item_examined.Die(EnumDespawnReason.Removed);
                                            }
                                            if (item_examined.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && (reagentMetCount >= toconsume))
                                            {
                                                successCount++;
                                                reagentMetCount = 0;
                                            }
                                        }
                                        else
                                        {
                                            // Once the limit is reached, the remaining entities
                                            // are left in the world.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Experience goes only to a player entity; a null or non-player caller
                        // still gets the effects and output.
                        if ((playerIn != null) && (playerIn is EntityPlayer))
                        {
                            ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                        }
                        RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        // Add(0,0,0) changes posIn in place and leaves it where it was.
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        // Played for everyone near the block's corner coordinates with pitch 1,
                        // range 32 and volume 0.5.
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"),posIn.X, posIn.Y, posIn.Z,null, EnumSoundType.Weather,1.0f,32.0f,0.5f);
                        // outputIn is resolved with GetBlock, so it must name a block rather than
                        // an item.
                        Block resultBlockOut = worldIn.GetBlock(new AssetLocation(outputIn));
                        // The result is one block per completed batch.
                        ItemStack resultStackOut = new ItemStack(resultBlockOut, successCount);
                        // Nothing is spawned when no batch completed; otherwise the stack appears
                        // a little above the block centre with zero velocity.
                        if (successCount > 0)
                        {
                            worldIn.SpawnItemEntity(resultStackOut, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0.0, 0.0, 0.0));
                        }
                    }
                }
            }
        }
    }
}
