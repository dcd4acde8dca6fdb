/*
 * Applies a timed buff built from StatusEffects to the caster for the configured FEATHERFALL1
 * duration and charges mana on a fresh cast. The same OnCastStop path also re-applies an existing
 * buff. When IsRestoringExistingBuff says so for the leftover duration, a selected companion can
 * receive it instead, and the sound and mana cost are skipped. Unlike EndlessBreath1, the caster
 * needs no particular behavior for the buff to apply.
 */
using dravolor.src.client;
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
  public class FeatherFall1 : SpellBase
  {
    /// <summary>
    /// The buff is marked as timed, with EffectsOtherClosePlayers set. Cost, cast time and duration
    /// come from the spell config.
    /// </summary>
    public FeatherFall1() : base(Enum.GetName(ESpellNames.featherfall1)!)
    {
      this.Tier = 2;
      this.EssenceType = Enum.GetName(ESpellEssenceType.light)!;
      this.School = Enum.GetName(ESpellSchool.incantation)!;

      this.ManaCost = DravoLor.configSpell.FEATHERFALL1_BASE_MANACOST;
      this.CastTime = DravoLor.configSpell.FEATHERFALL1_BASE_CASTTIME;

      this.Duration = DravoLor.configSpell.FEATHERFALL1_BASE_DURATION;

      this.BuffType = EnumBuffType.buff;
      this.BuffDurationType = EnumBuffDurationType.timed;
      this.EffectsOtherClosePlayers = true;

      this.RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();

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
        // This decides both the target and whether sound and mana follow, so it must be computed
        // before anything is applied.
        var isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
        EntityAgent buffTarget = byPlayer;
        // Only a restore can redirect the buff to a selected EntityCompanionRM. A fresh cast
        // always buffs the caster.
        if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companion)
        {
          buffTarget = companion;
        }
        // The duration comes from the caster and the leftover time, not straight from Duration.
        var effectiveDuration = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);

        // dic is a reused field, so it is cleared before each apply to keep earlier entries out.
        dic.Clear();
        ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

        // The completion sound is played only from the server and only for a fresh cast.
        if (!isRestoringExistingBuff && byPlayer.World.Side.IsServer())
        {
          _ = byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1, 16, 1f);
        }

        // Mana is charged after the buff is applied, so a restore never costs mana.
        if (!isRestoringExistingBuff)
        {
          ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
        }
      }
    }
    /// <summary>
    /// Cancelling always returns true and applies nothing, so no mana is spent.
    /// </summary>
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
