/*
 * Makes the visor toggle work with Combat Overhaul, whose armor inventory can hold a helmet in
 * several layer and zone slots. A Harmony prefix on VisorActionsNetwork.OnClientRequest finds
 * those slots through reflection and toggles the first visored helmet. It then returns false so
 * the original handler is skipped. It returns true, falling back to the original, when the mod is
 * off or the slots can't be resolved. CombatOverhaulGearSlots turns each layer and zone number
 * into that mod's enum values and calls its static IndexFromArmorType to get the slot index.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace VisoredHelmets.compatibility
{
    [HarmonyPatch(typeof(VisoredHelmets.VisorActionsNetwork), "OnClientRequest")]
    internal class CombatOverhaulCompatibility
    {
        /// <summary>
        /// Harmony injects the private serverChannel and serverApi fields by their
        /// triple-underscore names, and the running object as __instance; the first two parameters
        /// mirror the original method's arguments.
        /// </summary>
        static bool Prefix(IPlayer fromPlayer, VisorRequest networkRequest, ref IServerNetworkChannel ___serverChannel, ref ICoreServerAPI ___serverApi, VisorActionsNetwork __instance)
        {
            // The patch is only applied when combatoverhaulfork is enabled, so this is a second
            // guard.
            if (!___serverApi.ModLoader.IsModEnabled("combatoverhaulfork"))
                return true;

            // CO has made the helmets available in all helmet slots, so choose the first visored helmet found rather than assuming a slot index.
            if (!CombatOverhaulGearSlots.TryGetHelmetSlots(GetGearInventory(fromPlayer.Entity), out ItemSlot[] slots))
                return true;

            // visoredSlot gets the first slot whose visor variant is closed or opened.
            // targetedSlot keeps the last non-empty slot seen before that and matters only when no
            // visored helmet is found.
            ItemSlot visoredSlot = null;
            VisorResponse res = new VisorResponse();
            ItemSlot targetedSlot = null;

            foreach (ItemSlot slot in slots)
            {
                if (slot.Empty)
                    continue;

                Vintagestory.API.Datastructures.OrderedDictionary<string, string> slotVariants = slot.Itemstack.Collectible.VariantStrict;

                if (slotVariants.Get("visor") == "closed" || slotVariants.Get("visor") == "opened")
                {
                    visoredSlot = slot;
                    break;
                }

                targetedSlot = slot;
            }

            // Example: only an unvisored helmet is worn, so targetedSlot is set and visoredSlot is
            // null, giving novisorinslot. If all six slots are empty, the reply is nohelmetinslot.
            if (visoredSlot == null)
            {
                if (targetedSlot != null)
                {
                    res = new VisorResponse() { errorCode = "visorhelmets:ingameerror-novisorinslot" };
                    ___serverChannel.SendPacket(res, fromPlayer as IServerPlayer);
                    return false;
                }

                res = new VisorResponse() { errorCode = "visorhelmets:ingameerror-nohelmetinslot" };
                ___serverChannel.SendPacket(res, fromPlayer as IServerPlayer);
                return false;
            }

            // From here the swap matches the original handler but acts on visoredSlot and plays
            // the sound through __instance.
            Vintagestory.API.Datastructures.OrderedDictionary<string, string> variants = visoredSlot.Itemstack.Collectible.VariantStrict;

            //Step 1: Check strings in variants for visor closed.
            if (variants.Get("visor") == "closed")
            {
                //Step 2: Create new dictionary copy of variants.
                Dictionary<string,string> sliceVariants = new Dictionary<string, string> { { variants.GetKeyAtIndex(0), variants.GetValueAtIndex(0) }, { variants.GetKeyAtIndex(1), variants.GetValueAtIndex(1) }, { variants.GetKeyAtIndex(2), variants.GetValueAtIndex(2) } };
                //Step 3: Remove "visor":"closed" from dictionary.
                sliceVariants.Remove("visor");
                //Step 4: Add "visor":"opened" to dictionary.
                sliceVariants.Add("visor", "opened");

                //Step 5: Create new itemstack with both no variants and attributes.
                ItemStack itemStack = new ItemStack(___serverApi.World.GetItem(visoredSlot.Itemstack.Collectible.CodeWithVariants(sliceVariants)), 1);
                //Step 6: Store attributes from slot itemstack.
                ITreeAttribute attribs = visoredSlot.Itemstack.Attributes;
                //Step 7: Overwrite slot itemstack with new itemstack.
                visoredSlot.Itemstack.SetFrom(itemStack);
                //Step 8: Overwrite attributes on slot itemstack with saved attributes.
                visoredSlot.Itemstack.Attributes = attribs;
                //Step 9: Mark slot dirty
                visoredSlot.MarkDirty();
                //Step 10: Play sound
                __instance.PlaySound(true, fromPlayer);
            }
            else if (variants.Get("visor") == "opened")
            {
                //Step 2: Create new dictionary copy of variants.
                Dictionary<string,string> sliceVariants = new Dictionary<string, string> { { variants.GetKeyAtIndex(0), variants.GetValueAtIndex(0) }, { variants.GetKeyAtIndex(1), variants.GetValueAtIndex(1) }, { variants.GetKeyAtIndex(2), variants.GetValueAtIndex(2) } };
                //Step 3: Remove "visor":"opened" from dictionary.
                sliceVariants.Remove("visor");
                //Step 4: Add "visor":"closed" to dictionary.
                sliceVariants.Add("visor", "closed");

                //Step 5: Create new itemstack with both no variants and attributes.
                ItemStack itemStack = new ItemStack(___serverApi.World.GetItem(visoredSlot.Itemstack.Collectible.CodeWithVariants(sliceVariants)), 1);
                //Step 6: Store attributes from slot itemstack.
                ITreeAttribute attribs = visoredSlot.Itemstack.Attributes;
                //Step 7: Overwrite slot itemstack with new itemstack.
                visoredSlot.Itemstack.SetFrom(itemStack);
                //Step 8: Overwrite attributes on slot itemstack with saved attributes.
                visoredSlot.Itemstack.Attributes = attribs;
                //Step 9: Mark slot dirty
                visoredSlot.MarkDirty();
                //Step 10: Play sound
                __instance.PlaySound(false, fromPlayer);
            }
            else
            {
                //Neither state (No Visor)
                res = new VisorResponse() { errorCode = "visorhelmets:ingameerror-novisorinslot" };
                ___serverChannel.SendPacket(res, fromPlayer as IServerPlayer);
            }
            // Every path past the slot lookup returns false, so the original handler never runs as
            // well and toggles nothing a second time.
            return false;
        }

        /// <summary>
        /// Returns null when the entity has no player inventory behavior; TryGetHelmetSlots treats
        /// a null inventory as failure.
        /// </summary>
        static InventoryBase GetGearInventory(Entity entity)
        {
            EntityBehaviorPlayerInventory behavior = entity.GetBehavior<EntityBehaviorPlayerInventory>();
            return behavior == null ? null : behavior.Inventory;
        }
    }

    /// <summary>
    /// Reaches Combat Overhaul's armor types by name through reflection, so this code needs no
    /// compile-time reference to that mod.
    /// </summary>
    internal static class CombatOverhaulGearSlots
    {
        const string ArmorLayersTypeName = "CombatOverhaul.Armor.ArmorLayers";
        const string DamageZoneTypeName = "CombatOverhaul.DamageSystems.DamageZone";

        /// <summary>
        /// Searched in this order, outer layer before middle and head before face before neck, and
        /// the order decides which visored helmet wins. The constants below are compile-time
        /// values, so this earlier initializer still sees them. They are passed as raw enum values.
        /// </summary>
        static readonly (int Layer, int Zone)[] HelmetSlots = { (OuterLayer, HeadZone), (OuterLayer, FaceZone), (OuterLayer, NeckZone), (MiddleLayer, HeadZone), (MiddleLayer, FaceZone), (MiddleLayer, NeckZone) };
        const int OuterLayer = 4;
        const int MiddleLayer = 2;
        const int HeadZone = 1;
        const int FaceZone = 2;
        const int NeckZone = 4;

        /// <summary>
        /// All or nothing: if any of the six lookups fails, slots stays empty and the method
        /// returns false.
        /// </summary>
        public static bool TryGetHelmetSlots(InventoryBase inventory, out ItemSlot[] slots)
        {
            slots = Array.Empty<ItemSlot>();

            if (inventory is null || !TryGetIndexMethod(inventory.GetType(), out MethodInfo indexMethod, out Type layerType, out Type zoneType))
                return false;

            ItemSlot[] foundSlots = new ItemSlot[HelmetSlots.Length];
            for (int i = 0; i < HelmetSlots.Length; i++)
            {
                if (!TryGetSlot(inventory, indexMethod, layerType, zoneType, HelmetSlots[i].Layer, HelmetSlots[i].Zone, out ItemSlot slot))
                    return false;

                foundSlots[i] = slot;
            }

            slots = foundSlots;
            return true;
        }

        static bool TryGetIndexMethod(Type armorInventoryType, out MethodInfo indexMethod, out Type layerType, out Type zoneType)
        {
            indexMethod = null;
            // Looks up the enum types in the assembly of the inventory's runtime type; if that
            // assembly lacks them, both lookups return null and the method fails.
            layerType = armorInventoryType.Assembly.GetType(ArmorLayersTypeName);
            zoneType = armorInventoryType.Assembly.GetType(DamageZoneTypeName);

            if (layerType is null || zoneType is null)
                return false;

            // Needs a public static IndexFromArmorType whose parameters are exactly (layer type,
            // zone type).
            indexMethod = armorInventoryType.GetMethod("IndexFromArmorType", BindingFlags.Public | BindingFlags.Static, null, new Type[] { layerType, zoneType }, null);
            return indexMethod is not null;
        }

        static bool TryGetSlot(InventoryBase inventory, MethodInfo indexMethod, Type layerType, Type zoneType, int layer, int zone, out ItemSlot slot)
        {
            slot = null;

            try
            {
                // Enum.ToObject does not check that a value is defined, so a mismatched number
                // gets past this point and only shows in the returned index.
                object layerArgument = Enum.ToObject(layerType, layer);
                object zoneArgument = Enum.ToObject(zoneType, zone);
                object indexValue = indexMethod.Invoke(null, new object[] { layerArgument, zoneArgument });

                // A non-int result, or an index outside 0 to Count-1, counts as failure.
                if (indexValue is not int index || index < 0 || index >= inventory.Count)
                    return false;

                slot = inventory[index];
                return slot is not null;
            }
            catch
            {
                // Any reflection or invocation exception, including one thrown inside
                // IndexFromArmorType, becomes false.
                return false;
            }
        }
    }
}
