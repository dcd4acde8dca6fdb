using Vintagestory.API.Common;
using Vintagestory.API.Common.CommandAbbr;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    public partial class RMHelpers
	{


		/// <summary>
		/// Every client-to-server helper here follows the same rule: it sends only when the world
		/// is client side. Called on the server, it silently does nothing, with no error and no
		/// packet, so server code that needs the effect must apply it itself.
		/// </summary>
		public static void SendPacketPlaySoundAtLocation(IWorldAccessor world, string soundIn, double posxIn, double posyIn, double poszIn, float pitchIn, float rangeIn, float volumeIn)
		{

            if (world.Side.IsClient())
			{
				// The position is sent as doubles, so the sound can play between block centres.
				NetworkHandlerRM.clientChannel.SendPacket(new PCPlaySoundAtLocation() { inputStringSound = soundIn, inputDoublePosX = posxIn, inputDoublePosY = posyIn, inputDoublePosZ = poszIn, inputFloatPitch = pitchIn, inputFloatRange = rangeIn, inputFloatVolume = volumeIn });
			}

		}

		public static void SendPacketPlayerMessage(IWorldAccessor world, string messageIn)
		{

            if (world.Side.IsClient())
			{
				NetworkHandlerRM.clientChannel.SendPacket(new PCSendMessageToPlayer() { inputMessage = messageIn });
			}

		}
        public static void SendPacketPlayerMessageWithVariable(IWorldAccessor world, string messageIn, string variableIn)
        {

            if (world.Side.IsClient())
            {
                // The message and the variable travel separately, so the receiver can combine
                // them.
                NetworkHandlerRM.clientChannel.SendPacket(new PCSendMessageToPlayerWithVariable() { inputStringMessage = messageIn, inputStringVariable = variableIn });
            }

        }

        public static void SendPacketItemUseBlockChangeAndItemstackSpawn(IWorldAccessor worldIn, string modidIn, string blockitemIn, int xIn, int yIn, int zIn)
        {

            if (worldIn.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCItemUseBlockChangeAndItemstackSpawn() { inputStringModID = modidIn, inputStringBlockItem = blockitemIn, inputIntPosX = xIn, inputIntPosY = yIn, inputIntPosZ = zIn });
            }

        }
        public static void SendPacketActiveHandItemSlotItemStackOverwrite(IWorldAccessor worldIn, string modidIn, string blockitemIn)
        {

            if (worldIn.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCActiveHandItemSlotItemStackOverwrite() { inputStringModID = modidIn, inputStringBlockItem = blockitemIn });
            }

        }
        public static void SendPacketSwapInventoryInGroundStorageBlockEntity(IWorldAccessor worldIn, string modidIn, string blockitemIn, int inventorySlotIn, int xIn, int yIn, int zIn)
        {

            if (worldIn.Side.IsClient())
            {
                // The slot index selects which ground-storage slot gets the new item.
                NetworkHandlerRM.clientChannel.SendPacket(new PCSwapInventoryInGroundStorageBlockEntity() { inputStringModID = modidIn, inputStringBlockItem = blockitemIn, inputIntInventorySlot = inventorySlotIn, inputIntPosX = xIn, inputIntPosY = yIn, inputIntPosZ = zIn });
            }

        }
        public static void SendPacketSpellTransmutationBlockChange(IWorldAccessor worldIn, string modidIn, string blockitemIn, int xIn, int yIn, int zIn)
        {

            if (worldIn.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSpellTransmutationBlockChange() { inputStringModID = modidIn, inputStringBlockItem = blockitemIn, inputIntPosX = xIn, inputIntPosY = yIn, inputIntPosZ = zIn });
            }

        }

        /// <summary>
        /// The X, Y and Z values are copied into ints when the packet is built, so later changes to
        /// blockposIn do not affect what is sent. A null position throws.
        /// </summary>
        public static void SendPacketSpellEffectBlockPos(IWorldAccessor world, BlockPos blockposIn, float timetoliveIn, string watchedattributeIn)
		{

            if (world.Side.IsClient())
			{
				NetworkHandlerRM.clientChannel.SendPacket(new PCEntityDummySpellEffectBlockPos() { inputIntPosX = blockposIn.X, inputIntPosY = blockposIn.Y, inputIntPosZ = blockposIn.Z, inputFloatTimeToLive = timetoliveIn, inputStringWatchedAttribute = watchedattributeIn });
			}

		}
		/// <summary>
		/// The same effect packet as the block-position form, but it carries float coordinates for
		/// positions between block centres.
		/// </summary>
		public static void SendPacketSpellEffectVec3f(IWorldAccessor world, Vec3f posIn, float timetoliveIn, string watchedattributeIn)
		{

			if (world.Side.IsClient())
			{
				NetworkHandlerRM.clientChannel.SendPacket(new PCEntityDummySpellEffectVec3f() { inputFloatPosX = posIn.X, inputFloatPosY = posIn.Y, inputFloatPosZ = posIn.Z, inputFloatTimeToLive = timetoliveIn, inputStringWatchedAttribute = watchedattributeIn });
			}

		}
        /// <summary>
        /// The entity position is copied as doubles together with the entity id. This overload
        /// leaves the specific spell id unset.
        /// </summary>
        public static void SendPacketSpellEffectEntityPos(IWorldAccessor world, EntityPos entityposIn, long entityIdIn, float timetoliveIn, string watchedattributeIn, string entityplayertoattachtoIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCEntityDummySpellEffectEntityPos() { inputLongEntityID = entityIdIn, inputDoublePosX = entityposIn.X, inputDoublePosY = entityposIn.Y, inputDoublePosZ = entityposIn.Z, inputFloatTimeToLive = timetoliveIn, inputStringWatchedAttribute = watchedattributeIn, inputStringEntityPlayerToAttachTo = entityplayertoattachtoIn });
            }

        }
        /// <summary>
        /// This is identical to the overload above, except that it also sends a specific spell id.
        /// </summary>
        public static void SendPacketSpellEffectEntityPos(IWorldAccessor world, EntityPos entityposIn, long entityIdIn, float timetoliveIn, string watchedattributeIn, string entityplayertoattachtoIn, string specificspellnameIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCEntityDummySpellEffectEntityPos() { inputLongEntityID = entityIdIn, inputDoublePosX = entityposIn.X, inputDoublePosY = entityposIn.Y, inputDoublePosZ = entityposIn.Z, inputFloatTimeToLive = timetoliveIn, inputStringWatchedAttribute = watchedattributeIn, inputStringEntityPlayerToAttachTo = entityplayertoattachtoIn, inputStringSpecificSpellID = specificspellnameIn });
            }

        }

        /// <summary>
        /// The spellcastingstop flag travels with the effect, so the same packet both starts and
        /// stops the generic casting visuals.
        /// </summary>
        public static void SendPacketSpellEffectEntityPosCastingGenericSpell(IWorldAccessor world, EntityPos entityposIn, long entityIdIn, float timetoliveIn, string watchedattributeIn, bool spellcastingstopIn, string entityplayertoattachtoIn, string essencespelltypeIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCEntityDummySpellEffectEntityPosCastingGenericSpell() { inputLongEntityID = entityIdIn, inputDoublePosX = entityposIn.X, inputDoublePosY = entityposIn.Y, inputDoublePosZ = entityposIn.Z, inputFloatTimeToLive = timetoliveIn, inputStringWatchedAttribute = watchedattributeIn, inputStringEntityPlayerToAttachTo = entityplayertoattachtoIn, inputBooleanSpellcastingStop = spellcastingstopIn, inputStringEssenceSpellType = essencespelltypeIn });
            }
        }
        /// <summary>
        /// This has the same fields as the generic casting packet, but a distinct packet type, so
        /// the receiver can tell area spells apart.
        /// </summary>
        public static void SendPacketSpellEffectEntityPosCastingAOESpell(IWorldAccessor world, EntityPos entityposIn, long entityIdIn, float timetoliveIn, string watchedattributeIn, bool spellcastingstopIn, string entityplayertoattachtoIn, string essencespelltypeIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCEntityDummySpellEffectEntityPosCastingAOESpell() { inputLongEntityID = entityIdIn, inputDoublePosX = entityposIn.X, inputDoublePosY = entityposIn.Y, inputDoublePosZ = entityposIn.Z, inputFloatTimeToLive = timetoliveIn, inputStringWatchedAttribute = watchedattributeIn, inputStringEntityPlayerToAttachTo = entityplayertoattachtoIn, inputBooleanSpellcastingStop = spellcastingstopIn, inputStringEssenceSpellType = essencespelltypeIn });
            }
        }
        /// <summary>
        /// The mana cost and the experience gained travel in one packet, so the receiver can apply
        /// both together.
        /// </summary>
        public static void SendPacketPlayerManaConsumed(IWorldAccessor world, int consumeamountIn, int expearnedIn)
		{

            if (world.Side.IsClient())
			{
				NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerManaConsumed() { inputIntManaToConsume = consumeamountIn, inputIntExpEarned = expearnedIn });
            }

		}

        /// <summary>
        /// The amount is the mana to add, despite the parameter name.
        /// </summary>
        public static void SendPacketPlayerManaReplenished(IWorldAccessor world, int consumeamountIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerManaReplenished() { inputIntManaToReplenished = consumeamountIn });
            }

        }

        public static void SendPacketPlayerUnlockSpecificSpells(IWorldAccessor world, string spellIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerUnlockSpecificSpells() { inputStringSpellToUnlock = spellIn });
            }

        }

        /// <summary>
        /// The item is described by mod id and path, and isblock says which registry it belongs to.
        /// rightleftboth is sent as a plain int, and its meaning is set by the receiver.
        /// </summary>
        public static void SendPacketPlayerSpawnItemStackAndRemoveItemInHand(IWorldAccessor world, bool isblockIn, string modidIn, string blockitemIn, bool removeiteminhandIn, int rightleftbothIn, double posxIn, double posyIn, double poszIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSpawnItemStackAndRemoveItemInHand() { inputBoolIsBlock = isblockIn, inputStringModID = modidIn, inputStringBlockItem = blockitemIn, inputBoolRemoveItemInHand = removeiteminhandIn, inputIntRightLeftBoth = rightleftbothIn, inputDoublePosX = posxIn, inputDoublePosY = posyIn, inputDoublePosZ = poszIn });
            }

        }

        public static void SendPacketPlayerMeditationActive(IWorldAccessor world, bool spellIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCEntityBehaviorMeditationActive() { inputBoolMeditationActive = spellIn });
            }

        }

        /// <summary>
        /// The drain amount is a double, unlike the int mana amounts.
        /// </summary>
        public static void SendPacketPlayerTemporalStabilityDrained(IWorldAccessor world, double consumeamountIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerTemporalStabilityDrain() { inputDoubleTSToDrain = consumeamountIn });
            }

        }
        /// <summary>
        /// Only the block position goes into the packet.
        /// </summary>
        public static void SendPacketSanctumSoulbindPlayerID(IWorldAccessor world, BlockPos blockposIn, bool issoulboundIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockSanctumSoulbindPlayerID() { inputIntPosX = blockposIn.X, inputIntPosY = blockposIn.Y, inputIntPosZ = blockposIn.Z });
            }

        }
        /// <summary>
        /// Only the block position is sent, the same as in the soulbind packet.
        /// </summary>
        public static void SendPacketSanctumReleasePlayerID(IWorldAccessor world, BlockPos blockposIn, bool issoulboundIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockSanctumReleasePlayerID() { inputIntPosX = blockposIn.X, inputIntPosY = blockposIn.Y, inputIntPosZ = blockposIn.Z });
            }

        }
        /// <summary>
        /// The spell stats are sent as values the client computed. The slot index and grimoire path
        /// together identify where the spell is stored.
        /// </summary>
        public static void SendPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(IWorldAccessor world, int slotIn, string pathnameIn, int manacostIn, float casttimeIn, float durationIn, float damageIn, float statsIn, float effectIn, float rangeIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerSanctumSoulboundItemGrimoireSpellMemorize() { inputIntSpellSlot = slotIn, inputStringGrimoirePathName = pathnameIn, inputIntManaCost = manacostIn, inputFloatCastTime = casttimeIn, inputFloatDuration = durationIn, inputFloatDamage = damageIn, inputFloatStats = statsIn, inputFloatEffect = effectIn, inputFloatRange = rangeIn });
            }

        }
        /// <summary>
        /// The spell name, slot and block position together identify which grimoire entry to
        /// delete.
        /// </summary>
        public static void SendPacketBlockSanctumGrimoireSlotEmptyDeleteSpellInfo(IWorldAccessor world, string grimoirespellIn, int inputIntSlotIn, int inputIntPosXIn, int inputIntPosYIn, int inputIntPosZIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockSanctumGrimoireSlotEmptyDeleteSpellInfo() { inputStringGrimoireSpellName = grimoirespellIn, inputIntSlot = inputIntSlotIn, inputIntPosX = inputIntPosXIn, inputIntPosY = inputIntPosYIn, inputIntPosZ = inputIntPosZIn });
            }

        }

        public static void SendPacketBlockEntityOculusPedestalCreateCipher(IWorldAccessor world, BlockPos blockposIn, string cipherendIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockEntityOculusPedestalCreateCipher() { inputStringCipherEnd = cipherendIn, inputIntPosX = blockposIn.X, inputIntPosY = blockposIn.Y, inputIntPosZ = blockposIn.Z });
            }

        }
        public static void SendPacketRiftBlockChangeToUnstableBlock(IWorldAccessor worldIn, string modidIn, string blockitemIn, int xIn, int yIn, int zIn, string oldblockdomainIn, string oldblockpathIn)
        {

            if (worldIn.Side.IsClient())
            {
                // The old block's domain and path are sent so the receiver can record what the
                // unstable block replaced.
                NetworkHandlerRM.clientChannel.SendPacket(new PCRiftBlockChangeToUnstableBlock() { inputStringModID = modidIn, inputStringBlockItem = blockitemIn, inputIntPosX = xIn, inputIntPosY = yIn, inputIntPosZ = zIn, inputStringOldBlockDomain = oldblockdomainIn, inputStringOldBlockPath = oldblockpathIn });
            }

        }

        public static void SendPacketRiftBlockChangeToFlower(IWorldAccessor worldIn, string modidIn, string blockitemIn, int xIn, int yIn, int zIn)
        {

            if (worldIn.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCRiftBlockChangeToFlower() { inputStringModID = modidIn, inputStringBlockItem = blockitemIn, inputIntPosX = xIn, inputIntPosY = yIn, inputIntPosZ = zIn });
            }

        }
        public static void SendPacketRiftbloomBlockChange(IWorldAccessor worldIn, string modidIn, string blockitemIn, int xIn, int yIn, int zIn)
        {

            if (worldIn.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCRiftbloomBlockChange() { inputStringModID = modidIn, inputStringBlockItem = blockitemIn, inputIntPosX = xIn, inputIntPosY = yIn, inputIntPosZ = zIn });
            }

        }
        public static void SendPacketMagicWardBlockExchange(IWorldAccessor worldIn, string modidIn, string blockitemIn, int xIn, int yIn, int zIn)
        {

            if (worldIn.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCMagicWardBlockExchange() { inputStringModID = modidIn, inputStringBlockItem = blockitemIn, inputIntPosX = xIn, inputIntPosY = yIn, inputIntPosZ = zIn });
            }

        }
        /// <summary>
        /// The mod id argument goes into the same ModID field that the other block-change helpers
        /// fill. Whatever form the caller passes is sent unchanged.
        /// </summary>
        public static void SendPacketRefreshblockTransientState(IWorldAccessor worldIn, string modidwithcolonIn, string blockitemIn, int xIn, int yIn, int zIn, double transitiontime)
        {

            if (worldIn.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCRefreshblockTransientState() { inputStringModID = modidwithcolonIn, inputStringBlockItem = blockitemIn, inputIntPosX = xIn, inputIntPosY = yIn, inputIntPosZ = zIn, inputDoubleTime = transitiontime });
            }

        }

        /// <summary>
        /// The rift id selects which rift to close. Size and position travel with it.
        /// </summary>
        public static void SendPacketRiftClose(IWorldAccessor worldIn, int riftidIn, float sizeIn, double xIn, double yIn, double zIn)
        {

            if (worldIn.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCRiftClose() { inputIntRiftID = riftidIn, inputFloatSize = sizeIn, inputDoublePosX = xIn, inputDoublePosY = yIn, inputDoublePosZ = zIn });
            }

        }

        /// <summary>
        /// The flag controls whether the unlock also plays sound and particles.
        /// </summary>
        public static void SendPacketPlayerMagicalAchievementUnlock(IWorldAccessor world, string achievementIn, bool soundandparticlesIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerMagicalAchievementUnlock() { inputStringAchievement = achievementIn, inputBoolSoundAndParticles = soundandparticlesIn });
            }

        }

        /// <summary>
        /// The amount is per tick, so the receiver repeats it over time rather than applying it
        /// once.
        /// </summary>
        public static void SendPacketBlockManaVaultSiphonManaFromPlayerToManaLacrima(IWorldAccessor worldIn, int xIn, int yIn, int zIn, int amountPerTickIn)
        {

            if (worldIn.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockManaVaultSiphonManaFromPlayerToManaLacrima() { inputIntPosX = xIn, inputIntPosY = yIn, inputIntPosZ = zIn, inputIntAmountPerTick = amountPerTickIn });
            }

        }

        public static void SendPacketSpellSummonPortalBlockChange(IWorldAccessor worldIn, string modidIn, string blockitemIn, int xIn, int yIn, int zIn)
        {

            if (worldIn.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSpellSummonPortalBlockChange() { inputStringModID = modidIn, inputStringBlockItem = blockitemIn, inputIntPosX = xIn, inputIntPosY = yIn, inputIntPosZ = zIn });
            }

        }


        public static void SendPacketPlayerRenameFamiliar(IWorldAccessor world, string nameIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerRenameFamiliar() { inputStringName = nameIn });
            }

        }
        public static void SendPacketPlayerSummonFamiliar(IWorldAccessor world, string typeIn, string playerID)
        {

            if (world.Side.IsClient())
            {
                // The player id is sent explicitly rather than taken from the sender.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerSummonFamiliar() { inputStringFamiliarType = typeIn, inputStringPlayerID = playerID });
            }

        }
        public static void SendPacketPlayerDismissFamiliar(IWorldAccessor world, long entityidIn, string typeIn)
        {

            if (world.Side.IsClient())
            {
                // The familiar's entity id selects which one to dismiss.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerDismissFamiliar() { inputLongPetID = entityidIn, inputStringFamiliarType = typeIn });
            }

        }

        /// <summary>
        /// The four digits travel as separate ints, and nothing here limits their range. The
        /// creator's UID and name travel alongside the lock target's UID.
        /// </summary>
        public static void SendPacketItemToolKeystoneSync(IWorldAccessor world, string nameIn, bool ispasswordlockedIn, int passworddigit1, int passworddigit2, int passworddigit3, int passworddigit4, bool islockedtoplayeruidIn, string playerUIDIn, string creatorplayerUIDIn, string creatorplayernameIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCItemToolKeystoneSync() { inputStringName = nameIn, inputBoolIsPasswordLocked = ispasswordlockedIn, inputIntPasswordDigit1 = passworddigit1, inputIntPasswordDigit2 = passworddigit2, inputIntPasswordDigit3 = passworddigit3, inputIntPasswordDigit4 = passworddigit4, inputBoolIsLockedToPlayerUID = islockedtoplayeruidIn, inputStringPlayerUID = playerUIDIn, inputStringCreatorsPlayerUID = creatorplayerUIDIn, inputStringCreatorsPlayerName = creatorplayernameIn });
            }

        }

        /// <summary>
        /// The gateway core position and the destination position are sent as separate int triples,
        /// along with the destination's display name.
        /// </summary>
        public static void SendPacketBlockGatewaySetDestination(IWorldAccessor world, int gatewaycoreposXIn, int gatewaycoreposYIn, int gatewaycoreposZIn, int destinationposXIn, int destinationposYIn, int destinationposZIn, string destinationnameIn)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockGatewaySetDestination() { inputIntGatewayCorePosX = gatewaycoreposXIn, inputIntGatewayCorePosY = gatewaycoreposYIn, inputIntGatewayCorePosZ = gatewaycoreposZIn, inputIntDestinationPosX = destinationposXIn, inputIntDestinationPosY = destinationposYIn, inputIntDestinationPosZ = destinationposZIn, inputStringDestinationName = destinationnameIn });
            }

        }

        /// <summary>
        /// This packet carries only the core position, destination position, name and orientation.
        /// Unlike the full keystone sync, it has no lock or password fields.
        /// </summary>
        public static void SendPacketItemToolKeystoneSyncForDestinationPosOnly(IWorldAccessor world, int coreposXIn, int coreposYIn, int coreposZIn, int destinationposXIn, int destinationposYIn, int destinationposZIn, string destinationNameIn, string orientationIn)
		{

			if (world.Side.IsClient())
			{
				NetworkHandlerRM.clientChannel.SendPacket(new PCItemToolKeystoneSyncForDestinationPosOnly() { inputIntConnectedCorePosX = coreposXIn, inputIntConnectedCorePosY = coreposYIn, inputIntConnectedCorePosZ = coreposZIn, inputIntDestinationPosX = destinationposXIn, inputIntDestinationPosY = destinationposYIn, inputIntDestinationPosZ = destinationposZIn, inputStringDestinationName = destinationNameIn, inputStringOrientation = orientationIn});
			}

		}

        /// <summary>
        /// This is the reverse direction: it sends only on the server, and does nothing on a
        /// client. It sends the raw byte payload to the single given player.
        /// </summary>
        public static void SendPacketPlayerGatewayListSyncAtLogin(IWorldAccessor world, IServerPlayer playerIn, byte[] dataIn)
        {

            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.SendPacket(new PCSyncGatewayListMessageAtLogin() { inventorycontents = dataIn }, playerIn);
            }

        }
        /// <summary>
        /// This overload broadcasts the same payload to every player in the array. It is server
        /// only, like the single-player form.
        /// </summary>
        public static void SendPacketPlayerGatewayListSyncAtLogin(IWorldAccessor world, IServerPlayer[] playerIn, byte[] dataIn)
        {

            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.BroadcastPacket(new PCSyncGatewayListMessageAtLogin() { inventorycontents = dataIn }, playerIn);
            }

        }
        /// <summary>
        /// The packet is empty. It only signals the server to push the gateway list out, so all the
        /// data comes from server state.
        /// </summary>
        public static void SendPacketClientPlayerGatewayListSyncToPlayers(IWorldAccessor world)
        {

            if (world.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSyncGatewayListMessageToPlayers() { });
            }

        }



        /// <summary>
        /// Server-only broadcast to the passed player array. The recipients are exactly that array,
        /// so any player left out of it misses the removal.
        /// </summary>
        public static void SendPacketPlayerBuffListRemoveOnly(IWorldAccessor world, string playeruidIn, string effectidIn, IServerPlayer[] tempconnectedplayerIn)
        {

            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.BroadcastPacket(new PCSendMessageToPlayerBuffListRemoveOnly() { PlayerUID = playeruidIn, EffectId = effectidIn }, tempconnectedplayerIn);
            }

        }
        /// <summary>
        /// The packet carries the player UID, the effect id and the new duration together, so the
        /// receiver can replace an entry in one step.
        /// </summary>
        public static void SendPacketPlayerBuffListRemoveAndAdd(IWorldAccessor world, string playeruidIn, string effectidIn, float durationIn, IServerPlayer[] tempconnectedplayerIn)
        {

            if (world.Side.IsServer())
            {
                NetworkHandlerRM.serverChannel.BroadcastPacket(new PCSendMessageToPlayerBuffListRemoveAndAdd() { PlayerUID = playeruidIn, EffectId = effectidIn, Duration = durationIn }, tempconnectedplayerIn);
            }

        }
        /// <summary>
        /// This packet has no payload. It tells every listed client to clear its whole buff list.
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

            // The side is read from the player's own world rather than from the world argument, so
            // playerIn must be non-null even though nothing about the player goes into the packet.
            if (playerIn.World.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCSendMessageToPlayerBuffListRemoveFromEffectList() { inputStringSpellNameID = effectidIn});
            }

        }
        public static void SendPacketPlayerApplyDebuffFromManaVault(IWorldAccessor world, EntityPlayer playerIn)
        {

            // As above, the side check dereferences playerIn.World, so a null player throws before
            // any send. The packet carries no fields; the receiver must work out the player from
            // the connection.
            if (playerIn.World.Side.IsClient())
            {
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerApplyDebuffFromManaVault() { });
            }

        }

        public static void SendPacketApplyDebuffSilence(int timeIn, EntityPlayer playerIn)
        {
            // The debuff is identified by the enum member's name as a string plus a timer
            // attribute key. Renaming the enum member changes the string sent, so the receiving
            // side must match it.
            SendPacketApplySpecificDebuff(timeIn, playerIn, enums.spells.ESpellNames.silence.ToString(), "entitybehavior-debuff-silence-timer_rm");
        }
        public static void SendPacketApplyDebuffRustSickness(int timeIn, EntityPlayer playerIn)
        {
            // A blended immunity stat above 1 skips the debuff entirely. The test is strictly
            // greater, so a blended value of exactly 1.0 still applies rust sickness, while 1.5
            // blocks it.
            if(playerIn.Stats.GetBlended("immunitytorustsickness") > 1f) { }
            
            else SendPacketApplySpecificDebuff(timeIn, playerIn, enums.spells.ESpellNames.rustsickness.ToString(), "entitybehavior-debuff-rustsickness-timer_rm");
        }

    }
}
