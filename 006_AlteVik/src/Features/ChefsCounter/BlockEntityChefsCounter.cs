/*
 * Runs a kitchen counter block that combines four stations: a firepit-style burner that cooks in a
 * pot, a liquid tank, a pie-assembly slot and four mounted meal pots. Burner state lives in the
 * InventoryChefBurner (fuel, input, output and cooking slots); the other stations share one
 * six-slot auxiliary inventory addressed through the slot-index constants, saved under "chefaux".
 * The server's 100 ms tick burns fuel, heats the input and smelts, and its 500 ms tick pushes
 * changes to clients, while on the client the 100 ms tick drives the cooking sound and smoke.
 * Interaction handlers change slots on the server, and slot-modified events clear the per-station
 * mesh caches that OnTesselation draws from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlteVik.Shared.Util;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace AlteVik.Features.ChefsCounter
{
    public sealed class BlockEntityChefsCounter : BlockEntityOpenableContainer
    {
        /// <summary>
        /// Tank capacity in litres. It sizes the liquid-only slot in CreateAuxiliarySlot, caps
        /// TryPutLiquid, and is the divisor for the fill level drawn in AddLiquidMesh.
        /// </summary>
        private const float LiquidCapacityLitres = 25f;
        /// <summary>
        /// Upper limit of servings a mounted pot may hold. TryAddToMountedPot clamps every transfer
        /// to it, and GetBlockInfo shows it as the "of" value for each pot.
        /// </summary>
        private const float MountedPotCapacityServings = 16f;
        public const int MountedPotCount = 4;
        /// <summary>
        /// Factor applied to the cooking-time gain in HeatInput, but only while a cooking container
        /// sits in the input and at least one cooking slot is filled (see
        /// GetMealCookSpeedMultiplier).
        /// </summary>
        private const float MealCookSpeedMultiplier = 2f;
        /// <summary>
        /// Height, in block units (8.1 sixteenths), that the burner pot sits above the bottom of
        /// the burner box; shared by GetBurnerRenderPose and GetBurnerFirepitAnchor so the pot and
        /// the fire line up.
        /// </summary>
        private const float BurnerRenderYOffset = 8.10f / 16f;
        private const float MountedPotRenderTopBias = 0f;
        /// <summary>
        /// Auxiliary slot layout: 0 holds liquid, 1 holds the pie, 2 to 5 hold the four mounted
        /// pots, giving six slots in total (2 + MountedPotCount).
        /// </summary>
        private const int LiquidSlotIndex = 0;
        private const int PieSlotIndex = 1;
        private const int MountedPotSlotOffset = 2;
        private const int AuxiliarySlotCount = 6;
        /// <summary>
        /// Block code used to fill empty mounted-pot slots, so each pot station always has a pot
        /// stack to show and to read its meal-block attribute from.
        /// </summary>
        private const string DefaultMountedPotCode = "game:claypot-brown-fired";
        /// <summary>
        /// Offset handed to the meal mesh generator so the food sits above the pot base in a
        /// mounted pot.
        /// </summary>
        private static readonly Vec3f MountedPotFoodTranslate = new Vec3f(0f, 2.75f / 16f, 0f);
        /// <summary>
        /// Lifts the separately built lid mesh 6/16 of a block above the open pot mesh.
        /// </summary>
        private static readonly Vec3f BurnerPotLidTranslate = new Vec3f(0f, 6f / 16f, 0f);
        private static readonly AssetLocation BurnerPotOpenShape = new AssetLocation("shapes/block/clay/pot-opened-empty.json");
        private static readonly AssetLocation BurnerPotLidShape = new AssetLocation("shapes/block/clay/pot-part-lid.json");
        /// <summary>
        /// Two liquid shapes: the opaque one for liquids whose containable props say IsOpaque, the
        /// surface one for the rest; chosen in GetOrCreateLiquidMesh.
        /// </summary>
        private static readonly AssetLocation LiquidOpaqueShape = new AssetLocation("shapes/block/wood/bucket/contents.json");
        private static readonly AssetLocation LiquidSurfaceShape = new AssetLocation("shapes/block/wood/bucket/liquidcontents.json");
        private static readonly AssetLocation CookingSoundLocation = new AssetLocation("sounds/effect/cooking.ogg");
        /// <summary>
        /// Attribute names written onto a dropped cooking pot to carry the burner's cooking-slot
        /// stacks and cooking progress, and read back by TryRestorePackedBurnerInput when the pot
        /// is put back.
        /// </summary>
        private const string PackedBurnerContentsAttribute = "bnbChefsCounterPackedBurnerContents";
        private const string PackedBurnerCookingTimeAttribute = "bnbChefsCounterPackedBurnerCookingTime";
        /// <summary>
        /// One particle template shared by every counter; its MinPos is overwritten right before
        /// each spawn, so the shared state never carries a position from one block to another.
        /// </summary>
        private static readonly SimpleParticleProperties BurnerSmokeParticles = CreateBurnerSmokeParticles();

        /// <summary>
        /// Slot 0 is fuel, 1 is the burner input, 2 is the output; the extra cooking slots belong
        /// to the same inventory. It is returned by Inventory, so the base container class persists
        /// it, while the auxiliary inventory is saved by hand.
        /// </summary>
        private readonly InventoryChefBurner burnerInventory;
        private readonly InventoryGeneric auxiliaryInventory;
        /// <summary>
        /// Burn temperature of the current fuel, copied from its combustible props on ignition; the
        /// furnace temperature climbs toward it while burning.
        /// </summary>
        private int maxTemperature;
        /// <summary>
        /// Seconds of cooking gathered at or above the input's melting point; once it passes
        /// MaxCookingTime the input is smelted, and it resets to 0 whenever the input can't be
        /// heated.
        /// </summary>
        private float inputStackCookingTime;
        /// <summary>
        /// Seconds of burn left for the current fuel item; above zero means burning (IsBurning).
        /// </summary>
        private float fuelBurnTime;
        private float maxFuelBurnTime;
        /// <summary>
        /// Set by BeginIgnition; while true and not burning, the server tick lights the next fuel
        /// item. It is cleared once the burner has been out for more than two game hours.
        /// </summary>
        private bool canIgniteFuel;
        /// <summary>
        /// Game-hour timestamp of ignition or of the last burnout, used for the two-hour ignition
        /// window.
        /// </summary>
        private double extinguishedTotalHours;

        /// <summary>
        /// Client-only objects: the open firepit dialog, the looping cooking sound and the burner
        /// renderer. They stay null on the server.
        /// </summary>
        private GuiDialogBlockEntityFirepit? clientDialog;
        private ILoadedSound? burnerCookingSound;
        private ChefsCounterBurnerRenderer? burnerRenderer;
        /// <summary>
        /// Seconds of tick time gathered since the last smoke puff; reset when a puff is spawned or
        /// effects stop.
        /// </summary>
        private float burnerSmokeAccum;

        /// <summary>
        /// The inventories are built without an id or API because neither exists yet; Initialize
        /// gives them position-based ids through LateInitialize.
        /// </summary>
        public BlockEntityChefsCounter()
        {
            this.burnerInventory = new InventoryChefBurner(null, null);
            this.burnerInventory.SlotModified += this.OnBurnerSlotModified;

            // CreateAuxiliarySlot decides the slot type per index, so slot 0 becomes a liquid-only
            // slot and the rest plain survival slots.
            this.auxiliaryInventory = new InventoryGeneric(AuxiliarySlotCount, "chefaux", null, null, this.CreateAuxiliarySlot);
            this.auxiliaryInventory.SlotModified += this.OnAuxiliarySlotModified;
        }

        public override string InventoryClassName => "chefburner";

        public override InventoryBase Inventory => this.burnerInventory;

        /// <summary>
        /// Reads the marker boxes for this block's shape (liquid, pie, burner and pot boxes) that
        /// every mesh placement and effect position is measured against.
        /// </summary>
        private ChefsCounterShapeMarkers ShapeMarkers => ChefsCounterShapeMarkers.Load(this.Api, this.Block);

        /// <summary>
        /// Mesh caches, one per station, keyed by strings that encode everything the mesh depends
        /// on; slot-modified handlers clear them so the next tesselation rebuilds.
        /// </summary>
        private readonly Dictionary<string, MeshData> burnerMeshCache = new(StringComparer.Ordinal);
        private readonly Dictionary<string, MeshData> liquidMeshCache = new(StringComparer.Ordinal);
        private readonly Dictionary<string, MeshData> mountedPotMeshCache = new(StringComparer.Ordinal);
        private readonly Dictionary<string, MeshData> pieMeshCache = new(StringComparer.Ordinal);

        /// <summary>
        /// Both start at 20, the ambient value the furnace cools back to; the previous value lets
        /// the 500 ms tick detect change.
        /// </summary>
        private float prevFurnaceTemperature = 20f;
        private float furnaceTemperature = 20f;

        /// <summary>
        /// Order matters: base.Initialize sets Api and Pos first, the inventories then get ids tied
        /// to this position and resolve their stacks, the perish-speed hook is attached, and the
        /// default pots are created before the ticks start.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // The inventory's own position must be set before LateInitialize, which runs with the
            // position-based id just built.
            this.burnerInventory.pos = this.Pos;
            this.burnerInventory.LateInitialize("chefburner-" + this.Pos.X + "/" + this.Pos.Y + "/" + this.Pos.Z, api);
            this.burnerInventory.ResolveBlocksOrItems();
            InventoryLifecycleHelper.AttachTransitionSpeed(this.burnerInventory, this.Inventory_OnAcquireTransitionSpeed);

            this.auxiliaryInventory.LateInitialize("chefaux-" + this.Pos.X + "/" + this.Pos.Y + "/" + this.Pos.Z, api);
            if (this.Api != null)
            {
                this.auxiliaryInventory.ResolveBlocksOrItems();
            }
            InventoryLifecycleHelper.AttachTransitionSpeed(this.auxiliaryInventory, this.Inventory_OnAcquireTransitionSpeed);

            // Fills any empty mounted-pot slot with the default pot now that the world can resolve
            // block codes.
            this.EnsureMountedPotSlotsInitialized();

            // One 100 ms tick serves both sides: on the server it runs the burner simulation, on
            // the client only sound and smoke (see OnBurnTick).
            this.RegisterGameTickListener(this.OnBurnTick, 100);
            this.RegisterGameTickListener(this.On500msTick, 500);

            // The burner contents are drawn by a separate opaque-stage renderer rather than
            // through tesselation; Refresh lets it pick up the current slots at once.
            if (api is ICoreClientAPI capi)
            {
                this.burnerRenderer = new ChefsCounterBurnerRenderer(capi, this);
                capi.Event.RegisterRenderer(this.burnerRenderer, EnumRenderStage.Opaque, "chefcounterburner");
                this.burnerRenderer.Refresh();
            }
        }

        private bool IsBurning => this.fuelBurnTime > 0;

        /// <summary>
        /// Ignition needs a fuel stack and an unlit burner; whether the fuel can burn is checked
        /// later by CanSmelt in the tick.
        /// </summary>
        public bool CanIgnite()
        {
            return this.FuelSlot.Itemstack != null && !this.IsBurning;
        }

        /// <summary>
        /// Only arms ignition: the next server burn tick calls IgniteFuel if the fuel has a
        /// positive burn temperature. The timestamp starts the two-hour window after which the
        /// arming lapses.
        /// </summary>
        public void BeginIgnition()
        {
            this.canIgniteFuel = true;
            this.extinguishedTotalHours = this.Api.World.Calendar.TotalHours;
            this.MarkDirty(true);
        }

        /// <summary>
        /// A held cooking pot is placed first; otherwise the client toggles the firepit dialog.
        /// Every path returns true, so the click is always treated as handled.
        /// </summary>
        public bool OnBurnerInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (this.TryPlaceHeldCookingPot(byPlayer))
            {
                return true;
            }

            if (this.Api.Side == EnumAppSide.Client)
            {
                this.toggleInventoryDialogClient(byPlayer, () =>
                {
                    // The dialog's attribute tree is filled from current burner values before it
                    // opens; later changes reach it through SetBurnerDialogValues in
                    // FromTreeAttributes and OnBurnerSlotModified.
                    var tree = new SyncedTreeAttribute();
                    this.SetBurnerDialogValues(tree);
                    this.clientDialog = new GuiDialogBlockEntityFirepit(
                        Lang.Get("altevik:chefcounter-burner-title"),
                        this.burnerInventory,
                        this.Pos,
                        tree,
                        this.Api as ICoreClientAPI);
                    return this.clientDialog;
                });
            }

            return true;
        }

        /// <summary>
        /// Places one held cooking container into the empty burner input. Both input and output
        /// must be empty, so a finished meal has to be taken out first.
        /// </summary>
        private bool TryPlaceHeldCookingPot(IPlayer byPlayer)
        {
            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (heldSlot.Empty || !ChefsCounterCookingContainerUtil.CanPlaceInBurnerInput(heldSlot.Itemstack))
            {
                return false;
            }

            if (!this.InputSlot.Empty || !this.OutputSlot.Empty)
            {
                return false;
            }

            // The client returns true without changing anything, so the interaction counts as
            // handled while the server does the actual move.
            if (this.Api.Side != EnumAppSide.Server)
            {
                return true;
            }

            ItemStack? placedStack = heldSlot.TakeOut(1);
            if (placedStack == null)
            {
                return true;
            }

            this.InputSlot.Itemstack = placedStack;
            // A pot that was dropped while cooking carries packed cooking-slot contents; restoring
            // them here puts its meal back into the cooking slots.
            this.TryRestorePackedBurnerInput();
            heldSlot.MarkDirty();
            this.InputSlot.MarkDirty();
            this.MarkDirty(true);
            return true;
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            return this.OnBurnerInteract(byPlayer, blockSel);
        }

        /// <summary>
        /// Held items that flag handleLiquidContainerInteract get first go through their own
        /// held-interact handler. After that a liquid source fills the tank and a liquid sink takes
        /// from it, tried in that order.
        /// </summary>
        public bool OnLiquidInteract(IPlayer byPlayer)
        {
            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (!heldSlot.Empty)
            {
                if (heldSlot.Itemstack?.Collectible.Attributes?.IsTrue("handleLiquidContainerInteract") ?? false)
                {
                    EnumHandHandling handling = EnumHandHandling.NotHandled;
                    heldSlot.Itemstack.Collectible.OnHeldInteractStart(heldSlot, byPlayer.Entity, null, null, true, ref handling);
                    if (handling == EnumHandHandling.PreventDefault || handling == EnumHandHandling.PreventDefaultAction)
                    {
                        return true;
                    }
                }
            }

            if (heldSlot.Empty || heldSlot.Itemstack?.Collectible is not ILiquidInterface liquidInterface)
            {
                return false;
            }

            // The take-single modifier blocks filling the tank and the put-single modifier blocks
            // taking from it, so a held container that is both source and sink is steered by the
            // keys; without either key it fills the tank first and takes only if that moved
            // nothing.
            bool takeSingle = StorageInteractionUtil.IsLiquidTakeSingleModifier(byPlayer);
            bool putSingle = StorageInteractionUtil.IsLiquidPutSingleModifier(byPlayer);

            if (!takeSingle && liquidInterface is ILiquidSource liquidSource)
            {
                // A source that forbids held transfer ends the interaction at once, so the sink
                // route is not tried for it.
                if (!liquidSource.AllowHeldLiquidTransfer)
                {
                    return false;
                }

                if (this.TryPutHeldLiquidIntoTank(byPlayer, heldSlot, liquidSource, putSingle))
                {
                    return true;
                }
            }

            if (!putSingle && liquidInterface is ILiquidSink liquidSink)
            {
                if (!liquidSink.AllowHeldLiquidTransfer)
                {
                    return false;
                }

                if (this.TryFillHeldContainerFromTank(byPlayer, heldSlot, liquidSink, takeSingle))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Pie station rules: an empty slot accepts a whole pie or a new pie made from a crust; a
        /// knife or sword cycles the top crust of a raw pie or slices any other pie; another held
        /// item adds an ingredient to a raw pie; otherwise the whole pie is taken.
        /// </summary>
        public bool OnPieInteract(IPlayer byPlayer)
        {
            ItemSlot pieSlot = this.auxiliaryInventory[PieSlotIndex];
            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            if (pieSlot.Empty)
            {
                if (this.Api.Side == EnumAppSide.Server)
                {
                    if (this.TryPlaceExistingPieFrom(heldSlot) || this.TryCreatePieFrom(heldSlot))
                    {
                        this.MarkDirty(true);
                    }
                }

                return true;
            }

            if (pieSlot.Itemstack?.Block is not BlockPie pie)
            {
                return true;
            }

            // GetTool is asked with the held slot, so an empty hand gives a null tool and skips
            // the cutting branch.
            EnumTool? tool = heldSlot.Itemstack?.Collectible.GetTool(heldSlot);
            if (tool == EnumTool.Knife || tool == EnumTool.Sword)
            {
                if (pie.State == "raw")
                {
                    ItemStack[] contents = pie.GetContents(this.Api.World, pieSlot.Itemstack);
                    // Pie contents index 0 is the bottom crust, 1 to 4 are fillings and 5 is the
                    // top crust; cycling the crust pattern needs at least one filling and a top
                    // crust.
                    if (this.HasAnyPieFilling && contents[5] != null)
                    {
                        pieSlot.Itemstack = BlockPie.CycleTopCrustType(pieSlot.Itemstack);
                        pieSlot.MarkDirty();
                        this.MarkDirty(true);
                    }
                }
                else if (this.Api.Side == EnumAppSide.Server)
                {
                    // Slicing and giving happen only on the server; a slice that doesn't fit the
                    // player's inventory drops at the block centre.
                    ItemStack? givenStack = this.TakePieSlice();
                    if (givenStack != null && !byPlayer.InventoryManager.TryGiveItemstack(givenStack))
                    {
                        this.Api.World.SpawnItemEntity(givenStack, this.Pos.ToVec3d().Add(0.5, 0.5, 0.5));
                    }
                }

                return true;
            }

            if (!heldSlot.Empty && pie.State == "raw")
            {
                if (this.Api.Side == EnumAppSide.Server && this.TryAddPieIngredientFrom(heldSlot))
                {
                    // A raw pie counts as bakeable only once all four filling positions are set,
                    // so this flag is recomputed after each ingredient.
                    pieSlot.Itemstack?.Attributes.SetBool("bakeable", this.HasAllPieFilling);
                    pieSlot.MarkDirty();
                    this.MarkDirty(true);
                }

                return true;
            }

            // Reached with an empty hand, or with a non-cutting item on a pie that isn't raw: the
            // whole pie goes to the player or drops just above the counter, and the slot is
            // emptied.
            if (this.Api.Side == EnumAppSide.Server)
            {
                if (!byPlayer.InventoryManager.TryGiveItemstack(pieSlot.Itemstack))
                {
                    this.Api.World.SpawnItemEntity(pieSlot.Itemstack, this.Pos.ToVec3d().Add(0.5, 0.25, 0.5));
                }

                pieSlot.Itemstack = null;
                pieSlot.MarkDirty();
                this.MarkDirty(true);
            }

            return true;
        }

        /// <summary>
        /// Shift adds food from the held meal container to the pot (Ctrl adds all its servings,
        /// otherwise one); without Shift the pot serves into a held meal container (Ctrl serves
        /// all, otherwise one). Example: shift on a 3-serving bowl moves 1, shift+ctrl moves 3.
        /// </summary>
        public bool OnMountedPotInteract(IPlayer byPlayer, int potIndex)
        {
            if (potIndex < 0 || potIndex >= MountedPotCount)
            {
                return false;
            }

            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (heldSlot.Empty || heldSlot.Itemstack == null)
            {
                return false;
            }

            // Servings are 0 for anything that isn't a meal container, which makes the shift
            // branch return false.
            float heldServings = this.GetMealServings(heldSlot.Itemstack);
            bool wholeTransfer = byPlayer.WorldData.EntityControls.CtrlKey;
            if (byPlayer.WorldData.EntityControls.ShiftKey)
            {
                return heldServings > 0 && this.TryAddToMountedPot(byPlayer, potIndex, wholeTransfer ? heldServings : 1f, wholeTransfer);
            }

            return IsMealContainerStack(heldSlot.Itemstack) && this.TryServeMountedPotIntoHeldContainer(byPlayer, potIndex, !wholeTransfer);
        }

        /// <summary>
        /// Adds the liquid volume, pie presence, burner temperature, perish speed and each pot's
        /// servings out of the 16-serving limit to the block's info text.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            dsc.AppendLine(Lang.Get("altevik:blockinfo-chefscounter-liquid", this.GetCurrentLiquidLitres().ToString("0.##")));

            if (!this.auxiliaryInventory[PieSlotIndex].Empty)
            {
                dsc.AppendLine(Lang.Get("altevik:blockinfo-chefscounter-pie"));
            }

            dsc.AppendLine(this.IsBurning
                ? Lang.Get("altevik:blockinfo-chefscounter-burner-hot", this.furnaceTemperature.ToString("0"))
                : Lang.Get("altevik:blockinfo-chefscounter-burner-cold"));
            dsc.AppendLine(Lang.Get("Stored food perish speed: {0}x", Math.Round(ChefsCounterPerishUtil.GetTargetPerishRate(this.Api, this.Pos), 3)));

            for (int i = 0; i < MountedPotCount; i++)
            {
                float servings = this.GetMealServings(this.auxiliaryInventory[MountedPotSlotOffset + i].Itemstack);
                dsc.AppendLine(Lang.Get("altevik:blockinfo-chefscounter-pot", i + 1, servings.ToString("0.##"), MountedPotCapacityServings.ToString("0")));
            }
        }

        /// <summary>
        /// Shows the tank level against its capacity, the liquid's name and perish info, and the
        /// counter's perish speed; an empty slot reports 0 litres.
        /// </summary>
        public string GetLiquidHoverInfo(IPlayer forPlayer)
        {
            StringBuilder dsc = new StringBuilder();
            ItemSlot liquidSlot = this.auxiliaryInventory[LiquidSlotIndex];
            float liquidVolume = this.GetCurrentLiquidLitres();

            if (liquidSlot.Empty || liquidSlot.Itemstack == null)
            {
                dsc.AppendLine($"Liquid tank: 0 / {LiquidCapacityLitres:0.##} L");
                dsc.AppendLine("Empty");
                this.AppendStoredFoodPerishInfo(dsc);
                return dsc.ToString().TrimEnd();
            }

            dsc.AppendLine($"Liquid tank: {liquidVolume:0.##} / {LiquidCapacityLitres:0.##} L");
            dsc.AppendLine(liquidSlot.Itemstack.GetName());
            liquidSlot.Itemstack.Collectible.AppendPerishableInfoText(liquidSlot, dsc, this.Api.World);
            this.AppendStoredFoodPerishInfo(dsc);
            return dsc.ToString().TrimEnd();
        }

        /// <summary>
        /// The hotter of input and output is shown; below 20.5 °C it reads "Cold", so an idle
        /// burner at ambient doesn't report 20 °C. The status comes from the output first, then the
        /// input, then an empty burner.
        /// </summary>
        public string GetBurnerHoverInfo(IPlayer forPlayer)
        {
            var stringBuilder = new StringBuilder();
            var temperature = System.Math.Max(this.InputStackTemp(), this.OutputStackTemp());
            var temperatureText = temperature < 20.5f ? "Cold" : $"{System.Math.Round(temperature):0}°C";
            stringBuilder.AppendLine($"Temperature: {temperatureText}");

            if (this.OutputSlot is not null && !this.OutputSlot.Empty && this.OutputSlot.Itemstack is not null)
            {
                stringBuilder.AppendLine("Status: Cooking finished");
                this.OutputSlot.Itemstack.Collectible.GetHeldItemInfo(this.OutputSlot, stringBuilder, this.Api.World, false);
                return stringBuilder.ToString().TrimEnd();
            }

            if (this.InputSlot is not null && !this.InputSlot.Empty && this.InputSlot.Itemstack is not null)
            {
                if (ChefsCounterCookingContainerUtil.IsBurnerCookingContainer(this.InputSlot.Itemstack))
                {
                    // With a cooking container in the input, empty cooking slots mean nothing to
                    // cook; otherwise the inventory's output text, if any, describes the meal
                    // being made.
                    var pendingMealProcessing = this.burnerInventory.CookingSlots.Any(slot => !slot.Empty);
                    var outputText = this.burnerInventory.GetOutputText();
                    if (!pendingMealProcessing)
                    {
                        stringBuilder.AppendLine("Status: Awaiting meal");
                    }
                    else if (!string.IsNullOrWhiteSpace(outputText))
                    {
                        stringBuilder.AppendLine($"Status: {outputText}");
                    }
                    else
                    {
                        stringBuilder.AppendLine("Status: Cooking");
                    }
                }
                else
                {
                    stringBuilder.AppendLine("Status: Awaiting cooking pot");
                }

                this.InputSlot.Itemstack.Collectible.GetHeldItemInfo(this.InputSlot, stringBuilder, this.Api.World, false);
                return stringBuilder.ToString().TrimEnd();
            }

            stringBuilder.Append("Status: Awaiting cooking pot");
            return stringBuilder.ToString().TrimEnd();
        }

        /// <summary>
        /// For a raw pie the status follows pie assembly: no filling, partial filling (counted over
        /// positions 1 to 4), no top crust, then ready to bake.
        /// </summary>
        public string GetPieHoverInfo(IPlayer forPlayer)
        {
            StringBuilder dsc = new StringBuilder();
            ItemSlot pieSlot = this.auxiliaryInventory[PieSlotIndex];
            if (pieSlot.Empty || pieSlot.Itemstack?.Block is not BlockPie pie)
            {
                dsc.AppendLine("Pie station: empty");
                this.AppendStoredFoodPerishInfo(dsc);
                return dsc.ToString().TrimEnd();
            }

            dsc.AppendLine(pie.GetHeldItemName(pieSlot.Itemstack));
            if (pie.State == "raw")
            {
                ItemStack[] contents = pie.GetContents(this.Api.World, pieSlot.Itemstack);
                // Skip(1).Take(4) counts only the filling positions; for example bottom crust plus
                // two fillings yields "Filling 2/4".
                int fillingCount = contents.Skip(1).Take(4).Count(stack => stack != null);
                bool hasTopCrust = contents.Length > 5 && contents[5] != null;
                if (fillingCount == 0)
                {
                    dsc.AppendLine("Status: Awaiting filling");
                }
                else if (fillingCount < 4)
                {
                    dsc.AppendLine($"Status: Filling {fillingCount}/4");
                }
                else if (!hasTopCrust)
                {
                    dsc.AppendLine("Status: Awaiting top crust");
                }
                else
                {
                    dsc.AppendLine("Status: Ready to bake");
                }
            }

            pie.GetHeldItemInfo(pieSlot, dsc, this.Api.World, false);
            this.AppendStoredFoodPerishInfo(dsc);
            return dsc.ToString().TrimEnd();
        }

        /// <summary>
        /// An index outside 0 to 3 gives an empty string; a pot with no meal contents reports empty
        /// rather than its pot item.
        /// </summary>
        public string GetMountedPotHoverInfo(IPlayer forPlayer, int potIndex)
        {
            StringBuilder dsc = new StringBuilder();
            if (potIndex < 0 || potIndex >= MountedPotCount)
            {
                return string.Empty;
            }

            ItemSlot potSlot = this.auxiliaryInventory[MountedPotSlotOffset + potIndex];
            if (potSlot.Empty || potSlot.Itemstack == null || !this.HasMountedPotContents(potSlot.Itemstack))
            {
                dsc.AppendLine("Mounted pot: empty");
                this.AppendStoredFoodPerishInfo(dsc);
                return dsc.ToString().TrimEnd();
            }

            potSlot.Itemstack.Collectible.GetHeldItemInfo(potSlot, dsc, this.Api.World, false);
            this.AppendStoredFoodPerishInfo(dsc);
            return dsc.ToString().TrimEnd();
        }

        private void AppendStoredFoodPerishInfo(StringBuilder dsc)
        {
            dsc.AppendLine(Lang.Get("Stored food perish speed: {0}x", Math.Round(ChefsCounterPerishUtil.GetTargetPerishRate(this.Api, this.Pos), 3)));
        }

        /// <summary>
        /// The liquid, pie and mounted-pot meshes are baked into the chunk mesh on the client only;
        /// the burner is drawn by its own renderer instead.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            if (this.Api?.Side == EnumAppSide.Client)
            {
                this.AddLiquidMesh(mesher);
                this.AddPieMesh(mesher);
                this.AddMountedPotMeshes(mesher);
            }

            return base.OnTesselation(mesher, tessThreadTesselator);
        }

        /// <summary>
        /// Only the server spawns item entities; the client just clears its copies of both
        /// inventories.
        /// </summary>
        public override void DropContents(Vec3d atPos)
        {
            if (this.Api?.Side == EnumAppSide.Server)
            {
                this.DropBurnerContents(atPos);
                this.DropAuxiliaryContents(atPos);
            }
            else
            {
                this.burnerInventory.Clear();
                this.auxiliaryInventory.Clear();
            }
        }

        /// <summary>
        /// Drops everything on the server, stops client effects, frees the renderer, then lets each
        /// behaviour react to the break in the loop below.
        /// </summary>
        public override void OnBlockBroken(IPlayer? byPlayer = null)
        {
            if (this.Api?.Side == EnumAppSide.Server)
            {
                this.DropContents(this.Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }

            // The sound and renderer are released on every removal path (break, remove, unload) so
            // no looping sound or registered renderer outlives the block.
            this.DisposeBurnerClientEffects();
            this.burnerRenderer?.Dispose();
            this.burnerRenderer = null;

            foreach (BlockEntityBehavior behavior in this.Behaviors)
            {
                behavior.OnBlockBroken(byPlayer);
            }
        }

        public override void OnBlockRemoved()
        {
            this.DisposeBurnerClientEffects();
            this.burnerRenderer?.Dispose();
            this.burnerRenderer = null;
            base.OnBlockRemoved();
        }

        public override void OnBlockUnloaded()
        {
            this.DisposeBurnerClientEffects();
            this.burnerRenderer?.Dispose();
            this.burnerRenderer = null;
            base.OnBlockUnloaded();
        }

        /// <summary>
        /// The close packet shuts the player's burner inventory and the firepit dialog on the
        /// client; other packets fall through to the base handling.
        /// </summary>
        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            if (packetid == (int)EnumBlockEntityPacketId.Close)
            {
                (this.Api.World as IClientWorldAccessor)?.Player.InventoryManager.CloseInventory(this.burnerInventory);
                this.clientDialog?.TryClose();
                this.clientDialog?.Dispose();
                this.clientDialog = null;
                return;
            }

            base.OnReceivedServerPacket(packetid, data);
        }
        /// <summary>
        /// The base call restores the burner inventory, then the "chefaux" subtree restores the
        /// auxiliary one. Stacks are resolved and default pots refilled before the burner fields
        /// are read.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            if (tree["chefaux"] is ITreeAttribute auxiliaryTree)
            {
                this.auxiliaryInventory.FromTreeAttributes(auxiliaryTree);
            }

            if (this.Api != null)
            {
                this.auxiliaryInventory.ResolveBlocksOrItems();
            }
            this.EnsureMountedPotSlotsInitialized();

            // The furnace falls back to 20 when the key is missing, matching the field's initial
            // value; the other fields fall back to zero or false.
            this.furnaceTemperature = tree.GetFloat("chefFurnaceTemperature", 20f);
            this.maxTemperature = tree.GetInt("chefMaxTemperature");
            this.inputStackCookingTime = tree.GetFloat("chefInputCookingTime");
            this.fuelBurnTime = tree.GetFloat("chefFuelBurnTime");
            this.maxFuelBurnTime = tree.GetFloat("chefMaxFuelBurnTime");
            this.extinguishedTotalHours = tree.GetDouble("chefExtinguishedHours");
            this.canIgniteFuel = tree.GetBool("chefCanIgniteFuel");
            // Restoring after load picks up a cooking pot whose packed contents were not yet
            // unpacked into the empty cooking slots.
            this.TryRestorePackedBurnerInput();

            // On the client a sync refreshes the renderer and an open dialog, so both show the new
            // server values.
            if (this.Api?.Side == EnumAppSide.Client)
            {
                this.burnerRenderer?.Refresh();
                if (this.clientDialog != null)
                {
                    this.SetBurnerDialogValues(this.clientDialog.Attributes);
                }
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            // The auxiliary inventory is written to its own subtree under "chefaux", the key
            // FromTreeAttributes reads back.
            var auxiliaryTree = new TreeAttribute();
            this.auxiliaryInventory.ToTreeAttributes(auxiliaryTree);
            tree["chefaux"] = auxiliaryTree;

            tree.SetFloat("chefFurnaceTemperature", this.furnaceTemperature);
            tree.SetInt("chefMaxTemperature", this.maxTemperature);
            tree.SetFloat("chefInputCookingTime", this.inputStackCookingTime);
            tree.SetFloat("chefFuelBurnTime", this.fuelBurnTime);
            tree.SetFloat("chefMaxFuelBurnTime", this.maxFuelBurnTime);
            tree.SetDouble("chefExtinguishedHours", this.extinguishedTotalHours);
            tree.SetBool("chefCanIgniteFuel", this.canIgniteFuel);
        }

        /// <summary>
        /// The base class covers the burner inventory; this loop adds id-to-code mappings for every
        /// stack in the auxiliary slots, keyed by item id or block id depending on the stack's
        /// class.
        /// </summary>
        public override void OnStoreCollectibleMappings(Dictionary<int, AssetLocation> blockIdMapping, Dictionary<int, AssetLocation> itemIdMapping)
        {
            base.OnStoreCollectibleMappings(blockIdMapping, itemIdMapping);

            foreach (ItemSlot slot in this.auxiliaryInventory)
            {
                if (slot.Itemstack == null)
                {
                    continue;
                }

                if (slot.Itemstack.Class == EnumItemClass.Item)
                {
                    itemIdMapping[slot.Itemstack.Item.Id] = slot.Itemstack.Item.Code;
                }
                else
                {
                    blockIdMapping[slot.Itemstack.Block.BlockId] = slot.Itemstack.Block.Code;
                }
            }
        }

        private ItemSlot FuelSlot => this.burnerInventory[0];

        private ItemSlot InputSlot => this.burnerInventory[1];

        private ItemSlot OutputSlot => this.burnerInventory[2];

        private ItemStack InputStack => this.InputSlot.Itemstack;

        private ItemStack OutputStack => this.OutputSlot.Itemstack;

        /// <summary>
        /// Every slot in both inventories asks the shared perish helper for transition speed, so
        /// food on the counter ages at the counter's rate.
        /// </summary>
        private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType transType, ItemStack stack, float baseMul)
        {
            return ChefsCounterPerishUtil.GetTransitionSpeedMultiplier(this.Api, this.Pos, transType, stack, baseMul);
        }

        /// <summary>
        /// Slot 1 is the burner input: on the server, each change to it tries to unpack a placed
        /// pot's stored meal. Any change clears the burner mesh cache, and on the client refreshes
        /// the dialog and renderer and stops the cooking sound once effects no longer apply.
        /// </summary>
        private void OnBurnerSlotModified(int slotId)
        {
            if (this.Api?.Side == EnumAppSide.Server && slotId == 1)
            {
                this.TryRestorePackedBurnerInput();
            }

            this.burnerMeshCache.Clear();
            if (this.Api?.Side == EnumAppSide.Client)
            {
                if (this.clientDialog != null)
                {
                    this.SetBurnerDialogValues(this.clientDialog.Attributes);
                }

                this.burnerRenderer?.Refresh();
                if (!this.ShouldPlayBurnerCookingEffects())
                {
                    this.DisposeBurnerCookingSound();
                }
            }

            this.Api?.World.BlockAccessor.GetChunkAtBlockPos(this.Pos)?.MarkModified();
            // The server marks dirty with redraw so clients get the new contents; the client only
            // marks itself dirty locally.
            this.MarkDirty(this.Api?.Side == EnumAppSide.Server);
        }

        /// <summary>
        /// Fuel and output drop as they are. A cooking pot whose meal is still cooking drops as one
        /// pot with its cooking-slot stacks packed inside; otherwise the input and each
        /// cooking-slot stack drop as separate items. The inventory is then cleared.
        /// </summary>
        private void DropBurnerContents(Vec3d atPos)
        {
            this.SpawnDroppedStack(this.FuelSlot.Itemstack, atPos);
            this.SpawnDroppedStack(this.OutputSlot.Itemstack, atPos);
            bool packCookingContainer = this.ShouldPackBurnerInputContents();
            ItemStack? inputDrop = packCookingContainer
                ? this.CreatePackedBurnerInputDrop()
                : this.InputSlot.Itemstack?.Clone();
            this.SpawnDroppedStack(inputDrop, atPos);
            if (!packCookingContainer)
            {
                foreach (ItemSlot slot in this.burnerInventory.CookingSlots)
                {
                    this.SpawnDroppedStack(slot.Itemstack, atPos);
                }
            }

            this.burnerInventory.Clear();
        }

        /// <summary>
        /// The tank liquid and the pie drop as items. The mounted pot slots are emptied without
        /// spawning anything, so pots and their meals don't drop.
        /// </summary>
        private void DropAuxiliaryContents(Vec3d atPos)
        {
            this.SpawnDroppedStack(this.auxiliaryInventory[LiquidSlotIndex].Itemstack, atPos);
            this.SpawnDroppedStack(this.auxiliaryInventory[PieSlotIndex].Itemstack, atPos);
            for (int i = 0; i < MountedPotCount; i++)
            {
                this.auxiliaryInventory[MountedPotSlotOffset + i].Itemstack = null;
            }

            this.auxiliaryInventory.Clear();
        }

        /// <summary>
        /// Packing applies only while the output is empty, the input is a cooking container and at
        /// least one cooking slot is filled, meaning a meal is still being cooked.
        /// </summary>
        private bool ShouldPackBurnerInputContents()
        {
            return this.OutputSlot.Empty
                && ChefsCounterCookingContainerUtil.IsBurnerCookingContainer(this.InputSlot.Itemstack)
                && this.burnerInventory.CookingSlots.Any(slot => !slot.Empty);
        }

        /// <summary>
        /// Builds the pot to drop: a copy with any older pack attributes removed, then each filled
        /// cooking slot stored under its index as a string key. Cooking time is stored only when
        /// something was packed, so an empty pot carries neither attribute.
        /// </summary>
        private ItemStack? CreatePackedBurnerInputDrop()
        {
            ItemStack? burnerInput = this.InputSlot.Itemstack;
            if (burnerInput == null)
            {
                return null;
            }

            ItemStack drop = burnerInput.Clone();
            drop.Attributes.RemoveAttribute(PackedBurnerContentsAttribute);
            drop.Attributes.RemoveAttribute(PackedBurnerCookingTimeAttribute);

            var packedContents = new TreeAttribute();
            for (int i = 0; i < this.burnerInventory.CookingSlots.Length; i++)
            {
                ItemStack? stack = this.burnerInventory.CookingSlots[i].Itemstack;
                if (stack != null)
                {
                    packedContents[i.ToString()] = new ItemstackAttribute(stack.Clone());
                }
            }

            if (packedContents.Count > 0)
            {
                drop.Attributes[PackedBurnerContentsAttribute] = packedContents;
                drop.Attributes.SetFloat(PackedBurnerCookingTimeAttribute, this.inputStackCookingTime);
            }

            return drop;
        }

        /// <summary>
        /// Unpacks only into a cooking container and only when every cooking slot is empty, so
        /// existing ingredients are never overwritten. Keys that don't parse or fall outside the
        /// slot range are skipped. Both attributes are removed afterwards, so unpacking happens
        /// once.
        /// </summary>
        private void TryRestorePackedBurnerInput()
        {
            ItemStack? burnerInput = this.InputSlot.Itemstack;
            if (burnerInput == null || !ChefsCounterCookingContainerUtil.IsBurnerCookingContainer(burnerInput))
            {
                return;
            }

            ITreeAttribute? packedContents = burnerInput.Attributes.GetTreeAttribute(PackedBurnerContentsAttribute);
            if (packedContents == null || this.burnerInventory.CookingSlots.Any(slot => !slot.Empty))
            {
                return;
            }

            foreach (ItemSlot slot in this.burnerInventory.CookingSlots)
            {
                slot.Itemstack = null;
            }

            foreach (KeyValuePair<string, IAttribute> pair in packedContents)
            {
                if (int.TryParse(pair.Key, out int slotIndex)
                    && slotIndex >= 0
                    && slotIndex < this.burnerInventory.CookingSlots.Length)
                {
                    // Each restored stack is a copy resolved against the current world before it
                    // is put into its slot.
                    ItemStack? stack = (pair.Value as ItemstackAttribute)?.value?.Clone();
                    stack?.ResolveBlockOrItem(this.Api.World);
                    this.burnerInventory.CookingSlots[slotIndex].Itemstack = stack;
                }
            }

            // The stored progress replaces the current cooking time, so a pot picked up halfway
            // through keeps its progress when put back.
            if (burnerInput.Attributes.HasAttribute(PackedBurnerCookingTimeAttribute))
            {
                this.inputStackCookingTime = burnerInput.Attributes.GetFloat(PackedBurnerCookingTimeAttribute);
                burnerInput.Attributes.RemoveAttribute(PackedBurnerCookingTimeAttribute);
            }

            burnerInput.Attributes.RemoveAttribute(PackedBurnerContentsAttribute);
        }

        /// <summary>
        /// Spawns a copy of the stack, so clearing the slot afterwards can't touch the spawned
        /// entity's stack; a null stack is skipped.
        /// </summary>
        private void SpawnDroppedStack(ItemStack? stack, Vec3d atPos)
        {
            if (stack == null)
            {
                return;
            }

            this.Api.World.SpawnItemEntity(stack.Clone(), atPos);
        }

        /// <summary>
        /// Clears just the cache of the station whose slot changed: 0 liquid, 1 pie, 2 to 5 pots.
        /// The chunk is then flagged so the counter is tesselated again.
        /// </summary>
        private void OnAuxiliarySlotModified(int slotId)
        {
            if (slotId == LiquidSlotIndex)
            {
                this.liquidMeshCache.Clear();
            }

            if (slotId == PieSlotIndex)
            {
                this.pieMeshCache.Clear();
            }

            if (slotId >= MountedPotSlotOffset && slotId < AuxiliarySlotCount)
            {
                this.mountedPotMeshCache.Clear();
            }

            this.Api?.World.BlockAccessor.GetChunkAtBlockPos(this.Pos)?.MarkModified();
            this.MarkDirty(this.Api?.Side == EnumAppSide.Server);
        }

        /// <summary>
        /// Slot 0 only accepts liquids, up to 25 litres; every other auxiliary slot is a normal
        /// survival slot.
        /// </summary>
        private ItemSlot CreateAuxiliarySlot(int slotId, InventoryGeneric inventory)
        {
            if (slotId == LiquidSlotIndex)
            {
                return new ItemSlotLiquidOnly(inventory, LiquidCapacityLitres);
            }

            return new ItemSlotSurvival(inventory);
        }

        /// <summary>
        /// Does nothing until a world exists; after that each empty pot slot receives the default
        /// pot, if that block code resolves.
        /// </summary>
        private void EnsureMountedPotSlotsInitialized()
        {
            if (this.Api?.World == null)
            {
                return;
            }

            for (int i = 0; i < MountedPotCount; i++)
            {
                ItemSlot slot = this.auxiliaryInventory[MountedPotSlotOffset + i];
                if (slot.Empty)
                {
                    slot.Itemstack = this.CreateDefaultMountedPotStack();
                }
            }
        }

        /// <summary>
        /// Returns null when the default pot code doesn't resolve, leaving the slot empty.
        /// </summary>
        private ItemStack? CreateDefaultMountedPotStack()
        {
            Block? potBlock = this.Api?.World.GetBlock(new AssetLocation(DefaultMountedPotCode));
            return potBlock == null ? null : new ItemStack(potBlock, 1);
        }

        /// <summary>
        /// Starts a raw pie from a held crust ingredient. It needs at least two crust items, takes
        /// exactly two as the bottom crust, and sets the pie to full size (4) and not bakeable.
        /// </summary>
        private bool TryCreatePieFrom(ItemSlot sourceSlot)
        {
            InPieProperties? pieProperties = sourceSlot.Itemstack?.ItemAttributes?["inPieProperties"].AsObject<InPieProperties>(null, sourceSlot.Itemstack.Collectible.Code.Domain);
            if (pieProperties == null || pieProperties.PartType != EnumPiePartType.Crust || sourceSlot.StackSize < 2)
            {
                return false;
            }

            Block pieBlock = this.Api.World.GetBlock(new AssetLocation("game:pie-raw"));
            if (pieBlock == null)
            {
                return false;
            }

            ItemStack crustStack = sourceSlot.TakeOut(2);
            ItemStack pieStack = new ItemStack(pieBlock);
            (pieBlock as BlockPie)?.SetContents(pieStack, new ItemStack[] { crustStack, null, null, null, null, null });
            pieStack.Attributes.SetInt("pieSize", 4);
            pieStack.Attributes.SetBool("bakeable", false);
            this.auxiliaryInventory[PieSlotIndex].Itemstack = pieStack;
            sourceSlot.MarkDirty();
            return true;
        }

        /// <summary>
        /// Moves one held pie block into the empty pie slot; anything that isn't a pie leaves the
        /// slot untouched.
        /// </summary>
        private bool TryPlaceExistingPieFrom(ItemSlot sourceSlot)
        {
            if (sourceSlot.Empty || sourceSlot.Itemstack?.Block is not BlockPie)
            {
                return false;
            }

            ItemStack pieStack = sourceSlot.TakeOut(1);
            if (pieStack == null)
            {
                return false;
            }

            this.auxiliaryInventory[PieSlotIndex].Itemstack = pieStack;
            sourceSlot.MarkDirty();
            this.auxiliaryInventory[PieSlotIndex].MarkDirty();
            return true;
        }

        /// <summary>
        /// Each addition takes two items. With all four fillings set, only a crust is accepted: the
        /// first adds the top crust, later ones cycle its pattern. Otherwise only fillings are
        /// accepted; the first goes to position 1, and later ones must match, share a food category
        /// or share mixing codes with the existing fillings.
        /// </summary>
        private bool TryAddPieIngredientFrom(ItemSlot slot)
        {
            ItemSlot pieSlot = this.auxiliaryInventory[PieSlotIndex];
            if (pieSlot.Itemstack?.Block is not BlockPie pie)
            {
                return false;
            }

            ICoreClientAPI? capi = this.Api as ICoreClientAPI;
            InPieProperties? pieProperties = slot.Itemstack?.ItemAttributes?["inPieProperties"].AsObject<InPieProperties>(null, slot.Itemstack.Collectible.Code.Domain);
            if (pieProperties == null)
            {
                capi?.TriggerIngameError(this, "notpieable", Lang.Get("This item can not be added to pies"));
                return false;
            }

            if (slot.StackSize < 2)
            {
                capi?.TriggerIngameError(this, "notpieable", Lang.Get("Need at least 2 items each"));
                return false;
            }

            ItemStack[] contents = pie.GetContents(this.Api.World, pieSlot.Itemstack);
            // Fillings occupy positions 1 to 4 of the contents array; these flags drive which
            // branch below applies.
            bool hasAllFilling = contents[1] != null && contents[2] != null && contents[3] != null && contents[4] != null;
            bool hasAnyFilling = contents[1] != null || contents[2] != null || contents[3] != null || contents[4] != null;

            if (hasAllFilling)
            {
                if (pieProperties.PartType == EnumPiePartType.Crust)
                {
                    if (contents[5] == null)
                    {
                        contents[5] = slot.TakeOut(2);
                        pie.SetContents(pieSlot.Itemstack, contents);
                        pieSlot.Itemstack.Attributes.SetString("topCrustType", "full");
                    }
                    else
                    {
                        pieSlot.Itemstack = BlockPie.CycleTopCrustType(pieSlot.Itemstack);
                    }

                    slot.MarkDirty();
                    return true;
                }

                capi?.TriggerIngameError(this, "piefullfilling", Lang.Get("Can't add more filling - already completely filled pie"));
                return false;
            }

            if (pieProperties.PartType != EnumPiePartType.Filling)
            {
                capi?.TriggerIngameError(this, "pieneedsfilling", Lang.Get("Need to add a filling next"));
                return false;
            }

            if (!hasAnyFilling)
            {
                contents[1] = slot.TakeOut(2);
                pie.SetContents(pieSlot.Itemstack, contents);
                slot.MarkDirty();
                return true;
            }

            // Food categories and pie properties are gathered for every content position, so the
            // loop below can compare by index.
            EnumFoodCategory[] foodCategories = contents.Select(BlockPie.FillingFoodCategory).ToArray();
            InPieProperties?[] pieProps = contents
                .Select(stack => stack?.ItemAttributes?["inPieProperties"].AsObject<InPieProperties>(null, stack.Collectible.Code.Domain))
                .ToArray();

            ItemStack fillingStack = slot.Itemstack;
            EnumFoodCategory category = BlockPie.FillingFoodCategory(fillingStack);
            bool allowedNow = true;
            bool allowedPrevious = true;
            bool allowedMixing = true;
            IEnumerable<string> mixingCodes = pieProperties.MixingCodes;

            // Walks positions 1 to 4 as a chain: the new item is compared with position 1, then
            // each filling with the next. allowedNow needs equal stacks, allowedPrevious equal
            // food categories, allowedMixing no filling that forbids mixing, and mixingCodes keeps
            // only codes every filling shares. The loop stops early once all three paths fail.
            for (int i = 1; (allowedNow || allowedPrevious || mixingCodes.Any()) && i < contents.Length - 1; ++i)
            {
                if (fillingStack != null)
                {
                    allowedNow &= contents[i] == null || fillingStack.Equals(this.Api.World, contents[i], GlobalConstants.IgnoredStackAttributes);
                    allowedPrevious &= contents[i] == null || foodCategories[i] == category;
                    allowedMixing &= pieProps[i]?.AllowMixing ?? true;
                    mixingCodes = pieProps[i]?.MixingCodes?.Intersect(mixingCodes).ToArray() ?? mixingCodes;
                    // Moving fillingStack forward makes the next pass compare neighbouring
                    // fillings; once it reaches an empty position it turns null and later
                    // positions are skipped.
                    fillingStack = contents[i];
                    category = foodCategories[i];
                }
            }

            // The next free filling position, assuming fillings are added in order: position 2
            // free gives 2; 2 set and 3 free gives 3; both set gives 4. For example fillings at 1
            // and 2 put the new one at 3.
            int insertIndex = 2 + (contents[2] != null ? 1 + (contents[3] != null ? 1 : 0) : 0);

            if (allowedNow || allowedPrevious || mixingCodes.Any())
            {
                // A different ingredient passes only when mixing is allowed; an identical one goes
                // in regardless of the mixing flag.
                if (!allowedNow && !allowedMixing)
                {
                    capi?.TriggerIngameError(this, "piefullfilling", Lang.Get("piemaking-mixingnotallowed"));
                    return false;
                }

                contents[insertIndex] = slot.TakeOut(2);
                pie.SetContents(pieSlot.Itemstack, contents);
                slot.MarkDirty();
                return true;
            }

            capi?.TriggerIngameError(this, "piefullfilling", Lang.Get("piemaking-unabletomixingredient"));
            return false;
        }

        /// <summary>
        /// Hands out a copy of the pie stack as a slice. With more than one slice left, the slot's
        /// size drops by one and any stored servings by 0.25, e.g. size 4 with 1 serving becomes
        /// size 3 with 0.75, and the slice gets size 1 and 0.25 servings. The last slice takes the
        /// whole stack and empties the slot.
        /// </summary>
        private ItemStack? TakePieSlice()
        {
            ItemSlot pieSlot = this.auxiliaryInventory[PieSlotIndex];
            ItemStack? givenStack = pieSlot.Itemstack?.Clone();
            if (givenStack == null)
            {
                return null;
            }

            int pieSize = pieSlot.Itemstack.Attributes.GetInt("pieSize");
            float quantityServings = pieSlot.Itemstack.Attributes.GetFloat("quantityServings");
            if (pieSize <= 1)
            {
                if (!givenStack.Attributes.HasAttribute("quantityServings"))
                {
                    // The last slice keeps its stored servings; 0.25 is written only when none are
                    // stored.
                    givenStack.Attributes.SetFloat("quantityServings", 0.25f);
                }

                pieSlot.Itemstack = null;
            }
            else
            {
                pieSlot.Itemstack.Attributes.SetInt("pieSize", pieSize - 1);
                if (pieSlot.Itemstack.Attributes.HasAttribute("quantityServings"))
                {
                    pieSlot.Itemstack.Attributes.SetFloat("quantityServings", quantityServings - 0.25f);
                }

                givenStack.Attributes.SetInt("pieSize", 1);
                givenStack.Attributes.SetFloat("quantityServings", 0.25f);
            }

            // A slice is never bakeable, whatever the pie carried.
            givenStack.Attributes.SetBool("bakeable", false);
            pieSlot.MarkDirty();
            return givenStack;
        }

        /// <summary>
        /// True once any filling position (1 to 4) is set; false for an empty slot or a non-pie
        /// stack.
        /// </summary>
        private bool HasAnyPieFilling
        {
            get
            {
                ItemSlot pieSlot = this.auxiliaryInventory[PieSlotIndex];
                if (pieSlot.Itemstack?.Block is not BlockPie pie)
                {
                    return false;
                }

                ItemStack[] contents = pie.GetContents(this.Api.World, pieSlot.Itemstack);
                return contents[1] != null || contents[2] != null || contents[3] != null || contents[4] != null;
            }
        }

        /// <summary>
        /// True only when all four filling positions are set; it sets the "bakeable" flag after
        /// each ingredient.
        /// </summary>
        private bool HasAllPieFilling
        {
            get
            {
                ItemSlot pieSlot = this.auxiliaryInventory[PieSlotIndex];
                if (pieSlot.Itemstack?.Block is not BlockPie pie)
                {
                    return false;
                }

                ItemStack[] contents = pie.GetContents(this.Api.World, pieSlot.Itemstack);
                return contents[1] != null && contents[2] != null && contents[3] != null && contents[4] != null;
            }
        }

        /// <summary>
        /// Draws the liquid with its top at the fill height. The mesh is scaled to 98% of the box
        /// footprint, centred, and shifted down by its MaxY, so its surface sits at Y1 + height ×
        /// fill. Example: box Y from 0.1 to 0.5 holding 12.5 of 25 litres puts the surface at 0.3.
        /// </summary>
        private void AddLiquidMesh(ITerrainMeshPool mesher)
        {
            ItemSlot liquidSlot = this.auxiliaryInventory[LiquidSlotIndex];
            if (liquidSlot.Empty || liquidSlot.Itemstack == null)
            {
                return;
            }

            Cuboidf box = this.ShapeMarkers.LiquidBox;
            // Clamped to 0..1, so an overfull or odd stack never draws above the box; zero volume
            // draws nothing.
            float fillProportion = GameMath.Clamp(this.GetCurrentLiquidLitres() / LiquidCapacityLitres, 0f, 1f);
            if (fillProportion <= 0f)
            {
                return;
            }

            MeshData liquidMesh = this.GetOrCreateLiquidMesh(liquidSlot);
            if (liquidMesh.VerticesCount <= 0)
            {
                return;
            }

            DisplayMeshBounds bounds = DisplayMeshLayout.Measure(liquidMesh);
            float scale = GetLiquidBaseScale(bounds, box);

            float centerX = (box.X1 + box.X2) / 2f;
            float centerZ = (box.Z1 + box.Z2) / 2f;
            float y = box.Y1 + ((box.Y2 - box.Y1) * fillProportion);

            // Transform order: move to the block centre, rotate by the block's facing, move to the
            // box centre at the fill height, scale, then shift the mesh so its centre and top land
            // on that point.
            float[] render = new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(BlockBoxUtil.GetFacingYRotationDeg(this.Block))
                .Translate(centerX - 0.5f, y, centerZ - 0.5f)
                .Scale(scale, scale, scale)
                .Translate(-bounds.CenterX, -bounds.MaxY, -bounds.CenterZ)
                .Values;

            mesher.AddMeshData(liquidMesh, render);
        }

        /// <summary>
        /// The output slot wins over the input, so a finished meal is drawn in place of the pot it
        /// came from; null when both are empty.
        /// </summary>
        internal ItemSlot? GetBurnerRenderSlot()
        {
            if (this.OutputSlot != null && !this.OutputSlot.Empty && this.OutputSlot.Itemstack != null)
            {
                return this.OutputSlot;
            }

            if (this.InputSlot != null && !this.InputSlot.Empty && this.InputSlot.Itemstack != null)
            {
                return this.InputSlot;
            }

            return null;
        }

        internal ItemSlot? GetBurnerInputSlot()
        {
            return this.InputSlot.Itemstack != null ? this.InputSlot : null;
        }

        /// <summary>
        /// Builds the burner mesh once per cache key. A pot in the input with no output uses the
        /// cooked-variant block's open pot shape; otherwise the item's contained-mesh source, then
        /// its default block mesh or item tesselation is used. Without a client API an empty mesh
        /// is cached.
        /// </summary>
        internal MeshData GetOrCreateBurnerMesh(ItemSlot slot)
        {
            string cacheKey = this.GetBurnerMeshCacheKey(slot);
            if (this.burnerMeshCache.TryGetValue(cacheKey, out MeshData cached))
            {
                return cached;
            }

            ICoreClientAPI? capi = this.Api as ICoreClientAPI;
            ItemStack? stack = slot.Itemstack;
            if (capi == null || stack?.Collectible == null)
            {
                MeshData empty = new MeshData(4, 6);
                this.burnerMeshCache[cacheKey] = empty;
                return empty;
            }

            // If the cooked variant or its shape can't be made, this falls through to the generic
            // mesh path below.
            if (this.ShouldRenderBurnerClosed(slot) && this.TryGenOpenBurnerPotMesh(capi, stack, out MeshData openPotMesh))
            {
                this.ApplyBurnerDefaultTransforms(slot, openPotMesh);
                this.burnerMeshCache[cacheKey] = openPotMesh;
                return openPotMesh;
            }

            MeshData? mesh = stack.Collectible.GetCollectibleInterface<IContainedMeshSource>()?.GenMesh(slot, capi.BlockTextureAtlas, this.Pos);
            if (mesh == null)
            {
                if (stack.Class == EnumItemClass.Block)
                {
                    mesh = capi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();
                }
                else
                {
                    capi.Tesselator.TesselateItem(stack.Item, out mesh);
                }
            }

            this.ApplyBurnerDefaultTransforms(slot, mesh);
            this.burnerMeshCache[cacheKey] = mesh;
            return mesh;
        }

        /// <summary>
        /// Tesselates the liquid shape with the liquid's own texture and glow, then tints it by the
        /// climate colour map when one is set. Any failure is logged and an empty mesh is cached,
        /// so the same failure isn't retried until the liquid slot changes.
        /// </summary>
        private MeshData GetOrCreateLiquidMesh(ItemSlot slot)
        {
            string cacheKey = this.GetLiquidMeshCacheKey(slot);
            if (this.liquidMeshCache.TryGetValue(cacheKey, out MeshData cached))
            {
                return cached;
            }

            ICoreClientAPI? capi = this.Api as ICoreClientAPI;
            ItemStack? stack = slot.Itemstack;
            var mesh = new MeshData(4, 6);
            if (capi == null || stack == null)
            {
                this.liquidMeshCache[cacheKey] = mesh;
                return mesh;
            }

            // Stacks without water-tight containable props, or whose shape fails to load, cache an
            // empty mesh; AddLiquidMesh then skips drawing because it has no vertices.
            WaterTightContainableProps? props = BlockLiquidContainerBase.GetContainableProps(stack);
            if (props == null)
            {
                this.liquidMeshCache[cacheKey] = mesh;
                return mesh;
            }

            Shape? shape = Shape.TryGet(capi, (props.IsOpaque ? LiquidOpaqueShape : LiquidSurfaceShape).WithPathPrefixOnce("shapes/"));
            if (shape == null)
            {
                this.liquidMeshCache[cacheKey] = mesh;
                return mesh;
            }

            try
            {
                var contentSource = new ContainerTextureSource(capi, stack, props.Texture);
                capi.Tesselator.TesselateShape("chefcounter-liquid", shape, out mesh, contentSource, null, (int)props.GlowLevel);
                if (props.ClimateColorMap != null)
                {
                    // Each colour byte is scaled by the matching colour-map channel: for example a
                    // byte of 200 with a channel value of 128 becomes 200 × 128 / 255 = 100.
                    byte[] rgba = capi.World.ApplyColorMapOnRgba(props.ClimateColorMap, null, -1, this.Pos.X, this.Pos.Y, this.Pos.Z, false).ToBGRABytes();
                    for (int i = 0; i < mesh.Rgba.Length; i++)
                    {
                        mesh.Rgba[i] = (byte)(mesh.Rgba[i] * rgba[i % 4] / 255);
                    }
                }

                // Bit 12 is cleared on every vertex flag after tesselation, for all liquids alike.
                for (int i = 0; i < mesh.FlagsCount; i++)
                {
                    mesh.Flags[i] &= ~(1 << 12);
                }
            }
            catch (Exception ex)
            {
                this.Api?.World.Logger.Warning("Chef counter liquid mesh failed for {0}: {1}", stack.Collectible.Code, ex.Message);
                mesh = new MeshData(4, 6);
            }

            this.liquidMeshCache[cacheKey] = mesh;
            return mesh;
        }

        /// <summary>
        /// The key includes the mesh identity, the open/closed state and the transform, so moving
        /// the pot from input to output or changing its transform builds a new mesh.
        /// </summary>
        private string GetBurnerMeshCacheKey(ItemSlot slot)
        {
            ItemStack? stack = slot.Itemstack;
            string identity = stack?.Collectible?.GetCollectibleInterface<IContainedMeshSource>()?.GetMeshCacheKey(slot)
                ?? stack?.Collectible?.Code?.ToString()
                ?? "burner-empty";
            bool closed = this.ShouldRenderBurnerClosed(slot);
            return $"chefscounter:burner:{identity}:{(closed ? "closed" : "open")}:{this.GetBurnerTransformCacheTag(slot)}";
        }

        private string GetLiquidMeshCacheKey(ItemSlot slot)
        {
            ItemStack? stack = slot.Itemstack;
            WaterTightContainableProps? props = stack == null ? null : BlockLiquidContainerBase.GetContainableProps(stack);
            // Every containable property that shapes the liquid mesh (texture, opacity, glow,
            // colour map) is part of the key; invariant formatting keeps keys stable across
            // locales.
            return FormattableString.Invariant($"chefscounter:liquid:{stack?.Collectible?.Code}:{props?.Texture}:{props?.IsOpaque}:{props?.GlowLevel}:{props?.ClimateColorMap}");
        }

        /// <summary>
        /// Bakes translation and rotation into the mesh with scale forced to 1; the X scale is
        /// applied later as a uniform factor in GetBurnerRenderPose. The original scale is restored
        /// so the transform object is unchanged afterwards.
        /// </summary>
        internal void ApplyBurnerDefaultTransforms(ItemSlot slot, MeshData mesh)
        {
            ModelTransform? transform = this.GetBurnerTransform(slot);
            if (transform == null)
            {
                return;
            }

            transform.EnsureDefaultValues();
            FastVec3f scale = transform.ScaleXYZ.Clone();
            transform.ScaleXYZ.Set(1f, 1f, 1f);
            mesh.ModelTransform(transform);
            transform.ScaleXYZ = scale;
        }

        /// <summary>
        /// Looks up a transform in a fixed order: counter-specific burner key, firepit transform,
        /// display transform; stack item attributes are checked before collectible attributes at
        /// each level. Null if none is set.
        /// </summary>
        private ModelTransform? GetBurnerTransform(ItemSlot slot)
        {
            ItemStack? stack = slot.Itemstack;
            if (stack == null)
            {
                return null;
            }

            return stack.ItemAttributes?["onChefsCounterBurnerTransform"].AsObject<ModelTransform>(null)
                ?? stack.Collectible.Attributes?["onChefsCounterBurnerTransform"].AsObject<ModelTransform>(null)
                ?? stack.ItemAttributes?["inFirePitProps"]["transform"].AsObject<ModelTransform>(null)
                ?? stack.Collectible.Attributes?["inFirePitProps"]["transform"].AsObject<ModelTransform>(null)
                ?? stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>(null)
                ?? stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>(null);
        }

        /// <summary>
        /// A pot counts as cooking (and gets the open pot plus lid) only in the input while the
        /// output is empty.
        /// </summary>
        private bool ShouldRenderBurnerClosed(ItemSlot slot)
        {
            return slot == this.InputSlot
                && this.OutputSlot.Empty
                && ChefsCounterCookingContainerUtil.IsBurnerCookingContainer(slot.Itemstack);
        }

        /// <summary>
        /// Builds the open pot body from the cooked variant of the held pot ("type" swapped to
        /// "cooked"); fails when that variant doesn't exist, the shape is missing or the mesh is
        /// empty.
        /// </summary>
        private bool TryGenOpenBurnerPotMesh(ICoreClientAPI capi, ItemStack stack, out MeshData mesh)
        {
            mesh = new MeshData(4, 6);
            if (capi.World.GetBlock(stack.Collectible.CodeWithVariant("type", "cooked")) is not BlockCookedContainer cookedContainer)
            {
                return false;
            }

            Shape? shape = Shape.TryGet(capi, BurnerPotOpenShape);
            if (shape == null)
            {
                return false;
            }

            capi.Tesselator.TesselateShape(cookedContainer, shape, out MeshData potMesh);
            if (potMesh.VerticesCount <= 0)
            {
                return false;
            }

            mesh = potMesh;
            return true;
        }

        /// <summary>
        /// Builds the lid from the same cooked variant, applies the burner transform and raises it
        /// by the lid offset so it sits on the open pot body.
        /// </summary>
        internal bool TryGenBurnerLidMesh(ICoreClientAPI capi, ItemSlot slot, out MeshData mesh)
        {
            mesh = new MeshData(4, 6);
            ItemStack? stack = slot.Itemstack;
            if (stack == null)
            {
                return false;
            }

            if (capi.World.GetBlock(stack.Collectible.CodeWithVariant("type", "cooked")) is not BlockCookedContainer cookedContainer)
            {
                return false;
            }

            Shape? shape = Shape.TryGet(capi, BurnerPotLidShape);
            if (shape == null)
            {
                return false;
            }

            capi.Tesselator.TesselateShape(cookedContainer, shape, out mesh);
            if (mesh.VerticesCount <= 0)
            {
                return false;
            }

            this.ApplyBurnerDefaultTransforms(slot, mesh);
            mesh.Translate(BurnerPotLidTranslate);
            return true;
        }

        private string GetBurnerTransformCacheTag(ItemSlot slot)
        {
            ModelTransform? transform = this.GetBurnerTransform(slot);
            return transform == null ? "none" : GetTransformCacheKey(transform);
        }

        /// <summary>
        /// Fits the pie into 90% of the pie box, applies the transform's X scale on top, centres it
        /// and rests its bottom 0.0025 above the box floor.
        /// </summary>
        private void AddPieMesh(ITerrainMeshPool mesher)
        {
            ItemSlot pieSlot = this.auxiliaryInventory[PieSlotIndex];
            if (pieSlot.Empty || pieSlot.Itemstack == null)
            {
                return;
            }

            Cuboidf box = this.ShapeMarkers.PieBox;

            MeshData pieMesh = this.GetOrCreatePieMesh(pieSlot);
            DisplayMeshBounds rawBounds = DisplayMeshLayout.Measure(pieMesh);
            ModelTransform? transform = this.GetPieTransform(pieSlot);
            // Alignment bounds shift the mesh centre by the transform translation, so a translated
            // transform still ends up centred on the box.
            DisplayMeshBounds bounds = GetPieAlignmentBounds(rawBounds, transform);
            float scale = GetPieBaseScale(rawBounds, box) * GetPieUserScale(transform);

            float centerX = (box.X1 + box.X2) / 2f;
            float centerZ = (box.Z1 + box.Z2) / 2f;
            float y = box.Y1 + 0.0025f;

            float[] render = new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(BlockBoxUtil.GetFacingYRotationDeg(this.Block))
                .Translate(centerX - 0.5f, y, centerZ - 0.5f)
                .Scale(scale, scale, scale)
                .Translate(-bounds.CenterX, -bounds.MinY, -bounds.CenterZ)
                .Values;

            mesher.AddMeshData(pieMesh, render);
        }

        /// <summary>
        /// Only pots with meal contents are drawn, and the mesh hangs from the top of each
        /// selection box (aligned by MaxY) rather than standing on its floor. The scale allows up
        /// to 118% of the box footprint.
        /// </summary>
        private void AddMountedPotMeshes(ITerrainMeshPool mesher)
        {
            Cuboidf[] boxes = this.ShapeMarkers.PotSelectionBoxes;

            for (int i = 0; i < MountedPotCount; i++)
            {
                ItemSlot potSlot = this.auxiliaryInventory[MountedPotSlotOffset + i];
                if (potSlot.Empty || potSlot.Itemstack == null || !this.HasMountedPotContents(potSlot.Itemstack))
                {
                    continue;
                }

                MeshData potMesh = this.GetOrCreateMountedPotMesh(potSlot, i);
                DisplayMeshBounds rawBounds = DisplayMeshLayout.Measure(potMesh);
                ModelTransform? transform = this.GetMountedPotTransform(potSlot);
                DisplayMeshBounds bounds = GetPieAlignmentBounds(rawBounds, transform);
                Cuboidf box = boxes[i];
                float scale = GetMountedPotBaseScale(rawBounds, box) * GetPieUserScale(transform);

                float centerX = (box.X1 + box.X2) / 2f;
                float centerZ = (box.Z1 + box.Z2) / 2f;
                float y = box.Y2 + MountedPotRenderTopBias;

                float[] render = new Matrixf()
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateYDeg(BlockBoxUtil.GetFacingYRotationDeg(this.Block))
                    .Translate(centerX - 0.5f, y, centerZ - 0.5f)
                    .Scale(scale, scale, scale)
                    .Translate(-bounds.CenterX, -bounds.MaxY, -bounds.CenterZ)
                    .Values;

                mesher.AddMeshData(potMesh, render);
            }
        }

        /// <summary>
        /// Pie blocks use the meal mesh cache's pie mesh so crust, filling and bake state are
        /// drawn; other stacks fall back to the contained-mesh source, the default block mesh or
        /// item tesselation.
        /// </summary>
        private MeshData GetOrCreatePieMesh(ItemSlot slot)
        {
            string cacheKey = this.GetPieMeshCacheKey(slot);
            if (this.pieMeshCache.TryGetValue(cacheKey, out MeshData cached))
            {
                return cached;
            }

            ICoreClientAPI? capi = this.Api as ICoreClientAPI;
            ItemStack? stack = slot.Itemstack;
            if (capi == null || stack?.Collectible == null)
            {
                MeshData empty = new MeshData(4, 6);
                this.pieMeshCache[cacheKey] = empty;
                return empty;
            }

            if (stack.Block is BlockPie)
            {
                MeshData? pieMesh = capi.ModLoader.GetModSystem<MealMeshCache>(true).GetPieMesh(stack);
                if (pieMesh != null)
                {
                    MeshData visualPieMesh = pieMesh;
                    this.ApplyPieDefaultTransforms(slot, visualPieMesh);
                    this.pieMeshCache[cacheKey] = visualPieMesh;
                    return visualPieMesh;
                }
            }

            MeshData? mesh = stack.Collectible.GetCollectibleInterface<IContainedMeshSource>()?.GenMesh(slot, capi.BlockTextureAtlas, this.Pos);
            if (mesh == null)
            {
                if (stack.Class == EnumItemClass.Block)
                {
                    mesh = capi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();
                }
                else
                {
                    capi.Tesselator.TesselateItem(stack.Item, out mesh);
                }
            }

            this.ApplyPieDefaultTransforms(slot, mesh);
            this.pieMeshCache[cacheKey] = mesh;
            return mesh;
        }

        /// <summary>
        /// For meal containers only the food contents mesh is drawn, not the pot; other stacks fall
        /// back to the generic meshes with the mounted-pot transform.
        /// </summary>
        private MeshData GetOrCreateMountedPotMesh(ItemSlot slot, int potIndex)
        {
            string cacheKey = this.GetMountedPotMeshCacheKey(slot, potIndex);
            if (this.mountedPotMeshCache.TryGetValue(cacheKey, out MeshData cached))
            {
                return cached;
            }

            ICoreClientAPI? capi = this.Api as ICoreClientAPI;
            ItemStack? stack = slot.Itemstack;
            if (capi == null || stack?.Collectible == null)
            {
                MeshData empty = new MeshData(4, 6);
                this.mountedPotMeshCache[cacheKey] = empty;
                return empty;
            }

            if (this.TryGenMountedPotContentsMesh(capi, stack, out MeshData mealMesh))
            {
                this.mountedPotMeshCache[cacheKey] = mealMesh;
                return mealMesh;
            }

            MeshData? mesh = stack.Collectible.GetCollectibleInterface<IContainedMeshSource>()?.GenMesh(slot, capi.BlockTextureAtlas, this.Pos);
            if (mesh == null)
            {
                if (stack.Class == EnumItemClass.Block)
                {
                    mesh = capi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();
                }
                else
                {
                    capi.Tesselator.TesselateItem(stack.Item, out mesh);
                }
            }

            this.ApplyMountedPotDefaultTransforms(slot, mesh);
            this.mountedPotMeshCache[cacheKey] = mesh;
            return mesh;
        }

        /// <summary>
        /// Asks the meal mesh cache for the container's recipe and non-empty contents with the food
        /// offset; a null result keeps an empty mesh, and an empty mesh returns false.
        /// </summary>
        private bool TryGenMountedPotContentsMesh(ICoreClientAPI capi, ItemStack stack, out MeshData mesh)
        {
            if (capi == null)
            {
                throw new ArgumentNullException(nameof(capi));
            }

            if (stack == null)
            {
                throw new ArgumentNullException(nameof(stack));
            }

            mesh = new MeshData(4, 6);
            if (stack.Block is not IBlockMealContainer mealContainer)
            {
                return false;
            }

            MealMeshCache meshCache = capi.ModLoader.GetModSystem<MealMeshCache>(true);
            mesh = meshCache.GenMealMesh(
                mealContainer.GetCookingRecipe(this.Api.World, stack),
                mealContainer.GetNonEmptyContents(this.Api.World, stack),
                MountedPotFoodTranslate)
                ?? mesh;

            return mesh.VerticesCount > 0;
        }

        /// <summary>
        /// The key changes with crust type, bake level, slice count, rot state, each content code,
        /// perish level and transform, so slicing or baking rebuilds the pie mesh.
        /// </summary>
        private string GetPieMeshCacheKey(ItemSlot slot)
        {
            ItemStack? stack = slot.Itemstack;
            string identity = stack?.Collectible?.GetCollectibleInterface<IContainedMeshSource>()?.GetMeshCacheKey(slot)
                ?? stack?.Collectible?.Code?.ToString()
                ?? "pie-empty";
            return $"chefscounter:pie:{identity}:{this.GetPieContentCacheTag(slot)}:{this.GetPieSpoilageCacheTag(slot)}:{this.GetPieTransformCacheTag(slot)}";
        }

        /// <summary>
        /// The pot index is part of the key, so pots holding the same meal still get their own
        /// cache entries.
        /// </summary>
        private string GetMountedPotMeshCacheKey(ItemSlot slot, int potIndex)
        {
            ItemStack? stack = slot.Itemstack;
            string identity = stack?.Collectible?.GetCollectibleInterface<IContainedMeshSource>()?.GetMeshCacheKey(slot)
                ?? stack?.Collectible?.Code?.ToString()
                ?? $"mountedpot-{potIndex}";
            return $"chefscounter:mountedpot:{potIndex}:{identity}:{this.GetMountedPotTransformCacheTag(slot)}";
        }

        /// <summary>
        /// Same baking as for the burner: translation and rotation go into the mesh, the scale is
        /// left to AddPieMesh and restored afterwards.
        /// </summary>
        private void ApplyPieDefaultTransforms(ItemSlot slot, MeshData mesh)
        {
            ModelTransform? transform = this.GetPieTransform(slot);
            if (transform == null)
            {
                return;
            }

            transform.EnsureDefaultValues();
            FastVec3f scale = transform.ScaleXYZ.Clone();
            transform.ScaleXYZ.Set(1f, 1f, 1f);
            mesh.ModelTransform(transform);
            transform.ScaleXYZ = scale;
        }

        private void ApplyMountedPotDefaultTransforms(ItemSlot slot, MeshData mesh)
        {
            ModelTransform? transform = this.GetMountedPotTransform(slot);
            if (transform == null)
            {
                return;
            }

            transform.EnsureDefaultValues();
            FastVec3f scale = transform.ScaleXYZ.Clone();
            transform.ScaleXYZ.Set(1f, 1f, 1f);
            mesh.ModelTransform(transform);
            transform.ScaleXYZ = scale;
        }

        /// <summary>
        /// Pie transform lookup: counter-specific key, shelf transform, then display transform,
        /// item attributes before collectible attributes each time.
        /// </summary>
        private ModelTransform? GetPieTransform(ItemSlot slot)
        {
            ItemStack? stack = slot.Itemstack;
            if (stack == null)
            {
                return null;
            }

            return stack.ItemAttributes?["onChefsCounterPieTransform"].AsObject<ModelTransform>(null)
                ?? stack.Collectible.Attributes?["onChefsCounterPieTransform"].AsObject<ModelTransform>(null)
                ?? stack.ItemAttributes?["onshelfTransform"].AsObject<ModelTransform>(null)
                ?? stack.Collectible.Attributes?["onshelfTransform"].AsObject<ModelTransform>(null)
                ?? stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>(null)
                ?? stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>(null);
        }

        /// <summary>
        /// Mounted pots look only at the counter-specific pot and food keys; with none set the mesh
        /// is used as generated.
        /// </summary>
        private ModelTransform? GetMountedPotTransform(ItemSlot slot)
        {
            ItemStack? stack = slot.Itemstack;
            if (stack == null)
            {
                return null;
            }

            return stack.ItemAttributes?["onChefsCounterMountedPotTransform"].AsObject<ModelTransform>(null)
                ?? stack.Collectible.Attributes?["onChefsCounterMountedPotTransform"].AsObject<ModelTransform>(null)
                ?? stack.ItemAttributes?["onChefsCounterFoodTransform"].AsObject<ModelTransform>(null)
                ?? stack.Collectible.Attributes?["onChefsCounterFoodTransform"].AsObject<ModelTransform>(null);
        }

        private string GetPieTransformCacheTag(ItemSlot slot)
        {
            ModelTransform? transform = this.GetPieTransform(slot);
            return transform == null ? "none" : GetTransformCacheKey(transform);
        }

        /// <summary>
        /// Perish progress is rounded to three decimals, e.g. 0.4567 gives "0.457", so the pie mesh
        /// is rebuilt as spoilage advances by at least that step.
        /// </summary>
        private string GetPieSpoilageCacheTag(ItemSlot slot)
        {
            ItemStack? stack = slot.Itemstack;
            if (stack == null)
            {
                return "none";
            }

            TransitionState? transition = stack.Collectible.UpdateAndGetTransitionState(this.Api.World, slot, EnumTransitionType.Perish);
            return transition == null
                ? "fresh"
                : FormattableString.Invariant($"{transition.TransitionLevel:0.###}");
        }

        private string GetPieContentCacheTag(ItemSlot slot)
        {
            ItemStack? stack = slot.Itemstack;
            if (stack?.Block is not BlockPie pie)
            {
                return "none";
            }

            ItemStack[] contents = pie.GetContents(this.Api.World, stack);
            bool rotten = MealMeshCache.ContentsRotten(contents);
            string contentTag = string.Join(",", contents.Select(content => content?.Collectible?.Code?.ToString() ?? "null"));
            string topCrustTag = BlockPie.GetTopCrustType(stack);
            int bakeLevel = stack.Attributes.GetAsInt("bakeLevel", 0);
            int pieSize = stack.Attributes.GetAsInt("pieSize", 0);
            return $"{topCrustTag}:{bakeLevel}:{pieSize}:{(rotten ? "rotten" : "fresh")}:{contentTag}";
        }

        private string GetMountedPotTransformCacheTag(ItemSlot slot)
        {
            ModelTransform? transform = this.GetMountedPotTransform(slot);
            return transform == null ? "none" : GetTransformCacheKey(transform);
        }

        /// <summary>
        /// Encodes translation, rotation and scale to three decimals with invariant formatting,
        /// e.g. "0,0.125,0|0,90,0|1,1,1".
        /// </summary>
        private static string GetTransformCacheKey(ModelTransform transform)
        {
            transform.EnsureDefaultValues();
            return FormattableString.Invariant($"{transform.Translation.X:0.###},{transform.Translation.Y:0.###},{transform.Translation.Z:0.###}|{transform.Rotation.X:0.###},{transform.Rotation.Y:0.###},{transform.Rotation.Z:0.###}|{transform.ScaleXYZ.X:0.###},{transform.ScaleXYZ.Y:0.###},{transform.ScaleXYZ.Z:0.###}");
        }

        /// <summary>
        /// Shifts the measured centre and bottom by the transform's translation while keeping the
        /// size, so the placement matrices centre the moved mesh. Used for pie, pots and burner
        /// alike.
        /// </summary>
        private static DisplayMeshBounds GetPieAlignmentBounds(DisplayMeshBounds bounds, ModelTransform? transform)
        {
            if (transform == null)
            {
                return bounds;
            }

            transform.EnsureDefaultValues();
            return new DisplayMeshBounds(
                bounds.CenterX + transform.Translation.X,
                bounds.MinY + transform.Translation.Y,
                bounds.CenterZ + transform.Translation.Z,
                bounds.Width,
                bounds.Height,
                bounds.Depth);
        }

        /// <summary>
        /// Largest uniform scale that fits the mesh inside 90% of the box on all three axes.
        /// Example: box 0.5 × 0.2 × 0.5, mesh 1 × 0.5 × 1 gives min(0.45, 0.36, 0.45) = 0.36. The
        /// 0.001 floors keep flat meshes or boxes from dividing by zero.
        /// </summary>
        private static float GetPieBaseScale(DisplayMeshBounds bounds, Cuboidf box)
        {
            float maxWidth = Math.Max((box.X2 - box.X1) * 0.9f, 0.001f);
            float maxHeight = Math.Max((box.Y2 - box.Y1) * 0.9f, 0.001f);
            float maxDepth = Math.Max((box.Z2 - box.Z1) * 0.9f, 0.001f);

            return Math.Min(
                maxWidth / Math.Max(bounds.Width, 0.001f),
                Math.Min(maxHeight / Math.Max(bounds.Height, 0.001f), maxDepth / Math.Max(bounds.Depth, 0.001f)));
        }

        /// <summary>
        /// The burner fit ignores height, using 88% of the box's width and depth, so tall pots are
        /// not shrunk for height.
        /// </summary>
        private static float GetBurnerBaseScale(DisplayMeshBounds bounds, Cuboidf box)
        {
            float maxWidth = Math.Max((box.X2 - box.X1) * 0.88f, 0.001f);
            float maxDepth = Math.Max((box.Z2 - box.Z1) * 0.88f, 0.001f);

            return Math.Min(
                maxWidth / Math.Max(bounds.Width, 0.001f),
                maxDepth / Math.Max(bounds.Depth, 0.001f));
        }

        /// <summary>
        /// The liquid fills 98% of the tank box footprint; its height comes from the fill level,
        /// not from this scale.
        /// </summary>
        private static float GetLiquidBaseScale(DisplayMeshBounds bounds, Cuboidf box)
        {
            float maxWidth = Math.Max((box.X2 - box.X1) * 0.98f, 0.001f);
            float maxDepth = Math.Max((box.Z2 - box.Z1) * 0.98f, 0.001f);

            return Math.Min(
                maxWidth / Math.Max(bounds.Width, 0.001f),
                maxDepth / Math.Max(bounds.Depth, 0.001f));
        }

        /// <summary>
        /// Pots may extend to 118% of their selection box footprint, so the drawn meal can be wider
        /// than the clickable area.
        /// </summary>
        private static float GetMountedPotBaseScale(DisplayMeshBounds bounds, Cuboidf box)
        {
            float maxWidth = Math.Max((box.X2 - box.X1) * 1.18f, 0.001f);
            float maxDepth = Math.Max((box.Z2 - box.Z1) * 1.18f, 0.001f);

            return Math.Min(
                maxWidth / Math.Max(bounds.Width, 0.001f),
                maxDepth / Math.Max(bounds.Depth, 0.001f));
        }

        /// <summary>
        /// Only the X component is used, as one uniform scale factor; with no transform it is 1.
        /// </summary>
        private static float GetPieUserScale(ModelTransform? transform)
        {
            if (transform == null)
            {
                return 1f;
            }

            transform.EnsureDefaultValues();
            return transform.ScaleXYZ.X;
        }

        /// <summary>
        /// Computes where the renderer should place the burner mesh: the box centre, a height
        /// 8.1/16 plus 0.0025 above the box bottom, the fitted scale times the user scale, the
        /// translation-adjusted bounds and the block's facing.
        /// </summary>
        internal BurnerRenderPose GetBurnerRenderPose(ItemSlot slot, MeshData mesh)
        {
            Cuboidf box = this.ShapeMarkers.BurnerBox;
            DisplayMeshBounds rawBounds = DisplayMeshLayout.Measure(mesh);
            ModelTransform? transform = this.GetBurnerTransform(slot);
            DisplayMeshBounds bounds = GetPieAlignmentBounds(rawBounds, transform);
            float scale = GetBurnerBaseScale(rawBounds, box) * GetPieUserScale(transform);

            float centerX = (box.X1 + box.X2) / 2f;
            float centerZ = (box.Z1 + box.Z2) / 2f;
            float y = box.Y1 + BurnerRenderYOffset + 0.0025f;
            return new BurnerRenderPose(centerX, centerZ, y, scale, bounds, BlockBoxUtil.GetFacingYRotationDeg(this.Block));
        }

        /// <summary>
        /// Gives the renderer a fire anchor one sixteenth of a block below the pot base, in
        /// coordinates relative to the block centre, along with the block's facing.
        /// </summary>
        internal BurnerFirepitAnchor GetBurnerFirepitAnchor()
        {
            Cuboidf box = this.ShapeMarkers.BurnerBox;
            float centerX = (box.X1 + box.X2) / 2f;
            float centerZ = (box.Z1 + box.Z2) / 2f;
            float localOriginX = centerX - 0.5f;
            float localOriginZ = centerZ - 0.5f;
            float baseY = box.Y1 + BurnerRenderYOffset + 0.0025f - 1f / 16f;
            return new BurnerFirepitAnchor(localOriginX, localOriginZ, baseY, BlockBoxUtil.GetFacingYRotationDeg(this.Block));
        }

        internal bool IsBurnerOutputSlot(ItemSlot slot)
        {
            return slot == this.OutputSlot;
        }

        /// <summary>
        /// Immutable placement data handed to the burner renderer; AlignmentBounds already include
        /// any transform translation.
        /// </summary>
        internal readonly struct BurnerRenderPose
        {
            public BurnerRenderPose(float centerX, float centerZ, float y, float scale, DisplayMeshBounds alignmentBounds, float facingRotationDeg)
            {
                this.CenterX = centerX;
                this.CenterZ = centerZ;
                this.Y = y;
                this.Scale = scale;
                this.AlignmentBounds = alignmentBounds;
                this.FacingRotationDeg = facingRotationDeg;
            }

            public float CenterX { get; }

            public float CenterZ { get; }

            public float Y { get; }

            public float Scale { get; }

            public DisplayMeshBounds AlignmentBounds { get; }

            public float FacingRotationDeg { get; }
        }

        /// <summary>
        /// Immutable fire placement for the renderer, relative to the block centre before rotation
        /// by FacingRotationDeg.
        /// </summary>
        internal readonly struct BurnerFirepitAnchor
        {
            public BurnerFirepitAnchor(float localOriginX, float localOriginZ, float baseY, float facingRotationDeg)
            {
                this.LocalOriginX = localOriginX;
                this.LocalOriginZ = localOriginZ;
                this.BaseY = baseY;
                this.FacingRotationDeg = facingRotationDeg;
            }

            public float LocalOriginX { get; }

            public float LocalOriginZ { get; }

            public float BaseY { get; }

            public float FacingRotationDeg { get; }
        }

        /// <summary>
        /// Builds the grey, self-propelled smoke template with a small upward drift; AddPos spans
        /// 0.06 on X and Z, and each spawn shifts MinPos by -0.03 to centre that spread.
        /// </summary>
        private static SimpleParticleProperties CreateBurnerSmokeParticles()
        {
            var particles = new SimpleParticleProperties(1f, 2f, ColorUtil.ToRgba(42, 220, 220, 220), new Vec3d(), new Vec3d(), new Vec3f(-0.015f, 0.04f, -0.015f), new Vec3f(0.015f, 0.08f, 0.015f), 1.1f, 0f, 0.18f, 0.3f, EnumParticleModel.Quad)
            {
                SelfPropelled = true,
            };
            particles.AddPos.Set(0.06, 0.04, 0.06);
            return particles;
        }

        /// <summary>
        /// Moves servings from one held meal container into a mounted pot. An empty pot takes up to
        /// 16 servings as a new meal stack; a filled pot takes only the same recipe with matching
        /// contents, up to its remaining room. The client returns the same result without changing
        /// anything.
        /// </summary>
        private bool TryAddToMountedPot(IPlayer byPlayer, int potIndex, float requestedServings, bool wholeTransfer)
        {
            if (requestedServings <= 0 && !wholeTransfer)
            {
                return false;
            }

            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            ItemSlot potSlot = this.auxiliaryInventory[MountedPotSlotOffset + potIndex];
            if (heldSlot.Itemstack?.Block is not IBlockMealContainer sourceContainer)
            {
                return false;
            }

            // With several containers in the held stack only one is used: a copy of size 1 is
            // worked on, and the held stack later loses one item while the result goes back to the
            // player.
            bool splitHeldStack = heldSlot.StackSize > 1;
            ItemStack sourceMealStack = splitHeldStack ? heldSlot.Itemstack.Clone() : heldSlot.Itemstack;
            sourceMealStack.StackSize = 1;

            float sourceServings = sourceContainer.GetQuantityServings(this.Api.World, sourceMealStack);
            if (sourceServings <= 0f)
            {
                return false;
            }

            // Example: a 5-serving source with a 1-serving request moves 1; with wholeTransfer it
            // tries all 5, before the pot's room limits it.
            float transferServings = wholeTransfer ? sourceServings : Math.Min(requestedServings, sourceServings);
            float currentServings = this.GetMealServings(potSlot.Itemstack);

            if (currentServings <= 0f)
            {
                float servingsToMove = Math.Min(MountedPotCapacityServings, transferServings);
                if (servingsToMove <= 0)
                {
                    return false;
                }

                if (this.Api.Side == EnumAppSide.Server)
                {
                    potSlot.Itemstack = CreateMountedPotMealStack(potSlot.Itemstack, sourceMealStack, servingsToMove);
                    this.ConsumeHeldMealServings(byPlayer, heldSlot, sourceMealStack, servingsToMove, splitHeldStack);
                    potSlot.MarkDirty();
                    this.MarkDirty(true);
                }

                return true;
            }

            if (potSlot.Itemstack?.Block is not IBlockMealContainer potContainer)
            {
                return false;
            }

            string sourceRecipeCode = sourceContainer.GetRecipeCode(this.Api.World, sourceMealStack);
            string potRecipeCode = potContainer.GetRecipeCode(this.Api.World, potSlot.Itemstack);
            // Recipe codes are compared ordinally, then the non-empty contents must match one by
            // one (ignoring the usual stack attributes), so only the same meal can be topped up.
            if (!string.Equals(sourceRecipeCode, potRecipeCode, StringComparison.Ordinal))
            {
                return false;
            }

            ItemStack[] sourceContents = sourceContainer.GetNonEmptyContents(this.Api.World, sourceMealStack);
            ItemStack[] potContents = potContainer.GetNonEmptyContents(this.Api.World, potSlot.Itemstack);
            if (sourceContents.Length != potContents.Length)
            {
                return false;
            }

            for (int i = 0; i < sourceContents.Length; i++)
            {
                if (!sourceContents[i].Equals(this.Api.World, potContents[i], GlobalConstants.IgnoredStackAttributes))
                {
                    return false;
                }
            }

            // Example: a pot at 14 servings with 5 offered takes min(16 − 14, 5) = 2, leaving 3 in
            // the source.
            float servingsToMoveWithExisting = Math.Min(MountedPotCapacityServings - currentServings, transferServings);
            if (servingsToMoveWithExisting <= 0)
            {
                return false;
            }

            if (this.Api.Side == EnumAppSide.Server)
            {
                // Each source ingredient is merged into the matching pot ingredient through
                // throwaway dummy slots, using the source's full stack size; the source copy is
                // cloned so its own contents are not changed by the merge.
                for (int i = 0; i < sourceContents.Length; i++)
                {
                    var mergeOperation = new ItemStackMergeOperation(
                        this.Api.World,
                        EnumMouseButton.Right,
                        default(EnumModifierKey),
                        EnumMergePriority.ConfirmedMerge,
                        sourceContents[i].StackSize)
                    {
                        SourceSlot = new DummySlot(sourceContents[i].Clone()),
                        SinkSlot = new DummySlot(potContents[i])
                    };

                    potContents[i].Collectible.TryMergeStacks(mergeOperation);
                }

                potContainer.SetQuantityServings(this.Api.World, potSlot.Itemstack, currentServings + servingsToMoveWithExisting);
                this.ConsumeHeldMealServings(byPlayer, heldSlot, sourceMealStack, servingsToMoveWithExisting, splitHeldStack);
                potSlot.MarkDirty();
                this.MarkDirty(true);
            }

            return true;
        }

        /// <summary>
        /// Serves from a mounted pot into the held meal container. Whole serving lets the pot serve
        /// straight from its slot; a single serving serves from a copy limited to one serving and
        /// then takes one serving off the pot. A held stack of several containers is handled
        /// through a one-item copy.
        /// </summary>
        private bool TryServeMountedPotIntoHeldContainer(IPlayer byPlayer, int potIndex, bool singleServing)
        {
            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            ItemSlot potSlot = this.auxiliaryInventory[MountedPotSlotOffset + potIndex];
            if (potSlot.Itemstack?.Block is not BlockCookedContainerBase pot)
            {
                return false;
            }

            if (heldSlot.Itemstack == null)
            {
                return false;
            }

            float potServings = this.GetMealServings(potSlot.Itemstack);
            if (potServings <= 0)
            {
                return false;
            }

            bool splitHeldStack = heldSlot.StackSize > 1;
            ItemSlot servingTargetSlot = heldSlot;
            if (splitHeldStack)
            {
                var singleHeldStack = heldSlot.Itemstack.Clone();
                singleHeldStack.StackSize = 1;
                servingTargetSlot = new DummySlot(singleHeldStack);
            }

            bool served;
            if (!singleServing)
            {
                served = pot.ServeIntoStack(servingTargetSlot, potSlot, this.Api.World);
            }
            else
            {
                // Example: a pot with 3 servings gives a copy with 1; after serving, the pot is
                // adjusted to 2. A pot with 0.5 gives a copy with 0.5 and drops to zero or to its
                // emptied container.
                ItemStack? singleServingStack = this.CreateSingleServingClone(potSlot.Itemstack);
                if (singleServingStack == null)
                {
                    return false;
                }

                var singleServingSlot = new DummySlot(singleServingStack);
                served = pot.ServeIntoStack(servingTargetSlot, singleServingSlot, this.Api.World);
                if (served && this.Api.Side == EnumAppSide.Server)
                {
                    this.AdjustMealContainerServings(potSlot, -1f);
                    potSlot.MarkDirty();
                    this.MarkDirty(true);
                }
            }

            if (!served)
            {
                return false;
            }

            // For split stacks, one empty container is removed from the held stack and the filled
            // copy goes to the player, or drops at the block if the inventory is full.
            if (splitHeldStack && this.Api.Side == EnumAppSide.Server)
            {
                heldSlot.TakeOut(1);
                heldSlot.MarkDirty();
                if (servingTargetSlot.Itemstack != null && !byPlayer.InventoryManager.TryGiveItemstack(servingTargetSlot.Itemstack, true))
                {
                    this.Api.World.SpawnItemEntity(servingTargetSlot.Itemstack, this.Pos.ToVec3d().Add(0.5, 0.5, 0.5));
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the meal stack for an empty mounted pot. The pot's "mealBlockCode" attribute
        /// picks the meal block, otherwise the pot block itself is used; the source recipe and
        /// contents are copied with the given servings. If no meal block resolves, the decorative
        /// pot or a fresh default pot is returned instead.
        /// </summary>
        private ItemStack CreateMountedPotMealStack(ItemStack? decorativePot, ItemStack sourceMealStack, float servings)
        {
            if (sourceMealStack.Block is not IBlockMealContainer sourceContainer)
            {
                return decorativePot ?? this.CreateDefaultMountedPotStack();
            }

            string? mealBlockCode = decorativePot?.Block?.Attributes?["mealBlockCode"].AsString();
            Block? mountedBlock = mealBlockCode != null
                ? this.Api.World.GetBlock(new AssetLocation(mealBlockCode))
                : decorativePot?.Block;

            if (mountedBlock == null)
            {
                return decorativePot ?? this.CreateDefaultMountedPotStack();
            }

            ItemStack mountedStack = new ItemStack(mountedBlock, 1);
            (mountedBlock as IBlockMealContainer)?.SetContents(
                sourceContainer.GetRecipeCode(this.Api.World, sourceMealStack),
                mountedStack,
                sourceContainer.GetContents(this.Api.World, sourceMealStack),
                servings);

            return mountedStack;
        }

        /// <summary>
        /// Copies the container with its servings capped at one, e.g. 3 servings become 1 and 0.4
        /// stay 0.4; non-meal stacks give null.
        /// </summary>
        private ItemStack? CreateSingleServingClone(ItemStack? stack)
        {
            if (stack?.Block is not IBlockMealContainer container)
            {
                return null;
            }

            ItemStack singleStack = stack.Clone();
            container.SetQuantityServings(this.Api.World, singleStack, Math.Min(1f, container.GetQuantityServings(this.Api.World, singleStack)));
            return singleStack;
        }

        /// <summary>
        /// Replaces the slot stack with the adjusted result, which may be a different, emptied
        /// container stack.
        /// </summary>
        private void AdjustMealContainerServings(ItemSlot slot, float delta)
        {
            if (slot.Itemstack == null)
            {
                return;
            }

            slot.Itemstack = this.GetMealContainerAfterAdjust(slot.Itemstack, delta);
            slot.MarkDirty();
        }

        /// <summary>
        /// Applies the used-up servings to the working copy. An unsplit held slot simply receives
        /// the result; a split one loses one item and the adjusted container goes to the player or
        /// drops at the block.
        /// </summary>
        private void ConsumeHeldMealServings(IPlayer byPlayer, ItemSlot heldSlot, ItemStack sourceMealStack, float servingsToConsume, bool splitHeldStack)
        {
            ItemStack consumedStack = this.GetMealContainerAfterAdjust(sourceMealStack, -servingsToConsume);
            if (!splitHeldStack)
            {
                heldSlot.Itemstack = consumedStack;
                heldSlot.MarkDirty();
                return;
            }

            heldSlot.TakeOut(1);
            heldSlot.MarkDirty();
            if (!byPlayer.InventoryManager.TryGiveItemstack(consumedStack, true))
            {
                this.Api.World.SpawnItemEntity(consumedStack, this.Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }
        }

        /// <summary>
        /// Adds delta to the servings. A positive result is written back on the same stack; at zero
        /// or below the emptied container is returned if one resolves, otherwise the stack is kept
        /// with 0 servings. Example: 3 servings with delta −1 gives 2; 1 with delta −1 gives the
        /// emptied container.
        /// </summary>
        private ItemStack GetMealContainerAfterAdjust(ItemStack mealStack, float delta)
        {
            if (mealStack.Block is not IBlockMealContainer container)
            {
                return mealStack;
            }

            float updatedServings = container.GetQuantityServings(this.Api.World, mealStack) + delta;
            if (updatedServings > 0)
            {
                container.SetQuantityServings(this.Api.World, mealStack, updatedServings);
                return mealStack;
            }

            CollectibleObject? emptyContainer = this.ResolveEmptyMealContainerCollectible(mealStack);
            if (emptyContainer != null)
            {
                return new ItemStack(emptyContainer, 1);
            }

            container.SetQuantityServings(this.Api.World, mealStack, 0f);
            return mealStack;
        }

        /// <summary>
        /// Looks for the emptied code on the block's attributes, then the collectible's,
        /// "emptiedBlockCode" before "eatenBlock". A code without a domain gets the meal's own
        /// domain. A matching block is preferred over an item; null when nothing resolves.
        /// </summary>
        private CollectibleObject? ResolveEmptyMealContainerCollectible(ItemStack mealStack)
        {
            string? emptiedCode = mealStack.Block.Attributes?["emptiedBlockCode"].AsString()
                ?? mealStack.Block.Attributes?["eatenBlock"].AsString()
                ?? mealStack.Collectible.Attributes?["emptiedBlockCode"].AsString()
                ?? mealStack.Collectible.Attributes?["eatenBlock"].AsString();

            if (string.IsNullOrWhiteSpace(emptiedCode))
            {
                return null;
            }

            AssetLocation? assetLocation = AssetLocation.CreateOrNull(emptiedCode.Contains(':') ? emptiedCode : mealStack.Collectible.Code.Domain + ":" + emptiedCode)
                ?? AssetLocation.CreateOrNull(emptiedCode);
            if (assetLocation == null)
            {
                return null;
            }

            Block? emptyBlock = this.Api.World.GetBlock(assetLocation);
            return emptyBlock != null ? emptyBlock : this.Api.World.GetItem(assetLocation);
        }

        /// <summary>
        /// Only collectibles whose attributes set "mealContainer" to true count; a missing
        /// attribute means false.
        /// </summary>
        private static bool IsMealContainerStack(ItemStack? stack)
        {
            if (stack == null)
            {
                return false;
            }

            bool? mealContainer = stack.Collectible?.Attributes?.IsTrue("mealContainer");
            return mealContainer == true;
        }

        private float GetMealServings(ItemStack? stack)
        {
            if (stack?.Block is not IBlockMealContainer container)
            {
                return 0f;
            }

            return container.GetQuantityServings(this.Api.World, stack);
        }

        /// <summary>
        /// A pot counts as filled only when its meal container reports at least one non-empty
        /// content stack; the default empty pot doesn't.
        /// </summary>
        private bool HasMountedPotContents(ItemStack stack)
        {
            ItemStack[]? contents = this.GetMountedPotContents(stack);
            return contents != null && contents.Length > 0;
        }

        private ItemStack[]? GetMountedPotContents(ItemStack stack)
        {
            if (stack?.Block is not IBlockMealContainer container)
            {
                return null;
            }

            return container.GetNonEmptyContents(this.Api.World, stack);
        }

        /// <summary>
        /// Returns how many liquid items moved into the tank. The tank must be empty or hold an
        /// equal liquid, and the count is limited by the request, the offered stack and the room
        /// left. Example: 100 items per litre, 2400 items stored, 10 L requested from 1000 items
        /// gives min(1000, 1000, 2500 − 2400) = 100.
        /// </summary>
        private int TryPutLiquid(ItemStack liquidStack, float desiredLitres)
        {
            var props = BlockLiquidContainerBase.GetContainableProps(liquidStack);
            if (props == null || !props.Containable)
            {
                return 0;
            }

            ItemSlot liquidStorageSlot = this.auxiliaryInventory[LiquidSlotIndex];
            if (!liquidStorageSlot.Empty && !liquidStorageSlot.Itemstack.Equals(this.Api.World, liquidStack, GlobalConstants.IgnoredStackAttributes))
            {
                return 0;
            }

            // The small epsilon keeps float error from truncating a whole item away, e.g. a
            // product computing to 2499.9999 still counts as 2500 items.
            float epsilon = 0.00001f;

            int desiredItems = (int)((props.ItemsPerLitre * desiredLitres) + epsilon);
            int availableItems = liquidStack.StackSize;
            int currentItems = liquidStorageSlot.Empty ? 0 : liquidStorageSlot.StackSize;
            int capacityItems = (int)((LiquidCapacityLitres * props.ItemsPerLitre) + epsilon) - currentItems;

            if (desiredItems <= 0 || capacityItems <= 0 || availableItems <= 0)
            {
                return 0;
            }

            int movedItems = Math.Min(desiredItems, Math.Min(availableItems, capacityItems));
            if (liquidStorageSlot.Empty)
            {
                liquidStorageSlot.Itemstack = liquidStack.Clone();
                liquidStorageSlot.Itemstack.StackSize = movedItems;
            }
            else
            {
                liquidStorageSlot.Itemstack?.StackSize += movedItems;
            }

            return movedItems;
        }

        /// <summary>
        /// Litres are the item count divided by the liquid's items per litre; liquids without
        /// containable props count as 0.
        /// </summary>
        private float GetCurrentLiquidLitres()
        {
            ItemSlot liquidSlot = this.auxiliaryInventory[LiquidSlotIndex];
            if (liquidSlot.Empty)
            {
                return 0f;
            }

            WaterTightContainableProps? props = BlockLiquidContainerBase.GetContainableProps(liquidSlot.Itemstack);
            return props == null ? 0f : liquidSlot.StackSize / props.ItemsPerLitre;
        }

        /// <summary>
        /// A single put offers the container's transfer size, otherwise its full capacity. The work
        /// is done on one held container through SplitHeldStackAndPerformAction, and the held
        /// container loses exactly the items the tank accepted.
        /// </summary>
        private bool TryPutHeldLiquidIntoTank(IPlayer byPlayer, ItemSlot heldSlot, ILiquidSource liquidSource, bool singlePut)
        {
            float litres = singlePut ? liquidSource.TransferSizeLitres : liquidSource.CapacityLitres;
            ItemStack? movedLiquidStack = null;

            int moved = this.SplitHeldStackAndPerformAction(byPlayer, heldSlot, stack =>
            {
                ItemStack content = liquidSource.GetContent(stack);
                if (content == null)
                {
                    return 0;
                }

                int transferred = this.TryPutLiquid(content, litres);
                if (transferred <= 0)
                {
                    return 0;
                }

                liquidSource.TryTakeContent(stack, transferred);
                movedLiquidStack = content;
                return transferred;
            });

            if (moved <= 0)
            {
                return false;
            }

            this.FinalizeLiquidInteraction(heldSlot);
            this.PlayLiquidTransferSound(byPlayer, movedLiquidStack ?? this.auxiliaryInventory[LiquidSlotIndex].Itemstack, true);
            return true;
        }

        /// <summary>
        /// The tank's own stack is passed to the held sink, which reports how many items it took;
        /// only after that does TakeOutLiquid remove them from the tank. Liquid-container blocks
        /// use their own stack-splitting helper; other sinks receive the held stack directly.
        /// </summary>
        private bool TryFillHeldContainerFromTank(IPlayer byPlayer, ItemSlot heldSlot, ILiquidSink liquidSink, bool singleTake)
        {
            ItemSlot tank = this.auxiliaryInventory[LiquidSlotIndex];
            if (tank.Empty || tank.Itemstack == null)
            {
                return false;
            }

            ItemStack liquidForTransfer = tank.Itemstack;
            float litres = StorageInteractionUtil.GetLiquidTakeLitres(liquidSink, heldSlot.Itemstack, liquidForTransfer, singleTake);
            if (litres <= 0f)
            {
                return false;
            }

            int moved = (liquidSink as BlockLiquidContainerBase)?.SplitStackAndPerformAction(byPlayer.Entity, heldSlot, stack => liquidSink.TryPutLiquid(stack, liquidForTransfer, litres))
                ?? liquidSink.TryPutLiquid(heldSlot.Itemstack, liquidForTransfer, litres);

            if (moved <= 0)
            {
                return false;
            }

            this.TakeOutLiquid(moved);
            this.FinalizeLiquidInteraction(heldSlot);
            this.PlayLiquidTransferSound(byPlayer, liquidForTransfer, false);
            return true;
        }

        /// <summary>
        /// Removes the given number of items and clears the slot once it reaches zero, so an empty
        /// tank never keeps a zero-size liquid stack.
        /// </summary>
        private void TakeOutLiquid(int quantity)
        {
            ItemSlot liquidSlot = this.auxiliaryInventory[LiquidSlotIndex];
            liquidSlot.TakeOut(quantity);
            if (liquidSlot.StackSize <= 0)
            {
                liquidSlot.Itemstack = null;
            }
        }

        /// <summary>
        /// Marks both slots, the chunk and the block entity, so the new tank level is synced and
        /// the liquid mesh is rebuilt.
        /// </summary>
        private void FinalizeLiquidInteraction(ItemSlot heldSlot)
        {
            this.auxiliaryInventory[LiquidSlotIndex].MarkDirty();
            heldSlot.MarkDirty();
            this.Api.World.BlockAccessor.GetChunkAtBlockPos(this.Pos)?.MarkModified();
            this.MarkDirty(true);
        }

        /// <summary>
        /// Uses the liquid's own fill or pour sound when it defines one, otherwise the default
        /// water sounds, played at the player's position.
        /// </summary>
        private void PlayLiquidTransferSound(IPlayer byPlayer, ItemStack? liquidStack, bool fillingTank)
        {
            var props = liquidStack == null ? null : BlockLiquidContainerBase.GetContainableProps(liquidStack);
            string sound = fillingTank
                ? (props?.FillSound?.ToString() ?? "sounds/effect/water-fill.ogg")
                : (props?.PourSound?.ToString() ?? "sounds/effect/water-pour.ogg");

            Vec3d pos = byPlayer.Entity.Pos.XYZ;
            this.Api.World.PlaySoundAt(new AssetLocation(sound), pos.X, pos.Y, pos.Z, null, true, 32f);
        }

        /// <summary>
        /// Runs the action on the held stack directly when it holds one item. With more, the action
        /// works on a one-item copy; only when it moves something is one item removed from the held
        /// stack and the changed copy given back or dropped at the player. A failed action leaves
        /// the held stack untouched.
        /// </summary>
        private int SplitHeldStackAndPerformAction(IPlayer byPlayer, ItemSlot slot, Func<ItemStack, int> action)
        {
            if (slot.Itemstack == null)
            {
                return 0;
            }

            if (slot.Itemstack.StackSize == 1)
            {
                return action(slot.Itemstack);
            }

            ItemStack single = slot.Itemstack.Clone();
            single.StackSize = 1;

            int moved = action(single);
            if (moved <= 0)
            {
                return 0;
            }

            slot.TakeOut(1);
            if (!byPlayer.InventoryManager.TryGiveItemstack(single, true))
            {
                this.Api.World.SpawnItemEntity(single, byPlayer.Entity.Pos.XYZ);
            }

            return moved;
        }

        /// <summary>
        /// The server syncs every 500 ms while burning, or while the furnace temperature has moved
        /// more than 0.01 since the previous check, so cooling is still shown after the fire goes
        /// out. Both sides record the current value for the next comparison.
        /// </summary>
        private void On500msTick(float dt)
        {
            if (this.Api is ICoreServerAPI)
            {
                if (this.IsBurning || Math.Abs(this.prevFurnaceTemperature - this.furnaceTemperature) > 0.01f)
                {
                    this.MarkDirty();
                }
            }

            this.prevFurnaceTemperature = this.furnaceTemperature;
        }

        /// <summary>
        /// Server burn step, in order: spend fuel, expire the ignition arming after two hours out,
        /// heat the furnace, heat or reset the input, heat the output, smelt when cooking time is
        /// reached, light the next fuel, and cool toward 20 when out.
        /// </summary>
        private void OnBurnTick(float dt)
        {
            if (this.Api is ICoreClientAPI capi)
            {
                this.UpdateBurnerClientEffects(capi, dt);
                return;
            }

            if (this.fuelBurnTime > 0)
            {
                // Fuel lasts four times longer when the furnace is within 50 degrees of its target
                // and nothing is in the input. Example: dt 0.1 takes 0.025 seconds of burn instead
                // of 0.1.
                var heatResistant = Math.Abs(this.furnaceTemperature - this.maxTemperature) < 50 && this.InputSlot.Empty;

                this.fuelBurnTime -= dt / (heatResistant ? 4 : 1);
                if (this.fuelBurnTime <= 0)
                {
                    this.fuelBurnTime = 0;
                    this.maxFuelBurnTime = 0;
                    // Burnout records the time, so canIgniteFuel stays armed for two more game
                    // hours and fuel added in that window lights on its own.
                    this.extinguishedTotalHours = this.Api.World.Calendar.TotalHours;
                }
            }

            if (!this.IsBurning && this.Api.World.Calendar.TotalHours - this.extinguishedTotalHours > 2)
            {
                this.canIgniteFuel = false;
            }

            if (this.IsBurning)
            {
                this.furnaceTemperature = this.ChangeTemperature(this.furnaceTemperature, this.maxTemperature, dt);
            }

            // Any time the input can't be heated, the cooking progress is reset to zero.
            if (this.CanHeatInput())
            {
                this.HeatInput(dt);
            }
            else
            {
                this.inputStackCookingTime = 0;
            }

            if (this.CanHeatOutput())
            {
                this.HeatOutput(dt);
            }

            if (this.CanSmeltInput() && this.inputStackCookingTime > this.MaxCookingTime())
            {
                this.SmeltItems();
            }

            if (!this.IsBurning && this.canIgniteFuel && this.CanSmelt())
            {
                this.IgniteFuel();
            }

            if (!this.IsBurning)
            {
                this.furnaceTemperature = this.ChangeTemperature(this.furnaceTemperature, 20f, dt);
            }
        }

        /// <summary>
        /// Starts or updates the looping sound and emits one smoke puff per 0.18 s of accumulated
        /// tick time, which with 100 ms ticks is roughly every second tick. When effects no longer
        /// apply, the sound stops and the timer resets.
        /// </summary>
        private void UpdateBurnerClientEffects(ICoreClientAPI capi, float dt)
        {
            if (!this.ShouldPlayBurnerCookingEffects())
            {
                this.burnerSmokeAccum = 0f;
                this.DisposeBurnerCookingSound();
                return;
            }

            this.UpdateBurnerCookingSound(capi);
            this.burnerSmokeAccum += dt;
            if (this.burnerSmokeAccum >= 0.18f)
            {
                this.burnerSmokeAccum = 0f;
                this.SpawnBurnerCookingParticles();
            }
        }

        /// <summary>
        /// Effects run only for a cooking container in the input with an empty output, while the
        /// fire burns or the pot is still above 50 °C.
        /// </summary>
        private bool ShouldPlayBurnerCookingEffects()
        {
            return this.OutputSlot.Empty
                && ChefsCounterCookingContainerUtil.IsBurnerCookingContainer(this.InputSlot.Itemstack)
                && (this.IsBurning || this.InputStackTemp() > 50f);
        }

        private void UpdateBurnerCookingSound(ICoreClientAPI capi)
        {
            // Volume rises linearly from 50 °C to 100 °C: 75 °C gives 0.5, and 100 °C or more
            // gives full volume.
            float volume = GameMath.Clamp((this.InputStackTemp() - 50f) / 50f, 0f, 1f);
            if (volume <= 0f)
            {
                this.DisposeBurnerCookingSound();
                return;
            }

            // The sound sits 0.18 above the burner box bottom and follows the block's facing; an
            // existing sound is only moved and re-leveled, not reloaded.
            Vec3f position = this.GetBurnerEffectWorldPosition(this.ShapeMarkers.BurnerBox.Y1 + 0.18f);
            if (this.burnerCookingSound == null)
            {
                this.burnerCookingSound = capi.World.LoadSound(new SoundParams
                {
                    Location = CookingSoundLocation,
                    ShouldLoop = true,
                    Position = position,
                    DisposeOnFinish = false,
                    Range = 10f,
                    ReferenceDistance = 3f,
                    Volume = volume
                });
                this.burnerCookingSound.Start();
                return;
            }

            this.burnerCookingSound.SetPosition(position.X, position.Y, position.Z);
            this.burnerCookingSound.SetVolume(volume);
        }

        /// <summary>
        /// Smoke rises from just above the top of the burner box; the shared template's start
        /// corner is shifted by −0.03 so the 0.06 spread is centred on the burner.
        /// </summary>
        private void SpawnBurnerCookingParticles()
        {
            Vec3f spawnPos = this.GetBurnerEffectWorldPosition(this.ShapeMarkers.BurnerBox.Y2 + 0.01f);
            BurnerSmokeParticles.MinPos.Set(spawnPos.X - 0.03, spawnPos.Y, spawnPos.Z - 0.03);
            this.Api.World.SpawnParticles(BurnerSmokeParticles);
        }

        /// <summary>
        /// Transforms the local origin through the same centre, facing and offset steps the meshes
        /// use, then adds the block position to get world coordinates.
        /// </summary>
        private Vec3f GetBurnerEffectWorldPosition(float localY)
        {
            Cuboidf box = this.ShapeMarkers.BurnerBox;
            float centerX = (box.X1 + box.X2) / 2f;
            float centerZ = (box.Z1 + box.Z2) / 2f;
            float[] mat = new Matrixf()
                .Identity()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(BlockBoxUtil.GetFacingYRotationDeg(this.Block))
                .Translate(centerX - 0.5f, localY, centerZ - 0.5f)
                .Values;

            Vec3f point = new Vec3f();
            Mat4f.MulWithVec3_Position(mat, 0f, 0f, 0f, point);
            point.X += this.Pos.X;
            point.Y += this.Pos.Y;
            point.Z += this.Pos.Z;
            return point;
        }

        private void DisposeBurnerClientEffects()
        {
            this.burnerSmokeAccum = 0f;
            this.DisposeBurnerCookingSound();
        }

        private void DisposeBurnerCookingSound()
        {
            this.burnerCookingSound?.Stop();
            this.burnerCookingSound?.Dispose();
            this.burnerCookingSound = null;
        }

        /// <summary>
        /// Uses the input's own melting duration; 30 is only a placeholder when the input is empty.
        /// </summary>
        private float MaxCookingTime()
        {
            if (this.InputSlot.Itemstack != null)
            {
                return this.InputSlot.Itemstack.Collectible.GetMeltingDuration(this.Api.World, this.burnerInventory, this.InputSlot);
            }

            return 30;
        }

        /// <summary>
        /// The burner can light only when the fuel stack has combustible props with a positive burn
        /// temperature.
        /// </summary>
        private bool CanSmelt()
        {
            CombustibleProperties? props = this.FuelCombustibleProperties();
            if (props == null)
            {
                return false;
            }

            return props.BurnTemperature > 0;
        }

        /// <summary>
        /// Smeltable inputs always heat; other inputs heat only when their attributes set
        /// "allowHeating".
        /// </summary>
        private bool CanHeatInput()
        {
            if (!this.CanSmeltInput())
            {
                return this.InputStack?.ItemAttributes?["allowHeating"].AsBool(false) ?? false;
            }

            return true;
        }

        private bool CanHeatOutput()
        {
            return this.OutputStack?.ItemAttributes?["allowHeating"].AsBool(false) ?? false;
        }

        /// <summary>
        /// Returns the meal cooking factor of 2 only while a cooking container is in the input with
        /// at least one filled cooking slot; anything else cooks at 1×.
        /// </summary>
        private float GetMealCookSpeedMultiplier()
        {
            if (!ChefsCounterCookingContainerUtil.IsBurnerCookingContainer(this.InputSlot.Itemstack)
                || !this.burnerInventory.CookingSlots.Any(slot => !slot.Empty))
            {
                return 1f;
            }

            return MealCookSpeedMultiplier;
        }

        /// <summary>
        /// OnSmeltAttempt can change the input, so the block is marked dirty when it reports true.
        /// Smelting then also requires the collectible to allow it for the current input and
        /// output, and rejects inputs whose combustible props demand a container.
        /// </summary>
        private bool CanSmeltInput()
        {
            if (this.InputStack == null)
            {
                return false;
            }

            if (this.InputStack.Collectible.OnSmeltAttempt(this.burnerInventory))
            {
                this.MarkDirty(true);
            }

            CombustibleProperties? cprops = this.InputStack.Collectible.GetCombustibleProperties(this.Api.World, this.InputStack, null);
            return this.InputStack.Collectible.CanSmelt(this.Api.World, this.burnerInventory, this.InputSlot.Itemstack, this.OutputSlot.Itemstack) && (cprops == null || !cprops.RequiresContainer);
        }

        /// <summary>
        /// Heats the input toward the furnace and gathers cooking time. Example: furnace 500, stack
        /// 20, dt 0.1: rate (1 + 1.6) × 0.1 = 0.26, ChangeTemperature makes the step 0.26 × (1 +
        /// 480/28) ≈ 4.72, giving 24.72 for a single item.
        /// </summary>
        private void HeatInput(float dt)
        {
            float stacktemp = this.InputStackTemp();
            float oldstacktemp = stacktemp;

            float meltingpoint = this.InputSlot.Itemstack.Collectible.GetMeltingPoint(this.Api.World, this.burnerInventory, this.InputSlot);
            float cookingStackSize = this.InputSlot.Itemstack.StackSize;

            if (stacktemp < this.furnaceTemperature)
            {
                float degreesPerSecond = (1 + GameMath.Clamp((this.furnaceTemperature - stacktemp) / 30, 0, 1.6f)) * dt;
                if (oldstacktemp >= meltingpoint)
                {
                    // Past the melting point heating slows to one eleventh, so the stack keeps
                    // warming slowly while it cooks.
                    degreesPerSecond /= 11;
                }

                float newStackTemp = this.ChangeTemperature(stacktemp, this.furnaceTemperature, degreesPerSecond);
                // The rise is averaged over the stack size, so bigger stacks warm slower: four
                // items going from 20 to 24.72 only reach (24.72 + 3 × 20) / 4 = 21.18.
                newStackTemp = ((newStackTemp * 1) + ((cookingStackSize - 1) * stacktemp)) / cookingStackSize;

                // The larger of the combustible max temperature and the "maxTemperature" attribute
                // caps the result; 0 from both means no cap.
                int maxAllowedTemp = Math.Max(
                    this.InputStack.Collectible.GetCombustibleProperties(this.Api.World, this.InputStack, null)?.MaxTemperature ?? 0,
                    this.InputStack.ItemAttributes?["maxTemperature"].AsInt() ?? 0
                );
                if (maxAllowedTemp > 0)
                {
                    newStackTemp = Math.Min(maxAllowedTemp, newStackTemp);
                }

                if (Math.Abs(stacktemp - newStackTemp) > 0.01f)
                {
                    this.SetInputStackTemp(newStackTemp);
                    oldstacktemp = newStackTemp;
                }
            }

            // Progress grows by the whole-number ratio of temperature to melting point, clamped to
            // 1..30, times dt and the meal factor. Example: 250 °C over a 100 °C melting point
            // gives 2 × 0.1 × 2 = 0.4 per tick for a meal. Below the melting point progress drops
            // by 1 per tick.
            if (oldstacktemp >= meltingpoint)
            {
                float multiplier = oldstacktemp / meltingpoint;
                this.inputStackCookingTime += GameMath.Clamp((int)multiplier, 1, 30) * dt * this.GetMealCookSpeedMultiplier();
            }
            else if (this.inputStackCookingTime > 0)
            {
                this.inputStackCookingTime = Math.Max(0, this.inputStackCookingTime - 1);
            }
        }

        /// <summary>
        /// Warms an output that allows heating toward the furnace at twice the base step, capped
        /// like the input; it never cools the output.
        /// </summary>
        private void HeatOutput(float dt)
        {
            float outputTemp = this.OutputStackTemp();
            if (outputTemp >= this.furnaceTemperature || this.OutputStack == null)
            {
                return;
            }

            float newoutputTemp = this.ChangeTemperature(outputTemp, this.furnaceTemperature, 2 * dt);
            int outputTempMax = Math.Max(
                this.OutputStack.Collectible.GetCombustibleProperties(this.Api.World, this.OutputStack, null)?.MaxTemperature ?? 0,
                this.OutputStack.ItemAttributes?["maxTemperature"].AsInt() ?? 0
            );
            if (outputTempMax > 0)
            {
                newoutputTemp = Math.Min(outputTempMax, newoutputTemp);
            }

            if (Math.Abs(outputTemp - newoutputTemp) > 0.01f)
            {
                this.SetOutputStackTemp(newoutputTemp);
            }
        }

        /// <summary>
        /// Lets the collectible turn the input into output, then resets progress and syncs with
        /// redraw.
        /// </summary>
        private void SmeltItems()
        {
            this.InputStack.Collectible.DoSmelt(this.Api.World, this.burnerInventory, this.InputSlot, this.OutputSlot);
            this.inputStackCookingTime = 0;
            this.MarkDirty(true);

            this.InputSlot.MarkDirty();
        }

        /// <summary>
        /// Starts the burn from the fuel stack's props, then uses up exactly one fuel item and
        /// clears the slot when none remain.
        /// </summary>
        private void IgniteFuel()
        {
            if (this.FuelSlot.Itemstack == null)
            {
                return;
            }

            this.IgniteWithFuel(this.FuelSlot.Itemstack);

            this.FuelSlot.Itemstack.StackSize--;
            if (this.FuelSlot.Itemstack.StackSize <= 0)
            {
                this.FuelSlot.Itemstack = null;
            }

            this.FuelSlot.MarkDirty();
        }

        private void IgniteWithFuel(ItemStack stack)
        {
            CombustibleProperties? props = stack.Collectible.GetCombustibleProperties(this.Api.World, stack, null);
            if (props == null)
            {
                return;
            }

            // Burn duration fills both the remaining and the maximum burn time, and the fuel's
            // burn temperature becomes the new furnace target.
            this.maxFuelBurnTime = this.fuelBurnTime = props.BurnDuration;
            this.maxTemperature = props.BurnTemperature;
            this.MarkDirty(true);
        }

        private CombustibleProperties? FuelCombustibleProperties()
        {
            return this.FuelSlot.Itemstack?.Collectible.GetCombustibleProperties(this.Api.World, this.FuelSlot.Itemstack, null);
        }

        /// <summary>
        /// Steps fromTemp toward toTemp by dt × (1 + diff/28), so larger gaps close faster, and
        /// snaps to the target when the step would overshoot or the gap is under 1. Example: 20
        /// toward 500 with dt 0.1 steps by 1.81 to 21.81.
        /// </summary>
        private float ChangeTemperature(float fromTemp, float toTemp, float dt)
        {
            float diff = Math.Abs(fromTemp - toTemp);

            dt += dt * (diff / 28f);

            if (diff < dt)
            {
                return toTemp;
            }

            if (fromTemp > toTemp)
            {
                dt = -dt;
            }

            if (Math.Abs(fromTemp - toTemp) < 1)
            {
                return toTemp;
            }

            return fromTemp + dt;
        }

        internal float InputStackTemp()
        {
            return this.GetStackTemperature(this.InputStack);
        }

        private void SetInputStackTemp(float value)
        {
            this.SetStackTemperature(this.InputStack, value);
        }

        internal float OutputStackTemp()
        {
            return this.GetStackTemperature(this.OutputStack);
        }

        private void SetOutputStackTemp(float value)
        {
            this.SetStackTemperature(this.OutputStack, value);
        }

        /// <summary>
        /// A missing stack reads as 20. If any cooking slot holds something, the lowest temperature
        /// among them is reported, so the meal counts as only as hot as its coldest ingredient;
        /// otherwise the stack's own temperature is used.
        /// </summary>
        private float GetStackTemperature(ItemStack? stack)
        {
            if (stack == null)
            {
                return 20f;
            }

            if (this.burnerInventory.CookingSlots.Length > 0)
            {
                bool hasTemp = false;
                float lowestTemp = 0f;
                foreach (ItemSlot slot in this.burnerInventory.CookingSlots)
                {
                    if (slot.Itemstack == null)
                    {
                        continue;
                    }

                    float stackTemp = slot.Itemstack.Collectible.GetTemperature(this.Api.World, slot.Itemstack);
                    lowestTemp = hasTemp ? Math.Min(lowestTemp, stackTemp) : stackTemp;
                    hasTemp = true;
                }

                if (hasTemp)
                {
                    return lowestTemp;
                }
            }

            return stack.Collectible.GetTemperature(this.Api.World, stack);
        }

        /// <summary>
        /// When the inventory has cooking slots, the value goes to every filled cooking slot and
        /// the container stack itself is left as it is; only without cooking slots is the stack set
        /// directly.
        /// </summary>
        private void SetStackTemperature(ItemStack? stack, float value)
        {
            if (stack == null)
            {
                return;
            }

            if (this.burnerInventory.CookingSlots.Length > 0)
            {
                foreach (ItemSlot slot in this.burnerInventory.CookingSlots)
                {
                    slot.Itemstack?.Collectible.SetTemperature(this.Api.World, slot.Itemstack, value, true);
                }
                return;
            }

            stack.Collectible.SetTemperature(this.Api.World, stack, value, true);
        }

        /// <summary>
        /// Writes burner state under the attribute names the firepit dialog reads. The input
        /// temperature key is removed when the input is empty so the dialog hides it; the
        /// cooking-container flag and slot count are written as ints.
        /// </summary>
        private void SetBurnerDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetFloat("furnaceTemperature", this.furnaceTemperature);
            dialogTree.SetInt("maxTemperature", this.maxTemperature);
            dialogTree.SetFloat("oreCookingTime", this.inputStackCookingTime);
            dialogTree.SetFloat("maxFuelBurnTime", this.maxFuelBurnTime);
            dialogTree.SetFloat("fuelBurnTime", this.fuelBurnTime);

            if (this.InputSlot.Itemstack != null)
            {
                dialogTree.SetFloat("oreTemperature", this.InputStackTemp());
                dialogTree.SetFloat("maxOreCookingTime", this.InputSlot.Itemstack.Collectible.GetMeltingDuration(this.Api.World, this.burnerInventory, this.InputSlot));
            }
            else
            {
                dialogTree.RemoveAttribute("oreTemperature");
            }

            dialogTree.SetString("outputText", this.burnerInventory.GetOutputText());
            dialogTree.SetInt("haveCookingContainer", this.burnerInventory.HaveCookingContainer ? 1 : 0);
            dialogTree.SetInt("quantityCookingSlots", this.burnerInventory.CookingSlots.Length);
        }
    }
}
