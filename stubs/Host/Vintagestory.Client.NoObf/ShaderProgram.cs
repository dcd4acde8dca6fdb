// Stand-in for the host game's API.
namespace Vintagestory.Client.NoObf
{
    /// <summary>A program of vertex and fragment shader; it compiles when both have code.</summary>
    public class ShaderProgram : ShaderProgramBase
    {
        public bool Compiled { get; private set; }
        public override bool Compile() => Compiled = !string.IsNullOrWhiteSpace(VertexShader?.Code) && !string.IsNullOrWhiteSpace(FragmentShader?.Code);
    }
}
