/*
 * Reads the counter's selection boxes from named marker elements in its shape asset and uses
 * hard-coded voxel boxes for any that are missing. Load caches the result per shape base path
 * through ObjectCacheUtil, so each shape is parsed once per api. A null api or a missing shape
 * returns defaults that are not cached. LoadInternal matches elements by exact name and turns each
 * marker's From/To into a block-unit box tagged with a selection id. Any exception while loading
 * returns the full defaults. The constructor also builds CustomSelectionBoxes in a fixed order:
 * liquid, burner, pie, then the pots.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace AlteVik.Features.ChefsCounter;

internal sealed class ChefsCounterShapeMarkers
{
    /// <summary>
    /// Each prefix is the leading part of its matching selection id, for example "cfpot" covers
    /// "cfpot0-0-0-0" through "cfpot3-0-0-0".
    /// </summary>
    public const string LiquidSelectionPrefix = "cftank";
    public const string BurnerSelectionPrefix = "cfburner";
    public const string PieSelectionPrefix = "cfpie";
    public const string PotSelectionPrefix = "cfpot";
    public const string LiquidSelectionId = "cftank-0-0-0";
    public const string BurnerSelectionId = "cfburner-0-0-0";
    public const string PieSelectionId = "cfpie-0-0-0";

    private const string LiquidMarkerName = "marker-liquid";
    private const string BurnerMarkerName = "marker-burner";
    private const string PieMarkerName = "marker-pie";

    public CuboidfWithId LiquidSelectionBox { get; }
    public CuboidfWithId BurnerSelectionBox { get; }
    public CuboidfWithId PieSelectionBox { get; }
    public CuboidfWithId[] PotSelectionBoxes { get; }
    public CuboidfWithId[] CustomSelectionBoxes { get; }

    /// <summary>
    /// These expose the same box objects as Cuboidf for callers that need no selection id.
    /// </summary>
    public Cuboidf LiquidBox => LiquidSelectionBox;
    public Cuboidf BurnerBox => BurnerSelectionBox;
    public Cuboidf PieBox => PieSelectionBox;

    private ChefsCounterShapeMarkers(
        CuboidfWithId liquidSelectionBox,
        CuboidfWithId burnerSelectionBox,
        CuboidfWithId pieSelectionBox,
        CuboidfWithId[] potSelectionBoxes)
    {
        LiquidSelectionBox = liquidSelectionBox;
        BurnerSelectionBox = burnerSelectionBox;
        PieSelectionBox = pieSelectionBox;
        PotSelectionBoxes = potSelectionBoxes;
        // The index order is fixed: 0 is liquid, 1 is burner, 2 is pie and 3 onward are the pots,
        // so four pots give a length of 7.
        CustomSelectionBoxes = new CuboidfWithId[3 + potSelectionBoxes.Length];
        CustomSelectionBoxes[0] = LiquidSelectionBox;
        CustomSelectionBoxes[1] = BurnerSelectionBox;
        CustomSelectionBoxes[2] = PieSelectionBox;
        for (var i = 0; i < potSelectionBoxes.Length; i++)
        {
            CustomSelectionBoxes[3 + i] = PotSelectionBoxes[i];
        }
    }

    public static ChefsCounterShapeMarkers Load(ICoreAPI? api, Block block)
    {
        // This early fallback skips the cache, so every such call builds a new set of boxes.
        if (api == null || block?.Shape?.Base == null)
        {
            return CreateFallback();
        }

        // The key depends only on Shape.Base, so blocks that share a shape share one cached
        // instance, including a cached fallback produced by the catch below.
        var cacheKey = $"altevik:chefscounter-markers:{block.Shape.Base}";
        return ObjectCacheUtil.GetOrCreate(api, cacheKey, () => LoadInternal(api, block));
    }

    private static ChefsCounterShapeMarkers LoadInternal(ICoreAPI api, Block block)
    {
        try
        {
            // Cloning keeps the block's own location unchanged; the Once variants add "shapes/"
            // and ".json" only when they are not already there.
            var assetLocation = block.Shape.Base.Clone()
                .WithPathPrefixOnce("shapes/")
                .WithPathAppendixOnce(".json");
            var shape = api.Assets.Get<Shape>(assetLocation);
            // A repeated marker name overwrites the earlier entry, so the last matching element
            // wins.
            var markers = new Dictionary<string, CuboidfWithId>(StringComparer.Ordinal);

            foreach (var element in shape.Elements)
            {
                switch (element.Name)
                {
                    case LiquidMarkerName:
                        markers[LiquidMarkerName] = ToSelectionBox(element, LiquidSelectionId);
                        break;
                    case BurnerMarkerName:
                        markers[BurnerMarkerName] = ToSelectionBox(element, BurnerSelectionId);
                        break;
                    case PieMarkerName:
                        markers[PieMarkerName] = ToSelectionBox(element, PieSelectionId);
                        break;
                    case "marker-pot0":
                        markers["marker-pot0"] = ToSelectionBox(element, "cfpot0-0-0-0");
                        break;
                    case "marker-pot1":
                        markers["marker-pot1"] = ToSelectionBox(element, "cfpot1-0-0-0");
                        break;
                    case "marker-pot2":
                        markers["marker-pot2"] = ToSelectionBox(element, "cfpot2-0-0-0");
                        break;
                    case "marker-pot3":
                        markers["marker-pot3"] = ToSelectionBox(element, "cfpot3-0-0-0");
                        break;
                }
            }

            // Each marker falls back independently, using the same default box that CreateFallback
            // uses for it.
            return new ChefsCounterShapeMarkers(
                markers.TryGetValue(LiquidMarkerName, out var liquid) ? liquid : VoxelBox(LiquidSelectionId, -3f, 4f, 2.5f, 3f, 9.6f, 13.5f),
                markers.TryGetValue(BurnerMarkerName, out var burner) ? burner : VoxelBox(BurnerSelectionId, -14f, 16.1f, 5f, -6f, 20.1f, 13f),
                markers.TryGetValue(PieMarkerName, out var pie) ? pie : VoxelBox(PieSelectionId, 3f, 16.25f, 3f, 14f, 19.45f, 14f),
                [
                    markers.TryGetValue("marker-pot0", out var pot0) ? pot0 : VoxelBox("cfpot0-0-0-0", 18f, 11f, 4f, 22f, 16.6f, 8f),
                    markers.TryGetValue("marker-pot1", out var pot1) ? pot1 : VoxelBox("cfpot1-0-0-0", 26f, 11f, 4f, 30f, 16.6f, 8f),
                    markers.TryGetValue("marker-pot2", out var pot2) ? pot2 : VoxelBox("cfpot2-0-0-0", 26f, 11f, 10f, 30f, 16.6f, 14f),
                    markers.TryGetValue("marker-pot3", out var pot3) ? pot3 : VoxelBox("cfpot3-0-0-0", 18f, 11f, 10f, 22f, 16.6f, 14f)
                ]);
        }
        catch
        {
            // Failure to load or read the asset lands here and yields the full defaults, which
            // Load then caches like a parsed result.
            return CreateFallback();
        }
    }

    private static ChefsCounterShapeMarkers CreateFallback()
    {
        return new ChefsCounterShapeMarkers(
            VoxelBox(LiquidSelectionId, -3f, 4f, 2.5f, 3f, 9.6f, 13.5f),
            VoxelBox(BurnerSelectionId, -14f, 16.1f, 5f, -6f, 20.1f, 13f),
            VoxelBox(PieSelectionId, 3f, 16.25f, 3f, 14f, 19.45f, 14f),
            [
                VoxelBox("cfpot0-0-0-0", 18f, 11f, 4f, 22f, 16.6f, 8f),
                VoxelBox("cfpot1-0-0-0", 26f, 11f, 4f, 30f, 16.6f, 8f),
                VoxelBox("cfpot2-0-0-0", 26f, 11f, 10f, 30f, 16.6f, 14f),
                VoxelBox("cfpot3-0-0-0", 18f, 11f, 10f, 22f, 16.6f, 14f)
            ]);
    }

    private static CuboidfWithId ToSelectionBox(ShapeElement element, string selectionId)
    {
        // A missing From or To counts as the origin, so an element with neither gives a zero-size
        // box at 0,0,0.
        var from = element.From ?? [0.0, 0.0, 0.0];
        var to = element.To ?? [0.0, 0.0, 0.0];
        return new CuboidfWithId(
            (float)Math.Min(from[0], to[0]) / 16f,
            (float)Math.Min(from[1], to[1]) / 16f,
            (float)Math.Min(from[2], to[2]) / 16f,
            (float)Math.Max(from[0], to[0]) / 16f,
            (float)Math.Max(from[1], to[1]) / 16f,
            (float)Math.Max(from[2], to[2]) / 16f)
        {
            Id = selectionId
        };
    }

    /// <summary>
    /// Default boxes use the same conversion. The burner's -14 to -6 becomes -0.875 to -0.375, so
    /// boxes can lie outside the block's 0 to 1 cube.
    /// </summary>
    private static CuboidfWithId VoxelBox(string selectionId, float x1, float y1, float z1, float x2, float y2, float z2)
    {
        return new CuboidfWithId(
            Math.Min(x1, x2) / 16f,
            Math.Min(y1, y2) / 16f,
            Math.Min(z1, z2) / 16f,
            Math.Max(x1, x2) / 16f,
            Math.Max(y1, y2) / 16f,
            Math.Max(z1, z2) / 16f)
        {
            Id = selectionId
        };
    }
}
