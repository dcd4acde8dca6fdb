/*
 * Declares the fields of a roof block entity built on the chisel block entity, along with static
 * lookup tables of angles and offsets, most of them five rows long. The fields cover slope, ridge,
 * corner and beam settings with defaults, the list of chosen materials, a lock object for mesh
 * work, and frame and roof variant names. A particle-properties subclass carries one fixed RGBA
 * colour through binary serialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Vintagestory;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;
using VSRoofing;

namespace VSRoofing
{
    public partial class AutoRoofEntity : BlockEntityChisel, IRotatable
    {
        public AutoSlopeInfo Info { get; protected set; } = new AutoSlopeInfo() { Slope = 3, Placement = AutoSlopePlacement.Middle };
        /// <summary>
        /// Four optional slope entries, all null until assigned.
        /// </summary>
        public AutoSlopeInfo?[] RidgeInfo { get; protected set; } = new AutoSlopeInfo?[4];
        /// <summary>
        /// Four slots, each an optional pair of corner infos starting as (null, null).
        /// </summary>
        public (AutoSlopeCornerInfo? i1, AutoSlopeCornerInfo? i2)[] RidgeConnectInfo { get; protected set; } = new (AutoSlopeCornerInfo?, AutoSlopeCornerInfo?)[4] { (null, null), (null, null), (null, null), (null, null) };
        /// <summary>
        /// Default beam layout has beams on the left, right and bottom sides and none on top.
        /// </summary>
        public AutoRoofInfo RoofInfo { get; protected set; } = new AutoRoofInfo() { LeftBeam = true, RightBeam = true, TopBeam = false, BottomBeam = true };

        /// <summary>
        /// volatile covers only the reference, so a newly assigned list is seen across threads, but
        /// changes made inside a list get no such guarantee.
        /// </summary>
        private volatile List<AutoRoofMaterialCollection> _materials = new();

        /// <summary>
        /// Angles in degrees; the last two of the five entries are zero.
        /// </summary>
        private static float[] TILT_LOOKUP = new float[]
        {
            18.4f, 26.6f, 45f, 0f, 0f
        };

        /// <summary>
        /// Five rows of three offsets; the last two rows are all zeros from default float arrays.
        /// </summary>
        private static float[][] OFFSET_LOOKUP = new float[5][]{
            new float[] { 0.25f, 0.5f, 0.75f },
            new float[] { 0.3f, 0f, 0.7f },
            new float[] { 0f, 0.4f, 0f },
            new float[3],
            new float[3]
        };

        /// <summary>
        /// Same shape and zero rows as OFFSET_LOOKUP, with larger values in the first row's second
        /// and third columns, the second row's third column and the third row's middle.
        /// </summary>
        private static float[][] MUSHROOM_OFFSET_LOOKUP = new float[5][]{
            new float[] { 0.25f, 0.65f, 0.925f },
            new float[] { 0.3f, 0f, 0.75f },
            new float[] { 0f, 0.45f, 0f },
            new float[3],
            new float[3]
        };

        /// <summary>
        /// Keys use the default case-sensitive string comparer, so a key in another case misses.
        /// </summary>
        private static readonly Dictionary<string, float> FENCE_BEAM_OFFSETS = new()
        {
            { "wattle", 0.05f },
            { "fence", 0.0625f },
            { "rough", 0.0625f },
        };

        private static readonly float[] ROOF_CONNECT_HEIGHT_OFFSET = new float[]
        {
            0.1665f, 0.25f, 0.5f, 1f, 1.5015f
        };

        /// <summary>
        /// Five rows of three pairs mirrored around the all-zero middle row: nonzero values sit in
        /// the second item in the top rows and in the first item in the bottom rows.
        /// </summary>
        private static readonly (float, float)[,] COL_DEPTH_HEIGHT_OFFSET = new (float, float)[,]
        {
            { (0f, 0f), (0f, 0.33333334f), (0f, 0.6666667f) },
            { (0f, 0f), (0f, 0f), (0f, 0.5f) },
            { (0f, 0f), (0f, 0f), (0f, 0f) },
            { (0f, 0f), (0f, 0f), (0.5f, 0f) },
            { (0f, 0f), (0.33333334f, 0f), (0.6666667f, 0f) }
        };

        public AutoRoofEntity() { }

        /// <summary>
        /// All equals Outer | Inner | InnerRidge (1 + 2 + 4 = 7), so values combine and test
        /// bitwise.
        /// </summary>
        [Flags]
        public enum CornerMatch
        {
            None = 0,
            Outer = 1,
            Inner = 2,
            InnerRidge = 4,
            All = 7
        }

        public int LightAbsorption = 99;

        /// <summary>
        /// Readonly, so every lock on it uses the same object.
        /// </summary>
        private readonly object _meshLock = new();

        private static string[] OrientationStates = ["ns", "we", "ud"];

        private static readonly int[,] HEIGHT_DEPTH_OFFSET = new int[,]
        {
            { 0, 1, 2 },
            { 0, 0, 1 }
        };

        private int BuildNumber = -1;
        private string _frameVariant = "None";
        private string _roofVariant = "None";
    }

    /// <summary>
    /// Block-break particle properties that hand back a stored colour, ignoring the client API
    /// passed in.
    /// </summary>
    public class AutoRoofBlockBrokenParticleProps : BlockBrokenParticleProps
    {
        public int rgbaColor;

        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            return rgbaColor;
        }

        /// <summary>
        /// rgbaColor is written after the base data, so FromBytes must read it after the base data
        /// in the same order.
        /// </summary>
        public override void ToBytes(BinaryWriter writer)
        {
            base.ToBytes(writer);
            writer.Write(rgbaColor);
        }

        public override void FromBytes(BinaryReader reader, IWorldAccessor resolver)
        {
            base.FromBytes(reader, resolver);
            rgbaColor = reader.ReadInt32();
        }
    }
}
