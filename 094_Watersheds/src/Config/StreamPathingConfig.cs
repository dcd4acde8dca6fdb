/*
 * Holds the stream-pathing settings as an object that System.Text.Json can serialize: four
 * settable numbers with defaults, each paired with a read-only description string. The description
 * properties have only getters, so System.Text.Json writes them out but does not read them back;
 * only the numbers load from a file. A property missing from the JSON keeps its initializer
 * default.
 */
using System.Text.Json.Serialization;

namespace Watersheds.Config {
    public class StreamPathingConfig {
        [JsonPropertyName("Description")] public string Description { get; } = "Settings for how streams path through the watershed model's waterflow.";

        public float PathingAwayFromDrainScalar { get; set; } = 1.25f;
        [JsonPropertyName("PathingAwayFromDrainScalar_Description")] public string PathingAwayFromDrainScalarDescription { get; } = "The multiplier on the preference that streams have for pathing away from their drains.";
        
        /// <summary>
        /// The setter accepts any int. Per its description, 0 selects greedy pathing with no
        /// lookahead, and the default of 6 looks that many chunks ahead.
        /// </summary>
        public int PathingLookaheadDepth { get; set; } = 6;
        [JsonPropertyName("PathingLookaheadDepth_Description")] public string PathingLookaheadDepthDescription { get; } = "Number of chunks to look ahead when pathing streams. 0 means greedy pathing.<br>Search up lookahead pathing algorithm to find out what this is.";

        public int PathingLookaheadBeamWidth { get; set; } = 16;
        [JsonPropertyName("PathingLookaheadBeamWidth_Description")] public string PathingLookaheadBeamWidthDescription { get; } = "Maximum possible potential paths to explore at each lookahead depth.";


        /// <summary>
        /// The default of 4 bounds how far a chain of overriding streams is followed. The 9999
        /// suggested in its description is simply a larger bound in the same int.
        /// </summary>
        public int StreamConflictChainDepth { get; set; } = 4;
        [JsonPropertyName("StreamConflictChainDepth_Description")] public string StreamConflictChainDepthDescription { get; } = "Maximum depth for resolving chains of conflicting streams.<br>This chain is when a stream gets overridden by a stronger stream that gets overridden by a stronger stream and so on.<br>Doesn't really happen much at low world heights and rough terrain.<br>Breaks determinism in the worst case, but its so rare that its better to just prevent the performance hit.<br>If you want full determinism just set this to 9999.";
    }
}
