// Replaces the outside glass-making plug-in GlassMaking: turns an amount of glass into shard stacks.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace GlassMaking.Common
{
    public static class GlassBlendExt
    {
        /// <summary>Shards of <paramref name="units"/> units of glass <paramref name="code"/>: stacks of
        /// "glassmaking:glassshards" that carry the glass code and units, one shard per started 5 units.</summary>
        public static List<ItemStack> GetShardsList(GlassMakingMod mod, IWorldAccessor world, AssetLocation code, int units, bool isWorld)
        {
            var list = new List<ItemStack>();
            Item shards = world.GetItem(new AssetLocation("glassmaking", "glassshards"));
            if (shards == null || units <= 0) return list;
            var stack = new ItemStack(shards, (units + 4) / 5);
            var blend = new TreeAttribute();
            blend.SetInt(code.ToShortString(), units);
            stack.Attributes["glassmaterials"] = blend;
            list.Add(stack);
            return list;
        }
    }
}
