using System.Text.Json.Serialization;

namespace Watersheds.Config {
    /// <summary>
    /// Configuration for stream sounds.
    /// </summary>
    public class StreamSoundConfig {
        [JsonPropertyName("Description")] public string Description { get; } = "Stream sound settings.";

        /// <summary>
        /// Maximum volume at or inside DistanceFalloffStart.
        /// 0.0 is no sound, 1.0 is full volume.
        /// </summary>
        [JsonPropertyName("MaxVolume")] public float MaxVolume { get; set; } = 0.2f;
        /// <summary>
        /// The float volume is described as ranging from 0.0 to 1.0. At the default of 0.2, a
        /// listener within DistanceFalloffStart hears one fifth of full volume.
        /// </summary>
        [JsonPropertyName("MaxVolume_Description")] public string MaxVolumeDescription { get; } = "Volume of stream sounds at or inside DistanceFalloffStart.<br>0.0 is no sound, 1.0 is full volume.";

        /// <summary>
        /// Whether to use the custom stream sound file instead of the vanilla creek sound.
        /// </summary>
        [JsonPropertyName("EnableCustomStreamSound")] public bool EnableCustomStreamSound { get; set; } = true;
        [JsonPropertyName("EnableCustomStreamSound_Description")] public string EnableCustomStreamSoundDescription { get; } = "Whether to use the custom stream sound file instead of the vanilla creek sound";

        /// <summary>
        /// Base low-pass filter applied to every stream sound.
        /// Lower LowPassFilterBase reduces high frequencies at the source.
        /// </summary>
        [JsonPropertyName("LowPassFilterBase")] public float LowPassFilterBase { get; set; } = 1.2f;
        /// <summary>
        /// Lower values cut more high frequency at the source, so a lower base gives a duller sound
        /// even outdoors.
        /// </summary>
        [JsonPropertyName("LowPassFilterBase_Description")] public string LowPassFilterBaseDescription { get; } = "Base low-pass filter amount applied to stream sounds at the source.<br>Lower LowPassFilterBase reduces high frequencies at the source.";

        /// <summary>
        /// Minimum low-pass filter value after indoor dampening.
        /// </summary>
        [JsonPropertyName("LowPassFilterMinimum")] public float LowPassFilterMinimum { get; set; } = 0.35f;
        /// <summary>
        /// This acts as a floor that indoor dampening is described as never going below. Keep it at
        /// or below LowPassFilterBase if it is meant only to limit dampening.
        /// </summary>
        [JsonPropertyName("LowPassFilterMinimum_Description")] public string LowPassFilterMinimumDescription { get; } = "Minimum low-pass filter value after indoor dampening.";

        /// <summary>
        /// Distance from stream water where volume starts falling off.
        /// </summary>
        [JsonPropertyName("DistanceFalloffStart")] public float DistanceFalloffStart { get; set; } = 4f;
        /// <summary>
        /// With the defaults of 4 and 12, volume is at MaxVolume up to 4 blocks away and fades over
        /// the next 8 blocks. The start value is expected to be less than DistanceFalloffEnd.
        /// </summary>
        [JsonPropertyName("DistanceFalloffStart_Description")] public string DistanceFalloffStartDescription { get; } = "Volume starts falling off at this distance (in blocks) from the stream water";

        /// <summary>
        /// Distance from stream water where sound fully fades to silence.
        /// </summary>
        [JsonPropertyName("DistanceFalloffEnd")] public float DistanceFalloffEnd { get; set; } = 12f;
        /// <summary>
        /// Volume is 0 at this distance and beyond, and it rises toward MaxVolume as the listener
        /// moves closer to DistanceFalloffStart.
        /// </summary>
        [JsonPropertyName("DistanceFalloffEnd_Description")] public string DistanceFalloffEndDescription { get; } = "Volume is 0 at this distance (in blocks) away from the stream, and gets louder as you get closer.";
    }
}
