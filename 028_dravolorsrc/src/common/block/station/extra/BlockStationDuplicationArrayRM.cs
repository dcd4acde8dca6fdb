/*
 * Defines the block type for the duplication array station. Players whose magic-unlocked text
 * attribute is set see a quote and two description lines for the "normal" variant; everyone else
 * sees the fallback message. The block uses a fixed selection colour, does nothing when looked at
 * or entered, and on every client particle tick spawns duplication array particles chosen by the
 * block code's last part.
 */
using dravolor.src.system;
using dravolor.src.system.traits;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;


namespace dravolor.src.common.block.station.extra
{
    public class BlockStationDuplicationArrayRM : BlockStationGenericRM
    {
        public static string NAME { get; } = "BlockStationDuplicationArrayRM";


        public BlockStationDuplicationArrayRM() : base()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

        }

        /// <summary>
        /// Tooltip lines come from language keys built from the block code's first part; the
        /// padding lines between them use an empty key.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            var partone = inSlot.Itemstack.Collectible.FirstCodePart(0);
            var parttwo = inSlot.Itemstack.Collectible.FirstCodePart(1);

            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
                capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
            {
                if (parttwo.Equals("normal")) //gets last codepart
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + partone + "-quote")); //dialogue quote

                    dsc.AppendLine(Lang.Get("")); //spacing/padding

                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + partone + "-1"));//how this block works

                    dsc.AppendLine(Lang.Get("")); //spacing/padding
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + partone + "-2")); //how blocks/objects are convereted
                }
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }

            dsc.AppendLine(Lang.Get("")); //spacing/padding
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
        }

        /// <summary>
        /// Looking at this block does nothing, and the base look handling is not called.
        /// </summary>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            return;
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            return new Vec4f(0, 255, 230, 1.0f);
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        /// <summary>
        /// Always requests client particle ticks, so the particle method below runs for every
        /// placed block of this type.
        /// </summary>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            isWindAffected = false;
            var baseShouldReceiveClientParticleTicks = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Particles are spawned before the base tick runs, and the variant is passed as the
            // code's last part.
            ParticlesRM.SpawnParticleDuplicationArray(manager, api.World, pos, final: true, LastCodePart());

            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
