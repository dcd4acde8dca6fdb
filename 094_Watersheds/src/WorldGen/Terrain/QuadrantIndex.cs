using ProtoBuf;
using Vintagestory.API.MathTools;

namespace Watersheds.WorldGen.Terrain
{
	/// <summary>
	/// Identifies one of the four quadrants of a 2-D region. The underlying ints (0..3)
	/// are stable protobuf values — do not renumber.
	/// </summary>
	[ProtoContract]
	public enum QuadrantIndex
	{
		/// <summary>
		/// Bit 0 selects east and bit 1 selects south; for example SE is 3, which is 0b11.
		/// </summary>
		[ProtoEnum] NW = 0,
		[ProtoEnum] NE = 1,
		[ProtoEnum] SW = 2,
		[ProtoEnum] SE = 3,
	}
}
