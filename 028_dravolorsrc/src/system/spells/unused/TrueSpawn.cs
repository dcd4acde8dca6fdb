/*
 * Turns the caster to face block 0,0,0 of their own dimension and plays the cast effects. The
 * start and step hooks do nothing. OnCastStop computes a yaw with CalcYawRadians and writes it to
 * the client camera, the head and the body. It then sends the spell effect packet and plays the
 * success sound on the server. No mana is charged anywhere in this spell.
 */
using System;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.unused {
  public class TrueSpawn : SpellBase {
    public TrueSpawn() : base("truespawn") {
      Tier = 2;
      School = ESpellSchool.none.ToString();

      ManaCost = 12;
      CastTime = 8;
      Duration = 60;

      SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete" + School.ToLower() + ".ogg");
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
      if(byEntity is EntityPlayer player) {
        // Only the X and Z of the two block positions reach the yaw, so the caster's height and
        // the origin's Y play no part.
        float yawToSpawn = CalcYawRadians(player.Pos.AsBlockPos, new BlockPos(0, 0, 0, player.Pos.Dimension));

        // The camera yaw exists only on the client player, so it is set there. The head and body
        // yaw below are written on both sides.
        if(player.World.Side.IsClient() && player.Api is ICoreClientAPI client) {
          client.World.Player.CameraYaw = yawToSpawn;
        }

        player.Pos.HeadYaw = yawToSpawn;
        player.BodyYaw = yawToSpawn;

        if(player.World.Side == EnumAppSide.Server) {
          player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
        }
      }

      // This runs for any EntityAgent, not only players, and on both sides, with 6f and the school
      // name passed through.
      RMHelpers.SendPacketSpellEffectEntityPos(byEntity.World, byEntity.Pos, byEntity.EntityId, 6f, School, "");

      if(byEntity.World.Side == EnumAppSide.Server && !(byEntity is EntityPlayer)) {
        byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1f, 16f, 1f);
      }
    }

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

    /// <summary>
    /// Yaw is Atan2 of the X difference over the Z difference, both taken from minus to. A caster
    /// at (10, y, 0) aiming at the origin gets Atan2(10, 0) = π/2 ≈ 1.571. A caster at (0, y, 10)
    /// gets Atan2(0, 10) = 0.
    /// </summary>
    public float CalcYawRadians(BlockPos fromPos, BlockPos toPos)  {
      return (float)Math.Atan2(fromPos.X - toPos.X, fromPos.Z - toPos.Z);
    }

    /// <summary>
    /// The sum of the absolute X and Z differences, with Y ignored. From (3, y, -4) to the origin
    /// this is 3 + 4 = 7.
    /// </summary>
    public int XZManhattanDistance1(BlockPos fromPos, BlockPos toPos) {
      return Math.Abs(fromPos.X - toPos.X) + Math.Abs(fromPos.Z - toPos.Z);
    }
  }
}
