// Stand-in for the host game's API.
namespace Vintagestory.API.Config
{
    public static class RuntimeEnv
    {
        /// <summary>The interface scale the player chose (1 = 100%).</summary>
        public static float GUIScale = 1f;
    }
}
