// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public interface IShaderAPI
    {
        IShaderProgram NewShaderProgram();
        /// <summary>One of the host's built-in shader programs by its number (the stand-in hands out a fresh program).</summary>
        IShaderProgram GetProgram(int shaderProgramNumber) => NewShaderProgram();
        IShader NewShader(EnumShaderType shaderType);
        /// <summary>Registers the program under the name and gives its id.</summary>
        int RegisterMemoryShaderProgram(string name, IShaderProgram program);
    }
}
