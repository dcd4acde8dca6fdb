/*
 * Holds the width and depth settings that shape main streams and, through a nested object,
 * tributaries, as a plain object for System.Text.Json. Each tunable value is a settable float with
 * a default. Beside each one sits a get-only text property whose JsonPropertyName key is the
 * value's name plus _Description. System.Text.Json writes get-only properties when serializing but
 * has no setter to fill when reading, so a saved file shows the help text while edits to that text
 * are ignored on load. Tributary is built per instance, so a new config has it in place.
 */
using System.Text.Json.Serialization;

namespace Watersheds.Config
{
    public class StreamDimensionsConfig
    {
        /// <summary>
        /// The explicit key keeps this as Description even if a JSON naming policy is configured,
        /// because JsonPropertyName overrides the policy.
        /// </summary>
        [JsonPropertyName("Description")]
        public string Description { get; } = "Settings for the shapes and sizes of the streams.";

        // STREAM DIMENSIONS
        public float StreamBedWidthAtAnchor { get; set; } = 15f;
        [JsonPropertyName("StreamBedWidthAtAnchor_Description")]
        public string StreamBedWidthAtAnchorDescription { get; } = "Width in blocks of the deepest part of the main stream at the position of the anchor.<br>Must be less than StreamBankWidthAtAnchor.";

        public float StreamBankWidthAtAnchor { get; set; } = 50f;
        [JsonPropertyName("StreamBankWidthAtAnchor_Description")]
        public string StreamBankWidthAtAnchorDescription { get; } = "Total width in blocks of the main stream banks at position of the anchor.<br>Must be less than ValleyWidthAtAnchor and greater than BedWidthAtAnchor.";

        public float StreamValleyWidthAtAnchor { get; set; } = 65f;
        [JsonPropertyName("StreamValleyWidthAtAnchor_Description")]
        public string StreamValleyWidthAtAnchorDescription { get; } = "Total width in blocks of the terrain guided towards a valley shape for main streams at the scaling anchor length.<br>Must be greater than BankWidthAtAnchor.<br>The valley used to be way more important than it is now, currently its almost ignored.";

        /// <summary>
        /// This is the source-end floor for the bed. Its default of 1 sits below MinimumBankWidth's
        /// 4, the same bed-inside-bank order the anchor values keep.
        /// </summary>
        public float MinimumBedWidth { get; set; }   = 1f;
        [JsonPropertyName("MinimumBedWidth_Description")]
        public string MinimumBedWidthDescription { get; } = "Minimum width in blocks of the main stream bed at its source (narrowest point).<br>Streams taper from StreamBedWidth at the mouth to this value at the source.";

        public float MinimumBankWidth { get; set; }  = 4f;
        [JsonPropertyName("MinimumBankWidth_Description")]
        public string MinimumBankWidthDescription { get; } = "Minimum width in blocks of the main stream banks at the source (narrowest point).<br>Banks taper from StreamBankWidth at the mouth to this value at the source.";

        // STREAM DEPTHS
        public float BedLowestDepth { get; set; }      = 9f;
        [JsonPropertyName("BedLowestDepth_Description")]
        public string BedLowestDepthDescription { get; } = "Depth in blocks of the stream bed from the surrounding terrain level. Controls the maximum depth of the deepest part of streams (before the bend pooling).<br>Should be greater than BankLowestDepth for natural appearance.<br>If you make this too deep it will make the streams like ravines, cutting into the terrain.<br>If you make this too shallow you'll see a lot more broken streams on mountains/hills, with water spilling off the sides.<br>One day I might figure out a better solution to the spilling water, so you can make this shallow without worries.";

        public float BankLowestDepth { get; set; }     = 1f;
        [JsonPropertyName("BankLowestDepth_Description")]
        public string BankLowestDepthDescription { get; } = "Depth in blocks of stream banks relative to surrounding terrain.<br>Creates a transition zone between stream bed and valley.<br>Should be between BedLowestDepth and ValleyLowestDepth.";

        /// <summary>
        /// The negative default lifts the valley edge 2 blocks. That makes the bank-to-valley step
        /// 3 blocks (1 to -2) and the bed-to-bank step 8 (9 to 1).
        /// </summary>
        public float ValleyLowestDepth { get; set; }   = -2f;
        [JsonPropertyName("ValleyLowestDepth_Description")]
        public string ValleyLowestDepthDescription { get; } = "Depth of the stream valley edges relative to surrounding terrain.<br>Controls how gradually streams blend into surrounding terrain.<br>Should be less than BankLowestDepth for natural appearance. Will need to be adjusted depending on world height.<br>Can also be negative, lifting up the area around streams to make the stream banks more defined.";

        // TRIBUTARY DIMENSIONS
        public TributaryDimensionsConfig Tributary { get; set; } = new();
        [JsonPropertyName("Tributary_Description")]
        public string TributaryDescription { get; } = "Configuration for tributary stream dimensions including width, bank, and valley settings.";

        /// <summary>
        /// Against the main-stream defaults, the tributary bank width and both minimum widths are
        /// 0.66 of theirs (33/50, 0.66/1, 2.64/4). The bed at the anchor is 0.88 (13.2/15), and the
        /// valley is wider than the main one, at 82.5 against 65.
        /// </summary>
        public class TributaryDimensionsConfig
        {
            public float BedWidthAtAnchor { get; set; }     = 13.2f;
            [JsonPropertyName("BedWidthAtAnchor_Description")]
            public string BedWidthAtAnchorDescription { get; } = "Width in blocks of the deepest part of tributary streams at the scaling anchor length.<br>Must be less than BankWidthAtAnchor.";

            public float BankWidthAtAnchor { get; set; }    = 33f;
            [JsonPropertyName("BankWidthAtAnchor_Description")]
            public string BankWidthAtAnchorDescription { get; } = "Total width in blocks of tributary stream banks at the scaling anchor length.<br>Must be less than ValleyWidthAtAnchor and greater than BedWidthAtAnchor.";

            public float ValleyWidthAtAnchor { get; set; }  = 82.5f;
            [JsonPropertyName("ValleyWidthAtAnchor_Description")]
            public string ValleyWidthAtAnchorDescription { get; } = "Total width in blocks of the terrain guided towards a valley shape for tributary streams at the scaling anchor length.<br>Must be greater than BankWidthAtAnchor.";

            public float MinimumBedWidth { get; set; }      = 0.66f;
            [JsonPropertyName("MinimumBedWidth_Description")]
            public string MinimumBedWidthDescription { get; } = "Minimum width in blocks of the tributary bed at its source.<br>Tributaries taper from BedWidthAtAnchor at the connection to this value at the source.";

            public float MinimumBankWidth { get; set; }     = 2.64f;
            [JsonPropertyName("MinimumBankWidth_Description")]
            public string MinimumBankWidthDescription { get; } = "Minimum width in blocks of the tributary banks at the source.<br>Banks taper from BankWidthAtAnchor at the connection to this value at the source.";

            /// <summary>
            /// This is the only tributary setting that is a factor rather than a block size. The
            /// default 0.75 keeps three quarters of the bed layer's opacity.
            /// </summary>
            public float BedAlphaMultiplier { get; set; }   = 0.75f;
            [JsonPropertyName("BedAlphaMultiplier_Description")]
            public string BedAlphaMultiplierDescription { get; } = "Opacity multiplier for tributary bed layer.<br>Reduces the depth of tributaries compared to main streams.";
        }
    }
}
