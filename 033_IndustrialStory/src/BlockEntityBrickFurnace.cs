/*
 * Runs a fuel-fired smelting furnace that works only while a block whose code path contains
 * "brickfurnacechimney" sits directly above it. The server ticks every 100 ms. Each tick burns
 * fuel from slot 0 and moves the furnace temperature toward 900, or higher with bellows air. It
 * heats slot 1 toward that temperature and smelts it into slot 2 once enough cooking time builds
 * up, and it drops ash into slot 8 for each fuel item burned. State goes to clients through
 * ToTreeAttributes and FromTreeAttributes. The client builds meshes that show whether the furnace
 * is open, whether it is burning, and any crucible or cupel inside, and it plays fire sound and
 * particles.
 */
using System;
using System.IO;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public class BlockEntityBrickFurnace : BlockEntityOpenableContainer, IBellowsAirReceiver, ISlotProvider
    {
        /// <summary>
        /// Particle templates are shared by every furnace, and EmitParticles changes their
        /// positions before each spawn.
        /// </summary>
        static SimpleParticleProperties smallMetalSparks;
        static SimpleParticleProperties smoke;
        ILoadedSound ambientSound;

        /// <summary>
        /// Slot 0 holds fuel, slot 1 the input, slot 2 the output and slot 8 the ash. The cooking
        /// slots hold the contents of a container placed in slot 1.
        /// </summary>
        internal InventoryBrickFurnace inventory;
        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "brickfurnace";
        /// <summary>
        /// Gives the cooking slots of a container in slot 1 to anything that asks this block for
        /// its slots.
        /// </summary>
        public ItemSlot[] Slots => inventory.CookingSlots;

        /// <summary>
        /// Set from the burning fuel's BurnTemperature in Refuel, and saved and synced with the
        /// other fields.
        /// </summary>
        public int maxTemperature;
        public float inputStackCookingTime;
        public float fuelBurnTime;
        public float maxFuelBurnTime;
        /// <summary>
        /// Bonus from bellows air, capped at MaxExtraHeatRate. It decays with game time and is
        /// reset to zero when the furnace is not burning.
        /// </summary>
        private float extraOxygenRate;
        /// <summary>
        /// The calendar hour of the previous smelt tick, used to decay extraOxygenRate by elapsed
        /// game time.
        /// </summary>
        private double lastTickTotalHours;

        public const int BaseTempCap = 900;
        /// <summary>
        /// At this cap the bellows target is 900 * (1 + 0.33333337), which is about 1200 degrees.
        /// </summary>
        private const float MaxExtraHeatRate = 0.33333337f;
        public bool IsBurning => this.fuelBurnTime > 0f;
        public EnumFirepitModel CurrentModel { get; private set; }

        /// <summary>
        /// Starts at 20, the same value the smelt tick uses as the cold target and as the reset
        /// value when the chimney is missing.
        /// </summary>
        public float furnaceTemperature = 20;
        /// <summary>
        /// Updated every 500 ms, so the server can tell whether the temperature changed since the
        /// last sync.
        /// </summary>
        public float prevFurnaceTemperature = 20;
        /// <summary>
        /// Output text is built on the server only. The client keeps the last value it received.
        /// </summary>
        private string cachedOutputText = "";

        /// <summary>
        /// Chooses between the open and the closed body mesh. It is set by a right click and
        /// cleared by the close packet.
        /// </summary>
        private bool isDeviceOpen;
        private GuiDialogBrickFurnace clientDialog;

        /// <summary>
        /// Each mesh is tesselated the first time it is needed and then reused for later redraws of
        /// this block.
        /// </summary>
        private MeshData coalLitMesh;
        private MeshData coalUnlitMesh;

        private MeshData furnaceOpenMesh;
        private MeshData furnaceClosedMesh;

        /// <summary>
        /// Builds both particle templates once. The sparks start as small quads, and the settings
        /// after the constructor turn them into short-lived, weightless cubes of fixed size.
        /// </summary>
        static BlockEntityBrickFurnace()
        {
            smallMetalSparks = new SimpleParticleProperties(
                2, 5,
                ColorUtil.ToRgba(255, 255, 233, 83),
                new Vec3d(),
                new Vec3d(),
                new Vec3f(-3f, 8f, -3f),
                new Vec3f(3f, 12f, 3f),
                .1f,
                1f,
                0.25f,
                0.25f,
                EnumParticleModel.Quad
            )
            {
                WithTerrainCollision = false,
                VertexFlags = 128
            };
            smallMetalSparks.AddPos.Set(1 / 16.0, 0, 1 / 16.0);
            smallMetalSparks.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -0.5f);
            smallMetalSparks.AddPos.Set(1 / 4.0, 3 / 16.0, 1 / 4.0);
            smallMetalSparks.ParticleModel = EnumParticleModel.Cube;
            smallMetalSparks.LifeLength = 0.04f;
            smallMetalSparks.MinQuantity = 1f;
            smallMetalSparks.AddQuantity = 1f;
            smallMetalSparks.MinSize = 0.2f;
            smallMetalSparks.MaxSize = 0.2f;
            smallMetalSparks.GravityEffect = 0f;

            smoke = new SimpleParticleProperties(1, 1, ColorUtil.ToRgba(128, 110, 110, 110), new Vec3d(), new Vec3d(), new Vec3f(-0.2f, 0.3f, -0.2f), new Vec3f(0.2f, 0.3f, 0.2f), 2f, 0, 0.5f, 1f, EnumParticleModel.Quad);
            smoke.SelfPropelled = true;
            smoke.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -255);
            smoke.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 2);
        }

        public BlockEntityBrickFurnace()
        {
            // The block position is not known yet. Initialize sets it and gives the inventory an
            // id built from the block coordinates.
            inventory = new InventoryBrickFurnace("brickfurnace", "brickfurnace-0", null);
        }

        /// <summary>
        /// Links the inventory to this position, starts the 100 ms smelt tick and the 500 ms sync
        /// tick, and seeds the hour counter. Seeding the counter keeps the first oxygen decay step
        /// from covering the whole calendar up to now.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            this.inventory.pos = this.Pos;
            this.inventory.LateInitialize("brickfurnace-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);
            this.inventory.SlotModified += this.OnSlotModified;

            RegisterGameTickListener(OnSmeltTick, 100, 0);
            RegisterGameTickListener(On500msTick, 500, 0);

            lastTickTotalHours = api.World.Calendar.TotalHours;
            updateSoundState();
        }

        /// <summary>
        /// Any slot change is saved. On the client the block is also redrawn, so the fuel and
        /// crucible meshes follow the inventory.
        /// </summary>
        private void OnSlotModified(int slotid)
        {
            MarkDirty();
            if (Api.Side == EnumAppSide.Client)
            {
                MarkDirty(true);
            }
        }

        /// <summary>
        /// Plays the fire loop exactly while fuel time remains. The client smelt tick calls this
        /// every 100 ms, so it has to be safe to repeat.
        /// </summary>
        public void updateSoundState()
        {
            if (fuelBurnTime > 0)
            {
                startSound();
            }
            else
            {
                stopSound();
            }
        }

        /// <summary>
        /// Loads the sound once per furnace and only on the client. It is placed slightly above the
        /// block centre, and later calls do nothing while it exists.
        /// </summary>
        public void startSound()
        {
            if (ambientSound == null)
            {
                if (Api?.Side == EnumAppSide.Client)
                {
                    ambientSound = (Api as ICoreClientAPI).World.LoadSound(new SoundParams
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
        }

        /// <summary>
        /// Stops and disposes the sound and clears the field, so a later startSound loads it again.
        /// </summary>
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
        /// Besides the sound, an open dialog is closed and disposed so it does not outlive the
        /// block.
        /// </summary>
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            stopSound();

            if (clientDialog != null)
            {
                clientDialog.TryClose();
                clientDialog.Dispose();
            }
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            stopSound();
        }

        /// <summary>
        /// Looks for brick furnace placement attributes first, then firepit attributes. It returns
        /// null when the stack has neither or is null.
        /// </summary>
        protected InFirePitProps GetRenderProps(ItemStack contentStack)
        {
            if (contentStack == null)
                return null;

            if (contentStack.ItemAttributes?.KeyExists("inBrickFurnaceProps") == true)
            {
                var props = contentStack.ItemAttributes["inBrickFurnaceProps"].AsObject<InFirePitProps>(null);
                props.Transform.EnsureDefaultValues();
                return props;
            }

            if (contentStack.ItemAttributes?.KeyExists("inFirePitProps") == true)
            {
                var props = contentStack.ItemAttributes["inFirePitProps"].AsObject<InFirePitProps>(null);
                props.Transform.EnsureDefaultValues();
                return props;
            }

            return null;
        }

        /// <summary>
        /// Chooses the content mesh in three steps. A collectible that supplies its own firepit
        /// mesh comes first. Next come placement attributes, tesselated and then transformed. Last
        /// comes a default half-scale mesh raised 0.1 above the floor. CurrentModel is reset to
        /// Normal first, so a stack without any model choice does not keep the previous one.
        /// </summary>
        private MeshData getContentMesh(ItemStack contentStack, ITesselatorAPI tesselator)
        {
            CurrentModel = EnumFirepitModel.Normal;

            if (contentStack == null)
                return null;

            var meshSupplier = contentStack.Collectible as IInFirepitMeshSupplier;
            if (meshSupplier != null)
            {
                EnumFirepitModel model = EnumFirepitModel.Normal;
                MeshData meshData = meshSupplier.GetMeshWhenInFirepit(contentStack, Api.World, Pos, ref model);
                CurrentModel = model;
                if (meshData != null)
                    return meshData;
            }

            InFirePitProps props = GetRenderProps(contentStack);

            if (props != null)
            {
                CurrentModel = props.UseFirepitModel;

                MeshData contentMesh;
                if (contentStack.Class == EnumItemClass.Block)
                {
                    tesselator.TesselateBlock(contentStack.Block, out contentMesh);
                }
                else
                {
                    tesselator.TesselateItem(contentStack.Item, out contentMesh);
                }

                contentMesh.ModelTransform(props.Transform);
                return contentMesh;
            }
            else
            {
                MeshData stackMesh;
                if (contentStack.Class == EnumItemClass.Block)
                {
                    tesselator.TesselateBlock(contentStack.Block, out stackMesh);
                }
                else
                {
                    tesselator.TesselateItem(contentStack.Item, out stackMesh);
                }

                stackMesh.ModelTransform(new ModelTransform()
                {
                    Translation = new Vec3f(0.5f, 0.1f, 0.5f),
                    ScaleXYZ = new Vec3f(0.5f, 0.5f, 0.5f)
                });

                return stackMesh;
            }
        }

        /// <summary>
        /// Returning true means the block's normal mesh is not drawn, so the body, fuel and
        /// contents below make up the whole look.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            // 1. Main body
            MeshData bodyMesh = null;
            if (isDeviceOpen)
            {
                if (furnaceOpenMesh == null)
                {
                    var shape = Api.Assets.TryGet("industrialstory:shapes/block/clay/brickfurnacebase-open.json")?.ToObject<Shape>();
                    if (shape != null)
                        tesselator.TesselateShape(Block, shape, out furnaceOpenMesh);
                }
                bodyMesh = furnaceOpenMesh;
            }
            else
            {
                if (furnaceClosedMesh == null)
                {
                    var shape = Api.Assets.TryGet("industrialstory:shapes/block/clay/brickfurnacebase-closed.json")?.ToObject<Shape>();
                    if (shape != null)
                        tesselator.TesselateShape(Block, shape, out furnaceClosedMesh);
                }
                bodyMesh = furnaceClosedMesh;
            }

            if (bodyMesh != null)
            {
                // The cached mesh is cloned before rotating so the cache stays unrotated. The
                // factor 0.017453292 turns the block's rotateY degrees into radians.
                mesher.AddMeshData(bodyMesh.Clone().Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, base.Block.Shape.rotateY * 0.017453292f, 0), 1);
            }

            // A lit fire takes priority. The unlit coal appears only when nothing is burning and
            // the fuel slot holds something, and an empty, unlit furnace draws no fuel.
            bool lit = fuelBurnTime > 0;
            bool hasFuel = !inventory[0].Empty;
            ModelTransform fuelTf = new ModelTransform
            {
                Translation = new Vec3f(-0.5f, 0f, -0.5f),
                ScaleXYZ = new Vec3f(1f, 1f, 1f)
            }.EnsureDefaultValues();

            MeshData fuelMesh = null;

            if (lit)
            {
                if (coalLitMesh == null)
                {
                    var shape = Api.Assets.TryGet("industrialstory:shapes/block/clay/brickfurnacefuel-lit.json")?.ToObject<Shape>();
                    if (shape != null)
                    {
                        // Fuel shapes use their own textures from the shape file rather than the
                        // block's textures.
                        ITexPositionSource texSource = new ShapeTextureSource(Api as ICoreClientAPI, shape);
                        tesselator.TesselateShape("brickfurnacefuel-lit", shape, out coalLitMesh, texSource);
                    }
                }
                fuelMesh = coalLitMesh;
            }
            else if (hasFuel)
            {
                if (coalUnlitMesh == null)
                {
                    var shape = Api.Assets.TryGet("industrialstory:shapes/block/clay/brickfurnacefuel-unlit.json")?.ToObject<Shape>();
                    if (shape != null)
                    {
                        ITexPositionSource texSource = new ShapeTextureSource(Api as ICoreClientAPI, shape);
                        tesselator.TesselateShape("brickfurnacefuel-unlit", shape, out coalUnlitMesh, texSource);
                    }
                }
                fuelMesh = coalUnlitMesh;
            }

            if (fuelMesh != null)
            {
                mesher.AddMeshData(fuelMesh.Clone()
                    .ModelTransform(fuelTf)
                    .Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, base.Block.Shape.rotateY * 0.017453292f, 0)
                );
            }

            ItemStack stack = inventory[1].Itemstack;
            if (stack != null)
            {
                // Only stacks whose code path contains "crucible" or "cupel" are drawn inside the
                // furnace. Any other input is not shown.
                if (stack.Collectible.Code.Path.Contains("crucible") || stack.Collectible.Code.Path.Contains("cupel"))
                {
                    MeshData contentMesh = getContentMesh(stack, tesselator);
                    if (contentMesh != null)
                    {
                        mesher.AddMeshData(contentMesh.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, base.Block.Shape.rotateY * 0.017453292f, 0));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Saves every field that drives the simulation and the dialog. The output text is
        /// recomputed only on the server, so a client save writes no fresh text.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("furnaceTemperature", this.furnaceTemperature);
            tree.SetInt("maxTemperature", this.maxTemperature);
            tree.SetFloat("inputStackCookingTime", this.inputStackCookingTime);
            tree.SetFloat("fuelBurnTime", this.fuelBurnTime);
            tree.SetFloat("maxFuelBurnTime", this.maxFuelBurnTime);
            tree.SetBool("isDeviceOpen", this.isDeviceOpen);
            tree.SetFloat("extraOxygenRate", this.extraOxygenRate);
            if (Api?.Side == EnumAppSide.Server)
            {
                cachedOutputText = inventory.GetOutputText();
                tree.SetString("outputText", cachedOutputText);
            }
        }

        /// <summary>
        /// Loads the synced state. When the open flag changes, the block is redrawn so the body
        /// mesh switches. When a dialog is open on the client, its values are refreshed and slot 0
        /// is marked dirty so the dialog updates.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            bool prevDeviceOpenState = isDeviceOpen;
            base.FromTreeAttributes(tree, worldForResolving);
            furnaceTemperature = tree.GetFloat("furnaceTemperature");
            maxTemperature = tree.GetInt("maxTemperature");
            inputStackCookingTime = tree.GetFloat("inputStackCookingTime");
            fuelBurnTime = tree.GetFloat("fuelBurnTime");
            maxFuelBurnTime = tree.GetFloat("maxFuelBurnTime");
            isDeviceOpen = tree.GetBool("isDeviceOpen");
            extraOxygenRate = tree.GetFloat("extraOxygenRate");
            cachedOutputText = tree.GetString("outputText", "");

            if (isDeviceOpen != prevDeviceOpenState)
            {
                MarkDirty(true);
            }

            if (Api?.Side == EnumAppSide.Client && clientDialog != null)
            {
                SetDialogValues(clientDialog.Attributes);
                inventory[0].MarkDirty();
            }
        }

        /// <summary>
        /// Copies what the dialog shows into its tree. The ore temperature is read through
        /// InputStackTemp, so with a filled container it is the coldest cooking stack. Output text
        /// falls back to the cached value on the client.
        /// </summary>
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetFloat("fuelBurnTime", this.fuelBurnTime);
            dialogTree.SetFloat("maxFuelBurnTime", this.maxFuelBurnTime);
            dialogTree.SetFloat("inputStackCookingTime", this.inputStackCookingTime);
            dialogTree.SetFloat("maxCookTime", this.maxCookingTime());
            dialogTree.SetFloat("furnaceTemperature", this.furnaceTemperature);
            dialogTree.SetFloat("oreTemperature", this.InputStackTemp);
            dialogTree.SetInt("haveCookingContainer", inventory.HaveCookingContainer ? 1 : 0);
            dialogTree.SetInt("quantityCookingSlots", inventory.CookingSlots.Length);

            if (Api?.Side == EnumAppSide.Server)
            {
                cachedOutputText = inventory.GetOutputText();
            }
            dialogTree.SetString("outputText", cachedOutputText);
        }

        /// <summary>
        /// Lights the furnace only when the fuel slot holds an item with a positive burn
        /// temperature. Refuel then uses one item at once.
        /// </summary>
        public bool TryIgnite()
        {
            if (inventory[0].Empty) return false;

            if (Refuel())
            {
                MarkDirty();
                return true;
            }

            return false;
        }

        /// <summary>
        /// On the client a right click closes an open dialog, or opens a new one filled from the
        /// current state. Both sides mark the furnace open. Only the server's change is saved and
        /// sent to other clients.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                isDeviceOpen = true;
                MarkDirty(true);

                if (clientDialog != null && clientDialog.IsOpened())
                {
                    clientDialog.TryClose();
                    return true;
                }

                SyncedTreeAttribute tree = new SyncedTreeAttribute();
                SetDialogValues(tree);

                clientDialog = new GuiDialogBrickFurnace("Brick Furnace", Inventory, Pos, tree, (ICoreClientAPI)Api);
                clientDialog.TryOpen();
            }

            if (Api.Side == EnumAppSide.Server)
            {
                isDeviceOpen = true;
                MarkDirty();
            }

            return true;
        }

        public override void OnReceivedClientPacket(IPlayer player, int packetid, byte[] data)
        {
            base.OnReceivedClientPacket(player, packetid, data);

            // The close packet from the client means the dialog was closed. The server then switches
            // back to the closed look, and the change reaches clients on sync.
            if (packetid == (int)EnumBlockEntityPacketId.Close && Api.Side == EnumAppSide.Server)
            {
                isDeviceOpen = false;
                MarkDirty();
            }
        }

        /// <summary>
        /// Bellows air counts only while burning. Each puff adds its amount to the bonus, capped at
        /// MaxExtraHeatRate, so with puffs of 0.1 the cap is reached on the fourth.
        /// </summary>
        public void BlowAirInto(IWorldAccessor world, BlockPos pos, float amount, BlockFacing direction)
        {
            if (!IsBurning) return;

            extraOxygenRate = Math.Min(MaxExtraHeatRate, extraOxygenRate + amount);
            MarkDirty();
        }

        /// <summary>
        /// Syncs every 500 ms while burning or after any temperature change, since the 100 ms tick
        /// only syncs on fuel and smelt events. prevFurnaceTemperature is updated on both sides.
        /// </summary>
        private void On500msTick(float dt)
        {
            if (Api is ICoreServerAPI)
            {
                if (IsBurning || prevFurnaceTemperature != furnaceTemperature)
                {
                    MarkDirty();
                }
            }
            prevFurnaceTemperature = furnaceTemperature;
        }

        /// <summary>
        /// The client only shows effects. The server burns fuel, moves the furnace temperature,
        /// heats input and output, and smelts, in that order, so each step sees the temperature
        /// already updated this tick.
        /// </summary>
        private void OnSmeltTick(float dt)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                if (IsBurning && IsStructureComplete())
                {
                    EmitParticles();
                    updateSoundState();
                }
                else
                {
                    stopSound();
                }
                return;
            }

            // Without a chimney, a burning furnace goes out at once, its remaining fuel time is
            // lost and its temperature drops straight to 20.
            if (!IsStructureComplete())
            {
                if (IsBurning)
                {
                    fuelBurnTime = 0;
                    maxFuelBurnTime = 0;
                    furnaceTemperature = 20;
                    MarkDirty();
                }
                return;
            }

            bool update = false;

            if (fuelBurnTime > 0)
            {
                // dt is in seconds, so burn time counts down in real seconds. When it runs out,
                // one more fuel item is used if the slot allows it.
                fuelBurnTime -= dt;

                if (fuelBurnTime <= 0)
                {
                    if (!Refuel())
                    {
                        fuelBurnTime = 0;
                        maxFuelBurnTime = 0;
                        update = true;
                    }
                    else
                    {
                        update = true;
                    }
                }
            }

            double nowHours = Api.World.Calendar.TotalHours;
            double hoursPassed = nowHours - lastTickTotalHours;
            lastTickTotalHours = Api.World.Calendar.TotalHours;

            if (!IsBurning)
            {
                extraOxygenRate = 0;
            }
            else
            {
                // Decay depends on game hours since the last tick. For example, 0.01 hours gives a
                // factor of 0.9, and 0.1 hours or more clears the bonus entirely.
                extraOxygenRate *= Math.Max(0, 1 - (float)(hoursPassed * 10));
            }

            float targetTemperature = 20f;
            if (IsBurning)
            {
                // The target ignores the fuel's burn temperature. It is 900 scaled by the bellows
                // bonus, so 0.2 extra gives 1080.
                targetTemperature = BaseTempCap * (1 + extraOxygenRate);
            }

            float newTemp = changeTemperature(furnaceTemperature, targetTemperature, dt);
            // Changes of 0.01 degrees or less are dropped, so the stored temperature does not
            // creep forward in tiny steps.
            if (Math.Abs(furnaceTemperature - newTemp) > 0.01)
            {
                furnaceTemperature = newTemp;
            }

            if (canHeatInput())
            {
                heatInput(dt);
            }
            else
            {
                // Input that cannot be heated loses all cooking progress at once.
                inputStackCookingTime = 0;
            }
            
            if (canHeatOutput())
            {
                heatOutput(dt);
            }

            // Smelting needs the cooking time to pass the input's melting duration, or 30 when the
            // slot is empty.
            if (canSmeltInput() && inputStackCookingTime > maxCookingTime())
            {
                smeltItems();
                update = true;
            }

            if (update)
            {
                MarkDirty();
            }
        }

        /// <summary>
        /// Fuel counts only with a positive burn temperature. One item is taken, ash is added, and
        /// burn time and its maximum are set to the fuel's burn duration. It returns false and
        /// leaves everything unchanged otherwise.
        /// </summary>
        private bool Refuel()
        {
            ItemSlot fuelslot = inventory[0];
            if (fuelslot.Empty) return false;

            CombustibleProperties fuelcon = fuelslot.Itemstack.Collectible.CombustibleProps;
            if (fuelcon != null && fuelcon.BurnTemperature > 0)
            {
                fuelslot.TakeOut(1);
                fuelslot.MarkDirty();
                this.ProduceAsh();
                this.maxTemperature = fuelcon.BurnTemperature;
                this.fuelBurnTime = fuelcon.BurnDuration;
                this.maxFuelBurnTime = fuelcon.BurnDuration;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on the server only. One wood ash goes into slot 8. If that slot holds another item
        /// or a full stack of ash, nothing is added.
        /// </summary>
        private void ProduceAsh()
        {
            if (Api.Side != EnumAppSide.Server) return;

            Item ash = Api.World.GetItem(new AssetLocation("industrialstory:woodash"));
            if (ash == null) return;

            ItemSlot ashSlot = inventory[8];

            if (ashSlot.Empty)
            {
                ashSlot.Itemstack = new ItemStack(ash, 1);
                ashSlot.MarkDirty();
            }
            else if (ashSlot.Itemstack.Collectible.Id == ash.Id &&
                     ashSlot.Itemstack.StackSize < ashSlot.Itemstack.Collectible.MaxStackSize)
            {
                ashSlot.Itemstack.StackSize++;
                ashSlot.MarkDirty();
            }
        }

        /// <summary>
        /// The step grows with the gap: dt is multiplied by 1 + gap/28. From 20 toward 900 with dt
        /// 0.1, the step is 0.1 + 0.1 * 880 / 28 = 3.24, giving 23.24. It snaps to the target when
        /// the gap is smaller than the step or under one degree.
        /// </summary>
        public float changeTemperature(float fromTemp, float toTemp, float dt)
        {
            float diff = Math.Abs(fromTemp - toTemp);
            dt += dt * (diff / 28);

            if (diff < dt)
                return toTemp;

            if (fromTemp > toTemp)
                dt = -dt;

            if (Math.Abs(fromTemp - toTemp) < 1)
                return toTemp;

            return fromTemp + dt;
        }

        /// <summary>
        /// Heats the input toward the furnace temperature, then builds cooking time once it is at
        /// or above its melting point.
        /// </summary>
        public void heatInput(float dt)
        {
            ItemSlot inputSlot = inventory[1];
            ItemStack inputStack = inputSlot.Itemstack;
            if (inputStack == null) return;

            float oreTemperature = InputStackTemp;
            float prevOreTemperature = oreTemperature;
            float meltingpoint = inputStack.Collectible.GetMeltingPoint(Api.World, inventory, inputSlot);

            if (oreTemperature < furnaceTemperature)
            {
                // The rate factor is 1 plus the gap divided by 30, capped at 2.6. With the ore at
                // 20 and the furnace at 900, the rate is 2.6 * 0.1 = 0.26, and changeTemperature
                // then scales that to a step of about 8.4 degrees.
                float heatResistanceOreHeat = 1 + GameMath.Clamp((furnaceTemperature - oreTemperature) / 30, 0f, 1.6f);
                float degreesPerSecond = heatResistanceOreHeat * dt;

                if (prevOreTemperature >= meltingpoint)
                {
                    // Once at or above its melting point, the stack heats eleven times slower.
                    degreesPerSecond /= 11;
                }

                float newTemp = changeTemperature(oreTemperature, furnaceTemperature, degreesPerSecond);
                // Takes the larger of two limits, the combustible MaxTemperature and a
                // maxTemperature item attribute. Zero means there is no limit, so the temperature
                // is capped only when one of them is positive.
                int maxTempCap = Math.Max(
                    inputStack.Collectible.CombustibleProps is null ? 0 : inputStack.Collectible.CombustibleProps.MaxTemperature,
                    inputStack.ItemAttributes?["maxTemperature"] == null ? 0 : inputStack.ItemAttributes["maxTemperature"].AsInt(0));

                if (maxTempCap > 0)
                    newTemp = Math.Min(maxTempCap, newTemp);

                if (oreTemperature != newTemp)
                {
                    InputStackTemp = newTemp;
                    prevOreTemperature = newTemp;
                }
            }

            if (prevOreTemperature >= meltingpoint)
            {
                // The rate is the whole-number ratio of temperature to melting point, clamped to
                // 1..30. At 1200 against 1000 it adds dt per tick, and at 2100 it adds 2 * dt.
                float meltRatio = prevOreTemperature / meltingpoint;
                this.inputStackCookingTime += GameMath.Clamp((int)meltRatio, 1, 30) * dt;
            }
            else if (inputStackCookingTime > 0)
            {
                // Below the melting point, progress drops by a whole unit per tick, however long
                // the tick was.
                this.inputStackCookingTime--;
            }
        }

        /// <summary>
        /// The collectible's DoSmelt moves the result into slot 2. Afterwards the temperature of
        /// whatever stays in slot 1 is set to 20 and cooking time starts over.
        /// </summary>
        public void smeltItems()
        {
            inventory[1].Itemstack.Collectible.DoSmelt(Api.World, this, inventory[1], inventory[2]);
            InputStackTemp = 20;
            this.inputStackCookingTime = 0;
            MarkDirty();
        }

        public float InputStackTemp
        {
            // With a filled container, this reads the coldest cooking stack, so smelting waits for
            // the slowest content.
            get { return GetTemp(inventory[1].Itemstack); }
            set { SetTemp(inventory[1].Itemstack, value); }
        }

        /// <summary>
        /// With a container, this returns the lowest temperature among the filled cooking slots. An
        /// empty container, or an input that is not a container, reports the stack's own
        /// temperature. A null stack counts as 20.
        /// </summary>
        float GetTemp(ItemStack stack)
        {
            if (stack == null) return 20;

            if (inventory.HaveCookingContainer)
            {
                bool found = false;
                float temp = 0;
                for (int i = 0; i < inventory.CookingSlots.Length; i++)
                {
                    var cookingStack = inventory.CookingSlots[i].Itemstack;
                    if (cookingStack != null)
                    {
                        float cookingTemp = cookingStack.Collectible.GetTemperature(Api.World, cookingStack);
                        temp = found ? Math.Min(temp, cookingTemp) : cookingTemp;
                        found = true;
                    }
                }

                if (!found)
                {
                    return stack.Collectible.GetTemperature(Api.World, stack);
                }
                else
                {
                    return temp;
                }
            }
            else
            {
                return stack.Collectible.GetTemperature(Api.World, stack);
            }
        }

        /// <summary>
        /// Writes the same temperature to every filled cooking slot and to the stack itself, so a
        /// container and its contents stay equal.
        /// </summary>
        void SetTemp(ItemStack stack, float value)
        {
            if (stack == null) return;

            if (inventory.HaveCookingContainer)
            {
                for (int i = 0; i < inventory.CookingSlots.Length; i++)
                {
                    if (inventory.CookingSlots[i].Itemstack != null)
                    {
                        inventory.CookingSlots[i].Itemstack.Collectible.SetTemperature(Api.World, inventory.CookingSlots[i].Itemstack, value, true);
                    }
                }
                stack.Collectible.SetTemperature(Api.World, stack, value, true);
            }
            else
            {
                stack.Collectible.SetTemperature(Api.World, stack, value, true);
            }
        }

        public float maxCookingTime()
        {
            if (inventory[1].Empty) return 30;

            return inventory[1].Itemstack.Collectible.GetMeltingDuration(Api.World, inventory, inventory[1]);
        }

        /// <summary>
        /// Cooked containers and meals are never heated. Input that cannot be smelted is heated
        /// only when its allowHeating attribute is true.
        /// </summary>
        public bool canHeatInput()
        {
            ItemSlot inputslot = inventory[1];
            if (inputslot.Empty) return false;
            if (inputslot.Itemstack.Collectible is BlockCookedContainer) return false;
            if (inputslot.Itemstack.Collectible is BlockMeal) return false;

            if (!canSmeltInput())
            {
                return inputslot.Itemstack.ItemAttributes?["allowHeating"]?.AsBool(false) ?? false;
            }

            return true;
        }

        /// <summary>
        /// Calling this has a side effect: OnSmeltAttempt may change the inventory, and a true
        /// result marks the furnace dirty. Input that requires a container is never smelted
        /// directly.
        /// </summary>
        public bool canSmeltInput()
        {
            ItemSlot inputSlot = inventory[1];
            ItemSlot outputSlot = inventory[2];
            if (inputSlot.Empty) return false;

            if (inputSlot.Itemstack.Collectible.OnSmeltAttempt(inventory))
            {
                MarkDirty();
            }

            return inputSlot.Itemstack.Collectible.CanSmelt(Api.World, this, inputSlot.Itemstack, outputSlot.Itemstack) &&
                   (inputSlot.Itemstack.Collectible.CombustibleProps == null || !inputSlot.Itemstack.Collectible.CombustibleProps.RequiresContainer);
        }

        /// <summary>
        /// The output keeps heating only when its allowHeating attribute is true. Otherwise it
        /// cools by its own rules.
        /// </summary>
        public bool canHeatOutput()
        {
            ItemSlot outputslot = inventory[2];
            if (outputslot.Empty) return false;

            return outputslot.Itemstack.ItemAttributes?["allowHeating"]?.AsBool(false) ?? false;
        }

        /// <summary>
        /// Uses the same rate factor and maximum temperature limit as heatInput, without the
        /// slowdown at the melting point.
        /// </summary>
        public void heatOutput(float dt)
        {
            ItemStack outstack = inventory[2].Itemstack;
            if (outstack == null) return;

            float oretemp = outstack.Collectible.GetTemperature(Api.World, outstack);
            if (oretemp < furnaceTemperature)
            {
                float heatResistanceOreHeat = 1 + GameMath.Clamp((furnaceTemperature - oretemp) / 30, 0f, 1.6f);
                float degreesPerSecond = heatResistanceOreHeat * dt;

                float newTemp = changeTemperature(oretemp, furnaceTemperature, degreesPerSecond);
                int maxTempCap = Math.Max(
                    outstack.Collectible.CombustibleProps is null ? 0 : outstack.Collectible.CombustibleProps.MaxTemperature,
                    outstack.ItemAttributes?["maxTemperature"] == null ? 0 : outstack.ItemAttributes["maxTemperature"].AsInt(0));

                if (maxTempCap > 0)
                    newTemp = Math.Min(maxTempCap, newTemp);

                if (oretemp != newTemp)
                {
                    outstack.Collectible.SetTemperature(Api.World, outstack, newTemp);
                }
            }
        }

        /// <summary>
        /// Smoke rises from near the top centre on about four ticks in five. Above 500 degrees,
        /// sparks also come out on about one tick in three.
        /// </summary>
        private void EmitParticles()
        {
            if (Api.World.Rand.Next(5) > 0)
            {
                smoke.MinPos.Set(Pos.X + 0.5 - 0.125, Pos.Y + 0.5, Pos.Z + 0.5 - 0.125);
                smoke.AddPos.Set(0.25, 0, 0.25);
                Api.World.SpawnParticles(smoke);
            }

            if (furnaceTemperature > 500 && Api.World.Rand.Next(3) == 0)
            {
                smallMetalSparks.MinPos.Set(Pos.X + 0.5, Pos.Y + 0.2, Pos.Z + 0.5);
                smallMetalSparks.MinVelocity = new Vec3f(-0.5f, 0.3f, -0.5f);
                smallMetalSparks.AddVelocity = new Vec3f(1f, 0.6f, 1f);
                Api.World.SpawnParticles(smallMetalSparks);
            }
        }

        /// <summary>
        /// The check is a substring match on the block code path, so any block whose code contains
        /// that text counts as a chimney.
        /// </summary>
        private bool IsStructureComplete()
        {
            // Only requires the chimney block on top
            if (!Api.World.BlockAccessor.GetBlock(Pos.UpCopy(1)).Code.Path.Contains("brickfurnacechimney"))
            {
                return false;
            }
            return true;
        }
    }
}
