using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace dravolor.src.system.modsystems
{
    public partial class ModSystemShaderRegistryRM
    {
        /// <summary>
        /// Loads the program at dravolor:shaders/{path}.vsh/.fsh once per path (two properties may
        /// share one path, hence "unique shaders"), registers it and keeps it in loadedShaders.
        /// A missing asset or a failed compile gives null.
        /// </summary>
        /// <summary>LoadShaderProgram for renderers that keep their own programs; null before the client system started.</summary>
        public static IShaderProgram LoadShaderProgram(ICoreClientAPI capi, string path) => capi.ModLoader.GetModSystem<ModSystemShaderRegistryRM>()?.LoadShaderProgram(path);

        private IShaderProgram LoadShaderProgram(string path)
        {
            if (loadedShaders.TryGetValue(path, out IShaderProgram known)) return known;
            IAsset vsSource = capi.Assets.TryGet(new AssetLocation(DravoLor.MODID, "shaders/" + path + ".vsh"));
            IAsset fsSource = capi.Assets.TryGet(new AssetLocation(DravoLor.MODID, "shaders/" + path + ".fsh"));
            if (vsSource == null || fsSource == null)
            {
                capi.Logger.Warning("[Valnetix Magic] Shader files missing for " + path);
                return null;
            }
            IShaderProgram prog = capi.Shader.NewShaderProgram();
            prog.VertexShader = capi.Shader.NewShader(EnumShaderType.VertexShader);
            prog.FragmentShader = capi.Shader.NewShader(EnumShaderType.FragmentShader);
            prog.VertexShader.Code = vsSource.ToText();
            prog.FragmentShader.Code = fsSource.ToText();
            capi.Shader.RegisterMemoryShaderProgram(DravoLor.MODID + "-" + path.Replace('/', '-'), prog);
            if (!prog.Compile())
            {
                capi.Logger.Error("[Valnetix Magic] Shader compilation failed for " + path);
                return null;
            }
            loadedShaders[path] = prog;
            return prog;
        }
    }
}
