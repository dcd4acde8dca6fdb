/*
 * Holds one footprint decal and the world maths that decides where one may go. A print stores its
 * position, yaw, foot side, intensity and texture choice. Its age is measured in in-game hours
 * against the client config's player or animal lifespan, which drives expiry and fading.
 * GetGroundedPos shifts a print sideways for the chosen foot, keeping the shift only if the
 * rotated decal still fits inside the block. ShouldSpawnFootprint looks at the entity's block and
 * the one below for a configured surface. ProcessPos then sets the height to that surface's top.
 */
using Footprints;
using Footprints.src.managers.rendering;
using Footprints.src.utils;
using System;
using System.Numerics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace Footprints.src.components.Footprints
{
    public class Footprint
    {
        // ────────────────────────────────────────────────────────
        // Public data
        public int Id;
        public Vec3f Position;                   // world position
        public float YawDeg;                    // facing
        public bool IsForPlayer;
        public bool LeftFoot;
        public bool Visible = true;
        public float Intensity;
        public EPrintTexture Texture;
        public int TextureIndex = -1;                  // specific texture index to use, if applicable
        public Vector4? TextureCoords;              // x=u1,y=v1,z=u2,w=v2
        private double CreatedGameHours;         // in-game hours since creation

        private readonly Entity entity;

        public Footprint(Vec3f pos, float yawDeg, bool isForPlayer, bool leftFoot, float intensity, EPrintTexture texture, bool visible, int textureIndex)
        {
            // The Id is the 32-bit hash of a new GUID.
            Id = Guid.NewGuid().GetHashCode();
            // The offset is added to the passed Vec3f in place, so the caller's vector is changed
            // as well.
            Position = AddZFightOffset(pos);
            YawDeg = yawDeg;
            IsForPlayer = isForPlayer;
            LeftFoot = leftFoot;
            Intensity = intensity;
            Texture = texture;
            Visible = visible;
            TextureIndex = textureIndex;
            CreatedGameHours = Core.cApi.World.Calendar.TotalHours;
        }

        private Vec3f AddZFightOffset(Vec3f pos)
        {
            // Example: with 23 prints already in the renderer, 23 % 10 = 3 gives 0.0003, so Y
            // rises by 0.0008 in total. Prints placed one after another get different lifts,
            // repeating every ten.
            float offset = (Core.renderer.footprints.Count % 10) * 1E-4f; // 0 – 0.0009 m

            pos.Y += 0.0005f + offset;
            return pos;
        }

        // ────────────────────────────────────────────────────────
        // Expiry & fading
        public bool IsExpired
        {
            get
            {
                // The lifespan is read from the live client config on every call. Example: created
                // at hour 100 with a lifespan of 24, the print expires once the calendar reaches
                // 124.
                double gameHoursElapsed = Core.cApi.World.Calendar.TotalHours - CreatedGameHours;
                double lifespan = IsForPlayer
                    ? Core.ConfigClient.PlayerFootprintLifespan
                    : Core.ConfigClient.AnimalFootprintLifespan;
                return gameHoursElapsed >= lifespan;
            }
            set
            {
                // Setting true backdates creation by 9999 hours, which expires the print unless
                // the lifespan is at least that long. Setting false restarts its life from now.
                if (value == true)
                {
                    CreatedGameHours = (Core.cApi.World.Calendar.TotalHours) - 9999;
                }
                else
                {
                    CreatedGameHours = (Core.cApi.World.Calendar.TotalHours);
                }
            }
        }

        public float RemainingLifeFraction
        {
            get
            {
                double gameHoursElapsed = Core.cApi.World.Calendar.TotalHours - CreatedGameHours;
                double lifespan = IsForPlayer
                    ? Core.ConfigClient.PlayerFootprintLifespan
                    : Core.ConfigClient.AnimalFootprintLifespan;
                // Example: 6 hours into a 24 hour lifespan gives 1 − 0.25 = 0.75. Past the
                // lifespan the clamp holds the result at 0.
                return GameMath.Clamp(1f - (float)(gameHoursElapsed / lifespan), 0f, 1f);
            }
        }

        public static Vec3f GetGroundedPos(Vec3d origPos, float yawRad, float stepOffset, bool leftFoot, EPrintTexture texture, int textureIndex)
        {
            (double halfW, double halfH) = FootprintRenderer.GetDecalHalfSize(texture, textureIndex);
            return GetGroundedPos(origPos, yawRad, stepOffset, leftFoot, halfW, halfH);
        }

        /// <summary>
        /// Pushes the print sideways along the yaw's right vector: +stepOffset for the left foot,
        /// −stepOffset for the right. Example: yaw 0 gives right = (−1, 0), so a left print with
        /// stepOffset 0.1 moves 0.1 toward −X.
        /// </summary>
        private static Vec3f GetGroundedPos(Vec3d origPos, float yawRad, float stepOffset, bool leftFoot, double halfW, double halfH)
        {
            // foot right/left offset
            double sin = Math.Sin(yawRad), cos = Math.Cos(yawRad);
            Vec2d forward = new Vec2d(sin, cos);
            Vec2d right = new Vec2d(-cos, sin);
            double side = leftFoot ? +1 : -1;
            Vec2d offset = right * (stepOffset * side);

            Vec3d pos = new Vec3d(origPos.X + offset.X, origPos.Y, origPos.Z + offset.Y);

            // world (X,Z) → local (0‥1, 0‥1)  and yaw‑corners
            int cx = (int)Math.Floor(origPos.X);
            int cz = (int)Math.Floor(origPos.Z);
            Vec2d local = new Vec2d(pos.X - cx, pos.Z - cz);

            // check corners: if all inside 0..1 -> keep old pos
            Vec2d[] corners =
            {
            new Vec2d(-halfW, -halfH), // rear‑left
            new Vec2d(-halfW,  halfH), // front‑left
            new Vec2d( halfW,  halfH), // front‑right
            new Vec2d( halfW, -halfH), // rear‑right
        };

            foreach (Vec2d c in corners)
            {
                // Each decal corner is rotated by the yaw and added to the shifted local point. If
                // any corner leaves the block's 0‥1 square, the unshifted origPos is returned
                // instead.
                double rx = c.X * cos - c.Y * sin;     // rotate X (world‑space)
                double rz = c.X * sin + c.Y * cos;     // rotate Z

                double lx = local.X + rx;
                double lz = local.Y + rz;

                if (lx < 0 || lx > 1 || lz < 0 || lz > 1)    // off the block
                {
                    return origPos.ToVec3f();                  // safest choice
                }
            }

            return pos.ToVec3f();
        }

        public static Vec3f ProcessPos(Vec3f pos, Entity entity)
        {
            IClientWorldAccessor clientWorldAccessor = Core.cApi.World;
            if (clientWorldAccessor == null) return null;
            // The surface search starts from the entity's block, not from pos. Only Y is replaced;
            // X and Z come from pos. The result is null when no surface is found.
            BlockPos foundPos = ShouldSpawnFootprint(entity.Pos.AsBlockPos);
            if (foundPos == null) return null;
            Block block = clientWorldAccessor.BlockAccessor.GetBlock(foundPos);
            float blockY = GetBlockRenderHeight(clientWorldAccessor, block, foundPos);
            Vec3f resolvedPos = pos.Clone();
            resolvedPos.Y = foundPos.Y + blockY;
            return resolvedPos;
        }

        public static BlockPos ShouldSpawnFootprint(BlockPos startPos, bool airStict = false)
        {
            IClientWorldAccessor clientWorldAccessor = Core.cApi.World;
            if (clientWorldAccessor == null) return null;
            // Checks startPos and the block directly below it, returning the first that matches a
            // configured surface. A non-matching solid block at startPos does not stop the search.
            for (int i = 0; i < 2; i++)
            {
                BlockPos lowPos = startPos.DownCopy(i);
                Block block = clientWorldAccessor.BlockAccessor.GetBlock(lowPos);
                if (block == null || block.Code == null) continue;
                string blockCode = block.Code.ToString();
                // Without airStict, air is skipped so the block below is tried. With it, air ends
                // the search, as water and saltwater always do, giving null.
                if (blockCode == "game:air" && !airStict) continue;
                if (blockCode == "game:air" || StringUtil.StartsWithFast(blockCode, "game:water") || StringUtil.StartsWithFast(blockCode, "game:saltwater"))
                    break;
                if (IsValidSurface(block)) return lowPos;
            }

            return null;
        }

        private static bool IsValidSurface(Block block)
        {
            string blockPath = block.Code.ToString();
            // Prefix match: an entry such as "game:sand" accepts every block code that starts with
            // it. An empty list accepts nothing.
            foreach (string materialPath in Core.ConfigClient.SurfaceMaterials)
            {
                if (StringUtil.StartsWithFast(blockPath, materialPath)) return true;
            }
            return false;
        }
        private static float GetBlockHitboxHeight(IWorldAccessor world, Block block, BlockPos pos)
        {
            if (block == null) return -1f;
            Cuboidf[] collisionBoxes = block.GetCollisionBoxes(world.BlockAccessor, pos);
            if (collisionBoxes == null) return -1f;
            foreach (Cuboidf cuboid in collisionBoxes)
            {
                // Returns the MaxY of the first collision box not exactly 1, for example 0.5 for a
                // half-height box. It returns 1 when every box is full height or there are none,
                // and −1 when there is no block or no box array.
                if (cuboid.MaxY != 1f) return cuboid.MaxY;
            }
            return 1f; // full‑height default
        }

        private static float GetBlockRenderHeight(IWorldAccessor world, Block block, BlockPos pos)
        {
            if (block?.Code == null) return 0f;
            switch (block.Code.ToString())
            {
                // Each snow layer adds 0.125, so layer n sits n × 0.125 above the block base.
                case "game:snowblock": return 1f;
                case "game:snowlayer-1": return 0.125f;
                case "game:snowlayer-2": return 0.25f;
                case "game:snowlayer-3": return 0.375f;
                case "game:snowlayer-4": return 0.5f;
                case "game:snowlayer-5": return 0.625f;
                case "game:snowlayer-6": return 0.75f;
                case "game:snowlayer-7": return 0.875f;
            }
            // Tall grass returns 0 so the print stays at the grass block's base instead of on top
            // of its collision box.
            if (StringUtil.StartsWithFast(block.Code.ToString(), "game:tallgrass-")) return 0f;
            return GetBlockHitboxHeight(world, block, pos);
        }
    }
}
