// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public interface IShader
    {
        EnumShaderType Type { get; }
        string Code { get; set; }
    }
}
