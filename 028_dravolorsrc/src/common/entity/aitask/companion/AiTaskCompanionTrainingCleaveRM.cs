/*
 * Runs the companion cleave as a training exercise for the Warrior calling. The task starts only
 * while the companion holds the Warrior training item. It records whether any tick of the run
 * caused damage, and after a run that ends normally with such a hit it grants one point of Warrior
 * training experience. The cleave effect is sent at the companion's own position and facing.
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
    public class AiTaskCompanionTrainingCleaveRM : AiTaskCompanionCleaveRM
    {
        public static new string NAME => "AiTaskCompanionTrainingCleaveRM";

        private bool TrainingActionSucceeded;

        public AiTaskCompanionTrainingCleaveRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            // Id is set to this class's NAME, so the training task carries its own id rather than
            // the base cleave's.
            Id = NAME;
        }

        public override bool ShouldExecute()
        {
            if (Companion == null) return false;

            // The training item check comes first, so the base cleave conditions are never
            // evaluated without it.
            if (!CompanionTrainingManagerRM.HasTrainingItem(Companion, ECompanionCallingRM.Warrior))
            {
                return false;
            }

            return base.ShouldExecute();
        }

        public override void StartExecute()
        {
            // The flag is cleared before the base start, so a hit from an earlier run never counts
            // for this one.
            TrainingActionSucceeded = false;

            base.StartExecute();
        }

        public override bool ContinueExecute(float dt)
        {
            // A hit is seen as damageInflicted changing from false before the base tick to true
            // after it, so only damage dealt during this run's ticks sets the flag.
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

            // A cancelled run earns nothing even after a hit, while a completed run with a hit
            // earns exactly 1.
            if (cancelled || !TrainingActionSucceeded || Companion == null)
            {
                return;
            }

            CompanionTrainingManagerRM.AddTrainingExperience(Companion, ECompanionCallingRM.Warrior, 1);
        }

        protected override void RunCleaveShader()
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
