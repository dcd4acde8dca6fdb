/*
 * Lets a held item be aimed while the use button is down and thrown as a stone projectile when the
 * button is released. OnLoaded reads the throw force, damage and sound from the item's attributes.
 * The entity attributes "aiming" and "aimingCancel" link the start, cancel and stop callbacks.
 * Start clears the cancel flag, cancel sets it unless the mouse was released, and stop throws
 * nothing while it is set. The throw happens only on the server: it takes one item from the slot
 * and spawns it as the projectile, starting at eye height.
 */
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace BoulderThrower
{
    public class ItemBoulderThrower : Item
    {
        private string animchar = "two-handed-throw-hold";
        private string throwSound = "sounds/player/strike1";
        private float throwForce;
        private float damage;


        /// <summary>
        /// Reads the settings once at load; a missing key falls back to 1.2 force, 3.5 damage or
        /// the strike sound.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // Get attributes
            throwForce = Attributes["throwForce"].AsFloat(1.2f);
            damage = Attributes["damage"].AsFloat(3.5f);
            throwSound = Attributes["throwSound"].AsString("sounds/player/strike1");
        }

        public override string GetHeldTpUseAnimation(ItemSlot activeHotbarSlot, Entity byEntity)
        {
            return null;
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // If another handler has already claimed this interaction, no aim is started.
            if (handling == EnumHandHandling.PreventDefault) { return; }

            handling = EnumHandHandling.PreventDefault;
            byEntity.Attributes.SetInt("aiming", 1);
            // Clears any cancel flag left by an earlier aborted aim, so that flag cannot suppress
            // this throw.
            byEntity.Attributes.SetInt("aimingCancel", 0);
            byEntity.StartAnimation(animchar);
        }

        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            return true;
        }

        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            byEntity.Attributes.SetInt("aiming", 0);
            byEntity.StopAnimation(animchar);

            // Releasing the mouse ends the aim without setting the cancel flag, so
            // OnHeldInteractStop still throws; any other cancel reason sets the flag and blocks
            // the throw.
            if (cancelReason != EnumItemUseCancelReason.ReleasedMouse)
            {
                byEntity.Attributes.SetInt("aimingCancel", 1);
            }

            return true;
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // An aborted aim throws nothing; only a release of the mouse button throws.
            if (byEntity.Attributes.GetInt("aimingCancel") == 1) return;
            // The client returns here, so only the server removes the item and spawns the entity.
            if (byEntity.World.Side != EnumAppSide.Server) return;

            ItemStack stack = slot.TakeOut(1);
            slot.MarkDirty();
            byEntity.World.PlaySoundAt(new AssetLocation(throwSound), byEntity);

            // The boulder flies along the view direction at throwForce and deals damage on hit.
            var boulder = new EntityThrownStone { FiredBy = byEntity, Damage = damage, ProjectileStack = stack };
            Vec3f dir = byEntity.SidedPos.GetViewVector();
            // Raises the start point by the holder's eye height, so the boulder leaves from the
            // view point instead of the feet.
            boulder.ServerPos.SetPos(byEntity.SidedPos.XYZ.Add(0, byEntity.LocalEyePos.Y, 0));
            boulder.ServerPos.Motion.Set(dir.X * throwForce, dir.Y * throwForce, dir.Z * throwForce);
            boulder.Pos.SetFrom(boulder.ServerPos);
            byEntity.World.SpawnEntity(boulder);
        }
    }
}
