// Replaces the outside glass-making plug-in GlassMaking: its mod system, which keeps the known glass types.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;

namespace GlassMaking
{
    public class GlassTypeVariant
    {
        public AssetLocation Code;
        public float MeltingPoint;
    }

    public class GlassMakingMod : ModSystem
    {
        /// <summary>Glass types by code, as the plug-in registers them.</summary>
        public readonly Dictionary<AssetLocation, GlassTypeVariant> GlassTypes = new Dictionary<AssetLocation, GlassTypeVariant>();

        /// <summary>Reads the glass types from every domain's config/glasstypes.json: an array of { "code", "meltingPoint" },
        /// a code without a domain being in the file's.</summary>
        public override void AssetsLoaded(ICoreAPI api)
        {
            GlassTypes.Clear();
            foreach (IAsset asset in api.Assets.GetMany("config/glasstypes.json"))
                foreach (JObject type in JArray.Parse(asset.ToText()))
                {
                    var code = AssetLocation.Create((string)type["code"], asset.Location.Domain);
                    GlassTypes[code] = new GlassTypeVariant { Code = code, MeltingPoint = (float?)type["meltingPoint"] ?? 0 };
                }
        }

        public GlassTypeVariant GetGlassTypeInfo(AssetLocation code)
        {
            return code != null && GlassTypes.TryGetValue(code, out var info) ? info : null;
        }
    }
}
