/*
 * Block behavior for a multiblock core. Interacting with an unformed core checks the surrounding
 * structure, which is rotated to match the block's orientation variant. When the structure is
 * complete, the server replaces each structure position with a dummy block that records its
 * offset, IO type and original block id, then notifies the core block entity. The client shows
 * chat feedback and highlights missing parts. DismantleMultiblock reverses this on the server,
 * restoring the recorded block ids.
 */
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public class MultiblockBehavior : BlockBehavior
    {
        /// <summary>
        /// Set in Initialize from the "multiblockStructure" property, or left as an empty structure
        /// when that property is absent.
        /// </summary>
        public AMMultiblockStructure Structure { get; private set; }
        public AssetLocation DummyBlockCode { get; private set; }

        /// <summary>
        /// Degrees come from the "side" or "horizontalorientation" variant: east 270, south 180,
        /// west 90, and north, missing or unknown values 0.
        /// </summary>
        public int RotationY
        {
            get
            {
                string orientation = block.Variant["side"] ?? block.Variant["horizontalorientation"] ?? "north";
                return orientation switch
                {
                    "east" => 270,
                    "south" => 180,
                    "west" => 90,
                    _ => 0,
                };
            }
        }

        public MultiblockBehavior(Block block) : base(block)
        {
        }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);

            var structProp = properties["multiblockStructure"];
            if (structProp.Exists)
            {
                Structure = structProp.AsObject<AMMultiblockStructure>();
            }
            else
            {
                Structure = new AMMultiblockStructure();
            }

            // Falls back to the industrialstory:multiblock-dummy code when no dummyBlockCode is
            // configured.
            string dummyId = properties["dummyBlockCode"].AsString("industrialstory:multiblock-dummy");
            DummyBlockCode = new AssetLocation(dummyId);

            // Prepares the structure for this block's rotation, so the same JSON layout works for
            // every facing.
            Structure.InitForUse(RotationY);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel,
            ref EnumHandling handling)
        {
            // A formed core passes the interaction on and returns false so other handlers can act;
            // an unformed one blocks default handling and attempts formation.
            var core = world.BlockAccessor.GetBlockEntity(blockSel.Position) as IMultiblockCore;
            if (core != null && core.IsFormed)
            {
                handling = EnumHandling.PassThrough;
                return false;
            }

            handling = EnumHandling.PreventDefault;
            return TryFormMultiblock(world, byPlayer, blockSel.Position);
        }

        public bool TryFormMultiblock(IWorldAccessor world, IPlayer byPlayer, BlockPos corePos)
        {
            // Re-initialised on every attempt so validation uses the current rotation.
            Structure.InitForUse(RotationY);

            // Debug logging
            world.Api.Logger.Debug($"[Multiblock] Validating structure at {corePos}, rotation {RotationY} deg");
            world.Api.Logger.Debug($"[Multiblock] Structure has {Structure.BlockNumbers?.Count ?? 0} block types, {Structure.Offsets?.Count ?? 0} offsets");

            // Returns how many structure positions do not match; zero means the structure is
            // complete.
            var incomplete = Structure.InCompleteBlockCount(world, corePos, null);

            world.Api.Logger.Debug($"[Multiblock] Incomplete count: {incomplete}");

            // Validation runs on both sides: the client only gives feedback, only the server
            // changes blocks, and both return the same result.
            if (incomplete == 0)
            {
                if (world.Side == EnumAppSide.Client)
                {
                    Structure.ClearHighlights(world, byPlayer);
                    (world.Api as ICoreClientAPI)?.ShowChatMessage(Lang.Get("industrialstory:multiblock-formed"));
                }
                if (world.Side == EnumAppSide.Server)
                {
                    FormMultiblock(world, corePos);
                }
                return true;
            }
            else
            {
                if (world.Side == EnumAppSide.Client)
                {
                    Structure.HighlightIncompleteParts(world, byPlayer, corePos);
                    (world.Api as ICoreClientAPI)?.ShowChatMessage(
                        Lang.Get("industrialstory:multiblock-incomplete", incomplete));
                }
                return false;
            }
        }

        private void FormMultiblock(IWorldAccessor world, BlockPos corePos)
        {
            // A missing dummy block logs an error and aborts before any position is changed or the
            // core is notified.
            Block dummyBlock = world.GetBlock(DummyBlockCode);
            if (dummyBlock == null)
            {
                world.Api.Logger.Error($"[Multiblock] Dummy block not found: {DummyBlockCode}");
                return;
            }

            foreach (var (pos, offset, ioType) in Structure.GetDummyPositions(corePos))
            {
                // The original id is read before overwriting so dismantling can put the same block
                // back.
                int originalBlockId = world.BlockAccessor.GetBlock(pos).Id;

                world.BlockAccessor.SetBlock(dummyBlock.Id, pos);

                // If the placed block has no BEMultiblockDummy entity, no offset or original id is
                // stored for that position.
                if (world.BlockAccessor.GetBlockEntity(pos) is BEMultiblockDummy dummyEntity)
                {
                    dummyEntity.SetOffset(offset, ioType, originalBlockId);
                }
            }

            if (world.BlockAccessor.GetBlockEntity(corePos) is IMultiblockCore core)
            {
                core.OnMultiblockFormed();
            }
        }

        public void DismantleMultiblock(IWorldAccessor world, BlockPos corePos, BlockPos skipPos = null)
        {
            // Dismantling changes the world, so the client returns immediately.
            if (world.Side != EnumAppSide.Server) return;

            Structure.InitForUse(RotationY);

            foreach (var (pos, _, _) in Structure.GetDummyPositions(corePos))
            {
                // skipPos leaves one position untouched, for example one the caller is already
                // handling.
                if (skipPos != null && pos.Equals(skipPos)) continue;

                var block = world.BlockAccessor.GetBlock(pos);
                // Positions no longer holding a dummy are left as they are.
                if (block is BlockMultiblockDummy)
                {
                    if (world.BlockAccessor.GetBlockEntity(pos) is BEMultiblockDummy dummyEntity)
                    {
                        int originalId = dummyEntity.OriginalBlockId;
                        world.BlockAccessor.SetBlock(originalId, pos);
                    }
                    else
                    {
                        // Without a dummy entity the original id is unknown, so the position
                        // becomes air (id 0).
                        world.BlockAccessor.SetBlock(0, pos);
                    }
                }
            }

            // The core is notified only after all positions are restored.
            if (world.BlockAccessor.GetBlockEntity(corePos) is IMultiblockCore core)
            {
                core.OnMultiblockDismantled();
            }
        }

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos, ref EnumHandling handling)
        {
            base.OnBlockRemoved(world, pos, ref handling);

            // Highlights shown during a failed formation are cleared on the client when the core
            // block is removed.
            if (world.Side == EnumAppSide.Client && world.Api is ICoreClientAPI capi)
            {
                Structure?.ClearHighlights(world, capi.World.Player);
            }
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, System.Text.StringBuilder dsc,
            IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            // Adds the hint line after the base tooltip text.
            dsc.AppendLine(Lang.Get("industrialstory:multiblock-core-hint"));
        }
    }
}
