/*
 * Runs a stove block entity with four cooktop stations over one fuel fire. On the server, a 100 ms
 * tick measures the game time since the last tick, burns and refuels fuel, moves a shared
 * temperature toward the fuel's burn temperature, and passes that temperature to each station's
 * StovePot. In reaction mode the same tick also steps a hosted reaction vessel, whose six content
 * slots live in the stove's own inventory. Right-clicks are routed by selection box: cooktop
 * clicks place pots or pans, add a pan fill, mount a vessel or open dialogs, and body clicks open
 * the fuel dialog. Sneak-clicks remove reaction pieces one at a time. Save and sync data carries
 * fuel, temperature, cook timers and vessel state; vessel state that arrives before Initialize is
 * held until the API exists.
 */
using System;
using System.Linq;
using System.Text;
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
    /// A Stove with up to four cooktop stations. Each station holds pots
    /// (compound pot + ingredients + seared output), so several dishes
    /// cook on a single heat source.
    /// </summary>
    public class BlockEntityStove : BlockEntityOpenableContainer, IHeatSource, IGasEmitter, IApparatusDevice
    {
        /// <summary>
        /// Built in the constructor without a position; Initialize assigns Pos to it. Its
        /// SlotModified event drives cook-timer resets and resyncs.
        /// </summary>
        public InventoryStove inventory;
        /// <summary>
        /// Calendar hours at the last server tick, saved with the block so time spent unloaded is
        /// counted on the first tick after load. Zero means unset, and Initialize seeds it.
        /// </summary>
        public double lastTickTotalHours;

        /// <summary>Number of exposed cooktop stations (1–4) — set from the block "cookingStations" attribute.</summary>
        public int ExposedStations { get; private set; } = StationCount;

        /// <summary>Normalized (0..1, block-relative XZ) station centres, station 0..3.</summary>
        public (float x, float z)[] StationCenters { get; private set; } = DefaultCenters;

        /// <summary>
        /// Sizes the pot and timer arrays. OnSlotModified assumes six slot ids per station starting
        /// at id 1.
        /// </summary>
        public const int StationCount = 4;
        // Reference tops. The block shapes (and the held-fire height) are
        // measured against these.
        private static readonly (float x, float z)[] DefaultCenters =
        {
            (0.25f, 0.25f), (0.75f, 0.25f), (0.25f, 0.75f), (0.75f, 0.75f)
        };

        // 1 station → centre of the top; otherwise the four quadrant centres
        private static (float x, float z)[] ComputeStationCenters(int n)
            => n == 1 ? new[] { (0.50f, 0.50f) } : DefaultCenters;
        /// <summary>
        /// Stays null until Initialize builds it, so TickCooking, CookDurationMultiplier and
        /// SetDialogValues all check for null first.
        /// </summary>
        private StovePot[] pots;

        /// <summary>
        /// Per-station elapsed cook time. StovePot.Tick advances it by ref, OnSlotModified resets
        /// it to 0, and it is saved as cookTime0..cookTime3.
        /// </summary>
        private readonly float[] cookTimes = new float[StationCount];

        // Optional attached reaction vessel, used only while the cooktop is
        // in reaction mode.
        public BlockEntityHostedVessel hostedVessel;
        /// <summary>
        /// Vessel state read by FromTreeAttributes while Api is still null. Initialize applies it
        /// once to the newly created hosted vessel and then clears it.
        /// </summary>
        private ITreeAttribute pendingVesselTree;

        /// <summary>ApparatusDeviceRegistry code for the attached middleware vessel.</summary>
        public string DeviceCode => "reactionvessel";

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "amstove";

        /// <summary>
        /// Replaces any existing hosted vessel with a fresh one backed by the stove's six vessel
        /// content slots, so the vessel's contents are stored in this inventory. Any reaction state
        /// held by the old instance is dropped.
        /// </summary>
        void CreateHostedVessel()
        {
            // Slots 0–2 and 3–5 are later shown by the vessel dialog as two groups of three.
            ItemSlot[] contents = new ItemSlot[6];
            for (int i = 0; i < 6; i++)
                contents[i] = inventory.VesselContentSlot(i);

            hostedVessel = new BlockEntityHostedVessel();
            hostedVessel.InitializeHosted(Api, Pos, contents);
        }

        // ---- fuel: one shared heat source for every station ----

        /// <summary>The fuel slot.</summary>
        public ItemSlot FuelSlot => inventory.FuelSlot;

        /// <summary>
        /// Null when the slot or its stack is missing; IsValidFuel and the TryRefuel checks accept
        /// that null.
        /// </summary>
        public ItemStack FuelStack => FuelSlot?.Itemstack;

        /// <summary>True while the coal bed is alight and supplying heat.</summary>
        public bool IsBurning => fuelBurnTime > 0;

        /// <summary>
        /// Read from the block's "interiorFire" attribute. It selects the particle style and
        /// decides whether the fire renderer is registered.
        /// </summary>
        public bool ShowInteriorFire { get; private set; }

        /// <summary>The pot occupying station 0–3 — finished output, else the input pot.</summary>
        public ItemStack SeatedPot(int station)
        {
            // Finished output takes priority, so a station whose pot has produced output reports
            // that output.
            return inventory.OutputSlot(station).Itemstack ?? inventory.InputSlot(station).Itemstack;
        }

        public bool InReactionMode => inventory.ReactionMode;
        public bool HasVessel => inventory.HasVessel;
        /// <summary>
        /// Slot 0 of the hosted vessel's inventory; null whenever no vessel is hosted.
        /// </summary>
        public ItemStack VesselFluidStack => hostedVessel?.inventory[0]?.Itemstack;

        /// <summary>
        /// Burn temperature of the last fuel piece consumed. It is reset to 0 when fuel runs out
        /// and capped at MaxTemperature when used as the heating target.
        /// </summary>
        public int maxFuelTemperature;
        /// <summary>
        /// Remaining burn time in real seconds; IsBurning is true only while it is above zero.
        /// During a tick it can go negative before TryRefuel carries the deficit into the next
        /// piece.
        /// </summary>
        public float fuelBurnTime;
        /// <summary>
        /// Full burn time of the current piece. It is sent to the dialog alongside fuelBurnTime.
        /// </summary>
        public float maxFuelBurnTime;
        public const int MaxTemperature = 1000;
        /// <summary>
        /// Scales each fuel's BurnDuration; for example, a BurnDuration of 40 gives 40 × 2.5 = 100
        /// seconds of burning.
        /// </summary>
        public const float BurnDurationModifier = 2.5f;

        /// <summary>
        /// Code of the horizontal facing chosen when a vessel is mounted; saved and restored with
        /// the block.
        /// </summary>
        public string vesselFacing = "north";

        // ---- emitter state: stove temperature approaches the fuel target while lit ----

        /// <summary>The shared cook temperature (°C) for all four stations.</summary>
        public float furnaceTemperature = 20;

        // Temperature last sent to clients; used to limit resyncs to meaningful changes.
        float syncedTemperature = 20;

        /// <summary>
        /// Compared with IsBurning on every server tick. A change forces a full MarkDirty(true)
        /// instead of the partial resync.
        /// </summary>
        bool lastLitState;

        // ---- ambient fire sound ----
        ILoadedSound ambientSound;

        // Particle prototypes, shared by every Stove. Static so they're built
        // once per process.
        static SimpleParticleProperties smoke, fireParticles, emberParticles;

        /// <summary>
        /// Particle prototypes are built once and shared. Every emitter therefore overwrites MinPos
        /// and AddPos right before each spawn, because the previous stove's values are still set.
        /// </summary>
        static BlockEntityStove()
        {
            smoke = new SimpleParticleProperties(
                1, 1,
                ColorUtil.ToRgba(128, 110, 110, 110),
                new Vec3d(), new Vec3d(),
                new Vec3f(-0.2f, 0.3f, -0.2f),
                new Vec3f(0.2f, 0.3f, 0.2f),
                2f,
                0,
                0.5f, 1,
                EnumParticleModel.Quad
            );
            // Smoke drifts on its own velocity, fades toward transparent and grows over its
            // lifetime.
            smoke.SelfPropelled = true;
            smoke.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -255);
            smoke.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 2);

            // Flame particles for the interior-fire variant; they shrink in opacity quadratically
            // and are partly moved by wind.
            fireParticles = new SimpleParticleProperties(
                1f, 2f,
                ColorUtil.ToRgba(255, 255, 233, 83),
                new Vec3d(), new Vec3d(),
                new Vec3f(-0.1f, 0.1f, -0.1f),
                new Vec3f(0.1f, 0.4f, 0.1f),
                0.25f,
                0.0f,
                0.3f, 0.4f,
                EnumParticleModel.Quad
            );
            fireParticles.VertexFlags = 128;
            fireParticles.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16);
            fireParticles.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0.25f);
            fireParticles.WindAffectednes = 0.5f;

            // Ember cubes that fall slowly through the negative gravity factor, shrink
            // quadratically and feel less wind than the flames.
            emberParticles = new SimpleParticleProperties(
                1, 1,
                ColorUtil.ToRgba(255, 255, 145, 41),
                new Vec3d(), new Vec3d(),
                new Vec3f(-0.15f, 0.1f, -0.15f),
                new Vec3f(0.15f, 0.5f, 0.15f),
                1.5f,
                -0.1f,
                0.4f, 0.4f,
                EnumParticleModel.Cube
            );
            emberParticles.VertexFlags = 128;
            emberParticles.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -0.7f);
            emberParticles.WindAffectednes = 0.2f;
        }
        /// <summary>
        /// A single dialog reference shared by the fuel, pot and vessel dialogs. Opening one closes
        /// the dialog held here or replaces it.
        /// </summary>
        GuiDialogBlockEntity clientDialog;

        StoveContentsRenderer contentsRenderer;
        BrazierFireRenderer fireRenderer;
        /// <summary>
        /// Attribute key on the vessel item stack. Removing the vessel packs its contents and
        /// reaction state under this key, and mounting it again unpacks them.
        /// </summary>
        const string VesselContentsKey = "vesselContents";

        public BlockEntityStove()
        {
            inventory = new InventoryStove(null, null);
            inventory.SlotModified += OnSlotModified;
        }

        /// <summary>
        /// The vessel receives the stove temperature only while the pan holds sand or water; with
        /// an empty pan it is ticked at 0.
        /// </summary>
        float VesselTemperature => PanFillState != PanFill.None ? furnaceTemperature : 0;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // Deserialisation can construct the inventory before the position is known, so the
            // position is assigned here.
            inventory.pos = Pos; // in case the container was freshly constructed.

            // Stoves can expose fewer cooktops; every station's data remains
            // intact so a placed Stove can be reconfigured later.
            ExposedStations = GameMath.Clamp(Block?.Attributes?["cookingStations"].AsInt(StationCount) ?? StationCount, 1, StationCount);
            StationCenters = ComputeStationCenters(ExposedStations);
            ShowInteriorFire = Block?.Attributes?["interiorFire"].AsBool() ?? false;

            // All four pots are created whatever ExposedStations is, and TickCooking iterates over
            // all four.
            pots = new StovePot[StationCount];
            for (int s = 0; s < StationCount; s++)
                pots[s] = new StovePot(api.World, inventory, s);

            // The 100 ms tick does the simulation, and the 500 ms tick forces a periodic resync.
            RegisterGameTickListener(OnGameTick, 100);
            RegisterGameTickListener(On500msTick, 500);
            // On the server this does nothing audible, because startSound only loads a sound on
            // the client side.
            updateSoundState();

            if (api is ICoreClientAPI capi)
            {
                contentsRenderer = new StoveContentsRenderer(this, capi);
                // The same contents renderer is registered for both the opaque and the
                // order-independent transparency stages.
                capi.Event.RegisterRenderer(contentsRenderer, EnumRenderStage.Opaque, "amstove");
                capi.Event.RegisterRenderer(contentsRenderer, EnumRenderStage.OIT, "amstove");

                if (ShowInteriorFire)
                {
                    fireRenderer = new BrazierFireRenderer(this, capi);
                    capi.Event.RegisterRenderer(fireRenderer, EnumRenderStage.Opaque, "amstovefire");
                }
            }

            // After a load, a mounted vessel has its hosted object rebuilt here. Any state
            // deferred by FromTreeAttributes is then applied a single time.
            if (inventory.HasVessel && hostedVessel == null)
            {
                CreateHostedVessel();
                if (pendingVesselTree != null)
                {
                    hostedVessel.UnpackReactionState(pendingVesselTree, api.World);
                    pendingVesselTree = null;
                }
            }

            // Without this seed, the first tick would treat the entire world age as elapsed time;
            // after the one-day cap, that still means a day of burning.
            if (lastTickTotalHours == 0)
                lastTickTotalHours = api.World.Calendar.TotalHours;
        }

        /// <summary>
        /// Reacts to any inventory slot change: it resets the affected station's cook timer, drops
        /// the hosted vessel when slot 27 is emptied, and requests a partial resync.
        /// </summary>
        void OnSlotModified(int slotid)
        {
            // Slot events raised during loading, before Initialize, are ignored.
            if (Api == null)
                return;

            // A pot's contents changed — restart its cook timer.
            if (slotid >= 1)
            {
                // Six ids per station from id 1: id 7 gives (7 − 1) / 6 = 1, which is station 1.
                // Ids from 25 upward give station 4 or more and are filtered out by the next
                // check.
                int station = (slotid - 1) / 6;
                if (station >= 0 && station < StationCount)
                    cookTimes[station] = 0;
            }

            // Id 27 is treated as the vessel slot here; once it is empty, the hosted vessel object
            // is discarded.
            if (slotid == 27 && inventory.VesselSlot.Empty)
            {
                hostedVessel = null;
            }

            MarkDirty(false);
        }

        /// <summary>
        /// While fuel burns or the vessel reacts, this sends state to clients every 500 ms even if
        /// the fast tick flagged no change, so timers and bars keep moving.
        /// </summary>
        void On500msTick(float dt)
        {
            if (Api.Side != EnumAppSide.Server)
                return;

            if (IsBurning || hostedVessel?.isReacting == true)
                MarkDirty(false);
        }

        void OnGameTick(float dt)
        {
            // Clients only spawn fire particles; all simulation below runs on the server.
            if (Api.Side == EnumAppSide.Client)
            {
                if (IsBurning)
                    EmitParticles();
                return;
            }

            // ---- how much game-world time passed since the last tick ----
            double nowHours = Api.World.Calendar.TotalHours;
            // Hours × 3600 gives game seconds, and dividing by SpeedOfTime gives real seconds. For
            // example, at SpeedOfTime 60, 0.01 h is 36 game seconds, or 0.6 s.
            float realDtGT = (float)((nowHours - lastTickTotalHours) * 3600 / Api.World.Calendar.SpeedOfTime);
            lastTickTotalHours = nowHours;
            // If the calendar moved backward, the listener's own dt is used instead.
            if (realDtGT < 0) realDtGT = dt;
            // Cap to one in-game day so a long chunk-unload gap can't
            // exhaust the fuel instantly on rejoin.
            float maxRealGt = 86400 / Api.World.Calendar.SpeedOfTime;
            // At SpeedOfTime 60 the cap is 86400 / 60 = 1440 seconds.
            if (realDtGT > maxRealGt) realDtGT = maxRealGt;

            bool partialDirty = false;

            // ------------------------------------------------------------------
            // 1) Fuel burns down and refuels from the fuel slot. While it burns,
            //    the shared furnaceTemperature follows the fuel's temperature
            //    and is applied to every station's pot.
            // ------------------------------------------------------------------
            if (IsBurning)
            {
                fuelBurnTime -= realDtGT;

                // Refuels repeatedly until the remaining time is positive or the fuel slot can't
                // supply a piece. A large elapsed time can therefore consume several pieces in one
                // tick.
                while (fuelBurnTime <= 0)
                {
                    if (!TryRefuel())
                    {
                        // Zeroing both values stops the fire and drops the heating target back to
                        // 20 °C.
                        fuelBurnTime = 0;
                        maxFuelTemperature = 0;
                        updateSoundState();
                        partialDirty = true;
                        break;
                    }
                    // Each refuel consumed an item and changed burn values, so clients need an
                    // update.
                    partialDirty = true;
                }
            }

            // The target is the fuel temperature capped at 1000 °C while lit, and room temperature
            // (20 °C) once the fire is out.
            float target = IsBurning ? Math.Min(maxFuelTemperature, MaxTemperature) : 20;
            float newTemp = ChangeTemperature(furnaceTemperature, target, realDtGT);
            // A change of half a degree or less since the last sync is not sent. This keeps the
            // stove from marking itself dirty and resyncing on every 100 ms tick. The temperature
            // itself still advances on every tick.
            furnaceTemperature = newTemp;
            // The second condition makes sure the final arrival at the target is sent even when
            // the last step was 0.5° or less.
            if (Math.Abs(syncedTemperature - newTemp) > 0.5f || (newTemp == target && syncedTemperature != newTemp))
            {
                syncedTemperature = newTemp;
                partialDirty = true;
            }

            // ------------------------------------------------------------------
            // 2) Cook every occupied station against the shared temperature.
            // ------------------------------------------------------------------
            partialDirty |= TickCooking(realDtGT);

            // Reaction Vessel action replaces the cook pans in this same cooktop.
            if (inventory.ReactionMode && inventory.HasVessel)
            {
                // Keep reaction rate continuous even at large server timesteps.
                const float subStep = 0.1f;
                // Simulated time is a whole number of 0.1 s steps, with at least one. For example,
                // realDtGT 0.35 gives 3 steps, and 0.05 gives 1 step.
                int subSteps = Math.Max(1, (int)(realDtGT / subStep));
                for (int i = 0; i < subSteps; i++)
                {
                    TickApparatus(subStep);
                    // Stepping stops early once the vessel is gone or its reaction has ended.
                    if (hostedVessel == null || !hostedVessel.isReacting)
                        break;
                }
            }

            // ------------------------------------------------------------------
            // 3) Sync to clients.
            // ------------------------------------------------------------------
            if (IsBurning != lastLitState)
            {
                // Lighting or extinguishing the fire changes how the block looks, so this is a
                // full MarkDirty(true) rather than a partial sync.
                lastLitState = IsBurning;
                MarkDirty(true);
            }
            else if (partialDirty)
            {
                MarkDirty(false);
            }
        }

        /// <summary>
        /// Passes the pan-dependent stove temperature to the vessel before each of its server
        /// ticks.
        /// </summary>
        void TickApparatus(float dt)
        {
            if (hostedVessel == null)
                return;
            hostedVessel.Temperature = VesselTemperature;
            hostedVessel.ServerTick(dt);
        }

        /// <summary>
        /// Advances every station against the stove temperature.
        /// Each additional cooking station lengthens cooking by a quarter.
        /// </summary>
        /// <returns>True when something on the cooktop changed enough to send.</returns>
        bool TickCooking(float dt)
        {
            if (pots == null)
                return false;

            // A station counts toward the penalty only when its pot reports that it is cooking at
            // the current temperature.
            int cooking = 0;
            for (int s = 0; s < StationCount; s++)
                if (pots[s].IsCooking(furnaceTemperature))
                    cooking++;
            if (cooking == 0)
                return false;

            // One cooking pot gives 1.0, two give 1.25, three give 1.5 and four give 1.75.
            float panPenalty = 1f + 0.25f * (cooking - 1);

            bool changed = false;
            // Every station is ticked, not only the cooking ones; StovePot.Tick decides what to do
            // with its own pot and timer.
            for (int s = 0; s < StationCount; s++)
                changed |= pots[s].Tick(dt, furnaceTemperature, panPenalty, ref cookTimes[s]);
            return changed;
        }

        /// <summary>Read by the dialog / drawer so cook bars mirror the tick.</summary>
        public float CookDurationMultiplier
        {
            get
            {
                int cooking = 0;
                if (pots != null)
                    for (int s = 0; s < StationCount; s++)
                        if (pots[s].IsCooking(furnaceTemperature))
                            cooking++;
                // Uses the same formula as TickCooking, returning 1 when zero or one pot cooks, so
                // dialog bars match the real cook duration.
                return cooking > 1 ? 1f + 0.25f * (cooking - 1) : 1f;
            }
        }

        // ------------------------------------------------------------------
        // Fuel handling
        // ------------------------------------------------------------------

        public static bool IsValidFuel(ItemStack stack)
        {
            CombustibleProperties props = stack?.Collectible?.CombustibleProps;
            // Fuel must declare both a positive burn temperature and a positive burn duration.
            return props != null && props.BurnTemperature > 0 && props.BurnDuration > 0;
        }

        /// <summary>
        /// Consumes one fuel item and sets temperature and burn time from its combustible
        /// properties. It returns false, changing nothing, when the slot is empty or the stack is
        /// not valid fuel.
        /// </summary>
        bool TryRefuel()
        {
            if (FuelSlot.Empty) return false;

            CombustibleProperties props = FuelStack?.Collectible?.CombustibleProps;
            if (props == null || props.BurnTemperature <= 0 || props.BurnDuration <= 0) return false;

            // Exactly one item is consumed per call; OnGameTick's loop calls again if more time
            // must be covered.
            FuelSlot.TakeOut(1);
            FuelSlot.MarkDirty();
            maxFuelTemperature = props.BurnTemperature;

            float burn = props.BurnDuration * BurnDurationModifier;
            // A negative remainder is carried over: −30 s plus a 100 s piece leaves 70 s. From
            // zero or above, the new piece's time replaces the old.
            if (fuelBurnTime < 0)
            {
                fuelBurnTime += burn;
            }
            else
            {
                fuelBurnTime = burn;
            }
            // The full duration is recorded without the carry-over, so the progress bar can start
            // below full.
            maxFuelBurnTime = burn;
            return true;
        }

        /// <summary>True when something could be ignited right now.</summary>
        public bool CanIgnite()
        {
            // Ignition needs an unlit fire and valid fuel in the slot.
            return !IsBurning && IsValidFuel(FuelStack);
        }

        /// <summary>
        /// Ignite the stove from external sources (a firestarter block).
        /// Does nothing when already burning or without valid fuel.
        /// </summary>
        public bool TryIgnite()
        {
            if (!CanIgnite()) return false;
            if (!TryRefuel()) return false;

            // A full resync so clients render the lit state, followed by starting the ambient
            // sound.
            MarkDirty(true);
            updateSoundState();
            return true;
        }

        /// <summary>Moves <paramref name="fromTemp"/> toward <paramref name="toTemp"/>, faster the larger the difference.</summary>
        public float ChangeTemperature(float fromTemp, float toTemp, float dt)
        {
            float diff = Math.Abs(fromTemp - toTemp);
            dt += dt * (diff / 28f);
            if (diff < dt) return toTemp;

            float sign = fromTemp > toTemp ? -1 : 1;
            float newTemp = fromTemp + dt * sign;

            // Guards against overshooting the target in either direction.
            if (fromTemp < toTemp && newTemp > toTemp) return toTemp;
            if (fromTemp > toTemp && newTemp < toTemp) return toTemp;
            return newTemp;
        }

        // ------------------------------------------------------------------
        // Interaction
        // ------------------------------------------------------------------

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            ItemSlot activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            ItemStack held = activeSlot.Itemstack;
            // Box 0 is the body. Box numbers above ExposedStations also fall through to the body
            // handler.
            int sel = blockSel.SelectionBoxIndex;

            // Selection box 0 is the body; 1..ExposedStations are cooktop stations.
            if (sel >= 1 && sel <= ExposedStations)
                return HandleCooktopInteract(byPlayer, activeSlot, held, sel - 1);

            return HandleBodyInteract(byPlayer, activeSlot, held);
        }

        bool HandleCooktopInteract(IPlayer byPlayer, ItemSlot activeSlot, ItemStack held, int station)
        {
            // Sneak-clicks on any station only remove reaction pieces; the click is reported as
            // handled even when nothing is removed.
            bool sneaking = byPlayer.Entity.Controls.ShiftKey;

            if (sneaking)
            {
                // Reaction mode state lives on the stove. Sneaking breaks it
                // down regardless of station.
                if (inventory.ReactionMode && Api.Side == EnumAppSide.Server)
                    RemoveReactionPiece(byPlayer);
                return true;
            }

            // In Reaction Mode every cooktop station addresses the same pan:
            // it takes a fill, a single reaction vessel, and opens the
            // vessel dialog.
            if (inventory.ReactionMode)
            {
                // TryFillPan returns true for any fill-source item, even when the pan is already
                // filled, so the click stops here.
                if (TryFillPan(byPlayer, activeSlot))
                    return true;

                // Mount the reaction vessel on the pan.
                if (held?.Collectible is ApparatusReactionVessel && !inventory.HasVessel)
                {
                    // The vessel moves only on the server. The client still returns true so the
                    // click is not passed on.
                    if (Api.Side == EnumAppSide.Server &&
                        activeSlot.TryPutInto(Api.World, inventory.VesselSlot, 1) > 0)
                    {
                        // A gas consumer on any horizontal neighbour decides the facing; otherwise
                        // the player's look direction does.
                        BlockFacing vesselFacing = FindAdjacentGasConsumer(Api.World, Pos) ?? SuggestedFacingFromPlayer(byPlayer);
                        this.vesselFacing = vesselFacing.Code;
                        // Restores any contents and reaction state that were packed on the vessel
                        // item when it was last removed.
                        UnpackVesselContents(inventory.VesselSlot.Itemstack);
                        activeSlot.MarkDirty();
                        Api.World.PlaySoundAt(new AssetLocation("sounds/block/glass"), Pos, 0.4, byPlayer, true, 32);
                        MarkDirty(true);
                    }
                    return true;
                }

                // An empty hand toggles the vessel dialog on the client.
                if (held == null && inventory.HasVessel)
                {
                    if (Api.Side == EnumAppSide.Client) OpenVesselDialog();
                    return true;
                }

                return true;
            }

            // A station is free only when both its input and its output slot are empty.
            bool empty = inventory.InputSlot(station).Empty && inventory.OutputSlot(station).Empty;

            // Ceramic pan — place on this station's vacant cooktop.
            if (held?.Collectible is BlockCookingContainer && empty)
            {
                if (Api.Side == EnumAppSide.Server && activeSlot.TryPutInto(Api.World, inventory.InputSlot(station)) > 0)
                {
                    activeSlot.MarkDirty();
                    Api.World.PlaySoundAt(new AssetLocation("sounds/block/ceramicplace"), Pos, 0.45, byPlayer, true, 32);
                    MarkDirty(true);
                }
                return true;
            }

            // Cooking Pan — seat in the heat path, then add sand.
            if (held?.Collectible is ItemHeatingPan && AllStationsEmpty())
            {
                if (Api.Side == EnumAppSide.Server && activeSlot.TryPutInto(Api.World, inventory.PanSlot) > 0)
                {
                    activeSlot.MarkDirty();
                    Api.World.PlaySoundAt(new AssetLocation("sounds/block/anvil"), Pos, 0.4, byPlayer, true, 32);
                    MarkDirty(true);
                }
                return true;
            }

            // Open this station's pot dialog.
            if (!empty)
            {
                // The dialog opens from any occupied station, whatever is held.
                if (Api.Side == EnumAppSide.Client)
                    OpenPotDialog(station);
                return true;
            }

            return true;
        }

        /// <summary>
        /// A sneak-click on the body strips reaction pieces like a cooktop sneak-click. Otherwise
        /// the client opens the fuel dialog.
        /// </summary>
        bool HandleBodyInteract(IPlayer byPlayer, ItemSlot activeSlot, ItemStack held)
        {
            bool sneaking = byPlayer.Entity.Controls.ShiftKey;
            if (sneaking)
            {
                if (inventory.ReactionMode && Api.Side == EnumAppSide.Server)
                    RemoveReactionPiece(byPlayer);
                return true;
            }

            if (Api.Side == EnumAppSide.Client)
                OpenFuelDialog();

            return true;
        }

        bool AllStationsEmpty()
        {
            // Checks all four stations, including ones not exposed by this block.
            for (int s = 0; s < StationCount; s++)
                if (!inventory.InputSlot(s).Empty || !inventory.OutputSlot(s).Empty)
                    return false;
            return true;
        }

        public PanFill PanFillState
        {
            get
            {
                if (inventory.FillSlot.Empty) return PanFill.None;
                // Any fill whose item code path contains "water" counts as water; every other
                // stack counts as sand.
                return inventory.FillSlot.Itemstack.Collectible.Code.Path.Contains("water") ? PanFill.Water : PanFill.Sand;
            }
        }

        /// <summary>
        /// Returns false only when the held item is not a fill source. Every other case returns
        /// true and consumes the click, even when nothing is added.
        /// </summary>
        bool TryFillPan(IPlayer byPlayer, ItemSlot heldSlot)
        {
            if (!ItemHeatingPan.IsFillSource(heldSlot?.Itemstack)) return false;
            // Only one fill at a time; an occupied pan leaves the carried stack untouched.
            if (!inventory.FillSlot.Empty) return false;
            if (Api.Side == EnumAppSide.Server)
            {
                // The held stack is copied before TryConsumeFillSource changes the held slot, so a
                // sand fill keeps the original item's identity.
                ItemStack template = heldSlot.Itemstack.Clone();
                PanFill consumed = ItemHeatingPan.TryConsumeFillSource(heldSlot);
                if (consumed != PanFill.None)
                {
                    if (consumed == PanFill.Sand)
                    {
                        // Only a single item of the sand is stored in the pan.
                        template.StackSize = 1;
                        inventory.FillSlot.Itemstack = template;
                    }
                    else if (consumed == PanFill.Water)
                    {
                        Item water = Api.World.GetItem(new AssetLocation("game:waterportion"));
                        // A water fill stores 10 water portions. If that item can't be found, the
                        // slot stays empty but the sound and resync still happen.
                        if (water != null) inventory.FillSlot.Itemstack = new ItemStack(water, 10);
                    }
                    inventory.FillSlot.MarkDirty();
                    MarkDirty(true);
                    Api.World.PlaySoundAt(new AssetLocation(consumed == PanFill.Water ? "sounds/environment/largesplash" : "sounds/block/gravel"), Pos, 0.4, byPlayer, true, 32);
                }
            }
            return true;
        }

        /// <summary>
        /// Removes one layer per call, checked in order: first the vessel, then the fill, then the
        /// pan (only while in reaction mode). Repeated sneak-clicks take the setup apart step by
        /// step.
        /// </summary>
        void RemoveReactionPiece(IPlayer byPlayer)
        {
            if (inventory.HasVessel)
            {
                // Contents are packed onto the vessel item before it leaves the slot, so they
                // travel with the item.
                PackVesselContents(inventory.VesselSlot.Itemstack);
                ItemStack stack = inventory.VesselSlot.TakeOutWhole();
                if (!byPlayer.InventoryManager.TryGiveItemstack(stack))
                    Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 1.0, 0.5));
                inventory.VesselSlot.MarkDirty();
                MarkDirty(true);
                return;
            }
            if (!inventory.FillSlot.Empty)
            {
                ItemStack stack = inventory.FillSlot.TakeOutWhole();
                if (!byPlayer.InventoryManager.TryGiveItemstack(stack))
                    Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 1.0, 0.5));
                inventory.FillSlot.MarkDirty();
                MarkDirty(true);
                return;
            }
            if (inventory.ReactionMode)
            {
                ItemStack stack = inventory.PanSlot.TakeOutWhole();
                if (!byPlayer.InventoryManager.TryGiveItemstack(stack))
                    Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 1.0, 0.5));
                inventory.PanSlot.MarkDirty();
                MarkDirty(true);
            }
        }

        /// <summary>
        /// Copies the six vessel content slots into slot0..slot5 entries and clears those slots. It
        /// adds the hosted vessel's reaction state, discards the hosted vessel, and stores
        /// everything on the item under VesselContentsKey.
        /// </summary>
        void PackVesselContents(ItemStack vesselStack)
        {
            if (vesselStack == null) return;
            TreeAttribute attrs = new TreeAttribute();
            for (int i = 0; i < 6; i++)
            {
                ItemSlot slot = inventory.VesselContentSlot(i);
                // Empty slots are skipped, so the matching key is simply absent.
                if (slot.Itemstack != null) attrs.SetItemstack("slot" + i, slot.Itemstack.Clone());
                slot.Itemstack = null;
                slot.MarkDirty();
            }
            if (hostedVessel != null)
            {
                hostedVessel.PackReactionState(attrs);
                hostedVessel = null;
            }
            vesselStack.Attributes[VesselContentsKey] = attrs;
        }

        void UnpackVesselContents(ItemStack vesselStack)
        {
            // A genuinely new reactor must not inherit reaction state/output from
            // the previously mounted reactor when its fresh empty chambers sync.
            CreateHostedVessel();
            ITreeAttribute attrs = vesselStack?.Attributes?[VesselContentsKey] as ITreeAttribute;
            if (attrs == null) return;
            for (int i = 0; i < 6; i++)
            {
                ItemStack stack = attrs.GetItemstack("slot" + i);
                // Stacks read back from attributes must be resolved against the world before they
                // refer to real items or blocks.
                stack?.ResolveBlockOrItem(Api.World);
                inventory.VesselContentSlot(i).Itemstack = stack;
                inventory.VesselContentSlot(i).MarkDirty();
            }
            hostedVessel.UnpackReactionState(attrs, Api.World);
            // The packed data is removed after unpacking, so the item in the slot doesn't keep a
            // stale copy.
            vesselStack.Attributes.RemoveAttribute(VesselContentsKey);
        }

        /// <summary>
        /// True only in reaction mode with a mounted vessel whose own CanIgnite agrees.
        /// </summary>
        public bool CanIgniteVessel() => inventory.ReactionMode && inventory.HasVessel && hostedVessel?.CanIgnite() == true;
        public void TryIgniteVessel()
        {
            // Ignition is applied on the server only; the result reaches clients through the
            // normal sync.
            if (Api.Side != EnumAppSide.Server) return;
            hostedVessel?.TryIgnite();
        }

        /// <summary>
        /// Uses the block's held-item name, falling back to the lang key when the block is missing.
        /// </summary>
        string CookerTitle =>
            Block == null
                ? Lang.Get("industrialstory:block-stove")
                : Block.GetHeldItemName(new ItemStack(Block, 1));

        void OpenVesselDialog()
        {
            // Clicking while a dialog is open closes it instead of opening another.
            if (clientDialog != null && clientDialog.IsOpened())
            {
                clientDialog.TryClose();
                return;
            }

            // The six content slot ids are split into two groups of three for the dialog.
            int[] ids = inventory.VesselContentIds();
            clientDialog = new GuiDialogReactionVessel(
                Lang.Get("industrialstory:block-reactionvessel"),
                Inventory, Pos, (ICoreClientAPI)Api,
                hostedVessel,
                new int[] { ids[0], ids[1], ids[2] },
                new int[] { ids[3], ids[4], ids[5] });
            clientDialog.TryOpen();
        }

        void OpenFuelDialog()
        {
            if (clientDialog != null && clientDialog.IsOpened())
            {
                clientDialog.TryClose();
                return;
            }

            // Values are copied into a fresh tree that FromTreeAttributes refreshes while the
            // dialog is open.
            SyncedTreeAttribute tree = new SyncedTreeAttribute();
            SetDialogValues(tree);

            clientDialog = new GuiDialogStove(
                CookerTitle,
                Inventory, Pos, tree, (ICoreClientAPI)Api);
            clientDialog.TryOpen();
        }

        /// <summary>
        /// Unlike the fuel and vessel dialogs, this one does not toggle; it closes any open dialog
        /// and opens the station's pot dialog.
        /// </summary>
        void OpenPotDialog(int station)
        {
            if (clientDialog != null && clientDialog.IsOpened())
                clientDialog.TryClose();

            SyncedTreeAttribute tree = new SyncedTreeAttribute();
            SetDialogValues(tree);

            clientDialog = new GuiDialogStovePot(
                CookerTitle,
                Inventory, Pos, tree, station,
                InventoryStove.InputIndex(station),
                inventory.IngredientSlotIds(station),
                InventoryStove.OutputIndex(station),
                (ICoreClientAPI)Api);
            clientDialog.TryOpen();
        }

        void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetFloat("furnaceTemperature", furnaceTemperature);
            dialogTree.SetFloat("fuelBurnTime", fuelBurnTime);
            dialogTree.SetFloat("maxFuelBurnTime", maxFuelBurnTime);

            float durationMul = CookDurationMultiplier;
            for (int s = 0; s < StationCount; s++)
            {
                dialogTree.SetFloat($"cookTime{s}", cookTimes[s]);
                // The maximum includes the shared penalty; a base of 60 s with two pots cooking
                // shows 75 s.
                float maxCook = pots != null ? pots[s].BaseCookDuration * durationMul : 0;
                dialogTree.SetFloat($"maxCookTime{s}", maxCook);
                // A null output text is written as an empty string, so the key is always present.
                dialogTree.SetString($"outputText{s}", pots != null ? pots[s].GetOutputText() ?? "" : "");
            }
        }

        /// <summary>Synced cook timer of one station — read by the dialog and drawer.</summary>
        public float StationCookTime(int station) => cookTimes[station];

        // ------------------------------------------------------------------
        // IHeatSource
        // ------------------------------------------------------------------

        /// <summary>
        /// Constant heat strength while burning, none otherwise.
        /// </summary>
        public float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos)
        {
            // The strength is the same at every receiver position.
            return IsBurning ? 7 : 0;
        }

        // ------------------------------------------------------------------
        // Ambient fire sound
        // ------------------------------------------------------------------

        public void updateSoundState()
        {
            if (IsBurning) startSound();
            else stopSound();
        }

        void startSound()
        {
            if (ambientSound == null)
            {
                // Only a client creates the sound. A sound that already exists is left alone, so
                // repeated calls do not stack sounds.
                if (Api?.Side == EnumAppSide.Client)
                {
                    ambientSound = (Api as ICoreClientAPI).World.LoadSound(new SoundParams
                    {
                        Location = new AssetLocation("sounds/environment/fire.ogg"),
                        ShouldLoop = true,
                        Position = Pos.ToVec3f().Add(.5f, .25f, .5f),
                        DisposeOnFinish = false,
                        Volume = 0.3f,
                        Range = 8
                    });
                    ambientSound.Start();
                }
            }
        }

        void stopSound()
        {
            if (ambientSound != null)
            {
                ambientSound.Stop();
                // The sound is disposed and cleared, so a later startSound loads a fresh instance.
                ambientSound.Dispose();
                ambientSound = null;
            }
        }

        void EmitParticles()
        {
            // The interior-fire variant replaces the top smoke with its own flame, ember and smoke
            // mix.
            if (ShowInteriorFire) { EmitInteriorFire(); return; }

            // Next(3) > 0 returns early two times in three, so smoke appears on about a third of
            // client ticks.
            if (Api.World.Rand.Next(3) > 0) return;
            // Smoke starts at the top face, in a 0.25 × 0.25 square centred on the block.
            smoke.MinPos.Set(Pos.X + 0.5 - .125, Pos.Y + 1, Pos.Z + 0.5 - .125);
            smoke.AddPos.Set(0.25, 0, 0.25);
            Api.World.SpawnParticles(smoke);
        }

        void EmitInteriorFire()
        {
            // Burn inside the open Stove body: rising flame plus occasional embers
            // above the fire bed. The opaque base keeps these interior.
            double minX = Pos.X + 0.5 - .125, minZ = Pos.Z + 0.5 - .125, baseY = Pos.Y + 0.0625;
            fireParticles.MinPos.Set(minX, baseY, minZ);
            fireParticles.AddPos.Set(0.25, 0.0625, 0.25);
            Api.World.SpawnParticles(fireParticles);

            // Embers appear on roughly one tick in four, and the smoke below on one in two, 0.375
            // blocks up.
            if (Api.World.Rand.Next(4) == 0)
            {
                emberParticles.MinPos.Set(minX, baseY, minZ);
                emberParticles.AddPos.Set(0.25, 0.0625, 0.25);
                Api.World.SpawnParticles(emberParticles);
            }

            // Occasional smoke inside cavity instead of flooding whole room.
            if (Api.World.Rand.Next(2) == 0)
            {
                smoke.MinPos.Set(minX, Pos.Y + 0.375, minZ);
                smoke.AddPos.Set(0.25, 0, 0.25);
                Api.World.SpawnParticles(smoke);
            }
        }

        // ------------------------------------------------------------------
        // Serialisation
        // ------------------------------------------------------------------
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            vesselFacing = tree.GetString("vesselFacing", "north");
            furnaceTemperature = tree.GetFloat("furnaceTemperature", 20f);
            maxFuelTemperature = tree.GetInt("maxFuelTemperature", 0);
            fuelBurnTime = tree.GetFloat("fuelBurnTime", 0f);
            maxFuelBurnTime = tree.GetFloat("maxFuelBurnTime", 0f);
            // Restoring this lets the first tick after load count the unloaded time, which is then
            // capped at one game day.
            lastTickTotalHours = tree.GetDouble("lastTickTotalHours", 0);

            for (int s = 0; s < StationCount; s++)
                cookTimes[s] = tree.GetFloat($"cookTime{s}", 0f);

            ITreeAttribute vesselTree = tree["hostedVessel"] as ITreeAttribute;

            // When Api is null, this is a first load before Initialize, so vessel state is held in
            // pendingVesselTree.
            if (Api != null)
            {
                if (inventory.HasVessel)
                {
                    if (hostedVessel == null) CreateHostedVessel();
                    // On later syncs the existing hosted vessel is updated in place from the
                    // received state.
                    if (vesselTree != null) hostedVessel.UnpackReactionState(vesselTree, worldForResolving);
                }
                else
                {
                    hostedVessel = null;
                }
                updateSoundState();
                // An open dialog has its values refreshed from the newly synced state.
                if (clientDialog?.Attributes != null)
                    SetDialogValues(clientDialog.Attributes);
            }
            else
            {
                pendingVesselTree = vesselTree;
                // With Api still null, startSound can't load anything, but stopSound can still
                // release a sound.
                updateSoundState();
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            tree.SetString("vesselFacing", vesselFacing);
            tree.SetFloat("furnaceTemperature", furnaceTemperature);
            tree.SetInt("maxFuelTemperature", maxFuelTemperature);
            tree.SetFloat("fuelBurnTime", fuelBurnTime);
            tree.SetFloat("maxFuelBurnTime", maxFuelBurnTime);
            tree.SetDouble("lastTickTotalHours", lastTickTotalHours);

            for (int s = 0; s < StationCount; s++)
                tree.SetFloat($"cookTime{s}", cookTimes[s]);

            if (hostedVessel != null)
            {
                // The preview output is refreshed before packing, so the saved or synced state
                // includes it.
                hostedVessel.RefreshPreviewOutput();
                TreeAttribute vesselTree = new TreeAttribute();
                hostedVessel.PackReactionState(vesselTree);
                tree["hostedVessel"] = vesselTree;
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            // The temperature is shown truncated to whole degrees.
            dsc.AppendLine(Lang.Get("Temperature: {0}°C", (int)furnaceTemperature));

            if (IsBurning)
                dsc.AppendLine(Lang.Get("Burning"));
            else if (!FuelSlot.Empty)
                dsc.AppendLine(Lang.Get("Fuel: {0}x {1}", FuelSlot.StackSize, FuelStack.GetName()));

            // The count covers all four stations and is shown against StationCount, not
            // ExposedStations.
            int occupied = 0;
            for (int s = 0; s < StationCount; s++)
                if (SeatedPot(s) != null) occupied++;
            if (occupied > 0)
                dsc.AppendLine(Lang.Get("Pots: {0}/{1}", occupied, StationCount));
        }

        /// <summary>
        /// The sound, dialog and client renderers are released so they don't outlive the block.
        /// </summary>
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            stopSound();
            clientDialog?.TryClose();
            contentsRenderer?.Dispose();
            fireRenderer?.Dispose();
        }

        /// <summary>
        /// Unloading the chunk performs the same client-side cleanup as removing the block.
        /// </summary>
        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            stopSound();
            clientDialog?.TryClose();
            contentsRenderer?.Dispose();
            fireRenderer?.Dispose();
        }

        /// <summary>
        /// Returns the first horizontal direction, in BlockFacing.HORIZONTALS order, whose
        /// neighbouring block entity implements IGasConsumer, or null if there is none.
        /// </summary>
        BlockFacing FindAdjacentGasConsumer(IWorldAccessor world, BlockPos pos)
        {
            foreach (var facing in BlockFacing.HORIZONTALS)
                if (world.BlockAccessor.GetBlockEntity(pos.AddCopy(facing)) is IGasConsumer) return facing;
            return null;
        }

        BlockFacing SuggestedFacingFromPlayer(IPlayer byPlayer)
        {
            // Falls back to north when the yaw gives no horizontal facing.
            return BlockFacing.HorizontalFromYaw(byPlayer.Entity.SidedPos.Yaw) ?? BlockFacing.NORTH;
        }
    }
}
