/*
 * This tier-1 spell heats or lights the single block that was ray-traced when the cast is
 * released. The block first gets any IIgnitable hooks. After that, the spell gives a direct state
 * change to a firepit, forge, bloomery or clay oven. Each of those four types sends an effect
 * packet, charges mana and clears the failure flag. Other blocks get a "-wrongblockselected"
 * message and are not charged. While the cast is held, OnCastStep spawns particles at the target
 * using an inherited helper.
 */
using dravolor;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
#nullable disable
namespace dravolor.src.system.spells.researched.tier1.general;
public class Ignite1 : SpellBase
{
    public Ignite1() : base(ESpellNames.ignite1.ToString())
    {
        Tier = 1;
        EssenceType = ESpellEssenceType.light.ToString();
        School = ESpellSchool.general.ToString();
        // Cost, cast time, strength (Stats) and range are all read from the spell config when the
        // spell is constructed.
        ManaCost = DravoLor.configSpell.IGNITE1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.IGNITE1_BASE_CASTTIME;
        Stats = DravoLor.configSpell.IGNITE1_BASE_STATS;
        Range = DravoLor.configSpell.IGNITE1_BASE_RANGE;
        RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;
            // The target is traced twice on each step, once to check for null and once to get the
            // position that is used.
            if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
            {
                Vec3d sphereblockpos = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                int r = 120;
                int g = 40;
                int b = 0;
                int a = 220;
                TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, sphereblockpos.AsBlockPos, r, g, b, a, 125, 95, 15, 35, 0.75f);
            }
        }
        return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;
            bool errormessage = true;
            BlockPos pos = RayTraceDestinationSelectedBlockPosition(player, Range);
            if (pos == null)
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                return;
            }
            ICachingBlockAccessor blockaccessor = player.World.GetCachingBlockAccessor(false, false);
            // The minimum and maximum corners are the same, so WalkBlocks visits exactly one
            // position: the target block.
            BlockPos minpos = pos.AddCopy(0, 0, 0);
            BlockPos maxpos = pos.AddCopy(0, 0, 0);
            blockaccessor.Begin();
            blockaccessor.WalkBlocks(minpos, maxpos, delegate (Block block, int x, int y, int z)
            {
                BlockPos blockPos = new BlockPos(x, y, z, player.Pos.Dimension);
                // The block is read again through the caching accessor so its IIgnitable interface
                // can be looked up; the type checks below use the walk's own block argument.
                Block block1 = blockaccessor.GetBlock(blockPos);

                // The IIgnitable path calls the ignite-over, ignite-block and ignite-stack hooks
                // in order, with 0 seconds and the player's right-hand slot. It also calls
                // TryIgnite on a forge block entity. On its own, this path neither clears the
                // failure flag nor charges mana.
                IIgnitable ignitable = block1.GetInterface<IIgnitable>(player.World, blockPos);
                if (ignitable != null)
                {
                    EnumHandling handling = EnumHandling.PreventDefault;
                    ignitable.OnTryIgniteBlockOver(player, blockPos, 0, ref handling);
                    ignitable.OnTryIgniteBlock(player, blockPos, 0);
                    ignitable.OnTryIgniteStack(player, blockPos, player.RightHandItemSlot, 0);
                    BlockEntityForge beforge = blockaccessor.GetBlockEntity(blockPos) as BlockEntityForge;
                    if (beforge != null)
                    {
                        beforge.TryIgnite();
                    }
                }

                if (block is BlockFirepit)
                {
                    BlockEntityFirepit be = player.World.BlockAccessor.GetBlockEntity(blockPos) as BlockEntityFirepit;
                    if (be != null)
                    {
                        TreeAttribute trgioasn = new TreeAttribute();
                        be.ToTreeAttributes(trgioasn);
                        if (trgioasn.HasAttribute("furnaceTemperature"))
                        {
                            // The firepit temperature is raised only upward. For example, with
                            // Stats at 300, a temperature of 20 becomes 300, but 500 stays at 500.
                            // The fuel flags, a burn time of 1 and the current calendar hour are
                            // then written back through the tree.
                            if (trgioasn.GetFloat("furnaceTemperature", 1) <= Stats)
                            {
                                trgioasn.SetFloat("furnaceTemperature", Stats);
                            }
                            trgioasn.SetBool("canIgniteFuel", true);
                            trgioasn.SetFloat("fuelBurnTime", 1);
                            trgioasn.SetDouble("extinguishedTotalHours", player.World.Calendar.TotalHours);
                            be.FromTreeAttributes(trgioasn, player.World);
                        }
                        // The firepit is marked dirty even if its tree had no furnaceTemperature.
                        be.MarkDirty(true);
                    }
                    // Each matched block type sends the packet, charges mana and clears the flag,
                    // even if its block entity could not be found.
                    RMHelpers.SendPacketSpellEffectBlockPos(player.World, blockPos.Add(0, 0, 0), 4, Id);
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                    errormessage = false;
                }
                if (block is BlockForge)
                {
                    BlockEntityForge bf = player.World.BlockAccessor.GetBlockEntity(blockPos) as BlockEntityForge;
                    if (bf != null)
                    {
                        TreeAttribute treeattr = new TreeAttribute();
                        bf.ToTreeAttributes(treeattr);
                        // The forge's burning flag is set through a tree round-trip. Every
                        // occupied inventory slot then has its stack's temperature set directly to
                        // Stats; stacks with no collectible are skipped.
                        treeattr.SetInt("burning", 1);
                        bf.FromTreeAttributes(treeattr, player.World);
                        foreach (ItemSlot slot in bf.Inventory)
                        {
                            if (slot != null && !slot.Empty && slot.Itemstack != null)
                            {
                                if (slot.Itemstack.Collectible == null) continue;
                                slot.Itemstack.Collectible.SetTemperature(player.World, slot.Itemstack, Stats, true);
                                slot.MarkDirty();
                            }
                        }
                        bf.MarkDirty(true);
                    }
                    RMHelpers.SendPacketSpellEffectBlockPos(player.World, blockPos.Add(0, 0, 0), 4, Id);
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                    errormessage = false;
                }
                if (block is BlockBloomery)
                {
                    BlockEntityBloomery beb = player.World.BlockAccessor.GetBlockEntity(blockPos) as BlockEntityBloomery;
                    if (beb != null)
                    {
                        // The bloomery is lit only through its own TryIgnite; its tree state is
                        // not changed.
                        beb.TryIgnite();
                        beb.MarkDirty(true);
                    }
                    RMHelpers.SendPacketSpellEffectBlockPos(player.World, blockPos.Add(0, 0, 0), 4, Id);
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                    errormessage = false;
                }
                if (block is BlockClayOven)
                {
                    BlockEntityOven bo = player.World.BlockAccessor.GetBlockEntity(blockPos) as BlockEntityOven;
                    if (bo != null)
                    {
                        TreeAttribute treeattr = new TreeAttribute();
                        bo.ToTreeAttributes(treeattr);
                        // Oven fuel and temperature are set to 100 and the burn flag to 1 in its
                        // tree before TryIgnite is called.
                        treeattr.SetFloat("tfuel", 100);
                        treeattr.SetFloat("temp", 100);
                        treeattr.SetInt("burn", 1);
                        bo.FromTreeAttributes(treeattr, player.World);
                        bo.TryIgnite();
                        bo.MarkDirty(true);
                    }
                    RMHelpers.SendPacketSpellEffectBlockPos(player.World, blockPos.Add(0, 0, 0), 4, Id);
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                    errormessage = false;
                }
            }, false);
            blockaccessor.Dispose();
            // The flag is still set only when the block was none of the four handled types, and
            // the message key here differs from the one used when there is no target.
            if (errormessage)
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");
            }
            // The sound plays on the server whenever a target existed, including after a
            // wrong-block failure.
            if (byEntity.World.Side.IsServer())
            {
                byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, pos.X, pos.Y, pos.Z, null, volume: 1f, range: 16f, pitch: 1f);
            }
        }
    }

    /// <summary>
    /// Cancelling is always allowed, since every change happens only at cast stop.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
