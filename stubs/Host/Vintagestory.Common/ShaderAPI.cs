// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace Vintagestory.Common
{
    /// <summary>Keeps the registered shader programs; a program compiles when both its shaders have code, and keeps the uniforms set on it (nothing is drawn).</summary>
    public class ShaderAPI : IShaderAPI
    {
        public readonly Dictionary<string, IShaderProgram> Programs = new Dictionary<string, IShaderProgram>();
        /// <summary>The program in use, if any.</summary>
        public ShaderProgram Current;

        public IShaderProgram NewShaderProgram() => new ShaderProgram(this);
        public IShader NewShader(EnumShaderType shaderType) => new Shader { Type = shaderType };
        public int RegisterMemoryShaderProgram(string name, IShaderProgram program) { Programs[name] = program; return Programs.Count; }

        public class Shader : IShader
        {
            public EnumShaderType Type { get; set; }
            public string Code { get; set; }
        }

        public class ShaderProgram : Vintagestory.Client.NoObf.ShaderProgram
        {
            readonly ShaderAPI api;
            public ShaderProgram(ShaderAPI api) { this.api = api; }
            protected override void OnUseChanged()
            {
                if (InUse) api.Current = this;
                else if (api.Current == this) api.Current = null;
            }
        }
    }
}
