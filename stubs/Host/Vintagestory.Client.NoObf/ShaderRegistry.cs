// Stand-in for the host game's API.
namespace Vintagestory.Client.NoObf
{
    /// <summary>Loads the host's own shader programs.</summary>
    public class ShaderRegistry
    {
        /// <summary>The slots of the host's shader programs, by id (mods enlarge them by reflection).</summary>
        private static string[] shaderNames = new string[100];
        private static ShaderProgram[] shaderPrograms = new ShaderProgram[100];

        /// <summary>Compiles the program of a pass from the code its shaders hold; false when it does not compile.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool LoadShaderProgram(ShaderProgram program) => program.Compile();
    }
}
