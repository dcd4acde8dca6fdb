/*
 * Client-only mod system that builds one world-effect renderer at client start and passes effect
 * requests to it until disposal.
 */
using dravolor.src.client.renderer.worldeffects;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.modsystems
{
    public class ModSystemShaderWorldEffectsRM : ModSystem
    {
        private ShaderWorldEffectRendererRM Renderer;

        public override bool ShouldLoad(EnumAppSide side)
        {
            return side == EnumAppSide.Client;
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            Renderer = new ShaderWorldEffectRendererRM(api);
        }

        /// <summary>
        /// Does nothing while Renderer is null, which is before client start and after Dispose; yaw
        /// moves from the second argument to the last in the forwarded call.
        /// </summary>
        public void AddEffect(Vec3d position, float yaw, EShaderWorldEffectType effectType, float durationMilliseconds, float scale, Vec4f primaryColor, Vec4f secondaryColor)
        {
            Renderer?.AddEffect(position, effectType, durationMilliseconds, scale, primaryColor, secondaryColor, yaw);
        }

        public override void Dispose()
        {
            Renderer?.Dispose();
            Renderer = null;

            base.Dispose();
        }
    }
}
