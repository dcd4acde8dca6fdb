/*
 * Holds the tuning values for the waterflow stage of the watershed model: how drain chunks are
 * found, how far they pull slope vectors, how many flow iterations run per chunk and when a slope
 * counts as flat. Each value is a settable auto-property with a default. Each is paired with a
 * getter-only description string that, under System.Text.Json, is keyed as the setting name plus
 * "_Description".
 */
using System.Text.Json.Serialization;

namespace Watersheds.Config
{
    public class FlowSimulationConfig
    {
        [JsonPropertyName("Description")]
        public string Description { get; }
            = "Settings for the waterflow part of the watershed model."
            + "<br>Gets the waterflow paths ready for potential streams and groundwater.";

        /// <summary>
        /// The radius is in chunks, not blocks, so the default of 2 reaches two chunks out in each
        /// direction.
        /// </summary>
        public int PressureTowardsDrainRadiusInChunks { get; set; } = 2;
        [JsonPropertyName("PressureTowardsDrainRadiusInChunks_Description")]
        public string PressureTowardsDrainRadiusInChunksDescription { get; }
            = "Distance (in chunks) that a chunk will check for nearby drain points.<br>Affects how far terrain slope vectors search for nearby drain/water chunks to shift their slope vector angle towards.<br>Higher values create a stronger pull towards drains for the flow pathing.<br>This enables more streams to generate but lowers the impact of terrain slopes, lowering the quality of flow (and therefore stream) pathing near the water.<br>";

        /// <summary>
        /// The default of 180 degrees is a half turn, so at full pull a drain may point a slope
        /// vector the opposite way.
        /// </summary>
        public double PeakAnglePressureTowardsDrain { get; set; } = 180;
        [JsonPropertyName("PeakAnglePressureTowardsDrain_Description")]
        public string PeakAnglePressureTowardsDrainDescription { get; }
            = "Maximum vector angle degrees that drain points can shift terrain slope vectors by.";

        /// <summary>
        /// Measured in blocks against sea level. The default of 1 asks for a chunk's average sample
        /// height about one block under it, and a negative value moves that line above sea level.
        /// </summary>
        public int DrainChunkDetectionSensitivity { get; set; } = 1;
        [JsonPropertyName("DrainChunkDetectionSensitivity_Description")]
        public string DrainChunkDetectionSensitivityDescription { get; }
            = "How many blocks a chunk's average sample height can be below sea level (or above if negative) to consider the chunk a possible drain for a stream.<br>Higher values mean less drain chunks, so streams only start in deeper water, but streams will start further into a basin which can look terrible.<br>Lower or negative values mean more drain chunks, so streams will start closer to shore, but rivers could also drain to shallows or even into flat ground, which also looks terrible.<br>If you adjust this, make sure you also adjust the stream mouth fade configs to match.";
        
        /// <summary>
        /// DrainAreaRadius and NumberOfDrainChunksWithinDrainAreaForStream act as a pair. By
        /// default, 20 drain chunks must lie within 5 chunks of a drain chunk before a stream may
        /// start there.
        /// </summary>
        public int DrainAreaRadius { get; set; } = 5;
        [JsonPropertyName("DrainAreaRadius_Description")]
        public string DrainAreaRadiusDescription { get; }
            = "For a drainchunk on a lake/ocean's bank/coast to create a stream pathing out of it (and draining into it), it needs a minimum amount of chunks around it to be drains as well."
            + "<br>The DrainAreaRadius is the radius of chunks around that drainchunk that are checked for this minimum amount."
            + "<br>Adjust this alongside NumberOfDrainChunksWithinDrainAreaForStream."
            + "<br>Increase if you don't want streams draining to small lakes, decrease it if you want streams with smaller lakes.";

        public int NumberOfDrainChunksWithinDrainAreaForStream { get; set; } = 20;
        [JsonPropertyName("NumberOfDrainChunksWithinDrainAreaForStream_Description")]
        public string NumberOfDrainChunksWithinDrainAreaForStreamDescription { get; }
            = "For a drainchunk on a lake/ocean's bank/coast to create a stream pathing out of it (and draining into it), it needs a minimum amount of chunks around it to be drains as well." 
            + "<br>The NumberOfDrainChunksWithinDrainAreaForStream is the number of drainchunks needed to be within a radius of a stream's drainchunk for it to be considered for a potential stream."
            + "<br>Adjust this alongside DrainAreaRadius."
            + "<br>If this is too low you could get unnatural streams draining to spotty/marshy/shallow areas or tiny lakes.";

        /// <summary>
        /// An int count. Per its description, run time grows sharply with it, and the groundwater
        /// FlowThreshold of 75 in ExtraFeaturesConfig must be raised when it goes up.
        /// </summary>
        public int FlowStageIterationsPerChunk { get; set; } = 4;
        [JsonPropertyName("FlowStageIterationsPerChunk_Description")]
        public string FlowStageIterationsPerChunkDescription { get; } 
            = "Controls how many iterations the water flow simulation performs per chunk."
            + "<br>Higher values create water flow where rainfall on slopes travel further in the watershed model, but it exponentially increases generation time."
            + "<br>Basically determines how far away you want flow to go."
            + "<br>If you change this and you use groundwater, you'll have to adjust up the minimum flow needed for groundwater (check the actual flow values, don't do it blind).";

        /// <summary>
        /// A float threshold on slope vector magnitude. The default of 1 makes any chunk with a
        /// shorter slope vector count as flat, so inflow may arrive from any neighbour.
        /// </summary>
        public float MinimumSlopeMagnitudeForDirectionalInflow { get; set; } = 1f;
        [JsonPropertyName("MinimumSlopeMagnitudeForDirectionalInflow_Description")]
        public string MinimumSlopeMagnitudeForDirectionalInflowDescription { get; } 
            = "Minimum slope magnitude threshold for inflow to consider the slope vector's direction.<br>Chunk slope vectors under this value are treated as flat and streams pathing through it can move to any adjacent direction.<br>Too low means that less streams form on flat areas, too high means that streams ignore terrain and more often path over terrain that slopes the wrong way.";
    }
}
