using Vintagestory.API.Common;

namespace VSRoofing
{
    /// <summary>
    /// Lets the held chisel carve the fill of a roof block voxel by voxel: a left click takes a
    /// voxel away, a right click adds one.
    /// </summary>
    public class CollectibleBehaviorRoofChisel : CollectibleBehavior
    {
        public CollectibleBehaviorRoofChisel(CollectibleObject collObj) : base(collObj) { }

        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handHandling, ref EnumHandling handling)
        {
            if (Carve(byEntity, blockSel, true)) { handHandling = EnumHandHandling.PreventDefaultAction; handling = EnumHandling.PreventSubsequent; }
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling, ref EnumHandling handling)
        {
            if (Carve(byEntity, blockSel, false)) { handHandling = EnumHandHandling.PreventDefaultAction; handling = EnumHandling.PreventSubsequent; }
        }

        /// <summary>Hands the click to the aimed-at roof block when it holds a fill.</summary>
        private static bool Carve(EntityAgent byEntity, BlockSelection blockSel, bool isBreak)
        {
            if (blockSel == null || byEntity.World.BlockAccessor.GetBlockEntity(blockSel.Position) is not AutoRoofEntity be || be.VoxelCuboids.Count == 0) return false;
            if ((byEntity as EntityPlayer)?.Player is not IPlayer player) return false;

            be.OnBlockInteract(player, blockSel, isBreak);
            return true;
        }
    }
}
