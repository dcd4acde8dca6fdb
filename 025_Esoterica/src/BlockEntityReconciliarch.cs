/*
 * Runs a timed crafting block that turns two gray lore items into one lore book. A 100 ms server
 * tick adds to reconcileTime while CanReconcile holds, and once maxReconcileTime seconds pass,
 * ReconcileBooks picks the output. If a known candle bunch sits directly above, it makes the
 * matching lore type; otherwise it makes a random book from a cached list. The inputs, and then
 * one candle, are used up only after the output slot has accepted the book. Progress and inventory
 * are saved in tree attributes and synced by MarkDirty, and the client opens its dialog when the
 * server sends the open packet on right click.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using Vintagestory.API.Common;

namespace Esoterica
{
    public class BlockEntityReconciliarch : BlockEntityOpenableContainer
    {
        /// <summary>
        /// Three slots: 0 and 1 are the inputs and 2 is the output.
        /// </summary>
        internal InventoryGeneric inventory;
        /// <summary>
        /// Seconds of progress, counted only on the server and sent to clients through the tree
        /// attributes so the dialog can show it.
        /// </summary>
        public float reconcileTime = 0;
        /// <summary>
        /// Progress target in seconds; with the 100 ms tick this is about 300 ticks of continuous
        /// valid input.
        /// </summary>
        public float maxReconcileTime = 30f;
        /// <summary>
        /// Only ever set on the client, by OnReceivedServerPacket, and cleared again when the
        /// dialog closes.
        /// </summary>
        private GuiDialogReconciliarch clientDialog;
        /// <summary>
        /// Cache of the lore items that resolved at load time; GetRandomLoreBook picks its output
        /// from here.
        /// </summary>
        private List<Item> loreCandidates;

        // Candle colour to the lore type it produces
        private static readonly Dictionary<string, string> CandleToLoreMap = new Dictionary<string, string>
        {
            { "red", "grail" },
            { "purple", "knock" },
            { "yellow", "lantern" },
            { "orange", "forge" },
            { "blue", "winter" },
            { "green", "edge" },
            { "gray", "moth" },
            { "pink", "heart" },
        };

        // Packet telling the client to open the dialog
        private const int UpdateReconcilePacketID = 1000;

        /// <summary>
        /// Used by the container base class to identify this inventory type.
        /// </summary>
        public override string InventoryClassName => "reconciliarch";
        public override InventoryBase Inventory => inventory;
        public virtual string DialogTitle => "Reconciliarch";

        public BlockEntityReconciliarch()
        {
            // The two null arguments leave the inventory id and api unset until LateInitialize in
            // Initialize supplies them.
            inventory = new InventoryGeneric(3, null, null);
            inventory.SlotModified += OnSlotModified;
            // Caps the output slot at one item, so a finished book has to be removed before the
            // next run can store another.
            inventory[2].MaxSlotStackSize = 1;
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // The id includes the block position, so each placed block gets its own inventory
            // identity.
            inventory.LateInitialize("reconciliarch-" + Pos, api);

            // Runs on both sides, but OnGameTick returns at once on the client.
            RegisterGameTickListener(OnGameTick, 100);

            // cache the known lore items for random outputs
            BuildLoreCandidates();
        }

        /// <summary>
        /// dt is in seconds, so ten calls at about 0.1 s each add about one second of progress.
        /// </summary>
        private void OnGameTick(float dt)
        {
            // Only the server advances progress; clients receive the value through MarkDirty and
            // FromTreeAttributes.
            if (Api.Side != EnumAppSide.Server) return;

            if (CanReconcile())
            {
                reconcileTime += dt;

                if (reconcileTime >= maxReconcileTime)
                {
                    Api.Logger.Debug("Reconciliation complete! Creating lore book...");
                    // reconcileTime is reset after the call whether or not a book was made, so a
                    // failed run starts a fresh 30 second cycle.
                    ReconcileBooks();
                    reconcileTime = 0;
                }
                
                // Marks the block dirty on every progressing tick so open dialogs see the bar
                // move.
                MarkDirty();
            }
            else if (reconcileTime > 0)
            {
                // Progress is lost as soon as the inputs become invalid; it does not pause.
                reconcileTime = 0;
                MarkDirty();
            }
        }

        /// <summary>
        /// Returns true only when both input slots hold gray lore and the output slot still has
        /// room.
        /// </summary>
        private bool CanReconcile()
        {
            // These null-conditional reads guard against a missing slot object as well as an empty
            // slot.
            ItemStack slot0Stack = inventory[0]?.Itemstack;
            ItemStack slot1Stack = inventory[1]?.Itemstack;
            ItemStack slot2Stack = inventory[2]?.Itemstack;

            // Need both input items
            if (slot0Stack?.StackSize < 1 || slot1Stack?.StackSize < 1)
            {
                // For an empty slot the lifted comparison null < 1 is false, so an empty input
                // gets past this check and is rejected by IsGrayLore below instead.
                return false;
            }

            // Both must be lore
            if (!IsGrayLore(slot0Stack) || !IsGrayLore(slot1Stack))
            {
                return false;
            }

            // Output slot must have space
            if (slot2Stack != null && inventory[2].GetRemainingSlotSpace(slot2Stack) == 0)
            {
                // Once slot 2 holds its one allowed book, no space is left and progress stops
                // until a player takes it out.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Chooses the output, places it in slot 2, and only then takes one item from each input
        /// and spends a candle; any early return leaves both inputs and the candle untouched.
        /// </summary>
        private void ReconcileBooks()
        {
            // Check for candle above
            BlockPos abovePos = Pos.UpCopy();
            // Only the single block straight above the reconciliarch is checked for a candle.
            Block blockAbove = Api.World.BlockAccessor.GetBlock(abovePos);
            
            string candleColor = GetCandleColor(blockAbove);
            ItemStack lootItem = null;
            bool candleUsed = false;

            // If candle is present, use it to determine loot
            if (candleColor != null && CandleToLoreMap.ContainsKey(candleColor))
            {
                string loreType = CandleToLoreMap[candleColor];
                // Builds the item fresh from the registry rather than using loreCandidates, so a
                // candle can produce a type that failed to cache.
                lootItem = GetSpecificLoreBook(loreType);
                    
                if (lootItem != null)
                {
                    // The candle is spent only after the matching lore item was found and the output
                    // slot took it, so an unregistered lore type leaves the candle and falls back to
                    // a random book.
                    candleUsed = true;
                    Api.Logger.Debug($"Reconciliarch: Used {candleColor} candle to create {loreType} lore");
                }
            }

            // Use random lore if no candle consumed it
            if (lootItem == null)
            {
                // Also reached when a known candle maps to a lore item that is not registered, so
                // that candle is left in place.
                lootItem = GetRandomLoreBook();
            }

            if (lootItem == null)
            {
                // Nothing is consumed when no lore item can be created at all.
                return;
            }

            // merge with output slot
            if (inventory[2].Itemstack == null)
            {
                inventory[2].Itemstack = lootItem;
            }
            else if (inventory[2].Itemstack.Collectible.Equals(lootItem.Collectible))
            {
                // Only the item type is compared here, not attributes, and the existing stack
                // grows by the new stack's size.
                inventory[2].Itemstack.StackSize += lootItem.StackSize;
            }
            else
            {
                // The output slot holds a different item, so the run ends without consuming
                // anything.
                return;
            }

            inventory[0].TakeOut(1);
            inventory[1].TakeOut(1);

            if (candleUsed)
            {
                ConsumeCandle(abovePos, blockAbove);
            }

            // Each slot is marked dirty so the changed stacks reach clients and the inventory is
            // saved.
            inventory[0].MarkDirty();
            inventory[1].MarkDirty();
            inventory[2].MarkDirty();

            // Play completion sound and particles
            Api.World.PlaySoundAt(new AssetLocation("esoterica:sounds/gong"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16, 1f);
            SpawnCompletionParticles();

            Api.Logger.Debug("Reconciliarch: Reconciliation produced " + (inventory[2].Itemstack?.Item?.Code ?? "null"));
        }

        /// <summary>
        /// Get candle color from block (handles bunchocandles-color-N format).
        /// </summary>
        private string GetCandleColor(Block block)
        {
            if (block == null || block.Code == null) return null;

            // Check for esoterica:bunchocandles-*-N (any candle color with count)
            if (block.Code.Domain == "esoterica" && block.Code.Path != null && 
                block.Code.Path.StartsWith("bunchocandles"))
            {
                // For "bunchocandles-red-5" this leaves "-red-5".
                string afterBunch = block.Code.Path.Substring("bunchocandles".Length);
                
                // Extract color: "-red-5" -> everything between first dash and last dash
                int lastDash = afterBunch.LastIndexOf('-');
                // In "-red-5" the last dash is at index 4, giving "-red" and then "red" after the
                // trim; "bunchocandles-5" leaves "-5" with the last dash at 0, so it yields no
                // colour.
                if (lastDash > 0)
                {
                    string colorPart = afterBunch.Substring(0, lastDash).TrimStart('-'); // "red"
                    if (CandleToLoreMap.ContainsKey(colorPart))
                    {
                        Api.Logger.Debug($"Reconciliarch: Found {colorPart} candle on surface");
                        return colorPart;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Lowers the count suffix of the candle block by one, or clears the block when the count
        /// is one; a code whose suffix is not a number is left unchanged.
        /// </summary>
        private void ConsumeCandle(BlockPos candlePos, Block candleBlock)
        {
            if (candleBlock == null || candleBlock.Code == null) return;
            
            // Get the current candle count from block code
            string blockCode = candleBlock.Code.Path; // e.g., "bunchocandles-red-5"
            int lastDash = blockCode.LastIndexOf('-');
            
            // Parses the text after the last dash, for example the 5 in "bunchocandles-red-5".
            if (lastDash > 0 && int.TryParse(blockCode.Substring(lastDash + 1), out int currentCount))
            {
                if (currentCount > 1)
                {
                    // Not the last candle block - reduce by 1
                    string colorPart = blockCode.Substring(0, lastDash); // "bunchocandles-red"
                    int newCount = currentCount - 1;
                    string newBlockCode = $"{colorPart}-{newCount}"; // "bunchocandles-red-4"
                    
                    // The new code is always looked up in the esoterica domain, which matches the
                    // domain GetCandleColor required.
                    AssetLocation newBlockLoc = new AssetLocation("esoterica", newBlockCode);
                    Block newBlock = Api.World.GetBlock(newBlockLoc);
                    
                    // If no block is registered for the lower count, the candle stays as it was,
                    // but the particles below still spawn.
                    if (newBlock != null)
                    {
                        Api.World.BlockAccessor.SetBlock(newBlock.BlockId, candlePos);
                        Api.Logger.Debug($"Reconciliarch: Reduced candle stack to {newCount}");
                    }
                }
                else
                {
                    // Last candle block - remove it entirely
                    Api.World.BlockAccessor.SetBlock(0, candlePos);
                    Api.Logger.Debug("Reconciliarch: Removed last candle from stack");
                }
                
                // Spawn visual effect for candle consumption
                SpawnCandleConsumptionParticles(candlePos);
            }
        }

        private void SpawnCandleConsumptionParticles(BlockPos candlePos)
        {
            // These particles are spawned from the server side only.
            if (Api.Side != EnumAppSide.Server) return;

            // Particles start in the middle 0.4 of the candle block, drift upward, fade
            // quadratically and grow slightly over their 1.5 s life.
            Api.World.SpawnParticles(new SimpleParticleProperties
            {
                MinPos = new Vec3d(candlePos.X + 0.3, candlePos.Y + 0.1, candlePos.Z + 0.3),
                AddPos = new Vec3d(0.4, 0.2, 0.4),
                MinVelocity = new Vec3f(-0.1f, 0.2f, -0.1f),
                AddVelocity = new Vec3f(0.2f, 0.3f, 0.2f),
                MinSize = 0.1f,
                MaxSize = 0.3f,
                GravityEffect = -0.05f,
                LifeLength = 1.5f,
                MinQuantity = 8,
                AddQuantity = 5,
                ShouldDieInLiquid = true,
                ParticleModel = EnumParticleModel.Quad,
                Color = ColorUtil.ToRgba(255, 200, 100, 200),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1.5f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.3f)
            });
        }

        /// <summary>
        /// Spawns two bursts above the block: longer-lived sparkles, then a smaller, slower,
        /// lighter cloud.
        /// </summary>
        private void SpawnCompletionParticles()
        {
            if (Api.Side != EnumAppSide.Server) return;

            // Golden sparkles
            Api.World.SpawnParticles(new SimpleParticleProperties
            {
                MinPos = new Vec3d(Pos.X + 0.2, Pos.Y + 0.8, Pos.Z + 0.2),
                AddPos = new Vec3d(0.6, 0.4, 0.6),
                MinVelocity = new Vec3f(-0.3f, 0.1f, -0.3f),
                AddVelocity = new Vec3f(0.6f, 0.4f, 0.6f),
                MinSize = 0.1f,
                MaxSize = 0.4f,
                GravityEffect = -0.1f,
                LifeLength = 2f,
                MinQuantity = 15,
                AddQuantity = 10,
                ShouldDieInLiquid = false,
                ShouldSwimOnLiquid = false,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                Color = ColorUtil.ToRgba(255, 255, 100, 255),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f)
            });

            // Additional colorful particles
            Api.World.SpawnParticles(new SimpleParticleProperties
            {
                MinPos = new Vec3d(Pos.X + 0.3, Pos.Y + 0.9, Pos.Z + 0.3),
                AddPos = new Vec3d(0.4, 0.3, 0.4),
                MinVelocity = new Vec3f(-0.2f, 0.05f, -0.2f),
                AddVelocity = new Vec3f(0.4f, 0.3f, 0.4f),
                MinSize = 0.05f,
                MaxSize = 0.25f,
                GravityEffect = -0.15f,
                LifeLength = 3f,
                MinQuantity = 12,
                AddQuantity = 8,
                ShouldDieInLiquid = false,
                ShouldSwimOnLiquid = false,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                Color = ColorUtil.ToRgba(200, 100, 255, 200),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.3f)
            });
        }

        /// <summary>
        /// Accepts an item only, never a block, whose code is exactly the first location below or
        /// is any esoterica path containing "lore-gray".
        /// </summary>
        private bool IsGrayLore(ItemStack stack)
        {
            if (stack?.Item == null || stack.Item.Code == null) return false;

            // Check for gray-lore (no variants)
            AssetLocation grayLore = new AssetLocation("esoterica", "itemtypes/lore-gray");
            // The first location includes the "itemtypes/" prefix, so the looser Contains check
            // below is what matches a path such as "lore-gray".
            if (stack.Item.Code.Equals(grayLore)) return true;

            // Also accept lore-gray variants if any exist in the future
            if (stack.Item.Code.Domain == "esoterica" && stack.Item.Code.Path != null &&
                stack.Item.Code.Path.Contains("lore-gray"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Build a cached list of known lore Item objects so we can create lore outputs
        /// even when there are no loaded world ItemStacks to sample.
        /// </summary>
        private void BuildLoreCandidates()
        {
            try
            {
                loreCandidates = new List<Item>();

                // Nine types, one more than the candle map: "history" can only come from a random
                // roll, never from a candle.
                var loreCodes = new[] { "heart", "edge", "forge", "grail", "knock", "lantern", "moth", "history", "winter" };
                foreach (var type in loreCodes)
                {
                    AssetLocation code = new AssetLocation("esoterica", "lore-" + type);
                    Item item = Api.World.GetItem(code);
                    // Items that do not resolve are skipped with a warning, so the list can be
                    // shorter than nine.
                    if (item != null)
                    {
                        loreCandidates.Add(item);
                        Api.Logger.Debug($"Reconciliarch: cached lore candidate {code}");
                    }
                    else
                    {
                        Api.Logger.Warning($"Reconciliarch: expected lore item not found: {code}");
                    }
                }

                Api.Logger.Debug($"Reconciliarch: BuildLoreCandidates finished. Count = {loreCandidates.Count}");
            }
            catch (Exception ex)
            {
                Api.Logger.Error($"Reconciliarch: BuildLoreCandidates failed: {ex}");
                // On failure the cache becomes an empty list, never null, and GetRandomLoreBook
                // will try to build it again.
                loreCandidates = new List<Item>();
            }
        }

        /// <summary>
        /// Get a specific lore book by type (used when a candle sits on top).
        /// </summary>
        private ItemStack GetSpecificLoreBook(string loreType)
        {
            try
            {
                // Uses the same "lore-" naming that BuildLoreCandidates uses, so candle output and
                // random output share one item set.
                AssetLocation loreCode = new AssetLocation("esoterica", "lore-" + loreType);
                Item loreItem = Api.World.GetItem(loreCode);
                
                if (loreItem == null)
                {
                    Api.Logger.Warning($"Reconciliarch: Could not find lore item: {loreCode}");
                    return null;
                }

                Api.Logger.Debug($"Reconciliarch: Created specific lore: {loreItem.Code}");
                return new ItemStack(loreItem, 1);
            }
            catch (Exception e)
            {
                // Returning null sends ReconcileBooks on to a random book instead of aborting the
                // run.
                Api.Logger.Error("GetSpecificLoreBook crashed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Create a random lore book from the available types.
        /// </summary>
        private ItemStack GetRandomLoreBook()
        {
            try
            {
                // Rebuild candidates if empty
                if (loreCandidates == null || loreCandidates.Count == 0)
                {
                    // Lets the cache recover when it was empty at Initialize, for example if items
                    // were not yet registered then.
                    BuildLoreCandidates();
                }

                if (loreCandidates == null || loreCandidates.Count == 0)
                {
                    Api.Logger.Debug("Reconciliarch: No lore candidates available.");
                    return null;
                }

                // Picks a uniform index from 0 to Count - 1; with all nine types cached, each has
                // a one in nine chance.
                Item pick = loreCandidates[Api.World.Rand.Next(loreCandidates.Count)];
                if (pick == null)
                {
                    Api.Logger.Debug("Reconciliarch: chosen lore item was null (unexpected).");
                    return null;
                }

                Api.Logger.Debug("Reconciliarch: Selected random lore: " + pick.Code);
                return new ItemStack(pick, 1);
            }
            catch (Exception e)
            {
                Api.Logger.Error("GetRandomLoreBook crashed: " + e.Message);
                Api.Logger.Error(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Hooked up in the constructor, so it fires on both sides for every slot change.
        /// </summary>
        private void OnSlotModified(int slotId)
        {
            if (Api is ICoreClientAPI)
            {
                // Refreshes the client's progress bar whenever any slot changes.
                clientDialog?.Update(reconcileTime, maxReconcileTime);
            }

            // A change to either input restarts progress, while taking the book from slot 2 does
            // not.
            if (slotId < 2)
            {
                reconcileTime = 0;
                MarkDirty();
            }
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Only the server opens the inventory and tells the client to show its dialog; the
            // client side just returns true.
            if (Api.World is IServerWorldAccessor)
            {
                ((ICoreServerAPI)Api).Network.SendBlockEntityPacket((IServerPlayer)byPlayer, Pos, UpdateReconcilePacketID);
                // Opens the inventory on the server for that player so the client's slot packets
                // are accepted.
                byPlayer.InventoryManager.OpenInventory(inventory);
                MarkDirty();
            }
            return true;
        }

        public override void OnReceivedServerPacket(int packetId, byte[] data)
        {
            if (packetId == UpdateReconcilePacketID)
            {
                // Avoids opening a second dialog while one is already showing.
                if (clientDialog == null || !clientDialog.IsOpened())
                {
                    clientDialog = new GuiDialogReconciliarch(DialogTitle, Inventory, Pos, Api as ICoreClientAPI);
                    clientDialog.TryOpen();
                    // Clearing the field on close lets the next open packet build a fresh dialog.
                    clientDialog.OnClosed += () => clientDialog = null;
                    clientDialog.Update(reconcileTime, maxReconcileTime);
                }
            }
        }

        public override void OnReceivedClientPacket(IPlayer player, int packetId, byte[] data)
        {
            // Ids below the open-packet id 1000 are treated as inventory packets and handled by
            // the inventory.
            if (packetId < 1000)
            {
                Inventory.InvNetworkUtil.HandleClientPacket(player, packetId, data);
                // Marks the chunk as modified so the inventory change is saved with it.
                Api.World.BlockAccessor.GetChunkAtBlockPos(Pos).MarkModified();
                return;
            }

            if (packetId == (int)EnumBlockEntityPacketId.Close)
            {
                player.InventoryManager?.CloseInventory(Inventory);
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessor)
        {
            base.FromTreeAttributes(tree, worldAccessor);
            // Reads the sub-tree that ToTreeAttributes writes under the "inventory" key.
            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            // Api is still null if this runs before Initialize, so the post-load step only runs
            // once the world is available.
            if (Api != null)
            {
                inventory.AfterBlocksLoaded(Api.World);
            }
            // Missing data defaults to 0, which means no progress.
            reconcileTime = tree.GetFloat("reconcileTime", 0f);
            // Lets each dirty sync from the server move an open dialog's progress bar.
            if (Api?.Side == EnumAppSide.Client && clientDialog != null) 
            { 
                clientDialog.Update(reconcileTime, maxReconcileTime); 
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            ITreeAttribute invTree = new TreeAttribute();
            inventory.ToTreeAttributes(invTree);
            tree["inventory"] = invTree;
            // Saves progress as well, so a partly done run carries over saves and client syncs.
            tree.SetFloat("reconcileTime", reconcileTime);
        }

        public override void OnBlockRemoved()
        {
            // Closes any open dialog so it does not outlive the block.
            clientDialog?.TryClose();
            base.OnBlockRemoved();
        }

        public override void OnBlockUnloaded()
        {
            clientDialog?.TryClose();
            base.OnBlockUnloaded();
        }
    }
}
