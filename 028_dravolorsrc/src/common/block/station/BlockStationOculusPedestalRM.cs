/*
 * Handles the oculus pedestal station block, which pairs with a core. Its tooltip follows the same
 * rules as the core's: the magic-unlocked flag decides between a core or pedestal description and
 * an obscured message. For the normal variant, the selection outline turns coloured once the block
 * entity records a connected core position. The particle tick follows that stored position to the
 * core's block entity and emits bursts beneath the pedestal that match the core's power status.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.system.enums;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.station
{
    public class BlockStationOculusPedestalRM : BlockStationGenericRM
    {
        public static string NAME { get; } = "BlockStationOculusPedestalRM";

        public BlockStationOculusPedestalRM() : base()
        {
        }

        // ---
        // General Block Methods
        // ---

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The key comes from code parts 0 and 2, so a code "a-b-pedestal" yields
            // dravolor:tooltip-block-a-pedestal-1.
            string keyFirst = inSlot.Itemstack.Collectible.FirstCodePart();
            string keySecond = inSlot.Itemstack.Collectible.FirstCodePart(1);
            string keyThird = inSlot.Itemstack.Collectible.FirstCodePart(2);

            // The flag is read from the client player through capi. The attribute must exist and
            // be true for the description to appear.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                if (keyThird.Equals("core"))
                {
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{keyFirst}-{keyThird}-1", []));
                }

                if (keyThird.Equals("pedestal"))
                {
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{keyFirst}-{keyThird}-1", []));
                }
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension", []));
            }

            // These trailing lines and the base info are appended in both branches.
            dsc.AppendLine(Lang.Get("", []));
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ismagicstation", []));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Only variants whose code path contains "-normal" can show the linked colour, and
            // only once their block entity holds a core position. Every other case returns opaque
            // black.
            if (Code.Path.Contains("-normal"))
            {
                BlockEntityStationOculusPedestalRM be = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationOculusPedestalRM;
                if (be != null)
                {
                    if (be.ConnectedOculusCorePos != null)
                    {
                        return new Vec4f(0f, 255, 255, 1f);
                    }
                }
            }

            return new Vec4f(0f, 0f, 0f, 1f);
        }

        // ---
        // Particle Methods
        // ---

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // The base result is discarded, so particle ticks are always requested and never
            // wind-affected.
            base.ShouldReceiveClientParticleTicks(world, player, pos, out _);

            isWindAffected = false;

            return (true);
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            BlockEntityStationOculusPedestalRM be = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityStationOculusPedestalRM;
            if (be != null)
            {
                // Without a stored core position the pedestal emits nothing of its own; base
                // particles still run.
                if (be.ConnectedOculusCorePos != null)
                {
                    // The core entity is looked up through the client world accessor at the stored
                    // position. If that position no longer holds a core entity, no bursts are
                    // spawned.
                    BlockEntityStationOculusCoreRM beMain = capi.World.BlockAccessor.GetBlockEntity(be.ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
                    if (beMain != null)
                    {

                        if (beMain.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                        {
                            // Bursts sit 0.3 below the pedestal's corner position; for pos
                            // (5,70,5) that is (5,69.7,5). Each single-essence status emits one
                            // burst tinted by that status.
                            ParticleSystem.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessenceneutral.ToString());
                        }

                        if (beMain.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                        {
                            ParticleSystem.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessencelight.ToString());
                        }

                        if (beMain.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                            ParticleSystem.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessencedark.ToString());

                        // The "anything" status emits three bursts, one each for neutral, light
                        // and dark. Off, incomplete and any other status emit none.
                        if (beMain.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                        {
                            ParticleSystem.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessenceneutral.ToString());
                            ParticleSystem.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessencelight.ToString());
                            ParticleSystem.SpawnParticleOculusPedestalBurst(manager, capi.World, pos.ToVec3d().AddCopy(0, -0.3f, 0), true, EOculusCorePowerStatus.onrequiresessencedark.ToString());
                        }
                    }
                }
            }

            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
