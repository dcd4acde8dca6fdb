/*
 * Adds ground-only momentum to agent movement by wrapping the controlled-physics
 * MotionAndCollision step. The prefix records horizontal motion before the step. The postfix then
 * blends the game's new motion back toward that record, using an exponential factor whose time
 * constant depends on the material underfoot, sprinting, input and whether motion along the input
 * is growing. Prev passes the record from prefix to postfix within one call, while RampTicks
 * builds up across calls.
 */
using System;
using System.Collections.Concurrent;
using HarmonyLib;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.GameContent;

namespace SprintMomentum
{
    // ----- LOCAL (ground-only) ramp patch -----
    [HarmonyPatch(typeof(EntityBehaviorControlledPhysics), "MotionAndCollision")]
    public static class GroundMomentumPatch
    {
        private const double MinVecLen   = 1e-6;
        private const double MinInputLen = 1e-6;
        private const double CompEps     = 1e-7;

        // Store per-entity previous motion (no Tag/SetTag)
        private static readonly ConcurrentDictionary<long, Vec2d> Prev = new ConcurrentDictionary<long, Vec2d>();
        /// <summary>
        /// Ramp time per entity, counted at 60 ticks per second; it is cleared whenever the entity
        /// stops accelerating or leaves the ground, so each new acceleration eases in from zero.
        /// </summary>
        private static readonly ConcurrentDictionary<long, double> RampTicks = new ConcurrentDictionary<long, double>();

        private static void Prefix(EntityBehaviorControlledPhysics __instance, EntityPos pos, EntityControls controls, float dt)
        {
            var e = __instance.Entity as EntityAgent;
            if (e == null) return;
            Prev[e.EntityId] = new Vec2d(pos.Motion.X, pos.Motion.Z);
        }

        private static void Postfix(EntityBehaviorControlledPhysics __instance, EntityPos pos, EntityControls controls, float dt)
        {
            var e = __instance.Entity as EntityAgent;
            if (e == null) return;

            if (!Prev.TryGetValue(e.EntityId, out Vec2d prev)) return;

            // Airborne motion is left as the game computed it, and both entries are dropped so
            // that landing starts fresh.
            if (!e.OnGround)
            {
                Prev.TryRemove(e.EntityId, out _);
                RampTicks.TryRemove(e.EntityId, out _);
                return;
            }

            var cur = new Vec2d(pos.Motion.X, pos.Motion.Z);

            var inputVec = new Vec2d(controls.WalkVector.X, controls.WalkVector.Z);
            double inputLen = Math.Sqrt(inputVec.X * inputVec.X + inputVec.Y * inputVec.Y);
            bool hasInput = inputLen > MinInputLen;

            // Figure out material under feet
            var mat = EnumBlockMaterial.Soil;
            try
            {
                if (e.World != null)
                {
                    var blockAccessor = e.World.BlockAccessor;
                    // The 0.05 offset reaches into the block being stood on: InternalY 64.0
                    // becomes 63.95, which truncates to 63.
                    var bp = new BlockPos((int)pos.X, (int)(pos.InternalY - 0.05), (int)pos.Z, pos.Dimension);
                    var block = blockAccessor.GetBlock(bp);
                    mat = block?.GetBlockMaterial(blockAccessor, bp, null) ?? EnumBlockMaterial.Soil;
                }
            }
            catch { /* ignore */ }

            // Determine if speeding up along the input direction
            bool rampUp = false;
            if (hasInput)
            {
                var u = new Vec2d(inputVec.X / inputLen, inputVec.Y / inputLen);
                double prevProj = prev.X * u.X + prev.Y * u.Y;
                double curProj  = cur.X * u.X + cur.Y * u.Y;
                // Compares speed projected on the unit input direction: going from 0.05 to 0.08
                // along it counts as ramping up, while holding steady or slowing does not.
                rampUp = curProj > prevProj + CompEps; // True = motion along input grows
            }

            // pick base tau from material config
            double tauBase = MaterialMomentumConfig.PickBaseTau(mat, controls.Sprint, hasInput, rampUp);

            // Add inertia when the input turns against the previous motion
            var baseTau   = tauBase;
            var turn      = 0.0;
            double prevSpeed = Math.Sqrt(prev.X * prev.X + prev.Y * prev.Y);
            if (hasInput && prevSpeed > MinVecLen)
            {
              var pu = new Vec2d(prev.X / prevSpeed, prev.Y / prevSpeed);
              var iu = new Vec2d(inputVec.X / inputLen, inputVec.Y / inputLen);
              double dot = pu.X * iu.X + pu.Y * iu.Y;
              if (dot < 0) turn = -dot;

              var weight = MaterialMomentumConfig.GetTurnStrength(mat);
              double tauTurn = tauBase * weight;
              // Blends linearly toward tauBase × TurnStrength: walking down on Soil (tau 2,
              // strength 1.5), a full reversal gives 2 + 1 × (3 − 2) = 3, while perpendicular
              // input keeps 2.
              baseTau = tauBase + turn * (tauTurn - tauBase);
            }
            
            // Original ramp mechanic
            double a          = 1.0 - Math.Exp(-(dt * 30.0) / Math.Max(MinVecLen, baseTau));
            double ramp       = a;
            double rampAfterCheck = ramp;
            if (hasInput && rampUp)
            {
     
              RampTicks.TryGetValue(e.EntityId, out double rampTicks);
              rampTicks += dt * 60;
              // Extra ease-in while accelerating, squared for a softer start: on the first tick
              // with tauBase 2.5, ta = (1 − e^(−0.4))² ≈ 0.109, so the factor is about 0.020; ta
              // tends toward 1 as ticks build up.
              double ta = 1.0 - Math.Exp(-(rampTicks) / Math.Max(MinVecLen, tauBase));
              ta = ta * ta;
              rampAfterCheck = ramp * ta;
              RampTicks[e.EntityId] = rampTicks;
            }
            else
            {
              RampTicks.TryRemove(e.EntityId, out _);
            }

            // Exponential smoothing towards cur
            pos.Motion.X = prev.X + (cur.X - prev.X) * rampAfterCheck;
            pos.Motion.Z = prev.Y + (cur.Y - prev.Y) * rampAfterCheck;

            Prev.TryRemove(e.EntityId, out _);
        }
    }
}
