// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Called with each walked slot; false stops the walk.</summary>
    public delegate bool OnInventorySlot(ItemSlot slot);

    public class EntityPlayer : EntityAgent
    {
        public float WalkPitch;
        /// <summary>The walking speed the player moves with.</summary>
        public float walkSpeed = 1;
        public string PlayerUID;
        public EntityTalkUtil talkUtil = new EntityTalkUtil();
        /// <summary>The block the player looks at, or null.</summary>
        public BlockSelection BlockSelection { get; set; }
        /// <summary>Raised each time a foot of the walking player touches the ground.</summary>
        public event System.Action OnFootStep;
        public void TriggerFootStep() => OnFootStep?.Invoke();
        /// <summary>Called after each physics step of the player.</summary>
        public PhysicsTickDelegate PhysicsUpdateWatcher;
        /// <summary>A player's box is 0.6 wide and 1.85 high; its animations are kept by a PlayerAnimationManager; it wears its gear through EntityBehaviorPlayerInventory.</summary>
        public EntityPlayer()
        {
            CollisionBox = new Vintagestory.API.MathTools.Cuboidf(-0.3f, 0, -0.3f, 0.3f, 1.85f, 0.3f);
            var anims = new PlayerAnimationManager();
            anims.Init(null, this);
            AnimManager = anims;
            AddBehavior(new Vintagestory.GameContent.EntityBehaviorPlayerInventory(this));
        }
        public IPlayer Player => World?.PlayerByUid(PlayerUID);

        /// <summary>Calls the handler with each slot of the player's own inventories (hotbar first) until it returns false.</summary>
        public void WalkInventory(OnInventorySlot handler)
        {
            var invMan = Player?.InventoryManager;
            if (invMan == null) return;
            var hotbar = invMan.GetHotbarInventory();
            var inventories = new System.Collections.Generic.List<IInventory>();
            if (hotbar != null) inventories.Add(hotbar);
            foreach (var inv in invMan.Inventories.Values) if (inv != null && !inventories.Contains(inv)) inventories.Add(inv);
            foreach (var inv in inventories)
                foreach (var slot in inv)
                    if (!handler(slot)) return;
        }
        /// <summary>Where the camera is: at the player's eyes.</summary>
        public Vintagestory.API.MathTools.Vec3d CameraPos { get => cameraPos ?? Pos.XYZ.Add(LocalEyePos); set => cameraPos = value; }
        Vintagestory.API.MathTools.Vec3d cameraPos;
        public override ItemSlot ActiveHandItemSlot => Player?.InventoryManager?.ActiveHotbarSlot;
        /// <summary>A player's right hand is its active hotbar slot, unless a slot was set.</summary>
        public override ItemSlot RightHandItemSlot { get => base.RightHandItemSlot ?? ActiveHandItemSlot; set => base.RightHandItemSlot = value; }
        public override bool TryGiveItemStack(ItemStack itemstack) => Player?.InventoryManager?.TryGiveItemstack(itemstack) ?? false;
        public override string GetName() => Player?.PlayerName;
        /// <summary>The light the player gives off (hue, saturation, value), or null.</summary>
        public override byte[] LightHsv { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => base.LightHsv; set => base.LightHsv = value; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnGameTick(float dt) => base.OnGameTick(dt);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override double GetWalkSpeedMultiplier(double groundDragFactor = 0.3) => base.GetWalkSpeedMultiplier(groundDragFactor);
    }
}
