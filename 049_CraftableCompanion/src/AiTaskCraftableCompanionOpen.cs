/*
 * Holds the companion in an AI task for as long as its storage is open on the server, and marks
 * that period with sounds. The isStorageOpenServer flag it watches is set and cleared by the
 * container behavior's OpenInventory and CloseInventory packet handlers. The task starts with an
 * open sound and, once ContinueExecute returns false, ends with a chest-close sound.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using Vintagestory.API;
using Vintagestory.API.Server;


namespace CraftableCompanion
{
    public class AiTaskCraftableCompanionOpen : AiTaskBase
    {
        public AiTaskCraftableCompanionOpen(EntityAgent? entity, JsonObject? taskConfig, JsonObject? aiConfig)
            : base(entity, taskConfig, aiConfig)
        {

        }

        public override bool ShouldExecute()
        {
            if (entity.World.Side != EnumAppSide.Server) return false;

            EntityCraftableCompanion? att = this.entity as EntityCraftableCompanion;
            return att != null && att.isStorageOpenServer && this.entity.Alive;
        }

        public override void StartExecute()
        {
            base.StartExecute();
            this.entity.World.PlaySoundAt(new AssetLocation("craftablecompanion:sounds/openstorage"), this.entity, null, true, 32f);
        }

        public override bool ContinueExecute(float dt)
        {
            EntityCraftableCompanion? att = this.entity as EntityCraftableCompanion;
            // Checked again each tick, so a companion that dies while its storage is open also
            // ends the task.
            bool keep = att != null && att.isStorageOpenServer && this.entity.Alive;
            return (keep);
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);
            this.entity.World.PlaySoundAt(new AssetLocation("game:sounds/block/chestclose"), this.entity, null, true, 32f);
        }
    }
}
