/*
 * Moves the caster's companion to a spot they aim at, and lets them move while casting. Each step,
 * if RayTraceDestination finds a point within Range, two particle spheres are drawn there. On
 * stop, and only on the server, a recall position is chosen. It is the block beside the selected
 * face when a block is selected, and otherwise the point RayTraceDestination finds within Range,
 * snapped to a block centre. CompanionManagerRM.TryRecallCompanion does the move, and mana is
 * charged only when it returns true.
 */
using System;
using dravolor.src.common.entity.companion;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.special.summons {
    public class RecallCompanion1 : SpellBase {
    public RecallCompanion1() : base(ESpellNames.recallcompanion1.ToString()) {
      Tier = 4;
      EssenceType = ESpellEssenceType.neutral.ToString();
      School = ESpellSchool.world.ToString();

      ManaCost = DravoLor.configSpell.RECALLCOMPANION1_BASE_MANACOST;
      CastTime = DravoLor.configSpell.RECALLCOMPANION1_BASE_CASTTIME;
      // Cost, cast time and range come from configSpell once, at construction.
      Range = DravoLor.configSpell.RECALLCOMPANION1_BASE_RANGE;

      // Of the three companion spells here, only this one sets MoveWhileCasting.
      MoveWhileCasting = true;

      RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();

      SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {}

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
      // RayTraceDestination runs twice per step: once to test for null and once to get the point
      // used for the particles.
      if(byEntity is EntityPlayer player && RayTraceDestination(player, Range) != null) {
        Vec3d pos = RayTraceDestination(player, Range);

        // This burst uses 2 and true/-80, and the next uses 10 and false/0. Both pass 0.25f where
        // DismissCompanion1 passes 1.
        TrySpawnParticlesEntitySelectionSphere(
          player,
          2,
          true,
          -80,
          pos,
          10,
          10,
          10,
          220,
          10,
          10,
          10,
          35,
          0.25f,
          0.14f,
          0.12f,
          0.275f,
          0.05f,
          -0.2f
        );

        TrySpawnParticlesEntitySelectionSphere(
          player,
          10,
          false,
          0,
          pos,
          100,
          0,
          200,
          220,
          50,
          20,
          50,
          35,
          0.25f,
          0.1f,
          0.05f,
          0.15f,
          0.05f,
          -0.2f
        );
      }

      return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false) {
      if(byEntity is not EntityPlayer player || byEntity.World.Side != EnumAppSide.Server) return;
      if(player.Player is not IServerPlayer serverPlayer) return;

      Vec3d? recallPosition = null;

      // With a block selected, the companion goes to the neighbouring block on the clicked face.
      // Clicking the top of block (10, 64, -3) gives block (10, 65, -3) and the position (10.5,
      // 65, -2.5).
      if(blockSel != null) {
        BlockPos blockPos = blockSel.Position.AddCopy(blockSel.Face);

        recallPosition = new Vec3d(blockPos.X + 0.5, blockPos.Y, blockPos.Z + 0.5);
      } else {
        // With no block selected, the destination is the point RayTraceDestination finds within
        // Range, the same point the casting particles mark.
        Vec3d rayDestination = RayTraceDestination(player, Range);

        // Flooring X and Z and adding 0.5 centres the point in its block column, while Y is
        // floored to the block's bottom. A destination of (12.7, 70.3, -4.2) becomes (12.5, 70,
        // -4.5).
        recallPosition = new Vec3d(Math.Floor(rayDestination.X) + 0.5, Math.Floor(rayDestination.Y), Math.Floor(rayDestination.Z) + 0.5);
      }

      // When the recall is refused the method returns with no message and no mana charge.
      bool isRecalled = CompanionManagerRM.TryRecallCompanion(serverPlayer, recallPosition);
      if(!isRecalled) return;

      ConsumeManaForSpell(player, Id, isspellscrollIn);
    }

    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)  {
      return true;
    }
  }
}
