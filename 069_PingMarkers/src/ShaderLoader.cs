/*
 * Builds a GLSL program from the mod's vertex and fragment assets named after the shader,
 * registers it with the client under that name and compiles it.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

public class ShaderLoader
{
    /// <summary>
    /// Returns whether compilation succeeded; the shader ref is assigned and registered before
    /// compiling, so the caller holds a program object even when this returns false.
    /// </summary>
    public static bool Load(ICoreClientAPI capi, string shaderName, ref IShaderProgram shader)
    {
        // With shaderName "ping" this resolves to weldaria.pingmarkers:shaders/ping.vert, and the
        // next line to the matching .frag asset.
        string vertCode = "weldaria.pingmarkers" + ":" + "shaders/" + shaderName + ".vert";
        string fragCode = "weldaria.pingmarkers" + ":" + "shaders/" + shaderName + ".frag";

        var VertexShaderAsset = capi.Assets.Get(new AssetLocation(vertCode));
        var FragmentShaderAsset = capi.Assets.Get(new AssetLocation(fragCode));

        // Create and register shader program
        shader = capi.Shader.NewShaderProgram();
        shader.VertexShader = capi.Shader.NewShader(EnumShaderType.VertexShader);
        shader.FragmentShader = capi.Shader.NewShader(EnumShaderType.FragmentShader);
        shader.VertexShader.Code = VertexShaderAsset.ToText();
        shader.FragmentShader.Code = FragmentShaderAsset.ToText();
        capi.Shader.RegisterMemoryShaderProgram(shaderName, shader);

        // Try to compile shader
        if (!shader.Compile())
        {
            return false;
        }

        return true;
    }
}
