/*
 * Places a counter block whose collision box is three blocks wide and one and a third blocks tall,
 * and routes each player action by which selection box was hit. Box ids starting with "cftank",
 * "cfburner", "cfpie" or "cfpot" followed by a number select the liquid tank, burner, pie or one
 * of four mounted pots on BlockEntityChefsCounter. Other boxes are display slots handled through
 * DisplayInteractionRouter. Selection boxes are the shape-marker boxes followed by the display
 * behavior's boxes, all turned by the facing in the block code's last variant. Calls made on the
 * other positions of the multiblock are forwarded through MultiblockInteractionRouter or by
 * shifting the position back to the controller.
 */
using System;
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.ChefsCounter
{
    public sealed class BlockChefsCounter : BlockGeneric, IMultiBlockColSelBoxes, IMultiBlockInteract, IMultiBlockBlockBreaking, IIgnitable
    {
        /// <summary>
        /// Unrotated collision box spanning x from -1 to 2 and a height of 1 + 1/3.
        /// BuildCollisionBoxes turns it by the facing's quarter turns for each call.
        /// </summary>
        private static readonly Cuboidf[] NorthCollisionBoxes = new[]
        {
            BlockBoxUtil.Box(-1f, 0f, 0f, 2f, 1f + (1f / 3f), 1f)
        };

        /// <summary>
        /// These help arrays are filled only on the client, so they stay null on the server. Every
        /// reader falls back with ?? or ?. for that reason.
        /// </summary>
        private WorldInteraction[] displayInteractions;
        private WorldInteraction[] liquidInteractions;
        private WorldInteraction[] burnerInteractions;
        private WorldInteraction[] pieInteractions;
        private WorldInteraction[] mountedPotInteractions;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Set before the side check so both client and server give the placed block's
            // interaction priority.
            PlacedPriorityInteract = true;

            if (api.Side != EnumAppSide.Client)
            {
                return;
            }

            // The asset domain prefixes both the ObjectCacheUtil keys and the lang codes. Every
            // counter block of this domain therefore shares one cached array per key.
            var domain = ModAssetDomain.GetDomain(this);
            displayInteractions = ObjectCacheUtil.GetOrCreate(api, domain + "-chefscounter-display", () => new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-chefscounter-display",
                    MouseButton = EnumMouseButton.Right
                }
            });
            // Liquid help comes from the shared storage helper, under its own cache suffix.
            liquidInteractions = StorageInteractionUtil.GetOrCreateLiquidAddRemoveInteractions(api, this, "chefscounter-liquid");
            burnerInteractions = ObjectCacheUtil.GetOrCreate(api, domain + "-chefscounter-burner", () => new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-chefscounter-burner",
                    MouseButton = EnumMouseButton.Right
                }
            });
            pieInteractions = ObjectCacheUtil.GetOrCreate(api, domain + "-chefscounter-pie", () => new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-chefscounter-pie-place",
                    MouseButton = EnumMouseButton.Right
                },
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-chefscounter-pie-ingredient",
                    MouseButton = EnumMouseButton.Right
                },
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-chefscounter-pie-take",
                    MouseButton = EnumMouseButton.Right
                },
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-chefscounter-pie-knife",
                    MouseButton = EnumMouseButton.Right
                }
            });
            // The four pot actions share the right mouse button and differ only by modifier: none,
            // shift, ctrl, or ctrl with shift.
            mountedPotInteractions = ObjectCacheUtil.GetOrCreate(api, domain + "-chefscounter-pot", () => new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-chefscounter-pot-fill",
                    MouseButton = EnumMouseButton.Right
                },
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-chefscounter-pot-fillone",
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCode = "shift"
                },
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-chefscounter-pot-takeone",
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCode = "ctrl"
                },
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-chefscounter-pot-fillstack",
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCodes = new[] { "ctrl", "shift" }
                }
            });
        }

        /// <summary>
        /// Partial selection makes the game report which individual box was hit.
        /// ResolveSelectionTarget depends on that SelectionBoxId or SelectionBoxIndex.
        /// </summary>
        public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
        {
            return true;
        }

        /// <summary>
        /// Boxes are rebuilt on every call from the shape markers and display behavior, turned to
        /// the current facing.
        /// </summary>
        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            return BuildSelectionBoxes();
        }

        public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            return BuildCollisionBoxes();
        }

        /// <summary>
        /// Interactions aimed at a filler position of the multiblock are handed to the shared
        /// router with that part's offset, which works out the controller's handling.
        /// </summary>
        public bool MBOnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
        {
            return MultiblockInteractionRouter.OnBlockInteractStart(this, world, byPlayer, blockSel, offset);
        }

        public bool MBOnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
        {
            return MultiblockInteractionRouter.OnBlockInteractStep(this, secondsUsed, world, byPlayer, blockSel, offset);
        }

        public void MBOnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
        {
            MultiblockInteractionRouter.OnBlockInteractStop(this, secondsUsed, world, byPlayer, blockSel, offset);
        }

        public bool MBOnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason, Vec3i offset)
        {
            return MultiblockInteractionRouter.OnBlockInteractCancel(this, secondsUsed, world, byPlayer, blockSel, cancelReason, offset);
        }

        public bool MBDoPartialSelection(IWorldAccessor world, BlockPos pos, Vec3i offset)
        {
            return true;
        }

        public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
        {
            // The controller's collision boxes are shifted by the part's offset so they line up
            // when queried from the filler position.
            return BlockBoxUtil.OffsetBoxes(BuildCollisionBoxes(), offset);
        }

        public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
        {
            // Same shift as the collision boxes, applied to the combined marker and display
            // selection boxes.
            return BlockBoxUtil.OffsetBoxes(BuildSelectionBoxes(), offset);
        }

        public ItemStack MBOnPickBlock(IWorldAccessor world, BlockPos pos, Vec3i offset)
        {
            return MultiblockInteractionRouter.OnPickBlock(this, world, pos, offset);
        }

        public WorldInteraction[] MBGetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection blockSel, IPlayer forPlayer, Vec3i offset)
        {
            return MultiblockInteractionRouter.GetPlacedBlockInteractionHelp(this, world, blockSel, forPlayer, offset);
        }

        public BlockSounds MBGetSounds(IBlockAccessor blockAccessor, BlockSelection blockSel, ItemStack stack, Vec3i offset)
        {
            return MultiblockInteractionRouter.GetSounds(this, blockAccessor, blockSel, stack, offset);
        }

        public int MBGetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex, Vec3i offsetInv)
        {
            // Adding offsetInv to the part's position gives the controller position, whose color
            // is then sampled.
            return GetRandomColor(capi, pos.AddCopy(offsetInv), facing, rndIndex);
        }

        public void MBOnBlockBroken(IWorldAccessor world, BlockPos pos, Vec3i offsetInv, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            // Breaking any filler part breaks the block at the controller position.
            // MultiblockBreakGuard in OnBlockBroken stops the resulting chain from re-entering.
            OnBlockBroken(world, pos.AddCopy(offsetInv), byPlayer, dropQuantityMultiplier);
        }

        public int MBGetColorWithoutTint(ICoreClientAPI capi, BlockPos pos, Vec3i offsetInv)
        {
            return GetColorWithoutTint(capi, pos.AddCopy(offsetInv));
        }

        public float MBOnGettingBroken(
            IPlayer player,
            BlockSelection blockSel,
            ItemSlot itemslot,
            float remainingResistance,
            float dt,
            int counter,
            Vec3i offsetInv)
        {
            return MultiblockInteractionRouter.OnGettingBroken(this, player, blockSel, itemslot, remainingResistance, dt, counter, offsetInv);
        }

        /// <summary>
        /// Help for a feature box is that feature's actions followed by the base help. Display help
        /// is offered only when no feature box was hit.
        /// </summary>
        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            if (selection == null)
            {
                return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
            }

            var target = ResolveSelectionTarget(selection);
            if (target.Kind != SelectionTargetKind.None)
            {
                // Null arrays, as on the server, become empty so the Append below still yields
                // just the base help.
                var features = target.Kind switch
                {
                    SelectionTargetKind.Liquid => liquidInteractions ?? Array.Empty<WorldInteraction>(),
                    SelectionTargetKind.Burner => burnerInteractions ?? Array.Empty<WorldInteraction>(),
                    SelectionTargetKind.Pie => pieInteractions ?? Array.Empty<WorldInteraction>(),
                    SelectionTargetKind.MountedPot => mountedPotInteractions ?? Array.Empty<WorldInteraction>(),
                    _ => Array.Empty<WorldInteraction>()
                };

                return features.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
            }

            if (IsDisplaySelectionHit(selection))
            {
                // If displayInteractions was never built, the plain base help is returned instead.
                return displayInteractions?.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer)) ??
                    base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
            }

            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        /// <summary>
        /// Hover text depends on the box being looked at, but this method only receives a position.
        /// The player's current selection is therefore translated to the controller first. Display
        /// boxes and misses give an empty string.
        /// </summary>
        public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            if (world.BlockAccessor.GetBlockEntity(pos) is not BlockEntityChefsCounter blockEntity)
            {
                return string.Empty;
            }

            var selection = ResolveInfoSelection(world, pos, forPlayer);
            if (selection == null)
            {
                return string.Empty;
            }

            var target = ResolveSelectionTarget(selection);
            return target.Kind switch
            {
                SelectionTargetKind.Liquid => blockEntity.GetLiquidHoverInfo(forPlayer),
                SelectionTargetKind.Burner => blockEntity.GetBurnerHoverInfo(forPlayer),
                SelectionTargetKind.Pie => blockEntity.GetPieHoverInfo(forPlayer),
                SelectionTargetKind.MountedPot => blockEntity.GetMountedPotHoverInfo(forPlayer, target.Index),
                _ => string.Empty
            };
        }

        /// <summary>
        /// Breaks the counter once, even when several multiblock parts forward the break to the
        /// same controller position.
        /// </summary>
        public override void OnBlockBroken(
            IWorldAccessor world,
            BlockPos pos,
            IPlayer byPlayer,
            float dropQuantityMultiplier = 1f)
        {
            // When the guard declines entry for this world and position, nothing is done. The
            // finally block releases the guard on every path after entry, including the early
            // returns.
            if (!MultiblockBreakGuard.TryEnter(world, pos))
            {
                return;
            }

            try
            {
                var handled = false;
                foreach (var behavior in BlockBehaviors)
                {
                    // Each behavior starts from PassThrough. PreventDefault only marks the break
                    // as handled and lets later behaviors run. PreventSubsequent stops at once,
                    // and the block is left in place.
                    var handling = EnumHandling.PassThrough;
                    behavior.OnBlockBroken(
                        world,
                        pos,
                        byPlayer,
                        dropQuantityMultiplier,
                        ref handling);

                    if (handling == EnumHandling.PreventDefault)
                    {
                        handled = true;
                    }

                    if (handling == EnumHandling.PreventSubsequent)
                    {
                        return;
                    }
                }

                if (handled)
                {
                    return;
                }

                // Drops and sound are produced on the server only. A null player counts as
                // non-creative, so breaking with no player still drops one counter item.
                if (world.Side == EnumAppSide.Server)
                {
                    if (byPlayer == null || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
                    {
                        world.SpawnItemEntity(
                            new ItemStack(this),
                            pos,
                            null);
                        world.PlaySoundAt(
                            Sounds.GetBreakSound(byPlayer),
                            pos,
                            0,
                            byPlayer);
                    }
                }

                // The block entity is told about the break before the position is set to air.
                // Block id 0 is what removes it.
                if (EntityClass != null)
                {
                    world.BlockAccessor.GetBlockEntity(pos)?.OnBlockBroken(byPlayer);
                }

                world.BlockAccessor.SetBlock(0, pos);
            }
            finally
            {
                MultiblockBreakGuard.Exit(world, pos);
            }
        }

        /// <summary>
        /// Interactions are dispatched to the block entity by the resolved target. A missing block
        /// entity is created on the server; on the client the interaction is reported as handled
        /// without doing anything.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
        {
            if (blockSel == null)
            {
                return false;
            }

            var blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityChefsCounter;
            if (blockEntity == null)
            {
                if (api.Side == EnumAppSide.Server)
                {
                    // The entity is spawned, marked dirty so clients receive it, and then read
                    // back, because SpawnBlockEntity's result is not used directly.
                    world.BlockAccessor.SpawnBlockEntity("BlockEntityChefsCounter", blockSel.Position);
                    world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                    blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityChefsCounter;
                }

                if (blockEntity == null)
                {
                    return true;
                }
            }

            var target = ResolveSelectionTarget(blockSel);
            // Display handling is tried only when no feature box was hit. If the router declines,
            // control falls through to the switch, which returns false for None.
            if (target.Kind == SelectionTargetKind.None &&
                IsDisplaySelectionHit(blockSel) &&
                TryHandleDisplayInteraction(world, player, blockSel, out var displayHandled))
            {
                return displayHandled;
            }

            // With an igniter in hand over an ignitable burner, false is returned so the
            // interaction is not consumed here. The held item's ignition then goes through the
            // IIgnitable methods below.
            if (target.Kind == SelectionTargetKind.Burner &&
                IsIgniterHeld(player) &&
                blockEntity.CanIgnite())
            {
                return false;
            }

            return target.Kind switch
            {
                SelectionTargetKind.Liquid => blockEntity.OnLiquidInteract(player),
                SelectionTargetKind.Burner => blockEntity.OnBurnerInteract(player, blockSel),
                SelectionTargetKind.Pie => blockEntity.OnPieInteract(player),
                SelectionTargetKind.MountedPot => blockEntity.OnMountedPotInteract(player, target.Index),
                _ => false
            };
        }

        /// <summary>
        /// Igniting via a held stack is treated the same as igniting the block; the slot is
        /// ignored.
        /// </summary>
        EnumIgniteState IIgnitable.OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting)
        {
            return OnTryIgniteBlock(byEntity, pos, secondsIgniting);
        }

        /// <summary>
        /// Only a counter entity that reports CanIgnite accepts ignition. Otherwise ignition is
        /// refused with PreventDefault.
        /// </summary>
        public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
        {
            if (api.World.BlockAccessor.GetBlockEntity(pos) is not BlockEntityChefsCounter blockEntity ||
                !blockEntity.CanIgnite())
            {
                return EnumIgniteState.NotIgnitablePreventDefault;
            }

            // Ignition completes only after more than three seconds. At 2.5 s the state is
            // Ignitable; at exactly 3 s it is still Ignitable; at 3.1 s it is IgniteNow.
            return secondsIgniting > 3f ? EnumIgniteState.IgniteNow : EnumIgniteState.Ignitable;
        }

        /// <summary>
        /// Called when ignition completes; it starts the burner on the entity. Handling is set to
        /// PreventDefault even when no counter entity is found.
        /// </summary>
        public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
        {
            if (api.World.BlockAccessor.GetBlockEntity(pos) is BlockEntityChefsCounter blockEntity)
            {
                blockEntity.BeginIgnition();
            }

            handling = EnumHandling.PreventDefault;
        }

        /// <summary>
        /// Only display boxes with a non-blank Id are kept, cloned so that later rotation never
        /// changes the behavior's own boxes. Without the behavior or its boxes the result is empty.
        /// </summary>
        private CuboidfWithId[] GetDisplaySelectionBoxes()
        {
            var behavior = GetBehavior<BlockBehaviorDisplay>();
            if (behavior?.SelectionBoxes == null)
            {
                return Array.Empty<CuboidfWithId>();
            }

            var result = new List<CuboidfWithId>();
            foreach (var box in behavior.SelectionBoxes)
            {
                if (box is CuboidfWithId cuboidWithId && !string.IsNullOrWhiteSpace(cuboidWithId.Id))
                {
                    result.Add(BlockBoxUtil.CloneBox(cuboidWithId));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns whether the hit is a display box. It first requires that no feature box was hit.
        /// A non-blank id counts only if it lacks the "cf" prefix used by feature boxes. Otherwise
        /// the index is checked against the range after the marker boxes, matching
        /// BuildSelectionBoxes order: with 5 marker boxes and 3 display boxes, indices 5 to 7 are
        /// display hits.
        /// </summary>
        private bool IsDisplaySelectionHit(BlockSelection blockSel)
        {
            if (ResolveSelectionTarget(blockSel).Kind != SelectionTargetKind.None)
            {
                return false;
            }

            var selectionBoxId = blockSel.SelectionBoxId;
            if (!string.IsNullOrWhiteSpace(selectionBoxId))
            {
                return !selectionBoxId.StartsWith("cf", StringComparison.Ordinal);
            }

            var selectionBoxIndex = blockSel.SelectionBoxIndex;
            if (selectionBoxIndex < 0)
            {
                return false;
            }

            var shapeMarkers = GetShapeMarkers();
            var displaySelectionIndex = selectionBoxIndex - shapeMarkers.CustomSelectionBoxes.Length;
            return displaySelectionIndex >= 0 && displaySelectionIndex < GetDisplaySelectionBoxes().Length;
        }

        private bool TryHandleDisplayInteraction(IWorldAccessor world, IPlayer player, BlockSelection blockSel, out bool result)
        {
            return DisplayInteractionRouter.TryHandleDisplayInteraction(
                api,
                world,
                player,
                blockSel,
                ResolveDisplayInteractionSelectionId,
                out result);
        }

        /// <summary>
        /// Finds the display slot id to pass to the display router, using the same id and index
        /// tests as IsDisplaySelectionHit. It adds a last fallback that tests the hit position
        /// against each display box, turned to the current facing.
        /// </summary>
        private string ResolveDisplayInteractionSelectionId(BlockSelection blockSel)
        {
            if (ResolveSelectionTarget(blockSel).Kind != SelectionTargetKind.None)
            {
                return null;
            }

            var selectionBoxId = blockSel.SelectionBoxId;
            if (!string.IsNullOrWhiteSpace(selectionBoxId))
            {
                return selectionBoxId.StartsWith("cf", StringComparison.Ordinal) ? null : selectionBoxId;
            }

            var displayBoxes = GetDisplaySelectionBoxes();
            var shapeMarkers = GetShapeMarkers();
            var displaySelectionIndex = blockSel.SelectionBoxIndex - shapeMarkers.CustomSelectionBoxes.Length;
            if (displaySelectionIndex >= 0 && displaySelectionIndex < displayBoxes.Length)
            {
                // Index 6 with 5 marker boxes maps to displayBoxes[1].
                return displayBoxes[displaySelectionIndex].Id;
            }

            if (blockSel.HitPosition == null)
            {
                return null;
            }

            // The last variant of the block code gives the facing that BlockBoxUtil converts into
            // clockwise quarter turns.
            var quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
            foreach (var box in displayBoxes)
            {
                if (BlockBoxUtil.Contains(BlockBoxUtil.RotateBox(BlockBoxUtil.CloneBox(box), quarterTurns), blockSel.HitPosition))
                {
                    return box.Id;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the target in three steps: the selection box id, then the box index within the
        /// marker boxes (whose ids do not change with rotation), then a containment test of the hit
        /// position against each rotated marker box. A hit on a marker box with an unrecognised id
        /// resolves to None.
        /// </summary>
        private SelectionTarget ResolveSelectionTarget(BlockSelection blockSel)
        {
            if (TryResolveBySelectionId(blockSel.SelectionBoxId, out var resolved))
            {
                return resolved;
            }

            var collectionIndex = blockSel.SelectionBoxIndex;
            var shapeMarkers = GetShapeMarkers().CustomSelectionBoxes;
            if (collectionIndex >= 0 && collectionIndex < shapeMarkers.Length)
            {
                return ResolveSelectionTarget(shapeMarkers[collectionIndex].Id);
            }

            if (blockSel.HitPosition == null)
            {
                return SelectionTarget.None;
            }

            var quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
            foreach (var box in shapeMarkers)
            {
                var rotated = BlockBoxUtil.RotateBox(BlockBoxUtil.CloneBox(box), quarterTurns);
                if (BlockBoxUtil.Contains(rotated, blockSel.HitPosition))
                {
                    return ResolveSelectionTarget(rotated.Id);
                }
            }

            return SelectionTarget.None;
        }

        /// <summary>
        /// A held ItemFirestarter counts as an igniter, as does a held block that has
        /// BlockBehaviorCanIgnite. An empty hand gives false.
        /// </summary>
        private static bool IsIgniterHeld(IPlayer player)
        {
            var activeStack = player.InventoryManager.ActiveHotbarSlot?.Itemstack;
            if (activeStack?.Collectible is ItemFirestarter)
            {
                return true;
            }

            return activeStack?.Block?.HasBehavior<BlockBehaviorCanIgnite>() == true;
        }

        /// <summary>
        /// Prefixes are tested in this order, all ordinal. A "cfpot" id is accepted only if its
        /// number parses and lies from 0 to 3, so "cfpot3" selects pot 3, "cfpot4" and "cfpotx"
        /// give no target, and blank ids give no target.
        /// </summary>
        private static bool TryResolveBySelectionId(string selectionId, out SelectionTarget target)
        {
            target = SelectionTarget.None;
            if (string.IsNullOrWhiteSpace(selectionId))
            {
                return false;
            }

            if (selectionId.StartsWith("cftank", StringComparison.Ordinal))
            {
                target = SelectionTarget.ForLiquid();
                return true;
            }

            if (selectionId.StartsWith("cfburner", StringComparison.Ordinal))
            {
                target = SelectionTarget.ForBurner();
                return true;
            }

            if (selectionId.StartsWith("cfpie", StringComparison.Ordinal))
            {
                target = SelectionTarget.ForPie();
                return true;
            }

            if (selectionId.StartsWith("cfpot", StringComparison.Ordinal) &&
                TryParseMountedPotIndex(selectionId, out var potIndex) &&
                potIndex >= 0 &&
                potIndex < 4)
            {
                target = SelectionTarget.ForMountedPot(potIndex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works from a clone, so translating the selection never changes the player's live
        /// selection. A selection on the controller is used as is. One on a multiblock part is used
        /// only if that part's OffsetInv leads back to this controller. Anything else gives null.
        /// </summary>
        private BlockSelection ResolveInfoSelection(IWorldAccessor world, BlockPos controllerPos, IPlayer forPlayer)
        {
            var playerSelection = forPlayer?.CurrentBlockSelection?.Clone();
            if (playerSelection == null)
            {
                return null;
            }

            if (playerSelection.Position.Equals(controllerPos))
            {
                return playerSelection;
            }

            var block = world.BlockAccessor.GetBlock(playerSelection.Position) as BlockMultiblock;
            if (block != null && playerSelection.Position.AddCopy(block.OffsetInv).Equals(controllerPos))
            {
                return SelectionTargetResolver.OffsetToController(playerSelection, block.OffsetInv);
            }

            return null;
        }

        /// <summary>
        /// Marker boxes come first and display boxes after them. The index arithmetic in
        /// IsDisplaySelectionHit and ResolveDisplayInteractionSelectionId relies on this order.
        /// </summary>
        private Cuboidf[] BuildSelectionBoxes()
        {
            var quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
            var result = new List<Cuboidf>();
            foreach (var markerBox in GetShapeMarkers().CustomSelectionBoxes)
            {
                result.Add(BlockBoxUtil.RotateBox(BlockBoxUtil.CloneBox(markerBox), quarterTurns));
            }

            foreach (var displayBox in GetDisplaySelectionBoxes())
            {
                result.Add(BlockBoxUtil.RotateBox(BlockBoxUtil.CloneBox(displayBox), quarterTurns));
            }
            return result.ToArray();
        }

        private Cuboidf[] BuildCollisionBoxes()
        {
            // The single unrotated box is turned by the same quarter turns used for the selection
            // boxes, so collision follows the block's facing.
            return BlockBoxUtil.RotateBoxes(
                NorthCollisionBoxes,
                BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant()));
        }

        private ChefsCounterShapeMarkers GetShapeMarkers()
        {
            // Markers are requested from ChefsCounterShapeMarkers.Load on each call; every box
            // lookup above goes through here.
            return ChefsCounterShapeMarkers.Load(api, this);
        }

        private static SelectionTarget ResolveSelectionTarget(string selectionId)
        {
            return TryResolveBySelectionId(selectionId, out var target) ? target : SelectionTarget.None;
        }

        /// <summary>
        /// Must only be called with ids that start with "cfpot", since it cuts that prefix off
        /// blindly. The rest is cut at the first '-', so "cfpot2-lid" parses as 2. When parsing
        /// fails, int.TryParse sets potIndex to 0 and returns false, so callers must check the
        /// return value.
        /// </summary>
        private static bool TryParseMountedPotIndex(string selectionId, out int potIndex)
        {
            potIndex = -1;
            var value = selectionId["cfpot".Length..];
            var suffixIndex = value.IndexOf('-');
            if (suffixIndex >= 0)
            {
                value = value[..suffixIndex];
            }

            return int.TryParse(value, out potIndex);
        }

        /// <summary>
        /// None means no feature box was hit. That covers both misses and display boxes.
        /// </summary>
        private enum SelectionTargetKind
        {
            None,
            Liquid,
            Burner,
            Pie,
            MountedPot
        }

        /// <summary>
        /// Kind says which feature was hit. Index is a mounted pot number from 0 to 3 and is -1 for
        /// every other kind.
        /// </summary>
        private readonly struct SelectionTarget
        {
            private SelectionTarget(SelectionTargetKind kind, int index)
            {
                Kind = kind;
                Index = index;
            }

            public SelectionTargetKind Kind { get; }
            public int Index { get; }

            public static SelectionTarget ForLiquid()
            {
                return new SelectionTarget(SelectionTargetKind.Liquid, -1);
            }

            public static SelectionTarget ForBurner()
            {
                return new SelectionTarget(SelectionTargetKind.Burner, -1);
            }

            public static SelectionTarget ForPie()
            {
                return new SelectionTarget(SelectionTargetKind.Pie, -1);
            }

            public static SelectionTarget ForMountedPot(int index)
            {
                return new SelectionTarget(SelectionTargetKind.MountedPot, index);
            }

            public static readonly SelectionTarget None = new SelectionTarget(SelectionTargetKind.None, -1);
        }
    }
}
