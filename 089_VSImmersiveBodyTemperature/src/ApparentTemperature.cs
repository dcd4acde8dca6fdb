/*
 * Names the felt-temperature categories; Comfy is the zero value, so it is what a failed enum
 * parse leaves behind.
 */
namespace VS_ImmersiveBodyTemperature;

public enum ApparentTemperature {
    Comfy,
    Cold,
    Freezing,
    Warm,
    Hot
}
