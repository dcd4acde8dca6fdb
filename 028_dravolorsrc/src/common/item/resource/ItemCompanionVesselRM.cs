/*
 * Defines a companion vessel item that blocks its tooltip and its use until magic is unlocked. The
 * tooltip shows a fixed message to client players whose entitybehavior-player-ismagicunlocked_rm
 * attribute is not true. Otherwise it shows the lang entry for the item's first code part. On
 * right-click, an unlocked entity holding Ctrl and Shift dispatches the collectible behaviors
 * manually and falls back to eating the item. Without both keys the base item handling runs, and
 * locked entities get only a message.
 */
using dravolor.src.system;
using System.Diagnostics.Eventing.Reader;
using System.Reflection.Metadata;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using static System.Collections.Specialized.BitVector32;
using static System.Formats.Asn1.AsnWriter;
using static HarmonyLib.Code;

namespace dravolor.src.common.item.resource
{
    public class ItemCompanionVesselRM : Item
    {
        public static string NAME { get; } = "ItemCompanionVesselRM";

        /// <summary>
        /// Watched-attribute key checked on the using entity. A missing key is treated the same as
        /// false.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        public ItemCompanionVesselRM() { }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string itemCodeTooltipCode = inSlot.Itemstack.Collectible.FirstCodePart();

            if (world.Side.IsClient())
            {
                ICoreClientAPI? capi = api as ICoreClientAPI;

                if (!capi!.World!.Player!.Entity!.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            // Server-side calls skip the unlock check entirely and always build this tooltip. The
            // key is tooltip-item-<first code part>-1.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemCodeTooltipCode + "-1"));
            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            bool isMagicUnlockedTextOnlyExists = byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);
            bool isMagicUnlockedOnlyExistsAndFalse = isMagicUnlockedTextOnlyExists && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false);
            bool isMagicUnlockedOnlyDoesNotExist = !byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);

            // Blocks use unless the flag is stored and true. The caller's handling value is left
            // untouched on this path.
            if (isMagicUnlockedOnlyDoesNotExist || isMagicUnlockedOnlyExistsAndFalse)
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
            }
            else
            {
                // The Ctrl-plus-Shift path replaces the base handler's dispatch. Any other key
                // state defers to the base handler.
                if (byEntity.Controls.CtrlKey && byEntity.Controls.ShiftKey)
                {
                    EnumHandHandling newEnumHandHandling = EnumHandHandling.NotHandled;
                    bool diditwork = false;
                    // A behavior's handling result reaches the caller only when that behavior
                    // reports something other than PassThrough. PreventSubsequent returns right
                    // away, so later behaviors and eating are skipped.
                    foreach (CollectibleBehavior collectibleBehavior in CollectibleBehaviors)
                    {
                        EnumHandling newEnumHandlingTwo = EnumHandling.PassThrough;
                        collectibleBehavior.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref newEnumHandHandling, ref newEnumHandlingTwo);

                        if (newEnumHandlingTwo != EnumHandling.PassThrough)
                        {
                            handling = newEnumHandHandling;
                            diditwork = true;
                        }

                        if (newEnumHandlingTwo == EnumHandling.PreventSubsequent)
                        {
                            return;
                        }
                    }

                    // When all behaviors passed through, eating is attempted with the eat sound
                    // played once, and the resulting handling is handed back.
                    if (!diditwork)
                    {
                        tryEatBegin(slot, byEntity, ref newEnumHandHandling, "eat", 1);
                        handling = newEnumHandHandling;
                    }
                }
                else
                {
                    base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                    return;
                }
            }
        }
    }
}
