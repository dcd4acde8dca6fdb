/*
 * Builds one executor per stage type at construction and then hands out the matching executor for
 * a work unit number. The constructor sizes an array by the number of WorkUnitStageType values and
 * fills each slot by casting the stage type to an index. The enum values must therefore stay below
 * that count, or the assignment runs past the array. GetExecutor decodes a work unit into its
 * stage type with WorkUnitDefinitions.ParseWorkUnit and looks that type up in the array. A single
 * executor instance is shared by every work unit of its stage.
 */
using System;
using System.Runtime.CompilerServices;
using Vintagestory.API.Server;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedGenerationPipeline.DrainPressureStages;
using Watersheds.WorldGen.WatershedGenerationPipeline.DrainPressureStages.Large;
using Watersheds.WorldGen.WatershedGenerationPipeline.DrainPressureStages.Small;
using Watersheds.WorldGen.WatershedGenerationPipeline.FinalPreparationStages.Large;
using Watersheds.WorldGen.WatershedGenerationPipeline.FinalPreparationStages.Small;
using Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages.Large;
using Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages.Small;
using Watersheds.WorldGen.WatershedGenerationPipeline.PathingStages.Large;
using Watersheds.WorldGen.WatershedGenerationPipeline.PathingStages.Small;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Large;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Small;
using Watersheds.WorldGen.WatershedGenerationPipeline.TributaryStages.Large;
using Watersheds.WorldGen.WatershedGenerationPipeline.TributaryStages.Small;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.Large;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.Small;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

/// <summary>
/// Factory for retrieving work unit executors by unit index.
/// </summary>
public class ExecutorFactory
{
    /// <summary>
    /// Indexed by the integer value of WorkUnitStageType; any slot with no executor registered
    /// below stays null.
    /// </summary>
    private readonly IWorkUnitExecutor[] executors;

    public ExecutorFactory(ICoreServerAPI api, int regionSize, GenTerraSampler terrainSampler)
    {
        int stageCount = Enum.GetValues<WorkUnitStageType>().Length;
        executors = new IWorkUnitExecutor[stageCount];

        // The world seed is read once here and passed only to the large slope sampler. The small
        // slope sampler instead gets the server API, the region size and the terrain sampler.
        int seed = api.WorldManager.Seed;
        
        // Register small-scale executors
        executors[(int)WorkUnitStageType.SmallSlopeSample] = new SmallSlopeSampleExecutor(api, regionSize, terrainSampler);
        // These small-scale executors receive nothing at construction, so their per-call input
        // comes through Execute's chunk, work unit and coordinator.
        executors[(int)WorkUnitStageType.SmallDrainPressure] = new SmallDrainPressureExecutor();
        executors[(int)WorkUnitStageType.SmallWaterFlow] = new SmallWaterFlowExecutor();
        executors[(int)WorkUnitStageType.SmallMainStreamPathing] = new SmallMainStreamPathingExecutor();
        executors[(int)WorkUnitStageType.SmallMainStreamValidation] = new SmallMainStreamValidationExecutor();
        executors[(int)WorkUnitStageType.SmallTributaryStream] = new SmallTributaryStreamExecutor();
        executors[(int)WorkUnitStageType.SmallFinalPreparation] = new SmallFinalPreparationExecutor();

        // Register large-scale executors
        executors[(int)WorkUnitStageType.LargeSlopeSample] = new LargeSlopeSampleExecutor(terrainSampler, seed);
        // Each large-scale stage has its own executor class, separate from the small one, and only
        // the large slope sampler takes arguments.
        executors[(int)WorkUnitStageType.LargeDrainPressure] = new LargeDrainPressureExecutor();
        executors[(int)WorkUnitStageType.LargeWaterFlow] = new LargeWaterFlowExecutor();
        executors[(int)WorkUnitStageType.LargeMainStreamPathing] = new LargeMainStreamPathingExecutor();
        executors[(int)WorkUnitStageType.LargeMainStreamValidation] = new LargeMainStreamValidationExecutor();
        executors[(int)WorkUnitStageType.LargeTributaryStream] = new LargeTributaryStreamExecutor();
        executors[(int)WorkUnitStageType.LargeFinalPreparation] = new LargeFinalPreparationExecutor();
    }

    /// <summary>
    /// Fails fast: an Invalid stage throws ArgumentOutOfRangeException, and a stage whose slot was
    /// never filled throws InvalidOperationException, so callers never get null back.
    /// </summary>
    public IWorkUnitExecutor GetExecutor(int workUnit)
    {
        // The second value from ParseWorkUnit is ignored, because the executor depends only on the
        // stage type.
        var (stageType, _) = WorkUnitDefinitions.ParseWorkUnit(workUnit);
        
        if (stageType == WorkUnitStageType.Invalid)
            throw new ArgumentOutOfRangeException(nameof(workUnit), 
                $"Invalid work unit: {workUnit}. Total work units: {WorkUnitDefinitions.TOTAL_WORK_UNITS_COUNT}");
        
        return executors[(int)stageType] ?? throw new InvalidOperationException($"No executor registered for stage type: {stageType}");
    }
}
