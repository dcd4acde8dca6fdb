/*
 * Registers the mod's block, block entity and behavior classes, loads the config first, and at
 * asset finalization alters world blocks: single placed logs get LogConvert appended, ground
 * storage blocks get SawhorseConstruct placed first, and, when the config asks, tree trunks are
 * limited to backpack storage. On the server it starts the felling listener with the TreeManager
 * built in AssetsFinalize, applies Harmony patches and hooks CanUseBlock. That hook turns a ground
 * storage block holding one exact stack into a frame block: 6 or 18 sticks with a knife, 36 planks
 * with a hammer. Dispose unpatches the Harmony owner id and stops the listener.
 */
using HarmonyLib;
using LoggingMod;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace LoggingMod
{
    public class Core : ModSystem
    {
        /// <summary>
        /// Built in AssetsFinalize and later handed to the FellingListener; StartServerSide passes
        /// whatever this field holds at that moment.
        /// </summary>
        private TreeManager _treeManager;
        private FellingListener _fellingListener;
        /// <summary>
        /// Server-side Harmony instance; it stays null on a client, so Dispose only unpatches where
        /// StartServerSide ran.
        /// </summary>
        private Harmony _harmony;
        /// <summary>
        /// Static, so it is shared by every Core instance in the process and the attachment-bypass
        /// category is patched once until Dispose clears it.
        /// </summary>
        private static bool _attachableBypassPatched;
        /// <summary>
        /// Kept so the CanUseBlock handlers can reach the world and block accessor.
        /// </summary>
        private ICoreServerAPI _sapi;
        
        public static string ModID
        {
            get
            {
                return "loggingmod";
            }
        }

        /// <summary>
        /// Runs before Start, so LoggingConfig.Current is already filled when AssetsFinalize reads
        /// TreeTrunkBackpackOnly.
        /// </summary>
        public override void StartPre(ICoreAPI api)
        {
            LoggingConfig.Load(api);
        }
        public override void Start(ICoreAPI api)
        {

            api.RegisterBlockClass("BlockTreeTrunk", typeof(BlockTreeTrunk));
            api.RegisterBlockEntityClass("TreeTrunk", typeof(BETreeTrunk));
            api.RegisterBlockClass("BlockSawhorse", typeof(BlockSawhorse));
            api.RegisterBlockClass("BlockSawhorseStandard", typeof(BlockSawhorseStandard));
            api.RegisterBlockClass("BlockSawhorseAdvanced", typeof(BlockSawhorseAdvanced));
            api.RegisterBlockClass("BlockPlankFrame", typeof(BlockPlankFrame));
            api.RegisterBlockClass("BlockStorageRackFrame", typeof(BlockStorageRackFrame));
            api.RegisterBlockClass("BlockSawhorseFrame", typeof(BlockSawhorseFrame));
            api.RegisterBlockClass("BlockStandardSawhorseFrame", typeof(BlockStandardSawhorseFrame));
            api.RegisterBlockClass("BlockAdvancedSawhorseFrameA", typeof(BlockAdvancedSawhorseFrameA));
            api.RegisterBlockClass("BlockAdvancedSawhorseFrameB", typeof(BlockAdvancedSawhorseFrameB));
            api.RegisterBlockClass("BlockSplittingLog", typeof(BlockSplittingLog));
            api.RegisterBlockClass("BlockAdvancedSplittingLog", typeof(BlockAdvancedSplittingLog));
            api.RegisterBlockClass("BlockDebarkdSplittingLog", typeof(BlockDebarkdSplittingLog));
            api.RegisterBlockClass("BlockBoundSplittingLog", typeof(BlockBoundSplittingLog));
            api.RegisterBlockClass("BlockTrunkStorage", typeof(BlockTrunkStorage));
            api.RegisterBlockClass("BlockStickStorage", typeof(BlockStickStorage));
            api.RegisterBlockClass("BlockStickStorageFrame", typeof(BlockStickStorageFrame));
            api.RegisterBlockEntityClass("Workstation", typeof(BEWorkstation));
            api.RegisterBlockEntityClass("TrunkStorage", typeof(BETrunkStorage));
            api.RegisterBlockEntityClass("StickStorage", typeof(BEStickStorage));
            api.RegisterBlockClass("BlockStickStorageFrame", typeof(BlockStickStorageFrame));
            api.RegisterBlockBehaviorClass("LogConvert", typeof(BlockBehaviorLogConvert));
            api.RegisterBlockClass("BlockResinRack", typeof(BlockResinRack));
            api.RegisterBlockEntityClass("ResinRack", typeof(BEResinRack));
            api.RegisterBlockClass("BlockHeatingRackFrame", typeof(BlockHeatingRackFrame));
            // The upgrade block and behavior are named here so block types can ask for them.
            api.RegisterBlockClass("BlockSplittingLogUpgrade", typeof(BlockSplittingLogUpgrade));
            api.RegisterBlockBehaviorClass("SplittingLogUpgrade", typeof(BlockBehaviorSplittingLogUpgrade));

            PlayerModelLibBlockStackFix.TryApply(api);

            // Allow backpack-only storage blocks (treetrunk) into the PlayerModelLib attachment slot.
            if (!_attachableBypassPatched)
            {
                _attachableBypassPatched = true;
                // Uses the same owner id as the server-side instance, so UnpatchAll("loggingmod")
                // in Dispose removes these patches too.
                var harmony = new Harmony("loggingmod");
                // Only Harmony classes tagged with this category are applied here, independent of
                // the server-only PatchAll.
                harmony.PatchCategory(Assembly.GetExecutingAssembly(), "loggingmod.attachablestoragebypass");
            }
        }

        public override void AssetsFinalize(ICoreAPI api)
        {
            // A fresh manager is made each time assets finalize, replacing any earlier one in the
            // field.
            _treeManager = new TreeManager();
            _treeManager.Mod = this.Mod;
            _treeManager.AssetsFinalize(api);

            // Inject LogConvert into all single-log placed blocks
            int patched = 0;
            foreach (Block block in api.World.Blocks)
            {
                if (block?.Code == null) continue;
                // Both filters must pass: a path such as "log-placed-oak-ud" qualifies, while one
                // starting "log-placed-" but ending in another suffix is skipped.
                if (!block.Code.Path.StartsWith("log-placed-")) continue;
                if (!block.Code.Path.EndsWith("-ud")) continue; // only single log
                
                // The array can't grow in place, so a copy one slot longer is built and assigned
                // back; LogConvert lands at the last index, after every existing behavior.
                BlockBehavior[] behaviors = new BlockBehavior[block.BlockBehaviors.Length + 1];
                block.BlockBehaviors.CopyTo(behaviors, 0);
                behaviors[block.BlockBehaviors.Length] = new BlockBehaviorLogConvert(block);
                block.BlockBehaviors = behaviors;
                patched++;
            }
            api.Logger.Notification("[LoggingMod] Applied LogConvert to {0} log blocks.", patched);

            // Inject SawhorseConstruct into groundstorage blocks
            int groundStoragePatched = 0;
            foreach (Block block in api.World.Blocks)
            {
                if (block?.Code == null) continue;
                if (!block.Code.Path.StartsWith("groundstorage")) continue;
                
                // Same copy-and-replace as above, but the original behaviors shift to index 1
                // onward so SawhorseConstruct sits ahead of them in the array.
                BlockBehavior[] behaviors = new BlockBehavior[block.BlockBehaviors.Length + 1];
                behaviors[0] = new BlockBehaviorSawhorseConstruct(block); // inserted FIRST
                block.BlockBehaviors.CopyTo(behaviors, 1);
                block.BlockBehaviors = behaviors;
                groundStoragePatched++;
            }
            api.Logger.Notification("[LoggingMod] Applied SawhorseConstruct to {0} groundstorage blocks.", groundStoragePatched);

            // Restrict trees trunks to storing only in backpack. Locks down pitching a trunk into ground storage.
            if (LoggingConfig.Current.TreeTrunkBackpackOnly)
            {
                int restricted = 0;
                foreach (Block block in api.World.Blocks)
                {
                    if (block?.Code == null) continue;
                    // Matches every block whose path starts with "treetrunk-", whatever its
                    // variant.
                    if (!block.Code.Path.StartsWith("treetrunk-")) continue;
                    // Replaces the storage flags outright, so any other flag the block had is
                    // dropped.
                    block.StorageFlags = EnumItemStorageFlags.Backpack;
                    // Each restricted path is registered so the attachment-slot patch can accept
                    // it despite the backpack-only flag.
                    AttachableStorageBypass.Register(block.Code.Path);
                    restricted++;
                }
                api.Logger.Notification("[LoggingMod] Restricted {0} tree trunk variants to backpack-only storage; registered for attachment-slot bypass.", restricted);
            }
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            _sapi = api;
            // Receives the TreeManager built in AssetsFinalize; if that hasn't run, this is null.
            _fellingListener = new FellingListener(_treeManager);
            _fellingListener.Mod = this.Mod;
            _fellingListener.StartServerSide(api);
            _harmony = new Harmony("loggingmod");
            _harmony.PatchAll(Assembly.GetExecutingAssembly());

            // The handler runs for each block use on the server; returning false would veto the
            // use, but every path below returns true.
            api.Event.CanUseBlock += OnCanUseBlock;
        }

        private bool OnCanUseBlock(IServerPlayer byPlayer, BlockSelection blockSel)
        {
            // No selection means there is nothing to inspect, so the use is allowed untouched.
            if (blockSel == null) return true;

            Block block = _sapi.World.BlockAccessor.GetBlock(blockSel.Position);
            // Anything other than ground storage is ignored.
            if (!block.Code.Path.StartsWith("groundstorage")) return true;

            ItemSlot activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            ItemStack stack = activeSlot?.Itemstack;
            // An empty hand or empty slot leaves the interaction to the game.
            if (stack == null) return true;

            if (stack.Collectible?.Tool == EnumTool.Knife)
            {
                // Its result is ignored; the 18-stick handler then runs on the same selection and
                // its result is what is returned.
                HandleKnifeOnSticksForStorage(byPlayer, blockSel, activeSlot);
                return HandleKnifeOnSticks(byPlayer, blockSel, activeSlot);
            }
            if (stack.Collectible?.Tool == EnumTool.Hammer)
            {
                return HandleHammerOnPlanks(byPlayer, blockSel, activeSlot);
            }
            return true;
        }
    
        /// <summary>
        /// Converts a ground storage block holding exactly 6 sticks into a stick storage frame,
        /// removing the sticks and the ground storage block first.
        /// </summary>
        private bool HandleKnifeOnSticksForStorage(IServerPlayer byPlayer, BlockSelection blockSel, ItemSlot activeSlot)
        {
            IBlockEntityContainer container = _sapi.World.BlockAccessor.GetBlockEntity(blockSel.Position) as IBlockEntityContainer;
            if (container == null) return true;

            IInventory inv = container.Inventory;
            ItemSlot stickSlot = null;
            for (int i = 0; i < inv.Count; i++)
            {
                ItemSlot slot = inv[i];
                // Takes the first slot whose item code path contains "stick" anywhere; later slots
                // are not checked.
                if (slot?.Itemstack?.Collectible?.Code?.Path?.Contains("stick") == true)
                {
                    stickSlot = inv[i];
                    break;
                }
            }
            // Any count other than exactly 6, such as 5 or 7, leaves everything as it was.
            if (stickSlot == null || stickSlot.StackSize != 6) return true;

            Block framed = _sapi.World.GetBlock(new AssetLocation("loggingmod:stickstorageframe"));
              // A missing block or id 0 (air) aborts before the sticks are taken.
              if (framed == null || framed.Id == 0) return true;
            // The stack is cleared and marked dirty before the ground storage block is replaced
            // with air (id 0), so the container is empty when it goes away.
            stickSlot.Itemstack = null;
            stickSlot.MarkDirty();
            _sapi.World.BlockAccessor.SetBlock(0, blockSel.Position);


            // A new selection with a copied position and an UP face is built so the caller's
            // blockSel is not mutated by placement.
            var bs = new BlockSelection { Position = blockSel.Position.Copy(), Face = BlockFacing.UP };
            framed.DoPlaceBlock(_sapi.World, byPlayer, bs, null);
            // Sound range 16 blocks, volume 0.75, pitch randomized.
            _sapi.World.PlaySoundAt(new AssetLocation("sounds/block/wood"), blockSel.Position, 0, byPlayer, true, 16, 0.75f);

            return true;
        }

        /// <summary>
        /// Converts a ground storage block holding exactly 18 sticks into a sawhorse frame that
        /// faces back toward the player and needs one free neighbour cell.
        /// </summary>
        private bool HandleKnifeOnSticks(IServerPlayer byPlayer, BlockSelection blockSel, ItemSlot activeSlot)
        {
            // Must target ground storage block
            IBlockEntityContainer container = _sapi.World.BlockAccessor.GetBlockEntity(blockSel.Position) as IBlockEntityContainer;
            if (container == null) return true;

            // Find a sticks stack
            IInventory inv = container.Inventory;
            ItemSlot stickSlot = null;
            for (int i = 0; i < inv.Count; i++)
            {
                ItemSlot slot = inv[i];
                if (slot?.Itemstack?.Collectible?.Code?.Path?.Contains("stick") == true)
                {
                    stickSlot = inv[i];
                    break;
                }
            }
            if (stickSlot == null || stickSlot.StackSize != 18) return true;
            // Get player direction
            BlockFacing face = BlockFacing.HorizontalFromAngle(byPlayer.Entity.Pos.Yaw).Opposite;
            Block framed = _sapi.World.GetBlock(new AssetLocation("loggingmod:sawhorseframe-" + face.Code));
            // If the facing variant isn't found, the north variant is tried instead.
            if (framed == null) framed = _sapi.World.GetBlock(new AssetLocation("loggingmod:sawhorseframe-north"));
            if (framed == null || framed.Id == 0) return true;

            // Compute filler position
            BlockPos fillerPos;
// Compute filler position matching the frame's actual partnerOffset
switch (face.Code)
{
    case "north": fillerPos = blockSel.Position.AddCopy(0, 0, -1); break; // no rotation -> z-1
    case "south": fillerPos = blockSel.Position.AddCopy(0, 0, 1); break; // 180 rotation -> z+1
    case "east":  fillerPos = blockSel.Position.AddCopy(1, 0, 0); break;  // 270 rotation -> x+1
    case "west":  fillerPos = blockSel.Position.AddCopy(-1, 0, 0); break; // 90 rotation -> x-1
    // Any other code falls back to the north offset.
    default:      fillerPos = blockSel.Position.AddCopy(0, 0, -1); break;
}
            // Space is checked before anything is consumed, so a blocked neighbour leaves the
            // sticks in place.
            if (!_sapi.World.BlockAccessor.GetBlock(fillerPos).IsReplacableBy(framed))            {
                byPlayer.SendIngameError("", "Not enough space to build a sawhorse here");
                return true;
            }

            // Consume 18 sticks and drop leftovers
            int leftover = stickSlot.StackSize - 18;
            var stickItem = stickSlot.Itemstack.Item;
            stickSlot.Itemstack = null;
            stickSlot.MarkDirty();
            _sapi.World.BlockAccessor.SetBlock(0, blockSel.Position);

            if (leftover > 0)
            {
                _sapi.World.SpawnItemEntity(new ItemStack(stickItem, leftover), blockSel.Position.ToVec3d().Add(0.5, 0.5, 0.5));
            }

            // Place frame
            var bs = new BlockSelection { Position = blockSel.Position.Copy(), Face = BlockFacing.UP };
            framed.DoPlaceBlock(_sapi.World, byPlayer, bs, null);
            _sapi.World.BlockAccessor.SetBlock(framed.Id, blockSel.Position);
            
            _sapi.World.PlaySoundAt(new AssetLocation("sounds/block/wood"), blockSel.Position, 0, byPlayer, true, 16, 0.75f);
            return true;
        }

        /// <summary>
        /// Converts a ground storage block holding exactly 36 planks into a species-specific plank
        /// frame facing back toward the player.
        /// </summary>
        private bool HandleHammerOnPlanks(IServerPlayer byPlayer, BlockSelection blockSel, ItemSlot activeSlot)
        {
            // Must target ground storage block
            IBlockEntityContainer container = _sapi.World.BlockAccessor.GetBlockEntity(blockSel.Position) as IBlockEntityContainer;
            if (container == null) return true;

            // Find a plank stack
            IInventory inv = container.Inventory;
            ItemSlot plankSlot = null;
            for (int i = 0; i < inv.Count; i++)
            {
                ItemSlot slot = inv[i];
                // Unlike the stick search, this needs the path to start with "plank".
                if (slot?.Itemstack?.Collectible?.Code?.Path?.StartsWith("plank") == true)
                {
                    plankSlot = inv[i];
                    break;
                }
            }
            if (plankSlot == null || plankSlot.StackSize != 36) return true;

            // Resolve species from plank code (e.g. "plank-oak" -> "oak")
            string code = plankSlot.Itemstack.Collectible.Code.Path;
            // Everything after the first hyphen is kept: "plank-birch" gives "birch", "plank-a-b"
            // gives "a-b", and a path with no hyphen gives "oak".
            string species = code.Contains("-") ? code.Substring(code.IndexOf('-') + 1) : "oak";

            // Get player direction
            BlockFacing face = BlockFacing.HorizontalFromAngle(byPlayer.Entity.Pos.Yaw).Opposite;
            Block framed =_sapi.World.GetBlock(new AssetLocation($"loggingmod:plankframe-{species}-{face.Code}"));
            // Only a null lookup falls back to the oak north variant; an id 0 result is caught by
            // the next check.
            if (framed == null) framed = _sapi.World.GetBlock(new AssetLocation("loggingmod:plankframe-oak-north"));
            if (framed == null || framed.Id == 0) return true;

            // Compute filler position
            BlockPos fillerPos = SawhorseFrameHelpers.GetFillerPosForward(blockSel.Position, face);
            if (!_sapi.World.BlockAccessor.GetBlock(fillerPos).IsReplacableBy(framed))            {
                byPlayer.SendIngameError("", "Not enough space to build a sawhorse here");
                return true;
            }
            // Place frame first
             SawhorseFrameHelpers.PlaceFacingBlock(_sapi.World, byPlayer, blockSel.Position, framed); 
            _sapi.World.PlaySoundAt(new AssetLocation("sounds/block/wood"), blockSel.Position, 0, byPlayer, true, 16, 0.75f);

            // Now validate space again
            if (!_sapi.World.BlockAccessor.GetBlock(fillerPos).IsReplacableBy(framed))
            {
                byPlayer.SendIngameError("", "Not enough space to build here");
                return true;
            }

            // Consume 36 planks only after both ends are confirmed
            plankSlot.Itemstack = null;
            plankSlot.MarkDirty();
            // Removing the ground storage block (air, id 0) frees the position for the frame
            // placed next.
            _sapi.World.BlockAccessor.SetBlock(0, blockSel.Position);

            var bs = new BlockSelection { Position = blockSel.Position.Copy(), Face = BlockFacing.UP };
            framed.DoPlaceBlock(_sapi.World, byPlayer, bs, null);
            _sapi.World.PlaySoundAt(new AssetLocation("sounds/block/planks"), blockSel.Position, 0, byPlayer, true, 16, 0.75f);
              
            return true;
        }

        

        public override void Dispose()
        {
            // Null-conditional because the listener only exists after StartServerSide.
            _fellingListener?.Dispose();
            if (_harmony != null)
            {
                // Removes every patch registered under the "loggingmod" owner id, including the
                // category patch applied in Start.
                _harmony.UnpatchAll("loggingmod");
                // The unpatch also removed the bypass category, so a later start patches it again.
                _attachableBypassPatched = false;
            }
        }
    }
}
