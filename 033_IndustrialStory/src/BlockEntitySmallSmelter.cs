/*
 * Runs a small furnace block that, once lit, either melts ore into a pool of molten metal or turns
 * ore into blooms, depending on which recipe registry matched the ore loaded into it. Players add
 * ore and fuel through CanAdd and TryAdd, light it with TryIgnite, pump bellows air through
 * BlowAirInto, and pour the melt with TryTapMoltenMetal. The server-side game tick burns fuel,
 * moves the furnace temperature toward a target, and advances TickSmelterMode or TickBloomeryMode.
 * When the chosen mode finishes, it resets CurrentMode and puts out the fire. All state is saved
 * and synced through the tree attributes, and the client only renders, emits particles and plays
 * sound from that synced state.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public class BlockEntitySmallSmelter : BlockEntity, IBellowsAirReceiver, IHeatSource
    {
        /// <summary>
        /// Particle templates shared by every smelter instance; EmitParticles overwrites their
        /// positions right before each spawn, so no per-instance copy is kept.
        /// </summary>
        private static SimpleParticleProperties smallMetalSparks;
        private static SimpleParticleProperties smoke;

        /// <summary>
        /// Looping fire sound, loaded only on the client; null whenever the furnace is not burning.
        /// </summary>
        private ILoadedSound ambientSound;

        /// <summary>
        /// Current furnace temperature in °C, starting at the 20 °C ambient value that the tick
        /// also falls back to when unlit.
        /// </summary>
        public float furnaceTemperature = 20f;

        private OreCoalMixRenderer renderer;

        private BlockFacing ownFacing;

        /// <summary>
        /// Four slots: 0 fuel, 1 and 2 ore (always one ore type across both), 3 finished blooms.
        /// </summary>
        internal InventoryGeneric inventory;

        /// <summary>
        /// Set by TryAdd to the mode whose registry matched the ore, and reset to None when a smelt
        /// completes; saved as an int.
        /// </summary>
        public SmelterMode CurrentMode;

        /// <summary>
        /// Burn temperature of the last fuel item consumed, cleared to 0 when fuel runs out with no
        /// refill or when a smelt ends.
        /// </summary>
        public int maxFuelTemperature;

        /// <summary>
        /// Seconds left on the fuel item currently burning, counted down by the real tick delta;
        /// any value above zero means the furnace is lit.
        /// </summary>
        public float fuelBurnTime;

        public float maxFuelBurnTime;

        public string moltenMetalType;

        public int moltenMetalUnits;

        public float moltenMetalTemp = 20f;

        /// <summary>
        /// Calendar total hours at which the last smelt produced molten metal; 0 means no timer is
        /// running.
        /// </summary>
        public double smeltingFinishedTime;

        public const double MoltenHours = 8.0;

        /// <summary>
        /// Latched true by the tick once the metal has sat for 8 hours, and stored so the solid
        /// state survives even if the timer is later cleared.
        /// </summary>
        public bool hassolidified = false;

        /// <summary>
        /// Code, count and silver grade of the ore that made the current melt, kept so
        /// OnBlockBroken can return that ore when the metal has solidified.
        /// </summary>
        public string solidifiedOreCode;

        public int solidifiedOreCount;

        /// <summary>
        /// Running sum of silverGrade × units over everything melted; divided by moltenMetalUnits
        /// it gives the melt's average grade.
        /// </summary>
        public double moltenSilverUnits;

        public double solidifiedOreSilverGrade;

        /// <summary>
        /// Game hours of progress toward the current smelt. Progress only builds up on ticks where
        /// every condition for the active mode holds.
        /// </summary>
        public float smeltElapsedHours;

        public const float SmeltHours = 2f;

        // Bloom recipes: N ores smelt to 1 bloom (20 ores per bloom). Progress cannot complete
        // until at least 20 ores are present.
        public const float BloomSmeltHours = 2f;
        private const int OrePerBloom = 20;

        // Human-readable label that describes what the active mode is about to produce.
        // Computed on all sides; shown in the block info panel.
        // e.g. "9 units of molten bismuth" or "2x blackironbloom"
        public string previewOutputLabel;

        /// <summary>
        /// Bellows boost, 0 to MaxExtraHeatRate. It scales the temperature target and is the oxygen
        /// condition that bloomery recipes, and smelter recipes that require bellows, both check.
        /// </summary>
        private float extraOxygenRate;

        /// <summary>
        /// Calendar hours at the previous server tick, used to turn each tick into elapsed game
        /// hours.
        /// </summary>
        private double lastTickTotalHours;

        public const int BoostedTempCap = 1200;

        /// <summary>
        /// Caps the boost so the target tops out at 900 × (1 + 1/3) = 1200 °C, which matches
        /// BoostedTempCap.
        /// </summary>
        private const float MaxExtraHeatRate = 1f / 3f;

        /// <summary>
        /// Fuel capacity is sized to one fuel per 20 ore: 240 / 20 = 12 for the smelter and 120 /
        /// 20 = 6 for the bloomery.
        /// </summary>
        public const int SmelterFuelCapacity = 12;
        public const int BloomeryFuelCapacity = 6;

        public const int SmelterOreCapacity = 240;
        public const int BloomeryOreCapacity = 120;

        public const int OrePerFuel = 20;

        public const int BaseTempCap = 900;

        /// <summary>
        /// Builds the two particle templates once per type: short-lived cube sparks that fly upward
        /// with no gravity, and slow self-propelled smoke that grows and fades out.
        /// </summary>
        static BlockEntitySmallSmelter()
        {
            smallMetalSparks = new SimpleParticleProperties(2f, 5f, ColorUtil.ToRgba(255, 255, 233, 83), new Vec3d(), new Vec3d(), new Vec3f(-3f, 8f, -3f), new Vec3f(3f, 12f, 3f), 0.1f, 1f, 0.25f, 0.25f, EnumParticleModel.Quad);
            smallMetalSparks.WithTerrainCollision = false;
            smallMetalSparks.VertexFlags = 128;
            smallMetalSparks.ParticleModel = EnumParticleModel.Cube;
            smallMetalSparks.LifeLength = 0.04f;
            smallMetalSparks.MinQuantity = 1f;
            smallMetalSparks.AddQuantity = 1f;
            smallMetalSparks.MinSize = 0.2f;
            smallMetalSparks.MaxSize = 0.2f;
            smallMetalSparks.GravityEffect = 0f;

            smoke = new SimpleParticleProperties(1f, 1f, ColorUtil.ToRgba(128, 110, 110, 110), new Vec3d(), new Vec3d(), new Vec3f(-0.2f, 0.3f, -0.2f), new Vec3f(0.2f, 0.3f, 0.2f), 2f, 0f, 0.5f, 1f, EnumParticleModel.Quad);
            smoke.SelfPropelled = true;
            smoke.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -255f);
            smoke.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 2f);
        }

        /// <summary>
        /// Ore limit for the current mode. When no mode is set yet, the smelter's 240 applies.
        /// </summary>
        public int ActiveOreCapacity
        {
            get { return CurrentMode == SmelterMode.Bloomery ? BloomeryOreCapacity : SmelterOreCapacity; }
        }

        public int ActiveFuelCapacity
        {
            get { return CurrentMode == SmelterMode.Bloomery ? BloomeryFuelCapacity : SmelterFuelCapacity; }
        }

        public bool IsBurning => fuelBurnTime > 0f;

        public bool HasMoltenMetal => moltenMetalUnits > 0 && !string.IsNullOrEmpty(moltenMetalType);

        /// <summary>
        /// Metal can only be poured before it solidifies; once the latch or the 8-hour timer says
        /// solid, only breaking the block recovers anything.
        /// </summary>
        public bool CanTap => HasMoltenMetal && !hassolidified && !IsSolidified;

        /// <summary>
        /// True once 8 game hours (the value of MoltenHours) have passed since
        /// smeltingFinishedTime. For example, a smelt that finished at hour 100 reads as solid from
        /// hour 108 on.
        /// </summary>
        public bool IsSolidified
        {
            get
            {
                if (!HasMoltenMetal || smeltingFinishedTime <= 0.0)
                {
                    return false;
                }
                return Api.World.Calendar.TotalHours - smeltingFinishedTime >= 8.0;
            }
        }

        /// <summary>
        /// Hours left before solidifying, clamped at 0. For example, finished at 100 and now at
        /// 103.5 gives 4.5.
        /// </summary>
        public double RemainingMoltenHours
        {
            get
            {
                if (!HasMoltenMetal || smeltingFinishedTime <= 0.0)
                {
                    return 0.0;
                }
                return Math.Max(0.0, 8.0 - (Api.World.Calendar.TotalHours - smeltingFinishedTime));
            }
        }

        public ItemSlot FuelSlot => inventory[0];
        public ItemSlot OreSlot => inventory[1];
        public ItemSlot OreSlot2 => inventory[2];
        public ItemSlot BloomOutputSlot => inventory[3];

        public ItemStack FuelStack => FuelSlot?.Itemstack;

        // Primary ore type — may live in either OreSlot (index 1) or OreSlot2 (index 2).
        // Returns the first non-empty slot's stack.
        public ItemStack OreStack => OreSlot.Empty ? OreSlot2.Itemstack : OreSlot.Itemstack;

        // Combined count across both ore slots.
        public int TotalOreCount => OreSlot.StackSize + OreSlot2.StackSize;

        // Ceiling division: 20 ore per fuel, so 21–40 ore needs 2 fuel, etc.
        public int RequiredFuel => (int)Math.Ceiling((double)TotalOreCount / OrePerFuel);

        // Max ore the smelter can accept given what's currently in FuelSlot.
        public int MaxOreForCurrentFuel => FuelSlot.StackSize * OrePerFuel;

        /// <summary>
        /// Both registries are fetched from the mod system on every access and come back null if
        /// the API or mod system is not available, so callers null-check the result.
        /// </summary>
        private SmallSmelterRecipeRegistry SmelterRegistry =>
            Api?.ModLoader?.GetModSystem<IndustrialStoryModSystem>(true)?.SmelterRecipeRegistry;

        private SmallSmelterRecipeRegistry BloomeryRegistry =>
            Api?.ModLoader?.GetModSystem<IndustrialStoryModSystem>(true)?.BloomeryRecipeRegistry;

        /// <summary>
        /// The inventory exists before Initialize so that FromTreeAttributes can fill it during
        /// loading.
        /// </summary>
        public BlockEntitySmallSmelter()
        {
            inventory = new InventoryGeneric(4, "smallsmelter-1", null);
        }

        /// <summary>
        /// Ties the inventory to the API, starts a 100 ms tick on both sides, and reads the block's
        /// facing from the last part of its code. On the client it also registers the opaque-stage
        /// renderer.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            inventory.LateInitialize("smallsmelter-1", api);
            RegisterGameTickListener(OnGameTick, 100);

            ownFacing = BlockFacing.FromCode(api.World.BlockAccessor.GetBlock(Pos).LastCodePart());

            // Starting from the current time keeps the first tick from counting hours that passed
            // while the block was unloaded.
            lastTickTotalHours = api.World.Calendar.TotalHours;

            if (api.Side == EnumAppSide.Client)
            {
                ICoreClientAPI capi = (ICoreClientAPI)api;
                renderer = new OreCoalMixRenderer(Pos, capi);
                capi.Event.RegisterRenderer(renderer, EnumRenderStage.Opaque, "smallsmelter");
                UpdateRenderer();
            }

            updateSoundState();
        }

        /// <summary>
        /// Turns the inventory into a fill height capped at 14 and a glow value. With molten metal
        /// present, only fuel counts toward fill. Example: 4 fuel, 120 ore in smelter mode and no
        /// blooms gives 4 + 8·120/240 = 8.
        /// </summary>
        private void UpdateRenderer()
        {
            if (renderer == null)
            {
                return;
            }
            float fillLevel;
            if (HasMoltenMetal)
            {
                fillLevel = Math.Min(14f, 2f + FuelSlot.StackSize);
            }
            else
            {
                fillLevel = Math.Min(14f, FuelSlot.StackSize + (float)(8 * TotalOreCount) / (float)ActiveOreCapacity + BloomOutputSlot.StackSize);
            }
            renderer.SetFillLevel(fillLevel);
            // Glow is the temperature divided by 4 and capped at 250: 900 °C gives 225, while 1200
            // °C would give 300 and is clamped to 250.
            renderer.glowLevel = (IsBurning || HasMoltenMetal) ? Math.Min(250, (int)(furnaceTemperature / 4f)) : 0;
        }

        /// <summary>
        /// Accepts a chimney directly above, or a retort smelter above with a chimney on top of it.
        /// CanIgnite refuses to light without one.
        /// </summary>
        public bool HasChimney()
        {
            BlockPos upPos = Pos.UpCopy();
            Block upBlock = Api.World.BlockAccessor.GetBlock(upPos);
            if (upBlock.Code.Path.Contains("brickfurnacechimney"))
            {
                return true;
            }

            if (upBlock.Code.Path.StartsWith("retortsmelter"))
            {
                return Api.World.BlockAccessor.GetBlock(Pos.UpCopy(2)).Code.Path.Contains("brickfurnacechimney");
            }

            return false;
        }

        /// <summary>
        /// The client side only redraws and spawns particles. The server burns fuel, updates
        /// temperature, oxygen, smelting progress and solidification, then marks the block dirty
        /// once if anything worth syncing changed.
        /// </summary>
        private void OnGameTick(float dt)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                UpdateRenderer();
                if (IsBurning)
                {
                    EmitParticles();
                }
                return;
            }

            bool dirty = false;
            if (fuelBurnTime > 0f)
            {
                // When the current fuel item runs out, the next one is pulled from the slot. If
                // none is usable, the fire goes out and IsBurning turns false.
                fuelBurnTime -= dt;
                if (fuelBurnTime <= 0f)
                {
                    fuelBurnTime = 0f;
                    if (!TryRefuel())
                    {
                        maxFuelTemperature = 0;
                    }
                    updateSoundState();
                    dirty = true;
                }
            }

            // Elapsed game hours since the previous server tick; both smelting progress and oxygen
            // decay run on this value rather than on dt.
            double hoursPassed = Api.World.Calendar.TotalHours - lastTickTotalHours;
            lastTickTotalHours = Api.World.Calendar.TotalHours;

            // Fade the oxygen boost exponentially while the bellows idle.
            if (!IsBurning)
            {
                extraOxygenRate = 0f;
            }
            else
            {
                // Each tick multiplies the boost by 1 − 2·hoursPassed, so it keeps shrinking
                // unless BlowAirInto tops it up.
                extraOxygenRate *= Math.Max(0f, 1f - (float)(hoursPassed * 2.0));
            }

            // Unlit, the furnace cools toward 20 °C. Lit, it heads for 900 °C, or up to 1200 °C at
            // full boost (900 × 4/3).
            float tempTarget = (IsBurning ? (BaseTempCap * (1f + extraOxygenRate)) : 20f);
            float changedTemp = ChangeTemperature(furnaceTemperature, tempTarget, dt);
            // Every step is stored, but the block is only marked dirty when the whole-degree value
            // changes. This avoids resyncing every tick once the temperature settles.
            if ((int)furnaceTemperature != (int)changedTemp)
            {
                dirty = true;
            }
            furnaceTemperature = changedTemp;

            // Progress only runs while ore is present and a mode is set; each mode handler returns
            // true while progress is being made.
            if (TotalOreCount > 0 && CurrentMode != SmelterMode.None)
            {
                if (CurrentMode == SmelterMode.Smelter)
                {
                    dirty |= TickSmelterMode(hoursPassed);
                }
                else if (CurrentMode == SmelterMode.Bloomery)
                {
                    dirty |= TickBloomeryMode(hoursPassed);
                }
            }
            else if (smeltElapsedHours > 0f && OreSlot.Empty && OreSlot2.Empty)
            {
                // Both ore slots drained externally (player removed the stack) — abort.
                smeltElapsedHours = 0f;
                dirty = true;
            }

            // The solidified latch is set once here on the server. MarkBlockDirty redraws the
            // block so clients show the solid state.
            if (HasMoltenMetal)
            {
                // Molten metal slowly follows the smelter temperature.
                moltenMetalTemp = ChangeTemperature(moltenMetalTemp, furnaceTemperature, dt * 0.5f);
                if (IsSolidified && !hassolidified)
                {
                    hassolidified = true;
                    Api.World.BlockAccessor.MarkBlockDirty(Pos);
                    dirty = true;
                }
            }

            if (dirty)
            {
                MarkDirty();
            }
        }

        /// <summary>
        /// Drains <paramref name="count"/> ore items, taking from OreSlot first, then OreSlot2.
        /// Safe to call when both slots are empty.
        /// </summary>
        private void DrainOre(int count)
        {
            // Example: OreSlot 15, OreSlot2 30, count 45 takes 15 from the first slot and the
            // remaining 30 from the second.
            int fromPrimary = Math.Min(OreSlot.StackSize, count);
            if (fromPrimary > 0)
            {
                OreSlot.TakeOut(fromPrimary);
            }
            int remainder = count - fromPrimary;
            if (remainder > 0)
            {
                OreSlot2.TakeOut(remainder);
            }
        }

        /// <summary>
        /// Smelter progress needs a recipe for the first ore stack, a temperature at or above its
        /// melting point, a molten pool that is empty or of the same metal, and bellows air when
        /// the recipe asks for it. It returns true on every tick that progress is made.
        /// </summary>
        private bool TickSmelterMode(double hoursPassed)
        {
            SmallSmelterRecipe recipe = SmelterRegistry?.GetMatchingRecipe(OreStack);
            if (recipe == null)
            {
                return false;
            }

            float meltingPoint = recipe.GetMeltingPoint(OreStack);
            string recipeOutputMetal = recipe.GetOutputMetal(OreStack, Api);
            bool sameMetal = string.IsNullOrEmpty(moltenMetalType) || moltenMetalType == recipeOutputMetal;
            if (furnaceTemperature < meltingPoint || !sameMetal)
            {
                return false;
            }

            if (recipe.RequiresBellows && extraOxygenRate <= 0f)
            {
                return false;
            }

            smeltElapsedHours += (float)hoursPassed;
            if (smeltElapsedHours >= SmeltHours)
            {
                // On completion, all ore is melted at once. For example, 40 ore at 5 units each
                // adds 200 units, and a silver grade of 0.1 adds 20 silver units.
                int units = recipe.GetMetalUnits(OreStack, Api);
                int oreCount = TotalOreCount;

                double silverGrade = OreStack.Attributes?.GetDouble("silverGrade", 0.0) ?? 0.0;
                // The ore is recorded before draining, since DrainOre empties the slots that
                // OreStack reads from.
                solidifiedOreCode = OreStack.Collectible.Code.ToString();
                solidifiedOreCount = oreCount;
                solidifiedOreSilverGrade = silverGrade;

                DrainOre(oreCount);
                moltenMetalType = recipeOutputMetal;
                moltenMetalUnits += units * oreCount;
                moltenSilverUnits += silverGrade * units * oreCount;
                moltenMetalTemp = furnaceTemperature;
                // Starts the 8-hour solidification timer and clears the latch left from any
                // earlier melt.
                smeltingFinishedTime = Api.World.Calendar.TotalHours;
                hassolidified = false;
                smeltElapsedHours = 0f;
                CurrentMode = SmelterMode.None;
                previewOutputLabel = null;

                // Ending the burn here means leftover burn time is lost and the furnace starts
                // cooling on the next tick.
                fuelBurnTime = 0f;
                maxFuelTemperature = 0;
                updateSoundState();
            }

            return true;
        }

        /// <summary>
        /// Bloomery progress halts while earlier blooms are still in the output slot, and it always
        /// needs both the melting temperature and an active bellows boost.
        /// </summary>
        private bool TickBloomeryMode(double hoursPassed)
        {
            if (!BloomOutputSlot.Empty)
            {
                return false;
            }

            SmallSmelterRecipe recipe = BloomeryRegistry?.GetMatchingRecipe(OreStack);
            if (recipe == null)
            {
                return false;
            }

            float meltingPoint = recipe.GetMeltingPoint(OreStack);
            bool tempReady = furnaceTemperature >= meltingPoint;
            bool oxReady = extraOxygenRate > 0f;

            if (!tempReady || !oxReady)
            {
                return false;
            }

            smeltElapsedHours += (float)hoursPassed;
            if (smeltElapsedHours >= BloomSmeltHours)
            {
                DoBloomerySmelt(recipe);
            }

            return true;
        }

        /// <summary>
        /// Turns every full 20 ore into one bloom and leaves the rest in OreSlot. For example, 45
        /// ore gives 2 blooms and 5 leftover ore, with each bloom carrying 20 × per-ore units.
        /// </summary>
        private void DoBloomerySmelt(SmallSmelterRecipe recipe)
        {
            if (recipe?.ResolvedOutputStack == null)
            {
                return;
            }

            int perOreUnits = recipe.GetMetalUnits(OreStack, Api);
            // With no units per ore, or fewer than 20 ore, progress is reset while the mode stays
            // unchanged, so the timer starts over on later ticks.
            if (perOreUnits <= 0)
            {
                smeltElapsedHours = 0f;
                return;
            }

            // Count all ore across both slots.
            int totalOre = TotalOreCount;
            int bloomCount = totalOre / OrePerBloom;
            int remainderOre = totalOre % OrePerBloom;
            if (bloomCount <= 0)
            {
                smeltElapsedHours = 0f;
                return;
            }

            // Each bloom carries the metal units of OrePerBloom ores.
            int unitsPerBloom = OrePerBloom * perOreUnits;

            BloomOutputSlot.Itemstack = recipe.ResolvedOutputStack.Clone();
            BloomOutputSlot.Itemstack.StackSize = bloomCount;
            BloomOutputSlot.Itemstack.Attributes.SetFloat("units", unitsPerBloom);
            // Blooms come out already hot, at 900 °C.
            BloomOutputSlot.Itemstack.Collectible.SetTemperature(Api.World, BloomOutputSlot.Itemstack, 900f);

            // Capture template before clearing either slot.
            ItemStack leftoverTemplate = OreStack?.Clone();

            // Clear both slots, then restore any leftover into OreSlot.
            OreSlot.Itemstack = null;
            OreSlot2.Itemstack = null;
            if (remainderOre > 0 && leftoverTemplate != null)
            {
                leftoverTemplate.StackSize = remainderOre;
                OreSlot.Itemstack = leftoverTemplate;
            }

            smeltElapsedHours = 0f;
            CurrentMode = SmelterMode.None;
            previewOutputLabel = null;
            fuelBurnTime = 0;
            maxFuelTemperature = 0;
            updateSoundState();
            MarkDirty();
        }

        /// <summary>
        /// Consumes one fuel item and sets how long it burns, or returns false if the slot is empty
        /// or holds something that does not burn. Example: if SpeedOfTime were 60, one game hour is
        /// 60 s, so 40 ore needing 2 fuel gives 2·2·60/2 = 120 s per item.
        /// </summary>
        private bool TryRefuel()
        {
            if (FuelSlot.Empty)
            {
                return false;
            }

            CombustibleProperties props = FuelStack?.Collectible?.CombustibleProps;
            if (props == null || props.BurnTemperature <= 0)
            {
                return false;
            }

            FuelSlot.TakeOut(1);
            maxFuelTemperature = props.BurnTemperature;

            // The required fuel is split evenly so the full charge burns for twice the
            // smelting time, regardless of how many ore items are inside.
            float burnHours = CurrentMode == SmelterMode.Bloomery ? BloomSmeltHours : SmeltHours;
            float secondsPerHour = 3600f / Api.World.Calendar.SpeedOfTime;
            int totalOre = Math.Max(1, RequiredFuel);
            fuelBurnTime = 2f * burnHours * secondsPerHour / totalOre;
            maxFuelBurnTime = fuelBurnTime;
            return true;
        }

        /// <summary>
        /// Moves a temperature toward a target by a step that grows with the gap, then snaps to the
        /// target when within 1 °C. Example: 20 toward 900 with dt 0.1 steps by 0.1 + 0.1·880/28 ≈
        /// 3.24, giving about 23.24.
        /// </summary>
        public float ChangeTemperature(float fromTemp, float toTemp, float dt)
        {
            float diff = Math.Abs(fromTemp - toTemp);
            dt += dt * (diff / 28f);
            if (diff < dt)
            {
                return toTemp;
            }

            if (fromTemp > toTemp)
            {
                dt = 0f - dt;
            }

            if (Math.Abs(fromTemp - toTemp) < 1f)
            {
                return toTemp;
            }

            return fromTemp + dt;
        }

        /// <summary>
        /// Fills the label shown in block info. Example: 45 ore at 5 units in smelter mode gives
        /// "225 units of molten &lt;metal&gt;"; in bloomery mode the same 45 ore gives "2x
        /// &lt;bloom name&gt;".
        /// </summary>
        private void UpdatePreviewLabel()
        {
            if (TotalOreCount == 0 || CurrentMode == SmelterMode.None)
            {
                previewOutputLabel = null;
                return;
            }

            if (CurrentMode == SmelterMode.Smelter)
            {
                SmallSmelterRecipe recipe = SmelterRegistry?.GetMatchingRecipe(OreStack);
                if (recipe != null)
                {
                    int totalUnits = recipe.GetMetalUnits(OreStack, Api) * TotalOreCount;
                    string metal = recipe.GetOutputMetal(OreStack, Api);
                    previewOutputLabel = $"{totalUnits} units of molten {metal}";
                }
            }
            else if (CurrentMode == SmelterMode.Bloomery)
            {
                SmallSmelterRecipe recipe = BloomeryRegistry?.GetMatchingRecipe(OreStack);
                int bloomCount = TotalOreCount / OrePerBloom;
                string outputLabel = recipe?.ResolvedOutputStack?.GetName() ?? "bloom";
                previewOutputLabel = $"{bloomCount}x {outputLabel}";
            }
        }

        /// <summary>
        /// Incoming ore must equal the stack in each occupied ore slot, ignoring the attributes
        /// listed in GlobalConstants.IgnoredStackAttributes, which keeps one ore type across both
        /// slots.
        /// </summary>
        private bool OreTypeMatches(ItemStack incoming)
        {
            if (!OreSlot.Empty && !OreStack.Equals(Api.World, incoming, GlobalConstants.IgnoredStackAttributes))
            {
                return false;
            }
            if (!OreSlot2.Empty && !OreSlot2.Itemstack.Equals(Api.World, incoming, GlobalConstants.IgnoredStackAttributes))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Side-effect-free check for whether a stack could be inserted now. The bloomery registry
        /// is checked first, so an item that both registries match uses the 120 cap.
        /// </summary>
        public bool CanAdd(ItemStack stack)
        {
            if (IsBurning)
            {
                return false;
            }

            if (stack?.Collectible == null)
            {
                return false;
            }

            bool isBloomery = BloomeryRegistry?.GetMatchingRecipe(stack) != null;
            bool isSmelter = SmelterRegistry?.GetMatchingRecipe(stack) != null;

            if (isBloomery || isSmelter)
            {
                int cap = isBloomery ? BloomeryOreCapacity : SmelterOreCapacity;
                if (!BloomOutputSlot.Empty)
                {
                    return false;
                }
                if (TotalOreCount >= cap)
                {
                    return false;
                }
                if (!OreTypeMatches(stack))
                {
                    return false;
                }
                return true;
            }

            CombustibleProperties props = stack.Collectible.CombustibleProps;
            // Fuel must burn at 1000 °C or hotter and last longer than 20 seconds. The same test
            // appears in TryAdd.
            bool isFuel = props != null && props.BurnTemperature >= 1000 && props.BurnDuration > 20f;
            if (isFuel)
            {
                if (FuelSlot.StackSize >= ActiveFuelCapacity)
                {
                    return false;
                }

                if (!FuelSlot.Empty && !FuelStack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes))
                {
                    return false;
                }

                return true;
            }

            // When neither registry is available and the item is not combustible, it is treated as
            // ore under the current mode's cap.
            if (BloomeryRegistry == null && SmelterRegistry == null && props == null)
            {
                int cap = CurrentMode == SmelterMode.Bloomery
                    ? BloomeryOreCapacity
                    : SmelterOreCapacity;
                if (!BloomOutputSlot.Empty)
                {
                    return false;
                }
                if (TotalOreCount >= cap)
                {
                    return false;
                }
                if (!OreTypeMatches(stack))
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves up to quantity items from the player's active hotbar slot and sets the mode from
        /// whichever registry matched. Nothing can be added while lit, and ore is refused while
        /// blooms wait in the output slot.
        /// </summary>
        public bool TryAdd(IPlayer byPlayer, int quantity = 1)
        {
            if (IsBurning)
            {
                return false;
            }

            ItemSlot activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (activeSlot.Itemstack == null)
            {
                return false;
            }

            // Bloomery items may go into either ore slot (1 or 2, up to 120 total).
            SmallSmelterRecipe bloomeryRecipe = BloomeryRegistry?.GetMatchingRecipe(activeSlot.Itemstack);
            if (bloomeryRecipe != null)
            {
                if (!BloomOutputSlot.Empty)
                {
                    return false;
                }
                int totalCap = BloomeryOreCapacity;
                // Example: 110 ore already loaded with quantity 64 leaves space for min(64, 120 −
                // 110) = 10.
                int space = Math.Min(quantity, totalCap - TotalOreCount);
                if (space <= 0)
                {
                    return false;
                }
                int added = TryAddToOreSlots(activeSlot, space);
                if (added > 0)
                {
                    CurrentMode = SmelterMode.Bloomery;
                    UpdatePreviewLabel();
                    MarkDirty();
                    Api.World.PlaySoundAt(new AssetLocation("sounds/block/loosestone"), Pos, 0.0, byPlayer);
                    return true;
                }
                return false;
            }

            // Smelter items may go into either ore slot (1 or 2, up to 240 total).
            SmallSmelterRecipe smelterRecipe = SmelterRegistry?.GetMatchingRecipe(activeSlot.Itemstack);
            if (smelterRecipe != null)
            {
                if (!BloomOutputSlot.Empty)
                {
                    return false;
                }
                int totalCap = SmelterOreCapacity;
                int space = Math.Min(quantity, totalCap - TotalOreCount);
                if (space <= 0)
                {
                    return false;
                }
                int added = TryAddToOreSlots(activeSlot, space);
                if (added > 0)
                {
                    CurrentMode = SmelterMode.Smelter;
                    UpdatePreviewLabel();
                    MarkDirty();
                    Api.World.PlaySoundAt(new AssetLocation("sounds/block/loosestone"), Pos, 0.0, byPlayer);
                    return true;
                }
                return false;
            }

            CombustibleProperties props = activeSlot.Itemstack.Collectible.CombustibleProps;
            if (props != null && props.BurnTemperature >= 1000 && props.BurnDuration > 20f)
            {
                // Fuel room depends on the current mode, so before any ore sets a mode the 12-item
                // smelter limit applies.
                int canAccept = Math.Min(quantity, ActiveFuelCapacity - FuelSlot.StackSize);
                if (activeSlot.TryPutInto(Api.World, FuelSlot, canAccept) > 0)
                {
                    MarkDirty();
                    Api.World.PlaySoundAt(new AssetLocation("sounds/block/charcoal"), Pos, 0.0, byPlayer);
                    return true;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Moves up to <paramref name="quantity"/> items from <paramref name="source"/> into
        /// OreSlot, then OreSlot2 for any remainder. Returns the total number actually moved.
        /// </summary>
        private int TryAddToOreSlots(ItemSlot source, int quantity)
        {
            int moved = source.TryPutInto(Api.World, OreSlot, quantity);
            int remaining = quantity - moved;
            if (remaining > 0)
            {
                moved += source.TryPutInto(Api.World, OreSlot2, remaining);
            }
            return moved;
        }

        /// <summary>
        /// Lighting needs an unlit furnace, a chimney and at least one fuel. With a retort smelter
        /// above and no bloomery mode, readiness depends only on that retort's ore and catalyst
        /// slots. Otherwise it needs ore, an empty bloom slot, and enough fuel, for example 3 fuel
        /// for 45 ore.
        /// </summary>
        public bool CanIgnite()
        {
            if (IsBurning)
            {
                return false;
            }

            if (!HasChimney())
            {
                return false;
            }

            if (FuelSlot.StackSize <= 0)
            {
                return false;
            }

            Block upBlock = Api.World.BlockAccessor.GetBlock(Pos.UpCopy());
            if (upBlock.Code.Path.StartsWith("retortsmelter") && CurrentMode != SmelterMode.Bloomery)
            {
                if (!(Api.World.BlockAccessor.GetBlockEntity(Pos.UpCopy()) is BlockEntityRetortSmelter retort))
                {
                    return false;
                }

                return retort.OreSlot.StackSize > 0 && retort.CatalystSlot.StackSize > 0;
            }

            if (TotalOreCount <= 0)
            {
                return false;
            }

            if (!BloomOutputSlot.Empty)
            {
                return false;
            }

            return FuelSlot.StackSize >= RequiredFuel;
        }

        /// <summary>
        /// TryRefuel consumes the first fuel item and sets fuelBurnTime above zero, and that is
        /// what makes IsBurning true.
        /// </summary>
        public bool TryIgnite()
        {
            if (!CanIgnite())
            {
                return false;
            }

            if (!TryRefuel())
            {
                return false;
            }

            MarkDirty();
            updateSoundState();
            return true;
        }

        /// <summary>
        /// The pour target sits one block toward the opposite of ownFacing and one block down. A
        /// casting-sand channel there takes priority; otherwise any liquid metal sink is used.
        /// </summary>
        private ILiquidMetalSink GetTapTarget()
        {
            BlockPos targetPos = Pos.AddCopy(ownFacing.Opposite).DownCopy();
            BlockEntity be = Api.World.BlockAccessor.GetBlockEntity(targetPos);
            if (be is BlockEntityCastingSand sand && sand.IsChannel)
            {
                return sand;
            }

            if (be is ILiquidMetalSink sink)
            {
                return sink;
            }

            return null;
        }

        /// <summary>
        /// Builds a metal bit of the molten type carrying the melt's average silver grade. For
        /// example, 20 silver units over 200 units gives a grade of 0.1.
        /// </summary>
        private ItemStack MakeMetalStack()
        {
            ItemStack stack = new ItemStack(Api.World.GetItem(new AssetLocation("game:metalbit-" + moltenMetalType)));
            if (moltenSilverUnits > 0.0 && moltenMetalUnits > 0)
            {
                stack.Attributes.SetDouble("silverGrade", moltenSilverUnits / moltenMetalUnits);
            }
            return stack;
        }

        /// <summary>
        /// Both sides run the checks so the client can show errors and report success, but only the
        /// server actually moves metal.
        /// </summary>
        public bool TryTapMoltenMetal(IPlayer byPlayer)
        {
            if (!CanTap)
            {
                return false;
            }

            ILiquidMetalSink sink = GetTapTarget();
            if (sink == null)
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    (Api as ICoreClientAPI)?.TriggerIngameError(this, "nocastingsand", "industrialstory:ingameerror-nocastingsand");
                }
                return false;
            }

            if (!sink.CanReceive(MakeMetalStack()))
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    (Api as ICoreClientAPI)?.TriggerIngameError(this, "nomolds", "industrialstory:ingameerror-nomolds");
                }
                return false;
            }

            if (Api.Side == EnumAppSide.Client)
            {
                return true;
            }

            sink.BeginFill(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            // Pours in steps of up to 2 units until the melt runs out or the sink stops taking it.
            while (moltenMetalUnits > 0 && sink.CanReceive(MakeMetalStack()))
            {
                int take = Math.Min(2, moltenMetalUnits);
                int accepted = take;
                // On return, accepted holds the units the sink did not take, so poured = take −
                // accepted. If a step pours nothing, the loop ends to avoid spinning forever.
                sink.ReceiveLiquidMetal(MakeMetalStack(), ref accepted, moltenMetalTemp);
                int poured = take - accepted;
                if (poured <= 0)
                {
                    break;
                }
                // Silver is removed in proportion to the poured units. For example, with 200 units
                // and 20 silver, pouring 2 leaves 198 units and 19.8 silver.
                double silverFractionBeforePour = moltenMetalUnits > 0 ? moltenSilverUnits / moltenMetalUnits : 0.0;
                moltenMetalUnits -= poured;
                moltenSilverUnits = Math.Max(0.0, moltenSilverUnits - silverFractionBeforePour * poured);
            }
            sink.OnPourOver();
            // Clearing the type and the timer makes HasMoltenMetal and IsSolidified false again,
            // freeing the pool for a different metal.
            if (moltenMetalUnits <= 0)
            {
                moltenMetalType = null;
                moltenSilverUnits = 0.0;
                smeltingFinishedTime = 0.0;
            }

            Api.World.PlaySoundAt(new AssetLocation("sounds/pourmetal"), Pos, 0.5, byPlayer);
            MarkDirty();
            return true;
        }

        /// <summary>
        /// Air only counts while lit. Each call adds to the boost up to the 1/3 cap, and the tick's
        /// decay is what brings it back down.
        /// </summary>
        public void BlowAirInto(IWorldAccessor world, BlockPos pos, float amount, BlockFacing direction)
        {
            if (!IsBurning)
            {
                return;
            }
            extraOxygenRate = Math.Min(MaxExtraHeatRate, extraOxygenRate + amount);
            MarkDirty();
        }

        public float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos)
        {
            return IsBurning ? 7 : 0;
        }

        /// <summary>
        /// Called from the server tick and from FromTreeAttributes, so on the client the fire sound
        /// follows the synced burn state.
        /// </summary>
        public void updateSoundState()
        {
            if (IsBurning)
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
            // The sound is created only on the client and only once; a second call while it is
            // already playing does nothing.
            if (ambientSound == null && Api?.Side == EnumAppSide.Client)
            {
                ambientSound = (Api as ICoreClientAPI).World.LoadSound(new SoundParams
                {
                    Location = new AssetLocation("sounds/environment/fire.ogg"),
                    ShouldLoop = true,
                    Position = Pos.ToVec3f().Add(0.5f, 0.25f, 0.5f),
                    DisposeOnFinish = false,
                    Volume = 0.3f,
                    Range = 8f
                });
                ambientSound.Start();
            }
        }

        public void stopSound()
        {
            if (ambientSound != null)
            {
                ambientSound.Stop();
                ambientSound.Dispose();
                ambientSound = null;
            }
        }

        /// <summary>
        /// Smoke rises from the top in about 4 ticks out of 5. Above 800 °C, sparks also appear in
        /// about 1 tick out of 3, shifted 0.3 blocks toward the side opposite ownFacing.
        /// </summary>
        private void EmitParticles()
        {
            if (Api.World.Rand.Next(5) > 0)
            {
                smoke.MinPos.Set(Pos.X + 0.5 - 0.125, Pos.Y + 1, Pos.Z + 0.5 - 0.125);
                smoke.AddPos.Set(0.25, 0.0, 0.25);
                Api.World.SpawnParticles(smoke);
            }

            if (furnaceTemperature > 800f && Api.World.Rand.Next(3) == 0)
            {
                Vec3f facingNormal = ownFacing.Normalf;
                smallMetalSparks.MinPos.Set(Pos.X + 0.5 - facingNormal.X * 0.3, Pos.Y + 0.3, Pos.Z + 0.5 - facingNormal.Z * 0.3);
                Api.World.SpawnParticles(smallMetalSparks);
            }
        }

        /// <summary>
        /// Drops all four slots. If the melt has already solidified, it also returns the recorded
        /// ore with its silver grade, plus 2–4 fired refractory bricks (the upper bound of
        /// Rand.Next is exclusive).
        /// </summary>
        public void OnBlockBroken(IPlayer byPlayer = null, float dropQuantityMultiplier = 1f)
        {
            Vec3d pos = Pos.ToVec3d().Add(0.5, 0.5, 0.5);

            inventory.DropAll(pos);

            if (HasMoltenMetal && (hassolidified || IsSolidified) && solidifiedOreCode != null && solidifiedOreCount > 0)
            {
                // The ore code is looked up as an item first and then as a block, so either kind
                // of ore can be returned.
                CollectibleObject def = Api.World.GetItem(new AssetLocation(solidifiedOreCode)) ?? (CollectibleObject)Api.World.GetBlock(new AssetLocation(solidifiedOreCode));
                if (def != null)
                {
                    ItemStack brokenOre = new ItemStack(def, solidifiedOreCount);
                    if (solidifiedOreSilverGrade > 0.0)
                    {
                        brokenOre.Attributes.SetDouble("silverGrade", solidifiedOreSilverGrade);
                    }
                    Api.World.SpawnItemEntity(brokenOre, pos);
                }

                Item brick = Api.World.GetItem(new AssetLocation("game:refractorybrick-fired-tier1"));
                if (brick != null)
                {
                    Api.World.SpawnItemEntity(new ItemStack(brick, Api.World.Rand.Next(2, 5)), pos);
                }
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            inventory.FromTreeAttributes(tree);

            furnaceTemperature = tree.GetFloat("furnaceTemperature", 20f);
            maxFuelTemperature = tree.GetInt("maxFuelTemperature", 0);
            fuelBurnTime = tree.GetFloat("fuelBurnTime", 0f);
            maxFuelBurnTime = tree.GetFloat("maxFuelBurnTime", 0f);
            moltenMetalType = tree.GetString("moltenMetalType", null);
            moltenMetalUnits = tree.GetInt("moltenMetalUnits", 0);
            moltenSilverUnits = tree.GetDouble("moltenSilverUnits", 0.0);
            moltenMetalTemp = tree.GetFloat("moltenMetalTemp", 20f);
            smeltingFinishedTime = tree.GetDouble("smeltingFinishedTime", 0.0);
            hassolidified = tree.GetBool("hassolidified", false);
            solidifiedOreCode = tree.GetString("solidifiedOreCode", null);
            solidifiedOreCount = tree.GetInt("solidifiedOreCount", 0);
            solidifiedOreSilverGrade = tree.GetDouble("solidifiedOreSilverGrade", 0.0);
            smeltElapsedHours = tree.GetFloat("smeltElapsedHours", 0f);
            extraOxygenRate = tree.GetFloat("extraOxygenRate", 0f);
            // Mode is stored as an int, so a missing key reads as 0.
            CurrentMode = (SmelterMode)tree.GetInt("currentMode", 0);
            previewOutputLabel = tree.GetString("previewOutputLabel");

            // Restarts or stops the client's fire sound to match the burn time just received.
            updateSoundState();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            inventory.ToTreeAttributes(tree);

            tree.SetFloat("furnaceTemperature", furnaceTemperature);
            tree.SetInt("maxFuelTemperature", maxFuelTemperature);
            tree.SetFloat("fuelBurnTime", fuelBurnTime);
            tree.SetFloat("maxFuelBurnTime", maxFuelBurnTime);
            // Null strings are written as "". HasMoltenMetal checks with IsNullOrEmpty, so a
            // reloaded "" metal type still counts as no melt.
            tree.SetString("moltenMetalType", moltenMetalType ?? "");
            tree.SetInt("moltenMetalUnits", moltenMetalUnits);
            tree.SetDouble("moltenSilverUnits", moltenSilverUnits);
            tree.SetFloat("moltenMetalTemp", moltenMetalTemp);
            tree.SetDouble("smeltingFinishedTime", smeltingFinishedTime);
            tree.SetBool("hassolidified", hassolidified);
            tree.SetString("solidifiedOreCode", solidifiedOreCode ?? "");
            tree.SetInt("solidifiedOreCount", solidifiedOreCount);
            tree.SetDouble("solidifiedOreSilverGrade", solidifiedOreSilverGrade);
            tree.SetFloat("smeltElapsedHours", smeltElapsedHours);
            tree.SetFloat("extraOxygenRate", extraOxygenRate);
            tree.SetInt("currentMode", (int)CurrentMode);
            tree.SetString("previewOutputLabel", previewOutputLabel ?? "");
        }

        /// <summary>
        /// While lit, the panel shows progress as a percentage of the mode's smelt hours, for
        /// example 1.5 of 2 hours shows 75%. While unlit, it shows the fuel, ore and waiting blooms
        /// instead.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, System.Text.StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            if (!HasChimney())
            {
                dsc.AppendLine(Lang.Get("industrialstory:smallsmelter-requires-chimney"));
            }

            dsc.AppendLine(Lang.Get("Temperature: {0}°C", (int)furnaceTemperature));

            if (IsBurning)
            {
                if (!string.IsNullOrEmpty(previewOutputLabel))
                {
                    float burnHours = CurrentMode == SmelterMode.Bloomery ? BloomSmeltHours : SmeltHours;
                    float pct = burnHours > 0f ? (smeltElapsedHours / burnHours) * 100f : 0f;
                    dsc.AppendLine(Lang.Get("industrialstory:smallsmelter-smelting", previewOutputLabel, (int)pct));
                }
            }
            else
            {
                if (!FuelSlot.Empty)
                {
                    dsc.AppendLine(Lang.Get("Fuel: {0}x {1}", FuelSlot.StackSize, FuelStack.GetName()));
                }
                int total = TotalOreCount;
                if (total > 0)
                {
                    dsc.AppendLine(Lang.Get("industrialstory:smallsmelter-ore", total, OreStack.GetName()));
                }
                if (!BloomOutputSlot.Empty)
                {
                    dsc.AppendLine(Lang.Get("industrialstory:smallsmelter-break-collect", BloomOutputSlot.StackSize, BloomOutputSlot.Itemstack.GetName()));
                }
            }

            if (HasMoltenMetal)
            {
                if (hassolidified || IsSolidified)
                {
                    dsc.AppendLine(Lang.Get("industrialstory:smallsmelter-solid-metal", moltenMetalType, moltenMetalUnits));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("industrialstory:smallsmelter-molten-metal", moltenMetalType, moltenMetalUnits, (int)moltenMetalTemp));
                }
            }
        }

        /// <summary>
        /// Both removal and unloading release the client renderer and sound; each is a no-op where
        /// the object was never created.
        /// </summary>
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            renderer?.Dispose();
            stopSound();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            renderer?.Dispose();
            stopSound();
        }
    }
}
