/*
 * Repairs the decorative block under the caster's crosshair, adding to its repair state when the
 * world's clutter rule makes such blocks obtainable only once repaired. While the cast is held,
 * OnCastStep draws a particle sphere at the ray-traced target. OnCastStop instead reads
 * player.BlockSelection, checks the land claim for build-or-break rights and consults GetRule.
 * Only when all of these pass does it edit the block's shape behaviour, send an effect packet and
 * charge mana. Any path that stops short sends a wrong-block message instead.
 */
using System;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;

namespace dravolor.src.system.spells.researched.tier2.general;

public class MendObject1: SpellBase
{
    public MendObject1() : base(nameof(ESpellNames.mendobject1))
    {
        Tier = 2;
        EssenceType = nameof(ESpellEssenceType.neutral);
        School = nameof(ESpellSchool.general);
        ManaCost = DravoLor.configSpell.MENDOBJECT1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.MENDOBJECT1_BASE_CASTTIME;
        Range = DravoLor.configSpell.MENDOBJECT1_BASE_RANGE;
        RunParticlesCasting = nameof(EParticleSpellEffects.castingneutral);
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        
    }

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        if (byEntity is EntityPlayer player && RayTraceDestinationSelectedBlockPosition(player, Range) != null)
        {
            Vec3d destinationBlockPosition = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();

            var alpha = 150;
            var red = 50;
            var green = 50;
            var blue = 220;

            TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, destinationBlockPosition.AsBlockPos, alpha, red,
                green, blue, 100, 200, 100, 35, 0.75f);
        }

        return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer player)
        {
            bool failed = true;

            // The stop step uses the caster's current block selection rather than the ray trace
            // used for particles. With no selection, nothing is checked and no sound plays.
            if (player.BlockSelection == null)
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
            }
            else
            {
                IPlayer byPla = (byEntity as EntityPlayer)?.Player;
                // The claim check requires build-or-break rights, so casting on a block inside a
                // claim the caster cannot build in ends with the wrong-block message.
                if (player.World.Claims.TryAccess(byPla, player.BlockSelection.Position, EnumBlockAccessFlags.BuildOrBreak))
                {
                    float dr = 1;
                    if (dr > 0)
                    {
                        // Only the Reparable rule lets the spell act; under AlwaysObtain or
                        // NeverObtain, the cast falls through to failure.
                        var rule = this.GetRule(player.World);
                        if (rule == EnumClutterDropRule.Reparable)
                        {
                            var behavior = player.BlockSelection.Block.GetBEBehavior<BEBehaviorShapeFromAttributes>(player.BlockSelection.Position);
                            if (behavior != null && behavior.reparability > 1)
                            {
                                // With dr fixed at 1, each cast adds 5 / (reparability - 1). For
                                // reparability 3 that is 5 / 2 = 2.5; for reparability 6 it is 5 /
                                // 5 = 1.
                                behavior.repairState += dr * 5 / ((float)behavior.reparability - 1);
                                behavior.Blockentity.MarkDirty(true);
                                RMHelpers.SendPacketSpellEffectBlockPos(player.World, player.BlockSelection.Position.Add(0, 0, 0),
                                    4, Id);
                                ConsumeManaForSpell(player, Id, isspellscrollIn);
                                failed = false;
                            }
                        }
                    }
                }
                
                if (failed) PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");
                
                // The sound plays on the server at the selected block, even when the mend failed.
                if (byEntity.World.Side.IsServer()) byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.BlockSelection.Position.X, player.BlockSelection.Position.Y, player.BlockSelection.Position.Z, null, 1f, 16f, 1f);
            }
        }
    }
    
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
    
    /// <summary>
    /// Reads the world config key clutterObtainable, defaulting to ifrepaired, and compares it in
    /// lower case. yes maps to AlwaysObtain and no maps to NeverObtain; every other value,
    /// including the default, maps to Reparable.
    /// </summary>
    protected EnumClutterDropRule GetRule(IWorldAccessor world)
    {
        string raw = world.Config.GetString("clutterObtainable", "ifrepaired").ToLowerInvariant();

        if (raw == "yes") return EnumClutterDropRule.AlwaysObtain;
        if (raw == "no") return EnumClutterDropRule.NeverObtain;
        return EnumClutterDropRule.Reparable;
    }
}
