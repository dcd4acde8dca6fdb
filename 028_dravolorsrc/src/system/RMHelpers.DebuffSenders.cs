using System.Linq;
using System.Reflection;
using HarmonyLib;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.traits;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;
using Vintagestory.ServerMods;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace dravolor.src.system
{

    public partial class RMHelpers
    {
        /// <summary>
        /// A repeat call resets the timer to the new duration instead of adding to what is left.
        /// </summary>
        public static void SendPacketApplyDebuffSpellScrollExhaustion(int timeIn, EntityPlayer playerIn)
        {
            float immunityblended = playerIn.Stats.GetBlended("immunitytospellscrollexhaustion");

            // The stat must be strictly above 1 to block the debuff. A blended value of exactly
            // 1.0 still applies it.
            if (immunityblended > 1)
            {
                // Do nothing. You're immune to this debuff.
            }
            else
            {
                //Set watched attribute for buff on universal calling thread
                //This replaces timeIn increment if the watched attribute already exists,
                //resetting it to the new timeIn value.
                SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.spellscrollexhaustion.ToString(), "entitybehavior-debuff-spellscrollexhaustion-timer_rm");
            }
        }

        /// <summary>
        /// The pet spawning cooldown is stored and synced like a debuff, so immunity is checked
        /// before it is set.
        /// </summary>
        public static void SendPacketApplyDebuffCooldownForPetSpawning(int timeIn, EntityPlayer playerIn)
        {
            float immunityblended = playerIn.Stats.GetBlended("immunitytopetspawningexhaustion");

            // Same rule as the other immunities: only a blended value above 1 skips the pet
            // spawning cooldown.
            if (immunityblended > 1)
            {
                // Do nothing. You're immune to this debuff.
            }
            else
            {
                //Set watched attribute for buff on universal calling thread
                //This replaces timeIn increment if the watched attribute already exists,
                //resetting it to the new timeIn value.
                SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.globalcooldownforpetspawning.ToString(), "entitybehavior-debuff-cooldownforpetspawning-timer_rm");
            }
        }

        /// <summary>
        /// Unlike the shared path, this writes timeIn as it is, with no +1. The stored timer and
        /// the sent duration are equal here.
        /// </summary>
        public static void SendPacketApplyBuffStabilize(int timeIn, EntityPlayer playerIn)
        {
            //Set watched attribute for buff on universal calling thread
            //This replaces timeIn increment if the watched attribute already exists,
            //resetting it to the new timeIn value.
            playerIn.WatchedAttributes.SetInt("entitybehavior-buff-stabilitystabilizer-timer_rm", timeIn);
            //force sync
            playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-buff-stabilitystabilizer-timer_rm");

            // Only the server knows every connected player, so only the server builds the
            // recipient array and sends the buff list.
            if (playerIn != null && playerIn.World.Side.IsServer())
            {
                //cast player instance as iserverplayer
                var iserverplayerfrotmplayerinstance = playerIn?.World?.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                //cast entity instance as icoreserverapi
                var iserverapifromplayerinstance = playerIn?.Api as ICoreServerAPI;

                //we get all players from server api as a list
                List<IServerPlayer> listofallplayersonserver = iserverapifromplayerinstance.Server.Players.ToList();

                // The same exclusion as in SendPacketApplySpecificDebuff: the caster is removed
                // only when some online player is Playing.
                foreach (IServerPlayer player in (playerIn.Api as ICoreServerAPI).World.AllOnlinePlayers)
                {
                    if (player.ConnectionState == EnumClientState.Playing)
                    {
                        if (listofallplayersonserver.Contains(iserverplayerfrotmplayerinstance))
                        {
                            listofallplayersonserver.Remove(iserverplayerfrotmplayerinstance);
                        }
                    }
                }

                //then we convert that list to an array to send to the client,
                //since buffs are client synced and will show the message
                //to each player.
                IServerPlayer[] exceptplayerstosend = listofallplayersonserver.ToArray();

                //this sends the buff and static duration value to all players in the array
                SendPacketPlayerBuffListRemoveAndAdd(playerIn.World, iserverplayerfrotmplayerinstance.PlayerUID, ESpellNames.stabilize.ToString(), timeIn, exceptplayerstosend);
            }
        }

        public static void SendPacketApplyDebuffEssenceExhaustion(int timeIn, EntityPlayer playerIn)
        {
            float immunityblended = playerIn.Stats.GetBlended("immunitytoessenceexhaustion");

            // Only a blended value above 1 skips essence exhaustion. Values of 1 or less apply it.
            if (immunityblended > 1)
            {
                // Do nothing. You're immune to this debuff.
            }
            else
            {
                //Set watched attribute for buff on universal calling thread
                //This replaces timeIn increment if the watched attribute already exists,
                //resetting it to the new timeIn value.
                SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.essenceexhaustion.ToString(), "entitybehavior-debuff-essenceexhaustion-timer_rm");
            }
        }


        /// <summary>
        /// Regeneration goes through the debuff path, so it gets the same +1 stored timer and has
        /// no immunity check.
        /// </summary>
        public static void SendPacketApplyBuffRegeneration1(int timeIn, EntityPlayer playerIn)
        {
            //Set watched attribute for buff on universal calling thread
            //This replaces timeIn increment if the watched attribute already exists,
            //resetting it to the new timeIn value.
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.regeneration1.ToString(), "entitybehavior-buff-regeneration1-timer_rm");
        }


        /// <summary>
        /// Same as regeneration1, but with its own spell id and watched attribute.
        /// </summary>
        public static void SendPacketApplyBuffRegeneration2(int timeIn, EntityPlayer playerIn)
        {
            //Set watched attribute for buff on universal calling thread
            //This replaces timeIn increment if the watched attribute already exists,
            //resetting it to the new timeIn value.
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.regeneration2.ToString(), "entitybehavior-buff-regeneration2-timer_rm");
        }

        /// <summary>
        /// Shared path for the timed buffs and debuffs. It runs on both sides. Both sides write the
        /// watched attribute, and only the server sends the buff list packet. It does no immunity
        /// check, so the callers that need one do it first.
        /// </summary>
        public static void SendPacketApplySpecificDebuff(int timeIn, EntityPlayer playerIn, string spellidIn, string watchedattributetagIn)
        {
            //replaces timeIn increment if the watched attribute already exists,
            //resetting it to the new timeIn value.
            int servertimein = timeIn;
            // The stored timer is one more than timeIn, but the packet below carries timeIn
            // unchanged. For example, timeIn 30 writes 31 into the watched attribute and sends 30
            // to the other clients.
            playerIn.WatchedAttributes.SetInt(watchedattributetagIn, servertimein + 1);
            //force sync
            playerIn.WatchedAttributes.MarkPathDirty(watchedattributetagIn);

            // The null check comes after playerIn has already been dereferenced above it, so a
            // null player fails before reaching this point.
            if (playerIn != null && playerIn.World.Side.IsServer())
            {
                //cast player instance as iserverplayer
                var iserverplayerfrotmplayerinstance = playerIn?.World?.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                //cast entity instance as icoreserverapi
                var iserverapifromplayerinstance = playerIn?.Api as ICoreServerAPI;

                //we get all players from server api as a list
                List<IServerPlayer> listofallplayersonserver = iserverapifromplayerinstance.Server.Players.ToList();

                // The caster is taken out of the list only if at least one online player is in the
                // Playing state. The array then holds every server player except the caster. If no
                // one is Playing, the caster stays in the array.
                foreach (IServerPlayer player in playerIn.Api.World.AllOnlinePlayers)
                {
                    if (player.ConnectionState == EnumClientState.Playing)
                    {
                        if (listofallplayersonserver.Contains(iserverplayerfrotmplayerinstance))
                        {
                            listofallplayersonserver.Remove(iserverplayerfrotmplayerinstance);
                        }
                    }
                }

                //then we convert that list to an array to send to the client,
                //since buffs are client synced and will show the message
                //to each player.
                IServerPlayer[] exceptplayerstosend = listofallplayersonserver.ToArray();

                //this sends the buff and static duration value to all players in the array
                SendPacketPlayerBuffListRemoveAndAdd(playerIn.World, iserverplayerfrotmplayerinstance.PlayerUID, spellidIn, servertimein, exceptplayerstosend);
            }
        }

        /// <summary>
        /// The thin wrappers below only pair a spell name with its watched attribute key. None of
        /// them checks for immunity.
        /// </summary>
        public static void SendPacketApplyDebuffBlind(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.blind.ToString(), "entitybehavior-debuff-blind-timer_rm");
        }

        public static void SendPacketApplyDebuffConfusion(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.confusion.ToString(), "entitybehavior-debuff-confusion-timer_rm");
        }

        public static void SendPacketApplyDebuffDisarm(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.disarm.ToString(), "entitybehavior-debuff-disarm-timer_rm");
        }

        public static void SendPacketApplyDebuffDrift(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.drift.ToString(), "entitybehavior-debuff-drift-timer_rm");
        }

        public static void SendPacketApplyDebuffFatigue(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.fatigue.ToString(), "entitybehavior-debuff-fatigue-timer_rm");
        }

        public static void SendPacketApplyDebuffFlickerfire(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.flickerfire.ToString(), "entitybehavior-debuff-flickerfire-timer_rm");
        }

        public static void SendPacketApplyDebuffFrozen(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.frozen.ToString(), "entitybehavior-debuff-frozen-timer_rm");
        }

        public static void SendPacketApplyDebuffLucentAgony(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.lucentagony.ToString(), "entitybehavior-debuff-lucentagony-timer_rm");
        }

        public static void SendPacketApplyDebuffManaburn(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.manaburn.ToString(), "entitybehavior-debuff-manaburn-timer_rm");
        }

        public static void SendPacketApplyDebuffOvergrowth(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.overgrowth.ToString(), "entitybehavior-debuff-overgrowth-timer_rm");
        }

        public static void SendPacketApplyDebuffParalysis(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.paralysis.ToString(), "entitybehavior-debuff-paralysis-timer_rm");
        }

        public static void SendPacketApplyDebuffRecoil(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.recoil.ToString(), "entitybehavior-debuff-recoil-timer_rm");
        }

        public static void SendPacketApplyDebuffSoulrot(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.soulrot.ToString(), "entitybehavior-debuff-soulrot-timer_rm");
        }

        public static void SendPacketApplyDebuffStasis(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.stasis.ToString(), "entitybehavior-debuff-stasis-timer_rm");
        }

        public static void SendPacketApplyDebuffUmbralAgony(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.umbralagony.ToString(), "entitybehavior-debuff-umbralagony-timer_rm");
        }

        public static void SendPacketApplyDebuffWeakness(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.weakness.ToString(), "entitybehavior-debuff-weakness-timer_rm");
        }

        public static void SendPacketApplyDebuffWeighted(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.weighted.ToString(), "entitybehavior-debuff-weighted-timer_rm");
        }

        public static void SendPacketApplyDebuffWither(int timeIn, EntityPlayer playerIn)
        {
            SendPacketApplySpecificDebuff(timeIn, playerIn, ESpellNames.wither.ToString(), "entitybehavior-debuff-wither-timer_rm");
        }

        /// <summary>
        /// Runs on the client only. The buff names and durations travel as two strings; a non-empty
        /// name string makes the server restore the list it saved at the last logout, an empty one
        /// clears the buffs. On the server this does nothing.
        /// </summary>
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

        /// <summary>
        /// Client only. It asks the server to store the buff list as it stands at logout; the server
        /// saves the buffs it holds, not the strings sent.
        /// </summary>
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

        /// <summary>
        /// Client only. It sends the buff list when stasis starts, in the same two-string form as
        /// the login and logout packets.
        /// </summary>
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

        /// <summary>
        /// A new AchievementSystemRM is made on each call. Only server calls with a player entity
        /// do anything; any other entity is ignored.
        /// </summary>
        public static void SendFromServerPlayerMagicalAchievementUnlock(IWorldAccessor world, Entity entityIn, string achievementIn, bool soundandparticlesIn)
        {
            if (world.Side.IsServer() && entityIn is EntityPlayer)
            {
                AchievementSystemRM achievementSystem = new AchievementSystemRM();

                achievementSystem.AddAchievement(achievementIn, (EntityPlayer)entityIn, soundandparticlesIn);
            }
        }

        /// <summary>
        /// Client only. It sends the spell effect position and entity id to the server, which acts
        /// on the dummy entity.
        /// </summary>
        public static void SendPacketSpellEffectEntityPos(IWorldAccessor world, EntityPos entityposIn, long entityIdIn, float timetoliveIn, string watchedattributeIn, bool spellcastingstopIn)
        {
            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCEntityDummySpellEffectEntityPos
                {
                    inputLongEntityID = entityIdIn,
                    inputDoublePosX = entityposIn.X,
                    inputDoublePosY = entityposIn.Y,
                    inputDoublePosZ = entityposIn.Z,
                    inputFloatTimeToLive = timetoliveIn,
                    inputStringWatchedAttribute = watchedattributeIn,
                    inputBooleanSpellcastingStop = spellcastingstopIn
                });
            }
        }

        /// <summary>
        /// Client only. The server spawns the stack from its name, and isBlockIn tells it whether
        /// to look the name up as a block or an item.
        /// </summary>
        public static void SendPacketSpawnNewItemStack(IWorldAccessor world, string itemstackIn, int stacksizeIn, Vec3d posIn, bool isBlockIn)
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
            // This does nothing unless the config allows magic events to force a rift pattern.
            if (!DravoLor.config.RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT)
            {
                return;
            }
            else if (sapiIn != null)
            {
                // This only runs on the server, because the rift mod system changed below is the
                // server's own instance.
                if (sapiIn.World.Side.IsServer())
                {
                    ModSystemRiftWeather weatherModSystem = sapiIn.ModLoader.GetModSystem<ModSystemRiftWeather>();
                    // The rift system keeps its active pattern in a non-public instance field
                    // named "curPattern", so it is read by reflection. Renaming that field in the
                    // game makes GetField return null and this line throw.
                    CurrentPattern CurPattern = (CurrentPattern)weatherModSystem.GetType().GetField("curPattern", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(weatherModSystem);

                    CurrentPattern patternofnextrifteventsIn = new CurrentPattern
                    {
                        Code = Enum.ToObject(typeof(ERiftActivityPatterns), DravoLor.config.RIFTACTIVITY_FORCESPECIFICPATTERN).ToString(),

                        UntilTotalHours = sapiIn.World.Calendar.TotalHours + 24
                    };

                    // A new pattern is forced only while the current one is calm. Any other active
                    // pattern is left alone and nothing is broadcast.
                    if (StringUtil.EqualsFastIgnoreCase(CurPattern.Code, ERiftActivityPatterns.calm.ToString()))
                    {
                        // The object read by reflection is changed in place, so the server's rift
                        // system sees the new code and end time without any setter being called.
                        CurPattern.Code = patternofnextrifteventsIn.Code;
                        CurPattern.UntilTotalHours = patternofnextrifteventsIn.UntilTotalHours;

                        SpawnPatternPacket sppNew = new SpawnPatternPacket
                        {
                            Pattern = patternofnextrifteventsIn
                        };

                        // Clients hold their own copy of the pattern, so the packet goes to every
                        // client on the "riftWeather" channel to keep them in step with the
                        // server.
                        sapiIn.Network.GetChannel("riftWeather").BroadcastPacket(sppNew);
                    }
                }
            }
        }

        public static void SendPacketSyncConfigsAtLoginGeneral(IWorldAccessor world, IServerPlayer playerIn, double ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER, int ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA, int ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA, bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS, bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES, int ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE, int MEDITATIONINSIGHT_RESEARCHTIME, float UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE, bool RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT, int RIFTACTIVITY_FORCESPECIFICPATTERN)
        {
            // Server only. The config values go to this one player, so a client's settings match
            // the server's from login on.
            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.SendPacket(
                                new PCSyncConfigsAtLoginSettingsGeneral()
                                {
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

    }
}
