/*
 * Captures five generation parameters from the live configuration so they can be serialized with a
 * world, then later compares those stored values against a fresh reading of the configuration.
 * CreateFromCurrentConfig takes the snapshot, and CheckAgainstCurrentConfig builds a new snapshot,
 * compares it field by field, and gathers one readable message per difference into a
 * ConfigValidationResult.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using Watersheds.Config;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

/// <summary>
/// Algorithm config frozen into each world's savegame serialization block.
/// Contains only parameters that require rebuilding state from the beginning if changed.
/// </summary>
[ProtoContract]
public class WorkUnitWorldConfig
{
    /// <summary>
    /// Protobuf identifies members by these field numbers, so changing or reusing a number would
    /// stop previously stored data from reading back into the same properties.
    /// </summary>
    [ProtoMember(1)]
    public int FlowIterations { get; set; }
    [ProtoMember(2)]
    public int PathingIterations { get; set; }
    [ProtoMember(3)]
    public int ValidationRestarts { get; set; }
    [ProtoMember(4)]
    public int DrainSearchRadius { get; set; }
    [ProtoMember(5)]
    public int StreamTerrainInfluenceRadius { get; set; }

    /// <summary>
    /// Reads the static config values at the moment of the call, so two snapshots are equal only if
    /// the configuration did not change between them.
    /// </summary>
    public static WorkUnitWorldConfig CreateFromCurrentConfig()
    {
        return new WorkUnitWorldConfig
        {
            FlowIterations = WatershedsConfigAccess.FLOW_STAGE_ITERATIONS_PER_CHUNK,
            PathingIterations = WatershedsConfigAccess.MAX_STREAM_LENGTH,
            ValidationRestarts = WatershedsConfigAccess.STREAM_CONFLICT_CHAIN_DEPTH,
            DrainSearchRadius = WatershedsConfigAccess.PRESSURE_TOWARDS_DRAIN_RADIUS_IN_CHUNKS,
            StreamTerrainInfluenceRadius = WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_RADIUS,
        };
    }

    /// <summary>
    /// Compares this world's frozen config against the current active config.
    /// Returns a result with any mismatched values.
    /// </summary>
    public ConfigValidationResult CheckAgainstCurrentConfig()
    {
        WorkUnitWorldConfig currentConfig = CreateFromCurrentConfig();
        var mismatches = new List<string>();

        if (FlowIterations != currentConfig.FlowIterations)
        {
            // Messages name the config key and its file rather than the property name; for
            // example, a stored value of 8 against a current value of 10 yields "world expects 8,
            // config has 10".
            mismatches.Add(
                $"FlowStageIterationsPerChunk in FlowSimulationConfig.json: " +
                $"world expects {FlowIterations}, config has {currentConfig.FlowIterations}");
        }

        if (PathingIterations != currentConfig.PathingIterations)
        {
            mismatches.Add(
                $"MaxStreamLength in StreamGenerationConfig.json: " +
                $"world expects {PathingIterations}, config has {currentConfig.PathingIterations}");
        }

        if (ValidationRestarts != currentConfig.ValidationRestarts)
        {
            mismatches.Add(
                $"StreamConflictChainDepth in StreamPathingConfig.json: " +
                $"world expects {ValidationRestarts}, config has {currentConfig.ValidationRestarts}");
        }

        if (DrainSearchRadius != currentConfig.DrainSearchRadius)
        {
            mismatches.Add(
                $"PressureTowardsDrainRadiusInChunks in FlowSimulationConfig.json: " +
                $"world expects {DrainSearchRadius}, config has {currentConfig.DrainSearchRadius}");
        }

        if (StreamTerrainInfluenceRadius != currentConfig.StreamTerrainInfluenceRadius)
        {
            mismatches.Add(
                $"StreamTerrainInfluenceRadius in StreamGenerationConfig.json: " +
                $"world expects {StreamTerrainInfluenceRadius}, config has {currentConfig.StreamTerrainInfluenceRadius}");
        }

        // IsValid is true only when the list is empty, so a valid result carries an empty list
        // rather than null, and StoredConfig points at this instance, not at the fresh snapshot.
        return new ConfigValidationResult
        {
            IsValid = mismatches.Count == 0,
            StoredConfig = this,
            MismatchDetails = mismatches,
        };
    }
}
