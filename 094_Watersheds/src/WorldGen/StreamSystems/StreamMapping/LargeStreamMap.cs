/*
 * Builds stream maps at the large chunk-map scale, passing every constructor argument unchanged to
 * the generic StreamMap base. A map comes either from a drain coordinate, a main stream map and
 * optional tributaries, or from already blended bed, bank and valley layers. FromStreamSystem
 * turns a StreamSystem into a map by reusing or building its main stream map and then choosing its
 * tributary list.
 */
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping
{
#pragma warning disable CA1416

    public class LargeStreamMap : StreamMap<LargeChunkMapCoordinate>
    {
        /// <summary>
        /// Tributaries and both counts are optional and default to null, so a map can be made from
        /// the drain coordinate and main stream map alone.
        /// </summary>
        public LargeStreamMap(
            LargeChunkMapCoordinate drainCoordinate,
            MainStreamMap<LargeChunkMapCoordinate> mainStreamMap,
            List<TributaryStream<LargeChunkMapCoordinate>>? tributaryStreams = null,
            int? mainStreamChunkCount = null,
            int? tributaryCount = null)
            : base(drainCoordinate, mainStreamMap, tributaryStreams, mainStreamChunkCount, tributaryCount) { }

        /// <summary>
        /// Builds a map from finished bed, bank and valley layers instead of from a drain
        /// coordinate and tributaries.
        /// </summary>
        public LargeStreamMap(
            MainStreamMap<LargeChunkMapCoordinate> mainStreamMap,
            StreamLayer blendedBed,
            StreamLayer blendedBank,
            StreamLayer blendedValley)
            : base(mainStreamMap, blendedBed, blendedBank, blendedValley)
        {
            
        }

        public static LargeStreamMap FromStreamSystem(
            StreamSystem<LargeChunkMapCoordinate> stream,
            MainStreamMap<LargeChunkMapCoordinate>? mainStreamMap = null,
            List<TributaryStream<LargeChunkMapCoordinate>>? tributaryStreams = null
            )
        {
            bool isMeandering = WatershedsConfigAccess.IsMeanderingEnabled(
                stream.DrainCoordinate.X, stream.DrainCoordinate.Z);
            bool isBraiding = WatershedsConfigAccess.IsBraidedStreamEnabled(
                stream.DrainCoordinate.X, stream.DrainCoordinate.Z) &&
                !(
                    (stream.MainStreamChunkCoordinatesContainer?.Count ?? 0) < WatershedsConfigAccess.BRAIDED_STREAM_MIN_LARGE_SCALE_STREAM_LENGTH
                );
            bool isBraidingMeandering = isBraiding && isMeandering;

            // A main stream map from the caller is kept as it is. Only when it is null is one
            // built from the drain coordinate and the main stream's chunk coordinates, turned into
            // a concurrent hash set.
            mainStreamMap ??= new MainStreamMap<LargeChunkMapCoordinate>(
                stream.DrainCoordinate,
                stream.MainStreamChunkCoordinatesContainer.ToConcurrentHashSet()
                );

            // Caller tributaries win over the system's own. Both counts still come from the stream
            // system, so a null container or tributary list gives a null count.
            return new LargeStreamMap(stream.DrainCoordinate,
                mainStreamMap,
                tributaryStreams ?? stream.TributaryStreams,
                stream.MainStreamChunkCoordinatesContainer?.Count,
                stream.TributaryStreams?.Count);
        }
    }

#pragma warning restore
}
