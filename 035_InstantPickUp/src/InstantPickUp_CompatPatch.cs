using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;
using Vintagestory.API.Datastructures;      
using Vintagestory.API.MathTools;

namespace InstantPickUp
{

    // EntityItem.CanCollect() has a cooldown check. Never pull on cooldown. Hacky but functional
    [HarmonyPatch(typeof(EntityItem), "CanCollect", new Type[] { typeof(Entity) })]
    internal static class InstantPickupCooldownPatch
    {
        // Returning false skips vanilla CanCollect, including its cooldown and any other checks,
        // but only for players with the toggle on; everyone else gets the original result.
        private static bool Prefix(EntityItem __instance, Entity byEntity, ref bool __result)
        {
            // Collector state is on, and collector is a player     
            if (!InstantPickupState.IsOn(byEntity)) return true;
            if (byEntity is not EntityPlayer) return true;

            // We're on, bypass any checks
            __result = true;           // unconditionally allow collection
            return false;           // skip original (including cooldown)
        }
    }

    // Vanilla checks controls.Sneak; replace that check at the known IL location (1.5F)
    // and OR-in our IsOn check, per the mod team's recommendation. Technically,
    // if we remove the sneak requirement we don't need to check (& ignore).
    [HarmonyPatch(typeof(EntityBehaviorCollectEntities), nameof(EntityBehaviorCollectEntities.OnGameTick))]
    internal static class InstantPickupCollectorTranspiler
    {
        /// <summary>
        /// The protected field holding the entity the behavior is attached to, read by the emitted
        /// IL and by reflection in Postfix.
        /// </summary>
        private static readonly FieldInfo F_EntityBehavior_entity
            = AccessTools.Field(typeof(EntityBehavior), "entity");

        private static readonly MethodInfo M_Controls_getSneak
            = AccessTools.PropertyGetter(typeof(EntityControls), nameof(EntityControls.Sneak));

        private static readonly MethodInfo M_GetRadius
            = AccessTools.Method(typeof(InstantPickupCollectorTranspiler), nameof(GetRadius));

        private static readonly MethodInfo M_BypassCollectMode
            = AccessTools.Method(typeof(InstantPickupCollectorTranspiler), nameof(BypassCollectMode));

        private static float GetRadius(Entity collector, float vanilla)
            => InstantPickupState.GetRadiusOrVanilla(collector, vanilla);

        private static bool BypassCollectMode(Entity collector)
        => InstantPickupState.ShouldBypassSneak(collector);

        // I need to traverse the IL as that's what this patch is doing.
        // The goal initially was to do a quick change radius, but now that we've
        // made it this far, we'll have to do this as well.
        static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> instructions, ILGenerator il)
        {
            // Materialized into a list because the loop indexes the instructions; result gets
            // spare capacity for the added ones.
            var code = new List<CodeInstruction>(instructions);
            var result = new List<CodeInstruction>(code.Count + 16);

            for (int i = 0; i < code.Count; i++)
            {
                var inst = code[i];

                // 1) replace ldc.r4 1.5F with our radius lookup
                if (inst.opcode == OpCodes.Ldc_R4 && inst.operand is float f && Math.Abs(f - 1.5f) < 0.0001f)
                {
                    // we push the vanilla radius to the stack.

                    result.Add(new CodeInstruction(OpCodes.Ldarg_0)); // this
                    result.Add(new CodeInstruction(OpCodes.Ldfld, F_EntityBehavior_entity));
                    // Pushed as the fallback; GetRadiusOrVanilla never returns less than it, so a
                    // 0.5 config still gives 1.5.
                    result.Add(new CodeInstruction(OpCodes.Ldc_R4, 1.5f));                  // vanilla fallback (we don't have access to base.Radius...)
                    result.Add(new CodeInstruction(OpCodes.Call, M_GetRadius));
                    // Skips adding the original ldc.r4; any labels or exception blocks on it are
                    // dropped with it.
                    continue;
                }
                else
                {
                    // The original instruction keeps its labels so branch targets stay valid.
                    result.Add(inst);
                }


                // 2) after controls.Sneak, allow bypass via IsOn
                if (inst.opcode == OpCodes.Callvirt && Equals(inst.operand, M_Controls_getSneak))
                {
                    result.Add(new CodeInstruction(OpCodes.Ldarg_0));
                    result.Add(new CodeInstruction(OpCodes.Ldfld, F_EntityBehavior_entity));
                    result.Add(new CodeInstruction(OpCodes.Call, M_BypassCollectMode)); // or IsOn directly
                    // Stack goes from Sneak to Sneak OR bypass, so a sneaking player collects as
                    // before and a bypassing player collects without sneaking.
                    result.Add(new CodeInstruction(OpCodes.Or));
                }



            }
            // If neither pattern is found the method runs unchanged, and Postfix still does the
            // collection.
            return result;

        }

        // adding a prefixer fallback because there have been issues with transpiler patches
        // It casts back the behavior to an entity, grabs the (server) side and returns if it's 
        // the server. Then we check if the entity is an EntityPlayer and if so, we check if
        // the player is on. If we're not on, we're done.
        //
        // Then we grab the radius (or the vanilla fallback), grab the player's position
        // and grab the entities around the collector.
        //
        // Ultimately by the end of the loop, we'll have all the entities in a range.
        // +/-x, +/-y, +/-z. The x,y,z sum of the collector grabbed.
        //
        // Then we check if the entity is an item, alive, and if the player can collect it.
        // IE doesn't have a cooldown.
        // Once we confirm all those things, the actual collect gets run on the entity.
        private static void Postfix(EntityBehaviorCollectEntities __instance)
        {
            // 1 - Get the entity the behavior is attached to.
            var collector = F_EntityBehavior_entity.GetValue(__instance) as Entity;
            // The field is read by reflection every tick, which is slower than the IL path.
            if (collector == null) return;

            // 2 - only the server should do this
            if (collector.World is not IWorldAccessor || collector.World.Side != EnumAppSide.Server) return;

            // 3 - Make sure it (the entity) is a player and first bail for edge cases.
            if (collector is not EntityPlayer player) return;
            // Every check below is server-only, so clients never act on local state, which stays
            // empty there.
            if (!InstantPickupState.IsOn(player)) return;

            // it also checks if the player is on, and if sneak is allowed to bypass, then
            // it checks if the collector has the sneak control, and if not bail.
            if (!InstantPickupState.ShouldBypassSneak(player) &&
                !(player.Controls?.Sneak ?? false)) return;

            // Final radius grab, vanilla fallback if necessary.
            // 1.5f is default when you can't be bothered to grab the configured value which should be
            // switched to when a player disables it.
            float radius = InstantPickupState.GetRadiusOrVanilla(player, 1.5f);

            // grab all entities in "cube" around the player
            var entities = collector.World.GetEntitiesAround(
                player.ServerPos.XYZ, radius, radius, e => e is EntityItem);

            if (entities == null) return;

            // iterate over found entities
            foreach (var e in entities)
            {
                // The filter already returns items, but the cast and Alive check skip ones
                // collected earlier in this same tick.
                if (e is not EntityItem item || !item.Alive) continue;

                // Checks here could be slightly different, though functionally if the in instant-pickup mod,
                // the player wanted the items, this might get intercepted. Not a concern for the moment though.
                if (!item.CanCollect(player)) continue;

                // gather all other conditions met.
                __instance.OnFoundCollectible(item);
            }
        }
    }
}
