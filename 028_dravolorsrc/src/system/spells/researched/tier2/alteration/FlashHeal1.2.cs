/*
 * Implements a tier-2 light instant heal that picks its target by ray tracing from the caster out
 * to Range. While the cast is held, OnCastStep spawns selection particles on whatever entity the
 * trace currently hits. On release, OnCastStop heals that entity, or the caster when nothing is
 * hit, by the GetModifiedStats amount delivered as Heal-type damage. Sound, an effect packet, a
 * chat message and mana use follow only a heal that actually lands. Completion particles are then
 * drawn wherever a new trace finds an entity; there is no duration or logout restore.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    /// <summary>
    /// FlashHeal1 spell implementation.
    /// Type: Instant | Tier: 2 | School: alteration | Essence: light
    /// </summary>
    public class FlashHeal1 : SpellBase
    {
        /// <summary>
        /// Cost, cast time, heal strength and targeting Range come from DravoLor.configSpell; no
        /// Duration is set because the effect is immediate.
        /// </summary>
        public FlashHeal1() : base(ESpellNames.flashheal1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.FLASHHEAL1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.FLASHHEAL1_BASE_CASTTIME;
            this.Stats = DravoLor.configSpell.FLASHHEAL1_BASE_STATS;
            this.Range = DravoLor.configSpell.FLASHHEAL1_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// OnCastStart hook - no additional behavior for this spell.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
        }

        /// <summary>
        /// OnCastStep hook - spawns selection particles around the targeted entity.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Non-player casters get no particles; the method still returns false.
            if (byEntity is EntityPlayer playerCaster)
            {
                // The trace runs on every step, so the particles follow the target as the caster
                // aims; when it finds nothing, no particles appear that step.
                if (RayTraceDestinationSelectedEntityAgent(playerCaster, Range) is not null)
                {
                    // The particle sphere is centered on the hit entity's current position.
                    Vec3d targetPos = RayTraceDestinationSelectedEntityAgent(playerCaster, Range).Pos.XYZ;
                    int minPRed = 20;
                    int maxPRed = 210;
                    int minPGreen = 20;
                    int maxPGreen = 220;
                    int minPBlue = 155;
                    int maxPBlue = 25;
                    int minPOpacity = 155;
                    int maxPOpacity = 35;
                    float maxSize = 0.75f;
                    TrySpawnParticlesEntitySelectionSphere(playerCaster, 10, false, 250, targetPos, minPRed, maxPRed, minPGreen, maxPGreen, minPBlue, maxPBlue, minPOpacity, maxPOpacity, maxSize);
                }
            }
            // The step hook returns false whether or not a target was found.
            return false;
        }

        /// <summary>
        /// Instant/single-target cast behavior: targets selected entity or caster
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0)
        {
            // Only player casters can heal; any other agent produces no effect and spends no mana.
            if (byEntity is EntityPlayer playerCaster)
            {
                // The heal amount comes from GetModifiedStats, so a modified value of 6 is applied
                // as 6 points of Heal-type damage, which the game treats as healing.
                float lastingdamage1 = GetModifiedStats(playerCaster, Id);
                // This trace decides the branch: a hit entity becomes the target, and null falls
                // back to healing the caster.
                Entity targetEntity = RayTraceDestinationSelectedEntityAgent(playerCaster, Range);
                if (targetEntity is not null)
                {
                    // A hit entity that is not alive gets nothing: no heal, packet, sound or mana
                    // charge, and the caster is not healed instead.
                    if (targetEntity.Alive)
                    {
                        //1- add damage
                        targetEntity.ReceiveDamage(new DamageSource()
                        {
                            Source = EnumDamageSource.Unknown,
                            Type = EnumDamageType.Heal
                        }, lastingdamage1); //+
                        //2- send server packets
                        if (targetEntity is EntityAgent)
                        {
                            // The effect packet is sent only for EntityAgent targets, while the
                            // heal above applies to any live entity the trace returned.
                            RMHelpers.SendPacketSpellEffectEntityPos(targetEntity.World, targetEntity.Pos, targetEntity.EntityId, 3, ESpellNames.flashheal1.ToString(), playerCaster.PlayerUID);
                        }
                        // The message key differs by branch: the target variant here, the plain
                        // key when the caster heals themself.
                        PlayerMessageGeneric(playerCaster, "msg-world-startspelleffect-flashheal1target");
                        //3- play sound
                        if (byEntity.World.Side == EnumAppSide.Server)
                        {
                            // The sound plays at the caster rather than at the target, and only on
                            // the server.
                            byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, pitch: 1f, range: 16, 1f);
                        }
                        //4- consume mana after first cast
                        ConsumeManaForSpell(playerCaster, Id, isspellscrollIn);
                    }
                }
                else
                {
                    // The self-heal needs the caster to be alive; a dead caster gets no heal and
                    // is charged no mana.
                    if (byEntity.Alive)
                    {
                        //1- add damage
                        byEntity.ReceiveDamage(new DamageSource()
                        {
                            Source = EnumDamageSource.Unknown,
                            Type = EnumDamageType.Heal
                        }, lastingdamage1); //+
                        //2- send server packets
                        RMHelpers.SendPacketSpellEffectEntityPos(byEntity.World, byEntity.Pos, byEntity.EntityId, 3, ESpellNames.flashheal1.ToString(), playerCaster.PlayerUID);
                        // The self-heal branch always sends the packet, since the caster is an
                        // EntityAgent.
                        PlayerMessageGeneric(playerCaster, "msg-world-startspelleffect-flashheal1");
                        //3- play sound
                        if (byEntity.World.Side == EnumAppSide.Server)
                        {
                            byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, pitch: 1f, range: 16, 1f);
                        }
                        //4- consume mana after first cast
                        ConsumeManaForSpell(playerCaster, Id, isspellscrollIn);
                    }
                }
                // Completion particles depend on a fresh trace, not on which branch ran, so they
                // appear whenever an entity is hit now, including a dead one that was not healed.
                if (RayTraceDestinationSelectedEntityAgent(playerCaster, Range) is not null)
                {
                    Vec3d targetPos = RayTraceDestinationSelectedEntityAgent(playerCaster, Range).Pos.XYZ;
                    int minPRed = 20;
                    int maxPRed = 210;
                    int minPGreen = 20;
                    int maxPGreen = 220;
                    int minPBlue = 155;
                    int maxPBlue = 25;
                    int minPOpacity = 155;
                    int maxPOpacity = 35;
                    float maxSize = 0.75f;
                    // The colour and size bounds match the selection particles from OnCastStep, so
                    // the cast and the completion look alike.
                    TrySpawnParticlesEntityCompletionSphere(playerCaster, 100, true, targetPos, minPRed, maxPRed, minPGreen, maxPGreen, minPBlue, maxPBlue, minPOpacity, maxPOpacity, maxSize);
                }
            }
        }

        /// <summary>
        /// OnCastCancel hook - always allows cancelling.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }
    }
}
