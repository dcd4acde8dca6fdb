/*
 * Defines the core block of an oculus structure. On placement it sets its block entity's power
 * status to off. On the client, while powered, it shows bursts of portal-creation particles whose
 * count follows the entity's wrong-item counter. Picking the block up and using it in crafting
 * both trigger the oculus-and-grimoire achievement, through two different helper calls. The
 * tooltip depends on the player's magic-unlock attribute and on the third code part.
 */
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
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
  public class BlockStationOculusCoreRM : BlockStationGenericRM
  {
    public static new string NAME { get; } = "BlockStationOculusCoreRM";

    public BlockStationOculusCoreRM() : base() { }

    public override void OnLoaded(ICoreAPI api)
    {
      base.OnLoaded(api);
    }
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {

      // Only parts 0 and 2 build the tooltip key. A code path "oculus-stone-core" gives
      // "dravolor:tooltip-block-oculus-core-1". A third part other than "core" or "pedestal" adds
      // no line while unlocked.
      string blockType = inSlot.Itemstack.Collectible.FirstCodePart(0);
      string substanceType = inSlot.Itemstack.Collectible.FirstCodePart(1);
      string itemFunctionType = inSlot.Itemstack.Collectible.FirstCodePart(2);

      // A missing unlock attribute and a false one both show the locked message.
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
      dsc.AppendLine(Lang.Get(""));
      dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ismagicstation"));
      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
      return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }
    /// <summary>
    /// Runs when an entity picks up the stack; that entity is passed to the achievement helper with
    /// the oculus-and-grimoire trigger.
    /// </summary>
    public override void OnCollected(ItemStack stack, Entity entity)
    {
      // Achievement
      RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementoculusandgrimoire.ToString(), true);
    }
    // Need post placement to init data on item/block
    public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
    {
      base.OnBlockPlaced(world, blockPos, byItemStack);
      // The lookup follows the base placement. If no core block entity is found at blockPos, the
      // status is left untouched.
      BlockEntityStationOculusCoreRM beOculusCore = world.BlockAccessor.GetBlockEntity<BlockEntityStationOculusCoreRM>(blockPos);
      if (beOculusCore != null)
      {
        beOculusCore.PowerStatus = EOculusCorePowerStatus.off.ToString();
      }
    }
    public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
    {
      // Achievement
      RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementoculusandgrimoire.ToString(), true);

      // Returning false leaves ingredient consumption to the normal crafting path; this override
      // only adds the achievement packet.
      return false;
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
      BlockEntityStationOculusCoreRM be = manager.BlockAccess.GetBlockEntity<BlockEntityStationOculusCoreRM>(pos);
      if (be != null)
      {
        // Bursts appear only while the status is neither incomplete nor off. The status string is
        // also handed on to pick the particle style.
        if (!be.PowerStatus.Equals(EOculusCorePowerStatus.incomplete.ToString()) && !be.PowerStatus.Equals(EOculusCorePowerStatus.off.ToString()))
        {
          Vec3f origin = pos.ToVec3f();
          // Each tick runs ten rounds, so a wrong-item counter of 1 yields ten bursts and 2 or
          // more yields forty, each round at a fresh random point.
          for (int i = 0; i < 10; i++)
          {
            if (be.WrongItemCounter > 0)
            {
              Random rnd = new Random();
              // Offsets fall in [-1, 1); for example, NextDouble 0.75 gives 0.5.
              float cOffsetX = (float)rnd.NextDouble() * 2 - 1;
              float cOffsetY = (float)rnd.NextDouble() * 2 - 1;
              Vec3f position = new Vec3f(origin.X, origin.Y + cOffsetY, origin.Z + cOffsetX);

              // By default the spread is over the Y-Z plane; north and south variants spread over
              // X-Y instead.
              if (Code.Path.Contains("-north") || Code.Path.Contains("-south"))
              {
                position = new Vec3f(origin.X + cOffsetX, origin.Y + cOffsetY, origin.Z);
              }

              if (be.WrongItemCounter >= 2)
              {
                ParticlesRM.SpawnParticleOculusPortalCreationBurstRandom(manager, api.World, position, true, be.PowerStatus);
                ParticlesRM.SpawnParticleOculusPortalCreationBurstRandom(manager, api.World, position, true, be.PowerStatus);
                ParticlesRM.SpawnParticleOculusPortalCreationBurstRandom(manager, api.World, position, true, be.PowerStatus);
                ParticlesRM.SpawnParticleOculusPortalCreationBurstRandom(manager, api.World, position, true, be.PowerStatus);
              }
              else if (be.WrongItemCounter >= 1)
              {
                ParticlesRM.SpawnParticleOculusPortalCreationBurstRandom(manager, api.World, position, true, be.PowerStatus);
              }
            }
          }
        }
      }
      // The base tick runs whether or not any bursts were spawned.
      base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }
  }
}
