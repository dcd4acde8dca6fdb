namespace dravolor.src.system
{
	/// <summary>
	/// Holds no data and is never registered as a message by anything in this file; the message
	/// types are the protobuf contracts that follow.
	/// </summary>
	public class NetworkMessageRM
	{
		public NetworkMessageRM()
		{
		}
	}

	//Used for PlayerCast.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlaySoundAtLocation
	{
		/// <summary>
		/// The sound is named by a string asset path; an unknown path reaches the receiver
		/// unchanged.
		/// </summary>
		public string inputStringSound;
		public double inputDoublePosX;
		public double inputDoublePosY;
		public double inputDoublePosZ;
		public float inputFloatPitch;
		public float inputFloatRange;
		public float inputFloatVolume;
	}

	//Used for PlayerCast.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSendMessageToPlayer
	{
		public string inputMessage;
	}

	//Used for PlayerCast.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSendMessageToPlayerWithVariable
	{
		/// <summary>
		/// The variable string is sent apart from the message, so the receiver is the one that
		/// combines them.
		/// </summary>
		public string inputStringMessage;
		public string inputStringVariable;
	}

	//Used for PlayerCast.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCItemSoulboundTagInfo
	{
		public bool inputIsSoulbound;
		/// <summary>
		/// Only meaningful when the soulbound flag above is set.
		/// </summary>
		public string inputSoulboundPlayerUUID;
	}

	//Used for PlayerCast.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerCurrentlySelectedSpellSlotNumber
	{
		/// <summary>
		/// The field names in the three wand-tier classes below match this one. Each class is still
		/// its own message type, so a handler registered for one tier will not receive another.
		/// </summary>
		public string inputStringName;
		public int inputIntSanctumSlot;
		public int inputIntManaCost;
		public float inputFloatCastTime;
		public float inputFloatDuration;
		public float inputFloatDamage;
		public float inputFloatStats;
		public float inputFloatEffect;
		public float inputFloatRange;
	}

	//Used for PlayerCast.cs and BlockEntityBoundSanctum
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCActiveHandItemSlotItemStackOverwrite
	{
		public string inputStringModID;
		public string inputStringBlockItem;
	}

	/// <summary>
	/// Field-for-field the same as the untiered spell slot message; only the message type tells the
	/// tiers apart.
	/// </summary>
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerCurrentlySelectedWandTier1SpellSlotNumber
	{
		public string inputStringName;
		public int inputIntSanctumSlot;
		public int inputIntManaCost;
		public float inputFloatCastTime;
		public float inputFloatDuration;
		public float inputFloatDamage;
		public float inputFloatStats;
		public float inputFloatEffect;
		public float inputFloatRange;
	}
	/// <summary>
	/// Same layout as tier 1; the type alone selects tier 2.
	/// </summary>
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerCurrentlySelectedWandTier2SpellSlotNumber
	{
		public string inputStringName;
		public int inputIntSanctumSlot;
		public int inputIntManaCost;
		public float inputFloatCastTime;
		public float inputFloatDuration;
		public float inputFloatDamage;
		public float inputFloatStats;
		public float inputFloatEffect;
		public float inputFloatRange;
	}
	/// <summary>
	/// Same layout as tier 1; the type alone selects tier 3.
	/// </summary>
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerCurrentlySelectedWandTier3SpellSlotNumber
	{
		public string inputStringName;
		public int inputIntSanctumSlot;
		public int inputIntManaCost;
		public float inputFloatCastTime;
		public float inputFloatDuration;
		public float inputFloatDamage;
		public float inputFloatStats;
		public float inputFloatEffect;
		public float inputFloatRange;
	}

	//Used for Admintool.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCAdminToolPlayerUnlockAllSpells
	{
		/// <summary>
		/// Both strings are passed through as given; their meaning is set by the admin tool
		/// handler.
		/// </summary>
		public string inputStringWA;
		public string inputStringSecondary;
	}

	//Used for Admintool.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCAdminToolPlayerForgetAllSpells
	{
		public string inputStringWA;
		public string inputStringSecondary;
	}

	//Used for Admintool.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCAdminToolPlayerManaReplenishToMax
	{

	}

	//Used for Admintool.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCAdminToolPlayerMaxManaIncrease
	{

	}

	//Used for PlayerCast.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCItemUseBlockChangeAndItemstackSpawn
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for SpellTransmutation.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSpellTransmutationBlockChange
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for SpellTransmutation.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSpellTransmutationDropItemStack
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		/// <summary>
		/// Stack amount; a zero or negative count is passed through unchanged.
		/// </summary>
		public int inputIntStackAmount;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for entities using dummyspelleffect - BlockPos
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCEntityDummySpellEffectBlockPos
	{
		/// <summary>
		/// Block positions are whole ints, while the Vec3f and EntityPos variants below use float
		/// or double coordinates for positions inside a block.
		/// </summary>
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
		public string inputStringWatchedAttribute;
		public float inputFloatTimeToLive;
	}

	//Used for entities using dummyspelleffect - Vec3f
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCEntityDummySpellEffectVec3f
	{
		public float inputFloatPosX;
		public float inputFloatPosY;
		public float inputFloatPosZ;
		public string inputStringWatchedAttribute;
		public float inputFloatTimeToLive;
	}

	//Used for entities using dummyspelleffect - EntityPos
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCEntityDummySpellEffectEntityPos
	{
		/// <summary>
		/// Entity ids are long, matching the game's entity id type. An int here would truncate
		/// large ids.
		/// </summary>
		public long inputLongEntityID;
		public double inputDoublePosX;
		public double inputDoublePosY;
		public double inputDoublePosZ;
		public string inputStringWatchedAttribute;
		public float inputFloatTimeToLive;
		public bool inputBooleanSpellcastingStop;
		public string inputStringEntityPlayerToAttachTo;
		public string inputStringSpecificSpellID;
	}

	//Used for entities using dummyspelleffect - EntityPos
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCEntityDummySpellEffectEntityPosCastingGenericSpell
	{
		public long inputLongEntityID;
		public double inputDoublePosX;
		public double inputDoublePosY;
		public double inputDoublePosZ;
		public string inputStringWatchedAttribute;
		public float inputFloatTimeToLive;
		public bool inputBooleanSpellcastingStop;
		public string inputStringEntityPlayerToAttachTo;
		public string inputStringEssenceSpellType;
	}

	//Used for entities using dummyspelleffect - EntityPos
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCEntityDummySpellEffectEntityPosCastingAOESpell
	{
		public long inputLongEntityID;
		public double inputDoublePosX;
		public double inputDoublePosY;
		public double inputDoublePosZ;
		public string inputStringWatchedAttribute;
		public float inputFloatTimeToLive;
		public bool inputBooleanSpellcastingStop;
		public string inputStringEntityPlayerToAttachTo;
		public string inputStringEssenceSpellType;
	}

	//Used for BlockEntityGroundStorage
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSwapInventoryInGroundStorageBlockEntity
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public int inputIntInventorySlot;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for PlayerCast.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerManaConsumed
	{
		/// <summary>
		/// Mana and experience are whole ints; fractional amounts must be rounded by the sender.
		/// </summary>
		public int inputIntManaToConsume;
		public int inputIntExpEarned;
	}

	//Used for PlayerCast.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerManaReplenished
	{
		public int inputIntManaToReplenished;
	}

	//Used for PlayerCast.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerUnlockSpecificSpells
	{
		public string inputStringSpellToUnlock;
	}

	//Used for ModSystemSpellGrowth.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSpellGrowthUpdateBlockEntityTreeAttribute
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public float inputFloatStrength;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for ModSystemSpellFertilize.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSpellFertilizeUpdateBlockEntityTreeAttribute
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public float inputFloatStrength;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for ModSystemSpellHydrateCrops.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSpellHydrateCropsUpdateBlockEntityTreeAttribute
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public float inputFloatModifier;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSpawnItemStackAndRemoveItemInHand
	{
		public bool inputBoolIsBlock;
		public string inputStringModID;
		public string inputStringBlockItem;
		public bool inputBoolRemoveItemInHand;
		/// <summary>
		/// A single int selects right hand, left hand or both; the meaning of each value is set by
		/// the sender and the handler.
		/// </summary>
		public int inputIntRightLeftBoth;
		public double inputDoublePosX;
		public double inputDoublePosY;
		public double inputDoublePosZ;
	}

	//Used for EntityBehaviorMeditation.cs
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCEntityBehaviorMeditationActive
	{
		public bool inputBoolMeditationActive;
	}

	//Used for WorldEventModSystem for Temporal Storm TS drain
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerTemporalStabilityDrain
	{
		/// <summary>
		/// A double, so small drains are not lost to float rounding when they are summed.
		/// </summary>
		public double inputDoubleTSToDrain;
	}

	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCBlockSanctumSoulbindPlayerID
	{
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for releasing the soulbinding between player and soulbound item
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCBlockSanctumReleasePlayerID
	{
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for memorizing or overwriting the spell based on player and soulboundgrimoire
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerSanctumSoulboundItemGrimoireSpellMemorize
	{
		/// <summary>
		/// Slot index for the spell on the grimoire. A 0 value is omitted on the wire but reads
		/// back as 0.
		/// </summary>
		public int inputIntSpellSlot;
		public string inputStringGrimoirePathName;
		public int inputIntManaCost;
		public float inputFloatCastTime;
		public float inputFloatDuration;
		public float inputFloatDamage;
		public float inputFloatStats;
		public float inputFloatEffect;
		public float inputFloatRange;
	}

	//Used for blockentitySanctum as opposed to overwriting it
	//Issue number #178
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCBlockSanctumGrimoireSlotEmptyDeleteSpellInfo
	{
		/// <summary>
		/// Sent when a grimoire slot is emptied, so the stored spell info is deleted rather than
		/// overwritten.
		/// </summary>
		public string inputStringGrimoireSpellName;
		public int inputIntSlot;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for blockentityPedestal
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCBlockEntityOculusPedestalCreateCipher
	{
		/// <summary>
		/// The cipher end travels as a plain string, and the pedestal at the given position
		/// interprets it.
		/// </summary>
		public string inputStringCipherEnd;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for blockentityPedestal
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCBlockEntitySpellForgePoweredOn
	{
		public bool inputBoolPoweredOn;
		public string inputStringSpellToCreate;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for blockentityMagicPower
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCBlockManaVaultSiphonManaFromPlayerToManaLacrima
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
		/// <summary>
		/// Mana is moved per tick, so the total siphoned is this amount times the number of ticks.
		/// For example, 5 per tick over 20 ticks moves 100.
		/// </summary>
		public int inputIntAmountPerTick;
	}

	//Used for PlayerCast.cs for Flarehounds Fang's interaction
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class NetworkMessageItemNameChange
	{
		public string inputMessage;
	}

	//Used for rifts
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCRiftBlockChangeToUnstableBlock
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
		/// <summary>
		/// The previous block's domain and path are sent with the change so that the receiver can
		/// know what the block was before it became unstable.
		/// </summary>
		public string inputStringOldBlockDomain;
		public string inputStringOldBlockPath;
	}
	//Used for rifts
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCRiftBlockChangeToFlower
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}
	//Used for rifts
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCRiftbloomBlockChange
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCMagicWardBlockExchange
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}
	//used for transmogstone
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCItemTransmogStone
	{
		public string inputMessage;
	}

	//Used for blockentityNexus
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCBlockEntityNexusIsInLacrimaStorageMode
	{
		public bool inputBoolInLacrimaStorageMode;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for rifts
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCRefreshblockTransientState
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
		/// <summary>
		/// A double, so a game-time value is not rounded down to float precision.
		/// </summary>
		public double inputDoubleTime;
	}

	//Used for Rifts
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCRiftClose
	{
		/// <summary>
		/// Rift ids are plain ints, unlike the long entity ids.
		/// </summary>
		public int inputIntRiftID;
		public float inputFloatSize;
		public double inputDoublePosX;
		public double inputDoublePosY;
		public double inputDoublePosZ;
	}

	//Used for Magical Achievements
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerMagicalAchievementUnlock
	{
		public string inputStringAchievement;
		public bool inputBoolSoundAndParticles;
	}

	//Used for Rifts
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSpellSummonPortalBlockChange
	{
		public string inputStringModID;
		public string inputStringBlockItem;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for naming pets
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerRenameFamiliar
	{
		public string inputStringName;
	}

	//Used for PlayerCast.cs for Summoning Vex collar
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerSummonFamiliar
	{
		public string inputStringFamiliarType;
		public string inputStringPlayerID;
	}

	//Used for PlayerCast.cs for Dismissing Vex
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerDismissFamiliar
	{
		/// <summary>
		/// The pet is identified by its long entity id, which keeps the same width as the other
		/// entity ids.
		/// </summary>
		public long inputLongPetID;
		public string inputStringFamiliarType;
	}

	//Used for PlayerCast.cs for Keystone pass
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCItemToolKeystoneSync
	{
		/// <summary>
		/// The four digits travel as separate ints. A digit of 0 is the protobuf default and is
		/// omitted on the wire, but it deserializes back to 0, so the value is kept.
		/// </summary>
		public string inputStringName;
		public bool inputBoolIsPasswordLocked;
		public int inputIntPasswordDigit1;
		public int inputIntPasswordDigit2;
		public int inputIntPasswordDigit3;
		public int inputIntPasswordDigit4;
		/// <summary>
		/// The player UID below only applies when this flag is set.
		/// </summary>
		public bool inputBoolIsLockedToPlayerUID;
		public string inputStringPlayerUID;
		public string inputStringCreatorsPlayerUID;
		public string inputStringCreatorsPlayerName;
	}

	//Used for PlayerCast.cs for Keystone setting gateway cores to that name
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCBlockGatewaySetDestination
	{
		/// <summary>
		/// Both the core and its destination travel as whole block coordinates in one message, so
		/// they update together.
		/// </summary>
		public int inputIntGatewayCorePosX;
		public int inputIntGatewayCorePosY;
		public int inputIntGatewayCorePosZ;
		public int inputIntDestinationPosX;
		public int inputIntDestinationPosY;
		public int inputIntDestinationPosZ;
		public string inputStringDestinationName;
	}

	//Used for PlayerCast.cs for Keystone on save immediately syncing position orientation name to everything on that
	//Issue #563
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCItemToolKeystoneSyncForDestinationPosOnly
	{
		public int inputIntConnectedCorePosX;
		public int inputIntConnectedCorePosY;
		public int inputIntConnectedCorePosZ;
		public int inputIntDestinationPosX;
		public int inputIntDestinationPosY;
		public int inputIntDestinationPosZ;
		public string inputStringDestinationName;
		/// <summary>
		/// The orientation travels as a string alongside the position, so the name and facing both
		/// reach every keystone bound to the core.
		/// </summary>
		public string inputStringOrientation;
	}

	//Used for Gates - Registered gateway info
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCRegisteredGatewayInfo
	{
		/// <summary>
		/// Unlike the other contracts here, these members have no input prefix, so their
		/// alphabetical field order differs from the input-prefixed messages.
		/// </summary>
		public string Id;
		public string Name;
		public int PosX;
		public int PosY;
		public int PosZ;
		/// <summary>
		/// The four rune positions only mean something when this flag is set. Default values (false
		/// and 0) are never written on the wire, so a receiver cannot tell an unset rune position
		/// from 0.
		/// </summary>
		public bool NeedsRunePosition;
		public int RunePosition1;
		public int RunePosition2;
		public int RunePosition3;
		public int RunePosition4;
		public bool Locked;
	}

	//Used for Umbral Gate - Remove one Umbral Gate BuffOnly on login that will be replaced later
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSendMessageToPlayerBuffListRemoveOnly
	{
		/// <summary>
		/// Removes only the given effect for the player; adding it back is left to a later message.
		/// </summary>
		public string EffectId;
		public string PlayerUID;
	}

	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSendMessageToPlayerBuffListRemoveAndAdd
	{
		/// <summary>
		/// Removes the effect and then adds it again with this duration, in one message, so the
		/// list is never left without the effect between the two steps.
		/// </summary>
		public string EffectId;
		public string PlayerUID;
		public float Duration;
	}

	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSendMessageToPlayerBuffListClearWholeList
	{
		/// <summary>
		/// Carries an effect id even though the whole list is cleared.
		/// </summary>
		public string EffectId;
	}

	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSendMessageToPlayerBuffListRemoveFromEffectList
	{
		public string inputStringSpellNameID;
	}

	//Used for Blaze when ManaVault is sucked dry
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCPlayerApplyDebuffFromManaVault
	{

	}

	//Used for soulboundwardstones and warningstone overload
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSpawnNewItemStack
	{
		public bool inputBoolIsABlock;
		public string inputStringObjectName;
		/// <summary>
		/// With a size of 0 or less the message is still delivered; whatever spawns the stack has
		/// to handle it.
		/// </summary>
		public int inputIntStackSize;
		public double inputDoublePosX;
		public double inputDoublePosY;
		public double inputDoublePosZ;
	}

	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSpellSummonLightChangeColor
	{
		/// <summary>
		/// The colour is sent as a string, so the sender and receiver must agree on its format.
		/// </summary>
		public string inputStringColor;
		public int inputIntPosX;
		public int inputIntPosY;
		public int inputIntPosZ;
	}

	//Used for sending Buff List to client login via Server
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSyncBuffListOnFirstLogin
	{
		/// <summary>
		/// Names and durations travel as two separate converted strings. Both are expected to list
		/// the same entries in the same order, so that the nth name pairs with the nth duration.
		/// </summary>
		public string inputStringConvertedBuffListName;
		public string inputStringConvertedBuffListDuration;
		public string inputStringPlayerUID;
	}

	//Used for sending Buff List to client logout via client
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSyncBuffListOnLogout
	{
		/// <summary>
		/// Same name and duration pairing as the login sync, but with no player UID; the sender's
		/// connection identifies the player.
		/// </summary>
		public string inputStringConvertedBuffListName;
		public string inputStringConvertedBuffListDuration;
	}

	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSyncBuffListOnStasis
	{
		/// <summary>
		/// Same paired-string layout as the logout sync, so the same conversion can read both.
		/// </summary>
		public string inputStringConvertedBuffListName;
		public string inputStringConvertedBuffListDuration;
	}

	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSyncGatewayListMessageAtLogin
	{
		/// <summary>
		/// Sent as one opaque byte array, so the gateway list format is decided by whatever code
		/// fills and reads this buffer, not by this contract. A null or empty array serializes as
		/// no field at all.
		/// </summary>
		public byte[] inventorycontents { get; set; }
	}

	/// <summary>
	/// No fields; receiving this message type is the whole signal.
	/// </summary>
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSyncGatewayListMessageToPlayers
	{

	}

	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCSyncConfigsAtLoginSettingsGeneral
	{
		/// <summary>
		/// Only public members are serialized; protobuf-net assigns field numbers by member name in
		/// alphabetical order, so renaming a setting can shift the numbers of the others and break
		/// a client and server built from different copies of this file.
		/// </summary>
		public double ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER { get; set; }
		public int ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA { get; set; }
		public int ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA { get; set; }
		public bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS { get; set; }
		public bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES { get; set; }
		public int ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE { get; set; }
		public int MEDITATIONINSIGHT_RESEARCHTIME { get; set; }
		/// <summary>
		/// A float stability threshold; the message does not limit its range.
		/// </summary>
		public float UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE { get; set; }
		public bool RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT { get; set; }
		public int RIFTACTIVITY_FORCESPECIFICPATTERN { get; set; }
	}
}
