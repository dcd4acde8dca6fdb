// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>The spear that calls the locusts: a right click with it calls them (the stand-in world has no locusts to answer).</summary>
    public class ItemHackingSpear : Item
    {
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if (!firstEvent) return;
            callLocust(byEntity);
            handling = EnumHandHandling.PreventDefault;
        }

        /// <summary>A left click with it begins a spear hit.</summary>
        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {
            var handled = EnumHandling.PassThrough;
            ItemSpear_OnBeginHitEntity(byEntity, ref handled);
            if (handled != EnumHandling.PassThrough) handling = EnumHandHandling.PreventDefault;
        }

        /// <summary>The spear's own hit; the stand-in's melee does the damage, so it does nothing here.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ItemSpear_OnBeginHitEntity(EntityAgent byEntity, ref EnumHandling handling) { }

        /// <summary>Its two modes: hitting and calling the locusts.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override SkillItem[] GetToolModes(ItemSlot slot, Vintagestory.API.Client.IClientPlayer forPlayer, BlockSelection blockSel)
            => new[] { new SkillItem { Code = new AssetLocation("hit"), Name = "Hit" }, new SkillItem { Code = new AssetLocation("call"), Name = "Call" } };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetHeldTpHitAnimation(ItemSlot slot, Entity byEntity) => base.GetHeldTpHitAnimation(slot, byEntity);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callLocust(EntityAgent byEntity)
        {
            byEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/locustcall"), byEntity, null);
        }
    }
}
