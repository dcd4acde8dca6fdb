/*
 * Drives the small main-stream validation stage through the work queue, one work unit at a time
 * per small chunk. The first validation unit runs the stage and throws if it fails. Later units
 * rerun it, except that they return at once once the chunk's completed stage group has reached
 * validation. Whenever the stage is already complete, the chunk is moved forward to the unit just
 * before small tributary generation. The dependency methods tell the scheduler what must finish
 * first: neighbours' preceding units, and, for the first validation unit, the enclosing large
 * chunk's final validation restart plus the neighbours picked out by the apron offsets.
 */
using System.Collections.Generic;
using System;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages.Small;

public class SmallMainStreamValidationExecutor : IWorkUnitExecutor
{
    /// <summary>
    /// A single stage instance, kept in a field and reused by every call to `Execute` on this
    /// executor.
    /// </summary>
    private readonly SmallMainStreamValidationStage stage = new();

    public void Execute(
        WatershedChunk chunk,
        int workUnit,
        IWorkCoordinatorContext coordinator)
    {
        SmallWatershedChunk smallChunk = (SmallWatershedChunk)chunk;
        SmallChunkMapCoordinate chunkCoord = smallChunk.Coordinate;

        WatershedGeneration watershedGeneration = coordinator.GetWatershedGeneration();

        // An offset of 0 marks the first validation pass. Higher offsets are later units in the
        // validation range, covering the restarts.
        int validationOffset = workUnit - WorkUnitDefinitions.SMALL_MAIN_STREAM_VALIDATION_BASE;

        if (validationOffset == 0)
        {
            TryCompleteStageResult result = stage.TryCompleteStage(chunkCoord, watershedGeneration);

            if (result == TryCompleteStageResult.AlreadyComplete)
            {
                // Moves the chunk past its remaining validation units so the next unit it reaches
                // is small tributary generation. The `workUnit < targetWorkUnit` guard keeps the
                // jump forward-only.
                int targetWorkUnit = WorkUnitDefinitions.SMALL_TRIBUTARY_STREAM - 1;
                if (workUnit < targetWorkUnit)
                    chunk.SkipToWorkUnit(targetWorkUnit, watershedGeneration.chunkStorage);
            }
            else if (result == TryCompleteStageResult.Failed)
                throw new InvalidOperationException(
                    $"SmallMainStreamValidation failed for chunk at {chunkCoord.X}, {chunkCoord.Z}");
        }
        else
        {
            // A chunk that has already finished validation skips straight ahead without running
            // the stage again. On these later units a `Failed` result is not turned into an
            // exception.
            if (smallChunk.LastCompletedStageGroup >= GenerationStage.SmallMainStreamValidation)
            {
                int targetWorkUnit = WorkUnitDefinitions.SMALL_TRIBUTARY_STREAM - 1;
                if (workUnit < targetWorkUnit)
                    chunk.SkipToWorkUnit(targetWorkUnit, watershedGeneration.chunkStorage);
                return;
            }

            TryCompleteStageResult result = stage.TryCompleteStage(chunkCoord, watershedGeneration);

            if (result == TryCompleteStageResult.AlreadyComplete)
            {
                int targetWorkUnit = WorkUnitDefinitions.SMALL_TRIBUTARY_STREAM - 1;
                if (workUnit < targetWorkUnit)
                    chunk.SkipToWorkUnit(targetWorkUnit, watershedGeneration.chunkStorage);
            }
        }
    }

    /// <summary>
    /// The first validation unit waits for neighbours to finish their last pathing iteration, for
    /// example `SMALL_MAIN_STREAM_PATH_BASE + 3` when `PathingIterations` is 4. Every other unit
    /// waits for the neighbour's previous unit.
    /// </summary>
    public int GetRequiredNeighborWorkUnit(int targetWorkUnit)
    {
        if (targetWorkUnit
            == WorkUnitDefinitions.SMALL_MAIN_STREAM_VALIDATION_BASE)
        {
            return WorkUnitDefinitions.SMALL_MAIN_STREAM_PATH_BASE
                + WorkUnitDefinitions.PathingIterations - 1;
        }

        return targetWorkUnit - 1;
    }

    public IEnumerable<ExtendedDependency> GetExtendedDependencies(
        int chunkX,
        int chunkZ,
        int targetWorkUnit)
    {
        // Only the first validation unit has extended dependencies. Every other unit yields
        // nothing.
        if (targetWorkUnit
            != WorkUnitDefinitions.SMALL_MAIN_STREAM_VALIDATION_BASE)
            yield break;

        // Halving maps a small chunk to the large chunk containing it, for example small (7, 5)
        // maps to large (3, 2).
        int largeChunkX = chunkX / 2;
        int largeChunkZ = chunkZ / 2;

        // The enclosing large chunk must reach its last validation restart unit before small
        // validation begins.
        int largePathingUnit =
            WorkUnitDefinitions.LARGE_MAIN_STREAM_VALIDATION_BASE
            + WorkUnitDefinitions.ValidationRestarts - 1;

        yield return new ExtendedDependency(
            largeChunkX, largeChunkZ, largePathingUnit);

        int lastPathingUnit =
            WorkUnitDefinitions.SMALL_MAIN_STREAM_PATH_BASE
            + WorkUnitDefinitions.PathingIterations - 1;

        // A null mask means every apron offset is required. That happens when the apron is
        // disabled, when no mod instance or storage exists, or when no mask is cached.
        byte[]? apronMask;
        if (WatershedsMod.DISABLE_BARRIER_APRON)
            apronMask = null;
        else
        {
            WatershedGeneration? wg = WatershedsMod.Instance?.watershedGeneration;
            apronMask = wg?.chunkStorage?.GetCachedReachableApron((chunkX, chunkZ), ChunkScale.Small);
        }

        for (int i = 0; i < Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.ValidationApronGeometry.Offsets.Length; i++)
        {
            // With a mask present, offset `i` is required only when its bit is set.
            if (apronMask != null
                && !Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.ValidationApronGeometry.GetBit(apronMask, i))
                continue;
            (sbyte dx, sbyte dz) = Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.ValidationApronGeometry.Offsets[i];
            yield return new ExtendedDependency(
                chunkX + dx, chunkZ + dz, lastPathingUnit);
        }
    }
}
