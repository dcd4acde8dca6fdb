/*
 * Builds a debug colour map of the erosion filter centred on a coordinate. For each pixel it
 * samples the terrain height of one block column and of its east and south neighbours, and passes
 * the height and both differences to TerrainErosionFilter.Evaluate. The result becomes a packed
 * RGB value chosen by the mode.
 */
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.Terrain.Erosion;

namespace Watersheds.DebugMaps;

/// <summary>
/// Debug map of the erosion filter around a centre: per pixel one block column, coloured by the
/// height displacement (red lowers, blue raises), the ridge map (grey), or both blended.
/// </summary>
public class MapLayerDebugErosion : MapLayerBase
{
    readonly ICoreServerAPI api;
    readonly GenTerraSampler terrainSampler;
    readonly ErosionDebugMode mode;

    public MapLayerDebugErosion(long seed, ICoreServerAPI api, GenTerraSampler terrainSampler, ErosionDebugMode mode) : base(seed)
    {
        this.api = api;
        this.terrainSampler = terrainSampler;
        this.mode = mode;
    }

    public override int[] GenLayer(int xCoord, int zCoord, int mapSizeX, int mapSizeZ)
    {
        int[] map = new int[mapSizeX * mapSizeZ];
        int seaLevel = WatershedsMod.SeaLevel;
        // Valley is sea level and peak is 90% of world height; every Evaluate call gets both
        // unchanged.
        float valley = seaLevel, peak = api.WorldManager.MapSizeY * 0.9f;
        for (int z = 0; z < mapSizeZ; z++)
        {
            for (int x = 0; x < mapSizeX; x++)
            {
                // Centres the map on the given coordinate: with xCoord 1000 and mapSizeX 256, x 0
                // samples column 872.
                int wx = xCoord - mapSizeX / 2 + x, wz = zCoord - mapSizeZ / 2 + z;
                int height = terrainSampler.SampleTerrainHeight(wx, wz);
                int east = terrainSampler.SampleTerrainHeight(wx + 1, wz);
                int south = terrainSampler.SampleTerrainHeight(wx, wz + 1);
                var result = TerrainErosionFilter.Evaluate(wx, wz, height, valley, peak, height - east, height - south);
                float displacement = result.AbsoluteHeight - height;
                // Gives 16 colour steps per block of displacement, so a change of 16 or more
                // blocks saturates; a lowering of 4 gives red 64 and blue 0.
                int red = (int)Math.Clamp(-displacement * 16, 0, 255), blue = (int)Math.Clamp(displacement * 16, 0, 255);
                int grey = (int)Math.Clamp(result.RidgeMap * 255, 0, 255);
                map[z * mapSizeX + x] = mode switch
                {
                    ErosionDebugMode.RidgeMap => (grey << 16) | (grey << 8) | grey,
                    ErosionDebugMode.Combined => (((red + grey) / 2) << 16) | ((grey / 2) << 8) | ((blue + grey) / 2),
                    _ => (red << 16) | blue,
                };
            }
        }
        return map;
    }
}
