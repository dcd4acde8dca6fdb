/*
 * Gives the local player wall kicks in Vintage Story: on every physics tick of the player entity,
 * the code probes for walls on the X and Z sides, remembers the fastest motion seen while
 * airborne, and on a fresh jump press in the air beside a wall replaces the player's motion with a
 * kick. A push straight into the wall becomes an upward kick; otherwise the horizontal motion is
 * mirrored off the wall, scaled, pitched upward and turned toward the look direction. The kick
 * count, saved motion and wall normals are shared across ticks and reset on landing. Init must run
 * before anything happens, and the tick handler is attached only once the player is ready.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace WallKicksWillWork;

internal class WallKick
{
    /// <summary>
    /// The single live object; Init creates it at most once and Shutdown only drops this reference.
    /// </summary>
    private static WallKick instance;

    public static void Init(ICoreClientAPI api)
    {
        if (instance == null)
        {
            instance = new WallKick(api);
        }
    }

    public static void Shutdown()
    {
        if (instance != null)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Fastest motion recorded while airborne with kicks left; the kick is built from it.
    /// </summary>
    private Vec3d savedMotion = Vec3d.Zero;
    /// <summary>
    /// Rebuilt each tick by CheckWall as -1 or +1 per axis, pointing away from the wall; both axes
    /// set means a corner, length about 1.41.
    /// </summary>
    private Vec3d wallNormal = Vec3d.Zero;
    /// <summary>
    /// Normal of the last successful kick; the probes skip that wall's side, so the same wall
    /// cannot be kicked twice in a row before landing.
    /// </summary>
    private Vec3d lastNormal = Vec3d.Zero;
    private int remainingKicks = 0;
    /// <summary>
    /// Cleared once a jump is used and set again only when the key is up, so holding jump triggers
    /// at most one kick.
    /// </summary>
    private bool jumpToggle = true;
    private bool touchedWall = false;
    private bool goodHeight = false;

    private WallKick(ICoreClientAPI capi)
    {
        PhysicsTickDelegate perPhysicsTick = delegate
        {
            if (capi.World.Player.Entity != null)
            {
                float offset = WallKicksWillWorkModSystem.config.wallCheckOffset;

                // A fresh vector each tick, so a wall the player has moved away from stops
                // counting.
                wallNormal = new Vec3d();

                // The wall on +X yields normal X = -1, so lastNormal.X = -1 blocks only the +X
                // probe; a zero component probes both sides.
                if (lastNormal.X >= 0) CheckWall(capi, new Vec3d(offset, 0, 0));
                if (lastNormal.X <= 0) CheckWall(capi, new Vec3d(-offset, 0, 0));
                if (lastNormal.Z >= 0) CheckWall(capi, new Vec3d(0, 0, offset));
                if (lastNormal.Z <= 0) CheckWall(capi, new Vec3d(0, 0, -offset));

                if (!capi.Input.IsHotKeyPressed("jump"))
                {
                    jumpToggle = true;
                }

                if (capi.Input.IsHotKeyPressed("jump") && jumpToggle)
                {
                    jumpToggle = false;

                    // Vertical speed is dropped, so the speed threshold and the kick's base use
                    // horizontal motion only.
                    savedMotion.Y = 0;

                    float minKickSpeed = WallKicksWillWorkModSystem.config.minKickSpeed;

                    // A kick needs a wall at foot height, a kick left, no ground contact, wall
                    // contact and enough saved speed.
                    if (
                        goodHeight
                        && remainingKicks > 0
                        && !capi.World.Player.Entity.OnGround
                        && touchedWall
                        && savedMotion.Length() > minKickSpeed
                    )
                    {
                        double yaw = float.RadiansToDegrees(capi.World.Player.Entity.Pos.Yaw);
                        double motionAngle = toAngleDeg(savedMotion.X, savedMotion.Z);
                        double wallAngle = toAngleDeg(wallNormal.X, wallNormal.Z);

                        double maxJumpAngle = WallKicksWillWorkModSystem.config.maxJumpAngle;
                        double totalMaxJumpAngle = maxJumpAngle;
                        double cornerBoostT = 1;

                        // At a corner the allowed angle widens by 45 and the corner multiplier
                        // applies to either kick.
                        if (wallNormal.Length() > 1)
                        {
                            cornerBoostT = WallKicksWillWorkModSystem.config.cornerBoost;
                            totalMaxJumpAngle += 45;
                        }
                        capi.Logger.Debug("motion - " + motionAngle);
                        capi.Logger.Debug("wall - " + wallAngle);
                        bool straightProjection = false;
                        // wallAngle + 180 points into the wall; wall on +X gives normal (-1,0,0),
                        // wallAngle 270, into-wall 90, so motion along +X (angle 90) differs by 0
                        // and counts as straight when the look yaw is also within range.
                        if (
                            Math.Abs(SignedDelta(yaw, Normalize360(wallAngle + 180))) < totalMaxJumpAngle
                            && Math.Abs(SignedDelta(motionAngle, Normalize360(wallAngle + 180))) < totalMaxJumpAngle
                        )
                        {
                            straightProjection = true;
                        }

                        Vec3d kick = savedMotion.Clone();

                        if (straightProjection && !WallKicksWillWorkModSystem.config.disableVertical)
                        {
                            
                            // The whole saved speed turns upward; speed 0.1 with verticalBoost 1.5
                            // gives 0.15 up, or 0.21 at a corner with cornerBoost 1.4.
                            kick = new Vec3d(0, Math.Abs(kick.Length()), 0);

                            double verticalBoost = WallKicksWillWorkModSystem.config.verticalBoost;

                            kick *= verticalBoost * cornerBoostT;
                            
                            
                        }
                        else
                        {
                            if (WallKicksWillWorkModSystem.config.disableHorizontal)
                            {
                                // Returning here leaves the jump consumed but the kick count,
                                // saved motion and contact flags unchanged.
                                return;
                            }

                            // Each horizontal component on an axis that has a wall is reflected;
                            // at a corner both are flipped.
                            if (wallNormal.X != 0)
                            {
                                kick.X = -kick.X;
                            }
                            if (wallNormal.Z != 0)
                            {
                                kick.Z = -kick.Z;
                            }

                            double horizontalBoost = WallKicksWillWorkModSystem.config.horizontalBoost;

                            kick *= horizontalBoost * cornerBoostT;


                            double minPitchAngleDeg = WallKicksWillWorkModSystem.config.minPitchAngleDeg;
                            double maxPitchAngleDeg = WallKicksWillWorkModSystem.config.maxPitchAngleDeg;
                            double horizontalPitch = WallKicksWillWorkModSystem.config.horizontalPitch;

                            // Pitch limits become angles from vertical: defaults 15 and 35 give 75
                            // and 55 degrees.
                            minPitchAngleDeg = 90 - minPitchAngleDeg;
                            maxPitchAngleDeg = 90 - maxPitchAngleDeg;

                            double kickLength = kick.Length();

                            // The look pitch is shifted by 90 degrees plus horizontalPitch, then
                            // held within the limits above.
                            double pitchRad =
                                (
                                    capi.World.Player.Entity.Pos.Pitch
                                    - double.Pi / 2
                                    - double.DegreesToRadians(horizontalPitch)
                                );

                            pitchRad = Math.Clamp(
                                pitchRad,
                                double.DegreesToRadians(maxPitchAngleDeg),
                                double.DegreesToRadians(minPitchAngleDeg)
                            );



                            // With the angle clamped to 75 degrees, sin is about 0.966 and cos
                            // about 0.259; a kick of length 0.115 keeps 0.111 horizontally and
                            // gets Y = 0.259 × 0.115 × 1.9 ≈ 0.057 with upPitchMult 1.9.
                            kick *= Math.Sin(pitchRad);

                            kick.Y = Math.Cos(pitchRad) * kickLength * WallKicksWillWorkModSystem.config.upPitchMult;

                            double toAngle = toAngleDeg(kick.X, kick.Z);

                            

                            double yawAngleDiffDeg = WallKicksWillWorkModSystem.config.yawAngleDiffDeg;

                            yaw =
                                float.RadiansToDegrees(
                            capi.World.Player.Entity.Pos.Yaw);

                            capi.Logger.Debug("before - " + yaw);

                            // The look yaw is held within 90 degrees of the away-from-wall
                            // direction, or 45 at a corner, before the kick is turned.
                            if (wallNormal.Length() > 1)
                            {
                                yaw = ClampAngle(yaw, wallAngle - 45, wallAngle + 45);
                            }
                            else
                            {
                                yaw = ClampAngle(yaw, wallAngle - 90, wallAngle + 90);
                            }

                            capi.Logger.Debug("after - " + yaw);

                            // The signed turn from the kick's direction to that yaw is limited to
                            // yawAngleDiffDeg, or 60 at a corner, and applied with RotatedCopy.
                            double yawDiff = SignedDelta(toAngle, yaw);
                            
                            if (wallNormal.Length() > 1)
                            {
                                yawAngleDiffDeg = 60;
                            }

                            yawDiff = Math.Clamp(yawDiff, -yawAngleDiffDeg, yawAngleDiffDeg);





                            kick = kick.RotatedCopy(float.DegreesToRadians(-(float)(yawDiff)));
                        }

                        bool success = false;

                        // Probes again toward the wall (negated normal) with soundCheck, which
                        // returns true only for a wall at foot height and plays its walk sound.
                        if (wallNormal.X != 0)
                        {
                            if (CheckWall(capi, new Vec3d(offset * -wallNormal.X, 0, 0), true))
                            {
                                success = true;
                            }
                        }
                        if (wallNormal.Z != 0)
                        {
                            if (CheckWall(capi, new Vec3d(0, 0, offset * -wallNormal.Z), true))
                            {
                                success = true;
                            }
                        }


                        if (success)
                        {
                            // The kick replaces the motion outright, and the wall's normal is kept
                            // so the next probe skips that side.
                            capi.World.Player.Entity.Pos.Motion = kick;
                            lastNormal = wallNormal.Clone();
                            savedMotion = Vec3d.Zero;
                            wallNormal = Vec3d.Zero;

                            remainingKicks -= 1;
                            touchedWall = false;
                        }


                    }
                }

                // Falling faster than maxFallSpeed forfeits all kicks until the next landing.
                if (capi.World.Player.Entity.Pos.Motion.Y < -WallKicksWillWorkModSystem.config.maxFallSpeed)
                {
                    remainingKicks = 0;
                }
                if (capi.World.Player.Entity.OnGround)
                {
                    resetValues();
                }
                else
                {
                    // Only a faster motion replaces the saved one, so a kick uses the peak speed
                    // since the last kick or landing.
                    if (remainingKicks > 0 && capi.World.Player.Entity.Pos.Motion.Length() > savedMotion.Length())
                    {
                        savedMotion = capi.World.Player.Entity.Pos.Motion.Clone();
                    }
                }
            }
        };

        // The tick handler needs the player entity, so it is attached only when the player is
        // ready; returning true marks the player as ready.
        capi.Event.IsPlayerReady += delegate (ref EnumHandling handling)
        {
            capi.World.Player.Entity.PhysicsUpdateWatcher += perPhysicsTick;
            return true;
        };
    }

    private static double Normalize360(double angle)
    {
        // C# % keeps the dividend's sign, so -30 stays -30 and the correction gives 330.
        angle %= 360.0;
        if (angle < 0.0)
            angle += 360.0;
        return angle;
    }

    /// <summary>
    /// Shortest signed turn from one angle to another, in (-180, 180]: from 350 to 10 gives -340,
    /// corrected to +20.
    /// </summary>
    private static double SignedDelta(double from, double to)
    {
        double delta = Normalize360(to) - Normalize360(from);
        if (delta <= -180.0)
            delta += 360.0;
        else if (delta > 180.0)
            delta -= 360.0;
        return delta;
    }

    /// <summary>
    /// Whether an angle is inside is tested against the arc that runs from min to max; outside it,
    /// the nearer edge is returned. Callers pass ranges that are 180 wide, or 90 wide at a corner.
    /// </summary>
    public static double ClampAngle(double angle, double minAngle, double maxAngle)
    {
        double a = Normalize360(angle);
        double min = Normalize360(minAngle);
        double max = Normalize360(maxAngle);

        double range = Normalize360(max - min);
        bool inside;

        // Handles arcs that wrap past 0: wallAngle 0 gives min 270, max 90, range 180, so inside
        // means at least 270 or at most 90.
        if (min + range < 360)
            inside = a >= min && a <= min + range;
        else
            inside = a >= min || a <= min + range - 360;

        if (inside)
            return a;

        double dMin = Math.Abs(SignedDelta(a, min));
        double dMax = Math.Abs(SignedDelta(a, max));

        // Outside the arc, the nearer edge wins; a tie picks min.
        return dMin <= dMax ? min : max;
    }



    /// <summary>
    /// Tests the player's collision box moved by offsetVec against blocks; on a hit at the right
    /// height it sets touchedWall, goodHeight and one axis of wallNormal.
    /// </summary>
    private bool CheckWall(
        ICoreClientAPI capi,
        Vec3d offsetVec,
        bool soundCheck = false
    )
    {
        Cuboidf cuboid = capi.World.Player.Entity.CollisionBox.Clone();

        // Trimming 0.1 off top and bottom, and off the sides along the axis not probed, keeps
        // floor, ceiling and side walls from counting as a hit.
        float shrink = 0.1F;
        cuboid.Y1 += shrink;
        cuboid.Y2 -= shrink;

        if (offsetVec.X != 0)
        {
            cuboid.Z1 += shrink;
            cuboid.Z2 -= shrink;
        }
        if (offsetVec.Z != 0)
        {
            cuboid.X1 += shrink;
            cuboid.X2 -= shrink;
        }

        bool isColliding = capi.World.CollisionTester.IsColliding(
            capi.World.BlockAccessor,
            cuboid,
            capi.World.Player.Entity.Pos.XYZ + offsetVec, true
        );

        if (isColliding)
        {
            Cuboidd cuboidd = capi.World.CollisionTester.GetCollidingCollisionBox(
                    capi.World.BlockAccessor,
                    cuboid,
                    capi.World.Player.Entity.Pos.XYZ + offsetVec, true
                );

            // The hit box must reach above the feet to count as a wall; its bottom at or below the
            // feet also makes it good height.
            if (cuboidd.Y2 > capi.World.Player.Entity.Pos.Y)
            {
                touchedWall = true;

                if (cuboidd.Y1 <= capi.World.Player.Entity.Pos.Y)
                {
                    goodHeight = true;

                    if (soundCheck)
                    {
                        // The block is looked up at the truncated minimum corner of the colliding
                        // box.
                        Vec3i intVec = new((int)cuboidd.X1, (int)cuboidd.Y1, (int)cuboidd.Z1);



                        Block collidingBlock = capi.World.BlockAccessor.GetBlock(new BlockPos(intVec));

                        Vec3d pos = capi.World.Player.Entity.Pos.XYZ + offsetVec;


                        capi.World.PlaySoundAt(collidingBlock.Sounds.Walk, pos.X, pos.Y, pos.Z);
                        return true;
                    }
                }

                Vec3d wallCenter = new(
                    cuboidd.X2 - 0.5,
                    0,
                    cuboidd.Z2 - 0.5
                );

                Vec3d playerPos = new(
                    capi.World.Player.Entity.Pos.X,
                    0,
                    capi.World.Player.Entity.Pos.Z
                );

                // The normal points opposite the probe: probing +X sets wallNormal.X to -1.
                if (offsetVec.Z == 0)
                {
                    wallNormal.X = -offsetVec.Normalize().X;
                }
                else
                {
                    wallNormal.Z = -offsetVec.Normalize().Z;
                }
                return true;
            }

        }
        return false;
    }

    private double toAngleDeg(Vec2d vector)
    {
        return toAngleDeg(vector.X, vector.Y);
    }

    /// <summary>
    /// Angle in [0, 360) measured from the second axis toward the first: (0,1) gives 0, (1,0) gives
    /// 90, (0,-1) gives 180, (-1,0) gives 270.
    /// </summary>
    private double toAngleDeg(double x, double y)
    {
        double atan = double.RadiansToDegrees(Math.Atan(x / y));

        // Math.Atan covers only -90 to 90, so the quadrant offset restores the full circle.
        if (x < 0 && y >= 0)
        {
            atan += 360;
        }
        else if (x >= 0 && y >= 0)
        {
            atan += 0;
        }
        else
        {
            atan += 180;
        }

        atan = Normalize360(atan);


        return atan;
    }

    /// <summary>
    /// Called on every grounded tick: restores maxKicks and clears the saved motion, contact flags
    /// and both normals.
    /// </summary>
    private void resetValues()
    {
        touchedWall = false;
        goodHeight = false;
        remainingKicks = WallKicksWillWorkModSystem.config.maxKicks;
        savedMotion = Vec3d.Zero;
        wallNormal = Vec3d.Zero;
        lastNormal = Vec3d.Zero;
    }
}
