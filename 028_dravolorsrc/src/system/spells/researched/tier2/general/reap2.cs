/*
 * Harvests plants in a box reaching two blocks out on each axis from the block the caster is
 * looking at when the cast completes. While casting, OnCastStep only draws a dark particle sphere
 * on the targeted block. OnCastStop traces the target again and walks every block in the box. Each
 * block goes to the first branch it matches: fruit tree parts, normal-state reeds, cuttable tall
 * grass, crops, then any other plant. The first four branches change the world only on the server
 * and only where the caster's claim access allows building or breaking. The per-block effect
 * packet is sent for each matched block either way, and mana is charged once after the walk.
 */
using dravolor.src.common.entity;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.general
{
    public class Reap2: SpellBase
    {
        public Reap2() : base(ESpellNames.reap2.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.REAP2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.REAP2_BASE_CASTTIME;
            Range = DravoLor.configSpell.REAP2_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            // The success sound path is built from the lowercased school name, so School must
            // already be set when this line runs.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        
        /// <summary>
        /// Nothing happens at cast start; the preview happens in OnCastStep and all harvesting in
        /// OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The block trace runs twice per step, once to test for null and once for the
                // position, and the preview sphere is drawn only while a block is targeted.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d finalpos = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int r = 0;
                    int g = 0;
                    int b = 0;
                    // Red, green and blue of 0 with alpha 220 give black particles; the remaining
                    // numbers go to the sphere helper as they stand.
                    int a = 220;
                    TrySpawnParticlesBlockPosSelectionSphere(player, 80, false, finalpos.AsBlockPos, r, g, b, a, 5, 150, 5, 35, 2.75f);
                }
            }
            // Returns false on every step, whether or not a block is targeted.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only players cast this spell; for any other EntityAgent the stop does nothing,
            // including no mana charge.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Captured by the walk delegate, so it is shared by all blocks in the box: the
                // first harvested tall grass block clears it, and later grass blocks in the same
                // cast get no seed roll.
                bool candropseed = true;

                BlockPos finalpos = RayTraceDestinationSelectedBlockPosition(player, Range);
                // With no targeted block the cast ends here, before any harvesting, sound,
                // particles or mana charge.
                if (finalpos == null) return;

                ICachingBlockAccessor blockaccessor = player.World.GetCachingBlockAccessor(false, false);


                // The box corners are the target offset by -2 and +2 on every axis; for a target
                // at (10, 64, 10) they are (8, 62, 8) and (12, 66, 12).
                BlockPos start = finalpos.AddCopy(-2, -2, -2);
                BlockPos end = finalpos.AddCopy(2, 2, 2);

                // Begin is called on the caching accessor before the walk so it starts from a
                // fresh cache.
                blockaccessor.Begin();

                // The delegate gets each block with its coordinates; because tall grass and crops
                // are tested before the generic BlockPlant case, a block handled by an earlier
                // branch never reaches ConsumeOnePortion.
                blockaccessor.WalkBlocks(start, end, delegate (Block block, int x, int y, int z)
                {
                    if (block is BlockFruitTreePart)
                    {
                        
                        // Failing the side or BuildOrBreak claim check skips the harvest, but the
                        // effect packet further down is still sent for this part.
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            //drop fruit from fruit tree


                            //update fruit tree block entity

                            BlockEntityFruitTreePart blockentity = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityFruitTreePart;
                            // A missing block entity or one of another type gives null from the
                            // as-cast, and then nothing is harvested.
                            if (blockentity != null)
                            {
                                // Only a ripe fruit tree part is harvested. The foliage state
                                // is rewritten through the tree attributes, so the part goes back
                                // to plain foliage and is marked as harvested.
                                if (blockentity.FoliageState == EnumFoliageState.Ripe)
                                {
                                    TreeAttribute tree = new TreeAttribute();
                                    blockentity.ToTreeAttributes(tree);
                                    // The state is rewritten only when the serialized tree has a
                                    // foliageState key; without it the fruit below still drops but
                                    // the state is left as it was.
                                    if (tree.HasAttribute("foliageState"))
                                    {
                                        tree.SetInt("foliageState", (int)EnumFoliageState.Plain);
                                        tree.SetBool("harvested", true);
                                        blockentity.FromTreeAttributes(tree, byEntity.World);
                                        blockentity.MarkDirty(true);
                                    }

                                    // The fruit stacks live on the branch block, not on this part.
                                    // The branch code comes from the part's branchBlock attribute
                                    // and is resolved in the part's own code domain, then the
                                    // entry for this part's TreeType is used.
                                    AssetLocation assetlocation = AssetLocation.Create(blockentity.Block.Attributes["branchBlock"].AsString(), blockentity.Block.Code.Domain);
                                    BlockFruitTreeBranch blockFruitTreeBranch = player.World.GetBlock(assetlocation) as BlockFruitTreeBranch;

                                    foreach (BlockDropItemStack drop in blockFruitTreeBranch.TypeProps[blockentity.TreeType].FruitStacks)
                                    {
                                        // Each drop entry is rolled with a quantity multiplier of
                                        // 1, and a null result means the roll gave nothing.
                                        ItemStack stack = drop.GetNextItemStack(1f);
                                        if (stack != null)
                                        {
                                            // Fruit goes straight into the caster's inventory;
                                            // only a stack that does not fit is spawned as an
                                            // item, at the targeted block rather than at the fruit
                                            // tree part.
                                            if (!player.Player.InventoryManager.TryGiveItemstack(stack, true))
                                            {
                                                player.World.SpawnItemEntity(stack, finalpos);
                                            }
                                            // LastDrop ends the loop after this entry, but only
                                            // when the entry produced a stack, because the check
                                            // sits inside the null test.
                                            if (drop.LastDrop)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // Marked dirty again after the drops, so the part is resent
                                    // even when the foliageState rewrite above was skipped.
                                    blockentity.MarkDirty(true);
                                }
                                
                            }
                        }

                        // Sent for every fruit tree part in the box, ripe or not and whether or
                        // not access was granted.
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z), 2.0f, Id);
                    }
                    else if (block.Code.Path.Contains("-normal-") && block is BlockReeds)
                    {
                        // The drop is picked from markers in the code path: cattail tops by
                        // default and for cooper's reed, papyrus tops for papyrus, thatch for
                        // tule, dry grass for brown sedge. If several markers match, the last one
                        // tested wins.
                        ItemStack dropitemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:cattailtops")));
                        if (block.Code.Path.Contains("-coopersreed-"))
                        {
                            dropitemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:cattailtops")));
                        }
                        if (block.Code.Path.Contains("-papyrus-"))
                        {
                            dropitemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:papyrustops")));
                        }
                        if (block.Code.Path.Contains("-tule-"))
                        {
                            dropitemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:thatch")));
                        }
                        if (block.Code.Path.Contains("-brownsedge-"))
                        {
                            dropitemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:drygrass")));
                        }
                        // The replacement is the same reed code with its state variant set to
                        // harvested; it is looked up on both sides, though only the server uses
                        // it.
                        Block newblock = player.Api.World.BlockAccessor.GetBlock(new AssetLocation(block.CodeWithVariant("state", "harvested")));
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            // The helper spawns the drop and swaps in the harvested block, so the
                            // reed is replaced in place rather than broken.
                            RunSpellTransmuteAbilitySetBlockReedsToItemStackAndSendPacket(player.Api.World, new BlockPos(x, y, z), dropitemstack, newblock);
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z), 2.0f, Id);
                    }
                    else if (block is BlockPlant && block.HasBehavior<BlockBehaviorCuttableTallGrass>())
                    {
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            // Drops come from the block's own GetDrops for this player at full
                            // quantity. Every stack spawns above the targeted block with zero
                            // velocity, not at the grass block itself.
                            ItemStack[] drops = block.GetDrops(player.World, new BlockPos(x, y, z), player.Player, 1f);
                            foreach (ItemStack stack in drops)
                            {
                                player.World.SpawnItemEntity(stack, new Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5, finalpos.Z + 0.5f), new Vec3d(0, 0, 0));
                            }
                            // Rand.Next(1, 3) returns 1 or 2, so the extra dry grass drops on a 1,
                            // about half the time.
                            int dryingrasschance = player.World.Rand.Next(1, 3);
                            if (dryingrasschance <= 1)
                            {
                                ItemStack dropitemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:drygrass")));
                                player.World.SpawnItemEntity(dropitemstack, new Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5, finalpos.Z + 0.5f), new Vec3d(0, 0, 0));
                            }

                            // Rolled for every grass block but only used while candropseed is
                            // true; a value from 1 to 100 that passes at 5 or less gives a 5% seed
                            // chance.
                            int cropseedchance = player.World.Rand.Next(1, 101);
                            if (candropseed)
                            {
                                if (cropseedchance <= 5)
                                {
                                    // Next(0, 17) yields 0 to 16, one value for each case below.
                                    int seedindex = player.World.Rand.Next(0, 17);
                                    string cropname = "carrot";
                                    switch (seedindex)
                                    {
                                        case 0:
                                            cropname = "carrot";
                                            break;
                                        case 1:
                                            cropname = "flax";
                                            break;
                                        case 2:
                                            cropname = "onion";
                                            break;
                                        case 3:
                                            cropname = "spelt";
                                            break;
                                        case 4:
                                            cropname = "turnip";
                                            break;
                                        case 5:
                                            cropname = "parsnip";
                                            break;
                                        case 6:
                                            cropname = "rice";
                                            break;
                                        case 7:
                                            cropname = "rye";
                                            break;
                                        case 8:
                                            cropname = "soybean";
                                            break;
                                        case 9:
                                            cropname = "cabbage";
                                            break;
                                        case 10:
                                            cropname = "pumpkin";
                                            break;
                                        case 11:
                                            cropname = "pineapple";
                                            break;
                                        case 12:
                                            cropname = "cassava";
                                            break;
                                        case 13:
                                            cropname = "amaranth";
                                            break;
                                        case 14:
                                            cropname = "peanut";
                                            break;
                                        case 15:
                                            cropname = "sunflower";
                                            break;
                                        case 16:
                                            cropname = "bellpepper";
                                            break;
                                        default:
                                            break;
                                    }
                                    // The item code is game:seeds- plus the crop name, so index 2
                                    // gives game:seeds-onion.
                                    ItemStack dropitemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:seeds-" + cropname)));
                                    player.World.SpawnItemEntity(dropitemstack, new Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5, finalpos.Z + 0.5f), new Vec3d(0, 0, 0));
                                }
                                // Cleared whether or not the seed roll passed, so there is at most
                                // one seed roll per cast.
                                candropseed = false;
                            }


                            if (player.World.Side == EnumAppSide.Server)
                            {
                                ModSystemWorldMagic modworldmagic = player.Api.ModLoader.GetModSystem<ModSystemWorldMagic>();

                                // Uncut grass becomes its eaten variant, built from the first and
                                // last code parts; a code a-b-c becomes game:a-eaten-c. Grass that
                                // is already eaten gets block id 0 instead.
                                Block newblock = player.World.BlockAccessor.GetBlock(new AssetLocation("game:" + block.FirstCodePart() + "-eaten-" + block.LastCodePart()));
                                if (block.Code.Path.Contains("-eaten-"))
                                {
                                    newblock = player.World.BlockAccessor.GetBlock(0);
                                }
                                // The swap is done through the shared world-magic mod system
                                // rather than the local caching accessor.
                                modworldmagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(player.World, new BlockPos(x, y, z), newblock);
                            }
                            // Already eaten grass is also broken through the caching accessor with
                            // a drop multiplier of 1, after the swap to block id 0 above.
                            if (block.Code.Path.Contains("-eaten-"))
                            {
                                blockaccessor.BreakBlock(new BlockPos(x, y, z), player.Player, 1f);
                                blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));
                            }
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z), 2.0f, Id);
                    }
                    else if (block is BlockCrop)
                    {
                        //harvest crops normally and drop items
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            
                            ItemStack[] drops = block.GetDrops(player.World, new BlockPos(x, y, z), player.Player, 1f);
                            foreach (ItemStack stack in drops)
                            {
                                player.World.SpawnItemEntity(stack, new Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5, finalpos.Z + 0.5f), new Vec3d(0, 0, 0));

                            }
                            // The drops were already spawned above the target, so the crop is
                            // broken with a drop multiplier of 0 and does not produce them a
                            // second time.
                            blockaccessor.BreakBlock(new BlockPos(x, y, z), player.Player, 0f);
                            blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z), 2.0f, Id);
                    }
                    else if (block is BlockPlant)
                    {
                        // Any other plant goes to ConsumeOnePortion with a spawn point half a
                        // block in and one and a half blocks above the targeted block.
                        ConsumeOnePortion(player.World, block, new(finalpos.X+0.5f, finalpos.Y + 1.5, finalpos.Z + 0.5f), new BlockPos(x, y, z), player);
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z), 2.0f, Id);
                    }
                });

                // The success sound plays once, on the server only, at the target after the whole
                // box is processed.
                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, finalpos.X, finalpos.Y, finalpos.Z, null, true, 16, 1f);
                }

                // The target is traced again for the completion sphere; if it no longer resolves,
                // no completion particles appear.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d particlepos = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int r = 0;
                    int g = 0;
                    int b = 0;
                    int a = 220;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 300, false, particlepos, r, g, b, a, 5, 150, 5, 35, 2.75f);
                }

                // Mana is charged once per completed cast, after the effects, however many blocks
                // were harvested, including none.
                ConsumeManaForSpell(player, Id, isspellscrollIn);

            }
        }

        /// <summary>
        /// Cancelling is always accepted; the world is only changed in OnCastStop, so a cancelled
        /// cast has nothing to undo.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Used by the reed branch. It shows a 3-second transmutation effect and spawns the stack
        /// at the block's minimum corner. It then sets the new block by id and marks the position
        /// dirty.
        /// </summary>
        public void RunSpellTransmuteAbilitySetBlockReedsToItemStackAndSendPacket(IWorldAccessor worldIn, BlockPos blockposIn, ItemStack stackIn, Block newblockIn)
        {
            RunSpellEffectBlockPos(worldIn, blockposIn, 3.0f, EParticleSpellEffects.transmutation.ToString());
            worldIn.SpawnItemEntity(stackIn, blockposIn.ToVec3d());
            worldIn.BlockAccessor.SetBlock(newblockIn.Id, blockposIn);
            worldIn.BlockAccessor.MarkBlockDirty(blockposIn);
        }



        /// <summary>
        /// Spawns a dummy effect entity that carries the effect name in a watched attribute. It is
        /// centred on the block in X and Z but sits at the block's base Y. ServerPos is copied from
        /// Pos before spawning so both agree, and the created entity must be an
        /// EntityDummySpellEffectsRM for the TimeToLive cast to succeed.
        /// </summary>
        private void RunSpellEffectBlockPos(IWorldAccessor worldIn, BlockPos blockposIn, float timetoliveIn, string attributeIn)
        {
            EntityProperties type = worldIn.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            Entity dummy = worldIn.ClassRegistry.CreateEntity(type);
            Vec3d pos = new(blockposIn.X + 0.5, blockposIn.Y, blockposIn.Z + 0.5);
            dummy.Pos.SetPos(pos);
            dummy.ServerPos.SetFrom(dummy.Pos);
            dummy.World = worldIn;
            ((EntityDummySpellEffectsRM)dummy).TimeToLive = timetoliveIn;
            dummy.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", attributeIn);
            worldIn.SpawnEntity(dummy);
        }
    }

    
}
