/*
 * Runs the server-side "ritual of resonance" that turns dropped reagent items into a new block.
 * TriggerRitualOfResonance1 counts reagent item entities within 3.5 blocks of the altar, needs
 * both that count and RunPatternCheckForRitualOfResonance1 to pass, then clears marker blocks,
 * removes reagent items batch by batch, grants magic experience, plays effects and sound, and
 * places the output block one above the altar. RunSpellEffectBlockPos spawns a short-lived dummy
 * entity whose watched attribute names the particle effect to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dravolor.src.common;
using dravolor.src.common.entity;
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using static System.Net.Mime.MediaTypeNames;

namespace dravolor.src.system {
    public partial class ModSystemWorldMagic : ModSystem {

        /// <summary>
        /// reagentamountIn is the number of items per batch and must be above zero, because it is
        /// used as a divisor below; batchamountIn caps how many batches are consumed.
        /// </summary>
        public void TriggerRitualOfResonance1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn) {
            bool isvalidequation = false;
            int qty = 0;
            int batchcount = 0;
            int amt = reagentamountIn;

            // Nothing runs on the client, so entity removal and block changes happen only on the
            // server.
            if(worldIn.Api.Side == EnumAppSide.Server) {
                if (posIn != null) {
                    // The corners span a 9 by 9 area on the altar's own layer, which WalkBlocks
                    // scans for marker blocks.
                    BlockPos start = posIn.AddCopy(-4, 0, -4);
                    BlockPos end = posIn.AddCopy(4, 0, 4);

                    // Radius counts only single dropped items whose code contains reagentIn, the
                    // ones the loop below consumes, so the item gate at the next check needs
                    // enough reagent.
                    var itemscv = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, x => IsSingleReagent(x, reagentIn));
                    // Passes when there are enough matching items for at least one batch; the
                    // shape check on the next condition must also pass.
                    if (System.Linq.Enumerable.Count<Vintagestory.API.Common.Entities.Entity>((System.Collections.Generic.IEnumerable<Vintagestory.API.Common.Entities.Entity>)itemscv) >= amt) {
                        isvalidequation = true;
                    }
                    
                    if(RunPatternCheckForRitualOfResonance1(worldIn, posIn) && isvalidequation) {
                        blockaccessorIn.Begin();

                        // Any marker block in the area becomes block id 0, which is air.
                        blockaccessorIn.WalkBlocks(start, end, (block, x, y, z) => {
                            switch(block.FirstCodePart()) {
                                // center blocks only 
                                case "spawnpointinvisiblerm": blockaccessorIn.SetBlock(0, new BlockPos(x, y, z)); break;
                    
                            }
                        });

                        Block newoutputblock;

                        if (itemscv != null) {
                            qty = 0;
                            int startpos = 0;
                            // Only whole batches are considered: with 7 items and amt 3, leftover
                            // is 1 and startpos is 6, so indexes 0 to 5 are visited.
                            int leftover = itemscv.Count() % amt;
                            startpos = itemscv.Count() - leftover;
                            for (int i = 0; i < startpos; i++) {
                                if (itemscv.GetValue(i) is EntityItem) {
                                    var v = (EntityItem)itemscv.GetValue(i);

                                    // Go ahead and check against batch amount
                                    if(v.Itemstack.StackSize == 1) {
                                        if(batchcount < batchamountIn) {
                                            if(v.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && qty < amt) {
                                                qty += v.Itemstack.StackSize;
                                                v.Die(EnumDespawnReason.Removed);

                                            }
                                            // if qty is over amt then up batchsize and reset qty
                                            if(v.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && qty >= amt) {
                                                batchcount++;
                                                qty = 0;
                                            }
                                        } else {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Apply EXP to player
                        if (playerIn != null && playerIn is EntityPlayer) {
                            // Experience is granted once per ritual, no matter how many batches
                            // were consumed.
                            ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                        }

                        RunSpellEffectBlockPos(worldIn, posIn, 2f, dravolor.src.system.enums.EParticleSpellEffects.transmutation.ToString());
                        // Uses the ritual world, so no performer entity is needed.
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());

                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1, 32, 0.5f);
                        newoutputblock = worldIn.GetBlock(new AssetLocation(outputIn));
                        // The output goes one block above the altar and is placed once, whatever
                        // batchcount reached.
                        RunBlockCenterUpdateToNewBlock(blockaccessorIn, newoutputblock, posIn.AddCopy(0, 1, 0));

                    }
                }
            }
        }

        private void RunSpellEffectBlockPos(IWorldAccessor worldIn, BlockPos blockposIn, float timetoliveIn, string attributeIn) {

            EntityProperties entitytype = worldIn.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            // The created entity is later cast to EntityDummySpellEffectsRM, so the registered
            // entity type must produce that class.
            var entity = worldIn.ClassRegistry.CreateEntity(entitytype);
            // The effect is centered on the block horizontally but sits at the block's bottom
            // face.
            var pos = new Vec3d(blockposIn.X + 0.5, blockposIn.Y, blockposIn.Z + 0.5);
            entity.Pos.SetPos(pos);
            // ServerPos is copied from Pos before spawning, so both positions begin at the same
            // point.
            entity.ServerPos.SetFrom(entity.Pos);
            entity.World = worldIn;
            ((EntityDummySpellEffectsRM)entity).TimeToLive = timetoliveIn;
            ((TreeAttribute)entity.WatchedAttributes).SetString("entity-watchedattributes-spelleffects_rm", attributeIn);
            // spawn entity
            worldIn.SpawnEntity(entity);
        }

    }
}
