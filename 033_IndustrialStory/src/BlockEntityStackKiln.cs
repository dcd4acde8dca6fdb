/*
 * Runs the core block of a multiblock kiln that fires pottery and similar items stacked in four
 * layers above it. While the kiln is formed and idle, players add fuel and refractory daub until
 * both are full. Ignition also needs at least one fireable item in the four interior positions,
 * which are rotated by the block's "side" variant. Ignition uses up the fuel and daub and starts a
 * 250 ms tick that advances firing by elapsed calendar hours and ramps the temperature. On the
 * server each tick heats the stored items, and after FiringHours CompleteFiring swaps each
 * fireable stack or block for its fired result. State moves to clients through tree attributes,
 * where the fuel renderer, smoke and fire sound follow it.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public class BlockEntityStackKiln : BlockEntity, IMultiblockCore, IHeatSource
    {
        /// <summary>
        /// Ignition needs both counts at these maxima exactly, so fuel and catalyst are always used
        /// as full loads of 12 and 4.
        /// </summary>
        public const int MaxFuel = 12;
        public const int MaxCatalyst = 4;
        /// <summary>
        /// Measured in in-game calendar hours, not real time, because ticks subtract calendar
        /// readings.
        /// </summary>
        public const float FiringHours = 12f;
        public const float MaxTemperature = 1200f;
        /// <summary>
        /// The furnace temperature climbs linearly from zero to MaxTemperature over this many
        /// firing hours and then stays at the cap.
        /// </summary>
        public const float TempRampHours = 3f;
        public const float ItemBurnTemperature = 950f;
        public const float ItemMaxTemperature = 1200f;
        /// <summary>
        /// Added per calendar hour to every item in ground storage, up to ItemMaxTemperature; an
        /// item at 20°C reaches the 1200°C cap after about 2.36 hours.
        /// </summary>
        public const float ItemTemperatureGainPerHour = 500f;
        public const float ItemBurnTimeHours = 9f;

        // Raw (shop orientation) offsets for item interiors at Y=1..4.
        // Rotated at runtime via GetRotatedPos().
        private static readonly Vec4i[] RawItemOffsets = new[]
        {
            new Vec4i(0, 1, -1, 0),
            new Vec4i(0, 2, -1, 0),
            new Vec4i(0, 3, -1, 0),
            new Vec4i(0, 4, -1, 0)
        };

        // Raw offset for smoke particles (near chimney at Y=5).
        private static readonly Vec4i RawSmokeOffset = new Vec4i(0, 5, -1, 0);

        // State
        public bool IsFormed { get; private set; }
        public bool IsBurning { get; private set; }
        public float FurnaceTemperature { get; private set; } = 20f;
        public int FuelCount { get; private set; }
        public int CatalystCount { get; private set; }

        /// <summary>
        /// Full code of the loaded fuel, or null while none is loaded; used to reject a second fuel
        /// type and to rebuild the drop when the kiln breaks idle.
        /// </summary>
        private string fuelItemCode;
        /// <summary>
        /// Calendar hour at ignition, saved and restored with the rest of the state.
        /// </summary>
        private double firingStartedTotalHours;
        /// <summary>
        /// Counts down from FiringHours; it drives both the temperature ramp and the progress
        /// percentage, and firing completes at zero or below.
        /// </summary>
        private float firingHoursRemaining;
        /// <summary>
        /// Calendar reading at the previous tick; the difference gives the hours to apply, so
        /// progress follows game time whatever the tick rate.
        /// </summary>
        private double lastTickTotalHours;
        /// <summary>
        /// Zero means no listener is registered, which lets Start and StopTickListener be called
        /// repeatedly without double registering.
        /// </summary>
        private long tickListenerId;

        // Particle properties
        static SimpleParticleProperties smoke = new SimpleParticleProperties(
            1, 1,
            ColorUtil.ToRgba(128, 110, 110, 110),
            new Vec3d(), new Vec3d(),
            new Vec3f(-0.2f, 0.3f, -0.2f),
            new Vec3f(0.2f, 0.3f, 0.2f),
            2f,
            0f,
            0.5f, 1f,
            EnumParticleModel.Quad
        );

        /// <summary>
        /// Client only; created when burning is seen and disposed when it stops.
        /// </summary>
        private ILoadedSound ambientSound;
        /// <summary>
        /// Client only; draws the loaded fuel and its glow inside the kiln.
        /// </summary>
        private StackKilnFuelRenderer fuelRenderer;

        /// <summary>
        /// The smoke template is static and shared by every kiln, so these evolving settings are
        /// applied once: particles fade out linearly while growing.
        /// </summary>
        static BlockEntityStackKiln()
        {
            smoke.SelfPropelled = true;
            smoke.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -255);
            smoke.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 2f);
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // Starting from the current calendar hour means the first tick after loading counts
            // only time passed since the load.
            lastTickTotalHours = api.World.Calendar.TotalHours;

            // A kiln restored from saved attributes as burning resumes ticking here.
            if (IsBurning)
            {
                StartTickListener();
            }

            if (api.Side == EnumAppSide.Client)
            {
                var capi = (ICoreClientAPI)api;
                // A missing "side" variant falls back to north, matching GetRotationY.
                string side = Block.Variant["side"] ?? "north";
                fuelRenderer = new StackKilnFuelRenderer(Pos, capi, side);
                capi.Event.RegisterRenderer(fuelRenderer, EnumRenderStage.Opaque, "stackkiln-fuel");
                // Pushes the already restored state into the new renderer and sound so a burning
                // kiln looks and sounds lit right away.
                UpdateRenderer();
                UpdateSound();
            }
        }

        private void UpdateRenderer()
        {
            if (fuelRenderer == null) return;
            
            // Fuel stays visible during the burn even though FuelCount was set to zero at
            // ignition.
            bool shouldShow = FuelCount > 0 || IsBurning;
            // Glow is temperature divided by four, capped at 250: 600°C gives 150, and 1200°C
            // would give 300 but is clamped.
            int glow = IsBurning ? Math.Min(250, (int)(FurnaceTemperature / 4f)) : 0;
            fuelRenderer.SetVisible(shouldShow, IsBurning, glow);
        }

        /// <summary>
        /// Convert block JSON variant side to rotation angle in degrees.
        /// </summary>
        private int GetRotationY()
        {
            // Maps the facing to a rotation in degrees; north and any unknown value give 0.
            string side = Block.Variant["side"] ?? "north";
            switch (side)
            {
                case "east":  return 270;
                case "south": return 180;
                case "west":  return 90;
                default:      return 0;
            }
        }

        /// <summary>
        /// Rotate a raw offset (shop north orientation) to match current block orientation.
        /// Rotation convention: (x,y,z) -> (-Z, Y, X) for 270° Y-rotation.
        /// </summary>
        private BlockPos GetRotatedPos(Vec4i rawOffset)
        {
            // Only X and Z are rotated, Y is kept and W is ignored. Raw (0,1,-1) becomes
            // Pos+(1,1,0) facing east, Pos+(0,1,1) facing south, Pos+(-1,1,0) facing west and
            // Pos+(0,1,-1) facing north.
            int rotY = GetRotationY();
            int rx = rawOffset.X;
            int rz = rawOffset.Z;

            switch (rotY)
            {
                case 270: // East: (X,Y,Z) -> (-Z,Y,X)
                    return Pos.AddCopy(-rz, rawOffset.Y, rx);
                case 180: // South: (X,Y,Z) -> (-X,Y,-Z)
                    return Pos.AddCopy(-rx, rawOffset.Y, -rz);
                case 90:  // West: (X,Y,Z) -> (Z,Y,-X)
                    return Pos.AddCopy(rz, rawOffset.Y, -rx);
                default:  // North: (X,Y,Z) -> (X,Y,Z)
                    return Pos.AddCopy(rx, rawOffset.Y, rz);
            }
        }

        /// <summary>
        /// Get the rotated item interior positions for the kiln's current orientation.
        /// </summary>
        public BlockPos[] GetItemPositions()
        {
            // Always four entries, one per layer from Y=1 to Y=4, in the order of RawItemOffsets;
            // callers rely on this order and count.
            var result = new BlockPos[4];
            for (int i = 0; i < 4; i++)
            {
                result[i] = GetRotatedPos(RawItemOffsets[i]);
            }
            return result;
        }

        /// <summary>
        /// Get the rotated smoke particle position.
        /// </summary>
        private BlockPos GetSmokePosition()
        {
            return GetRotatedPos(RawSmokeOffset);
        }

        private bool IsFireableCollectible(CollectibleObject collectible)
        {
            // The first two tests apply only when the smelted result resolves. A ceramic result
            // block or a Fire smelt type qualifies, and so does any collectible carrying a
            // beehivekiln attribute.
            var combProps = collectible.CombustibleProps;
            if (combProps?.SmeltedStack?.ResolvedItemstack != null)
            {
                var smeltedBlock = combProps.SmeltedStack.ResolvedItemstack.Block;
                if (smeltedBlock != null &&
                    smeltedBlock.BlockMaterial == EnumBlockMaterial.Ceramic)
                {
                    return true;
                }

                if (combProps.SmeltingType == EnumSmeltType.Fire)
                {
                    return true;
                }
            }

            if (collectible.Attributes?["beehivekiln"]?.Exists == true)
            {
                return true;
            }

            return false;
        }

        private bool IsFireableStack(ItemStack stack)
        {
            if (stack == null) return false;
            // A saggar stack whose contentsFired flag is set is rejected, so it neither counts as
            // a layer nor gets fired a second time.
            if (stack.Collectible.Attributes?["saggarContainer"]?.AsBool(false) == true &&
            stack.Attributes.GetBool("contentsFired", false))
            {
                return false;
            }
            return IsFireableCollectible(stack.Collectible);
        }

        /// <summary>
        /// Counts positions, not items, so the result is 0 to 4; one fireable stack anywhere in a
        /// layer counts that whole layer.
        /// </summary>
        public int ScanItemLayers()
        {
            int count = 0;
            foreach (BlockPos itemPos in GetItemPositions())
            {
                if (HasFireableContent(itemPos))
                {
                    count++;
                }
            }
            return count;
        }

        private bool HasFireableContent(BlockPos pos)
        {
            // Ground storage is judged by its slots, and a single fireable slot is enough. Any
            // other position is judged by the placed block itself.
            var be = Api.World.BlockAccessor.GetBlockEntity(pos);
            if (be is BlockEntityGroundStorage gs)
            {
                for (int i = 0; i < gs.Inventory.Count; i++)
                {
                    var slot = gs.Inventory[i];
                    if (!slot.Empty && IsFireableStack(slot.Itemstack))
                    {
                        return true;
                    }
                }
                return false;
            }

            var block = Api.World.BlockAccessor.GetBlock(pos);
            // Id 0 is air, so empty layers count as nothing.
            if (block == null || block.Id == 0) return false;

            return IsFireableBlockAt(pos, block);
        }

        private bool IsFireableBlockAt(BlockPos pos, Block block)
        {
            if (!IsFireableCollectible(block)) return false;

            // A placed saggar whose block entity reports ContentsFired is treated as finished,
            // mirroring the contentsFired check for saggar item stacks.
            if (block.Attributes?["saggarContainer"]?.AsBool(false) == true)
            {
                var saggarBe = Api.World.BlockAccessor.GetBlockEntity(pos) as BlockEntitySaggar;
                if (saggarBe != null && saggarBe.ContentsFired)
                {
                    return false;
                }
            }

            return true;
        }

        public bool TryAddFuelOrCatalyst(IPlayer byPlayer)
        {
            // Loading is locked while unformed or burning, because ignition consumes exactly what
            // is loaded.
            if (!IsFormed || IsBurning) return false;

            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (slot.Itemstack == null) return false;

            // Catalyst is recognised by code path alone, in any domain, and is tried before fuel.
            // When the catalyst is full, the stack falls through to the fuel test.
            if (slot.Itemstack.Collectible.Code.Path == "refractorydaub" && CatalystCount < MaxCatalyst)
            {
                // Takes only what fits: holding 3 with 2 already loaded takes 2 and leaves 1 in
                // the hand.
                int toAdd = Math.Min(slot.StackSize, MaxCatalyst - CatalystCount);
                slot.TakeOut(toAdd);
                slot.MarkDirty();
                CatalystCount += toAdd;
                Api.World.PlaySoundAt(new AssetLocation("game:sounds/block/dirt-place"), Pos, 0, byPlayer, true, 32, 1f);
                MarkDirty(true);
                return true;
            }

            var combustProps = slot.Itemstack.Collectible.CombustibleProps;
            // Fuel must burn at 1200°C or more and last over 30 seconds of burn duration; weaker
            // fuels are refused.
            if (combustProps != null && combustProps.BurnTemperature >= 1200 && combustProps.BurnDuration > 30)
            {
                if (FuelCount >= MaxFuel) return false;

                string code = slot.Itemstack.Collectible.Code.ToString();
                // While any fuel is loaded, only the same item code may be added, so one code and
                // one count describe the whole load.
                if (FuelCount > 0 && fuelItemCode != code) return false;

                // Holding 64 with 5 loaded takes 7, bringing the count to MaxFuel.
                int toAdd = Math.Min(slot.StackSize, MaxFuel - FuelCount);
                slot.TakeOut(toAdd);
                slot.MarkDirty();
                FuelCount += toAdd;
                fuelItemCode = code;

                Api.World.PlaySoundAt(new AssetLocation("game:sounds/block/charcoal"), Pos, 0, byPlayer, true, 32, 1f);
                MarkDirty(true);
                return true;
            }

            return false;
        }

        public bool CanIgnite()
        {
            if (!IsFormed || IsBurning) return false;
            // The checks are ordered from cheapest to most costly; the layer scan reads up to four
            // block positions.
            if (FuelCount < MaxFuel) return false;
            if (CatalystCount < MaxCatalyst) return false;
            if (ScanItemLayers() < 1) return false;
            return true;
        }

        public void TryIgnite()
        {
            if (!CanIgnite()) return;

            // The whole load is consumed at ignition, not over time, so nothing remains to refund
            // if the kiln is broken or dismantled mid-burn.
            FuelCount = 0;
            CatalystCount = 0;
            fuelItemCode = null;

            IsBurning = true;
            firingStartedTotalHours = Api.World.Calendar.TotalHours;
            firingHoursRemaining = FiringHours;
            // A starting value only; the first tick recomputes the temperature from elapsed hours.
            FurnaceTemperature = 100f;
            // Resets the tick baseline so the first tick measures only time since ignition.
            lastTickTotalHours = Api.World.Calendar.TotalHours;

            StartTickListener();

            Api.World.PlaySoundAt(new AssetLocation("game:sounds/torch-ignite"), Pos, -0.5, null, true, 32, 1f);
            MarkDirty(true);
        }

        private void StartTickListener()
        {
            if (tickListenerId == 0)
            {
                // Fires every 250 ms of real time; how much firing happens per tick comes from the
                // calendar difference.
                tickListenerId = RegisterGameTickListener(OnGameTick, 250);
            }
        }

        private void StopTickListener()
        {
            if (tickListenerId != 0)
            {
                UnregisterGameTickListener(tickListenerId);
                tickListenerId = 0;
            }
        }

        private void OnGameTick(float dt)
        {
            // Runs on whichever side registered it; each side uses its own calendar reading.
            if (!IsBurning) return;

            double currentTotalHours = Api.World.Calendar.TotalHours;
            double hoursPassed = currentTotalHours - lastTickTotalHours;
            lastTickTotalHours = currentTotalHours;

            firingHoursRemaining -= (float)hoursPassed;

            float elapsed = FiringHours - firingHoursRemaining;
            // Temperature is the elapsed share of the ramp times the maximum: 1.5 hours in gives
            // 600°C, and from 3 hours on it stays at 1200°C.
            float newTemp = Math.Min(MaxTemperature, MaxTemperature * (elapsed / TempRampHours));
            FurnaceTemperature = newTemp;

            if (Api.Side == EnumAppSide.Client)
            {
                EmitParticles();
                UpdateSound();
            }

            // Only the server changes items and ends the firing; clients learn of the end through
            // synced state.
            if (Api.Side == EnumAppSide.Server)
            {
                HeatItems((float)hoursPassed);

                if (firingHoursRemaining <= 0)
                {
                    CompleteFiring();
                }
            }

            MarkDirty();
        }

        private void HeatItems(float hoursPassed)
        {
            // A zero or negative gap, such as two ticks within one calendar step, changes nothing.
            if (hoursPassed <= 0) return;

            // A tick covering 0.05 hours adds 25°C.
            float tempGain = hoursPassed * ItemTemperatureGainPerHour;

            foreach (BlockPos itemPos in GetItemPositions())
            {
                // Only items in ground storage are heated, fireable or not; placed blocks in the
                // layers get no temperature.
                var be = Api.World.BlockAccessor.GetBlockEntity<BlockEntityGroundStorage>(itemPos);
                if (be == null) continue;

                for (int i = 0; i < be.Inventory.Count; i++)
                {
                    var slot = be.Inventory[i];
                    if (slot.Empty) continue;

                    var collectible = slot.Itemstack.Collectible;
                    float currentTemp = collectible.GetTemperature(Api.World, slot.Itemstack);

                    // Items already at or above the cap are skipped, so their slots are not marked
                    // dirty on every tick.
                    if (currentTemp < ItemMaxTemperature)
                    {
                        currentTemp = Math.Min(ItemMaxTemperature, currentTemp + tempGain);
                        collectible.SetTemperature(Api.World, slot.Itemstack, currentTemp);
                        slot.MarkDirty();
                    }
                }
            }
        }

        private void CompleteFiring()
        {
            foreach (BlockPos itemPos in GetItemPositions())
            {
                // Ground storage is fired slot by slot; any other position is handled as a placed
                // block in the else branch.
                var be = Api.World.BlockAccessor.GetBlockEntity<BlockEntityGroundStorage>(itemPos);
                if (be != null)
                {
                    bool isModified = false;
                    for (int i = 0; i < be.Inventory.Count; i++)
                    {
                        var slot = be.Inventory[i];
                        if (slot.Empty) continue;

                        if (!IsFireableStack(slot.Itemstack)) continue;

                        var collectible = slot.Itemstack.Collectible;
                        var combProps = collectible.CombustibleProps;
                        float currentTemp = collectible.GetTemperature(Api.World, slot.Itemstack);
                        // A positive silverGrade is copied onto the fired stack, since replacing
                        // the stack would otherwise drop it.
                        double silverGrade = slot.Itemstack.Attributes?.GetDouble("silverGrade", 0.0) ?? 0.0;
                        bool isSaggar = collectible.Attributes?["saggarContainer"]?.AsBool(false) == true;

                        // Saggar contents are read from the unfired stack now, because the slot's
                        // stack is replaced before FireSaggarContents writes them into the new
                        // one.
                        ItemStack[] contents = null;
                        if (isSaggar)
                        {
                            var container = collectible as BlockContainer;
                            if (container != null)
                            {
                                contents = container.GetContents(Api.World, slot.Itemstack);
                            }
                        }

                        var beehiveKilnAttr = collectible.Attributes?["beehivekiln"];
                        if (beehiveKilnAttr?.Exists == true)
                        {
                            // Key "3" of the beehivekiln attribute names the replacement; if it is
                            // missing or fails to resolve, the smelted stack path below is used.
                            var beehiveRepl = beehiveKilnAttr["3"]?.AsObject<JsonItemStack>(null);
                            if (beehiveRepl != null && beehiveRepl.Resolve(Api.World, "stackkiln-fire"))
                            {
                                int originalStackSize = slot.Itemstack.StackSize;
                                // Integer division: 7 items at ratio 2 give 3, and 1 item at ratio
                                // 2 gives 0. A ratio of 0 or less counts as 1.
                                int ratio = (combProps != null && combProps.SmeltedRatio > 0) ? combProps.SmeltedRatio : 1;
                                slot.Itemstack = beehiveRepl.ResolvedItemstack.Clone();
                                slot.Itemstack.StackSize = originalStackSize / ratio;
                                // The current item temperature carries over onto the fired stack.
                                slot.Itemstack.Collectible.SetTemperature(Api.World, slot.Itemstack, currentTemp);
                                if (silverGrade > 0)
                                {
                                    slot.Itemstack.Attributes.SetDouble("silverGrade", silverGrade);
                                }
                                slot.MarkDirty();
                                isModified = true;

                                if (isSaggar)
                                {
                                    FireSaggarContents(slot, contents);
                                }
                                // Skips the smelted stack branch so a stack already converted by
                                // its beehivekiln rule is not converted again.
                                continue;
                            }
                        }

                        if (combProps?.SmeltedStack?.ResolvedItemstack != null)
                        {
                            int originalStackSize = slot.Itemstack.StackSize;
                            int ratio = combProps.SmeltedRatio > 0 ? combProps.SmeltedRatio : 1;

                            slot.Itemstack = combProps.SmeltedStack.ResolvedItemstack.Clone();
                            slot.Itemstack.StackSize = originalStackSize / ratio;
                            slot.Itemstack.Collectible.SetTemperature(Api.World, slot.Itemstack, currentTemp);

                            if (silverGrade > 0)
                            {
                                slot.Itemstack.Attributes.SetDouble("silverGrade", silverGrade);
                            }

                            slot.MarkDirty();
                            isModified = true;

                            if (isSaggar)
                            {
                                FireSaggarContents(slot, contents);
                            }
                        }
                    }

                    if (isModified)
                    {
                        // The storage entity is marked dirty only when a slot actually changed, so
                        // untouched layers send nothing.
                        be.MarkDirty(true);
                    }
                }
                else
                {
                    var block = Api.World.BlockAccessor.GetBlock(itemPos);
                    // The same fireable test as the layer scan, so finished saggars and air are
                    // skipped here too.
                    if (block != null && block.Id != 0 && IsFireableBlockAt(itemPos, block))
                    {
                        FireBlock(block, itemPos);
                    }
                }
            }

            // Resets to the idle state; with IsBurning false, the next sync stops the client's
            // sound and glow.
            IsBurning = false;
            FurnaceTemperature = 20f;
            firingHoursRemaining = 0;
            StopTickListener();

            Api.World.PlaySoundAt(new AssetLocation("game:sounds/effect/metalbreak"), Pos, -0.5, null, true, 32, 1f);
            MarkDirty(true);
        }

        private void FireSaggarContents(ItemSlot saggarSlot, ItemStack[] contents)
        {
            // Nothing happens if the old stack had no contents or the slot is now empty.
            if (contents == null || saggarSlot.Itemstack == null) return;

            for (int i = 0; i < contents.Length; i++)
            {
                // Null entries stay null, so each item keeps its position in the container.
                if (contents[i] != null)
                {
                    contents[i] = FireContentItem(contents[i]);
                }
            }

            var container = saggarSlot.Itemstack.Collectible as BlockContainer;
            if (container != null)
            {
                // Contents are written back only when the fired stack's collectible is a
                // container, but the flag below is set either way.
                container.SetContents(saggarSlot.Itemstack, contents);
            }

            // This flag is what IsFireableStack checks, so the saggar and its contents are not
            // fired in later runs.
            saggarSlot.Itemstack.Attributes.SetBool("contentsFired", true);
            saggarSlot.MarkDirty();
        }

        private void FireBlock(Block block, BlockPos itemPos)
        {
            bool isSaggar = block.Attributes?["saggarContainer"]?.AsBool(false) == true;

            // Resolve result block from the beehivekiln attribute or combustible properties
            Block resultBlock = null;
            // Same order as for items: a resolvable beehivekiln "3" result wins, otherwise the
            // smelted stack's block is used.
            var beehiveKilnAttr = block.Attributes?["beehivekiln"];
            if (beehiveKilnAttr?.Exists == true)
            {
                var repl = beehiveKilnAttr["3"]?.AsObject<JsonItemStack>(null);
                if (repl != null && repl.Resolve(Api.World, "stackkiln-fire"))
                {
                    resultBlock = repl.ResolvedItemstack.Block;
                }
            }

            var combProps = block.CombustibleProps;
            if (resultBlock == null && combProps?.SmeltedStack?.ResolvedItemstack != null)
            {
                resultBlock = combProps.SmeltedStack.ResolvedItemstack.Block;
            }

            // A result equal to the current block means the block is already in its fired form, so
            // only a saggar's contents still need firing.
            if (resultBlock != null && resultBlock.Id == block.Id)
            {
                // Already fired (e.g. firing a saggar while it was placed in the world)
                if (isSaggar)
                {
                    FireSaggarBlockInPlace(itemPos);
                }
                return;
            }

            // Traditional firing (e.g. clay bricks -> fired bricks)
            ItemStack[] contents = null;
            if (isSaggar)
            {
                // Contents are captured before SetBlock replaces the block and its entity.
                var beBlock = Api.World.BlockAccessor.GetBlockEntity(itemPos) as BlockEntityContainer;
                if (beBlock != null)
                {
                    contents = beBlock.GetContentStacks(true);
                }
            }

            if (resultBlock != null)
            {
                // The block is swapped for its fired block in place.
                Api.World.BlockAccessor.SetBlock(resultBlock.Id, itemPos);
            }
            else if (combProps?.SmeltedStack?.ResolvedItemstack != null)
            {
                var smelted = combProps.SmeltedStack.ResolvedItemstack.Clone();
                // A non-block result drops exactly one item at the block's centre and the position
                // becomes air, whatever the smelted ratio.
                smelted.StackSize = 1;
                Api.World.SpawnItemEntity(smelted, itemPos.ToVec3d().Add(0.5, 0.5, 0.5));
                Api.World.BlockAccessor.SetBlock(0, itemPos);
            }

            if (isSaggar && contents != null && contents.Length > 0)
            {
                var newSaggarBe = Api.World.BlockAccessor.GetBlockEntity(itemPos) as BlockEntityContainer;
                if (newSaggarBe != null)
                {
                    // Refills up to the smaller of the saved contents and the new entity's slot
                    // count, firing each item on the way in.
                    for (int i = 0; i < contents.Length && i < newSaggarBe.Inventory.Count; i++)
                    {
                        if (contents[i] != null)
                        {
                            var firedContent = FireContentItem(contents[i]);
                            newSaggarBe.Inventory[i].Itemstack = firedContent;
                            newSaggarBe.Inventory[i].MarkDirty();
                        }
                    }
                    newSaggarBe.MarkDirty(true);
                }
            }
        }

        private void FireSaggarBlockInPlace(BlockPos itemPos)
        {
            // Handles a saggar placed as a block that is already fired; only its inventory
            // changes.
            var be = Api.World.BlockAccessor.GetBlockEntity(itemPos) as BlockEntitySaggar;
            if (be == null) return;

            for (int i = 0; i < be.Inventory.Count; i++)
            {
                var slot = be.Inventory[i];
                if (slot.Empty) continue;

                slot.Itemstack = FireContentItem(slot.Itemstack);
                slot.MarkDirty();
            }
            // Setting ContentsFired makes IsFireableBlockAt reject this saggar from now on.
            be.ContentsFired = true;
            be.MarkDirty(true);
        }

        /// <summary>
        /// Follows the same rule order as CompleteFiring (beehivekiln "3", then smelted stack, with
        /// the same integer ratio). Unlike the ground storage path, it copies neither temperature
        /// nor silverGrade. If no rule applies, the input stack comes back unchanged.
        /// </summary>
        private ItemStack FireContentItem(ItemStack contentStack)
        {
            var collectible = contentStack.Collectible;
            var combProps = collectible.CombustibleProps;

            var beehiveKilnAttr = collectible.Attributes?["beehivekiln"];
            if (beehiveKilnAttr?.Exists == true)
            {
                var beehiveRepl = beehiveKilnAttr["3"]?.AsObject<JsonItemStack>(null);
                if (beehiveRepl != null && beehiveRepl.Resolve(Api.World, "saggar-fire"))
                {
                    int originalStackSize = contentStack.StackSize;
                    int ratio = (combProps != null && combProps.SmeltedRatio > 0) ? combProps.SmeltedRatio : 1;
                    var firedStack = beehiveRepl.ResolvedItemstack.Clone();
                    firedStack.StackSize = originalStackSize / ratio;
                    return firedStack;
                }
            }

            if (combProps?.SmeltedStack?.ResolvedItemstack != null)
            {
                int originalStackSize = contentStack.StackSize;
                int ratio = combProps.SmeltedRatio > 0 ? combProps.SmeltedRatio : 1;
                var firedStack = combProps.SmeltedStack.ResolvedItemstack.Clone();
                firedStack.StackSize = originalStackSize / ratio;
                return firedStack;
            }

            return contentStack;
        }

        private void EmitParticles()
        {
            if (Api.Side != EnumAppSide.Client) return;

            // Smoke rises from the chimney layer above the core, rotated with the kiln's facing.
            BlockPos smokePos = GetSmokePosition();
            // With AddPos 0.4 the spawn point is random within X and Z 0.3 to 0.7 of the block, at
            // a fixed height of 0.8. The shared template is rewritten on every call, so each kiln
            // sets its own position first.
            smoke.MinPos.Set(smokePos.X + 0.3, smokePos.Y + 0.8, smokePos.Z + 0.3);
            smoke.AddPos.Set(0.4, 0, 0.4);

            Api.World.SpawnParticles(smoke);
        }

        private void UpdateSound()
        {
            // Both branches do nothing when the sound already matches IsBurning, so callers can
            // call this freely.
            if (Api?.Side != EnumAppSide.Client) return;

            if (IsBurning && ambientSound == null)
            {
                ambientSound = ((ICoreClientAPI)Api).World.LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("game:sounds/environment/fire.ogg"),
                    ShouldLoop = true,
                    Position = Pos.ToVec3f().Add(0.5f, 0.5f, 0.5f),
                    DisposeOnFinish = false,
                    Volume = 0.5f,
                    Range = 16
                });
                ambientSound.Start();
            }
            else if (!IsBurning && ambientSound != null)
            {
                ambientSound.Stop();
                ambientSound.Dispose();
                ambientSound = null;
            }
        }

        // ========== IMultiblockCore ==========

        public void OnMultiblockFormed()
        {
            // Only sets the flag; ignition still needs a full load of fuel and catalyst.
            IsFormed = true;
            MarkDirty(true);
        }

        public void OnMultiblockDismantled()
        {
            // Dismantling mid-burn ends the firing without firing any items, and the consumed fuel
            // and catalyst are not returned.
            bool wasBurning = IsBurning;
            IsFormed = false;

            if (wasBurning)
            {
                IsBurning = false;
                FurnaceTemperature = 20f;
                firingHoursRemaining = 0;
                StopTickListener();

                if (Api.Side == EnumAppSide.Client)
                {
                    UpdateSound();
                }
            }

            MarkDirty(true);
        }

        // ========== IHeatSource ==========

        public float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos)
        {
            // A fixed strength of 7 while burning, whatever the positions involved; zero when
            // idle.
            if (!IsBurning) return 0f;
            return 7f;
        }

        // ========== UI & Info ==========

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            if (!IsFormed)
            {
                dsc.AppendLine(Lang.Get("industrialstory:stackkiln-not-formed"));
                return;
            }

            if (IsBurning)
            {
                // Progress comes from remaining hours: 9 of 12 remaining gives (1 - 0.75) * 100 =
                // 25 percent.
                int percent = (int)((1f - (firingHoursRemaining / FiringHours)) * 100f);
                dsc.AppendLine(Lang.Get("industrialstory:stackkiln-firing", percent));
                dsc.AppendLine(Lang.Get("Temperature: {0}°C", (int)FurnaceTemperature));
            }
            else
            {
                dsc.AppendLine(Lang.Get("industrialstory:stackkiln-fuel", FuelCount, MaxFuel));
                dsc.AppendLine(Lang.Get("industrialstory:stackkiln-catalyst", CatalystCount, MaxCatalyst));
                int layers = ScanItemLayers();
                dsc.AppendLine(Lang.Get("industrialstory:stackkiln-items", layers));

                // Repeats the ignition conditions from CanIgnite (the kiln is already known to be
                // formed) to show that something is still missing.
                if (FuelCount < MaxFuel || CatalystCount < MaxCatalyst || layers < 1)
                {
                    dsc.AppendLine(Lang.Get("industrialstory:stackkiln-needs"));
                }
            }
        }

        // ========== Serialization ==========

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetBool("isFormed", IsFormed);
            tree.SetBool("isBurning", IsBurning);
            tree.SetInt("fuelCount", FuelCount);
            tree.SetInt("catalystCount", CatalystCount);
            // A null code is saved as an empty string, and FromTreeAttributes turns it back into
            // null.
            tree.SetString("fuelItemCode", fuelItemCode ?? "");
            tree.SetFloat("furnaceTemperature", FurnaceTemperature);
            tree.SetDouble("firingStartedTotalHours", firingStartedTotalHours);
            tree.SetFloat("firingHoursRemaining", firingHoursRemaining);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            // The old value is kept so that the sound is only touched when burning actually turns
            // on or off.
            bool wasBurning = IsBurning;
            IsFormed = tree.GetBool("isFormed");
            IsBurning = tree.GetBool("isBurning");
            FuelCount = tree.GetInt("fuelCount");
            CatalystCount = tree.GetInt("catalystCount");
            fuelItemCode = tree.GetString("fuelItemCode");
            if (string.IsNullOrEmpty(fuelItemCode)) fuelItemCode = null;
            FurnaceTemperature = tree.GetFloat("furnaceTemperature", 20f);
            firingStartedTotalHours = tree.GetDouble("firingStartedTotalHours");
            firingHoursRemaining = tree.GetFloat("firingHoursRemaining");

            // Api is null when attributes arrive before Initialize; Initialize then updates the
            // renderer and sound itself.
            if (Api != null && Api.Side == EnumAppSide.Client)
            {
                UpdateRenderer();

                if (wasBurning != IsBurning)
                {
                    UpdateSound();
                }
            }
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(byPlayer);
            // The tick listener is stopped before refunding, so no tick runs on a kiln that is
            // breaking.
            StopTickListener();

            // The load is refunded only when idle; during a burn it has already been consumed at
            // ignition.
            if (!IsBurning)
            {
                var dropPos = Pos.ToVec3d().Add(0.5, 0.5, 0.5);

                if (FuelCount > 0 && fuelItemCode != null)
                {
                    // The fuel is rebuilt from its saved code through GetItem, so the refund
                    // happens only if that code resolves to an item.
                    var fuelItem = Api.World.GetItem(new AssetLocation(fuelItemCode));
                    if (fuelItem != null)
                    {
                        Api.World.SpawnItemEntity(new ItemStack(fuelItem, FuelCount), dropPos);
                    }
                }

                if (CatalystCount > 0)
                {
                    // The catalyst is refunded as the industrialstory refractorydaub item,
                    // whatever domain the inserted daub came from.
                    var catalystItem = Api.World.GetItem(new AssetLocation("industrialstory:refractorydaub"));
                    if (catalystItem != null)
                    {
                        Api.World.SpawnItemEntity(new ItemStack(catalystItem, CatalystCount), dropPos);
                    }
                }
            }
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            // Releases client resources and the tick listener when the block is removed from the
            // world.
            ambientSound?.Dispose();
            fuelRenderer?.Dispose();
            StopTickListener();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            // Frees the client sound and renderer when the chunk unloads; Initialize creates new
            // ones if it loads again.
            ambientSound?.Dispose();
            fuelRenderer?.Dispose();
        }
    }
}
