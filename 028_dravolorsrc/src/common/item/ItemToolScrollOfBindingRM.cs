/*
 * Builds the held-item tooltip for the binding scroll. On the client, a player whose watched
 * magic-unlocked flag is false sees only a generic obscured message. Everyone else sees a
 * localized description whose key comes from the item code.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using dravolor.src.system.spells;
using dravolor.src.system.enums;
using dravolor.src.common.particle;
using Vintagestory.API.MathTools;
using dravolor.src.common.block;
using dravolor.src.common.blockentity;

namespace dravolor.src.common.item
{
    public class ItemToolScrollOfBindingRM : Item
    {
        public static string NAME { get; } = "ItemToolScrollOfBindingRM";

        public ItemToolScrollOfBindingRM() { }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string ItemConstructionName = inSlot.Itemstack.Collectible.FirstCodePart(0);

            // The unlock check runs only on the client, where the local player entity is
            // available, so calls on the server always fall through to the description.
            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = this.api as ICoreClientAPI;
                if ((capi.World.Player.Entity).WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") == false)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));

                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            // The key is built from the first code part plus a fixed "-1" suffix, so every variant
            // that shares that first part also shares this text.
            dsc.AppendLine(Lang.Get(("dravolor:tooltip-item-" + ItemConstructionName + "-1")));
            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }
}
