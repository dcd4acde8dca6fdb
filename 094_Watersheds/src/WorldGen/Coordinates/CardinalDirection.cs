/*
 * Lists the four compass directions clockwise from north, valued 0 to 3.
 */
namespace Watersheds.WorldGen.Coordinates;

public enum CardinalDirection
{
	NORTH,
	EAST,
	SOUTH,
	WEST,
}
