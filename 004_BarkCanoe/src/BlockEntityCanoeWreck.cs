using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Datastructures;
using System;

namespace BarkCanoe
{
    /// <summary>
    /// Simple block entity for barkcanoe-wrecked block to store its contents and handle time-based conversion to rotten
    /// </summary>
    public class BlockEntityCanoeWreck : BlockEntityContainer
    {
        // How many hours before the wreck turns into its rotten variant
        private const double HOURS_TO_ROT = 2.0;

        // Implement BlockEntityContainer abstract members
        private InventoryGeneric inventory;
        /// <summary>
        /// Keeps the wreck's contents so they carry over into the rotten block.
        /// </summary>
        public override InventoryBase Inventory => inventory;

        // Custom properties
        private long conversionTime = 0; // Game hour timestamp when to convert
        private bool hasInitialized = false;

        public BlockEntityCanoeWreck() : base()
        {
            // Eight slots; the inventory id and api are bound later in Initialize, once Pos is
            // known.
            inventory = new InventoryGeneric(8, null, null);
        }

        /// <summary>
        /// Sets the rot deadline once on the server and starts a periodic check for it.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // Initialize inventory
            inventory.LateInitialize($"{InventoryClassName}-{Pos.X}/{Pos.Y}/{Pos.Z}", api);

            // Schedule conversion check
            if (!hasInitialized && Api.Side == EnumAppSide.Server)
            {
                double currentHours = Api.World.Calendar.TotalHours;
                // Truncating to whole hours can shorten the wait, e.g. 10.7 + 2.0 gives hour 12,
                // which is 1.3 hours away.
                conversionTime = (long)(currentHours + HOURS_TO_ROT);
                // Saved with the deadline so a reload keeps the original deadline instead of
                // pushing it back by another two hours.
                hasInitialized = true;
                MarkDirty(true); // Force sync to clients

                Api.Logger.Notification($"[BarkCanoe] Wrecked canoe at {Pos} will rot at hour {conversionTime} (current: {currentHours})");
            }

            if (Api.Side == EnumAppSide.Server)
            {
                // Register game tick listener to check for conversion every 5 seconds
                RegisterGameTickListener(CheckForConversion, 5000); // 5000ms = 5 seconds
            }
        }

        private void CheckForConversion(float dt)
        {
            // Only run on server
            if (Api.Side != EnumAppSide.Server) return;
            // Zero means no deadline has been set yet, so the wreck is left alone.
            if (conversionTime == 0) return;

            double currentHours = Api.World.Calendar.TotalHours;

            if (currentHours >= conversionTime)
            {
                ConvertToRotten();
            }
        }

        /// <summary>
        /// Swaps the block for the rotten variant with the same category and rotation and moves the
        /// items across.
        /// </summary>
        private void ConvertToRotten()
        {
            var currentBlock = Api.World.BlockAccessor.GetBlock(Pos);

            // Extract category from current block code (empty-south or laden-north)
            var parts = currentBlock.Code.Path.Split('-');
            // The code path is expected to split into at least four dash-separated parts, with
            // category third and rotation fourth.
            if (parts.Length < 4)
            {
                Api.Logger.Error($"[BarkCanoe] Cannot parse block code: {currentBlock.Code}");
                return;
            }

            string category = parts[2];  // "empty" or "laden"
            string rotation = parts[3];  // "south" or "north"

            // Get the rotten variant
            var rottenCode = new AssetLocation("barkcanoe", $"barkcanoe-rotten-{category}-{rotation}");
            var rottenBlock = Api.World.GetBlock(rottenCode);

            if (rottenBlock == null)
            {
                Api.Logger.Error($"[BarkCanoe] Could not find rotten block: {rottenCode}");
                return;
            }

            Api.Logger.Notification($"[BarkCanoe] Converting wrecked canoe at {Pos} to rotten");

            // Store inventory before converting
            var storedInventory = new ItemStack[Inventory.Count];
            // Copies the stacks first because SetBlock replaces this block entity along with its
            // inventory.
            for (int i = 0; i < Inventory.Count; i++)
            {
                storedInventory[i] = Inventory[i].Itemstack?.Clone();
            }

            // Replace the block
            Api.World.BlockAccessor.SetBlock(rottenBlock.Id, Pos);

            // Restore inventory to the new block entity
            var newBlockEntity = Api.World.BlockAccessor.GetBlockEntity(Pos);
            if (newBlockEntity is BlockEntityContainer container)
            {
                // Stops at whichever inventory is shorter, so the rotten block may hold fewer
                // slots than the wreck.
                for (int i = 0; i < storedInventory.Length && i < container.Inventory.Count; i++)
                {
                    if (storedInventory[i] != null)
                    {
                        container.Inventory[i].Itemstack = storedInventory[i];
                    }
                }
                container.MarkDirty(true);
            }

            // Play collapse sound
            Api.World.PlaySoundAt(new AssetLocation("game:sounds/effect/clothrip"), Pos.X, Pos.Y, Pos.Z, null, true, 32f, 1f);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            // Both fields are saved so the deadline survives chunk unloads and server restarts.
            tree.SetLong("conversionTime", conversionTime);
            tree.SetBool("hasInitialized", hasInitialized);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            conversionTime = tree.GetLong("conversionTime");
            hasInitialized = tree.GetBool("hasInitialized");
        }

        public override string InventoryClassName => "barkcanoe-wrecked";
    }
}
