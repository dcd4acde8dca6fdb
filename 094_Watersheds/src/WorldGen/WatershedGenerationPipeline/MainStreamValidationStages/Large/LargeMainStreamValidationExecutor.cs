        using System.Numerics;
        using System.Collections.Generic;
        using Watersheds.WorldGen.Coordinates;
        using Watersheds.WorldGen.WatershedChunks;
        using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

        namespace Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages.Large;

        /// <summary>
        /// Executor for LargeMainStreamValidation stage.
        /// Wraps the stage class and handles execution and dependencies.
        /// Implements work-chunk pattern: validates one pathing iteration per call.
        /// </summary>
        public class LargeMainStreamValidationExecutor : IWorkUnitExecutor
        {
            private readonly LargeMainStreamValidationStage stage =
                new();

            /// <summary>
            /// Runs one validation work unit for a large chunk; the work unit number minus the
            /// validation base gives the iteration.
            /// </summary>
            public void Execute(
                WatershedChunk chunk,
                int workUnit,
                IWorkCoordinatorContext coordinator)
            {
                // Direct cast: the scheduler must only send LargeWatershedChunk here, or this
                // throws InvalidCastException.
                LargeWatershedChunk largeChunk = (LargeWatershedChunk)chunk;
                LargeChunkMapCoordinate coordinate = largeChunk.Coordinate;

                WatershedGeneration watershedGeneration =
                    coordinator.GetWatershedGeneration();

                int iteration = workUnit -
                    WorkUnitDefinitions.LARGE_MAIN_STREAM_VALIDATION_BASE;

                // On iteration 0, full validation (detect missing validation / new chunk)
                // On subsequent iterations, resume validation (stage already complete)
                if (iteration == 0)
                {
                    TryCompleteStageResult result = stage.TryCompleteStage(
                        coordinate,
                        watershedGeneration
                    );
                    // Skipped means this chunk needs no more validation, so it jumps to one unit
                    // before the tributary stage; the check on workUnit stops it from ever moving
                    // back.
                    if (result == TryCompleteStageResult.Skipped)
                    {
                        // Stage was already complete, skip to tribs
                        int tribsWorkUnit = 
                            WorkUnitDefinitions.LARGE_TRIBUTARY_STREAM - 1;
                        if (workUnit < tribsWorkUnit)
                        {
                            chunk.SkipToWorkUnit(
                                tribsWorkUnit,
                                watershedGeneration.chunkStorage
                            );
                        }

                        return;
                    }

                    if (result == TryCompleteStageResult.Failed)
                    {
                        // Any Failed result stops the work unit with an exception; OutOfBounds and
                        // Completed just return.
                        throw new System.InvalidOperationException(
                            $"LargeMainStreamValidation failed for chunk at {coordinate.X}, {coordinate.Z}"
                        );
                    }
                }
                else
                {
                    // A chunk whose last completed stage group is 6 or more is already past
                    // validation, so later iterations skip ahead without running the stage again.
                    if ((int)largeChunk.LastCompletedStageGroup >= 6)
                    {
                        int tribsWorkUnit = 
                            WorkUnitDefinitions.LARGE_TRIBUTARY_STREAM - 1;

                        if (workUnit < tribsWorkUnit)
                        {
                            chunk.SkipToWorkUnit(
                                tribsWorkUnit,
                                watershedGeneration.chunkStorage
                            );
                        }
                        return;
                    }
                    TryCompleteStageResult result = 
                        stage.TryCompleteStage(coordinate, watershedGeneration);
                    if (result == TryCompleteStageResult.Skipped)
                    {
                        int tribsWorkUnit = 
                            WorkUnitDefinitions.LARGE_TRIBUTARY_STREAM - 1;

                        if (workUnit < tribsWorkUnit)
                        {
                            chunk.SkipToWorkUnit(
                                tribsWorkUnit,
                                watershedGeneration.chunkStorage
                            );
                        }
                    }
                    // NOTE: Do not set HasValidatedMainStream = true here.
                    // The stage handles chunk iteration internally and marks validationComplete=true on stream systems.
                    // Setting HasValidatedMainStream = true here blocks subsequent iterations because CompleteStageGroup
                    // rejects chunks that are already in GroupCompleted state.
                }
            }

            /// <summary>
            /// Example: with PathingIterations = 4 the first validation unit waits on
            /// LARGE_MAIN_STREAM_PATH_BASE + 3, the last pathing unit.
            /// </summary>
            public int GetRequiredNeighborWorkUnit(int targetWorkUnit)
            {
                // Validation depends on completed pathing of this streamSystem.
                // - First iteration: needs the last pathing iteration to complete.
                // - Later iterations: needs the previous validation iteration to complete,
                //   since each step validates based on the just-completed step.
                if (targetWorkUnit == WorkUnitDefinitions.LARGE_MAIN_STREAM_VALIDATION_BASE)
                {
                    return WorkUnitDefinitions.LARGE_MAIN_STREAM_PATH_BASE +
                        WorkUnitDefinitions.PathingIterations - 1;
                }

                return targetWorkUnit - 1;
            }

            /// <summary>
            /// Only the first validation unit waits on the neighbours; later units are ordered by
            /// GetRequiredNeighborWorkUnit alone.
            /// </summary>
            public IEnumerable<ExtendedDependency> GetExtendedDependencies(
                int chunkX,
                int chunkZ,
                int targetWorkUnit)
            {
                if (targetWorkUnit !=
                    WorkUnitDefinitions.LARGE_MAIN_STREAM_VALIDATION_BASE)
                {
                    yield break;
                }


                int lastPathingUnit = WorkUnitDefinitions.
                    LARGE_MAIN_STREAM_PATH_BASE +
                    WorkUnitDefinitions.PathingIterations - 1;

                // A null mask, from the apron switch or from a missing instance, storage or cache,
                // means every apron offset becomes a dependency.
                byte[]? apronMask = WatershedsMod.DISABLE_BARRIER_APRON
                    ? null
                    : WatershedsMod.Instance?.watershedGeneration
                        ?.chunkStorage?.GetCachedReachableApron(
                            (chunkX, chunkZ), ChunkScale.Large);

                var offsets = ValidationApronGeometry.Offsets;
                for (var i = 0; i < offsets.Length; i++)
                {
                    // Offsets whose bit is clear in the mask are treated as unreachable and add no
                    // dependency.
                    if (apronMask != null && !ValidationApronGeometry.GetBit(apronMask, i))
                    {
                        continue;
                    }
                    yield return new ExtendedDependency(
                        chunkX + offsets[i].Item1,
                        chunkZ + offsets[i].Item2,
                        lastPathingUnit);
                }
            }
        }
