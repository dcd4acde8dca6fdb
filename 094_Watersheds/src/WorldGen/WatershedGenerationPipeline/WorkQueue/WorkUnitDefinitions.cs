using Newtonsoft.Json;
using Watersheds.Config;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

/// <summary>
///     Defines the complete hierarchical work unit structure for watershed generation.
///     Work units form one continuous sequence: the large stages first, followed
///     immediately by the small stages.
/// </summary>
public static class WorkUnitDefinitions
{
    // ========== STEP BOUNDS, ITERATIONS PER STEP, AND TOTAL ITERATIONS ==========
    public static readonly int FlowIterations;
    public static readonly int PathingIterations;
    public static readonly int ValidationRestarts;

    public static readonly int DrainSearchRadius;
    public static readonly int FinalPrepRadius;

    /// <summary>
    ///     Radius (in chunks) of the dependency footprint of a MainStreamValidation work item:
    ///     the maximum stream length plus the buffer kept between streams.
    /// </summary>
    public static readonly int ValidationDependencyRadius;

    public static readonly int SMALL_SLOPE_SAMPLE;
    public static readonly int LARGE_SLOPE_SAMPLE;

    public static readonly int LARGE_DRAIN_PRESSURE;

    public static readonly int LARGE_WATER_FLOW_BASE;
    public static readonly int LARGE_MAIN_STREAM_PATH_BASE;
    public static readonly int LARGE_MAIN_STREAM_VALIDATION_BASE;
    public static readonly int LARGE_TRIBUTARY_STREAM;

    public static readonly int LARGE_FINAL_PREPARATION;

    public static readonly int SMALL_DRAIN_PRESSURE;

    public static readonly int SMALL_WATER_FLOW_BASE;
    public static readonly int SMALL_MAIN_STREAM_PATH_BASE;
    public static readonly int SMALL_MAIN_STREAM_VALIDATION_BASE;
    public static readonly int SMALL_TRIBUTARY_STREAM;
    public static readonly int SMALL_FINAL_PREPARATION;
    public static readonly int TOTAL_WORK_UNITS_COUNT;

    static WorkUnitDefinitions()
    {
        // Initialize all work unit ranges based on current configuration.
        FlowIterations = WatershedsConfigAccess.FLOW_STAGE_ITERATIONS_PER_CHUNK;
        PathingIterations = WatershedsConfigAccess.MAX_STREAM_LENGTH;
        ValidationRestarts = WatershedsConfigAccess.STREAM_CONFLICT_CHAIN_DEPTH;

        DrainSearchRadius = WatershedsConfigAccess.PRESSURE_TOWARDS_DRAIN_RADIUS_IN_CHUNKS;
        // The radius covers both the buffer between streams and the terrain influence radius.
        FinalPrepRadius = WatershedsConfigAccess.STREAM_GENERATION_BUFFER_BETWEEN_STREAMS +
                          WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_RADIUS;

        // The validation delay is the resolved stream's earliest possible conflict: a cell
        // with no unresolved stream flow within more than this radius cannot be touched by
        // any not-yet-resolved stream's pathing or carving, so its dependents may proceed.
        ValidationDependencyRadius =
            WatershedsConfigAccess.MAX_STREAM_LENGTH + WatershedsConfigAccess.STREAM_GENERATION_BUFFER_BETWEEN_STREAMS;

        LARGE_SLOPE_SAMPLE = 0;

        LARGE_DRAIN_PRESSURE = 1;

        LARGE_WATER_FLOW_BASE = 2;
        // Each iterated stage takes a contiguous block of units. Example with 4 flow, 10 pathing
        // and 2 restarts: flow 2..5, path 6..15, validation 16..17, tributary 18, final 19.
        LARGE_MAIN_STREAM_PATH_BASE = LARGE_WATER_FLOW_BASE + FlowIterations;
        LARGE_MAIN_STREAM_VALIDATION_BASE = LARGE_MAIN_STREAM_PATH_BASE + PathingIterations;
        LARGE_TRIBUTARY_STREAM = LARGE_MAIN_STREAM_VALIDATION_BASE + ValidationRestarts;

        LARGE_FINAL_PREPARATION = LARGE_TRIBUTARY_STREAM + 1;

        // Small stage sequence (starts immediately after large stage).
        SMALL_SLOPE_SAMPLE = LARGE_FINAL_PREPARATION + 1;

        SMALL_DRAIN_PRESSURE = SMALL_SLOPE_SAMPLE + 1;

        SMALL_WATER_FLOW_BASE = SMALL_DRAIN_PRESSURE + 1;
        SMALL_MAIN_STREAM_PATH_BASE = SMALL_WATER_FLOW_BASE + FlowIterations;
        SMALL_MAIN_STREAM_VALIDATION_BASE = SMALL_MAIN_STREAM_PATH_BASE + PathingIterations;
        SMALL_TRIBUTARY_STREAM = SMALL_MAIN_STREAM_VALIDATION_BASE + ValidationRestarts;

        SMALL_FINAL_PREPARATION = SMALL_TRIBUTARY_STREAM + 1;

        TOTAL_WORK_UNITS_COUNT = SMALL_FINAL_PREPARATION + 1; // 0 to SmallFinalPrep inclusive
    }


    /// <summary>
    ///     Gets the work unit for a specific water flow iteration in large stage.
    /// </summary>
    public static int GetLargeFlowWorkUnit(int iteration)
    {
        // Iteration must lie in [0, FlowIterations); the same bound rule applies to every getter
        // below.
        ValidateIteration(iteration, FlowIterations, "Large flow");
        return LARGE_WATER_FLOW_BASE + iteration;
    }

    /// <summary>
    ///     Gets the work unit for a specific water flow iteration in small stage.
    /// </summary>
    public static int GetSmallFlowWorkUnit(int iteration)
    {
        ValidateIteration(iteration, FlowIterations, "Small flow");
        return SMALL_WATER_FLOW_BASE + iteration;
    }

    /// <summary>
    ///     Gets the work unit for a specific pathing iteration in large stage.
    /// </summary>
    public static int GetLargePathingWorkUnit(int iteration)
    {
        ValidateIteration(iteration, PathingIterations, "Large pathing");
        return LARGE_MAIN_STREAM_PATH_BASE + iteration;
    }

    /// <summary>
    ///     Gets the work unit for a specific pathing iteration in small stage.
    /// </summary>
    public static int GetSmallPathingWorkUnit(int iteration)
    {
        ValidateIteration(iteration, PathingIterations, "Small pathing");
        return SMALL_MAIN_STREAM_PATH_BASE + iteration;
    }

    /// <summary>
    ///     Gets the work unit for a specific validation restart in large stage.
    /// </summary>
    public static int GetLargeValidationWorkUnit(int restartIndex)
    {
        ValidateIteration(restartIndex, ValidationRestarts, "Large validation");
        return LARGE_MAIN_STREAM_VALIDATION_BASE + restartIndex;
    }

    /// <summary>
    ///     Gets the work unit for a specific validation restart in small stage.
    /// </summary>
    public static int GetSmallValidationWorkUnit(int restartIndex)
    {
        ValidateIteration(restartIndex, ValidationRestarts, "Small validation");
        return SMALL_MAIN_STREAM_VALIDATION_BASE + restartIndex;
    }

    /// <summary>
    ///     Validates that an iteration count is within bounds.
    /// </summary>
    private static void ValidateIteration(int iteration, int max, string stageName)
    {
        if (iteration < 0 || iteration >= max)
        {
            throw new ArgumentOutOfRangeException(nameof(iteration),
                $"{stageName} iteration {iteration} out of range [0, {max})");
        }
    }

    /// <summary>
    ///     Determines if a work unit belongs to the large stage.
    /// </summary>
    public static bool IsLargeScaleWorkUnit(int workUnit)
    {
        return workUnit >= LARGE_SLOPE_SAMPLE && workUnit <= LARGE_FINAL_PREPARATION;
    }

    /// <summary>
    ///     Determines if a work unit belongs to the small stage.
    /// </summary>
    public static bool IsSmallScaleWorkUnit(int workUnit)
    {
        return workUnit >= SMALL_SLOPE_SAMPLE && workUnit <= SMALL_FINAL_PREPARATION;
    }

    /// <summary>
    ///     Checks if a work unit value is valid.
    /// </summary>
    public static bool IsValidWorkUnit(int workUnit)
    {
        return workUnit >= 0 && workUnit < TOTAL_WORK_UNITS_COUNT;
    }

    /// <summary>
    ///     True if the work unit belongs to a prunable upper pipeline stage: Large PATH
    ///     through Large FINAL, or Small PATH through Small FINAL.
    /// </summary>
    public static bool IsPrunableUpperWorkUnit(int workUnit)
    {
        // Drain and flow units of either scale are never prunable.
        return (workUnit >= LARGE_MAIN_STREAM_PATH_BASE && workUnit <= LARGE_FINAL_PREPARATION) ||
               (workUnit >= SMALL_MAIN_STREAM_PATH_BASE && workUnit <= SMALL_FINAL_PREPARATION);
    }

    /// <summary>
    ///     The gating floor for chunk admission: the lowest work unit a stage admits before
    ///     the pipeline window opens. Large-scale admission gates at Large SAMPLE. Small-
    ///     scale admission gates at the last Small WATER_FLOW iteration when groundwater is
    ///     enabled, and at Small SAMPLE otherwise.
    /// </summary>
    public static int GateFloor(bool isLargeScale)
    {
        if (isLargeScale)
        {
            return LARGE_SLOPE_SAMPLE;
        }

        // With groundwater enabled, small admission is gated at the last small flow iteration
        // rather than at small slope sampling.
        return WatershedsConfigAccess.GROUNDWATER_ENABLED
            ? SMALL_WATER_FLOW_BASE + FlowIterations - 1
            : SMALL_SLOPE_SAMPLE;
    }

    /// <summary>
    ///     Checks if a transition between work units is valid.
    ///     Work units form a continuous forward sequence.
    /// </summary>
    public static bool IsValidTransition(int fromWorkUnit, int toWorkUnit)
    {
        // Only single steps forward are valid, so any skip or backward move is rejected before the
        // special case below.
        if (toWorkUnit != fromWorkUnit + 1)
        {
            return false;
        }

        // With single steps this pair never matches, since SMALL_DRAIN_PRESSURE is two units past
        // LARGE_FINAL_PREPARATION.
        if (fromWorkUnit == LARGE_FINAL_PREPARATION && toWorkUnit == SMALL_DRAIN_PRESSURE)
        {
            return true;
        }

        return IsValidWorkUnit(toWorkUnit);
    }

    /// <summary>
    ///     Gets the stage type for a given work unit.
    /// </summary>
    public static GenerationStage GetStageForWorkUnit(int workUnit)
    {
        // Checks run in ascending order, so each test only has to bound the upper end of its
        // stage.
        if (workUnit < 0)
        {
            return GenerationStage.NotStarted;
        }

        if (workUnit <= LARGE_SLOPE_SAMPLE)
        {
            return GenerationStage.LargeSlopeSample;
        }

        if (workUnit <= LARGE_DRAIN_PRESSURE)
        {
            return GenerationStage.LargeDrainPressure;
        }

        if (workUnit < LARGE_MAIN_STREAM_PATH_BASE)
        {
            return GenerationStage.LargeWaterFlow;
        }

        if (workUnit < LARGE_MAIN_STREAM_VALIDATION_BASE)
        {
            return GenerationStage.LargeMainStreamPathing;
        }

        if (workUnit < LARGE_TRIBUTARY_STREAM)
        {
            return GenerationStage.LargeMainStreamValidation;
        }

        if (workUnit <= LARGE_TRIBUTARY_STREAM)
        {
            return GenerationStage.LargeTributaryStream;
        }

        if (workUnit <= LARGE_FINAL_PREPARATION)
        {
            return GenerationStage.LargeFinalPreparation;
        }

        if (workUnit <= SMALL_SLOPE_SAMPLE)
        {
            return GenerationStage.SmallSlopeSample;
        }

        if (workUnit <= SMALL_DRAIN_PRESSURE)
        {
            return GenerationStage.SmallDrainPressure;
        }

        if (workUnit < SMALL_MAIN_STREAM_PATH_BASE)
        {
            return GenerationStage.SmallWaterFlow;
        }

        if (workUnit < SMALL_MAIN_STREAM_VALIDATION_BASE)
        {
            return GenerationStage.SmallMainStreamPathing;
        }

        if (workUnit < SMALL_TRIBUTARY_STREAM)
        {
            return GenerationStage.SmallMainStreamValidation;
        }

        if (workUnit <= SMALL_TRIBUTARY_STREAM)
        {
            return GenerationStage.SmallTributaryStream;
        }

        // Everything past the Small tributary stage maps to SmallFinalPreparation.
        return GenerationStage.SmallFinalPreparation;
    }

    /// <summary>
    ///     Gets the first work unit for a stage type.
    /// </summary>
    public static int GetFirstWorkUnitForStage(GenerationStage stage)
    {
        return stage switch
        {
            GenerationStage.NotStarted => -1,

            GenerationStage.SmallSlopeSample => SMALL_SLOPE_SAMPLE,
            GenerationStage.LargeSlopeSample => LARGE_SLOPE_SAMPLE,
            GenerationStage.LargeDrainPressure => LARGE_DRAIN_PRESSURE,
            GenerationStage.LargeWaterFlow => LARGE_WATER_FLOW_BASE,
            GenerationStage.LargeMainStreamPathing => LARGE_MAIN_STREAM_PATH_BASE,
            GenerationStage.LargeMainStreamValidation => LARGE_MAIN_STREAM_VALIDATION_BASE,
            GenerationStage.LargeTributaryStream => LARGE_TRIBUTARY_STREAM,
            GenerationStage.LargeFinalPreparation => LARGE_FINAL_PREPARATION,

            GenerationStage.SmallDrainPressure => SMALL_DRAIN_PRESSURE,
            GenerationStage.SmallWaterFlow => SMALL_WATER_FLOW_BASE,
            GenerationStage.SmallMainStreamPathing => SMALL_MAIN_STREAM_PATH_BASE,
            GenerationStage.SmallMainStreamValidation => SMALL_MAIN_STREAM_VALIDATION_BASE,
            GenerationStage.SmallTributaryStream => SMALL_TRIBUTARY_STREAM,
            GenerationStage.SmallFinalPreparation => SMALL_FINAL_PREPARATION,

            _ => -1
        };
    }

    /// <summary>
    ///     Gets the last work unit for a stage type.
    /// </summary>
    public static int GetLastWorkUnitForStage(GenerationStage stage)
    {
        // For single-unit stages the first and last units are equal; iterated stages end at base +
        // count - 1.
        return stage switch
        {
            GenerationStage.NotStarted => -1,

            GenerationStage.SmallSlopeSample => SMALL_SLOPE_SAMPLE,
            GenerationStage.LargeSlopeSample => LARGE_SLOPE_SAMPLE,
            GenerationStage.LargeDrainPressure => LARGE_DRAIN_PRESSURE,
            GenerationStage.LargeWaterFlow => LARGE_WATER_FLOW_BASE + FlowIterations - 1,
            GenerationStage.LargeMainStreamPathing => LARGE_MAIN_STREAM_PATH_BASE + PathingIterations - 1,
            GenerationStage.LargeMainStreamValidation => LARGE_MAIN_STREAM_VALIDATION_BASE + ValidationRestarts - 1,
            GenerationStage.LargeTributaryStream => LARGE_TRIBUTARY_STREAM,
            GenerationStage.LargeFinalPreparation => LARGE_FINAL_PREPARATION,

            GenerationStage.SmallDrainPressure => SMALL_DRAIN_PRESSURE,
            GenerationStage.SmallWaterFlow => SMALL_WATER_FLOW_BASE + FlowIterations - 1,
            GenerationStage.SmallMainStreamPathing => SMALL_MAIN_STREAM_PATH_BASE + PathingIterations - 1,
            GenerationStage.SmallMainStreamValidation => SMALL_MAIN_STREAM_VALIDATION_BASE + ValidationRestarts - 1,
            GenerationStage.SmallTributaryStream => SMALL_TRIBUTARY_STREAM,
            GenerationStage.SmallFinalPreparation => SMALL_FINAL_PREPARATION,

            _ => -1
        };
    }

    /// <summary>
    ///     Parses a work unit value and extracts stage-specific information.
    /// </summary>
    public static (WorkUnitStageType type, int iteration) ParseWorkUnit(int workUnit)
    {
        // Check large stage units.
        if (workUnit == LARGE_SLOPE_SAMPLE)
        {
            return (WorkUnitStageType.LargeSlopeSample, 0);
        }

        if (workUnit == LARGE_DRAIN_PRESSURE)
        {
            return (WorkUnitStageType.LargeDrainPressure, 0);
        }

        if (workUnit >= LARGE_WATER_FLOW_BASE && workUnit < LARGE_MAIN_STREAM_PATH_BASE)
        {
            // The returned iteration is zero-based within the stage, the inverse of the
            // Get...WorkUnit helpers.
            return (WorkUnitStageType.LargeWaterFlow, workUnit - LARGE_WATER_FLOW_BASE);
        }

        if (workUnit >= LARGE_MAIN_STREAM_PATH_BASE && workUnit < LARGE_MAIN_STREAM_VALIDATION_BASE)
        {
            return (WorkUnitStageType.LargeMainStreamPathing, workUnit - LARGE_MAIN_STREAM_PATH_BASE);
        }

        if (workUnit >= LARGE_MAIN_STREAM_VALIDATION_BASE && workUnit < LARGE_TRIBUTARY_STREAM)
        {
            return (WorkUnitStageType.LargeMainStreamValidation, workUnit - LARGE_MAIN_STREAM_VALIDATION_BASE);
        }

        if (workUnit == LARGE_TRIBUTARY_STREAM)
        {
            return (WorkUnitStageType.LargeTributaryStream, 0);
        }

        if (workUnit == LARGE_FINAL_PREPARATION)
        {
            return (WorkUnitStageType.LargeFinalPreparation, 0);
        }

        // Check small stage units.
        if (workUnit == SMALL_SLOPE_SAMPLE)
        {
            return (WorkUnitStageType.SmallSlopeSample, 0);
        }

        if (workUnit == SMALL_DRAIN_PRESSURE)
        {
            return (WorkUnitStageType.SmallDrainPressure, 0);
        }

        if (workUnit >= SMALL_WATER_FLOW_BASE && workUnit < SMALL_MAIN_STREAM_PATH_BASE)
        {
            return (WorkUnitStageType.SmallWaterFlow, workUnit - SMALL_WATER_FLOW_BASE);
        }

        if (workUnit >= SMALL_MAIN_STREAM_PATH_BASE && workUnit < SMALL_MAIN_STREAM_VALIDATION_BASE)
        {
            return (WorkUnitStageType.SmallMainStreamPathing, workUnit - SMALL_MAIN_STREAM_PATH_BASE);
        }

        if (workUnit >= SMALL_MAIN_STREAM_VALIDATION_BASE && workUnit < SMALL_TRIBUTARY_STREAM)
        {
            return (WorkUnitStageType.SmallMainStreamValidation, workUnit - SMALL_MAIN_STREAM_VALIDATION_BASE);
        }

        if (workUnit == SMALL_TRIBUTARY_STREAM)
        {
            return (WorkUnitStageType.SmallTributaryStream, 0);
        }

        if (workUnit == SMALL_FINAL_PREPARATION)
        {
            return (WorkUnitStageType.SmallFinalPreparation, 0);
        }

        // Out of range.
        return (WorkUnitStageType.Invalid, -1);
    }
}
