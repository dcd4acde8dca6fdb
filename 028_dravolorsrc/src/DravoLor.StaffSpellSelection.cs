/*
 * Client-side Harmony patches for choosing spells. A prefix on HudHotbar.OnMouseWheel acts only
 * while the player holds an ItemToolProtoWandRM and sneaks. It steps a per-tier selected-slot
 * index kept in the player's WatchedAttributes, stores the matching memorised spell name beside it
 * and passes the index to a tier-specific selection call. A staff helper, ChangeToSelectSpell,
 * maps a 0-based index to one of six memorised sanctum slots, gathers that slot's stats from the
 * same WatchedAttributes and sends them in one packet. Both paths end by recomposing every loaded
 * HudPlayerCastBarRM. The attribute keys are the shared state, so the index must be stepped and
 * written back before the cast bar is redrawn.
 */
#region 通用导入

using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using HarmonyLib;
using Vintagestory.Client.NoObf;

#endregion

#region 自定义导入

using dravolor.src.client;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.system;
using dravolor.src.system.enums.spells;

#endregion

namespace dravolor.src;

public partial class DravoLor : ModSystem
{
    [HarmonyPatch]
    public partial class HudHotbar_Patches_ForStaff
    {
        /// <summary>
        /// Attribute keys for the staff's currently selected spell, one for each value carried by
        /// the packet in ChangeToSelectSpell. The sanctum-slot key here is the same key
        /// ChangeToSelectSpell reads into sanctumslot.
        /// </summary>
        protected static string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm"; //name
        protected static string CastingToolCurrentlySelectedSpellManaCostTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-manacost_rm"; //manacost
        protected static string CastingToolCurrentlySelectedSpellSanctumSlotTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm"; //sanctumslot
        protected static string CastingToolCurrentlySelectedSpellCastTimeTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-casttime_rm"; //casttime
        protected static string CastingToolCurrentlySelectedSpellDurationTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-duration_rm"; //duration
        protected static string CastingToolCurrentlySelectedSpellDamageTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-damage_rm"; //damage
        protected static string CastingToolCurrentlySelectedSpellStatsTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-stats_rm"; //stats
        protected static string CastingToolCurrentlySelectedSpellEffectTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-effect_rm"; //effect
        protected static string CastingToolCurrentlySelectedSpellRangeTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-range_rm"; //range

        /// <summary>
        /// Takes slotIndex as a 0-based index into the six memorised sanctum slots. It reads that slot's
        /// name and stats from the player's WatchedAttributes, sends them to the server in one
        /// packet and then redraws the cast bar. The packet is sent even when slotIndex matches no slot.
        /// </summary>
        private static void ChangeToSelectSpell(ICoreClientAPI capi, EntityPlayer playerIn, int slotIndex)
        {
            // These defaults are what gets sent when slotIndex is outside 0..5: the name "nospell" and
            // every number zero. Keys that are missing inside a matched branch also read as zero
            // or null through GetInt and GetFloat.
            string spellname = "nospell";
            int iManaCost = 0;
            int sanctumslot = 0;
            float iCastTime = 0;
            float iDuration = 0;
            float iDamage = 0;
            float iStats = 0;
            float iEffect = 0;
            float iRange = 0;

            // Each branch reads the keys of slot slotIndex+1. For example, slotIndex 3 reads every "slot4"
            // key. The branches are separate ifs, but the values of slotIndex cannot overlap, so at most
            // one of them runs.
            if(slotIndex == 0)
            {
                spellname = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm");
                // This reads the shared selected-slot key and not a per-slot key. The one-argument
                // GetInt falls back to 0, so in every branch the fallback equals slotIndex whenever
                // nothing is stored yet.
                sanctumslot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm");
                iManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm");
                iCastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm");
                iDuration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm");
                iDamage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm");
                iStats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm");
                iEffect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm");
                iRange = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm");
            }
            
            if(slotIndex == 1)
            {
                spellname = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm");
                // The stored selection wins when it exists. Only an absent key yields this
                // branch's index of 1.
                sanctumslot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 1);
                iManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm");
                iCastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm");
                iDuration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-duration_rm");
                iDamage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-damage_rm");
                iStats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-stats_rm");
                iEffect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-effect_rm");
                iRange = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-range_rm");
            }

            if (slotIndex == 2)
            {
                spellname = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot3-name_rm");
                sanctumslot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 2);
                iManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm");
                iCastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm");
                iDuration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-duration_rm");
                iDamage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-damage_rm");
                iStats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-stats_rm");
                iEffect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-effect_rm");
                iRange = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-range_rm");
            }

            if (slotIndex == 3)
            {
                spellname = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot4-name_rm");
                sanctumslot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 3);
                iManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm");
                iCastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm");
                iDuration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-duration_rm");
                iDamage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-damage_rm");
                iStats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-stats_rm");
                iEffect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-effect_rm");
                iRange = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-range_rm");
            }

            if (slotIndex == 4)
            {
                spellname = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot5-name_rm");
                sanctumslot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 4);
                iManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm");
                iCastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm");
                iDuration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-duration_rm");
                iDamage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-damage_rm");
                iStats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-stats_rm");
                iEffect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-effect_rm");
                iRange = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-range_rm");
            }

            if (slotIndex == 5)
            {
                spellname = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot6-name_rm");
                sanctumslot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 5);
                iManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm");
                iCastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm");
                iDuration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-duration_rm");
                iDamage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-damage_rm");
                iStats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-stats_rm");
                iEffect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-effect_rm");
                iRange = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-range_rm");
            }

            // Copies each gathered local into the matching packet field one to one. The name goes
            // in as a string, the mana cost and sanctum slot as ints and the five stats as floats.
            NetworkHandlerRM.clientChannel
                .SendPacket(new PCPlayerCurrentlySelectedSpellSlotNumber()
                {
                    inputStringName = spellname
                    , inputIntSanctumSlot = sanctumslot
                    , inputIntManaCost = iManaCost
                    , inputFloatCastTime = iCastTime
                    , inputFloatDuration = iDuration
                    , inputFloatDamage = iDamage
                    , inputFloatStats = iStats
                    , inputFloatEffect = iEffect
                    , inputFloatRange = iRange
                });

            // The cast bar is only recomposed when this entity's world is on the client side. The
            // loop walks a ToList copy, so the set of loaded GUIs can change during recomposition
            // without breaking the enumeration.
            if (playerIn.World.Side.IsClient())
            {
                foreach (var guis in capi.Gui.LoadedGuis.ToList())
                {
                    // Every loaded HudPlayerCastBarRM is refreshed, not only the first one found.
                    if (guis is HudPlayerCastBarRM rm_RPCCD_GUI)
                    {
                        rm_RPCCD_GUI.ComposeGuisAll();
                        rm_RPCCD_GUI.ComposeGuisSelectedSpellIcon();
                    }
                }
            }
        }
    }
    

    [HarmonyPatch]
    [HarmonyPatchCategory("Client")]
    public partial class HudHotbar_Patches_ForWand
    { 
        /// <summary>
        /// Static, so it is shared by every wheel event. It holds the active hotbar slot number
        /// from the last wheel event that the wand-and-sneak path handled.
        /// </summary>
        private static int previousSlotId;
        /// <summary>
        /// Reset to false at the start of every prefix call. It ends true only when a wand was held
        /// while sneaking, so a true value never carries over from an earlier event.
        /// </summary>
        private static bool shouldCancelScroll;

        // 预处理 (Prefix): 在原版方法运行「之前」执行
        [HarmonyPrefix]
        [HarmonyPatch(typeof(HudHotbar), "OnMouseWheel")]
        public static void MouseWheelPrefix(MouseWheelEventArgs args)
        {
            // The client API comes from the mod's static api field. The same cast is repeated
            // below for every tier-specific selection call.
            ICoreClientAPI capi = DravoLor.api as ICoreClientAPI;
            IClientPlayer player = capi.World.Player;
            shouldCancelScroll = false;
            if (player != null)
            {
                var slot = player.InventoryManager.ActiveHotbarSlot;
                // The null-conditional guards an empty hand. With no itemstack, nothing changes
                // and shouldCancelScroll stays false.
                if (slot?.Itemstack != null)
                {
                    // This is a type test, so items whose collectible derives from
                    // ItemToolProtoWandRM also qualify.
                    if (slot.Itemstack.Collectible is ItemToolProtoWandRM)
                    {
                        // Without sneak the wheel is left alone, so no selection state or cast bar
                        // is touched.
                        if (player.Entity.Controls.Sneak)
                        {
                            // A negative delta steps forward through the slots and a positive
                            // delta steps backward. A delta of exactly zero takes neither branch
                            // but still reaches the bookkeeping at the end.
                            if (args.delta < 0)
                            {
                                // The 3 is only a starting value. Each tier branch sets its own
                                // slot count, and the tier is chosen by a substring of the item
                                // code path: a path containing "-tier2" gives 2 slots. The three
                                // checks are separate ifs, so a path containing several tier
                                // markers would run each matching branch.
                                int neededSpellSlotMax = 3;//这只魔杖原型上的法术槽数：一环1，二环2，三环3。
                                if (slot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                                {
                                    neededSpellSlotMax = 1;
                                    // The stored index is 0-based and kept under a tier-specific
                                    // key, so each wand tier remembers its own selection. A
                                    // missing key reads as 0, the first slot.
                                    int currentspellslotIndex = player.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm");
                                    // Modulo wraps the index past the end. With one slot, (0+1)%1
                                    // is 0, so a tier-one wand always stays on its single slot.
                                    currentspellslotIndex = ((currentspellslotIndex + 1) % (neededSpellSlotMax)); //滚轮向下，顺序切换法术
                                    // The 1-based slot number builds the memorised-name key: index
                                    // 0 reads "slot1".
                                    int highspellslotsanctumslot = currentspellslotIndex + 1;
                                    // If nothing is memorised in that slot, the name falls back to
                                    // the tier's transmutation spell, written as its enum name.
                                    string newhighselectedspellnamestring = player.Entity.WatchedAttributes.GetString($"entitybehavior-memorizedspellfromwandtier1-slot{highspellslotsanctumslot}-name_rm", ESpellNames.transmutation1.ToString());
                                    // The name is written before the index, and both are written
                                    // before the tier-specific call, so anything that reads the
                                    // attributes during that call sees the new choice.
                                    player.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm", newhighselectedspellnamestring);
                                    player.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", currentspellslotIndex);
                                    ChangeToSelectSpellTier1(DravoLor.api as ICoreClientAPI, player.Entity, currentspellslotIndex);
                                }
                                if (slot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                                {
                                    neededSpellSlotMax = 2;
                                    int currentspellslotIndex = player.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm");
                                    // With two slots, stepping forward simply toggles the index: 0
                                    // becomes 1 and 1 becomes 0.
                                    currentspellslotIndex = ((currentspellslotIndex + 1) % (neededSpellSlotMax));
                                    int highspellslotsanctumslot = currentspellslotIndex + 1;
                                    string newhighselectedspellnamestring = player.Entity.WatchedAttributes.GetString($"entitybehavior-memorizedspellfromwandtier2-slot{highspellslotsanctumslot}-name_rm", ESpellNames.transmutation2.ToString());
                                    player.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm", newhighselectedspellnamestring);
                                    player.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", currentspellslotIndex);
                                    ChangeToSelectSpellTier2(DravoLor.api as ICoreClientAPI, player.Entity, currentspellslotIndex);
                                }
                                if (slot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                {
                                    neededSpellSlotMax = 3;
                                    int currentspellslotIndex = player.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm");
                                    // Forward wrap for three slots: index 2 gives (2+1)%3 = 0,
                                    // which returns to slot1.
                                    currentspellslotIndex = ((currentspellslotIndex + 1) % (neededSpellSlotMax));
                                    int highspellslotsanctumslot = currentspellslotIndex + 1;
                                    string newhighselectedspellnamestring = player.Entity.WatchedAttributes.GetString($"entitybehavior-memorizedspellfromwandtier3-slot{highspellslotsanctumslot}-name_rm", ESpellNames.transmutation3.ToString());
                                    player.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm", newhighselectedspellnamestring);
                                    player.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", currentspellslotIndex);
                                    ChangeToSelectSpellTier3(DravoLor.api as ICoreClientAPI, player.Entity, currentspellslotIndex);
                                }

                                // Runs whether or not a tier branch matched. A wand whose path has
                                // no tier marker still gets the cast bar recomposed, with no
                                // selection changed.
                                if (player.Entity.World.Side.IsClient())
                                {
                                    foreach (var guis in capi.Gui.LoadedGuis.ToList())
                                    {
                                        if (guis is HudPlayerCastBarRM rm_RPCCD_GUI)
                                        {
                                            rm_RPCCD_GUI.ComposeGuisAll();
                                            rm_RPCCD_GUI.ComposeGuisSelectedSpellIcon();
                                        }
                                    }
                                }
                            }
                            else if (args.delta > 0)
                            {
                                int neededSpellSlotMax = 3;//这只魔杖原型上的法术槽数：一环1，二环2，三环3。
                                if (slot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                                {
                                    neededSpellSlotMax = 1;
                                    int currentspellslotIndex = player.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm");
                                    // Adding the slot count before the modulo keeps the dividend
                                    // non-negative. C# % keeps the sign of the dividend, so (-1)%1
                                    // would be -1, while (0-1+1)%1 gives 0.
                                    currentspellslotIndex = ((currentspellslotIndex - 1 + neededSpellSlotMax) % neededSpellSlotMax); //滚轮向上，逆序切换法术
                                    int highspellslotsanctumslot = currentspellslotIndex + 1;
                                    string newhighselectedspellnamestring = player.Entity.WatchedAttributes.GetString($"entitybehavior-memorizedspellfromwandtier1-slot{highspellslotsanctumslot}-name_rm", ESpellNames.transmutation1.ToString());
                                    player.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm", newhighselectedspellnamestring);
                                    player.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", currentspellslotIndex);
                                    ChangeToSelectSpellTier1(DravoLor.api as ICoreClientAPI, player.Entity, currentspellslotIndex);
                                }
                                if (slot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                                {
                                    neededSpellSlotMax = 2;
                                    int currentspellslotIndex = player.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm");
                                    // Backward wrap for two slots: index 0 gives (0-1+2)%2 = 1,
                                    // the same result as stepping forward.
                                    currentspellslotIndex = ((currentspellslotIndex - 1 + neededSpellSlotMax) % neededSpellSlotMax);
                                    int highspellslotsanctumslot = currentspellslotIndex + 1;
                                    string newhighselectedspellnamestring = player.Entity.WatchedAttributes.GetString($"entitybehavior-memorizedspellfromwandtier2-slot{highspellslotsanctumslot}-name_rm", ESpellNames.transmutation2.ToString());
                                    player.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm", newhighselectedspellnamestring);
                                    player.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", currentspellslotIndex);
                                    ChangeToSelectSpellTier2(DravoLor.api as ICoreClientAPI, player.Entity, currentspellslotIndex);
                                }
                                if (slot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                {
                                    neededSpellSlotMax = 3;
                                    int currentspellslotIndex = player.Entity.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm");
                                    // Backward wrap for three slots: index 0 gives (0-1+3)%3 = 2,
                                    // which reads the "slot3" name below.
                                    currentspellslotIndex = ((currentspellslotIndex - 1 + neededSpellSlotMax) % neededSpellSlotMax);
                                    int highspellslotsanctumslot = currentspellslotIndex + 1;
                                    string newhighselectedspellnamestring = player.Entity.WatchedAttributes.GetString($"entitybehavior-memorizedspellfromwandtier3-slot{highspellslotsanctumslot}-name_rm", ESpellNames.transmutation3.ToString());
                                    player.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm", newhighselectedspellnamestring);
                                    player.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", currentspellslotIndex);
                                    ChangeToSelectSpellTier3(DravoLor.api as ICoreClientAPI, player.Entity, currentspellslotIndex);
                                }
                                // This is the same refresh as the forward branch, over a copied
                                // list of loaded GUIs and covering every HudPlayerCastBarRM
                                // present.
                                if (player.Entity.World.Side.IsClient())
                                {
                                    foreach (var guis in capi.Gui.LoadedGuis.ToList())
                                    {
                                        if (guis is HudPlayerCastBarRM rm_RPCCD_GUI)
                                        {
                                            rm_RPCCD_GUI.ComposeGuisAll();
                                            rm_RPCCD_GUI.ComposeGuisSelectedSpellIcon();
                                        }
                                    }
                                }
                            }
                            // Recorded for any wheel event that reached this point while sneaking
                            // with a wand, whatever the delta and whether or not a tier branch
                            // matched.
                            previousSlotId = player.InventoryManager.ActiveHotbarSlotNumber;
                            // Set last, after the selection and cast bar have been updated. It
                            // stays true until the next call to this prefix resets it.
                            shouldCancelScroll = true;
                        }
                    }
                }
            }
        }
    }
}
