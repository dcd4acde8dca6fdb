// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Globalization;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
namespace Vintagestory.GameContent
{
    /// <summary>A block whose placement surfaces hold items: each surface is split into at most maxXDivisions x maxZDivisions
    /// flat selection boxes, whose ids ("surface-x-z", x and z in voxels) name the display slots.</summary>
    public class BlockBehaviorDisplay : BlockBehavior
    {
        public PlacementSurface[] PlacementSurfaces;
        public CuboidfWithId[] SelectionBoxes = new CuboidfWithId[0];
        private int maxXDivisions = 4;
        private int maxZDivisions = 4;
        private PlacementSurface[] configuredSurfaces;

        public BlockBehaviorDisplay(Block block) : base(block) { }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
            maxXDivisions = properties?["maxXDivisions"].AsInt(4) ?? 4;
            maxZDivisions = properties?["maxZDivisions"].AsInt(4) ?? 4;
            configuredSurfaces = properties?["placementSurfaces"].AsObject<PlacementSurface[]>();
        }

        /// <summary>Takes the configured surfaces and makes their selection boxes.</summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            if (configuredSurfaces == null || configuredSurfaces.Length == 0) return;
            PlacementSurfaces = configuredSurfaces;
            var boxes = new List<CuboidfWithId>();
            for (int i = 0; i < PlacementSurfaces.Length; i++)
            {
                var surface = PlacementSurfaces[i];
                if (surface?.Size == null) continue;
                var at = surface.VoxelPosition ?? new Vec3f();
                int dx = System.Math.Min(maxXDivisions, surface.Size.Width), dz = System.Math.Min(maxZDivisions, surface.Size.Length);
                if (dx <= 0 || dz <= 0) continue;
                float w = (float)surface.Size.Width / dx, l = (float)surface.Size.Length / dz;
                for (int x = 0; x < dx; x++)
                    for (int z = 0; z < dz; z++)
                        boxes.Add(new CuboidfWithId((at.X + x * w) / 16.0, at.Y / 16.0, (at.Z + z * l) / 16.0, (at.X + (x + 1) * w) / 16.0, at.Y / 16.0, (at.Z + (z + 1) * l) / 16.0)
                        {
                            Id = i + "-" + (x * w).ToString(CultureInfo.InvariantCulture) + "-" + (z * l).ToString(CultureInfo.InvariantCulture)
                        });
            }
            SelectionBoxes = boxes.ToArray();
        }

        /// <summary>How the slot's item shows on that category, from its "displayable" attribute; null when it can't be shown there.</summary>
        public static DisplayableAttributes GetDisplayableAttributes(ItemSlot slot, string category)
        {
            var attr = slot?.Itemstack?.Collectible?.Attributes?["displayable"];
            if (attr == null || !attr.Exists) return null;
            var byCategory = attr[category ?? "shelf"];
            var result = (byCategory.Exists ? byCategory : attr).AsObject<DisplayableAttributes>();
            if (result != null) result.Category ??= category;
            return result;
        }

        /// <summary>The item's footprint on that category in voxels, or null.</summary>
        public static Size3f getItemSize(ItemSlot slot, string category) => GetDisplayableAttributes(slot, category)?.Size;

        /// <summary>Reads a slot id ("surface-x-z" or "surface-x-z-y", optionally with a "p-" prefix); null when it is none.</summary>
        public static SlotLocation decodeSlotid(string slotId)
        {
            if (string.IsNullOrEmpty(slotId)) return null;
            if (slotId.StartsWith("p-")) slotId = slotId.Substring(2);
            var parts = slotId.Split('-');
            if (parts.Length < 3) return null;
            var inv = CultureInfo.InvariantCulture;
            if (!int.TryParse(parts[0], NumberStyles.Integer, inv, out int surface)) return null;
            if (!float.TryParse(parts[1], NumberStyles.Float, inv, out float x) || !float.TryParse(parts[2], NumberStyles.Float, inv, out float z)) return null;
            int y = 0;
            if (parts.Length > 3 && !int.TryParse(parts[3], NumberStyles.Integer, inv, out y)) return null;
            return new SlotLocation { PlacementSurfaceIndex = surface, X = x, Z = z, Y = y };
        }

        /// <summary>Whether the client shows where the held item would go; the client asks it of the display the player looks at (the stand-in draws nothing).</summary>
        public bool placingItemsPreview(BEBehaviorDisplay be) => be != null;

        /// <summary>The texture particles of this block take their colour from.</summary>
        public int GetParticleColorTextureSubId() => 0;
    }
}
