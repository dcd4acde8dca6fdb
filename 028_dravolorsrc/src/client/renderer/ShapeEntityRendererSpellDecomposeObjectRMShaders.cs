using dravolor.src.system.modsystems;
using Vintagestory.API.Client;

/*
 * The shader loader that this renderer subscribes to ReloadShader: it takes the registry's debug
 * visual program and reports whether it is there.
 */
namespace dravolor.src.client.renderer
{
    public partial class ShapeEntityRendererSpellDecomposeObjectRM
    {
        private bool LoadShaderVisual1()
        {
            ShaderTestVisual1 = ModSystemShaderRegistryRM.ShaderTestVisual1;
            return ShaderTestVisual1 != null;
        }
    }
}
