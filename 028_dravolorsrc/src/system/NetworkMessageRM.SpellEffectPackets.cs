/*
 * Defines protobuf-serializable packet classes that carry a dummy spell effect's position, watched
 * attribute name and time to live, with each class using a different position form. Protobuf-net
 * serializes every public field implicitly, so the sending and receiving sides must use the same
 * class layout.
 */
namespace dravolor.src.system
{
	public partial class NetworkMessageRM
	{
		/// <summary>
		/// The empty public constructor lets the partial class be created with no arguments.
		/// </summary>
		public NetworkMessageRM()
		{
		}
	}

	//Used for entities using dummyspelleffect - BlockPos
	[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
	public class PCEntityDummySpellEffectBlockPos
	{
		/// <summary>
		/// The position is sent as whole-number block coordinates.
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
		/// <summary>
		/// The same position is sent as single-precision floats.
		/// </summary>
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
		public long inputLongEntityID;
		/// <summary>
		/// Entity variants send double coordinates together with the entity id.
		/// </summary>
		public double inputDoublePosX;
		public double inputDoublePosY;
		public double inputDoublePosZ;
		public string inputStringWatchedAttribute;
		public float inputFloatTimeToLive;
		public bool inputBooleanSpellcastingStop;
		public string inputStringEntityPlayerToAttachTo;
		/// <summary>
		/// Only this variant carries a specific spell id instead of an essence spell type.
		/// </summary>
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
		/// <summary>
		/// The fields match the generic-spell packet, so only the class type tells the two messages
		/// apart.
		/// </summary>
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

}
