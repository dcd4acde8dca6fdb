/*
 * Defines an item whose tooltip and right-click use are both blocked for entities that have not
 * unlocked magic. The tooltip uses the same client-side check on
 * entitybehavior-player-ismagicunlocked_rm as the other items here. On right-click, a locked
 * entity only gets a message. An unlocked entity holding Ctrl and Shift runs the item's
 * collectible behaviors directly and, if none of them acts, starts eating the item. Without both
 * keys the default item handling runs.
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
    public class ItemCompanionCallingRM : Item
    {
        public static string NAME { get; } = "ItemCompanionCallingRM";

        /// <summary>
        /// Watched-attribute key read from the using entity in OnHeldInteractStart. The tooltip
        /// checks the same key through a literal instead.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        public ItemCompanionCallingRM() { }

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

            // Reached by unlocked players on the client and always on the server. The lang key
            // wraps the first code part as tooltip-item-<part>-1.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemCodeTooltipCode + "-1"));
            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            bool isMagicUnlockedTextOnlyExists = byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);
            bool isMagicUnlockedOnlyExistsAndFalse = isMagicUnlockedTextOnlyExists && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false);
            bool isMagicUnlockedOnlyDoesNotExist = !byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);

            // Taken together, the two flags mean the stored bool is not true, so an unset key and
            // an explicit false both block use. In that case handling keeps the value the caller
            // passed in.
            if (isMagicUnlockedOnlyDoesNotExist || isMagicUnlockedOnlyExistsAndFalse)
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
            }
            else
            {
                // Both modifier keys must be held. With only one or neither, the base handler does
                // the usual behavior dispatch.
                if (byEntity.Controls.CtrlKey && byEntity.Controls.ShiftKey)
                {
                    EnumHandHandling newEnumHandHandling = EnumHandHandling.NotHandled;
                    bool diditwork = false;
                    // Each behavior writes into a local handling value. It is copied to the caller
                    // only when a behavior reports something other than PassThrough.
                    // PreventSubsequent returns at once, which skips the remaining behaviors and
                    // the eat fallback.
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

                    // If every behavior passed through, tryEatBegin is tried with the eat sound
                    // played once, and its handling becomes the caller's.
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
