// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>An enclosed space around a position; ExitCount is 0 when it is closed. Of the ceiling blocks right above its
    /// air, SkylightCount let the sunlight through and NonSkylightCount don't.</summary>
    public class Room
    {
        public int ExitCount;
        public int SkylightCount;
        public int NonSkylightCount;
        /// <summary>Of its wall blocks, those that cool (e.g. stone) and those that don't; a small room is at most a few blocks across.</summary>
        public int CoolingWallCount;
        public int NonCoolingWallCount;
        public bool IsSmallRoom;
        /// <summary>The box the room takes up.</summary>
        public Cuboidi Location;
    }

    /// <summary>Finds rooms: the space connected to a position through blocks that are not solid toward it, within a box of
    /// Radius blocks each way; each block it reaches on the box's edge is an exit. The solid blocks around it are its walls (of
    /// stone, soil, gravel, sand or ore they cool) and, right above it, its ceiling. A closed room at most SmallRoomSize blocks
    /// across, with more ceiling that shuts the sunlight out than lets it in, is a small room (a cellar).</summary>
    public class RoomRegistry : ModSystem
    {
        const int Radius = 7;
        const int SmallRoomSize = 7;
        ICoreAPI api;

        public override double ExecuteOrder() => 0;
        public override void Start(ICoreAPI api) { this.api = api; }

        public Room GetRoomForPosition(BlockPos pos)
        {
            var ba = api.World.BlockAccessor;
            var room = new Room();
            var visited = new HashSet<BlockPos> { pos.Copy() };
            var queue = new Queue<BlockPos>(visited);
            var walls = new HashSet<BlockPos>();
            var ceiling = new HashSet<BlockPos>();
            int minX = pos.X, minY = pos.Y, minZ = pos.Z, maxX = pos.X, maxY = pos.Y, maxZ = pos.Z;
            while (queue.Count > 0)
            {
                var cur = queue.Dequeue();
                minX = Math.Min(minX, cur.X); minY = Math.Min(minY, cur.Y); minZ = Math.Min(minZ, cur.Z);
                maxX = Math.Max(maxX, cur.X); maxY = Math.Max(maxY, cur.Y); maxZ = Math.Max(maxZ, cur.Z);
                if (Math.Abs(cur.X - pos.X) == Radius || Math.Abs(cur.Y - pos.Y) == Radius || Math.Abs(cur.Z - pos.Z) == Radius) { room.ExitCount++; continue; }
                foreach (var face in BlockFacing.ALLFACES)
                {
                    var next = cur.AddCopy(face);
                    var block = ba.GetBlockId(next) == 0 ? null : ba.GetBlock(next);
                    if (block == null || !block.SideSolid[face.Opposite.Index]) { if (visited.Add(next)) queue.Enqueue(next); }
                    else if (face == BlockFacing.UP) { if (ceiling.Add(next)) { if (ba.GetLightLevel(next, EnumLightLevelType.OnlySunLight) > 0) room.SkylightCount++; else room.NonSkylightCount++; } }
                    else if (walls.Add(next))
                    {
                        if (block.BlockMaterial is EnumBlockMaterial.Stone or EnumBlockMaterial.Soil or EnumBlockMaterial.Gravel or EnumBlockMaterial.Sand or EnumBlockMaterial.Ore) room.CoolingWallCount++;
                        else room.NonCoolingWallCount++;
                    }
                }
            }
            room.Location = new Cuboidi(minX, minY, minZ, maxX, maxY, maxZ);
            room.IsSmallRoom = room.ExitCount == 0 && room.SkylightCount < room.NonSkylightCount
                && Math.Max(maxX - minX, Math.Max(maxY - minY, maxZ - minZ)) < SmallRoomSize;
            return room;
        }
    }
}
