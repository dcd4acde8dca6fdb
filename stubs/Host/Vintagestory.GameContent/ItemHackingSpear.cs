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

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callLocust(EntityAgent byEntity)
        {
            byEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/locustcall"), byEntity, null);
        }
    }
}
