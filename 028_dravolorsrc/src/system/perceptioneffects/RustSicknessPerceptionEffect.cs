/*
 * Sways the camera, head and first-person hand every rendered frame while the rust sickness status
 * is active on the local player. OnBeforeGameRender rebuilds Intensity from the
 * instabilityWavingStrength setting, derives a time-based phase in accum, nudges pitch and yaw
 * directly and sets the head offsets. ApplyToFpHand reads the Intensity and accum that
 * OnBeforeGameRender last stored.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.perceptioneffects {
    public class RustSicknessPerceptionEffect : PerceptionEffect {
        private float accum = 0;
        private float accum1s = 0;
        private float targetIntensity = 0;
        private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();

        public RustSicknessPerceptionEffect(ICoreClientAPI capi) : base(capi) { }

        public override void OnBeforeGameRender(float dt) {
            // The guards run in this order so the head controller is known to be non-null before
            // it is dereferenced below.
            if (!capi.PlayerReadyFired) { return; }
            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null) { return; }
            if (!StatusEffects.IsEffectActive(capi.World.Player.Entity, ESpellNames.rustsickness.ToString())) { return; }

            var f = capi.Settings.Float.Get("instabilityWavingStrength", 0);

            // Intensity is rebuilt from the setting every frame: a setting of 1 gives 0.2, and a
            // setting of 0 gives 0, which zeroes all sway below.
            Intensity = f * 0.2f;
            // Only weak or disabled waving gets the sepia and contrast tint.
            if (f <= 0.5f) {
                capi.Render.ShaderUniforms.SepiaLevel = 6f;
                capi.Render.ShaderUniforms.ExtraContrastLevel = 1f;

            }

            capi.Render.ShaderUniforms.PerceptionEffectIntensity = Intensity;
            // After the first second, targetIntensity stays at 0.2, and the easing below moves
            // Intensity toward it by dt/3 of the gap. With a setting of 2 (Intensity 0.4) and dt
            // 0.016, the result is 0.4 − 0.2 × 0.016 / 3 ≈ 0.3989. The shader uniform above has
            // already received the uneased value.
            accum1s += dt;
            if (accum1s > 1) {
                accum1s = 0;
                targetIntensity = 0.2f;
            }
            Intensity += (targetIntensity - Intensity) * dt / 3f;

            // The phase grows by π every 3000 ms and wraps after 300 s, when the millisecond ratio
            // reaches 100.
            accum = (float)((capi.InWorldEllapsedMilliseconds / 3000.0) % 100 * Math.PI);

            // Dividing by 250 keeps the per-frame angle change tiny: an Intensity of 0.2 gives a
            // strength of 0.0008.
            var strength = (Intensity / 250);

            // This is the mean of two cosines with close periods, so the pitch drift beats slowly
            // instead of repeating evenly. It is added to both the entity pitch and the mouse
            // pitch so the two stay in step.
            var amt = (float)((Math.Cos(accum / 1.15f) + Math.Cos(accum / 1.35f)) * strength / 2);

            capi.World.Player.Entity.Pos.Pitch += amt;
            capi.Input.MousePitch += amt;

            capi.Input.MouseYaw += (float)((Math.Sin(accum / 1.1f) + Math.Sin(accum / 1.5f) + Math.Sin(accum / 5f) * 0.2f) * strength);

            // Entity yaw follows mouse yaw here only while the mouse is not grabbed.
            if (!capi.Input.MouseGrabbed) {
                capi.World.Player.Entity.Pos.Yaw = capi.Input.MouseYaw;
            }


            var hctr = capi.World.Player.Entity.AnimManager.HeadController;
            hctr.YawOffset = (float)(Math.Cos(accum / 1.12f) + Math.Cos(accum / 1.2f) + Math.Cos(accum / 4f) * 0.2f) * strength * 60;

            // Halving accum makes the head pitch wave run at half speed, and ApplyToFpHand also
            // sees this halved value.
            accum /= 2;
            hctr.PitchOffset = (float)(Math.Sin(accum / 1.12f) + Math.Sin(accum / 1.2f) + Math.Sin(accum / 4f) * 0.2f) * strength * 30;
        }

        public override void ApplyToFpHand(Matrixf modelMat) {
            // Hand sway uses Intensity / 10, which is 25 times the camera strength.
            var strength = Intensity / 10;
            modelMat.Translate(GameMath.Sin(accum) * strength, GameMath.Sin(accum) * 1.2f * strength, 0);

            modelMat.RotateX(GameMath.Cos(accum * 0.8f) * strength);
            modelMat.RotateZ(GameMath.Cos(accum * 1.1f) * strength);
        }

        public override void ApplyToTpPlayer(EntityPlayer entityPlr, float[] modelMatrix, float? playerIntensity = null) {
            // do nothing
        }

        public override void NowActive(float intensity) {
            base.NowActive(intensity);
        }
    }
}
