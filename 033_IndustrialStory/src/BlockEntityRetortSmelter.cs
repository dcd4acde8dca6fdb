/*
 * Holds ore and charcoal-powder catalyst in a two-slot inventory and turns the whole ore stack
 * into molten metal units once a burning small smelter below reaches the recipe's melting point
 * and the structure check passes. The server half of a 100 ms tick adds to smeltProgress; after 30
 * seconds of heated time DoSmelt empties the ore slot, takes catalyst and starts a solidification
 * timer. The metal can be tapped into a casting-sand channel or another liquid-metal sink for
 * MoltenHours game hours. After that it counts as solidified, and if the block is broken it drops
 * back as the ore it came from. The client half of the same tick updates the fill and glow
 * renderer, the looping fire sound and the smoke, and tree attributes carry the state between
 * server, client and saves.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    /// <summary>
    /// Retort Smelter Block Entity
    /// Small-scale pot smelter that requires a catalyst (charcoal powder) to smelt ores
    /// without causing excess heat issues (high hinrichsen values)
    /// </summary>
    public class BlockEntityRetortSmelter : BlockEntity
    {
        /// <summary>
        /// Shared by all instances and set up once in the static constructor; EmitParticles
        /// rewrites its position fields before every spawn.
        /// </summary>
        private static SimpleParticleProperties smoke;

        /// <summary>
        /// Looping fire sound that exists only on the client, created in startSound and released in
        /// stopSound; null means no sound is playing.
        /// </summary>
        private ILoadedSound ambientSound;
        private OreCoalMixRenderer renderer;

        /// <summary>
        /// TryAdd enforces this cap on the ore slot, and UpdateRenderer divides by it to map the
        /// ore count onto a 0–8 fill range.
        /// </summary>
        public const int OreCapacity = 120;       // Increased capacity for ore stack (120 to avoid complexity of splitting stacks)
        /// <summary>
        /// TryAdd enforces this cap on the catalyst slot; each catalyst item adds one unit to the
        /// rendered fill level.
        /// </summary>
        public const int CatalystCapacity = 12;    // Increased capacity for catalyst stack 
        /// <summary>
        /// Each qualifying tick adds dt / MaxSmeltTime to smeltProgress, so a batch needs 30
        /// seconds of heated time in total, for example 300 ticks of 0.1 s.
        /// </summary>
        private const float MaxSmeltTime = 30f;    // Seconds to smelt one batch

        /// <summary>
        /// Slot 0 is ore and slot 1 is catalyst, as the OreSlot and CatalystSlot properties index
        /// them.
        /// </summary>
        internal InventoryGeneric inventory;

        // Block orientation
        private BlockFacing ownFacing;

        // Smelting state
        public float smeltProgress;
        /// <summary>
        /// Null or empty means no molten metal. A pour that drains the units clears it. When
        /// tapping it is appended to "game:metalbit-" to get the poured item.
        /// </summary>
        public string moltenMetalType;  // Unified metal tracking (e.g., "copper", "iron")
        /// <summary>
        /// DoSmelt adds to this, and each tap subtracts the amount the receiving sink actually
        /// accepted.
        /// </summary>
        public int moltenMetalUnits;    // Track units directly
        /// <summary>
        /// Calendar TotalHours at the moment DoSmelt finished; zero means no timer is running,
        /// which makes IsSolidified false and RemainingMoltenHours zero.
        /// </summary>
        public double smeltingFinishedTime;  // For hinrichsen/solidification calculations

        /// <summary>
        /// DoSmelt sets this to the tank temperature, and each server tick then moves it toward the
        /// tank temperature; it is handed to the sink when pouring.
        /// </summary>
        public float moltenMetalTemp = 20f;

        // Solidification constants (time after smelting for metal to solidify)
        public const double MoltenHours = 8.0;

        // Solidification state
        public bool hassolidified;
        /// <summary>
        /// Collectible code of the last smelted ore, so that OnBlockBroken can give a solidified
        /// charge back as ore; it is looked up first as an item and then as a block.
        /// </summary>
        public string solidifiedOreCode;
        /// <summary>
        /// Number of ore items in the last smelted batch; OnBlockBroken drops exactly this many
        /// ore.
        /// </summary>
        public int solidifiedOreCount;

        // Track last processed time
        private double lastTickTotalHours;

        static BlockEntityRetortSmelter()
        {
            // Gray smoke, one particle per spawn, rising at 0.3 blocks per second with up to 0.2
            // of sideways drift.
            smoke = new SimpleParticleProperties(
                1, 1,
                ColorUtil.ToRgba(128, 110, 110, 110),
                new Vec3d(),
                new Vec3d(),
                new Vec3f(-0.2f, 0.3f, -0.2f),
                new Vec3f(0.2f, 0.3f, 0.2f),
                2f,
                0f,
                0.5f,
                1f,
                EnumParticleModel.Quad
            );

            // Opacity drops linearly while size grows, so each puff fades out as it spreads.
            smoke.SelfPropelled = true;
            smoke.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -255f);
            smoke.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 2f);
        }

        public ItemSlot OreSlot => inventory[0];
        public ItemSlot CatalystSlot => inventory[1];

        public ItemStack OreStack => OreSlot?.Itemstack;
        public ItemStack CatalystStack => CatalystSlot?.Itemstack;

        /// <summary>
        /// Both a positive unit count and a metal name are needed, so a pour that brings the units
        /// to zero makes this false.
        /// </summary>
        public bool HasMoltenMetal => moltenMetalUnits > 0 && !string.IsNullOrEmpty(moltenMetalType);

        /// <summary>
        /// Check if metal can be tapped (has molten metal and not yet solidified)
        /// </summary>
        public bool CanTap => HasMoltenMetal && !hassolidified && !IsSolidified;

        /// <summary>
        /// Check if metal has solidified in the retort
        /// </summary>
        public bool IsSolidified
        {
            get
            {
                // Worked out from elapsed game time rather than the stored flag. For example,
                // finishing at TotalHours 100 gives false at 107.9 and true at 108.
                if (!HasMoltenMetal || smeltingFinishedTime <= 0) return false;

                double hoursElapsed = Api.World.Calendar.TotalHours - smeltingFinishedTime;
                return hoursElapsed >= MoltenHours;
            }
        }

        /// <summary>
        /// Get remaining time before metal solidifies (in game hours)
        /// </summary>
        public double RemainingMoltenHours
        {
            get
            {
                // Clamped so that an old charge reports 0 rather than a negative value. For
                // example, finishing at 100 and reading at 105 gives 3 hours left.
                if (!HasMoltenMetal || smeltingFinishedTime <= 0) return 0;

                double hoursElapsed = Api.World.Calendar.TotalHours - smeltingFinishedTime;
                return Math.Max(0, MoltenHours - hoursElapsed);
            }
        }

        /// <summary>
        /// Get reference to the retort recipe registry
        /// </summary>
        private SmallSmelterRecipeRegistry RetortRecipeRegistry
        {
            get
            {
                // Looks the mod system up on every access. Callers null-check the result, so a
                // missing registry means no ore matches any recipe.
                var modSystem = Api.ModLoader.GetModSystem<IndustrialStoryModSystem>(true);
                return modSystem?.RetortRecipeRegistry;
            }
        }

        public BlockEntityRetortSmelter()
        {
            // The same inventory id is passed again to LateInitialize in Initialize, once the api
            // is available.
            inventory = new InventoryGeneric(2, "retortsmelter-1", null);
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // The inventory can only be bound to the world here, after base.Initialize has set
            // Api.
            inventory.LateInitialize("retortsmelter-1", api);

            // Read block direction
            ownFacing = BlockFacing.FromCode(api.World.BlockAccessor.GetBlock(Pos).LastCodePart());

            // The listener runs on both sides, and OnGameTick branches on the side: client ticks
            // only render, while server ticks change state.
            RegisterGameTickListener(OnGameTick, 100); // ~10 Hz for smelting logic

            // Initialize lastTickTotalHours to the current time on startup
            lastTickTotalHours = api.World.Calendar.TotalHours;

            // The renderer exists only on the client; on the server it stays null and
            // UpdateRenderer returns at once.
            if (api.Side == EnumAppSide.Client)
            {
                ICoreClientAPI capi = (ICoreClientAPI)api;
                renderer = new OreCoalMixRenderer(Pos, capi);
                capi.Event.RegisterRenderer(renderer, EnumRenderStage.Opaque, "retortsmelter");

                // Set initial fill level
                UpdateRenderer();
            }

            // Called on both sides; on the server startSound does nothing because of its side
            // check.
            updateSoundState();
        }

        private void UpdateRenderer()
        {
            if (renderer == null) return;

            float fillLevel;
            // While molten metal is present the fill level is a fixed 2, whatever the slots hold.
            if (HasMoltenMetal)
            {
                // Only a thin layer is shown while molten metal is present
                fillLevel = Math.Min(14f, 2f);
            }
            else
            {
                // Ore fills up to 8 pixels, each catalyst adds ~1 pixel
                float oreAmt = 8f * OreSlot.StackSize / OreCapacity;
                // For example, 60 ore and 3 catalyst give 8*60/120 = 4 plus 3 = 7. A full 120 ore
                // with 12 catalyst gives 20, which the cap below cuts to 14.
                float catAmt = CatalystSlot.StackSize * 1f;

                // Cap display at 14 (not 16) to prevent block up to top of base retort
                fillLevel = Math.Min(14f, oreAmt + catAmt);
            }
            renderer.SetFillLevel(fillLevel);

            // Update glow based on tank fire
            var tank = GetSmelterBelow();
            // The glow is on while the smelter below burns or metal is molten, and its strength is
            // temperature divided by 4, capped at 250. For example, 600°C gives 150 and 1100°C
            // gives 250; with no smelter the temperature is 20, so molten metal glows at 5.
            bool glowing = (tank?.IsBurning == true) || HasMoltenMetal;
            float temp = tank?.furnaceTemperature ?? 20f;
            // Max glow emission = 250 (pretty good glow, almost full emission of furnace glow color while still visible)
            renderer.glowLevel = glowing ? Math.Min(250, (int)(temp / 4f)) : 0;
        }

        private BlockEntitySmallSmelter GetSmelterBelow()
        {
            // Safety check for API
            if (Api?.World?.BlockAccessor == null) return null;
            // Any other entity, or none, below gives null. Callers read null as not burning and
            // 20°C.
            return Api.World.BlockAccessor.GetBlockEntity(Pos.DownCopy()) as BlockEntitySmallSmelter;
        }

        /// <summary>
        /// Check if the smelter structure is valid (smelter below, chimney above)
        /// </summary>
        public bool IsStructureValid()
        {
            // Only block codes are checked: the path below must start with "smallsmelter" and the
            // path above must contain "brickfurnacechimney".
            var blockBelow = Api.World.BlockAccessor.GetBlock(Pos.DownCopy());
            var blockAbove = Api.World.BlockAccessor.GetBlock(Pos.UpCopy());

            bool smelterBelow = blockBelow.Code.Path.StartsWith("smallsmelter");
            bool chimneyAbove = blockAbove.Code.Path.Contains("brickfurnacechimney");

            return smelterBelow && chimneyAbove;
        }

        private void OnGameTick(float dt)
        {
            // The client only does presentation and then returns, so smelting state changes happen
            // on the server alone.
            if (Api.Side == EnumAppSide.Client)
            {
                UpdateRenderer();
                updateSoundState();

                var tank = GetSmelterBelow();
                if (tank?.IsBurning == true)
                {
                    EmitParticles();
                }
                return;
            }

            // Server-side smelting logic
            bool dirty = false;

            double totalHours = Api.World.Calendar.TotalHours;
            lastTickTotalHours = totalHours; // Use existing variable

            var tank2 = GetSmelterBelow();
            // With no small smelter below, the temperature reads 20 and isBurning is false, so no
            // recipe can make progress.
            float tankTemp = tank2?.furnaceTemperature ?? 20f;
            // The next check clears isBurning when the structure is invalid, so a lit smelter
            // without a chimney never advances the smelt.
            bool isBurning = (tank2?.IsBurning == true);
            
            // Check structure - must have smelter base and chimney
            if (!IsStructureValid()) isBurning = false;

            // Smelting logic
            if (OreSlot.StackSize > 0 && CatalystSlot.StackSize > 0 && !HasMoltenMetal)
            {
                // Use retort-specific recipe registry
                var recipe = RetortRecipeRegistry?.GetMatchingRecipe(OreStack);
                // Smelting needs both slots non-empty and no molten metal. While metal is held,
                // progress stays frozen until a tap empties it.
                if (recipe != null)
                {
                    // The recipe gives the melting point for this specific ore stack; the tank
                    // must be at or above it and burning.
                    float requiredTemp = recipe.GetMeltingPoint(OreStack);
                    bool hasRequiredFuel = (tankTemp >= requiredTemp) && isBurning;
                    
                    // Stone Age Restriction: Bellows Required
                    if (hasRequiredFuel && recipe.RequiresBellows)
                    {
                        // Bellows recipes also need the tank strictly above 900. For example, a
                        // 900°C tank fails even when the melting point is 800.
                        if (tankTemp <= 900) hasRequiredFuel = false;
                    }

                    if (hasRequiredFuel)
                    {
                        // Progress is not reset when the heat drops, so a batch picks up where it
                        // stopped once the tank is hot again.
                        smeltProgress += dt / MaxSmeltTime;
                        dirty = true;

                        if (smeltProgress >= 1f)
                        {
                            // DoSmelt sets smeltProgress back to 0, so every batch starts counting
                            // from zero.
                            DoSmelt(recipe);
                            dirty = true;
                        }
                    }
                }
            }

            // Molten metal temperature decay and solidification
            if (HasMoltenMetal)
            {
                // Metal cools toward ambient or tank temperature
                moltenMetalTemp = ChangeTemperature(moltenMetalTemp, tankTemp, dt * 0.5f);

                // Check for solidification
                if (IsSolidified && !hassolidified)
                {
                    // The latch keeps the block solidified once set. It is cleared only by the
                    // next DoSmelt, and MarkBlockDirty redraws the block.
                    hassolidified = true;
                    dirty = true;
                    Api.World.BlockAccessor.MarkBlockDirty(Pos);
                }
            }

            if (dirty)
            {
                // MarkDirty is needed so that progress, metal and solidification changes reach the
                // client and are saved.
                MarkDirty();
            }
        }

        /// <summary>
        /// The whole ore stack smelts at once. For example, 30 ore at 5 units each gives 150 molten
        /// units, and catalyst use is max(1, 30/10) = 3.
        /// </summary>
        private void DoSmelt(SmallSmelterRecipe recipe)
        {
            int oreCount = OreSlot.StackSize;
            int metalUnitsPerOre = recipe.GetMetalUnits(OreStack, Api);
            string outputMetal = recipe.GetOutputMetal(OreStack, Api);

            int resultingUnits = metalUnitsPerOre * oreCount;
            // The code and count are recorded before TakeOut empties the slot, because OreStack is
            // gone afterwards.
            this.solidifiedOreCode = OreStack.Collectible.Code.ToString();
            this.solidifiedOreCount = oreCount;

            // Consume ore
            OreSlot.TakeOut(oreCount);

            // Consume catalyst (charcoal), at least 1
            
            // 10 ore : 1 catalyst ratio
            int catalystNeeded = Math.Max(1, oreCount / 10);
            // Uses integer division with a floor of 1, limited by what is present. For example,
            // 120 ore needs 12, 7 ore needs 1, and 50 ore with only 2 catalyst takes 2.
            CatalystSlot.TakeOut(Math.Min(catalystNeeded, CatalystSlot.StackSize));

            // Add molten metal with amount directly
            this.moltenMetalType = outputMetal;
            this.moltenMetalUnits += resultingUnits;

            var tank = GetSmelterBelow();
            // The metal starts at the tank temperature, or 900 when there is no smelter below.
            this.moltenMetalTemp = tank?.furnaceTemperature ?? 900f;

            // Starts the MoltenHours window read by IsSolidified and RemainingMoltenHours.
            smeltingFinishedTime = Api.World.Calendar.TotalHours;
            hassolidified = false;

            smeltProgress = 0;
            updateSoundState();
            MarkDirty();
        }

        public float ChangeTemperature(float fromTemp, float toTemp, float dt)
        {
            float diff = Math.Abs(fromTemp - toTemp);

            // The step grows with the gap. With the server's dt*0.5 = 0.05 and a move from 1000
            // toward 600: diff 400 gives a step of 0.05 + 0.05*400/28 ≈ 0.764, so the result is
            // about 999.24.
            dt += dt * (diff / 28f);

            // Once the gap is smaller than the step, the value snaps to the target instead of
            // overshooting it.
            if (diff < dt)
            {
                return toTemp;
            }

            if (fromTemp > toTemp)
            {
                dt = -dt;
            }

            // Within one degree of the target, the value also snaps.
            if (Math.Abs(fromTemp - toTemp) < 1)
            {
                return toTemp;
            }

            return fromTemp + dt;
        }

        public bool TryAdd(IPlayer byPlayer, int quantity = 1)
        {
            // Returns true only if at least one item moved. It refuses everything while molten
            // metal is present, and quantity caps how many items one call moves.
            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (heldSlot.Itemstack == null) return false;

            // Prevent adding ore while metal is still molten in retort
            if (HasMoltenMetal) return false;

            // Adding Catalyst (Charcoal/Coal)
            // Note: "charcoal" is coal after being pulverized
            if (heldSlot.Itemstack.Collectible.Code.Equals(new AssetLocation("game:powder-charcoal")))
            {
                if (CatalystSlot.StackSize >= CatalystCapacity) return false; // Full
                // The comparison ignores GlobalConstants.IgnoredStackAttributes, so stacks that
                // differ only in those attributes still merge.
                if (!CatalystSlot.Empty && !CatalystStack.Equals(Api.World, heldSlot.Itemstack, GlobalConstants.IgnoredStackAttributes)) return false; // Mismatch items

                // For example, with 10 catalyst held and quantity 5, only 2 items move before the
                // cap of 12 is reached.
                int maxCanMove = Math.Min(quantity, CatalystCapacity - CatalystSlot.StackSize);
                if (heldSlot.TryPutInto(Api.World, CatalystSlot, maxCanMove) > 0)
                {
                    MarkDirty();
                    Api.World.PlaySoundAt(new AssetLocation("sounds/block/charcoal"), Pos, 0, byPlayer, true, 32);
                    return true;
                }
                return false;
            }

            // Adding Ore using retort-specific recipe registry
            if (RetortRecipeRegistry?.GetMatchingRecipe(heldSlot.Itemstack) != null)
            {
                if (OreSlot.StackSize >= OreCapacity) return false; // Full
                if (!OreSlot.Empty && !OreStack.Equals(Api.World, heldSlot.Itemstack, GlobalConstants.IgnoredStackAttributes)) return false; // Mismatch items

                // For example, with 100 ore held and quantity 64, only 20 move before the 120 cap.
                int maxCanMove = Math.Min(quantity, OreCapacity - OreSlot.StackSize);
                if (heldSlot.TryPutInto(Api.World, OreSlot, maxCanMove) > 0)
                {
                    MarkDirty();
                    Api.World.PlaySoundAt(new AssetLocation("sounds/block/loosestone"), Pos, 0, byPlayer, true, 32);
                    return true;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Allows the player to tap accumulated molten metal by right-clicking the spout.
        /// Tapping is only possible once smelting is complete and metal is molten.
        /// </summary>
        public void TryTapMoltenMetal(IPlayer byPlayer)
        {
            // Requires molten metal that is neither latched as solidified nor past MoltenHours.
            if (!CanTap) return;

            // Check for casting sand block (channel) placed directly below the spout (2 blocks below retort)
            BlockPos targetPos = Pos.AddCopy(ownFacing.Opposite).DownCopy(2);
            // The tap point is one block toward the side opposite ownFacing, then two blocks down.
            // ownFacing comes from the last code part of the block.
            var beBelow = Api.World.BlockAccessor.GetBlockEntity(targetPos);

            if (beBelow is BlockEntityCastingSand castingSandEntity)
            {
                // Casting sand that is not a channel ends the tap quietly, without the hint shown
                // below.
                if (!castingSandEntity.IsChannel) return;

                // Try to pour into casting sand using the standard method
                var metalStack = new ItemStack(Api.World.GetItem(new AssetLocation("game:metalbit-" + moltenMetalType)), 1);
                // The channel is offered all remaining units. ReceiveLiquidMetal lowers pourAmount
                // by what it takes, so the difference is the amount poured.
                if (castingSandEntity.CanReceive(metalStack))
                {
                    castingSandEntity.BeginFill(new Vec3d(0.5, 0.5, 0.5));
                    int pourAmount = moltenMetalUnits;
                    int origPourAmount = pourAmount;
                    castingSandEntity.ReceiveLiquidMetal(metalStack, ref pourAmount, moltenMetalTemp);
                    // For example, 150 units offered and 30 left over means 120 were used and 30
                    // stay in the retort.
                    int used = origPourAmount - pourAmount;

                    moltenMetalUnits -= used;
                    castingSandEntity.OnPourOver();

                    if (used > 0)
                    {
                        Api.World.PlaySoundAt(new AssetLocation("sounds/pourmetal"), Pos, 0.5f, byPlayer, true, 32);
                        SpawnPouringParticles(targetPos);

                        // Clearing the type and the timer makes HasMoltenMetal false, which lets
                        // TryAdd and smelting work again.
                        if (moltenMetalUnits <= 0)
                        {
                            moltenMetalType = null;
                            smeltingFinishedTime = 0;
                        }
                    }
                    else if (Api.Side == EnumAppSide.Client)
                    {
                        (Api as ICoreClientAPI).TriggerIngameError(this, "nomolds", "No empty molds connected to channel");
                    }
                    MarkDirty();
                    return;
                }
            }
            else if (beBelow is ILiquidMetalSink sinkEntity)
            {
                // Try to pour into vanilla liquid sink
                var metalStack = new ItemStack(Api.World.GetItem(new AssetLocation("game:metalbit-" + moltenMetalType)), 1);
                // If the sink refuses the metal, execution falls through to the "no channel" hint.
                if (sinkEntity.CanReceive(metalStack))
                {
                    sinkEntity.BeginFill(new Vec3d(0.5, 0.5, 0.5));
                    // Each tap into a plain sink pours at most 25 units. For example, 150 units
                    // need at least six taps.
                    int pourAmount = Math.Min(moltenMetalUnits, 25); // Slower pour for molds
                    int origPourAmount = pourAmount;
                    sinkEntity.ReceiveLiquidMetal(metalStack, ref pourAmount, moltenMetalTemp);
                    int used = origPourAmount - pourAmount;

                    moltenMetalUnits -= used;
                    sinkEntity.OnPourOver();

                    if (used > 0)
                    {
                        Api.World.PlaySoundAt(new AssetLocation("sounds/pourmetal"), Pos, 0.5f, byPlayer, true, 32);
                        SpawnPouringParticles(targetPos);

                        if (moltenMetalUnits <= 0)
                        {
                            moltenMetalType = null;
                            smeltingFinishedTime = 0;
                        }
                    }
                    MarkDirty();
                    return;
                }
            }

            // Show hint to player if no channel found
            if (Api.Side == EnumAppSide.Client)
            {
                (Api as ICoreClientAPI).TriggerIngameError(this, "nocastingsand", "No casting channel found at tap point (front and two blocks down)");
            }
        }

        private void SpawnPouringParticles(BlockPos targetPos)
        {
            // Particles are only drawn on the client; the server returns here.
            if (Api.Side != EnumAppSide.Client) return;

            // Spawn orange sparking particles along the pour path
            SimpleParticleProperties props = new SimpleParticleProperties(
                5, 10,
                ColorUtil.ToRgba(255, 255, 180, 50), // Glowing orange
                Pos.ToVec3d().Add(0.5, 0.3, 0.5),
                targetPos.ToVec3d().Add(0.5, 0.5, 0.5),
                new Vec3f(-0.1f, -0.5f, -0.1f),
                new Vec3f(0.1f, 0f, 0.1f),
                0.5f,
                1f,
                0.1f,
                0.3f,
                EnumParticleModel.Cube
            );

            // Sets the particle glow so the sparks stay bright in the dark.
            props.VertexFlags = 200; // Glowing effect
            Api.World.SpawnParticles(props);
        }

        /// <summary>
        /// Always drops both slots. Liquid metal that has not solidified is not turned into any
        /// drop.
        /// </summary>
        public void OnBlockBroken(IPlayer byPlayer = null)
        {
            Vec3d spawnPos = Pos.ToVec3d().Add(0.5, 0.5, 0.5);

            inventory.DropAll(spawnPos);

            // Solidified metal drops back as the ore it was smelted from
            if (HasMoltenMetal && (hassolidified || IsSolidified))
            {
                // A solidified charge drops solidifiedOreCount items of the recorded ore, with the
                // count taken at smelt time.
                if (solidifiedOreCode != null && solidifiedOreCount > 0)
                {
                    CollectibleObject collectible = Api.World.GetItem(new AssetLocation(solidifiedOreCode));
                    if (collectible == null)
                    {
                        collectible = Api.World.GetBlock(new AssetLocation(solidifiedOreCode));
                    }

                    if (collectible != null)
                    {
                        ItemStack dropStack = new ItemStack(collectible, solidifiedOreCount);
                        Api.World.SpawnItemEntity(dropStack, spawnPos);
                    }
                }
            }
        }

        public void updateSoundState()
        {
            // Sound plays only when the smelter is burning its own fuel
            var tank = GetSmelterBelow();
            // The sound follows the burning state of the smelter below, not whether this retort is
            // smelting.
            if (tank?.IsBurning == true)
            {
                startSound();
            }
            else
            {
                stopSound();
            }
        }

        public void startSound()
        {
            // Runs only on the client and only when no sound exists yet, so repeated calls each
            // tick do not stack sounds.
            if (ambientSound == null && Api?.Side == EnumAppSide.Client)
            {
                ambientSound = (Api as ICoreClientAPI).World.LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("sounds/environment/fire.ogg"),
                    ShouldLoop = true,
                    Position = Pos.ToVec3f().Add(0.5f, 0.25f, 0.5f),
                    DisposeOnFinish = false,
                    Volume = 0.3f,
                    Range = 8
                });
                ambientSound.Start();
            }
        }

        public void stopSound()
        {
            if (ambientSound != null)
            {
                ambientSound.Stop();
                // Dispose and the null reset let the next startSound load a fresh sound.
                ambientSound.Dispose();
                ambientSound = null;
            }
        }

        private void EmitParticles()
        {
            // Smoke rising from the top of the retort
            // Minimum Size 0.125f = 2 pixels x 2 pixels square centered in block
            if (Api.World.Rand.Next(5) > 0)
            {
                // The spawn box is 0.25 wide and centred on the block, 1.625 blocks above the
                // retort's base.
                smoke.MinPos.Set(this.Pos.X + 0.5 - 0.125, (this.Pos.Y + 1) + 0.625f, this.Pos.Z + 0.5 - 0.125);
                smoke.AddPos.Set(0.25, 0.0, 0.25);
                Api.World.SpawnParticles(smoke);
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            inventory.FromTreeAttributes(tree);

            // Empty strings saved for null values come back empty, which keeps HasMoltenMetal
            // false when no metal type was stored.
            smeltProgress = tree.GetFloat("smeltProgress");
            moltenMetalType = tree.GetString("moltenMetalType");
            moltenMetalUnits = tree.GetInt("moltenMetalUnits");
            moltenMetalTemp = tree.GetFloat("moltenMetalTemp");
            smeltingFinishedTime = tree.GetDouble("smeltingFinishedTime");
            
            hassolidified = tree.GetBool("hassolidified", false);
            solidifiedOreCode = tree.GetString("solidifiedOreCode");
            solidifiedOreCount = tree.GetInt("solidifiedOreCount");
            // Refreshes the sound after a client receives synced state.
            updateSoundState();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            inventory.ToTreeAttributes(tree);

            tree.SetFloat("smeltProgress", smeltProgress);
            // Null strings are written as "" so that the attribute always exists.
            tree.SetString("moltenMetalType", moltenMetalType ?? "");
            tree.SetInt("moltenMetalUnits", moltenMetalUnits);
            tree.SetFloat("moltenMetalTemp", moltenMetalTemp);
            tree.SetDouble("smeltingFinishedTime", smeltingFinishedTime);

            // Solidification state
            tree.SetBool("hassolidified", hassolidified);
            
            tree.SetString("solidifiedOreCode", solidifiedOreCode ?? "");
            tree.SetInt("solidifiedOreCount", solidifiedOreCount);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            // Check structure
            if (!IsStructureValid())
            {
                dsc.AppendLine(Lang.Get("Requires smelter base below and chimney above"));
            }

            // Ore info with metal output
            if (OreStack != null)
            {
                int outputUnits = 0;
                string outputMetal = null;

                // Use retort-specific recipe for metal yield calculation
                if (RetortRecipeRegistry != null && OreStack != null)
                {
                    var recipe = RetortRecipeRegistry.GetMatchingRecipe(OreStack);
                    if (recipe != null)
                    {
                        // Uses the same yield formula as DoSmelt, units per ore times stack size,
                        // so the preview matches the result.
                        outputUnits = recipe.GetMetalUnits(OreStack, Api) * OreSlot.StackSize;
                        outputMetal = recipe.GetOutputMetal(OreStack, Api);
                    }
                }


                if (outputUnits > 0 && outputMetal != null)
                {
                    dsc.AppendLine(Lang.Get("Ore: {0}x {1} ({2}x {3})",
                        OreSlot.StackSize, OreStack.GetName(), outputUnits, outputMetal));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("Ore: {0}x {1}", OreSlot.StackSize, OreStack.GetName()));
                }
            }

            // Catalyst
            if (CatalystStack != null) dsc.AppendLine(Lang.Get("Catalyst: {0}x {1}", CatalystSlot.StackSize, CatalystStack.GetName()));

            // Temperature
            var tank = GetSmelterBelow();
            float tankTemp = tank?.furnaceTemperature ?? 20f;
            dsc.AppendLine(Lang.Get("Temperature: {0}°C", (int)tankTemp));


            // Smelting progress
            if (smeltProgress > 0 && OreStack != null)
            {
                // Truncated toward zero; for example, 0.456 shows as 45%.
                int progress = (int)(smeltProgress * 100);
                dsc.AppendLine(Lang.Get("Smelting: {0}%", progress));
            }

            if (HasMoltenMetal)
            {
                // Also checks elapsed time, because the latch is set only by server ticks and can
                // lag behind it.
                if (hassolidified || IsSolidified)
                {
                    dsc.AppendLine(Lang.Get("Solidified", moltenMetalType));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("Molten {0}: {1} units ({2}°C)", 
                        moltenMetalType, moltenMetalUnits, (int)moltenMetalTemp));
                }
            }

        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            // Disposing the renderer and stopping the sound ends drawing and the looping audio
            // once the block is removed.
            renderer?.Dispose();
            stopSound();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            // Unloading releases the same client resources; Initialize recreates them when the
            // chunk loads again.
            renderer?.Dispose();
            stopSound();
        }
    }
}
