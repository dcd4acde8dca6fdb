/*
 * Works out what one swept block turns into under an area transmutation spell. It chooses the case
 * from the block's class or code path and from the spell tier. The caller passes each block with
 * its coordinates, the casting player, the spell id, a charge amount and a set of foundry cores
 * already charged in this sweep. Block changes, item drops and random-drop outcomes happen only on
 * the server side. Completion particles are requested on both sides, so a client running the same
 * sweep sees the effect without changing blocks. Handled cases set the instance flag
 * triggeredbasicinteraction, and some cases return early so later cases never see that block.
 */
using System.Collections.Generic;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.common.block.crystal;
using dravolor.src.common.blockentity;
using dravolor.src.common.blockentity.plant;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.blockentity.utility;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.abstracts;

public abstract partial class SpellBase : ISpell
{
    /// <summary>
    /// The block walk the transmutation pulse runs now; the names below read its state, and the
    /// flag is written back to it.
    /// </summary>
    private WalkState walk;
    private IWorldAccessor worldIn => walk.context.worldIn;
    private dravolor.src.system.modsystems.ModSystemRitualsRM WorldMagic => walk.context.WorldMagic;
    private ICachingBlockAccessor BlockAccess => walk.context.BlockAccess;
    private bool triggeredbasicinteraction { get => walk.triggeredbasicinteraction; set => walk.triggeredbasicinteraction = value; }

    /// <summary>
    /// Handles one block per call. The world and accessor come from the class fields worldIn and
    /// BlockAccess, not from parameters. block should be the block at (x, y, z) in the player's
    /// dimension, because every lookup below uses that position. customchargeamountIn is read only
    /// as the charge added to a thaumic foundry core. chargedThaumicFoundries must be a single set
    /// shared by every block of one cast: it stops a foundry whose portal and core are both in the
    /// area from being charged twice. The only results are world changes, dropped items, particles
    /// and the triggeredbasicinteraction flag.
    /// </summary>
    private void RunSpellTransmuteAbility(Block block, int x, int y, int z, EntityPlayer playerIn, string spellidIn, int customchargeamountIn, HashSet<BlockPos> chargedThaumicFoundries)
    {
        // Block id 0 is the block the removal branches below write back; the riftbloom branch
        // names it AssetAir. A position that already holds it has nothing to transmute, so it is
        // skipped before any allocation or lookup.
        if (block.Id == 0) return;

        // The position takes the caster's dimension, so block and block-entity lookups below hit
        // the dimension the player is in. x, y and z are used exactly as given.
        var BPos = new BlockPos(x, y, z, playerIn.Pos.Dimension);

        // A player entity with no API attached gets nothing at all, not even the utility-block
        // refuel that lies outside the tier gate. The riftweaver case later casts this same API to
        // ICoreServerAPI.
        if (playerIn.Api == null) return;
        // Everything up to the matching closing brace requires TransmutationIsTier1OrHigher to
        // accept the spell id. The fuelled utility blocks at the end of the method are checked
        // even when this test fails.
        if (TransmutationIsTier1OrHigher(spellidIn))
        {
            // Ferns never return and never set triggeredbasicinteraction. After a fern is
            // replaced, the later path checks still run against the original block value.
            if (block is BlockFern)
            {
                // The three tier checks are separate ifs, not else-ifs, so each is tested on its
                // own against the same spell id. Tier 1 drops one drygrass, tier 2 two, tier 3
                // three.
                if (IsSpellTransmutation1(spellidIn))
                {
                    if (worldIn.Side.IsServer())
                    {
                        // The fern position is overwritten with the id-0 block through the same
                        // WorldMagic helper the other removal branches use. The drop is centred in
                        // the cell by adding 0.5 on every axis.
                        Block Assetfern = worldIn.BlockAccessor.GetBlock(0);
                        WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, Assetfern);
                        var dryGrass = worldIn.GetItem(new AssetLocation("game:drygrass"));
                        worldIn.SpawnItemEntity(new ItemStack(dryGrass, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                    }

                    // Requested outside the server check, so a client running the sweep shows the
                    // effect while leaving the block alone.
                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                }

                // Tier 2 follows the same steps as tier 1 with a stack of two drygrass.
                if (IsSpellTransmutation2(spellidIn))
                {
                    if (worldIn.Side.IsServer())
                    {
                        Block Assetfern = worldIn.BlockAccessor.GetBlock(0);
                        WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, Assetfern);
                        var dryGrass = worldIn.GetItem(new AssetLocation("game:drygrass"));
                        worldIn.SpawnItemEntity(new ItemStack(dryGrass, 2), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                    }

                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                }

                // Tier 3 follows the same steps with a stack of three drygrass.
                if (IsSpellTransmutation3(spellidIn))
                {
                    if (worldIn.Side.IsServer())
                    {
                        Block Assetfern = worldIn.BlockAccessor.GetBlock(0);
                        WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, Assetfern);
                        var dryGrass = worldIn.GetItem(new AssetLocation("game:drygrass"));
                        worldIn.SpawnItemEntity(new ItemStack(dryGrass, 3), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                    }

                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                }
            }

            // Stage 1 and stage 2 permanent riftblooms keep their block. This case only makes sure
            // a BlockEntityRiftbloomRM exists at the position. Particles and the flag follow
            // whether or not an entity had to be created.
            if (block.Code.Path.Contains("riftbloom-permanent-1-") || block.Code.Path.Contains("riftbloom-permanent-2-"))
            {
                var targetEntity = worldIn.BlockAccessor.GetBlockEntity(BPos) as BlockEntityRiftbloomRM;
                if (targetEntity == null)
                {
                    if (worldIn.Side.IsServer())
                    {
                        // The entity is created on the server by its registered class name. Both
                        // the block and its entity are then marked dirty so the new entity is
                        // flagged alongside the block.
                        BlockAccess.SpawnBlockEntity("BlockEntityRiftbloomRM", BPos);
                        BlockAccess.MarkBlockDirty(BPos);
                        BlockAccess.MarkBlockEntityDirty(BPos);
                    }
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                triggeredbasicinteraction = true;
            }

            // A stage 3 permanent riftbloom is harvested. It becomes the id-0 block and drops
            // rustydust and shiftingfibers, with a configurable chance of a stage-1 riftbloom seed
            // block. There is no return, so later checks still see the original block value.
            if (block.Code.Path.Contains("riftbloom-permanent-3-"))
            {
                // Looked up on both sides, but written only inside the server check. The server
                // also spawns block particles at strength 3 next to the usual completion
                // particles.
                Block AssetAir = worldIn.BlockAccessor.GetBlock(0);
                if (worldIn.Side.IsServer())
                {
                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetAir);
                    RMHelpers.RunBlockParticleSpawning(worldIn, x, y, z, spellidIn, 3f);
                }

                // quantity is the lower bound of each drop roll and half of its upper bound.
                // transmutation1 gives 2, transmutation2 gives 3, transmutation3 gives 4, and any
                // other id keeps 1. These are exact comparisons with the enum names, unlike the
                // helper-based tier checks used elsewhere.
                var quantity = 1;
                if (spellidIn.Equals(ESpellNames.transmutation1.ToString()))
                {
                    quantity = 2;
                }

                if (spellidIn.Equals(ESpellNames.transmutation2.ToString()))
                {
                    quantity = 3;
                }

                if (spellidIn.Equals(ESpellNames.transmutation3.ToString()))
                {
                    quantity = 4;
                }

                if (worldIn.Side.IsServer())
                {
                    // Random.Next excludes its upper bound, so each count lies in
                    // quantity..2*quantity. With transmutation2 (quantity 3) the call is Next(3,
                    // 7), giving 3 to 6 dust. Dust and fibers are rolled separately, so their
                    // counts can differ.
                    var RustDustAmount = worldIn.Rand.Next(quantity, (2*quantity) + 1);
                    var fibersAmount = worldIn.Rand.Next(quantity, (2*quantity) + 1);
                    var AssetRustDust = worldIn.GetItem(new AssetLocation("dravolor:rustydust"));
                    var AssetFibers = worldIn.GetItem(new AssetLocation("dravolor:shiftingfibers"));
                    worldIn.SpawnItemEntity(new ItemStack(AssetRustDust, RustDustAmount), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                    worldIn.SpawnItemEntity(new ItemStack(AssetFibers, fibersAmount), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                    // Next(1, 101) returns 1 to 100, so the config value works as a percent. A
                    // value of 25 drops the seed on rolls 1 to 25; 0 never drops it; 100 or more
                    // always does.
                    var Chance = worldIn.Rand.Next(1, 101);
                    if (Chance <= DravoLor.config.ITEM_RIFTBLOOMSEED_TRANSMUTATION)
                    {
                        // The seed is the stage-1 permanent riftbloom block itself. It spawns a
                        // little lower (y + 0.25) than the material drops.
                        var AiromphSeed = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                        worldIn.SpawnItemEntity(new ItemStack(AiromphSeed, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                    }
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                triggeredbasicinteraction = true;
            }

            // An unstable stage 3 riftbloom breaks into seeds or a riftbloom rift anchor. Which
            // rule applies depends on the block path its entity saved when it replaced an earlier
            // block. The block becomes the id-0 block once its drops are done.
            if (block.Code.Path.Contains("riftbloom-unstable-3-"))
            {
                // Rolled on both sides but used only inside the server block. The same roll is
                // also the first seed roll when the riftbloom came from an anchor.
                var Chance = worldIn.Rand.Next(1, 101);
                // Null when the position holds no riftbloom entity. The last else branch covers
                // that case with the plain seed rate.
                var target = BlockAccess.GetBlockEntity(BPos) as BlockEntityRiftbloomRM;
                if (worldIn.Side.IsServer())
                {
                    if (target != null)
                    {
                        // The entity is serialized into a fresh tree just to read one saved value:
                        // the path of the block this riftbloom replaced. A missing key, or a path
                        // without "riftanchor-riftbloom-", falls back to one roll at
                        // ITEM_RIFTBLOOMSEED_DROPRATE.
                        TreeAttribute treeAttribute = new TreeAttribute();
                        target.ToTreeAttributes(treeAttribute);
                        if (treeAttribute.HasAttribute("blockentity-riftbloom-oldblockpath_rm"))
                        {
                            // GetString returns "air" when the value is absent. "air" lacks the
                            // anchor prefix, so that case goes to the plain-seed else branch.
                            if (treeAttribute.GetString("blockentity-riftbloom-oldblockpath_rm","air").Contains("riftanchor-riftbloom-"))
                            {
                                // dropSeed starts true and every successful seed roll clears it.
                                // The rift anchor at the end drops only when all rolls for this
                                // spell failed, so the player gets either one or more seeds or the
                                // anchor, never both.
                                var dropSeed = true;
                                // The first roll uses ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE, not
                                // the plain seed rate. Each later roll that succeeds adds one more
                                // seed.
                                if (Chance <= DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE)
                                {
                                    var AiromphSeed = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                                    worldIn.SpawnItemEntity(new ItemStack(AiromphSeed, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                    dropSeed = false;
                                }

                                // A second independent roll for spells that
                                // TransmutationIsTier2OrHigher accepts. If a spell passes both
                                // higher-tier checks it gets three rolls. With a rate of 30 that
                                // gives 0 to 3 seeds, and the anchor drops only when all three
                                // miss: 0.7 × 0.7 × 0.7, about 34%.
                                if (TransmutationIsTier2OrHigher(spellidIn))
                                {
                                    var Chance2 = worldIn.Rand.Next(1, 101);
                                    if (Chance2 <= DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE)
                                    {
                                        var AiromphSeed = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AiromphSeed, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropSeed = false;
                                    }
                                }

                                // A third roll, with its own Chance3, for spells
                                // TransmutationIsTier3OrHigher accepts. It uses the same anchor
                                // drop rate and the same seed block.
                                if (TransmutationIsTier3OrHigher(spellidIn))
                                {
                                    var Chance3 = worldIn.Rand.Next(1, 101);
                                    if (Chance3 <= DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE)
                                    {
                                        var AiromphSeed = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AiromphSeed, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropSeed = false;
                                    }
                                }

                                // dropSeed is still true only when no roll succeeded. The anchor
                                // block item then drops at the cell centre.
                                if (dropSeed)
                                {
                                    var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-riftbloom-rust-free"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                }
                            }
                            else
                            {
                                // A riftbloom whose saved path is not an anchor gets one roll at
                                // the plain seed rate. It drops at most one seed and never an
                                // anchor, whatever the tier.
                                if (Chance <= DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE)
                                {
                                    var AiromphSeed = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                                    worldIn.SpawnItemEntity(new ItemStack(AiromphSeed, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                }
                            }
                        }
                        else
                        {
                            // An entity with no saved old path is treated like a riftbloom not
                            // grown from an anchor: one roll, at most one seed.
                            if (Chance <= DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE)
                            {
                                var AiromphSeed = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                                worldIn.SpawnItemEntity(new ItemStack(AiromphSeed, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                            }
                        }
                    }
                    else
                    {
                        //just in case blockentityriftbloom doesn't exist.
                        if (Chance <= DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE)
                        {
                            // Same single roll and rate as the other non-anchor paths.
                            var AiromphSeed = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                            worldIn.SpawnItemEntity(new ItemStack(AiromphSeed, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                        }
                    }

                    // The riftbloom is removed after its drops, on the server only, whichever drop
                    // path ran.
                    if (worldIn.Side.IsServer())
                    {
                        Block AssetAir = worldIn.BlockAccessor.GetBlock(0);
                        WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetAir);
                    }
                }

                // Requested on both sides. The flag is set even on a client, where neither drops
                // nor removal took place.
                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                triggeredbasicinteraction = true;
            }

            // The foundry portal block sits directly above its core, so charge is applied to the
            // core entity found one block down. If no core entity is there, nothing happens in
            // this case and the later checks continue.
            if (block.Code.Path.Contains("thaumicfoundryportal-synthesis"))
            {
                // DownCopy returns a new position one block lower; BPos itself is left unchanged
                // for the particle call below.
                BlockPos Core = BPos.DownCopy();
                var target = worldIn.BlockAccessor.GetBlockEntity(Core) as BlockEntityStationThaumicFoundryCoreRM;
                if (target != null)
                {
                    // HashSet.Add returns false for a position already in the set. A core is
                    // therefore charged at most once per set, even when the sweep covers both its
                    // portal and the core block. Both foundry cases key the set by the core's
                    // position for this reason.
                    if (chargedThaumicFoundries.Add(Core))
                    {
                        // Charge is added only while the core is below its maximum, and any excess
                        // is trimmed right after. Example: stored 90, max 100, amount 25 gives
                        // 115, which the next check cuts to 100. A core that is already full gets
                        // no charge, no particles and no flag, but the method still returns.
                        if (target.CurrentStoredCharge < target.TotalMaxStoredCharge)
                        {
                            if (worldIn.Side.IsServer())
                            {
                                target.CurrentStoredCharge += customchargeamountIn;
                                target.MarkDirty(true);
                            }

                            TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                            triggeredbasicinteraction = true;
                        }

                        // A separate check rather than part of the add, so it also trims a core
                        // that was above its maximum before this cast. It runs only on the server.
                        if (target.CurrentStoredCharge > target.TotalMaxStoredCharge)
                        {
                            if (worldIn.Side.IsServer())
                            {
                                target.CurrentStoredCharge = target.TotalMaxStoredCharge;
                                target.MarkDirty(true);
                            }
                        }
                    }
                    // A foundry with a found core ends processing here, skipping the ignition,
                    // leaves, crystal and utility checks. A missing core entity falls through
                    // instead.
                    return;
                }
            }

            // Same charging rules as the portal case. The core block holds the entity itself, so a
            // copy of its own position is the key in chargedThaumicFoundries.
            if (block.Code.Path.Contains("magicstationthaumicfoundry-normal-core-"))
            {
                BlockPos Core = BPos.Copy();
                var target = worldIn.BlockAccessor.GetBlockEntity(Core) as BlockEntityStationThaumicFoundryCoreRM;
                if (target != null)
                {
                    // Because the portal case stores the same core position, sweeping the portal
                    // first makes this Add fail, and this core is skipped for the rest of the
                    // cast.
                    if (chargedThaumicFoundries.Add(Core))
                    {
                        if (target.CurrentStoredCharge < target.TotalMaxStoredCharge)
                        {
                            if (worldIn.Side.IsServer())
                            {
                                target.CurrentStoredCharge += customchargeamountIn;
                                target.MarkDirty(true);
                            }

                            TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                            triggeredbasicinteraction = true;
                        }

                        if (target.CurrentStoredCharge > target.TotalMaxStoredCharge)
                        {
                            if (worldIn.Side.IsServer())
                            {
                                target.CurrentStoredCharge = target.TotalMaxStoredCharge;
                                target.MarkDirty(true);
                            }
                        }
                    }
                    return;
                }
            }

            // A burned foundry core is replaced by a normal core through the item-stack form of
            // the WorldMagic helper.
            if (block.Code.Path.Contains("magicstationthaumicfoundry-burned-core-"))
            {
                // Always the north variant. The burned block's last code part is not carried over,
                // unlike the other burned cores below.
                Block AssetStationThaumicFoundryNormalCore = worldIn.GetBlock(new AssetLocation("dravolor:magicstationthaumicfoundry-normal-core-north"));
                if (worldIn.Side.IsServer())
                {
                    WorldMagic.RunSpellTransmuteAbilitySetBlockToItemStackAndSendPacket(worldIn,BPos, new ItemStack(AssetStationThaumicFoundryNormalCore));
                }

                // Called on whichever side runs this, outside the server check, with true as its
                // last argument.
                RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(playerIn.World, playerIn, EAchievementTriggers.achievementcraftthaumicfoundry.ToString(), true);
                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                triggeredbasicinteraction = true;
            }

            // Burned arclight furnace cores become normal cores, and an achievement is sent as for
            // the foundry.
            if (block.Code.Path.Contains("magicstationarclightfurnace-burned-core-"))
            {
                // The burned block's last code part is appended unchanged to the normal-core code,
                // so whatever variant it holds carries over to the replacement.
                var variant = block.LastCodePart();
                Block AssetStationArcLightFurnaceNormalCore = worldIn.GetBlock(new AssetLocation($"dravolor:magicstationarclightfurnace-normal-core-{variant}"));
                if (worldIn.Side.IsServer())
                {
                    WorldMagic.RunSpellTransmuteAbilitySetBlockToItemStackAndSendPacket(worldIn,BPos, new ItemStack(AssetStationArcLightFurnaceNormalCore));

                }

                RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(playerIn.World, playerIn, EAchievementTriggers.achievementcraftarclightfurnace.ToString(), true);
                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                triggeredbasicinteraction = true;
            }

            // Mana vault cores follow the same last-code-part rule, but no achievement is sent.
            if (block.Code.Path.Contains("magicstationmanavault-burned-core-"))
            {
                var variant = block.LastCodePart();
                Block AssetSManaVaultNormalCore = worldIn.GetBlock(new AssetLocation($"dravolor:magicstationmanavault-normal-core-{variant}"));
                if (worldIn.Side.IsServer())
                {
                    WorldMagic.RunSpellTransmuteAbilitySetBlockToItemStackAndSendPacket(worldIn,BPos, new ItemStack(AssetSManaVaultNormalCore));
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                triggeredbasicinteraction = true;
            }

            // Unstable ancient markers, monoliths, pylons and spires are made inert. This case
            // returns, so these blocks reach neither ignition nor the tier-specific cases.
            if (block.Code.Path.Contains("magicstationancientmarker-unstable-") || block.Code.Path.Contains("magicstationancientmonolith-unstable-") || block.Code.Path.Contains("magicstationancientpylon-unstable-") || block.Code.Path.Contains("magicstationancientspire-unstable-"))
            {
                var Variant = "inert";
                // CodeWithVariant swaps only the "state" variant to "inert", keeping every other
                // variant of the block's code.
                Block AssetSCorruptNodeInert = worldIn.GetBlock(block.CodeWithVariant("state", Variant));
                if (worldIn.Side.IsServer())
                {
                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetSCorruptNodeInert);
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                triggeredbasicinteraction = true;
                return;
            }

            // A burned-out torch becomes the extinct torch with the same last code part, on the
            // server only. There is no return, so the ignition step right below then looks at the
            // block now in the world.
            if (block.Code.Path.Contains("torch-basic-burnedout-"))
            {
                var variant = block.LastCodePart();
                // Looked up on both sides; the id is written only on the server, together with
                // dirty marks for block and entity.
                Block AssetStationTorchExtinct = worldIn.GetBlock(new AssetLocation($"game:torch-basic-extinct-{variant}"));
                if (worldIn.Side.IsServer())
                {
                    BlockAccess.SetBlock(AssetStationTorchExtinct.Id, BPos);
                    BlockAccess.MarkBlockDirty(BPos);
                    BlockAccess.MarkBlockEntityDirty(BPos);
                }
            }

            // Read again from the accessor instead of using block, so a change made above on the
            // server, such as the torch swap, is what gets tested for IIgnitable. On a client,
            // where nothing was written, the original block is read.
            var block1 = BlockAccess.GetBlock(BPos);
            // Any block exposing IIgnitable ends processing after the ignite attempt, lit or not.
            // Leaves, crystals, mimic glass and utility blocks matching this are never checked.
            var ignitable = block1.GetInterface<IIgnitable>(worldIn, BPos);
            if (ignitable != null)
            {
                // Starts as PassThrough and is passed by reference to the ignite-over call; its
                // value is not read afterwards.
                EnumHandling handling = EnumHandling.PassThrough;
                // 1f is the seconds-igniting value passed to both calls. The ignite-over call runs
                // only when the first call answers IgniteNow or Ignitable; any other state skips
                // it.
                EnumIgniteState igniteState = ignitable.OnTryIgniteBlock(playerIn, BPos, 1f);
                if (igniteState == EnumIgniteState.IgniteNow || igniteState == EnumIgniteState.Ignitable)
                {
                    ignitable.OnTryIgniteBlockOver(playerIn, BPos, 1f, ref handling);
                }

                // Whatever the ignite state, a BlockEntityForge at the position is asked to ignite
                // directly.
                var campfire = BlockAccess.GetBlockEntity(BPos) as BlockEntityForge;
                if (campfire != null)
                {
                    campfire.TryIgnite();
                }
                // Returns even when neither the ignite call nor a forge lit anything.
                return;
            }

            // A block whose path contains firepit-construct1 becomes game:firepit-cold, and
            // processing stops.
            if (block.Code.Path.Contains("firepit-construct1"))
            {
                var variant = block.LastCodePart();
                Block AssetStationCampfireCold = worldIn.GetBlock(new AssetLocation($"game:firepit-cold"));
                if (worldIn.Side.IsServer())
                {
                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetStationCampfireCold);
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                triggeredbasicinteraction = true;
                return;
            }

            // Leaves are broken and may also drop a stick and a tree seed. Chance is the seed
            // percent used further down.
            if (block.Code.Path.Contains("leaves-") || block.Code.Path.Contains("leavesbranchy-"))
            {
                // Default of 1 for spell ids that none of the three tier checks below accept.
                var Chance = 1;
                // Branchy leaves give 1, 2 or 4 for tiers 1 to 3. "leavesbranchy-" does not
                // contain "leaves-", so the two path tests never overlap.
                if (block.Code.Path.Contains("leavesbranchy-"))
                {
                    if (IsSpellTransmutation1(spellidIn))
                    {
                        Chance = 1;
                    }
                    else if (IsSpellTransmutation2(spellidIn))
                    {
                        Chance = 2;
                    }
                    else if (IsSpellTransmutation3(spellidIn))
                    {
                        Chance = 4;
                    }
                }
                else if (block.Code.Path.Contains("leaves-"))
                {
                    if (IsSpellTransmutation1(spellidIn))
                    {
                        // With Chance 0, Rand.Next(1, 101) never returns a value at or below it,
                        // so tier 1 never gets a seed from plain leaves. Tiers 2 and 3 give 1 and
                        // 2.
                        Chance = 0;
                    }
                    else if (IsSpellTransmutation2(spellidIn))
                    {
                        Chance = 1;
                    }
                    else if (IsSpellTransmutation3(spellidIn))
                    {
                        Chance = 2;
                    }
                }

                var variant = block.LastCodePart();
                // Breaking and both drops are server only; particles and the flag follow on both
                // sides.
                if (worldIn.Side.IsServer())
                {
                    // BreakBlock is given the breaking player; the stick and seed spawned below
                    // are added on top of whatever that break produces.
                    BlockAccess.BreakBlock(BPos, playerIn.Player);
                    var AssetStickTemp = new ItemStack(worldIn.GetItem(new AssetLocation($"game:stick")), 1);
                    // A roll of 1 to 80 out of 1..100 drops one stick, an 80% chance regardless of
                    // tier.
                    if (worldIn.Rand.Next(1, 101) <= 80)
                    {
                        worldIn.SpawnItemEntity(AssetStickTemp, BPos, new Vec3d());
                    }

                    // The seed code is game:treeseed- plus the leaves' last code part. When no
                    // item exists under that code, no seed is rolled. Drops use the BlockPos
                    // overload with a zero velocity vector.
                    if (worldIn.GetItem(new AssetLocation($"game:treeseed-" + block.LastCodePart())) != null)
                    {
                        var AssetTreeseedTemp = new ItemStack(worldIn.GetItem(new AssetLocation($"game:treeseed-" + block.LastCodePart())), 1);
                        if (worldIn.Rand.Next(1, 101) <= Chance)
                        {
                            worldIn.SpawnItemEntity(AssetTreeseedTemp, BPos, new Vec3d());
                        }
                    }
                }

                // The leaves case always returns, so leaves never reach the crystal, mimic glass
                // or utility checks.
                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                triggeredbasicinteraction = true;
                return;
            }

            // A BlockElementalCrystalRM only has its entity's TickerForTransmutation set to 1 and
            // marked dirty. There is no return, so the unstable rust crystal path checks below can
            // still match the same block.
            if (block is BlockElementalCrystalRM)
            {
                var TargetEntity = BlockAccess.GetBlockEntity(BPos) as BlockEntityElementalCrystalRM;
                if (TargetEntity != null)
                {
                    // Set on both sides whenever the entity is found. With no entity, only
                    // particles and the flag follow.
                    TargetEntity.TickerForTransmutation = 1;
                    TargetEntity.MarkDirty(true);
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                triggeredbasicinteraction = true;
            }

            // Mimic glass calls PhaseForSeconds with 10 and stops processing, but only when its
            // entity is found. Without an entity it falls through to the later cases, with no
            // particles or flag.
            if (block is BlockMimicGlassRM)
            {
                var targetBlockEntityMimicGlass = BlockAccess.GetBlockEntity(BPos) as BlockEntityMimicGlassRM;
                if (targetBlockEntityMimicGlass != null)
                {
                    targetBlockEntityMimicGlass.PhaseForSeconds(10f);
                    targetBlockEntityMimicGlass.MarkDirty(true);
                    return;
                }
            }

            // Unstable rust crystals are broken with drop rates that depend on the tier. The tier
            // 1, 2 and 3 sections below have one shape and differ only in the config rates they
            // read. Each crystal gets one roll on the server: a success drops a crystal of the
            // same size, a failure drops a rust-crystal rift anchor, so exactly one item drops.
            if (IsSpellTransmutation1(spellidIn))
            {
                // Small unstable crystals at tier 1 use
                // ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE on every path below.
                if (block.Code.Path.Contains("elementalcrystals-rust-small-unstable-"))
                {
                    // One roll of 1 to 100. With a rate of 40, rolls 1 to 40 drop a small crystal
                    // and 41 to 100 drop the anchor, whichever nested path is taken.
                    var Chance = worldIn.Rand.Next(1, 101);
                    var target = BlockAccess.GetBlockEntity(BPos) as BlockEntityElementalCrystalRM;
                    var dropCrystal = true;
                    if (worldIn.Side.IsServer())
                    {
                        if (target != null)
                        {
                            // The crystal entity is serialized to read the saved old block path,
                            // stored under the riftbloom-named key. A path containing
                            // "riftanchor-rustcrystal-" selects the first branch.
                            TreeAttribute treeAttribute = new TreeAttribute();
                            target.ToTreeAttributes(treeAttribute);
                            if (treeAttribute.HasAttribute("blockentity-riftbloom-oldblockpath_rm"))
                            {
                                // The anchor-origin branch and the other branches apply the same
                                // roll and the same pair of drops.
                                if (treeAttribute.GetString("blockentity-riftbloom-oldblockpath_rm","air").Contains("riftanchor-rustcrystal-"))
                                {
                                    if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    // dropCrystal is cleared only by a successful roll, so the
                                    // anchor drops only on a failed one.
                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                                else
                                {
                                    // A saved path that is not a rust-crystal anchor uses the same
                                    // rate and drops.
                                    if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                            }
                            else
                            {
                                // A missing saved path uses the same roll and drops.
                                if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                {
                                    var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                    dropCrystal = false;
                                }

                                if (dropCrystal)
                                {
                                    var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                }
                            }
                        }
                        else
                        {
                            // A crystal with no entity still gets the roll, so one item drops even
                            // without saved data.
                            if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                            {
                                var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                dropCrystal = false;
                            }

                            if (dropCrystal)
                            {
                                var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                            }
                        }

                        // The crystal becomes the id-0 block after its drop, on the server only.
                        if (worldIn.Side.IsServer())
                        {
                            Block AssetRineWalker = worldIn.BlockAccessor.GetBlock(0);
                            WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetRineWalker);
                        }
                    }

                    // Particles and the flag follow on both sides; the server check above covers
                    // only the drop and the removal.
                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                    triggeredbasicinteraction = true;
                }

                // Large unstable crystals at tier 1 follow the small-crystal rules. They read
                // ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE and drop a large crystal on
                // success; the failure drop is the same rust-crystal anchor.
                if (block.Code.Path.Contains("elementalcrystals-rust-large-unstable-"))
                {
                    var Chance = worldIn.Rand.Next(1, 101);
                    var target = BlockAccess.GetBlockEntity(BPos) as BlockEntityElementalCrystalRM;
                    var dropCrystal = true;
                    if (worldIn.Side.IsServer())
                    {
                        if (target != null)
                        {
                            TreeAttribute treeAttribute = new TreeAttribute();
                            target.ToTreeAttributes(treeAttribute);
                            if (treeAttribute.HasAttribute("blockentity-riftbloom-oldblockpath_rm"))
                            {
                                if (treeAttribute.GetString("blockentity-riftbloom-oldblockpath_rm","air").Contains("riftanchor-rustcrystal-"))
                                {
                                    // With a rate of 15, rolls 1 to 15 return the large crystal
                                    // and all others the anchor.
                                    if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                                else
                                {
                                    if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                            }
                            else
                            {
                                if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                {
                                    var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                    dropCrystal = false;
                                }

                                if (dropCrystal)
                                {
                                    var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                }
                            }
                        }
                        else
                        {
                            if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                            {
                                var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                dropCrystal = false;
                            }

                            if (dropCrystal)
                            {
                                var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                            }
                        }

                        if (worldIn.Side.IsServer())
                        {
                            Block AssetRineWalker = worldIn.BlockAccessor.GetBlock(0);
                            WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetRineWalker);
                        }
                    }

                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                    triggeredbasicinteraction = true;
                }
            }

            // Tier 2 repeats the crystal handling with the TRANSMUTATION2 rates and adds the
            // charged riftweaver case, which tier 1 does not have.
            if (IsSpellTransmutation2(spellidIn))
            {
                // Small crystals at tier 2 read ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE; the
                // paths and drops match the tier 1 section.
                if (block.Code.Path.Contains("elementalcrystals-rust-small-unstable-"))
                {
                    // A fresh roll for this tier, separate from any roll made earlier in this
                    // call.
                    var Chance = worldIn.Rand.Next(1, 101);
                    var target = BlockAccess.GetBlockEntity(BPos) as BlockEntityElementalCrystalRM;
                    var dropCrystal = true;
                    if (worldIn.Side.IsServer())
                    {
                        if (target != null)
                        {
                            TreeAttribute treeAttribute = new TreeAttribute();
                            target.ToTreeAttributes(treeAttribute);
                            if (treeAttribute.HasAttribute("blockentity-riftbloom-oldblockpath_rm"))
                            {
                                if (treeAttribute.GetString("blockentity-riftbloom-oldblockpath_rm","air").Contains("riftanchor-rustcrystal-"))
                                {
                                    if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                                else
                                {
                                    if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                            }
                            else
                            {
                                if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                {
                                    var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                    dropCrystal = false;
                                }

                                if (dropCrystal)
                                {
                                    var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                }
                            }
                        }
                        else
                        {
                            if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                            {
                                var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                dropCrystal = false;
                            }

                            if (dropCrystal)
                            {
                                var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                            }
                        }

                        if (worldIn.Side.IsServer())
                        {
                            Block AssetRineWalker = worldIn.BlockAccessor.GetBlock(0);
                            WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetRineWalker);
                        }
                    }

                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                    triggeredbasicinteraction = true;
                }

                // Large crystals at tier 2 read ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE and
                // drop a large crystal or the anchor.
                if (block.Code.Path.Contains("elementalcrystals-rust-large-unstable-"))
                {
                    var Chance = worldIn.Rand.Next(1, 101);
                    var target = BlockAccess.GetBlockEntity(BPos) as BlockEntityElementalCrystalRM;
                    var dropCrystal = true;
                    if (worldIn.Side.IsServer())
                    {
                        if (target != null)
                        {
                            TreeAttribute treeAttribute = new TreeAttribute();
                            target.ToTreeAttributes(treeAttribute);
                            if (treeAttribute.HasAttribute("blockentity-riftbloom-oldblockpath_rm"))
                            {
                                if (treeAttribute.GetString("blockentity-riftbloom-oldblockpath_rm","air").Contains("riftanchor-rustcrystal-"))
                                {
                                    if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                                else
                                {
                                    if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                            }
                            else
                            {
                                if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                {
                                    var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                    dropCrystal = false;
                                }

                                if (dropCrystal)
                                {
                                    var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                }
                            }
                        }
                        else
                        {
                            if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                            {
                                var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                dropCrystal = false;
                            }

                            if (dropCrystal)
                            {
                                var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                            }
                        }

                        if (worldIn.Side.IsServer())
                        {
                            Block AssetRineWalker = worldIn.BlockAccessor.GetBlock(0);
                            WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetRineWalker);
                        }
                    }

                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                    triggeredbasicinteraction = true;
                }

                // A charged riftweaver is set back to its inert variant with the same last code
                // part. On the server a rift weather change is then triggered, and a rift is
                // spawned at the block.
                if (block.Code.Path.Contains("magicstationriftweaver-charged"))
                {
                    // The last code part of the charged block carries over unchanged to the inert
                    // code.
                    var variant = block.LastCodePart();
                    Block AssetSRiftWeaverInert = worldIn.GetBlock(new AssetLocation($"dravolor:magicstationriftweaver-inert-{variant}"));
                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetSRiftWeaverInert);
                    if (worldIn.Side.IsServer())
                    {
                        // The flag is set only inside this server block, so on a client the
                        // riftweaver case leaves it untouched.
                        RMHelpers.ServerSideTriggerRiftWeatherChange(playerIn.Api as ICoreServerAPI);
                        triggeredbasicinteraction = true;
                    }

                    // The charge level in the path picks the first number passed with 60 to
                    // SpawnRiftAtLocation: charged1 gives 3, charged2 gives 6, charged3 gives 9.
                    // These are separate substring tests on the original code.
                    if (block.Code.Path.Contains("-charged1"))
                    {
                        WorldMagic.SpawnRiftAtLocation(BPos, 3, 60);
                    }

                    if (block.Code.Path.Contains("-charged2"))
                    {
                        WorldMagic.SpawnRiftAtLocation(BPos, 6, 60);
                    }

                    if (block.Code.Path.Contains("-charged3"))
                    {
                        WorldMagic.SpawnRiftAtLocation(BPos, 9, 60);
                    }

                    // Particles are requested on both sides after the rift spawn.
                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                }
            }

            // Tier 3 uses the TRANSMUTATION3 rates, keeps the riftweaver case and adds the burned
            // essence nexus core, which no lower tier restores.
            if (IsSpellTransmutation3(spellidIn))
            {
                // Small crystals at tier 3 read ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE with
                // the same single roll and drops.
                if (block.Code.Path.Contains("elementalcrystals-rust-small-unstable-"))
                {
                    var Chance = worldIn.Rand.Next(1, 101);
                    var target = BlockAccess.GetBlockEntity(BPos) as BlockEntityElementalCrystalRM;
                    var dropCrystal = true;
                    if (worldIn.Side.IsServer())
                    {
                        if (target != null)
                        {
                            TreeAttribute treeAttribute = new TreeAttribute();
                            target.ToTreeAttributes(treeAttribute);
                            if (treeAttribute.HasAttribute("blockentity-riftbloom-oldblockpath_rm"))
                            {
                                if (treeAttribute.GetString("blockentity-riftbloom-oldblockpath_rm","air").Contains("riftanchor-rustcrystal-"))
                                {
                                    if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                                else
                                {
                                    if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                            }
                            else
                            {
                                if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                {
                                    var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                    dropCrystal = false;
                                }

                                if (dropCrystal)
                                {
                                    var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                }
                            }
                        }
                        else
                        {
                            if (Chance <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                            {
                                var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                dropCrystal = false;
                            }

                            if (dropCrystal)
                            {
                                var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                            }
                        }

                        if (worldIn.Side.IsServer())
                        {
                            Block AssetRineWalker = worldIn.BlockAccessor.GetBlock(0);
                            WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetRineWalker);
                        }
                    }

                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                    triggeredbasicinteraction = true;
                }

                // Large crystals at tier 3 read ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE.
                if (block.Code.Path.Contains("elementalcrystals-rust-large-unstable-"))
                {
                    var Chance = worldIn.Rand.Next(1, 101);
                    var target = BlockAccess.GetBlockEntity(BPos) as BlockEntityElementalCrystalRM;
                    var dropCrystal = true;
                    if (worldIn.Side.IsServer())
                    {
                        if (target != null)
                        {
                            TreeAttribute treeAttribute = new TreeAttribute();
                            target.ToTreeAttributes(treeAttribute);
                            if (treeAttribute.HasAttribute("blockentity-riftbloom-oldblockpath_rm"))
                            {
                                if (treeAttribute.GetString("blockentity-riftbloom-oldblockpath_rm","air").Contains("riftanchor-rustcrystal-"))
                                {
                                    if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                                else
                                {
                                    if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                    {
                                        var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        dropCrystal = false;
                                    }

                                    if (dropCrystal)
                                    {
                                        var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                            }
                            else
                            {
                                if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                {
                                    var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                    dropCrystal = false;
                                }

                                if (dropCrystal)
                                {
                                    var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                    worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                }
                            }
                        }
                        else
                        {
                            if (Chance <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                            {
                                var AssetElementalCrystal = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetElementalCrystal, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                dropCrystal = false;
                            }

                            if (dropCrystal)
                            {
                                var AssetRiftAnchor = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                worldIn.SpawnItemEntity(new ItemStack(AssetRiftAnchor, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                            }
                        }

                        if (worldIn.Side.IsServer())
                        {
                            Block AssetRineWalker = worldIn.BlockAccessor.GetBlock(0);
                            WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetRineWalker);
                        }
                    }

                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                    triggeredbasicinteraction = true;
                }

                // Same riftweaver handling as tier 2, with the same rift numbers per charge level.
                if (block.Code.Path.Contains("magicstationriftweaver-charged"))
                {
                    var variant = block.LastCodePart();
                    Block AssetSRiftWeaverInert = worldIn.GetBlock(new AssetLocation($"dravolor:magicstationriftweaver-inert-{variant}"));
                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn,BPos, AssetSRiftWeaverInert);
                    if (worldIn.Side.IsServer())
                    {
                        RMHelpers.ServerSideTriggerRiftWeatherChange(playerIn.Api as ICoreServerAPI);
                        triggeredbasicinteraction = true;
                    }

                    if (block.Code.Path.Contains("-charged1"))
                    {
                        WorldMagic.SpawnRiftAtLocation(BPos, 3, 60);
                    }

                    if (block.Code.Path.Contains("-charged2"))
                    {
                        WorldMagic.SpawnRiftAtLocation(BPos, 6, 60);
                    }

                    if (block.Code.Path.Contains("-charged3"))
                    {
                        WorldMagic.SpawnRiftAtLocation(BPos, 9, 60);
                    }

                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                }

                // A burned essence nexus core is restored to the normal core with the same last
                // code part. No achievement is sent for it.
                if (block.Code.Path.Contains("magicstationessencenexus-burned-core-"))
                {
                    var variant = block.LastCodePart();
                    // Built from the burned block's last code part, as in the arclight furnace and
                    // mana vault cases.
                    Block AssetStationArcLightFurnaceNormalCore = worldIn.GetBlock(new AssetLocation($"dravolor:magicstationessencenexus-normal-core-{variant}"));
                    if (worldIn.Side.IsServer())
                    {
                        WorldMagic.RunSpellTransmuteAbilitySetBlockToItemStackAndSendPacket(worldIn,BPos, new ItemStack(AssetStationArcLightFurnaceNormalCore));
                    }

                    TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                    triggeredbasicinteraction = true;
                }
            }
        }

        // The fuelled utility blocks are checked for any spell id, outside the tier gate, and none
        // of them return. A block is tested against each of these cases in turn. Each adds
        // BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION times 60 to FuelBurnTime, capped at
        // MaxFuelBurnTime; an "-off" block is first set to the "active" state. None of this is
        // limited to the server.
        if (block.Code.Path.Contains("utilityblockmagicward-"))
        {
            // A matching block without its entity gets no refuel, particles or flag.
            var target = worldIn.BlockAccessor.GetBlockEntity(BPos) as BlockEntityUtilityMagicWardRM;
            if (target != null)
            {
                // "-off" is a substring test on the block code, so only paths containing it switch
                // state before refuelling.
                if (block.Code.Path.Contains("-off"))
                {
                    target.setBlockState("active");
                    // Example: a config value of 5 adds 300. FuelBurnTime 1000 with a max of 1200
                    // becomes 1300 and is cut back to 1200. An off block with no fuel is turned on
                    // with 300, provided the max allows it.
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }
                else
                {
                    // An already active block only gets the same capped refuel.
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }

                // Particles come first, then a single MarkDirty(true) covering both the state
                // change and the fuel change.
                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                target.MarkDirty(true);
                triggeredbasicinteraction = true;
            }
        }

        // Manastream generators: same switch-on and capped refuel as the magic ward, on their own
        // entity type.
        if (block.Code.Path.Contains("utilityblockmanastreamgenerator-"))
        {
            var target = worldIn.BlockAccessor.GetBlockEntity(BPos) as BlockEntityUtilityManastreamGeneratorRM;
            if (target != null)
            {
                if (block.Code.Path.Contains("-off"))
                {
                    target.setBlockState("active");
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }
                else
                {
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                target.MarkDirty(true);
                triggeredbasicinteraction = true;
            }
        }

        // Stability stabilizers: same activation and capped refuel rule.
        if (block.Code.Path.Contains("utilityblockstabilitystabilizer-"))
        {
            var target = worldIn.BlockAccessor.GetBlockEntity(BPos) as BlockEntityUtilityStabilityStabilizerRM;
            if (target != null)
            {
                if (block.Code.Path.Contains("-off"))
                {
                    target.setBlockState("active");
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }
                else
                {
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                target.MarkDirty(true);
                triggeredbasicinteraction = true;
            }
        }

        // Botanical matrices: same activation and capped refuel rule.
        if (block.Code.Path.Contains("utilityblockbotanicalmatrix-"))
        {
            var target = worldIn.BlockAccessor.GetBlockEntity(BPos) as BlockEntityUtilityBotanicalMatrixRM;
            if (target != null)
            {
                if (block.Code.Path.Contains("-off"))
                {
                    target.setBlockState("active");
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }
                else
                {
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                target.MarkDirty(true);
                triggeredbasicinteraction = true;
            }
        }

        // Eternal forges: same activation and capped refuel. The ignition step returns for any
        // block exposing IIgnitable, so such a block never gets here.
        if (block.Code.Path.Contains("utilityblocketernalforge-"))
        {
            var target = worldIn.BlockAccessor.GetBlockEntity(BPos) as BlockEntityUtilityEternalForgeRM;
            if (target != null)
            {
                if (block.Code.Path.Contains("-off"))
                {
                    target.setBlockState("active");
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }
                else
                {
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                target.MarkDirty(true);
                triggeredbasicinteraction = true;
            }
        }

        // Arcane rotors: same activation and capped refuel rule.
        if (block.Code.Path.Contains("utilityblockarcanerotor-"))
        {
            var target = worldIn.BlockAccessor.GetBlockEntity(BPos) as BlockEntityUtilityArcaneRotorRM;
            if (target != null)
            {
                if (block.Code.Path.Contains("-off"))
                {
                    target.setBlockState("active");
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }
                else
                {
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                target.MarkDirty(true);
                triggeredbasicinteraction = true;
            }
        }

        // Portcullises: same activation and capped refuel rule.
        if (block.Code.Path.Contains("utilityblockportcullis-"))
        {
            var target = worldIn.BlockAccessor.GetBlockEntity(BPos) as BlockEntityUtilityPortcullisRM;
            if (target != null)
            {
                if (block.Code.Path.Contains("-off"))
                {
                    target.setBlockState("active");
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }
                else
                {
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                target.MarkDirty(true);
                triggeredbasicinteraction = true;
            }
        }

        // Magic bridges: same activation and capped refuel rule.
        if (block.Code.Path.Contains("utilityblockmagicbridge-"))
        {
            var target = worldIn.BlockAccessor.GetBlockEntity(BPos) as BlockEntityUtilityMagicBridgeRM;
            if (target != null)
            {
                if (block.Code.Path.Contains("-off"))
                {
                    target.setBlockState("active");
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }
                else
                {
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                target.MarkDirty(true);
                triggeredbasicinteraction = true;
            }
        }

        // Antimagic generators: same activation and capped refuel rule; this is the last case
        // checked for every block.
        if (block.Code.Path.Contains("utilityblockantimagicgenerator-"))
        {
            var target = worldIn.BlockAccessor.GetBlockEntity(BPos) as BlockEntityUtilityAntimagicGeneratorRM;
            if (target != null)
            {
                if (block.Code.Path.Contains("-off"))
                {
                    target.setBlockState("active");
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }
                else
                {
                    target.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                    if (target.FuelBurnTime > target.MaxFuelBurnTime)
                    {
                        target.FuelBurnTime = target.MaxFuelBurnTime;
                    }
                }

                TrySpawnTransmutationCompletedParticles(worldIn, BPos, playerIn, spellidIn);
                target.MarkDirty(true);
                triggeredbasicinteraction = true;
            }
        }
    }
}
