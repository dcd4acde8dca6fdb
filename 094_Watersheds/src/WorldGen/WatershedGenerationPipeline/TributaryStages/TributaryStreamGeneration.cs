/*
 * Grows tributary paths off one main stream of a watershed and attaches the accepted ones to it.
 * ProcessTributariesForStreamAtDrainChunk stores the generation context and then walks the main
 * stream's ordered chunks between a mouth margin and a source margin. At each of those chunks,
 * TryCreateTributary picks a side and finds the perpendicular starting chunk, and PathTributary
 * extends a path chunk by chunk. PathTributary chooses among the neighbors that
 * GetValidInflowNeighborsForTributary and IsValidTributaryPosition allow, either greedily by flow
 * or by a beam search with lookahead. Each accepted tributary is added to the stream, spreads
 * stream influence around its path, and marks its adjacent chunks as off-limits for later
 * tributaries of the same stream. The watershedGeneration field must be set before any chunk
 * lookup, and a static cache records which drains are finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages;

#nullable enable
namespace Watersheds.WorldGen.WatershedGenerationPipeline.TributaryStages
{
    /// <summary>
    /// Subclasses bind the generic coordinate, chunk, stream, section and tributary types and
    /// supply data access through the abstract members; the virtual members hold the pathing rules
    /// and can be overridden one at a time.
    /// </summary>
    public abstract class TributaryStreamGeneration<TCoordinate, TChunk, TStreamSystem, TStreamSection, TTributaryStream>
        where TCoordinate : struct, IChunkCoordinate, IEquatable<TCoordinate>
        where TChunk : WatershedChunk
    {
        /// <summary>
        /// Keyed by drain coordinate; only the presence of a key matters and the byte value is
        /// ignored. Because it is static on a generic class, one cache exists per closed set of
        /// type arguments and is shared by every instance of it, bounded by the configured size
        /// limit.
        /// </summary>
        private static readonly BoundedLruDictionary<TCoordinate, byte> processedStreamTributariesCache
            = new(WatershedsConfigAccess.PROCESSED_TRIBUTARIES_CACHE_SIZE_LIMIT);

        /// <summary>
        /// Null until ProcessTributariesForStreamAtDrainChunk assigns it. Every FindOrGenerateChunk
        /// call below passes this field, so the helpers depend on that assignment happening first.
        /// It is overwritten on each call, so an instance holds only the context of the most recent
        /// stream.
        /// </summary>
        protected WatershedGeneration watershedGeneration = null!;

        protected const int MIN_CHUNKS_AWAY_FROM_MOUTH = 4;
        protected const int MIN_CHUNKS_AWAY_FROM_SOURCE = 2;

        /// <summary>
        /// Number of chunks at the start of the ordered main-stream list that never get a
        /// tributary; together with MinChunksAwayFromSource it sets the index window and the
        /// maximum tributary length.
        /// </summary>
        protected abstract int MinChunksAwayFromMouth { get; }

        protected abstract int MinChunksAwayFromSource { get; }


        /// <summary>
        /// Callers treat every result other than Found or Generated as an unavailable chunk: the
        /// pathing steps throw on it, while the neighbor, drain and influence scans skip it.
        /// </summary>
        protected abstract (FindOrGenerateChunkResult result, TChunk chunk) FindOrGenerateChunk(WatershedGeneration gen, GenerationStage stage, TCoordinate coordinate, Stopwatch? sw);

        // return stream from that chunk
        protected abstract TStreamSystem GetDrainChunkStream(TChunk drainChunk);

        // Access stream's tributary list
        protected abstract List<TTributaryStream> GetTributaryStreams(TStreamSystem stream);

        /// <summary>
        /// The drain coordinate identifies a stream throughout: it keys the processed cache, is
        /// compared in IsNearOtherMainStream and labels the influence added for tributaries.
        /// </summary>
        protected abstract TCoordinate GetDrainCoordinate(TStreamSystem stream);

        protected abstract IReadOnlyList<TCoordinate> GetOrderedMainStreamCoordinates(TStreamSystem stream);

        protected abstract bool MainStreamContains(TStreamSystem stream, TCoordinate coord);

        // Create a stream section for a chunk
        protected abstract TStreamSection CreateStreamSection(TCoordinate coord, float heightRange, double flow);

        // Create a new tributary using the first section
        protected abstract TTributaryStream CreateTributaryStream(TStreamSection connectionSection);

        // Add a section to the tributary's path list
        protected abstract void AddChunkToTributaryPath(TTributaryStream tributary, TStreamSection section);

        protected abstract List<TStreamSection> GetTributaryStreamPath(TTributaryStream tributary);

        protected abstract void SetTributaryValid(TTributaryStream tributary, bool isValid);

        protected abstract bool IsTributaryValid(TTributaryStream tributary);

        protected abstract int GetTributaryStreamPathCount(TTributaryStream tributary);

        protected abstract GenerationStage GetWaterFlowStage();

        protected abstract GenerationStage GetSlopeSampleStage();

        // Add stream influence to a chunk
        protected abstract bool AddStreamInfluence((int X, int Z) chunkCoord, TCoordinate streamDrainCoord);


        protected abstract ChunkType GetChunkType(TChunk chunk);


        /// <summary>
        /// Stores a side as an int in TributaryStreamStageData: Left is 1, Right is 2 and anything
        /// else is 0. ConvertIntToSide reverses this, so any int other than 1 or 2 reads back as
        /// Unspecified.
        /// </summary>
        protected int ConvertSideToInt(TributarySide side) => side switch
        {
            TributarySide.Left => 1,
            TributarySide.Right => 2,
            _ => 0
        };

        protected TributarySide ConvertIntToSide(int sideInt) => sideInt switch
        {
            1 => TributarySide.Left,
            2 => TributarySide.Right,
            _ => TributarySide.Unspecified
        };

        // idempotent
        public virtual bool HaveStreamsTributariesBeenProcessed(TCoordinate streamDrainCoordinate)
        {
            // Only checks the shared cache; it loads no chunks and does not look at the stream
            // itself.
            return processedStreamTributariesCache.ContainsKey(streamDrainCoordinate);
        }

        protected virtual void MarkStreamsTributariesAsProcessed(TCoordinate streamDrainCoordinate)
        {
            // The value 0 is a placeholder; the key alone marks the drain.
            processedStreamTributariesCache.Set(streamDrainCoordinate, 0);
        }

        public virtual void ProcessTributariesForStreamAtDrainChunk(TChunk drainChunk, WatershedGeneration watershedGen)
        {
            // Every helper below that looks up chunks passes this field to FindOrGenerateChunk, so
            // it has to be set before pathing starts.
            watershedGeneration = watershedGen; // store reference for use in internal methods

            TStreamSystem stream = GetDrainChunkStream(drainChunk);

            // An invalid stream returns before the marking step, so its drain stays absent from
            // the processed cache.
            if (!IsValidStream(stream)) return;
            TCoordinate streamDrainCoordinate = GetDrainCoordinate(stream);

            PathAndCreateAllTributariesForStream(stream);

            // Marking happens only after all tributary attempts finish, including when the stream
            // was too short for any; an exception thrown during pathing leaves the drain unmarked.
            MarkStreamsTributariesAsProcessed(streamDrainCoordinate);
        }

        protected virtual void PathAndCreateAllTributariesForStream(TStreamSystem stream)
        {
            // The index window and maxLength below are computed from positions in this list, so
            // its order decides which end counts as mouth and which as source.
            IReadOnlyList<TCoordinate> streamCoords = GetOrderedMainStreamCoordinates(stream);

            // Shared by every tributary attempt on this stream, so chunks next to an accepted
            // tributary are rejected for the tributaries tried after it.
            HashSet<TCoordinate> chunksAdjacentToTributaries = new();

            // Skip tributaries if stream too short
            if (streamCoords.Count <= MinChunksAwayFromMouth + MinChunksAwayFromSource) return;

            // Worked example: with 10 coordinates, a mouth margin of 4 and a source margin of 2,
            // 10 is more than 6, so the early return is skipped and indices 4 through 7 are tried.
            // A list of 6 or fewer coordinates gets no tributaries.
            int startIndex = MinChunksAwayFromMouth;
            int endIndex = streamCoords.Count - MinChunksAwayFromSource;

            // One instance carries the side alternation and the failure count from one index to
            // the next along the whole stream.
            TributaryStreamStageData tributaryData = new();

            for (int i = startIndex; i < endIndex; i++)
            {
                // pathPositionInReverse counts the entries after index i, and maxLength subtracts
                // the source margin from that count. With 10 coordinates and a source margin of 2,
                // i = 4 gives 5 and maxLength 3, while i = 7 gives 2 and maxLength 0.
                int pathPositionInReverse = streamCoords.Count - i - 1;
                int maxLength = pathPositionInReverse - MinChunksAwayFromSource;

                TryCreateTributary(stream, streamCoords, i, tributaryData, maxLength, chunksAdjacentToTributaries);
            }
        }

        protected virtual void TryCreateTributary(TStreamSystem stream, IReadOnlyList<TCoordinate> streamPath,
                                                int currentIndex, TributaryStreamStageData tributaryData,
                                                int maxLength, HashSet<TCoordinate> chunksAdjacentToTributaries)
        {
            TCoordinate connectionChunk = streamPath[currentIndex];
            // The side depends only on tributaryData and the main stream length, not on the
            // terrain at this index.
            TributarySide sideToAttemptFirst = DetermineTributarySide(tributaryData, streamPath.Count);

            TCoordinate? startingChunk = GetPerpendicularStartingChunk(streamPath, currentIndex, sideToAttemptFirst);
            // A missing starting chunk (no previous entry, or a repeated coordinate) counts as
            // neither success nor failure, so tributaryData is left unchanged.
            if (!startingChunk.HasValue) return;

            TTributaryStream? tributaryStream = PathTributary(
                stream, streamPath, currentIndex, connectionChunk,
                startingChunk.Value, maxLength, chunksAdjacentToTributaries
            );

            // Acceptance needs a non-null result, the valid flag set, and a path count strictly
            // greater than MINIMUM_TRIBUTARY_LENGTH; if any of these is missing, the attempt goes
            // to the failure handler.
            if (tributaryStream is not null && IsTributaryValid(tributaryStream) &&
                GetTributaryStreamPathCount(tributaryStream) > WatershedsConfigAccess.MINIMUM_TRIBUTARY_LENGTH)
            {
                GetTributaryStreams(stream).Add(tributaryStream);
                SetStreamInfluenceForTributary(tributaryStream, stream);
                // Recording the side just used makes DetermineTributarySide pick the other side
                // next, so consecutive successful tributaries alternate left and right.
                tributaryData.LastUsedSideInt = ConvertSideToInt(sideToAttemptFirst);
                tributaryData.ConsecutiveFailures = 0;
                tributaryData.UseFreeSideSelection = false;
                // Done after the tributary is added, so later attempts along this stream see its
                // neighborhood as taken.
                MarkChunksAsAdjacentToTributary(tributaryStream, chunksAdjacentToTributaries);
            }
            else
            {
                HandleTributaryCreationFailure(tributaryData, sideToAttemptFirst);
            }
        }

        protected virtual TributarySide DetermineTributarySide(TributaryStreamStageData tributaryData, int streamPathLength)
        {
            // Free selection ignores the last side: a main stream of 12 chunks gives Left and one
            // of 11 gives Right, for every index of that stream.
            if (tributaryData.UseFreeSideSelection)
            {
                // On free selection: left for an even stream path length, right for an uneven one
                return streamPathLength % 2 == 0 ? TributarySide.Left : TributarySide.Right;
            }
            else
            {
                // Any stored value other than Left, including Right and Unspecified, leads to
                // Left; only a stored Left leads to Right. Both branches of this method therefore
                // return only Left or Right, as GetPerpendicularStartingChunk requires.
                TributarySide lastSide = ConvertIntToSide(tributaryData.LastUsedSideInt);
                // return the side that wasn't last used
                return lastSide == TributarySide.Left ? TributarySide.Right : TributarySide.Left;
            }
        }

        protected virtual TCoordinate? GetPerpendicularStartingChunk(
            IReadOnlyList<TCoordinate> streamPath,
            int currentIndex,
            TributarySide side)
        {
            // Index 0 has no previous chunk to take a direction from, and an index past the end
            // has no chunk, so both yield no start.
            if (currentIndex <= 0 || currentIndex >= streamPath.Count)
            {
                return null;
            }

            TCoordinate connectionChunk = streamPath[currentIndex];
            TCoordinate previousChunk = streamPath[currentIndex - 1];

            // The step from the connection chunk back to the previous list entry fixes the stream
            // direction, and the start lies one chunk away along the other axis. A Z difference
            // takes precedence, so a diagonal step is treated as a Z step.
            int deltaX = previousChunk.X - connectionChunk.X;
            int deltaZ = previousChunk.Z - connectionChunk.Z;

            int dx = 0;
            int dz = 0;

            if (deltaZ > 0)
            {
                // Worked example: connection (5,5) with previous (5,6) gives deltaZ = 1, so Left
                // starts at (4,5) and Right at (6,5); with previous (5,4), the sides swap.
                if (side == TributarySide.Left) dx = -1;
                else if (side == TributarySide.Right) dx = 1;
                else throw new InvalidOperationException("TributarySide was unspecified in GetPerpendicularStartingChunk");
            }
            else if (deltaZ < 0)
            {
                if (side == TributarySide.Left) dx = 1;
                else if (side == TributarySide.Right) dx = -1;
                else throw new InvalidOperationException("TributarySide was unspecified in GetPerpendicularStartingChunk");
            }
            else if (deltaX < 0)
            {
                // Example: connection (5,5) with previous (4,5) gives deltaX = -1, so Left starts
                // at (5,4) and Right at (5,6).
                if (side == TributarySide.Left) dz = -1;
                else if (side == TributarySide.Right) dz = 1;
                else throw new InvalidOperationException("TributarySide was unspecified in GetPerpendicularStartingChunk");
            }
            else if (deltaX > 0)
            {
                if (side == TributarySide.Left) dz = 1;
                else if (side == TributarySide.Right) dz = -1;
                else throw new InvalidOperationException("TributarySide was unspecified in GetPerpendicularStartingChunk");
            }
            else
            {
                // Both deltas are zero only when the previous entry equals the connection chunk,
                // and then no perpendicular direction exists.
                return null;
            }

            return ChunkCoordinateFactory<TCoordinate>.Create(
                        connectionChunk.X + dx,
                        connectionChunk.Z + dz
                    );
        }

        protected virtual TTributaryStream? PathTributary(
            TStreamSystem mainStream, IReadOnlyList<TCoordinate> streamPath, int connectionIndex,
            TCoordinate connectionPoint, TCoordinate startingChunk,
            int maxLength, HashSet<TCoordinate> chunksAdjacentToTributaries
        )
        {
            // get the connection chunk to read its sample data
            (FindOrGenerateChunkResult result, TChunk chunk) = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), connectionPoint, null);
            // A missing connection chunk throws, unlike neighbor lookups later, which are skipped.
            // The connection's height range and flow become the tributary's first section.
            if (result is not FindOrGenerateChunkResult.Found and not FindOrGenerateChunkResult.Generated)
                throw new InvalidOperationException("Could not find the chunk on a main stream that a tributary was called to begin to path from.");

            // The ! only silences the nullability warning; a chunk without a last flow stage would
            // still throw at this point.
            TStreamSection connectionSection = CreateStreamSection(connectionPoint, chunk.SlopeSampleData.HeightRange, chunk.WaterFlowData.CurrentLastFlowStage!.Magnitude);
            TTributaryStream tributaryStream = CreateTributaryStream(connectionSection);

            // The connection chunk is visited from the start so that no neighbor search can step
            // back onto it.
            HashSet<TCoordinate> visitedChunks = new() { connectionPoint };

            TCoordinate currentChunk = startingChunk;
            // Position 0 is the connection chunk and position 1 is the starting chunk, so once the
            // start is added the loop begins at position 2.
            int nextPathPosition = 1;

            (FindOrGenerateChunkResult startingResult, TChunk startingWatershedChunk) = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), startingChunk, null);
            if (startingResult is not FindOrGenerateChunkResult.Found and not FindOrGenerateChunkResult.Generated)
                throw new InvalidOperationException("Could not find a watershed chunk that is part of a tributary stream's pathing.");

            // If the starting chunk is influenced by any stream other than this one, the attempt
            // is abandoned before anything beyond the connection section is added. This is the
            // only position rule applied to the starting chunk; the remaining rules apply from the
            // next chunk on.
            TCoordinate mainStreamDrainCoord = GetDrainCoordinate(mainStream);

            // Before adding starting chunk, validate it's not too close to another main stream
            if (IsNearOtherMainStream(startingChunk, mainStreamDrainCoord))
            {
                return default; // Invalid - too close to another main stream
            }

            // Add starting chunk to tributary
            TStreamSection startingSection = CreateStreamSection(startingChunk, startingWatershedChunk.SlopeSampleData.HeightRange, startingWatershedChunk.WaterFlowData.CurrentLastFlowStage!.Magnitude);
            // The starting chunk becomes the path entry after the connection section.
            AddChunkToTributaryPath(tributaryStream, startingSection);
            visitedChunks.Add(currentChunk);
            nextPathPosition += 1;

            bool hasNearOtherMainStreamFailure = false;

            // Growth stops at maxLength or when no neighbor qualifies. With maxLength 3 the loop
            // runs once (position 2); with maxLength 2 or less it does not run at all, leaving
            // only the connection and starting sections.
            while (nextPathPosition < maxLength)
            {
                List<(TCoordinate chunk, double waterFlow)> validInflowNeighbors =
                    GetValidInflowNeighborsForTributary(currentChunk, visitedChunks, nextPathPosition,
                                                        mainStream, streamPath, connectionIndex, tributaryStream,
                                                        chunksAdjacentToTributaries, out bool anyBlockedByOtherMainStream);

                // Set when any candidate neighbor was turned away for touching another main
                // stream, even if a different neighbor was chosen. The flag is never cleared, so
                // after the loop it disqualifies the whole tributary.
                if (anyBlockedByOtherMainStream)
                {
                    hasNearOtherMainStreamFailure = true;
                }

                if (validInflowNeighbors.Count == 0)
                {
                    break; // No valid neighbors, terminate path
                }

                TCoordinate nextChunk;

                // Use beam search with lookahead if enabled
                if (WatershedsConfigAccess.ENABLE_LOOKAHEAD_FOR_TRIBUTARIES && WatershedsConfigAccess.PATHING_LOOKAHEAD_DEPTH > 0)
                {
                    // Lookahead is used only when it is enabled and the depth is positive;
                    // otherwise the greedy branch picks by flow alone.
                    nextChunk = SelectBestNeighborWithLookahead(
                        validInflowNeighbors, visitedChunks, nextPathPosition,
                        mainStream, streamPath, connectionIndex, tributaryStream,
                        maxLength, chunksAdjacentToTributaries
                    );
                }
                else
                {
                    // Greedy: select highest flow
                    double bestValue = validInflowNeighbors[0].waterFlow;
                    // A strict greater-than comparison keeps the earliest neighbor on ties, and
                    // candidates arrive in East, West, South, North order, so equal flows prefer
                    // East.
                    nextChunk = validInflowNeighbors[0].chunk;
                    for (int i = 1; i < validInflowNeighbors.Count; i++)
                    {
                        if (validInflowNeighbors[i].waterFlow > bestValue)
                        {
                            nextChunk = validInflowNeighbors[i].chunk;
                            bestValue = validInflowNeighbors[i].waterFlow;
                        }
                    }
                }

                // Add the selected next chunk to tributary
                (FindOrGenerateChunkResult nextResult, TChunk nextWatershedChunk) = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), nextChunk, null);
                // The chosen chunk already passed a lookup in the neighbor search; a failure here
                // is treated as an error and throws.
                if (nextResult is not FindOrGenerateChunkResult.Found and not FindOrGenerateChunkResult.Generated)
                    throw new InvalidOperationException("Could not find a watershed chunk that is part of a tributary stream's pathing.");

                TStreamSection nextSection = CreateStreamSection(nextChunk, nextWatershedChunk.SlopeSampleData.HeightRange, nextWatershedChunk.WaterFlowData.CurrentLastFlowStage!.Magnitude);
                AddChunkToTributaryPath(tributaryStream, nextSection);
                // Adding it to visitedChunks keeps later searches from returning to it.
                visitedChunks.Add(nextChunk);

                currentChunk = nextChunk;
                nextPathPosition += 1;
            }

            // Disqualify tributaries stopped by proximity to another main stream
            if (hasNearOtherMainStreamFailure)
            {
                // A tributary that touched another stream's influence at any step is dropped,
                // whatever its length.
                return default;
            }

            // Here a count equal to MINIMUM_TRIBUTARY_LENGTH is enough to mark the tributary
            // valid; TryCreateTributary then requires a count above it before accepting.
            if (GetTributaryStreamPathCount(tributaryStream) >= WatershedsConfigAccess.MINIMUM_TRIBUTARY_LENGTH)
            {
                SetTributaryValid(tributaryStream, true);
                return tributaryStream;
            }

            return default; // Too short, invalid
        }

        protected virtual List<(TCoordinate chunk, double waterFlow)> GetValidInflowNeighborsForTributary(
            TCoordinate currentChunk, HashSet<TCoordinate> visitedChunks,
            int nextPathPositionIndex,
            TStreamSystem mainStream, IReadOnlyList<TCoordinate> mainStreamPath,
            int connectionIndex, TTributaryStream currentTributary,
            HashSet<TCoordinate> chunksAdjacentToTributaries, out bool anyBlockedByOtherMainStream)
        {
            // Returns candidates as (coordinate, flow) pairs in East, West, South, North order;
            // the out flag reports rejections caused by another main stream.
            List<(TCoordinate chunk, double waterFlow)> validNeighbors = new();
            anyBlockedByOtherMainStream = false;

            (FindOrGenerateChunkResult result, TChunk chunk) = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), currentChunk, null);
            // If the current chunk cannot be loaded, no neighbors are offered and the path ends.
            if (result is not FindOrGenerateChunkResult.Found and not FindOrGenerateChunkResult.Generated)
                return validNeighbors;

            // Get 4 cardinal direction neighbors
            var neighborDirections = new[]
            {
                ((TCoordinate)currentChunk.East(), 0),   // East
                ((TCoordinate)currentChunk.West(), 180),   // West
                ((TCoordinate)currentChunk.South(), 90),  // South
                ((TCoordinate)currentChunk.North(), 270) // North
            };

            // The angle is passed to IsValidInflowChunk along with each neighbor; its meaning is
            // decided there.
            foreach ((TCoordinate neighborCoord, int angleToCurrent) in neighborDirections)
            {
                // Visited chunks are skipped before any lookup, so they cost no chunk loading.
                if (visitedChunks.Contains(neighborCoord)) continue;

                (FindOrGenerateChunkResult neighborResult, TChunk neighborChunk) = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), neighborCoord, null);

                if (neighborResult is not FindOrGenerateChunkResult.Found and not FindOrGenerateChunkResult.Generated)
                    continue;

                // The inflow test runs first, so the other-main-stream flag is raised only for
                // neighbors that would otherwise have been acceptable inflows.
                if (IsValidInflowChunk(neighborChunk, chunk, angleToCurrent))
                {
                    bool blockedByOtherMainStream;
                    if (!IsValidTributaryPosition(neighborCoord, nextPathPositionIndex, mainStream,
                                                    mainStreamPath, connectionIndex, currentTributary,
                                                    chunksAdjacentToTributaries, out blockedByOtherMainStream))
                    {
                        if (blockedByOtherMainStream)
                        {
                            anyBlockedByOtherMainStream = true;
                        }
                        continue;
                    }

                    // A neighbor with no flow data or no last flow stage is left out, rather than
                    // offered with zero flow.
                    WaterFlowCommon.FlowStage? flow = neighborChunk.WaterFlowData?.CurrentLastFlowStage;
                    if (flow is not null)
                    {
                        validNeighbors.Add((neighborCoord, flow.Magnitude));
                    }
                }
            }

            return validNeighbors;
        }

        /// <summary>
        /// Validates if a position is a valid tributary path position based on its index in the path.
        /// Validation rules:
        /// - indexPos 0: Only valid if part of the main stream (connection point)
        /// - indexPos 1: Must pass the checks below and NOT be part of the main stream
        /// - indexPos >1: Must pass the checks below and NOT be adjacent to the main stream or own stream except previous path chunk
        /// All positions: Not adjacent to drain, not already adjacent to another tributary, not near other main stream
        /// </summary>
        protected virtual bool IsValidTributaryPosition(
            TCoordinate chunkCoordinate,
            int pathPositionIndex,
            TStreamSystem mainStream,
            IReadOnlyList<TCoordinate> mainStreamPath,
            int connectionIndex,
            TTributaryStream currentTributary,
            HashSet<TCoordinate> chunksAdjacentToTributaries,
            out bool blockedByOtherMainStream)
        {
            blockedByOtherMainStream = false;

            // Excluded coordinates fail before any other rule is checked, and they do not set the
            // other-main-stream flag.
            if (StoryStructureStreamExclusion.IsExcluded(chunkCoordinate.X, chunkCoordinate.Z, chunkCoordinate.Scale))
            {
                return false;
            }

            // idx == 0, only valid if part of the main stream
            if (pathPositionIndex == 0)
            {
                // The calls in this class pass positions of 2 or more; the position 0 and 1
                // branches apply only when a caller passes those indices.
                return MainStreamContains(mainStream, chunkCoordinate);
            }

            // idx == 1, must pass all rejection checks and not be part of the main stream
            if (pathPositionIndex == 1)
            {
                // At position 1, the chunk may touch the main stream but may not lie on it.
                if (MainStreamContains(mainStream, chunkCoordinate))
                {
                    return false; // Part of main stream path
                }

                if (chunksAdjacentToTributaries.Contains(chunkCoordinate))
                {
                    return false; // Adjacent to existing tributary
                }

                if (IsAdjacentToDrain(chunkCoordinate))
                {
                    return false; // Adjacent to a drain chunk
                }

                // Check proximity to other main streams using map final checks
                var parentStreamDrainCoord = GetDrainCoordinate(mainStream);
                // This is the only rejection in the branch that sets blockedByOtherMainStream,
                // which PathTributary turns into disqualification of the whole tributary.
                if (IsNearOtherMainStream(chunkCoordinate, parentStreamDrainCoord))
                {
                    blockedByOtherMainStream = true;
                    return false;
                }

                return true; // All rejections and checks passed
            }

            // idx > 1, must be all valid rejection checks but not adjacent to the main stream or own stream except previous path chunk
            if (IsAdjacentToMainStream(chunkCoordinate, mainStream))
            {
                // From position 2 on, even touching a chunk of this main stream is rejected, which
                // keeps the tributary from running alongside it.
                return false; // Adjacent to main stream, not allowed
            }

            if (chunksAdjacentToTributaries.Contains(chunkCoordinate))
            {
                return false; // Adjacent to existing tributary
            }

            // The most recent path entry is the chunk being extended from, so it must be excluded
            // or every neighbor would fail. Touching any older entry would fold the tributary back
            // on itself.
            if (IsAdjacentToOwnStream(chunkCoordinate, currentTributary, exceptPrevious: true))
            {
                return false; // Adjacent to own stream (except previous chunk in path)
            }

            if (IsAdjacentToDrain(chunkCoordinate))
            {
                return false; // Adjacent to a drain chunk
            }

            // Check proximity to other main streams using map final checks
            var parentStreamDrainCoord2 = GetDrainCoordinate(mainStream);
            // As at position 1, this is the only rejection here that sets the flag, and so the
            // only one that disqualifies the whole path.
            if (IsNearOtherMainStream(chunkCoordinate, parentStreamDrainCoord2))
            {
                blockedByOtherMainStream = true;
                return false;
            }

            // Keep a growing gap from the main stream chunks upstream of the confluence while the tributary
            // is at path positions three to five. Without this, a side tributary can pass through a
            // neighboring main-stream chunk and read like a direct split onto the trunk.
            if (pathPositionIndex == 3)
            {
                // Worked example: with connectionIndex 6, a chunk at position 4 is measured
                // against mainStreamPath[4]. For a chunk at (8,5) against (6,4), the distance is 2
                // + 1 = 3, which is under 4, so it is rejected. Indices below zero skip the check.
                int confluencePathIndex = connectionIndex - 1;
                if (confluencePathIndex >= 0 && confluencePathIndex < mainStreamPath.Count)
                {
                    int mainStreamTaxicabDistance = GetTaxicabDistance(chunkCoordinate, mainStreamPath[confluencePathIndex]);
                    if (mainStreamTaxicabDistance < 3)
                    {
                        return false;
                    }
                }
            }
            else if (pathPositionIndex == 4)
            {
                int confluenceFourPathIndex = connectionIndex - 2;
                if (confluenceFourPathIndex >= 0 && confluenceFourPathIndex < mainStreamPath.Count)
                {
                    int mainStreamTaxicabDistance = GetTaxicabDistance(chunkCoordinate, mainStreamPath[confluenceFourPathIndex]);
                    if (mainStreamTaxicabDistance < 4)
                    {
                        return false;
                    }
                }
            }
            else if (pathPositionIndex == 5)
            {
                int confluenceFivePathIndex = connectionIndex - 3;
                if (confluenceFivePathIndex >= 0 && confluenceFivePathIndex < mainStreamPath.Count)
                {
                    int mainStreamTaxicabDistance = GetTaxicabDistance(chunkCoordinate, mainStreamPath[confluenceFivePathIndex]);
                    if (mainStreamTaxicabDistance < 5)
                    {
                        return false;
                    }
                }
            }

            return true; // All rejection checks and validation passed
        }

        protected virtual int GetTaxicabDistance(TCoordinate a, TCoordinate b)
        {
            // Manhattan distance over X and Z; the coordinate scale is not considered.
            return Math.Abs(a.X - b.X) + Math.Abs(a.Z - b.Z);
        }

        // Check if chunk is influenced by any other main stream
        protected virtual bool IsNearOtherMainStream(TCoordinate chunkCoordinate, TCoordinate parentStreamDrainCoordinate)
        {
            // A null result means no influence is recorded, which counts as not near.
            IEnumerable<TCoordinate>? streamsInfluencing = GetStreamsInfluencingChunk(chunkCoordinate);
            if (streamsInfluencing is null) return false;

            // Check if any stream's drain is different from the parent stream
            foreach (TCoordinate drainCoord in streamsInfluencing)
            {
                // Influence from this stream's own drain is ignored; a single entry from any other
                // drain is enough.
                if (!drainCoord.Equals(parentStreamDrainCoordinate))
                {
                    return true;
				}
            }

            return false;
        }

        protected abstract IEnumerable<TCoordinate> GetStreamsInfluencingChunk(TCoordinate chunkCoordinate);
        
        // Select best neighbor using beam search with lookahead
        protected virtual TCoordinate SelectBestNeighborWithLookahead(
            List<(TCoordinate chunk, double waterFlow)> validNeighbors,
            HashSet<TCoordinate> visitedChunks,
            int currentPathLength,
            TStreamSystem mainStream, IReadOnlyList<TCoordinate> streamPath,
            int connectionIndex, TTributaryStream currentTributary,
            int maxLength, HashSet<TCoordinate> chunksAdjacentToTributaries)
        {
            // Fallback for safety
            TCoordinate bestNeighbor = validNeighbors[0].chunk;

            // A score must beat 0 and then strictly beat the best so far, so ties keep the
            // earlier, higher-flow candidate. If every score is 0 or less, the first entry of the
            // unsorted validNeighbors list is returned.
            double bestLookaheadScore = 0.0;

            // Sorting by flow, then X, then Z makes the candidate order deterministic. At most
            // PATHING_LOOKAHEAD_BEAM_WIDTH candidates are kept, and a width of 0 or less keeps
            // none, leaving the fallback.
            List<(TCoordinate chunk, double waterFlow)> topCandidates = validNeighbors
                .OrderByDescending(n => n.waterFlow)
                .ThenBy(n => n.chunk.X) // tie breaker in case of exactly equal values. This ordering just shouldn't change, it's not important what order everything is in so long as it doesn't change accidentally.
                .ThenBy(n => n.chunk.Z)
                .Take(Math.Min(WatershedsConfigAccess.PATHING_LOOKAHEAD_BEAM_WIDTH, validNeighbors.Count))
                .ToList();

            // Evaluate each candidate with lookahead
            foreach ((TCoordinate candidateChunk, double candidateFlow) in topCandidates)
            {
                // The recursion receives currentPathLength + 1 as the position after the
                // candidate, so the candidate's own neighbors are checked with the rules for that
                // position.
                double lookaheadScore;
                TCoordinate thisCandidateChunk = candidateChunk;
                double thisCandidateFlow = candidateFlow;

                // Each candidate gets its own copy of the visited set, so chunks explored under
                // one candidate do not block another.
                HashSet<TCoordinate> newVisited = new HashSet<TCoordinate>();
                foreach (var v in visitedChunks) newVisited.Add(v);
                newVisited.Add(candidateChunk);

                lookaheadScore = EvaluateTributaryPathWithLookahead(
                        thisCandidateChunk, thisCandidateFlow, newVisited, currentPathLength + 1,
                        mainStream, streamPath, connectionIndex, currentTributary, maxLength, currentDepth: 0, chunksAdjacentToTributaries
                    );

                if (lookaheadScore > bestLookaheadScore)
                {
                    bestLookaheadScore = lookaheadScore;
                    bestNeighbor = candidateChunk;
                }
            }

            return bestNeighbor;
        }

        // Recursive lookahead evaluation: flow of the candidate plus the best flow sum along the paths ahead
        protected virtual double EvaluateTributaryPathWithLookahead(
            TCoordinate candidateChunk, double immediateFlow,
            HashSet<TCoordinate> visitedInPath, int nextPathPosition,
            TStreamSystem mainStream, IReadOnlyList<TCoordinate> streamPath,
            int connectionIndex, TTributaryStream currentTributary,
            int maxLength, int currentDepth, HashSet<TCoordinate> chunksAdjacentToTributaries
        )
        {
            // Scores a candidate as its own flow plus the best score among its top-flow neighbors,
            // applied recursively. The tributary itself is not extended here, so own-stream
            // adjacency is checked against the committed path only.
            double totalValue = immediateFlow;

            // Worked example: with PATHING_LOOKAHEAD_DEPTH 3, the calls at depths 0 and 1 expand
            // and the call at depth 2 returns its own flow, so a score sums the flows of up to
            // three chunks, e.g. 5 + 4 + 2 = 11. A depth of 1 scores the candidate's flow alone.
            // Recursion also stops at maxLength, matching where PathTributary stops.
            if (
                currentDepth >= WatershedsConfigAccess.PATHING_LOOKAHEAD_DEPTH - 1
                || nextPathPosition >= maxLength
            ) // Reached max depth
            {
                return totalValue;
            }

            // Valid neighbors for the candidate
            var futureNeighbors = GetValidInflowNeighborsForTributary(
                candidateChunk, visitedInPath, nextPathPosition, mainStream,
                streamPath, connectionIndex, currentTributary, chunksAdjacentToTributaries,
                out _
            );

            // With no valid neighbor, the candidate keeps only its own flow, so dead ends score
            // lower than paths that can continue.
            if (futureNeighbors.Count == 0) // No path forward
            {
                return totalValue;
            }

            // Find top neighbors by flow
            var topFutureNeighbors = futureNeighbors.OrderByDescending(n => n.waterFlow)
                .Take(Math.Min(WatershedsConfigAccess.PATHING_LOOKAHEAD_BEAM_WIDTH, futureNeighbors.Count));

            // Recursively evaluate deeper and add maximum of tiered lookahead to current
            double maxLookaheadValue = 0.0;
            // OrderByDescending is stable, so equal flows keep the East, West, South, North order
            // here; there is no X/Z tie breaker at this level. Each evaluated node runs a full
            // neighbor search, which may load or generate chunks, so the work grows up to the beam
            // width raised to the power of the depth.
            foreach ((TCoordinate nextCandidateChunk, double nextCandidateFlow) in topFutureNeighbors)
            {
                HashSet<TCoordinate> newVisited = new HashSet<TCoordinate>();
                foreach (var v in visitedInPath) newVisited.Add(v);
                newVisited.Add(nextCandidateChunk);

                double recursiveValue = EvaluateTributaryPathWithLookahead(
                    nextCandidateChunk, nextCandidateFlow, newVisited,
                    nextPathPosition + 1, mainStream, streamPath, connectionIndex, currentTributary,
                    maxLength, currentDepth + 1, chunksAdjacentToTributaries
                );

                maxLookaheadValue = Math.Max(maxLookaheadValue, recursiveValue);
            }

            // Only the single best branch is added, not the sum of all branches; maxLookaheadValue
            // starts at 0, so negative branch scores add nothing.
            return totalValue + maxLookaheadValue;
        }

        protected virtual bool IsAdjacentToMainStream(TCoordinate chunk, TStreamSystem mainStream)
        {
            // Only the four side neighbors are tested; diagonal contact with the main stream is
            // allowed.
            TCoordinate[] neighbors =
            {
                (TCoordinate)chunk.East(), (TCoordinate)chunk.West(), (TCoordinate)chunk.South(), (TCoordinate)chunk.North()
            };

            foreach (TCoordinate neighborCoord in neighbors)
            {
                if (MainStreamContains(mainStream, neighborCoord))
                {
                    return true; // Adjacent to this main stream
                }
            }

            return false;
        }

        protected virtual bool IsAdjacentToOwnStream(TCoordinate chunk, TTributaryStream tributary, bool exceptPrevious = false)
        {
            // Linear scan over the tributary's sections, looking for a Manhattan distance of
            // exactly 1.
            var tributaryStreamPath = GetTributaryStreamPath(tributary);
            int lastIndex = tributaryStreamPath.Count - 1;

            for (int i = 0; i < tributaryStreamPath.Count; i++)
            {
                // Skip last chunk if exceptPrevious
                if (exceptPrevious && i == lastIndex)
                {
                    // Skipping the last index exempts the chunk the path is extending from.
                    continue;
                }

                TCoordinate streamSectionCoord = GetStreamSectionCoordinate(tributaryStreamPath[i]);
                int deltaX = Math.Abs(chunk.X - streamSectionCoord.X);
                int deltaZ = Math.Abs(chunk.Z - streamSectionCoord.Z);

                // Check if adjacent (Manhattan distance == 1)
                if ((deltaX == 1 && deltaZ == 0) || (deltaX == 0 && deltaZ == 1))
                {
                    return true; // Adjacent to own stream chunk
                }
            }

            return false;
        }

        protected abstract TCoordinate GetStreamSectionCoordinate(TStreamSection section);

        protected virtual bool IsAdjacentToDrain(TCoordinate chunk)
        {
            TCoordinate[] neighbors =
            {
                (TCoordinate)chunk.East(), (TCoordinate)chunk.West(), (TCoordinate)chunk.South(), (TCoordinate)chunk.North()
            };

            // Neighbors are looked up at the slope-sample stage; neighbors that cannot be loaded
            // count as not drains.
            foreach (TCoordinate neighborCoord in neighbors)
            {
                (FindOrGenerateChunkResult result, TChunk neighborChunk) = FindOrGenerateChunk(
                        watershedGeneration, GetSlopeSampleStage(), neighborCoord, null
                    );

                if (result is not FindOrGenerateChunkResult.Found and not FindOrGenerateChunkResult.Generated) continue;

                if (GetChunkType(neighborChunk).IsDrainType())
                {
                    return true; // Adjacent to a drain chunk
                }
            }

            return false;
        }

        /// <summary>
        /// After three failures in a row, the side just tried is recorded and free selection is
        /// switched off, so the next pick alternates to the other side.
        /// </summary>
        protected virtual void HandleTributaryCreationFailure(
            TributaryStreamStageData tributaryData, TributarySide currentSide)
        {
            // Failures accumulate only while no tributary succeeds; a success resets the count in
            // TryCreateTributary.
            tributaryData.ConsecutiveFailures += 1;

            // If we've failed many times, flip the side to attempt next
            if (tributaryData.ConsecutiveFailures >= 3)
            {
                // Recording the side that just failed as last used makes DetermineTributarySide
                // choose the other side next. Example: after a Right tributary, Left is tried; if
                // Left fails three times in a row, Left is stored and the fourth attempt tries
                // Right. An Unspecified side changes nothing but still resets the count.
                if (currentSide == TributarySide.Left)
                {
                    tributaryData.LastUsedSideInt = ConvertSideToInt(TributarySide.Left);
                }
                else if (currentSide == TributarySide.Right)
                {
                    tributaryData.LastUsedSideInt = ConvertSideToInt(TributarySide.Right);
                }

                tributaryData.UseFreeSideSelection = false;
                tributaryData.ConsecutiveFailures = 0; // reset
            }
        }

        protected virtual void MarkChunksAsAdjacentToTributary(TTributaryStream tributary, HashSet<TCoordinate> chunksAdjacentToTributaries)
        {
            // The neighborhood comes from the abstract GetAdjacentChunks; this method only merges
            // it into the per-stream set.
            HashSet<TCoordinate> adjacentChunks = GetAdjacentChunks(tributary);

            foreach (TCoordinate chunkCoord in adjacentChunks)
            {
                chunksAdjacentToTributaries.Add(chunkCoord);
            }
        }

        protected abstract HashSet<TCoordinate> GetAdjacentChunks(TTributaryStream tributary);

        protected virtual void SetStreamInfluenceForTributary(TTributaryStream tributary, TStreamSystem stream)
        {
            // Get all chunks that are part of tributary path
            HashSet<TCoordinate> tributaryPathCoordinates = new();
            // Path coordinates are collected into a set so that repeated sections are expanded
            // only once.
            foreach (var coord in GetTributaryStreamPath(tributary).Select(GetStreamSectionCoordinate))
            {
                tributaryPathCoordinates.Add(coord);
            }

            // Influence covers a square around every path chunk, not a circle; see
            // GetChunkCoordinatesInRadiusOfStream.
            HashSet<TCoordinate> influencedChunkCoordinatesAroundStream =
                        GetChunkCoordinatesInRadiusOfStream(WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_RADIUS,
                                                            tributaryPathCoordinates);

            // Influence is recorded under the main stream's drain, not the tributary's, so
            // IsNearOtherMainStream treats the tributary's surroundings as part of this stream.
            TCoordinate drainCoordinate = GetDrainCoordinate(stream);

            // Set influence for all chunks within the influence radius of the stream path
            foreach (TCoordinate influencedChunkCoordinate in influencedChunkCoordinatesAroundStream)
            {
                (FindOrGenerateChunkResult result, TChunk influencedChunk) = FindOrGenerateChunk(
                                watershedGeneration, GetSlopeSampleStage(), influencedChunkCoordinate, null
                            );

                // Coordinates whose chunk cannot be loaded at the slope-sample stage get no
                // influence; the bool returned by AddStreamInfluence is not used.
                if (result is not FindOrGenerateChunkResult.Found and not FindOrGenerateChunkResult.Generated) continue;

                AddStreamInfluence((influencedChunkCoordinate.X, influencedChunkCoordinate.Z), drainCoordinate);
            }
        }

        protected virtual HashSet<TCoordinate> GetChunkCoordinatesInRadiusOfStream(
            int checkDistance, HashSet<TCoordinate> streamChunkCoordinates)
        {
            HashSet<TCoordinate> chunkCoordinatesInDistance = new();

            // Worked example: with checkDistance 1, each stream chunk adds a 3 by 3 block, so a
            // single chunk at (0,0) yields the 9 coordinates from (-1,-1) to (1,1). Two
            // neighboring chunks at (0,0) and (1,0) share 6 of these, and the set keeps 12.
            foreach (TCoordinate streamChunkCoordinate in streamChunkCoordinates)
            {
                // Added separately so that the stream chunk is still included when checkDistance
                // is negative and both loops run zero times.
                chunkCoordinatesInDistance.Add(streamChunkCoordinate); // Include the stream chunk itself

                for (int offsetFromStreamCoordinate = -checkDistance;
                         offsetFromStreamCoordinate <= checkDistance;
                         offsetFromStreamCoordinate++)
                {
                    for (int offset = -checkDistance; offset <= checkDistance; offset++)
                    {
                        TCoordinate coordinateInRange =
                                    ChunkCoordinateFactory<TCoordinate>.Create(
                                            streamChunkCoordinate.X + offsetFromStreamCoordinate,
                                            streamChunkCoordinate.Z + offset
                                        );

                        chunkCoordinatesInDistance.Add(coordinateInRange);
                    }
                }
            }

            return chunkCoordinatesInDistance;
        }

        protected abstract bool IsValidStream(TStreamSystem stream);

        /// <summary>
        /// Receives the neighbor, the chunk being extended from, and the direction angle from
        /// GetValidInflowNeighborsForTributary, and decides whether that neighbor counts as an
        /// inflow.
        /// </summary>
        protected abstract bool IsValidInflowChunk(TChunk neighborChunk, TChunk currentChunk, int angleTowardsCurrentChunk);
    }
}
