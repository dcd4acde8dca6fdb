// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public interface IShaderAPI
    {
        IShaderProgram NewShaderProgram();
        IShader NewShader(EnumShaderType shaderType);
        /// <summary>Registers the program under the name and gives its id.</summary>
        int RegisterMemoryShaderProgram(string name, IShaderProgram program);
    }
}
