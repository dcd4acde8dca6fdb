using System;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace LansaTia.Footsteps
{
    public class FootstepsModSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            // PatchAll applies every HarmonyPatch class in this assembly, including the
            // OnClientFrame postfix below.
            new Harmony("lansatia.footsteps").PatchAll();
        }
    }

    // After vanilla PlayerAnimationManager computes the standard animations,
    // additively replace them with directional ones based on the player's
    // movement direction relative to where the camera is facing.
    [HarmonyPatch(typeof(PlayerAnimationManager), "OnClientFrame")]
    public static class Patch_PlayerAnimationManager_OnClientFrame
    {
        // All three directional animations.
        private static readonly string[] ours = { "walkback", "walkleft", "walkright" };

        static void Postfix(PlayerAnimationManager __instance, EntityPlayer ___plrEntity)
        {
            var player = ___plrEntity;
            if (player == null) return;

            // Overhead camera: let the default animations play.
            if (player.Api is ICoreClientAPI capi && capi.World.Player.CameraMode == EnumCameraMode.Overhead) {
                // Stop our animations on every early exit, or one started earlier would keep
                // playing over vanilla's.
                StopAll(__instance);
                return;
            }

            // Only redirect for on-ground walking. When airborne or
            // swimming let vanilla decide.
            if (!player.OnGround || player.Swimming) {
                StopAll(__instance);
                return;
            }

            var controls = player.Controls;
            if (controls == null) { StopAll(__instance); return; }

            string desired = null;

            // Only the entity owned by this client's own player reads held keys. Every other
            // entity, including any on a server-side manager, goes through the motion path.
            bool isOwnPlayer = player.Api.Side == EnumAppSide.Client && player == (player.Api as ICoreClientAPI)?.World.Player.Entity;
            if (isOwnPlayer) {
                // Single-frame snap  client has instant WASD input and the
                // body pivots toward the new movement direction the same
                // frame, so motion vector isn't usable like it is for remote
                // players. Pure held-key state is.
                if (controls.Backward && !controls.Forward)       desired = "walkback";
                else if (controls.Left     && !controls.Forward
                                          && !controls.Backward)   desired = "walkleft";
                else if (controls.Right    && !controls.Forward
                                          && !controls.Backward)   desired = "walkright";
            }
            else {
                // Remote players: motion vector + threshold is fine  the
                // network already delays them by tens of ms, so the body has
                // time to pivot toward where they're going before any further
                // motion happens.
                var motion = player.Pos.Motion;
                double horizSpeed = GameMath.Sqrt(motion.X * motion.X + motion.Z * motion.Z);
                // Below this horizontal speed the direction is noise, so desired stays null and
                // any directional animation is stopped.
                if (horizSpeed > 0.002) {
                    double yaw = player.Pos.Yaw;
                    double sin = Math.Sin(yaw);
                    double cos = Math.Cos(yaw);
                    // Project the horizontal motion onto the body's right and forward axes,
                    // normalised by speed, so both lie in [-1, 1]. Example: pure backward motion
                    // gives forwardComp = -1 and rightComp = 0.
                    double rightComp   = (motion.X * cos - motion.Z * sin) / horizSpeed;
                    double forwardComp = (motion.X * sin + motion.Z * cos) / horizSpeed;

                    // A 0.5 cutoff means more than 60 degrees off an axis. Backward wins over
                    // sideways, so a diagonal back-left plays walkback, which matches the local
                    // key order.
                    if (forwardComp < -0.5)      desired = "walkback";
                    else if (rightComp  < -0.5)  desired = "walkleft";
                    else if (rightComp  >  0.5)  desired = "walkright";
                    // else: pure forward OR strafing in the same quadrant as
                    // the body's yaw — let vanilla walkforward / walkstrafe
                    // apply.
                }
            }

            // Stop the others, start the desired one (idempotent).
            foreach (var anim in ours) {
                // Reset after stopping so a later restart plays from the first frame rather than
                // resuming mid-stride.
                if (anim != desired && __instance.IsAnimationActive(anim)) {
                    __instance.StopAnimation(anim);
                    __instance.ResetAnimation(anim);
                }
            }
            // Starting only when inactive keeps a running animation from restarting every frame.
            if (desired != null && !__instance.IsAnimationActive(desired)) {
                __instance.StartAnimation(desired);
            }
        }

        static void StopAll(PlayerAnimationManager m)
        {
            foreach (var anim in ours) {
                if (m.IsAnimationActive(anim)) {
                    m.StopAnimation(anim);
                    m.ResetAnimation(anim);
                }
            }
        }
    }
}
