using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace HaveASmoke
{
    public partial class ItemSmokeable
    {
        /// <summary>
        /// The world position of the hand holding the smokeable, taken from the entity's animated
        /// "RightHand" (or "LeftHand" for the off-hand slot) attachment point; null when the entity
        /// has no animator or no such point, so the caller uses its estimate.
        /// </summary>
        private static Vec3d TryGetExactEmberPosition(ItemSlot slot, ItemStack stack, EntityAgent byEntity)
        {
            if (byEntity == null || stack == null) return null;
            string code = slot != null && slot == byEntity.LeftHandItemSlot ? "LeftHand" : "RightHand";
            AttachmentPointAndPose pose = byEntity.AnimManager?.Animator?.GetAttachmentPointPose(code);
            float[] m = pose?.AnimModelMatrix;
            if (m == null || m.Length < 16 || pose.AttachPoint == null) return null;

            // The attachment point is in 1/16 block units; the matrix places it in model space,
            // whose origin is the corner of the entity's cell, so half a block is taken off on x and z.
            double px = pose.AttachPoint.PosX / 16, py = pose.AttachPoint.PosY / 16, pz = pose.AttachPoint.PosZ / 16;
            double x = m[0] * px + m[4] * py + m[8] * pz + m[12] - 0.5;
            double y = m[1] * px + m[5] * py + m[9] * pz + m[13];
            double z = m[2] * px + m[6] * py + m[10] * pz + m[14] - 0.5;

            // Model x is the entity's right and z its forward, turned by the yaw as in GetMouthPosition.
            double yaw = byEntity.Pos.Yaw;
            double sinYaw = Math.Sin(yaw);
            double cosYaw = Math.Cos(yaw);
            return new Vec3d(
                byEntity.Pos.X + x * cosYaw + z * sinYaw,
                byEntity.Pos.Y + y,
                byEntity.Pos.Z - x * sinYaw + z * cosYaw);
        }
    }
}
