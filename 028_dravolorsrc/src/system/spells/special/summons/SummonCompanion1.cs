/*
 * Summons a companion built from items lying on the ground near the spot the caster aims at. Each
 * step draws three particle spheres at the ray-traced destination. On stop, and only on the
 * server, the method first checks CanSummonCompanion and the destination. It then tries to restore
 * a dismissed companion, which costs mana and needs no items. Otherwise it collects item entities
 * near the spot through CompanionManagerRM. A single vessel gives the form. The saved calling may
 * be replaced by a servitor item, and a variant item may replace the default variant. After
 * TryCreateCompanionFromVessel succeeds, one servitor item and one variant item are used up, and
 * mana is charged last.
 */
using System;
using dravolor.src.common.entity.companion;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.companions;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.special.summons {
    public class SummonCompanion1 : SpellBase {
    public SummonCompanion1() : base(ESpellNames.summoncompanion1.ToString()) {
      Tier = 4;
      EssenceType = ESpellEssenceType.neutral.ToString();
      School = ESpellSchool.world.ToString();

      ManaCost = DravoLor.configSpell.SUMMONCOMPANION1_BASE_MANACOST;
      CastTime = DravoLor.configSpell.SUMMONCOMPANION1_BASE_CASTTIME;
      // Cost, cast time and range come from configSpell once, at construction.
      Range = DravoLor.configSpell.SUMMONCOMPANION1_BASE_RANGE;

      RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();

      SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {}

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
      if(byEntity is EntityPlayer player && RayTraceDestination(player, Range) != null) {
        Vec3d pos = RayTraceDestination(player, Range);

        // Three bursts share the point each step: 4 with false/70, 10 with true/-80, and 40 with
        // false/0, the last two using 1.5f.
        TrySpawnParticlesEntitySelectionSphere(
          player,
          4,
          false,
          70,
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
          0.25f,
          0.05f,
          -0.2f
        );

        TrySpawnParticlesEntitySelectionSphere(
          player,
          10,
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
          1.5f,
          0.14f,
          0.12f,
          0.275f,
          0.05f,
          -0.2f
        );

        TrySpawnParticlesEntitySelectionSphere(
          player,
          40,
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
          1.5f,
          0.1f,
          0.05f,
          0.15f,
          0.05f,
          -0.2f
        );
      }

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
      if(byEntity is not EntityPlayer player || byEntity.World.Side != EnumAppSide.Server) return;
      if(player.Player is not IServerPlayer serverPlayer) return;

      // A refusal here ends the cast with no message and no mana spent.
      if(!CompanionManagerRM.CanSummonCompanion(serverPlayer)) return;

      // If there is no destination within Range, the cast ends silently.
      Vec3d? summonPosition = RayTraceDestination(player, Range);
      if(summonPosition == null) return;

      // Restoring a dismissed companion takes priority. If it succeeds, mana is charged and no
      // ground items are looked at or used.
      if(CompanionManagerRM.TryRestoreDismissedCompanion(serverPlayer, summonPosition)) {
        ConsumeManaForSpell(player, Id, isspellscrollIn);

        return;
      }

      EntityItem[] companionVesselEntities = CompanionManagerRM.GetCompanionVesselEntities(player, summonPosition);

      // Any failure from here on reports a message through PlayerMessageSpellFailed, using a key
      // suffix that begins with "-".
      if(companionVesselEntities.Length == 0) {
        PlayerMessageSpellFailed(player, "-companionvesselrequired");

        return;
      }

      // Exactly one vessel item is required. Two entities with a stack of 1 each fail, and so does
      // one entity holding a stack of 2. The [0] index cannot go out of range, because an empty
      // array has already returned.
      if(companionVesselEntities.Length > 1 || companionVesselEntities[0].Itemstack.StackSize > 1) {
        PlayerMessageSpellFailed(player, "-toomanycompanionvessels");

        return;
      }

      EntityItem companionVesselEntity = companionVesselEntities[0];
      ECompanionFormRM forCompanionForm = CompanionManagerRM.GetCompanionFormFromVessel(companionVesselEntity.Itemstack);

      // A vessel whose item maps to None cannot give a form, so the cast stops here.
      if(forCompanionForm == ECompanionFormRM.None) {
        PlayerMessageSpellFailed(player, "-invalidcompanionvessel");

        return;
      }

      // The saved calling comes from the player's watched attribute "savedcompanioncalling_rm" and
      // defaults to 0 when it is absent. It is cast straight to the enum.
      ECompanionCallingRM forCompanionCalling = (ECompanionCallingRM)player.WatchedAttributes.GetInt("savedcompanioncalling_rm", 0);
      EntityItem? companionServitorEntity = null;

      // Calling items are looked for only when the saved calling is Servitor. No item keeps
      // Servitor, one item replaces the calling with that item's, and more than one fails the
      // cast.
      if(forCompanionCalling == ECompanionCallingRM.Servitor) {
        EntityItem[] companionServitorEntities = CompanionManagerRM.GetCompanionCallingEntities(player, summonPosition);
        if(companionServitorEntities.Length > 1) {
          PlayerMessageSpellFailed(player, "-toomanycompanioncallings");

          return;
        }

        if(companionServitorEntities.Length == 1) {
          companionServitorEntity = companionServitorEntities[0];

          forCompanionCalling = CompanionManagerRM.GetCompanionCallingFromItem(companionServitorEntity.Itemstack);
        }
      }

      // Variant items are looked up for the vessel's form only. More than one fails the cast, and
      // none keeps the form's default variant.
      EntityItem[] companionVariantEntities = CompanionManagerRM.GetCompanionVariantEntities(player, summonPosition, forCompanionForm);
      if(companionVariantEntities.Length > 1) {
        PlayerMessageSpellFailed(player, "-toomanycompanionvariants");

        return;
      }

      EntityItem? companionVariantEntity = null;
      String forCompanionVariant = CompanionManagerRM.GetDefaultCompanionVariant(forCompanionForm);

      if(companionVariantEntities.Length == 1) {
        companionVariantEntity = companionVariantEntities[0];
        forCompanionVariant = CompanionManagerRM.GetCompanionVariantFromItem(forCompanionForm, companionVariantEntity.Itemstack);
      }

      // Both the default and the item-derived variant can come back null or whitespace, and either
      // one ends the cast here.
      if(string.IsNullOrWhiteSpace(forCompanionVariant)) {
        PlayerMessageSpellFailed(player, "-invalidcompanionvariant");

        return;
      }

      bool isSummoned = CompanionManagerRM.TryCreateCompanionFromVessel(
        serverPlayer,
        companionVesselEntity,
        forCompanionForm,
        forCompanionCalling,
        forCompanionVariant
      );
      
      // If creation fails, no helper item is used up, no mana is charged and no message is sent.
      if(!isSummoned) return;

      // One item is taken from each helper stack. If some remain, MarkAllDirty resends the watched
      // attributes with the new count. At zero the item entity is removed, so a stack of 3 drops
      // to 2 while a stack of 1 despawns.
      if(companionServitorEntity != null) {
        companionServitorEntity.Itemstack.StackSize--;

        if(companionServitorEntity.Itemstack.StackSize > 0) {
          companionServitorEntity.WatchedAttributes.MarkAllDirty();
        } else {
          companionServitorEntity.Die(EnumDespawnReason.Removed);
        }
      }

      if(companionVariantEntity != null) {
        companionVariantEntity.Itemstack.StackSize--;

        if(companionVariantEntity.Itemstack.StackSize > 0) {
          companionVariantEntity.WatchedAttributes.MarkAllDirty();
        } else {
          companionVariantEntity.Die(EnumDespawnReason.Removed);
        }
      }

      // Mana is charged only after every check has passed and the companion has been created.
      ConsumeManaForSpell(player, Id, isspellscrollIn);
    }

    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)  {
      return true;
    }
  }
}
