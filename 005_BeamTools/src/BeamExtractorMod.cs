/*
 * Lets a player pull support beams out of one block space. It reads the beams the support beam
 * placer has recorded for a position, keeps those with an endpoint inside that block's unit cube,
 * and breaks each one through the block entity that stores it. CanExtractBeams and TryExtractBeams
 * both require a player with build-or-break claim access, and both use the same endpoint test.
 * ExtractBeams first gathers matches into a reused list. RemoveBeam then scans the blocks around
 * each beam's start for the behaviour that holds it, caching lookups for one extraction.
 */
using BeamTools.Items;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace BeamTools
{
    public class BeamExtractorMod : ModSystem
    {
        /// <summary>
        /// Scratch list reused by ExtractBeams. Matches are collected first and broken only after
        /// the walk over the placer's set has finished. It is emptied before and after each use.
        /// </summary>
        private readonly List<StartEnd> removeList = new List<StartEnd>();
        /// <summary>
        /// Per-extraction cache mapping a block offset to its support-beam behaviour, storing null
        /// for blocks without one. Beams that share blocks then skip repeated block entity lookups.
        /// </summary>
        private readonly Dictionary<BlockOffset, BEBehaviorSupportBeam> tmpBeams = new Dictionary<BlockOffset, BEBehaviorSupportBeam>();

        private ModSystemSupportBeamPlacer sbp;

        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            // Both public methods check this for null and then report nothing to extract.
            sbp = api.ModLoader.GetModSystem<ModSystemSupportBeamPlacer>();

            api.RegisterCollectibleBehaviorClass("beamtools:beamextractor", typeof(BehaviorBeamExtractor));
        }

        public bool CanExtractBeams(EntityAgent byEntity, BlockPos pos)
        {
            if (sbp == null)
            {
                return false;
            }

            // Only a player with build-or-break access to the claim at pos qualifies; any other
            // entity gets false.
            if (byEntity is EntityPlayer byPlayer && byPlayer.Player is IPlayer player && byEntity.World.Claims.TryAccess(player, pos, EnumBlockAccessFlags.BuildOrBreak))
            {
                // Beams from the placer's data for pos, or null. Not all of them touch this block,
                // so each one is tested below.
                var beams = sbp.GetSbData(pos)?.Beams;

                if (beams != null && beams.Count > 0)
                {
                    Vec3d from = pos.ToVec3d();
                    // Closed unit cube of the block. For pos (10,5,3) it spans (10,5,3) to
                    // (11,6,4). Because the bounds are inclusive, an endpoint at (11,5.5,3.5) on
                    // the shared face counts for this block and for its +X neighbour.
                    Vec3d to = from.AddCopy(1, 1, 1);

                    foreach (StartEnd startEnd in beams)
                    {
                        // A beam qualifies if either end lies in the cube, and one match is enough
                        // to answer true.
                        if (Contains(from, to, startEnd.Start) || Contains(from, to, startEnd.End))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public int TryExtractBeams(EntityAgent byEntity, BlockPos pos, int maxCount)
        {
            if (sbp == null)
            {
                return 0;
            }

            if (byEntity is EntityPlayer byPlayer && byPlayer.Player is IPlayer player && byEntity.World.Claims.TryAccess(player, pos, EnumBlockAccessFlags.BuildOrBreak))
            {
                var accessor = byEntity.World.BlockAccessor;
                var beams = sbp.GetSbData(pos)?.Beams;

                if (beams != null && beams.Count > 0)
                {
                    return ExtractBeams(accessor, player, beams, pos, maxCount);
                }
            }

            return 0;
        }

        private int ExtractBeams(IBlockAccessor accessor, IPlayer player, HashSet<StartEnd> beams, BlockPos pos, int maxCount)
        {
            Vec3d from = pos.ToVec3d();
            Vec3d to = from.AddCopy(1, 1, 1);

            int counter = 0;

            removeList.Clear();
            foreach (StartEnd startEnd in beams)
            {
                if (Contains(from, to, startEnd.Start) || Contains(from, to, startEnd.End))
                {
                    removeList.Add(startEnd);
                    counter++;
                    // Selection stops at maxCount. With maxCount 2 and five touching beams, only
                    // two are removed.
                    if (counter >= maxCount)
                    {
                        break;
                    }
                }
            }

            tmpBeams.Clear();
            foreach (var item in removeList)
            {
                RemoveBeam(accessor, player, item);
            }

            removeList.Clear();
            tmpBeams.Clear();
            // Counts beams selected, whether or not RemoveBeam found a stored beam matching each
            // one.
            return counter;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RemoveBeam(IBlockAccessor accessor, IPlayer player, StartEnd pair)
        {
            // Scratch position and vectors reused for every block in the scan.
            BlockPos position = new BlockPos(0, 0, 0, 0);
            Vec3d from = new Vec3d();
            Vec3d to = new Vec3d();

            // The beam's holder is looked for among the 64 blocks from one below to two above the
            // start's integer coordinates on each axis.
            PositionsEnumerator positions = new PositionsEnumerator(pair.Start);
            while (positions.MoveNext())
            {
                position.SetAndCorrectDimension(positions.Current.X, positions.Current.Y, positions.Current.Z);

                // A null behaviour is cached too, so an empty block is queried once per
                // extraction.
                if (!tmpBeams.TryGetValue(positions.Current, out var bh))
                {
                    bh = accessor.GetBlockEntity(position)?.GetBehavior<BEBehaviorSupportBeam>();
                    tmpBeams[positions.Current] = bh;
                }

                if (bh == null || bh.Beams == null || bh.Beams.Length == 0)
                {
                    continue;
                }

                // Stored start and end are relative to the holding block, so each is made absolute
                // before comparing with the placer's absolute pair.
                for (int i = bh.Beams.Length - 1; i >= 0; i--)
                {
                    var beam = bh.Beams[i];

                    from.Set(position);
                    from.Add(beam.Start);

                    to.Set(position);
                    to.Add(beam.End);

                    if (pair.Start == from && pair.End == to)
                    {
                        // If other beams remain, or the holder is not a BlockSupportBeam, only
                        // this beam is broken. A support beam block holding its last beam is
                        // broken as a whole.
                        if (bh.Beams.Length > 1 || bh.Block is not BlockSupportBeam)
                        {
                            bh.BreakBeam(i, true);
                        }
                        else
                        {
                            accessor.BreakBlock(position, player, 1f);
                        }

                        // Stops at the first match, so one pair removes at most one stored beam.
                        return;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool Contains(Vec3d from, Vec3d to, Vec3d value)
        {
            // Inclusive on every face, so points on a block's boundary belong to both neighbouring
            // cubes.
            return from.X <= value.X && to.X >= value.X
                && from.Y <= value.Y && to.Y >= value.Y
                && from.Z <= value.Z && to.Z >= value.Z;
        }

        /// <summary>
        /// Walks X fastest, then Y, then Z, each offset running 0..3 and yielding the start cell
        /// plus offset minus one. For a start of (10.5,4,7) the cell is (10,4,7), the first Current
        /// is (9,3,6) and the last valid one is (12,6,9).
        /// </summary>
        private ref struct PositionsEnumerator
        {
            public BlockOffset Current;
            private BlockOffset offset;
            private BlockOffset position;

            public PositionsEnumerator(Vec3d pos)
            {
                Current = default;
                // The (int) cast truncates the fractional start coordinates.
                position = new BlockOffset((int)pos.X, (int)pos.Y, (int)pos.Z);
                // X starts at -1 so the first MoveNext yields offset (0,0,0).
                offset = new BlockOffset(-1, 0, 0);
            }

            public bool MoveNext()
            {
                if (offset.X < 3)
                {
                    offset.X++;
                }
                else
                {
                    offset.X = 0;
                    if (offset.Y < 3)
                    {
                        offset.Y++;
                    }
                    else
                    {
                        offset.Y = 0;
                        offset.Z++;
                    }
                }

                Current.X = position.X + offset.X - 1;
                Current.Y = position.Y + offset.Y - 1;
                Current.Z = position.Z + offset.Z - 1;
                // Returns false once Z reaches 4; Current then points one past the range and must
                // not be used.
                return offset.Z < 4;
            }
        }

        private struct BlockOffset : IEquatable<BlockOffset>
        {
            public int X;
            public int Y;
            public int Z;

            public BlockOffset(int x, int y, int z)
            {
                X = x;
                Y = y;
                Z = z;
            }

            public override readonly bool Equals(object obj)
            {
                return obj is BlockOffset offset && Equals(offset);
            }

            public override readonly int GetHashCode()
            {
                return ((391 + X) * 23 + Y) * 23 + Z;
            }

            public readonly bool Equals(BlockOffset other)
            {
                // Each XOR is zero only when that pair matches, so the OR is zero only when all
                // three coordinates are equal.
                return ((X ^ other.X) | (Y ^ other.Y) | (Z ^ other.Z)) == 0;
            }
        }
    }
}
