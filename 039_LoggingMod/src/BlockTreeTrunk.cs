/*
 * Implements a placeable tree trunk block whose logs live in a BETreeTrunk inventory. The trunk is
 * placed from a carried item stack and sized by log count and facing into a multiblock footprint,
 * then worked with tools. TryPlaceBlock, DoPlaceBlock, GetDrops, OnPickBlock and the empty-hand
 * pickup move the log inventory and branchCount between the stack's attributes and the block
 * entity. Axe and saw act at once in OnBlockInteractStart. Knife and shears start a two-second
 * held interaction that runs through OnBlockInteractStep and finishes in OnBlockInteractStop. A
 * static progress bar and a static suppression timestamp are shared by every trunk instance.
 */
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace LoggingMod
{
    /// <summary>
    /// Block class for the trunk; each placed trunk keeps its logs and branch count in a
    /// BETreeTrunk at the core position.
    /// </summary>
    public class BlockTreeTrunk : Block
    {
        /// <summary>
        /// Hold time in seconds for knife and shears actions. Step ends the hold once it is
        /// reached, and Stop accepts a release from 1.9 seconds on.
        /// </summary>
        private const float BranchRemoveDuration = 2f;
        /// <summary>
        /// Shears need at least this many branches, and each sapling removes this many, so 30
        /// branches allow two cuts (30 → 18 → 6).
        /// </summary>
        private const int SaplingBranchCost = 12;
        /// <summary>
        /// One static bar serves all trunk blocks, so Step and Stop must clear it whenever a held
        /// interaction ends or fails.
        /// </summary>
        private static readonly HeldInteractionProgressBar _progress = new();
        /// <summary>
        /// Millisecond TickCount64 deadline, set 300 ms ahead by Stop, that makes Start ignore the
        /// press that follows a finished knife or shears action.
        /// </summary>
        private static long _suppressStartUntilMs;

        // Optional hook: returns the final stick count for the given base stick count.
        public static Func<Vintagestory.API.Common.IPlayer, int, int>? StickYieldModifier;

        // Optional hook: returns true if the player should receive a bonus sapling from sapling piling.
        public static Func<Vintagestory.API.Common.IPlayer, bool>? BonusSaplingRoll;

        /// <summary>
        /// Maps log count to a size class: up to 3 is xs, 4–8 sm, 9–15 md, 16–24 lg, 25–35 xl,
        /// anything above xxl; for example 20 gives lg, and zero or negative counts give xs.
        /// </summary>
        public static string GetSizeClass(int logCount) =>
            logCount <= 24 ? (logCount <= 8 ? (logCount <= 3 ? "xs" : "sm") : (logCount <= 15 ? "md" : "lg"))
                           : (logCount <= 35 ? "xl" : "xxl");

        /// <summary>Returns (sizeX, sizeY, sizeZ, coreX, coreY, coreZ) for each size and facing combination.</summary>
        public static (int sx, int sy, int sz, int cx, int cy, int cz) GetMultiblockDims(string size, string facing)
        {
            // North and south boxes run along Z and east and west along X; xl and xxl are two
            // blocks tall. The core offset always has cy 0, so the core sits on the bottom layer.
            // Any unmatched pair, including every xs case, falls through to a single 1x1x1 cell.
            return (size, facing) switch
            {
                ("sm",  "north") => (1, 1, 2, 0, 0, 0),
                ("sm",  "east")  => (2, 1, 1, 1, 0, 0),
                ("sm",  "south") => (1, 1, 2, 0, 0, 1),
                ("sm",  "west")  => (2, 1, 1, 0, 0, 0),
                ("md",  "north") => (1, 1, 3, 0, 0, 0),
                ("md",  "east")  => (3, 1, 1, 2, 0, 0),
                ("md",  "south") => (1, 1, 3, 0, 0, 2),
                ("md",  "west")  => (3, 1, 1, 0, 0, 0),
                ("lg",  "north") => (1, 1, 4, 0, 0, 2),
                ("lg",  "east")  => (4, 1, 1, 1, 0, 0),
                ("lg",  "south") => (1, 1, 4, 0, 0, 1),
                ("lg",  "west")  => (4, 1, 1, 2, 0, 0),
                ("xl",  "north") => (2, 2, 4, 0, 0, 2),
                ("xl",  "east")  => (4, 2, 2, 1, 0, 0),
                ("xl",  "south") => (2, 2, 4, 1, 0, 1),
                ("xl",  "west")  => (4, 2, 2, 2, 0, 1),
                ("xxl", "north") => (2, 2, 5, 0, 0, 2),
                ("xxl", "east")  => (5, 2, 2, 2, 0, 0),
                ("xxl", "south") => (2, 2, 5, 1, 0, 2),
                ("xxl", "west")  => (5, 2, 2, 2, 0, 1),
                _                => (1, 1, 1, 0, 0, 0),
            };
        }

        // A cell passes if its block is replaceable enough; the core cell is skipped.
        private static bool CanPlaceMultiblock(IWorldAccessor world, BlockPos origin,
            int sx, int sy, int sz, int cx, int cy, int cz)
        {
            // Subtracting the core offset gives the box's minimum corner; for md east with core
            // (2,0,0) at origin (10,64,5) the cells span x 8–10 at y 64, z 5.
            int ox = origin.X - cx;
            int oy = origin.Y - cy;
            int oz = origin.Z - cz;
            for (int x = 0; x < sx; x++)
            for (int y = 0; y < sy; y++)
            for (int z = 0; z < sz; z++)
            {
                // The core cell is the target position itself, so it is not tested here.
                if (x == cx && y == cy && z == cz) continue;
                // The dimension of the origin is kept so that checks in other dimensions look at
                // the right layer.
                var pos = new BlockPos(ox + x, oy + y, oz + z, origin.dimension);
                var block = world.BlockAccessor.GetBlock(pos);
                // A cell passes only when its Replaceable value is strictly above 5000; one
                // blocked cell fails the whole footprint.
                if (block.Replaceable <= 5000) return false;
            }
            return true;
        }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer? byPlayer,
            ItemStack itemstack, BlockSelection blockSel, ref string? failureCode)
        {
            // A throwaway inventory with no block entity, used only to parse the logs stored in
            // the stack's attributes.
            var inv = new TreeTrunkInventory(world.Api, null!);
            inv.FromTreeAttributes(itemstack.Attributes);

            int logCount = inv.LogCount;
            string? woodType = inv.WoodType;
            // A stack with no logs or no recorded wood type can't be placed.
            if (logCount <= 0 || woodType == null)
            {
                failureCode = "loggingmod:trunk-empty";
                return false;
            }

            var itemBlock = itemstack.Block;
            // The item block's size variant takes precedence; the log count is used only when the
            // item has no size variant.
            string size = itemBlock?.Variant?.ContainsKey("size") == true
                ? itemstack.Block.Variant["size"]
                : GetSizeClass(logCount);
            string branches = itemBlock?.Variant?.ContainsKey("branches") == true
                ? itemstack.Block.Variant["branches"]
                : "no";
            int branchCount = itemstack.Attributes.GetInt("branchCount", 0);
            // A branched item that carries no branchCount is placed as the unbranched variant.
            if (branches == "yes" && branchCount == 0) branches = "no";
            // The facing is the opposite of the player's horizontal yaw, so the trunk's front
            // points back at the placer.
            var facing = BlockFacing.HorizontalFromAngle(byPlayer!.Entity.Pos.Yaw).Opposite;
            // Strips a leading "grown-" so that "grown-oak" becomes "oak" for the block code.
            var strippedWood = woodType.StartsWith("grown-") ? woodType.Substring("grown-".Length) : woodType;

            var (sx, sy, sz, cx, cy, cz) = GetMultiblockDims(size, facing.Code);

            // Runs the footprint check for the chosen size and facing before the block code is
            // resolved.
            if (!CanPlaceMultiblock(world, blockSel.Position, sx, sy, sz, cx, cy, cz))
            {
                failureCode = "notenoughspace";
                return false;
            }

            // Builds a code such as loggingmod:treetrunk-oak-md-yes-east from wood, size, branches
            // and facing.
            var blockCode = new AssetLocation($"loggingmod:treetrunk-{strippedWood}-{size}-{branches}-{facing.Code}");
            Block placeBlock = world.GetBlock(blockCode);

            // Id 0 means the lookup found no registered block under that code.
            if (placeBlock == null || placeBlock.Id == 0)
            {
                // branches variant not registered — fall back to no
                if (branches == "yes")
                {
                    blockCode = new AssetLocation($"loggingmod:treetrunk-{strippedWood}-{size}-no-{facing.Code}");
                    placeBlock = world.GetBlock(blockCode);
                    // The branch count is zeroed along with the fallback, so the block entity
                    // never holds branches on an unbranched block.
                    branchCount = 0;
                    branches = "no";
                }
            }

            // After the optional fallback, a still-missing block aborts placement with its own
            // failure code.
            if (placeBlock == null || placeBlock.Id == 0)
            {
                failureCode = "loggingmod:trunk-noblock";
                return false;
            }

            // World changes happen only on the server; the client just reports success.
            if (world.Side == EnumAppSide.Server)
            {
                // Only the core position receives a block in this method; the other footprint
                // cells were only checked for space.
                world.BlockAccessor.SetBlock(placeBlock.Id, blockSel.Position, itemstack);
                // Force neighbour updates so the mesher re-evaluates face culling immediately
                world.BlockAccessor.TriggerNeighbourBlockUpdate(blockSel.Position);

                // Manually transfer log inventory to BETreeTrunk (TryPlaceBlock path doesn't reliably call DoPlaceBlock)
                if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BETreeTrunk placedBe)
                {
                    // Loads the logs from the stack, then sets the branch count, which may have
                    // been zeroed by the fallback above.
                    placedBe.Inventory.FromTreeAttributes(itemstack.Attributes);
                    placedBe.BranchCount = branchCount;
                    placedBe.MarkDirty(true);
                }

                // The sound is played only on the server side.
                world.PlaySoundAt(new AssetLocation("sounds/block/wood"), blockSel.Position, 0.0, null, true, 16, 0.75f);
            }

            return true;
        }

        /// <summary>
        /// Alternative placement path: runs the base placement first and copies the log inventory
        /// from the stack. It does not touch BranchCount.
        /// </summary>
        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer,
            BlockSelection blockSel, ItemStack byItemStack)
        {
            // If base placement fails, no block entity is looked up.
            if (!base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack)) return false;

            // Transfer inventory contents from the carry stack to the BE after placement
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BETreeTrunk be)
            {
                // Reads the same attribute layout that ToTreeAttributes writes in GetDrops and
                // pickup.
                be.Inventory.FromTreeAttributes(byItemStack.Attributes);
                be.MarkDirty(true);
            }

            return true;
        }

        /// <summary>
        /// Checks run in a fixed order: knife, shears, the branch gate for axe and saw, axe, saw,
        /// then empty hand. Returning true for knife or shears starts the held interaction that
        /// Step and Stop carry on.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Blocks the re-entry that would otherwise start a new hold right after Stop finished
            // one.
            if (Environment.TickCount64 < _suppressStartUntilMs) return false; // post-knife re-entry

            var hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            var heldItem = hotbarSlot?.Itemstack;

            // Without a trunk block entity at the target, nothing can be done.
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BETreeTrunk be) return false;

            if (heldItem?.Collectible?.Tool == EnumTool.Knife)
            {
                // The knife needs at least one branch to start.
                if (be.BranchCount <= 0) return false;
                return true;
            }

            if (heldItem?.Collectible?.Tool == EnumTool.Shears)
            {
                // Shears need a full sapling's worth of branches to start.
                if (be.BranchCount < SaplingBranchCost) return false;
                return true;
            }

            // When the config requires branch removal first, an axe or saw on a branched trunk
            // only shows an error. It returns true so the click counts as handled, but no logs are
            // taken.
            if ((heldItem?.Collectible?.Tool == EnumTool.Axe ||
                 heldItem?.Collectible?.Tool == EnumTool.Saw) &&
                be.BranchCount > 0 &&
                LoggingConfig.Current.RequireBranchRemovalForProcessing)
            {
                if (world.Side == EnumAppSide.Server)
                    (byPlayer as IServerPlayer)?.SendIngameError("",
                        Lang.Get("loggingmod:treetrunk-branches-first"));
                // The interaction is consumed here, so the axe and saw branches below are never
                // reached.
                return true;
            }

            // Axe path: converts logs into placed or debarked log blocks immediately, without any
            // hold.
            if (heldItem?.Collectible?.Tool == EnumTool.Axe)
            {
                // The trunk must hold at least one log for the axe path.
                if (be.Inventory.LogCount < 1) return false;
                if (world.Side == EnumAppSide.Server)
                {
                    var woodTypeAxe = be.Inventory.WoodType;
                    if (woodTypeAxe == null) return false;
                    var strippedWood = woodTypeAxe.StartsWith("grown-") ? woodTypeAxe.Substring("grown-".Length) : woodTypeAxe;

                    // With a hammer in the left hand, the axe gives debarked logs instead of
                    // placed logs.
                    bool useDebarked = byPlayer.Entity.LeftHandItemSlot?.Itemstack?.Collectible?.Tool == EnumTool.Hammer;
                    // Both outputs use the "ud" (upright) variant of the stripped wood type.
                    string outputModCode = useDebarked
                        ? $"game:debarkedlog-{strippedWood}-ud"
                        : $"game:log-placed-{strippedWood}-ud";
                    var outputBlock = world.GetBlock(new AssetLocation(outputModCode));
                    // This check runs before any log is removed, so a missing output block leaves
                    // the trunk unchanged.
                    if (outputBlock == null || outputBlock.Id == 0) return false;

                    // Despite its name, this flag is true whenever two or more logs remain, and
                    // then two logs are taken; 5 logs become 3, while 1 log becomes 0.
                    bool wasLast = be.Inventory.LogCount >= 2;
                    be.Inventory.DecrementOne();
                    if (wasLast) be.Inventory.DecrementOne();
                    // Clears the whole footprint if the inventory is now empty; otherwise it marks
                    // the block entity dirty.
                    UpdateTrunkBlock(world, blockSel.Position, be);

                    // The yield comes from config and is the same whether one or two logs were
                    // removed.
                    var outputStack = new ItemStack(outputBlock,
                        useDebarked ? LoggingConfig.Current.TreeTrunkDebarkYield : LoggingConfig.Current.TreeTrunkLogYield);
                    // Spawns the output at the trunk so it drifts toward the player, rather than
                    // inserting it into the inventory.
                    SpawnTowardPlayer(world, byPlayer, blockSel.Position, outputStack);

                    // One durability point per axe use.
                    heldItem.Collectible.DamageItem(world, byPlayer.Entity, hotbarSlot!, 1);
                    world.PlaySoundAt(new AssetLocation("sounds/block/wood"), blockSel.Position, 0.0, null, true, 16, 0.75f);
                    be.MarkDirty(true);
                }
                (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                // Both sides return true; only the client plays the first-person animation.
                return true;
            }

            // Saw path: each use takes exactly one log and gives the configured number of planks.
            if (heldItem?.Collectible?.Tool == EnumTool.Saw)
            {
                if (be.Inventory.LogCount < 1) return false;
                if (world.Side == EnumAppSide.Server)
                {
                    var woodTypeSaw = be.Inventory.WoodType;
                    if (woodTypeSaw == null) return false;
                    var strippedWood = woodTypeSaw.StartsWith("grown-") ? woodTypeSaw.Substring("grown-".Length) : woodTypeSaw;

                    // Planks are items, not blocks, so they are looked up with GetItem.
                    var plankItem = world.GetItem(new AssetLocation("game:plank-" + strippedWood));
                    if (plankItem == null || plankItem.Id == 0) return false;

                    // A missing plank item returns before this line, so no log is lost in that
                    // case.
                    be.Inventory.DecrementOne();
                    UpdateTrunkBlock(world, blockSel.Position, be);

                    var outputStack = new ItemStack(plankItem, LoggingConfig.Current.TreeTrunkPlankYield);
                    SpawnTowardPlayer(world, byPlayer, blockSel.Position, outputStack);

                    heldItem.Collectible.DamageItem(world, byPlayer.Entity, hotbarSlot!, 1);
                    // The saw sound is played at full pitch, unlike the wood sound used elsewhere.
                    world.PlaySoundAt(new AssetLocation("sounds/tool/saw"), blockSel.Position, 0.0, null, true, 16, 1f);
                    be.MarkDirty(true);
                }
                (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                return true;
            }

            // Empty hand — pick up the trunk as an item (with inventory in attributes)
            if (heldItem == null)
            {
                // The client reports success; only the server builds the stack and removes blocks.
                if (world.Side != EnumAppSide.Server) return true;

                var posBlock = world.BlockAccessor.GetBlock(blockSel.Position);
                // The current branches variant is carried over to the item form.
                string branches = posBlock.Variant.ContainsKey("branches") ? posBlock.Variant["branches"] : "no";

                // The item block is chosen from the current log count, so a trunk cut down from 20
                // logs to 7 comes back as an sm item.
                Block? itemBlock = GetTrunkItemBlock(world, be.Inventory.WoodType, be.Inventory.LogCount, branches);
                if (itemBlock == null) return false;

                var drop = new ItemStack(itemBlock, 1);
                // The inventory is written into the stack before it is cleared on the block
                // entity.
                be.Inventory.ToTreeAttributes(drop.Attributes);
                // branchCount is stored only when positive, and TryPlaceBlock reads a missing key
                // as 0.
                if (be.BranchCount > 0) drop.Attributes.SetInt("branchCount", be.BranchCount);
                // Clearing before the cells are removed leaves no logs in the block entity being
                // destroyed.
                be.Inventory.Clear();
                be.MarkDirty();

                // The footprint comes from the placed block's size and side variants; missing
                // variants give the 1x1x1 default.
                var (sx, sy, sz, cx, cy, cz) = GetMultiblockDims(
                    posBlock.Variant.ContainsKey("size") ? posBlock.Variant["size"] : "xs",
                    posBlock.Variant.ContainsKey("side") ? posBlock.Variant["side"] : "north");
                // Every cell of the box is set to air, including the core.
                for (int x = 0; x < sx; x++)
                for (int y = 0; y < sy; y++)
                for (int z = 0; z < sz; z++)
                    world.BlockAccessor.SetBlock(0, blockSel.Position.AddCopy(x - cx, y - cy, z - cz));

                // If the player's inventory is full, the stack drops at the block's center
                // instead.
                if (!byPlayer.InventoryManager.TryGiveItemstack(drop))
                    world.SpawnItemEntity(drop, blockSel.Position.ToVec3d().Add(0.5, 0.5, 0.5));
                world.PlaySoundAt(new AssetLocation("sounds/block/wood"), blockSel.Position, 0.0, null, true, 16, 0.75f);
                return true;
            }

            // Any other held item leaves the interaction unhandled.
            return false;
        }

        /// <summary>
        /// Runs every tick while the player holds the interaction. It rechecks the tool and branch
        /// count because either can change mid-hold.
        /// </summary>
        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // The held item's tool type decides which checks apply below.
            var tool = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible?.Tool;
            if (tool != EnumTool.Knife && tool != EnumTool.Shears)
            {
                // Switching away from knife or shears cancels the hold and hides the bar.
                _progress.Clear(world);
                return false;
            }

            // The hold also stops if the trunk block entity is gone.
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BETreeTrunk be)
            {
                _progress.Clear(world);
                return false;
            }

            // Stops the knife hold once the trunk has no branches.
            if (tool == EnumTool.Knife && be.BranchCount <= 0)
            {
                _progress.Clear(world);
                return false;
            }

            // Stops the shears hold once fewer than 12 branches remain.
            if (tool == EnumTool.Shears && be.BranchCount < SaplingBranchCost)
            {
                _progress.Clear(world);
                return false;
            }

            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
            // The bar shows elapsed time against the two-second duration.
            _progress.Update(world, secondsUsed, BranchRemoveDuration);
            // Returning false at two seconds ends the hold, and the engine then calls Stop.
            return secondsUsed < BranchRemoveDuration;
        }

        /// <summary>
        /// Completes a knife or shears action if the hold lasted long enough; early releases only
        /// clear the bar.
        /// </summary>
        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            _progress.Clear(world);
            // A release before 1.9 seconds does nothing, and suppression is not set in that case.
            if (secondsUsed < BranchRemoveDuration - 0.1f) return;
            // Set on both sides before the tool checks, so the next Start is ignored for 300 ms.
            _suppressStartUntilMs = Environment.TickCount64 + 300L;

            var tool = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible?.Tool;
            var hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            var heldItem = hotbarSlot?.Itemstack;

            // Only knife and shears complete here, and only the server changes the world.
            if (tool != EnumTool.Knife && tool != EnumTool.Shears) return;
            if (world.Side != EnumAppSide.Server) return;
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BETreeTrunk be) return;

            // Knife path: removes all branches at once.
            if (tool == EnumTool.Knife)
            {
                if (be.BranchCount <= 0) return;
                // Every branch becomes one stick unless the hook changes the count; for example, 7
                // branches give 7 sticks.
                int baseSticks = be.BranchCount;
                int stickCount = StickYieldModifier?.Invoke(byPlayer, baseSticks) ?? baseSticks;
                // Branches are reset before any blocks or items are spawned.
                be.BranchCount = 0;
                be.MarkDirty(true);

                var blockAtPos = world.BlockAccessor.GetBlock(blockSel.Position);
                // Missing variants fall back to oak, xs and north when the unbranched code is
                // built.
                string woodPart = blockAtPos.Variant.ContainsKey("wood") ? blockAtPos.Variant["wood"] : "oak";
                string sizePart = blockAtPos.Variant.ContainsKey("size") ? blockAtPos.Variant["size"] : "xs";
                string sidePart = blockAtPos.Variant.ContainsKey("side") ? blockAtPos.Variant["side"] : "north";

                var newTrunkBlock = world.GetBlock(new AssetLocation($"loggingmod:treetrunk-{woodPart}-{sizePart}-no-{sidePart}"));
                // The swap happens only when a different, registered unbranched block exists.
                if (newTrunkBlock != null && newTrunkBlock.Id != 0 && newTrunkBlock.Id != blockAtPos.Id)
                {
                    world.BlockAccessor.ExchangeBlock(newTrunkBlock.Id, blockSel.Position);
                }

                var stickItem = world.GetItem(new AssetLocation("game:stick"));
                // If the stick item is not registered, no sticks are spawned but the branches are
                // still gone.
                if (stickItem != null) SpawnTowardPlayer(world, byPlayer, blockSel.Position, new ItemStack(stickItem, stickCount));

                // Knife wear equals the stick count, so 7 sticks cost 7 durability.
                heldItem!.Collectible.DamageItem(world, byPlayer.Entity, hotbarSlot!, stickCount);
                world.PlaySoundAt(new AssetLocation("sounds/block/leaves"), blockSel.Position, 0.0, null, true, 16, 1f);
            }
            else // Shears
            {
                // Rechecked here because the branch count may have dropped since Step.
                if (be.BranchCount < SaplingBranchCost) return;
                var woodTypeSap = be.Inventory.WoodType;
                if (woodTypeSap == null) return;
                var strippedSapWood = woodTypeSap.StartsWith("grown-") ? woodTypeSap.Substring("grown-".Length) : woodTypeSap;
                // Saplings are blocks, looked up as game:sapling-<wood>-free.
                var saplingItem = world.GetBlock(new AssetLocation("game:sapling-" + strippedSapWood + "-free"));
                if (saplingItem == null || saplingItem.Id == 0) return;

                // Subtraction leaves any remainder, for example 18 becomes 6.
                be.BranchCount -= SaplingBranchCost;
                // Once no branches remain, the block is swapped to its unbranched variant.
                if (be.BranchCount <= 0)
                {
                    var sapBlockAtPos = world.BlockAccessor.GetBlock(blockSel.Position);
                    var noBranchBlock = world.GetBlock(sapBlockAtPos.CodeWithVariant("branches", "no"));
                    if (noBranchBlock != null && noBranchBlock.Id != 0 && noBranchBlock.Id != sapBlockAtPos.Id)
                        world.BlockAccessor.ExchangeBlock(noBranchBlock.Id, blockSel.Position);
                }
                be.MarkDirty(true);

                SpawnTowardPlayer(world, byPlayer, blockSel.Position, new ItemStack(saplingItem, 1));
                // A null hook means no bonus sapling.
                if (BonusSaplingRoll?.Invoke(byPlayer) ?? false)
                {
                    SpawnTowardPlayer(world, byPlayer, blockSel.Position, new ItemStack(saplingItem, 1));
                }

                // Shears wear one point per sapling cut, including a bonus roll.
                heldItem!.Collectible.DamageItem(world, byPlayer.Entity, hotbarSlot!, 1);
                world.PlaySoundAt(new AssetLocation("sounds/block/leaves"), blockSel.Position, 0.0, null, true, 16, 1f);
            }
        }

        /// <summary>
        /// Always allows the hold to be cancelled, whatever the reason.
        /// </summary>
        public override bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason)
            => true;

        /// <summary>
        /// Drops output at the block center, moving toward the player.
        /// </summary>
        private static void SpawnTowardPlayer(IWorldAccessor world, IPlayer byPlayer, BlockPos fromPos, ItemStack output)
        {
            // The spawn point is the center of the trunk block.
            var spawnPos = fromPos.ToVec3d().Add(0.5, 0.5, 0.5);
            // Aims at a point half the eye height above the player's position, normalized to a
            // speed of 0.15.
            var towardPlayer = byPlayer.Entity.Pos.XYZ
                .Add(0, byPlayer.Entity.LocalEyePos.Y * 0.5, 0)
                .Sub(spawnPos).Normalize().Mul(0.15);
            world.SpawnItemEntity(output, spawnPos, towardPlayer);
        }

        /// <summary>
        /// Removes the whole multiblock when no logs remain; otherwise it only marks the block
        /// entity dirty.
        /// </summary>
        private static void UpdateTrunkBlock(IWorldAccessor world, BlockPos pos, BETreeTrunk be)
        {
            if (be.Inventory.LogCount <= 0)
            {
                // Last log removed — clear all multiblock cells including core
                var block = world.BlockAccessor.GetBlock(pos);
                // Missing variants default to xs and north, which map to a single cell.
                string size = block.Variant.ContainsKey("size") ? block.Variant["size"] : "xs";
                string side = block.Variant.ContainsKey("side") ? block.Variant["side"] : "north";
                var (sx, sy, sz, cx, cy, cz) = GetMultiblockDims(size, side);
                // Loops over the same box as placement, relative to the core, and sets every cell
                // to air.
                for (int x = 0; x < sx; x++)
                for (int y = 0; y < sy; y++)
                for (int z = 0; z < sz; z++)
                    world.BlockAccessor.SetBlock(0, pos.AddCopy(x - cx, y - cy, z - cz));
            }
            else
            {
                // The block entity is still present, so only a dirty mark is needed here.
                be.MarkDirty(true);
            }
        }

        /// <summary>
        /// Resolves the carried item block. It always uses the north facing, strips "grown-", and
        /// uses xs when logCount is 0 or below.
        /// </summary>
        private static Block? GetTrunkItemBlock(IWorldAccessor world, string? woodType, int logCount = 0, string branches = "no")
        {
            // A null wood type falls back to oak.
            string wp = woodType ?? "oak";
            if (wp.StartsWith("grown-")) wp = wp.Substring("grown-".Length);
            // The size class is recomputed from the log count rather than read from the placed
            // block.
            string sizeClass = logCount > 0 ? GetSizeClass(logCount) : "xs";
            Block block = world.GetBlock(new AssetLocation($"loggingmod:treetrunk-{wp}-{sizeClass}-{branches}-north"));
            // An unregistered combination falls back to the plain oak xs unbranched item, while
            // the stack's attributes still hold the real inventory.
            if (block == null || block.Id == 0)
                block = world.GetBlock(new AssetLocation("loggingmod:treetrunk-oak-xs-no-north"));
            // Returns null only when even the fallback block is not registered.
            return block != null && block.Id != 0 ? block : null;
        }

        /// <summary>
        /// Breaking the trunk yields one trunk item carrying its logs and branches; an empty trunk
        /// drops nothing. The quantity multiplier is not used.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer? byPlayer, float dropQuantityMultiplier = 1f)
        {
            // Drop the trunk item with inventory intact
            if (world.BlockAccessor.GetBlockEntity(pos) is BETreeTrunk be && !be.Inventory.Empty)
            {
                // The branches variant is read from the placed block so the dropped item matches.
                var posBlock = world.BlockAccessor.GetBlock(pos);
                string branches = posBlock.Variant.ContainsKey("branches") ? posBlock.Variant["branches"] : "no";
                // The item block is chosen the same way as in the empty-hand pickup.
                Block? itemBlock = GetTrunkItemBlock(world, be.Inventory.WoodType, be.Inventory.LogCount, branches);
                if (itemBlock != null)
                {
                    var drop = new ItemStack(itemBlock, 1);
                    be.Inventory.ToTreeAttributes(drop.Attributes);
                    // Branches are preserved only when there are some, as in pickup.
                    if (be.BranchCount > 0) drop.Attributes.SetInt("branchCount", be.BranchCount);
                    return new[] { drop };
                }
            }
            // Returns no items when there is no block entity, no logs, or no resolvable item
            // block.
            return Array.Empty<ItemStack>();
        }

        /// <summary>
        /// Builds the same stack as GetDrops but leaves the block entity untouched.
        /// </summary>
        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            // Middle-click: return a trunk item with this block's inventory — a real copy without destroying the trunk
            if (world.BlockAccessor.GetBlockEntity(pos) is BETreeTrunk be && !be.Inventory.Empty)
            {
                var posBlock = world.BlockAccessor.GetBlock(pos);
                string branches = posBlock.Variant.ContainsKey("branches") ? posBlock.Variant["branches"] : "no";
                // Uses the same item lookup as GetDrops, so the picked stack matches the drop.
                Block? itemBlock = GetTrunkItemBlock(world, be.Inventory.WoodType, be.Inventory.LogCount, branches);
                if (itemBlock != null)
                {
                    var drop = new ItemStack(itemBlock, 1);
                    be.Inventory.ToTreeAttributes(drop.Attributes);
                    if (be.BranchCount > 0) drop.Attributes.SetInt("branchCount", be.BranchCount);
                    return drop;
                }
            }
            // Falls back to the base pick result when the trunk is empty or no item block is
            // found.
            return base.OnPickBlock(world, pos);
        }

        /// <summary>
        /// Trunk stacks never merge, because each carries its own inventory in its attributes.
        /// </summary>
        public override int GetMergableQuantity(ItemStack? sinkStack, ItemStack? sourceStack, EnumMergePriority priority)
            => 0;

        /// <summary>
        /// Shows carry contents (wood type, log count) and charred/resin status in the inventory hover description.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The base info is appended first; the trunk details follow.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            // A throwaway inventory used only to read the stack's attributes.
            var inv = new TreeTrunkInventory(world.Api, null!);
            if (inSlot.Itemstack == null) return;
            inv.FromTreeAttributes(inSlot.Itemstack.Attributes);

            // Wood and log lines appear only when the inventory holds logs.
            if (!inv.Empty)
            {
                string woodName = inv.WoodType ?? "unknown";
                // The wood name is passed through a localized key of the form wood-<type>.
                dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-wood", Lang.Get("loggingmod:wood-" + woodName, woodName)));
                dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-logs", inv.LogCount));
            }

            // Resin lines appear only when a positive resinMaxMl is stored.
            float resinMax = inSlot.Itemstack.Attributes.GetFloat("resinMaxMl", 0);
            if (resinMax > 0)
            {
                bool charred = inSlot.Itemstack.Attributes.GetBool("charred", false);
                // A charred trunk shows the charred line in place of the resin amount.
                if (charred)
                {
                    dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-charred"));
                }
                else
                {
                    float resinDrained = inSlot.Itemstack.Attributes.GetFloat("resinDrainedMl", 0);
                    // Remaining resin is the maximum minus the drained amount; 500 max with 120
                    // drained shows 380 of 500, truncated to integers.
                    float resinRemaining = resinMax - resinDrained;
                    dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-resin", (int)resinRemaining, (int)resinMax));
                }
            }
        }

        /// <summary>
        /// The help entries are built once per Api and cached under a fixed key, then joined with
        /// the base entries.
        /// </summary>
        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            var interactions = ObjectCacheUtil.GetOrCreate(world.Api, "loggingmod-wi-treetrunk", () =>
            {
                // Scans all collectibles once to list every knife as an example item for the hint.
                ItemStack[] knives = world.Collectibles
                    .Where(c => c?.Tool == EnumTool.Knife)
                    .Select(c => new ItemStack(c, 1))
                    .ToArray();

                // Lists every saw as an example item for the saw hint.
                ItemStack[] saws = world.Collectibles
                    .Where(c => c?.Tool == EnumTool.Saw)
                    .Select(c => new ItemStack(c, 1))
                    .ToArray();

                // Lists every axe as an example item for the axe hint.
                ItemStack[] axes = world.Collectibles
                    .Where(c => c?.Tool == EnumTool.Axe)
                    .Select(c => new ItemStack(c, 1))
                    .ToArray();

                // Lists every shears item as an example item for the shears hint.
                ItemStack[] shears = world.Collectibles
                    .Where(c => c?.Tool == EnumTool.Shears)
                    .Select(c => new ItemStack(c, 1))
                    .ToArray();

                // The entries appear in this order: knife, shears, empty-hand pickup, axe, saw.
                return new[]
                {
                    new WorldInteraction
                    {
                        ActionLangCode = "loggingmod:wi-treetrunk-knife",
                        MouseButton = EnumMouseButton.Right,
                        Itemstacks = knives
                    },
                    new WorldInteraction
                    {
                        ActionLangCode = "loggingmod:wi-treetrunk-shears",
                        MouseButton = EnumMouseButton.Right,
                        Itemstacks = shears
                    },
                    new WorldInteraction
                    {
                        ActionLangCode = "loggingmod:wi-treetrunk-pickup",
                        MouseButton = EnumMouseButton.Right,
                        RequireFreeHand = true
                    },
                    new WorldInteraction
                    {
                        ActionLangCode = "loggingmod:wi-treetrunk-axe",
                        MouseButton = EnumMouseButton.Right,
                        Itemstacks = axes
                    },
                    new WorldInteraction
                    {
                        ActionLangCode = "loggingmod:wi-treetrunk-saw",
                        MouseButton = EnumMouseButton.Right,
                        Itemstacks = saws,
                    },
                };
            });

            // Adds the base block's help after the trunk-specific entries.
            return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
    }
}
