/*
 * Gives a timed buff, whose changes come from StatusEffects through ApplyChangesTypeBuff, to the
 * caster for the configured ENDLESSBREATH1 duration. OnCastStop also handles re-applying a buff
 * that already existed. When IsRestoringExistingBuff reports that case for the passed leftover
 * duration, the buff may go to a selected companion, and no sound or mana cost follows. The start
 * and step hooks do nothing.
 */
using dravolor.src.client;
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
  public class EndlessBreath1 : SpellBase
  {
    /// <summary>
    /// The buff is marked as timed, with EffectsOtherClosePlayers set. These flags are not read
    /// anywhere in this class.
    /// </summary>
    public EndlessBreath1() : base(Enum.GetName(ESpellNames.endlessbreath1)!)
    {
      this.Tier = 2;
      this.EssenceType = Enum.GetName(ESpellEssenceType.neutral)!;
      this.School = Enum.GetName(ESpellSchool.incantation)!;

      this.ManaCost = DravoLor.configSpell.ENDLESSBREATH1_BASE_MANACOST;
      this.CastTime = DravoLor.configSpell.ENDLESSBREATH1_BASE_CASTTIME;

      this.Duration = DravoLor.configSpell.ENDLESSBREATH1_BASE_DURATION;

      this.BuffType = EnumBuffType.buff;
      this.BuffDurationType = EnumBuffDurationType.timed;
      this.EffectsOtherClosePlayers = true;

      this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();

      this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
    }

    #region On Interface Events
    public override void OnCastStart(
      ItemSlot itemslot,
      EntityAgent byEntity,
      BlockSelection? blockSel,
      EntitySelection? entitySel,
      bool firstEvent,
      ref EnumHandHandling handling,
      bool isspellscrollIn = false,
      bool inprismofmagnificationIn = false,
      bool inprismofduplicationIn = false) { }
    public override bool OnCastStep(
      float secondsUsed,
      ItemSlot slot,
      EntityAgent byEntity,
      BlockSelection? blockSel,
      EntitySelection? entitySel,
      bool isspellscrollIn = false,
      bool inprismofmagnificationIn = false,
      bool inprismofduplicationIn = false) => false;
    public override void OnCastStop(
      float secondsUsed,
      ItemSlot slot,
      EntityAgent byEntity,
      BlockSelection? blockSel,
      EntitySelection? entitySel,
      bool isspellscrollIn = false,
      bool inprismofmagnificationIn = false,
      bool inprismofduplicationIn = false,
      float durationleftafterlogoutIn = 0f,
      bool applyAsInfiniteIn = false)
    {
      if (byEntity is EntityPlayer byPlayer)
      {
        // A restore targets the caster unless the selection holds an EntityCompanionRM, in which
        // case the companion gets the buff. A fresh cast always targets the caster.
        var isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
        EntityAgent buffTarget = byPlayer;
        if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companion)
        {
          buffTarget = companion;
        }
        // The duration is worked out from the caster and the leftover time rather than read
        // straight from Duration.
        var effectiveDuration = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);

        // The caster, not buffTarget, must have EntityBehaviorBreathe. Without it nothing is
        // applied, played or charged, even when a companion is being restored.
        if (byPlayer.HasBehavior<EntityBehaviorBreathe>())
        {
          // dic is a reused field, so it is emptied first to keep entries from an earlier call out
          // of this one.
          dic.Clear();
          // The last argument is true only for a fresh cast, so ApplyChangesTypeBuff can tell a
          // new cast from a restore.
          ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

          if (!isRestoringExistingBuff && byPlayer.World.Side.IsServer())
          {
            _ = byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1, 16, 1f);
          }

          // Restores are free: mana is spent only on a fresh cast, and only after the buff has
          // been applied.
          if (!isRestoringExistingBuff)
          {
            ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
          }
        }
      }
    }
    public override bool OnCastCancel(
      float secondsUsed,
      ItemSlot slot,
      EntityAgent byEntity,
      BlockSelection? blockSel,
      EntitySelection? entitySel,
      EnumItemUseCancelReason cancelReason,
      bool isspellscrollIn = false,
      bool inprismofmagnificationIn = false,
      bool inprismofduplicationIn = false) => true;
    #endregion
  }
}
