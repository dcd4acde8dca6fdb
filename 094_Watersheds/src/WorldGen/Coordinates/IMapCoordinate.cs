/*
 * Describes a 2-D map position with integer X and Z, comparable for equality.
 */
using System;

namespace Watersheds.WorldGen.Coordinates;

public interface IMapCoordinate : IEquatable<IMapCoordinate>
{
	int X { get; }

	int Z { get; }
}
