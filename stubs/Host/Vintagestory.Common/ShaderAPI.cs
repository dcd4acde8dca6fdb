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

        public class ShaderProgram : IShaderProgram
        {
            readonly ShaderAPI api;
            public ShaderProgram(ShaderAPI api) { this.api = api; }
            public IShader VertexShader { get; set; }
            public IShader FragmentShader { get; set; }
            public bool Disposed { get; private set; }
            public bool Compiled { get; private set; }
            public readonly Dictionary<string, object> Uniforms = new Dictionary<string, object>();
            public bool Compile() => Compiled = !string.IsNullOrWhiteSpace(VertexShader?.Code) && !string.IsNullOrWhiteSpace(FragmentShader?.Code);
            public void Use() => api.Current = this;
            public void Stop() { if (api.Current == this) api.Current = null; }
            public void Uniform(string uniformName, Vec4f value) => Uniforms[uniformName] = value;
            public void Uniform(string uniformName, float value) => Uniforms[uniformName] = value;
            public void Uniform(string uniformName, Vec3f value) => Uniforms[uniformName] = value;
            public void UniformMatrix(string uniformName, float[] matrix) => Uniforms[uniformName] = matrix;
            public void Dispose() => Disposed = true;
        }
    }
}
