/*
 * ProtoBuf message types that carry no data, so the packet type alone is the signal; the Dummy
 * member gives each type one serialized field.
 */
using ProtoBuf;

namespace WalkingStick
{
	[ProtoContract]
	public class GunFirePacket
	{
		[ProtoMember(1)]
		public int Dummy = 0;
	}

	[ProtoContract]
	public class BladeDrawSheathePacket
	{
		[ProtoMember(1)]
		public int Dummy = 0;
	}

	[ProtoContract]
	public class GunDrawSheathePacket
	{
		[ProtoMember(1)]
		public int Dummy = 0;
	}

	[ProtoContract]
	public class GunReloadPacket
	{
		[ProtoMember(1)]
		public int Dummy = 0;
	}
}
