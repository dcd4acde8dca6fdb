/*
 * Defines a tier-two light-essence alteration spell that heals the living creature the caster is
 * looking at within range, or the caster when no creature is selected. While the cast runs,
 * OnCastStep marks the selected target with a particle sphere. OnCastStop finds the target again
 * and applies the heal. It then starts a temporary particle effect and messages the player. The
 * server plays the completion sound and the client draws completion particles. Mana is charged
 * only after a heal has been applied, so a dead target or a dead caster costs nothing.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class FlashHeal1 : SpellBase
    {
        /// <summary>
        /// All tuning values are read from DravoLor.configSpell when the spell object is
        /// built. The sound path is built from the lower-cased school name, so "alteration" gives
        /// castcomplete-alteration.ogg.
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
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Does nothing when the cast starts; targeting and effects happen on each tick and on
        /// release.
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
            // The ray trace needs an EntityPlayer, so other casters get no selection particles.
            if (byEntity is EntityPlayer player)
            {
                // The trace runs twice on each tick, once to test for a target and once to read
                // its position. When nothing is in range, no particles are drawn.
                if (this.RayTraceDestinationSelectedEntityAgent(player, this.Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d pos = this.RayTraceDestinationSelectedEntityAgent(player, this.Range).Pos.XYZ;

                    // Loop count and base colour for the selection sphere drawn around the target.
                    int maxloopsmall = 20;
                    int rValueDesired = 210;
                    int gValueDesired = 20;
                    int bValueDesired = 220;

                    this.TrySpawnParticlesEntitySelectionSphere(
                        player,
                        10,
                        false,
                        250,
                        pos,

                        maxloopsmall,
                        rValueDesired,
                        gValueDesired,
                        bValueDesired,
                        155,
                        25,
                        155,
                        35,

                        0.75f);
                }
            }

            // Returns false on every tick, whether or not a target was found.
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
            // Casters that are not players fall through with no effect and no mana cost.
            if (byEntity is EntityPlayer player)
            {
                // The heal is the spell's stats after the caster's modifiers. It is worked out
                // before the target is known, so a target and the caster receive the same amount.
                float healamount = this.GetModifiedStats(player, this.Id);

                // A living agent within Range becomes the target. When the trace finds nothing,
                // the else branch heals the caster instead.
                Entity entity = this.RayTraceDestinationSelectedEntityAgent(player, this.Range);

                if (entity != null)
                {
                    if (entity.Alive == true)
                    {
                        // The heal goes through ReceiveDamage with the Heal damage type, so
                        // healamount raises the entity's health instead of lowering it.
                        entity.ReceiveDamage(new DamageSource()
                        {
                            Source = EnumDamageSource.Internal,
                            Type = EnumDamageType.Heal,
                        }, healamount);

                        this.StatusEffects.StartTemporaryParticleEffect(entity, this.Id, 3);

                        this.PlayerMessageGeneric(player, "msg-world-startspelleffect-flashheal1target");

                        // The server plays the sound once at the caster's position, not at the
                        // target, with an audible range of 16.
                        if (player.World.Side.IsServer())
                        {
                            player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                        }

                        // Completion particles run on the client only and burst at the target's
                        // position with the finished flag set.
                        if (player.World.Side.IsClient())
                        {
                            int maxloopbig = 20;
                            int rValueDesired = 210;
                            int gValueDesired = 20;
                            int bValueDesired = 220;

                            this.TrySpawnParticlesEntityCompletionSphere(
                                player, 
                                100, 
                                true, 
                                entity.Pos.XYZ,

                                maxloopbig,
                                rValueDesired,
                                gValueDesired,
                                bValueDesired,
                                155,
                                25,
                                155,
                                35, 

                                0.75f);
                        }

                        // Mana is charged only after the heal has been applied, and the scroll
                        // flag is passed through.
                        this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                    }
                    else
                    {
                        // A dead target fails the cast with a message and returns before any mana
                        // is spent.
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                        return;
                    }
                }
                else
                {
                    // The self-heal path matches the target branch, but uses the caster for the
                    // heal and the particles and sends a separate message key.
                    if (player.Alive == true)
                    {
                        player.ReceiveDamage(new DamageSource()
                        {
                            Source = EnumDamageSource.Internal,
                            Type = EnumDamageType.Heal,
                        }, healamount);

                        this.StatusEffects.StartTemporaryParticleEffect(player, this.Id, 3);

                        this.PlayerMessageGeneric(player, "msg-world-startspelleffect-flashheal1");

                        if (player.World.Side.IsServer())
                        {
                            player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                        }

                        if (player.World.Side.IsClient())
                        {
                            int maxloopbig = 20;
                            int rValueDesired = 210;
                            int gValueDesired = 20;
                            int bValueDesired = 220;

                            this.TrySpawnParticlesEntityCompletionSphere(
                                player, 
                                100, 
                                true, 
                                player.Pos.XYZ,

                                maxloopbig,
                                rValueDesired,
                                gValueDesired,
                                bValueDesired,
                                155,
                                25,
                                155,
                                35,

                                0.75f);
                        }

                        this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                    }
                    else
                    {
                        // Reached only when the caster is dead; it reuses the dead-target message.
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Always returns true, whatever the cancel reason. Nothing needs undoing, because mana is
        /// charged only in OnCastStop.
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
            return true;
        }
    }
}
