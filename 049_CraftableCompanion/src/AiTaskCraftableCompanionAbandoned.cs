/*
 * Runs as an AI task on the server only, while the companion is alive, its storage is closed, its
 * guardedEntityId is -1 and it has no ownedby tree. ContinueExecute re-checks the same four
 * conditions every tick, so opening the storage, dying or gaining a guard ends the task. When it
 * ends, FinishExecute plays the idle sound.
 */
using CraftableCompanion;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace CraftableCompanion
{
    public class AiTaskCraftableCompanionAbandoned : AiTaskBase
    {
        public AiTaskCraftableCompanionAbandoned(EntityAgent? entity, JsonObject? taskConfig, JsonObject? aiConfig)
            : base(entity, taskConfig, aiConfig)
        {
        }

        public override bool ShouldExecute()
        {
            // isStorageOpenServer is only written by the server's packet handling, so the checks
            // below mean something only on this side.
            if (entity.World.Side != EnumAppSide.Server) return false;

            // Runs while the unit guards no one and has no owner.
            EntityCraftableCompanion? att = this.entity as EntityCraftableCompanion;

            // A missing guardedEntityId reads as 0, not -1, so the task starts only after -1 has
            // been written explicitly.
            if (att != null && !att.isStorageOpenServer && this.entity.Alive &&
                this.entity.WatchedAttributes.GetLong("guardedEntityId", 0) == -1 &&
                (this.entity.WatchedAttributes.GetTreeAttribute("ownedby") == null))
            {
                return true;
            }

            return false;
        }

        public override bool ContinueExecute(float dt)
        {
            EntityCraftableCompanion? att = this.entity as EntityCraftableCompanion;

            if (att != null && !att.isStorageOpenServer && this.entity.Alive &&
                this.entity.WatchedAttributes.GetLong("guardedEntityId", 0) == -1 &&
                (this.entity.WatchedAttributes.GetTreeAttribute("ownedby") == null))
            {
                return true;
            }

            return false;
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);
            // Plays whether cancelled is true or false.
            this.entity.World.PlaySoundAt(new AssetLocation("craftablecompanion:sounds/companion_mech_idle"), this.entity, null, true, 32f);
        }
    }
}
