/*
 * Lets a player who holds a tier 1, 2 or 3 proto wand and keeps sneak pressed cycle the wand's
 * selected spell slot with the mouse wheel instead of changing hotbar slots. A Harmony prefix on
 * the hotbar's wheel handler computes the new slot, writes the slot index and the memorized spell
 * name into the player's watched attributes and redraws the cast-bar HUD. Its paired postfix then
 * puts the hotbar selection back. The chosen index is parked in a static pending field, and a
 * postfix on the player-control game tick sends it once sneak is released, through a per-tier
 * method that fills a packet with the spell's stats from the full spell dictionary and redraws the
 * HUD again. The wheel prefix and postfix share the previous-slot and cancel fields, so for each
 * wheel event the prefix must run before the postfix.
 */
using System;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common.Interfaces;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Interfaces;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;
using HarmonyLib;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using System.Runtime.InteropServices.JavaScript;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        public partial class HudHotbar_Patches_ForStaff
        {
            /// <summary>
            /// Starts false, so no slot change counts as pending before the first wheel step.
            /// </summary>
            static bool shouldTriggerPacketUpdate = false;
            /// <summary>
            /// Slot index waiting to be sent. -1 is the idle value, the same one the wand tick
            /// handler stores after it takes an index.
            /// </summary>
            public static int pendingSpellSlotIndex = -1;

            /// <summary>
            /// Watched-attribute keys for the staff's currently selected spell, one for each value
            /// the spell packets carry: name, mana cost, sanctum slot, cast time, duration, damage,
            /// stats, effect and range. They are get-only and fixed when the type loads.
            /// </summary>
            protected static string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm";
            protected static string CastingToolCurrentlySelectedSpellManaCostTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-manacost_rm";
            protected static string CastingToolCurrentlySelectedSpellSanctumSlotTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm";
            protected static string CastingToolCurrentlySelectedSpellCastTimeTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-casttime_rm";
            protected static string CastingToolCurrentlySelectedSpellDurationTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-duration_rm";
            protected static string CastingToolCurrentlySelectedSpellDamageTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-damage_rm";
            protected static string CastingToolCurrentlySelectedSpellStatsTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-stats_rm";
            protected static string CastingToolCurrentlySelectedSpellEffectTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-effect_rm";
            protected static string CastingToolCurrentlySelectedSpellRangeTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-range_rm";

        }

        [HarmonyPatch]
        [HarmonyPatchCategory("Client")]
        public partial class HudHotbar_Patches_ForWand
        {
            /// <summary>
            /// Hotbar slot number captured by the wheel prefix and written back by the wheel
            /// postfix to undo the hotbar move.
            /// </summary>
            static int previousSlotId;
            /// <summary>
            /// True only when the prefix consumed the scroll for spell cycling. The postfix reads
            /// it to decide whether to restore the hotbar slot.
            /// </summary>
            static bool shouldCancelScroll;

            /// <summary>
            /// Runs before HudHotbar.OnMouseWheel. Because it returns void, Harmony still runs the
            /// original, which moves the hotbar selection, and the postfix then undoes that move.
            /// It acts only when the active slot holds an ItemToolProtoWandRM and the player is
            /// sneaking.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(typeof(HudHotbar), "OnMouseWheel")]
            public static void MouseWheelPrefix(MouseWheelEventArgs args)
            {

                // The api field is cast to the client API to reach the local player. When that
                // player is null, the method does nothing.
                IClientPlayer byPlayer = (api as ICoreClientAPI).World.Player;
                // Cleared first, so every early return or non-wand path leaves the postfix doing
                // nothing and a true value from an earlier event cannot carry over.
                shouldCancelScroll = false;


                if (byPlayer != null)
                {


                    var heldItem2 = byPlayer.InventoryManager.ActiveHotbarSlot;

                    // With an empty hand or an empty stack, the method returns with
                    // shouldCancelScroll still false, so the wheel changes hotbar slots normally.
                    if ((heldItem2 == null) || (heldItem2.Itemstack == null))
                    {
                        return;
                    }



                    // Only this wand type is handled; any other item scrolls the hotbar as usual.
                    if (heldItem2.Itemstack.Collectible is dravolor.src.common.item.tool.ItemToolProtoWandRM)
                    {
                        // Without sneak, the wheel keeps its ordinary hotbar behaviour even while
                        // a wand is held.
                        if (byPlayer.Entity.Controls.Sneak)
                        {

                            // A negative delta steps forward to the next slot index and wraps to 0
                            // past the last slot.
                            if (args.delta < 0)
                            {
                                // Fallback size only. Each tier block below overwrites it with
                                // that tier's slot count before using it.
                                int maximumNumberOfSpellSlots = 3;

                                // The tier is read from the item code path. A path that matches
                                // none of the three tier strings changes no attributes, but the
                                // HUD is still redrawn and the scroll still cancelled.
                                if (heldItem2.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                                {
                                    maximumNumberOfSpellSlots = 1;

                                    // Reads the current index, or 0 when the attribute was never
                                    // set.
                                    int intSanctumSlotNum = byPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", 0);

                                    // Tier 1 has one slot, so (n + 1) % 1 is always 0 and the
                                    // index never leaves slot 0.
                                    intSanctumSlotNum = (intSanctumSlotNum + 1) % maximumNumberOfSpellSlots;

                                    // Parked for the game-tick postfix, which sends it after sneak
                                    // is released. Only the last index stepped to before release
                                    // is sent.
                                    pendingSpellSlotIndex = intSanctumSlotNum;
                                    shouldTriggerPacketUpdate = true;

                                    // Attribute keys number slots from 1 while the index is
                                    // 0-based, so index 0 reads the slot1 name key.
                                    var slotNum = intSanctumSlotNum + 1;
                                    // Falls back to the transmutation1 name when no spell name is
                                    // stored for that slot.
                                    string? selectedSpellString = byPlayer.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromwandtier1-slot" + slotNum.ToString() + "-name_rm", dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString());
                                    // Writing the name and index into watched attributes here lets
                                    // the HUD show the new selection at once, before the tick
                                    // postfix sends anything.
                                    byPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm", selectedSpellString);

                                    // Stores the new index so the next wheel step starts from it.
                                    byPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", intSanctumSlotNum);


                                }

                                if (heldItem2.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                                {
                                    maximumNumberOfSpellSlots = 2;

                                    int intSanctumSlotNum = byPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", 0);

                                    // With two slots, index 0 goes to 1, and index 1 goes to (1 +
                                    // 1) % 2 = 0.
                                    intSanctumSlotNum = (intSanctumSlotNum + 1) % maximumNumberOfSpellSlots;

                                    pendingSpellSlotIndex = intSanctumSlotNum;
                                    shouldTriggerPacketUpdate = true;

                                    var slotNum = intSanctumSlotNum + 1;
                                    string? selectedSpellString = byPlayer.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromwandtier2-slot" + slotNum.ToString() + "-name_rm", dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString());
                                    byPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm", selectedSpellString);

                                    byPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", intSanctumSlotNum);


                                }

                                if (heldItem2.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                {
                                    maximumNumberOfSpellSlots = 3;

                                    int intSanctumSlotNum = byPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", 0);

                                    // Three slots cycle 0 to 1 to 2 and back. For example, from 2:
                                    // (2 + 1) % 3 = 0.
                                    intSanctumSlotNum = (intSanctumSlotNum + 1) % maximumNumberOfSpellSlots;

                                    pendingSpellSlotIndex = intSanctumSlotNum;
                                    shouldTriggerPacketUpdate = true;

                                    var slotNum = intSanctumSlotNum + 1;
                                    string? selectedSpellString = byPlayer.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromwandtier3-slot" + slotNum.ToString() + "-name_rm", dravolor.src.system.enums.spells.ESpellNames.transmutation3.ToString());
                                    byPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm", selectedSpellString);

                                    byPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", intSanctumSlotNum);


                                }


                                // Redraws the cast-bar HUD so the new slot shows while the player
                                // is still scrolling. LoadedGuis is copied with ToList, so the
                                // loop walks its own list rather than the live collection.
                                if (byPlayer.Entity.World.Side.IsClient())
                                {
                                    var allGuis = (api as ICoreClientAPI).Gui.LoadedGuis.ToList();
                                    foreach (var gui in allGuis)
                                    {
                                        if (gui is dravolor.src.client.HudPlayerCastBarRM)
                                        {
                                            (gui as dravolor.src.client.HudPlayerCastBarRM).ComposeGuisAll();
                                            (gui as dravolor.src.client.HudPlayerCastBarRM).ComposeGuisSelectedSpellIcon();
                                        }
                                    }
                                }

                            }

                            else if (args.delta > 0)
                            {
                                // A positive delta steps backward. Adding the slot count before
                                // the modulo keeps the result non-negative, because C# % returns a
                                // negative value for a negative left operand.
                                int maximumNumberOfSpellSlots = 3;

                                if (heldItem2.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                                {
                                    maximumNumberOfSpellSlots = 1;

                                    int intSanctumSlotNum = byPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", 0);

                                    // For tier 1, (0 - 1 + 1) % 1 = 0, so the index stays at 0, as
                                    // in the forward case.
                                    intSanctumSlotNum = (intSanctumSlotNum - 1 + maximumNumberOfSpellSlots) % maximumNumberOfSpellSlots;

                                    pendingSpellSlotIndex = intSanctumSlotNum;
                                    shouldTriggerPacketUpdate = true;

                                    var slotNum = intSanctumSlotNum + 1;
                                    string? selectedSpellString = byPlayer.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromwandtier1-slot" + slotNum.ToString() + "-name_rm", dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString());
                                    byPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm", selectedSpellString);

                                    byPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", intSanctumSlotNum);



                                }

                                if (heldItem2.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                                {
                                    maximumNumberOfSpellSlots = 2;

                                    int intSanctumSlotNum = byPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", 0);

                                    // For two slots, from 0: (0 - 1 + 2) % 2 = 1; from 1: (1 - 1 +
                                    // 2) % 2 = 0.
                                    intSanctumSlotNum = (intSanctumSlotNum - 1 + maximumNumberOfSpellSlots) % maximumNumberOfSpellSlots;

                                    pendingSpellSlotIndex = intSanctumSlotNum;
                                    shouldTriggerPacketUpdate = true;

                                    var slotNum = intSanctumSlotNum + 1;
                                    string? selectedSpellString = byPlayer.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromwandtier2-slot" + slotNum.ToString() + "-name_rm", dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString());
                                    byPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm", selectedSpellString);

                                    byPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", intSanctumSlotNum);


                                }

                                if (heldItem2.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                {
                                    maximumNumberOfSpellSlots = 3;

                                    int intSanctumSlotNum = byPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", 0);

                                    // From 0: (0 - 1 + 3) % 3 = 2, so the index wraps to the last
                                    // slot instead of becoming -1.
                                    intSanctumSlotNum = (intSanctumSlotNum - 1 + maximumNumberOfSpellSlots) % maximumNumberOfSpellSlots;

                                    pendingSpellSlotIndex = intSanctumSlotNum;
                                    shouldTriggerPacketUpdate = true;

                                    var slotNum = intSanctumSlotNum + 1;
                                    string? selectedSpellString = byPlayer.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromwandtier3-slot" + slotNum.ToString() + "-name_rm", dravolor.src.system.enums.spells.ESpellNames.transmutation3.ToString());
                                    byPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm", selectedSpellString);

                                    byPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", intSanctumSlotNum);


                                }


                                // Same HUD redraw as in the forward branch.
                                if (byPlayer.Entity.World.Side.IsClient())
                                {
                                    var allGuis = (api as ICoreClientAPI).Gui.LoadedGuis.ToList();
                                    foreach (var gui in allGuis)
                                    {
                                        if (gui is dravolor.src.client.HudPlayerCastBarRM)
                                        {
                                            (gui as dravolor.src.client.HudPlayerCastBarRM).ComposeGuisAll();
                                            (gui as dravolor.src.client.HudPlayerCastBarRM).ComposeGuisSelectedSpellIcon();
                                        }
                                    }
                                }




                            }
                            // Reached for any delta, including 0 when neither branch runs. It is
                            // read before the original OnMouseWheel executes, so it still holds
                            // the slot the player was on.
                            previousSlotId = byPlayer.InventoryManager.ActiveHotbarSlotNumber;
                            // Tells the postfix to restore previousSlotId after the original
                            // handler runs.
                            shouldCancelScroll = true;
                        }

                    }

                }
            }

            /// <summary>
            /// Runs after the original OnMouseWheel. When the prefix consumed the scroll, it sets
            /// the active hotbar slot back to the number the prefix saved, undoing the original's
            /// change.
            /// </summary>
            [HarmonyPostfix]
            [HarmonyPatch(typeof(HudHotbar), "OnMouseWheel")]
            public static void MouseWheelPostfix(MouseWheelEventArgs args)
            {

                if (shouldCancelScroll)
                {
                    IClientPlayer byPlayer = (api as ICoreClientAPI).World.Player;
                    byPlayer.InventoryManager.ActiveHotbarSlotNumber = previousSlotId;
                }
            }


            /// <summary>
            /// Postfix on the player-control tick. It sends the pending slot only once sneak is no
            /// longer held, so a run of wheel steps made while sneaking yields one send for the
            /// final index rather than one per step.
            /// </summary>
            [HarmonyPostfix]
            [HarmonyPatch(typeof(SystemPlayerControl), "OnGameTick")]
            public static void Harmony_SystemPlayerControl_OnGameTick_SpellCycling_Prefix(ref int ___forwardKey, ref int ___backwardKey, ref int ___leftKey, ref int ___rightKey, ref int ___sneakKey, ref int ___sprintKey, ref int ___jumpKey, ref int ___sittingKey, ref int ___ctrlKey, ref int ___shiftKey)
            {

                // The null-conditional chain lets this run on ticks before a client world or
                // player exists.
                IClientPlayer byPlayer = (api as ICoreClientAPI)?.World?.Player;

                // With no player or entity yet, nothing is done, and any pending flag is kept for
                // a later tick.
                if ((byPlayer == null) || (byPlayer.Entity == null))
                {
                    return;
                }

                // While sneak is held, the pending change is kept; it is sent on the first tick
                // after release.
                if (byPlayer.Entity.Controls.Sneak)
                {
                    return;
                }

                // Given the return above, the sneak test always holds here, so only the flag
                // decides.
                if (shouldTriggerPacketUpdate && !byPlayer.Entity.Controls.Sneak)
                {
                    // The flag and index are cleared before the hand check, so the change is
                    // consumed exactly once even when the hand turns out empty.
                    shouldTriggerPacketUpdate = false;

                    int tempCastingToolCurrentlySelectedSpellInt1 = pendingSpellSlotIndex;
                    // -1 marks that no index is pending.
                    pendingSpellSlotIndex = -1;

                    // If nothing is in hand when sneak is released, the pending change is dropped
                    // without sending.
                    if (byPlayer.Entity.ActiveHandItemSlot?.Itemstack == null)
                    {
                        return;
                    }

                    // The tier is read from the active-hand item's code path at send time, not
                    // from the item held while scrolling.
                    if (byPlayer.Entity.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                    {
                        ChangeToSelectSpellTier1(api as ICoreClientAPI, byPlayer.Entity, tempCastingToolCurrentlySelectedSpellInt1);
                    }

                    if (byPlayer.Entity.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                    {
                        ChangeToSelectSpellTier2(api as ICoreClientAPI, byPlayer.Entity, tempCastingToolCurrentlySelectedSpellInt1);
                    }

                    if (byPlayer.Entity.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                    {
                        ChangeToSelectSpellTier3(api as ICoreClientAPI, byPlayer.Entity, tempCastingToolCurrentlySelectedSpellInt1);
                    }

                }


            }



            #region "Changing the spell function in the wand, which also triggers the client GUI for the spell HUD and sends de packet to synch the spells"

            /// <summary>
            /// Builds the tier 1 spell packet for slot num, sends it on the client channel and
            /// redraws the cast-bar HUD. Values start as "nospell" with zero stats, and those are
            /// what is sent when num is not 0, 1 or 2.
            /// </summary>
            private static void ChangeToSelectSpellTier1(ICoreClientAPI capi, EntityPlayer playerIn, int num)
            {
                string tempStringName = "nospell";
                int tempIntSanctumSlot = 0;
                int tempIntManaCost = 0;
                float tempFloatCastTime = 0f;
                float tempFloatDuration = 0f;
                float tempFloatDamage = 0f;
                float tempFloatStats = 0f;
                float tempFloatEffect = 0f;
                float tempFloatRange = 0f;


                // Slots 0, 1 and 2 all read the transmutation1 dictionary entry; only the sanctum
                // slot number sent differs. The tier 1 wheel handler only ever produces 0.
                if (num == 0)
                {
                    tempStringName = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Id;
                    tempIntSanctumSlot = 0;
                    tempIntManaCost = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].ManaCost;
                    tempFloatCastTime = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].CastTime;
                    tempFloatDuration = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Duration;
                    tempFloatDamage = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Damage;
                    tempFloatStats = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Stats;
                    tempFloatEffect = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Effect;
                    tempFloatRange = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Range;
                }

                if (num == 1)
                {
                    tempStringName = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Id;
                    tempIntSanctumSlot = 1;
                    tempIntManaCost = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].ManaCost;
                    tempFloatCastTime = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].CastTime;
                    tempFloatDuration = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Duration;
                    tempFloatDamage = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Damage;
                    tempFloatStats = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Stats;
                    tempFloatEffect = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Effect;
                    tempFloatRange = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Range;
                }

                if (num == 2)
                {
                    tempStringName = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Id;
                    tempIntSanctumSlot = 2;
                    tempIntManaCost = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].ManaCost;
                    tempFloatCastTime = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].CastTime;
                    tempFloatDuration = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Duration;
                    tempFloatDamage = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Damage;
                    tempFloatStats = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Stats;
                    tempFloatEffect = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Effect;
                    tempFloatRange = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Range;
                }

                // One packet carries the spell name and sanctum slot together with all its stats.
                system.NetworkHandlerRM.clientChannel.SendPacket(new dravolor.src.system.PCPlayerCurrentlySelectedWandTier1SpellSlotNumber { inputStringName = tempStringName, inputIntSanctumSlot = tempIntSanctumSlot, inputIntManaCost = tempIntManaCost, inputFloatCastTime = tempFloatCastTime, inputFloatDuration = tempFloatDuration, inputFloatDamage = tempFloatDamage, inputFloatStats = tempFloatStats, inputFloatEffect = tempFloatEffect, inputFloatRange = tempFloatRange });

                // The HUD is redrawn after sending, so the icon reflects the slot just sent.
                if (playerIn.World.Side.IsClient())
                {
                    var allGuis = capi.Gui.LoadedGuis.ToList();
                    foreach (var gui in allGuis)
                    {
                        if (gui is dravolor.src.client.HudPlayerCastBarRM)
                        {
                            (gui as dravolor.src.client.HudPlayerCastBarRM).ComposeGuisAll();
                            (gui as dravolor.src.client.HudPlayerCastBarRM).ComposeGuisSelectedSpellIcon();
                        }
                    }
                }
            }



            /// <summary>
            /// Tier 2 counterpart of ChangeToSelectSpellTier1, sending a
            /// PCPlayerCurrentlySelectedWandTier2SpellSlotNumber packet. Unlike tier 1, its
            /// defaults come from the transmutation2 entry with slot 0, so a num outside 0 to 2
            /// sends transmutation2 in slot 0 rather than "nospell".
            /// </summary>
            private static void ChangeToSelectSpellTier2(ICoreClientAPI capi, EntityPlayer playerIn, int num)
            {
                string tempStringName = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Id;
                int tempIntSanctumSlot = 0;
                int tempIntManaCost = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].ManaCost;
                float tempFloatCastTime = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].CastTime;
                float tempFloatDuration = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Duration;
                float tempFloatDamage = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Damage;
                float tempFloatStats = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Stats;
                float tempFloatEffect = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Effect;
                float tempFloatRange = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Range;

                // Slot 0 reloads the same transmutation2 values as the defaults and sets slot 0
                // explicitly.
                if (num == 0)
                {
                    tempStringName = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Id;
                    tempIntSanctumSlot = 0;
                    tempIntManaCost = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].ManaCost;
                    tempFloatCastTime = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].CastTime;
                    tempFloatDuration = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Duration;
                    tempFloatDamage = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Damage;
                    tempFloatStats = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Stats;
                    tempFloatEffect = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Effect;
                    tempFloatRange = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation2.ToString()].Range;
                }

                // Slot 1 sends the serenity1 entry's values.
                if (num == 1)
                {
                    tempStringName = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.serenity1.ToString()].Id;
                    tempIntSanctumSlot = 1;
                    tempIntManaCost = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.serenity1.ToString()].ManaCost;
                    tempFloatCastTime = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.serenity1.ToString()].CastTime;
                    tempFloatDuration = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.serenity1.ToString()].Duration;
                    tempFloatDamage = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.serenity1.ToString()].Damage;
                    tempFloatStats = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.serenity1.ToString()].Stats;
                    tempFloatEffect = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.serenity1.ToString()].Effect;
                    tempFloatRange = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.serenity1.ToString()].Range;
                }

                // Slot 2 sends transmutation1's values with sanctum slot 2. The tier 2 wheel
                // handler only yields 0 or 1.
                if (num == 2)
                {
                    tempStringName = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Id;
                    tempIntSanctumSlot = 2;
                    tempIntManaCost = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].ManaCost;
                    tempFloatCastTime = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].CastTime;
                    tempFloatDuration = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Duration;
                    tempFloatDamage = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Damage;
                    tempFloatStats = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Stats;
                    tempFloatEffect = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Effect;
                    tempFloatRange = DravoLor.FullSpellDictionary[dravolor.src.system.enums.spells.ESpellNames.transmutation1.ToString()].Range;
                }

                // Same send-then-redraw order as tier 1.
                system.NetworkHandlerRM.clientChannel.SendPacket(new dravolor.src.system.PCPlayerCurrentlySelectedWandTier2SpellSlotNumber { inputStringName = tempStringName, inputIntSanctumSlot = tempIntSanctumSlot, inputIntManaCost = tempIntManaCost, inputFloatCastTime = tempFloatCastTime, inputFloatDuration = tempFloatDuration, inputFloatDamage = tempFloatDamage, inputFloatStats = tempFloatStats, inputFloatEffect = tempFloatEffect, inputFloatRange = tempFloatRange });


                if (playerIn.World.Side.IsClient())
                {
                    var allGuis = capi.Gui.LoadedGuis.ToList();
                    foreach (var gui in allGuis)
                    {
                        if (gui is dravolor.src.client.HudPlayerCastBarRM)
                        {
                            (gui as dravolor.src.client.HudPlayerCastBarRM).ComposeGuisAll();
                            (gui as dravolor.src.client.HudPlayerCastBarRM).ComposeGuisSelectedSpellIcon();
                        }
                    }
                }
            }





            #endregion





        }

    }

}
