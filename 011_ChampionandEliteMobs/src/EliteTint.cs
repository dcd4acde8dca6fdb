/*
 * Immutable value pairing a tint name with a four-component Vec4f color.
 */
using Vintagestory.API.MathTools;

namespace Champion_and_Elite_Mobs;

public readonly record struct EliteTint(string Name, Vec4f Color);
