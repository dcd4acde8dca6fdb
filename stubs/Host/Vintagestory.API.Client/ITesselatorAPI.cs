// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public interface ITesselatorAPI
    {
        /// <summary>Turns the shape (only the named elements, when selectiveElements is given) into a mesh.</summary>
        void TesselateBlock(Block block, out MeshData modeldata);
        void TesselateItem(Item item, out MeshData modeldata);
        void TesselateItem(Item item, out MeshData modeldata, ITexPositionSource texSource);
        void TesselateShape(TesselationMetaData meta, Shape shapeBase, out MeshData modeldata);
        /// <summary>A mesh that gives the texture depth (the stand-in's is empty).</summary>
        MeshData VoxelizeTexture(CompositeTexture texture, Vintagestory.API.MathTools.Size2i atlasSize, TextureAtlasPosition atlasPos) => new MeshData();
        ITexPositionSource GetTextureSource(Item item, bool returnNullWhenMissing = false);
        void TesselateShape(CollectibleObject collObj, Shape shape, out MeshData modeldata, Vec3f meshRotationDeg = null, int? quantityElements = null, string[] selectiveElements = null);
        /// <summary>Turns the shape into a mesh with the textures of texSource.</summary>
        void TesselateShape(string typeForLogging, Shape shapeBase, out MeshData modeldata, ITexPositionSource texSource, Vec3f meshRotationDeg = null, int generalGlowLevel = 0, byte climateColorMapId = 0, byte seasonColorMapId = 0, int? quantityElements = null, string[] selectiveElements = null);
        ITexPositionSource GetTextureSource(Block block, int altTextureNumber = 0, bool returnNullWhenMissing = false);
    }
}
