/*
 * Holds the bark canoe settings and their defaults. They are marked for protobuf so the server can
 * send the whole object to clients, and they are also stored as barkcanoeconfig.json. The copy
 * constructor lets the settings be tidied on a fresh instance without changing the loaded one.
 */
using ProtoBuf;

namespace BarkCanoe.Config
{
	/// <summary>
	/// The ProtoMember numbers identify the fields on the wire, so the server and the client must
	/// use the same numbers.
	/// </summary>
	[ProtoContract]
	internal class BarkCanoeConfig
	{
		[ProtoMember(1)]
		public float BarkCanoeWaterSpeedMultiplier = 1.00f;

		[ProtoMember(2)]
		public float BarkCanoeWaterPassengerEffect = 0.67f;

		/// <summary>
		/// When the config is tidied, any value other than 2 is replaced with 259.
		/// </summary>
		[ProtoMember(3)]
		public int BarkCanoeStorageFlag = 2;

		[ProtoMember(4)]
		public int BarkCanoeHealth = 100;
		
		[ProtoMember(5)]
		public bool BarkCanoeSetFullFrontSeatAP = false;

		[ProtoMember(6)]
		public bool BarkCanoeSetFullBackSeatAP = false;
		
		[ProtoMember(7)]
		public bool BarkCanoeSetResinEnable = true;

		[ProtoMember(8)]
		public bool BarkCanoeInvertBartTexture = false;
		
		[ProtoMember(9)]
		public bool BarkCanoeSetRopeable = true;

		[ProtoMember(10)]
		public bool BarkCanoeAddBarrelsToBoats = true;
		
		[ProtoMember(11)]
		public bool BarkCanoeCanBeDestroyed = false;

		[ProtoMember(12)]
		public bool BarkCanoeDeepWaterSpeedReduction = false;

		public BarkCanoeConfig() { }

		/// <summary>
		/// Each field must be copied here, or tidying would reset a newly added field to its
		/// default.
		/// </summary>
		public BarkCanoeConfig(BarkCanoeConfig previousConfig)
		{
			BarkCanoeWaterSpeedMultiplier = previousConfig.BarkCanoeWaterSpeedMultiplier;
			BarkCanoeWaterPassengerEffect = previousConfig.BarkCanoeWaterPassengerEffect;
			BarkCanoeStorageFlag = previousConfig.BarkCanoeStorageFlag;
			BarkCanoeHealth = previousConfig.BarkCanoeHealth;
			BarkCanoeSetFullFrontSeatAP = previousConfig.BarkCanoeSetFullFrontSeatAP;
			BarkCanoeSetFullBackSeatAP = previousConfig.BarkCanoeSetFullBackSeatAP;
			BarkCanoeSetResinEnable = previousConfig.BarkCanoeSetResinEnable;
			BarkCanoeInvertBartTexture = previousConfig.BarkCanoeInvertBartTexture;
			BarkCanoeSetRopeable = previousConfig.BarkCanoeSetRopeable;
			BarkCanoeAddBarrelsToBoats = previousConfig.BarkCanoeAddBarrelsToBoats;
			BarkCanoeCanBeDestroyed = previousConfig.BarkCanoeCanBeDestroyed;
			BarkCanoeDeepWaterSpeedReduction = previousConfig.BarkCanoeDeepWaterSpeedReduction;
		}
	}
}
