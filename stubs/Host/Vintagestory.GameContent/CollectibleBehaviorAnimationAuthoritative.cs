// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    public delegate void OnBeginHitEntityDelegate(EntityAgent byEntity, ref EnumHandling handling);

    /// <summary>Attacks with the item follow its animation; OnBeginHitEntity fires when an attack on an entity begins.</summary>
    public class CollectibleBehaviorAnimationAuthoritative : CollectibleBehavior
    {
        public event OnBeginHitEntityDelegate OnBeginHitEntity;

        public CollectibleBehaviorAnimationAuthoritative(CollectibleObject collObj) : base(collObj) { }

        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handHandling, ref EnumHandling handling)
        {
            if (entitySel == null) return;
            var bh = EnumHandling.PassThrough;
            OnBeginHitEntity?.Invoke(byEntity, ref bh);
            handHandling = EnumHandHandling.PreventDefault;
        }
    }
}
