/*
 * Runs a sliding window shelf with seven single-item slots. Open or closed state scales how fast
 * stored food perishes, picks the slide animation on clients, and sets the volume of looping rain
 * and wind sounds. ToggleOpen flips the state and the server marks it dirty. ToTreeAttributes and
 * FromTreeAttributes carry it to clients, where a changed value replays ToggleOpen so the
 * animation follows. Initialize sets up the inventory, the animator and a client tick that starts,
 * adjusts or disposes both sounds. OnBlockRemoved and OnBlockUnloaded tear down the listener,
 * animator, sounds and inventory handlers.
 */
using System;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace windowstorage;

/// <summary>
/// Derives from the game's mold rack entity and replaces its inventory, slot transforms and block
/// info text.
/// </summary>
public class BEWindowStorageSliding : BlockEntityMoldRack
{
    /// <summary>
    /// Only persisted field of this class; read by the perish multiplier, animation choice and
    /// sound volume and range.
    /// </summary>
    private bool isOpen = false;
    /// <summary>
    /// Zero means no tick listener is registered, so teardown checks it before unregistering.
    /// </summary>
    private long clientTickListener;
    /// <summary>
    /// Client-only looping sound; null when not playing, because DisposeSound always clears the
    /// reference.
    /// </summary>
    private ILoadedSound? rainSound;
    private ILoadedSound? windSound;
    /// <summary>
    /// Stays null on the server and after a failed InitializeAnimationUtil, so every use checks it
    /// first.
    /// </summary>
    private BlockEntityAnimationUtil? animUtil;

    public bool IsOpenDebug => isOpen;
    public override string InventoryClassName => "windowstorage-sliding";

    private InventoryGeneric inv;
    public override InventoryBase Inventory => inv;

    public BEWindowStorageSliding() : base()
    {
        // Seven slots, indexed by selection box 0 to 6 in TryPut, TryTake, GetBlockInfo and
        // genTransformationMatrices.
        inv = new InventoryGeneric(7, null, null);
        inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
    }

    /// <summary>
    /// Only perishing is scaled, and other transition types keep baseMul; with baseMul 1 and
    /// PerishRateOpen 2, food perishes twice as fast while open.
    /// </summary>
    private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType type, ItemStack stack, float baseMul)
    {
        if (type != EnumTransitionType.Perish)
            return baseMul;
        return isOpen ? baseMul * WindowStorageConfig.Current.PerishRateOpen : baseMul * WindowStorageConfig.Current.PerishRateClosed;
    }

    private void PlaySlideSound()
    {
        if (capi == null) return;
        // Plays at the block centre with a 16 block range, volume 0.8 and randomized pitch.
        capi.World.PlaySoundAt(new AssetLocation("game", "sounds/effect/swoosh.ogg"), Pos.X + 0.5f, Pos.Y + 0.5f, Pos.Z + 0.5f, null, true, 16f, 0.8f);
    }

    /// <summary>
    /// Runs on both sides: the server syncs the new state, and the client animates;
    /// FromTreeAttributes also calls it on clients.
    /// </summary>
    public void ToggleOpen()
    {
        isOpen = !isOpen;

        if (Api.Side == EnumAppSide.Server)
        {
            MarkDirty(true);
        }

        if (Api.Side == EnumAppSide.Client)
        {
            // Creates the animator lazily if Initialize did not or if an earlier attempt failed.
            if (animUtil == null)
            {
                InitializeAnimationUtil();
            }

            if (animUtil != null)
            {
                // Stops both directions so only the newly chosen animation runs.
                animUtil.StopAnimation("slideopen");
                animUtil.StopAnimation("slideclosed");
                PlaySlideSound();

                var animationData = new AnimationMetaData
                {
                    Animation = isOpen ? "slideopen" : "slideclosed",
                    Code = isOpen ? "slideopen" : "slideclosed",
                    AnimationSpeed = WindowStorageConfig.Current.AnimationSpeed,
                    EaseInSpeed = WindowStorageConfig.Current.AnimationSpeed,
                    EaseOutSpeed = WindowStorageConfig.Current.AnimationSpeed
                };

                animUtil.StartAnimation(animationData);
            }

            // Starts wind at once on opening instead of waiting for the next tick; closing leaves
            // the sound to HandleWindSound.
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
        // A missing block or id 0 means no real block backs this entity; the client queues removal
        // on the main thread and skips base initialization, so no listener is registered.
        if (Block == null || Block.Id == 0)
        {
            if (api.Side == EnumAppSide.Client)
            {
                var capi = api as ICoreClientAPI;
                if (capi != null)
                {
                    capi.Event.EnqueueMainThreadTask(() =>
                    {
                        api.World.BlockAccessor.SetBlock(0, Pos);
                        api.World.BlockAccessor.RemoveBlockEntity(Pos);
                        api.World.BlockAccessor.MarkBlockDirty(Pos);
                    }, "ghost-cleanup");
                }
            }
            return;
        }

        base.Initialize(api);
        // The position in the id keeps each window's inventory distinct.
        inv.LateInitialize("windowstorage-sliding-" + Pos, api);

        if (api.Side == EnumAppSide.Client)
        {
            capi = api as ICoreClientAPI;
            InitializeAnimationUtil();

            if (animUtil != null)
            {
                // Shows the saved position on load, without the ease speeds ToggleOpen sets.
                var animationData = new AnimationMetaData
                {
                    Animation = isOpen ? "slideopen" : "slideclosed",
                    Code = isOpen ? "slideopen" : "slideclosed",
                    AnimationSpeed = WindowStorageConfig.Current.AnimationSpeed
                };

                animUtil.StartAnimation(animationData);
            }

            // 50 ms gives sound updates about twenty times per second.
            clientTickListener = RegisterGameTickListener(OnClientTick, 50);
        }
    }

    public override void OnBlockPlaced(ItemStack? byItemStack = null)
    {
        base.OnBlockPlaced(byItemStack);
        if (Api?.Side == EnumAppSide.Server)
        {
            // Newly placed windows always start closed, and the dirty mark syncs that to clients.
            isOpen = false;
            MarkDirty(true);
        }
    }

    private void InitializeAnimationUtil()
    {
        // Needs the client API for assets and the block for textures and rotation.
        if (capi == null || Block == null) return;

        // Disposes any previous animator so repeated calls from ToggleOpen don't stack animators.
        animUtil?.Dispose();
        animUtil = null;

        try
        {
            animUtil = new BlockEntityAnimationUtil(capi, this);

            // Load the animated shape
            var shape = capi.Assets.TryGet("windowstorage:shapes/block/windowstorage/openclose-sliding.json")?.ToObject<Shape>();
            if (shape == null)
            {
                Api.Logger.Warning("[WindowStorage] Failed to load animation shape for sliding window at {0}", Pos);
                return;
            }

            // Use the block's own textures
            var textureSource = capi.Tesselator.GetTextureSource(Block, 0);

            // Get the block's rotation
            var blockRotation = Block.Shape?.rotateY ?? 0f;

            // Initialize with appropriate animation code prefix
            animUtil.InitializeAnimator("normal-sliding", shape, textureSource, new Vec3f(0, blockRotation, 0));
        }
        catch (Exception ex)
        {
            Api.Logger.Error("[WindowStorage] Error initializing animation at {0}: {1}", Pos, ex.Message);
            // Clearing the animator makes the next ToggleOpen try again.
            animUtil = null;
        }
    }

    /// <summary>
    /// Any slot change marks the entity dirty so contents reach clients.
    /// </summary>
    private void OnSlotModified(int slotId)
    {
        MarkDirty(true);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
    {
        // Rebuilds the inventory if absent; removing the handler before adding it keeps a single
        // subscription.
        if (inv == null)
        {
            var api = Api ?? world.Api;
            inv = new InventoryGeneric(7, "windowstorage-sliding-" + Pos, api, null);
            inv.LateInitialize("windowstorage-sliding-" + Pos, api);
            inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
            inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
        }

        // With an animator on the client, restores the old value so ToggleOpen flips to the new
        // one and plays it; old false and saved true sets false, then the toggle gives true and
        // plays slideopen.
        bool wasOpen = isOpen;
        isOpen = tree.GetBool("isOpen");
        base.FromTreeAttributes(tree, world);
        if (Api?.Side == EnumAppSide.Client && animUtil != null && wasOpen != isOpen)
        {
            isOpen = wasOpen;
            ToggleOpen();
        }
        // Remove then add keeps exactly one subscription across repeated loads.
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

        // The name stands as is, but the value is true when rain reaches the window.
        bool sheltered = IsRainedOn(Pos);
        float closedRainSoundMultiplier = WindowStorageConfig.Current.RainSoundClosedMultiplier;

        // Closed windows still play rain when the closed multiplier is above zero.
        if (sheltered && (isOpen || closedRainSoundMultiplier > 0))
        {
            // A range change restarts the sound; with range 16 and multiplier 0.5, closed gives 8,
            // so opening expects 16 and restarts.
            float expectedRange = isOpen ? WindowStorageConfig.Current.RainSoundRange : WindowStorageConfig.Current.RainSoundRange * closedRainSoundMultiplier;
            if (rainSound == null || rainSound.IsDisposed || !rainSound.IsPlaying || rainSound.Params.Range != expectedRange)
            {
                StartRainSound();
            }

            var climate = capi.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues);
            float rain = climate?.Rainfall ?? 0;

            float baseVolume = isOpen ? WindowStorageConfig.Current.RainSoundVolume : WindowStorageConfig.Current.RainSoundVolume * closedRainSoundMultiplier;
            // Scaled by current rainfall; volume 1, multiplier 0.5 and rainfall 0.4 give 0.2 while
            // closed.
            float finalVolume = baseVolume * rain;

            rainSound?.SetVolume(finalVolume);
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

        bool sheltered = IsWindy(Pos);
        float closedWindSoundMultiplier = WindowStorageConfig.Current.WindSoundClosedMultiplier;

        if (sheltered && (isOpen || closedWindSoundMultiplier > 0))
        {
            // Unlike rain, a range change does not restart this sound, so the range set at start
            // stays.
            if (windSound == null || windSound.IsDisposed || !windSound.IsPlaying)
            {
                StartWindSound();
            }

            // Get wind speed for volume adjustment
            float windSpeed = (float)capi.World.BlockAccessor.GetWindSpeedAt(Pos).Length();
            // Speed 0.2 gives factor 0.6; speeds from about 0.34 upward clamp to full volume.
            float windFactor = GameMath.Clamp(windSpeed * 3, 0f, 1f);

            float baseVolume = isOpen ? WindowStorageConfig.Current.WindSoundVolume : WindowStorageConfig.Current.WindSoundVolume * closedWindSoundMultiplier;
            float finalVolume = baseVolume * windFactor;

            windSound?.SetVolume(finalVolume);
        }
        else
        {
            DisposeSound(ref windSound);
        }
    }

    private void StartRainSound()
    {
        DisposeSound(ref rainSound);

        Vec3f soundOffset = new Vec3f(0.5f, 0.5f, 0.5f);
        string soundPath = "game:sounds/environment/rainwindow";

        // Same volume and range formulas as HandleRainSound; the volume is then replaced each tick
        // by the rainfall-scaled value.
        float currentVolume = isOpen ? WindowStorageConfig.Current.RainSoundVolume : WindowStorageConfig.Current.RainSoundVolume * WindowStorageConfig.Current.RainSoundClosedMultiplier;
        float currentRange = isOpen ? WindowStorageConfig.Current.RainSoundRange : WindowStorageConfig.Current.RainSoundRange * WindowStorageConfig.Current.RainSoundClosedMultiplier;

        rainSound = ((IClientWorldAccessor)Api.World).LoadSound(new SoundParams()
        {
            Location = new AssetLocation(soundPath),
            ShouldLoop = true,
            Position = Pos.ToVec3f().Add(soundOffset),
            DisposeOnFinish = false,
            Volume = currentVolume,
            Range = currentRange,
            Pitch = 1.0f
        });

        rainSound?.Start();
    }

    private void StartWindSound()
    {
        DisposeSound(ref windSound);

        Vec3f soundOffset = new Vec3f(0.5f, 0.5f, 0.5f);
        string soundPath = "windowstorage:sounds/wind-window";

        float currentVolume = isOpen ? WindowStorageConfig.Current.WindSoundVolume : WindowStorageConfig.Current.WindSoundVolume * WindowStorageConfig.Current.WindSoundClosedMultiplier;
        float currentRange = isOpen ? WindowStorageConfig.Current.WindSoundRange : WindowStorageConfig.Current.WindSoundRange * WindowStorageConfig.Current.WindSoundClosedMultiplier;

        // Each start picks a new pitch, so restarts vary slightly in tone.
        float pitch = 0.8f + (float)(Api.World.Rand.NextDouble() * 0.2); // Random pitch between 0.8-1.0

        windSound = ((IClientWorldAccessor)Api.World).LoadSound(new SoundParams()
        {
            Location = new AssetLocation(soundPath),
            ShouldLoop = true,
            Position = Pos.ToVec3f().Add(soundOffset),
            DisposeOnFinish = false,
            Volume = currentVolume,
            Range = currentRange,
            Pitch = pitch
        });

        windSound?.Start();
    }

    /// <summary>
    /// Accepts null or already disposed sounds; the reference is cleared either way so the Start
    /// and Handle checks see no sound.
    /// </summary>
    private void DisposeSound(ref ILoadedSound? sound)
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

        // Check if rain can reach this position
        var climate = capi.World.BlockAccessor.GetClimateAt(pos, EnumGetClimateMode.NowValues);
        // No rain sound at rainfall 0.1 or less or at temperature 3 or below.
        if (climate == null || climate.Rainfall <= 0.1f || climate.Temperature <= 3) return false;

        // Check rain exposure
        bool exposed = capi.World.BlockAccessor.GetRainMapHeightAt(pos) <= pos.Y ||
                      capi.World.BlockAccessor.GetDistanceToRainFall(pos, 3, 1) <= 2;

        return exposed;
    }

    private bool IsWindy(BlockPos pos)
    {
        if (capi == null) return false;

        // Check if wind can reach this position
        float windSpeed = (float)capi.World.BlockAccessor.GetWindSpeedAt(pos).Length();
        // Wind at or below 0.02 counts as still.
        if (windSpeed <= 0.02f) return false;

        // Check wind exposure
        bool exposed = capi.World.BlockAccessor.GetRainMapHeightAt(pos) <= pos.Y ||
                      capi.World.BlockAccessor.GetDistanceToRainFall(pos, 3, 1) <= 2;

        return exposed;
    }

    public override void OnBlockRemoved()
    {
        // Animator and listener exist only on clients, so only the client tears them down here.
        if (Api?.Side == EnumAppSide.Client && capi != null)
        {
            if (clientTickListener != 0)
            {
                UnregisterGameTickListener(clientTickListener);
                clientTickListener = 0;
            }

            if (animUtil != null)
            {
                animUtil.StopAnimation("slideopen");
                animUtil.StopAnimation("slideclosed");
                animUtil.Dispose();
                animUtil = null;
            }

            // Queues a redraw and neighbour update at the position on the main thread.
            capi.Event.EnqueueMainThreadTask(() =>
            {
                capi.World.BlockAccessor.MarkBlockDirty(Pos);
                capi.World.BlockAccessor.TriggerNeighbourBlockUpdate(Pos);
            }, "cleanup");
        }

        base.OnBlockRemoved();

        DisposeSound(ref rainSound);
        DisposeSound(ref windSound);

        // Detaches both handlers and empties the inventory once the block is gone.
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
        // Same client teardown as removal.
        if (Api?.Side == EnumAppSide.Client)
        {
            if (clientTickListener != 0)
            {
                UnregisterGameTickListener(clientTickListener);
                clientTickListener = 0;
            }

            if (animUtil != null)
            {
                animUtil.StopAnimation("slideopen");
                animUtil.StopAnimation("slideclosed");
                animUtil.Dispose();
                animUtil = null;
            }
        }

        base.OnBlockUnloaded();

        DisposeSound(ref rainSound);
        DisposeSound(ref windSound);

        // Unlike removal, the inventory contents are kept; only the handlers are detached.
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

    public override void GetBlockInfo(IPlayer? forPlayer, StringBuilder dsc)
    {
        string state = isOpen ? Lang.Get("Open") : Lang.Get("Closed");
        dsc.AppendLine(Lang.Get("Sliding Window: {0}", state));

        float perishRate = GetPerishRate();
        // Shown only when the rate differs from 1 by more than 0.01; rates below 1 are shown as a
        // reciprocal, so 0.5 reads "2x slower".
        if (Math.Abs(perishRate - 1.0f) > 0.01f)
        {
            if (perishRate > 1.0f)
                dsc.AppendLine(Lang.Get("Stored food perishes {0}x faster", perishRate.ToString("0.##")));
            else
                dsc.AppendLine(Lang.Get("Stored food perishes {0}x slower", (1 / perishRate).ToString("0.##")));
        }

        if (forPlayer?.CurrentBlockSelection != null)
        {
            // The selection box index under the cursor picks which slot's contents are named.
            int slotId = forPlayer.CurrentBlockSelection.SelectionBoxIndex;
            if (slotId >= 0 && slotId < inv.Count)
            {
                ItemSlot slot = inv[slotId];
                if (slot.Empty)
                {
                    dsc.AppendLine(Lang.Get("Empty"));
                }
                else
                {
                    dsc.AppendLine(slot.Itemstack.GetName());
                }
            }
        }
    }

    protected override float[][] genTransformationMatrices()
    {
        // One matrix per slot, placing each item along the shelf.
        var tfMatrices = new float[Inventory.Count][];
        for (int i = 0; i < tfMatrices.Length; i++)
        {
            float x;
            float y = 0.06f;
            float z = 0.28f;

            x = -0.363f;
            float xSpacing = 0.12f;
            // Slot 0 sits at x -0.363 and each later slot 0.12 further, so slot 6 sits at 0.357.
            x += xSpacing * i;

            // Moves to the block centre, rotates by the block's Y rotation, applies the slot
            // offset and moves back, so items turn with the block.
            tfMatrices[i] = new Matrixf()
                .Translate(0.5f, 0, 0.5f)
                .RotateYDeg((Block.Shape?.rotateY ?? 0))
                .Translate(x, y, z)
                .Translate(-0.5f, 0, -0.5f)
                .Values;
        }

        return tfMatrices;
    }

    public bool TryPut(ItemSlot slot, BlockSelection blockSel)
    {
        int index = blockSel.SelectionBoxIndex;
        if (index < 0 || index >= inv.Count) return false;

        ItemSlot targetSlot = inv[index];
        if (!targetSlot.Empty) return false;

        // Moves at most one item, so each slot holds a single item.
        int transferredAmount = slot.TryPutInto(Api.World, targetSlot, 1);

        if (transferredAmount > 0)
        {
            MarkDirty(true);
            Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16f, 1f);
            return true;
        }
        return false;
    }

    public bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
    {
        int index = blockSel.SelectionBoxIndex;
        if (index < 0 || index >= inv.Count) return false;

        ItemSlot slot = inv[index];
        if (slot.Empty) return false;

        // Takes one item; if the player cannot receive it, the stack is put back.
        ItemStack? stack = slot.TakeOut(1);
        if (byPlayer.InventoryManager.TryGiveItemstack(stack, false))
        {
            MarkDirty(true);
            Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16f, 1f);
            return true;
        }
        else
        {
            // Slots hold one item through TryPut, so setting the taken stack back restores the
            // slot.
            slot.Itemstack = stack;
            return false;
        }
    }
}
