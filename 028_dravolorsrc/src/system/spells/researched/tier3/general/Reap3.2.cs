/*
 * Defines a tier-three dark spell that harvests plants around the block the caster is looking at.
 * During casting, each step ray-traces the target block and draws a particle sphere on it. On
 * release, the target is traced again and every block in a cube reaching three blocks out from it
 * is walked. Fruit-tree parts, reeds, tall grass, crops and other plants each get their own
 * branch. World changes happen only on the server and only where the caster's claim rights allow
 * BuildOrBreak, and mana is spent only when that release trace finds a block.
 */
using dravolor.src.common.entity;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.general
{
    public class Reap3 : SpellBase
    {
        /// <summary>
        /// Cost, cast time and range are read from the spell config when the spell is constructed,
        /// so the config must already be loaded. The success sound path is built from the
        /// lower-cased school, which here gives dravolor:sounds/effects/castcomplete-general.ogg.
        /// </summary>
        public Reap3() : base(ESpellNames.reap3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.REAP3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.REAP3_BASE_CASTTIME;
            Range = DravoLor.configSpell.REAP3_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(
            "dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Nothing is prepared on start, because the target is resolved again in every step and
        /// once more on stop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Preview only: it re-traces the targeted block each step and, if one is found, draws a
        /// black particle sphere with alpha 220 on it. Nothing in the world changes here, and the
        /// method always returns false.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                var blockSelection = RayTraceDestinationSelectedBlockPosition(player, Range);
                if (blockSelection != null)
                {
                    Vintagestory.API.MathTools.Vec3d selection1 = blockSelection.ToVec3d();
                    int r = 0;
                    int g = 0;
                    int b = 0;
                    int a = 220;
                    TrySpawnParticlesBlockPosSelectionSphere(player, 200, false, selection1.AsBlockPos, r, g, b, a, 5, 150, 5, 35, 3.75f);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true for every cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Performs the harvest on release. The target comes from a fresh ray trace rather than
        /// from blockSel, so it reflects where the caster looks at release time. Items from tall
        /// grass and crops are spawned at one point above the target block rather than at each
        /// plant, while fruit goes into the caster's inventory when it fits.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // This flag is captured by the walk callback and shared by all visited blocks. It
                // is cleared at the first tall-grass block, so at most one 5% seed roll can
                // succeed per cast.
                bool candropseed = true;
                var finalpos = RayTraceDestinationSelectedBlockPosition(player, Range);
                // With no target the cast ends with no world change, sound, particles or mana
                // cost.
                if (finalpos == null)
                {
                    return;
                }
                // The caching accessor is created and Begin is called before the walk, and the
                // walk below reads blocks through it.
                var blockaccessor = byEntity.World.GetCachingBlockAccessor(false, false);
                blockaccessor.Begin();
                // Walks from target minus 3 to target plus 3 on each axis. The else-if chain picks
                // exactly one branch per block, so order matters: the tall-grass test must come
                // before the plain BlockPlant test, because a tall-grass plant also matches
                // BlockPlant.
                blockaccessor.WalkBlocks(finalpos.AddCopy(-3, -3, -3), finalpos.AddCopy(3, 3, 3),
                (block, x, y, z) =>
                {

                    if (block is BlockFruitTreePart)
                    {
                        // This server-and-claim guard is repeated in every branch below. Where it
                        // fails, the branch skips all world edits but still sends the effect
                        // packet.
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            if (byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityFruitTreePart part)
                            {
                                // Parts whose foliage is not ripe are skipped, and only their
                                // effect packet is sent.
                                if (part.FoliageState == EnumFoliageState.Ripe)
                                {
                                    // The state is changed by round-tripping the block entity
                                    // through a TreeAttribute: serialize it, overwrite
                                    // foliageState with 1 and set harvested, load it back, then
                                    // mark it dirty so the change is synced. If the serialized
                                    // tree lacks foliageState nothing is rewritten, but fruit is
                                    // still handed out.
                                    TreeAttribute tree = new TreeAttribute();
                                    part.ToTreeAttributes(tree);
                                    if (tree.HasAttribute("foliageState"))
                                    {
                                        tree.SetInt("foliageState", 1);
                                        tree.SetBool("harvested", true);
                                        part.FromTreeAttributes(tree, byEntity.World);
                                        part.MarkDirty();
                                    }
                                    // Fruit stacks belong to the branch block named by this part's
                                    // branchBlock attribute, resolved in the part's own domain,
                                    // and are picked by the part's tree type.
                                    AssetLocation parentBranchCode = AssetLocation.Create(part.Block.Attributes["branchBlock"].AsString(), part.Block.Code.Domain);
                                    var parentBlock = player.World.GetBlock(parentBranchCode) as BlockFruitTreeBranch;
                                    // Each non-null stack goes to the caster's inventory, or drops
                                    // at the target position (not at the fruit part) if it does
                                    // not fit. The loop stops right after a stack flagged
                                    // LastDrop.
                                    foreach (var propsbranch in parentBlock.TypeProps[part.TreeType].FruitStacks)
                                    {
                                        var CheckStackNull = propsbranch.GetNextItemStack();
                                        if (CheckStackNull != null)
                                        {
                                            if (!player.Player.InventoryManager.TryGiveItemstack(CheckStackNull, true))
                                            {
                                                player.World.SpawnItemEntity(CheckStackNull, finalpos);
                                            }
                                            if (propsbranch.LastDrop)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    part.MarkDirty();
                                }
                            }
                        }
                        // The effect packet is sent for every matched block on either side and
                        // regardless of claims, so visuals can appear where nothing was harvested.
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z), 2, Id);
                    }
                    else if (block.Code.Path.Contains("-normal-") && block is BlockReeds)
                    {
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            // The drop defaults to cattail tops and is then overridden by the reed
                            // variant found in the block code. The checks are independent ifs, so
                            // if several substrings matched, the last one tested would win.
                            ItemStack itemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:cattailtops")), 1);
                            if (block.Code.Path.Contains("-coopersreed-"))
                            {
                                itemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:cattailtops")), 1);
                            }
                            if (block.Code.Path.Contains("-papyrus-"))
                            {
                                itemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:papyrustops")), 1);
                            }
                            if (block.Code.Path.Contains("-tule-"))
                            {
                                itemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:thatch")), 1);
                            }
                            if (block.Code.Path.Contains("-brownsedge-"))
                            {
                                itemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:drygrass")), 1);
                            }
                            // The reed is replaced by its state-harvested variant rather than
                            // removed. The helper below spawns the chosen item at the reed's block
                            // corner.
                            Block nextblocktocheck = byEntity.Api.World.BlockAccessor.GetBlock(new AssetLocation(block.CodeWithVariant("state", "harvested")));
                            RunSpellTransmuteAbilitySetBlockReedsToItemStackAndSendPacket(byEntity.Api.World, new BlockPos(x, y, z), itemstack, nextblocktocheck);
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z), 2, Id);
                    }
                    else if (block is BlockPlant && block.HasBehavior<BlockBehaviorCuttableTallGrass>())
                    {
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            // The block's normal drops are spawned together at 0.5, 1.5, 0.5 from
                            // the target's corner, that is above the target's center, with zero
                            // velocity.
                            ItemStack[] stacks1 = block.GetDrops(player.World, new BlockPos(x, y, z), player.Player);
                            foreach (ItemStack stack1 in stacks1)
                            {
                                player.World.SpawnItemEntity(stack1, new Vintagestory.API.MathTools.Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5f, finalpos.Z + 0.5f), new Vintagestory.API.MathTools.Vec3d(0, 0, 0));
                            }

                            // Next(1, 3) yields 1 or 2, so an extra dry grass drops with a 50%
                            // chance for each tall-grass block.
                            int rand2 = player.World.Rand.Next(1, 3);
                            if (rand2 <= 1)
                            {
                                ItemStack itemstackgd = new ItemStack(player.World.GetItem(new AssetLocation("game:drygrass")), 1);
                                player.World.SpawnItemEntity(itemstackgd, new Vintagestory.API.MathTools.Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5f, finalpos.Z + 0.5f), new Vintagestory.API.MathTools.Vec3d(0, 0, 0));
                            }

                            // Next(1, 101) yields 1 to 100, and a roll of 5 or less gives the 5%
                            // seed chance. The roll is still drawn for every tall-grass block
                            // after candropseed is cleared.
                            int rand8 = player.World.Rand.Next(1, 101);
                            if (candropseed == true)
                            {
                                if (rand8 <= 5)
                                {
                                    // Next(0, 17) yields 0 to 16, matching the 17 cases below, so
                                    // each seed type is equally likely. For example, a roll of 6
                                    // spawns game:seeds-rice.
                                    int rr = player.World.Rand.Next(0, 17);
                                    string seedtype = "carrot";
                                    switch (rr)
                                    {
                                        case 0:
                                            seedtype = "carrot";
                                            break;
                                        case 1:
                                            seedtype = "flax";
                                            break;
                                        case 2:
                                            seedtype = "onion";
                                            break;
                                        case 3:
                                            seedtype = "spelt";
                                            break;
                                        case 4:
                                            seedtype = "turnip";
                                            break;
                                        case 5:
                                            seedtype = "parsnip";
                                            break;
                                        case 6:
                                            seedtype = "rice";
                                            break;
                                        case 7:
                                            seedtype = "rye";
                                            break;
                                        case 8:
                                            seedtype = "soybean";
                                            break;
                                        case 9:
                                            seedtype = "cabbage";
                                            break;
                                        case 10:
                                            seedtype = "pumpkin";
                                            break;
                                        case 11:
                                            seedtype = "pineapple";
                                            break;
                                        case 12:
                                            seedtype = "cassava";
                                            break;
                                        case 13:
                                            seedtype = "amaranth";
                                            break;
                                        case 14:
                                            seedtype = "peanut";
                                            break;
                                        case 15:
                                            seedtype = "sunflower";
                                            break;
                                        case 16:
                                            seedtype = "bellpepper";
                                            break;
                                    }
                                    ItemStack itemstack = new ItemStack(player.World.GetItem(new AssetLocation("game:seeds-" + seedtype)), 1);
                                    player.World.SpawnItemEntity(itemstack, new Vintagestory.API.MathTools.Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5f, finalpos.Z + 0.5f), new Vintagestory.API.MathTools.Vec3d(0, 0, 0));
                                }
                                // Cleared whether or not a seed dropped, so later tall-grass
                                // blocks in this cast never roll for seeds.
                                candropseed = false;
                            }
                            if (byEntity.World.Side.IsServer())
                            {
                                ModSystemWorldMagic worldhelpers = byEntity.Api.ModLoader.GetModSystem<ModSystemWorldMagic>();
                                // Builds the eaten stage from the first and last code parts, so a
                                // code a-b-c asks for game:a-eaten-c. Grass already in the eaten
                                // stage is set to block id 0 instead and then broken through the
                                // caching accessor below, so one cast moves the grass to its eaten
                                // stage and a later cast clears it.
                                Block nextblock = byEntity.World.BlockAccessor.GetBlock(new AssetLocation("game:" + block.FirstCodePart() + "-eaten-" + block.LastCodePart()));
                                if (block.Code.Path.Contains("-eaten-"))
                                {
                                    nextblock = byEntity.World.BlockAccessor.GetBlock(0);
                                }
                                worldhelpers.RunSpellTransmuteAbilitySetBlockAndSendPacket(player.World, new BlockPos(x, y, z), nextblock);
                            }

                            if (block.Code.Path.Contains("-eaten-"))
                            {
                                blockaccessor.BreakBlock(new BlockPos(x, y, z), player.Player);
                                blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));
                            }
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z), 2, Id);
                    }
                    else if (block is BlockCrop)
                    {
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            // Drops are spawned by hand above the target, then the crop is broken
                            // with a drop multiplier of 0 so breaking it yields no second set of
                            // drops.
                            ItemStack[] stacks1 = block.GetDrops(player.World, new BlockPos(x, y, z), player.Player);
                            foreach (ItemStack stack1 in stacks1)
                            {
                                player.World.SpawnItemEntity(stack1, new Vintagestory.API.MathTools.Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5f, finalpos.Z + 0.5f), new Vintagestory.API.MathTools.Vec3d(0, 0, 0));
                            }
                            blockaccessor.BreakBlock(new BlockPos(x, y, z), player.Player, 0f);
                            blockaccessor.MarkBlockDirty(new BlockPos(x, y, z));
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z), 2, Id);
                    }
                    else if (block is BlockPlant)
                    {
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            // Every other plant is passed to ConsumeOnePortion, with the same
                            // spawn point above the target.
                            ConsumeOnePortion(player.World, block, new Vintagestory.API.MathTools.Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5f, finalpos.Z + 0.5f), new BlockPos(x, y, z), player);
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z), 2, Id);
                    }
                });

                // The sound plays once at the target after the whole walk, not once per block.
                if (byEntity.World.Side.IsServer())
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, finalpos.X, finalpos.Y, finalpos.Z, null, 1f, 16f, 1f);
                }

                // Completion particles use another ray trace. If it misses now, the particles are
                // skipped but mana is still spent.
                var blockSelection = RayTraceDestinationSelectedBlockPosition(player, Range);
                if (blockSelection != null)
                {
                    Vintagestory.API.MathTools.Vec3d selected = blockSelection.ToVec3d();
                    int r = 0;
                    int g = 0;
                    int b = 0;
                    int a = 220;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 400, false, selected, r, g, b, a, 5, 150, 5, 35, 3.75f);
                }
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }


        /// <summary>
        /// Used by the reed branch. It shows a 3-second transmutation effect, spawns the stack at
        /// the block's minimum corner, then swaps in newblockIn by id and marks the position dirty.
        /// newblockIn must be an actual block, since its Id is read.
        /// </summary>
        public void RunSpellTransmuteAbilitySetBlockReedsToItemStackAndSendPacket(IWorldAccessor worldIn, BlockPos blockposIn, ItemStack stackIn, Block newblockIn)
        {
            RunSpellEffectBlockPos(worldIn, blockposIn, 3, EParticleSpellEffects.transmutation.ToString());
            worldIn.SpawnItemEntity(stackIn, blockposIn.ToVec3d());
            worldIn.BlockAccessor.SetBlock(newblockIn.Id, blockposIn);
            worldIn.BlockAccessor.MarkBlockDirty(blockposIn);
        }

        /// <summary>
        /// Spawns a short-lived dummy entity that carries the visual effect. The entity is placed
        /// at the horizontal center and bottom of the block, its server position is copied from its
        /// position, and the effect name is stored in a watched attribute so it syncs. The created
        /// entity must be an EntityDummySpellEffectsRM, because the cast used to set TimeToLive
        /// requires it.
        /// </summary>
        private void RunSpellEffectBlockPos(IWorldAccessor worldIn, BlockPos blockposIn, float timetoliveIn, string attributeIn)
        {
            EntityProperties type = worldIn.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            Entity entity2 = worldIn.ClassRegistry.CreateEntity(type);
            var player = entity2;

            Vintagestory.API.MathTools.Vec3d vec3d = new Vintagestory.API.MathTools.Vec3d(blockposIn.X + 0.5, blockposIn.Y, blockposIn.Z + 0.5);
            player.Pos.SetPos(vec3d);
            player.ServerPos.SetFrom(player.Pos);

            player.World = worldIn;
            ((EntityDummySpellEffectsRM)player).TimeToLive = timetoliveIn;
            player.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", attributeIn);
            worldIn.SpawnEntity(player);
        }
    }
}
