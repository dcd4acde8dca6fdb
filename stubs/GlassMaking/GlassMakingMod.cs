// Replaces the outside glass-making plug-in GlassMaking: its mod system, which keeps the known glass types.
using System.Collections.Generic;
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

        public GlassTypeVariant GetGlassTypeInfo(AssetLocation code)
        {
            return code != null && GlassTypes.TryGetValue(code, out var info) ? info : null;
        }
    }
}
