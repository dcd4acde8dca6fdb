/*
 * Each value equals its side length in chunks; for example, _8x8Chunks is 8.
 */
namespace Watersheds.WorldGen.Terrain
{
	public enum TerrainChunkSize
	{
		_2x2Chunks = 2,
		_4x4Chunks = 4,
		_8x8Chunks = 8,
		_16x16Chunks = 16,
		_32x32Chunks = 32,
		_64x64Chunks = 64
	}
}
