/*
 * Casts a light-essence ignition at the block the caster's view ray hits within Range. While the
 * cast is held, OnCastStep keeps drawing a particle sphere at that block. On release, OnCastStop
 * resolves the same ray target again and fires the generic ignite hooks of any IIgnitable block
 * there. It then runs a type-specific path for firepits, forges, bloomeries and clay ovens, either
 * rewriting their saved attributes or calling TryIgnite. Each matching path sends an effect packet
 * and charges mana; if none matched, the caster gets a wrong-block message.
 */
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;

namespace dravolor.src.system.spells.researched.tier2.general;

public class Ignite2: SpellBase
{
    /// <summary>
    /// All tuning comes from the shared spell config: cost, cast time, range and Stats, which
    /// OnCastStop uses as the target temperature. Change those values there. The success sound path
    /// is built from the lower-cased school name.
    /// </summary>
    public Ignite2() : base(nameof(ESpellNames.ignite2))
    {
        Tier = 2;
        EssenceType = nameof(ESpellEssenceType.light);
        School = nameof(ESpellSchool.general);
        ManaCost = DravoLor.configSpell.IGNITE2_BASE_MANACOST;
        CastTime = DravoLor.configSpell.IGNITE2_BASE_CASTTIME;
        Stats = DravoLor.configSpell.IGNITE2_BASE_STATS;
        Range = DravoLor.configSpell.IGNITE2_BASE_RANGE;
        RunParticlesCasting = nameof(EParticleSpellEffects.castinglight);
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }
    
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        
    }
    
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // The target is recomputed on every step, so the particle sphere follows the caster's aim
        // for as long as the cast is held.
        if (byEntity is EntityPlayer player && RayTraceDestinationSelectedBlockPosition(player, Range) != null)
        {
            Vec3d destinationBlockPosition = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();

            var alpha = 120;
            var red = 40;
            var green = 0;
            var blue = 220;

            TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, destinationBlockPosition.AsBlockPos, alpha, red,
                green, blue, 125, 95, 15, 35, 0.75f);
        }
        
        return false;
    }
    
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer player)
        {
            var errormessage = true;

            // The target comes from a fresh ray trace rather than the blockSel argument, so it
            // matches the block the particles were drawn on during OnCastStep.
            var blockSelPos = RayTraceDestinationSelectedBlockPosition(player, Range);
            if (blockSelPos != null)
            {
                var blockaccessor = byEntity.World.GetCachingBlockAccessor(false, false);
                // min and max are copies of the same position, so WalkBlocks visits exactly one
                // block and the lambda runs at most once. That is what limits mana to one
                // ConsumeManaForSpell per cast; widening this box would charge once for every
                // matching block inside it.
                var min = blockSelPos.AddCopy(0, 0, 0);
                var max = blockSelPos.AddCopy(0, 0, 0);
                blockaccessor.Begin();
                blockaccessor.WalkBlocks(min, max,
                    (block, x, y, z) =>
                    {
                        var bpos = new BlockPos(x, y, z, 0);
                        // Any block offering IIgnitable has all three hooks fired with zero
                        // seconds of ignition time, separately from the type branches below. A
                        // forge also gets TryIgnite here, and the forge branch then rewrites its
                        // attributes as well.
                        var b = blockaccessor.GetBlock(bpos).GetInterface<IIgnitable>(player.World, bpos);
                        if (b != null)
                        {
                            var handling = EnumHandling.PreventSubsequent;

                            b.OnTryIgniteBlockOver(player, bpos, 0.0f, ref handling);
                            b.OnTryIgniteBlock(player, bpos, 0.0f);
                            // OnTryIgniteStack receives the caster's right-hand slot, so the hook
                            // sees whatever item is held while casting.
                            b.OnTryIgniteStack(player, bpos, player.RightHandItemSlot, 0.0f);

                            if (blockaccessor.GetBlockEntity(bpos) is BlockEntityForge forge) forge.TryIgnite();
                        }

                        if (block is BlockFirepit)
                        {
                            if (player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) is BlockEntityFirepit entity &&
                                entity != null)
                            {
                                // State is changed by a round trip through a TreeAttribute:
                                // serialise the entity, edit the keys, then load it back with
                                // FromTreeAttributes. The key names must match what the block
                                // entity reads back, otherwise the edit has no effect.
                                var tree = new TreeAttribute();
                                entity.ToTreeAttributes(tree);

                                if (tree.HasAttribute("furnaceTemperature"))
                                {
                                    // Temperature is only ever raised here, never lowered. With
                                    // Stats at 300, a pit at 150 becomes 300, while a pit at 500
                                    // stays at 500.
                                    if (tree.GetFloat("furnaceTemperature", 1) <= Stats)
                                    {
                                        tree.SetFloat("furnaceTemperature", Stats);
                                    }

                                    // These keys allow the fuel to ignite, give a one-second fuel
                                    // burn time and stamp the current calendar hour as the
                                    // extinguish time.
                                    tree.SetBool("canIgniteFuel", true);
                                    tree.SetFloat("fuelBurnTime", 1);
                                    tree.SetDouble("extinguishedTotalHours", player.World.Calendar.TotalHours);
                                    entity.FromTreeAttributes(tree, player.World);
                                }

                                // MarkDirty(true) runs even when the attribute edit was skipped,
                                // so a targeted firepit is always resent and redrawn.
                                entity.MarkDirty(true);
                            }

                            // The effect packet and the mana charge follow any type match, even
                            // when no block entity was found and nothing changed.
                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4,
                                Id);

                            ConsumeManaForSpell(player, Id, isspellscrollIn);
                            errormessage = false;
                        }
                        else if (block is BlockForge)
                        {
                            if (player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) is BlockEntityForge entity &&
                                entity != null)
                            {
                                var tree = new TreeAttribute();
                                entity.ToTreeAttributes(tree);

                                // The forge's burning flag is set, then every non-empty slot's
                                // stack is set straight to Stats. A forge's contents therefore
                                // reach that temperature at once instead of warming up.
                                tree.SetInt("burning", 1);
                                entity.FromTreeAttributes(tree, player.World);

                                foreach (var itemslot in entity.Inventory)
                                {
                                    if (itemslot == null || itemslot.Empty || itemslot.Itemstack == null || itemslot.Itemstack.Collectible == null) continue;
                                    itemslot.Itemstack.Collectible.SetTemperature(player.World, itemslot.Itemstack, Stats);
                                    itemslot.MarkDirty();
                                }

                                entity.MarkDirty(true);
                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4,
                                Id);

                            ConsumeManaForSpell(player, Id, isspellscrollIn);
                            errormessage = false;
                        }
                        else if (block is BlockBloomery)
                        {
                            if (player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) is BlockEntityBloomery entity &&
                                entity != null)
                            {
                                entity.TryIgnite();
                                entity.MarkDirty(true);
                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4,
                                Id);

                            ConsumeManaForSpell(player, Id, isspellscrollIn);
                            errormessage = false;
                        }
                        else if (block is BlockClayOven)
                        {
                            if (player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) is BlockEntityOven entity &&
                                entity != null)
                            {
                                var tree = new TreeAttribute();
                                entity.ToTreeAttributes(tree);
                                // The oven gets fixed values of 250 for tfuel and temp,
                                // independent of Stats, plus the burn flag, and only then is
                                // TryIgnite called.
                                tree.SetFloat("tfuel", 250f);
                                tree.SetFloat("temp", 250f);
                                tree.SetInt("burn", 1);
                                entity.FromTreeAttributes(tree, player.World);
                                entity.TryIgnite();
                                entity.MarkDirty(true);
                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4,
                                Id);

                            ConsumeManaForSpell(player, Id, isspellscrollIn);
                            errormessage = false;
                        }
                    }, false);
                blockaccessor.Dispose();
                // errormessage stays true only when the block was none of the four handled types.
                // An IIgnitable block of any other type still had its hooks run above, but it also
                // produces this message.
                if (errormessage)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");
                }
                
                // The sound plays on the server only, at the target block, with a range of 16. It
                // plays whether or not anything was ignited.
                if (byEntity.World.Side.IsServer()) byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, blockSelPos.X, blockSelPos.Y, blockSelPos.Z, null, 1f, 16f, 1f);
            }
            else
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
            }
        }
    }
    
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
