/*
 * Implements the player interactions and box geometry of a roofing block entity built on the
 * chisel block entity. A roof item held in the main hand adds the next material layer: every
 * offhand and inventory requirement is checked first, items are consumed only after all checks
 * pass, and then collision boxes, selection boxes and light absorption are rebuilt. Plants, wrench
 * rotation of chiseled fill and hammer locking are smaller state changes. The box builders read
 * the shared slope state (Info, RoofType, RoofCornerType, RidgeInfo, RidgeConnectInfo and the eave
 * variants), and HasSlopeSupport and MaximumSlope reduce ridge data to a slope range in the same
 * way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace VSRoofing
{
    public partial class AutoRoofEntity : BlockEntityChisel, IRotatable
    {
        /// <summary>
        /// Returns true only when a material layer was actually added. Every failing check returns
        /// false before any item is removed, so a rejected click leaves the inventory untouched. On
        /// the client each failure also shows an in-game error.
        /// </summary>
        public Boolean OnCollectibleInteraction(IPlayer byPlayer, CollectibleObject collectible)
        {
            // The string "none" marks a collectible that is not a roof recipe; that case skips
            // everything and returns false at the end.
            var variant = CollectibleRecipeIdentifier(collectible);
            if (variant != "none")
            {
                var materialsList = MaterialsReadOnly.ToList();

                var roof = RoofBlock.AutoRoofVariants[variant];
                // The number of layers already placed is used as the index, so each click asks for
                // the material of the next layer. For example, with two layers present,
                // roof.Materials[2] supplies the requirements.
                var material = roof.Materials[materialsList.Count];

                // When the variant needs an offhand item, an empty offhand fails here. The
                // matching loop below can then read the offhand stack without a null check.
                if (roof.Offhand != null)
                {
                    if (byPlayer.InventoryManager.OffhandHotbarSlot?.Itemstack == null)
                    {
                        // No offhand material
                        (Api as ICoreClientAPI)?.TriggerIngameError(this, "missing-item", Lang.Get("vsroofing:missing-item"));
                        return false;
                    }
                }

                // check offhand item
                bool foundOffhand = false;
                // Any one of the wildcard codes may match the offhand item. The quantity is
                // checked only for the first code that matches, and a quantity of zero or less
                // means the item only has to be present.
                if (roof.Offhand != null)
                {
                    var availOffhandCodes = roof.Offhand.Code;
                    foreach (var offhandCode in availOffhandCodes)
                    {
                        foundOffhand = WildcardUtil.Match(offhandCode, byPlayer.InventoryManager.OffhandHotbarSlot.Itemstack.Collectible.Code);
                        if (foundOffhand)
                        {
                            var qty = roof.Offhand.Quantity;

                            if (qty > 0 && byPlayer.InventoryManager.OffhandHotbarSlot.Itemstack.StackSize < qty)
                            {
                                (Api as ICoreClientAPI)?.TriggerIngameError(this, "missing-item", Lang.Get("vsroofing:missing-item-quantity"));
                                return false;
                            }
                            break;
                        }
                    }

                    if (!foundOffhand)
                    {
                        (Api as ICoreClientAPI)?.TriggerIngameError(this, "wrong-item", Lang.Get("vsroofing:wrong-item"));
                        return false;
                    }
                }

                // check main setup item
                if (byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.StackSize < material.Primary.Quantity)
                {
                    (Api as ICoreClientAPI)?.TriggerIngameError(this, "missing-material", Lang.Get("vsroofing:missing-material"));
                    return false;
                }

                // rest of material list, are we missing anything?
                AutoRoofMaterialCollection materialCollection = new();
                // The primary stack is built from the clicked collectible and the required
                // quantity, not taken from the slot. It is what AddMaterial stores and what
                // CheckSlopeSupport later drops.
                materialCollection.Primary = new ItemStack(collectible, material.Primary.Quantity);
                materialCollection.Additional = [];

                // Slots are recorded together with their quantities so that removal can wait until
                // every requirement has been found.
                List<(ItemSlot slot, int quantity)> slots = [];
                foreach (var mat in material.Additional)
                {
                    var foundMaterial = false;
                    // The callback returns false once it records a matching slot with enough
                    // items, which ends the walk at the first match for this requirement.
                    byPlayer.Entity.WalkInventory((slot) =>
                    {
                        if (slot.Empty) return true;

                        var availMaterialCodes = mat.Code;
                        foreach (var mSlot in availMaterialCodes)
                        {
                            foundMaterial = WildcardUtil.Match(mSlot, slot.Itemstack.Collectible.Code);
                            if (foundMaterial) break;
                        }

                        // A slot whose item matches but holds fewer than mat.Quantity items does
                        // not count, and the walk moves on to the next slot.
                        if (foundMaterial && slot.Itemstack.StackSize >= mat.Quantity)
                        {
                            slots.Add((slot, mat.Quantity));
                            ItemStack itemStack = new(slot.Itemstack.Collectible, mat.Quantity);
                            materialCollection.Additional.Add(itemStack);
                            foundMaterial = true;
                            return false;
                        }
                        // The flag is reset for each slot that does not qualify, so after the walk
                        // it is true only if the accepted slot ended the walk.
                        foundMaterial = false;
                        return true;
                    });

                    if (!foundMaterial)
                    {
                        // Missing a material
                        (Api as ICoreClientAPI)?.TriggerIngameError(this, "missing-material", Lang.Get("vsroofing:missing-material"));
                        return false;
                    }
                }

                // Slope support is checked only after all materials are found, so an unsuitable
                // frame reports invalid-frame and nothing is consumed.
                if (HasSlopeSupport(variant))
                {
                    // Items are consumed only in Survival mode. In other game modes the layer is
                    // added for free.
                    if (byPlayer != null && byPlayer.WorldData.CurrentGameMode == EnumGameMode.Survival)
                    {
                        // The amount taken from the hand is the primary requirement quantity,
                        // which matches the stack size set on materialCollection.Primary.
                        byPlayer.InventoryManager.ActiveHotbarSlot?.TakeOut(materialCollection.Primary.StackSize);
                        byPlayer.InventoryManager.ActiveHotbarSlot?.MarkDirty();

                        foreach (var slotAndQuantity in slots)
                        {
                            var slot = slotAndQuantity.slot;
                            var qty = slotAndQuantity.quantity;

                            slot.TakeOut(qty);
                            slot.MarkDirty();
                        }

                        // The offhand item is consumed only when the variant gives it a positive
                        // quantity. With a quantity of zero it acts as a tool that must be held
                        // but is never used up.
                        if (roof.Offhand?.Quantity > 0)
                        {
                            byPlayer.InventoryManager.OffhandHotbarSlot?.TakeOut(roof.Offhand.Quantity);
                            byPlayer.InventoryManager.OffhandHotbarSlot.MarkDirty();
                        }
                    }

                    // place sound
                    if (RoofBlock.AutoRoofVariants[variant].Sounds?.Place is not null)
                        Api.World.PlaySoundAt(RoofBlock.AutoRoofVariants[variant].Sounds?.Place, this.Pos, -0.5, null, 1f);

                    // The count must be read before AddMaterial runs. Snow is reset only when the
                    // first layer goes onto a bare frame.
                    var snowInit = materialsList.Count == 0;
                    AddMaterial(materialCollection);
                    if (snowInit)
                    {
                        SnowCovered = 0;
                    }

                    // Collision boxes are rebuilt on both sides because the fall-through frame
                    // boxes depend on whether any materials exist. Selection boxes and the cached
                    // mesh are rebuilt only on the client.
                    GenerateCollisionBoxes();
                    if (Api.Side == EnumAppSide.Client)
                    {
                        GenerateSelectionBoxes();
                        ClearMeshData();
                    }

                    UpdateLightAbsorption();
                    this.MarkDirty(true, byPlayer);
                    return true;
                }
                else
                {
                    (Api as ICoreClientAPI)?.TriggerIngameError(this, "invalid-frame", Lang.Get("vsroofing:invalid-frame"));
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// A plant can be set only once, and only on a roof whose variant string contains "sod".
        /// One item is taken from the active hotbar slot and stored as the plant.
        /// </summary>
        public bool OnPlantInteraction(IPlayer byPlayer, BlockPlant plant)
        {
            if (Plant != null)
            {
                return false;
            }

            if (!_roofVariant.Contains("sod"))
            {
                return false;
            }

            // Plant receives whatever TakeOut returns for one item from the active slot.
            Plant = byPlayer.InventoryManager.ActiveHotbarSlot?.TakeOut(1);
            byPlayer.InventoryManager.ActiveHotbarSlot?.MarkDirty();
            this.MarkDirty(true, byPlayer);
            return true;
        }

        /// <summary>
        /// Rotates every chiseled fill block one step through OrientationStates. It does nothing
        /// unless voxel cuboids exist, and it returns true only if at least one block id changed.
        /// </summary>
        public bool OnWrenchInteraction(IPlayer byPlayer)
        {
            if(VoxelCuboids.Count > 0)
            {
                var any = false;
                for (var i = 0; i < BlockIds.Length; i++)
                {
                    var useRotation = false;
                    var variant = Api.World.BlockAccessor.GetBlock(BlockIds[i]);
                    // Blocks without an "orientation" variant fall back to "rotation", and the
                    // same variant key is used later to build the new code.
                    var state = variant.Variant["orientation"];
                    if(state == null)
                    {
                        state = variant.Variant["rotation"];
                        useRotation = true;
                    }

                    if(state != null)
                    {
                        // A state that is not in OrientationStates is left unchanged. Otherwise
                        // the index advances and wraps around; for example, with four states,
                        // index 3 becomes 0.
                        var which = OrientationStates.IndexOf(state);
                        if(which >= 0)
                        {
                            which++;
                            if(which >= OrientationStates.Length)
                            {
                                which = 0;
                            }

                            var code = variant.CodeWithVariant(useRotation ? "rotation" : "orientation", OrientationStates[which]);
                            var newBlock = Api.World.BlockAccessor.GetBlock(code);
                            // If no block is registered for the rotated code, that entry keeps its
                            // old id and does not count as a change.
                            if(newBlock != null)
                            {
                                BlockIds[i] = newBlock.Id;
                                any = true;
                            }
                        }
                    }
                }

                if(any)
                {
                    MarkDirty(true, byPlayer);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Toggles HardLocked on each hammer use and always reports the interaction as handled. The
        /// block is marked dirty without asking the client to redraw.
        /// </summary>
        public bool OnHammerInteraction(IPlayer byPlayer)
        {
            HardLocked = !HardLocked;
            MarkDirty(false, null);
            return true;
        }

        /// <summary>
        /// Removes all layers when the current variant no longer fits the slope. It returns true
        /// only in that case, and an entity with no materials always returns false.
        /// </summary>
        bool CheckSlopeSupport()
        {
            // check existing materials if we have support
            if (Materials.Count() > 0 && !HasSlopeSupport(_roofVariant))
            {
                // Only the server spawns the dropped items, so they are not duplicated on the
                // client. Both sides still clear their materials and plant below.
                if (Api?.Side == EnumAppSide.Server)
                {
                    foreach (var mat in Materials)
                    {
                        // Each layer drops its primary stack and any additional stacks at the
                        // block's position, so the items used to build it come back.
                        Api.World.SpawnItemEntity(mat.Primary, Pos.ToVec3d(), null);

                        if (mat.Additional != null)
                        {
                            foreach (var additionalMat in mat.Additional)
                            {
                                Api.World.SpawnItemEntity(additionalMat, Pos.ToVec3d(), null);
                            }
                        }
                    }

                    if (Plant != null)
                    {
                        Api.World.SpawnItemEntity(Plant, Pos.ToVec3d(), null);
                    }
                }

                // The clear happens on both sides, but only the server marks the block dirty so
                // the change is sent to clients.
                ClearMaterials();
                Plant = null;
                if (Api.Side == EnumAppSide.Server)
                {
                    MarkDirty(false, null);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns whether the variant's SlopeMin to SlopeMax range covers the slope or slopes this
        /// block must carry.
        /// </summary>
        public bool HasSlopeSupport(string variant)
        {
            if (variant == "None") return false;

            // Roofs and eaves have a single slope. For example, SlopeMin 1 and SlopeMax 3 accept
            // Info.Slope 2 and reject 4.
            if(RoofType == AutoRoofType.Roof || RoofType == AutoRoofType.Eave)
            {
                return RoofBlock.AutoRoofVariants[variant].SlopeMax >= Info.Slope &&
                    RoofBlock.AutoRoofVariants[variant].SlopeMin <= Info.Slope; 
            }
            else
            {
                // A ridge with no neighbour data is treated as having Info on the two sides
                // perpendicular to its own side. The same fallback is used by
                // CreateSelectionBoxesFromInfo and MaximumSlope.
                AutoSlopeInfo?[] checkLevels = EmptyRidge() ?
                    new AutoSlopeInfo?[] 
                {
                    null,
                    null,
                    null,
                    null,
                }
                : this.RidgeInfo;

                if(EmptyRidge())
                {
                    checkLevels[BlockFacing.FromCode(this.Block.Variant["side"]).GetCW().Index] = Info;
                    checkLevels[BlockFacing.FromCode(this.Block.Variant["side"]).GetCCW().Index] = Info;
                }

                // min starts at 5 and max at 0, so any real slope tightens both bounds. For
                // example, side slopes 2 and 4 give min 2 and max 4.
                var max = 0;
                var min = 5; 
                foreach(var info in checkLevels)
                {
                    if(info == null) 
                        continue;
                    max = Math.Max(max, info.Value.Slope);
                    min = Math.Min(min, info.Value.Slope);
                }
                // Slopes from ridge connections widen the same range. When EmptyRidge is true, all
                // of these pairs are null and this loop adds nothing.
                foreach (var connectInfos in RidgeConnectInfo)
                {
                    if(connectInfos.i1 == null && connectInfos.i2 == null) continue;

                    if(connectInfos.i1 != null)
                    {
                        AutoSlopeInfo info = connectInfos.i1.Value;
                        max = Math.Max(max, info.Slope);
                        min = Math.Min(min, info.Slope);
                    }
                    if(connectInfos.i2 != null)
                    {
                        AutoSlopeInfo info = connectInfos.i2.Value;
                        max = Math.Max(max, info.Slope);
                        min = Math.Min(min, info.Slope);
                    }
                }

                // A ridge needs one variant that covers the whole collected range. With min 2 and
                // max 4, SlopeMin must be at most 2 and SlopeMax at least 4.
                return RoofBlock.AutoRoofVariants[variant].SlopeMax >= max &&
                    RoofBlock.AutoRoofVariants[variant].SlopeMin <= min; 
            }
        }

        /// <summary>
        /// Decides whether a block may be used as chisel fill. An explicit canChisel attribute
        /// decides the result either way; otherwise the block must be a cube-shaped, non-decor
        /// block that is not already a chisel block.
        /// </summary>
        bool IsValidFillMaterial(Block block)
        {
            // A missing attribute gives false for both values, so the block falls through to the
            // shape checks.
            var hasCanChisel = block.Attributes?["canChisel"].Exists ?? false;
            var canChisel = block.Attributes?["canChisel"].AsBool(false) ?? false;
            if (canChisel) return true;
            if (hasCanChisel && !canChisel) return false;

            if (block is BlockChisel) return false;
            // Blocks that do not use the cube draw type still pass if their shape is the basic
            // cube model.
            if (block.DrawType != EnumDrawType.Cube)
            {
                if (block.Shape?.Base.Path != "block/basic/cube")
                    return false;
            }

            if (block.HasBehavior<BlockBehaviorDecor>()) return false;

            return true;
        }

        /// <summary>
        /// Builds selection boxes in block-local 0 to 1 units. Each box is laid out for an
        /// unrotated block and then turned about the block centre by the rotation for its side.
        /// </summary>
        public Cuboidf[] CreateSelectionBoxesFromInfo()
        {
            List<Cuboidf> boxes = new();

            switch(RoofType)
            {
                case AutoRoofType.Roof:
                case AutoRoofType.Eave:
                    {
                        // Flat and outer corners share one layout. An outer corner adds a second,
                        // mirrored box rotated toward the corner direction.
                        if(RoofCornerType == AutoSlopeCornerType.Flat
                            || RoofCornerType == AutoSlopeCornerType.Outer
                        ){
                            // Shallow slopes narrow the width and steep slopes narrow the height:
                            // slope 1 gives width 1/3 and height 1, slope 3 gives 1 and 1, and
                            // slope 5 gives 1 and 1/3.
                            var width = 1f / Math.Max(4 - Info.Slope, 1);
                            var height = 1f / Math.Max(Info.Slope - 2, 1);

                            var halfWidth = width / 2;
                            var halfHeight = height / 2;
                            // A Roof builds two half-size steps, at i = 0 and i = 1, each offset
                            // by half the width and height. An Eave builds only the upper step, i
                            // = 1.
                            for(var i = RoofType == AutoRoofType.Roof ? 0 : 1; i < 2; i++)
                            {
                                var offset = halfWidth * i;
                                var depthOffset = halfHeight * i;

                                // For slopes below 3 the placement offsets along the height, and
                                // for slopes above 3 along the depth. Slope 3 uses no offset, and
                                // the table row is slope - 1 or 5 - slope respectively.
                                var heightOffset = Info.Slope < 3 ? HEIGHT_DEPTH_OFFSET[Info.Slope - 1, (int)Info.Placement] : 0;
                                var depthLevelOffset = Info.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - Info.Slope, (int)Info.Placement] : 0;

                                var x1 = depthOffset + depthLevelOffset * height;
                                var x2 = offset + heightOffset * width;

                                // The eave variant sets the side extent: Default spans 0 to 1,
                                // Left spans 0 to 0.5, and the other variant spans from 1 to 0.5.
                                float z1 = SideEaveVariant == EaveVariant.Default ? 0 :
                                    SideEaveVariant == EaveVariant.Left ? 0 : 1;

                                var x1e = depthOffset + halfHeight + depthLevelOffset * height;
                                var x2e = offset + halfWidth + heightOffset * width;

                                var z1e = SideEaveVariant == EaveVariant.Default ? 1 : 0.5f;

                                // On an outer corner the side extent is tied to the depth start
                                // x1. It runs from x1 when the corner direction is clockwise of
                                // the block's side, and otherwise from 1 - x1 to 0.
                                if(RoofCornerType == AutoSlopeCornerType.Outer)
                                {
                                    if(BlockFacing.FromCode(this.Block.Variant["side"]).GetCW() == 
                                       BlockFacing.FromCode(CornerInfo?.Direction))
                                    {
                                        z1 = x1;
                                    }
                                    else
                                    {
                                        z1 = 1 - x1;
                                        z1e = 0;
                                    }
                                }

                                boxes.Add(
                                    new Cuboidf(
                                        // depth
                                        x1, 
                                        // height
                                        x2, 
                                        // side
                                        z1, 
                                        // depth end
                                        x1e, 
                                        // height end
                                        x2e, 
                                        // side end
                                        z1e
                                    )
                                    .RotatedCopy(
                                        0, 
                                        RoofBlock.GetBaseRotation(Block.Variant["side"]), 
                                        0, 
                                        new Vec3d(0.5, 0.5, 0.5)
                                    )
                                );

                                // The second box uses the mirrored side extent, 1 - z1 to 1 - z1e,
                                // and is rotated by the corner direction instead of the block's
                                // side.
                                if(RoofCornerType == AutoSlopeCornerType.Outer)
                                {
                                    z1 = 1 - z1;
                                    z1e = 1 - z1e;

                                    boxes.Add(
                                        new Cuboidf(
                                            // depth
                                            x1, 
                                            // height
                                            x2, 
                                            // side
                                            z1, 
                                            // depth end
                                            x1e, 
                                            // height end
                                            x2e, 
                                            // side end
                                            z1e
                                        )
                                        .RotatedCopy(
                                            0, 
                                            RoofBlock.GetBaseRotation(CornerInfo?.Direction), 
                                            0, 
                                            new Vec3d(0.5, 0.5, 0.5)
                                        )
                                    );
                                }
                            }
                        }
                        else if(RoofCornerType == AutoSlopeCornerType.Inner)
                        {
                            // An inner corner requires CornerInfo to be set. The corner side has
                            // its own slope, so a second set of widths, heights and offsets is
                            // computed from cornerInfo.
                            var cornerInfo = CornerInfo.Value;
                            var isCCW = BlockFacing.FromCode(Block.Variant["side"]).GetCCW() ==
                                BlockFacing.FromCode(CornerInfo?.Direction);
 
                            var width = 1f / Math.Max(4 - Info.Slope, 1);
                            var height = 1f / Math.Max(Info.Slope - 2, 1);

                            var halfWidth = width / 2;
                            var halfHeight = height / 2;

                            var swidth = 1f / Math.Max(4 - cornerInfo.Slope, 1);
                            var sheight = 1f / Math.Max(cornerInfo.Slope - 2, 1);

                            var shalfWidth = swidth / 2;
                            var shalfHeight = sheight / 2;
                            for(var i = RoofType == AutoRoofType.Roof ? 0 : 1; i < 2; i++)
                            {
                                var offset = halfWidth * i;
                                var depthOffset = halfHeight * i;

                                var heightOffset = Info.Slope < 3 ? HEIGHT_DEPTH_OFFSET[Info.Slope - 1, (int)Info.Placement] : 0;
                                var depthLevelOffset = Info.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - Info.Slope, (int)Info.Placement] : 0;

                                var soffset = shalfWidth * i;
                                var sdepthOffset = shalfHeight * i;

                                var sheightOffset = cornerInfo.Slope < 3 ? HEIGHT_DEPTH_OFFSET[cornerInfo.Slope - 1, (int)cornerInfo.Placement] : 0;
                                var sdepthLevelOffset = cornerInfo.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - cornerInfo.Slope, (int)cornerInfo.Placement] : 0;

                                var x1 = depthOffset + depthLevelOffset * height;
                                var x2 = offset + heightOffset * width;

                                // The main box's side extent stops at the depth end of the corner
                                // slope, taken from the far edge when the corner is
                                // counter-clockwise, so it stops where the corner face begins.
                                float z1 = isCCW ? 1 - (sdepthOffset + shalfHeight + sdepthLevelOffset * sheight) : 0;

                                float x1e = depthOffset + halfHeight + depthLevelOffset * height;
                                float x2e = offset + halfWidth + heightOffset * width;

                                float z1e = isCCW ? 1 : sdepthOffset + shalfHeight + sdepthLevelOffset * sheight;

                                boxes.Add(
                                    new Cuboidf(
                                        // depth
                                        x1, 
                                        // height
                                        x2, 
                                        // side
                                        z1, 
                                        // depth end
                                        x1e, 
                                        // height end
                                        x2e, 
                                        // side end
                                        z1e
                                    )
                                    .RotatedCopy(
                                        0, 
                                        RoofBlock.GetBaseRotation(Block.Variant["side"]), 
                                        0, 
                                        new Vec3d(0.5, 0.5, 0.5)
                                    )
                                );

                                // The second box uses the corner slope's own depth and height, and
                                // its side extent is bounded by the main slope's depth end in the
                                // mirrored way.
                                x1 = sdepthOffset + sdepthLevelOffset * sheight;
                                x2 = soffset + sheightOffset * swidth;

                                var z1e2 = !isCCW ? 1 : depthOffset + halfHeight + depthLevelOffset * height;

                                z1 = !isCCW ? 1 - (depthOffset + halfHeight + depthLevelOffset * height) : 0;

                                x1e = sdepthOffset + shalfHeight + sdepthLevelOffset * sheight;
                                x2e = soffset + shalfWidth + sheightOffset * swidth;

                                boxes.Add(
                                    new Cuboidf(
                                        // depth
                                        x1, 
                                        // height
                                        x2, 
                                        // side
                                        z1, 
                                        // depth end
                                        x1e, 
                                        // height end
                                        x2e, 
                                        // side end
                                        z1e2
                                    )
                                    .RotatedCopy(
                                        0, 
                                        RoofBlock.GetBaseRotation(cornerInfo.Direction), 
                                        0, 
                                        new Vec3d(0.5, 0.5, 0.5)
                                    )
                                );
                            }
                        }
                        else if (RoofCornerType == AutoSlopeCornerType.InnerRidge)
                        {
                            // An inner ridge corner is selected as a full cube.
                            boxes.Add(new Cuboidf(0, 0, 0, 1, 1, 1));
                        }
                    }
                    break;

                // A ridge produces one unrotated box. Its height range is the union over all four
                // sides, and Left or Right eave variants pull individual horizontal faces in to
                // 0.5.
                case AutoRoofType.Ridge:
                    {
                        var minHeightOffset = 1f;
                        var minDepthOffset = 1f;
                        var maxSideOffset = 0f;
                        var minSideOffset = 0f;
                        var maxHeightEnd = 0f;
                        var maxDepthEnd = 1f;

                        AutoSlopeInfo?[] ridgeInfos = EmptyRidge() ? 
                            new AutoSlopeInfo?[] 
                                {
                                    null,
                                    null,
                                    null,
                                    null,
                                }
                            : this.RidgeInfo;

                        if(EmptyRidge())
                        {
                            ridgeInfos[BlockFacing.FromCode(this.Block.Variant["side"]).GetCW().Index] = Info;
                            ridgeInfos[BlockFacing.FromCode(this.Block.Variant["side"]).GetCCW().Index] = Info;
                        }

                        for(var i = 0; i < 4; i++)
                        {
                            var slope = ridgeInfos[i];
                            var connectInfos = RidgeConnectInfo[i];

                            // A side without ridge info borrows the slope and placement of its
                            // connection, preferring i1 over i2.
                            var connectInfo = connectInfos.i1 ?? connectInfos.i2;
                            var rSlope = slope ?? (connectInfo == null ? null :
                                new AutoSlopeInfo()
                                {
                                    Slope = connectInfo.Value.Slope,
                                    Placement = connectInfo.Value.Placement
                                });
                            if(rSlope != null)
                            {
                                var info = rSlope.Value;

                                // The width is halved for slopes up to 3 and for slope 5 in the
                                // middle placement. For example, slope 3 gives width 1/2 and no
                                // offset, so the box spans height 0 to 0.5, while slope 4 spans 0
                                // to 1.
                                var width = 1f / Math.Max(4 - info.Slope, 1);
                                
                                var heightOffset = info.Slope < 3 ? HEIGHT_DEPTH_OFFSET[info.Slope - 1, (int)info.Placement] * 2 : 0f;

                                if(info.Slope <= 3) width /= 2;
                                else if(info.Slope == 5 && info.Placement == AutoSlopePlacement.Middle) width /= 2;

                                // The table offset is doubled, so it moves the box in whole
                                // widths. minHeightOffset starts at 1 and maxHeightEnd at 0, so
                                // the first side found sets both.
                                var minHeight = heightOffset * width;
                                var maxHeight = heightOffset * width + width;

                                minHeightOffset = Math.Min(minHeightOffset, minHeight);
                                maxHeightEnd = Math.Max(maxHeightEnd, maxHeight);
                            }

                            // Each side index trims a different face of the box. The Left and
                            // Right variants pair the indices in opposite directions.
                            if(RidgeRoofInfo[i] == EaveVariant.Left)
                            {
                                if(i == 0) minSideOffset = 0.5f;
                                else if (i == 2) maxDepthEnd = 0.5f;
                                else if (i == 1) maxSideOffset = 0.5f;
                                else minDepthOffset = 0.5f;
                            } else if(RidgeRoofInfo[i] == EaveVariant.Right)
                            {
                                if(i == 0) maxDepthEnd = 0.5f;
                                else if (i == 2) minSideOffset = 0.5f;
                                else if (i == 1) minDepthOffset = 0.5f;
                                else maxSideOffset = 0.5f;
                            }
                        }

                        var minHeightCalc = minHeightOffset;
                        var maxHeightCalc = maxHeightEnd;

                        // The argument order is X1, Y1, Z1, X2, Y2, Z2. The variables passed as Z1
                        // and Z2 hold the side-trim values set above.
                        boxes.Add(
                            new Cuboidf(
                                minSideOffset, 
                                minHeightCalc, 
                                maxSideOffset, 
                                maxDepthEnd, 
                                maxHeightCalc, 
                                minDepthOffset
                            )
                        );
                    }
                    break;
            }

            return boxes.ToArray();
        }

        /// <summary>
        /// Collision normally equals selection. The exception is a bare flat roof or eave frame
        /// when FallThroughFrames is enabled.
        /// </summary>
        public Cuboidf[] CreateCollisionBoxesFromInfo()
        {
            // Only frames with no materials are replaced by beams, so entities can drop through
            // the gaps between them.
            if (VSRoofingModSystem.Config.FallThroughFrames && Materials.Count() == 0)
            {
                if (RoofType == AutoRoofType.Roof || RoofType == AutoRoofType.Eave)
                {
                    if (RoofCornerType == AutoSlopeCornerType.Flat)
                    {
                        var boxes = new List<Cuboidf>();

                        var width = 1f / Math.Max(4 - Info.Slope, 1);
                        var height = 1f / Math.Max(Info.Slope - 2, 1);

                        // Each edge beam is 2/16 of a block thick when that beam is flagged and
                        // 1/16 otherwise.
                        var topBeam = RoofInfo.LeftBeam ? 0.125f : 0.0625f;
                        var botBeam = RoofInfo.RightBeam ? 0.125f : 0.0625f;

                        var halfWidth = width / 2;
                        var halfHeight = height / 2;

                        for (var i = RoofType == AutoRoofType.Roof ? 0 : 1; i < 2; i++)
                        {
                            var offset = halfWidth * i;
                            var depthOffset = halfHeight * i;

                            float heightOffset = Info.Slope < 3 ? HEIGHT_DEPTH_OFFSET[Info.Slope - 1, (int)Info.Placement] : 0;
                            float depthLevelOffset = Info.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - Info.Slope, (int)Info.Placement] : 0;

                            var x1 = depthOffset + depthLevelOffset * height;
                            var x2 = offset + heightOffset * width;

                            var z1 = 0f;

                            var x1e = depthOffset + halfHeight + depthLevelOffset * height;
                            var x2e = offset + halfWidth + heightOffset * width;

                            var z1e = 1f;

                            // The full-width side end is replaced, so the first box covers only
                            // the strip from 0 to topBeam.
                            z1e = topBeam;

                            boxes.Add(
                                new Cuboidf(
                                    // depth
                                    x1,
                                    // height
                                    x2,
                                    // side
                                    z1,
                                    // depth end
                                    x1e,
                                    // height end
                                    x2e,
                                    // side end
                                    z1e
                                )
                                .RotatedCopy(
                                    0,
                                    RoofBlock.GetBaseRotation(Block.Variant["side"]),
                                    0,
                                    new Vec3d(0.5, 0.5, 0.5)
                                )
                            );

                            // The second box covers the opposite strip, from 1 - botBeam to 1, at
                            // the same depth and height as the first.
                            z1 = 1 - botBeam;
                            z1e = 1f;

                            boxes.Add(
                                new Cuboidf(
                                    // depth
                                    x1,
                                    // height
                                    x2,
                                    // side
                                    z1,
                                    // depth end
                                    x1e,
                                    // height end
                                    x2e,
                                    // side end
                                    z1e
                                )
                                .RotatedCopy(
                                    0,
                                    RoofBlock.GetBaseRotation(Block.Variant["side"]),
                                    0,
                                    new Vec3d(0.5, 0.5, 0.5)
                                )
                            );
                        }
                        return boxes.ToArray();
                    }
                }
            }

            // Every other case, including any frame that has materials, collides like its
            // selection shape.
            return CreateSelectionBoxesFromInfo();
        }

        /// <summary>
        /// Returns true only when every RidgeInfo entry and both halves of every RidgeConnectInfo
        /// pair are null. Callers then fall back to Info.
        /// </summary>
        bool EmptyRidge() 
        {
            bool isEmpty = true;
            foreach(var info in RidgeInfo) 
            {
                if(info != null)
                {
                    isEmpty = false;
                    break;
                }
            }

            if(isEmpty)
            {
                foreach(var connectInfos in RidgeConnectInfo)
                {
                    if(connectInfos.i1 != null || connectInfos.i2 != null)
                    {
                        isEmpty = false;
                        break;
                    }
                }
            }

            return isEmpty;
        }

        public void GenerateSelectionBoxes()
        {
            SelectionBoxes = CreateSelectionBoxesFromInfo();
        }

        public void GenerateCollisionBoxes()
        {
            CollisionBoxes = CreateCollisionBoxesFromInfo();
        }

        /// <summary>
        /// Turns the block into chiseled fill made from a single material. Existing block ids and
        /// material quantities are discarded first, and the chisel boxes are then converted to
        /// voxel cuboids.
        /// </summary>
        public void EnableChisel(Block block)
        {
            BlockIds = [];
            AvailMaterialQuantities = [];
            AddMaterial(block, out var _, false);
            foreach (var cuboid in GenerateChiselBoxes())
            {
                // Box coordinates in block units are scaled to the 16-voxel grid and truncated
                // toward zero. For example, 0.5 becomes 8 and 0.53 also becomes 8.
                var voxelCuboid = BlockEntityMicroBlock.ToUint(
                    (int)(16f * cuboid.X1), (int)(16f * cuboid.Y1), (int)(16f * cuboid.Z1),
                    (int)(16f * cuboid.X2), (int)(16f * cuboid.Y2), (int)(16f * cuboid.Z2), 0);
                VoxelCuboids.Add(voxelCuboid);
            }
            BlockName = "Fill";
            RebuildCuboidList();
            selectionBoxesVoxels = null;
        }

        /// <summary>
        /// Returns the steepest slope this block carries: Info.Slope for roofs, eaves and unlisted
        /// types, and for ridges the largest slope collected the same way HasSlopeSupport collects
        /// it.
        /// </summary>
        public int MaximumSlope() 
        {
            switch(RoofType)
            {
                case AutoRoofType.Roof:
                case AutoRoofType.Eave:
                    return Info.Slope;
                case AutoRoofType.Ridge:
                    {
                        AutoSlopeInfo?[] ridgeInfos = EmptyRidge() ? 
                            new AutoSlopeInfo?[] 
                                {
                                    null,
                                    null,
                                    null,
                                    null,
                                }
                            : this.RidgeInfo;

                        if(EmptyRidge())
                        {
                            ridgeInfos[BlockFacing.FromCode(this.Block.Variant["side"]).GetCW().Index] = Info;
                            ridgeInfos[BlockFacing.FromCode(this.Block.Variant["side"]).GetCCW().Index] = Info;
                        }

                        // With the fallback applied to an empty ridge, at least Info.Slope is
                        // counted. For example, sides at 2 and 4 return 4.
                        var max1 = 0;
                        foreach(var info in ridgeInfos)
                        {
                            if(info == null) 
                                continue;

                            max1 = Math.Max(max1, info.Value.Slope);
                        }
                        foreach (var connectInfos in RidgeConnectInfo)
                        {
                            if(connectInfos.i1 == null && connectInfos.i2 == null) continue;

                            if(connectInfos.i1 != null)
                            {
                                AutoSlopeInfo info = connectInfos.i1.Value;
                                max1 = Math.Max(max1, info.Slope);
                            }
                            if(connectInfos.i2 != null)
                            {
                                AutoSlopeInfo info = connectInfos.i2.Value;
                                max1 = Math.Max(max1, info.Slope);
                            }
                        }

                        return max1;
                    }
            }

            return Info.Slope;
        }
    }
}
