// Stand-in for the host game's API.
using System.Linq;

namespace Vintagestory.API.MathTools
{
    public class BlockFacing
    {
        public static readonly BlockFacing NORTH = new BlockFacing("north", 0, new Vec3i(0, 0, -1), 2);
        public static readonly BlockFacing EAST = new BlockFacing("east", 1, new Vec3i(1, 0, 0), 3);
        public static readonly BlockFacing SOUTH = new BlockFacing("south", 2, new Vec3i(0, 0, 1), 0);
        public static readonly BlockFacing WEST = new BlockFacing("west", 3, new Vec3i(-1, 0, 0), 1);
        public static readonly BlockFacing UP = new BlockFacing("up", 4, new Vec3i(0, 1, 0), 5);
        public static readonly BlockFacing DOWN = new BlockFacing("down", 5, new Vec3i(0, -1, 0), 4);
        public static readonly BlockFacing[] ALLFACES = { NORTH, EAST, SOUTH, WEST, UP, DOWN };
        public static readonly BlockFacing[] HORIZONTALS = { NORTH, EAST, SOUTH, WEST };
        /// <summary>The horizontals by angle, counter-clockwise from east (0 degrees); HorizontalAngleIndex is the place in it.</summary>
        public static readonly BlockFacing[] HORIZONTALS_ANGLEORDER = { EAST, NORTH, WEST, SOUTH };
        public static readonly BlockFacing[] VERTICALS = { UP, DOWN };

        readonly int oppositeIndex;
        public string Code { get; }
        public int Index { get; }
        public Vec3i Normali { get; }
        public Vec3f Normalf => new Vec3f(Normali.X, Normali.Y, Normali.Z);
        /// <summary>The middle of the block's face on this side, in block units (0..1).</summary>
        public Vec3f PlaneCenter => new Vec3f(0.5f + Normali.X * 0.5f, 0.5f + Normali.Y * 0.5f, 0.5f + Normali.Z * 0.5f);
        public Vec3d Normald => new Vec3d(Normali.X, Normali.Y, Normali.Z);
        public int HorizontalAngleIndex => System.Array.IndexOf(HORIZONTALS_ANGLEORDER, this);
        public EnumAxis Axis => Index == 0 || Index == 2 ? EnumAxis.Z : Index < 4 ? EnumAxis.X : EnumAxis.Y;
        public bool IsHorizontal => Index < 4;
        public bool IsVertical => Index >= 4;
        public BlockFacing Opposite => ALLFACES[oppositeIndex];

        BlockFacing(string code, int index, Vec3i normal, int opposite) { Code = code; Index = index; Normali = normal; oppositeIndex = opposite; }

        /// <summary>The horizontal face whose normal lies closest to the vector's direction in the XZ plane.</summary>
        public static BlockFacing FromNormal(Vec3f normal) => HORIZONTALS.OrderByDescending(f => f.Normali.X * normal.X + f.Normali.Z * normal.Z).First();
        /// <summary>The horizontal face a yaw looks toward (yaw 0 looks to +Z, yaw π/2 to +X).</summary>
        public static BlockFacing HorizontalFromYaw(float yaw) => FromNormal(new Vec3f((float)System.Math.Sin(yaw), 0, (float)System.Math.Cos(yaw)));
        /// <summary>The horizontal face of an angle in radians, counter-clockwise from east in steps of 90 degrees.</summary>
        public static BlockFacing HorizontalFromAngle(float angle)
        {
            int index = (int)System.Math.Round(angle * GameMath.RAD2DEG / 90) % 4;
            return HORIZONTALS_ANGLEORDER[index < 0 ? index + 4 : index];
        }
        public static BlockFacing FromCode(string code) => ALLFACES.FirstOrDefault(f => f.Code == code?.ToLowerInvariant());
        public static BlockFacing FromFirstLetter(char c) => ALLFACES.FirstOrDefault(f => f.Code[0] == char.ToLowerInvariant(c));
        public BlockFacing GetCW() => IsHorizontal ? HORIZONTALS[(Index + 1) % 4] : this;
        public BlockFacing GetCCW() => IsHorizontal ? HORIZONTALS[(Index + 3) % 4] : this;
        public override string ToString() => Code;
    }
}
