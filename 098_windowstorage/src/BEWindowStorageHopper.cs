/*
 * Runs a seven-slot storage block with a hopper that can be opened or closed. The open state
 * changes how fast stored food perishes, which animation plays and how loud the rain and wind
 * loops are. The isOpen flag is the shared state: it is saved in the tree attributes and read back
 * in FromTreeAttributes, and on the client a change there replays ToggleOpen so the animation
 * follows the server. On the client, a 50 ms tick listener set up in Initialize starts, retunes or
 * disposes the two sound loops. TryPut and TryTake move one item at a time between a player slot
 * and the slot picked by the selection box index.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using System.Text;
using Vintagestory.API.Config;
using System.Linq;
using System;

namespace windowstorage
{
    public class BEWindowStorageHopper : BlockEntityMoldRack
    {
        /// <summary>
        /// Drives the perish multiplier, the sound volumes and ranges, and the animation choice. It
        /// is persisted under "isOpen", and a freshly placed block starts closed.
        /// </summary>
        private bool isOpen = false;
        /// <summary>
        /// Holds the id of the client tick listener; 0 means none is registered, which lets both
        /// teardown paths unregister it at most once.
        /// </summary>
        private long clientTickListener;
        private ILoadedSound rainSound;
        private ILoadedSound windSound;
        private BlockEntityAnimationUtil animUtil;

        private InventoryGeneric inv;

        public bool IsOpenDebug => isOpen;
        public override string InventoryClassName => "windowstorage-hopper";
        public override InventoryBase Inventory => inv;

        public BEWindowStorageHopper()
        {
            // Create inventory with 7 slots
            inv = new InventoryGeneric(7, null, null);
            // Perishing in every slot is scaled through this hook, so it is hooked up when the
            // inventory is created.
            inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
        }

        /// <summary>
        /// Only perish transitions are changed; other transitions keep the base multiplier. For
        /// example, a base of 1 with PerishRateClosed 0.5 makes food spoil at half speed while the
        /// hopper is closed.
        /// </summary>
        private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType type, ItemStack stack, float baseMul)
        {
            if (type != EnumTransitionType.Perish) return baseMul;
            return isOpen ? baseMul * WindowStorageConfig.Current.PerishRateOpen : baseMul * WindowStorageConfig.Current.PerishRateClosed;
        }

        private void PlaySlideSound()
        {
            if (capi == null) return;
            capi.World.PlaySoundAt(new AssetLocation("game", "sounds/effect/swoosh.ogg"), (double)(Pos.X + 0.5f), (double)(Pos.Y + 0.5f), (double)(Pos.Z + 0.5f), null, true, 16f, 0.8f);
        }

        public void ToggleOpen()
        {
            // The flag flips on both sides. The server marks the block dirty so the new state
            // reaches clients, while the client replays the animation and sounds locally.
            isOpen = !isOpen;
            if (Api.Side == EnumAppSide.Server)
            {
                this.MarkDirty(true);
            }

            if (Api.Side == EnumAppSide.Client)
            {
                // The animator may be missing if Initialize ran before the block was ready or
                // setup failed, so one more attempt is made here; the null check below skips
                // animation if it still fails.
                if (animUtil == null)
                {
                    InitializeAnimationUtil();
                }

                if (animUtil != null)
                {
                    // Both animation codes are stopped first, so the open and closed animations
                    // never run together.
                    animUtil.StopAnimation("open");
                    animUtil.StopAnimation("closed");
                    PlaySlideSound();
                    animUtil.StartAnimation(new AnimationMetaData
                    {
                        Animation = isOpen ? "open" : "closed",
                        Code = isOpen ? "open" : "closed",
                        AnimationSpeed = WindowStorageConfig.Current.AnimationSpeed,
                        EaseInSpeed = WindowStorageConfig.Current.AnimationSpeed,
                        EaseOutSpeed = WindowStorageConfig.Current.AnimationSpeed,
                    });
                }

                // Opening in wind starts the wind loop at once, without waiting for the next
                // client tick to notice.
                if (isOpen && WindowStorageConfig.Current.EnableWindSound && IsWindy(Pos))
                {
                    if (windSound == null || windSound.IsDisposed || !windSound.IsPlaying)
                    {
                        StartWindSound();
                    }
                }
            }
        }

        public override void Initialize(ICoreAPI api)
        {
            // A block entity without a real block (missing, or id 0) is not initialized. On the
            // client, clearing the block and entity at that position is queued on the main thread,
            // and then the method returns before any listener or animator is set up.
            if (Block == null || Block.Id == 0)
            {
                if (api.Side == EnumAppSide.Client && api is ICoreClientAPI capi)
                {
                    capi.Event.EnqueueMainThreadTask(() =>
                    {
                        api.World.BlockAccessor.SetBlock(0, Pos);
                        api.World.BlockAccessor.RemoveBlockEntity(Pos);
                        api.World.BlockAccessor.MarkBlockDirty(Pos);
                    }, "ghost-cleanup");
                }
                return;
            }

            base.Initialize(api);
            // The inventory id includes the position, so each block at a different position gets
            // its own id.
            inv.LateInitialize($"windowstorage-hopper-{Pos}", api);

            if (api.Side == EnumAppSide.Client)
            {
                this.capi = api as ICoreClientAPI;
                InitializeAnimationUtil();

                if (animUtil != null)
                {
                    // Starts the animation that matches the loaded state, so a hopper that was
                    // saved open appears open when it loads.
                    animUtil.StartAnimation(new AnimationMetaData
                    {
                        Animation = isOpen ? "open" : "closed",
                        Code = isOpen ? "open" : "closed",
                        AnimationSpeed = WindowStorageConfig.Current.AnimationSpeed,
                    });
                }

                // A 50 ms interval gives about twenty sound updates per second.
                clientTickListener = RegisterGameTickListener(OnClientTick, 50);
            }
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            // Only the server resets the state here; the dirty mark then sends the closed state to
            // clients.
            if (Api?.Side == EnumAppSide.Server)
            {
                isOpen = false;
                this.MarkDirty(true);
            }
        }

        private void InitializeAnimationUtil()
        {
            if (capi == null || Block == null) return;
            // Any earlier animator is disposed first, so a second call does not leave the old one
            // running.
            animUtil?.Dispose();
            animUtil = null;

            try
            {
                animUtil = new BlockEntityAnimationUtil(capi, this);
                var shape = capi.Assets.TryGet("windowstorage:shapes/block/windowstorage/openclose-hopper.json")?.ToObject<Shape>();

                if (shape == null)
                {
                    Api.Logger.Warning("[WindowStorage] Failed to load animation shape for hopper at {0}", Pos);
                    return;
                }

                var tex = capi.Tesselator.GetTextureSource(Block);
                // The animator uses the same Y rotation as the block shape, so the animated model
                // lines up with how the block was placed.
                float rotateY = Block.Shape?.rotateY ?? 0f;
                animUtil.InitializeAnimator("normal-hopper", shape, tex, new Vec3f(0, rotateY, 0));
            }
            catch (Exception ex)
            {
                Api.Logger.Error("[WindowStorage] Error initializing animation at {0}: {1}", Pos, ex.Message);
                // On an exception the field is cleared, so every caller's null check skips
                // animation instead of using a half-built animator.
                animUtil = null;
            }
        }

        private void OnSlotModified(int slotId)
        {
            this.MarkDirty(true);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
        {
            if (inv == null)
            {
                // Falls back to the world's API because Api may not be set yet when attributes
                // load before Initialize.
                var api = Api ?? world.Api;
                inv = new InventoryGeneric(7, "windowstorage-hopper-" + Pos, api, null);
                inv.LateInitialize("windowstorage-hopper-" + Pos, api);
                // Removing the handlers before adding them keeps them from being attached twice if
                // this path runs again.
                inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
                inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
            }

            bool wasOpen = isOpen;
            isOpen = tree.GetBool("isOpen", false);
            base.FromTreeAttributes(tree, world);

            // When the loaded state differs from the current one on a client with an animator, the
            // old value is put back and ToggleOpen flips it to the new one. This way the same
            // animation and sound path runs as for a local toggle. For example, if wasOpen is
            // false and the tree says true, isOpen is set back to false and ToggleOpen makes it
            // true.
            if (wasOpen != isOpen && animUtil != null && Api?.Side == EnumAppSide.Client)
            {
                isOpen = wasOpen;
                ToggleOpen();
            }

            // Unsubscribing first keeps a single OnSlotModified handler across repeated loads.
            inv.SlotModified -= OnSlotModified;
            inv.SlotModified += OnSlotModified;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetBool("isOpen", isOpen);
        }

        private void OnClientTick(float dt)
        {
            if (capi == null) return;
            HandleRainSound();
            HandleWindSound();
        }

        private void HandleRainSound()
        {
            if (!WindowStorageConfig.Current.EnableRainSound)
            {
                DisposeSound(ref rainSound);
                return;
            }

            bool rainSoundCondition = IsRainedOn(Pos);
            float closedRainVolumeModifier = WindowStorageConfig.Current.RainSoundClosedMultiplier;

            // Rain is heard when the block is rained on and either the hopper is open or the
            // closed multiplier is above zero. A multiplier of 0 silences rain while closed.
            if (rainSoundCondition && (isOpen || closedRainVolumeModifier > 0))
            {
                float expectedRange = isOpen ? WindowStorageConfig.Current.RainSoundRange : WindowStorageConfig.Current.RainSoundRange * closedRainVolumeModifier;
                // The loop is restarted when its range no longer matches the current state. For
                // example, with range 16 and closed multiplier 0.5 the closed range is 8; opening
                // makes the expected range 16, so the sound is rebuilt.
                if (rainSound == null || rainSound.IsDisposed || !rainSound.IsPlaying || rainSound.Params.Range != expectedRange)
                {
                    StartRainSound();
                }

                ClimateCondition climate = capi.World.BlockAccessor.GetClimateAt(Pos);
                float rainVolume = climate?.Rainfall ?? 0f;

                float modifiedVolume = isOpen ? WindowStorageConfig.Current.RainSoundVolume : WindowStorageConfig.Current.RainSoundVolume * closedRainVolumeModifier;
                // Volume follows the local rainfall. For example, a volume of 0.8 with rainfall
                // 0.5 gives 0.4, and when no climate data is found the rainfall counts as 0, so
                // the volume is 0.
                float desiredVolume = modifiedVolume * rainVolume;
                rainSound?.SetVolume(desiredVolume);
            }
            else
            {
                DisposeSound(ref rainSound);
            }
        }

        private void HandleWindSound()
        {
            if (!WindowStorageConfig.Current.EnableWindSound)
            {
                DisposeSound(ref windSound);
                return;
            }

            bool windSoundCondition = IsWindy(Pos);
            float closedWindVolumeModifier = WindowStorageConfig.Current.WindSoundClosedMultiplier;

            if (windSoundCondition && (isOpen || closedWindVolumeModifier > 0))
            {
                // Unlike rain, the wind loop is only restarted when it has stopped or been
                // disposed, so its range and pitch stay as they were when it started.
                if (windSound == null || windSound.IsDisposed || !windSound.IsPlaying)
                {
                    StartWindSound();
                }

                float windSpeed = (float)capi.World.BlockAccessor.GetWindSpeedAt(Pos).Length();
                // Wind speed is scaled by 3 and clamped to 0..1. For example, a speed of 0.2 gives
                // 0.6, and 0.5 would give 1.5, which is capped at 1.
                float windVolume = GameMath.Clamp(windSpeed * 3f, 0f, 1f);

                float modifiedVolume = isOpen ? WindowStorageConfig.Current.WindSoundVolume : WindowStorageConfig.Current.WindSoundVolume * closedWindVolumeModifier;
                // For example, a wind volume setting of 0.5, closed multiplier 0.3 and wind factor
                // 0.6 give 0.5 × 0.3 × 0.6 = 0.09.
                float desiredVolume = modifiedVolume * windVolume;
                windSound?.SetVolume(desiredVolume);
            }
            else
            {
                DisposeSound(ref windSound);
            }
        }

        private void StartRainSound()
        {
            // The previous loop is released before a new one is loaded, so only one rain loop
            // exists per block.
            DisposeSound(ref rainSound);

            Vec3f offset = new Vec3f(0.5f, 0.5f, 0.5f);
            string soundFile = "game:sounds/environment/rainwindow";
            float baseVolume = isOpen ? WindowStorageConfig.Current.RainSoundVolume : WindowStorageConfig.Current.RainSoundVolume * WindowStorageConfig.Current.RainSoundClosedMultiplier;
            float range = isOpen ? WindowStorageConfig.Current.RainSoundRange : WindowStorageConfig.Current.RainSoundRange * WindowStorageConfig.Current.RainSoundClosedMultiplier;

            // The loop is kept after it finishes (DisposeOnFinish false), because HandleRainSound
            // stops and disposes it itself.
            rainSound = capi.World.LoadSound(new SoundParams
            {
                Location = new AssetLocation(soundFile),
                ShouldLoop = true,
                Position = Pos.ToVec3f().Add(offset),
                DisposeOnFinish = false,
                Volume = baseVolume,
                Range = range,
                Pitch = 1f
            });

            rainSound?.Start();
        }

        private void StartWindSound()
        {
            DisposeSound(ref windSound);

            Vec3f offset = new Vec3f(0.5f, 0.5f, 0.5f);
            string soundFile = "windowstorage:sounds/wind-window";
            float baseVolume = isOpen ? WindowStorageConfig.Current.WindSoundVolume : WindowStorageConfig.Current.WindSoundVolume * WindowStorageConfig.Current.WindSoundClosedMultiplier;
            float range = isOpen ? WindowStorageConfig.Current.WindSoundRange : WindowStorageConfig.Current.WindSoundRange * WindowStorageConfig.Current.WindSoundClosedMultiplier;
            // A random pitch between 0.8 and 1.0 varies the wind loop from one block to another.
            float pitch = 0.8f + (float)(Api.World.Rand.NextDouble() * 0.2);

            windSound = capi.World.LoadSound(new SoundParams
            {
                Location = new AssetLocation(soundFile),
                ShouldLoop = true,
                Position = Pos.ToVec3f().Add(offset),
                DisposeOnFinish = false,
                Volume = baseVolume,
                Range = range,
                Pitch = pitch
            });

            windSound?.Start();
        }

        /// <summary>
        /// Takes the field by reference so it is set to null, which makes the null checks in the
        /// Handle methods and ToggleOpen start a new sound later.
        /// </summary>
        private void DisposeSound(ref ILoadedSound sound)
        {
            if (sound != null && !sound.IsDisposed)
            {
                sound.Stop();
                sound.Dispose();
            }
            sound = null;
        }

        private bool IsRainedOn(BlockPos pos)
        {
            if (capi == null) return false;

            ClimateCondition climate = capi.World.BlockAccessor.GetClimateAt(pos);
            // No rain is reported when rainfall is at or below 0.1 or the temperature is at or
            // below 3.
            if (climate == null || climate.Rainfall <= 0.1f || climate.Temperature <= 3f) return false;

            // Exposed means no block above intercepts rain (the rain map height is at or below
            // this Y), or a nearby rained-on spot found by the search is within 2 blocks.
            return capi.World.BlockAccessor.GetRainMapHeightAt(pos) <= pos.Y || capi.World.BlockAccessor.GetDistanceToRainFall(pos, 3, 1) <= 2;
        }

        private bool IsWindy(BlockPos pos)
        {
            if (capi == null) return false;

            float windSpeed = (float)capi.World.BlockAccessor.GetWindSpeedAt(pos).Length();
            // Wind speeds of 0.02 or less count as calm; otherwise the same exposure test as for
            // rain is used.
            if (windSpeed <= 0.02f) return false;

            return capi.World.BlockAccessor.GetRainMapHeightAt(pos) <= pos.Y || capi.World.BlockAccessor.GetDistanceToRainFall(pos, 3, 1) <= 2;
        }

        public override void OnBlockRemoved()
        {
            if (Api?.Side == EnumAppSide.Client && capi != null)
            {
                if (clientTickListener != 0)
                {
                    UnregisterGameTickListener(clientTickListener);
                    clientTickListener = 0;
                }

                if (animUtil != null)
                {
                    animUtil.StopAnimation("open");
                    animUtil.StopAnimation("closed");
                    animUtil.Dispose();
                    animUtil = null;
                }

                // The redraw and neighbour update are queued on the main thread so they run after
                // removal finishes.
                capi.Event.EnqueueMainThreadTask(() =>
                {
                    capi.World.BlockAccessor.MarkBlockDirty(Pos);
                    capi.World.BlockAccessor.TriggerNeighbourBlockUpdate(Pos);
                }, "cleanup");
            }

            base.OnBlockRemoved();
            DisposeSound(ref rainSound);
            DisposeSound(ref windSound);

            if (inv != null)
            {
                inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
                inv.SlotModified -= OnSlotModified;
                // Unlike unloading, removal clears the stored items after the handlers are
                // detached.
                inv.Clear();
            }

            this.MarkDirty(true);
        }

        public override void OnBlockUnloaded()
        {
            // Unloading tears down the same client resources as removal but keeps the inventory
            // contents.
            if (Api?.Side == EnumAppSide.Client)
            {
                if (clientTickListener != 0)
                {
                    UnregisterGameTickListener(clientTickListener);
                    clientTickListener = 0;
                }

                if (animUtil != null)
                {
                    animUtil.StopAnimation("open");
                    animUtil.StopAnimation("closed");
                    animUtil.Dispose();
                    animUtil = null;
                }
            }

            base.OnBlockUnloaded();
            DisposeSound(ref rainSound);
            DisposeSound(ref windSound);

            if (inv != null)
            {
                inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
                inv.SlotModified -= OnSlotModified;
            }
        }

        private float GetPerishRate()
        {
            return isOpen ? WindowStorageConfig.Current.PerishRateOpen : WindowStorageConfig.Current.PerishRateClosed;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            string state = isOpen ? Lang.Get("Open") : Lang.Get("Closed");
            dsc.AppendLine(Lang.Get("Hopper: {0}", state));

            float rate = GetPerishRate();
            // Rates within 0.01 of 1 print no line. For example, a rate of 1.5 prints "1.5x
            // faster", and a rate of 0.5 prints the inverse, "2x slower".
            if (Math.Abs(rate - 1.0f) > 0.01f)
            {
                if (rate > 1.0f) dsc.AppendLine(Lang.Get("Stored food perishes {0}x faster", rate.ToString("0.##")));
                else dsc.AppendLine(Lang.Get("Stored food perishes {0}x slower", (1.0f / rate).ToString("0.##")));
            }

            if (forPlayer?.CurrentBlockSelection != null)
            {
                int slotIndex = forPlayer.CurrentBlockSelection.SelectionBoxIndex;
                // The selection box index doubles as the slot index, so only boxes 0 to 6 show a
                // slot's contents.
                if (slotIndex >= 0 && slotIndex < inv.Count)
                {
                    var slot = inv[slotIndex];
                    if (slot.Empty) dsc.AppendLine(Lang.Get("Empty"));
                    else dsc.AppendLine(slot.Itemstack.GetName());
                }
            }
        }

        /// <summary>
        /// Generate transformation matrices for 7 slots in a single row
        /// Slots are arranged horizontally with spacing, all at same height and depth
        /// </summary>
        protected override float[][] genTransformationMatrices()
        {
            float[][] tfMatrices = new float[Inventory.Count][];

            for (int i = 0; i < tfMatrices.Length; i++)
            {
                // Calculate horizontal position with spacing
                // Start from left (-0.363 relative center) and move right
                float startX = -0.363f;
                float spacing = 0.12f; // Space between slots
                // For slot 0, x is -0.363, and for slot 6 it is -0.363 + 0.72 = 0.357.
                float x = startX + (spacing * i);

                // All slots at same height and depth
                float y = 0.06f; // Slightly above base
                float z = 0.28f; // Near front edge

                // The matrix moves to the block centre, rotates by the block's Y rotation, applies
                // the slot offset and moves back, so the row turns with the block.
                tfMatrices[i] = new Matrixf()
                    .Translate(0.5f, 0, 0.5f)
                    .RotateYDeg(Block.Shape?.rotateY ?? 0)
                    .Translate(x, y, z)
                    .Translate(-0.5f, 0, -0.5f)
                    .Values;
            }

            return tfMatrices;
        }

        public bool TryPut(ItemSlot slot, BlockSelection blockSel)
        {
            int slotIndex = blockSel.SelectionBoxIndex;
            if (slotIndex < 0 || slotIndex >= inv.Count) return false;

            ItemSlot targetSlot = inv[slotIndex];
            // Only empty slots accept an item, and only one item is moved, so each slot holds at
            // most one item placed this way.
            if (!targetSlot.Empty) return false;

            int moved = slot.TryPutInto(Api.World, targetSlot, 1);
            if (moved > 0)
            {
                MarkDirty(true);
                Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16f, 1f);
                return true;
            }
            return false;
        }

        public bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            int slotIndex = blockSel.SelectionBoxIndex;
            if (slotIndex < 0 || slotIndex >= inv.Count) return false;

            ItemSlot sourceSlot = inv[slotIndex];
            if (sourceSlot.Empty) return false;

            ItemStack taken = sourceSlot.TakeOut(1);
            // If the player cannot receive the item, the taken stack is written back into the slot
            // and nothing is marked dirty.
            if (byPlayer.InventoryManager.TryGiveItemstack(taken))
            {
                MarkDirty(true);
                Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16f, 1f);
                return true;
            }
            else
            {
                sourceSlot.Itemstack = taken;
                return false;
            }
        }
    }
}
