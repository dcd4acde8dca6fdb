/*
 * Helpers that either send network packets or apply a spell effect by name. The gateway and
 * keystone senders run only on the client and send coordinates over
 * NetworkHandlerRM.clientChannel. The config sender runs only on the server and sends to one
 * player over serverChannel. The buff and debuff appliers look the name up in
 * DravoLor.FullSpellDictionary and call that spell's OnCastStop with the given duration, so an
 * unknown name is ignored. Each method checks the world side or the player itself, so it can be
 * called from either side.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    public partial class RMHelpers
    {

        #region SENDING PACKETS FROM ONE PERSON TO ANOTHER



        /// <summary>
        /// Sends the gateway core's block position and dimension together with the chosen
        /// destination's position, dimension and name. On the server side nothing is sent.
        /// </summary>
        public static void SendPacketBlockGatewaySetDestination(IWorldAccessor world, int gatewaycoreposXIn, int gatewaycoreposYIn, int gatewaycoreposZIn, int gatewaycoredimensionIn, int destinationposXIn, int destinationposYIn, int destinationposZIn, int destinationdimensionIn, string destinationnameIn)
        {
            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockGatewaySetDestination
                {
                    inputIntGatewayCorePosX = gatewaycoreposXIn,
                    inputIntGatewayCorePosY = gatewaycoreposYIn,
                    inputIntGatewayCorePosZ = gatewaycoreposZIn,
                    inputIntGatewayCoreDimension = gatewaycoredimensionIn,
                    inputIntDestinationPosX = destinationposXIn,
                    inputIntDestinationPosY = destinationposYIn,
                    inputIntDestinationPosZ = destinationposZIn,
                    inputIntDestinationDimension = destinationdimensionIn,
                    inputStringDestinationName = destinationnameIn
                });
            }
        }

        /// <summary>
        /// Works like the gateway sender, but it addresses the keystone's connected core and also
        /// sends an orientation string. It runs on the client only.
        /// </summary>
        public static void SendPacketItemToolKeystoneSyncForDestinationPosOnly(IWorldAccessor world, int coreposXIn, int coreposYIn, int coreposZIn, int coredimensionIn, int destinationposXIn, int destinationposYIn, int destinationposZIn, int destinationdimensionIn, string destinationNameIn, string orientationIn)
        {
            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCItemToolKeystoneSyncForDestinationPosOnly
                {
                    inputIntConnectedCorePosX = coreposXIn,
                    inputIntConnectedCorePosY = coreposYIn,
                    inputIntConnectedCorePosZ = coreposZIn,
                    inputIntConnectedCoreDimension = coredimensionIn,
                    inputIntDestinationPosX = destinationposXIn,
                    inputIntDestinationPosY = destinationposYIn,
                    inputIntDestinationPosZ = destinationposZIn,
                    inputIntDestinationDimension = destinationdimensionIn,
                    inputStringDestinationName = destinationNameIn,
                    inputStringOrientation = orientationIn
                });
            }
        }



        /// <summary>
        /// Applies a buff only on the server. A null player, a player with no world, or a call from
        /// the client returns without any effect.
        /// </summary>
        public static void ApplySpecificBuff(string nameIn, int timeIn, EntityPlayer? playerIn)
        {

            if (playerIn == null || playerIn.World == null || playerIn.World.Side.IsClient())
                return;

            // An unknown name returns early, so the dictionary indexer below never throws for a
            // missing key.
            if (!DravoLor.FullSpellDictionary.ContainsKey(nameIn))
                return;

            // The player's active hand slot is passed along with timeIn, and every other argument
            // is fixed at 0, null or false.
            DravoLor.FullSpellDictionary[nameIn].OnCastStop(0, playerIn.ActiveHandItemSlot, playerIn, null, null, false, false, false, timeIn, false);

        }

        /// <summary>
        /// Unlike ApplySpecificBuff there is no side check, so the spell's OnCastStop runs on
        /// whichever side calls this.
        /// </summary>
        public static void ApplySpecificDebuff(string nameIn, int timeIn, EntityPlayer? playerIn)
        {

            if (playerIn == null || playerIn.World == null)
                return;

            if (!DravoLor.FullSpellDictionary.ContainsKey(nameIn))
                return;

            DravoLor.FullSpellDictionary[nameIn].OnCastStop(0, playerIn.ActiveHandItemSlot, playerIn, null, null, false, false, false, timeIn, false);

        }









        /// <summary>
        /// This overload takes MAGICSYSTEM_PVP_ENABLED as its first setting and copies it into the
        /// packet. The overload of the same name without that parameter never sets that field.
        /// </summary>
        public static void SendPacketSyncConfigsAtLoginGeneral(
            IWorldAccessor world,
            IServerPlayer playerIn,
            bool MAGICSYSTEM_PVP_ENABLED,
            double ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER,
            int ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA,
            int ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA,
            bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS,
            bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES,
            int ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE,
            int MEDITATIONINSIGHT_RESEARCHTIME,
            float UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE,
            bool RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT,
            int RIFTACTIVITY_FORCESPECIFICPATTERN
            )
        {
            // A call from the client sends nothing.
            if (world.Side.IsServer())
            {

                // Passing playerIn sends the packet to that one player only, not to everyone.
                NetworkHandlerRM.serverChannel.SendPacket(new PCSyncConfigsAtLoginSettingsGeneral
                {
                    MAGICSYSTEM_PVP_ENABLED = MAGICSYSTEM_PVP_ENABLED,
                    ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER = ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER,
                    ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA = ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA,
                    ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA = ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA,
                    CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS = CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS,
                    CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES = CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES,
                    ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE = ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE,
                    MEDITATIONINSIGHT_RESEARCHTIME = MEDITATIONINSIGHT_RESEARCHTIME,
                    UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE = UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE,
                    RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT = RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT,
                    RIFTACTIVITY_FORCESPECIFICPATTERN = RIFTACTIVITY_FORCESPECIFICPATTERN
                }, playerIn);

            }
        }

  #endregion


    }
}
