/*
 * Extends the casting sand block entity so that a held tool head whose item code path starts with
 * a prefix from the static mold table gives a "ceramicmold-<key>" mold type. That table entry then
 * sets the required fill, the cast result, the client mesh and a JSON shape export.
 * IsDynamicMoldState is the shared gate: each override checks it first and defers to the base
 * class when the block state lacks the prefix. Mesh building and export follow the same path: load
 * the mod's mold shape for the type and sub-shape, fall back to the table's vanilla shape path,
 * move the mold so its top meets the block top, then size a body/cavity shape to fill the space
 * below it. GenerateMesh does this on tesselated vertices on the client, while ExportShapeJson
 * does it on raw shape JSON and writes a file. The table is a public static dictionary shared by
 * all instances, so entries added by other code affect every block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IndustrialStory
{
    /// <summary>
    /// Casting sand block entity that supports additional ceramic mold types.
    ///
    /// Mold types are looked up in DynamicMoldRegistry; other mods can register
    /// new mold types via BlockEntityDynamicCastingSand.DynamicMoldRegistry.Add(...).
    /// </summary>
    public class BlockEntityDynamicCastingSand : BlockEntityCastingSand
    {
        /// <summary>
        /// Marks a block state as a dynamic mold; the text after it must be a MoldTable key, e.g.
        /// "ceramicmold-anvil" yields "anvil".
        /// </summary>
        private const string CeramicMoldPrefix = "ceramicmold-";
        
        // Any mod can add entries here to provide their own mold shapes.
        public static readonly Dictionary<string, DynamicMoldInfo> MoldTable =
            new Dictionary<string, DynamicMoldInfo>
            {
                { "axe", new DynamicMoldInfo {
                    RequiredUnits = 100,
                    InputItemPrefix = "axehead-",
                    OutputItemTemplate = "game:axehead-{metal}",
                    VanillaShapePath = new AssetLocation("game:shapes/block/clay/mold/axe.json")
                }},
                { "pickaxe", new DynamicMoldInfo {
                    RequiredUnits = 100,
                    InputItemPrefix = "pickaxehead-",
                    OutputItemTemplate = "game:pickaxehead-{metal}",
                    VanillaShapePath = new AssetLocation("game:shapes/block/clay/mold/pickaxe.json")
                }},
                { "shovel", new DynamicMoldInfo {
                    RequiredUnits = 100,
                    InputItemPrefix = "shovelhead-",
                    OutputItemTemplate = "game:shovelhead-{metal}",
                    VanillaShapePath = new AssetLocation("game:shapes/block/clay/mold/shovel.json")
                }},
                { "hammer", new DynamicMoldInfo {
                    RequiredUnits = 100,
                    InputItemPrefix = "hammerhead-",
                    OutputItemTemplate = "game:hammerhead-{metal}",
                    VanillaShapePath = new AssetLocation("game:shapes/block/clay/mold/hammer.json")
                }},
                { "hoe", new DynamicMoldInfo {
                    RequiredUnits = 100,
                    InputItemPrefix = "hoehead-",
                    OutputItemTemplate = "game:hoehead-{metal}",
                    VanillaShapePath = new AssetLocation("game:shapes/block/clay/mold/hoe.json")
                }},
                { "prospectingpick", new DynamicMoldInfo {
                    RequiredUnits = 100,
                    InputItemPrefix = "prospickhead-",
                    OutputItemTemplate = "game:prospickhead-{metal}",
                    VanillaShapePath = new AssetLocation("game:shapes/block/clay/mold/prospectingpick.json")
                }},
                { "helvehammer", new DynamicMoldInfo {
                    RequiredUnits = 100,
                    InputItemPrefix = "helvehammerhead-",
                    OutputItemTemplate = "game:helvehammerhead-{metal}",
                    VanillaShapePath = new AssetLocation("game:shapes/block/clay/mold/helvehammer.json")
                }},
                { "blade-falx", new DynamicMoldInfo {
                    RequiredUnits = 100,
                    InputItemPrefix = "blade-falx-",
                    OutputItemTemplate = "game:blade-falx-{metal}",
                    VanillaShapePath = new AssetLocation("game:shapes/block/clay/mold/blade-falx.json")
                }},
                { "lamellae", new DynamicMoldInfo {
                    RequiredUnits = 100,
                    InputItemPrefix = "metallamellae-",
                    OutputItemTemplate = "game:metallamellae-{metal}",
                    VanillaShapePath = new AssetLocation("game:shapes/block/clay/mold/lamellae.json")
                }},
                // special anvil mold
                { "anvil", new DynamicMoldInfo {
                    RequiredUnits = 900,
                    InputItemPrefix = "woodanvil",
                    OutputItemTemplate = "game:anvil-{metal}",
                    VanillaShapePath = new AssetLocation("game:shapes/block/clay/mold/anvil.json")
                }}
            };

        // Exposed for other mods to add/override entries.
        public static Dictionary<string, DynamicMoldInfo> DynamicMoldRegistry => MoldTable;

        // -------------------------------------------------------------------------
        // Logs the size of the mold registry.
        // -------------------------------------------------------------------------
        public static void PopulateRegistry(ICoreAPI api)
        {
            // Log registered types to catch mod conflicts early
            api.Logger.Notification($"[DynamicCastingSand] Mold table has {MoldTable.Count} entries.");
        }

        

        // -------------------------------------------------------------------------
        // Mold type detection – extends vanilla to support ceramic prefix
        // -------------------------------------------------------------------------
        protected override string GetMoldTypeFromToolHead(ItemStack heldStack)
        {
            // A null stack, collectible or code gives a null path, so the method returns null
            // without trying any prefix.
            string path = heldStack?.Collectible?.Code?.Path;
            if (path == null) return null;

            // The first entry in the dictionary's enumeration order whose prefix matches wins, so
            // a registered prefix that is itself the start of another entry's prefix could take
            // its items; the shown prefixes do not overlap, e.g. "pickaxehead-" paths do not start
            // with "axehead-".
            foreach (var kvp in DynamicMoldRegistry)
            {
                // Example: an item path "axehead-copper" gives "ceramicmold-axe", the same form
                // IsDynamicMoldState later strips back to the table key "axe".
                if (path.StartsWith(kvp.Value.InputItemPrefix))
                    return CeramicMoldPrefix + kvp.Key;
            }

            // Items matching no table prefix get the base class's mold type.
            return base.GetMoldTypeFromToolHead(heldStack);
        }

        /// <summary>
        /// For a dynamic state whose key is no longer in the table, this still reports 100 rather
        /// than the base value.
        /// </summary>
        protected override int GetRequiredUnits()
        {

            if (IsDynamicMoldState(out string typeKey))
            {
                if (!DynamicMoldRegistry.TryGetValue(typeKey, out DynamicMoldInfo info)) return 100;
                return info.RequiredUnits;
            }

            return base.GetRequiredUnits();
        }

        // -------------------------------------------------------------------------
        // Output: server-side, uses DynamicMoldRegistry
        // -------------------------------------------------------------------------
        protected override ItemStack[] GetCastOutput()
        {
            
            // Non-ceramic states are left entirely to the base class.
            if (!IsDynamicMoldState(out string typeKey)) return base.GetCastOutput();
            // An underfilled mold yields null, meaning no output.
            if (FillLevel < RequiredUnits) return null;
            if (!DynamicMoldRegistry.TryGetValue(typeKey, out DynamicMoldInfo info)) return null;

            // The metal name is the last dash-separated part of the metal content's code; with no
            // metal content there is no output.
            string metal = MetalContent?.Collectible?.LastCodePart();
            if (metal == null) return null;

            // Example: template "game:axehead-{metal}" with metal "copper" becomes
            // "game:axehead-copper", which has a colon and is parsed as a full location; a
            // template without a colon is put in the "game" domain.
            string itemCodeStr = info.OutputItemTemplate.Replace("{metal}", metal);
            AssetLocation itemLoc = itemCodeStr.Contains(':')
                ? new AssetLocation(itemCodeStr)
                : new AssetLocation("game", itemCodeStr);

            // Items are tried before blocks, so a template may name either.
            CollectibleObject output = Api.World.GetItem(itemLoc) ?? (CollectibleObject)Api.World.GetBlock(itemLoc);
            if (output == null)
            {
                // A missing output is logged rather than thrown, so it only leaves the cast empty.
                Api.Logger.Warning($"[DynamicCastingSand] Output '{itemCodeStr}' not found as item or block for mold type '{typeKey}'");
                return null;
            }

            var mold = new ItemStack(output, 1);
            // The single output carries the block entity's current Temperature with cooldown
            // delayed.
            mold.Collectible.SetTemperature(Api.World, mold, Temperature, delayCooldown: true);
            return new ItemStack[] { mold };
        }

        // -------------------------------------------------------------------------
        // Shape mesh generation for all ceramic mold types.
        // -------------------------------------------------------------------------
        protected override MeshData GenerateMesh(ITesselatorAPI tesselator)
        {
            // Only ceramic states get the custom mesh; everything else is built by the base class.
            if (!IsDynamicMoldState(out string typeKey)) return base.GenerateMesh( tesselator);

            // Meshing needs the client texture atlas, so on a server API this returns null.
            ICoreClientAPI capi = Api as ICoreClientAPI;
            if (capi == null) return null;

            var (subShapeKey, yLevel) = GetMoldShapeInfo();
            var sandSource = new SandTextureSource(capi, Block);

            Vec3f origin = new Vec3f(0, yLevel, 0);

            MeshData moldMesh;

            // The "connected" sub-shape is the only one whose output channel gets cut out below.
            bool isConnected = subShapeKey == "connected";

            
            // Mod shape per type and sub-shape, e.g. type "axe" with sub-shape "connected" reads
            // castingsand-mold-axe-connected.json.
            var shape = new AssetLocation($"industrialstory:shapes/block/casting/castingsand-mold-{typeKey}-{subShapeKey}.json");
            var moldShape = Api.Assets.TryGet(shape)?.ToObject<Shape>(); 
            if (moldShape == null)
            {
                // The fallback is the table's vanilla shape path, or a vanilla path built from the
                // key when the key has no entry.
                AssetLocation fallback = DynamicMoldRegistry.TryGetValue(typeKey, out DynamicMoldInfo mold)
                    ? mold.VanillaShapePath
                    : new AssetLocation($"game:shapes/block/clay/mold/{typeKey}.json");
                moldShape = Api.Assets.TryGet(fallback)?.ToObject<Shape>();
            }
            // No shape from either source means no mesh.
            if (moldShape == null) return null;

            tesselator.TesselateShape(GetMeshKey()+"-mold", moldShape, out moldMesh, sandSource, origin);
            // An empty tesselation returns null here, before the bounds loop, which would
            // otherwise leave its MaxValue/MinValue start values in place.
            if (moldMesh?.xyz == null || moldMesh.VerticesCount == 0) return null;

            // Compute actual content bounds - vanilla molds don't fill [0,1] on X/Z
            // stardard molds use 0.0625 to 0.9375, custom molds may vary
            float minY = float.MaxValue, maxY = float.MinValue;
            float minX = float.MaxValue, maxX = float.MinValue;
            float minZ = float.MaxValue, maxZ = float.MinValue;

            // Positions are packed x,y,z in block units, so stepping by 3 visits each vertex once
            // and gathers the mold's bounding box.
            for (int i = 0; i < moldMesh.VerticesCount * 3; i += 3)
            {
                float vx = moldMesh.xyz[i], vy = moldMesh.xyz[i + 1], vz = moldMesh.xyz[i + 2];
                if (vx < minX) minX = vx; if (vx > maxX) maxX = vx;
                if (vy < minY) minY = vy; if (vy > maxY) maxY = vy;
                if (vz < minZ) minZ = vz; if (vz > maxZ) maxZ = vz;
            }

            // Reposition so the mold top sits at Y=1, the top of the block
            float shiftY = 1f - maxY;
            // Starting at index 1 touches only Y components. Example: maxY 0.5 gives shiftY 0.5,
            // so the mold top lands exactly at 1.
            for (int i = 1; i < moldMesh.VerticesCount * 3; i += 3)
                moldMesh.xyz[i] += shiftY;

            // The height is unaffected by the shift. Example: minY 0.25 and maxY 0.5 give height
            // 0.25 and bodyExtent (1 - 0.25) * 16 = 12 shape pixels, the Y where the body ends and
            // the cavity begins under the shifted mold.
            float moldHeight = maxY - minY;
            float bodyExtent = (1f - moldHeight) * 16f;

            // For connected molds, blank the output channel TRIS
            if (isConnected && MoldConnectionDirection != null)
            {
                // Slot bounds use the same block units as the vertices; an unknown direction gives
                // an all-zero box, which no centroid can fall strictly inside, so nothing is
                // blanked.
                GetChannelSlotBounds(MoldConnectionDirection, out float slotX1, out float slotX2, out float slotZ1, out float slotZ2);
                // Each triangle is three consecutive indices; the centroid of its vertices in X
                // and Z decides whether it lies in the channel entrance.
                for (int i = 0; i < moldMesh.IndicesCount; i += 3)
                {
                    int idx0 = moldMesh.Indices[i];
                    int idx1 = moldMesh.Indices[i + 1];
                    int idx2 = moldMesh.Indices[i + 2];
                    float cx = (moldMesh.xyz[idx0 * 3 + 0] + moldMesh.xyz[idx1 * 3 + 0] + moldMesh.xyz[idx2 * 3 + 0]) / 3f;
                    float cz = (moldMesh.xyz[idx0 * 3 + 2] + moldMesh.xyz[idx1 * 3 + 2] + moldMesh.xyz[idx2 * 3 + 2]) / 3f;
                    // The comparisons are strict, so a centroid exactly on the slot edge is kept.
                    // Setting all three indices to vertex 0 collapses the triangle to zero area,
                    // hiding it without rebuilding the index or vertex arrays.
                    if (cx > slotX1 && cx < slotX2 && cz > slotZ1 && cz < slotZ2)
                        moldMesh.Indices[i] = moldMesh.Indices[i + 1] = moldMesh.Indices[i + 2] = 0;
                }
            }

            // Load body and cavity pre-resized JSONs and tesselate them at origin.
            var bodyCavityLoc = new AssetLocation($"industrialstory:shapes/block/casting/dynamiccastingsand-cavity-{subShapeKey}.json");
            // The body/cavity shape for the sub-shape falls back to the "none" variant; if neither
            // exists, the mold is returned without a body.
            var bodyCavityShape = Api.Assets.TryGet(bodyCavityLoc)?.ToObject<Shape>();
            if (bodyCavityShape == null)
            {
                bodyCavityLoc = new AssetLocation("industrialstory:shapes/block/casting/dynamiccastingsand-cavity-none.json");
                bodyCavityShape = Api.Assets.TryGet(bodyCavityLoc)?.ToObject<Shape>();
            }
            if (bodyCavityShape == null) return moldMesh; // return just the mold

            // Adjust Y of Body and Cavity
            foreach (var element in bodyCavityShape.Elements) 
            {
                // The element named exactly "Body" is cut to end at bodyExtent, and every other
                // element starts there, so the two meet under the mold; values are shape pixels
                // (0–16).
                if (element.Name == "Body") element.To[1] = bodyExtent;
                else element.From[1] = bodyExtent;
            }


            // TESSELATE: Body Cavity, for Visual
            tesselator.TesselateShape(GetMeshKey() + "-body", bodyCavityShape, out MeshData bodyMesh, sandSource, origin);
            // Even without a body mesh the mold stays visible.
            if (bodyMesh == null) return moldMesh; // return just the mold

            // Generate filler strips that close the gaps between the Body's inner face and the mold's outer edges
            bool gMinX = minX > 0.0675f, gMaxX = maxX < 0.9325f;
            // The standard inset is 0.0625 (1/16) from each edge; a bound more than 0.005 further
            // inward than that needs a filler strip.
            bool gMinZ = minZ > 0.0675f, gMaxZ = maxZ < 0.9325f;
            if (gMinX || gMaxX || gMinZ || gMaxZ)
            {
                var filler = new List<ShapeElement>();
                // Example: minX 0.125 gives a strip from X 0.0625 to 0.125 spanning the full inner
                // Z range 0.0625–0.9375, just under the block top.
                if (gMinX) filler.Add(MakeFillerElement(0.0625f, minX, 0.0625f, 0.9375f, 0.9995f));
                if (gMaxX) filler.Add(MakeFillerElement(maxX, 0.9375f, 0.0625f, 0.9375f, 0.9995f));
                // Z strips run only between minX and maxX, so they do not overlap the X strips.
                if (gMinZ) filler.Add(MakeFillerElement(minX, maxX, 0.0625f, minZ, 0.9995f));
                if (gMaxZ) filler.Add(MakeFillerElement(minX, maxX, maxZ, 0.9375f, 0.9995f));

                // The texture source passed below returns the sand block's texture for every code,
                // including this "all" entry.
                var fillerShape = new Shape
                {
                    Elements = filler.ToArray(),
                    Textures = new Dictionary<string, AssetLocation> { { "all", new AssetLocation("game:block/stone/sand/sandstone") } }
                };
                tesselator.TesselateShape(GetMeshKey() + "-fill", fillerShape, out MeshData fillerMesh, sandSource, Vec3f.Zero);
                // Filler is appended to the body mesh before the mold, so the returned mesh holds
                // body, filler and mold together.
                if (fillerMesh != null) bodyMesh.AddMeshData(fillerMesh);
            }
            // Combine mold and Body
            bodyMesh.AddMeshData(moldMesh);

            // return Body and Mold for Client
            return bodyMesh;
        }

        /// <summary>
        /// Creates a thin element with only an upward face, used to fill gaps around the mold
        /// </summary>
        private static ShapeElement MakeFillerElement(float x1, float x2, float z1, float z2, float y)
        {
            // Takes block units and converts them to shape pixels; the slab is 0.001 thick and
            // ends at y, e.g. y 0.9995 gives 15.976 to 15.992. The UV size is twice the pixel
            // span, e.g. a 0.0625 wide strip maps 2 texture units.
            return new ShapeElement
            {
                Name = "filler",
                From = new double[] { x1 * 16.0, (y - 0.001) * 16.0, z1 * 16.0 },
                To = new double[] { x2 * 16.0, y * 16.0, z2 * 16.0 },
                Faces = new Dictionary<string, ShapeElementFace>
                {
                    { "up", new ShapeElementFace { Texture = "#all", Uv = new float[]{
                        0f, 0f,
                        (x2 - x1) * 2f * 16f,
                        (z2 - z1) * 2f * 16f } } }
                }
            };
        }

        /// <summary>
        /// Returns normalized XZ bounds of the output channel entrance
        /// for a given direction. Used to blank TRIS in connected mold meshes.
        /// </summary>
        private static void GetChannelSlotBounds(string direction,
            out float x1, out float x2, out float z1, out float z2)
        {
            // Bounds are block units: the channel is 5/16 to 11/16 across and 3/16 deep along the
            // named edge; north sits at Z 0, south at Z 1, west at X 0 and east at X 1.
            switch (direction)
            {
                case "north": x1=0.3125f; x2=0.6875f; z1=0f;      z2=0.1875f; return;
                case "south": x1=0.3125f; x2=0.6875f; z1=0.8125f; z2=1f;      return;
                case "west":  x1=0f;      x2=0.1875f; z1=0.3125f; z2=0.6875f; return;
                case "east":  x1=0.8125f; x2=1f;      z1=0.3125f; z2=0.6875f; return;
                // Any other direction, including a differently cased name, gives an empty box.
                default:      x1=x2=z1=z2=0f; return;
            }
        }

        /// <summary>
        /// Creates a simple box shape element for Body and Cavity
        /// </summary>
        private static ShapeElement MakeBoxElement(float x1, float y1, float z1, float x2, float y2, float z2)
        {
            // Unlike MakeFillerElement, coordinates are used as given, so callers pass shape
            // pixels (0–16); each of the six faces maps the full 0–16 UV range to the "all"
            // texture.
            return new ShapeElement
            {
                Name = "box",
                From = new double[] { x1, y1, z1 },
                To = new double[] { x2, y2, z2 },
                Faces = new Dictionary<string, ShapeElementFace>
                {
                    { "north", new ShapeElementFace { Texture="#all", Uv=new float[]{0,0,16,16} } },
                    { "south", new ShapeElementFace { Texture="#all", Uv=new float[]{0,0,16,16} } },
                    { "east",  new ShapeElementFace { Texture="#all", Uv=new float[]{0,0,16,16} } },
                    { "west",  new ShapeElementFace { Texture="#all", Uv=new float[]{0,0,16,16} } },
                    { "up",    new ShapeElementFace { Texture="#all", Uv=new float[]{0,0,16,16} } },
                    { "down",  new ShapeElementFace { Texture="#all", Uv=new float[]{0,0,16,16} } }
                }
            };
        }

        // -------------------------------------------------------------------------
        // Shape JSON export - writes the combined shape to disk.
        // -------------------------------------------------------------------------
        public bool HasDynamicMold => IsDynamicMoldState(out _);

        /// <summary>
        /// Exports the combined shape JSON (mold + body/cavity) to a file in the mod data folder.
        /// Returns the path to the exported file, or null on failure.
        /// </summary>
        public string ExportShapeJson()
        {
            //check entity
            if (!IsDynamicMoldState(out string typeKey)) return null;
            // Only the sub-shape key is needed; the export ignores the Y level.
            var (subShapeKey, _) = GetMoldShapeInfo();

            //get default basin mold from block
            var moldLoc = new AssetLocation($"industrialstory:shapes/block/casting/castingsand-mold-{typeKey}-{subShapeKey}.json");
            // Same lookup order as GenerateMesh: the mod shape first, then the table's vanilla
            // path or a path built from the key.
            var moldAsset = Api.Assets.TryGet(moldLoc); //get as assets
            if (moldAsset == null) //couldnt find it
            {
                AssetLocation vanillaLoc = DynamicMoldRegistry.TryGetValue(typeKey, out DynamicMoldInfo m)
                    ? m.VanillaShapePath
                    : new AssetLocation($"game:shapes/block/clay/mold/{typeKey}.json");
                moldAsset = Api.Assets.TryGet(vanillaLoc); //get vanilla shape for this mold type
            }
            // Without a mold shape the export logs an error and returns null.
            if (moldAsset == null)
            {
                Api.Logger.Error($"[DynamicCastingSand] ExportShapeJson: mold asset not found for '{typeKey}'");
                return null;
            }

            // Parse the mold JSON as a mutable JObject
            var jMold = JObject.Parse(moldAsset.ToText());
            // A missing "elements" array is treated as empty.
            var moldElements = jMold["elements"] as JArray ?? new JArray();

            // Find the mold's vertical extents and the offset that moves its top to 16
            double moldMaxY = ExportFindMaxY(moldElements);
            double moldMinY = ExportFindMinY(moldElements);
            // Example: a mold from Y 4 to 8 gives yOffset 8 and cavityBottom 16 - 4 = 12, the same
            // split GenerateMesh computes as bodyExtent.
            double yOffset = 16.0 - moldMaxY;

            // Find Body Cavity adjustment 
            // Cavity makes up the remaining nonbody space below the mold
            double cavityBottom = 16.0 - (moldMaxY - moldMinY);

            // Translate mold Y coordinates (including nested children)
            ExportTranslateY(moldElements, yOffset);
            // Translation and texture rewriting both change the parsed JObject in place.
            ExportReplaceTextures(moldElements, "sand");

            // Load the matching body/cavity shape
            var bodyCavityLoc = new AssetLocation($"industrialstory:shapes/block/casting/dynamiccastingsand-cavity-{subShapeKey}.json");
            var bodyCavityAsset = Api.Assets.TryGet(bodyCavityLoc);
            // Falls back to the "none" body/cavity shape, as GenerateMesh does.
            if (bodyCavityAsset == null)
            {
                bodyCavityLoc = new AssetLocation("industrialstory:shapes/block/casting/dynamiccastingsand-cavity-none.json");
                bodyCavityAsset = Api.Assets.TryGet(bodyCavityLoc);
            }
            if (bodyCavityAsset == null)
            {
                Api.Logger.Error("[DynamicCastingSand] ExportShapeJson: body/cavity asset not found");
                return null;
            }

            // Parse the body/cavity elements
            var jBodyCavity = JObject.Parse(bodyCavityAsset.ToText());
            var bodyCavityElements = jBodyCavity["elements"] as JArray ?? new JArray();

            // Adjust Y of Body and Cavity
            foreach (var el in bodyCavityElements) {
                // An element without a name counts as cavity and has its from Y moved.
                string name = (el["name"] as JValue)?.Value<string>() ?? "";
                var fromArr = el["from"] as JArray;
                var toArr = el["to"] as JArray;
                // As in GenerateMesh, Body ends at cavityBottom and every other element starts
                // there.
                if (name == "Body") toArr [1] = cavityBottom;
                else fromArr[1] = cavityBottom;
            }

            ExportReplaceTextures(bodyCavityElements, "sand");

            // Combine: body/cavity elements first, then the mold elements
            var combinedElements = new JArray();
            // Body/cavity elements come first, then the mold elements; each is deep-cloned before
            // being added.
            foreach (var e in bodyCavityElements) combinedElements.Add(e.DeepClone());

            // copy of mold elements
            foreach (var e in moldElements) combinedElements.Add(e.DeepClone());

            // The single "sand" texture key matches the "#sand" references written by
            // ExportReplaceTextures and declares a 32 by 32 size for it.
            var resultObj = new JObject
            {
                ["textureWidth"]  = 16,
                ["textureHeight"] = 16,
                ["textureSizes"]  = new JObject { ["sand"] = new JArray { 32, 32 } },
                ["textures"]      = new JObject { ["sand"] = "game:block/stone/sand/sandstone" },
                ["elements"]      = combinedElements
            };

            // Write JSON file
            string outPath = Path.Combine(
                Api.GetOrCreateDataPath(Path.Combine("ModData", "IndustrialStory", "shape_exports")),
                $"castingsand-mold-{typeKey}-{subShapeKey}.json");

            // Overwrites any earlier export with the same type and sub-shape; write errors are not
            // caught here and propagate to the caller.
            File.WriteAllText(outPath, resultObj.ToString(Newtonsoft.Json.Formatting.Indented));
            Api.Logger.Notification($"[DynamicCastingSand] Shape exported: {outPath}");
            return outPath;
        }

        // -------------------------------------------------------------------------
        // JSON helpers for ExportShapeJson
        // -------------------------------------------------------------------------
        private static double ExportFindMaxY(JArray elements)
        {
            // Starts at 0, so an empty array or one without to values reports 0; children's values
            // are compared directly with their parents'.
            double max = 0;
            foreach (var el in elements)
            {
                var to = el["to"] as JArray;
                if (to != null && to.Count > 1) max = Math.Max(max, to[1].Value<double>());
                var children = el["children"] as JArray;
                if (children != null) max = Math.Max(max, ExportFindMaxY(children));
            }
            return max;
        }

        private static double ExportFindMinY(JArray elements)
        {
            // Starts at 16, so an empty array reports 16. Example: an empty mold gives max 0 and
            // min 16, so the export's yOffset is 16 and cavityBottom is 32.
            double min = 16.0;
            foreach (var el in elements)
            {
                var from = el["from"] as JArray;
                if (from != null && from.Count > 1) min = Math.Min(min, from[1].Value<double>());
                var children = el["children"] as JArray;
                if (children != null) min = Math.Min(min, ExportFindMinY(children));
            }
            return min;
        }

        /// <summary>
        /// Adds yOffset to index 1 of from and to for each element and, recursively, for its
        /// children.
        /// </summary>
        private static void ExportTranslateY(JArray elements, double yOffset)
        {
            foreach (var el in elements)
            {
                var from = el["from"] as JArray;
                if (from != null && from.Count > 1) from[1] = (double)from[1] + yOffset;
                var to = el["to"] as JArray;
                if (to != null && to.Count > 1) to[1] = (double)to[1] + yOffset;
                var ch = el["children"] as JArray;
                if (ch != null) ExportTranslateY(ch, yOffset);
            }
        }

        /// <summary>
        /// Points every face of every element and child at "#" plus texKey, e.g. "#sand", so the
        /// whole shape uses one texture key.
        /// </summary>
        private static void ExportReplaceTextures(JArray elements, string texKey)
        {
            string texRef = "#" + texKey;
            foreach (var el in elements)
            {
                var faces = el["faces"] as JObject;
                if (faces != null)
                    foreach (var face in faces.Properties())
                        (face.Value as JObject)["texture"] = texRef;
                var ch = el["children"] as JArray;
                if (ch != null) ExportReplaceTextures(ch, texKey);
            }
        }

        /// <summary>
        /// Example: BlockState "ceramicmold-hoe" gives typeKey "hoe" and true; a null state or one
        /// without the prefix gives null and false.
        /// </summary>
        private bool IsDynamicMoldState(out string typeKey)
        {
            if (BlockState != null && BlockState.StartsWith(CeramicMoldPrefix))
            {
                typeKey = BlockState.Substring(CeramicMoldPrefix.Length);
                return true;
            }
            typeKey = null;
            return false;
        }

        // -------------------------------------------------------------------------
        // Texture source that maps every texture code of the shape
        // (body, cavity, filler and mold) to the sand block's texture.
        // -------------------------------------------------------------------------
        private class SandTextureSource : ITexPositionSource
        {
            private readonly ICoreClientAPI capi;
            private readonly Block sandBlock;
            public SandTextureSource(ICoreClientAPI capi, Block sandBlock)
            {
                this.capi = capi;
                this.sandBlock = sandBlock;
            }
            /// <summary>
            /// Positions come from the block texture atlas, so the source reports that atlas's
            /// size.
            /// </summary>
            public Size2i AtlasSize => capi.BlockTextureAtlas.Size;
            /// <summary>
            /// The requested code is never read.
            /// </summary>
            public TextureAtlasPosition this[string textureCode]
            {
                get
                {
                    // Sandstone uses "north/south/east/west/up/down" not "all"
                    if (sandBlock.Textures.TryGetValue("up", out var up) && up?.Baked != null)
                        return capi.BlockTextureAtlas[up.Baked.BakedName];
                    // The "up" texture is preferred, then "all", then the atlas's unknown-texture
                    // position when neither is baked.
                    if (sandBlock.Textures.TryGetValue("all", out var all) && all?.Baked != null)
                        return capi.BlockTextureAtlas[all.Baked.BakedName];
                    return capi.BlockTextureAtlas.UnknownTexturePosition;
                }
            }
        }

        /// <summary>
        /// A struct, so dictionary lookups return copies: changing a field of a looked-up value
        /// leaves the table unchanged until the entry is stored again.
        /// </summary>
        public struct DynamicMoldInfo
        {
            /// <summary>
            /// Metal units the mold must hold before casting, e.g. 100, or 900 for the anvil.
            /// </summary>
            public int RequiredUnits;
            /// <summary>
            /// Output code with "{metal}" replaced by the last part of the metal content's code; a
            /// template without a colon goes to the "game" domain.
            /// </summary>
            public string OutputItemTemplate;
            /// <summary>
            /// Shape used when the mod's own mold shape for the type and sub-shape is missing.
            /// </summary>
            public AssetLocation VanillaShapePath;
            /// <summary>
            /// Start of a held item's code path that selects this entry in GetMoldTypeFromToolHead.
            /// </summary>
            public string InputItemPrefix;
        }
    }
}
