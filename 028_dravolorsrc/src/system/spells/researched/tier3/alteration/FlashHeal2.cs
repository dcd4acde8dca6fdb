/*
 * Heals one creature at once: the living creature under the caster's aim within range, or the
 * caster when nothing is aimed at. While casting, OnCastStep draws a particle sphere on the aimed
 * creature each tick. OnCastStop repeats the ray trace and applies Heal-type damage whose amount
 * comes from GetModifiedStats. It then plays the sound on the server, bursts particles on the
 * client and charges mana. Aiming at a dead target gives a failure message and costs nothing; no
 * buff or duration is kept, so the stop does all the work in one call.
 */
using Newtonsoft.Json;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using System.CodeDom;
using System.Diagnostics.Metrics;
using System.Net.Sockets;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class FlashHeal2 : SpellBase
    {
        public FlashHeal2() : base(ESpellNames.flashheal2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.FLASHHEAL2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.FLASHHEAL2_BASE_CASTTIME;
            this.Stats = DravoLor.configSpell.FLASHHEAL2_BASE_STATS;
            // Range caps both the ray trace that marks the target while casting and the one that
            // picks who is healed.
            this.Range = DravoLor.configSpell.FLASHHEAL2_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");

        }

        //signature for spellbase methods keep the same
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // When no creature is aimed at, no selection particles are drawn, although the
                // stop will still heal the caster.
                if (this.RayTraceDestinationSelectedEntityAgent(player, this.Range) != null)
                {
                    // The sphere is centred on the aimed creature's position, so it follows the
                    // creature as it moves between ticks.
                    var blockPos = this.RayTraceDestinationSelectedEntityAgent(player, this.Range).Pos.XYZ;
                    var rMin = 20;
                    var rMax = 210;
                    var gMin = 20;
                    var gMax = 220;
                    // The same colour arguments are passed to the completion burst in OnCastStop,
                    // so the two effects match.
                    this.TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250f, blockPos, rMin, rMax, gMin, gMax, 155, 25, 155, 35, 0.75f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                // damage holds the heal amount; it goes to ReceiveDamage with type Heal, so it
                // restores health instead of removing it.
                float damage = GetModifiedStats(player, this.Id);
                // The target is picked again at stop time, so whatever is aimed at now wins, not
                // what was aimed at during casting.
                var entityselected = this.RayTraceDestinationSelectedEntityAgent(player, this.Range);

                if (entityselected != null)
                {
                    // Aiming at a dead creature fails the cast; it does not fall back to healing
                    // the caster.
                    if (entityselected.Alive)
                    {
                        entityselected.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Unknown, Type = EnumDamageType.Heal }, damage);
                        // The temporary effect lasts 3 seconds and is keyed by this spell's id.
                        this.StatusEffects.StartTemporaryParticleEffect(entityselected, this.Id, 3f);
                        this.PlayerMessageGeneric(player, "msg-world-startspelleffect-flashheal2target");

                        // The sound is played only on the server, with a range of 16 and volume 1;
                        // the particles below are spawned only on the client.
                        if (player.World.Side.IsServer())
                        {
                            player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                        }

                        if (player.World.Side.IsClient())
                        {
                            var rMin = 20;
                            var rMax = 210;
                            var gMin = 20;
                            var gMax = 220;
                            TrySpawnParticlesEntityCompletionSphere(player, 100, true, entityselected.Pos.XYZ, rMin, rMax, gMin, gMax, 155, 25, 155, 35, 0.75f);
                        }

                        // Mana is charged only after a successful heal, with no side check, so it
                        // runs on whichever side OnCastStop runs.
                        this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                    }
                    else
                    {
                        // This failure path sends the "-targetisdead" suffix and spends no mana.
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                    }
                }
                else
                {

                    // With nothing aimed at, the caster heals themself, using the same amount,
                    // message pattern, sound and burst as the targeted path.
                    if (player.Alive)
                    {
                        player.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Unknown, Type = EnumDamageType.Heal }, damage);
                        this.StatusEffects.StartTemporaryParticleEffect(player, this.Id, 3f);
                        this.PlayerMessageGeneric(player, "msg-world-startspelleffect-flashheal2");

                        if (player.World.Side.IsServer())
                        {
                            player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                        }

                        if (player.World.Side.IsClient())
                        {
                            TrySpawnParticlesEntityCompletionSphere(player, 100, true, player.Pos.XYZ, 20, 210, 20, 220, 155, 25, 155, 35, 0.75f);
                        }

                        this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                    }
                    else
                    {
                        // Reached only when the caster is dead; it reuses the target-is-dead
                        // message and charges nothing.
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                    }
                }
            }
        }


        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
