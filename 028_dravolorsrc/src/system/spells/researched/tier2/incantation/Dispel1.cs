/*
 * Strips active effects from whatever the caster aims at, or from the caster when nothing is aimed
 * at. OnCastStep only previews an aimed player with a particle sphere, and OnCastStop does the
 * work. Non-player creatures lose random active buffs and players lose random active debuffs, with
 * the number removed taken from Stats. Each successful branch shows a short particle effect on the
 * target, messages the caster, plays the completion sound from the server, spawns client particles
 * and then spends mana. Failing branches only send a failure message.
 */
using dravolor.src.client;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
  public class Dispel1 : SpellBase
  {
    /// <summary>
    /// Tier, school and essence are fixed here, while cost, cast time, range and Stats come from
    /// the spell config held by DravoLor. The success sound path is built from the lowercased
    /// school name, so it ends in castcomplete-incantation.ogg.
    /// </summary>
    public Dispel1() : base(Enum.GetName(ESpellNames.dispel1)!)
    {
      this.Tier = 2;
      this.EssenceType = Enum.GetName(ESpellEssenceType.light)!;
      this.School = Enum.GetName(ESpellSchool.incantation)!;

      this.ManaCost = DravoLor.configSpell.DISPEL1_BASE_MANACOST;
      this.CastTime = DravoLor.configSpell.DISPEL1_BASE_CASTTIME;
      this.Range = DravoLor.configSpell.DISPEL1_BASE_RANGE;
      this.Stats = DravoLor.configSpell.DISPEL1_BASE_STATS;

      this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();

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
    /// <summary>
    /// Runs on each cast tick purely as a visual aid and always returns false. The ray trace is
    /// repeated for every check, and a selection sphere is drawn only when the entity aimed at
    /// within Range is a player, so creature targets and empty aim get no preview.
    /// </summary>
    public override bool OnCastStep(
      float secondsUsed,
      ItemSlot slot,
      EntityAgent byEntity,
      BlockSelection? blockSel,
      EntitySelection? entitySel,
      bool isspellscrollIn = false,
      bool inprismofmagnificationIn = false,
      bool inprismofduplicationIn = false)
    {
      if (byEntity is EntityPlayer byEntityPlayer)
      {
        if (RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range) != null)
        {
          Vec3d particlepos = RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range)!.Pos.XYZ;

          int minr = 120;
          int ming = 120;
          int minb = 120;
          int maxa = 220;

          if (RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range) is EntityPlayer)
          {
            TrySpawnParticlesEntitySelectionSphere(byEntityPlayer, 10, false, 250, particlepos, minr, ming, minb, maxa, 55, 55, 155, 35, 0.75f);
          }
        }
      }

      return false;
    }
    /// <summary>
    /// Resolves the target once with a ray trace limited to Range and branches three ways: a living
    /// non-player creature, a living player, or no entity at all, which makes the caster the
    /// target. A dead creature falls through with no message and no mana spent. A dead player or a
    /// target without EntityBehaviorBuffSystemRM gets the "-targetisinvalid" failure message. Mana
    /// is consumed only in the success paths, after the effects.
    /// </summary>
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
        // Stats is truncated toward zero, so a configured value of 2.7 removes at most 2 effects,
        // and any value below 1 gives 0.
        var diffRemoveDebuffCount = (int)Stats;

        Entity? pradar = RayTraceDestinationSelectedEntityAgent(byPlayer, Range);

        if (pradar != null)
        {
          if (pradar is not EntityPlayer)
          {
            if (pradar.Alive == true)
            {
              // Cast to EntityAgent so the buff behavior can be queried on the target.
              var radareap = (EntityAgent)pradar;
              if (radareap.HasBehavior<EntityBehaviorBuffSystemRM>())
              {
                var ebbs = radareap.GetBehavior<EntityBehaviorBuffSystemRM>();
                // Creatures lose buffs here, whereas the player branches below call the
                // debuff-removing method, so dispelling a creature weakens it and dispelling a
                // player helps them.
                ebbs.ClearRandomActiveBuffFromTarget(diffRemoveDebuffCount);

                // The 2 second temporary particle effect is attached to the target entity itself,
                // not to the caster.
                StatusEffects.StartTemporaryParticleEffect(pradar, Id, 2f);

                PlayerMessageGeneric(byPlayer, "msg-world-startspelleffect-dispel1targetnegative");

                // The sound is played only from the server, centred on the target with a range of
                // 16.
                if (radareap.World.Side.IsServer())
                {
                  _ = radareap.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, radareap.Pos.X, radareap.Pos.Y, radareap.Pos.Z, null, 1, 16, 1f);
                }

                // Completion particles are spawned only on the client, centred on the target's
                // position.
                if (byPlayer.World.Side.IsClient())
                {
                  int minr = 120;
                  int ming = 120;
                  int minb = 120;
                  int maxa = 220;

                  TrySpawnParticlesEntityCompletionSphere(byPlayer, 100, true, radareap.Pos.XYZ, minr, ming, minb, maxa, 55, 55, 155, 35, 0.75f);
                }

                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
              }
              else
              {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
              }
            }
          }
          else
          {
            // This repeats the outer else condition, so it always holds here.
            if (pradar is EntityPlayer)
            {
              if (pradar.Alive == true)
              {
                var radarep = (EntityPlayer)pradar;
                if (radarep.HasBehavior<EntityBehaviorBuffSystemRM>())
                {
                  var ebbs = radarep.GetBehavior<EntityBehaviorBuffSystemRM>();
                  ebbs.ClearRandomActiveDebuffFromPlayer(diffRemoveDebuffCount);

                  StatusEffects.StartTemporaryParticleEffect(pradar, Id, 2f);

                  PlayerMessageGeneric(byPlayer, "msg-world-startspelleffect-dispel1target");


                  if (radarep.World.Side.IsServer())
                  {
                    _ = radarep.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, radarep.Pos.X, radarep.Pos.Y, radarep.Pos.Z, null, 1, 16, 1f);
                  }

                  if (byPlayer.World.Side.IsClient())
                  {
                    int minr = 120;
                    int ming = 120;
                    int minb = 120;
                    int maxa = 220;

                    TrySpawnParticlesEntityCompletionSphere(byPlayer, 100, true, pradar.Pos.XYZ, minr, ming, minb, maxa, 55, 55, 155, 35, 0.75f);
                  }

                  ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
                }
                else
                {
                  PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                }
              }
              else
              {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
              }
            }
          }
        }
        else
        {
          // No entity is under the aim within Range, so the spell falls back to the caster's own
          // debuffs, provided the caster is alive and carries the buff behavior.
          if (byPlayer.Alive == true)
          {
            if (byPlayer.HasBehavior<EntityBehaviorBuffSystemRM>())
            {
              // In this branch the debuff removal is guarded to run only on the server, while the
              // particle effect, message and mana use below run on whichever side calls
              // OnCastStop.
              if (byPlayer.World.Side.IsServer())
              {
                var byebbs = byPlayer.GetBehavior<EntityBehaviorBuffSystemRM>();
                byebbs.ClearRandomActiveDebuffFromPlayer(diffRemoveDebuffCount);
              }

              StatusEffects.StartTemporaryParticleEffect(byPlayer, Id, 2f);

              PlayerMessageGeneric(byPlayer, "msg-world-startspelleffect-dispel1target");

              if (byPlayer.World.Side.IsServer())
              {
                _ = byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1, 16, 1f);
              }

              if (byPlayer.World.Side.IsClient())
              {
                int minr = 120;
                int ming = 120;
                int minb = 120;
                int maxa = 220;

                TrySpawnParticlesEntityCompletionSphere(byPlayer, 100, true, byPlayer.Pos.XYZ, minr, ming, minb, maxa, 55, 55, 155, 35, 0.75f);
              }

              ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);

            }
            else
            {
              PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
            }
          }
          else
          {
            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
          }
        }
      }
    }
    /// <summary>
    /// Cancelling always returns true and does nothing else, so a cancelled cast removes nothing
    /// and spends no mana.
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
