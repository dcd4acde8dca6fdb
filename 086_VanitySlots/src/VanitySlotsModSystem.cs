/*
 * Draws items from Combat Overhaul's vanity inventory in place of the armour in the slot with the
 * same index, and can hide the backpack. Harmony prefixes on both addGearToShape overloads, a
 * transpiler on EntityBehaviorExtraSkinnable.OnTesselation and, when Player Model lib is enabled,
 * its wearable-item event each make this swap before a slot is drawn. A second transpiler adds the
 * vanity inventory to the inventory list built in ServerWorldPlayerData.ToPacketForOtherPlayers.
 * Start applies every patch once under the id "vanityslots", and Dispose removes the patches and
 * unsubscribes the event.
 */
using HarmonyLib;
using PlayerModelLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.Server;
using CombatOverhaul;
using CombatOverhaul.Utils;
using CombatOverhaul.Armor;
using CombatOverhaul.Vanity;

namespace VanitySlots
{
public sealed class VanitySlotsModSystem : ModSystem
{
    /// <summary>
    /// Set only after the Player Model lib subscription succeeds, so Dispose unsubscribes only what
    /// Start subscribed.
    /// </summary>
    Action? OnDispose;

    public override void Start(ICoreAPI api)
    {
        // Runs before the compatibility step, so the patches are in place even when that step
        // throws.
        HarmonyPatches.Patch("vanityslots", api);

        if (api.ModLoader.IsModEnabled("playermodellib"))
        {
            // Any exception from subscribing is logged and Start goes on; OnDispose then stays
            // null, so Dispose skips the unsubscribe.
            try
            {
                PlayerModelLibCompatEnable();
                OnDispose = PlayerModelLibCompatDisable;
            }
            catch (Exception ex)
            {
                api.Logger.Error($"[Vanity Slots] Error when adding compatibility with Player Model lib, try updating the lib to latest version.\nException: {ex}");
            }
        }
    }

    public override void Dispose()
    {
        HarmonyPatches.Unpatch("vanityslots");
        OnDispose?.Invoke();
    }

    private static void PlayerModelLibCompatEnable()
    {
        PlayerSkinBehavior.OnWearableItemProcessing += OnWearableItemProcessing;
    }

    private static void PlayerModelLibCompatDisable()
    {
        PlayerSkinBehavior.OnWearableItemProcessing -= OnWearableItemProcessing;
    }

    /// <summary>
    /// Does the same swap as the addGearToShape prefix, for Player Model lib. gearSlot is passed by
    /// ref, so assigning it makes the lib use the replacement slot. disableElements and
    /// keepElements are never changed.
    /// </summary>
    private static void OnWearableItemProcessing(Entity entity, PlayerSkinBehavior behavior, ref ItemSlot? gearSlot, ref string?[] disableElements, ref string?[] keepElements)
    {
        if (entity is not EntityPlayer player) return;

        // A backpack slot is swapped for an empty DummySlot when the player's hide-backpack flag
        // is set. Backpack slots never take part in the vanity swap.
        if (gearSlot!.Inventory is InventoryPlayerBackPacks)
        {
            if (entity.WatchedAttributes?.GetBool("combatoverhaul:hide-backpack", false) ?? false)
            {
                gearSlot = new DummySlot();
            }
            return;
        }

        if (gearSlot.Inventory is not ArmorInventory) return;

        VanityInventory? vanityInventory = player.Player.GetVanityInventory();
        if (vanityInventory is null) return;

        // The vanity inventory is indexed by the armour inventory's slot ids, so armour slot 3
        // reads vanityInventory[3].
        int slotId = gearSlot.Inventory.GetSlotId(gearSlot);

        ItemSlot vanitySlot = vanityInventory[slotId];
        if (vanitySlot.Itemstack is not null)
        {
            gearSlot = vanitySlot;
        }

        // Even an empty vanity slot replaces the armour when it reports Hide, so the armour piece
        // is swapped for that empty slot.
        if (vanitySlot is ISlotContentCanHide hidden && hidden.Hide)
        {
            gearSlot = vanitySlot;
        }
    }
}

static class HarmonyPatches
{
    /// <summary>
    /// Cached handle to the per-slot overload, which the second prefix calls through reflection to
    /// draw vanity items.
    /// </summary>
    private static readonly MethodInfo _addGearToShape = typeof(EntityBehaviorContainer).GetMethod("addGearToShape", AccessTools.all,
        new Type[] { typeof(Shape), typeof(ItemSlot), typeof(string), typeof(string), typeof(bool).MakeByRefType(), typeof(string[]).MakeByRefType(), typeof(Dictionary<string, StepParentElementTo>) })!;

    private static ICoreAPI? _api;
    /// <summary>
    /// Stops double patching. A second Patch call only replaces _api, and Unpatch does nothing
    /// unless Patch has run.
    /// </summary>
    private static bool _patched = false;

    public static void Patch(string harmonyId, ICoreAPI api)
    {
        _api = api;
        if (_patched) return;
        _patched = true;

        // This overload takes a single gear slot, and its prefix swaps that slot.
        new Harmony(harmonyId).Patch(
            original: typeof(EntityBehaviorContainer).GetMethod("addGearToShape", AccessTools.all,
            new Type[] { typeof(Shape), typeof(ItemSlot), typeof(string), typeof(string), typeof(bool).MakeByRefType(), typeof(string[]).MakeByRefType(), typeof(Dictionary<string, StepParentElementTo>) }),
            prefix: new HarmonyMethod(AccessTools.Method(typeof(HarmonyPatches), nameof(EntityBehaviorContainer_addGearToShape))));

        // This overload takes no slot, and its prefix draws vanity items into the shape before the
        // original runs.
        new Harmony(harmonyId).Patch(
            original: typeof(EntityBehaviorContainer).GetMethod("addGearToShape", AccessTools.all,
            new Type[] { typeof(Shape).MakeByRefType(), typeof(string), typeof(bool).MakeByRefType(), typeof(string[]).MakeByRefType() }),
            prefix: new HarmonyMethod(AccessTools.Method(typeof(HarmonyPatches), nameof(EntityBehaviorContainer_addGearToShape_overload))));


        // Applies the classes below that carry the "vanityslots" category.
        new Harmony(harmonyId).PatchCategory("vanityslots");
    }

    public static void Unpatch(string harmonyId)
    {
        if (!_patched) return;
        _patched = false;

        // Each prefix is removed by its type and harmony id, so other patches on the same methods
        // stay in place.
        new Harmony(harmonyId).Unpatch(
            original: typeof(EntityBehaviorContainer).GetMethod("addGearToShape", AccessTools.all,
            new Type[] { typeof(Shape), typeof(ItemSlot), typeof(string), typeof(string), typeof(bool).MakeByRefType(), typeof(string[]).MakeByRefType(), typeof(Dictionary<string, StepParentElementTo>) }),
            type: HarmonyPatchType.Prefix,
            harmonyID: harmonyId);

        new Harmony(harmonyId).Unpatch(
            original: typeof(EntityBehaviorContainer).GetMethod("addGearToShape", AccessTools.all,
            new Type[] { typeof(Shape).MakeByRefType(), typeof(string), typeof(bool).MakeByRefType(), typeof(string[]).MakeByRefType() }),
            type: HarmonyPatchType.Prefix,
            harmonyID: harmonyId);

        new Harmony(harmonyId).UnpatchCategory("vanityslots");

        _api = null;
    }

    /// <summary>
    /// Returns true in every branch, so the original always runs, only with gearslot reassigned
    /// through the ref parameter. None of the other ref parameters is changed.
    /// </summary>
    private static bool EntityBehaviorContainer_addGearToShape(EntityBehaviorContainer __instance, ref ItemSlot gearslot, ref string[] willDeleteElements, ref Shape entityShape, ref Shape __result)
    {
        if (gearslot.Inventory is InventoryPlayerBackPacks)
        {
            // Null when the entity is not an EntityPlayer or has no Player, and the slot is then
            // drawn unchanged.
            EntityPlayer? player = (__instance.entity as EntityPlayer)?.Player?.Entity;
            if (player is null) return true;

            if (player.WatchedAttributes?.GetBool("combatoverhaul:hide-backpack", false) ?? false)
            {
                gearslot = new DummySlot();
            }

            return true;
        }

        if (gearslot.Inventory is not ArmorInventory) return true;

        IPlayer? wearer = (__instance.entity as EntityPlayer)?.Player;
        if (wearer is null) return true;

        VanityInventory? vanityInventory = wearer.GetVanityInventory();
        if (vanityInventory is null) return true;

        int slotId = gearslot.Inventory.GetSlotId(gearslot);

        ItemSlot vanitySlot = vanityInventory[slotId];
        if (vanitySlot.Itemstack is not null)
        {
            gearslot = vanitySlot;
            return true;
        }

        if (vanitySlot is ISlotContentCanHide hidden && hidden.Hide)
        {
            gearslot = vanitySlot;
            return true;
        }

        return true;
    }

    /// <summary>
    /// Before the original overload runs, each non-empty vanity slot over armour that the original
    /// leaves undrawn is drawn through the per-slot overload unless clothing is hidden. The by-ref
    /// arguments are copied back from the array because reflection writes ref results there.
    /// </summary>
    private static void EntityBehaviorContainer_addGearToShape_overload(EntityBehaviorContainer __instance, ref Shape entityShape, ref bool shapeIsCloned, ref string[] willDeleteElements)
    {
        IPlayer? player = (__instance.entity as EntityPlayer)?.Player;
        if (player is null) return;

        VanityInventory? vanityInventory = player.GetVanityInventory();
        // A missing or empty vanity inventory leaves the original to draw as usual.
        if (vanityInventory is null || vanityInventory.Empty) return;

        foreach (ItemSlot item in vanityInventory)
        {
            // A vanity item over armour that the original draws is drawn there by the per-slot swap.
            if (__instance.Inventory is ArmorInventory armor && __instance.ShouldAddGearToShape(armor[vanityInventory.GetSlotId(item)])) continue;
            if (!item.Empty && !__instance.hideClothing)
            {
                // The argument order follows the cached signature, and the null fills the
                // Dictionary parameter.
                object[] parameters = [entityShape, item, "default", "", shapeIsCloned, willDeleteElements, null];
                // Each call returns the shape with that item added, and this shape feeds the next
                // iteration and then the original.
                entityShape = (Shape)_addGearToShape?.Invoke(__instance, parameters)!;
                shapeIsCloned = (bool)parameters[4];
                willDeleteElements = (string[])parameters[5];
            }
        }
    }
}

[HarmonyPatchCategory("vanityslots")]
[HarmonyPatch(typeof(EntityBehaviorExtraSkinnable), nameof(EntityBehaviorExtraSkinnable.OnTesselation))]
static class OnTesselation_Transpiler
{
    private static readonly MethodInfo GetEmpty = AccessTools.PropertyGetter(typeof(ItemSlot), "Empty")!;
    private static readonly MethodInfo HookMethod = AccessTools.Method(typeof(OnTesselation_Transpiler), "OnItemSlot", null, null)!;

    /// <summary>
    /// Inserts ldloca.s 12 and a call to OnItemSlot before every load of local 12 that is directly
    /// followed by a call to the ItemSlot.Empty getter. The hook can thus replace the slot in local
    /// 12 before the Empty check and every later use. For example, ldloc.s 12 followed by callvirt
    /// get_Empty becomes ldloca.s 12, call OnItemSlot, ldloc.s 12, callvirt get_Empty. With no such
    /// pair the body is yielded unchanged.
    /// </summary>
    static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> list = [.. instructions];

        // Stops one short so list[i + 1] stays in range, and the last instruction is yielded after
        // the loop.
        for (int i = 0; i < list.Count - 1; i++)
        {
            bool ldloc12 = IsLoadLocal(list[i], 12);
            bool hasCallEmpty = list[i + 1].Calls(GetEmpty);
            if (ldloc12 && hasCallEmpty)
            {
                yield return new CodeInstruction(OpCodes.Ldloca_S, 12);
                yield return new CodeInstruction(OpCodes.Call, HookMethod);
            }

            yield return list[i];
        }

        yield return list[^1];
    }

    /// <summary>
    /// Matches ldloc.0 to ldloc.3 by opcode, and ldloc or ldloc.s by an operand that is a
    /// LocalBuilder, int or byte. For example, ldloc.s with a LocalBuilder of index 12 matches 12,
    /// while ldloc.2 matches only 2. Other opcodes, ldloca included, never match.
    /// </summary>
    private static bool IsLoadLocal(CodeInstruction ci, int index)
    {
        if (ci.opcode == OpCodes.Ldloc_0) return index == 0;
        if (ci.opcode == OpCodes.Ldloc_1) return index == 1;
        if (ci.opcode == OpCodes.Ldloc_2) return index == 2;
        if (ci.opcode == OpCodes.Ldloc_3) return index == 3;

        if ((ci.opcode == OpCodes.Ldloc || ci.opcode == OpCodes.Ldloc_S))
        {
            if (ci.operand is LocalBuilder local) return local.LocalIndex == index;
            if (ci.operand is int i) return i == index;
            if (ci.operand is byte b) return b == index;
        }

        return false;
    }

    /// <summary>
    /// Makes the same swap as the prefixes, but takes the player from the slot's own inventory.
    /// Slots outside an ArmorInventory, or in one that is not an InventoryBasePlayer, are left as
    /// they are.
    /// </summary>
    public static void OnItemSlot(ref ItemSlot gearSlot)
    {
        if (gearSlot.Inventory is not ArmorInventory) return;

        IPlayer? player = (gearSlot.Inventory as InventoryBasePlayer)?.Player;
        if (player is null) return;

        VanityInventory? vanityInventory = player.GetVanityInventory();
        if (vanityInventory is null) return;

        int slotId = gearSlot.Inventory.GetSlotId(gearSlot);

        ItemSlot vanitySlot = vanityInventory[slotId];
        if (vanitySlot.Itemstack is not null)
        {
            gearSlot = vanitySlot;
            return;
        }

        if (vanitySlot is ISlotContentCanHide hidden && hidden.Hide)
        {
            gearSlot = vanitySlot;
            return;
        }
    }
}

[HarmonyPatchCategory("vanityslots")]
[HarmonyPatch(typeof(ServerWorldPlayerData), nameof(ServerWorldPlayerData.ToPacketForOtherPlayers))]
public static class ToPacketForOtherPlayers_Transpiler
{
    private static readonly MethodInfo HookMethod = AccessTools.Method(typeof(ToPacketForOtherPlayers_Transpiler), "OnInventory", null, null)!;

    /// <summary>
    /// Before each load of local 4 that is directly followed by isinst InventoryBasePlayer, inserts
    /// ldloc.s 4, ldloca.s 0 and a call to OnInventory. The call consumes both values, so the stack
    /// is as before when the original load runs. The hook thus sees the inventory in local 4 and
    /// can append to the list in local 0.
    /// </summary>
    static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> list = [.. instructions];

        for (int i = 0; i < list.Count; i++)
        {
            bool ldloc4 = IsLoadLocal(list[i], 4);
            // The i + 1 bound keeps the lookahead in range for the last instruction, which is then
            // yielded unchanged.
            if (ldloc4 && i + 1 < list.Count)
            {
                bool hasIsInst = list[i + 1].opcode == OpCodes.Isinst;
                bool hasType = hasIsInst && list[i + 1].operand is Type type && type == typeof(InventoryBasePlayer);

                if (hasType)
                {
                    yield return new CodeInstruction(OpCodes.Ldloc_S, (byte)4);
                    yield return new CodeInstruction(OpCodes.Ldloca_S, (byte)0);
                    yield return new CodeInstruction(OpCodes.Call, HookMethod);
                }
            }

            yield return list[i];
        }
    }

    /// <summary>
    /// Matches in the same way as the copy in OnTesselation_Transpiler.
    /// </summary>
    private static bool IsLoadLocal(CodeInstruction ci, int index)
    {
        if (ci.opcode == OpCodes.Ldloc_0) return index == 0;
        if (ci.opcode == OpCodes.Ldloc_1) return index == 1;
        if (ci.opcode == OpCodes.Ldloc_2) return index == 2;
        if (ci.opcode == OpCodes.Ldloc_3) return index == 3;

        if ((ci.opcode == OpCodes.Ldloc || ci.opcode == OpCodes.Ldloc_S))
        {
            if (ci.operand is LocalBuilder local) return local.LocalIndex == index;
            if (ci.operand is int i) return i == index;
            if (ci.operand is byte b) return b == index;
        }

        return false;
    }

    /// <summary>
    /// Only an inventory whose ClassName is "combatoverhaul:vanity" is added, and any other is
    /// ignored. The list is taken by ref to match the inserted ldloca, though only Add is called on
    /// it.
    /// </summary>
    public static void OnInventory(InventoryBase item, ref List<InventoryBasePlayer> list)
    {
        if (item is InventoryBasePlayer inventory && inventory.ClassName == "combatoverhaul:vanity")
        {
            list.Add(inventory);
        }
    }
}
}
