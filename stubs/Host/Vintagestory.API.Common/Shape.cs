// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.Client;

namespace Vintagestory.API.Common
{
    /// <summary>A model read from a shapes/*.json asset: its element tree.</summary>
    public class Shape
    {
        public ShapeElement[] Elements;
        /// <summary>The shape's textures by code.</summary>
        public System.Collections.Generic.Dictionary<string, AssetLocation> Textures;
        public int TextureWidth = 16;
        public int TextureHeight = 16;

        /// <summary>Links each element to its parent and its animations to the elements (the stand-in keeps no such links).</summary>
        public void ResolveReferences(ILogger errorLogger, string shapeNameForLogging) { }
        public Shape Clone() => new Shape { Elements = Elements?.Select(e => e.Clone()).ToArray(), Textures = Textures == null ? null : new System.Collections.Generic.Dictionary<string, AssetLocation>(Textures) };

        /// <summary>The first element of that name anywhere in the tree, or null.</summary>
        public ShapeElement GetElementByName(string name, System.StringComparison stringComparison = System.StringComparison.InvariantCultureIgnoreCase) => Find(Elements, name, stringComparison);

        static ShapeElement Find(ShapeElement[] elements, string name, System.StringComparison cmp)
        {
            if (elements == null) return null;
            foreach (var e in elements)
            {
                if (string.Equals(e.Name, name, cmp)) return e;
                var found = Find(e.Children, name, cmp);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Calls fn on each element (children included) whose name matches the wildcard ("*" for all).</summary>
        public void WalkElements(string wildcardpath, System.Action<ShapeElement> fn) => Walk(Elements, wildcardpath, fn);

        static void Walk(ShapeElement[] elements, string wildcard, System.Action<ShapeElement> fn)
        {
            foreach (var e in elements ?? new ShapeElement[0])
            {
                if (wildcard == "*" || Vintagestory.API.Util.WildcardUtil.Match(wildcard, e.Name ?? "")) fn(e);
                Walk(e.Children, wildcard, fn);
            }
        }

        /// <summary>The shape at the full asset location, or null when there is none.</summary>
        public static Shape TryGet(ICoreAPI api, AssetLocation shapePath) => api.Assets.TryGet(shapePath)?.ToObject<Shape>();
        public static Shape TryGet(ICoreAPI api, string shapePath) => TryGet(api, new AssetLocation(shapePath));
    }
}
