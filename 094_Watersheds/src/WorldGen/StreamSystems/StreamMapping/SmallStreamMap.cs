/*
 * Builds stream maps at the small chunk-map scale, with the same structure as the large-scale map
 * and every constructor argument passed unchanged to the StreamMap base. A map is made either from
 * a drain coordinate, a main stream map and optional tributaries, or from prebuilt blended bed,
 * bank and valley layers. FromStreamSystem converts a StreamSystem into a map by reusing or
 * building its main stream map and then picking its tributaries.
 */
using System.Collections.Concurrent;
using System.Numerics;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping
{
#pragma warning disable CA1416

    public class SmallStreamMap : StreamMap<SmallChunkMapCoordinate>
    {
        /// <summary>
        /// The optional tributary list and both counts default to null, so only the drain
        /// coordinate and main stream map are required.
        /// </summary>
        public SmallStreamMap(
            SmallChunkMapCoordinate drainCoordinate,
            MainStreamMap<SmallChunkMapCoordinate> mainStreamMap,
            List<TributaryStream<SmallChunkMapCoordinate>>? tributaryStreams = null,
            int? mainStreamChunkCount = null,
            int? tributaryCount = null)
            : base(drainCoordinate, mainStreamMap, tributaryStreams, mainStreamChunkCount, tributaryCount) { }

        /// <summary>
        /// Takes already blended bed, bank and valley layers in place of a drain coordinate and
        /// tributary data.
        /// </summary>
        public SmallStreamMap(
            MainStreamMap<SmallChunkMapCoordinate> mainStreamMap,
            StreamLayer blendedBed,
            StreamLayer blendedBank,
            StreamLayer blendedValley)
            : base(mainStreamMap, blendedBed, blendedBank, blendedValley)
        {
            
        }

        public static SmallStreamMap FromStreamSystem(
            StreamSystem<SmallChunkMapCoordinate> stream,
            MainStreamMap<SmallChunkMapCoordinate>? mainStreamMap = null,
            List<TributaryStream<SmallChunkMapCoordinate>>? tributaryStreams = null
            )
        {
            bool isMeandering = WatershedsConfigAccess.IsMeanderingEnabled(
                stream.DrainCoordinate.X, stream.DrainCoordinate.Z);
            bool isBraiding = WatershedsConfigAccess.IsBraidedStreamEnabled(
                stream.DrainCoordinate.X, stream.DrainCoordinate.Z) &&
                !(
                    (stream.MainStreamChunkCoordinatesContainer?.Count ?? 0) < WatershedsConfigAccess.BRAIDED_STREAM_MIN_SMALL_SCALE_STREAM_LENGTH
                );
            bool isBraidingMeandering = isBraiding && isMeandering;

            // The caller's main stream map is used if one is given. Otherwise a new one is made
            // from the system's drain coordinate and its main stream chunk coordinates, converted
            // to a concurrent hash set.
            mainStreamMap ??= new MainStreamMap<SmallChunkMapCoordinate>(
                stream.DrainCoordinate,
                stream.MainStreamChunkCoordinatesContainer.ToConcurrentHashSet()
                );

            // Tributaries passed by the caller replace the system's list. The chunk and tributary
            // counts are still read from the system itself, and each is null when its source is
            // null.
            return new SmallStreamMap(stream.DrainCoordinate, mainStreamMap, 
                tributaryStreams ?? stream.TributaryStreams,
                stream.MainStreamChunkCoordinatesContainer?.Count,
                stream.TributaryStreams?.Count);
        }
    }
    
#pragma warning restore
}
