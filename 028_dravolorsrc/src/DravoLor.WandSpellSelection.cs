/*
 * Keeps the hotbar fixed while scrolling is blocked, and turns a wand spell slot choice into a
 * server packet plus a cast bar redraw. A Harmony postfix runs after the game's hotbar mouse-wheel
 * handler. When the shared shouldCancelScroll flag is set, it writes previousSlotId back as the
 * active hotbar slot. Each of the three tier methods maps a slot number of 0, 1 or 2 to a
 * FullSpellDictionary entry and copies that entry's fields into a tier-specific packet. It sends
 * the packet on NetworkHandlerRM.clientChannel and then recomposes every loaded
 * HudPlayerCastBarRM. The string properties at the end hold one name per tier and per spell field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using HarmonyLib;
using dravolor.src.client;
using dravolor.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;


namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        #region Harmony Patching

        #region Harmony Patching #1 - In Regards to Hud Hotbar - Client


        public partial class HudHotbar_Patches_ForWand
        {
            /// <summary>
            /// Being a postfix, this runs after the game's own OnMouseWheel has already moved the
            /// active slot. So it can only undo the scroll by writing the slot back, not stop the
            /// original handler from running.
            /// </summary>
            [HarmonyPostfix]
            [HarmonyPatch(typeof(Vintagestory.Client.NoObf.HudHotbar), nameof(Vintagestory.Client.NoObf.HudHotbar.OnMouseWheel))] //this one worked for when you scroll the hotbar
            public static void MouseWheelPostfix(MouseWheelEventArgs args)
            {
                {
                    // When the flag is false the method does nothing, and the slot the game picked
                    // from the wheel stays selected.
                    if (shouldCancelScroll)
                    {
                        // The patched HudHotbar is a client HUD class, so DravoLor.api is
                        // read as the client API here. The `as` cast yields null for any other API
                        // type, and the World access on the same line would then throw.
                        IClientPlayer player = (DravoLor.api as ICoreClientAPI).World.Player;
                        // Example: previousSlotId is 2 and the player scrolls down. The original
                        // handler sets the active slot to 3, then this line sets it back to 2, so
                        // the hotbar looks as if it never moved.
                        player.InventoryManager.ActiveHotbarSlotNumber = previousSlotId; // force active hotbar index back to desired
                        return;
                    }
                }
            }

            /// <summary>
            /// new passive set of code for change to select spell tier 1 input key numbers [entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm]
            /// </summary>
            private static void ChangeToSelectSpellTier1(ICoreClientAPI capi, EntityPlayer playerIn, int slotIndex)
            {
                // These defaults are what the packet carries when slotIndex is not 0, 1 or 2: the name
                // "nospell", slot 0 and every number zero. So an out-of-range key still sends a
                // packet and still redraws the cast bar.
                string stringName = "nospell";
                int intSlot = 0;
                int intManaCost = 0;
                float floatCastTime = 0;
                float floatDuration = 0;
                float floatDamage = 0;
                float floatStats = 0;
                float floatEffect = 0;
                float floatRange = 0;

                // The three checks are separate ifs rather than else-ifs, but slotIndex can match at
                // most one of them, so exactly one block or none overwrites the defaults.
                if (slotIndex == 0)
                {
                    // Each field is a fresh dictionary lookup keyed by the enum member's
                    // ToString() name. If FullSpellDictionary has no entry under that name, the
                    // indexer throws KeyNotFoundException, and the method stops before anything is
                    // sent or redrawn.
                    stringName = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Id;
                    intSlot = 0;
                    intManaCost = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].ManaCost;
                    floatCastTime = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].CastTime;
                    floatDuration = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Duration;
                    floatDamage = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Damage;
                    floatStats = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Stats;
                    floatEffect = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Effect;
                    floatRange = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Range;
                }
                // Slot 1 reads the same transmutation1 entry as slot 0. Only intSlot changes, so
                // the server receives slot number 1 with the same spell values.
                if (slotIndex == 1)
                {

                    stringName = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Id;
                    intSlot = 1;
                    intManaCost = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].ManaCost;
                    floatCastTime = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].CastTime;
                    floatDuration = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Duration;
                    floatDamage = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Damage;
                    floatStats = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Stats;
                    floatEffect = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Effect;
                    floatRange = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Range;
                }
                // Slot 2 also reads the transmutation1 entry, with intSlot set to 2.
                if (slotIndex == 2)
                {
                    stringName = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Id;
                    intSlot = 2;
                    intManaCost = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].ManaCost;
                    floatCastTime = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].CastTime;
                    floatDuration = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Duration;
                    floatDamage = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Damage;
                    floatStats = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Stats;
                    floatEffect = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Effect;
                    floatRange = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Range;
                }

                // The packet goes out before the HUD is recomposed. The slot number travels in
                // inputIntSanctumSlot, and each local variable maps one-to-one onto the packet
                // field with the matching suffix.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedWandTier1SpellSlotNumber()
                {
                    inputStringName = stringName,
                    inputIntSanctumSlot = intSlot,
                    inputIntManaCost = intManaCost,
                    inputFloatCastTime = floatCastTime,
                    inputFloatDuration = floatDuration,
                    inputFloatDamage = floatDamage,
                    inputFloatStats = floatStats,
                    inputFloatEffect = floatEffect,
                    inputFloatRange = floatRange
                });

                //! ! ! recomposing the spell icon inside the hud cast bar
                if (playerIn.World.Side.IsClient())
                {
                    // ToList takes a copy of the loaded dialogs. If LoadedGuis changes while the
                    // cast bars recompose, the foreach still walks a stable list.
                    IEnumerable<GuiDialog> loadedGuis = capi.Gui.LoadedGuis.ToList(); //!!!

                    // Every loaded dialog is checked, so if more than one HudPlayerCastBarRM is
                    // open, each one is recomposed. If none is open, the loop does nothing.
                    foreach (var dialog in loadedGuis) //? check all dialogies in current game (near like able to find them all anyhow)
                        if (dialog is HudPlayerCastBarRM hudPlayerCastBarRM) //? will return true for such such cases, using pattern matching, seeing it as this type, !(bang) is false is null as in NOT
                        {
                            // Full composition runs first and the selected spell icon second, for
                            // each matching cast bar.
                            hudPlayerCastBarRM.ComposeGuisAll();
                            hudPlayerCastBarRM.ComposeGuisSelectedSpellIcon();
                        }
                }
            }
            /// <summary>
            /// new passive set of code for change to select spell tier 2 input key numbers
            /// </summary>
            private static void ChangeToSelectSpellTier2(ICoreClientAPI capi, EntityPlayer playerIn, int slotIndex)
            {
                // Unlike tier 1, the defaults are transmutation2's values with slot 0. So a slotIndex
                // outside 0–2 sends exactly what slotIndex 0 sends, rather than a "nospell" packet.
                // These lookups can throw KeyNotFoundException just like the ones below.
                string stringName = FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Id;
                int intSlot = 0;
                int intManaCost = FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].ManaCost;
                float floatCastTime = FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].CastTime;
                float floatDuration = FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Duration;
                float floatDamage = FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Damage;
                float floatStats = FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Stats;
                float floatEffect = FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Effect;
                float floatRange = FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Range;

                // Slot 0 reassigns the same transmutation2 values the defaults already hold, with
                // intSlot 0.
                if (slotIndex == 0)
                {
                    stringName = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Id;
                    intSlot = 0;
                    intManaCost = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].ManaCost;
                    floatCastTime = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].CastTime;
                    floatDuration = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Duration;
                    floatDamage = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Damage;
                    floatStats = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Stats;
                    floatEffect = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Effect;
                    floatRange = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation2.ToString()].Range;
                }
                // Example: slotIndex 1 sends serenity1's id, mana cost, cast time, duration, damage,
                // stats, effect and range with inputIntSanctumSlot 1 in a tier 2 packet.
                if (slotIndex == 1)
                {

                    stringName = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity1.ToString()].Id;
                    intSlot = 1;
                    intManaCost = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity1.ToString()].ManaCost;
                    floatCastTime = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity1.ToString()].CastTime;
                    floatDuration = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity1.ToString()].Duration;
                    floatDamage = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity1.ToString()].Damage;
                    floatStats = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity1.ToString()].Stats;
                    floatEffect = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity1.ToString()].Effect;
                    floatRange = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity1.ToString()].Range;
                }
                // Slot 2 on this tier reads the transmutation1 entry and sends it with intSlot 2.
                if (slotIndex == 2)
                {
                    stringName = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Id;
                    intSlot = 2;
                    intManaCost = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].ManaCost;
                    floatCastTime = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].CastTime;
                    floatDuration = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Duration;
                    floatDamage = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Damage;
                    floatStats = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Stats;
                    floatEffect = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Effect;
                    floatRange = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation1.ToString()].Range;
                }

                // Same send as tier 1, but the packet type is the tier 2 one. The fields and their
                // mapping are identical.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedWandTier2SpellSlotNumber()
                {
                    inputStringName = stringName,
                    inputIntSanctumSlot = intSlot,
                    inputIntManaCost = intManaCost,
                    inputFloatCastTime = floatCastTime,
                    inputFloatDuration = floatDuration,
                    inputFloatDamage = floatDamage,
                    inputFloatStats = floatStats,
                    inputFloatEffect = floatEffect,
                    inputFloatRange = floatRange
                });

                //! ! ! recomposing the spell icon inside the hud cast bar
                if (playerIn.World.Side.IsClient())
                {
                    // This is a copy of LoadedGuis, as in tier 1, so the loop does not walk the
                    // live collection.
                    IEnumerable<GuiDialog> loadedGuis = capi.Gui.LoadedGuis.ToList(); //!!!

                    foreach (var dialog in loadedGuis) //? check all dialogies in current game (near like able to find them all anyhow)
                        if (dialog is HudPlayerCastBarRM hudPlayerCastBarRM) //? will return true for such such cases, using pattern matching, seeing it as this type, !(bang) is false is null as in NOT
                        {
                            // Each cast bar is recomposed in the same order as tier 1: everything
                            // first, then the selected spell icon.
                            hudPlayerCastBarRM.ComposeGuisAll();
                            hudPlayerCastBarRM.ComposeGuisSelectedSpellIcon();
                        }
                }
            }
            /// <summary>
            /// new passive set of code for change to select spell tier 3 input key numbers
            /// </summary>
            private static void ChangeToSelectSpellTier3(ICoreClientAPI capi, EntityPlayer playerIn, int slotIndex)
            {
                // The defaults hold transmutation3's values at slot 0, so any slotIndex outside 0–2
                // behaves like slotIndex 0. A missing dictionary entry makes these lookups throw before
                // a packet is built.
                string stringName = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Id;
                int intSlot = 0;
                int intManaCost = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].ManaCost;
                float floatCastTime = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].CastTime;
                float floatDuration = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Duration;
                float floatDamage = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Damage;
                float floatStats = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Stats;
                float floatEffect = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Effect;
                float floatRange = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Range;

                // Slot 0 writes the same transmutation3 values back, with intSlot 0.
                if (slotIndex == 0)
                {
                    stringName = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Id;
                    intSlot = 0;
                    intManaCost = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].ManaCost;
                    floatCastTime = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].CastTime;
                    floatDuration = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Duration;
                    floatDamage = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Damage;
                    floatStats = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Stats;
                    floatEffect = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Effect;
                    floatRange = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.transmutation3.ToString()].Range;
                }
                // Example: slotIndex 1 fills every field from serenity2 and sets intSlot to 1.
                if (slotIndex == 1)
                {

                    stringName = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity2.ToString()].Id;
                    intSlot = 1;
                    intManaCost = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity2.ToString()].ManaCost;
                    floatCastTime = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity2.ToString()].CastTime;
                    floatDuration = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity2.ToString()].Duration;
                    floatDamage = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity2.ToString()].Damage;
                    floatStats = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity2.ToString()].Stats;
                    floatEffect = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity2.ToString()].Effect;
                    floatRange = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.serenity2.ToString()].Range;
                }
                // Slot 2 fills every field from entropy1 and sets intSlot to 2. On this tier, each
                // of the three slots reads a different dictionary entry.
                if (slotIndex == 2)
                {
                    stringName = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.entropy1.ToString()].Id;
                    intSlot = 2;
                    intManaCost = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.entropy1.ToString()].ManaCost;
                    floatCastTime = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.entropy1.ToString()].CastTime;
                    floatDuration = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.entropy1.ToString()].Duration;
                    floatDamage = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.entropy1.ToString()].Damage;
                    floatStats = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.entropy1.ToString()].Stats;
                    floatEffect = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.entropy1.ToString()].Effect;
                    floatRange = DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.entropy1.ToString()].Range;
                }

                // The tier 3 packet type is sent with the same field mapping as the other two
                // tiers.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedWandTier3SpellSlotNumber()
                {
                    inputStringName = stringName,
                    inputIntSanctumSlot = intSlot,
                    inputIntManaCost = intManaCost,
                    inputFloatCastTime = floatCastTime,
                    inputFloatDuration = floatDuration,
                    inputFloatDamage = floatDamage,
                    inputFloatStats = floatStats,
                    inputFloatEffect = floatEffect,
                    inputFloatRange = floatRange
                });

                //! ! ! recomposing the spell icon inside the hud cast bar
                if (playerIn.World.Side.IsClient())
                {
                    // The dialog list is copied before the loop here as well.
                    IEnumerable<GuiDialog> loadedGuis = capi.Gui.LoadedGuis.ToList(); //!!!

                    foreach (var dialog in loadedGuis) //? check all dialogies in current game (near like able to find them all anyhow)
                        if (dialog is HudPlayerCastBarRM hudPlayerCastBarRM) //? will return true for such such cases, using pattern matching, seeing it as this type, !(bang) is false is null as in NOT
                        {
                            // All matching cast bars are recomposed, full first and then the
                            // selected spell icon, just as on the other tiers.
                            hudPlayerCastBarRM.ComposeGuisAll();
                            hudPlayerCastBarRM.ComposeGuisSelectedSpellIcon();
                        }
                }
            }


            /// <summary>
            /// These are getter-only auto-properties, initialised once per type and never
            /// reassigned. They follow the pattern
            /// entitybehavior-castingtoolwandtierN-currentlyselectedspell-&lt;field&gt;_rm. This
            /// first group covers tier 1's name, mana cost, slot, cast time, duration, damage,
            /// stats, effect and range.
            /// </summary>
            protected static string CastingToolWandTier1CurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellManaCostTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-manacost_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellSanctumSlotTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellCastTimeTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-casttime_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellDurationTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-duration_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellDamageTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-damage_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellStatsTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-stats_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellEffectTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-effect_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellRangeTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-range_rm";
            /// <summary>
            /// This is the tier 2 group. It has the same nine fields as tier 1, and only the tier
            /// number in the string differs.
            /// </summary>
            protected static string CastingToolWandTier2CurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellManaCostTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-manacost_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellSanctumSlotTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellCastTimeTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-casttime_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellDurationTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-duration_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellDamageTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-damage_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellStatsTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-stats_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellEffectTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-effect_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellRangeTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-range_rm";
            /// <summary>
            /// This is the tier 3 group, again with the same nine fields. Changing a string here
            /// changes the name for that tier and field only.
            /// </summary>
            protected static string CastingToolWandTier3CurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellManaCostTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-manacost_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellSanctumSlotTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellCastTimeTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-casttime_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellDurationTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-duration_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellDamageTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-damage_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellStatsTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-stats_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellEffectTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-effect_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellRangeTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-range_rm";
        }
        #endregion

        #endregion
    }
}
