using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using HarmonyLib;

namespace BarkCanoe
{
    /// <summary>
    /// Harmony patches that modify EntityBoat speed calculations at runtime
    /// </summary>
    [HarmonyPatch]
    public class BoatSpeedPatches
    {
        // Dictionary to store configured boat speed multipliers by entity ID
        private static System.Collections.Generic.Dictionary<long, float> boatSpeedMultipliers = 
            new System.Collections.Generic.Dictionary<long, float>();

        // Method to set the speed multiplier for a boat entity
        public static void SetBoatSpeedMultiplier(long entityId, float multiplier)
        {
            boatSpeedMultipliers[entityId] = multiplier;
        }

        // Method to get the speed multiplier for a boat entity
        public static float GetBoatSpeedMultiplier(long entityId)
        {
            // A boat that has no entry moves at normal speed (multiplier 1).
            return boatSpeedMultipliers.TryGetValue(entityId, out float multiplier) ? multiplier : 1.0f;
        }

        // Apply speed multiplier via postfix on OnPhysicsTick
        // This ensures it runs AFTER the base game's OnPhysicsTick sets the motion
        [HarmonyPostfix]
        [HarmonyPatch(typeof(EntityBoat), "OnPhysicsTick")]
        public static void OnPhysicsTick_Postfix(EntityBoat __instance, float dt)
        {
            // Runs every physics tick, so any exception is logged and swallowed to keep the boat
            // tick running.
            try
            {
                // Only apply on server side
                if (__instance.World.Side != EnumAppSide.Server) return;

                // Get the boat's speed multiplier from our dictionary
                long entityId = __instance.EntityId;
                // Multipliers live only in memory, keyed by entity id, so they have to be set
                // again after a reload.
                float speedMultiplier = GetBoatSpeedMultiplier(entityId);

                // If multiplier is very close to 1.0, no need to modify
                if (Math.Abs(speedMultiplier - 1.0f) < 0.001f) return;

                // Check if anyone is mounted on this boat
                bool isMounted = false;
                // Counts the boat as mounted only if a player within five blocks is mounted on
                // this exact entity.
                var playersNearby = __instance.World.GetEntitiesAround(__instance.Pos.XYZ, 5.0f, 5.0f, 
                    e => e is EntityPlayer p && p.MountedOn?.Entity is Entity ent && ent.EntityId == __instance.EntityId);
                
                if (playersNearby != null && playersNearby.Length > 0)
                {
                    isMounted = true;
                }

                if (!isMounted) return;

                // Modify the motion AFTER the base game has calculated it
                var pos = __instance.Pos;
                var motion = pos.Motion;

                double speed = Math.Sqrt(motion.X * motion.X + motion.Z * motion.Z);
                // Leaves near-zero motion and speeds above 1 per tick unchanged, so large external
                // motion is not multiplied.
                if (speed < 0.001 || speed > 1.0) return;

                // Apply multiplier directly to motion
                pos.Motion.X *= speedMultiplier;
                // Only horizontal motion is scaled; vertical motion from buoyancy and gravity
                // stays as it was.
                pos.Motion.Z *= speedMultiplier;

                __instance.Api?.Logger.Notification($"[BarkCanoe] BoatSpeedPatches Postfix multiplier:{speedMultiplier}");
            }
            catch (Exception ex)
            {
                __instance.Api?.Logger.Error($"[BarkCanoe] OnPhysicsTick Postfix error: {ex.Message}");
            }
        }

        // Method to remove speed multiplier when boat is unloaded
        public static void RemoveBoat(long entityId)
        {
            boatSpeedMultipliers.Remove(entityId);
        }
    }
}
