/*
 * Pairs a constellation definition with an apparent brightness as one immutable value.
 */
using JetBrains.Annotations;

namespace AdAstra.Constellations;

/// <summary>
/// Being a readonly record struct, it compares equal by both values.
/// </summary>
[PublicAPI]
public readonly record struct VisibleConstellation(
    ConstellationDefinition Definition,
    float ApparentBrightness
);
