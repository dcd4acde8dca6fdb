// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>The "creature-&lt;entity code&gt;" item: placing it spawns a fresh creature of that type next to the clicked face.</summary>
    public class ItemCreature : Item
    {
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            if (blockSel == null) return;
            handHandling = EnumHandHandling.PreventDefaultAction;
            var world = byEntity.World;
            if (world.Side != EnumAppSide.Server) return;
            var type = world.GetEntityType(new AssetLocation(Code.Domain, CodeEndWithoutParts(1)));
            if (type == null) return;
            var entity = world.ClassRegistry.CreateEntity(type);
            var n = blockSel.Face?.Normali ?? new Vec3i();
            entity.ServerPos.SetPos(blockSel.Position.X + n.X + 0.5, blockSel.Position.Y + n.Y, blockSel.Position.Z + n.Z + 0.5);
            entity.Pos.SetFrom(entity.ServerPos);
            world.SpawnEntity(entity);
            slot.TakeOut(1);
            slot.MarkDirty();
        }

        public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand) => base.GetHeldTpIdleAnimation(activeHotbarSlot, forEntity, hand);
    }
}
