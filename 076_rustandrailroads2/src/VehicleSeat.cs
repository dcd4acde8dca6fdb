/*
 * Seat on a push cart that only players can ride. On mount it starts the cart's "forwards"
 * animation and opens the cart's train HUD, and on unmount it stops both. Each time the seat
 * position is read, it rebuilds the model matrix from several inputs: the cart's yaw, the seat's
 * optional offset, the renderer's tilt angles and the attachment point pose. It then transforms
 * the origin and adds the result to the mounted entity's position. Animation lookup and offset
 * placement both cast the seat's entity to EntityPushCart.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace rustandrailroads2
{
    public class VehicleSeat : EntityRideableSeat
    {


        /// <summary>
        /// When set, the seat is placed from this offset and the cart's block size rather than from
        /// the animated attachment point pose.
        /// </summary>
        public Vec3f offset = null;
        public string actionAnim;

        public override EnumMountAngleMode AngleMode
        {
            get
            {
                return EnumMountAngleMode.Unaffected;
            }
        }

        private Dictionary<string, string> animations
        {
            get { return (this.Entity as EntityPushCart).MountAnimations; }
        }

        public override AnimationMetaData SuggestedAnimation
        {
            get
            {
                AnimationMetaData meta;

                // actionAnim names an animation code in the passenger's client animation table; a
                // null name, no passenger or an unknown code all give no suggested animation.
                if (actionAnim == null) return null;

                else if (this.Passenger?.Properties?.Client.AnimationsByMetaCode?.TryGetValue(actionAnim, out meta) ?? false)
                {
                    return meta;
                }
                return null;
            }
        }

        public VehicleSeat(IMountable mountablesupplier, string seatId, SeatConfig config) : base(mountablesupplier, seatId, config)
        {
            RideableClassName = "boat";
        }


        public override bool CanUnmount(EntityAgent entityAgent)
        {
            return base.CanUnmount(entityAgent);
        }

        public override bool CanMount(EntityAgent entityAgent)
        {
            return entityAgent is EntityPlayer && base.CanMount(entityAgent);
        }


        public override void DidMount(EntityAgent entityAgent)
        {
            // Started before base.DidMount; the cart's MountAnimations must contain a "forwards"
            // key or the indexer throws.
            entityAgent.AnimManager.StartAnimation(this.animations["forwards"]);
            base.DidMount(entityAgent);

            var cart = this.Entity as EntityPushCart;
            cart?.OpenTrainHUD(entityAgent);
        }


        public override void DidUnmount(EntityAgent entityAgent)
        {
            // The animation stop and HUD close only happen while a passenger is still recorded,
            // and they run before base.DidUnmount.
            if (this.Passenger != null)
            {
                this.Passenger.AnimManager?.StopAnimation(this.animations["forwards"]);

                var cart = this.Entity as EntityPushCart;
                cart?.CloseTrainHUD();
            }
            base.DidUnmount(entityAgent);
        }

        protected override void tryTeleportToFreeLocation()
        {
            // Teleports the passenger to 0.1 blocks above its server position.
            this.Passenger?.TeleportTo(this.Passenger.ServerPos.Add(0.0, 0.1, 0.0), null);
        }

        public override EntityPos SeatPosition
        {
            get
            {
                this.myloadAttachPointTransform();
                // Transforming the origin keeps only the matrix's translation. Without an
                // attachment point pose the matrix stays identity, so the seat sits exactly at the
                // mounted entity's position.
                Vec4f vec4f = this.modelmat.TransformVector(new Vec4f(0f, 0f, 0f, 1f));
                this.seatPos.Yaw = this.Entity.Pos.Yaw;
                return this.seatPos.SetFrom(this.mountedEntity.Position).Add(vec4f.X, vec4f.Y, vec4f.Z);
            }
        }


        private void myloadAttachPointTransform()
        {
            this.modelmat.Identity();

            var apap = Entity.AnimManager?.Animator?.GetAttachmentPointPose(this.config.APName);

            if (apap != null)
            {
                var renderer = Entity.Properties.Client.Renderer as EntityShapeRenderer;

                // −π/2 + yaw + π turns the matrix to the cart's yaw plus a quarter turn.
                modelmat.RotateY(-(float)Math.PI / 2 + Entity.Pos.Yaw + (float)Math.PI);

                if (offset != null)
                {
                    // Offset X and Z are swapped and recentred by half the cart's block size. For
                    // example, offset (1,0,0) with block size (2,1,3) gives a shift of (2.0, 0.35,
                    // 0.5).
                    modelmat.Translate(-offset.Z +0.5f +(Entity as EntityPushCart).blocksize.Z/2,  offset.Y + 0.35f, offset.X - (Entity as EntityPushCart).blocksize.X / 2+0.5f);
                }

                // Raising by 0.6 here, and lowering again after the tilt when there is no offset,
                // makes the renderer's rotations pivot about a point 0.6 above the base.
                modelmat.Translate(0.0, 0.6, 0.0);

                if (renderer != null)
                {
                    modelmat.RotateX(renderer.nowSwivelRad + renderer.xangle);
                    modelmat.RotateY(renderer.yangle);
                    modelmat.RotateZ(renderer.zangle);
                }

                if (offset == null)
                {
                    modelmat.Translate(0.0, -0.6, 0.0);
                    // Only seats without an offset multiply in the animated attachment point pose.
                    apap.Mul(modelmat);
                }

                if (config.MountOffset != null)
                {
                    modelmat.Translate(config.MountOffset);
                }

                // Shifts by half a block and applies a final π/2 − yaw rotation before
                // SeatPosition transforms the origin.
                modelmat.Translate(-0.5, 0f, -0.5f);
                modelmat.RotateY(+(float)Math.PI / 2 - Entity.Pos.Yaw);
            }
        }

    }
}
