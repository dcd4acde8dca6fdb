using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.API.Datastructures;

#nullable disable

namespace IndustrialStory
{
    /// <summary>
    /// Casting Sand block entity supporting multiple mold types.
    /// Can be carved with shovel into channel, or stamped with a tool head or ingot into specific shape.
    /// Channels route metal to adjacent molds.
    /// </summary>
    public class BlockEntityCastingSand : BlockEntity, ILiquidMetalSink, ITemperatureSensitive
    {
        // ===== STATE =====
        
        /// <summary>Current block state: null (blank), "channel", or mold type</summary>
        public string BlockState = null;
        
        // Connection tracking - which cardinal directions have connections
        public bool ConnectedNorth;
        public bool ConnectedSouth;
        public bool ConnectedEast;
        public bool ConnectedWest;
        
        // Casting smelter connections - which directions have adjacent smelters
        public bool SmelterNorth;
        public bool SmelterSouth;
        public bool SmelterEast;
        public bool SmelterWest;
        
        /// <summary>The metal content in this mold (null if empty or channel)</summary>
        public ItemStack MetalContent;
        
        /// <summary>Current fill level in units (100 = 1 ingot)</summary>
        public int FillLevel;

        /// <summary>
        /// For molds: which direction the channel connection is locked to (north/south/east/west)
        /// </summary>
        public string MoldConnectionDirection = null;

        /// <summary>Metal type for channels (tracks what metal is flowing through)</summary>
        public ItemStack ChannelMetalType;
        
        /// <summary>Pour temperature of metal flowing through channel</summary>
        public float ChannelPourTemperature;
        
        /// <summary>Whether metal is actively flowing through this channel</summary>
        public bool IsPourActive = false;
        
        /// <summary>Track last mesh key to detect changes</summary>
        protected string lastMeshKey = null;
        
        /// <summary>Renderer component (lightweight, just calls mesh refresh)</summary>
        private CastingSandRenderer renderer;

        /// <summary>Client API reference for renderer registration</summary>
        private ICoreClientAPI capi = null;
            
        
        // ===== MOLD TYPE DEFINITIONS =====
        
        // Data-driven mold registry - single source of truth for required units, output, and input matching.
        // OutputTemplate uses "{metal}" as a placeholder for the metal variant code (e.g. tin, silver.leaded)
        public struct MoldEntry
        {
            public int RequiredUnits;
            public int MinCastUnits;        // mold completion threshold (0 = use RequiredUnits)
            public string OutputTemplate;   // {metal} is replaced with the metal's LastCodePart(0) at cast time
            public string[] InputPrefixes;  // empty = cannot be stamped from a held tool head
        }

        public static readonly Dictionary<string, MoldEntry> MoldTypes = new Dictionary<string, MoldEntry>
        {
            ["ingot"] = new MoldEntry { RequiredUnits = 100, OutputTemplate = "game:ingot-{metal}", InputPrefixes = Array.Empty<string>() },
            ["doubleingot"] = new MoldEntry { RequiredUnits = 200, MinCastUnits = 100, OutputTemplate = "game:ingot-{metal}", InputPrefixes = Array.Empty<string>() },
            ["pickaxe"] = new MoldEntry { RequiredUnits = 100, OutputTemplate = "game:pickaxehead-{metal}", InputPrefixes = new[] { "pickaxehead-" } },
            ["axe"] = new MoldEntry { RequiredUnits = 100, OutputTemplate = "game:axehead-{metal}", InputPrefixes = new[] { "axehead-" } },
            ["shovel"] = new MoldEntry { RequiredUnits = 100, OutputTemplate = "game:shovelhead-{metal}", InputPrefixes = new[] { "shovelhead-" } },
            ["hammer"] = new MoldEntry { RequiredUnits = 100, OutputTemplate = "game:hammerhead-{metal}", InputPrefixes = new[] { "hammerhead-" } },
            ["hoe"] = new MoldEntry { RequiredUnits = 100, OutputTemplate = "game:hoehead-{metal}", InputPrefixes = new[] { "hoehead-" } },
            ["prospectingpick"] = new MoldEntry { RequiredUnits = 100, OutputTemplate = "game:prospectingpickhead-{metal}", InputPrefixes = new[] { "prospectingpickhead-" } },
            ["blade-falx"] = new MoldEntry { RequiredUnits = 100, OutputTemplate = "game:bladehead-falx-{metal}", InputPrefixes = new[] { "bladehead-falx-" } },
            ["lamellae"] = new MoldEntry { RequiredUnits = 100, OutputTemplate = "game:metallamellae-{metal}", InputPrefixes = new[] { "metallamellae-" } },
            ["helvehammer"] = new MoldEntry { RequiredUnits = 100, OutputTemplate = "game:helvehammerhead-{metal}", InputPrefixes = new[] { "helvehammerhead-" } },
            ["anvil"] = new MoldEntry { RequiredUnits = 900, OutputTemplate = "game:anvil-{metal}", InputPrefixes = new[] { "woodanvil", "anvil-" } }  // 900L anvil
        };

        /// <summary>Retrieves the RequiredUnits for the current mold type</summary>
        protected virtual int GetRequiredUnits()
        {
            // A blank block has a null BlockState. Its RequiredUnits is 0, so IsFull is true for
            // it.
            return MoldTypes.TryGetValue(BlockState, out var entry) ? entry.RequiredUnits : 0;
        }

        private float GetMeltingPoint()
        {
            // Falls back to 1084 when the mold is empty. Temperature is 0 then, so IsHardened is
            // true and IsLiquid is false.
            if (MetalContent == null) return 1084;
            return MetalContent.Collectible.GetMeltingPoint(Api.World, null, new DummySlot(MetalContent));
        }

            
        // ===== COMPUTED PROPERTIES =====
        
        public int RequiredUnits => GetRequiredUnits();
        
        /// <summary>Whether molten metal is actively flowing through this channel</summary>
        public bool IsChannelFlowing => IsChannel && IsPourActive && ChannelMetalType != null;
        
        public bool IsBlank => BlockState == null;
        public bool IsChannel => BlockState == "channel";
        public bool IsMold => BlockState != null && BlockState != "channel";
        public bool IsFull => FillLevel >= RequiredUnits;
        public bool IsEmpty => FillLevel == 0 && MetalContent == null;
        
        /// <summary>Whether this block has any direct smelter connections</summary>
        public bool HasSmelterConnection => SmelterNorth || SmelterSouth || SmelterEast || SmelterWest;
        
        /// <summary>Any carved block can attempt to receive metal.</summary>
        public bool CanReceiveAny => !IsBlank; // Can always attempt to route from here
        
        /// <summary>Metal temperature in Celsius</summary>
        public float Temperature => MetalContent?.Collectible.GetTemperature(Api.World, MetalContent) ?? 0;
        
        /// <summary>Metal is solid and can be handled (cooled below threshold)</summary>
        public bool IsHardened => Temperature < 0.3f * GetMeltingPoint();
        
        /// <summary>Metal is fully liquid (hot enough to accept more metal)</summary>
        public bool IsLiquid => Temperature > 0.8f * GetMeltingPoint();

        /// <summary>Metal is at least 200°C</summary>
        public bool IsHot => Temperature >= 200;
        
        /// <summary>Connection string for mesh variant selection</summary>
        public string ConnectionCode
        {
            get
            {
                // An empty code is only returned for blank sand. A carved block with no links
                // returns "none", which matches the shape suffix.
                if (IsBlank) return "";
                
                string code = "";
                
                // Channels: always show mesh for smelter connections, even without mold connections
                if (ConnectedNorth || (IsChannel && SmelterNorth)) code += "n";
                if (ConnectedSouth || (IsChannel && SmelterSouth)) code += "s";
                if (ConnectedEast || (IsChannel && SmelterEast)) code += "e";
                if (ConnectedWest || (IsChannel && SmelterWest)) code += "w";
                
                return code == "" ? "none" : code;
            }
        }

        // ===== LIFECYCLE =====

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            
            // Detect if we're on the client
            capi = api as ICoreClientAPI;
            
            // Register renderer for visual updates (client-side only)
            if (capi != null && (IsMold || IsChannel))
            {
                RegisterRenderer();
            }
            
            // The tick runs on both sides, but only the client has a renderer, so on the server it
            // does nothing.
            RegisterGameTickListener(OnGameTick, 50); // Check visuals every 50ms
            
            // Update connections on initialization
            UpdateConnections();
        }

        /// <summary>
        /// Registers the renderer instance for continuous mesh refresh.
        /// </summary>
        private void RegisterRenderer()
        {
            // The null check keeps repeated calls from Initialize, the carve and stamp paths and
            // FromTreeAttributes from registering a second renderer.
            if (capi == null || renderer != null) return;
            
            renderer = new CastingSandRenderer(this, capi);
            capi.Event.RegisterRenderer(
                renderer,
                Vintagestory.API.Client.EnumRenderStage.Opaque,
                "castingsandrenderer"
            );
            
            // Trigger initial mesh refresh
            renderer.Update();
        }
        
        /// <summary>
        /// Unregisters the renderer when block is removed.
        /// </summary>
        private void UnregisterRenderer()
        {
            if (renderer != null)
            {
                renderer.Dispose();
                renderer = null;
            }
        }

        private void OnGameTick(float dt)
        {
            // Trigger mesh refresh with new cooling state during liquid metal
            renderer?.Update();
        }

        // ===== CONNECTION MANAGEMENT =====
        
        public void UpdateConnections()
        {
            if (Api == null) return;
            
            bool prevN = ConnectedNorth;
            bool prevS = ConnectedSouth;
            bool prevE = ConnectedEast;
            bool prevW = ConnectedWest;
            bool prevSN = SmelterNorth;
            bool prevSS = SmelterSouth;
            bool prevSE = SmelterEast;
            bool prevSW = SmelterWest;
            
            if (IsChannel)
            {
                // Channels: connect with other channels
                ConnectedNorth = CheckChannelConnection(Pos.NorthCopy());
                ConnectedSouth = CheckChannelConnection(Pos.SouthCopy());
                ConnectedEast = CheckChannelConnection(Pos.EastCopy());
                ConnectedWest = CheckChannelConnection(Pos.WestCopy());
                
                // Channels: check for adjacent smelter one block up
                // NorthCopy().Up(1), etc - smelters are 1 block NORTH+1 UP from channel
                // and must be facing opposite direction (SOUTH when channel is NORTH)
                SmelterNorth = CheckSmelterConnection(Pos.NorthCopy().Up(), BlockFacing.SOUTH);
                SmelterSouth = CheckSmelterConnection(Pos.SouthCopy().Up(), BlockFacing.NORTH);
                SmelterEast = CheckSmelterConnection(Pos.EastCopy().Up(), BlockFacing.WEST);
                SmelterWest = CheckSmelterConnection(Pos.WestCopy().Up(), BlockFacing.EAST);
            }
            else if (IsMold)
            {
                // Validate existing locked connection - clear if channel moved away
                if (MoldConnectionDirection != null)
                {
                    var lockedPos = MoldConnectionDirection switch {
                        "north" => Pos.NorthCopy(),
                        "south" => Pos.SouthCopy(),
                        "east" => Pos.EastCopy(),
                        "west" => Pos.WestCopy(),
                        _ => null
                    };
                    if (lockedPos == null || !IsValidMoldConnection(lockedPos))
                    {
                        MoldConnectionDirection = null;
                    }
                }
                // Lock connection direction to first adjacent channel (only when no valid connection)
                if (MoldConnectionDirection == null)
                {
                    // A new lock picks the first channel found in N, S, E, W order. A mold
                    // therefore shows and draws at most one connection.
                    LockMoldConnection();
                }
                // Set connection based on locked direction (post-lock, always reflects current state)
                ConnectedNorth = MoldConnectionDirection == "north";
                ConnectedSouth = MoldConnectionDirection == "south";
                ConnectedEast = MoldConnectionDirection == "east";
                ConnectedWest = MoldConnectionDirection == "west";
                
                // Molds don't have smelter connections
                SmelterNorth = SmelterSouth = SmelterEast = SmelterWest = false;
            }
            else
            {
                ConnectedNorth = ConnectedSouth = ConnectedEast = ConnectedWest = false;
                SmelterNorth = SmelterSouth = SmelterEast = SmelterWest = false;
            }
            
            // Mark dirty if connections changed
            if (prevN != ConnectedNorth || prevS != ConnectedSouth || 
                prevE != ConnectedEast || prevW != ConnectedWest ||
                prevSN != SmelterNorth || prevSS != SmelterSouth ||
                prevSE != SmelterEast || prevSW != SmelterWest)
            {
                MarkDirty(true);
            }
        }

        private bool CheckChannelConnection(BlockPos neighborPos)
        {
            var be = Api.World.BlockAccessor.GetBlockEntity(neighborPos) as BlockEntityCastingSand;
            // Channels link to molds as well as channels. Molds link only to channels, so two
            // molds never connect.
            return be != null && !be.IsBlank; // Connect to any non-blank block
        }

        /// <summary>
        /// Mold connections only pair with channels.
        /// </summary>
        private bool IsValidMoldConnection(BlockPos neighborPos)
        {
            var be = Api.World.BlockAccessor.GetBlockEntity(neighborPos) as BlockEntityCastingSand;
            return be != null && be.IsChannel; // Channels only - no mold stacking
        }
        
        /// <summary>Validate smelter connection direction (smelter faces opposite of channel connection)</summary>
        private bool CheckSmelterConnection(BlockPos smelterPos, BlockFacing requiredFacing)
        {
            var smelterEntity = Api.World.BlockAccessor.GetBlockEntity(smelterPos) as BlockEntitySmallSmelter;
            if (smelterEntity == null) return false;
            
            // Verify the smelter is actually facing the correct direction
            var block = Api.World.BlockAccessor.GetBlock(smelterPos);
            if (block == null) return false;
            
            var blockFacing = BlockFacing.FromCode(block.LastCodePart(0));
            if (blockFacing == null) return false;
            
            // Example: for the north side requiredFacing is SOUTH, so this is true only when the
            // smelter's code ends in "north".
            return blockFacing.Opposite == requiredFacing;
        }

        /// <summary>
        /// Lock mold connection to first adjacent channel direction (north, south, east, west).
        /// </summary>
        private void LockMoldConnection()
        {
            if (IsAdjacentChannel(Pos.NorthCopy())) { MoldConnectionDirection = "north"; return; }
            if (IsAdjacentChannel(Pos.SouthCopy())) { MoldConnectionDirection = "south"; return; }
            if (IsAdjacentChannel(Pos.EastCopy())) { MoldConnectionDirection = "east"; return; }
            if (IsAdjacentChannel(Pos.WestCopy())) { MoldConnectionDirection = "west"; return; }
            MoldConnectionDirection = null;
        }

        private bool IsAdjacentChannel(BlockPos neighborPos)
        {
            var be = Api.World.BlockAccessor.GetBlockEntity(neighborPos) as BlockEntityCastingSand;
            return be != null && be.IsChannel;
        }

        public void NotifyNeighborsOfChange()
        {
            BlockPos[] neighbors = { Pos.NorthCopy(), Pos.SouthCopy(), Pos.EastCopy(), Pos.WestCopy() };
            foreach (var neighborPos in neighbors)
            {
                if (Api.World.BlockAccessor.GetBlockEntity(neighborPos) is BlockEntityCastingSand neighbor)
                {
                    neighbor.UpdateConnections();
                }
            }
        }

        // ===== INTERACTION =====

        public bool OnPlayerInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            var heldStack = slot?.Itemstack;
            
            // Shift with empty hand: reset an empty channel or mold back to blank
            if (byPlayer.Entity.Controls.ShiftKey && heldStack == null)
            {
                // Only an empty block can be reset. A shift-click with an empty hand on a filled
                // one still returns true and does nothing.
                if (!IsBlank && IsEmpty)
                {
                    UnregisterRenderer();
                    BlockState = null;
                    MoldConnectionDirection = null;
                    
                    Api.World.PlaySoundAt(new AssetLocation("sounds/block/sand"), Pos, 0, byPlayer);
                    UpdateConnections();
                    NotifyNeighborsOfChange();
                    MarkDirty(true);

                    return true;
                }

                return true;    // Shift without item does nothing else
            }
            
            // Check tool: shovel (carve channel)
            if (heldStack != null && heldStack.Collectible.Code.Path.StartsWith("shovel-"))
            {
                if (IsBlank)
                {
                    CarveChannel(byPlayer, slot);
                }
                return true;
            }
            
            // Ingot held: stamp a double ingot mold
            if (heldStack != null && heldStack.Collectible.Code.Path.StartsWith("ingot-"))
            {
                if (IsBlank)
                {
                    StampMold("doubleingot", byPlayer);
                }
                return true;
            }

            // Try to stamp mold from held item (any tool head matching a mold's input prefix).
            if (heldStack != null && IsBlank)
            {
                string toolType = GetMoldTypeFromToolHead(heldStack);
                if (toolType != null)
                {
                    StampMold(toolType, byPlayer);
                    return true;
                }
            }
            
            // Right-click with empty hand on a filled mold: take metal out
            if (heldStack == null && IsMold && !IsEmpty)
            {
                return TryTakeContents(byPlayer);
            }
            
            return false;
        }

        /// <summary>Converts blank casting sand into open channel using shovel</summary>
        private void CarveChannel(IPlayer byPlayer, ItemSlot toolSlot)
        {
            BlockState = "channel";
            toolSlot.Itemstack?.Collectible.DamageItem(Api.World, byPlayer.Entity, toolSlot);

            Api.World.PlaySoundAt(new AssetLocation("sounds/block/sand"), Pos, 0, byPlayer);
            UpdateConnections();
            NotifyNeighborsOfChange();

            // Register renderer if client
            if (capi != null) RegisterRenderer();

            MarkDirty(true);
        }

        /// <summary>Converts blank casting sand into molded part using tool head or ingot</summary>
        private void StampMold(string moldType, IPlayer byPlayer)
        {
            BlockState = moldType;
            // The mold is locked before UpdateConnections, so the connection flags set there
            // already reflect the new lock.
            LockMoldConnection();
            
            Api.World.PlaySoundAt(new AssetLocation("sounds/block/sand"), Pos, 0, byPlayer);
            UpdateConnections();
            NotifyNeighborsOfChange();
            
            // Register renderer if client
            if (capi != null) RegisterRenderer();
            
            MarkDirty(true);
        }

        /// <summary>Determines mold type from held item. Returns null if no mold matches</summary>
        protected virtual string GetMoldTypeFromToolHead(ItemStack heldStack)
        {
            var code = heldStack?.Collectible?.Code?.Path;
            if (code == null) return null;
            
            foreach (var (moldType, entry) in MoldTypes)
            {
                // Empty InputPrefixes never match (ingot molds are stamped separately)
                foreach (var prefix in entry.InputPrefixes)
                {
                    // The first prefix match in dictionary order wins. "woodanvil" and "anvil-"
                    // both map to the anvil mold.
                    if (code.StartsWith(prefix)) return moldType;
                }
            }
            return null;
        }

        private bool TryTakeContents(IPlayer byPlayer)
        {
            if (MetalContent == null || FillLevel == 0) return false;
            // Metal that is too hot still returns true, so the click counts as handled and nothing
            // falls through.
            if (!IsHardened)
            {
                if (Api.Side == EnumAppSide.Client)
                    (Api as ICoreClientAPI).TriggerIngameError(this, "toohot", Lang.Get("The metal is still too hot to handle."));
                return true; // Too hot, don't extract
            }
            // A finished anvil can't be pulled out -- breaking the casting sand releases it (OnBlockBroken)
            if (BlockState == "anvil" && FillLevel >= RequiredUnits)
            {
                if (Api.Side == EnumAppSide.Client)
                    (Api as ICoreClientAPI).TriggerIngameError(this, "excavate", Lang.Get("The anvil must be excavated - break the casting sand to recover it."));
                return true;
            }
            
            var outputs = GetCastOutput();
            if (outputs != null && outputs.Length > 0)
            {
                int unitsUsed = BlockState == "doubleingot" ? outputs.Length * 100 : FillLevel;
                foreach (var output in outputs)
                {
                    if (!byPlayer.InventoryManager.TryGiveItemstack(output))
                        Api.World.SpawnItemEntity(output, Pos.ToVec3d().Add(0.5, 0.2, 0.5));
                }
                
                Api.World.PlaySoundAt(new AssetLocation("sounds/block/ingot"), Pos, -0.5, byPlayer, false);
                
                // unitsUsed is 100 per ingot for a double ingot mold, so a double ingot filled to
                // 150 yields one ingot and keeps 50 units. Other molds are emptied.
                FillLevel -= unitsUsed;
                if (FillLevel <= 0)
                {
                    MetalContent = null;
                    FillLevel = 0;
                }
                MarkDirty(true);
                return true;
            }
            return false;
        }

        /// <summary>Generates appropriate output stack(s) for completed mold. Override in subclasses for custom outputs.</summary>
        protected virtual ItemStack[] GetCastOutput()
        {
            if (MetalContent == null || !IsMold) return null;
            
            if (!MoldTypes.TryGetValue(BlockState, out var entry)) return null;

            // Molds with MinCastUnits may be cast before they are completely full
            int minUnits = entry.MinCastUnits > 0 ? entry.MinCastUnits : entry.RequiredUnits;
            // A mold below its threshold yields nothing, so TryTakeContents returns false and the
            // metal stays in the mold.
            if (FillLevel < minUnits) return null;
            
            string metalVariant = MetalContent.Collectible.LastCodePart(0);
            string outputCode = entry.OutputTemplate.Replace("{metal}", metalVariant);

            // Resolve output as an item first, then as a block
            AssetLocation outLoc = outputCode.Contains(':') ? new AssetLocation(outputCode) : new AssetLocation("game", outputCode);
            // Items are tried first, then blocks, because the anvil output resolves to a block.
            var stackCollectible = (CollectibleObject)Api.World.GetItem(outLoc) ?? Api.World.GetBlock(outLoc);
            if (stackCollectible == null) return null;

            // Double ingot yields one ingot per 100 units
            int stackSize = BlockState == "doubleingot" ? FillLevel / 100 : 1;
            List<ItemStack> outputs = new List<ItemStack>(stackSize);
            for (int i = 0; i < stackSize; i++)
            {
                ItemStack res = new ItemStack(stackCollectible);
                // Outputs keep the mold's current temperature, so a part taken soon after
                // hardening can still be hot.
                res.Collectible.SetTemperature(Api.World, res, Temperature, true);

                // Carry silver grade from the metal content
                double sg = MetalContent.Attributes?.GetDouble("silverGrade", 0) ?? 0;
                if (sg > 0) res.Attributes.SetDouble("silverGrade", sg);

                outputs.Add(res);
            }
            return outputs.ToArray();
        }

        // ===== LIQUID METAL INTERFACE =====

        public bool CanReceive(ItemStack metal)
        {
            if (IsBlank) return false;
            // A channel accepts even when nothing downstream has room. Any unrouted amount is left
            // in amount for the caller.
            if (IsChannel) return true; // Channels always accept to route
            
            // Mold: check metal type compatibility
            if (MetalContent != null && !MetalContent.Collectible.Equals(MetalContent, metal, GlobalConstants.IgnoredStackAttributes))
                return false;
            
            return !IsFull;
        }

        public void BeginFill(Vec3d hitPosition) { }

        public void ReceiveLiquidMetal(ItemStack metal, ref int amount, float temperature)
        {
            if (IsBlank) return;
            
            if (IsChannel)
            {
                // Channel routes metal to adjacent molds
                RouteMetal(metal, ref amount, temperature, new HashSet<BlockPos>());
            }
            else if (IsMold)
            {
                // Mold receives metal directly
                FillMold(metal, ref amount, temperature);
            }
        }

        /// <summary>Routes molten metal from channel to adjacent molds and propagates through chain.</summary>
        private void RouteMetal(ItemStack metal, ref int amount, float temperature, HashSet<BlockPos> visited)
        {
            if (amount <= 0) return;
            
            // The visited set is shared across the whole recursive walk, so loops of channels are
            // entered only once per pour.
            visited.Add(Pos);
            SetChannelFlowing(metal, temperature);
            
            // Check all 4 cardinal directions for molds or channels
            var moldTargets = new List<BlockEntityCastingSand>();
            var channelTargets = new List<BlockEntityCastingSand>();
            
            if (ConnectedNorth) CheckNeighborForRouting(Pos.NorthCopy(), metal, visited, moldTargets, channelTargets);
            if (ConnectedSouth) CheckNeighborForRouting(Pos.SouthCopy(), metal, visited, moldTargets, channelTargets);
            if (ConnectedEast) CheckNeighborForRouting(Pos.EastCopy(), metal, visited, moldTargets, channelTargets);
            if (ConnectedWest) CheckNeighborForRouting(Pos.WestCopy(), metal, visited, moldTargets, channelTargets);
            
            // Fill all adjacent molds with current amount
            foreach (var mold in moldTargets)
            {
                if (amount <= 0)
                {
                    break;
                }
                mold.FillMold(metal, ref amount, temperature);
            }
            
            // Propagate to downstream channels with remaining amount
            foreach (var channel in channelTargets)
            {
                if (amount <= 0) return;
                channel.RouteMetal(metal, ref amount, temperature, visited);
            }
        }
        
        /// <summary>Sets channel metal flow state.</summary>
        private void SetChannelFlowing(ItemStack metal, float temperature)
        {
            if (!IsChannel) return;
            
            ChannelMetalType = metal.Clone();
            ChannelMetalType.ResolveBlockOrItem(Api.World);
            ChannelPourTemperature = temperature;
            IsPourActive = true;
            MarkDirty(true);
        }
        
        /// <summary>Helper to check if neighbor is a mold or available channel</summary>
        private void CheckNeighborForRouting(BlockPos npos, ItemStack metal, HashSet<BlockPos> visited,
            List<BlockEntityCastingSand> molds, List<BlockEntityCastingSand> channels)
        {
            // Only the start of the walk and channels already routed through are in visited. Molds
            // are not marked, so a mold reachable from two channels can be offered metal twice
            // while it still has room.
            if (visited.Contains(npos)) return;
            if (!(Api.World.BlockAccessor.GetBlockEntity(npos) is BlockEntityCastingSand neighbor)) return;
            
            // A mold that is full or holds a different metal is skipped. It does not become a
            // routing target.
            if (neighbor.IsMold && neighbor.CanReceive(metal))
            {
                molds.Add(neighbor);
            }
            else if (neighbor.IsChannel)
            {
                channels.Add(neighbor);
            }
        }

        /// <summary>Fills mold with metal, tracking temperature and silver grade</summary>
        private void FillMold(ItemStack metal, ref int amount, float temperature)
        {
            if (IsFull || amount <= 0 || !IsMold) return;
            
            if (MetalContent == null)
            {
                MetalContent = metal.Clone();
                MetalContent.ResolveBlockOrItem(Api.World);
                // The first pour copies the incoming stack as a one-item marker of the metal type.
                // The actual amount lives only in FillLevel.
                MetalContent.Collectible.SetTemperature(Api.World, MetalContent, temperature, false);
                
                MetalContent.StackSize = 1;
                
                // Make metal cool down fast
                (MetalContent.Attributes["temperature"] as ITreeAttribute)?.SetFloat("cooldownSpeed", 300);
            }
            else
            {
                // Update average temperature for unit-based fill
                int unitsToFill = Math.Min(amount, RequiredUnits - FillLevel);
                // Weighted average by units. Example: 50 units at 1000°C plus 50 units poured at
                // 1200°C gives (1000*50 + 1200*50) / 100 = 1100°C. unitsToFill is capped by the
                // remaining space, so an overflowing pour only weighs what actually enters.
                float newTemp = (Temperature * FillLevel + temperature * unitsToFill) / (FillLevel + unitsToFill);
                MetalContent.Collectible.SetTemperature(Api.World, MetalContent, newTemp, false);
                
                // Blend silver grade weighted by units
                double currentSg = MetalContent.Attributes?.GetDouble("silverGrade", 0) ?? 0;
                double incomingSg = metal.Attributes?.GetDouble("silverGrade", 0) ?? 0;
                if (currentSg > 0 || incomingSg > 0)
                {
                    if (FillLevel + unitsToFill > 0)
                        MetalContent.Attributes.SetDouble("silverGrade", (currentSg * FillLevel + incomingSg * unitsToFill) / (FillLevel + unitsToFill));
                }
            }
            
            // This is recomputed after the blend using the same cap. RequiredUnits minus FillLevel
            // is never negative here because a full mold returned early.
            int fill = Math.Min(amount, RequiredUnits - FillLevel);

            FillLevel += fill;
            amount -= fill;
            // A mold counts as pouring from the first fill until OnPourOver clears it through the
            // neighbour walk.
            IsPourActive = true;  // Fill only happens during active pouring, not after source is removed
            
            Api.World.PlaySoundAt(new AssetLocation("sounds/pourmetal"), Pos, 0.5, null, true, 32, 1);
            renderer?.Update();
            MarkDirty(true);
        }

        public void OnPourOver()
        {
            StopPourState();
            PropagateOnPourOver(new HashSet<BlockPos> { Pos });
        }
        
        private void StopPourState()
        {
            IsPourActive = false;
            if (IsChannel)
            {
                ChannelMetalType = null;
                ChannelPourTemperature = 0;
            }
            MarkDirty(true);
        }
        
        private void PropagateOnPourOver(HashSet<BlockPos> visited)
        {
            BlockPos[] neighbors = { Pos.NorthCopy(), Pos.SouthCopy(), Pos.EastCopy(), Pos.WestCopy() };
            foreach (var npos in neighbors)
            {
                if (visited.Contains(npos)) continue;
                // Each position is marked before it is inspected, so every block is visited at
                // most once. Only channels pass the stop further; molds just stop.
                visited.Add(npos);
                
                if (Api.World.BlockAccessor.GetBlockEntity(npos) is BlockEntityCastingSand neighbor && !neighbor.IsBlank && neighbor.IsPourActive)
                {
                    neighbor.StopPourState();
                    if (neighbor.IsChannel) neighbor.PropagateOnPourOver(visited);
                }
            }
        }

        public void CoolNow(float amountRel, OnStackToCool onStackToCoolCallback)
        {
            if (MetalContent == null) return;
            
            float temp = Temperature;
            if (temp > 120)
            {
                Api.World.PlaySoundAt(new AssetLocation("sounds/effect/extinguish"), Pos, -0.5, null, false, 16);
            }
            
            // Each call lowers the temperature by amountRel * 30 degrees and never below 20.
            // Example: amountRel 2 at 500°C gives 440°C.
            MetalContent.Collectible.SetTemperature(Api.World, MetalContent, Math.Max(20, temp - amountRel * 30), false);
            MarkDirty(true);
        }

        // ===== SERIALIZATION =====

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            
            BlockState = tree.GetString("blockState", null);
            
            MoldConnectionDirection = tree.GetString("moldConnectionDirection", null);
            
            ConnectedNorth = tree.GetBool("connectedNorth", false);
            ConnectedSouth = tree.GetBool("connectedSouth", false);
            ConnectedEast = tree.GetBool("connectedEast", false);
            ConnectedWest = tree.GetBool("connectedWest", false);
            SmelterNorth = tree.GetBool("smelterNorth", false);
            SmelterSouth = tree.GetBool("smelterSouth", false);
            SmelterEast = tree.GetBool("smelterEast", false);
            SmelterWest = tree.GetBool("smelterWest", false);
            
            MetalContent = tree.GetItemstack("metalContent");
            FillLevel = tree.GetInt("fillLevel", 0);
            
            ChannelMetalType = tree.GetItemstack("channelMetalType");
            ChannelPourTemperature = tree.GetFloat("channelPourTemp", 0);
            IsPourActive = tree.GetBool("isPourActive", false);
            
            if (worldForResolving != null)
            {
                MetalContent?.ResolveBlockOrItem(worldForResolving);
            }
            
            if (worldForResolving != null)
            {
                ChannelMetalType?.ResolveBlockOrItem(worldForResolving);
            }
            
            // Client-side: ensure renderer is registered when BlockState is set.
            // Handles chunk-load case where Initialize runs before serialized data is deserialized.
            // Also cleans up renderer when state reverts to blank
            if (Api?.Side == EnumAppSide.Client)
            {
                Api.World.BlockAccessor.MarkBlockDirty(Pos);
                if ((IsMold || IsChannel) && renderer == null)
                {
                    RegisterRenderer();
                }
                else if (IsBlank && renderer != null)
                {
                    UnregisterRenderer();
                }
                
                renderer?.Update();
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            
            if (BlockState != null)
                tree.SetString("blockState", BlockState);
            
            if (MoldConnectionDirection != null)
                tree.SetString("moldConnectionDirection", MoldConnectionDirection);
            
            tree.SetBool("connectedNorth", ConnectedNorth);
            tree.SetBool("connectedSouth", ConnectedSouth);
            tree.SetBool("connectedEast", ConnectedEast);
            tree.SetBool("connectedWest", ConnectedWest);
            
            tree.SetBool("smelterNorth", SmelterNorth);
            tree.SetBool("smelterSouth", SmelterSouth);
            tree.SetBool("smelterEast", SmelterEast);
            tree.SetBool("smelterWest", SmelterWest);
            
            tree.SetItemstack("metalContent", MetalContent);
            tree.SetInt("fillLevel", FillLevel);
            tree.SetBool("isPourActive", IsPourActive);
            
            // Channel metal is only written while set. Older data without it reads back as null
            // and 0.
            if (ChannelMetalType != null)
            {
                tree.SetItemstack("channelMetalType", ChannelMetalType);
                tree.SetFloat("channelPourTemp", ChannelPourTemperature);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            
            if (IsBlank)
            {
                dsc.AppendLine(Lang.Get("Blank casting sand"));
                dsc.AppendLine(Lang.Get("Use shovel to carve channel, or ingot to stamp mold"));
                return;
            }
            
            if (IsChannel)
            {
                dsc.AppendLine(Lang.Get("Channel (routes molten metal)"));
                dsc.AppendLine(Lang.Get("Connections: {0}", ConnectionCode));
                return;
            }
            
            if (IsMold)
            {
                dsc.AppendLine(Lang.Get("Mold: {0}", BlockState));

                if (MetalContent != null && FillLevel > 0)
                {
                    string state = IsLiquid ? Lang.Get("liquid") :
                                  IsHardened ? Lang.Get("hardened") : Lang.Get("soft");
                    string temp = Temperature < 21 ? Lang.Get("Cold") :
                                 Lang.Get("{0}°C", (int)Temperature);
                    
                    dsc.AppendLine(Lang.Get("{0}/{1} units of {2} {3} ({4})",
                        FillLevel, RequiredUnits, state, MetalContent.GetName(), temp));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("Empty"));
                }
            }
        }

        // ===== MESH GENERATION =====

        /// <summary>Mesh cache shared by all casting sand blocks, keyed by mesh key (state + connection code).</summary>
        protected static Dictionary<string, MeshData> meshCache = new Dictionary<string, MeshData>();

        /// <summary>Mesh key for this block's current state, identical across every casting sand
        /// block in the same shape state so they resolve to one meshCache entry.</summary>
        protected virtual string GetMeshKey() => IsBlank ? "blank" : IsChannel ? "channel-" + ConnectionCode : IsMold ? "mold-" + BlockState + "-" + ConnectionCode : "blank";

        /// <summary>Shape asset path for this block's current state.</summary>
        private AssetLocation GetShapePath()
        {
            string shapeKey = IsBlank ? "castingsand-blank"
                : IsChannel ? "castingsand-channel-" + GetChannelShapeInfo().shape
                : IsMold ? "castingsand-mold-" + BlockState + "-" + GetMoldShapeInfo().shape
                : "castingsand-blank";
            return new AssetLocation("industrialstory:shapes/block/casting/" + shapeKey + ".json");
        }

        /// <summary>Shape Y rotation for this block's current state.</summary>
        private int GetShapeRotation()
        {
            if (IsChannel) return GetChannelShapeInfo().rotY;
            if (IsMold) return GetMoldShapeInfo().rotY;
            return 0;
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            if (Api.Side != EnumAppSide.Client) return false;
            
            string key = GetMeshKey();
            // The cache is bypassed whenever the key differs from this block's last key, so a
            // state or connection change always regenerates and overwrites the shared entry for
            // the new key. A mesh that fails to generate leaves lastMeshKey unchanged, so the next
            // tesselation retries.
            if (key != lastMeshKey || !meshCache.TryGetValue(key, out MeshData mesh))
            {
                mesh = GenerateMesh(tessThreadTesselator);
                if (mesh != null)
                {
                    meshCache[key] = mesh;
                    lastMeshKey = key;
                }
            }
            
            if (mesh != null)
            {
                mesher.AddMeshData(mesh);
                return true;
            }
            
            return false;
        }

        /// <summary>Generates mesh from shape based on connection state. Override in subclasses for custom shapes.</summary>
        protected virtual MeshData GenerateMesh(ITesselatorAPI tesselator)
        {
            // Meshes are only built on the client. A missing shape asset falls back to the game's
            // basic cube, and if that is also missing, no mesh is drawn.
            if (Api is not ICoreClientAPI capi) return null;
            
            var loc = GetShapePath();
            
            var shape = Api.Assets.TryGet(loc)?.ToObject<Shape>();
            if (shape == null)
            {
                loc = new AssetLocation("game:shapes/block/basic/cube.json");
                shape = Api.Assets.TryGet(loc)?.ToObject<Shape>();
                if (shape == null) return null;
            }
            
            var texSource = new ShapeTextureSource(capi, shape, this.Block);
            
            int rotY = GetShapeRotation();
            var rot = new Vec3f(0, rotY, 0);
            
            tesselator.TesselateShape(GetMeshKey(), shape, out MeshData mesh, texSource, rot);
            
            return mesh;
        }

        /// <summary>Texture source resolving shape textures from block atlas</summary>
        protected class ShapeTextureSource : ITexPositionSource
        {
            private ICoreClientAPI capi;
            private Shape shape;
            private Block block;
            
            public ShapeTextureSource(ICoreClientAPI capi, Shape shape, Block block)
            {
                this.capi = capi;
                this.shape = shape;
                this.block = block;
            }
            public Size2i AtlasSize => capi.BlockTextureAtlas.Size;
            
            public TextureAtlasPosition this[string textureCode]
            {
                get
                {
                    // Textures named in the shape win. After that the block's own texture of the
                    // same code is used, then its "all" texture, then the atlas's unknown texture.
                    if (shape?.Textures != null && 
                        shape.Textures.TryGetValue(textureCode, out var loc))
                    {
                        return capi.BlockTextureAtlas[loc];
                    }
                    if (block.Textures.TryGetValue(textureCode, out var comp))
                        return capi.BlockTextureAtlas[comp.Baked.BakedName];
                    if (block.Textures.TryGetValue("all", out var all))
                        return capi.BlockTextureAtlas[all.Baked.BakedName];
                    return capi.BlockTextureAtlas.UnknownTexturePosition;
                }
            }
        }

        /// <summary>Determines shape asset name and rotation for channel mold.</summary>
        private (string shape, int rotY) GetChannelShapeInfo()
        {
            bool hasNorth = ConnectedNorth || SmelterNorth;
            bool hasSouth = ConnectedSouth || SmelterSouth;
            bool hasEast = ConnectedEast || SmelterEast;
            bool hasWest = ConnectedWest || SmelterWest;
            
            int connectionCount = (hasNorth ? 1 : 0) + (hasSouth ? 1 : 0) + (hasEast ? 1 : 0) + (hasWest ? 1 : 0);

            return connectionCount switch
            {
                0 => ("none", 0),
                1 => GetConnectedRotation(hasNorth, hasSouth, hasEast, hasWest),
                2 => GetTwoConnectionShape(hasNorth, hasSouth, hasEast, hasWest),
                3 => GetTeeRotation(hasNorth, hasSouth, hasEast, hasWest),
                4 => ("cross", 0),
                _ => ("none", 0)
            };
        }

        /// <summary>Single connection rotation (1 of 4 variants)</summary>
        private (string shape, int rotY) GetConnectedRotation(bool hasNorth, bool hasSouth, bool hasEast, bool hasWest)
        {
            // Shape rotates exit: 0=N, 90=W, 180=S, 270=E
            if (hasNorth) return ("connected", 0);
            if (hasWest) return ("connected", 90);
            if (hasSouth) return ("connected", 180);
            if (hasEast) return ("connected", 270);
            return ("connected", 0);
        }

        /// <summary>Two connection shape (straight or elbow)</summary>
        private (string shape, int rotY) GetTwoConnectionShape(bool hasNorth, bool hasSouth, bool hasEast, bool hasWest)
        {
            // Opposite exits use the straight shape, turned 90 degrees for east–west. Adjacent
            // exits use the elbow.
            if (hasNorth && hasSouth) return ("straight", 0);
            if (hasEast && hasWest) return ("straight", 90);
            
            // Elbow: two adjacent exits, rotate to match orientation
            if (hasNorth && hasEast) return ("elbow", 0);
            if (hasEast && hasSouth) return ("elbow", 270);
            if (hasSouth && hasWest) return ("elbow", 180);
            if (hasWest && hasNorth) return ("elbow", 90);
            
            return ("straight", 0);
        }

        /// <summary>Three connection T-shape rotation</summary>
        private (string shape, int rotY) GetTeeRotation(bool hasNorth, bool hasSouth, bool hasEast, bool hasWest)
        {
            // The shape rotates so its open side faces the single side without a connection.
            if (!hasWest) return ("tee", 0);
            if (!hasNorth) return ("tee", 270);
            if (!hasEast) return ("tee", 180);
            if (!hasSouth) return ("tee", 90);
            return ("tee", 0);
        }

        /// <summary>Determines connected rotation for mold from locked connection direction (single connection only).</summary>
        protected virtual (string shape, int rotY) GetMoldShapeInfo()
        {
            if (MoldConnectionDirection == null) return ("none", 0);
            // The rotation follows the same mapping channels use, 0=N, 90=W, 180=S, 270=E, so a
            // mold's opening lines up with its channel.
            return MoldConnectionDirection switch
            {
                "north" => ("connected", 0),
                "east" => ("connected", 270),
                "south" => ("connected", 180),
                "west" => ("connected", 90),
                _ => ("none", 0)
            };
        }

        // ===== INTERACTION & DESTRUCTION =====

        public void OnBlockBroken(IPlayer byPlayer = null)
        {
            NotifyNeighborsOfChange();
            
            // Metal that is not yet hardened drops nothing when the block breaks.
            if (MetalContent != null && FillLevel > 0 && IsHardened)
            {
                // A complete anvil drops as the cast anvil instead of bits. This is the only way
                // to recover it, because TryTakeContents refuses it.
                if (BlockState == "anvil" && FillLevel >= RequiredUnits)
                {
                    var outputs = GetCastOutput();
                    if (outputs != null)
                    {
                        foreach (var output in outputs)
                            Api.World.SpawnItemEntity(output, Pos.ToVec3d().Add(0.5, 0.2, 0.5));
                    }
                    return;
                }

                string metalVariant = MetalContent.Collectible.LastCodePart(0);

                var metalbit = Api.World.GetItem(new AssetLocation("game:metalbit-" + metalVariant));
                if (metalbit != null)
                {
                    // One metal bit per 5 units
                    int nuggets = FillLevel / 5;
                    if (nuggets > 0)
                    {
                        ItemStack metalbitStack = new ItemStack(metalbit, nuggets);
                        double sg = MetalContent.Attributes?.GetDouble("silverGrade", 0) ?? 0;
                        if (sg > 0) metalbitStack.Attributes.SetDouble("silverGrade", sg);
                        Api.World.SpawnItemEntity(metalbitStack, Pos.ToVec3d().Add(0.5, 0.2, 0.5));
                    }
                }
            }
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            UnregisterRenderer();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            UnregisterRenderer();
        }
    }
}
