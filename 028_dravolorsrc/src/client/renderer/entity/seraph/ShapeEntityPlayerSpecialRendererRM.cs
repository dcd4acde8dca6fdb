using dravolor.src.system.modsystems;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.entity.seraph;

/// <summary>
/// Opaque-stage renderer for the other players' special head effect: at each online player's eye
/// position (the local one excepted) it draws a camera-facing quad through the head-mask shader
/// (ModSystemShaderRegistryRM.ShaderEntityPlayerHideHead). Nothing is drawn while the shader or
/// the shared quad is missing.
/// </summary>
public class ShapeEntityPlayerSpecialRendererRM : IRenderer
{
    private readonly ICoreClientAPI capi;
    private readonly Matrixf matrixf = new Matrixf();

    public double RenderOrder => 0.4;
    public int RenderRange => 100;

    public ShapeEntityPlayerSpecialRendererRM(ICoreClientAPI capi)
    {
        this.capi = capi;
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        IShaderProgram prog = ModSystemShaderRegistryRM.ShaderEntityPlayerHideHead;
        MeshRef meshRef = ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
        if (prog == null || meshRef == null || !capi.PlayerReadyFired) return;
        EntityPlayer self = capi.World.Player.Entity;

        IShaderProgram prevProg = capi.Render.CurrentActiveShader;
        prevProg?.Stop();
        prog.Use();
        prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
        foreach (IPlayer player in capi.World.AllOnlinePlayers)
        {
            EntityPlayer other = player.Entity;
            if (other == null || other == self || other.Pos.DistanceTo(self.Pos) > RenderRange) continue;
            matrixf.Identity();
            matrixf.Translate(other.Pos.X - self.Pos.X, other.Pos.Y + other.LocalEyePos.Y - self.Pos.Y, other.Pos.Z - self.Pos.Z);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            prog.UniformMatrix("modelViewMatrix", matrixf.Values);
            capi.Render.RenderMesh(meshRef);
        }
        prog.Stop();
        prevProg?.Use();
    }

    public void Dispose()
    {
        capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
    }
}
