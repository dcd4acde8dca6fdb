/*
 * Linearly maps a value between ranges without clamping: 52.5 in 5–100 becomes 5.5 in 1–10.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;

public static class ExtensionMethods
{
    public static float Remap(this float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
