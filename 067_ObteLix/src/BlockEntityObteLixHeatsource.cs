/*
 * Runs a firepit-based heat source that reports its furnace temperature, as a whole number, to
 * anything that queries it through GetThermalOutput. On the server, a one-second tick copies the
 * temperature and marks the block dirty whenever the burning state or the visible log count
 * changes. On the client, OnTesselation builds the block's look from up to three meshes: the plain
 * block mesh, a log pile sized by fuel, and an ember layer while burning. Each mesh is stored in a
 * shared ObjectCacheUtil dictionary keyed by block code or side, so all instances reuse one mesh.
 * The log and ember meshes are tesselated through a TesselateShape overload located by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Util;

using ObteLix.Core;

namespace ObteLix
{
    public class BlockEntityObteLixHeatsource : BlockEntityFirepit, IThermalEmitter
    {
        /// <summary>
        /// Passed as the selective elements, so only these named elements of the lit firepit shape
        /// go into the ember mesh.
        /// </summary>
        private static readonly string[] EmberElements = new[] { "Ashes", "Ember" };
        private static readonly AssetLocation OvenFuelShapeLoc = new AssetLocation("game:shapes/block/clay/ovenfuel.json");
        private static readonly AssetLocation EmberShapeLoc    = new AssetLocation("game:shapes/block/wood/firepit/lit-normal.json");

        /// <summary>
        /// Whole-degree copy of furnaceTemperature, refreshed by the server tick and persisted as
        /// "chamberHeat"; clients only see it through that sync.
        /// </summary>
        private int chamberHeatLevel;
        private bool chamberWasActive;
        /// <summary>
        /// Starts at -1 so the first tick always differs from any clamped count (0..6) and forces
        /// one sync.
        /// </summary>
        private int lastSyncedLogCount = -1;
        private ChamberFuelDisplay fuelReadout;
        /// <summary>
        /// Static, so one successful lookup serves every instance; it stays null until a matching
        /// overload is found.
        /// </summary>
        private static MethodInfo _tesselateShapeMethod;

        public int GetThermalOutput() => chamberHeatLevel;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            fuelReadout = new ChamberFuelDisplay(api);

            if (api.Side == EnumAppSide.Server)
                RegisterGameTickListener(SyncChamberHeat, 1000);
        }

        /// <summary>
        /// Only a change in burning state or log count triggers MarkDirty(true); a temperature
        /// change alone does not force a resend.
        /// </summary>
        private void SyncChamberHeat(float dt)
        {
            chamberHeatLevel = (int)furnaceTemperature;
            bool burning = IsBurning;
            int logCount = ComputeLogCount();

            if (burning != chamberWasActive || logCount != lastSyncedLogCount)
            {
                chamberWasActive = burning;
                lastSyncedLogCount = logCount;
                MarkDirty(true);
            }
        }

        /// <summary>
        /// The fuel stack plus one log for the fire already burning, capped at six. Example: 3 logs
        /// while burning gives 4; 8 logs while not burning gives 6.
        /// </summary>
        private int ComputeLogCount()
            => Math.Clamp(fuelSlot.StackSize + (IsBurning ? 1 : 0), 0, 6);

        /// <summary>
        /// Returns true so the default block mesh is not drawn, which is why the block mesh is
        /// added here first; any piece that comes back null is skipped.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            MeshData blockMesh = GetCachedBlockMesh(tesselator);
            if (blockMesh != null)
                mesher.AddMeshData(blockMesh);

            int logCount = ComputeLogCount();
            if (logCount > 0)
            {
                MeshData logMesh = GetCachedLogMesh(logCount, tesselator);
                if (logMesh != null)
                    mesher.AddMeshData(logMesh);
            }

            if (IsBurning)
            {
                MeshData emberMesh = GetCachedEmberMesh(tesselator);
                if (emberMesh != null)
                    mesher.AddMeshData(emberMesh);
            }

            return true;
        }

        private MeshData GetCachedBlockMesh(ITesselatorAPI tesselator)
        {
            // On the server no meshes are built, so nothing is added.
            if (Api is not ICoreClientAPI) return null;

            string key = "obtelix-blockmesh-" + Block.Code;
            Dictionary<string, MeshData> cache = ObjectCacheUtil.GetOrCreate(Api, "obtelix-blockmeshes", () => new Dictionary<string, MeshData>());

            if (!cache.TryGetValue(key, out MeshData mesh))
            {
                tesselator.TesselateBlock(Block, out mesh);
                cache[key] = mesh;
            }

            return mesh;
        }

        private MeshData GetCachedLogMesh(int logCount, ITesselatorAPI tesselator)
        {
            if (Api is not ICoreClientAPI capi) return null;

            string side = Block.Variant["side"] ?? "north";
            // Only counts 1..6 reach here, so each side has at most six cached log meshes.
            string key = $"obtelix-logmesh-{logCount}-{side}";
            Dictionary<string, MeshData> cache = ObjectCacheUtil.GetOrCreate(Api, "obtelix-logmeshes", () => new Dictionary<string, MeshData>());

            if (!cache.TryGetValue(key, out MeshData mesh))
            {
                Shape shape = Shape.TryGet(Api, OvenFuelShapeLoc);
                if (shape == null) return null;

                var texSource = new ShapeTextureSource(capi, shape);

                // quantityElements limits how many of the oven fuel shape's elements are emitted,
                // so the pile grows with the log count.
                MeshData rawMesh = TesselateShapeReflected(tesselator, "obtelix-logs", shape, texSource, quantityElements: logCount);
                if (rawMesh == null) return null;

                // Rotates about the block centre on the Y axis; east is the unrotated case, and
                // any side other than the three named ones uses 90°.
                float angle = side switch
                {
                    "east"  => 0f,
                    "south" => 270f,
                    "west"  => 180f,
                    _       => 90f
                };

                if (angle != 0f)
                    rawMesh.Rotate(new Vec3f(0.5f, 0f, 0.5f), 0f, angle * GameMath.DEG2RAD, 0f);

                cache[key] = mesh = rawMesh;
            }

            return mesh;
        }

        private MeshData GetCachedEmberMesh(ITesselatorAPI tesselator)
        {
            if (Api is not ICoreClientAPI capi) return null;

            string side = Block.Variant["side"] ?? "north";
            string key = "obtelix-embermesh-" + side;
            Dictionary<string, MeshData> cache = ObjectCacheUtil.GetOrCreate(Api, "obtelix-embermeshes", () => new Dictionary<string, MeshData>());

            if (!cache.TryGetValue(key, out MeshData mesh))
            {
                Shape shape = Shape.TryGet(Api, EmberShapeLoc);
                if (shape == null) return null;

                var texSource = new ShapeTextureSource(capi, shape);

                MeshData rawMesh = TesselateShapeReflected(tesselator, "obtelix-embers", shape, texSource,
                    selectiveElements: EmberElements);
                if (rawMesh == null) return null;

                // The ember shape is offset by 90° from the log shape, so here north is the
                // unrotated case.
                float angle = side switch
                {
                    "east"  => 270f,
                    "south" => 180f,
                    "west"  => 90f,
                    _       => 0f
                };

                if (angle != 0f)
                    rawMesh.Rotate(new Vec3f(0.5f, 0f, 0.5f), 0f, angle * GameMath.DEG2RAD, 0f);

                cache[key] = mesh = rawMesh;
            }

            return mesh;
        }

        /// <summary>
        /// Matches the overload by name, a count of ten parameters and the types of the first four;
        /// returns null when none matches, and callers then skip caching, so every later
        /// tesselation repeats the search.
        /// </summary>
        private static MeshData TesselateShapeReflected(
            ITesselatorAPI tesselator,
            string typeName,
            Shape shape,
            ITexPositionSource texSource,
            int? quantityElements = null,
            string[] selectiveElements = null)
        {
            if (_tesselateShapeMethod == null)
            {
                foreach (var m in tesselator.GetType().GetMethods(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != "TesselateShape") continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 10 &&
                        ps[0].ParameterType == typeof(string) &&
                        ps[1].ParameterType == typeof(Shape) &&
                        ps[2].ParameterType.IsByRef &&
                        ps[3].ParameterType == typeof(ITexPositionSource))
                    {
                        _tesselateShapeMethod = m;
                        break;
                    }
                }
                if (_tesselateShapeMethod == null) return null;
            }

            MeshData outMesh = null;
            // The out mesh sits at index 2 as null; Invoke writes the by-ref result back into
            // args, so it is read from the array rather than from outMesh. The other six positions
            // get fixed values.
            object[] args = new object[] { typeName, shape, outMesh, texSource, null, 0, (byte)0, (byte)0, quantityElements, selectiveElements };
            _tesselateShapeMethod.Invoke(tesselator, args);
            return args[2] as MeshData;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // Reports the synced chamberHeatLevel rather than the parent's text, followed by the
            // fuel readout.
            dsc.AppendLine(Lang.Get("Temperature: {0}°C", chamberHeatLevel));
            fuelReadout.AppendTo(dsc, fuelSlot, IsBurning, BurnDurationModifier, fuelBurnTime);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("chamberHeat", chamberHeatLevel);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            chamberHeatLevel = tree.GetInt("chamberHeat", 0);
            // Seeds the change tracker from the loaded state, so the next tick does not see a
            // false change in burning state.
            chamberWasActive = IsBurning;
        }

        /// <summary>
        /// Resolves the shape's own texture codes in the block atlas, inserting each on demand;
        /// missing codes or failed inserts fall back to the atlas's unknown texture.
        /// </summary>
        private sealed class ShapeTextureSource : ITexPositionSource
        {
            private readonly ICoreClientAPI capi;
            private readonly Shape shape;

            public Size2i AtlasSize => capi.BlockTextureAtlas.Size;

            public TextureAtlasPosition this[string textureCode]
            {
                get
                {
                    if (shape.Textures != null && shape.Textures.TryGetValue(textureCode, out var loc))
                    {
                        capi.BlockTextureAtlas.GetOrInsertTexture(new AssetLocationAndSource(loc), out _, out var tex);
                        if (tex != null) return tex;
                    }
                    return capi.BlockTextureAtlas.UnknownTexturePosition;
                }
            }

            public ShapeTextureSource(ICoreClientAPI capi, Shape shape) { this.capi = capi; this.shape = shape; }
        }
    }
}
