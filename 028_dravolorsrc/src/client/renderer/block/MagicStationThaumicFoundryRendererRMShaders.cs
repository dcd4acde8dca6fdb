using dravolor.src.system.modsystems;
using Vintagestory.API.Client;

/*
 * The shader loaders that the thaumic foundry renderer subscribes to ReloadShader: each loads its
 * program from dravolor:shaders/magicstations/thaumicfoundry/ through the shader registry and
 * reports whether it compiled.
 */
namespace dravolor.src.client.renderer.block
{
    public partial class MagicStationThaumicFoundryRendererRM
    {
        private bool LoadShaderMagicStationThaumicFoundryInner()
        {
            ShaderMagicStationThaumicFoundryInner = ModSystemShaderRegistryRM.LoadShaderProgram(capi, "magicstations/thaumicfoundry/shaderthaumicfoundryrift");
            return ShaderMagicStationThaumicFoundryInner != null;
        }

        private bool LoadShaderMagicStationThaumicFoundryOuter()
        {
            ShaderMagicStationThaumicFoundryOuter = ModSystemShaderRegistryRM.LoadShaderProgram(capi, "magicstations/thaumicfoundry/shaderthaumicfoundryriftcolored");
            return ShaderMagicStationThaumicFoundryOuter != null;
        }

        private bool LoadShaderMagicStationThaumicFoundryEye()
        {
            ShaderMagicStationThaumicFoundryEye = ModSystemShaderRegistryRM.LoadShaderProgram(capi, "magicstations/thaumicfoundry/shaderthaumicfoundryeye");
            return ShaderMagicStationThaumicFoundryEye != null;
        }
    }
}
