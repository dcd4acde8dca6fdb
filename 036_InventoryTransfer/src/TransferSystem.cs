using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;

namespace InventoryTransfer
{
    public class TransferSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            api.RegisterBlockEntityClass("ImportChest", typeof(BlockEntityImportChest));
        }

        public override void StartServerSide(Vintagestory.API.Server.ICoreServerAPI api)
        {
            api.ChatCommands.Create("exportinv")
                .WithDescription("Exports inventory, nearby containers (as furniture), decor, windmill/mechanical parts; excludes liquids (Radius 30). Add '--all' to also scan every placed crafted build block (walls/floors/doors/etc., skipping natural terrain).")
                .RequiresPrivilege(Privilege.controlserver)
                .WithArgs(api.ChatCommands.Parsers.OptionalWord("mode"))
                .HandleWith(OnCmdExport);

            api.ChatCommands.Create("importinv")
                .WithDescription("Imports inventory with Audit Report")
                .RequiresPrivilege(Privilege.controlserver)
                .HandleWith(OnCmdImport);
        }

        private TextCommandResult OnCmdExport(TextCommandCallingArgs args)
        {
            IServerPlayer player = args.Caller.Player as IServerPlayer;

            // Default export: held items, nearby containers (as furniture), decor, and
            // windmill/mechanical parts. Passing `--all` additionally scans every placed crafted
            // build block (walls, floors, doors...) within the radius-30 block walk below,
            // skipping natural terrain.
            string modeArg = args.Parsers.Count > 0 ? args[0] as string : null;
            bool allBlocks = !string.IsNullOrEmpty(modeArg)
                && modeArg.TrimStart('-').Equals("all", StringComparison.OrdinalIgnoreCase);

            // Refuse to export from Creative mode — player inventory would contain creative-mode
            // held items and the import's TryGiveItemstack would always succeed (free space in
            // creative), so the overflow chest path would never fire and items would effectively
            // be lost into creative storage. Export from Survival only.
            if (player.WorldData.CurrentGameMode == EnumGameMode.Creative)
            {
                return TextCommandResult.Error(
                    "Export aborted: you are in Creative mode. Creative-mode inventory will be scooped into the manifest and on import TryGiveItemstack always succeeds, so the overflow import chests will never spawn and items will be lost into creative storage. Switch to Survival, then run /exportinv again.");
            }

            var dataToSave = new SavedInventoryData();
            int count = 0;
            int filteredItems = 0;
            int containersScanned = 0;

            // Track each slot alongside its source so the audit can report per-category
            // counts. Categories: "player" (hotbar, backpack, character, mouse),
            // "container" (contents of nearby chests/barrels/etc.), "container_block" (the
            // containers themselves, picked as furniture), "decor" (banners, tapestries,
            // paintings... picked up via OnPickBlock), "mechanical" (windmill/mechanical parts),
            // "block" (crafted build blocks, only with --all) and "bag" (contents pulled out of
            // held bags and exported per-stack).
            var allSlots = new List<(ItemSlot slot, string source)>();

            // 1. ADD PLAYER ITEMS (Hotbar, Character, Mouse, then Backpack)
            string[] playerInvs = { "hotbar", "character", "mouse" };
            foreach (var invName in playerInvs)
            {
                var inv = player.InventoryManager.GetOwnInventory(invName);
                if (inv != null)
                {
                    foreach (var slot in inv) allSlots.Add((slot, "player"));
                }
            }

            var backpackInv = player.InventoryManager.GetOwnInventory("backpack");
            if (backpackInv != null)
            {
                foreach (var slot in backpackInv)
                {
                    if (slot.Empty) continue;
                    if (slot is ItemSlotBagContent)
                    {
                        // Slots inside equipped bags are skipped; bag contents are extracted
                        // from the bag items themselves further below.
                        continue;
                    }
                    allSlots.Add((slot, "player"));
                }
            }

            // 2. WALK NEARBY BLOCKS (Radius 30) — EXPORT VISIBLE CONTAINERS AS WHOLE BLOCKS
            // Things exported from each placed block here:
            //   a) Container blocks with BE inventories: scan their contents and also export the
            //      block itself as a furniture item with the "container_block" source.
            //   b) Decor blocks (banners, paintings, tapestries, rugs, carpets, lanterns, glass)
            //      pulled via OnPickBlock and exported as "decor".
            int radius = 30;
            var playerPos = player.Entity.Pos.AsBlockPos;
            var acc = player.Entity.World.BlockAccessor;
            var start = playerPos.AddCopy(-radius, -radius, -radius);
            var end = playerPos.AddCopy(radius, radius, radius);

            int decorPicked = 0;
            int containerBlocksPicked = 0;
            int mechanicalPicked = 0;
            int buildBlocksPicked = 0;

            acc.WalkBlocks(start, end, (block, x, y, z) =>
            {
                var pos = new BlockPos(x, y, z);
                var be = player.Entity.World.BlockAccessor.GetBlockEntity(pos);

                // (a) Container-with-inventory path: chests / barrels / crates / etc. implement
                // IBlockEntityContainer. Non-null Inventory only, so block entities without an
                // inventory are skipped.
                if (be is IBlockEntityContainer chestBE && chestBE.Inventory != null)
                {
                    containersScanned++;
                    foreach (var slot in chestBE.Inventory)
                    {
                        if (!slot.Empty) allSlots.Add((slot, "container"));
                    }

                    // Also export the container itself as a furniture item. The pick-block item
                    // retains block subtype & attributes, so the round-trip is self-consistent.
                    var pbStack = block.OnPickBlock(player.Entity.World, pos);
                    if (pbStack != null && pbStack.StackSize > 0)
                    {
                        allSlots.Add((new DummySlot(pbStack), "container_block"));
                        containerBlocksPicked++;
                    }
                    return;
                }

                // (b) Decor-only path (banners, tapestries, paintings, rugs, carpets, lanterns, glass).
                // Keep this scoped away from natural terrain — a wider net would portray every rock,
                // ore, and piece of equipment within 30 blocks as furniture.
                var blockPath = block.Code?.Path ?? "";
                bool decorCandidate =
                    blockPath.Contains("banner")     || blockPath.Contains("tapestry") ||
                    blockPath.Contains("painting")   || blockPath.Contains("rug")      ||
                    blockPath.Contains("carpet")     || blockPath.Contains("lantern")  ||
                    blockPath.Contains("glass");
                if (decorCandidate)
                {
                    var pbStack = block.OnPickBlock(player.Entity.World, pos);
                    if (pbStack != null && pbStack.StackSize > 0)
                    {
                        allSlots.Add((new DummySlot(pbStack), "decor"));
                        decorPicked++;
                    }
                    return;
                }

                // (b') Windmill/mechanical-parts path: windmill rotors, axles, gears,
                // transmissions, etc. have no inventory, so decorCandidate misses them. Export them
                // via OnPickBlock with source "mechanical" so the category stays auditable.
                bool mechanicalCandidate =
                    blockPath.Contains("windmill")  || blockPath.Contains("rotor")      ||
                    blockPath.Contains("axle")     || blockPath.Contains("gear")       ||
                    blockPath.Contains("transmission") || blockPath.Contains("clutch")  ||
                    blockPath.Contains("brake")      || blockPath.Contains("toggle");
                if (mechanicalCandidate)
                {
                    var pbStack = block.OnPickBlock(player.Entity.World, pos);
                    if (pbStack != null && pbStack.StackSize > 0)
                    {
                        allSlots.Add((new DummySlot(pbStack), "mechanical"));
                        mechanicalPicked++;
                    }
                    return;
                }

                // (c) Build-block path (opt-in, /exportinv --all): when the holder asks for it, also
                // export every other player-crafted placed block so a build moves wholesale between
                // worlds. Containers/decor/mechanical are handled in (a)/(b)/(b') above with their
                // own sources; this only picks up the remaining building materials, gated through
                // IsCraftedBuildBlock so natural terrain stays out and the no-args behaviour is
                // unchanged.
                if (allBlocks && IsCraftedBuildBlock(block))
                {
                    var pbStack = block.OnPickBlock(player.Entity.World, pos);
                    if (pbStack != null && pbStack.StackSize > 0)
                    {
                        allSlots.Add((new DummySlot(pbStack), "block"));
                        buildBlocksPicked++;
                    }
                }
            }, false);

            // 2c. EXTRACT BAG CONTENTS
            // Walk every slot collected so far (hotbar, backpack, containers, decor...) and pull out
            // anything implementing IHeldBag. GetContents hands back the stacks a carried bag/pouch
            // is holding. Those contents become their own manifest entries tagged "bag". Nested bags
            // are queued as well, and the loop is capped at 20,000 iterations so a pathological
            // cycle can never hang.
            int bagItemsExtracted = 0;
            var bagWorkQueue = new Queue<ItemStack>();
            foreach (var (slot, source) in allSlots)
            {
                if (!slot.Empty && source != "container_block") bagWorkQueue.Enqueue(slot.Itemstack);
            }
            int extractLimit = 20000;
            while (bagWorkQueue.Count > 0 && extractLimit-- > 0)
            {
                var candidate = bagWorkQueue.Dequeue();
                var heldBag = candidate?.Collectible?.GetCollectibleInterface<IHeldBag>();
                if (heldBag == null || heldBag.IsEmpty(candidate)) continue;

                ItemStack[] bagContents;
                try
                {
                    bagContents = heldBag.GetContents(candidate, player.Entity.World);
                }
                catch
                {
                    continue; // some bag types can throw when deserializing weird stashed data; skip safely
                }
                if (bagContents == null) continue;

                foreach (var bagStack in bagContents)
                {
                    if (bagStack == null) continue;
                    bagStack.ResolveBlockOrItem(player.Entity.World);
                    if (bagStack.Collectible == null) continue;
                    allSlots.Add((new DummySlot(bagStack), "bag"));
                    bagItemsExtracted++;
                    // Queue nested: a bag holding another bag gets its contents picked up too,
                    // capped by the outer extractLimit so an Ouroboros-level cycle can't hang.
                    bagWorkQueue.Enqueue(bagStack);
                }
            }

            var filteredCounts = new Dictionary<string, int>();

            foreach (var entry in allSlots)
            {
                var slot = entry.slot;
                var source = entry.source;
                if (slot.Empty) continue;

                var stack = slot.Itemstack;
                if (stack.Collectible.Code.Path.Contains("portion"))
                {
                    filteredItems += stack.StackSize; // BLOCK SOUP PORTIONS
                    continue;
                }

                // Block Filter: strip raw building material (stone, soil, gravel, sand, cobblestone,
                // plaster, planks, logs) but keep chests, torches and molds
                if (stack.Class == EnumItemClass.Block && source != "container_block" && source != "decor" && source != "bag" && source != "mechanical" && source != "block")
                {
                    var block = stack.Block;
                    if (!block.Code.Path.Contains("chest") && !block.Code.Path.Contains("torch") && !block.Code.Path.Contains("mold") &&
                        ((block.BlockMaterial == EnumBlockMaterial.Stone || block.BlockMaterial == EnumBlockMaterial.Soil || block.BlockMaterial == EnumBlockMaterial.Gravel || block.BlockMaterial == EnumBlockMaterial.Sand ||
                         block.Code.Path.Contains("cobblestone") || block.Code.Path.Contains("plaster") || block.Code.Path.Contains("planks"))
                        || block.Code.Path.Contains("log")))
                    {
                        filteredItems += stack.StackSize;
                        continue;
                    }
                }

                var item = new TransferableItem();
                item.ItemCode = stack.Collectible.Code.ToString();
                item.ItemType = stack.Class == EnumItemClass.Block ? "Block" : "Item";
                item.Quantity = stack.StackSize;
                item.Source = source;
                if (stack.Attributes != null)
                {
                    using (var ms = new MemoryStream())
                    using (var writer = new BinaryWriter(ms))
                    {
                        stack.Attributes.ToBytes(writer);
                        item.AttributesBase64 = Convert.ToBase64String(ms.ToArray());
                    }
                }

                dataToSave.Items.Add(item);
                count++;
                filteredCounts[source] = filteredCounts.GetValueOrDefault(source, 0) + 1;
            }

            // Deterministically sort manifest items so two exports of the same inventory compare
            // equal regardless of WalkBlocks iteration order. Decor entries are placed last; sort on
            // (IsDecor, ItemCode, AttributesBase64).
            dataToSave.Items = dataToSave.Items
                .OrderBy(it => it.Source == "decor" ? 1 : 0)
                .ThenBy(it => it.ItemCode, StringComparer.Ordinal)
                .ThenBy(it => it.AttributesBase64 ?? "", StringComparer.Ordinal)
                .ToList();

            args.Caller.Player.Entity.Api.StoreModConfig<SavedInventoryData>(dataToSave, "calvoza_inventory_transfer_" + player.PlayerName + ".json");

            // Source breakdown: how many entries each source contributed to the manifest --
            // lets the holder audit the export before relying on it.
            var sourceBreakdown = string.Join(", ",
                filteredCounts.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}={kv.Value}"));

            return TextCommandResult.Success(
                $"Export Complete.\n" +
                $"Scanned {containersScanned} containers.\n" +
                $"Picked {containerBlocksPicked} container blocks (incl. empty furniture).\n" +
                $"Picked {decorPicked} decor blocks.\n" +
                $"Picked {mechanicalPicked} windmill/mechanical parts.\n" +
                (allBlocks ? $"Picked {buildBlocksPicked} build blocks (--all).\n" : "") +
                $"Extracted {bagItemsExtracted} items from held bags.\n" +
                $"By source — {sourceBreakdown}\n" +
                $"Saved {count} items.\n" +
                $"Filtered {filteredItems} blocks.");
        }

        /// <summary>
        /// Narrow filter for /exportinv --all: includes the blocks a player actually crafts with
        /// (wood, stone, metal, glass, ceramic, cloth, brick) so a full build — walls, floors,
        /// roofs, doors — follows you between worlds, while leaving natural terrain (logs, trees,
        /// saplings, rock, ore, crystals) out. Air blocks and other materials are skipped.
        /// </summary>
        private static bool IsCraftedBuildBlock(Block block)
        {
            if (block == null || block.Id == 0) return false;
            var path = block.Code?.Path ?? "";
            switch (block.BlockMaterial)
            {
                case EnumBlockMaterial.Metal:
                case EnumBlockMaterial.Glass:
                case EnumBlockMaterial.Ceramic:
                case EnumBlockMaterial.Cloth:
                case EnumBlockMaterial.Brick:
                    return true;
                case EnumBlockMaterial.Wood:
                    return !path.StartsWith("log") && !path.StartsWith("fruittree")
                        && !path.StartsWith("sapling") && !path.Contains("tree");
                case EnumBlockMaterial.Stone:
                    return !path.StartsWith("rock") && !path.StartsWith("ore")
                        && !path.StartsWith("sandstone") && !path.Contains("crystal");
                default:
                    return false; // Soil, Leaves, Snow, Liquid, Gravel/Sand, Plant, Mantle, Lava, Air...
            }
        }

        private TextCommandResult OnCmdImport(TextCommandCallingArgs args)
        {
            IServerPlayer player = args.Caller.Player as IServerPlayer;

            // Refuse to import into Creative mode — TryGiveItemstack always succeeds there, so the
            // overflow chests never spawn and the items vanish into the creative inventory.
            if (player.WorldData.CurrentGameMode == EnumGameMode.Creative)
            {
                return TextCommandResult.Error(
                    "Import aborted: you are in Creative mode. TryGiveItemstack always succeeds in Creative, so the overflow import chests will never spawn and your exported items will vanish into the creative inventory. Switch to Survival, then run /importinv.");
            }

            var api = args.Caller.Player.Entity.Api as ICoreServerAPI;
            var dataToLoad = api.LoadModConfig<SavedInventoryData>("calvoza_inventory_transfer_" + player.PlayerName + ".json");

            if (dataToLoad == null || dataToLoad.Items.Count == 0)
                return TextCommandResult.Error("No exported data found.");

            int totalAdded = 0;
            int landedTotal = 0;
            int landedInChests = 0;
            int liquidsEmptied = 0;
            List<string> missingItems = new List<string>();
            var bySource = new Dictionary<string, int>();        // manifest counts
            var landedBySource = new Dictionary<string, int>();   // actually landed counts

            // Place overflow import chests from the player's current position rather than from
            // (0,0) — the world origin is generally unloaded. Starting locally keeps the whole
            // import flow inside chunks the player is already standing in.
            var importChestPos = player.Entity.Pos.AsBlockPos.Copy();

            // Track each manifest item by source so we can directly map what was actually
            // landed back into 'bySource' and compare against the manifest.
            foreach (var item in dataToLoad.Items)
            {
                var src = item.Source ?? "unknown";
                bySource[src] = bySource.GetValueOrDefault(src, 0) + 1;

                bool landed = false;
                // Resolve and restore with full protection
                try
                {
                    CollectibleObject resolved = null;
                    var assetLocation = new AssetLocation(item.ItemCode);

                    if (item.ItemType == "Block")
                        resolved = api.World.GetBlock(assetLocation);
                    else
                        resolved = api.World.GetItem(assetLocation);

                    if (resolved != null)
                    {
                        var resolvedStack = new ItemStack(resolved, item.Quantity);

                        // Detect held-bag items BEFORE restoring their attributes — IHeldBag
                        // interface presence is the stable way to tell a bag/pouch/satchel apart
                        // from any other clothing item. Bags land without their stored attributes
                        // (their contents were exported as separate "bag" entries) and skip the
                        // recipeCode reset step below.
                        bool isHeldBag = resolvedStack.Collectible.GetCollectibleInterface<IHeldBag>() != null;

                        if (!isHeldBag && !string.IsNullOrEmpty(item.AttributesBase64))
                        {
                            var bytes = Convert.FromBase64String(item.AttributesBase64);
                            using (var ms = new System.IO.MemoryStream(bytes))
                            using (var reader = new System.IO.BinaryReader(ms))
                            {
                                var tree = new TreeAttribute();
                                tree.FromBytes(reader);
                                resolvedStack.Attributes = tree;
                            }
                        }

                        // Clay pot / iron pot contents reference item/block IDs from the source
                        // world. Strip the contents subtree so the pot lands empty.
                        if (resolvedStack.Attributes != null)
                        {
                            var code = item.ItemCode;
                            if ((code.Contains("claypot") || code.Contains("ironpot")) &&
                                resolvedStack.Attributes.GetTreeAttribute("contents") != null)
                            {
                                resolvedStack.Attributes.RemoveAttribute("contents");
                                resolvedStack.Attributes.RemoveAttribute("sealed");
                                missingItems.Add(item.ItemCode + " (crockpot food stripped — stale item IDs; pot imported empty)");
                            }
                        }

                        // LIQUID STRIP: buckets, watering cans, jugs and barrels carry their
                        // contents as attribute blobs, and liquids are outside the transferability
                        // window, so empty them on import. Mirrors the crockpot strip: remove the
                        // content subtree and let the vessel land empty, counted in the audit.
                        if (resolvedStack.Attributes != null)
                        {
                            var code = item.ItemCode;
                            bool isVessel = code.Contains("bucket") || code.Contains("wateringcan") ||
                                            code.Contains("jug") || code.Contains("barrel");
                            if (isVessel)
                            {
                                bool hadContent = resolvedStack.Attributes.GetTreeAttribute("contents") != null
                                    || resolvedStack.Attributes.HasAttribute("wateringSeconds");
                                if (hadContent)
                                {
                                    resolvedStack.Attributes.RemoveAttribute("contents");
                                    resolvedStack.Attributes.RemoveAttribute("wateringSeconds");
                                    resolvedStack.Attributes.RemoveAttribute("sealed");
                                    liquidsEmptied++;
                                }
                            }
                        }

                        // Food containers carrying a recipeCode reference meals from the SOURCE
                        // world. Bowls are swapped to "game:bowl-empty"; any other food container
                        // has its recipeCode/servings/contents/ingredient keys stripped so it lands
                        // empty. Skipped for held bags.
                        if (!isHeldBag && resolvedStack.Attributes != null &&
                            resolvedStack.Attributes["recipeCode"] != null) {
                            bool swappedToBowl = false;
                            var itemCodeStr = item.ItemCode;
                            bool isBowl = itemCodeStr.Contains("bowl");
                            if (isBowl) {
                                var bowlEmpty = api.World.GetItem(new AssetLocation("game:bowl-empty"));
                                if (bowlEmpty != null) {
                                    resolvedStack = new ItemStack(bowlEmpty, 1);
                                    swappedToBowl = true;
                                }
                            }
                            if (!swappedToBowl) {
                                string[] keysToStrip = { "recipeCode", "servings", "contents",
                                                         "ingr0", "ingr1", "ingr2", "ingr3",
                                                         "cookedMealProps" };
                                foreach (var key in keysToStrip) {
                                    resolvedStack.Attributes.RemoveAttribute(key);
                                }
                            }
                            missingItems.Add(item.ItemCode + " (imported as empty — food content not transferable across worlds)");
                        }

                        try
                        {
                            if (player.InventoryManager.TryGiveItemstack(resolvedStack, false))
                            {
                                // Whatever did not fit goes on to the chests.
                                StoreInOverflowChest(api, resolvedStack, ref importChestPos);
                                totalAdded++;
                                landed = true;
                            }
                            else
                            {
                                StoreInOverflowChest(api, resolvedStack, ref importChestPos);
                                // Landed only when the chests took all of it; else it is listed as missing.
                                if (resolvedStack.StackSize == 0)
                                {
                                    landedInChests++;
                                    totalAdded++;
                                    landed = true;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Fallback on errors
                            try
                            {
                                StoreInOverflowChest(api, resolvedStack, ref importChestPos);
                                if (resolvedStack.StackSize == 0)
                                {
                                    landedInChests++;
                                    totalAdded++;
                                    landed = true;
                                }
                            }
                            catch (Exception)
                            {
                                missingItems.Add(item.ItemCode + " (failed to resolve in new world)");
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Total failure
                }

                if (landed)
                {
                    landedBySource[src] = landedBySource.GetValueOrDefault(src, 0) + 1;
                }
                else
                {
                    missingItems.Add(item.ItemCode);
                }
            }

            var result = new StringBuilder();
            result.AppendLine("--- Import Audit (Calvoza) ---");
            result.AppendLine($"Manifest Total: {dataToLoad.Items.Count}");

            // Per-source audit: manifest says X items, but how many actually landed in the player's
            // inventory + overflow chests? A mismatch here shows which category dropped items.
            result.AppendLine("By source (landed / manifest):");
            foreach (var key in bySource.Keys.Union(landedBySource.Keys).OrderBy(k => k))
            {
                int manifestCount = bySource.GetValueOrDefault(key, 0);
                int landedCount = landedBySource.GetValueOrDefault(key, 0);
                string verdict = landedCount == manifestCount ? "OK" : $"MISSING {manifestCount - landedCount}";
                result.AppendLine($"  {key}: {landedCount} / {manifestCount}  [{verdict}]");
            }

            result.AppendLine($"Successfully Landed: {totalAdded}");
            result.AppendLine($" - In Pockets: {totalAdded - landedInChests}");
            result.AppendLine($" - In Chests: {landedInChests}");
            if (liquidsEmptied > 0)
            {
                result.AppendLine($"Liquid vessels emptied: {liquidsEmptied} (buckets/jugs/barrels/cans — no-liquids policy)");
            }

            if (missingItems.Count > 0)
            {
                result.AppendLine("--- MISSING ITEMS ---");
                int count = Math.Min(missingItems.Count, 5);
                for (int i = 0; i < count; i++) result.AppendLine($"[!] {missingItems[i]}");
                if (missingItems.Count > 5) result.AppendLine($"...and {missingItems.Count - 5} more.");
            }
            else
            {
                result.AppendLine("Result: 100% PERFECT TRANSFER.");
            }

            return TextCommandResult.Success(result.ToString());
        }

        // Stores the item into a chest and advances 'pos' so that the next call picks up where
        // the last one left off. This lets us stack many chests side-by-side even after one fills.
        // The chest block is looked up from the block registry by asset code so we never depend
        // on a hardcoded numeric ID.
        private void StoreInOverflowChest(ICoreServerAPI api, ItemStack stack, ref BlockPos pos)
        {
            int iterationLimit = 256;
            while (stack.StackSize > 0 && iterationLimit-- > 0)
            {
                // Ensure a chest-like container block exists at 'pos'. A freshly placed chest spawns
                // a block entity implementing IBlockEntityContainer, so we don't need to seed its
                // Inventory ourselves.
                var be = api.World.BlockAccessor.GetBlockEntity(pos);
                var container = be as IBlockEntityContainer;
                if (container == null)
                {
                    if (api.World.BlockAccessor.GetBlock(pos).Id != 0)
                    {
                        pos.East();
                        continue;
                    }
                    // Prefer our own import chest block. Fall back to the game's chest if it is
                    // missing, and finally to the game's trunk as a last resort.
                    var importChest = api.World.GetBlock(new AssetLocation("inventorytransfer:importchest-east"));
                    if (importChest == null)
                        importChest = api.World.GetBlock(new AssetLocation("game:chest-east"));
                    if (importChest == null)
                        importChest = api.World.GetBlock(new AssetLocation("game:trunk-east"));
                    if (importChest != null)
                    {
                        api.World.BlockAccessor.SetBlock(importChest.Id, pos);
                        be = api.World.BlockAccessor.GetBlockEntity(pos);
                        container = be as IBlockEntityContainer;
                    }
                }

                if (container != null && container.Inventory != null)
                {
                    // First pass: merge with any existing stack of the same item that's under its stack ceiling.
                    foreach (var slot in container.Inventory)
                    {
                        if (stack.StackSize <= 0) break;
                        if (slot.Empty) continue;
                        if (slot.Itemstack.Equals(api.World, stack))
                        {
                            int stackMax = slot.Itemstack.Collectible.MaxStackSize;
                            int room = stackMax - slot.Itemstack.StackSize;
                            if (room > 0)
                            {
                                int take = Math.Min(room, stack.StackSize);
                                slot.Itemstack.StackSize += take;
                                stack.StackSize -= take;
                                slot.MarkDirty();
                            }
                        }
                    }

                    // Second pass: drop whatever is left into empty slots.
                    foreach (var slot in container.Inventory)
                    {
                        if (stack.StackSize <= 0) break;
                        if (!slot.Empty) continue;

                        int take = Math.Min(stack.StackSize, stack.Collectible.MaxStackSize);
                        var newStack = stack.Clone();
                        newStack.StackSize = take;
                        slot.Itemstack = newStack;
                        stack.StackSize -= take;
                        slot.MarkDirty();
                    }
                }

                // If this chest is full, step East and try the next one. The counter keeps the import
                // exhaustible even if no chest can be placed.
                if (stack.StackSize > 0) pos.East();
            }
        }
    }
}
