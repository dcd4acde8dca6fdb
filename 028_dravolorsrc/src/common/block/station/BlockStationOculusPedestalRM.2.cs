/*
 * Defines the pedestal block of an oculus structure, which mirrors the state of the core it is
 * linked to. Its block entity stores ConnectedOculusCorePos. When that is set, the client looks up
 * the core's block entity there and sprays essence bursts that match the core's power status.
 * "-normal" variants also get a distinct selection colour while linked. Tooltip text follows the
 * same magic-unlock and code-part rules as the core block.
 */
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;
using dravolor.src;
using dravolor.src.common.blockentity;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.item.armor;
using dravolor.src.common.item.toolandweapon;
using dravolor.src.GUI;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;

namespace dravolor.src.common.block.station
{
  public class BlockStationOculusPedestalRM : BlockStationGenericRM
  {
    public static new string NAME { get; } = "BlockStationOculusPedestalRM";
    public BlockStationOculusPedestalRM() : base() { }
    public override void OnLoaded(ICoreAPI api)
    {
      base.OnLoaded(api);
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
      // The tooltip key uses parts 0 and 2. A code path whose third part is "pedestal" reads
      // "dravolor:tooltip-block-<first part>-pedestal-1"; any other third part adds nothing while
      // unlocked.
      string blockType = inSlot.Itemstack.Collectible.FirstCodePart(0);
      string substanceType = inSlot.Itemstack.Collectible.FirstCodePart(1);
      string itemFunctionType = inSlot.Itemstack.Collectible.FirstCodePart(2);

      // Without the unlock attribute, or with it false, the locked message replaces the
      // description.
      if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
      {
        if (capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
        {
          if (itemFunctionType.Equals("core"))
          {
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + blockType + "-" + itemFunctionType + "-1"));
          }
          if (itemFunctionType.Equals("pedestal"))
          {
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + blockType + "-" + itemFunctionType + "-1"));
          }
        }
        else
          dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
      }
      else
      {
        dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
      }
      // The blank line and magic-station note follow either branch, then the base class adds its
      // lines.
      dsc.AppendLine(Lang.Get(""));
      dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ismagicstation"));
      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
      return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }
    // Replaces highlight mesh color and color inside outline
    public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
    {
      // Only "-normal" variants with a linked core get the first colour. Other variants, unlinked
      // pedestals and positions without the block entity all get the second.
      if (Code.Path.Contains("-normal"))
      {
        BlockEntityStationOculusPedestalRM block = capi.World.BlockAccessor.GetBlockEntity<BlockEntityStationOculusPedestalRM>(pos);
        if (block != null)
        {
          if (block.ConnectedOculusCorePos != null)
          {
            return new Vec4f(0, 255, 255, 1);
          }
        }
      }
      return new Vec4f(0, 0, 0, 1);
    }
    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
    {
      var result = base.ShouldReceiveClientParticleTicks(world, player, pos, out isWindAffected);
      // isWindAffected is overwritten after the base call, so ticks are always requested and never
      // wind affected.
      isWindAffected = false;
      return true;
    }
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
      BlockEntityStationOculusPedestalRM be = manager.BlockAccess.GetBlockEntity<BlockEntityStationOculusPedestalRM>(pos);
      if (be != null)
      {
        if (be.ConnectedOculusCorePos != null)
        {
          // The core is read through the client world's block accessor at the stored position. If
          // no core entity is there, nothing is spawned.
          BlockEntityStationOculusCoreRM blockStation = capi.World.BlockAccessor.GetBlockEntity<BlockEntityStationOculusCoreRM>(be.ConnectedOculusCorePos.AsBlockPos);
          if (blockStation != null)
          {
            // Each essence status spawns one burst of its own kind 0.3 below the pedestal. The
            // checks are separate, but a status string can match at most one of the four, and
            // other statuses such as off spawn nothing.
            if (blockStation.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
            {
              ParticlesRM.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessenceneutral.ToString());
            }
            if (blockStation.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
            {
              ParticlesRM.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessencelight.ToString());
            }
            if (blockStation.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
              ParticlesRM.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessencedark.ToString());
            // The "anything" status spawns all three kinds at the same point, giving three bursts
            // per tick.
            if (blockStation.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
            {
              ParticlesRM.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessenceneutral.ToString());
              ParticlesRM.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessencelight.ToString());
              ParticlesRM.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessencedark.ToString());
            }
          }
        }
      }

      // The base tick runs after the bursts, whether or not the pedestal is linked.
      base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }

  }
}
