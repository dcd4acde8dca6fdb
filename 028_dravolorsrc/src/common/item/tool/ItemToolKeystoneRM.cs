/*
 * Shows and edits gateway settings for a keystone item, which keeps them in its stack attributes.
 * On the client, the tooltip shows them only when the holder's watched magic-unlocked flag is
 * true. The lock, password and destination details are shown only to the player whose UID matches
 * the stored creator UID. Starting a held interaction while sneaking opens a client dialog for the
 * stack, provided the player is unlocked and is the creator or no creator is stored. Crafting and
 * picking up the item each send an achievement-unlock request through RMHelpers.
 */
using dravolor.src.client.dialog;
using dravolor.src.common.entity;
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.item.tool
{
    public class ItemToolKeystoneRM : Item
    {
        public static string NAME { get; } = "ItemToolKeystoneRM";
        /// <summary>
        /// Watched-attribute key for the player's magic-unlocked flag. OnHeldInteractStart also
        /// writes the same text out as a literal, so both must change together.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        /// <summary>
        /// Last dialog opened from this item object. It is kept so that a repeated
        /// sneak-interaction does not open a second dialog while this one is still open.
        /// </summary>
        public GuiDialogToolKeystoneRM dlg;

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // Code parts 0 and 1 form the tooltip key. For example, a code whose first two parts
            // are a and b looks up dravolor:tooltip-item-a-b-1.
            string colour = inSlot.Itemstack.Collectible.FirstCodePart();
            string type = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // The whole attribute-based description is built only on the client because it reads
            // the local player. On the server only the trailing blank line and the base info are
            // appended.
            if (api.World.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                
                // Both checks must pass. The key must exist and its stored bool must be true, and
                // GetBool also falls back to false when the key is absent.
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) 
                    && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + colour + "-" + type + "-1"));

                    // Tooltip settings
                    if (inSlot.Itemstack.Attributes.HasAttribute("item-attribute-toolkeystonegateway-name_rm") 
                        && !inSlot.Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-name_rm").Equals(""))
                    {
                        dsc.AppendLine(" ");
                        dsc.AppendLine(Lang.Get("Name: <font color=\"#03fcd3\">{0}</font>",
                        new object[1] { inSlot.Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-name_rm") }));
                    }
                    else
                    {
                        // Reached when the name attribute is missing or holds an empty string, so
                        // both cases show the crimson placeholder.
                        dsc.AppendLine(" ");
                        dsc.AppendLine(Lang.Get("Name: <font color=\"#dc143c\">{0}</font>",
                        new object[1] { "[ Default name ]" }));
                    }
                    // Both creator values default to an empty string when absent, and that default
                    // is what gets compared against the local player's UID below.
                    string creatorsplayeruid = inSlot.Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-creatorsplayeruid_rm", "");
                    string creatorsplayername = inSlot.Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-creatorsplayername_rm", "");

                    // Only the matching creator continues past this block to the lock, password
                    // and destination lines. The else branch always returns early.
                    if (capi.World.Player.Entity.PlayerUID.Equals(creatorsplayeruid))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine(Lang.Get("Bound to: <font color=\"#03fcd3\">{0}</font>",
                        new object[1] { inSlot.Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-creatorsplayername_rm", "") }));
                        dsc.AppendLine(Lang.Get("You can edit this."));
                    }
                    else if (!capi.World.Player.Entity.PlayerUID.Equals(creatorsplayeruid))
                    {
                        // This checks the stored creator name, not the UID. A stack with no name
                        // is shown as unconfigured and the method returns before any private
                        // details.
                        if (!inSlot.Itemstack.Attributes.HasAttribute("item-attribute-toolkeystonegateway-creatorsplayername_rm"))
                        {
                            dsc.AppendLine(Lang.Get(" "));
                            dsc.AppendLine(Lang.Get("Default configuration."));
                            dsc.AppendLine(Lang.Get(" "));
                            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                            return;
                        }
                        // For a stack owned by someone else, only the owner's name and an edit
                        // notice appear. The early return keeps lock and destination data hidden
                        // from non-creators.
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine(Lang.Get("Bound to: <font color=\"#03fcd3\">{0}</font>",
                        new object[1] { inSlot.Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-creatorsplayername_rm", "") }));
                        dsc.AppendLine(Lang.Get("Only the bound player can edit this."));
                        dsc.AppendLine(Lang.Get(" "));
                        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                        return;
                    }

                    // Password lines appear only when the lock flag is stored and true. Each of
                    // the four digits defaults to 0, so a stack storing only digit1 = 3 shows 3 |
                    // 0 | 0 | 0.
                    if (inSlot.Itemstack.Attributes.HasAttribute("item-attribute-toolkeystonegateway-ispasswordlocked_rm") 
                        && inSlot.Itemstack.Attributes.GetBool("item-attribute-toolkeystonegateway-ispasswordlocked_rm", false))
                    {

                        dsc.AppendLine(" ");
                        dsc.AppendLine(Lang.Get("Locked: <font color=\"#03fcd3\">{0}</font>",
                        new object[1] { inSlot.Itemstack.Attributes.GetBool("item-attribute-toolkeystonegateway-ispasswordlocked_rm", false) }));
                        dsc.AppendLine(Lang.Get("Password: <font color=\"#03fcd3\">{0} | {1} | {2} | {3}</font>",
                        new object[4] 
                        {inSlot.Itemstack.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit1_rm", 0),
                        inSlot.Itemstack.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit2_rm", 0),
                        inSlot.Itemstack.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit3_rm", 0),
                        inSlot.Itemstack.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit4_rm", 0)}));

                        // A missing or false flag for being tied to a player UID prints Private
                        // false in crimson.
                        if (inSlot.Itemstack.Attributes.HasAttribute("item-attribute-toolkeystonegateway-islockedtoplayeruid_rm") 
                            && inSlot.Itemstack.Attributes.GetBool("item-attribute-toolkeystonegateway-islockedtoplayeruid_rm", false))
                        {
                            dsc.AppendLine(" ");
                            dsc.AppendLine(Lang.Get("Private: <font color=\"#03fcd3\">{0}</font>",
                            new object[1] { inSlot.Itemstack.Attributes.GetBool("item-attribute-toolkeystonegateway-islockedtoplayeruid_rm", false) }));
                        }
                        else
                        {
                            dsc.AppendLine(" ");
                            dsc.AppendLine(Lang.Get("Private: <font color=\"#dc143c\">{0}</font>",
                            new object[1] { false }));
                        }
                        // The bound player UID is listed only when it is stored and non-empty.
                        if (inSlot.Itemstack.Attributes.HasAttribute("item-attribute-toolkeystonegateway-playeruid_rm") 
                            && !inSlot.Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-playeruid_rm", "").Equals(""))
                        {
                            dsc.AppendLine(Lang.Get("Player: <font color=\"#03fcd3\">{0}</font>",
                            new object[1] { inSlot.Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-playeruid_rm") }));
                        }
                    }
                    else
                    {
                        // A missing or false lock flag prints Locked false and skips the password,
                        // privacy and player lines entirely.
                        dsc.AppendLine(" ");
                        dsc.AppendLine(Lang.Get("Locked: <font color=\"#dc143c\">{0}</font>",
                        new object[1] { false}));
                    }

                        // Destination Gateway name
                        if (inSlot.Itemstack.Attributes.HasAttribute("item-attribute-toolkeystonegateway-destinationgatewaypedestal-name_rm"))
                    {
                        // The destination lines are independent. Each appears only if its own
                        // attribute exists, so a partly stored destination shows just the stored
                        // parts, with coordinates defaulting to 0.
                        dsc.AppendLine(" ");
                        dsc.AppendLine(Lang.Get("Destination Name: <font color=\"#03fcd3\">{0}</font>",
                        new object[1] { inSlot.Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-destinationgatewaypedestal-name_rm") }));
                    }

                    // Destination Gateway posX
                    if (inSlot.Itemstack.Attributes.HasAttribute("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posx_rm"))
                    {
                        dsc.AppendLine(Lang.Get("Destination PosX: <font color=\"#03fcd3\">{0}</font>",
                        new object[1] { inSlot.Itemstack.Attributes.GetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posx_rm", 0) }));
                    }

                    // Destination Gateway posY
                    if (inSlot.Itemstack.Attributes.HasAttribute("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posy_rm"))
                    {
                        dsc.AppendLine(Lang.Get("Destination PosY: <font color=\"#03fcd3\">{0}</font>",
                        new object[1] { inSlot.Itemstack.Attributes.GetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posy_rm", 0) }));
                    }

                    // Destination Gateway posZ
                    if (inSlot.Itemstack.Attributes.HasAttribute("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posz_rm"))
                    {
                        dsc.AppendLine(Lang.Get("Destination PosZ: <font color=\"#03fcd3\">{0}</font>",
                        new object[1] { inSlot.Itemstack.Attributes.GetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posz_rm", 0) }));
                    }
                    // Tooltip settings
                }
                else
                {
                    // Players without the unlocked flag see only this message and none of the
                    // stored data.
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }

            // Runs on both sides, after the client block when there is one, and places a blank
            // line before the base item info.
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            // Only the first event of a held interaction is acted on. Later events of the same
            // hold return immediately without touching handHandling.
            if (!firstEvent)
            {
                return;
            }
            if (byEntity == null)
            {
                return;
            }
            // A missing or false unlocked flag sends the message packet and defers entirely to the
            // base implementation.
            if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly)
                    || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly)
                    && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");

                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling);
            }
            else
            {
                // Non-player entities skip straight to marking the interaction not handled.
                if (byEntity is EntityPlayer)
                {
                    EntityPlayer entityPlayer2 = byEntity as EntityPlayer;
                    if (!entityPlayer2.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") 
                        || !entityPlayer2.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                    {
                        RMHelpers.SendPacketPlayerMessage(entityPlayer2.World, "msg-world-thisisbeyondyourcomprehension");
                    }

                    // When a creator UID is stored, any other player is refused here, before the
                    // dialog logic runs. Stacks with no creator UID are open to every unlocked
                    // player.
                    if (slot.Itemstack.Attributes.HasAttribute("item-attribute-toolkeystonegateway-creatorsplayeruid_rm")
                        && !entityPlayer2.PlayerUID.Equals(slot.Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-creatorsplayeruid_rm", "")))
                    {
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }

                    if (entityPlayer2.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") 
                        && entityPlayer2.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                    {
                        // Null on the server side, where no dialog is opened.
                        ICoreClientAPI capi = byEntity.World.Api as ICoreClientAPI;

                        // Sneaking is what opens the dialog. A plain interaction only marks the
                        // event not handled and returns.
                        if (entityPlayer2.Controls.Sneak)
                        {
                            // A null capi keeps the server from creating a dialog. The null-safe
                            // IsOpened check stops a second dialog while one is shown. If either
                            // check fails, control falls through to the final NotHandled.
                            if (capi != null && dlg?.IsOpened() != true)
                            {
                                // The dialog receives the player and the slot's current ItemStack
                                // object rather than the slot itself.
                                dlg = new GuiDialogToolKeystoneRM(byEntity as EntityPlayer, slot.Itemstack, capi, 4, 4);
                                dlg.TryOpen();

                                // The close handler clears this call's captured byEntity local but
                                // leaves dlg set. Because the later IsOpened check then reports
                                // false, a new dialog can be created next time.
                                dlg.OnClosed += () => { byEntity = null; };

                                handHandling = EnumHandHandling.NotHandled;
                                return;
                            }
                        }
                        else
                        {
                            handHandling = EnumHandHandling.NotHandled;
                            return;
                        }
                    }
                }

                // Every path through this branch ends with NotHandled, so the item never claims
                // the interaction itself.
                handHandling = EnumHandHandling.NotHandled;
            }
        }

        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            // Each call sends the crafting achievement trigger through api.World before returning
            // false.
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementcraftarcanus.ToString(), true);
            return false;
        }

        public override void OnCollected(ItemStack stack, Entity entity)
        {
            // When an entity picks the item up, the same achievement trigger is sent for that
            // entity through the helper named for sending from the server.
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementcraftarcanus.ToString(), true);
        }
    }
}
