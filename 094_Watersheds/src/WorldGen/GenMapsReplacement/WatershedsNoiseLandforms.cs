using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.ServerMods.NoObf;

namespace Watersheds.WorldGen.GenMapsReplacement;

/// <summary>
/// The world's landforms, loaded from the "worldgen/landforms.json" asset and initialised for the
/// map height. Without the asset one plain landform stands for all.
/// </summary>
public static class WatershedsNoiseLandforms
{
    public static LandformsWorldProperty Landforms;

    public static void LoadLandforms(ICoreServerAPI api)
    {
        LandformsWorldProperty landforms = api.Assets.TryGet(new AssetLocation("worldgen/landforms.json"))?.ToObject<LandformsWorldProperty>();
        if (landforms == null || landforms.Variants.Length == 0)
        {
            landforms = new LandformsWorldProperty
            {
                Variants = new[]
                {
                    new LandformVariant
                    {
                        Code = new AssetLocation("plain"),
                        TerrainOctaves = new double[] { 1, 0.9, 0.8, 0.7, 0.6, 0.5, 0.4, 0.3, 0.2 },
                        TerrainOctaveThresholds = new double[9],
                        TerrainYKeyPositions = new float[] { 0f, 0.42f, 0.45f, 0.5f, 1f },
                        TerrainYKeyThresholds = new float[] { 1f, 1f, 0.5f, 0f, 0f },
                    }
                }
            };
        }
        var all = new List<LandformVariant>();
        foreach (var variant in landforms.Variants)
        {
            all.Add(variant);
            all.AddRange(variant.Mutations);
        }
        landforms.LandFormsByIndex = all.ToArray();
        for (int i = 0; i < landforms.LandFormsByIndex.Length; i++) landforms.LandFormsByIndex[i].Init(api.WorldManager, i);
        Landforms = landforms;
    }
}

/// <summary>Clears the loaded landforms so the next world loads its own.</summary>
public static class NoiseLandformsLoadGuard
{
    public static void Reset() => WatershedsNoiseLandforms.Landforms = null;
}
