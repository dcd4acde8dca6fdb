/*
 * Runs a pit furnace block that turns copper ore into hot copper metal masses. Players load it by
 * interacting in a fixed order: clay, then bone ash flux, then copper ore, then enough
 * high-temperature fuel for that ore. Once loaded, they light it. Server ticks count in-game hours
 * to burn down fuel and move the temperature toward a target that blowpipe use raises. Smelting
 * time builds up only at or above copper's melting point, and two hours of it finish the batch.
 * The finished batch clears the inputs, spawns masses above the block and refuses further
 * interaction. The block variant and the saved tree attributes follow each step.
 */
namespace IndustrialStory
{
    using System;
    using System.Text;
    using Vintagestory.API.Client;
    using Vintagestory.API.Common;
    using Vintagestory.API.Common.Entities;
    using Vintagestory.API.Config;
    using Vintagestory.API.Datastructures;
    using Vintagestory.API.MathTools;
    using Vintagestory.API.Util;
    using Vintagestory.GameContent;

    public class BlockEntityPitFurnace : BlockEntity, IHeatSource
    {
        /// <summary>
        /// Six slots in fixed order: clay, flux, ore, fuel, output, ash; the slot properties below
        /// index them by those numbers.
        /// </summary>
        internal InventoryGeneric inventory;
        public float furnaceTemperature = 20f;
        /// <summary>
        /// Remaining burn in in-game hours, lowered by calendar deltas each server tick; any value
        /// above zero means the furnace is lit.
        /// </summary>
        public float fuelBurnTime;
        public float maxFuelBurnTime;
        /// <summary>
        /// Fraction added on top of the base cap, up to 0.5, so the hottest target is 800 * 1.5 =
        /// 1200 degrees.
        /// </summary>
        private float extraOxygenRate;
        private float blowCooldown;
        /// <summary>
        /// Calendar TotalHours seen at the previous server tick, so progress follows game time
        /// rather than tick count.
        /// </summary>
        private double lastTickTotalHours;

        /// <summary>
        /// Unassisted, the target stays below the 1084 copper point, so smelting needs
        /// extraOxygenRate of at least about 0.355; two blows (0.4) give a target of 1120.
        /// </summary>
        public const int BaseTempCap = 800;
        public const float CopperMeltingPoint = 1084f;
        public const float SmeltHours = 2f;
        public const int MaxOre = 80;
        public const int MaxFuel = 16;
        public const int OrePerFuel = 5;
        public const float FixedBurnHours = 4f;
        private const float MaxExtraHeatRate = 0.5f;
        private const float BlowCooldownSeconds = 1.5f;
        /// <summary>
        /// Ore per spawned mass: 45 ore yields 2 masses, and the leftover 5 are cleared with the
        /// rest of the inputs.
        /// </summary>
        private const int OrePerMass = 20;

        /// <summary>
        /// Accumulates in-game hours only while ore is present and the furnace is at or above the
        /// melting point; cleared when the fire goes out.
        /// </summary>
        public float smeltElapsedHours;
        public string previewOutputLabel;
        private static readonly AssetLocation OreSound = new AssetLocation("game:sounds/block/loosestone");
        private static readonly AssetLocation FuelSound = new AssetLocation("game:sounds/block/charcoal");
        private static readonly AssetLocation PlaceSound = new AssetLocation("game:sounds/block/dirt");
        private ILoadedSound ambientSound;
        private SimpleParticleProperties smoke;
        private SimpleParticleProperties fire;

        public bool IsBurning => fuelBurnTime > 0f;
        /// <summary>
        /// Set only by a successful FinishSmelting; it then blocks interaction, ignition, the info
        /// readout and dropping the inventory.
        /// </summary>
        public bool IsComplete { get; private set; }
        public ItemSlot ClaySlot => inventory[0];
        public ItemSlot FluxSlot => inventory[1];
        public ItemSlot OreSlot => inventory[2];
        public ItemSlot FuelSlot => inventory[3];
        public ItemSlot OutputSlot => inventory[4];
        public ItemSlot AshSlot => inventory[5];

        /// <summary>
        /// One fuel per five ore, rounded up: 12 ore need 3 fuel, and a full 80 need 16, the same
        /// as MaxFuel.
        /// </summary>
        public int RequiredFuel => (int)System.Math.Ceiling(this.OreSlot.StackSize / 5d);

        public BlockEntityPitFurnace()
        {
            // The inventory is built without an API here and is bound to the world later by
            // LateInitialize in Initialize.
            inventory = new InventoryGeneric(6, "pitfurnace-1", null, null);
            inventory[2].MaxSlotStackSize = MaxOre;
            inventory[3].MaxSlotStackSize = MaxFuel;
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            inventory.LateInitialize("pitfurnace-1", api);
            RegisterGameTickListener(OnGameTick, 100);
            // Seeds the last-tick time; without it the first dtHours would equal the world's whole
            // TotalHours and burn all fuel at once.
            lastTickTotalHours = api.World.Calendar.TotalHours;

            if (api.Side == EnumAppSide.Client)
            {
                InitializeParticles();
                UpdateSound();
            }
        }

        private void InitializeParticles()
        {
            smoke = new SimpleParticleProperties(1f, 1f, ColorUtil.ToRgba(150, 200, 200, 200),
                new Vec3d(), new Vec3d(), new Vec3f(-0.2f, 0.1f, -0.2f),
                new Vec3f(0.2f, 0.5f, 0.2f), 1.5f, 0f, 0.5f, 1.5f, EnumParticleModel.Quad);
            smoke.SelfPropelled = true;

            fire = new SimpleParticleProperties(1f, 3f, ColorUtil.ToRgba(255, 255, 200, 100),
                new Vec3d(), new Vec3d(), new Vec3f(-0.2f, 0, -0.2f),
                new Vec3f(0.2f, 0.2f, 0.2f), 0.5f, 0f, 0.5f, 1f, EnumParticleModel.Quad);
        }

        private void OnGameTick(float dt)
        {
            // Clients only draw particles; all simulation happens on the server and reaches
            // clients through MarkDirty syncing the tree attributes.
            if (Api.Side == EnumAppSide.Client)
            {
                if (IsBurning) EmitParticles();
                return;
            }

            bool dirty = false;

            // The blow cooldown counts real seconds (dt), while fuel and smelting count calendar
            // hours.
            if (blowCooldown > 0f)
            {
                blowCooldown -= dt;
            }

            double dtHours = Api.World.Calendar.TotalHours - lastTickTotalHours;
            lastTickTotalHours = Api.World.Calendar.TotalHours;

            if (fuelBurnTime > 0)
            {
                fuelBurnTime -= (float)dtHours;
                if (fuelBurnTime <= 0)
                {
                    fuelBurnTime = 0;
                    // If the fuel slot can't supply another burn, the fire goes out, and smelting
                    // progress and the oxygen boost reset, so an interrupted batch starts over.
                    if (!TryRefuel())
                    {
                        smeltElapsedHours = 0f;
                        extraOxygenRate = 0f;
                        UpdateBlockState();
                        UpdateSound();
                    }
                    dirty = true;
                }
            }

            // Oxygen decays by a factor of 1 - 2 * dtHours per tick: a 0.1-hour step removes 20%,
            // and a step of half an hour or more clears it.
            extraOxygenRate = IsBurning ? extraOxygenRate * Math.Max(0f, 1f - (float)(dtHours * 2.0)) : 0f;

            float targetTemp = IsBurning ? BaseTempCap * (1f + extraOxygenRate) : 20f;
            float newTemp = ChangeTemperature(furnaceTemperature, targetTemp, dt);
            // Every step is stored, but the block is only marked dirty when the whole-degree value
            // changes, so a tiny drift does not mark the block dirty every tick.
            if ((int)furnaceTemperature != (int)newTemp)
            {
                dirty = true;
            }
            furnaceTemperature = newTemp;

            // Marked dirty every smelting tick so the progress readout on clients keeps moving.
            if (OreSlot.StackSize > 0 && furnaceTemperature >= CopperMeltingPoint)
            {
                smeltElapsedHours += (float)dtHours;
                dirty = true;
                if (smeltElapsedHours >= SmeltHours)
                {
                    FinishSmelting();
                }
            }

            if (dirty) MarkDirty();
        }

        /// <summary>
        /// Consumes one fuel item and writes its BurnDuration straight into the hour-based burn
        /// timer; this check only needs a positive burn temperature.
        /// </summary>
        private bool TryRefuel()
        {
            if (FuelSlot.Empty) return false;

            var props = FuelSlot.Itemstack?.Collectible?.CombustibleProps;
            if (props == null || props.BurnTemperature <= 0) return false;

            FuelSlot.TakeOut(1);
            fuelBurnTime = props.BurnDuration;
            maxFuelBurnTime = props.BurnDuration;
            return true;
        }

        /// <summary>
        /// The step grows with distance as dt * (1 + diff / 28): with dt 0.1, going from 300 to 800
        /// moves about 1.89 degrees this tick. The result snaps to the target once within one step
        /// or within one degree.
        /// </summary>
        private float ChangeTemperature(float fromTemp, float toTemp, float dt)
        {
            float diff = Math.Abs(fromTemp - toTemp);
            dt = dt + dt * (diff / 28f);

            if (diff < dt) return toTemp;
            if (fromTemp > toTemp) dt = -dt;

            float newTemp = fromTemp + dt;
            if (Math.Abs(fromTemp - toTemp) < 1f) return toTemp;

            return newTemp;
        }

        /// <summary>
        /// Below 20 ore no mass can form. The fire is put out and the fuel removed, but clay, flux
        /// and ore stay and IsComplete remains false. The furnace can then be refuelled and lit
        /// again.
        /// </summary>
        private void FinishSmelting()
        {
            int massesAmount = OreSlot.StackSize / OrePerMass;
            if (massesAmount <= 0)
            {
                FuelSlot.Itemstack = null;
                fuelBurnTime = 0f;
                maxFuelBurnTime = 0f;
                smeltElapsedHours = 0f;
                extraOxygenRate = 0f;
                furnaceTemperature = 20f;
                UpdatePreviewLabel();
                UpdateBlockState();
                UpdateSound();
                MarkDirty(true);
                return;
            }

            // Results are spawned as item entities above the block rather than placed in
            // OutputSlot; the completed state is set even if the item code does not resolve.
            ClaySlot.Itemstack = null;
            FluxSlot.Itemstack = null;
            OreSlot.Itemstack = null;
            FuelSlot.Itemstack = null;
            previewOutputLabel = null;

            var metalMassItem = Api.World.GetItem(new AssetLocation("industrialstory:metalmass-copper"));
            if (metalMassItem != null)
            {
                var outStack = new ItemStack(metalMassItem, massesAmount);
                outStack.Collectible.SetTemperature(Api.World, outStack, 400f);
                Api.World.SpawnItemEntity(outStack, Pos.ToVec3d().Add(0.5, 1.0, 0.5));
            }

            IsComplete = true;
            fuelBurnTime = 0f;
            smeltElapsedHours = 0f;
            // Left at 400 degrees; later ticks cool it toward 20 because it is no longer burning.
            furnaceTemperature = 400f;

            UpdateBlockState();
            UpdateSound();
            MarkDirty(true);
        }

        /// <summary>
        /// Caps the fuel slot at exactly RequiredFuel, or at zero with no ore; called after adding
        /// ore and after loading.
        /// </summary>
        private void UpdateFuelCap()
        {
            inventory[3].MaxSlotStackSize = OreSlot.Empty ? 0 : RequiredFuel;
        }

        private void UpdatePreviewLabel()
        {
            if (OreSlot.Empty)
            {
                previewOutputLabel = null;
                return;
            }

            int possibleMasses = OreSlot.StackSize / OrePerMass;
            previewOutputLabel = possibleMasses > 0 ? $"{possibleMasses}x Copper Mass" : "Not enough ore";
        }

        /// <summary>
        /// Requires every input slot to be filled and the fuel count to be at least RequiredFuel
        /// for the current ore.
        /// </summary>
        public bool CanIgnite()
        {
            return !IsBurning && !IsComplete && !ClaySlot.Empty && !FluxSlot.Empty && !OreSlot.Empty && FuelSlot.StackSize >= RequiredFuel;
        }

        public void TryIgnite(IPlayer byPlayer)
        {
            if (!CanIgnite()) return;

            // The whole fuel stack is used at ignition, and burn time is a fixed four hours
            // however many fuel items there were; heating starts from 300 degrees.
            FuelSlot.TakeOut(FuelSlot.StackSize);
            fuelBurnTime = FixedBurnHours;
            maxFuelBurnTime = FixedBurnHours;
            furnaceTemperature = 300f;
            smeltElapsedHours = 0f;

            Api.World.PlaySoundAt(new AssetLocation("game:sounds/torch-ignite"), Pos, -0.5, byPlayer);
            UpdateBlockState();
            UpdateSound();
            MarkDirty(true);
        }

        /// <summary>
        /// Returns true when the interaction was handled. While lit, only a blowpipe is accepted:
        /// each blow adds 0.2, so three blows give 0.2, 0.4, then 0.5 at the cap. A blow during
        /// cooldown is swallowed with true but has no effect.
        /// </summary>
        public bool OnInteract(IPlayer player)
        {
            var slot = player.InventoryManager.ActiveHotbarSlot;

            if (IsComplete) return false;

            if (IsBurning)
            {
                if (slot.Itemstack?.Collectible.Code.Path.Contains("blowpipe") == true)
                {
                    if (blowCooldown > 0) return true;
                    extraOxygenRate = Math.Min(MaxExtraHeatRate, extraOxygenRate + 0.2f);
                    blowCooldown = BlowCooldownSeconds;
                    Api.World.PlaySoundAt(new AssetLocation("game:sounds/block/bellowslarge/bellowlarge-out1"), Pos, -0.5, player);
                    MarkDirty();
                    return true;
                }
                return false;
            }

            // Each loading branch requires the previous slot to be filled, which enforces the
            // clay, flux, ore, fuel order.
            if (slot.Empty) return false;
            string path = slot.Itemstack.Collectible.Code.Path;

            if (ClaySlot.Empty && path.StartsWith("clay")) return TryPut(player, 0, 1);
            if (!ClaySlot.Empty && FluxSlot.Empty && path == "boneash") return TryPut(player, 1, 1);
            if (!FluxSlot.Empty && IsCopperOre(slot.Itemstack))
            {
                int spaceLeft = MaxOre - OreSlot.StackSize;
                if (spaceLeft <= 0) return false;
                // Holding Ctrl moves up to five items at once, never more than the remaining
                // space.
                int toTake = Math.Min(spaceLeft, player.Entity.Controls.CtrlKey ? 5 : 1);
                if (TryPut(player, 2, toTake, OreSound))
                {
                    UpdatePreviewLabel();
                    UpdateFuelCap();
                    return true;
                }
                return false;
            }
            if (!OreSlot.Empty && IsValidFuel(slot.Itemstack))
            {
                // Space is measured against RequiredFuel, so adding more ore afterwards raises how
                // much fuel may go in.
                int spaceFuel = RequiredFuel - FuelSlot.StackSize;
                if (spaceFuel <= 0) return false;
                int fuelToTake = Math.Min(spaceFuel, player.Entity.Controls.CtrlKey ? 5 : 1);
                return TryPut(player, 3, fuelToTake, FuelSound);
            }

            return false;
        }

        /// <summary>
        /// Moves up to maxQ items from the player's active hotbar slot; it counts as success if any
        /// moved, then plays the given sound or the dirt sound.
        /// </summary>
        private bool TryPut(IPlayer player, int slotIdx, int maxQ, AssetLocation sound = null)
        {
            if (player.InventoryManager.ActiveHotbarSlot.TryPutInto(Api.World, inventory[slotIdx], maxQ) > 0)
            {
                Api.World.PlaySoundAt(sound ?? PlaceSound, Pos, -0.5, player);
                UpdateBlockState();
                MarkDirty();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches by item code substrings: anything containing "nativecopper" or "malachite", or
        /// containing "copper" together with "nugget" or "roasted".
        /// </summary>
        private bool IsCopperOre(ItemStack stack)
        {
            if (stack == null) return false;
            string path = stack.Collectible.Code.Path;
            return path.Contains("nativecopper") || path.Contains("malachite") || (path.Contains("nugget") && path.Contains("copper")) || (path.Contains("roasted") && path.Contains("copper"));
        }

        /// <summary>
        /// Stricter than TryRefuel: a fuel must burn at 1000 degrees or more and last longer than
        /// 20 to be loaded.
        /// </summary>
        private bool IsValidFuel(ItemStack stack)
        {
            if (stack == null) return false;
            var props = stack.Collectible.CombustibleProps;
            return props != null && props.BurnTemperature >= 1000 && props.BurnDuration > 20;
        }

        private void EmitParticles()
        {
            var pos = Pos.ToVec3d().Add(0.5, 1.1, 0.5);
            // Smoke appears every tick while the blowpipe boost is active, otherwise on a 10%
            // chance; fire particles on a 20% chance.
            if (extraOxygenRate > 0.01f || Api.World.Rand.NextDouble() < 0.1)
            {
                smoke.MinPos = pos;
                Api.World.SpawnParticles(smoke);
            }
            if (Api.World.Rand.NextDouble() < 0.2)
            {
                fire.MinPos = pos;
                Api.World.SpawnParticles(fire);
            }
        }

        /// <summary>
        /// Client only and safe to call repeatedly: it starts one looping fire sound when burning
        /// begins and stops and disposes of it when burning ends.
        /// </summary>
        private void UpdateSound()
        {
            if (Api.Side != EnumAppSide.Client) return;
            if (IsBurning && ambientSound == null)
            {
                ambientSound = ((ICoreClientAPI)Api).World.LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("game:sounds/environment/fire.ogg"),
                    ShouldLoop = true, Position = Pos.ToVec3f().Add(0.5f, 0.5f, 0.5f),
                    DisposeOnFinish = false, Volume = 0.5f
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

        private void UpdateBlockState()
        {
            if (Api.Side != EnumAppSide.Server) return;
            // Later checks override earlier ones, so the priority is done, lit, fuel, ore, flux,
            // then clay.
            string state = "clay";
            if (!FluxSlot.Empty) state = "flux";
            if (!OreSlot.Empty) state = "ore";
            if (!FuelSlot.Empty) state = "fuel";
            if (IsBurning) state = "lit";
            if (IsComplete) state = "done";

            var currentBlock = Api.World.BlockAccessor.GetBlock(Pos);
            if (currentBlock.Variant["state"] == state) return;

            AssetLocation newLoc = currentBlock.CodeWithVariant("state", state);
            Block newBlock = Api.World.GetBlock(newLoc);
            if (newBlock != null)
            {
                // ExchangeBlock swaps the variant in place, keeping this block entity; nothing
                // happens if the variant already matches or the block code is unknown.
                Api.World.BlockAccessor.ExchangeBlock(newBlock.Id, Pos);
                Block = newBlock;
            }
        }

        public float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos)
        {
            if (!IsBurning) return 0f;
            return 7f;
        }

        /// <summary>
        /// A null preview label is saved as an empty string and turned back into null on load.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            inventory.ToTreeAttributes(tree);
            tree.SetFloat("furnaceTemperature", furnaceTemperature);
            tree.SetFloat("fuelBurnTime", fuelBurnTime);
            tree.SetFloat("maxFuelBurnTime", maxFuelBurnTime);
            tree.SetFloat("smeltElapsedHours", smeltElapsedHours);
            tree.SetFloat("extraOxygenRate", extraOxygenRate);
            tree.SetBool("isComplete", IsComplete);
            tree.SetString("previewOutputLabel", previewOutputLabel ?? "");
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            inventory.FromTreeAttributes(tree);
            // The burning state from before loading lets clients toggle the sound only when it
            // actually changes; Api may still be null on the first load, hence the null check.
            bool oldBurning = IsBurning;
            furnaceTemperature = tree.GetFloat("furnaceTemperature", 20f);
            fuelBurnTime = tree.GetFloat("fuelBurnTime", 0f);
            maxFuelBurnTime = tree.GetFloat("maxFuelBurnTime", 0f);
            smeltElapsedHours = tree.GetFloat("smeltElapsedHours", 0f);
            extraOxygenRate = tree.GetFloat("extraOxygenRate", 0f);
            IsComplete = tree.GetBool("isComplete", false);
            previewOutputLabel = tree.GetString("previewOutputLabel", null);
            if (string.IsNullOrEmpty(previewOutputLabel)) previewOutputLabel = null;
            // The fuel cap is recomputed from the loaded ore count.
            UpdateFuelCap();
            if (Api?.Side == EnumAppSide.Client && oldBurning != IsBurning) UpdateSound();
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            if (IsComplete) return;

            dsc.AppendLine(Lang.Get("Temperature: {0}°C", (int)furnaceTemperature));
            if (IsBurning)
            {
                if (!string.IsNullOrEmpty(previewOutputLabel))
                    dsc.AppendLine($"Smelting into {previewOutputLabel}");

                // Progress is smelting hours over two: 1.5 hours shows 75%, capped at 100.
                float progress = Math.Min(100f, (smeltElapsedHours / SmeltHours) * 100f);
                dsc.AppendLine($"Progress: {(int)progress}%");
            }
            else
            {
                if (!OreSlot.Empty) dsc.AppendLine(Lang.Get("Ore: {0}x {1}", OreSlot.StackSize, OreSlot.Itemstack.GetName()));
                if (!OreSlot.Empty) dsc.AppendLine(Lang.Get("Fuel: {0}/{1}", FuelSlot.StackSize, RequiredFuel));
            }
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(byPlayer);
            // A completed furnace drops nothing because its inputs were already consumed.
            if (!IsComplete) inventory?.DropAll(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }

        public override void OnBlockRemoved() { ambientSound?.Dispose(); base.OnBlockRemoved(); }
        public override void OnBlockUnloaded() { ambientSound?.Dispose(); base.OnBlockUnloaded(); }
    }
}
