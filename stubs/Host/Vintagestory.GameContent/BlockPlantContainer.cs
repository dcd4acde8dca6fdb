// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A flower pot or planter; what grows in it is kept by its block entity.</summary>
    public class BlockPlantContainer : Block
    {
        public ItemStack GetContents(IWorldAccessor world, BlockPos pos) => world.BlockAccessor.GetBlockEntity<BlockEntityPlantContainer>(pos)?.Contents;
    }

    /// <summary>The planted stack of a plant container (one slot), how it shows (from the plant's "plantContainable" attribute for the
    /// container's size) and the container's turn. On the client it keeps the pot's and the plant's meshes (the stand-in's are empty).</summary>
    public class BlockEntityPlantContainer : BlockEntityContainer, ITexPositionSource
    {
        private readonly InventoryGeneric inventory = new InventoryGeneric(1, null, null);
        private MeshData potMesh;
        private MeshData contentMesh;
        private PlantContainerProps curContProps;
        private Dictionary<string, AssetLocation> shapeTextures;
        private ITexPositionSource contentTexSource;

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "pottedplant";

        /// <summary>The planted stack, or null.</summary>
        public ItemStack Contents { get => inventory[0].Itemstack; set => inventory[0].Itemstack = value; }
        /// <summary>The container's turn about Y, in radians.</summary>
        public float MeshAngle;
        /// <summary>"small" or "large", from the block's "plantContainerSize" attribute.</summary>
        public string ContainerSize => Block?.Attributes?["plantContainerSize"].AsString("large") ?? "large";

        public ItemStack GetContents() => Contents;

        /// <summary>How the stack shows in a container of this size, or null when it can't be planted here.</summary>
        public PlantContainerProps GetProps(ItemStack stack)
            => stack?.Collectible?.Attributes?["plantContainable"]?[ContainerSize + "Container"]?.AsObject<PlantContainerProps>(null, stack.Collectible.Code?.Domain);

        public TextureAtlasPosition this[string textureCode] => contentTexSource?[textureCode];

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (api.Side == EnumAppSide.Client) genMeshes();
        }

        private void genMeshes()
        {
            curContProps = GetProps(Contents);
            shapeTextures = new Dictionary<string, AssetLocation>();
            potMesh = new MeshData(4, 6);
            contentMesh = Contents == null ? null : new MeshData(4, 6);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            MeshAngle = tree.GetFloat("meshAngle", MeshAngle);
            if (Api?.Side == EnumAppSide.Client) genMeshes();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("meshAngle", MeshAngle);
        }
    }
}
