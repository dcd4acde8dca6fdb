/*
 * Registers the mod's item, entity, block, block entity and entity behavior classes under the
 * names that asset JSON refers to. It also provides a helper that turns a chiselled block into a
 * Shape. The helper walks the block's voxel cuboids, decoding each one into a reused
 * CuboidWithMaterial, and turns that material's block textures into shape texture entries.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Server;

namespace rustandrailroads2
{
    public class rustandrailroads2ModSystem : ModSystem
    {


        /// <summary>
        /// Start runs on both client and server, so every class here is registered on both sides.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            api.RegisterItemClass("ItemTestCart", typeof(ItemTestCart));
            api.RegisterEntity("EntityPushCart", typeof(EntityPushCart));
            api.RegisterBlockEntityClass("BEPlatform", typeof(BEPlatform));
            api.RegisterBlockClass("BlockPlatform", typeof(BlockPlatform));
            api.RegisterItemClass("ItemEngineerWrench", typeof(ItemEngineerWrench));
            api.RegisterItemClass("ItemBlueprint", typeof(ItemBlueprint));
            api.RegisterEntityBehaviorClass("EntityBehaviorFueled", typeof(EntityBehaviorFueled));
            api.RegisterEntityBehaviorClass("EntityBehaviorMaintenance", typeof(EntityBehaviorMaintenance));
            api.RegisterEntityBehaviorClass("EntityBehaviorCustomSelectionBoxes", typeof(EntityBehaviorCustomSelectionBoxes));
            api.RegisterBlockClass("BlockSignal", typeof(BlockSignal));
            api.RegisterBlockEntityClass("BESignal", typeof(BESignal));
        }



        /// <summary>
        /// This builds a plain shape from a chiselled block, with one element per voxel cuboid and
        /// one texture entry per material block face, keyed by its short code and face code.
        /// </summary>
        public static Shape GenShapeFromMicroBlockEntity(ICoreAPI Api, Vintagestory.GameContent.BlockEntityMicroBlock fromblock)
        {
            Shape retshape = new Shape();

            // FromUint refills this one instance for each cuboid, so its values are only valid
            // within the current loop pass.
            Vintagestory.GameContent.CuboidWithMaterial cwm = new Vintagestory.GameContent.CuboidWithMaterial();

            retshape.Elements = new ShapeElement[fromblock.VoxelCuboids.Count];
            retshape.Textures = new Dictionary<string, AssetLocation>();

            // A 16×16 texture size together with UV 0,0,16,16 maps each face onto the whole
            // texture.
            retshape.TextureWidth = 16;
            retshape.TextureHeight = 16;

            for (int i = 0; i < fromblock.VoxelCuboids.Count; i++)
            {
                Vintagestory.GameContent.BlockEntityMicroBlock.FromUint(fromblock.VoxelCuboids[i], cwm);

                ShapeElement el = new ShapeElement();
                el.Name = "Cuboid" + i.ToString();
                // Cuboid bounds stay in voxel units, which match the 1/16-block units of shape
                // elements.
                el.From = new double[] { cwm.X1, cwm.Y1, cwm.Z1 };
                el.To = new double[] { cwm.X2, cwm.Y2, cwm.Z2 };

                // The cuboid's material is an index into the chiselled block's BlockIds, which in
                // turn gives the world block.
                Block block = Api.World.Blocks[fromblock.BlockIds[cwm.Material]];
                el.Faces = new Dictionary<string, ShapeElementFace>();
                foreach (BlockFacing face in BlockFacing.ALLFACES)
                {
                    // Keys are per block and face, so cuboids of the same material share one
                    // texture entry and rewrite it with the same value.
                    string textureCode = block.Code.ToShortString() + "-" + face.Code;

                    // If the block has no texture for this face, the "all" texture is used
                    // instead. When neither exists, the face is left out.
                    if (!block.Textures.TryGetValue(face.Code, out CompositeTexture tex))
                    {
                        block.Textures.TryGetValue("all", out tex);
                    }
                    if (tex == null) continue;

                    // An asterisk in the base path becomes 1, turning a wildcard texture path into
                    // a single concrete one.
                    retshape.Textures[textureCode] = new AssetLocation(tex.Base.Path.Replace("*", "1"));

                    el.Faces[face.Code] = new ShapeElementFace()
                    {
                        Texture = textureCode,
                        Uv = new float[] { 0, 0, 16, 16, }
                    };

                }

                retshape.Elements[i] = el;
            }

            return retshape;
        }

    }

}
