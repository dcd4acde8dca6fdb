// Replaces the outside plug-in Knitting: the knitting needles, which knit the twine held in the off hand, one loop per long enough use.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Knitting.Items
{
    public class ItemKnittingNeedles : Item
    {
        /// <summary>A use at least as long as the knit time (sitting or standing) uses one twine from the off hand and wears the needles by one.</summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot needlesSlot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            var config = KnittingModSystem.config ?? new KnittingConfig();
            float knitTime = byEntity.Controls.FloorSitting ? config.sittingKnitTime : config.standingKnitTime;
            var twineSlot = byEntity.LeftHandItemSlot;
            if (secondsUsed < knitTime || twineSlot == null || twineSlot.Empty) return;
            twineSlot.TakeOut(1);
            twineSlot.MarkDirty();
            DamageItem(byEntity.World, byEntity, needlesSlot);
        }
    }
}
