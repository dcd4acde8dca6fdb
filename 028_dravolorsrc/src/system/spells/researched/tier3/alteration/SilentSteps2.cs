/*
 * Defines a timed, dark-essence tier 3 alteration buff that lowers one stat, animalSeekingRange.
 * The buff goes on the caster, or on a selected companion during a restore. Values come from
 * config at construction, the cast step does nothing, and all the effect happens in OnCastStop.
 * There, the caster's modified strength is negated before it is stored, so a positive configured
 * strength becomes a reduction. The sound and the mana cost happen only on a fresh cast.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class SilentSteps2 : SpellBase
    {
        public SilentSteps2() : base(ESpellNames.silentsteps2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();

            ManaCost = DravoLor.configSpell.SILENTSTEPS2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SILENTSTEPS2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SILENTSTEPS2_BASE_DURATION;
            Stats = DravoLor.configSpell.SILENTSTEPS2_BASE_STATS;

            BuffType = EnumBuffType.buff;

            BuffDurationType = EnumBuffDurationType.timed;

            EffectsOtherClosePlayers = true;

            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();

            // School is "alteration", so this resolves to
            // dravolor:sounds/effects/castcomplete-alteration.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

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

        public override bool OnCastStep(float secondsUsed,
          ItemSlot slot,
          EntityAgent byEntity,
          BlockSelection blockSel,
          EntitySelection entitySel,
          bool isspellscrollIn,
          bool inprismofmagnificationIn,
          bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed,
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
            // A caster that is not an EntityPlayer gets no buff, no sound and no mana cost.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;

                bool isrestoringexistingbuff = IsRestoringExistingBuff(durationleftafterlogoutIn);

                EntityAgent entityagent = entityPlayer;

                // A selected EntityCompanionRM becomes the recipient only while restoring; a fresh
                // cast always targets the caster.
                if (isrestoringexistingbuff && entitySel?.Entity is EntityCompanionRM entitycompanionrm)
                {
                    entityagent = entitycompanionrm;
                }

                float effectiveduration = GetEffectiveDuration(entityPlayer, durationleftafterlogoutIn);
                // The strength is always taken from the caster, even when a companion receives the
                // buff.
                float effectiveamount = GetModifiedStats(entityPlayer, this.Id);
                // dic is state held outside this method; clearing it leaves animalSeekingRange as
                // the only entry.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.animalSeekingRange.ToString()))
                {
                    // The value is negated on the way in. A strength of 0.25 is stored as -0.25, a
                    // decrease, where the other buffs here store an increase.
                    dic.Add(EPlayerStats.animalSeekingRange.ToString(), -effectiveamount);
                }
                // The last argument is true only on a fresh cast and false while restoring.
                ApplyChangesTypeBuff(effectiveduration, StatusEffects, dic, entityagent, isspellscrollIn, applyAsInfiniteIn, !isrestoringexistingbuff);

                //Sound play
                if (!isrestoringexistingbuff)
                {
                    // The sound is started only on the server side, and only for a fresh cast.
                    if (entityPlayer.World.Side.IsServer())
                    {
                        entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1.0f, 16, 1f);
                    }
                }

                //Mana fatigue
                if (!isrestoringexistingbuff)
                {
                    // Mana is charged only on a fresh cast, with the scroll flag passed through.
                    ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed,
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
