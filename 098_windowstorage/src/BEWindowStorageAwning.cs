/*
 * A block entity for a seven-slot display rack with an awning that opens and closes, built on the
 * game's mold rack entity. The open/closed flag is saved in tree attributes and changes how fast
 * stored items perish, through the inventory's transition-speed hook. On the client it also drives
 * the swing animation and looping rain and wind sounds. Server-side changes call MarkDirty so the
 * new state reaches clients, and FromTreeAttributes then replays ToggleOpen when the received
 * state differs. A 50 ms client tick rechecks the weather to start, adjust or stop the sounds, and
 * TryPut/TryTake move one item at a time into or out of the slot under the player's selection box.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.GameContent;
using Newtonsoft.Json;
using System;

namespace windowstorage;

public class BEWindowStorageAwning : BlockEntityMoldRack
{
    /// <summary>
    /// Id of the client tick registered in Initialize; 0 means none is registered, and
    /// remove/unload reset it to 0 after unregistering.
    /// </summary>
    private long clientTickListener;
    
    /// <summary>
    /// Looping sounds, null when not playing; they are always released through DisposeSound so the
    /// reference is nulled too.
    /// </summary>
    private ILoadedSound rainSound;
    private ILoadedSound windSound;
    
    /// <summary>
    /// Stays null on the server and when creating the animator throws, so every use checks for null
    /// first.
    /// </summary>
    private BlockEntityAnimationUtil animUtil;
    public bool IsOpenDebug => isOpen;

    public override string InventoryClassName => "windowstorage-awning";

    public override InventoryBase Inventory => inv;
    
    public BEWindowStorageAwning() : base()
    {
        // Created with no id or api; Initialize later calls LateInitialize to key it by block
        // position.
        inv = new InventoryGeneric(7, null, null, null);
        
        inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
    }
    
    /// <summary>
    /// Only perish transitions are scaled, and every other transition type keeps baseMul. With
    /// baseMul 1 and PerishRateClosed 0.5, a closed awning halves the perish speed.
    /// </summary>
    private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType type, ItemStack stack, float baseMul)
    {
        if (type != EnumTransitionType.Perish) return baseMul;
        
        return isOpen 
            ? baseMul * WindowStorageConfig.Current.PerishRateOpen 
            : baseMul * WindowStorageConfig.Current.PerishRateClosed;
    }
    
    /// <summary>
    /// capi is only set on the client, so on the server this does nothing.
    /// </summary>
    private void PlaySlideSound()
    {
        if (capi == null) return;
        
        capi.World.PlaySoundAt(
            new AssetLocation("game", "sounds/effect/swoosh.ogg"),
            Pos.X + 0.5f, Pos.Y + 0.5f, Pos.Z + 0.5f,
            null,
            true,
            16f,
            0.8f
        );
    }
    
    private bool isOpen = false;
    private InventoryGeneric inv;
    
    /// <summary>
    /// Flips the state. The server only marks it dirty for syncing, while the client plays the
    /// swing and updates the sounds. FromTreeAttributes also calls this after restoring the old
    /// value, so the flip lands on the received state.
    /// </summary>
    public void ToggleOpen()
    {
        isOpen = !isOpen;

        if (Api.Side == EnumAppSide.Server) {
            MarkDirty(true);
        }
        
        if (Api.Side == EnumAppSide.Client) {
            if (animUtil == null) {
                InitializeAnimationUtil();
            }
            
            if (animUtil != null) {
                // Both animations are stopped before one starts, so the opposite swing is not left
                // running.
                animUtil.StopAnimation("swingopen");
                animUtil.StopAnimation("swingclosed");
                
                PlaySlideSound();
                
                var animData = new AnimationMetaData() 
                { 
                    Animation = isOpen ? "swingopen" : "swingclosed",
                    Code = isOpen ? "swingopen" : "swingclosed",
                    AnimationSpeed = WindowStorageConfig.Current.AnimationSpeed,
                    EaseInSpeed = WindowStorageConfig.Current.AnimationSpeed,
                    EaseOutSpeed = WindowStorageConfig.Current.AnimationSpeed
                };
                animUtil.StartAnimation(animData);
            }
            // The rain sound is restarted only if it is already active, so its volume and range
            // pick up the new open or closed values. The wind sound is started only when opening
            // in wind, and everything else is left to the next tick.
            if (rainSound != null && !rainSound.IsDisposed)
            {
                StartRainSound();
            }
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
        // Block is missing or is air (id 0). On the client the block and its entity are removed on
        // the main thread, and the early return skips base initialization, so no inventory setup
        // or tick is registered.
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
        
        // Gives the inventory a per-position id so each rack's slots are distinct.
        inv.LateInitialize("windowstorage-awning-" + Pos, api);
        
        if (api.Side == EnumAppSide.Client) {
            capi = api as ICoreClientAPI;
            InitializeAnimationUtil();
            
            if (animUtil != null) {
                // Shows the pose that matches the loaded state right away, with no ease speeds
                // set, unlike ToggleOpen.
                var animData = new AnimationMetaData() 
                { 
                    Animation = isOpen ? "swingopen" : "swingclosed",
                    Code = isOpen ? "swingopen" : "swingclosed",
                    AnimationSpeed = WindowStorageConfig.Current.AnimationSpeed
                };
                animUtil.StartAnimation(animData);
            }
            
            // 50 ms gives about 20 weather checks per second for the sound handlers.
            clientTickListener = RegisterGameTickListener(OnClientTick, 50);
        }
    }
    
    public override void OnBlockPlaced(ItemStack byItemStack = null)
    {
        base.OnBlockPlaced(byItemStack);
        
        if (Api?.Side == EnumAppSide.Server)
        {
            // A newly placed awning always starts closed on the server, and it is marked dirty so
            // clients receive that state.
            isOpen = false;
            MarkDirty(true);
        }
    }
    
    private void InitializeAnimationUtil() {
        // Needs the client api and a resolved block. Any earlier animator is disposed first so
        // re-initializing does not leak one.
        if (capi == null || Block == null) return;
        
        animUtil?.Dispose();
        animUtil = null;
        
        try {
            animUtil = new BlockEntityAnimationUtil(capi, this);
            
            var asset = capi.Assets.TryGet("windowstorage:shapes/block/windowstorage/openclose-awning.json");
            var shape = asset?.ToObject<Shape>();
            
            if (shape == null) {
                Api.Logger.Warning("[WindowStorage] Failed to load animation shape for awning at {0}", Pos);
                return;
            }
            
            // Passing the block's Y rotation makes the animated mesh face the same way as the
            // placed block.
            ITexPositionSource texSource = capi.Tesselator.GetTextureSource(Block);
            
            float rotateY = Block.Shape?.rotateY ?? 0;
            animUtil.InitializeAnimator("normal-awning", shape, texSource, new Vec3f(0, rotateY, 0));
            
        } catch (Exception e) {
            Api.Logger.Error("[WindowStorage] Error initializing animation at {0}: {1}", Pos, e.Message);
            animUtil = null;
        }
    }
    
    /// <summary>
    /// Any slot change marks the entity dirty so the contents are saved and synced.
    /// </summary>
    private void OnSlotModified(int slotId) 
    {
        MarkDirty(true);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
    {
        // Rebuilds the inventory if it is missing. Removing the handler before adding it keeps
        // exactly one subscription.
        if (inv == null) 
        {
            var api = Api ?? world.Api;
            inv = new InventoryGeneric(7, $"windowstorage-awning-{Pos}", api);
            inv.LateInitialize($"windowstorage-awning-{Pos}", api);
            
            inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
            inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
        }
        
        bool wasOpen = isOpen;
        // A tree without the key reads as false, i.e. closed.
        isOpen = tree.GetBool("isOpen");
        
        base.FromTreeAttributes(tree, world);
        // Only on a client whose animator already exists and only when the state changed.
        // Restoring the old value first lets ToggleOpen flip it to the received one while running
        // the animation and sound updates.
        if (Api?.Side == EnumAppSide.Client && animUtil != null && wasOpen != isOpen)
        {
            isOpen = wasOpen;
            ToggleOpen();
        }
        
        // This method runs on every sync, so unsubscribing before subscribing prevents the handler
        // from stacking.
        inv.SlotModified -= OnSlotModified;
        inv.SlotModified += OnSlotModified;
    }
    
    
    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        
        // Written after base has stored its data, under its own key.
        tree.SetBool("isOpen", isOpen);
    }
    
    private void OnClientTick(float dt)
    {
        if (capi == null) return;
        
        HandleRainSound();
        HandleWindSound();
    }
    
    /// <summary>
    /// Plays while rain reaches the block and either the awning is open or the closed multiplier is
    /// above zero; otherwise the sound is stopped and released.
    /// </summary>
    private void HandleRainSound()
    {
        if (!WindowStorageConfig.Current.EnableRainSound)
        {
            DisposeSound(ref rainSound);
            return;
        }
        
        bool rainedOn = IsRainedOn(Pos);
        float closedMul = WindowStorageConfig.Current.RainSoundClosedMultiplier;
        
        if (rainedOn && (isOpen || closedMul > 0f))
        {
            // A new sound is only created when none is playing, so an active loop is kept and only
            // its volume changes.
            if (rainSound == null || rainSound.IsDisposed || !rainSound.IsPlaying)
            {
                StartRainSound();
            }

            var climate = capi.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues);
            float rainfall = climate?.Rainfall ?? 0f;
            
            // Volume scales with current rainfall. For example, volume 0.5, closed multiplier 0.4
            // and rainfall 0.5 give 0.5 × 0.4 × 0.5 = 0.1 while closed.
            float baseVol = isOpen 
                ? WindowStorageConfig.Current.RainSoundVolume 
                : WindowStorageConfig.Current.RainSoundVolume * closedMul;
            float volume = baseVol * rainfall;
            
            rainSound?.SetVolume(volume);
        }
        else
        {
            DisposeSound(ref rainSound);
        }
    }
    
    private void HandleWindSound()
    {
        // Same gating as rain: the config switch, weather exposure, and open state or a positive
        // closed multiplier.
        if (!WindowStorageConfig.Current.EnableWindSound)
        {
            DisposeSound(ref windSound);
            return;
        }
        
        bool windy = IsWindy(Pos);
        float closedMul = WindowStorageConfig.Current.WindSoundClosedMultiplier;
        
        if (windy && (isOpen || closedMul > 0f))
        {
            if (windSound == null || windSound.IsDisposed || !windSound.IsPlaying)
            {
                StartWindSound();
            }

            var wind = capi.World.BlockAccessor.GetWindSpeedAt(Pos);
            float windStrength = (float)wind.Length();
            
            // Wind speed times 3, clamped to 0..1. A speed of 0.2 gives 0.6, and any speed from
            // about 0.334 up gives full volume.
            float windFactor = GameMath.Clamp(windStrength * 3f, 0f, 1f);
            
            float baseVol = isOpen 
                ? WindowStorageConfig.Current.WindSoundVolume 
                : WindowStorageConfig.Current.WindSoundVolume * closedMul;
            float volume = baseVol * windFactor;
            
            windSound?.SetVolume(volume);
        }
        else
        {
            DisposeSound(ref windSound);
        }
    }
    
    private void StartRainSound()
    {
        // Releases any existing loop first so only one rain instance exists.
        DisposeSound(ref rainSound);
        
        var offset = new Vec3f(0.5f, 0.5f, 0.5f);
        
        string soundFile = "game:sounds/environment/rainwindow";
        
        // When closed, the multiplier scales both volume and range. A range of 16 with multiplier
        // 0.5 is heard within 8 blocks.
        float volume = isOpen 
            ? WindowStorageConfig.Current.RainSoundVolume 
            : WindowStorageConfig.Current.RainSoundVolume * WindowStorageConfig.Current.RainSoundClosedMultiplier;
        float range = isOpen 
            ? WindowStorageConfig.Current.RainSoundRange 
            : WindowStorageConfig.Current.RainSoundRange * WindowStorageConfig.Current.RainSoundClosedMultiplier;
        
        rainSound = capi.World.LoadSound(new SoundParams()
        {
            Location = new AssetLocation(soundFile),
            ShouldLoop = true,
            Position = Pos.ToVec3f().Add(offset),
            DisposeOnFinish = false,
            Volume = volume,
            Range = range,
            Pitch = 1.0f
        });
        
        rainSound?.Start();
    }
    
    private void StartWindSound()
    {
        // Releases any existing loop first so only one wind instance exists.
        DisposeSound(ref windSound);
        
        var offset = new Vec3f(0.5f, 0.5f, 0.5f);
        
        string soundFile = "windowstorage:sounds/wind-window";
        
        float volume = isOpen 
            ? WindowStorageConfig.Current.WindSoundVolume 
            : WindowStorageConfig.Current.WindSoundVolume * WindowStorageConfig.Current.WindSoundClosedMultiplier;
        float range = isOpen 
            ? WindowStorageConfig.Current.WindSoundRange 
            : WindowStorageConfig.Current.WindSoundRange * WindowStorageConfig.Current.WindSoundClosedMultiplier;
        
        // A random pitch between 0.8 and just under 1.0 gives each wind loop a slightly different
        // tone.
        float pitch = 0.8f + (float)(Api.World.Rand.NextDouble() * 0.2);
        
        windSound = capi.World.LoadSound(new SoundParams()
        {
            Location = new AssetLocation(soundFile),
            ShouldLoop = true,
            Position = Pos.ToVec3f().Add(offset),
            DisposeOnFinish = false,
            Volume = volume,
            Range = range,
            Pitch = pitch
        });
        
        windSound?.Start();
    }
    
    /// <summary>
    /// Stops and disposes only a live sound but always sets the reference to null, which the ==
    /// null checks in the handlers rely on.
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
        
        var climate = capi.World.BlockAccessor.GetClimateAt(pos, EnumGetClimateMode.NowValues);
        // There is no rain for this test when the climate is unknown, rainfall is 0.1 or less, or
        // the temperature is 3 or below.
        if (climate == null || climate.Rainfall <= 0.1f || climate.Temperature <= 3) return false;
        
        // The block counts as exposed when nothing above it blocks rain (rain map height at or
        // below its Y) or when rainfall is found within 2 blocks of the search.
        bool inRain = 
            capi.World.BlockAccessor.GetRainMapHeightAt(pos) <= pos.Y ||
            capi.World.BlockAccessor.GetDistanceToRainFall(pos, 3, 1) <= 2;
        
        return inRain;
    }
    
    /// <summary>
    /// True when wind speed is above 0.02 and the block passes the same sky-exposure test used for
    /// rain.
    /// </summary>
    private bool IsWindy(BlockPos pos)
    {
        if (capi == null) return false;
        
        var wind = capi.World.BlockAccessor.GetWindSpeedAt(pos);
        float windStrength = (float)wind.Length();
        if (windStrength <= 0.02f) return false;
        
        bool inRain = 
            capi.World.BlockAccessor.GetRainMapHeightAt(pos) <= pos.Y ||
            capi.World.BlockAccessor.GetDistanceToRainFall(pos, 3, 1) <= 2;
        
        return inRain;
    }
    
    /// <summary>
    /// On the client it stops the tick and the animator and then queues a re-render and a neighbour
    /// update. On both sides it releases the sounds and detaches and clears the inventory after
    /// base removal.
    /// </summary>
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
                animUtil.StopAnimation("swingopen");
                animUtil.StopAnimation("swingclosed");
                animUtil.Dispose();
                animUtil = null;
            }
            
            capi.Event.EnqueueMainThreadTask(() => 
            {
                capi.World.BlockAccessor.MarkBlockDirty(Pos);
                capi.World.BlockAccessor.TriggerNeighbourBlockUpdate(Pos);
            }, "cleanup");
        }
        
        base.OnBlockRemoved();
        
        DisposeSound(ref rainSound);
        DisposeSound(ref windSound);
        
        if (inv != null) {
            inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
            inv.SlotModified -= OnSlotModified;
            inv.Clear();
        }
        
        MarkDirty(true);
    }
    
    /// <summary>
    /// Same teardown as removal, except the inventory is not cleared, so its contents stay with the
    /// block.
    /// </summary>
    public override void OnBlockUnloaded()
    {
        if (Api?.Side == EnumAppSide.Client) {
            if (clientTickListener != 0)
            {
                UnregisterGameTickListener(clientTickListener);
                clientTickListener = 0;
            }

            if (animUtil != null)
            {
                animUtil.StopAnimation("swingopen");
                animUtil.StopAnimation("swingclosed");
                animUtil.Dispose();
                animUtil = null;
            }
        }
        
        base.OnBlockUnloaded();
        
        DisposeSound(ref rainSound);
        DisposeSound(ref windSound);
        
        if (inv != null) {
            inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
            inv.SlotModified -= OnSlotModified;
        }
    }

    private float GetPerishRate()
    {
        return isOpen ? WindowStorageConfig.Current.PerishRateOpen : WindowStorageConfig.Current.PerishRateClosed;
    }

    /// <summary>
    /// Shows the open state, the perish rate when it differs from 1 by more than 0.01, and the
    /// hovered slot's contents. A rate of 0.5 prints "2x slower" and 1.5 prints "1.5x faster".
    /// </summary>
    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        string status = isOpen ? Lang.Get("Open") : Lang.Get("Closed");
        dsc.AppendLine(Lang.Get("Awning: {0}", status));
        
        float rate = GetPerishRate();
        if (Math.Abs(rate - 1.0f) > 0.01f)
        {
            if (rate > 1.0f)
                dsc.AppendLine(Lang.Get("Stored food perishes {0}x faster", rate.ToString("0.##")));
            else
                dsc.AppendLine(Lang.Get("Stored food perishes {0}x slower", (1.0f / rate).ToString("0.##")));
        }

        if (forPlayer?.CurrentBlockSelection != null)
        {
            int index = forPlayer.CurrentBlockSelection.SelectionBoxIndex;
            // The selection box index is used directly as the slot index, so the boxes must line
            // up with slot order.
            if (index >= 0 && index < inv.Count)
            {
                ItemSlot slot = inv[index];
                if (slot.Empty)
                    dsc.AppendLine(Lang.Get("Empty"));
                else
                    dsc.AppendLine(slot.Itemstack.GetName());
            }
        }
    }
    
    /// <summary>
    /// Lays the slots out in a row. x runs from -0.363 in 0.12 steps, so slot 0 sits at -0.363 and
    /// slot 6 at 0.357, all at y 0.06 and z 0.28.
    /// </summary>
    protected override float[][] genTransformationMatrices()
    {
        float[][] tfMatrices = new float[Inventory.Count][];
        for (int i = 0; i < tfMatrices.Length; i++)
        {
            float x = -0.363f;
            float xSpacing = 0.12f; 
            float finalX = x + xSpacing * i;
            
            float y = 0.06f;
            
            float z = 0.28f;
            
            // Moving to the block centre, rotating, offsetting and moving back turns the row with
            // the block's Y rotation around the block centre.
            tfMatrices[i] = new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(Block.Shape?.rotateY ?? 0)
                .Translate(finalX, y, z)
                .Translate(-0.5f, 0f, -0.5f)
                .Values;
        }
        return tfMatrices;
    }
    
    /// <summary>
    /// Puts one item into the empty slot under the selection box. Occupied or out-of-range slots
    /// reject it, and it returns true only if something moved.
    /// </summary>
    public bool TryPut(ItemSlot slot, BlockSelection blockSel) 
    {
        int index = blockSel.SelectionBoxIndex;
        if (index < 0 || index >= inv.Count) return false;

        var targetSlot = inv[index];
        if (!targetSlot.Empty) return false;

        int moved = slot.TryPutInto(Api.World, targetSlot, 1);
        if (moved > 0) 
        {
            MarkDirty(true);
            Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"), Pos.X + 0.5d, Pos.Y + 0.5d, Pos.Z + 0.5d, null, true, 16, 1);
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Takes one item out of the selected slot and gives it to the player.
    /// </summary>
    public bool TryTake(IPlayer byPlayer, BlockSelection blockSel) 
    {
        int index = blockSel.SelectionBoxIndex;
        if (index < 0 || index >= inv.Count) return false;

        ItemSlot targetSlot = inv[index];
        if (targetSlot.Empty) return false;

        ItemStack stack = targetSlot.TakeOut(1);
        
        if (byPlayer.InventoryManager.TryGiveItemstack(stack, false))
        {
            MarkDirty(true);
            Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"), Pos.X + 0.5d, Pos.Y + 0.5d, Pos.Z + 0.5d, null, true, 16, 1);
            return true;
        }
        
        // The player could not accept the item, so the taken item is written back into the slot.
        targetSlot.Itemstack = stack; 
        return false;
    }
}
