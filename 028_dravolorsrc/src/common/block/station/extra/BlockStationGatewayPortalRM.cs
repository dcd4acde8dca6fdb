/*
 * Moves a player who stands in this portal block to the destination of the gateway core two blocks
 * above, and shows portal particles on the client. OnEntityInside runs only on the server and
 * checks, in order: an active teleport cooldown, a destination on the core, a connected essence
 * provider, and whether the essence fee can be paid. Only when all pass does TriggerTeleport move
 * the player, start the cooldown and bring the companion along. Refusal messages are timed
 * per player, so a player gets at most one message every five seconds.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.common.entity.companion;
using dravolor.src.common.particle;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.station.extra {
    public class BlockStationGatewayPortalRM : Block {
        public ICoreClientAPI? capi;
        private readonly Dictionary<string, long> lastSentMessageByPlayer = [];
        private long lastOrientationMessageTotalMs;
        private readonly ParticleSystemRM ParticleSystem = new();
        private readonly StatusEffectsRM StatusEffects = new();
        public new static string NAME { get; } = "BlockStationGatewayPortalRM";

        public Dictionary<string, float> dic = [];

        public BlockStationGatewayPortalRM() : base() { }

        public override void OnLoaded(ICoreAPI api) {
            base.OnLoaded(api);

            // Holds the client API only on the client side; on the server the cast gives null.
            capi = api as ICoreClientAPI;
            ParticleSystem.InitEntityParticles();
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo) {

        }

        /// <summary>
        /// Runs for every entity inside the block, so the cooldown check must come before the fee
        /// is taken, or a player still standing here would be charged again on each call.
        /// </summary>
        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos) {
            if (world.Side.IsClient()) {
                return;
            }

            EntityPlayer? player = entity as EntityPlayer;

            if (player == null) {
                return;
            }

            // TriggerTeleport starts this cooldown with a value of 15f, which stops a repeat trip
            // as soon as the player arrives.
            if (StatusEffects.IsEffectActive(player, ESpellNames.globalcooldownforgatewayteleport.ToString())) {
                return;
            }

            // The gateway core must sit exactly two blocks above the portal block; if it does not,
            // nothing happens.
            BlockEntityStationGatewayCoreRM? becore = world.BlockAccessor.GetBlockEntity(pos.AddCopy(0, 2, 0)) as BlockEntityStationGatewayCoreRM;

            if (becore == null) {
                return;
            }

            if (becore.CurrentDestinationGatewayPos == null!) {
                // Sends the message only after 5000 ms have passed since this player's last one:
                // if it was sent at 10000, a check at 14999 stays silent and one at 15000 sends it.
                if (ShouldSendRefusalMessage(player)) {
                    RMUtilities.ServerToPlayerSendMessage(player, "msg-world-gateway-cannotteleportnodestination");
                }

            }
            else if (becore.ConnectedEssenceProviderPos == null!) {
                if (ShouldSendRefusalMessage(player)) {
                    RMUtilities.ServerToPlayerSendMessage(player, "msg-world-gateway-cannotteleportnoessencegeneratorconnected");
                }
            }
            else if (!becore.TryConsumeEssenceForGatewayTravel()) {
                if (ShouldSendRefusalMessage(player)) {
                    RMUtilities.ServerToPlayerSendMessage(player, "msg-world-gateway-notenoughessencefortrip");
                }
            }
            else {
                // Reached only after TryConsumeEssenceForGatewayTravel returned true, so the fee
                // is already paid when teleporting starts.
                TriggerTeleport(world, becore, player, pos);
            }
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick) {
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1) {
            return null!;
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos) {
            return new Vec4f(0.0f, 255.0f, 230.0f, 0.0f);
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos) {
            base.OnNeighbourBlockChange(world, pos, neibpos);

        }

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact) {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected) {
            // The base result is discarded: the portal always asks for client particle ticks, and
            // its particles never drift with wind.
            base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;

            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking) {
            //SpawnParticles
            ParticleSystem.SpawnParticleOculusPortal(manager, api.World, pos, true, LastCodePart());

            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);

        }



        private void TriggerTeleport(IWorldAccessor world, BlockEntityStationGatewayCoreRM becore, EntityPlayer player, BlockPos portalpos) {
            // The destination's coordinates are cut down to whole blocks and paired with the
            // stored destination dimension.
            BlockPos destinationPos = new BlockPos((int)becore.CurrentDestinationGatewayPos.X,
                (int)becore.CurrentDestinationGatewayPos.Y, (int)becore.CurrentDestinationGatewayPos.Z,
                becore.CurrentDestinationGatewayDimension);

            // Reads the companion's entity id before the player moves; the fallback of 0 is used
            // when the player has no stored id.
            Entity entit = player.World.GetEntityById(player.WatchedAttributes.GetLong("player-watchedattributes-pet-entityid_rm", 0));

            TeleportPlayer(player, destinationPos, becore);

            //Call back the pet if there is one
            if (world.Side.IsServer()) {
                IServerPlayer? iplayer = world.PlayerByUid(player.PlayerUID) as IServerPlayer;

                //Apply a cooldown spell so you cant just instantly spam the teleport with a frozen player...

                DravoLor.FullSpellDictionary[ESpellNames.globalcooldownforgatewayteleport.ToString()]
                    .OnCastStop(0, player.ActiveHandItemSlot, player, null!, null, false, false, false, 15f, false);

                //Get player ID and summon their pet if they have one.
                Vec3d petspawnpos = new Vec3d((int)destinationPos.X + 0.5, (int)destinationPos.Y - 2, (int)destinationPos.Z + 0.5);
                // The recall is given the destination dimension so the companion can follow across
                // dimensions.
                CompanionManagerRM.TryRecallCompanion(iplayer, petspawnpos, destinationPos.dimension );

            }

            //Sit detection for pet summoned, disables it teleporting accross dimensions if its sitting.
            if (entit != null) {
                // Only a companion that can be commanded is moved, and only while it is not
                // sitting, so a sitting companion stays behind.
                if (entit.HasBehavior<EntityBehaviorCommandable>()) {
                    EntityBehaviorCommandable behcomm = entit.GetBehavior<EntityBehaviorCommandable>()!;


                    if (!behcomm.Sit) {
                        var entitypos = entit.Pos.Copy();
                        entitypos.X = destinationPos.X + 0.5;
                        entitypos.Y = destinationPos.Y - 2;
                        entitypos.Z = destinationPos.Z + 0.5;
                        entitypos.Dimension = destinationPos.dimension;
                        entit.TeleportTo(entitypos, null!);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing off the server or when the player's UID has no server player.
        /// </summary>
        public void TeleportPlayer(EntityPlayer entityIn, BlockPos posIn, BlockEntityStationGatewayCoreRM becore) {
            if (entityIn.World.Side is not EnumAppSide.Server) {
                return;
            }

            IServerPlayer? player = entityIn.World.PlayerByUid(entityIn.PlayerUID) as IServerPlayer;

            if (player == null) {
                return;
            }

            //Teleport player
            entityIn.World.PlaySoundAt(new AssetLocation("dravolor:sounds/effects/instant-transmission.ogg"), entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z, null);

            // Works on a copy so the player's current position is not changed before TeleportTo.
            // Like the companion, the player lands two blocks below the destination and at block
            // centre.
            var playerpos = player.Entity.Pos.Copy();
            playerpos.X = posIn.X + 0.5;
            playerpos.Y = posIn.Y - 2;
            playerpos.Z = posIn.Z + 0.5;
            playerpos.Dimension = posIn.dimension;

            player.Entity.TeleportTo(playerpos, null!);

            SpawnParticlesForPortal(entityIn, posIn.AddCopy(0, -2, 0));

            SpawnParticlesForPortal(entityIn, posIn.AddCopy(0, -2, 0));

            // Particles - On destination gateway
            SpawnParticlesForPortal(entityIn, posIn.AddCopy(0, -2, 0));
        }

        private bool ShouldSendRefusalMessage(EntityPlayer player) {
            long now = api.World.ElapsedMilliseconds;
            if (lastSentMessageByPlayer.TryGetValue(player.PlayerUID, out long last) && now < last + 5000) {
                return false;
            }
            lastSentMessageByPlayer[player.PlayerUID] = now;
            return true;
        }

        private void SpawnParticlesForPortal(EntityPlayer player, BlockPos pos) {
        }
    }
}
