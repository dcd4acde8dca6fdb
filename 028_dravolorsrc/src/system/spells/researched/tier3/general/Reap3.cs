/*
 * Implements a harvesting spell that acts on every block in a 7×7×7 cube centred on the block the
 * player targets, within the spell's range. While the cast is held, OnCastStep only previews that
 * target with particles. When the cast ends, OnCastStop walks the cube once and handles each block
 * by the first category it matches: fruit-tree part, reed, cuttable tall grass, crop, then any
 * other plant. Block changes and drops happen only on the server and only where the player's claim
 * rights allow building or breaking. A sound, completion particles and the mana charge follow the
 * walk, but only if a target was found.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.modsystems;

namespace dravolor.src.system.spells.researched.tier3.general
{
    /// <summary>
    /// Holds no state of its own: everything it needs comes from the SpellBase settings filled in
    /// by the constructor and from the ray trace repeated in each callback.
    /// </summary>
    public class Reap3 : SpellBase
    {
        // =============================
        // Identity and balance settings
        // =============================
        // – Tier: 3
        // – EssenceType: "dark"
        // – School: "general"
        // – ManaCost, CastTime, Range
        // – MoveWhileCasting: true
        // – RunParticlesCasting: castingdark

        public Reap3() : base(ESpellNames.reap3.ToString()) {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            // Mana cost, cast time and range are read from the spell config once, when the spell
            // is constructed, so later config changes do not reach an existing instance.
            ManaCost = DravoLor.configSpell.REAP3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.REAP3_BASE_CASTTIME;
            Range = DravoLor.configSpell.REAP3_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            // School was set just above, so the sound path here becomes
            // "dravolor:sounds/effects/castcomplete-general.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Nothing happens when the cast begins; preview belongs to OnCastStep and all effects to
        /// OnCastStop.
        /// </summary>
        public override void OnCastStart(
            ItemSlot itemslot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            bool firstEvent, 
            ref EnumHandHandling handling, 
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn)
        {
            //Nothing to see here
        }

        public override bool OnCastStep(
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn)
        {
            // Only players get the preview; any other caster falls through and the method still
            // returns false.
            if (byEntity as EntityPlayer is EntityPlayer playerin)
            {
                // Show destination point (ray trace)
                if (RayTraceDestinationSelectedBlockPosition(playerin, Range) != null)
                {
                    // The ray is traced a second time to get the position; 200 selection particles
                    // are spawned at that block.
                    Vec3d destRay = RayTraceDestinationSelectedBlockPosition(playerin, Range).ToVec3d();
                    int lightradius = 0;
                    int particlestartsize = 0;
                    int particleendsize = 0;
                    int maxlife = 220;
                    TrySpawnParticlesBlockPosSelectionSphere(playerin, 200, false, destRay.AsBlockPos, lightradius,
                        particlestartsize,
                        particleendsize,
                        maxlife,
                        5,
                        150,
                        5,
                        35,
                        3.75f
                        );
                }

            }

            // Always false, whether or not a block was targeted.
            return false;
        }

        public override void OnCastStop(
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn, 
            float durationleftafterlogoutIn, 
            bool applyAsInfiniteIn = false)
        {
            // Only players beyond this point
            if (byEntity as EntityPlayer is EntityPlayer playerin)
            {
                // Current destination
                BlockPos finalpos = RayTraceDestinationSelectedBlockPosition(playerin, Range);
                if (finalpos == null)
                {
                    // Without a target block the cast ends here, before the sound, the completion
                    // particles and ConsumeManaForSpell, so no mana is spent.
                    return;
                }
                //this value is so we know if a new seed from other plants should spawn
                bool candropseed = true;
                // Here, we harvest/eat BlockFruitTreePart (-fruit-active-) or BlockFruitTreeResting (-fruit-resting-normal-) they're the same class lol :)
                ICachingBlockAccessor blockaccessor = playerin.World.GetCachingBlockAccessor(false, false);
                // The offsets run from -3 to +3 on each axis, so the walk covers 7 × 7 × 7 = 343
                // positions; a target at (100, 64, 100) gives corners (97, 61, 97) and (103, 67,
                // 103).
                BlockPos fromBlockPos = finalpos.AddCopy(-3, -3, -3);
                BlockPos toBlockPos = finalpos.AddCopy(3, 3, 3);
                // Begin starts the caching accessor afresh for this cast; the BreakBlock and
                // MarkBlockDirty calls inside the walk also go through this accessor.
                blockaccessor.Begin();
                // Each branch below ends with return, so a block is handled by the first category
                // it matches. Tall grass must be tested before the plain BlockPlant branch, since
                // it is also a BlockPlant.
                blockaccessor.WalkBlocks(fromBlockPos, toBlockPos, delegate (Block block, int x, int y, int z) {
                    // Every fruit-tree part in the cube enters here; only ripe ones on the server
                    // with claim access are harvested.
                    if (block is BlockFruitTreePart)
                    {
                        // This server-and-claim test guards every branch; the client and blocks
                        // without BuildOrBreak access skip straight to the effect packet.
                        if ((byEntity.World.Side == EnumAppSide.Server) && (byEntity.World.Claims.TryAccess(playerin.Player, new BlockPos(x, y, z, playerin.Pos.Dimension), EnumBlockAccessFlags.BuildOrBreak)))
                        {
                            BlockEntity bfruittree = playerin.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, playerin.Pos.Dimension));
                            if (bfruittree is BlockEntityFruitTreePart bfruittreepart)
                            {
                                // Parts in any other foliage state produce no fruit and are left
                                // unchanged.
                                if (bfruittreepart.FoliageState == EnumFoliageState.Ripe)
                                {
                                    // The state is changed through a round trip: serialize the
                                    // block entity, overwrite "foliageState" with 1 and set
                                    // "harvested", then load the values back. The write is skipped
                                    // if the serialized data has no "foliageState" key.
                                    TreeAttribute partTree = new TreeAttribute();
                                    bfruittreepart.ToTreeAttributes(partTree);
                                    if (partTree.HasAttribute("foliageState"))
                                    {
                                        partTree.SetInt("foliageState", 1);
                                        partTree.SetBool("harvested", true);
                                        bfruittreepart.FromTreeAttributes(partTree, byEntity.World);
                                        bfruittreepart.MarkDirty(true);
                                    }
                                    // The fruit list lives on the branch block named by this
                                    // part's "branchBlock" attribute, in that block's domain.
                                    // TypeProps is keyed by this part's tree type. The attribute,
                                    // the branch block and the entry must all exist here.
                                    AssetLocation branchCode = AssetLocation.Create(bfruittreepart.Block.Attributes["branchBlock"].AsString(), bfruittreepart.Block.Code.Domain);
                                    BlockFruitTreeBranch blockTreeBranch = playerin.World.GetBlock(branchCode) as BlockFruitTreeBranch;
                                    BlockFruitTreeProperties properties = blockTreeBranch.TypeProps[bfruittreepart.TreeType];
                                    foreach (BlockDropItemStack dropstack in properties.FruitStacks)
                                    {
                                        // A drop stack may yield null, which is skipped. LastDrop
                                        // ends the list only after a stack that actually produced
                                        // an item.
                                        ItemStack outstack = dropstack.GetNextItemStack();
                                        if (outstack != null)
                                        {
                                            // Fruit goes straight into the caster's inventory.
                                            // Whatever does not fit is dropped at the targeted
                                            // block, not at the tree part.
                                            if (!playerin.Player.InventoryManager.TryGiveItemstack(outstack, true))
                                            {
                                                playerin.World.SpawnItemEntity(outstack, finalpos, null);
                                            }
                                            if (dropstack.LastDrop)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    bfruittreepart.MarkDirty(true);
                                }
                            }
                        }
                        // The effect packet is sent for every fruit-tree part found, whether or
                        // not it was ripe, on the server or within the claim.
                        RMHelpers.SendPacketSpellEffectBlockPos(playerin.World, new BlockPos(x, y, z, playerin.Pos.Dimension), 2, Id);
                        return;
                    }
                    // Only reed blocks whose code path contains "-normal-" are reaped; other
                    // states fall through to the later checks.
                    if (block.Code.Path.Contains("-normal-") && block is BlockReeds)
                    {
                        if ((byEntity.World.Side == EnumAppSide.Server) && (byEntity.World.Claims.TryAccess(playerin.Player, new BlockPos(x, y, z, playerin.Pos.Dimension), EnumBlockAccessFlags.BuildOrBreak)))
                        {
                        // Cattail tops are the default product. The checks below are independent
                        // ifs, so a path matching several of them gets the product of the last
                        // match.
                        ItemStack istackreeds = new ItemStack(playerin.World.GetItem(new AssetLocation("game:cattailtops")), 1);
                        if (block.Code.Path.Contains("-coopersreed-"))
                        {
                            istackreeds = new ItemStack(playerin.World.GetItem(new AssetLocation("game:cattailtops")), 1);
                        }
                        if (block.Code.Path.Contains("-papyrus-"))
                        {
                            istackreeds = new ItemStack(playerin.World.GetItem(new AssetLocation("game:papyrustops")), 1);
                        }
                        if (block.Code.Path.Contains("-tule-"))
                        {
                            istackreeds = new ItemStack(playerin.World.GetItem(new AssetLocation("game:thatch")), 1);
                        }
                        if (block.Code.Path.Contains("-brownsedge-"))
                        {
                            istackreeds = new ItemStack(playerin.World.GetItem(new AssetLocation("game:drygrass")), 1);
                        }
                        // The replacement is this same block with its "state" variant set to
                        // "harvested".
                        Block bproduct = playerin.Api.World.BlockAccessor.GetBlock(new AssetLocation(block.CodeWithVariant("state", "harvested")));
                        RunSpellTransmuteAbilitySetBlockReedsToItemStackAndSendPacket(playerin.Api.World, new BlockPos(x, y, z, playerin.Pos.Dimension), istackreeds, bproduct);
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(playerin.World, new BlockPos(x, y, z, playerin.Pos.Dimension), 2, Id);
                        return;
                    }
                    // Cuttable tall grass is cut into its normal drops, sometimes with bonus dry
                    // grass and at most one seed roll per cast.
                    if (block is BlockPlant && block.HasBehavior<BlockBehaviorCuttableTallGrass>())
                    {
                        if ((byEntity.World.Side == EnumAppSide.Server) && (byEntity.World.Claims.TryAccess(playerin.Player, new BlockPos(x, y, z, playerin.Pos.Dimension), EnumBlockAccessFlags.BuildOrBreak)))
                        {
                            // Drops are computed as if the caster broke the block. They are all
                            // spawned above the centre of the targeted block, at +0.5, +1.5, +0.5,
                            // with no velocity.
                            ItemStack[] outadrops = block.GetDrops(playerin.World, new BlockPos(x, y, z, playerin.Pos.Dimension), playerin.Player);
                            foreach (ItemStack istack in outadrops)
                            {
                                playerin.World.SpawnItemEntity(istack, new Vec3d(finalpos.X + 0.50f, finalpos.Y + 1.50f, finalpos.Z + 0.50f), new Vec3d(0, 0, 0));
                            }

                            // Next(1, 3) returns 1 or 2, so the bonus dry grass drops for about
                            // half of the grass blocks.
                            int generateChanceForResting = playerin.World.Rand.Next(1, 3);
                            if (generateChanceForResting <= 1)
                            {
                                ItemStack restingstack = new ItemStack(playerin.World.GetItem(new AssetLocation("game:drygrass")), 1);
                                playerin.World.SpawnItemEntity(restingstack, new Vec3d(finalpos.X + 0.50f, finalpos.Y + 1.50f, finalpos.Z + 0.50f), new Vec3d(0, 0, 0));
                            }
                            // Next(1, 101) returns 1 to 100, and the test below passes for 1 to 5,
                            // a 5% chance. The roll is still drawn once the seed chance has been
                            // spent.
                            int generateChanceForSeed = playerin.World.Rand.Next(1, 101);
                            // candropseed is shared by every call of this delegate within one
                            // cast, so only the first tall-grass block reached in walk order gets
                            // a seed roll.
                            if (candropseed)
                            {
                                if (generateChanceForSeed <= 5)
                                {
                                    // Next(0, 17) returns 0 to 16, and each value maps to exactly
                                    // one case below, so all 17 seeds are equally likely. The
                                    // carrot default is never left in place.
                                    int generateRandomSeed = playerin.World.Rand.Next(0, 17);
                                    //default is the carrot
                                    string tousestring = "carrot";
                                    switch (generateRandomSeed)
                                    {
                                        case 0:
                                            {
                                                tousestring = "carrot";
                                                break;
                                            }
                                        case 1:
                                            {
                                                tousestring = "flax";
                                                break;
                                            }
                                        case 2:
                                            {
                                                tousestring = "onion";
                                                break;
                                            }
                                        case 3:
                                            {
                                                tousestring = "spelt";
                                                break;
                                            }
                                        case 4:
                                            {
                                                tousestring = "turnip";
                                                break;
                                            }
                                        case 5:
                                            {
                                                tousestring = "parsnip";
                                                break;
                                            }
                                        case 6:
                                            {
                                                tousestring = "rice";
                                                break;
                                            }
                                        case 7:
                                            {
                                                tousestring = "rye";
                                                break;
                                            }
                                        case 8:
                                            {
                                                tousestring = "soybean";
                                                break;
                                            }
                                        case 9:
                                            {
                                                tousestring = "cabbage";
                                                break;
                                            }
                                        case 10:
                                            {
                                                tousestring = "pumpkin";
                                                break;
                                            }
                                        case 11:
                                            {
                                                tousestring = "pineapple";
                                                break;
                                            }
                                        case 12:
                                            {
                                                tousestring = "cassava";
                                                break;
                                            }
                                        case 13:
                                            {
                                                tousestring = "amaranth";
                                                break;
                                            }
                                        case 14:
                                            {
                                                tousestring = "peanut";
                                                break;
                                            }
                                        case 15:
                                            {
                                                tousestring = "sunflower";
                                                break;
                                            }
                                        case 16:
                                            {
                                                tousestring = "bellpepper";
                                                break;
                                            }
                                    }
                                    // The chosen name is appended to "game:seeds-"; for example, a
                                    // roll of 3 gives "game:seeds-spelt".
                                    ItemStack seedstack = new ItemStack(playerin.World.GetItem(new AssetLocation("game:seeds-" + tousestring)), 1);
                                    playerin.World.SpawnItemEntity(seedstack, new Vec3d(finalpos.X + 0.50f, finalpos.Y + 1.50f, finalpos.Z + 0.50f), new Vec3d(0, 0, 0));
                                }
                                // This is cleared after the first tall-grass block whether or not
                                // a seed dropped, which ends seed rolls for the rest of the cast.
                                candropseed = false;
                            }

                            if (playerin.World.Side.IsServer())
                            {
                                ModSystemRitualsRM mod = playerin.Api.ModLoader.GetModSystem<ModSystemRitualsRM>();
                                // The eaten form keeps the first and last code parts and puts
                                // "eaten" between them: a path "a-b-c" becomes "game:a-eaten-c".
                                Block bproduct = playerin.World.BlockAccessor.GetBlock(new AssetLocation("game:" + block.FirstCodePart() + "-eaten-" + block.LastCodePart()));
                                if (block.Code.Path.Contains("-eaten-"))
                                {
                                    // Grass that is already eaten is replaced with block id 0
                                    // instead.
                                    bproduct = playerin.World.BlockAccessor.GetBlock(0);
                                }

                                mod.RunSpellTransmuteAbilitySetBlockAndSendPacket(playerin.World, new BlockPos(x, y, z, playerin.Pos.Dimension), bproduct);
                            }
                            // Already-eaten grass is also broken and marked dirty through the
                            // caching accessor, after the block change above.
                            if (block.Code.Path.Contains("-eaten-"))
                            {
                                blockaccessor.BreakBlock(new BlockPos(x, y, z, playerin.Pos.Dimension), playerin.Player);
                                blockaccessor.MarkBlockDirty(new BlockPos(x, y, z, playerin.Pos.Dimension));
                            }
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(playerin.World, new BlockPos(x, y, z, playerin.Pos.Dimension), 2, Id);
                        return;
                    }

                    // Crops are harvested by breaking them; their drops go to the spot above the
                    // targeted block, like the grass drops.
                    if (block is BlockCrop)
                    {
                        if ((byEntity.World.Side == EnumAppSide.Server) && (byEntity.World.Claims.TryAccess(playerin.Player, new BlockPos(x, y, z, playerin.Pos.Dimension), EnumBlockAccessFlags.BuildOrBreak)))
                        {
                            ItemStack[] outadrops = block.GetDrops(playerin.World, new BlockPos(x, y, z, playerin.Pos.Dimension), playerin.Player);
                            foreach (ItemStack istack in outadrops)
                            {
                                playerin.World.SpawnItemEntity(istack, new Vec3d(finalpos.X + 0.50f, finalpos.Y + 1.50f, finalpos.Z + 0.50f), new Vec3d(0, 0, 0));
                            }
                            // The crop is broken only after its drops have been spawned, using the
                            // drops computed for the unbroken block; the break itself drops nothing.
                            blockaccessor.BreakBlock(new BlockPos(x, y, z, playerin.Pos.Dimension), playerin.Player, 0f);
                            blockaccessor.MarkBlockDirty(new BlockPos(x, y, z, playerin.Pos.Dimension));
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(playerin.World, new BlockPos(x, y, z, playerin.Pos.Dimension), 2, Id);
                        return;
                    }
                    // Any other plant gets here only because every earlier branch has already
                    // returned.
                    if (block is BlockPlant)
                    {
                        if ((byEntity.World.Side == EnumAppSide.Server) && (byEntity.World.Claims.TryAccess(playerin.Player, new BlockPos(x, y, z, playerin.Pos.Dimension), EnumBlockAccessFlags.BuildOrBreak)))
                        {
                            // ConsumeOnePortion gets both the drop spot above the target and the
                            // plant's own position.
                            ConsumeOnePortion(playerin.World, block, new Vec3d(finalpos.X + 0.50f, finalpos.Y + 1.50f, finalpos.Z + 0.50f), new BlockPos(x, y, z, playerin.Pos.Dimension), playerin);
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(playerin.World, new BlockPos(x, y, z, playerin.Pos.Dimension), 2, Id);
                    }
                });
                // Sets sound, plays if serverside
                if (byEntity.World.Side.IsServer())
                {
                    // The sound plays at the targeted block, not at the caster, and is heard
                    // within 16 blocks.
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, finalpos.X, finalpos.Y, finalpos.Z, null, 1.0f, range: 16, volume: 1.0f);
                }

                // Successful ray, reset
                if (RayTraceDestinationSelectedBlockPosition(playerin, Range) != null)
                {
                    // The ray is traced again after the walk; if it no longer hits a block, the
                    // completion particles are skipped but mana is still charged.
                    Vec3d destRay = RayTraceDestinationSelectedBlockPosition(playerin, Range).ToVec3d();
                    int lightradius = 0;
                    int particlestartsize = 0;
                    int particleendsize = 0;
                    int maxlife = 220;
                    TrySpawnParticlesBlockPosCompletionSphere(playerin, 400, false, destRay, lightradius,
                        particlestartsize,
                        particleendsize,
                        maxlife,
                        5,
                        150,
                        5,
                        35,
                        3.75f
                    );
                }
                // Deduct mana points here, account for infinite
                ConsumeManaForSpell(playerin, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Cancelling has no side effects, and no mana is charged because OnCastStop is what
        /// charges it.
        /// </summary>
        public override bool OnCastCancel(
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            EnumItemUseCancelReason cancelReason, 
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn)
        {
            // No need for anything, so just return true
            return true;
        }

        /// <summary>
        /// Turns one reed block into an item drop plus a replacement block. newblockIn must not be
        /// null, since its Id is read.
        /// </summary>
        public void RunSpellTransmuteAbilitySetBlockReedsToItemStackAndSendPacket(
            IWorldAccessor worldIn,
            BlockPos blockposIn,
            ItemStack stackIn,
            Block newblockIn)
        {
            // Runs the "spellreap" particle effect at the block position.
            RMHelpers.RunBlockParticleSpawning(worldIn,
                blockposIn.X,
                blockposIn.Y,
                blockposIn.Z,
                EParticleSpellEffects.spellreap.ToString(),
                3
            );
            // The item spawns at the block's integer corner position, not at its centre.
            worldIn.SpawnItemEntity(stackIn, blockposIn.ToVec3d());
            // The replacement block is set after the item spawns, and then marked dirty so the
            // change is sent out.
            worldIn.BlockAccessor.SetBlock(newblockIn.Id, blockposIn);
            worldIn.BlockAccessor.MarkBlockDirty(blockposIn);
        }
    }
}
