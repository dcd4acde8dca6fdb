/*
 * Applies a timed buff, built from StatusEffects, either to the caster or to a selected companion
 * through the shared ApplyChangesTypeBuff helper. Cast start and cast steps do nothing, so all the
 * work is in OnCastStop. That method also handles the case where IsRestoringExistingBuff reports
 * true for the leftover duration it receives; in that case no sound plays and no mana is charged.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using dravolor.src.common.entity;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    public class Barrier1 : SpellBase
    {
        public Barrier1() : base(ESpellNames.barrier1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.BARRIER1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.BARRIER1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.BARRIER1_BASE_DURATION;
            Stats = DravoLor.configSpell.BARRIER1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/castcomplete-" + (School.ToLower()) + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // cancelling depends only on the leftover duration passed in, and it decides the
                // receiver, the sound and the mana charge below.
                bool cancelling = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent agentbuffreceiver = player;

                EntityCompanionRM companion;
                // The buff goes to the selected companion only when cancelling is true and the
                // selection is an EntityCompanionRM; in every other case the caster receives it.
                if (cancelling && ((companion = entitySel?.Entity as EntityCompanionRM) != null))
                {
                    agentbuffreceiver = companion;
                }

                // The duration is computed from the caster and the leftover duration, so the
                // restored path can continue with the remaining time.
                float effectivity_duration = GetEffectiveDuration(player, durationleftafterlogoutIn);
                float stats = GetModifiedStats(player, Id);
                // dic is shared state on the spell and is cleared first, so entries from an
                // earlier cast are not passed into this application.
                dic.Clear();
                // The last argument is true only for a fresh cast, so the helper can tell a new
                // buff apart from the cancelling path.
                ApplyChangesTypeBuff(effectivity_duration, StatusEffects, dic, agentbuffreceiver, isspellscrollIn, applyAsInfiniteIn, !cancelling);
                if (!cancelling && player.World.Side.IsServer())
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                }
                // Mana is charged only on a fresh cast, so the cancelling path costs nothing.
                if (!cancelling)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }

        /// <summary>
        /// Always returns true, whatever the cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
