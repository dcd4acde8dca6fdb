// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
namespace Vintagestory.GameContent
{
    /// <summary>A fire starter: held on an ignitable block it lights it after a while.</summary>
    public class ItemFirestarter : Item
    {
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if (IgniteHelper.Start(byEntity, blockSel)) { handling = EnumHandHandling.PreventDefault; return; }
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
        }

        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
            => IgniteHelper.Step(secondsUsed, byEntity, blockSel);

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel) { }
    }
}
