// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// Renders the sky gears and the storm tripod mech: the mech rises while a storm is active and
    /// sinks after, circling the player; its animations run through tripodAnim. Draws nothing here.
    /// </summary>
    public class GearRenderer : IRenderer
    {
        private ICoreClientAPI capi;
        private readonly SystemTemporalStability system;
        private float raiseyRelTripod;
        private float raiseyRelGears;
        private double tripodAccum;
        private Vec3d tripodPos = new Vec3d();
        private AnimationUtil tripodAnim;

        public GearRenderer(ICoreClientAPI capi, SystemTemporalStability system)
        {
            this.capi = capi;
            this.system = system;
        }

        public double RenderOrder => 0.35;
        public int RenderRange => 9999;

        public void Init()
        {
            tripodAnim = new AnimationUtil();
            tripodAnim.renderer.ShouldRender = false;
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (tripodAnim == null) return;
            updateSuperMechState(deltaTime, stage);
            // The mech shows while it is raised, whatever raised it.
            tripodAnim.renderer.ShouldRender = raiseyRelTripod > 0.01f;
        }

        private void updateSuperMechState(float deltaTime, EnumRenderStage stage)
        {
            float target = system?.StormData?.nowStormActive == true ? 1f : 0f;
            raiseyRelGears += (target - raiseyRelGears) * GameMath.Clamp(deltaTime, 0, 1);
            raiseyRelTripod += (target - raiseyRelTripod) * GameMath.Clamp(deltaTime, 0, 1);
            tripodAccum += deltaTime / 50.0;
            var plrPos = capi.World.Player?.Entity?.Pos;
            if (plrPos != null)
            {
                tripodPos.Set(plrPos.X + System.Math.Sin(tripodAccum) * 300, plrPos.Y + raiseyRelTripod * 100 - 100, plrPos.Z + System.Math.Cos(tripodAccum) * 300);
            }
            tripodAnim.renderer.renderColor.Set(0.5f, 0.5f, 0.5f, raiseyRelTripod);
            tripodAnim.OnRenderFrame(deltaTime, stage);
        }

        public void Dispose() { }
    }
}
