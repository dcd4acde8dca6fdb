/*
 * A spell whose constructor sets only tier, school, mana cost and cast time, while every cast hook
 * is empty. Start and stop do nothing, step returns false and cancel returns true. Casting it
 * therefore changes nothing and charges no mana.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.unused {
  public class WaterWalking : SpellBase {
    public WaterWalking() : base("waterwalking") {
      Tier = 3;
      School = ESpellSchool.none.ToString();

      ManaCost = 150;
      // No Duration and no success sound are assigned here, so both keep whatever value SpellBase
      // gives them.
      CastTime = 15;
    }

    public override void OnCastStart(
      ItemSlot itemslot,
      EntityAgent byEntity,
      BlockSelection blockSel,
      EntitySelection entitySel,
      bool firstEvent,
      ref EnumHandHandling handling,
      bool inprismofemanationIn,
      bool inprismofmagnificationIn,
      bool inprismofduplicationIn
    ) {}

    public override bool OnCastStep(
      float secondsUsed,
      ItemSlot slot,
      EntityAgent byEntity,
      BlockSelection blockSel,
      EntitySelection entitySel,
      bool inprismofemanationIn,
      bool inprismofmagnificationIn,
      bool inprismofduplicationIn
    ) {
      return false;
    }

    /// <summary>
    /// The stop hook is empty, so neither ConsumeManaForSpell nor any effect is reached when a cast
    /// completes.
    /// </summary>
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
    ) {}

    public override bool OnCastCancel(
      float secondsUsed,
      ItemSlot slot,
      EntityAgent byEntity,
      BlockSelection blockSel,
      EntitySelection entitySel,
      EnumItemUseCancelReason cancelReason,
      bool inprismofemanationIn,
      bool inprismofmagnificationIn,
      bool inprismofduplicationIn
    ) {
      return true;
    }
  }
}
