/*
 * Runs the companion magic projectile as a training exercise for the Mage calling. The task starts
 * only while the companion holds the Mage training item. It counts the run as a success once a
 * shot is fired, and grants one point of Mage training experience after a run that ends normally.
 * The projectile always uses the rust element and a fixed base damage scaled by companion tier.
 */
using dravolor.src.common.entity.companion;
using dravolor.src.system.enums.companions;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.entity.aitask.companion
{
    public class AiTaskCompanionTrainingShootMagicProjectileRM : AiTaskCompanionShootMagicProjectileRM
    {
        public static new string NAME => "AiTaskCompanionTrainingShootMagicProjectileRM";

        private bool TrainingActionSucceeded;

        public AiTaskCompanionTrainingShootMagicProjectileRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            // Id is set to this class's NAME, so the training task carries its own id rather than
            // the base projectile task's.
            Id = NAME;
        }

        public override bool ShouldExecute()
        {
            if (Companion == null) return false;

            if (!CompanionTrainingManagerRM.HasTrainingItem(Companion, ECompanionCallingRM.Mage))
            {
                return false;
            }

            return base.ShouldExecute();
        }

        public override void StartExecute()
        {
            TrainingActionSucceeded = false;

            base.StartExecute();
        }

        public override bool ContinueExecute(float dt)
        {
            // Success here means firing, not hitting: DidShoot going from false to true during a
            // base tick marks the run as successful.
            bool didShootBeforeThisTick = DidShoot;

            bool continueExecute = base.ContinueExecute(dt);

            if (!didShootBeforeThisTick && DidShoot)
            {
                TrainingActionSucceeded = true;
            }

            return continueExecute;
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);

            // A shot in a cancelled run earns nothing, and a completed run with a shot earns
            // exactly 1.
            if (cancelled || !TrainingActionSucceeded || Companion == null)
            {
                return;
            }

            CompanionTrainingManagerRM.AddTrainingExperience(Companion, ECompanionCallingRM.Mage, 1);
        }

        protected override string GetMageWeaponElement()
        {
            // The element is fixed, so the projectile ignores any mage weapon the companion may
            // hold.
            return "rust";
        }

        protected override float GetEffectiveDamage()
        {
            // Base damage is 5, multiplied by the companion's tier multiplier. For example, a
            // multiplier of 1.5 gives 7.5, and without a companion the damage stays 5.
            float effectiveDamage = 5f;

            if (Companion != null)
            {
                effectiveDamage *= Companion.GetCompanionTierMultiplier();
            }

            return effectiveDamage;
        }
    }
}
