// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace Vintagestory.Client.NoObf
{
    /// <summary>A shader program of one render pass: keeps its code, the uniforms set on it and the textures bound to its samplers (nothing is drawn).</summary>
    public abstract class ShaderProgramBase : IShaderProgram
    {
        public string PassName { get; set; }
        public IShader VertexShader { get; set; }
        public IShader FragmentShader { get; set; }
        public bool Disposed { get; private set; }
        public bool InUse { get; private set; }
        public readonly Dictionary<string, object> Uniforms = new Dictionary<string, object>();
        /// <summary>The texture id bound to each sampler.</summary>
        public readonly Dictionary<string, int> Textures = new Dictionary<string, int>();
        public abstract bool Compile();
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Use() { InUse = true; OnUseChanged(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop() { InUse = false; OnUseChanged(); }
        protected virtual void OnUseChanged() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BindTexture2D(string samplerName, int textureId, int textureNumber) => Textures[samplerName] = textureId;
        public void Uniform(string uniformName, Vec4f value) => Uniforms[uniformName] = value;
        public void Uniform(string uniformName, float value) => Uniforms[uniformName] = value;
        public void Uniform(string uniformName, Vec3f value) => Uniforms[uniformName] = value;
        public void Uniform(string uniformName, Vec2f value) => Uniforms[uniformName] = value;
        public void UniformMatrix(string uniformName, float[] matrix) => Uniforms[uniformName] = matrix;
        public void Dispose() => Disposed = true;
    }
}
