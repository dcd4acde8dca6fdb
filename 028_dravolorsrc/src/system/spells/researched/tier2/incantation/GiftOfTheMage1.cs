/*
 * Spawns an EntitySpellManaRegenObjectRM at the point the caster's ray trace hits within Range.
 * While the cast is held, OnCastStep previews that point with a small particle sphere. OnCastStop
 * plays sounds, creates the entity from a type code derived from Id, positions it, copies the
 * spell's mana cost onto it and spawns it. It then plays the throw animation and charges the
 * caster.
 */
using dravolor.src.client;
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
  public class GiftOfTheMage1 : SpellBase
  {
    /// <summary>
    /// Duration and Range come from config. CanUseAttributeModifiers is switched off for this
    /// spell.
    /// </summary>
    public GiftOfTheMage1() : base(Enum.GetName(ESpellNames.giftofthemage1)!)
    {
      this.Tier = 2;
      this.EssenceType = Enum.GetName(ESpellEssenceType.neutral)!;
      this.School = Enum.GetName(ESpellSchool.incantation)!;

      this.ManaCost = DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_MANACOST;
      this.CastTime = DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_CASTTIME;

      this.Duration = DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_DURATION;

      this.Range = DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_RANGE;

      this.CanUseAttributeModifiers = false;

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
    /// <summary>
    /// Each tick traces the aim point and, when it hits within Range, draws a selection sphere
    /// there. When nothing is hit, no preview is drawn. Always returns false.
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
      if (byEntity is EntityPlayer byPlayer)
      {
        if (RayTraceDestination(byPlayer, Range) != (Vec3d)null)
        {
          Vec3d particlepos = RayTraceDestination(byPlayer, Range);

          int minbluer2 = 120;
          int minbguy2 = 50;
          int minbrover2 = 180;
          int minba2 = 120;

          int maxbluer2 = 25;
          int maxbguy2 = 5;
          int maxbrover2 = 150;
          int maxba2 = 135;

          minbluer2 = 50;
          minbguy2 = 100;
          minbrover2 = 180;
          minba2 = 120;

          maxbluer2 = 25;
          maxbguy2 = 30;
          maxbrover2 = 150;
          maxba2 = 135;

          TrySpawnParticlesEntitySelectionSphere(byPlayer, 2, true, 100, particlepos, minbluer2, minbguy2, minbrover2, minba2, maxbluer2, maxbguy2, maxbrover2, maxba2, 0.15f);
        }



      }

      return false;
    }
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
        // The aim point is traced again here rather than reused from the preview, so it reflects
        // where the caster looks when the cast ends.
        Vec3d s = RayTraceDestination(byPlayer, Range);

        // The caster's IPlayer is passed to the two sound calls below, which play at the caster
        // with a range of 16.
        IPlayer? serverPlayer = byPlayer.World.PlayerByUid(byPlayer.PlayerUID);

        _ = byPlayer.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), byPlayer, serverPlayer, false, 16, 0.1f);

        _ = byPlayer.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), byPlayer, serverPlayer, false, 16, 1f);

        // The completion sound plays only from the server, at half volume. The two sounds above
        // have no side check.
        if (byPlayer.World.Side.IsServer())
        {
          _ = byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1, 16, 0.5f);
        }


        // The type code is built from Id, so an entity type named
        // "dravolor:spellmanaregenobject-" plus this spell's Id plus "-unstable" must be
        // registered.
        var etype = byPlayer.World.GetEntityType(new AssetLocation("dravolor:spellmanaregenobject-" + Id + "-unstable"));

        var mcoo = byPlayer.World.ClassRegistry.CreateEntity(etype) as EntitySpellManaRegenObjectRM;

        mcoo.Pos.SetPos(s);

        _ = mcoo.ServerPos.SetFrom(mcoo.Pos);
        mcoo.World = byPlayer.World;

        // The object faces the same way as the caster when spawned.
        mcoo.Pos.Yaw = byPlayer.Pos.Yaw;
        // The object gets the spell's full ManaCost. Its duration is fixed at 180 here,
        // independent of the Duration set in the constructor.
        mcoo.ManaCost = ManaCost;

        mcoo.Duration = 180;

        // The entity is spawned only after its position, yaw, world, cost and duration are set.
        byPlayer.World.SpawnEntity((Entity)mcoo);

        byPlayer.StartAnimation("throw");

        // Scroll casts use the overload that takes the scroll flag. Normal casts pass ManaCost
        // directly.
        if (isspellscrollIn)
        {
          ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
        }
        else
        {
          ConsumeManaForSpell(byPlayer, Id, ManaCost);
        }
      }
    }
    /// <summary>
    /// Cancelling always returns true and spawns nothing, so no mana is spent.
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
