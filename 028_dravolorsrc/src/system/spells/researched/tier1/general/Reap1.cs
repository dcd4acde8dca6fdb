/*
 * Harvests everything it can in a 3×3×3 cube centred on the block the caster aims at, once the
 * cast finishes. While casting, OnCastStep only draws a particle sphere on the aimed block.
 * OnCastStop ray traces again and walks the 27 blocks with a caching accessor. Each block is
 * sorted into fruit tree part, reed, cuttable tall grass, crop or other plant, checked in that
 * order. World changes and drops happen only on the server and only where the caster's claim
 * access allows building or breaking, while the per-block effect packet is sent for every matched
 * block; sound, completion particles and the mana charge follow the walk.
 */
using System;
using System.Runtime.CompilerServices;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Common.Entities;
using dravolor.src.system.modsystems;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.spells.researched.tier1.general
{
    public class Reap1 : SpellBase
    {
        /// <summary>
        /// Sets this up as a tier 1 dark-essence general-school spell. Mana cost, cast time and
        /// range come from the spell config, and the completion sound path is built from the
        /// lowercased school name, so general gives castcomplete-general.ogg.
        /// </summary>
        public Reap1() : base(ESpellNames.reap1.ToString())
        {
            this.Tier = 1;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.general.ToString();
            this.ManaCost = DravoLor.configSpell.REAP1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.REAP1_BASE_CASTTIME;
            this.Range = DravoLor.configSpell.REAP1_BASE_RANGE;
            this.MoveWhileCasting = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Called repeatedly while the cast is held and only spawns the targeting particle sphere
        /// on the aimed block. It changes nothing in the world and always returns false.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if( byEntity is EntityPlayer)
            {
                var player = (EntityPlayer)byEntity;
                // A default BlockPos means the ray hit no block within Range, and then no
                // particles are drawn.
                if(this.RayTraceDestinationSelectedBlockPosition(player, Range) != default(BlockPos))
                {
                    var finalpos = this.RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    var alpha = 0;
                    var beta = 0;
                    var gamma = 0;
                    var delta = 220;
                    TrySpawnParticlesBlockPosSelectionSphere(player, 30, false, finalpos.AsBlockPos, alpha, beta, gamma, delta, 5, 150, 5, 35, 1.75f);
                }
            }
            return false;
        }

        /// <summary>
        /// Performs the harvest when the cast completes. Drops from grass, crops and plants are
        /// spawned at finalpos offset by (0.5, 1.5, 0.5), not at the block they came from: aiming
        /// at (10, 4, 20) puts every such drop at (10.5, 5.5, 20.5).
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if ( byEntity is EntityPlayer)
            {
                var player = (EntityPlayer)byEntity;
                // Shared across the whole walk and cleared after the first tall grass block is
                // handled, so at most one seed roll happens per cast, however much grass is in the
                // cube.
                var candropseed = true;
                var finalpos = this.RayTraceDestinationSelectedBlockPosition(player, Range);
                // Caching accessor used for the walk and for breaking crops and eaten grass. Begin
                // must be called on it before WalkBlocks.
                var blockaccessor = player.World.GetCachingBlockAccessor(false, false);
                // Corners of the cube, one block out on each axis from the target. Aiming at (10,
                // 4, 20) walks x 9 to 11, y 3 to 5 and z 19 to 21, which is 27 blocks in total.
                var blockposA = finalpos.AddCopy(-1, -1, -1);
                var blockposB = finalpos.AddCopy(1, 1, 1);
                blockaccessor.Begin();
                blockaccessor.WalkBlocks(blockposA, blockposB, (block, X, Y, Z) =>
                {
                    // Fruit tree part: only a ripe one is harvested. Its fruit goes into the
                    // caster's inventory, and any stack that does not fit is dropped at the target
                    // instead.
                    if(block is BlockFruitTreePart)
                    {
                        if(byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(X, Y, Z, player.Pos.Dimension), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            var blockEntity = byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(X, Y, Z, player.Pos.Dimension)) as BlockEntityFruitTreePart;
                            if(blockEntity != null)
                            {
                                if(blockEntity.FoliageState == EnumFoliageState.Ripe)
                                {
                                    // The block entity's state is changed by serialising it to a
                                    // tree, overwriting foliageState with 1 and setting harvested,
                                    // then loading the tree back into the same entity. If the
                                    // serialised tree has no foliageState key, the overwrite is
                                    // skipped but fruit is still given.
                                    var treeAttribute = new TreeAttribute();
                                    blockEntity.ToTreeAttributes(treeAttribute);
                                    if(treeAttribute.HasAttribute("foliageState"))
                                    {
                                        treeAttribute.SetInt("foliageState", 1);
                                        treeAttribute.SetBool("harvested", value: true);
                                        blockEntity.FromTreeAttributes(treeAttribute, byEntity.World);
                                        blockEntity.MarkDirty(true);
                                    }

                                    // Fruit drops are defined on the branch block, not on this
                                    // part. The branch code comes from the part's branchBlock
                                    // attribute, resolved in the part's own domain, and the tree
                                    // type picks the entry in the branch's TypeProps.
                                    var assetLocation = AssetLocation.Create(blockEntity.Block.Attributes["branchBlock"].AsString(), blockEntity.Block.Code.Domain);
                                    var blockFruitTreeBranch = player.World.GetBlock(assetLocation) as BlockFruitTreeBranch;
                                    // Each drop entry rolls its own stack, and a null roll skips
                                    // that entry. A non-null roll from an entry flagged LastDrop
                                    // ends the loop, so later entries are not rolled.
                                    foreach(var blockDropItemStack in blockFruitTreeBranch.TypeProps[blockEntity.TreeType].FruitStacks)
                                    {
                                        var stack = blockDropItemStack.GetNextItemStack();
                                        if(stack != null)
                                        {
                                            // TryGiveItemstack returns false when the stack does
                                            // not fit. The leftover is then spawned at finalpos,
                                            // the aimed block's corner, without the offset used by
                                            // the other branches.
                                            if(!player.Player.InventoryManager.TryGiveItemstack(stack, true))
                                            {
                                                player.World.SpawnItemEntity(stack, finalpos);
                                            }
                                            if(blockDropItemStack.LastDrop)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    blockEntity.MarkDirty(true);
                                }
                            }
                        }
                        // Sent for every fruit tree part in the cube on both sides, including
                        // unripe parts and those the claim check rejected.
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(X, Y, Z, player.Pos.Dimension), 2f, this.Id);
                    }
                    else if(block.Code.Path.Contains("-normal-") && block is BlockReeds)
                    {
                        // Reeds: only blocks whose code contains -normal- reach this branch. The
                        // item dropped depends on the species substring in the code and defaults
                        // to cattail tops; for example, a papyrus reed yields papyrus tops and a
                        // tule reed yields thatch.
                        var stackIn = new ItemStack(player.World.GetItem(new AssetLocation("game:cattailtops")));
                        if(block.Code.Path.Contains("-coopersreed-")) stackIn = new ItemStack(player.World.GetItem(new AssetLocation("game:cattailtops")));
                        if(block.Code.Path.Contains("-papyrus-")) stackIn = new ItemStack(player.World.GetItem(new AssetLocation("game:papyrustops")));
                        if(block.Code.Path.Contains("-tule-")) stackIn = new ItemStack(player.World.GetItem(new AssetLocation("game:thatch")));
                        if(block.Code.Path.Contains("-brownsedge-")) stackIn = new ItemStack(player.World.GetItem(new AssetLocation("game:drygrass")));
                        // Resolves the same reed with its state variant set to harvested; this
                        // block replaces the reed. The lookup happens before the claim check, so
                        // it runs on both sides.
                        var newblock = player.Api.World.BlockAccessor.GetBlock(new AssetLocation(block.CodeWithVariant("state", "harvested")));
                        if(byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(X, Y, Z, player.Pos.Dimension), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            this.RunSpellTransmuteAbilitySetBlockReedsToItemStackAndSendPacket(player.Api.World, new BlockPos(X, Y, Z, player.Pos.Dimension), stackIn, newblock);
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(X, Y, Z, player.Pos.Dimension), 2f, this.Id);
                    }
                    else if(block is BlockPlant && block.HasBehavior<BlockBehaviorCuttableTallGrass>())
                    {
                        // Cuttable tall grass: this branch must come before the plain BlockPlant
                        // branch. Such grass is also a BlockPlant and would otherwise be handed to
                        // ConsumeOnePortion instead.
                        if(byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(X, Y, Z, player.Pos.Dimension), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            var items = block.GetDrops(player.World, new BlockPos(X, Y, Z, player.Pos.Dimension), player.Player);
                            var drop = 0;
                            var randnum = 0;
                            foreach(var item in items)
                            {
                                // Every drop from GetDrops is spawned with zero velocity at the
                                // shared drop point above the target.
                                player.World.SpawnItemEntity(item, new Vec3d(finalpos.X + .5f, finalpos.Y + 1.5f, finalpos.Z + .5f), new Vec3d(0, 0, 0));
                            }
                            // Next(1, 3) returns 1 or 2, so an extra dry grass drops for about
                            // half of the grass blocks.
                            drop = player.World.Rand.Next(1, 3);
                            if(drop <= 1)
                            {
                                var stack = new ItemStack(player.World.GetItem(new AssetLocation("game:drygrass")));
                                player.World.SpawnItemEntity(stack, new Vec3d(finalpos.X + .5f, finalpos.Y + 1.5f, finalpos.Z + .5f), new Vec3d(0, 0, 0));
                            }
                            // Rolled from 1 to 100, so a value of 5 or less gives a 5 percent seed
                            // chance. The roll only matters on the one grass block that still has
                            // candropseed set.
                            randnum = player.World.Rand.Next(1, 101);
                            if(candropseed)
                            {
                                if(randnum <= 5)
                                {
                                    // Next(0, 17) covers indexes 0 to 16, so each of the 17 seed
                                    // kinds is equally likely. The name is appended to
                                    // game:seeds-, so index 6 gives game:seeds-rice.
                                    var randseednum = player.World.Rand.Next(0, 17);
                                    var seedname = "carrot";
                                    switch(randseednum)
                                    {
                                        case 0: seedname = "carrot";
                                            break;
                                        case 1: seedname = "flax";
                                            break;
                                        case 2: seedname = "onion";
                                            break;
                                        case 3: seedname = "spelt";
                                            break;
                                        case 4: seedname = "turnip";
                                            break;
                                        case 5: seedname = "parsnip";
                                            break;
                                        case 6: seedname = "rice";
                                            break;
                                        case 7: seedname = "rye";
                                            break;
                                        case 8: seedname = "soybean";
                                            break;
                                        case 9: seedname = "cabbage";
                                            break;
                                        case 10: seedname = "pumpkin";
                                            break;
                                        case 11: seedname = "pineapple";
                                            break;
                                        case 12: seedname = "cassava";
                                            break;
                                        case 13: seedname = "amaranth";
                                            break;
                                        case 14: seedname = "peanut";
                                            break;
                                        case 15: seedname = "sunflower";
                                            break;
                                        case 16: seedname = "bellpepper";
                                            break;
                                    }
                                    var stack = new ItemStack(player.World.GetItem(new AssetLocation("game:seeds-" + seedname)));
                                    player.World.SpawnItemEntity(stack, new Vec3d(finalpos.X + .5f, finalpos.Y + 1.5f, finalpos.Z + .5f), new Vec3d(0, 0, 0));
                                }
                                candropseed = false;
                            }
                            if(byEntity.World.Side.IsServer())
                            {
                                var ModSysRituals = player.Api.ModLoader.GetModSystem<ModSystemRitualsRM>();
                                // Grass that is not yet eaten is swapped for its eaten variant,
                                // built from game:, the first code part, -eaten- and the last code
                                // part. For example, tallgrass-tall-free becomes
                                // game:tallgrass-eaten-free, and grass that is already eaten is
                                // replaced with block id 0 instead.
                                var blockremove = player.World.BlockAccessor.GetBlock(new AssetLocation("game:" + block.FirstCodePart() + "-eaten-" + block.LastCodePart(0)));
                                if(block.Code.Path.Contains("-eaten-")) blockremove = player.World.BlockAccessor.GetBlock(0);
                                ModSysRituals.RunSpellTransmuteAbilitySetBlockAndSendPacket(player.World, new BlockPos(X, Y, Z, player.Pos.Dimension), blockremove);
                            }
                            // Already eaten grass is also broken through the walk's caching
                            // accessor. As a result, a first cast leaves eaten grass and a second
                            // cast on it removes it.
                            if(block.Code.Path.Contains("-eaten-"))
                            {
                                blockaccessor.BreakBlock(new BlockPos(X, Y, Z, player.Pos.Dimension), player.Player);
                                blockaccessor.MarkBlockDirty(new BlockPos(X, Y, Z, player.Pos.Dimension));
                            }
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(X, Y, Z, player.Pos.Dimension), 2f, this.Id);
                    }
                    else if(block is BlockCrop)
                    {
                        // Crops: the block's drops are spawned above the target. The crop is then
                        // broken through the caching accessor, with no drops of its own, and its
                        // position marked dirty.
                        if(byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(X, Y, Z, player.Pos.Dimension), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            var items = block.GetDrops(player.World, new BlockPos(X, Y, Z, player.Pos.Dimension), player.Player);
                            foreach(var item in items)
                            {
                                player.World.SpawnItemEntity(item, new Vec3d(finalpos.X + .5f, finalpos.Y + 1.5f, finalpos.Z + .5f), new Vec3d(0, 0, 0));
                            }
                            blockaccessor.BreakBlock(new BlockPos(X, Y, Z, player.Pos.Dimension), player.Player, 0f);
                            blockaccessor.MarkBlockDirty(new BlockPos(X, Y, Z, player.Pos.Dimension));
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(X, Y, Z, player.Pos.Dimension), 2f, this.Id);
                    }
                    else if(block is BlockPlant)
                    {
                        // Any other plant is handed to ConsumeOnePortion with the same drop point
                        // used for grass and crops.
                        if(byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(X, Y, Z, player.Pos.Dimension), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            ConsumeOnePortion(player.World, block, new Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5f, finalpos.Z + .5f), new BlockPos(X, Y, Z, player.Pos.Dimension), player);
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(X, Y, Z, player.Pos.Dimension), 2f, this.Id);
                    }
                });
                if(byEntity.World.Side.IsServer())
                {
                    // The sound is played only from the server, at the aimed block's corner, and
                    // can be heard within 16 blocks.
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, finalpos.X, finalpos.Y, finalpos.Z, null, 1.0f, 16, 1.0f);
                }
                // The target is ray traced again rather than reusing finalpos. The completion
                // sphere is drawn only when that trace still hits a block.
                if(this.RayTraceDestinationSelectedBlockPosition(player, Range) != default(BlockPos))
                {
                    var finalpos2 = this.RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    var alpha = 0;
                    var beta = 0;
                    var gamma = 0;
                    var delta = 220;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 200, false, finalpos2, alpha, beta, gamma, delta, 5, 150, 5, 35, 1.75f);
                }
                // Mana is charged on every completed cast, after the walk, whether or not any
                // block in the cube was harvested.
                this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Cancelling needs no cleanup because nothing in the world changes before OnCastStop. It
        /// always returns true.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Spawns particles at the reed, drops the given stack at its block corner, then replaces
        /// the block with the harvested variant and marks it dirty. The walk calls this only on the
        /// server after the claim check passes.
        /// </summary>
        public void RunSpellTransmuteAbilitySetBlockReedsToItemStackAndSendPacket(IWorldAccessor worldIn, BlockPos blockposIn, ItemStack stackIn, Block newblockIn)
        {
            RMHelpers.RunBlockParticleSpawning(worldIn, blockposIn.X, blockposIn.Y, blockposIn.Z, EParticleSpellEffects.spellreap.ToString(), 3f);
            worldIn.SpawnItemEntity(stackIn, blockposIn.ToVec3d());
            worldIn.BlockAccessor.SetBlock(newblockIn.Id, blockposIn);
            worldIn.BlockAccessor.MarkBlockDirty(blockposIn);
        }
    }
}
