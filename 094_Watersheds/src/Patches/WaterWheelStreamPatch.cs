using HarmonyLib;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent.Mechanics;

namespace Watersheds.Patches;

// Just like BEBehaviorMPWaterWheel.CheckWater does for just a water_flowing block,
// but averaged over the faces of the waterwheel instead of just a single position
[HarmonyPatch(typeof(BEBehaviorMPWaterWheel), "CheckWater")]
public static class WaterWheelStreamPatch
{
    // Magnitude of a 1-block-per-player-tick (3 m/s) push, matching the rapids force scale.
    // The stream vel cache vectors are in block-per-game-tick, where running water = 1.
    private const float RapidsPushMagnitude = 0.004f;
    /// <summary>
    /// Postfix runs after the original CheckWater, so ___flowRate holds what vanilla found this
    /// tick; stream torque is only added when vanilla found none.
    /// </summary>
    public static void Postfix(BEBehaviorMPWaterWheel __instance, float ___flowRate)
    {
        // The config may not be loaded yet, for example early on a client, so the flag below can't
        // be read safely until an instance exists.
        if (Config.WatershedsConfigAccess.InstanceOrNull == null) return;
        if (!Config.WatershedsConfigAccess.STREAMS_MOVE_WATER_WHEELS) return;
        // check if the water wheel is already powered by flowing water
        if (___flowRate > 0) return;

        ApplyStreamWaterTorque(__instance);
    }

    // Mirror the player boat logic: sample stream flow around the wheel rim and turn the
    // tangential component of the flow into a mechanical power source.
    private static void ApplyStreamWaterTorque(BEBehaviorMPWaterWheel instance)
    {
        // Api, facing and diameter are non-public, so they are read by name through Traverse; a
        // renamed field yields null or zero and the early returns below bail out.
        ICoreAPI api = Traverse.Create(instance).Field("Api").GetValue<ICoreAPI>();
        BlockFacing facing = Traverse.Create(instance).Field("facing").GetValue<BlockFacing>();
        int diameter = Traverse.Create(instance).Field("diameter").GetValue<int>();
        
        if (api == null || facing == null) return;

        // Integer halving: diameter 1 gives radius 0 and is skipped, diameter 3 gives radius 1.
        int radius = diameter / 2;
        if (radius < 1) return;

        // Get perpendicular directions to the wheel's axis (orthogonal components can do work on it)
        BlockFacing cw = facing.GetCW();
        // Normali of the clockwise face has exactly one nonzero horizontal component, so either dx
        // or dz is zero and the rim lies in the plane across the axis.
        int dx = cw.Normali.X;
        int dz = cw.Normali.Z;
        FastVec3f axis = new FastVec3f(facing.Normalf);

        float torque = 0;
        int sampleCount = 0;
        BlockPos waterPos = new BlockPos(instance.Position.dimension);

        // Sample stream flow around the wheel axis in a circle pattern
        int totalPoints = 4 + radius * 4;
        // With radius 2 this takes 12 evenly spaced angles on a circle of radius 2.5, truncated
        // toward zero to block offsets.
        for (int i = 0; i < totalPoints; i++)
        {
            // The half-block bump keeps truncated offsets on the rim instead of falling inside it.
            int p = (int)(GameMath.Sin(GameMath.TWOPI * i / totalPoints) * (radius + 0.5f));
            int q = (int)(GameMath.Cos(GameMath.TWOPI * i / totalPoints) * (radius + 0.5f));

            // The sine offset lands on Z when the wheel's side direction is along Z, and on X
            // otherwise, since only one of dx and dz is nonzero.
            int offsetX = p * dz;
            p *= dx;

            waterPos.Set(
                instance.Position.X + p,
                instance.Position.Y + q,
                instance.Position.Z + offsetX
            );

            // Layer 4 requests the fluid layer, so the block is the water or air at that spot, not
            // the solid block sharing it.
            Block block = api.World.BlockAccessor.GetBlock(waterPos, 4);
            BlockFacing opening = BlockFacing.UP;
            // The face tested is the one toward the wheel: below-centre samples open upward,
            // above-centre ones downward, side samples toward the hub.
            if (Math.Abs(q) >= Math.Abs(p + offsetX))
            {
                if (q > 0) opening = BlockFacing.DOWN;
            }
            else if (p == 0)
            {
                opening = offsetX > 0 ? BlockFacing.NORTH : BlockFacing.SOUTH;
            }
            else
            {
                opening = p > 0 ? BlockFacing.WEST : BlockFacing.EAST;
            }
            // One solid face anywhere on the rim aborts the whole check with no torque, not just
            // skipping that sample.
            if (block.SideIsSolid(waterPos, opening.Index))
                return;

            // Sample stream flow from the cache
            // Cache returns a normalized direction or (0,0,0) when there's no stream at this position.
            if (Watersheds.WorldGen.Water.StreamWaterCache.TryGet(
                api.World.BlockAccessor, waterPos.X, waterPos.Y, waterPos.Z, out Vec3d flow, out _)
                && flow != null)
            {
                FastVec3f flowVec = new FastVec3f((float)flow.X, (float)flow.Y, (float)flow.Z);

                // Scale to a standing-in-rapids push if the option is on.
                if (Config.WatershedsConfigAccess.STREAM_WATER_POWERS_WHEELS_LIKE_RAPIDS)
                {
                    // Scaling to RapidsPushMagnitude over the length keeps the direction but makes
                    // every stream push equally hard, whatever its sampled speed.
                    float flowMagnitude = flowVec.Length();
                    if (flowMagnitude > 0)
                        flowVec *= RapidsPushMagnitude / flowMagnitude;
                }

                // spot on this rim is axisxr, where xr = cross(offset, wheel axis), and axis.xr = -1
                FastVec3f direction = new FastVec3f(p, q, offsetX);
                // Normalizing before the cross product weights every rim point equally, so the sum
                // is a tangential average times the sample count.
                direction = direction.Normalize();
                direction = direction.Cross(axis);

                // Accumulate the tangential component (torque contribution)
                torque += direction.Dot(flowVec);
                
                sampleCount++;
            }
        }

        // No stream samples means no torque; vanilla state set by CheckWater stays as it was.
        if (sampleCount == 0) return;

        // Multiplying by radius gives larger wheels more torque for the same flow, as a lever arm
        // would.
        torque *= radius;
        // Calculate flow rate from average tangential power
        var flowRate = Math.Abs(torque * 750); // same scale factor as vanilla WaterWheel.CheckFlowingWater
        // Torque that cancels to exactly zero around the rim leaves the wheel unpowered.
        if (flowRate <= 0) return;

        // Use reflection to modify the instance's private fields
        var traverse = Traverse.Create(instance);
        
        // Set flowRate
        traverse.Field("flowRate").SetValue(flowRate);
        
        // Store suitable water blocks
        traverse.Field("suitablePowerSourceBlockCount").SetValue(sampleCount);

        // Determine rotation direction based on torque sign
        // Negative torque -> counterclockwise when viewed from this side
        float dir = -Math.Sign(torque);
        // Only the sign of the torque decides direction, so dir is -1, 0 or 1.
        traverse.Field("dir").SetValue(dir);

        // Propagate power in the correct direction
        var powerPropagationDir = (dir < 0) ? facing.Opposite : facing;
        // The propagation path leads away from the wheel, flipping the facing when dir is negative
        // so connected devices turn the right way.
        traverse.Method("SetPropagationDirection", new MechPowerPath(
            powerPropagationDir,
            1,
            instance.Position,
            false
        )).GetValue();
    }
}
