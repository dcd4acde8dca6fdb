// Stand-in for the host game's API.
using System;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public interface IShaderProgram : IDisposable
    {
        IShader VertexShader { get; set; }
        IShader FragmentShader { get; set; }
        bool Disposed { get; }
        string PassName { get; }
        void BindTexture2D(string samplerName, int textureId, int textureNumber);
        void BindTexture2D(string samplerName, int textureId) => BindTexture2D(samplerName, textureId, 0);
        bool Compile();
        void Use();
        void Stop();
        void Uniform(string uniformName, Vec4f value);
        void Uniform(string uniformName, float value);
        void Uniform(string uniformName, Vec3f value);
        void Uniform(string uniformName, Vec2f value);
        void UniformMatrix(string uniformName, float[] matrix);
    }
}
