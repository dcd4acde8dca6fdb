/*
 * Grants a timed mining-speed buff. The constructor loads cost, cast time, duration and strength
 * from the spell config, and only OnCastStop does real work, while start, step and cancel are
 * inert. OnCastStop handles both a fresh cast on the caster and the restore of a buff that still
 * has duration left, and a restore may land on a selected companion. A restore reapplies the stat
 * without sound or mana cost. The stat travels through the shared dic field, which is cleared and
 * refilled on every stop.
 */
using Newtonsoft.Json;
using dravolor.src.common.entity;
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
    public class Excavation2 : SpellBase
    {
        public Excavation2() : base(ESpellNames.excavation2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.EXCAVATION2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.EXCAVATION2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.EXCAVATION2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.EXCAVATION2_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // The school is lower-cased into the path, so alteration resolves to
            // dravolor:sounds/effects/castcomplete-alteration.ogg, a sound shared by every
            // spell of this school.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        //signature for spellbase methods keep the same
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }

        /// <summary>
        /// Returns false on every tick and does no per-tick work; nothing is applied until the
        /// stop.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only players can cast this spell; any other agent turns the stop into a no-op, with
            // no buff applied and no mana spent.
            if (byEntity is not EntityPlayer player)
            {
                return;
            }

            // The leftover duration passed in decides whether this call is a fresh cast or the
            // restore of an existing buff.
            bool isRestoreExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
            EntityAgent target = player;

            // A companion can receive the buff only on a restore; a fresh cast always targets the
            // caster, even with a companion selected.
            if (isRestoreExistingBuff && (entitySel?.Entity is EntityCompanionRM companionRestoreBuff))
            {
                target = companionRestoreBuff;
            }

            //main functionality
            float effectiveDuration = this.GetEffectiveDuration(player, durationleftafterlogoutIn);
            // The mining-speed multiplier comes from GetModifiedStats for this spell id rather
            // than from the raw Stats value.
            float modifiedStats = GetModifiedStats(player, this.Id);

            // dic is shared state, so it is cleared first to keep entries left by an earlier cast
            // out of this buff.
            dic.Clear();

            if (!dic.ContainsKey(EPlayerStats.miningSpeedMul.ToString()))
            {
                dic.Add(EPlayerStats.miningSpeedMul.ToString(), modifiedStats);
            }

            // The last argument is true only for a fresh cast, so ApplyChangesTypeBuff can tell a
            // new buff from a restored one.
            ApplyChangesTypeBuff(effectiveDuration, this.StatusEffects, dic, target, isspellscrollIn, applyAsInfiniteIn, (!isRestoreExistingBuff));

            //sound
            if (!isRestoreExistingBuff && player.World.Side.IsServer())
            {
                player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
            }
            
            // Mana is charged only on a fresh cast, so restoring the buff after logout does not
            // bill the player a second time.
            if (!isRestoreExistingBuff)
            {
                ConsumeManaForSpell(player, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Always returns true and undoes nothing, because nothing is applied before the stop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
