/*
 * Harvests plants in a 3x3x3 block volume around the block the caster's ray trace selects, as a
 * dark-essence tier-1 spell. While casting, OnCastStep draws a selection sphere of particles on
 * the traced block. On stop, OnCastStop walks the volume with a caching block accessor and handles
 * each block by type: ripe fruit-tree foliage, normal-state reeds, cuttable tall grass, crops,
 * then any other plant. Each branch checks for the server side and claim access before it changes
 * the world. After the walk it plays the completion sound, spawns completion particles and charges
 * mana.
 */
using dravolor.src.client.particles.spells;
using dravolor.src.common.blocks.mutable;
using dravolor.src.common.entity;
using dravolor.src.common.entity.attributes;
using dravolor.src.helpers;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using dravolor.src.system.registries;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.ServerMods.NoObf;

namespace dravolor.src.system.spells.researched.tier1.general
{
    /// <summary>
    /// Each instance carries fixed stats read from the spell config, and the cast hooks below act
    /// on whatever block the player's ray trace reaches within Range.
    /// </summary>
    public class Reap1 : SpellBase
    {
        /// <summary>
        /// The success sound path is built from the lowercased school name, so the general school
        /// resolves to "dravolor:sounds/effects/castcomplete-general.ogg".
        /// </summary>
        public Reap1 () : base(system.enums.spells.ESpellNames.reap1.ToString())
        {
            Tier = 1;
            EssenceType = dravolor.src.system.enums.spells.ESpellEssenceType.dark.ToString();
            School = dravolor.src.system.enums.spells.ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.REAP1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.REAP1_BASE_CASTTIME;
            Range = DravoLor.configSpell.REAP1_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");

        }

        /// <summary>
        /// Does no setup here; the preview work happens in OnCastStep and the harvest in
        /// OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Draws only the preview, and only for a player caster whose trace hits a block; it
        /// returns false on every step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                //client effects
                EntityPlayer player = byEntity as EntityPlayer;
                // The trace is run once for the null check and again for the position, so both
                // calls must hit for the ring to appear.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d posfinal = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int colorringred = 0;
                    int colorringgreen = 0;
                    int colorringblue = 0;
                    int colorringalpha = 220;
                    // The ring colour is black (0, 0, 0) at alpha 220.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 30, false, posfinal.AsBlockPos, colorringred, colorringgreen, colorringblue, colorringalpha, 5, 150, 5, 35, 1.75F);
                }
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            //server side
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = byEntity as EntityPlayer;
                // Declared outside the walk lambda so the closure shares one flag across all 27
                // blocks; it limits the seed roll to the first tall-grass block that passes the
                // claim check in a cast.
                bool candropseed = true;
                BlockPos finalpos = RayTraceDestinationSelectedBlockPosition(player, Range);
                // With no block in range the method returns before any sound, particles or mana
                // cost.
                if (finalpos == null)
                {
                    return;
                }
                ICachingBlockAccessor blockaccessor = player.World.GetCachingBlockAccessor(false, false);
                //The below positions span a 3x3x3 area around the selected position
                BlockPos centerpos = finalpos.AddCopy(-1, -1, -1);
                // centerpos is actually the minimum corner: for a target at (10, 64, 20) the walk
                // covers (9, 63, 19) through (11, 65, 21), which is 27 blocks.
                BlockPos lastpos = finalpos.AddCopy(1, 1, 1);
                // Begin resets the caching accessor's cache and has to come before WalkBlocks.
                blockaccessor.Begin();
                // Called once per block with its coordinates; the if/else chain is tested in
                // order, so the first matching branch wins and the final BlockPlant branch only
                // gets plants that none of the earlier checks matched.
                blockaccessor.WalkBlocks(centerpos, lastpos, (block, x, y, z) => {
                    if (block is BlockFruitTreePart)
                    {
                        // World changes happen only on the server and only where the caster may
                        // build or break; the effect packet below is sent for every fruit-tree
                        // part, harvested or not.
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z, 0), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            if (byEntity.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) is BlockEntityFruitTreePart befp)
                            {
                                // Only ripe foliage is reaped; other states fall through to the
                                // effect packet alone.
                                if (befp.FoliageState == EnumFoliageState.Ripe)
                                {
                                    TreeAttribute sapList = new TreeAttribute();
                                    // The block entity's state is round-tripped through its own
                                    // serialization: the tree is written, edited, then read back.
                                    befp.ToTreeAttributes(sapList);

                                    // The edit is applied only when the serialized tree carries a
                                    // "foliageState" key.
                                    if (sapList.HasAttribute("foliageState"))
                                    {
                                        //send the packet so the block disappears on reap
                                        sapList.SetInt("foliageState", 1);
                                        sapList.SetBool("harvested", true);
                                        befp.FromTreeAttributes(sapList, byEntity.World);
                                        // MarkDirty(true) pushes the changed block entity state
                                        // out so clients see the reaped foliage.
                                        befp.MarkDirty(true, null);
                                    }

                                    // The fruit table lives on the parent branch block, whose code
                                    // comes from the part's "branchBlock" attribute resolved in
                                    // the part's own code domain; TypeProps is indexed by this
                                    // tree's type.
                                    BlockFruitTreeBranch parentbranch = player.World.GetBlock(AssetLocation.Create(befp.Block.Attributes["branchBlock"].AsString(), befp.Block.Code.Domain)) as BlockFruitTreeBranch;
                                    BlockFruitTreeBranchesProps props = parentbranch.TypeProps[befp.TreeType];

                                    //give the item to the player, with a fallback it drops them from the sky, location can be far for some reason so keeping it
                                    foreach (BlockDropItemStack drop in props.FruitStacks)
                                    {
                                        // A null result yields nothing for this entry and also
                                        // skips the LastDrop check.
                                        ItemStack stack = drop.GetNextItemStack();
                                        if (stack != null)
                                        {
                                            // Fruit goes into the inventory first; anything that
                                            // does not fit drops at the targeted center block
                                            // rather than at this tree part.
                                            if (!player.Player.InventoryManager.TryGiveItemstack(stack, true))
                                            {
                                                player.World.SpawnItemEntity(stack, finalpos, null);
                                            }
                                            // Once an entry marked LastDrop has produced a stack,
                                            // the remaining entries are not rolled.
                                            if (drop.LastDrop) { break; }
                                        }
                                    }
                                    befp.MarkDirty(true, null);
                                }

                            }

                        }
                    RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0), 2f, Id);
                    }
                    else if (block.Code.Path.Contains("-normal-") && block is BlockReeds)
                     {
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z, 0), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            // Cattail tops are the default; each later path check overwrites the
                            // stack if it matches, so a "-papyrus-" block yields papyrus tops and
                            // a "-brownsedge-" one yields dry grass.
                            ItemStack stack = new ItemStack(player.World.GetItem(new AssetLocation("game:cattailtops")), 1);
                            if (block.Code.Path.Contains("-coopersreed-"))
                            {
                                stack = new ItemStack(player.World.GetItem(new AssetLocation("game:cattailtops")), 1);
                            }
                            if (block.Code.Path.Contains("-papyrus-"))
                            {
                                stack = new ItemStack(player.World.GetItem(new AssetLocation("game:papyrustops")), 1);
                            }
                            if (block.Code.Path.Contains("-tule-"))
                            {
                                stack = new ItemStack(player.World.GetItem(new AssetLocation("game:thatch")), 1);
                            }
                            if (block.Code.Path.Contains("-brownsedge-"))
                            {
                                stack = new ItemStack(player.World.GetItem(new AssetLocation("game:drygrass")), 1);
                            }
                            // The replacement block is the same reed with its "state" variant set
                            // to "harvested".
                            Block harvestedblocktocopy = player.Api.World.BlockAccessor.GetBlock(new AssetLocation(block.CodeWithVariant("state", "harvested")));
                            // Spawns the item, swaps in the harvested variant and plays the
                            // transmutation effect at this position.
                            RunSpellTransmuteAbilitySetBlockReedsToItemStackAndSendPacket(player.Api.World, new BlockPos(x, y, z, 0), stack, harvestedblocktocopy);
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0), 2f, Id);
                     }
                    //plants (grass and cuttable tall grass)
                    else if (block is BlockPlant && (block.HasBehavior<BlockBehaviorCuttableTallGrass>()))
                    {
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z, 0), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            // All drops are spawned at rest half a block above the targeted
                            // center, not at the grass block itself, so they collect in one spot.
                            ItemStack[] list = block.GetDrops(player.World, new BlockPos(x, y, z, 0), player.Player);
                            foreach (ItemStack stack in list)
                            {
                                player.World.SpawnItemEntity(stack, new Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5f, finalpos.Z + 0.5f), new Vec3d(0, 0, 0));
                            }
                            // Next(1, 3) returns 1 or 2, so the extra dry grass drops with a 50%
                            // chance.
                            int grassorroot = player.World.Rand.Next(1, 3);
                            if (grassorroot <= 1)
                            {
                                ItemStack stack = new ItemStack(player.World.GetItem(new AssetLocation("game:drygrass")), 1);
                                player.World.SpawnItemEntity(stack, new Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5f, finalpos.Z + 0.5f), new Vec3d(0, 0, 0));
                            }
                            // Next(1, 101) returns 1 to 100 and the test below is <= 5, giving a
                            // 5% seed chance; the number is rolled for every grass block even
                            // after the flag is cleared.
                            int seedchance = player.World.Rand.Next(1, 101);
                            if (candropseed == true)
                            {
                                if (seedchance <= 5)
                                {
                                    // Next(0, 17) returns 0 to 16, matching the 17 cases, so each
                                    // seed type has a 1 in 17 chance.
                                    int randomseed = player.World.Rand.Next(0, 17);
                                    string seedname = "carrot";
                                    switch (randomseed)
                                    {
                                        case 0:
                                            seedname = "carrot";
                                            break;
                                        case 1:
                                            seedname = "flax";
                                            break;
                                        case 2:
                                            seedname = "onion";
                                            break;
                                        case 3:
                                            seedname = "spelt";
                                            break;
                                        case 4:
                                            seedname = "turnip";
                                            break;
                                        case 5:
                                            seedname = "parsnip";
                                            break;
                                        case 6:
                                            seedname = "rice";
                                            break;
                                        case 7:
                                            seedname = "rye";
                                            break;
                                        case 8:
                                            seedname = "soybean";
                                            break;
                                        case 9:
                                            seedname = "cabbage";
                                            break;
                                        case 10:
                                            seedname = "pumpkin";
                                            break;
                                        case 11:
                                            seedname = "pineapple";
                                            break;
                                        case 12:
                                            seedname = "cassava";
                                            break;
                                        case 13:
                                            seedname = "amaranth";
                                            break;
                                        case 14:
                                            seedname = "peanut";
                                            break;
                                        case 15:
                                            seedname = "sunflower";
                                            break;
                                        case 16:
                                            seedname = "bellpepper";
                                            break;
                                    }
                                    // The item code is "game:seeds-" plus the chosen name, such as
                                    // "game:seeds-rye".
                                    ItemStack stack = new ItemStack(player.World.GetItem(new AssetLocation("game:seeds-" + seedname)), 1);
                                    player.World.SpawnItemEntity(stack, new Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5f, finalpos.Z + 0.5f), new Vec3d(0, 0, 0));
                                }
                                // Cleared whether or not the 5% roll succeeded, so later grass
                                // blocks in this cast get no seed roll.
                                candropseed = false;
                            }
                            if (player.World.Side.IsServer())
                            {
                                ModSystemWorldMagic modSystemWorldMagic = player.Api.ModLoader.GetModSystem<ModSystemWorldMagic>();
                                //convert to air
                                Block setblock = player.World.BlockAccessor.GetBlock(new AssetLocation("game:" + block.FirstCodePart() + "-eaten-" + block.LastCodePart()));
                                // A block that is already eaten is set to block id 0 instead.
                                if (block.Code.Path.Contains("-eaten-"))
                                {
                                    setblock = player.World.BlockAccessor.GetBlock(0);
                                }
                                modSystemWorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(player.World, new BlockPos(x, y, z, 0), setblock);
                            }
                            // An already eaten block is also broken through the caching accessor
                            // with a drop multiplier of 1, then marked dirty.
                            if (block.Code.Path.Contains("-eaten-"))
                            {
                                blockaccessor.BreakBlock(new BlockPos(x, y, z, 0), player.Player, 1);
                                blockaccessor.MarkBlockDirty(new BlockPos(x, y, z, 0), null);
                            }
                        }
                    RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0), 2f, Id);
                    }
                    //plants normal sized plants
                    else if (block is BlockCrop)
                    {
                        // Crops are tested before the final BlockPlant branch, so they get the
                        // drop-and-break path rather than ConsumeOnePortion.
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z, 0), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            ItemStack[] list = block.GetDrops(player.World, new BlockPos(x, y, z, 0), player.Player);
                            foreach (ItemStack stack in list)
                            {
                                player.World.SpawnItemEntity(stack, new Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5f, finalpos.Z + 0.5f), new Vec3d(0, 0, 0));
                            }
                            // Breaks with a drop multiplier of 0 so the only drops are the
                            // GetDrops stacks spawned above.
                            blockaccessor.BreakBlock(new BlockPos(x, y, z, 0), player.Player, 0);
                            blockaccessor.MarkBlockDirty(new BlockPos(x, y, z, 0), null);
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0), 2f, Id);
                    }
                    //plants tall plants
                    else if ((block is BlockPlant))
                    {
                        // Same server-side and claim-access gate as the other branches.
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z, 0), EnumBlockAccessFlags.BuildOrBreak))
                        {
                            // Drops are placed at the spot above the targeted center, while the
                            // block's own position is passed separately.
                            ConsumeOnePortion(player.World, block, new Vec3d(finalpos.X + 0.5f, finalpos.Y + 1.5f, finalpos.Z + 0.5f), new BlockPos(x, y, z, 0), player);
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0), 2f, Id);
                    }
                });
                // The sound plays on the server, at the targeted block rather than at the caster.
                if (byEntity.World.Side.IsServer())
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, finalpos.X, finalpos.Y, finalpos.Z, null, 1f, 16f);
                }
                // The trace is repeated after the walk, so the completion sphere appears only if a
                // block is still hit.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d posfinal = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int colorringred = 0;
                    int colorringgreen = 0;
                    int colorringblue = 0;
                    int colorringalpha = 220;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 200, false, posfinal, colorringred,
                        colorringgreen, colorringblue, colorringalpha, 5, 150, 5, 35, 1.75F);
                }
                // Reached only when the first trace found a block, so a miss costs no mana.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
        /// <summary>
        /// Plays a 3-second transmutation effect, spawns the stack at the block's integer corner,
        /// replaces the block with newblockIn by id and marks the position dirty.
        /// </summary>
        public void RunSpellTransmuteAbilitySetBlockReedsToItemStackAndSendPacket(IWorldAccessor worldIn, BlockPos blockposIn, ItemStack stackIn, Block newblockIn)
        {
            RunSpellEffectBlockPos(worldIn, blockposIn, 3f, EParticleSpellEffects.transmutation.ToString());
            //spawn item, set block to harvested so it works right, mark it as dirty
            worldIn.SpawnItemEntity(stackIn, blockposIn.ToVec3d());
            // A null newblockIn, from a missing harvested variant, would throw here, after the
            // item has already spawned.
            worldIn.BlockAccessor.SetBlock(newblockIn.Id, blockposIn);
            worldIn.BlockAccessor.MarkBlockDirty(blockposIn);
        }
        /// <summary>
        /// Spawns a short-lived effect entity at the horizontal center and bottom face of the
        /// block, and tells it which effect to show through a watched attribute.
        /// </summary>
        private void RunSpellEffectBlockPos(IWorldAccessor worldIn, BlockPos blockposIn, float timetoliveIn, string attributeIn)
        {
            EntityProperties type = worldIn.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            Entity entity = worldIn.ClassRegistry.CreateEntity(type);
            Vec3d position = new Vec3d(blockposIn.X + 0.5, blockposIn.Y, blockposIn.Z + 0.5);
            entity.Pos.SetPos(position);
            // ServerPos is copied from Pos before spawning so both start at the same place.
            entity.ServerPos.SetFrom(entity.Pos);
            entity.World = worldIn;
            ((EntityDummySpellEffectsRM)entity).TimeToLive = timetoliveIn;
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", attributeIn);
            worldIn.SpawnEntity(entity);
        }
    }
}
