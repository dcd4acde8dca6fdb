/*
 * Combines a roof block's slope materials with a chiseled micro-block layer stored in the
 * inherited VoxelCuboids list. Chisel edits come in as client clicks or server packets and go
 * through a chisel mode's Apply; the voxel caches, selection boxes and dirty flags are then
 * refreshed. Most queries (selection and collision boxes, side AO, solidity, heat and sound
 * retention, light absorption, block material, sounds, textures) check the same state: whether
 * Materials and VoxelCuboids are empty, plus the variant keys _roofVariant and _frameVariant
 * looked up in RoofBlock's tables. Id remapping keeps the frame, offhand, material and plant
 * stacks valid across saves and schematics. The static helpers load and cache slope shapes and lay
 * mesh pieces along a line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace VSRoofing
{
    public partial class AutoRoofEntity : BlockEntityChisel, IRotatable
    {
        /// <summary>
        /// Rebuilds the voxel layer from GenerateChiselBoxes. Each cuboid's 0..1 block coordinates
        /// are scaled by 16 and truncated, then packed with material index 0; for example a cuboid
        /// from 0,0,0 to 0.5,1,1 becomes voxels 0,0,0 to 8,16,16.
        /// </summary>
        public void ReconfigureChisel()
        {
            this.VoxelCuboids.Clear();
            foreach (Cuboidf cuboidf in GenerateChiselBoxes())
            {
                uint voxelPositionFlags = BlockEntityMicroBlock.ToUint(
                    (int)(16f * cuboidf.X1), (int)(16f * cuboidf.Y1), (int)(16f * cuboidf.Z1),
                    (int)(16f * cuboidf.X2), (int)(16f * cuboidf.Y2), (int)(16f * cuboidf.Z2), 0);
                this.VoxelCuboids.Add(voxelPositionFlags);
            }
            // Runs once, after the whole list is filled, so the base class rebuilds from the
            // complete set.
            base.RebuildCuboidList();

            // The cached voxel selection boxes are dropped so they are made anew for the new voxel
            // layout.
            selectionBoxesVoxels = null;

            // Mesh work is client-only, but MarkDirty runs on both sides so the new voxel state is
            // synced.
            if (Api.Side == EnumAppSide.Client)
            {
                MarkMeshDirty();
            }
            MarkDirty(true);
        }

        /// <summary>
        /// Drops the chisel layer entirely. Nulling BlockIds also makes the mapping methods below
        /// skip the base chisel mappings.
        /// </summary>
        public void RemoveChisel()
        {
            VoxelCuboids.Clear();
            base.RebuildCuboidList();
            BlockIds = null;
            // Set to an empty array rather than null, so GetOrCreateVoxelSelectionBoxes returns no
            // boxes instead of generating them again.
            selectionBoxesVoxels = [];
            AvailMaterialQuantities = null;
            if (Api.Side == EnumAppSide.Client)
            {
                MarkMeshDirty();
            }
            MarkDirty(true);
        }

        internal void OnBlockInteract(IPlayer byPlayer, BlockSelection blockSel, bool isBreak)
        {
            // Only the client in detailing mode handles this; any other interaction passes through
            // untouched.
            if (Api.World.Side == EnumAppSide.Client && DetailingMode)
            {
                Cuboidf[] boxes = GetOrCreateVoxelSelectionBoxes(byPlayer);
                // The selection index can come from a stale box list, so indexes past the end are
                // ignored.
                if (blockSel.SelectionBoxIndex >=boxes.Length) return;

                Cuboidf box = boxes[blockSel.SelectionBoxIndex];
                // The box corner is scaled back to voxel units, e.g. X1 = 0.25 gives voxel X 4.
                Vec3i voxelPos = new Vec3i((int)(box.X1 * 16), (int)(box.Y1 * 16), (int)(box.Z1 * 16));
                UpdateVoxel(byPlayer, byPlayer.InventoryManager.ActiveHotbarSlot, voxelPos, blockSel.Face, isBreak);
            }
        }

        /// <summary>
        /// Applies one chisel edit at a voxel. It is used on the client from OnBlockInteract and on
        /// the server from packet 1010.
        /// </summary>
        internal void UpdateVoxel(IPlayer byPlayer, ItemSlot itemslot, Vec3i voxelPos, BlockFacing facing, bool isBreak)
        {
            if (!Api.World.Claims.TryAccess(byPlayer, Pos, EnumBlockAccessFlags.BuildOrBreak))
            {
                // Without build rights nothing changes; the block is marked dirty for that player
                // so their view is refreshed from the unchanged state.
                MarkDirty(true, byPlayer);
                return;
            }
            
            // Everything after this runs only when the player's chisel mode reports that it
            // changed something, using the material index last set by packet 1010.
            if (GetChiselModeData(byPlayer).Apply(this, byPlayer, voxelPos, facing, isBreak, nowmaterialIndex))
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    base.MarkMeshDirty();
                    BlockEntityMicroBlock.UpdateNeighbors(this);
                }
                RegenSelectionBoxes(Api.World, byPlayer);
                MarkDirty(true, byPlayer);
                if (Api.Side == EnumAppSide.Client)
                {
                    base.SendUseOverPacket(voxelPos, facing, isBreak);
                }
                // Converts the voxel to world coordinates for the sound, e.g. voxel X 8 at block X
                // 100 gives 100.5.
                double dx = Pos.X + (double)voxelPos.X / 16f;
                double dy = Pos.InternalY + (double)voxelPos.Y / 16f;
                double dz = Pos.Z + (double)voxelPos.Z / 16f;
                // Rand.Next(2) yields 0 or 1, choosing knap1 or knap2; the sound plays with range
                // 12 and volume 1.
                Api.World.PlaySoundAt(new AssetLocation("game:sounds/player/knap" + ((Api.World.Rand.Next(2) > 0) ? 1 : 2)), dx, dy, dz, byPlayer, true, 12f, 1f);
                
                // Outside creative mode the held tool loses one durability on about one edit in
                // three.
                if (byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative && Api.World.Rand.Next(3) == 0)
                {
                    itemslot.Itemstack?.Collectible.DamageItem(Api.World, byPlayer.Entity, itemslot, 1);
                }

                // Once the last voxel is chiseled away, one more dirty mark is sent.
                if (VoxelCuboids.Count == 0)
                {
                    MarkDirty(true);
                    return;
                }
            }
        }

        /// <summary>
        /// Picks one of three box sets. In detailing mode on the client it returns per-voxel boxes.
        /// When voxels exist it returns roof boxes plus voxel boxes. Otherwise it returns the roof
        /// boxes alone, or a full cube while building an empty roof.
        /// </summary>
        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor world, BlockPos pos, IPlayer forPlayer = null)
        {
            if (VoxelCuboids.Count > 0)
            {
                if (Api is ICoreAPI { Side: EnumAppSide.Client } && DetailingMode)
                {
                    // A null player is replaced by the local client player, which only exists on
                    // this side.
                    forPlayer ??= (Api.World as IClientWorldAccessor).Player;
                    int size = GetChiselSize(forPlayer);
                    // A changed chisel size makes the cached voxel boxes invalid. The prevSize > 0
                    // check skips the very first call, when nothing is cached for an older size.
                    if (prevSize > 0 && prevSize != size)
                    {
                        selectionBoxesVoxels = null;
                    }
                    prevSize = size;
                    return GetOrCreateVoxelSelectionBoxes(forPlayer);
                }
                return SelectionBoxes.Append(base.GetSelectionBoxes(world, pos, forPlayer));
            } else if (VSRoofingModSystem.Config.SimpleSelectionBoxesWhileBuilding)
            {
                // With the config option on, an empty roof in building mode is one easy-to-target
                // full cube.
                if (Materials.Count == 0 && BuildingMode)
                {
                    return [Cuboidf.Default()];
                }
            }
            
            return SelectionBoxes;
        }
        
        /// <summary>
        /// Adds the voxel collision boxes to the roof's boxes only when a chisel layer exists.
        /// </summary>
        public Cuboidf[] GetCollisionBoxesAutoRoof(IBlockAccessor blockAccessor, BlockPos pos)
        {
            if (VoxelCuboids.Count > 0)
            {
                return CollisionBoxes.Append(base.GetCollisionBoxes(blockAccessor, pos));
            }
            
            return CollisionBoxes;
        }

        /// <summary>
        /// Generates lazily. The method relies on the base generator filling selectionBoxesVoxels,
        /// since it returns that field.
        /// </summary>
        private Cuboidf[] GetOrCreateVoxelSelectionBoxes(IPlayer byPlayer)
        {
            if (selectionBoxesVoxels == null)
            {
                base.GenerateSelectionVoxelBoxes(byPlayer);
            }

            return selectionBoxesVoxels;
        }

        public override void OnReceivedClientPacket(IPlayer player, int packetid, byte[] data)
        {
            // Both packet kinds need use rights; on refusal the player's active slot is marked
            // dirty and the packet is dropped.
            if (!Api.World.Claims.TryAccess(player, Pos, EnumBlockAccessFlags.Use))
            {
                player.InventoryManager.ActiveHotbarSlot.MarkDirty();
                return;
            }
            
            if (packetid == 1002)
            {
                // Packet 1002 carries new name text. The chunk is marked modified so the change
                // gets saved.
                var packet = SerializerUtil.Deserialize<EditSignPacket>(data);
                BlockName = packet.Text;
                MarkDirty(true, player);
                Api.World.BlockAccessor.GetChunkAtBlockPos(Pos).MarkModified();
            }
            else if (packetid == 1010)
            {
                Vec3i voxelPos;
                bool isBreak;
                BlockFacing facing;
                // Packet 1010 layout: three Int32 voxel coordinates, a bool for break, an Int16
                // face index and a byte material index.
                using (MemoryStream ms = new(data))
                {
                    BinaryReader reader = new BinaryReader(ms);
                    voxelPos = new Vec3i(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                    isBreak = reader.ReadBoolean();
                    int faceIndex = reader.ReadInt16();
                    // Face indexes outside ALLFACES end handling before any state changes.
                    if (faceIndex < 0 || faceIndex >= BlockFacing.ALLFACES.Length) return;
                    facing = BlockFacing.ALLFACES[faceIndex];
                    if (BlockIds == null || BlockIds.Length == 0) return;
                    // Without materials there is nothing to place, so the packet is dropped.
                    // Otherwise the index is clamped; for example 5 with three BlockIds becomes 2.
                    nowmaterialIndex = (byte)GameMath.Clamp(reader.ReadByte(), 0, BlockIds.Length - 1);
                }
                UpdateVoxel(player, player.InventoryManager.ActiveHotbarSlot, voxelPos, facing, isBreak);
            }
        }

        /// <summary>
        /// Records the ids of every stack this entity holds so they can be remapped on load.
        /// Writing through the indexer means repeated ids simply overwrite each other.
        /// </summary>
        public override void OnStoreCollectibleMappings(Dictionary<int, AssetLocation> blockIdMapping,
            Dictionary<int, AssetLocation> itemIdMapping)
        {
            if (BlockIds != null)
            {
                // The base chisel mappings are only written while a chisel layer's BlockIds exist;
                // RemoveChisel nulls them.
                base.OnStoreCollectibleMappings(blockIdMapping, itemIdMapping);
            }
            
            itemIdMapping[FrameStack.Id] = FrameStack.Item.Code;
            // A null Offhand matches no case, so nothing is recorded for it.
            switch (Offhand?.Class)
            {
                case EnumItemClass.Item:
                    itemIdMapping[Offhand.Id] = Offhand.Item.Code;
                    break;
                case EnumItemClass.Block:
                    blockIdMapping[Offhand.Id] = Offhand.Block.Code;
                    break;
            }

            foreach (AutoRoofMaterialCollection collection in Materials)
            {
                if (collection.Primary.Class == EnumItemClass.Item)
                {
                    itemIdMapping[collection.Primary.Item.Id] = collection.Primary.Item.Code;
                }
                else
                {
                    blockIdMapping[collection.Primary.Block.BlockId] = collection.Primary.Block.Code;
                }

                if (collection.Additional == null) continue;
                foreach (ItemStack itemSlot in collection.Additional)
                {
                    if (itemSlot.Class == EnumItemClass.Item)
                    {
                        itemIdMapping[itemSlot.Item.Id] = itemSlot.Item.Code;
                    }
                    else
                    {
                        blockIdMapping[itemSlot.Block.BlockId] = itemSlot.Block.Code;
                    }
                }
            }

            if (Plant is not null)
            {
                blockIdMapping[Plant.Id] = Plant.Block.Code;
            }
        }

        /// <summary>
        /// Reverses OnStoreCollectibleMappings. Each stack's ids are fixed against the new world's
        /// mapping, with a fallback for each kind of stack.
        /// </summary>
        public override void OnLoadCollectibleMappings(IWorldAccessor worldForNewMappings,
            Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping,
            int schematicSeed, bool resolveImports)
        {
            if (BlockIds != null)
            {
                base.OnLoadCollectibleMappings(worldForNewMappings, oldBlockIdMapping, oldItemIdMapping, schematicSeed, resolveImports);
            }

            // A frame that can't be resolved is replaced by a stick stack and logged.
            if (!FrameStack.FixMapping(oldBlockIdMapping, oldItemIdMapping, worldForNewMappings))
            {
                Api?.ModLoader.GetModSystem<VSRoofingModSystem>().Mod.Logger.Error(
                    "Failed to resolve frame item id {0}, falling back to stick so it isn't broken.",
                    FrameStack.Id);
                FrameStack = new ItemStack(worldForNewMappings.GetItem(new AssetLocation("game:stick")));
            }
            Offhand?.FixMapping(oldBlockIdMapping, oldItemIdMapping, worldForNewMappings);

            // A material set counts as failed if its primary stack or any additional stack fails
            // to resolve; the first failed additional stack ends that inner check.
            foreach (AutoRoofMaterialCollection collection in Materials)
            {
                var fixedFail = false;
                if (!collection.Primary.FixMapping(oldBlockIdMapping, oldItemIdMapping, worldForNewMappings))
                {
                    fixedFail = true;
                }

                if (collection.Additional != null)
                {
                    foreach (ItemStack itemSlot in collection.Additional)
                    {
                        if (itemSlot.FixMapping(oldBlockIdMapping, oldItemIdMapping, worldForNewMappings)) continue;
                        fixedFail = true;
                        break;
                    }
                }

                if (!fixedFail) continue;
                
                Api?.ModLoader.GetModSystem<VSRoofingModSystem>().Mod.Logger.Error(
                    "Failed to resolve roof material(s). Clearing roof materials.");
                // One failed set clears all materials and stops the loop, so no roof is left with
                // partly resolved materials.
                ClearMaterials();
                break;

            }

            Plant?.FixMapping(oldBlockIdMapping, oldItemIdMapping, worldForNewMappings);
        }

        /// <summary>
        /// Only roof blocks with a "side" variant emit AO. The voxel layer takes over when present.
        /// A material-covered roof emits on every face except the one opposite its side; for side
        /// "north" that is the south face.
        /// </summary>
        public bool DoEmitSideAoAutoRoof(int facing)
        {
            if (Block is not RoofBlock || !Block.Variant.TryGetValue("side", out _))
            {
                return false;
            }

            if (VoxelCuboids.Count > 0)
            {
                return base.DoEmitSideAo(facing);
            } else if (Materials.Count > 0)
            {
                if (facing == BlockFacing.FromCode(Block.Variant["side"]).Opposite.Index)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Face index 5 is DOWN in BlockFacing order. With materials, the bottom, the side face
        /// and, for inner corners, the corner's direction face count as solid. Other faces count
        /// only if the voxel layer is almost solid there.
        /// </summary>
        public bool SideIsSolid(int faceIndex)
        {
            if (Block is not RoofBlock || !Block.Variant.TryGetValue("side", out string variant))
            {
                return false;
            }
            // Without materials only the voxel layer can make a face solid.
            if (Materials.Count == 0)
            {
                if (VoxelCuboids.Count > 0)
                {
                    return sideAlmostSolid[faceIndex];
                }
                
                return false;
            }

            if (faceIndex == 5 || faceIndex == BlockFacing.FromCode(Block.Variant["side"]).Index
                || (RoofCornerType == AutoSlopeCornerType.Inner
                    && faceIndex == BlockFacing.FromCode(CornerInfo?.Direction).Index))
            {
                return true;
            }

            return VoxelCuboids.Count > 0 && sideAlmostSolid[faceIndex];
        }

        /// <summary>
        /// Returns heat or sound retention for one face. Sound values are the heat value times 10,
        /// and stone-like voxel materials give -1 instead of 1.
        /// </summary>
        public int GetRetention(BlockFacing facing, EnumRetentionType type)
        {
            if (Block is not RoofBlock || !Block.Variant.TryGetValue("side", out _))
            {
                return 0;
            }
            // With no materials only the voxel layer counts. The config option makes any voxel
            // layer insulate. Otherwise the face or its opposite must be almost solid, and at
            // least half the block's volume must be filled.
            if (Materials.Count == 0)
            {
                if (VoxelCuboids.Count > 0)
                {
                    if (VSRoofingModSystem.Config.ChiselBlockAlwaysInsulates)
                    {
                        if (type == EnumRetentionType.Sound)
                        {
                            return 10;
                        }

                        // The material is read from the first voxel block id only, so
                        // mixed-material chisel work is judged by that one block.
                        var blockMaterial = Api.World.GetBlock(BlockIds[0])?.BlockMaterial;
                        if (blockMaterial is EnumBlockMaterial.Ore or EnumBlockMaterial.Stone or EnumBlockMaterial.Soil
                            or EnumBlockMaterial.Ceramic)
                        {
                            return -1;
                        }
                        
                        return 1;
                    }
                    if ((sideAlmostSolid[facing.Index] || sideAlmostSolid[facing.Opposite.Index])
                        && BlockIds != null && BlockIds.Length > 0
                        && VolumeRel >= 0.5f)
                    {
                        if (type == EnumRetentionType.Sound)
                        {
                            return 10;
                        }

                        var blockMaterial = Api.World.GetBlock(BlockIds[0])?.BlockMaterial;
                        if (blockMaterial is EnumBlockMaterial.Ore or EnumBlockMaterial.Stone or EnumBlockMaterial.Soil
                            or EnumBlockMaterial.Ceramic)
                        {
                            return -1;
                        }
                        
                        return 1;
                    }
                }
                return 0;
            }

            // On the bottom, side and inner-corner faces the roof variant's Retention is used,
            // e.g. 3 gives 3 for heat and 30 for sound. A variant with no positive Retention
            // yields 0 there; the voxel branch is not tried for these faces.
            if (facing == BlockFacing.DOWN || facing == BlockFacing.
                        FromCode(Block.Variant["side"])
                || (RoofCornerType == AutoSlopeCornerType.Inner
                    && facing == BlockFacing.FromCode(CornerInfo?.Direction)))
            {
                if (RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out var variant)
                    && variant.Retention > 0)
                {
                    if (type == EnumRetentionType.Sound)
                    {
                        return variant.Retention * 10;
                    }
                    
                    return variant.Retention;
                }
            } else if (VoxelCuboids.Count > 0)
            {
                if (VSRoofingModSystem.Config.ChiselBlockAlwaysInsulates)
                {
                    if (type == EnumRetentionType.Sound)
                    {
                        return 10;
                    }

                    var blockMaterial = Api.World.GetBlock(BlockIds[0])?.BlockMaterial;
                    if (blockMaterial is EnumBlockMaterial.Ore or EnumBlockMaterial.Stone or EnumBlockMaterial.Soil
                        or EnumBlockMaterial.Ceramic)
                    {
                        return -1;
                    }

                    return 1;
                }
                
                if ((sideAlmostSolid[facing.Index] || sideAlmostSolid[facing.Opposite.Index])
                    && BlockIds != null && BlockIds.Length > 0
                    && VolumeRel >= 0.5f)
                {
                    if (type == EnumRetentionType.Sound)
                    {
                        return 10;
                    }

                    var blockMaterial = Api.World.GetBlock(BlockIds[0])?.BlockMaterial;
                    if (blockMaterial is EnumBlockMaterial.Ore or EnumBlockMaterial.Stone or EnumBlockMaterial.Soil
                        or EnumBlockMaterial.Ceramic)
                    {
                        return -1;
                    }

                    return 1;
                }
            }
            
            return 0;
        }

        /// <summary>
        /// Uses the higher of the chiseled layer's absorption and the top material's absorption. An
        /// item as the top material counts as 99.
        /// </summary>
        public void UpdateLightAbsorption()
        {
            int oldLightAbsorption = LightAbsorption;
            int collectedLightAbsorption = 0;
            int chiseledLightAbsorption = 0;

            if (VoxelCuboids.Count > 0)
            {
                chiseledLightAbsorption = base.GetLightAbsorption();
            }
            
            var materials = Materials.ToList();
            
            if (materials.Count > 0)
            {
                // Only the last material set decides, since it is taken to be the outermost layer.
                if (materials.Last().Primary.Class == EnumItemClass.Block)
                {
                    collectedLightAbsorption = materials.Last().Primary.Block.LightAbsorption;
                }
                else
                {
                    collectedLightAbsorption = 99;
                }
            }

            LightAbsorption = Math.Max(collectedLightAbsorption, chiseledLightAbsorption);
            
            // The world's light data is only told to update when the value actually changed.
            if(oldLightAbsorption != LightAbsorption)
            {
                Api?.World.BlockAccessor.MarkAbsorptionChanged(oldLightAbsorption, LightAbsorption, Pos);
            }
        }

        /// <summary>
        /// Checks sources in order: the roof variant when materials exist, then the frame variant,
        /// then Wood.
        /// </summary>
        public EnumBlockMaterial GetBlockMaterial()
        {
            if (Materials.ToList().Count > 0)
            {
                if (RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out var variantMaterial))
                {
                    return variantMaterial.BlockMaterial;
                }
            }
            if (Frame is not null)
            {
                if (RoofBlock.Frames.TryGetValue(_frameVariant, out var frameMaterial))
                {
                    return frameMaterial.BlockMaterial;
                }
            }
            
            return EnumBlockMaterial.Wood;
        }

        /// <summary>
        /// Same lookup order as GetBlockMaterial; an empty BlockSounds is the last resort.
        /// </summary>
        public BlockSounds GetRoofSounds()
        {
            if (Materials.ToList().Count > 0)
            {
                if (RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out var material))
                {
                    return material.Sounds;
                }
            }
            if (Frame is not null)
            {
                if (RoofBlock.Frames.TryGetValue(_frameVariant, out var frameMaterial))
                {
                    return frameMaterial.Sounds;
                }
            }
            
            return new BlockSounds();
        }

        /// <summary>
        /// Materials win over the frame; the frame source is only tried when there are no
        /// materials. Null means no variant entry matched.
        /// </summary>
        public ITexPositionSource GenerateBlockTextureSource()
        {
            var tmp = Materials.ToList();
            if (tmp.Count > 0)
            {
                if (_roofVariant is not null
                    && RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out var variant)
                    && variant is not null)
                {
                    return new MaterialsTextureSource(Api as ICoreClientAPI, tmp, variant, Pos);
                }
            } else if (Frame is not null)
            {
                if (RoofBlock.Frames.TryGetValue(_frameVariant, out var frameMaterial) && frameMaterial is not null)
                {
                    return new FrameTextureSource(Api as ICoreClientAPI, Frame, frameMaterial);
                }
            }

            return null;
        }
        
        /// <summary>
        /// Looks up every texture name listed under the variant's by-material and from-material
        /// tables. The lookups are done only for the indexer's own effect; the returned positions
        /// are discarded.
        /// </summary>
        private void CollectByTypeTextures(ICoreClientAPI capi)
        {
            var tmp = Materials.ToList();
            if (tmp.Count <= 0) return;
            if (!RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out var material))
                return;
            if (material.TexturesByMaterial is null && material.TexturesFromMaterial is null) return;
            // This source is built with the two extra flags that the plain texture source in
            // GenerateBlockTextureSource does not pass, one of them the current SnowCovered value.
            ITexPositionSource tmpTextureSource = new MaterialsTextureSource(capi, tmp, material, Pos, true, SnowCovered);

            if (material.TexturesByMaterial is not null)
            {
                foreach (string textureName in material?.TexturesByMaterial?.Keys)
                {
                    _ = tmpTextureSource[textureName];
                }
            }

            if (material.TexturesFromMaterial is not null)
            {
                foreach (string textureName in material?.TexturesFromMaterial?.Keys)
                {
                    _ = tmpTextureSource[textureName];
                }
            }
        }

        /// <summary>
        /// "None" is the key used when there are no materials; otherwise the key is derived from
        /// the read-only material list.
        /// </summary>
        private void UpdateRoofVariant()
        {
            if (MaterialsReadOnly.Count == 0)
            {
                _roofVariant = "None";
            }
            else
            {
                _roofVariant = RoofBlock.RoofVariant(MaterialsReadOnly);
            }
        }
        
        private void UpdateFrameVariant()
        {
            if (Frame is null)
            {
                _frameVariant = "None";
            }
            else
            {
                _frameVariant = RoofBlock.FrameVariant(Frame);
            }
        }
        
        public void ClearMeshData()
        {
            // The lock is held so that disposing and nulling the three meshes is one step for any
            // other code that takes _meshLock.
            lock (_meshLock)
            {
                RoofMesh?.Dispose();
                FenceConnectMesh?.Dispose();
                PlantMesh?.Dispose();
                RoofMesh = null;
                FenceConnectMesh = null;
                PlantMesh = null;
            }
        }

        /// <summary>
        /// Bamboo fences count only in their "empty" type. Wattle counts when empty or connected in
        /// a single direction. Any other BlockFence counts in every variant.
        /// </summary>
        public bool IsAboveFence()
        {
            if (Api is null)
                return false;
            Block block = Api?.World.BlockAccessor.GetBlockBelow(Pos, 1);
            if (block is BlockFence)
            {
                if (block.FirstCodePart() == "fencebamboo")
                {
                    return block.Variant["type"] == "empty";
                } else if (block.FirstCodePart() == "wattle")
                {
                    return (block.Variant["type"] == "empty" || block.Variant["type"] == "n" ||
                            block.Variant["type"] == "s" || block.Variant["type"] == "e" ||
                            block.Variant["type"] == "w");
                }
                return true;
            }
            return false;
            
        }

        /// <summary>
        /// Returns the block below when it is any kind of fence, otherwise null.
        /// </summary>
        private Block GetFenceBlock()
        {
            if (Api is null)
                return null;
            Block block = Api?.World.BlockAccessor.GetBlockBelow(Pos, 1);
            if (block is BlockFence)
            {
                return block;
            }
            return null;
        }

        /// <summary>
        /// Slope numbers start at 1, so slope 1 reads entry 0. The snow level selects a snow shape
        /// only if enough snow shapes exist; for example snow 3 with two MainSnow entries falls to
        /// entry 1. Loaded shapes are cached in RoofBlock.RoofShapes by asset location.
        /// </summary>
        public static Shape GetOrCreateRoofShape(ICoreClientAPI capi, AutoRoofVariant variant,
            AutoSlopeInfo info, bool splitSections, int snow)
        {
            AssetLocation shapeLocation;
            if (splitSections)
            {
                if (snow >= 3 && variant.Shape.Slopes[info.Slope - 1].MainSnow.Length > 2)
                {
                    shapeLocation = variant.Shape.Slopes[info.Slope - 1].SectionsSnow[2];
                } else if (snow >= 2 && variant.Shape.Slopes[info.Slope - 1].MainSnow.Length > 1)
                {
                    shapeLocation = variant.Shape.Slopes[info.Slope - 1].SectionsSnow[1];
                } else if (snow >= 1 && variant.Shape.Slopes[info.Slope - 1].MainSnow.Length > 0)
                {
                    shapeLocation = variant.Shape.Slopes[info.Slope - 1].SectionsSnow[0];
                }
                else
                {
                    shapeLocation = variant.Shape.Slopes[info.Slope - 1].Sections;
                }
            }
            else
            {
                if (snow >= 3 && variant.Shape.Slopes[info.Slope - 1].MainSnow.Length > 2)
                {
                    shapeLocation = variant.Shape.Slopes[info.Slope - 1].MainSnow[2];
                } else if (snow >= 2 && variant.Shape.Slopes[info.Slope - 1].MainSnow.Length > 1)
                {
                    shapeLocation = variant.Shape.Slopes[info.Slope - 1].MainSnow[1];
                } else if (snow >= 1 && variant.Shape.Slopes[info.Slope - 1].MainSnow.Length > 0)
                {
                    shapeLocation = variant.Shape.Slopes[info.Slope - 1].MainSnow[0];
                }
                else
                {
                    shapeLocation = variant.Shape.Slopes[info.Slope - 1].Main;
                }
            }

            if (!RoofBlock.RoofShapes.TryGetValue(shapeLocation, out Shape shape))
            {
                shape = (capi as ICoreAPI)?.Assets.TryGet(shapeLocation)?.ToObject<Shape>();
                RoofBlock.RoofShapes[shapeLocation] = shape;
            }
            return shape;

        }

        /// <summary>
        /// Lays copies of preset meshes end to end along the segment from start to end, in steps of
        /// one block. Each piece is rotated to face the segment and stretched along X to fit.
        /// </summary>
        public static MeshData generateMesh(Vec3f start, Vec3f end, BlockFacing facing,
            MeshData[] origMeshes, float yOffset, float rotation = 0f)
        {
            MeshData finalMesh =
                new MeshData(4, 6).WithRenderpasses().WithXyzFaces().WithColorMaps();

            float[] matrix = new float[16];

            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double dz = end.Z - start.Z;
            double distance = Math.Sqrt(dz * dz + dy * dy + dx * dx);
            double distance2 = Math.Sqrt(dz * dz + dx * dx);

            // Dividing by at least 1 means dir is a unit vector for segments of length 1 or more;
            // shorter segments keep their raw delta.
            double invDist = 1 / Math.Max(1, distance);

            Vec3f dir = new Vec3f((float)(dx * invDist), (float)(dy * invDist), (float)(dz * invDist));
            
            float yaw = (float)Math.Atan2(-dx, -dz) + GameMath.PIHALF;
            float pitch = (float)Math.Atan2(distance2, -dy) + GameMath.PIHALF;

            // sin·cos is at most 0.5, so adddist is at most 4/16 · 0.5 = 0.125. The line is
            // lengthened by that amount, and the loop starts that far before start.
            float xdistAbs = Math.Abs((float)(Math.Sin(yaw) * Math.Cos(yaw)));
            float ydistAbs = Math.Abs((float)(Math.Sin(pitch) * Math.Cos(pitch)));
            float maxDistAbs = Math.Max(xdistAbs, ydistAbs);

            float adddist = 1f / 16f * maxDistAbs * 4;
            float sectionSpan = 1f / 16f;

            distance += adddist;

            for (float section = -adddist; section < distance; section++)
            {
                // The last piece covers whatever remains, up to one block; slivers under 0.01 are
                // skipped.
                double currentSpan = Math.Min(1, distance - section);
                if (currentSpan < 0.01) continue;

                Vec3f pos = start + section * dir;

                // With several meshes and a line shorter than 1.125, a single piece spans the
                // whole length. The extra increment ends the loop after it.
                if (origMeshes.Length > 1 && distance < 1.0 + sectionSpan * 2)
                {
                    currentSpan = distance;
                    section++;
                }
                // Chooses a mesh by span. With four meshes, a span of 1 gives round(0.75·4) = 3
                // and scale 1. A span of 0.5 gives index 1 and scale 0.5, so scaleFrom1 = 1 and
                // the piece isn't stretched.
                int index = GameMath.Clamp((int)Math.Round((currentSpan - 0.25) * (origMeshes.Length)), 0, origMeshes.Length - 1);
                float scale = (index + 1) / 4f;
                float scaleFrom1 = origMeshes.Length == 1 ? (float)currentSpan : (float)currentSpan / scale;

                // Transforms apply to the vertices in reverse order. The mesh is shifted by (-1,
                // yOffset, -0.5), stretched along X, rolled by the optional degrees, pitched,
                // yawed and finally moved to the piece's start.
                Mat4f.Identity(matrix);
                Mat4f.Translate(matrix, matrix, pos.X, pos.Y, pos.Z);
                Mat4f.RotateY(matrix, matrix, yaw);
                Mat4f.RotateZ(matrix, matrix, pitch);
                if (rotation != 0f)
                {
                    Mat4f.RotateX(matrix, matrix, rotation * GameMath.DEG2RAD);
                }
                Mat4f.Scale(matrix, matrix, new float[] { scaleFrom1, 1f, 1f });
                Mat4f.Translate(matrix, matrix, -1, yOffset, -0.5f);

                // A clone is transformed so the source meshes stay unchanged for later pieces; the
                // clone is disposed once it has been appended.
                MeshData tmp = origMeshes[index].Clone();
                tmp.MatrixTransform(matrix);
                finalMesh.AddMeshData(tmp);
                tmp.Dispose();
            }

            return finalMesh;
        }
    }
}
