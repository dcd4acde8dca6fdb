/*
 * Turns spell effect, gateway, keystone, buff list and debuff events into packets on the channels
 * held by NetworkHandlerRM. The client-side senders check IsClient and use clientChannel, and the
 * server-side senders check IsServer and use serverChannel. A call made on the other side returns
 * without sending anything and gives no error. The sync senders pass the server's payload through
 * unchanged. The last two methods add no packet of their own: they pick a spell name from the
 * ESpellNames enum and a timer attribute key, then hand off to SendPacketApplySpecificDebuff.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    public partial class RMHelpers
	{


        /// <summary>
        /// This is identical to the overload in RMHelpers.cs, except that it also sends a specific spell id.
        /// </summary>
        public static void SendPacketSpellEffectEntityPos(IWorldAccessor world, EntityPos entityposIn, long entityIdIn, float timetoliveIn, string watchedattributeIn, string entityplayertoattachtoIn, string specificspellnameIn)
        {

            if (world.Side.IsClient())
            {
                // Only X, Y and Z are copied out of the EntityPos, so no rotation or motion is
                // sent. The position is read only inside this client branch, so a null position
                // only fails on the client.
                NetworkHandlerRM.clientChannel.SendPacket(new PCEntityDummySpellEffectEntityPos() { inputLongEntityID = entityIdIn, inputDoublePosX = entityposIn.X, inputDoublePosY = entityposIn.Y, inputDoublePosZ = entityposIn.Z, inputFloatTimeToLive = timetoliveIn, inputStringWatchedAttribute = watchedattributeIn, inputStringEntityPlayerToAttachTo = entityplayertoattachtoIn, inputStringSpecificSpellID = specificspellnameIn });
            }

        }

        /// <summary>
        /// This sends the same fields as the AOE sender below, including the stop flag, but in a
        /// different packet type. The receiver tells the two spells apart by packet type alone.
        /// </summary>
        public static void SendPacketSpellEffectEntityPosCastingGenericSpell(IWorldAccessor world, EntityPos entityposIn, long entityIdIn, float timetoliveIn, string watchedattributeIn, bool spellcastingstopIn, string entityplayertoattachtoIn, string essencespelltypeIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCEntityDummySpellEffectEntityPosCastingGenericSpell() { inputLongEntityID = entityIdIn, inputDoublePosX = entityposIn.X, inputDoublePosY = entityposIn.Y, inputDoublePosZ = entityposIn.Z, inputFloatTimeToLive = timetoliveIn, inputStringWatchedAttribute = watchedattributeIn, inputStringEntityPlayerToAttachTo = entityplayertoattachtoIn, inputBooleanSpellcastingStop = spellcastingstopIn, inputStringEssenceSpellType = essencespelltypeIn });
            }
        }
        public static void SendPacketSpellEffectEntityPosCastingAOESpell(IWorldAccessor world, EntityPos entityposIn, long entityIdIn, float timetoliveIn, string watchedattributeIn, bool spellcastingstopIn, string entityplayertoattachtoIn, string essencespelltypeIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCEntityDummySpellEffectEntityPosCastingAOESpell() { inputLongEntityID = entityIdIn, inputDoublePosX = entityposIn.X, inputDoublePosY = entityposIn.Y, inputDoublePosZ = entityposIn.Z, inputFloatTimeToLive = timetoliveIn, inputStringWatchedAttribute = watchedattributeIn, inputStringEntityPlayerToAttachTo = entityplayertoattachtoIn, inputBooleanSpellcastingStop = spellcastingstopIn, inputStringEssenceSpellType = essencespelltypeIn });
            }
        }

        /// <summary>
        /// The gateway core and the destination are sent as six separate ints, not block positions.
        /// The destination name travels in the same packet, so the name and the coordinates arrive
        /// together.
        /// </summary>
        public static void SendPacketBlockGatewaySetDestination(IWorldAccessor world, int gatewaycoreposXIn, int gatewaycoreposYIn, int gatewaycoreposZIn, int destinationposXIn, int destinationposYIn, int destinationposZIn, string destinationnameIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockGatewaySetDestination() { inputIntGatewayCorePosX = gatewaycoreposXIn, inputIntGatewayCorePosY = gatewaycoreposYIn, inputIntGatewayCorePosZ = gatewaycoreposZIn, inputIntDestinationPosX = destinationposXIn, inputIntDestinationPosY = destinationposYIn, inputIntDestinationPosZ = destinationposZIn, inputStringDestinationName = destinationnameIn });
            }

        }

        /// <summary>
        /// The core coordinates go into the packet's ConnectedCore fields. The orientation string
        /// is sent unchanged along with the destination name and position.
        /// </summary>
        public static void SendPacketItemToolKeystoneSyncForDestinationPosOnly(IWorldAccessor world, int coreposXIn, int coreposYIn, int coreposZIn, int destinationposXIn, int destinationposYIn, int destinationposZIn, string destinationNameIn, string orientationIn)
		{

			if (world.Side.IsClient())
			{
				NetworkHandlerRM.clientChannel.SendPacket(new PCItemToolKeystoneSyncForDestinationPosOnly() { inputIntConnectedCorePosX = coreposXIn, inputIntConnectedCorePosY = coreposYIn, inputIntConnectedCorePosZ = coreposZIn, inputIntDestinationPosX = destinationposXIn, inputIntDestinationPosY = destinationposYIn, inputIntDestinationPosZ = destinationposZIn, inputStringDestinationName = destinationNameIn, inputStringOrientation = orientationIn});
			}

		}

        public static void SendPacketPlayerGatewayListSyncAtLogin(IWorldAccessor world, IServerPlayer playerIn, byte[] dataIn)
        {

            // The byte array is put straight into the inventorycontents field with no copy or
            // check. Unlike the array overload below, it goes only to playerIn.
            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.SendPacket(new PCSyncGatewayListMessageAtLogin() { inventorycontents = dataIn }, playerIn);
            }

        }
        /// <summary>
        /// This overload broadcasts the same payload to every player not in the array, so an empty
        /// array reaches everyone. It is server only, like the single-player form.
        /// </summary>
        public static void SendPacketPlayerGatewayListSyncAtLogin(IWorldAccessor world, IServerPlayer[] playerIn, byte[] dataIn)
        {

            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.BroadcastPacket(new PCSyncGatewayListMessageAtLogin() { inventorycontents = dataIn }, playerIn);
            }

        }
        public static void SendPacketClientPlayerGatewayListSyncToPlayers(IWorldAccessor world)
        {

            // The packet has no fields, so its type is the whole message. It goes from client to
            // server and is dropped if called on the server.
            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSyncGatewayListMessageToPlayers() { });
            }

        }

        /// <summary>
        /// Server-only broadcast to every player except those in the passed array, so a player
        /// listed in it misses the removal.
        /// </summary>
        public static void SendPacketPlayerBuffListRemoveOnly(IWorldAccessor world, string playeruidIn, string effectidIn, IServerPlayer[] tempconnectedplayerIn)
        {

            if (world.Side.IsServer())
            {
                // This carries only the player UID and the effect id. Use RemoveAndAdd below when
                // the effect should come back with a new duration.
                NetworkHandlerRM.serverChannel.BroadcastPacket(new PCSendMessageToPlayerBuffListRemoveOnly() { PlayerUID = playeruidIn, EffectId = effectidIn }, tempconnectedplayerIn);
            }

        }
        public static void SendPacketPlayerBuffListRemoveAndAdd(IWorldAccessor world, string playeruidIn, string effectidIn, float durationIn, IServerPlayer[] tempconnectedplayerIn)
        {

            if (world.Side.IsServer())
            {
                // Duration is sent alongside the UID and effect id, so clients can replace the
                // entry in one message.
                NetworkHandlerRM.serverChannel.BroadcastPacket(new PCSendMessageToPlayerBuffListRemoveAndAdd() { PlayerUID = playeruidIn, EffectId = effectidIn, Duration = durationIn }, tempconnectedplayerIn);
            }

        }
        /// <summary>
        /// This packet has no payload. It tells every client not listed to clear its whole buff list.
        /// </summary>
        public static void SendPacketPlayerBuffListClearWholeList(IWorldAccessor world, IServerPlayer[] tempconnectedplayerIn)
        {

            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.BroadcastPacket(new PCSendMessageToPlayerBuffListClearWholeList() { }, tempconnectedplayerIn);
            }

        }
        public static void SendPacketPlayerBuffListRemoveFromEffectList(IWorldAccessor world, EntityPlayer playerIn, string effectidIn)
        {

            // The side check reads playerIn.World, so playerIn must not be null even on the
            // server. Only the effect id is sent, in the spell name field; no player UID is put in
            // the packet.
            if (playerIn.World.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSendMessageToPlayerBuffListRemoveFromEffectList() { inputStringSpellNameID = effectidIn});
            }

        }
        public static void SendPacketPlayerApplyDebuffFromManaVault(IWorldAccessor world, EntityPlayer playerIn)
        {

            // As above, the side is read from the player's world. The packet has no fields, so the
            // player's identity does not travel in it.
            if (playerIn.World.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerApplyDebuffFromManaVault() { });
            }

        }

        public static void SendPacketApplyDebuffSilence(int timeIn, EntityPlayer playerIn)
        {
            // Calling ToString on the enum member yields its identifier, silence, which is passed
            // as the debuff name together with the silence timer attribute key.
            SendPacketApplySpecificDebuff(timeIn, playerIn, enums.spells.ESpellNames.silence.ToString(), "entitybehavior-debuff-silence-timer_rm");
        }
        public static void SendPacketApplyDebuffRustSickness(int timeIn, EntityPlayer playerIn)
        {
            // The debuff is skipped only when the blended immunitytorustsickness stat is strictly
            // greater than 1. For example, 1.5 skips it, while exactly 1 still sends the rust
            // sickness debuff with its timer key.
            if(playerIn.Stats.GetBlended("immunitytorustsickness") > 1f) { }
            
            else SendPacketApplySpecificDebuff(timeIn, playerIn, enums.spells.ESpellNames.rustsickness.ToString(), "entitybehavior-debuff-rustsickness-timer_rm");
        }

    }
}
