/*
 * Defines stream layer kinds, valued 0 to 3 from unaffected to bed.
 */
using ProtoBuf;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

public enum StreamLayerType
{
	unaffected = 0,
	valley = 1,
	bank = 2,
	bed = 3
}
