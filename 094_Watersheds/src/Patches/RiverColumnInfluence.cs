using HarmonyLib;
using ProtoBuf;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Watersheds.DebugMaps;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline;

namespace Watersheds.Patches;
#pragma warning disable IDE0060
/// <summary>
/// Per-column river influence record; the flow vector components are the X and Z parts of a mean
/// unit direction, so together they have length near one.
/// </summary>
public struct RiverColumnInfluence
{
	/// <summary>Perpendicular distance to the nearest qualifying river reach.</summary>
	public double RiverDistance;

	/// <summary>Bank sampling radius.</summary>
	public double BankFactor;

	/// <summary>Mean unit flow direction X component.</summary>
	public float FlowVectorX;

	/// <summary>Mean unit flow direction Z component.</summary>
	public float FlowVectorZ;

	/// <summary>Perpendicular interpolation parameter across the river.</summary>
	public float RiverLerp;
}
