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

    /// <summary>Finds rooms: the air connected to a position within a small box; each air block it reaches on the box's edge is an exit.</summary>
    public class RoomRegistry : ModSystem
    {
        const int Radius = 7;
        ICoreAPI api;

        public override double ExecuteOrder() => 0;
        public override void Start(ICoreAPI api) { this.api = api; }

        public Room GetRoomForPosition(BlockPos pos)
        {
            var ba = api.World.BlockAccessor;
            var room = new Room();
            var visited = new HashSet<BlockPos> { pos.Copy() };
            var queue = new Queue<BlockPos>(visited);
            while (queue.Count > 0)
            {
                var cur = queue.Dequeue();
                if (Math.Abs(cur.X - pos.X) == Radius || Math.Abs(cur.Y - pos.Y) == Radius || Math.Abs(cur.Z - pos.Z) == Radius) { room.ExitCount++; continue; }
                foreach (var face in BlockFacing.ALLFACES)
                {
                    var next = cur.AddCopy(face);
                    if (ba.GetBlockId(next) == 0) { if (visited.Add(next)) queue.Enqueue(next); }
                    else if (face == BlockFacing.UP) { if (ba.GetLightLevel(next, EnumLightLevelType.OnlySunLight) > 0) room.SkylightCount++; else room.NonSkylightCount++; }
                }
            }
            return room;
        }
    }
}
