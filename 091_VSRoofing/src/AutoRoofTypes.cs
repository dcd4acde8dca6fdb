using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace VSRoofing
{
    /// <summary>The slope level (1 to 5, 3 is 45 degrees) of a roof piece and its place within a run of such pieces.</summary>
    [ProtoContract]
    public record struct AutoSlopeInfo
    {
        [ProtoMember(1)] public int Slope;
        [ProtoMember(2)] public AutoSlopePlacement Placement;
    }

    /// <summary>The slope of the neighbouring roof plane that meets this piece at a corner, and the side it faces.</summary>
    [ProtoContract]
    public record struct AutoSlopeCornerInfo
    {
        [ProtoMember(1)] public int Slope;
        [ProtoMember(2)] public AutoSlopePlacement Placement;
        [ProtoMember(3)] public string Direction;
        [ProtoMember(4)] public EaveVariant? SideEaveVariant;

        public static implicit operator AutoSlopeInfo(AutoSlopeCornerInfo corner) => new AutoSlopeInfo { Slope = corner.Slope, Placement = corner.Placement };
    }

    /// <summary>Which frame beams and edges a roof piece shows.</summary>
    [ProtoContract]
    public record struct AutoRoofInfo
    {
        [ProtoMember(1)] public bool LeftBeam;
        [ProtoMember(2)] public bool RightBeam;
        [ProtoMember(3)] public bool TopBeam;
        [ProtoMember(4)] public bool BottomBeam;
        [ProtoMember(5)] public bool CornerRightBeam;
        [ProtoMember(6)] public bool LeftEdge;
        [ProtoMember(7)] public bool RightEdge;
    }

    /// <summary>One frame beam, from Start to End in block units.</summary>
    public class Beam
    {
        public Vec3f Start;
        public Vec3f End;
    }

    /// <summary>One layer of roof material: the main stack and the extra stacks it took; kept as stack bytes when serialized.</summary>
    [ProtoContract]
    public class AutoRoofMaterialCollection
    {
        public ItemStack Primary;
        public List<ItemStack> Additional = new();

        [ProtoMember(1)]
        byte[] PrimaryBytes { get => Primary?.ToBytes(); set => Primary = value == null ? null : new ItemStack(value); }

        [ProtoMember(2)]
        List<byte[]> AdditionalBytes
        {
            get => Additional?.Select(s => s.ToBytes()).ToList();
            set => Additional = value?.Select(b => new ItemStack(b)).ToList();
        }
    }
}
