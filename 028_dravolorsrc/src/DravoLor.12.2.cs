/*
 * Adds the mod's player behaviors on the client and patches the game's client input handling
 * through Harmony. One prefix on the player-control tick rewrites the movement, sprint and jump
 * key fields while confusion, fatigue or silence is on the player. It keeps static flags so each
 * field is written only when a state starts or ends. While sneaking with a spellcasting tool, the
 * hotbar mouse-wheel prefix cycles the selected sanctum slot, updates watched attributes and
 * redraws the cast bar, and the matching postfix puts the hotbar selection back. The chosen slot
 * is held as pending, and a postfix on the control tick sends it to the server in one packet once
 * sneak is released.
 */
using HarmonyLib;
using dravolor.src.client;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.item.tool;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Client;
using Vintagestory.Client.NoObf;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// Attaches the magic knowledge, buff and pet behaviors to the local player entity, each
        /// only when it is not already present, so calling this again does not stack duplicates.
        /// When the player has no entity yet, nothing happens, the void vault step included, so it
        /// only takes effect on a call made after the entity exists.
        /// </summary>
        private void AddMissingPlayerBehaviors(IClientPlayer iClientPlayer)
        {
            if (iClientPlayer.Entity != null)
            {
                EntityPlayer ep_player = iClientPlayer.Entity;
                if (!ep_player.HasBehavior<EntityBehaviorMagicKnowledgeRM>())
                {
                    ep_player.AddBehavior(new EntityBehaviorMagicKnowledgeRM(ep_player));
                }
                if (!ep_player.HasBehavior<EntityBehaviorBuffSystemRM>())
                {
                    ep_player.AddBehavior(new EntityBehaviorBuffSystemRM(ep_player));
                }
                if (!ep_player.HasBehavior<EntityBehaviorPetSystemRM>())
                {
                    ep_player.AddBehavior(new EntityBehaviorPetSystemRM(ep_player));
                }

                RunVoidVaultPlayerInventory(iClientPlayer);
            }
        }

        /// <summary>
        /// Grouped under the "Client" patch category, so these patches take part only where that
        /// category is patched.
        /// </summary>
        [HarmonyPatch]
        [HarmonyPatchCategory("Client")]
        public class SystemPlayerControlPatches{

            //INTERNAL FLAGS TO REMEMBER INPUT STATE
            private static bool ConfusionActive { get; set; }
            /// <summary>
            /// Each flag is static and survives between ticks. It records that the key fields were
            /// already rewritten for that debuff, so the prefix writes them once when the debuff
            /// starts and once when it ends, and leaves the fields alone on the ticks in between.
            /// </summary>
            private static bool FatigueActive { get; set; }
            private static bool WhisperingVoidActive { get; set; }

            /// <summary>
            /// Runs before each player-control tick and changes the control system's private
            /// key-code fields through the triple-underscore ref parameters, which Harmony binds to
            /// the instance fields of those names. Restored fields take their code from the current
            /// hotkey mapping, so a key rebound while a debuff is on is picked up when the debuff
            /// ends.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(typeof(SystemPlayerControl), nameof(SystemPlayerControl.OnGameTick))]
            public static void Harmony_SystemPlayerControl_OnGameTick_Prefix(
                ref int ___forwardKey, ref int ___backwardKey,
                ref int ___leftKey, ref int ___rightKey,
                ref int ___sneakKey, ref int ___sprintKey,
                ref int ___jumpKey, ref int ___sittingKey,
                ref int ___ctrlKey, ref int ___shiftKey
            ){

                // Like the spell-cycling postfix, this returns early while the local player
                // entity is not ready.
                EntityPlayer iEntityPlayer = (DravoLor.api as ICoreClientAPI)?.World?.Player?.Entity;
                if (iEntityPlayer == null){
                    return;
                }
                // A missing timer reads as 0, which counts as not confused; any positive value
                // means the debuff is on.
                int int_Confused = iEntityPlayer.WatchedAttributes.GetInt("entitybehavior-debuff-confusion-timer_rm",0);

                //CONFUSED FLIP MOVEMENT KEYS
                if (!ConfusionActive && int_Confused > 0){
                    // Swaps forward with backward and left with right by loading each field with
                    // the code bound to the opposite direction. The forward field gets the
                    // walkbackward key, so pressing that key moves the player forward, and
                    // likewise for the other three.
                    ___forwardKey = ScreenManager.hotkeyManager.HotKeys["walkbackward"].CurrentMapping.KeyCode;
                    ___backwardKey = ScreenManager.hotkeyManager.HotKeys["walkforward"].CurrentMapping.KeyCode;
                    ___leftKey = ScreenManager.hotkeyManager.HotKeys["walkright"].CurrentMapping.KeyCode;
                    ___rightKey = ScreenManager.hotkeyManager.HotKeys["walkleft"].CurrentMapping.KeyCode;
                    ConfusionActive = true;
                }
                // Puts the normal mappings back once the timer is 0 or missing; clearing the flag
                // keeps this from repeating on later ticks.
                if (ConfusionActive && !(int_Confused > 0))
                {
                    ___forwardKey = ScreenManager.hotkeyManager.HotKeys["walkforward"].CurrentMapping.KeyCode;
                    ___backwardKey = ScreenManager.hotkeyManager.HotKeys["walkbackward"].CurrentMapping.KeyCode;
                    ___leftKey = ScreenManager.hotkeyManager.HotKeys["walkleft"].CurrentMapping.KeyCode;
                    ___rightKey = ScreenManager.hotkeyManager.HotKeys["walkright"].CurrentMapping.KeyCode;
                    ConfusionActive = false;
                }

                //Fatigue DISABLE SPRINT/JUMPING
                int int_Fatigued = iEntityPlayer.WatchedAttributes.GetInt("entitybehavior-debuff-fatigue-timer_rm", 0);
                // Fatigue clears both sprint and jump, and the flag limits this to the tick on
                // which the timer is first seen positive.
                if (!FatigueActive &&  int_Fatigued > 0){
                    ___sprintKey = 0;
                    ___jumpKey = 0;
                    FatigueActive = true;
                }
                if (FatigueActive && !(int_Fatigued > 0)){
                    // Sprint is also cleared by silence, so it is only given back here when
                    // silence is not active.
                    if (!WhisperingVoidActive){
                        ___sprintKey = ScreenManager.hotkeyManager.HotKeys["sprint"].CurrentMapping.KeyCode;
                    }
                    // Jump is cleared only by fatigue, so it is restored here without checking
                    // silence.
                    ___jumpKey = ScreenManager.hotkeyManager.HotKeys["jump"].CurrentMapping.KeyCode;
                    FatigueActive = false;
                }

                //Whispering Void (Silence) DISABLE SPRINT ONLY
                bool bool_Silenced = iEntityPlayer.WatchedAttributes.HasAttribute(ESpellNames.whisperingvoid1.ToString());
                // Silence is detected by the presence of an attribute named after the spell, not
                // by a timer, so any value stored under that key counts as silenced.
                if(!WhisperingVoidActive && bool_Silenced){
                    ___sprintKey = 0;
                    WhisperingVoidActive = true;
                }

                // Because the fatigue block runs first, sprint still comes back when both debuffs
                // end on the same tick. The fatigue block skips sprint because silence is still
                // flagged, and then this block sees fatigue already cleared and restores it. If
                // only fatigue ends, sprint stays 0 until silence ends here.
                if(WhisperingVoidActive && !bool_Silenced){
                    // Sprint is restored from the hotkey manager only when fatigue is not
                    // active.
                    if (!FatigueActive){
                        ___sprintKey = ScreenManager.hotkeyManager.HotKeys["sprint"].CurrentMapping.KeyCode;
                    }
                    WhisperingVoidActive = false;
                }
            }
        }

        [HarmonyPatch]
        [HarmonyPatchCategory("Client")]
        public partial class HudHotbar_Patches_ForStaff{

            /// <summary>
            /// Hotbar slot number taken before the original wheel handler runs and put back by the
            /// postfix; it stays -1 until the first cancelled scroll.
            /// </summary>
            private static int previousSlotId = -1;
            /// <summary>
            /// Set by the prefix and read by the postfix of the same wheel event. The prefix clears
            /// it first on every event, so a cancel never carries over to a later scroll.
            /// </summary>
            private static bool shouldCancelScroll = false;

            /// <summary>
            /// Runs before the hotbar's own wheel handling and never skips it. It acts only when
            /// the active hotbar slot holds a spellcasting tool and the player is sneaking;
            /// otherwise shouldCancelScroll stays false and the hotbar scrolls as usual.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(
                typeof(HudHotbar),
                nameof(HudHotbar.OnMouseWheel)
            )]
            public static void MouseWheelPrefix(MouseWheelEventArgs args){

                IClientPlayer iClientPlayer = (DravoLor.api as ICoreClientAPI).World.Player;
                shouldCancelScroll = false;

                if (iClientPlayer != null){
                    ItemSlot itemSlot = iClientPlayer.InventoryManager.ActiveHotbarSlot;

                    if (itemSlot?.Itemstack != null){
                        if (itemSlot.Itemstack.Collectible is ItemToolSpellcastingRM){
                            if (iClientPlayer.Entity.Controls.Sneak){
                                // Wheel down (negative delta) moves to the next sanctum slot and
                                // wheel up to the previous one. A zero delta changes no slot but
                                // still cancels the hotbar scroll below.
                                if (args.delta < 0){

                                    //CYCLE VARIABLES FOR TOOL TYPES
                                    int int_SlotCycleMax = 6;

                                    // The slot count comes from the item code path: 2 for
                                    // apprentice, 4 for magician, 6 for archmage and 6 when none
                                    // match. The checks run in order, so if a path held several
                                    // markers the last match would win.
                                    if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-apprentice-")){
                                        int_SlotCycleMax = 2;
                                    }
                                    if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-magician-")){
                                        int_SlotCycleMax = 4;
                                    }
                                    if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-archmage-")){
                                        int_SlotCycleMax = 6;
                                    }

                                    //GET CURRENT SELECTED SANCTUM SLOT
                                    int int_CurrentSlot = iClientPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm",0);

                                    //INCREMENT VARIABLE PLUS WRAP AROUND FUNCTION
                                    int_CurrentSlot = (int_CurrentSlot+1) % int_SlotCycleMax;

                                    //SET SPELL SLOT TO CHANGE AND TRIGGER PACKET UPDATE
                                    pendingSpellSlotIndex = int_CurrentSlot;
                                    // The slot was wrapped just above. With an apprentice tool at
                                    // slot 1, (1 + 1) % 2 gives 0. A slot left over from a larger
                                    // tool also lands in range: slot 5 gives 6 % 2 = 0. No packet
                                    // goes out here; the tick postfix sends it after sneak is
                                    // released.
                                    shouldTriggerPacketUpdate = true;

                                    //SET SELECTED SPELL NAME CLIENT-SIDE SO CAN IS UPDATED SOON
                                    int int_CurrentSlot4SpellName = int_CurrentSlot + 1;
                                    // Sanctum attribute keys are numbered from 1 while the slot
                                    // index starts at 0, so slot index 0 reads the slot1 name. An
                                    // empty slot falls back to nospell.
                                    string string_SpellCurrentClient = iClientPlayer.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot" + int_CurrentSlot4SpellName.ToString() + "-name_rm",ESpellNames.nospell.ToString());
                                    // Writing the name and slot straight into the local watched
                                    // attributes lets the cast bar redrawn below show the new
                                    // choice right away, without waiting for the packet.
                                    iClientPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm",string_SpellCurrentClient);
                                    iClientPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm",int_CurrentSlot);

                                    //LOAD GUISETC
                                    if (iClientPlayer.Entity.World.Side.IsClient()){
                                        // ToList copies the loaded dialogs before iterating. Each
                                        // cast bar dialog found is recomposed in full and then has
                                        // its selected-spell icon recomposed.
                                        foreach (GuiDialog guiDialog in (DravoLor.api as ICoreClientAPI).Gui.LoadedGuis.ToList()){
                                            if (guiDialog is HudPlayerCastBarRM){
                                                ((HudPlayerCastBarRM)guiDialog).ComposeGuisAll();
                                                ((HudPlayerCastBarRM)guiDialog).ComposeGuisSelectedSpellIcon();
                                            }
                                        }
                                    }
                                }
                                else if (args.delta > 0){
                                    //CYCLE VARIABLES FOR TOOL TYPES
                                    int int_SlotCycleMax = 6;

                                    if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-apprentice-")){
                                        int_SlotCycleMax = 2;
                                    }
                                    if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-magician-")){
                                        int_SlotCycleMax = 4;
                                    }
                                    if (itemSlot.Itemstack.Collectible.Code.Path.Contains("-archmage-")){
                                        int_SlotCycleMax = 6;
                                    }

                                    //GET CURRENT SELECTED SANCTUM SLOT
                                    int int_CurrentSlot = iClientPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm",0);

                                    //DECREMENT VARIABLE PLUS WRAP AROUND FUNCTION
                                    int_CurrentSlot = (int_CurrentSlot - 1 + int_SlotCycleMax) % int_SlotCycleMax;

                                    //SET SPELL SLOT TO CHANGE AND TRIGGER PACKET UPDATE
                                    pendingSpellSlotIndex = int_CurrentSlot;
                                    // Adding the count before the modulo keeps the result
                                    // non-negative, since C# % keeps the sign of the left operand.
                                    // Slot 0 of a magician tool gives (0 - 1 + 4) % 4 = 3,
                                    // wrapping to the last slot.
                                    shouldTriggerPacketUpdate = true;

                                    //SET SELECTED SPELL NAME CLIENT-SIDE SO CAN IS UPDATED SOON
                                    int int_CurrentSlot4SpellName = int_CurrentSlot + 1;
                                    string string_SpellCurrentClient = iClientPlayer.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot" + int_CurrentSlot4SpellName.ToString() + "-name_rm",ESpellNames.nospell.ToString());
                                    iClientPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm",string_SpellCurrentClient);
                                    iClientPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm",int_CurrentSlot);

                                    //LOAD GUISETC
                                    if (iClientPlayer.Entity.World.Side.IsClient()){
                                        foreach (GuiDialog guiDialog in (DravoLor.api as ICoreClientAPI).Gui.LoadedGuis.ToList()){
                                            if (guiDialog is HudPlayerCastBarRM){
                                                ((HudPlayerCastBarRM)guiDialog).ComposeGuisAll();
                                                ((HudPlayerCastBarRM)guiDialog).ComposeGuisSelectedSpellIcon();
                                            }
                                        }
                                    }
                                }

                                // Taken here, before the original handler runs, so the postfix can
                                // undo the hotbar slot change the wheel would make.
                                previousSlotId = iClientPlayer.InventoryManager.ActiveHotbarSlotNumber;
                                shouldCancelScroll = true;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Runs after the hotbar's own wheel handling and sets the active slot back to the one
            /// recorded by the prefix, so a sneak-scroll with a spellcasting tool changes only the
            /// spell slot. The flag is left set here; the next prefix clears it.
            /// </summary>
            [HarmonyPostfix]
            [HarmonyPatch(
                typeof(HudHotbar),
                nameof(HudHotbar.OnMouseWheel)
            )]
            public static void MouseWheelPostfix(MouseWheelEventArgs args){
                if (shouldCancelScroll){
                    IClientPlayer iClientPlayer = (DravoLor.api as ICoreClientAPI).World.Player;
                    iClientPlayer.InventoryManager.ActiveHotbarSlotNumber = previousSlotId;
                }
            }

            /// <summary>
            /// Runs after every player-control tick and sends the pending spell slot chosen by the
            /// wheel prefix. Because it returns while sneak is held, any number of scroll steps
            /// lead to a single packet, for the slot showing when sneak is released.
            /// </summary>
            [HarmonyPostfix]
            [HarmonyPatch(
                typeof(SystemPlayerControl), 
                nameof(SystemPlayerControl.OnGameTick)
            )]
            public static void Harmony_SystemPlayerControl_OnGameTick_SpellCycling_Prefix(
                ref int ___forwardKey, ref int ___backwardKey,
                ref int ___leftKey, ref int ___rightKey,
                ref int ___sneakKey, ref int ___sprintKey,
                ref int ___jumpKey, ref int ___sittingKey,
                ref int ___ctrlKey, ref int ___shiftKey
            ){

                ICoreClientAPI capi = DravoLor.api as ICoreClientAPI;
                if (capi?.World?.Player == null || capi.World.Player.Entity == null){
                    return;
                }

                //Prevent patch if actively using sneak cycle
                if (capi.World.Player.Entity.Controls.Sneak){
                    return;
                }

                // The flag is cleared before sending, so the send happens on one tick only, even
                // though this postfix runs on every tick.
                if(shouldTriggerPacketUpdate && !capi.World.Player.Entity.Controls.Sneak){
                    shouldTriggerPacketUpdate = false;
                    int int_CurrentSlot = pendingSpellSlotIndex;
                    pendingSpellSlotIndex = -1;
                    ChangeToSelectSpell(DravoLor.api as ICoreClientAPI,capi.World.Player.Entity,int_CurrentSlot);
                }
            }

            /// <summary>
            /// Collects the stored values of the memorized spell in sanctum slot num (0 to 5, read
            /// from the attribute keys numbered num + 1), sends them to the server in one packet
            /// and redraws the cast bar. For num 2, for example, every read uses the slot3 keys.
            /// </summary>
            private static void ChangeToSelectSpell(ICoreClientAPI capi, EntityPlayer playerIn, int num){
                // These defaults are sent only when num matches none of the six slot branches.
                string spellName = "nospell";
                int sanctumSlot = 0;
                int int_ManaCost = 0;
                float float_CastTime = 0f;
                float float_Duration = 0f;
                float float_Damage = 0f;
                float float_Stats = 0f;
                float float_Effect = 0f;
                float float_Range = 0f;

                if(num == 0){
                    // Unlike the wheel prefix, a missing name attribute gives null here rather
                    // than nospell, so null can reach the packet.
                    spellName = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", null);
                    // The slot number is read from the currently-selected attribute that the wheel
                    // prefix already wrote; the branch's own index is used only when that
                    // attribute is missing.
                    sanctumSlot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm",0);
                    int_ManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm",0);
                    float_CastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm",0);
                    float_Duration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm",0);
                    float_Damage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm",0);
                    float_Stats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm",0);
                    float_Effect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm",0);
                    float_Range = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm",0);
                }

                if (num == 1){
                    spellName = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm", null);
                    sanctumSlot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm",1);
                    int_ManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm",0);
                    float_CastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm",0);
                    float_Duration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-duration_rm",0);
                    float_Damage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-damage_rm",0);
                    float_Stats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-stats_rm",0);
                    float_Effect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-effect_rm",0);
                    float_Range = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot2-range_rm",0);
                }

                if (num == 2){
                    spellName = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot3-name_rm", null);
                    sanctumSlot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm",2);
                    int_ManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm",0);
                    float_CastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm",0);
                    float_Duration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-duration_rm",0);
                    float_Damage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-damage_rm",0);
                    float_Stats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-stats_rm",0);
                    float_Effect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-effect_rm",0);
                    float_Range = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot3-range_rm",0);
                }

                if (num == 3){
                    spellName = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot4-name_rm", null);
                    sanctumSlot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm",3);
                    int_ManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm",0);
                    float_CastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm",0);
                    float_Duration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-duration_rm",0);
                    float_Damage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-damage_rm",0);
                    float_Stats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-stats_rm",0);
                    float_Effect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-effect_rm",0);
                    float_Range = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot4-range_rm",0);
                }

                if (num == 4){
                    spellName = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot5-name_rm", null);
                    sanctumSlot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm",4);
                    int_ManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm",0);
                    float_CastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm",0);
                    float_Duration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-duration_rm",0);
                    float_Damage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-damage_rm",0);
                    float_Stats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-stats_rm",0);
                    float_Effect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-effect_rm",0);
                    float_Range = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot5-range_rm",0);
                }

                if (num == 5){
                    spellName = playerIn.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot6-name_rm", null);
                    sanctumSlot = playerIn.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm",5);
                    int_ManaCost = playerIn.WatchedAttributes.GetInt("entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm",0);
                    float_CastTime = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm",0);
                    float_Duration = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-duration_rm",0);
                    float_Damage = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-damage_rm",0);
                    float_Stats = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-stats_rm",0);
                    float_Effect = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-effect_rm",0);
                    float_Range = playerIn.WatchedAttributes.GetFloat("entitybehavior-memorizedspellfromsanctum-slot6-range_rm",0);
                }

                // Every value read above travels in this single packet; nothing else in this
                // method talks to the server.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedSpellSlotNumber {
                    inputStringName = spellName,
                    inputIntSanctumSlot = sanctumSlot,
                    inputIntManaCost = int_ManaCost,
                    inputFloatCastTime = float_CastTime,
                    inputFloatDuration = float_Duration,
                    inputFloatDamage = float_Damage,
                    inputFloatStats = float_Stats,
                    inputFloatEffect = float_Effect,
                    inputFloatRange = float_Range
                });

                // Redraws each loaded cast bar dialog after the send, the same way the wheel
                // prefix does, so the HUD matches the slot just sent.
                if (playerIn.World.Side.IsClient()){
                    foreach (GuiDialog guiDialog in capi.Gui.LoadedGuis.ToList()){
                        if (guiDialog is HudPlayerCastBarRM){
                            ((HudPlayerCastBarRM)guiDialog).ComposeGuisAll();
                            ((HudPlayerCastBarRM)guiDialog).ComposeGuisSelectedSpellIcon();
                        }
                    }
                }
            }
        }
    }

}
