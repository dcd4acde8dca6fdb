/*
 * Each loader stores its program in the matching field of the partial class. It returns true only
 * when the registry gave back a non-null program. A null result leaves the field null, and a later
 * call overwrites whatever the field held before.
 */
using dravolor.src.system.modsystems;
using Vintagestory.API.Client;

/*
 * The shader loaders that this renderer subscribes to ReloadShader: each loads its
 * program from dravolor:shaders/spells/energyball/ through the shader registry and reports
 * whether it compiled.
 */
namespace dravolor.src.client.renderer
{
    public partial class ShapeEntityRendererSpellCorpseExplosionRM
    {
        /// <summary>
        /// The other five loaders follow the same pattern and differ only in the program path and
        /// the field they set.
        /// </summary>
        private bool LoadShaderRust()
        {
            ShaderEnergyBallRust = ModSystemShaderRegistryRM.LoadShaderProgram(capi, "spells/energyball/energyballrust");
            return ShaderEnergyBallRust != null;
        }

        private bool LoadShaderSmooth()
        {
            ShaderEnergyBallSmooth = ModSystemShaderRegistryRM.LoadShaderProgram(capi, "spells/energyball/energyballsmooth");
            return ShaderEnergyBallSmooth != null;
        }

        /// <summary>
        /// The returned flag reflects only whether the registry returned a program. Nothing else
        /// about the program is checked here.
        /// </summary>
        private bool LoadShaderSmoothBubble()
        {
            ShaderEnergyBallSmoothBubble = ModSystemShaderRegistryRM.LoadShaderProgram(capi, "spells/energyball/energyballsmoothbubble");
            return ShaderEnergyBallSmoothBubble != null;
        }

        private bool LoadShaderSmoothFaded()
        {
            ShaderEnergyBallSmoothFaded = ModSystemShaderRegistryRM.LoadShaderProgram(capi, "spells/energyball/energyballsmoothfaded");
            return ShaderEnergyBallSmoothFaded != null;
        }

        private bool LoadShaderSpike()
        {
            ShaderEnergyBallSpike = ModSystemShaderRegistryRM.LoadShaderProgram(capi, "spells/energyball/energyballspike");
            return ShaderEnergyBallSpike != null;
        }

        /// <summary>
        /// This loader and the spike loader both read from the same energyball folder.
        /// </summary>
        private bool LoadShaderSpikeElectric()
        {
            ShaderEnergyBallSpikeElectric = ModSystemShaderRegistryRM.LoadShaderProgram(capi, "spells/energyball/energyballspikeelectric");
            return ShaderEnergyBallSpikeElectric != null;
        }
    }
}
