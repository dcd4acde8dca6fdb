/*
 * Block entity for a window pane that holds up to seven items, one per selection box, built on the
 * game's mold rack entity. The inventory's perish speed is scaled by the config's PerishRate. The
 * block class calls TryPut and TryTake to move one item at a time. On the client, a 50 ms tick
 * listener starts, adjusts and stops a looping rain sound based on the climate and rain exposure
 * at the pane. Unloading and removal unregister that listener and dispose of the sound.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace windowstorage
{
    public class BEVanillaPaneStorage : BlockEntityMoldRack
    {
        private long clientTickListener;
        private ILoadedSound rainSound;
        private InventoryGeneric inv;

        public override string InventoryClassName => "windowstorage-vanillapane";
        public override InventoryBase Inventory => inv;

        public BEVanillaPaneStorage()
        {
            // The inventory gets no id or api here. Initialize gives it a position-based id
            // through LateInitialize once Pos and Api are known.
            inv = new InventoryGeneric(7, null, null);
            inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
        }

        /// <summary>
        /// Only perish speed is scaled. With a base multiplier of 1 and a PerishRate of 0.8 the
        /// result is 0.8, so stored food spoils at 80% of the normal rate.
        /// </summary>
        private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType type, ItemStack stack, float baseMul)
        {
            if (type != EnumTransitionType.Perish) return baseMul;
            return baseMul * VanillaPaneStorage.src.block.VanillaPaneStorageConfig.Current.PerishRate;
        }

        public override void Initialize(ICoreAPI api)
        {
            // An entity whose block is missing or air has nothing to attach to. On the client its
            // position is queued to be set to air and its entity removed. No base initialization
            // or tick listener is set up on either side.
            if (Block == null || Block.Id == 0)
            {
                if (api.Side == EnumAppSide.Client && api is ICoreClientAPI capi)
                {
                    capi.Event.EnqueueMainThreadTask(() => {
                        api.World.BlockAccessor.SetBlock(0, Pos);
                        api.World.BlockAccessor.RemoveBlockEntity(Pos);
                        api.World.BlockAccessor.MarkBlockDirty(Pos);
                    }, "ghost-cleanup");
                }
                return;
            }

            base.Initialize(api);
            inv.LateInitialize("windowstorage-vanillapane-" + Pos, api);

            if (api.Side == EnumAppSide.Client)
            {
                capi = api as ICoreClientAPI;
                // The listener id is kept so that unloading and removal can unregister it.
                clientTickListener = RegisterGameTickListener(OnClientTick, 50);
            }
        }

        private void OnSlotModified(int slotId) => MarkDirty(true);

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
        {
            // Builds the inventory if attributes arrive before one exists. The handler is removed
            // before it is added so it is attached only once.
            if (inv == null)
            {
                var capi = Api ?? world.Api;
                inv = new InventoryGeneric(7, $"windowstorage-vanillapane-{Pos}", capi);
                inv.LateInitialize($"windowstorage-vanillapane-{Pos}", capi);
                inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
                inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
            }

            base.FromTreeAttributes(tree, world);
            // Detaching before attaching keeps a single SlotModified handler, even though this
            // method can run many times for the same entity.
            inv.SlotModified -= OnSlotModified;
            inv.SlotModified += OnSlotModified;
        }

        // =====================
        // Sound Logic
        // =====================

        private void OnClientTick(float dt)
        {
            // Whichever branch runs, the sound is left playing only while rain falls on the pane
            // and the configured volume is above zero. Otherwise it is disposed.
            if (capi == null) return;

            if (VanillaPaneStorage.src.block.VanillaPaneStorageConfig.Current.EnableRainSound)
            {
                bool rained = IsRainedOn(Pos);
                float baseVolume = VanillaPaneStorage.src.block.VanillaPaneStorageConfig.Current.RainSoundVolume;

                if (rained && baseVolume > 0)
                {
                    if (rainSound == null || rainSound.IsDisposed || !rainSound.IsPlaying)
                    {
                        StartRainSound();
                    }

                    var climate = capi.World.BlockAccessor.GetClimateAt(Pos);
                    float rainfall = climate?.Rainfall ?? 0f;

                    // The volume is recomputed every tick from rainfall intensity. A base of 0.6
                    // with rainfall of 0.5 gives 0.3. This overrides the start volume set in
                    // StartRainSound within the same tick.
                    float finalVolume = baseVolume * rainfall;
                    rainSound?.SetVolume(finalVolume);
                }
                else
                {
                    DisposeSound(ref rainSound);
                }
            }
            else
            {
                DisposeSound(ref rainSound);
            }
        }

        private void StartRainSound()
        {
            DisposeSound(ref rainSound);

            // The sound loops at the block centre. It is not disposed when it finishes, because
            // DisposeSound controls its lifetime.
            rainSound = capi.World.LoadSound(new SoundParams
            {
                Location = new AssetLocation("game:sounds/environment/rainwindow"),
                ShouldLoop = true,
                Position = Pos.ToVec3f().Add(0.5f, 0.5f, 0.5f),
                DisposeOnFinish = false,
                Volume = VanillaPaneStorage.src.block.VanillaPaneStorageConfig.Current.RainSoundVolume,
                Range = VanillaPaneStorage.src.block.VanillaPaneStorageConfig.Current.RainSoundRange,
                Pitch = 1.0f
            });

            rainSound?.Start();
        }

        private void DisposeSound(ref ILoadedSound sound)
        {
            if (sound != null && !sound.IsDisposed)
            {
                sound.Stop();
                sound.Dispose();
            }
            // The reference is cleared in every case, so callers test only for null to decide
            // whether to start a new sound.
            sound = null;
        }

        private bool IsRainedOn(BlockPos pos)
        {
            if (capi == null) return false;

            var climate = capi.World.BlockAccessor.GetClimateAt(pos);
            // Rain needs rainfall above 0.1 and a temperature above 3. A drier or colder climate
            // counts as no rain.
            if (climate == null || climate.Rainfall <= 0.1f || climate.Temperature <= 3f)
                return false;

            // The pane counts as rained on when its Y is at or above the rain map height, or when
            // rainfall is found within a distance of 2 nearby.
            bool rainedOn = capi.World.BlockAccessor.GetRainMapHeightAt(pos) <= pos.Y ||
                            capi.World.BlockAccessor.GetDistanceToRainFall(pos, 3, 1) <= 2;
            return rainedOn;
        }

        public override void OnBlockRemoved()
        {
            // The tick listener is stopped before the sound is disposed below, so no later tick
            // can start the sound again.
            if (Api?.Side == EnumAppSide.Client && capi != null)
            {
                if (clientTickListener != 0)
                {
                    UnregisterGameTickListener(clientTickListener);
                    clientTickListener = 0;
                }

                capi.Event.EnqueueMainThreadTask(() => {
                    capi.World.BlockAccessor.MarkBlockDirty(Pos);
                    capi.World.BlockAccessor.TriggerNeighbourBlockUpdate(Pos);
                }, "cleanup");
            }

            base.OnBlockRemoved();
            DisposeSound(ref rainSound);
            if (inv != null)
            {
                inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
                inv.SlotModified -= OnSlotModified;
                inv.Clear();
            }
            MarkDirty(true);
        }

        public override void OnBlockUnloaded()
        {
            // Unloading stops the tick and the sound as removal does, but leaves the stored items
            // alone.
            if (Api?.Side == EnumAppSide.Client)
            {
                if (clientTickListener != 0)
                {
                    UnregisterGameTickListener(clientTickListener);
                    clientTickListener = 0;
                }
            }

            base.OnBlockUnloaded();
            DisposeSound(ref rainSound);
            if (inv != null)
            {
                inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
                inv.SlotModified -= OnSlotModified;
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            var cfg = VanillaPaneStorage.src.block.VanillaPaneStorageConfig.Current;

            // Rates within 0.01 of 1 show nothing. A rate of 1.2 shows as 1.2x faster. A rate of
            // 0.8 shows its inverse, 1.25x slower.
            if (Math.Abs(cfg.PerishRate - 1f) > 0.01f)
            {
                if (cfg.PerishRate > 1)
                    dsc.AppendLine(Lang.Get("Stored food perishes {0}x faster", cfg.PerishRate.ToString("0.##")));
                else
                    dsc.AppendLine(Lang.Get("Stored food perishes {0}x slower", (1 / cfg.PerishRate).ToString("0.##")));
            }

            if (forPlayer?.CurrentBlockSelection != null)
            {
                // Selection box indices map one-to-one onto slots, so this names the item under
                // the cursor.
                int index = forPlayer.CurrentBlockSelection.SelectionBoxIndex;
                if (index >= 0 && index < inv.Count)
                {
                    ItemSlot slot = inv[index];
                    if (slot.Empty) dsc.AppendLine(Lang.Get("Empty"));
                    else dsc.AppendLine(slot.Itemstack.GetName());
                }
            }
        }

        protected override float[][] genTransformationMatrices()
        {
            // Each matrix moves to the block centre, rotates by the block's Y rotation, applies
            // the slot offset, then moves back, so the items turn with the pane. X steps by 0.12
            // per slot: slot 0 sits at -0.363 and slot 6 at 0.357.
            float[][] tfMatrices = new float[Inventory.Count][];
            for (int index = 0; index < tfMatrices.Length; index++)
            {
                float x = -0.363f;
                float delta = 0.12f;
                float curX = x + delta * index;
                float y = 0f;
                float z = 0.28f;

                tfMatrices[index] = new Matrixf()
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateYDeg(Block.Shape.rotateY)
                    .Translate(curX, y, z)
                    .Translate(-0.5f, 0f, -0.5f)
                    .Values;
            }
            return tfMatrices;
        }

        public bool TryPut(ItemSlot slot, BlockSelection blockSel)
        {
            // Exactly one item goes into the targeted slot, and only if that slot is empty.
            // Out-of-range or occupied boxes give false.
            int index = blockSel.SelectionBoxIndex;
            if (index < 0 || index >= inv.Count) return false;

            ItemSlot targetSlot = inv[index];
            if (!targetSlot.Empty) return false;

            int putAmount = slot.TryPutInto(Api.World, targetSlot, 1);
            if (putAmount > 0)
            {
                MarkDirty(true);
                Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"),
                    Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16, 1f);
                return true;
            }
            return false;
        }

        public bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            int index = blockSel.SelectionBoxIndex;
            if (index < 0 || index >= inv.Count) return false;

            ItemSlot targetSlot = inv[index];
            if (targetSlot.Empty) return false;

            // The item is taken out first. If the player can't receive it, it is written back into
            // the same slot.
            ItemStack takenStack = targetSlot.TakeOut(1);

            if (byPlayer.InventoryManager.TryGiveItemstack(takenStack))
            {
                MarkDirty(true);
                Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"),
                    Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16, 1f);
                return true;
            }
            else
            {
                targetSlot.Itemstack = takenStack;
                return false;
            }
        }

        private void RefreshNeighbours()
        {
            capi.World.BlockAccessor.MarkBlockDirty(Pos);
            capi.World.BlockAccessor.TriggerNeighbourBlockUpdate(Pos);
        }
    }
}
