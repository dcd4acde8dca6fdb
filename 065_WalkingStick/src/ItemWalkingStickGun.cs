/*
 * Implements a pistol hidden in a walking stick as one item class shared by three item codes: the
 * sheathed stick, the drawn gun and the empty sheath. On the client it swaps the gun's mesh
 * according to its loaded flag, tracks an aim-then-click fire gesture in item fields and opens a
 * reload dialog. The actual effects are requested by packets. Static server handlers receive those
 * packets and re-check the held stack. They then fire a ray against nearby entities, consume
 * hotbar ammunition to reload, or swap stacks between the right hand and the offhand to draw or
 * sheathe. The loaded state travels in the stack attribute "isLoaded" as 0 or 1 across the forms.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace WalkingStick
{
    public class ItemWalkingStickGun : Item
    {
        /// <summary>
        /// Config switches read by the reload handler. They are static, so one setting applies to
        /// every instance and every player in the process. Both stay false until SetGunConfig is
        /// called, so by default every ammunition item is required.
        /// </summary>
        private static bool s_disableWaddingSlot;
        private static bool s_disablePrimingSlot;

        /// <summary>
        /// Copies the config values into the static switches; any reload handled afterwards sees
        /// the new values.
        /// </summary>
        public static void SetGunConfig(WalkingStickGunConfig cfg)
        {
            s_disablePrimingSlot = cfg.DisablePrimingSlot;
            s_disableWaddingSlot = cfg.DisableWaddingSlot;
        }
        /// <summary>
        /// These are compared against Code.Path, so they match whatever the item's domain is.
        /// </summary>
        private const string CodeSheathed = "walkingstick-gun-sheathed";
        private const string CodeGun = "hidden-gun";
        private const string CodeSheath = "walkingstick-gun-sheath";
        /// <summary>
        /// Key under which the sheathed form keeps the gun's durability, separate from the
        /// "durability" key the drawn gun uses.
        /// </summary>
        private const string AttrDurability = "hiddenGunDurability";
        private const string AttrIsLoaded = "isLoaded";

        /// <summary>
        /// GPU meshes for the drawn gun, built only on the client for the hidden-gun code. They
        /// stay null elsewhere, and OnBeforeRender then keeps the default model.
        /// </summary>
        private MultiTextureMeshRef meshUnloaded;
        private MultiTextureMeshRef meshLoaded;

        /// <summary>
        /// Client-side gesture state. These fields live on the item object rather than on the
        /// stack, so every stack of this item on that client shares them. StopAiming and
        /// TriggerReload reset all three together.
        /// </summary>
        private bool isAiming;
        private bool wasAttackingLastFrame;
        private bool hasFired;

        // ── Init ───────────────────────────────────────────────────────────

        public override void OnLoaded(ICoreAPI coreApi)
        {
            // OnLoaded runs for every item using this class, but only the gun code needs the spawn
            // hook and the two meshes, and only a client can build them.
            base.OnLoaded(coreApi);
            if (Code.Path != CodeGun) return;
            if (coreApi.Side != EnumAppSide.Client) return;
    var capi = (ICoreClientAPI)coreApi;
capi.Event.PlayerEntitySpawn += OnPlayerSpawn;
meshUnloaded = BuildMesh(capi, "tool/walkingsticks/hidden-gun-unloaded");
meshLoaded   = BuildMesh(capi, "tool/walkingsticks/hidden-gun-loaded");        }
        /// <summary>
        /// Resets the aim attributes when a player entity spawns, so the entity does not start with
        /// "aiming" left at 1.
        /// </summary>
        private void OnPlayerSpawn(IClientPlayer byPlayer)
{
    byPlayer.Entity.Attributes.SetInt("aiming", 0);
    byPlayer.Entity.Attributes.SetInt("aimingCancel", 1);
}
        public override void OnUnloaded(ICoreAPI coreApi)
        {
            // Disposal and reload-dialog cleanup run for every code on both sides; the null checks
            // make them do nothing where nothing was built.
            meshUnloaded?.Dispose();
            meshLoaded?.Dispose();
            CleanupReloadDialog();
            if (coreApi is ICoreClientAPI ccapi)
                ccapi.Event.PlayerEntitySpawn -= OnPlayerSpawn;
            base.OnUnloaded(coreApi);
        }

        /// <summary>
        /// Loads the shape JSON from the item's own domain, tesselates it with this item's textures
        /// and uploads it. Returns null if the asset is absent or does not parse, and callers then
        /// keep the default model.
        /// </summary>
        private MultiTextureMeshRef BuildMesh(ICoreClientAPI capi, string shapePath)
        {
            var asset = capi.Assets.TryGet(
                new AssetLocation(Code.Domain, $"shapes/{shapePath}.json"), true);
            if (asset == null) return null;
            var shape = asset.ToObject<Vintagestory.API.Common.Shape>();
            if (shape == null) return null;
            capi.Tesselator.TesselateShape(this, shape, out var mesh);
            return capi.Render.UploadMultiTextureMesh(mesh);
        }

        public override void OnBeforeRender(
            ICoreClientAPI capi,
            ItemStack itemstack,
            EnumItemRenderTarget target,
            ref ItemRenderInfo renderinfo)
        {
            // Picks the mesh per stack at render time. An isLoaded of 1 shows the loaded shape;
            // any other value or a missing attribute shows the unloaded one.
            if (Code.Path != CodeGun) return;
            var isLoaded = itemstack.Attributes?.GetInt(AttrIsLoaded, 0) ?? 0;
            var mesh = isLoaded == 1 ? meshLoaded : meshUnloaded;
            if (mesh != null)
                renderinfo.ModelRef = mesh;
        }

        // ── Hover Info ─────────────────────────────────────────────────────

        public override void GetHeldItemInfo(
            ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

            // Only the drawn gun shows the status line; sheathed and sheath stacks end after the
            // base text.
            if (inSlot.Itemstack?.Collectible?.Code?.Path != CodeGun) return;

            var isLoaded = inSlot.Itemstack?.Attributes?.GetInt(AttrIsLoaded, 0) ?? 0;
            dsc.AppendLine();
            if (isLoaded == 1)
                dsc.AppendLine("<font color=\"#a8ff78\">● Loaded</font>");
            else
                dsc.AppendLine("<font color=\"#ff6b6b\">○ Unloaded</font>");
        }

        // ── Usage: Aim ─────────────────────────────────────────────────────

        public override void OnHeldInteractStart(
            ItemSlot slot, EntityAgent byEntity,
            BlockSelection blockSel, EntitySelection entitySel,
            bool firstEvent, ref EnumHandHandling handling)
        {
            // Holding Ctrl hands the interaction to the base item behaviour and leaves aim state
            // untouched.
            if (byEntity.Controls.CtrlKey)
            {
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }

            // Despite its name, isLoaded here holds the sneak control, and sneaking blocks aiming.
            // The stack's real loaded flag is checked separately below.
            var code = slot.Itemstack?.Collectible?.Code?.Path ?? "";
            var isLoaded = byEntity.Controls.Sneak;
            // This is set before the checks, so even a failed aim attempt, such as with an
            // unloaded gun, suppresses the default use action.
            handling = EnumHandHandling.PreventDefault;

            // Aim starts only on the client, only for the gun code and only when the stack
            // attribute says loaded. Setting "aiming" to 1 and "aimingCancel" to 0 is the pair
            // that StopAiming reverses.
            if (byEntity.World.Side == EnumAppSide.Client)
            if (!isLoaded && code == CodeGun && slot.Itemstack?.Attributes?.GetInt(AttrIsLoaded, 0) == 1)
    {
        isAiming = true;
        byEntity.Attributes.SetInt("aiming", 1);
        
        byEntity.Attributes.SetInt("aimingCancel", 0);
    }
        }

        /// <summary>
        /// Runs every tick while use is held. It returns true to keep the interaction going while
        /// aiming. It returns false when not aiming, on the server, or right after a shot.
        /// </summary>
        public override bool OnHeldInteractStep(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity,
            BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity.World.Side == EnumAppSide.Client)
                if (isAiming)
                {
                    // Fires on the rising edge of the left mouse button, meaning the frame where
                    // it is down but was up on the last frame. Holding the button through many
                    // frames sends one shot. hasFired blocks a second shot until StopAiming clears
                    // it.
                    var attacking = byEntity.Controls.LeftMouseDown;
                    if (attacking && !wasAttackingLastFrame && !hasFired)
                    {
                        hasFired = true;
                        // Particles are spawned locally for immediate feedback. The packet asks
                        // the server to validate and apply the shot, and the server also spawns
                        // its own particles.
                        SpawnMuzzleParticles(byEntity);
                        WalkingStick.GunClientChannel?.SendPacket(new GunFirePacket());
                        StopAiming(byEntity);
                        return false;
                    }
                    // Updated only on frames where no shot fires, since the shot path resets this
                    // field through StopAiming.
                    wasAttackingLastFrame = attacking;
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Releasing the use button always ends aiming, whether the gun is loaded or not.
        /// </summary>
        public override void OnHeldInteractStop(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity,
            BlockSelection blockSel, EntitySelection entitySel)
            => StopAiming(byEntity);
            
            // ── Reload ─────────────────────────────────────────────────────────
        private GunReloadManager reloadManager;

        /// <summary>
        /// Opens a fresh reload dialog and first drops the aim state, so the gesture cannot fire
        /// while the dialog is up. Any previous manager is cleaned up before the new one is
        /// created, so at most one manager and one pair of handlers exist at a time.
        /// </summary>
        public void TriggerReload(EntityAgent byEntity)
{
    var capi = byEntity.World.Api as ICoreClientAPI;

    isAiming = false;
    wasAttackingLastFrame = false;
    hasFired = false;

    // Clear the aiming flags before opening the reload dialog.
    byEntity.Attributes.SetInt("aiming", 0);
    byEntity.Attributes.SetInt("aimingCancel", 1);

    CleanupReloadDialog();
    reloadManager = new GunReloadManager(capi);
    reloadManager.OnReloadConfirmed += OnDialogReloadConfirmed;
    reloadManager.OnClosed += OnReloadDialogClosed;
}
        private void OnReloadDialogClosed() { }
        /// <summary>
        /// The dialog only requests the reload; the server checks the inventory and sets the loaded
        /// flag.
        /// </summary>
        private void OnDialogReloadConfirmed()
        {
            WalkingStick.GunClientChannel?.SendPacket(new GunReloadPacket() { });
        }
        /// <summary>
        /// Each unsubscribe and the dispose sit in their own try, so one throwing does not skip the
        /// rest. The field is cleared either way, so the next call starts empty.
        /// </summary>
        private void CleanupReloadDialog()
        {
            if (reloadManager != null)
            {
                try   { reloadManager.OnReloadConfirmed -= OnDialogReloadConfirmed; } catch { }
                try   { reloadManager.OnClosed          -= OnReloadDialogClosed;    } catch { }
                try   { reloadManager.Dispose();                                    } catch { }
                reloadManager = null;
            }
        }

        //RECEIVE FROM CLIENT
        public static void OnFirePacketReceived(IServerPlayer fromPlayer, GunFirePacket packet)
        {
            // Server side of a shot. It re-checks that the right hand holds a loaded gun, and a
            // packet that arrives without one does nothing. It then clears the loaded flag and
            // costs one durability. Finally it damages at most one entity, found by a ray against
            // selection boxes within 30 blocks.
            var activeSlot = fromPlayer.Entity?.RightHandItemSlot;
            if (activeSlot == null) return;
            var code = activeSlot.Itemstack?.Collectible?.Code?.Path ?? "";
            if (code != CodeGun) return;
            var isLoaded = activeSlot.Itemstack?.Attributes?.GetInt(AttrIsLoaded, 0) == 1;
            if (!isLoaded) return;
            var byEntity = fromPlayer.Entity;
            var world = byEntity.World;
            var stack = activeSlot.Itemstack;
            // Cleared before the hit test, so the shot is spent even when nothing is hit.
            stack.Attributes.SetInt(AttrIsLoaded, 0);
            var maxDur = stack.Collectible.GetMaxDurability(stack);
            // A stack without "durability" counts as full. Example: with a max of 100 and no
            // attribute, durability becomes 99. A value of 0 stays 0 because of the clamp.
            var currentDur = stack.Attributes.GetInt("durability", maxDur);
            var newDur = Math.Max(0, currentDur - 1);
            stack.Attributes.SetInt("durability", newDur);
            activeSlot.MarkDirty();
            // Damage comes from the item's "damage" attribute, default 8, scaled by the player's
            // ranged damage stat. Example: 8 with a blended stat of 1.25 gives 10.
            var baseDamage = stack.Collectible.Attributes?["damage"].AsFloat(8f) ?? 8f;
            var damage = baseDamage * byEntity.Stats.GetBlended("rangedWeaponsDamage");
            // The ray starts at eye height above the entity's position and follows the normalized
            // view direction.
            var rayStart = byEntity.Pos.XYZ.Add(0, byEntity.LocalEyePos.Y, 0);
            var rayDir = byEntity.Pos.GetViewVector().ToVec3d().Normalize();
            Entity hitEntity = null;
            double nearestDist = 30.0;
            // Candidates come from a 30 by 30 range around the eye. Because nearestDist starts at
            // 30, a hit whose center is 30 or more away is also discarded.
            var entitiesInRange = world.GetEntitiesAround(rayStart, 30f, 30f);
            for (int i = 0; i < entitiesInRange.Length; i++)
            {
                var e = entitiesInRange[i];
                if (e.EntityId == byEntity.EntityId) continue;
                if (!e.IsInteractable) continue;
                // Slab test: for each axis, the ray's entry and exit parameters through the box
                // are narrowed into the interval from tMin to tMax. tMin starts at 0, so only the
                // part of the ray ahead of the eye counts. Example: start x 0, direction x 0.5 and
                // a box spanning x 2 to 3 give t1 4 and t2 6.
                var box = e.SelectionBox.ToDouble().Translate(e.Pos.X, e.Pos.Y, e.Pos.Z);
                double tMin = 0.0, tMax = double.MaxValue;
                bool hit = true;
                for (int axis = 0; axis < 3; axis++)
                {
                    double rayStartAxis = axis == 0 ? rayStart.X : (axis == 1 ? rayStart.Y : rayStart.Z);
                    double rayDirAxis   = axis == 0 ? rayDir.X   : (axis == 1 ? rayDir.Y   : rayDir.Z);
                    double boxMin = axis == 0 ? box.X1 : (axis == 1 ? box.Y1 : box.Z1);
                    double boxMax = axis == 0 ? box.X2 : (axis == 1 ? box.Y2 : box.Z2);
                    // A direction component near zero means the ray runs parallel to that slab. It
                    // can then hit only if the start already lies between the box faces on that
                    // axis.
                    if (Math.Abs(rayDirAxis) < 0.0001)
                    {
                        if (rayStartAxis < boxMin || rayStartAxis > boxMax) { hit = false; break; }
                    }
                    else
                    {
                        double t1 = (boxMin - rayStartAxis) / rayDirAxis;
                        double t2 = (boxMax - rayStartAxis) / rayDirAxis;
                        // Swapped so t1 is the entry and t2 the exit when the direction component
                        // is negative.
                        if (t1 > t2) (t1, t2) = (t2, t1);
                        tMin = Math.Max(tMin, t1);
                        tMax = Math.Min(tMax, t2);
                        // An empty interval means the per-axis spans do not overlap. A box fully
                        // behind the eye is also rejected here, because its exit t is below the
                        // starting tMin of 0.
                        if (tMin > tMax) { hit = false; break; }
                    }
                }
                if (!hit || tMin < 0) continue;
                // Among the boxes the ray passes through, the winner is the one whose center is
                // nearest the eye, not the one entered first. The center is taken at half the
                // selection box height above the entity's position.
                var entityCenter = new Vec3d(e.Pos.X, e.Pos.Y + e.SelectionBox.Y2 / 2, e.Pos.Z);
                var dist = rayStart.DistanceTo(entityCenter);
                if (dist < nearestDist) { nearestDist = dist; hitEntity = e; }
            }
            if (hitEntity != null)
            {
                var damageSource = new DamageSource
                {
                    Source = EnumDamageSource.Entity,
                    SourceEntity = byEntity,
                    Type = EnumDamageType.PiercingAttack,
                    KnockbackStrength = 1.5f
                };
                hitEntity.ReceiveDamage(damageSource, damage);
                // Adds a small push along the shot direction, 0.04 per unit of direction plus 0.02
                // upward, on top of the knockback in the damage source.
                hitEntity.Pos.Motion.Add(rayDir.X * 0.04, rayDir.Y * 0.04 + 0.02, rayDir.Z * 0.04);
            }
            // The sound and particles play whether or not an entity was hit.
            world.PlaySoundAt(new AssetLocation("walkingstick", "sounds/gun-fire"), byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null);
            SpawnMuzzleParticlesServer(byEntity);
        }
/// <summary>
/// Server copy of the muzzle effect, so other players see the shot. It builds a camera frame from
/// the view vector: right is forward crossed with world up, and localUp is right crossed with
/// forward. The muzzle sits 0.9 ahead, 0.25 right and 0.3 below the eye.
/// </summary>
public static void SpawnMuzzleParticlesServer(EntityAgent byEntity)
{
    var basePos = byEntity.Pos.XYZ.Add(0, byEntity.LocalEyePos.Y, 0);
    var forward = new Vec3f(byEntity.Pos.GetViewVector().X, byEntity.Pos.GetViewVector().Y, byEntity.Pos.GetViewVector().Z);
    var up = new Vec3f(0f, 1f, 0f);
    var right = forward.Cross(up).Normalize();
    var localUp = right.Cross(forward).Normalize();
    float forwardOffset = 0.9f, rightOffset = 0.25f, upOffset = -0.3f;
    var offset = forward * forwardOffset + right * rightOffset + localUp * upOffset;

    // Each spawn box runs from a point some distance further along forward to a second, slightly
    // further point shifted by 0.1 on each axis. For the flash, that is from 0.5 to 0.6 forward.
    Vec3d forwardPos(float forwardMult) => basePos.Clone().Add(forward.X * forwardMult + offset.X, forward.Y * forwardMult + offset.Y, forward.Z * forwardMult + offset.Z);
    Vec3d forwardPos2(float forwardMult) => forwardPos(forwardMult).Add(0.1, 0.1, 0.1);
    Vec3d sidePos(float rightMult) => basePos.Clone().Add(right.X * rightMult + offset.X, right.Y * rightMult + offset.Y, right.Z * rightMult + offset.Z);
    Vec3d sidePos2(float rightMult) => sidePos(rightMult).Add(0.05, 0.05, 0.05);

    // A short-lived bright burst: 0.25 life, gravity 0.5 and fast velocities along forward, with
    // opacity and size shrinking quadratically.
    var flashParticles = new SimpleParticleProperties(12f, 22f,
        ColorUtil.ToRgba(255, 255, 200, 80), forwardPos(0.5f), forwardPos2(0.6f),
        new Vec3f(forward.X * 3f - 1f, forward.Y * 3f - 1f, forward.Z * 3f - 1f),
        new Vec3f(forward.X * 6f + 1f, forward.Y * 6f + 1f, forward.Z * 6f + 1f),
        0.25f, 0.5f, 0.03f, 0.07f, EnumParticleModel.Cube);
    flashParticles.SelfPropelled = false;
    flashParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -255f);
    flashParticles.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f);
    byEntity.World.SpawnParticles(flashParticles);

    // Slower, longer-lived smoke with slightly negative gravity so it drifts upward, growing as it
    // fades.
    var smokeParticles = new SimpleParticleProperties(45f, 55f,
        ColorUtil.ToRgba(120, 180, 180, 180), forwardPos(0.2f), forwardPos2(0.9f),
        new Vec3f(forward.X * 0.5f - 0.2f, forward.Y * 0.5f + 0.3f, forward.Z * 0.5f - 0.2f),
        new Vec3f(forward.X * 1.0f + 0.2f, forward.Y * 1.0f + 0.8f, forward.Z * 1.0f + 0.2f),
        1.2f, -0.05f, 0.25f, 0.35f, EnumParticleModel.Cube);
    smokeParticles.SelfPropelled = false;
    smokeParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -100f);
    smokeParticles.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.3f);
    byEntity.World.SpawnParticles(smokeParticles);

    float sideForwardOffset = 1.0f;
    // The local functions capture the offset variable itself. Reassigning it here moves sidePos
    // for the third burst to 1.0 forward, while the first two bursts used 0.9.
    offset = forward * sideForwardOffset + right * rightOffset + localUp * upOffset;
    var sideParticles = new SimpleParticleProperties(20f, 30f,
        ColorUtil.ToRgba(100, 160, 160, 160), sidePos(0.0f), sidePos2(0.6f),
        new Vec3f(right.X * 0.1f - 0.15f, right.Y * 0.1f + 0.0f, right.Z * 0.1f - 0.15f),
        new Vec3f(right.X * 0.2f + 0.15f, right.Y * 0.2f + 0.25f, right.Z * 0.2f + 0.15f),
        1.8f, -0.02f, 0.2f, 0.3f, EnumParticleModel.Cube);
    sideParticles.SelfPropelled = false;
    sideParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -80f);
    sideParticles.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.25f);
    byEntity.World.SpawnParticles(sideParticles);
}
        /// <summary>
        /// Server side of a reload, which does nothing if the held gun is already loaded. Each
        /// required item is matched to a distinct hotbar slot in the listed order. If any required
        /// item is missing, it returns before anything is taken, so a reload is all or nothing.
        /// </summary>
        public static void OnReloadPacketReceived(IServerPlayer fromPlayer, GunReloadPacket packet)
        {
            var activeSlot = fromPlayer.Entity?.RightHandItemSlot;
            if (activeSlot == null) return;
            var code = activeSlot.Itemstack?.Collectible?.Code?.Path ?? "";
            if (code != CodeGun) return;
            var isLoaded = activeSlot.Itemstack?.Attributes?.GetInt(AttrIsLoaded, 0) == 1;
            if (isLoaded) return;
            string[] requiredItemCodes = { "game:blastingpowder", "walkingstick:paper-cartridge", "game:flaxfibers" };
            // Parallel to requiredItemCodes: the priming switch skips the blasting powder and the
            // wadding switch skips the flax fibers. The paper cartridge can never be skipped.
            bool[] skipSlots = { s_disablePrimingSlot, false, s_disableWaddingSlot };
            var inventory = fromPlayer.InventoryManager.GetHotbarInventory();
            var consumedSlots = new List<int>();
            for (int i = 0; i < requiredItemCodes.Length; i++)
            {
                if (skipSlots[i]) continue;
                var found = false;
                for (int slotIdx = 0; slotIdx < inventory.Count; slotIdx++)
                {
                    // Skipping slots already claimed keeps one slot from satisfying two
                    // requirements. Codes are compared including their domain, so the "game:" and
                    // "walkingstick:" prefixes must match exactly.
                    if (consumedSlots.Contains(slotIdx)) continue;
                    var itemCode = inventory[slotIdx].Itemstack?.Collectible?.Code?.ToString();
                    if (itemCode == requiredItemCodes[i])
                    {
                        consumedSlots.Add(slotIdx);
                        found = true;
                        break;
                    }
                }
                if (!found) return;
            }
            // One item is taken from each claimed slot, only after all were found. For example,
            // with wadding disabled, two items are consumed.
            foreach (var slotIdx in consumedSlots)
            {
                inventory[slotIdx].TakeOut(1);
                inventory[slotIdx].MarkDirty();
            }
            activeSlot.Itemstack.Attributes.SetInt(AttrIsLoaded, 1);
            activeSlot.MarkDirty();
            fromPlayer.Entity.World.PlaySoundAt(
                new AssetLocation("walkingstick", "sounds/hidden-gun-load"),
                fromPlayer.Entity.Pos.X, fromPlayer.Entity.Pos.Y, fromPlayer.Entity.Pos.Z,
                fromPlayer, true, 16f);
        }

        /// <summary>
        /// Routes a draw-or-sheathe request by what the right hand holds. A sheathed stick is drawn
        /// and a drawn gun is sheathed. An empty sheath in the right hand with the gun in the
        /// offhand goes through SheatheFromSheath.
        /// </summary>
        public static void OnDrawSheathePacketReceived(IServerPlayer fromPlayer, GunDrawSheathePacket packet)
        {
            var activeSlot = fromPlayer.Entity?.RightHandItemSlot;
            if (activeSlot == null) return;
            var item = activeSlot.Itemstack?.Collectible as ItemWalkingStickGun;
            // When the right hand holds an item that is not this class, item is null. In that
            // branch only the sheath-plus-offhand-gun case acts; otherwise the packet is ignored.
            if (item == null || activeSlot.Itemstack?.Collectible?.Code?.Path == CodeSheath)
            {
                // Slot 11 of the hotbar inventory serves as the offhand, here and in
                // GetOffhandSlot.
                var offhand = fromPlayer.InventoryManager.GetOwnInventory("hotbar")?[11];
                var activeCode = activeSlot.Itemstack?.Collectible?.Code?.Path;
                if (activeCode == CodeSheath &&
                    offhand?.Itemstack?.Collectible is ItemWalkingStickGun sheatheItem)
                    sheatheItem.SheatheFromSheath(fromPlayer, activeSlot, fromPlayer.Entity);
                return;
            }
            var code = activeSlot.Itemstack?.Collectible?.Code?.Path ?? "";
            if (code == CodeSheathed)
                item.Draw(fromPlayer, activeSlot, fromPlayer.Entity);
            else if (code == CodeGun)
                item.Sheathe(fromPlayer, activeSlot, fromPlayer.Entity);
        }

        // ── Aiming ─────────────────────────────────────────────────────────

        private void StopAiming(EntityAgent byEntity)
        {
            // Resets the gesture fields and restores the not-aiming attribute pair that is also
            // set on spawn and on reload.
            isAiming = false;
            wasAttackingLastFrame = false;
            hasFired = false;
            byEntity.Attributes.SetInt("aiming", 0);
            byEntity.Attributes.SetInt("aimingCancel", 1);
        }

        /// <summary>
        /// Client copy of the muzzle effect, using the same three bursts and frame math as
        /// SpawnMuzzleParticlesServer, spawned locally at the moment of firing.
        /// </summary>
        private void SpawnMuzzleParticles(EntityAgent byEntity)
        {
            var basePos = byEntity.Pos.XYZ.Add(0, byEntity.LocalEyePos.Y, 0);
            var forward = new Vec3f(
                byEntity.Pos.GetViewVector().X,
                byEntity.Pos.GetViewVector().Y,
                byEntity.Pos.GetViewVector().Z);
            var up = new Vec3f(0f, 1f, 0f);
            var right = forward.Cross(up).Normalize();
            var localUp = right.Cross(forward).Normalize();
            float forwardOffset = 0.9f, rightOffset = 0.25f, upOffset = -0.3f;
            var offset = forward * forwardOffset + right * rightOffset + localUp * upOffset;

            Vec3d forwardPos(float forwardMult) => basePos.Clone().Add(
                forward.X * forwardMult + offset.X,
                forward.Y * forwardMult + offset.Y,
                forward.Z * forwardMult + offset.Z);
            Vec3d forwardPos2(float forwardMult) => forwardPos(forwardMult).Add(0.1, 0.1, 0.1);

            var flashParticles = new SimpleParticleProperties(12f, 22f,
                ColorUtil.ToRgba(255, 255, 200, 80),
                forwardPos(0.5f), forwardPos2(0.6f),
                new Vec3f(forward.X*3f-1f, forward.Y*3f-1f, forward.Z*3f-1f),
                new Vec3f(forward.X*6f+1f, forward.Y*6f+1f, forward.Z*6f+1f),
                0.25f, 0.5f, 0.03f, 0.07f, EnumParticleModel.Cube);
            flashParticles.SelfPropelled = false;
            flashParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -255f);
            flashParticles.SizeEvolve    = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f);
            byEntity.World.SpawnParticles(flashParticles);

            Vec3d sidePos(float rightMult)  => basePos.Clone().Add(
                right.X * rightMult + offset.X,
                right.Y * rightMult + offset.Y,
                right.Z * rightMult + offset.Z);
            Vec3d sidePos2(float rightMult) => sidePos(rightMult).Add(0.05, 0.05, 0.05);

            var smokeParticles = new SimpleParticleProperties(45f, 55f,
                ColorUtil.ToRgba(120, 180, 180, 180),
                forwardPos(0.2f), forwardPos2(0.9f),
                new Vec3f(forward.X*0.5f-0.2f, forward.Y*0.5f+0.3f, forward.Z*0.5f-0.2f),
                new Vec3f(forward.X*1.0f+0.2f, forward.Y*1.0f+0.8f, forward.Z*1.0f+0.2f),
                1.2f, -0.05f, 0.25f, 0.35f, EnumParticleModel.Cube);
            smokeParticles.SelfPropelled = false;
            smokeParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -100f);
            smokeParticles.SizeEvolve    = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.3f);
            byEntity.World.SpawnParticles(smokeParticles);

            float sideForwardOffset = 1.0f;
            // sidePos captures offset, so this reassignment moves the side puff to 1.0 forward;
            // the flash and smoke were already spawned with 0.9.
            offset = forward * sideForwardOffset + right * rightOffset + localUp * upOffset;
            
            var sideParticles = new SimpleParticleProperties(20f, 30f,
    ColorUtil.ToRgba(100, 160, 160, 160),
    sidePos(0.0f), sidePos2(0.6f),
    new Vec3f(right.X*0.1f-0.15f, right.Y*0.1f+0.0f, right.Z*0.1f-0.15f),
    new Vec3f(right.X*0.2f+0.15f, right.Y*0.2f+0.25f, right.Z*0.2f+0.15f),
    1.8f, -0.02f, 0.2f, 0.3f, EnumParticleModel.Cube);
sideParticles.SelfPropelled = false;
sideParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -80f);
sideParticles.SizeEvolve    = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.25f);
byEntity.World.SpawnParticles(sideParticles);
        }

    /// <summary>
    /// The offhand is hotbar index 11. The result is null when the player has no hotbar inventory.
    /// </summary>
    private ItemSlot GetOffhandSlot(IPlayer player) =>
        player.InventoryManager.GetOwnInventory("hotbar")?[11];

    /// <summary>
    /// Turns a sheathed stick into a drawn gun in the active slot and puts an empty sheath in the
    /// offhand, refusing if the offhand is occupied. Durability stored under the sheathed key moves
    /// back to the regular "durability" key, defaulting to the gun's full durability. The loaded
    /// flag carries over.
    /// </summary>
    public void Draw(IPlayer player, ItemSlot activeSlot, EntityAgent byEntity)
    {
        var offhand = GetOffhandSlot(player);
        if (offhand == null) return;
        if (!offhand.Empty)
        {
            (player as IServerPlayer)?.SendMessage(
                GlobalConstants.GeneralChatGroup, "Your offhand is occupied.", EnumChatType.Notification);
            return;
        }
        var gunItem    = api.World.GetItem(new AssetLocation(Code.Domain, CodeGun));
        var sheathItem = api.World.GetItem(new AssetLocation(Code.Domain, CodeSheath));
        // Both items must resolve in this item's domain; otherwise the slots are left unchanged.
        if (gunItem == null || sheathItem == null) return;
        var currentDurability = activeSlot.Itemstack?.Attributes?.GetInt(AttrDurability, gunItem.GetMaxDurability(new ItemStack(gunItem))) ?? gunItem.GetMaxDurability(new ItemStack(gunItem));
        var currentIsLoaded   = activeSlot.Itemstack?.Attributes?.GetInt(AttrIsLoaded, 0) ?? 0;
        var newStack = new ItemStack(gunItem);
        newStack.Attributes.SetInt("durability", currentDurability);
        newStack.Attributes.SetInt(AttrIsLoaded, currentIsLoaded);
        activeSlot.Itemstack = newStack;
        activeSlot.MarkDirty();
        offhand.Itemstack = new ItemStack(sheathItem);
        offhand.MarkDirty();
        api.World.PlaySoundAt(new AssetLocation(Code.Domain, "sounds/gun-unholster"), byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, true, 16f);
    }

    /// <summary>
    /// Reverse of Draw: it needs the sheath in the offhand, replaces the gun with a sheathed stick
    /// and empties the offhand. Durability moves from "durability" to the sheathed key. The loaded
    /// flag is kept, so this path sheathes a loaded gun as loaded.
    /// </summary>
    public void Sheathe(IPlayer player, ItemSlot activeSlot, EntityAgent byEntity)
    {
        var offhand = GetOffhandSlot(player);
        if (offhand == null) return;
        var offhandCode = offhand.Itemstack?.Collectible?.Code?.Path ?? "";
        if (offhandCode != CodeSheath)
        {
            (player as IServerPlayer)?.SendMessage(
                GlobalConstants.GeneralChatGroup, "The sheath is missing.", EnumChatType.Notification);
            return;
        }
        var sheathedItem = api.World.GetItem(new AssetLocation(Code.Domain, CodeSheathed));
        if (sheathedItem == null) return;
        var currentStack    = activeSlot.Itemstack;
        var currentDurability = currentStack.Attributes.GetInt("durability", 0);
        // A missing "durability" is stored as full durability.
        if (!currentStack.Attributes.HasAttribute("durability"))
            currentDurability = currentStack.Collectible.GetMaxDurability(currentStack);
        // Carried over so the stick draws out in the same loaded state it was sheathed in.
        var currentIsLoaded = activeSlot.Itemstack?.Attributes?.GetInt(AttrIsLoaded, 0) ?? 0;
        var newStack = new ItemStack(sheathedItem);
        newStack.Attributes.SetInt(AttrDurability, currentDurability);
        newStack.Attributes.SetInt(AttrIsLoaded, currentIsLoaded);
        activeSlot.Itemstack = newStack;
        offhand.Itemstack = null;
        activeSlot.MarkDirty(); offhand.MarkDirty();
        api.World.PlaySoundAt(new AssetLocation(Code.Domain, "sounds/gun-holster"), byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, true, 16f);
    }

    /// <summary>
    /// Handles the case where the sheath is in the right hand and the gun is in the offhand. Unlike
    /// Sheathe, it refuses a loaded gun and writes 0 as the sheathed stack's loaded flag. When the
    /// gun has no durability attribute, it defaults to the sheathed item's maximum.
    /// </summary>
    public void SheatheFromSheath(IPlayer player, ItemSlot activeSlot, EntityAgent byEntity)
    {
        var slot = GetOffhandSlot(player);
        if (slot == null) return;

        var code = slot.Itemstack?.Collectible?.Code?.Path ?? "";
        if (code != CodeGun)
        {
            (player as IServerPlayer)?.SendMessage(GlobalConstants.GeneralChatGroup, "No pistol in offhand.", EnumChatType.Notification);
            return;
        }

        var isLoaded = slot.Itemstack?.Attributes?.GetInt(AttrIsLoaded, 0) == 1;
        if (isLoaded)
        {
            (player as IServerPlayer)?.SendMessage(GlobalConstants.GeneralChatGroup, "Unload the pistol before sheathing.", EnumChatType.Notification);
            return;
        }

        var sheathedItem = api.World.GetItem(new AssetLocation(Code.Domain, CodeSheathed));
        if (sheathedItem == null) return;

        var durability    = slot.Itemstack.Attributes.GetInt("durability", sheathedItem.GetMaxDurability(new ItemStack(sheathedItem)));
        var newStack      = new ItemStack(sheathedItem);
        newStack.Attributes.SetInt(AttrDurability, durability);
        newStack.Attributes.SetInt(AttrIsLoaded, 0);

        // The sheathed stick replaces the sheath in the active slot, and the gun is removed from
        // the offhand.
        activeSlot.Itemstack = newStack;
        slot.Itemstack       = null;
        activeSlot.MarkDirty();
        slot.MarkDirty();
        api.World.PlaySoundAt(new AssetLocation(Code.Domain, "sounds/gun-holster"), byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, true, 16f);
    }
    }
}
