/*
 * Shared base of the multiblock stations: the slot inventory sized by MaxSlots, the inventory
 * dialog, the multiblock highlight state and lists, the station's looping sound, the texture
 * source used while item meshes are tesselated, and the info-box line of a linked station.
 * The essence stations build on it through BEMSEssenceProviderRM and BEMSEssenceConsumerRM.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.particle;
using dravolor.src.system.effects;

namespace dravolor.src.common.blockentity.station
{
    public abstract class BlockEntityStationGenericRM : BlockEntityOpenableContainer, ITexPositionSource
    {
        /// <summary>
        /// The station's slots; each station builds it in its constructor, sized by MaxSlots.
        /// </summary>
        public InventoryGeneric inventory;
        public int MaxSlots { get; set; }
        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "StationGenericContents";

        protected ICoreClientAPI capi;
        protected ICachingBlockAccessor BlockAccess;
        protected readonly StatusEffectsRM StatusEffects = new();
        protected readonly ParticleSystemRM ParticleSystem = new();
        protected ParticleSystemRM ParticlesRM = new();

        /// <summary>
        /// The multiblock structure whose missing blocks are highlighted for a player, or null.
        /// </summary>
        public MultiblockStructure msHighlighted;
        public bool CanSeeMissingBlocks { get; set; }
        protected List<MultiblockStructure> msPossibleListAlteration = new List<MultiblockStructure>();
        protected List<MultiblockStructure> msPossibleListInvocation = new List<MultiblockStructure>();
        protected List<MultiblockStructure> msPossibleListEnchantment = new List<MultiblockStructure>();
        protected List<MultiblockStructure> msPossibleListConjuration = new List<MultiblockStructure>();

        /// <summary>
        /// Players within this range of a running station catch rust sickness; a rune ring widens
        /// the range to RustSicknessRangeWithRunes.
        /// </summary>
        public float RustSicknessRange { get; set; } = 8f;
        public float RustSicknessRangeWithRunes { get; set; } = 16f;

        /// <summary>
        /// The station's looping sound on the client, loaded in Initialize.
        /// </summary>
        protected ILoadedSound translocatingSound;

        /// <summary>
        /// The shape and item being tesselated; the indexer below reads their textures.
        /// </summary>
        protected Shape nowTesselatingShape;
        protected Item nowTesselatingItem;
        public virtual string AttributeTransformCode => "onDisplayTransform";

        public virtual Size2i AtlasSize => capi?.BlockTextureAtlas?.Size ?? new Size2i(1, 1);

        /// <summary>
        /// The atlas position of a texture code of the item being tesselated: the item's own
        /// texture, else the shape's, else the code itself.
        /// </summary>
        public virtual TextureAtlasPosition this[string textureCode]
        {
            get
            {
                AssetLocation loc = null;
                if (nowTesselatingItem?.Textures != null && nowTesselatingItem.Textures.TryGetValue(textureCode, out CompositeTexture tex)) loc = tex.Base;
                if (loc == null) nowTesselatingShape?.Textures?.TryGetValue(textureCode, out loc);
                loc ??= new AssetLocation(textureCode);
                if (capi == null) return null;
                capi.BlockTextureAtlas.GetOrInsertTexture(loc, out _, out TextureAtlasPosition texPos);
                return texPos;
            }
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            capi = api as ICoreClientAPI;
            BlockAccess = api.World.GetCachingBlockAccessor(false, false);
            if (capi != null)
            {
                ParticleSystem.InitEntityParticles();
                ParticlesRM.InitEntityParticles();
            }
        }

        /// <summary>
        /// Starts or stops the station's sound; each station decides when on the client.
        /// </summary>
        protected virtual void HandleSoundClient(float dt) { }

        /// <summary>
        /// Adds the name of the linked block at posIn, its distance, and its position relative to
        /// the map centre to the info box.
        /// </summary>
        public void AddLeylineInfoToInfoBox(Vec3i posIn, StringBuilder dsc)
        {
            if (posIn == null) return;
            BlockPos pos = new BlockPos(posIn.X, posIn.Y, posIn.Z, Pos.dimension);
            dsc.AppendLine("  <font color=\"#DEB887\">[ " + Lang.Get(Api.World.BlockAccessor.GetBlock(pos).GetPlacedBlockName(Api.World, pos)) + " ]</font> " + Math.Round(posIn.DistanceTo(Pos.AsVec3i), 1) + "m");
            dsc.AppendLine("    • " + Lang.Get("dravolor:tooltip-block-essencegenerator-position") + ": <font color=\"#99c9f9\">" + (posIn.X - Api.World.BlockAccessor.MapSizeX / 2) + ", " + posIn.Y + ", " + (posIn.Z - Api.World.BlockAccessor.MapSizeZ / 2) + "</font>");
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            translocatingSound?.Dispose();
            invDialog?.TryClose();
            BlockAccess?.Dispose();
            BlockAccess = null;
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            translocatingSound?.Dispose();
            BlockAccess?.Dispose();
            BlockAccess = null;
        }
    }
}
