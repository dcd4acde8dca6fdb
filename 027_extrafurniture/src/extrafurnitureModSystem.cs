/*
 * On client startup, makes existing cabinet door assets reachable under extra paths by adding each
 * one again at a new location. Textures are aliased folder by folder, shapes file by file; in both
 * maps the key is the new path and the value the existing one.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace extrafurniture
{
    public class extrafurnitureModSystem : ModSystem
    {
        private const string doorTextureLocation = "textures/block/wood/cabinet/1block/doors/solid/";
        private const string doorShapesLocation = "shapes/block/wood/cabinet/1block/door/";

        /// <summary>
        /// For example, every file under ".../solid/middle/" also appears under ".../solid/plain/".
        /// </summary>
        private readonly Dictionary<string, string> textureRemap = new Dictionary<string, string>
        {
            { "straight",  "topbottom" },
            { "plain", "middle" }
        };

        /// <summary>
        /// These include the file extension because they are joined directly to the shape base
        /// path.
        /// </summary>
        private readonly Dictionary<string, string> shapesRemap = new Dictionary<string, string>
        {
            { "glassframed/plain.json",  "glassframed/middle.json" },
            { "solid/plain.json", "solid/middle.json" }
        };

        public override void StartClientSide(ICoreClientAPI api)
        {
            createMultiAlias(api, doorTextureLocation, textureRemap);
            createExactAlias(api, doorShapesLocation, shapesRemap);
        }

        private static void createExactAlias(ICoreClientAPI api, string basePath, Dictionary<string, string> remapMap)
        {
            foreach (var remap in remapMap)
            {
                IAsset asset = api.Assets.Get(basePath + remap.Value);
                // The alias keeps the source asset's domain.
                api.Assets.Add(
                    new AssetLocation(asset.Location.Domain, basePath + remap.Key),
                    asset
                );
            }
        }

        private static void createMultiAlias(ICoreClientAPI api, string basePath, Dictionary<string, string> remapMap)
        {
            foreach (var remap in remapMap)
            {
                // Each asset is re-added under the alias folder with its own file name.
                foreach (var asset in api.Assets.GetMany(basePath + remap.Value, null, true))
                {
                    AssetLocation newLocation = new AssetLocation(asset.Location.Domain, basePath + remap.Key + "/" + asset.Name);
                    api.Assets.Add(
                        newLocation,
                        asset
                    );
                }
            }
        }
    }
}
