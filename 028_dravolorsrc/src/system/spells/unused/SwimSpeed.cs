/*
 * A timed buff spell for players: the constructor fixes tier, school, mana cost, cast time,
 * duration and the success sound. The start and step hooks do nothing, and cancel always returns
 * true. All the work is in OnCastStop, which runs only for a player. On the server it applies the
 * buff from StatusEffects through the shared dic and plays the sound. Mana is then charged on
 * whichever side the stop runs.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.unused {
  public class SwimSpeed : SpellBase {
    public SwimSpeed() : base("swimspeed") {
      Tier = 1;
      School = ESpellSchool.none.ToString();

      ManaCost = 46;
      CastTime = 15;
      Duration = 120;

      // The sound path is built from the lowercased School string, so it follows whatever School
      // is set to just above.
      SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete" + School.ToLower() + ".ogg");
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
      bool inprismofduplicationIn
    ) {}

    public override bool OnCastStep(
      float secondsUsed,
      ItemSlot slot,
      EntityAgent byEntity,
      BlockSelection blockSel,
      EntitySelection entitySel,
      bool isspellscrollIn,
      bool inprismofmagnificationIn,
      bool inprismofduplicationIn
    ) {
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
      // Any caster that is not an EntityPlayer makes the stop a no-op: no buff is applied and no
      // mana is spent.
      if(byEntity is EntityPlayer player) {
        float modifiedduration = GetModifiedDuration(player, Id);
        float modifiedstats = GetModifiedStats(player, Id);

        if(player.World.Side == EnumAppSide.Server) {
          // dic is cleared before each apply so entries left from an earlier cast are not passed
          // into this one.
          dic.Clear();

          ApplyChangesTypeBuff(modifiedduration, StatusEffects, dic, player, isspellscrollIn, applyAsInfiniteIn, true);
          player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
        }

        // This call sits outside the server check, so it runs on both client and server.
        ConsumeManaForSpell(player, Id, isspellscrollIn);
      }
    }

    public override bool OnCastCancel(
      float secondsUsed,
      ItemSlot slot,
      EntityAgent byEntity,
      BlockSelection blockSel,
      EntitySelection entitySel,
      EnumItemUseCancelReason cancelReason,
      bool isspellscrollIn,
      bool inprismofmagnificationIn,
      bool inprismofduplicationIn
    ) {
      return true;
    }
  }
}
