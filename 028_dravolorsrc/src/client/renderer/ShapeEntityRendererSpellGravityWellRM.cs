using dravolor.src.system.modsystems;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer;

/// <summary>
/// Draws the gravity well spell entity as a camera-facing quad through the shared black-hole
/// shader (ModSystemShaderRegistryRM.ShaderEntitySpellGravityWell1) at the AfterBlit stage, on top
/// of the entity's own shape. Nothing is drawn while the shader or the shared quad is missing.
/// </summary>
public class ShapeEntityRendererSpellGravityWellRM : EntityShapeRenderer, IRenderer
{
    public static string NAME { get; } = nameof(ShapeEntityRendererSpellGravityWellRM);
    private readonly Matrixf matrixf = new Matrixf();
    private float counter;
    private bool rendererRegistered;

    public double RenderOrder => 0.4;
    public int RenderRange => 100;

    public ShapeEntityRendererSpellGravityWellRM(Entity entity, ICoreClientAPI api) : base(entity, api)
    {
        capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
        rendererRegistered = true;
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        IShaderProgram prog = ModSystemShaderRegistryRM.ShaderEntitySpellGravityWell1;
        MeshRef meshRef = ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
        if (prog == null || meshRef == null || !capi.PlayerReadyFired || capi.IsGamePaused) return;
        counter = GameMath.Mod(counter + deltaTime, 628.31854f);
        var camPos = capi.World.Player.Entity.CameraPos;
        EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

        IShaderProgram prevProg = capi.Render.CurrentActiveShader;
        prevProg?.Stop();
        capi.Render.GLDepthMask(false);
        prog.Use();
        prog.Uniform("projectileSize", 1f);
        prog.Uniform("u_time", counter);
        prog.Uniform("invFrameSize", new Vec2f(1f / capi.Render.FrameWidth, 1f / capi.Render.FrameHeight));
        prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
        prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
        prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
        // Placed relative to the player and facing the screen: the camera rotation is dropped
        // from the model-view matrix, its translation kept.
        matrixf.Identity();
        matrixf.Translate(entity.Pos.X - plrPos.X, entity.Pos.Y - plrPos.Y + 0.5, entity.Pos.Z - plrPos.Z);
        matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
        for (int i = 0; i < 11; i++) matrixf.Values[i] = i % 5 == 0 ? 1f : 0f;
        prog.UniformMatrix("modelViewMatrix", matrixf.Values);
        capi.Render.RenderMesh(meshRef);
        prog.Stop();
        capi.Render.GLDepthMask(true);
        prevProg?.Use();
    }

    public override void Dispose()
    {
        if (rendererRegistered)
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            rendererRegistered = false;
        }
        base.Dispose();
    }
}
