// Stand-in for the host game's API.
using System.Collections.Generic;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>One block of a structure: its offset from the centre and the number (W) of the block code it needs.</summary>
    public class BlockOffsetAndNumber : Vec3i
    {
        public int W;
        public BlockOffsetAndNumber() { }
        public BlockOffsetAndNumber(int x, int y, int z, int w) : base(x, y, z) { W = w; }
    }

    /// <summary>A structure of several blocks around a centre, read from JSON: the block codes by number (wildcards
    /// allowed) and the offsets that need each. InitForUse turns the offsets about the y axis.</summary>
    public class MultiblockStructure
    {
        [JsonProperty] public Dictionary<AssetLocation, int> BlockNumbers = new Dictionary<AssetLocation, int>();
        [JsonProperty] public List<BlockOffsetAndNumber> Offsets = new List<BlockOffsetAndNumber>();
        public List<BlockOffsetAndNumber> TransformedOffsets;
        readonly Dictionary<int, AssetLocation> codeByNumber = new Dictionary<int, AssetLocation>();

        /// <summary>Turns the offsets by rotateYDeg (a multiple of 90) about the y axis.</summary>
        public void InitForUse(float rotateYDeg)
        {
            codeByNumber.Clear();
            foreach (var kv in BlockNumbers) codeByNumber[kv.Value] = kv.Key;
            int turns = ((int)System.Math.Round(rotateYDeg / 90f) % 4 + 4) % 4;
            TransformedOffsets = new List<BlockOffsetAndNumber>();
            foreach (var o in Offsets)
            {
                int x = o.X, z = o.Z;
                for (int i = 0; i < turns; i++) { int t = x; x = z; z = -t; }
                TransformedOffsets.Add(new BlockOffsetAndNumber(x, o.Y, z, o.W));
            }
        }

        List<BlockPos> IncompleteParts(IWorldAccessor world, BlockPos centerPos)
        {
            var list = new List<BlockPos>();
            foreach (var o in TransformedOffsets ?? new List<BlockOffsetAndNumber>())
            {
                var pos = centerPos.AddCopy(o.X, o.Y, o.Z);
                var block = world.BlockAccessor.GetBlock(pos);
                if (!codeByNumber.TryGetValue(o.W, out var code) || block?.Code == null || !block.WildCardMatch(code)) list.Add(pos);
            }
            return list;
        }

        /// <summary>How many blocks of the structure around centerPos are missing or wrong.</summary>
        public int InCompleteBlockCount(IWorldAccessor world, BlockPos centerPos, System.Action<Block, AssetLocation> onMismatch = null)
            => IncompleteParts(world, centerPos).Count;

        public void HighlightIncompleteParts(IWorldAccessor world, IPlayer player, BlockPos centerPos)
            => (world as IClientWorldAccessor)?.HighlightBlocks(player, 23, IncompleteParts(world, centerPos));

        public void ClearHighlights(IWorldAccessor world, IPlayer player)
            => (world as IClientWorldAccessor)?.HighlightBlocks(player, 23, new List<BlockPos>());
    }
}
