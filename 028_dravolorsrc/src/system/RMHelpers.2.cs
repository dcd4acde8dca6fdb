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

        public static void SendPacketPlayerGatewayListSyncAtLogin(IWorldAccessor world, IServerPlayer playerIn, byte[] dataIn)
        {
            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.SendPacket(new PCSyncGatewayListMessageAtLogin
                {
                    inventorycontents = dataIn
                }, playerIn);
            }
        }

        public static void SendPacketPlayerGatewayListSyncAtLogin(IWorldAccessor world, IServerPlayer[] playerIn, byte[] dataIn)
        {
            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.BroadcastPacket(new PCSyncGatewayListMessageAtLogin
                {
                    inventorycontents = dataIn
                }, playerIn);
            }
        }

        public static void SendPacketClientPlayerGatewayListSyncToPlayers(IWorldAccessor world)
        {
            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSyncGatewayListMessageToPlayers { });
            }
        }

        public static void SendPacketPlayerBuffListRemoveOnly(IWorldAccessor world, string playeruidIn, string effectidIn, IServerPlayer[] tempconnectedplayerIn)
        {
            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.BroadcastPacket(new PCSendMessageToPlayerBuffListRemoveOnly
                {
                    PlayerUID = playeruidIn,
                    EffectId = effectidIn
                }, tempconnectedplayerIn);
            }
        }

        public static void SendPacketPlayerBuffListRemoveAndAdd(IWorldAccessor world, string playeruidIn, string effectidIn, float durationIn, IServerPlayer[] tempconnectedplayerIn)
        {
            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.BroadcastPacket(new PCSendMessageToPlayerBuffListRemoveAndAdd
                {
                    PlayerUID = playeruidIn,
                    EffectId = effectidIn,
                    Duration = durationIn
                }, tempconnectedplayerIn);
            }
        }

        public static void SendPacketPlayerBuffListClearWholeList(IWorldAccessor world, IServerPlayer[] tempconnectedplayerIn)
        {
            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.BroadcastPacket(new PCSendMessageToPlayerBuffListClearWholeList { }, tempconnectedplayerIn);
            }
        }

        public static void SendPacketPlayerBuffListRemoveFromEffectList(IWorldAccessor world, EntityPlayer playerIn, string effectidIn)
        {
            if (playerIn.World.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSendMessageToPlayerBuffListRemoveFromEffectList
                {
                    inputStringSpellNameID = effectidIn
                });
            }
        }

        public static void SendPacketPlayerApplyDebuffFromManaVault(IWorldAccessor world, EntityPlayer playerIn)
        {
            if (playerIn.World.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerApplyDebuffFromManaVault { });
            }
        }



        public static void ApplySpecificBuff(string nameIn, int timeIn, EntityPlayer? playerIn)
        {

            if (playerIn == null || playerIn.World == null || playerIn.World.Side.IsClient())
                return;

            if (!DravoLor.FullSpellDictionary.ContainsKey(nameIn))
                return;

            DravoLor.FullSpellDictionary[nameIn].OnCastStop(0, playerIn.ActiveHandItemSlot, playerIn, null, null, false, false, false, timeIn, false);

        }

        public static void ApplySpecificDebuff(string nameIn, int timeIn, EntityPlayer? playerIn)
        {

            if (playerIn == null || playerIn.World == null)
                return;

            if (!DravoLor.FullSpellDictionary.ContainsKey(nameIn))
                return;

            DravoLor.FullSpellDictionary[nameIn].OnCastStop(0, playerIn.ActiveHandItemSlot, playerIn, null, null, false, false, false, timeIn, false);

        }

        public static void SendPacketToServerApplyAllBuffsForLogin(string bufflistnameIn, string bufflistdurationIn, EntityPlayer playerIn)
        {

            if (playerIn.World.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSyncBuffListOnFirstLogin
                {
                    inputStringConvertedBuffListName = bufflistnameIn,
                    inputStringConvertedBuffListDuration = bufflistdurationIn
                });
            }

        }

        public static void SendPacketToServerSyncBuffListOnLogout(EntityPlayer playerIn, string bufflistnameIn, string bufflistdurationIn)
        {

            if (playerIn.World.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSyncBuffListOnLogout
                {
                    inputStringConvertedBuffListName = bufflistnameIn,
                    inputStringConvertedBuffListDuration = bufflistdurationIn
                });
            }

        }

        public static void SendPacketToServerSyncBuffListOnStasis(EntityPlayer playerIn, string bufflistnameIn, string bufflistdurationIn)
        {

            if (playerIn.World.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSyncBuffListOnStasis
                {
                    inputStringConvertedBuffListName = bufflistnameIn,
                    inputStringConvertedBuffListDuration = bufflistdurationIn
                });
            }

        }



        public static void SendFromServerPlayerMagicalAchievementUnlock(IWorldAccessor world, Entity entityIn, string achievementIn, bool soundandparticlesIn)
        {

            if (world.Side.IsServer())
            {
                if (entityIn is EntityPlayer player)
                {
                    var thisAchievementSystem = new dravolor.src.system.traits.AchievementSystemRM();
                    thisAchievementSystem.AddAchievement(achievementIn, entityIn as EntityPlayer, soundandparticlesIn);
                }
            }

        }



        public static void SendPacketSpawnNewItemStack(IWorldAccessor world, string itemstackIn, int stacksizeIn, Vintagestory.API.MathTools.Vec3d posIn, bool isBlockIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSpawnNewItemStack
                {
                    inputStringObjectName = itemstackIn,
                    inputIntStackSize = stacksizeIn,
                    inputDoublePosX = posIn.X,
                    inputDoublePosY = posIn.Y,
                    inputDoublePosZ = posIn.Z,
                    inputBoolIsABlock = isBlockIn
                });
            }
        }



        public static void ServerSideTriggerRiftWeatherChange(ICoreServerAPI sapiIn)
        {

            if (!DravoLor.config.RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT)
                return;

            if (sapiIn != null)
            {

                if (sapiIn.World.Side.IsServer())
                {

                    var weathersys = sapiIn.ModLoader.GetModSystem<ModSystemRiftWeather>(true);
                    CurrentPattern curPattern = (CurrentPattern)weathersys.GetType().GetField("curPattern", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(weathersys);

                    CurrentPattern pattern = new CurrentPattern
                    {
                        Code = Enum.ToObject(typeof(dravolor.src.system.enums.ERiftActivityPatterns), DravoLor.config.RIFTACTIVITY_FORCESPECIFICPATTERN).ToString(),
                        UntilTotalHours = sapiIn.World.Calendar.ElapsedHours + 24
                    };

                    if (StringUtil.EqualsFastIgnoreCase(curPattern.Code, dravolor.src.system.enums.ERiftActivityPatterns.calm.ToString()))
                    {

                        curPattern.Code = pattern.Code;
                        curPattern.UntilTotalHours = pattern.UntilTotalHours;

                        sapiIn.Network.GetChannel("riftWeather").BroadcastPacket(new SpawnPatternPacket
                        {
                            Pattern = pattern
                        }, new IServerPlayer[0]);

                    }

                }

            }


        }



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
            if (world.Side.IsServer())
            {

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
