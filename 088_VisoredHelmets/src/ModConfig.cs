/*
 * Holds the mod's settings, with a shared static instance that other code reads and replaces.
 */
namespace VisoredHelmets
{
    internal class ModConfig
    {
        public static ModConfig Loaded { get; set; } = new ModConfig();
        public bool vignetteShaderEnabled = true;

        public float visorSoundVolume = 1f;

        public bool vanillaVignetteShader = true;
    }
}
