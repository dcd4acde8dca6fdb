/*
 * Defines a companion training item that shows its training progress in the tooltip and blocks use
 * until magic is unlocked. Players who pass the client-side check on
 * entitybehavior-player-ismagicunlocked_rm see a line comparing the stack's stored training
 * experience with a maximum set per item type. Right-click follows the same order as the other
 * companion items. Locked entities get a message. Ctrl plus Shift dispatches the collectible
 * behaviors and then tries eating. Any other press goes to the default handler.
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
    public class ItemCompanionTrainingWeaponRM : Item
    {
        public static string NAME { get; } = "ItemCompanionTrainingWeaponRM";

        /// <summary>
        /// Watched-attribute key for the magic unlock flag, read from the entity using the item. An
        /// unset key counts as locked.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        public ItemCompanionTrainingWeaponRM() { }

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

            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemCodeTooltipCode + "-1"));

            // Experience is stored on each stack and reads as 0 until set. The maximum comes from
            // the item type's JSON attributes and falls back to 100 when those attributes or the
            // key are absent. For example, a stack storing 35 with no maximum configured shows
            // Training Experience: 35/100.
            int exp = inSlot.Itemstack.Attributes.GetAsInt("companiontrainingexperience", 0);
            int expmax = inSlot.Itemstack.Collectible.Attributes?["companiontrainingexperiencemaximum"].AsInt(100) ?? 100;

            dsc.AppendLine(Lang.Get(""));
            // The label is built as literal text rather than through Lang, so it does not change
            // with the game language.
            dsc.AppendLine("Training Experience: " + exp.ToString() + "/" + expmax.ToString());
            dsc.AppendLine(Lang.Get(""));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            bool isMagicUnlockedTextOnlyExists = byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);
            bool isMagicUnlockedOnlyExistsAndFalse = isMagicUnlockedTextOnlyExists && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false);
            bool isMagicUnlockedOnlyDoesNotExist = !byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);

            // An unset flag and a flag stored as false both land here. Only a message is sent, and
            // handling is left as the caller passed it.
            if (isMagicUnlockedOnlyDoesNotExist || isMagicUnlockedOnlyExistsAndFalse)
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
            }
            else
            {
                // Both Ctrl and Shift must be held. Otherwise the base handler below does the
                // normal dispatch.
                if (byEntity.Controls.CtrlKey && byEntity.Controls.ShiftKey)
                {
                    EnumHandHandling newEnumHandHandling = EnumHandHandling.NotHandled;
                    bool diditwork = false;
                    // Behaviors share one local handling value, which reaches the caller only when
                    // a behavior does not pass through. PreventSubsequent ends the method
                    // immediately, with no eat attempt.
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

                    // The eat fallback runs only when no behavior acted. It plays the eat sound
                    // once and passes its handling back to the caller.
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
