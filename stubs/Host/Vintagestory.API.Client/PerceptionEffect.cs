// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>A screen effect of what the player perceives; Intensity is how strong it is now.</summary>
    public abstract class PerceptionEffect
    {
        protected ICoreClientAPI capi;
        public float Intensity;
        /// <summary>The effect's id for the shaders.</summary>
        public int PerceptionEffectId;
        public string Code;

        protected PerceptionEffect(ICoreClientAPI capi) { this.capi = capi; }

        /// <summary>Called each frame before the world is drawn.</summary>
        public virtual void OnBeforeGameRender(float dt) { }

        /// <summary>Moves the first-person hand's model matrix (the stand-in draws no hand).</summary>
        public virtual void ApplyToFpHand(Vintagestory.API.MathTools.Matrixf modelMat) { }

        /// <summary>Moves the third-person player's model matrix.</summary>
        public virtual void ApplyToTpPlayer(Vintagestory.API.Common.EntityPlayer entityPlr, float[] modelMatrix, float? playerIntensity = null) { }

        /// <summary>The effect runs at this intensity.</summary>
        public virtual void NowActive(float intensity) { Intensity = intensity; }
    }
}
