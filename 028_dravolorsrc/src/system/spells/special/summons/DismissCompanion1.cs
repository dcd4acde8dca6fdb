/*
 * Dismisses a companion entity that the caster is looking at. Mana cost, cast time and range are
 * read from configSpell. While casting, each step traces an entity within Range. If that entity is
 * an EntityCompanionRM, the step draws two particle spheres at its mid-height. On stop, and only
 * on the server, the target is traced again and passed to CompanionManagerRM.TryDismissCompanion.
 * The player gets a message if nothing is targeted or the dismissal is refused, and mana is
 * charged only when it succeeds.
 */
using dravolor.src.common.entity;
using dravolor.src.common.entity.companion;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.special.summons {
    public class DismissCompanion1 : SpellBase {
    public DismissCompanion1() : base(ESpellNames.dismisscompanion1.ToString()) {
      Tier = 4;
      EssenceType = ESpellEssenceType.neutral.ToString();
      School = ESpellSchool.world.ToString();

      // These three values are read from configSpell once, when the spell object is built.
      ManaCost = DravoLor.configSpell.DISMISSCOMPANION1_BASE_MANACOST;
      CastTime = DravoLor.configSpell.DISMISSCOMPANION1_BASE_CASTTIME;
      Range = DravoLor.configSpell.DISMISSCOMPANION1_BASE_RANGE;

      RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();

      // With School "world" this resolves to dravolor:sounds/effects/castcomplete-world.ogg.
      SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {}

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
      // Particles appear only while a player is aiming at an EntityCompanionRM. Every other case
      // leaves early with the same false that the end of the method returns.
      if(byEntity is not EntityPlayer player) return false;

      Entity? targetEntity = RayTraceDestinationSelectedEntityAgent(player, Range);
      if(targetEntity is not EntityCompanionRM) return false;

      // Cloning means the Y shift below changes a copy and never the entity's own position.
      Vec3d? targetPos = targetEntity.Pos.XYZ.Clone();

      // Lifting by half the selection box height puts the particles at the body's middle. A box
      // with YSize 1.8 lifts the point by 0.9.
      targetPos.Y += targetEntity.SelectionBox.YSize / 2;

      // Two bursts are drawn at the same point each step: this one with 5 and true/-80, the next
      // with 20 and false/0 and larger values.
      TrySpawnParticlesEntitySelectionSphere(
        player,
        5,
        true,
        -80,
        targetPos,
        10,
        10,
        10,
        220,
        10,
        10,
        10,
        35,
        1,
        0.14f,
        0.12f,
        0.275f,
        0.05f,
        -0.2f
      );

      TrySpawnParticlesEntitySelectionSphere(
        player,
        20,
        false,
        0,
        targetPos,
        100,
        0,
        200,
        220,
        50,
        20,
        50,
        35,
        1,
        0.1f,
        0.05f,
        0.15f,
        0.05f,
        -0.2f
      );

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
      bool applyAsInfiniteIn = false
    ) {
      // Clients return here, so the target check, the messages and the mana charge happen only on
      // the server.
      if(byEntity is not EntityPlayer player || byEntity.World.Side != EnumAppSide.Server) return;
      if(player.Player is not IServerPlayer serverPlayer) return;

      // The target is traced again at stop instead of being kept from the steps. Here any entity
      // is accepted, and TryDismissCompanion decides whether it is a valid companion.
      Entity? targetEntity = RayTraceDestinationSelectedEntityAgent(player, Range);
      if(targetEntity == null) {
        RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-companionmustbetargeted");

        return;
      }

      // On false the player is told the target is invalid and no mana is spent.
      bool isDismissed = CompanionManagerRM.TryDismissCompanion(serverPlayer, targetEntity);
      if(!isDismissed) {
        RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-invalidcompaniontarget");

        return;
      }

      ConsumeManaForSpell(player, Id, isspellscrollIn);
    }

    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)  {
      return true;
    }
  }
}
