// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Datastructures
{
    /// <summary>Keeps a block position in a tree as three ints: the key plus "X", "Y" and "Z".</summary>
    public static class TreeAttributeUtil
    {
        public static void SetBlockPos(this ITreeAttribute tree, string code, BlockPos pos)
        {
            tree.SetInt(code + "X", pos.X);
            tree.SetInt(code + "Y", pos.Y);
            tree.SetInt(code + "Z", pos.Z);
        }

        /// <summary>The position, or the default when the tree has none under that key.</summary>
        public static BlockPos GetBlockPos(this ITreeAttribute tree, string code, BlockPos defaultValue = null)
        {
            var x = tree.TryGetInt(code + "X");
            var y = tree.TryGetInt(code + "Y");
            var z = tree.TryGetInt(code + "Z");
            return x == null || y == null || z == null ? defaultValue : new BlockPos(x.Value, y.Value, z.Value);
        }

        /// <summary>Keeps a Vec3i the same way as a block position.</summary>
        public static void SetVec3i(this ITreeAttribute tree, string code, Vec3i pos)
        {
            tree.SetInt(code + "X", pos.X);
            tree.SetInt(code + "Y", pos.Y);
            tree.SetInt(code + "Z", pos.Z);
        }

        /// <summary>The Vec3i, or the default when the tree has none under that key.</summary>
        public static Vec3i GetVec3i(this ITreeAttribute tree, string code, Vec3i defaultValue = null)
        {
            var x = tree.TryGetInt(code + "X");
            var y = tree.TryGetInt(code + "Y");
            var z = tree.TryGetInt(code + "Z");
            return x == null || y == null || z == null ? defaultValue : new Vec3i(x.Value, y.Value, z.Value);
        }
    }
}
