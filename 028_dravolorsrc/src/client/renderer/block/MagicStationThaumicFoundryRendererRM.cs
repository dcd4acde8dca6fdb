/*
 * The fields of a renderer tied to one block position; its constructor (AfterBlit registration,
 * quad mesh, shaders), drawing and Dispose are in MagicStationThaumicFoundryRendererRM.Rendering.cs.
 * CurrentSize starts at 20.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using dravolor.src.common.blockentity.station;

namespace dravolor.src.client.renderer.block;
public partial class MagicStationThaumicFoundryRendererRM : IRenderer, IDisposable
{
    // Fields
    ICoreClientAPI capi;

    public ParticleSystemRM ParticlesRM;

    // Properties
    MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
    BlockPos pos;
    Matrixf matrixf;
    private float counter1;
    private float counter2;
    

    /// <summary>
    /// True from construction until UnregisterRenderer runs; any Dispose call after that does
    /// nothing.
    /// </summary>
    private bool rendererRegistered;

    public double RenderOrder => 0.05;
    
    public int RenderRange => 100;

    
    /// <summary>
    /// Field initializers run before the constructor body, so this 0 is replaced by 20 before any
    /// frame can read it.
    /// </summary>
    private float CurrentSize = 0f;
    
    private void UnregisterRenderer()
    {
        if (!this.rendererRegistered)
        {
            return;
        }

        this.capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
        this.rendererRegistered = false;
    }
    
    public static string NAME { get; } = "MagicStationThaumicFoundryRendererRM";
}
