using dravolor.src.system.modsystems;
using Vintagestory.API.Client;

/*
 * The shader loaders that this renderer subscribes to ReloadShader: each loads its
 * program from dravolor:shaders/spells/energyball/ through the shader registry and reports
 * whether it compiled.
 */
namespace dravolor.src.client.renderer
{
    public partial class ShapeEntityRendererSpellCleansingLightRM
    {
        private bool LoadShaderRust()
        {
            ShaderEnergyBallRust = ModSystemShaderRegistryRM.LoadShaderProgram(capi, "spells/energyball/energyballrust");
            return ShaderEnergyBallRust != null;
        }
    }
}
