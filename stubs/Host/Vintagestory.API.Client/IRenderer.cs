// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Client
{
    public interface IRenderer : IDisposable
    {
        double RenderOrder { get; }
        int RenderRange { get; }
        void OnRenderFrame(float deltaTime, EnumRenderStage stage);
    }

    public enum EnumRenderStage { Before, Opaque, OIT, AfterOIT, ShadowFar, ShadowFarDone, ShadowNear, ShadowNearDone, AfterPostProcessing, AfterBlit, Ortho, AfterFinalComposition, Done }
}
