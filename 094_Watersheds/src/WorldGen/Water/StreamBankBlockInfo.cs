using System.Diagnostics.CodeAnalysis;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Watersheds.WorldGen;

namespace Watersheds.WorldGen.Water;

/// <summary>
/// Describes the agreed local absolute block coordinate and a 0.0-1.0 value for how far along the stream bank it is generated,
/// both for placing dirt up to the bank, and/or removing dirt from the stream and some for transition zones as necessary
/// </summary>
public record StreamBankBlockInfo(BlockPos WorldCoordinate, BlockPos LocalPositionInChunk, float BankAlpha, float StreamMouthFade);
