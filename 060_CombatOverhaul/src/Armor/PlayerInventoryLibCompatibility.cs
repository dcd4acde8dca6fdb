/*
 * Links Combat Overhaul's armor and gear slots to the optional PlayerInventoryLib character
 * inventory, reaching that library only through reflection and type names. Patch adds a Harmony
 * prefix to the library slot's FitsSlot check, while RegisterSlots and RegisterIcons declare slot
 * groups, one armor slot per layer and zone, gear slots and their icons. The other public methods
 * read, equip and score armor whether the character inventory is Combat Overhaul's own
 * ArmorInventory or the library's inventory. Slot ids built by ArmorSlotId are parsed back by
 * TryParseArmorSlotId and TryParseGearSlotId, so that id format ties registration, lookup and
 * fitting together. RegisterSlots has to run before the library's slot system reports Ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CombatOverhaul.DamageSystems;
using CombatOverhaul.Utils;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace CombatOverhaul.Armor;

internal static class PlayerInventoryLibCompatibility
{
    public const string ModId = "playerinventorylib";
    private const string SlotPrefix = "combatoverhaul:";
    /// <summary>
    /// Armor slot ids are this prefix plus the lowercased layer and zone names, for example Outer
    /// and Torso give "combatoverhaul:armor-outer-torso".
    /// </summary>
    private const string ArmorSlotPrefix = "combatoverhaul:armor-";
    private const string GearSlotPrefix = "combatoverhaul:gear-";
    private const string ArmorGroupId = "combatoverhaul:armor";
    private const string GearGroupId = "combatoverhaul:gear";
    /// <summary>
    /// Reads ItemSlot's non-public inventory field. If the field is not found this stays null,
    /// GetSlotInventory returns null, and the fit check then skips its test for other armor already
    /// covering the same area.
    /// </summary>
    private static readonly FieldInfo? ItemSlotInventoryField = typeof(ItemSlot).GetField("inventory", BindingFlags.Instance | BindingFlags.NonPublic);

    public static bool IsActive(ICoreAPI api)
    {
        return api.ModLoader.IsModEnabled(ModId);
    }

    /// <summary>
    /// Slots are registered only when both the extended character inventory is in use and
    /// PlayerInventoryLib is enabled.
    /// </summary>
    public static bool ShouldLetPlayerInventoryLibOwnInventories(ICoreAPI api)
    {
        return CombatOverhaulSystem.ShouldUseExtendedCharacterInventory(api) && IsActive(api);
    }

    /// <summary>
    /// Does nothing when the library is not enabled. If the FitsSlot(ItemStack) overload cannot be
    /// found, it logs a warning and leaves the slot checks unpatched.
    /// </summary>
    public static void Patch(string harmonyId, ICoreAPI api)
    {
        if (!IsActive(api)) return;

        MethodInfo? fitsSlot = AccessTools.TypeByName("PlayerInventoryLib.PlayerInventorySlot")?.GetMethod(
            "FitsSlot",
            AccessTools.all,
            null,
            new[] { typeof(ItemStack) },
            null);

        if (fitsSlot == null)
        {
            LoggerUtil.Warn(api, typeof(PlayerInventoryLibCompatibility), "PlayerInventoryLib is active, but PlayerInventorySlot.FitsSlot was not found. CO slot compatibility will be incomplete.");
            return;
        }

        new Harmony(harmonyId).Patch(
            fitsSlot,
            prefix: new HarmonyMethod(AccessTools.Method(typeof(PlayerInventoryLibCompatibility), nameof(PlayerInventorySlot_FitsSlot_Prefix))));

        LoggerUtil.Notify(api, typeof(PlayerInventoryLibCompatibility), "Enabled optional PlayerInventoryLib compatibility for CO armor and gear slots.");
    }

    public static void Unpatch(string harmonyId)
    {
        MethodInfo? fitsSlot = AccessTools.TypeByName("PlayerInventoryLib.PlayerInventorySlot")?.GetMethod(
            "FitsSlot",
            AccessTools.all,
            null,
            new[] { typeof(ItemStack) },
            null);

        // Removes only the prefix owned by harmonyId. When the library type is absent, TypeByName
        // yields null and nothing is unpatched.
        if (fitsSlot != null) new Harmony(harmonyId).Unpatch(fitsSlot, HarmonyPatchType.Prefix, harmonyId);
    }

    public static void RegisterSlots(ICoreAPI api)
    {
        if (!ShouldLetPlayerInventoryLibOwnInventories(api)) return;

        object? slotsSystem = api.ModLoader.GetModSystem("PlayerInventoryLib.CharacterSlotsSystem");
        if (slotsSystem == null)
        {
            LoggerUtil.Warn(api, typeof(PlayerInventoryLibCompatibility), "PlayerInventoryLib is active, but CharacterSlotsSystem was not found. CO/Quivers slot registration was skipped.");
            return;
        }

        // The Ready flag is read by reflection. A missing property or a value that is not a bool
        // counts as not ready.
        bool ready = slotsSystem.GetType().GetProperty("Ready", AccessTools.all)?.GetValue(slotsSystem) as bool? == true;
        if (ready)
        {
            LoggerUtil.Warn(api, typeof(PlayerInventoryLibCompatibility), "PlayerInventoryLib CharacterSlotsSystem is already ready. CO/Quivers slot registration must happen before PlayerInventoryLib processes slots.");
            return;
        }

        Type? slotConfigType = AccessTools.TypeByName("PlayerInventoryLib.CharacterSlotConfig");
        Type? groupConfigType = AccessTools.TypeByName("PlayerInventoryLib.CharacterSlotGroupGuiConfig");
        if (slotConfigType == null || groupConfigType == null)
        {
            LoggerUtil.Warn(api, typeof(PlayerInventoryLibCompatibility), "PlayerInventoryLib slot registration API was not found. CO/Quivers slot registration was skipped.");
            return;
        }

        MethodInfo? registerSlot = slotsSystem.GetType().GetMethod(
            "RegisterPlayerInventorySlot",
            AccessTools.all,
            null,
            new[] { typeof(string), slotConfigType },
            null);

        MethodInfo? registerSlotGroup = slotsSystem.GetType().GetMethod(
            "RegisterSlotGroup",
            AccessTools.all,
            null,
            new[] { typeof(string), groupConfigType },
            null);

        if (registerSlot == null || registerSlotGroup == null)
        {
            LoggerUtil.Warn(api, typeof(PlayerInventoryLibCompatibility), "PlayerInventoryLib slot registration methods were not found. CO/Quivers slot registration was skipped.");
            return;
        }

        try
        {
            // The armor group gets priority 0.2 and the gear group 0.3.
            RegisterGroup(registerSlotGroup, slotsSystem, groupConfigType, ArmorGroupId, "Armor", 0.2f);
            RegisterGroup(registerSlotGroup, slotsSystem, groupConfigType, GearGroupId, "Gear", 0.3f);

            int armorSlotCount = 0;
            int gearSlotCount = 0;

            if (CombatOverhaulSystem.IsCombatOverhaulArmorSystemEnabled(api))
            {
                // There are three layers times eight zones, so 24 armor slots. Each step adds
                // 0.01, so priorities run from 0.2 to about 0.43 in fitting order, starting with
                // skin-head.
                float priority = 0.2f;
                foreach (ArmorLayers layer in OrderedLayersForFitting())
                {
                    foreach (DamageZone zone in OrderedZones())
                    {
                        string slotId = ArmorSlotId(layer, zone);
                        // Face and neck share the head icon, and arms and hands share the body
                        // icon. Every zone in OrderedZones has a case, so the null default is not
                        // reached from this loop.
                        string icon = zone switch
                        {
                            DamageZone.Head => "armorhead",
                            DamageZone.Face => "armorhead",
                            DamageZone.Neck => "armorhead",
                            DamageZone.Torso => "armorbody",
                            DamageZone.Arms => "armorbody",
                            DamageZone.Hands => "armorbody",
                            DamageZone.Legs => "armorlegs",
                            DamageZone.Feet => "armorlegs",
                            _ => null!
                        };

                        RegisterSlot(registerSlot, slotsSystem, slotConfigType, slotId, ArmorGroupId, priority, icon);
                        priority += 0.01f;
                        armorSlotCount++;
                    }
                }
            }

            if (CombatOverhaulSystem.ShouldUseExtendedCharacterInventory(api))
            {
                // Each of the 17 GearSlots entries gets its own priority, from 0.2 to about 0.36,
                // in the order GearSlots yields them.
                float priority = 0.2f;
                foreach ((string gearType, string icon) in GearSlots())
                {
                    RegisterSlot(registerSlot, slotsSystem, slotConfigType, GearSlotPrefix + gearType, GearGroupId, priority, icon);
                    priority += 0.01f;
                    gearSlotCount++;
                }
            }

            // The counters go up after each RegisterSlot call, including calls that returned early
            // because no config object could be created.
            LoggerUtil.Notify(api, typeof(PlayerInventoryLibCompatibility), $"Registered {armorSlotCount} CO armor slots and {gearSlotCount} gear slots with PlayerInventoryLib.");
        }
        catch (TargetInvocationException e) when (e.InnerException?.GetType().FullName == "PlayerInventoryLib.DuplicatedSlotIdException")
        {
            // Reflection wraps the library's exception in a TargetInvocationException, so the
            // duplicate case is recognised by the inner exception's full type name. Registration
            // stops at the first duplicate, and slots registered before it are left as they are.
            LoggerUtil.Warn(api, typeof(PlayerInventoryLibCompatibility), "PlayerInventoryLib already has one or more CO/Quivers slots registered. Skipping duplicate slot registration.");
        }
        catch (Exception e)
        {
            LoggerUtil.Warn(api, typeof(PlayerInventoryLibCompatibility), $"Failed to register CO/Quivers slots with PlayerInventoryLib: {e}");
        }
    }

    public static void RegisterIcons(ICoreAPI api)
    {
        // Needs the same two conditions as gear slot registration, the library being active and
        // the extended inventory being in use.
        if (!IsActive(api) || !CombatOverhaulSystem.ShouldUseExtendedCharacterInventory(api)) return;

        object? playerInventoryLibSystem = api.ModLoader.GetModSystem("PlayerInventoryLib.PlayerInventoryLibSystem");
        MethodInfo? registerSlotIcon = playerInventoryLibSystem?.GetType().GetMethod(
            "RegisterSlotIcon",
            AccessTools.all,
            null,
            new[] { typeof(AssetLocation) },
            null);

        if (registerSlotIcon == null) return;

        foreach ((_, string icon) in GearSlots())
        {
            // Only entries with a domain-qualified path are registered. The addBelt and
            // addBackpack entries carry null icons and are skipped here.
            if (icon == null || !icon.Contains(':')) continue;

            // Every registered icon string contains a domain before the colon, so the "game"
            // default domain passed here is not the one used.
            registerSlotIcon.Invoke(playerInventoryLibSystem, new object[] { AssetLocation.Create(icon, "game") });
        }
    }

    public static IEnumerable<ItemSlot> GetWearableSlots(EntityPlayer player)
    {
        // Returns every slot that holds an item, of any kind, from the character inventory. When
        // no inventory is found it returns an empty sequence.
        return GetCharacterInventory(player)?.Where(slot => slot?.Itemstack?.Item != null) ?? Array.Empty<ItemSlot>();
    }

    /// <summary>
    /// For Combat Overhaul's own inventory this passes the call on. For the library inventory it
    /// looks up the three layer slots for the zone, and DamageZone.None or any other inventory type
    /// gives an empty result.
    /// </summary>
    public static IEnumerable<ItemSlot> GetNotEmptyArmorSlots(IPlayer player, DamageZone zone)
    {
        IInventory inventory = player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName);
        if (inventory is ArmorInventory armorInventory)
        {
            return armorInventory.GetNotEmptyZoneSlots(zone);
        }

        if (!IsPlayerInventoryLibInventory(inventory) || zone == DamageZone.None) return Array.Empty<ItemSlot>();

        List<ItemSlot> notEmptySlots = new();
        // Slots are listed outer first, then middle, then skin.
        foreach (ArmorLayers layer in OrderedLayersForProtection())
        {
            ItemSlot? slot = GetPlayerInventoryLibSlot(inventory, ArmorSlotId(layer, zone));
            if (slot?.Itemstack?.Item != null) notEmptySlots.Add(slot);
        }

        return notEmptySlots;
    }

    public static bool TryEquipArmor(ItemSlot sourceSlot, EntityAgent byEntity, IPlayer player, ArmorType armorType)
    {
        IInventory? inventory = GetCharacterInventory(byEntity);
        if (inventory == null) return false;

        if (inventory is ArmorInventory armorInventory)
        {
            // Every slot whose contents would block the new piece is emptied first. Its stack goes
            // back to the player, or is dropped at the entity's block position when it cannot be
            // given.
            foreach (int index in armorInventory.GetSlotBlockingSlotsIndices(armorType))
            {
                ItemStack? inventoryStack = armorInventory[index].TakeOutWhole();
                if (inventoryStack != null)
                {
                    if (!player.InventoryManager.TryGiveItemstack(inventoryStack))
                        byEntity.Api.World.SpawnItemEntity(inventoryStack, byEntity.ServerPos.AsBlockPos);
                    armorInventory[index].MarkDirty();
                }
            }

            int armorSlotIndex = armorInventory.GetFittingSlotIndex(armorType);
            armorInventory[armorSlotIndex].TryFlipWith(sourceSlot);
            armorInventory[armorSlotIndex].MarkDirty();
            sourceSlot.MarkDirty();
            return true;
        }

        // The library path does the same work through slot ids. Blocking slots are found by
        // comparing the armor type of each stored stack with the type being equipped.
        if (!IsPlayerInventoryLibInventory(inventory)) return false;

        foreach (ItemSlot blockingSlot in GetBlockingArmorSlots(inventory, armorType))
        {
            ItemStack? inventoryStack = blockingSlot.TakeOutWhole();
            if (inventoryStack != null)
            {
                if (!player.InventoryManager.TryGiveItemstack(inventoryStack))
                    byEntity.Api.World.SpawnItemEntity(inventoryStack, byEntity.ServerPos.AsBlockPos);
                blockingSlot.MarkDirty();
            }
        }

        ItemSlot? armorSlot = GetFittingArmorSlot(inventory, armorType);
        // Returning false here happens after any blocking pieces have already been moved out.
        if (armorSlot == null) return false;

        // TryFlipWith swaps the source stack into the armor slot, and both slots are marked dirty
        // so the change is synced.
        armorSlot.TryFlipWith(sourceSlot);
        armorSlot.MarkDirty();
        sourceSlot.MarkDirty();
        return true;
    }

    /// <summary>
    /// Resistance values come from ArmorSlot's own method when the slot is one. Otherwise they come
    /// from the stack's modular armor or plain armor definition, and are then adjusted by
    /// QuenchableStatUtil.
    /// </summary>
    public static DamageResistData GetResists(ItemSlot slot, DamageZone zone)
    {
        if (slot is ArmorSlot armorSlot)
        {
            return armorSlot.GetResists(zone);
        }

        if (slot.Itemstack?.Item == null) return DamageResistData.Empty;

        DamageResistData resists;
        if (slot.Itemstack.Collectible is IModularArmor modularArmor)
        {
            // For modular armor, the layer comes from the slot when it can be parsed and the zone
            // is always the requested one. For example, slot "combatoverhaul:armor-middle-torso"
            // asked for Arms gives ArmorType(Middle, Arms).
            ArmorType armorType = TryGetArmorSlotType(slot, out ArmorType slotType)
                ? new ArmorType(slotType.Layers, zone)
                : new ArmorType(modularArmor.ArmorType.Layers, zone);

            resists = modularArmor.GetResists(slot, armorType);
        }
        else if ((slot.Itemstack.Collectible as IArmor ?? slot.Itemstack.Collectible.GetCollectibleBehavior<ArmorBehavior>(true)) is IArmor armor)
        {
            resists = armor.Resists;
        }
        else
        {
            return DamageResistData.Empty;
        }

        return QuenchableStatUtil.ApplyArmorProtection(slot.Itemstack, resists);
    }

    /// <summary>
    /// Harmony prefix. Returning false skips the library's own FitsSlot and uses __result.
    /// Returning true lets the original run for slots without an id or with ids this class does not
    /// own.
    /// </summary>
    private static bool PlayerInventorySlot_FitsSlot_Prefix(object __instance, ItemStack stack, ref bool __result)
    {
        string? slotId = GetPlayerInventoryLibSlotId(__instance);
        if (slotId == null) return true;

        // An armor slot accepts a stack only if the stack has a non-empty armor type, that type
        // intersects the slot's layer and zone, and no other armor slot already holds a piece
        // whose type intersects it.
        if (TryParseArmorSlotId(slotId, out ArmorType requestedArmorType))
        {
            if (!TryGetStackArmorType(stack, out ArmorType armorType))
            {
                __result = false;
                return false;
            }

            IInventory? inventory = GetSlotInventory(__instance as ItemSlot);
            __result = armorType.Intersect(requestedArmorType) &&
                       (inventory == null || CanHoldArmorPiece(inventory, armorType, __instance as ItemSlot));
            return false;
        }

        if (TryParseGearSlotId(slotId, out string gearType))
        {
            // For gear slots, TryParseGearSlotId has already folded miscgear1 to miscgear3 into
            // "miscgear", so all three accept the same gear type.
            __result = GearSlot.IsGearType(stack, gearType);
            return false;
        }

        return true;
    }

    private static IInventory? GetCharacterInventory(Entity entity)
    {
        // Prefers the inventory of the player inventory behavior. It falls back to the player's
        // own character inventory looked up by class name, and gives null for other entities.
        IInventory? inventory = entity.GetBehavior<EntityBehaviorPlayerInventory>()?.Inventory;
        inventory ??= entity is EntityPlayer player
            ? player.Player?.InventoryManager?.GetOwnInventory(GlobalConstants.characterInvClassName)
            : null;
        return inventory;
    }

    private static bool IsPlayerInventoryLibInventory(IInventory? inventory)
    {
        // The library inventory is recognised only by its full type name, so no compile-time
        // reference to the library is needed.
        return inventory?.GetType().FullName == "PlayerInventoryLib.CharacterInventory";
    }

    private static ItemSlot? GetPlayerInventoryLibSlot(IInventory inventory, string slotId)
    {
        MethodInfo? getSlot = inventory.GetType().GetMethod("GetSlot", AccessTools.all, null, new[] { typeof(string) }, null);
        // Calls the inventory's GetSlot(string) by reflection. A missing method or a result that
        // is not an ItemSlot gives null.
        if (getSlot?.Invoke(inventory, new object[] { slotId }) is not ItemSlot slot)
            return null;

        // The returned slot is kept only if its SlotId matches the requested id, ignoring case.
        // Otherwise the result is null.
        return string.Equals(GetPlayerInventoryLibSlotId(slot), slotId, StringComparison.OrdinalIgnoreCase) ? slot : null;
    }

    private static IInventory? GetSlotInventory(ItemSlot? slot)
    {
        return slot == null ? null : ItemSlotInventoryField?.GetValue(slot) as IInventory;
    }

    private static string? GetPlayerInventoryLibSlotId(object? slot)
    {
        // Null when the slot has no readable SlotId string property, which is how non-library
        // slots are told apart.
        return slot?.GetType().GetProperty("SlotId", AccessTools.all)?.GetValue(slot) as string;
    }

    private static void RegisterGroup(MethodInfo registerGroup, object slotsSystem, Type groupConfigType, string groupId, string text, float priority)
    {
        // Configs are made with their parameterless constructor. Properties the config type lacks
        // are silently skipped by SetProperty.
        object? groupConfig = Activator.CreateInstance(groupConfigType);
        if (groupConfig == null) return;

        SetProperty(groupConfig, "Text", text);
        SetProperty(groupConfig, "HideWhenNoSlotsShown", true);
        SetProperty(groupConfig, "Priority", priority);
        // Any exception thrown by the library arrives wrapped and is handled by RegisterSlots'
        // catch blocks.
        registerGroup.Invoke(slotsSystem, new object[] { groupId, groupConfig });
    }

    private static void RegisterSlot(MethodInfo registerSlot, object slotsSystem, Type slotConfigType, string slotId, string groupId, float priority, string icon)
    {
        object? slotConfig = Activator.CreateInstance(slotConfigType);
        if (slotConfig == null) return;

        SetProperty(slotConfig, "Priority", priority);
        SetProperty(slotConfig, "Disabled", false);
        SetProperty(slotConfig, "HiddenWhenDisabled", false);
        SetProperty(slotConfig, "Group", groupId);
        SetProperty(slotConfig, "Icon", icon);
        registerSlot.Invoke(slotsSystem, new object[] { slotId, slotConfig });
    }

    private static void SetProperty(object instance, string propertyName, object value)
    {
        // Does nothing if the property is not found. A value of the wrong type makes SetValue
        // throw.
        instance.GetType().GetProperty(propertyName, AccessTools.all)?.SetValue(instance, value);
    }

    /// <summary>
    /// Lists 17 gear types with their icon paths, in registration order. The belt and backpack
    /// entries have no icon.
    /// </summary>
    private static IEnumerable<(string gearType, string icon)> GearSlots()
    {
        yield return ("headgear", "combatoverhaul:textures/sloticons/gear-headgear.svg");
        yield return ("frontgear", "combatoverhaul:textures/sloticons/gear-frontgear.svg");
        yield return ("backgear", "combatoverhaul:textures/sloticons/gear-backgear.svg");
        yield return ("rightshouldergear", "combatoverhaul:textures/sloticons/gear-rightshouldergear.svg");
        yield return ("leftshouldergear", "combatoverhaul:textures/sloticons/gear-leftshouldergear.svg");
        yield return ("waistgear", "combatoverhaul:textures/sloticons/gear-waistgear.svg");
        yield return ("miscgear1", "combatoverhaul:textures/sloticons/gear-miscgear.svg");
        yield return ("miscgear2", "combatoverhaul:textures/sloticons/gear-miscgear.svg");
        yield return ("miscgear3", "combatoverhaul:textures/sloticons/gear-miscgear.svg");
        yield return ("addBeltLeft", null!);
        yield return ("addBeltRight", null!);
        yield return ("addBeltBack", null!);
        yield return ("addBeltFront", null!);
        yield return ("addBackpack1", null!);
        yield return ("addBackpack2", null!);
        yield return ("addBackpack3", null!);
        yield return ("addBackpack4", null!);
    }

    /// <summary>
    /// Yields lazily, so slots are tested one at a time while the caller empties them.
    /// </summary>
    private static IEnumerable<ItemSlot> GetBlockingArmorSlots(IInventory inventory, ArmorType armorType)
    {
        foreach (ItemSlot slot in GetPlayerInventoryLibArmorSlots(inventory))
        {
            if (slot.Itemstack?.Item != null && TryGetStackArmorType(slot.Itemstack, out ArmorType slotType) && slotType.Intersect(armorType))
                yield return slot;
        }
    }

    /// <summary>
    /// The candidate slot is left out, so a slot that already holds the piece being checked does
    /// not block itself.
    /// </summary>
    private static bool CanHoldArmorPiece(IInventory inventory, ArmorType armorType, ItemSlot? candidateSlot)
    {
        foreach (ItemSlot slot in GetPlayerInventoryLibArmorSlots(inventory))
        {
            if (slot != candidateSlot && slot.Itemstack?.Item != null && TryGetStackArmorType(slot.Itemstack, out ArmorType slotType) && slotType.Intersect(armorType))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the first existing slot, in Skin, Middle, Outer order and then zone order, whose
    /// single layer and zone intersect the armor type.
    /// </summary>
    private static ItemSlot? GetFittingArmorSlot(IInventory inventory, ArmorType armorType)
    {
        foreach (ArmorLayers layer in OrderedLayersForFitting())
        {
            foreach (DamageZone zone in OrderedZones())
            {
                ArmorType slotType = new(layer, zone);
                if (!armorType.Intersect(slotType)) continue;

                ItemSlot? slot = GetPlayerInventoryLibSlot(inventory, ArmorSlotId(layer, zone));
                if (slot != null) return slot;
            }
        }

        return null;
    }

    /// <summary>
    /// Yields only the armor slot ids the library inventory actually has, in fitting order.
    /// </summary>
    private static IEnumerable<ItemSlot> GetPlayerInventoryLibArmorSlots(IInventory inventory)
    {
        foreach (ArmorLayers layer in OrderedLayersForFitting())
        {
            foreach (DamageZone zone in OrderedZones())
            {
                ItemSlot? slot = GetPlayerInventoryLibSlot(inventory, ArmorSlotId(layer, zone));
                if (slot != null) yield return slot;
            }
        }
    }

    private static bool TryGetArmorSlotType(ItemSlot slot, out ArmorType armorType)
    {
        if (slot is ArmorSlot armorSlot)
        {
            armorType = armorSlot.ArmorType;
            return true;
        }

        // Slots that are not ArmorSlots are typed by parsing their library slot id.
        return TryParseArmorSlotId(GetPlayerInventoryLibSlotId(slot), out armorType);
    }

    private static bool TryGetStackArmorType(ItemStack? stack, out ArmorType armorType)
    {
        IArmor? armor = stack?.Collectible as IArmor ?? stack?.Collectible?.GetCollectibleBehavior<ArmorBehavior>(true);
        armorType = armor?.ArmorType ?? ArmorType.Empty;
        // A stack counts as armor only if it has an armor definition with at least one layer and
        // one zone.
        return armor != null && armorType.Layers != ArmorLayers.None && armorType.Slots != DamageZone.None;
    }

    private static bool TryParseArmorSlotId(string? slotId, out ArmorType armorType)
    {
        armorType = ArmorType.Empty;
        if (slotId == null || !slotId.StartsWith(ArmorSlotPrefix, StringComparison.OrdinalIgnoreCase)) return false;

        // Splits at the first dash only, so "outer-torso" gives "outer" and "torso". Each part is
        // then parsed as an enum name, ignoring case.
        string[] parts = slotId[ArmorSlotPrefix.Length..].Split('-', 2);
        if (parts.Length != 2) return false;

        if (!Enum.TryParse(parts[0], true, out ArmorLayers layer)) return false;
        if (!Enum.TryParse(parts[1], true, out DamageZone zone)) return false;

        armorType = new ArmorType(layer, zone);
        // armorType is already set even when the method returns false because the layer or zone is
        // None.
        return layer != ArmorLayers.None && zone != DamageZone.None;
    }

    private static bool TryParseGearSlotId(string? slotId, out string gearType)
    {
        gearType = "";
        if (slotId == null || !slotId.StartsWith(GearSlotPrefix, StringComparison.OrdinalIgnoreCase)) return false;

        gearType = slotId[GearSlotPrefix.Length..];
        // miscgear1 to miscgear3 all become "miscgear", so they match one gear type.
        if (gearType.StartsWith("miscgear", StringComparison.OrdinalIgnoreCase)) gearType = "miscgear";

        // An id that is just the prefix leaves an empty type and is rejected.
        return gearType.Length > 0;
    }

    private static string ArmorSlotId(ArmorLayers layer, DamageZone zone)
    {
        return ArmorSlotPrefix + layer.ToString().ToLowerInvariant() + "-" + zone.ToString().ToLowerInvariant();
    }

    /// <summary>
    /// Skin to outer order, used for registration, slot listing and picking the first fitting slot.
    /// </summary>
    private static IEnumerable<ArmorLayers> OrderedLayersForFitting()
    {
        yield return ArmorLayers.Skin;
        yield return ArmorLayers.Middle;
        yield return ArmorLayers.Outer;
    }

    /// <summary>
    /// Outer to skin order, used when listing armor that protects a zone.
    /// </summary>
    private static IEnumerable<ArmorLayers> OrderedLayersForProtection()
    {
        yield return ArmorLayers.Outer;
        yield return ArmorLayers.Middle;
        yield return ArmorLayers.Skin;
    }

    private static IEnumerable<DamageZone> OrderedZones()
    {
        yield return DamageZone.Head;
        yield return DamageZone.Face;
        yield return DamageZone.Neck;
        yield return DamageZone.Torso;
        yield return DamageZone.Arms;
        yield return DamageZone.Hands;
        yield return DamageZone.Legs;
        yield return DamageZone.Feet;
    }
}
