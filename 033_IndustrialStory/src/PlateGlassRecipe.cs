using Vintagestory.API.Common;

namespace IndustrialStory
{
    /// <summary>
    /// One plate glass recipe read from recipes/plateglass/: the glass it takes (GlassCode, wildcards
    /// allowed), how many units fill the table, and the pane it gives. "{glass}" in the output code
    /// stands for the last part of the poured glass code ("green" for "glassmaking:glass-green").
    /// </summary>
    public class PlateGlassRecipe
    {
        public bool Enabled = true;
        public AssetLocation GlassCode;
        public int UnitsCost = 100;
        public JsonItemStack Output;

        /// <summary>False when the recipe lacks its glass or output, or a fixed output code is unknown.</summary>
        public bool Resolve(IWorldAccessor world)
        {
            if (GlassCode == null || Output?.Code == null || UnitsCost <= 0) return false;
            if (Output.Code.Path.Contains("{glass}")) return true;
            return Output.Resolve(world, "plate glass recipe", false);
        }

        public bool MatchesGlass(AssetLocation glassCode)
            => glassCode != null && GlassCode != null && GlassCode.WildCardMatch(glassCode);

        /// <summary>The pane for the given glass, or null when its code is unknown.</summary>
        public ItemStack ResolveOutput(IWorldAccessor world, AssetLocation glassCode)
        {
            var output = Output.Clone();
            output.Code = new AssetLocation(Output.Code.Domain, Output.Code.Path.Replace("{glass}", glassCode.Path.Substring(glassCode.Path.LastIndexOf('-') + 1)));
            return output.Resolve(world, "plate glass recipe", false) ? output.ResolvedItemstack : null;
        }
    }
}
