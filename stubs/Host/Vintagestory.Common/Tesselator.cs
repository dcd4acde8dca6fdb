// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.Common
{
    /// <summary>Makes empty meshes: the stand-in renders nothing.</summary>
    public class Tesselator : ITesselatorAPI
    {
        class BlockTextureSource : ITexPositionSource
        {
            public Block Block;
            public int TextureSubId;
            /// <summary>The stand-in bakes no textures: one shared position for every code.</summary>
            public TextureAtlasPosition this[string textureCode] => Position;
            static readonly TextureAtlasPosition Position = new TextureAtlasPosition();
        }

        public void TesselateBlock(Block block, out MeshData modeldata) => modeldata = new MeshData();
        public void TesselateItem(Item item, out MeshData modeldata) => modeldata = new MeshData();
        public void TesselateItem(Item item, out MeshData modeldata, ITexPositionSource texSource) => modeldata = new MeshData();
        public void TesselateShape(TesselationMetaData meta, Shape shapeBase, out MeshData modeldata) => TesselateShape(meta?.TypeForLogging, shapeBase, out modeldata, meta?.TexSource, meta?.Rotation);
        /// <summary>
        /// The returnNullWhenMissing argument is ignored, so a source is always returned, even
        /// where the host would give null for a missing texture.
        /// </summary>
        public ITexPositionSource GetTextureSource(Item item, bool returnNullWhenMissing = false) => new BlockTextureSource();

        public void TesselateShape(CollectibleObject collObj, Shape shape, out MeshData modeldata, Vec3f meshRotationDeg = null, int? quantityElements = null, string[] selectiveElements = null)
            => modeldata = new MeshData();

        /// <summary>Counts 4 vertices for each enabled face of each element, children included; an element given
        /// without faces counts as a whole box (24).</summary>
        public void TesselateShape(string typeForLogging, Shape shapeBase, out MeshData modeldata, ITexPositionSource texSource, Vec3f meshRotationDeg = null, int generalGlowLevel = 0, byte climateColorMapId = 0, byte seasonColorMapId = 0, int? quantityElements = null, string[] selectiveElements = null)
        {
            modeldata = new MeshData();
            foreach (var el in shapeBase.Elements ?? new ShapeElement[0]) modeldata.VerticesCount += CountVertices(el);
        }

        static int CountVertices(ShapeElement el)
            => (el.Faces == null ? 24 : 4 * el.Faces.Values.Count(f => f != null && f.Enabled)) + (el.Children?.Sum(CountVertices) ?? 0);

        public ITexPositionSource GetTextureSource(Block block, int altTextureNumber = 0, bool returnNullWhenMissing = false)
            => new BlockTextureSource { Block = block, TextureSubId = altTextureNumber };
    }
}
