/*
 * Carries the catch exchange between client and server over one named channel with three protobuf
 * packets. The client sends the target's entity id. The server re-validates the request,
 * serializes the creature into a creature item, broadcasts an animation packet carrying the
 * catching player's id, removes the entity, and gives or drops the item. Whenever a player starts
 * playing, the server also broadcasts its minimum-generation setting so client-side checks use the
 * same value. Channels and the server API live in static fields, set by the Start methods and
 * cleared by Dispose.
 */
using System;
using System.IO;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace CatchLivestock
{
    public static class Network
    {
        const string ChannelName = "catchlivestock";
        static IClientNetworkChannel clientChannel;
        static IServerNetworkChannel serverChannel;
        static ICoreServerAPI sapi;
        /// <summary>
        /// Each packet has a single field at protobuf tag 1; both sides decode by these tags, so
        /// they must stay the same on client and server.
        /// </summary>
        [ProtoContract]
        public sealed class CatchLivestockRequestPacket
        {
            [ProtoMember(1)]
            public long EntityId;
        }

        [ProtoContract]
        public sealed class PlayPickupAnimalAnimPacket
        {
            [ProtoMember(1)]
            public long EntityId;
        }

        [ProtoContract]
        public sealed class ConfigSyncPacket
        {
            [ProtoMember(1)]
            public int MinGenerationToCatch;
        }

        // Client can request to catch an animal (sent on right click)
        public static void StartClientSide(ICoreClientAPI capi)
        {
            if (capi == null) return;
            // Message types are registered in the same order as in StartServerSide; the client
            // installs handlers only for the two packets the server sends it.
            clientChannel = capi.Network
                .RegisterChannel(ChannelName)
                .RegisterMessageType<CatchLivestockRequestPacket>()
                .RegisterMessageType<PlayPickupAnimalAnimPacket>()
                .RegisterMessageType<ConfigSyncPacket>()
                .SetMessageHandler<PlayPickupAnimalAnimPacket>(OnPlayPickupAnimalAnim)
                .SetMessageHandler<ConfigSyncPacket>(OnConfigSync);
        }

        // Server listens for the catch request
        public static void StartServerSide(ICoreServerAPI sapi)
        {
            if (sapi == null) return;
            Network.sapi = sapi;
            serverChannel = sapi.Network
                .RegisterChannel(ChannelName)
                .RegisterMessageType<CatchLivestockRequestPacket>()
                .RegisterMessageType<PlayPickupAnimalAnimPacket>()
                .RegisterMessageType<ConfigSyncPacket>()
                .SetMessageHandler<CatchLivestockRequestPacket>(OnCatchRequest);

            // Removed again in Dispose; this is what lets the server push its config to clients as
            // players join.
            sapi.Event.PlayerNowPlaying += OnPlayerNowPlaying;
        }

        public static void SendCatchRequest(ICoreClientAPI capi, long entityId)
        {
            // Does nothing before StartClientSide has registered the channel or after Dispose has
            // cleared it.
            if (capi == null || clientChannel == null) return;
            clientChannel.SendPacket(new CatchLivestockRequestPacket() { EntityId = entityId });
        }

        private static void OnPlayPickupAnimalAnim(PlayPickupAnimalAnimPacket packet)
        {
            if (packet == null) return;
            // Apply on client animation manager
            CatchLivestockAnimations.PlayPickupAnimal(packet.EntityId);
        }

        private static void OnConfigSync(ConfigSyncPacket packet)
        {
            if (packet == null) return;
            CatchLivestockConfig.ApplyServerSnapshot(packet.MinGenerationToCatch);
        }

        private static void OnPlayerNowPlaying(IServerPlayer player)
        {
            if (player == null) return;
            // The snapshot goes to every connected client each time any player starts playing, not
            // only to the joining one.
            serverChannel?.BroadcastPacket(new ConfigSyncPacket() { MinGenerationToCatch = CatchLivestockConfig.Current.MinGenerationToCatch });
        }

        private static void OnCatchRequest(IServerPlayer fromPlayer, CatchLivestockRequestPacket packet)
        {
            if (fromPlayer == null) return;
            if (packet == null) return;

            var playerEntity = fromPlayer.Entity;
            if (playerEntity == null) return;

            var world = playerEntity.World;
            if (world == null) return;

            // The server repeats the client's empty-hand and generation checks against its own
            // inventory state and config, since the request only names an entity id.
            if (fromPlayer.InventoryManager?.ActiveHotbarSlot == null) return;

            if (!fromPlayer.InventoryManager.ActiveHotbarSlot.Empty) return;

            var target = world.GetEntityById(packet.EntityId);
            if (target == null) return;
            if (!target.Alive) return;
            if (!(target is EntityAgent targetAgent)) return;
            // Respect server-side config: do not allow catching if generation is below configured minimum
            int gen = targetAgent.WatchedAttributes.GetAsInt("generation", 0);
            if (gen < CatchLivestockConfig.Current.MinGenerationToCatch) return;

            // Reject catching players (EntityPlayer) to avoid accidental player pickup
            if (target is EntityPlayer) return;

            double dx = playerEntity.ServerPos.X - target.ServerPos.X;
            double dy = playerEntity.ServerPos.Y - target.ServerPos.Y;
            double dz = playerEntity.ServerPos.Z - target.ServerPos.Z;
            // Squared distance is compared with 5*5 = 25, a 5-block radius, with no square root;
            // an offset of 3,0,4 gives 25 and is accepted, while 4,0,4 gives 32 and is rejected.
            double distSq = dx * dx + dy * dy + dz * dz;
            const double maxInteractDistSq = 5 * 5;
            if (distSq > maxInteractDistSq) return;
            // Respect land claims: if this position is claimed and player lacks permission,
            // do not allow catching/removing the animal.
            if (world.Claims != null)
            {
                var pos = target.Pos.AsBlockPos;
                // Claim access is checked at the creature's block position with Use permission; a
                // denied check returns before anything is changed.
                if (!world.Claims.TryAccess(fromPlayer, pos, EnumBlockAccessFlags.Use)) return;
            }

            // Build the livestock item matching the vanilla CaughtCreature item
            var code = target.Code?.Path;
            if (string.IsNullOrEmpty(code)) return;

            // An entity whose code path is "pig-wild-male" maps to item
            // game:creature-pig-wild-male; if no such item is registered the request ends and the
            // creature stays in the world.
            var assetLoc = new AssetLocation("game", "creature-" + code);
            var livestockItem = world.GetItem(assetLoc);
            if (livestockItem == null) return;
            var itemStack = new ItemStack(livestockItem);

            // serialize animal
            byte[] animalBytes;
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                // The entity is serialized while still alive, before Die is called further down,
                // so the stored bytes describe its live state.
                target.ToBytes(bw, false);
                bw.Flush();
                animalBytes = ms.ToArray();
            }
            // set attributes on the item (mirror vanilla CaughtCreature)
            itemStack.Attributes.SetString("classname", target.Api.ClassRegistry.GetEntityClassName(target.GetType()));
            itemStack.Attributes.SetString("creaturecode", target?.Code?.ToShortString());
            itemStack.Attributes.SetBytes("animalSerialized", animalBytes);

            // serialize stats (TreeAttribute) from WatchedAttributes and include
            byte[] statsBytes = null;
            if (target.WatchedAttributes != null)
            {
                var stats = target.WatchedAttributes["stats"] as TreeAttribute;
                if (stats != null)
                {
                    using (var ms = new System.IO.MemoryStream())
                    using (var bw = new System.IO.BinaryWriter(ms))
                    {
                        stats.ToBytes(bw);
                        bw.Flush();
                        statsBytes = ms.ToArray();
                    }
                }
            }
            if (statsBytes != null && statsBytes.Length > 0)
            {
                itemStack.Attributes.SetBytes("statsSerialized", statsBytes);
            }

            // Adjust `totalDaysCaught` so the in-item time progression is faster while preserving remaining time/age.
            const double CaughtTimeSpeed = 2.0;

            // Calculate ticked days since entity was released
            var totalDaysReleased = target.Attributes.GetDouble("totalDaysReleased", 0.0);
            // Worked example: totalDaysReleased 100 and totalDaysCaught 90 give a saved span of 10
            // days; at calendar day 103, 3 days have ticked, the span becomes max(0, 10 - 3*2) =
            // 4, and the item stores 103 - 4 = 99. When neither attribute is set every term is 0
            // and the item stores the current day.
            var originalTotalDaysCaught = totalDaysReleased - target.Attributes.GetDouble("totalDaysCaught", 0.0);
            var currentTickedDays = target.World.Calendar.TotalDays - totalDaysReleased;

            // Transform savedDaysCaught using the time speed factor
            var savedDaysCaughtTransformed = Math.Max(0.0, originalTotalDaysCaught - currentTickedDays * CaughtTimeSpeed);

            itemStack.Attributes.SetDouble("totalDaysCaught", target.World.Calendar.TotalDays - savedDaysCaughtTransformed);

            // Broadcast the pickup animation to clients
            serverChannel?.BroadcastPacket(new PlayPickupAnimalAnimPacket() { EntityId = playerEntity.EntityId });

            // Remove the target creature
            target.Die(EnumDespawnReason.PickedUp);
            // Try to put item into player inventory, otherwise spawn as item entity
            if (!fromPlayer.InventoryManager.TryGiveItemstack(itemStack))
            {
                // When the inventory has no room, the stack is spawned as an item entity at the
                // player's server position, so the item still exists after the creature has died.
                world.SpawnItemEntity(itemStack, playerEntity.ServerPos.XYZ);
            }
        }

        public static void Dispose()
        {
            // Only StartServerSide sets sapi, so the join handler is unsubscribed only on that
            // side; both channel references are cleared on either side.
            if (sapi != null)
            {
                sapi.Event.PlayerNowPlaying -= OnPlayerNowPlaying;
                sapi = null;
            }
            clientChannel = null;
            serverChannel = null;
        }
    }
}
