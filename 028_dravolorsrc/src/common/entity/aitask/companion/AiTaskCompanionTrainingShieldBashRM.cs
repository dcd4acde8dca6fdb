/*
 * Runs the companion shield bash as a training exercise for the Warden calling. The task starts
 * only while the companion holds the Warden training item. It records whether any tick of the run
 * caused damage, and after a run that ends normally with that damage it grants one point of Warden
 * training experience. The bash effect is drawn at the companion's own position and facing.
 */
using dravolor.src.common.entity.companion;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.companions;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entity.aitask.companion
{
    public class AiTaskCompanionTrainingShieldBashRM : AiTaskCompanionWardenShieldBashRM
    {
        public static new string NAME => "AiTaskCompanionTrainingShieldBashRM";

        private bool TrainingActionSucceeded;

        public AiTaskCompanionTrainingShieldBashRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            // Id is set to this class's NAME, so the training task carries its own id rather than
            // the base shield bash's.
            Id = NAME;
        }

        public override bool ShouldExecute()
        {
            if (Companion == null) return false;

            // Without the Warden training item, the base shield bash conditions are never
            // evaluated.
            if (!CompanionTrainingManagerRM.HasTrainingItem(Companion, ECompanionCallingRM.Warden))
            {
                return false;
            }

            return base.ShouldExecute();
        }

        public override void StartExecute()
        {
            // The flag is reset before the base start, so damage from a previous run cannot be
            // carried into this one.
            TrainingActionSucceeded = false;

            base.StartExecute();
        }

        public override bool ContinueExecute(float dt)
        {
            // The damage flag is sampled before the base tick. Only a change from false to true
            // within one tick counts as this run's successful bash.
            bool damageBeforeThisTick = damageInflicted;

            bool continueExecute = base.ContinueExecute(dt);

            if (!damageBeforeThisTick && damageInflicted)
            {
                TrainingActionSucceeded = true;
            }

            return continueExecute;
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);

            // Cancelled runs, runs without a hit and non-companion entities all end here with no
            // experience granted.
            if (cancelled || !TrainingActionSucceeded || Companion == null)
            {
                return;
            }

            CompanionTrainingManagerRM.AddTrainingExperience(Companion, ECompanionCallingRM.Warden, 1);
        }

        protected override void RunShieldBashShader()
        {
            Vec4f color = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(255, 255, 255, 255));
            Vec4f secondaryColor = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(255, 255, 255, 255));

            RMHelpers.SendPacketShaderWorldEffectWithYaw(
                world,
                Companion.Pos.XYZ,
                Companion.Pos.Yaw,
                Companion.Pos.Dimension,
                EShaderWorldEffectType.AnimusWarriorAbilityCleave,
                color,
                secondaryColor,
                500,
                0.5f,
                64);
        }
    }
}
