/*
 * Extends display block loading so that placement surfaces can come from shape elements nested at
 * any depth. After the original OnLoaded has run, a block that still has no placement surfaces
 * gets its base shape asset loaded. The element tree is then walked recursively for elements whose
 * name starts with "psurface". Each such element yields one PlacementSurface and a grid of flat
 * selection boxes, whose ids begin with the surface's position in the new array. Both arrays on
 * the behavior are replaced only when at least one surface was found.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.Displays.Patches;

[HarmonyPatch(typeof(BlockBehaviorDisplay), "OnLoaded")]
public static class PatchDisplayBehaviorNestedPlacementSurfaces
{
    /// <summary>
    /// Division limits are read from the behavior's private fields and cap the selection grid per
    /// surface.
    /// </summary>
    private static readonly AccessTools.FieldRef<BlockBehaviorDisplay, int> MaxXDivisionsRef = AccessTools.FieldRefAccess<BlockBehaviorDisplay, int>("maxXDivisions");
    private static readonly AccessTools.FieldRef<BlockBehaviorDisplay, int> MaxZDivisionsRef = AccessTools.FieldRefAccess<BlockBehaviorDisplay, int>("maxZDivisions");

    public static void Postfix(BlockBehaviorDisplay __instance, ICoreAPI api)
    {
        // Blocks that already have surfaces from the original loading are left untouched.
        if ((__instance.PlacementSurfaces?.Length ?? 0) > 0)
        {
            return;
        }

        AssetLocation shapeLocation = __instance.block.Shape?.Base;
        if (shapeLocation == null)
        {
            return;
        }

        // The base shape path is normalised to "shapes/<path>.json" before lookup; a missing asset
        // or an element-less shape ends the postfix.
        IAsset asset = api.Assets.TryGet(shapeLocation.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json"), true);
        Shape shape = asset?.ToObject<Shape>();
        if (shape?.Elements == null || shape.Elements.Length == 0)
        {
            return;
        }

        // Both lists are filled together, one surface plus its grid of boxes at a time.
        List<PlacementSurface> placementSurfaces = new List<PlacementSurface>();
        List<CuboidfWithId> selectionBoxes = new List<CuboidfWithId>();
        CollectPlacementSurfaces(shape.Elements, placementSurfaces, selectionBoxes, MaxXDivisionsRef(__instance), MaxZDivisionsRef(__instance));

        // Nothing found keeps the original arrays rather than overwriting them with empty ones.
        if (placementSurfaces.Count == 0)
        {
            return;
        }

        __instance.PlacementSurfaces = placementSurfaces.ToArray();
        __instance.SelectionBoxes = selectionBoxes.ToArray();
    }

    /// <summary>
    /// Depth-first walk: a psurface element is handled and its children are not visited, while any
    /// other element is descended into.
    /// </summary>
    private static void CollectPlacementSurfaces(ShapeElement[] elements, List<PlacementSurface> placementSurfaces, List<CuboidfWithId> selectionBoxes, int maxXDivisions, int maxZDivisions)
    {
        if (elements == null)
        {
            return;
        }

        foreach (ShapeElement element in elements)
        {
            if (element.Name?.StartsWith("psurface", StringComparison.Ordinal) == true)
            {
                TryAddPlacementSurface(element, placementSurfaces, selectionBoxes, maxXDivisions, maxZDivisions);
            }
            else
            {
                CollectPlacementSurfaces(element.Children, placementSurfaces, selectionBoxes, maxXDivisions, maxZDivisions);
            }
        }
    }

    private static void TryAddPlacementSurface(ShapeElement element, List<PlacementSurface> placementSurfaces, List<CuboidfWithId> selectionBoxes, int maxXDivisions, int maxZDivisions)
    {
        string elementName = element.Name;
        // Repeats the prefix check so the method rejects non-surface elements on its own.
        if (string.IsNullOrWhiteSpace(elementName) || !elementName.StartsWith("psurface", StringComparison.Ordinal))
        {
            return;
        }

        // From and To need at least X, Y and Z to place the surface and size its grid.
        if (element.From == null || element.To == null || element.From.Length < 3 || element.To.Length < 3)
        {
            return;
        }

        // Expects names like
        // psurface&lt;index&gt;-&lt;c&gt;&lt;width&gt;-&lt;c&gt;&lt;height&gt;-&lt;c&gt;&lt;length&gt;[-category];
        // the single leading character of parts 1 to 3 is dropped before parsing. Anything shorter
        // is skipped.
        string[] name = elementName.Substring("psurface".Length).Split('-');
        if (name.Length < 4)
        {
            return;
        }

        // Worked example: "psurface0-w8-h4-l8-shelf" gives index 0, width 8, height 4, length 8
        // and category "shelf".
        if (!int.TryParse(name[0], out int index))
        {
            return;
        }

        if (!int.TryParse(name[1].Substring(1), out int width))
        {
            return;
        }

        if (!int.TryParse(name[2].Substring(1), out int height))
        {
            return;
        }

        if (!int.TryParse(name[3].Substring(1), out int length))
        {
            return;
        }

        // The surface's position in the list, not the parsed index, is what the selection-box ids
        // carry; the parsed number is stored only in Index.
        int actualIndex = placementSurfaces.Count;
        Size3i size3i = new Size3i(width, height, length);
        // VoxelPosition stays in shape units (sixteenths of a block), taken from the element's
        // From corner.
        Vec3f vec3f = new Vec3f((float)element.From[0], (float)element.From[1], (float)element.From[2]);
        placementSurfaces.Add(new PlacementSurface
        {
            ElementName = elementName,
            Index = index,
            Size = size3i,
            VoxelPosition = vec3f,
            DisplayCategory = name.Length > 4 ? name[4] : null
        });

        // Divisions are capped by the surface size; maxXDivisions 4 with width 8 gives 4, with
        // width 2 gives 2.
        int divisionsX = Math.Min(maxXDivisions, size3i.Width);
        int divisionsZ = Math.Min(maxZDivisions, size3i.Length);
        // The surface is still added when no boxes can be made.
        if (divisionsX <= 0 || divisionsZ <= 0)
        {
            return;
        }

        // Cell size in shape units; an element from 0 to 16 split 4 ways gives cells of 4.
        double chunkWidth = (element.To[0] - element.From[0]) / divisionsX;
        double chunkDepth = (element.To[2] - element.From[2]) / divisionsZ;

        for (int x = 0; x < divisionsX; x++)
        {
            double left = element.From[0] + x * chunkWidth;
            double right = element.From[0] + (x + 1) * chunkWidth;

            for (int z = 0; z < divisionsZ; z++)
            {
                double front = element.From[2] + z * chunkDepth;
                double back = element.From[2] + (z + 1) * chunkDepth;

                // Coordinates are divided by 16 to get block units, and both Y values are From[1],
                // so each box is a flat face.
                selectionBoxes.Add(new CuboidfWithId(
                    left / 16.0,
                    element.From[1] / 16.0,
                    front / 16.0,
                    right / 16.0,
                    element.From[1] / 16.0,
                    back / 16.0)
                {
                    Id = actualIndex + "-" + (x * chunkWidth) + "-" + (z * chunkDepth)
                });
            }
        }
    }
}
