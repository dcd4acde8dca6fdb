/*
 * Harmony patches that change how metal ore, quartz, glass, anvils, firepits, tools, kilns, clay,
 * molten lead and firewood piles behave in vanilla Vintage Story. Each nested class targets one
 * vanilla method. A Prefix that returns false stops the original from running and sets __result
 * itself, while a Postfix only adjusts the result afterwards. The ore crushing patches share the
 * OreCrushCycles table, so Start must reset an entry before Step reads it, and Stop or Cancel
 * remove it. The tool recycle and saggar patches hand data from Prefix to Postfix through
 * Harmony's __state parameter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;


namespace IndustrialStory.Patches
{
    /// <summary>
    /// Holds only nested patch classes and shared helpers. Harmony binds patch parameters by name:
    /// __instance, __result and __state are special, and the other parameters must match the
    /// original method's parameter names.
    /// </summary>
    internal static class Patches
    {
        // Ore can be crushed on stone, ore, metal, mantle or brick
        private static bool OreCanBreakOnMaterial(EnumBlockMaterial blockMaterial)
        {
            return blockMaterial == EnumBlockMaterial.Stone
                || blockMaterial == EnumBlockMaterial.Ore
                || blockMaterial == EnumBlockMaterial.Metal
                || blockMaterial == EnumBlockMaterial.Mantle
                || blockMaterial == EnumBlockMaterial.Brick;
        }

        /// <summary>
        /// Crush progress per player entity id: how many two-second hammer cycles have already been
        /// turned into nuggets. Start sets it to 0, Step raises it on the server as each cycle
        /// finishes, and Stop or Cancel remove it.
        /// </summary>
        private static readonly ConcurrentDictionary<long, int> OreCrushCycles = new ConcurrentDictionary<long, int>();

        [HarmonyLib.HarmonyPatch(typeof(ItemOre), "OnContainedInteractStart")]
        public static class ItemOreInteractStartPatch
        {
            /// <summary>
            /// Replaces the vanilla start of interacting with ore in a container. The original
            /// never runs, so ore without metalUnits also gets a false result here.
            /// </summary>
            public static bool Prefix(ItemOre __instance, BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, ref bool __result)
            {
                // Only ore whose item attributes define metalUnits can be crushed. A missing
                // attributes object counts as not metal.
                bool isMetal = __instance.Attributes?["metalUnits"].Exists == true;

                // Crushing needs a hammer as the active tool, the sneak key held and Use access to
                // the claimed position. Any of these failing refuses the interaction.
                if (!isMetal || !(byPlayer.InventoryManager.ActiveTool == EnumTool.Hammer && byPlayer.Entity.Controls.ShiftKey && be.Api.World.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.Use)))
                {
                    __result = false;
                    return false;
                }

                // The block under the container must be of a crushable material. A client gets an
                // in-game error message, and the server simply refuses.
                if (!OreCanBreakOnMaterial(be.Api.World.BlockAccessor.GetBlock(be.Pos.DownCopy()).BlockMaterial))
                {
                    (be.Api as ICoreClientAPI)?.TriggerIngameError(__instance, "needssolidsurface", Lang.Get("itemore-needssolid-error"));
                    __result = false;
                    return false;
                }

                // Resets the cycle counter so the first nugget batch drops once two seconds have
                // passed.
                OreCrushCycles[byPlayer.Entity.EntityId] = 0;
                __result = true;
                return false;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(ItemOre), "OnContainedInteractStep")]
        public static class ItemOreInteractStepPatch
        {
            /// <summary>
            /// Runs on every tick of the held interaction. It re-checks the same conditions as
            /// Start, since the player may let go of sneak, switch tools, or the slot may run empty
            /// mid-use.
            /// </summary>
            public static bool Prefix(ItemOre __instance, float secondsUsed, BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, ref bool __result)
            {
                bool isMetal = __instance.Attributes?["metalUnits"].Exists == true;

                if (!isMetal || !OreCanBreakOnMaterial(be.Api.World.BlockAccessor.GetBlock(be.Pos.DownCopy()).BlockMaterial) || !(byPlayer.InventoryManager.ActiveTool == EnumTool.Hammer && byPlayer.Entity.Controls.ShiftKey && blockSel != null && !slot.Empty))
                {
                    __result = false;
                    return false;
                }

                // The first-person hammer animation is started only for a client-side player.
                if (byPlayer is IClientPlayer)
                {
                    byPlayer.Entity.StartAnimation("hammerhit-fp");
                }

                // A hit sound plays on about 10% of ticks, and on the client a few ore particles
                // spawn on about 25% of ticks.
                if (be.Api.World.Rand.NextDouble() < 0.1)
                {
                    be.Api.World.PlaySoundAt(new AssetLocation("sounds/block/rock-hit-pickaxe"), blockSel.Position, 0, null);
                }
                if (be.Api.World.Side == EnumAppSide.Client && be.Api.World.Rand.NextDouble() < 0.25)
                {
                    be.Api.World.SpawnCubeParticles(blockSel.Position.ToVec3d().Add(blockSel.HitPosition), slot.Itemstack, 0.25f, 1, 0.5f, byPlayer, new Vec3f(0f, 1f, 0f));
                }

                long entityId = byPlayer.Entity.EntityId;
                // Each two seconds of use is one cycle. For example, at 3.9 s the index is 1 and
                // at 4.0 s it is 2. Because the stored value only moves forward, each ore item is
                // processed once per cycle boundary, however many ticks fall inside that cycle.
                int index = (int)(secondsUsed / 2f);
                OreCrushCycles.TryGetValue(entityId, out var lastIndex);

                // Items are spawned and removed only on the server. A client reading the table
                // gets 0 when no entry exists and never writes to it.
                if (be.Api.World.Side == EnumAppSide.Server && index > lastIndex)
                {
                    OreCrushCycles[entityId] = index;
                    ProcessOneOre(__instance, be, slot, byPlayer, blockSel);
                }

                // Ends the interaction when the hand no longer holds anything, for example after
                // the hammer breaks from DamageItem.
                if (byPlayer.InventoryManager.ActiveHotbarSlot.Empty)
                {
                    __result = false;
                    return false;
                }

                // Keeps the interaction going while ore remains in the container slot.
                __result = !slot.Empty;
                return false;
            }

            /// <summary>
            /// Turns one ore item from the container slot into nuggets, wears the hammer and clears
            /// the block once the container is empty.
            /// </summary>
            private static void ProcessOneOre(ItemOre ore, BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
            {
                if (slot.Empty) return;

                ItemSlot stackSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
                if (stackSlot.Empty) return;

                // The nugget count is metalUnits / 5, with a minimum of 1 and 5 units assumed when
                // the attribute is missing. So 20 units give 4 nuggets, and 3 units give 0, which
                // is raised to 1.
                int metalUnits = slot.Itemstack.ItemAttributes["metalUnits"].AsInt(5);
                // Strips the quartz_ and galena_ prefixes from the ore variant, so a variant
                // written as quartz_X looks up the item nugget-X.
                string oreToken = slot.Itemstack.Collectible.Variant["ore"]
                    .Replace("quartz_", "")
                    .Replace("galena_", "");

                ItemStack nuggetStack = new ItemStack(
                    be.Api.World.GetItem(new AssetLocation("nugget-" + oreToken)),
                    Math.Max(1, metalUnits / 5)
                );

                // Carries a positive silverGrade from the ore stack onto the nuggets. A grade of
                // 0, or none at all, is not copied.
                double? silverGrade = slot.Itemstack.Attributes?.GetDouble("silverGrade", 0.0);
                if (silverGrade > 0)
                    nuggetStack.Attributes.SetDouble("silverGrade", silverGrade.Value);

                // Each nugget spawns as its own one-item entity at the selected block, rather than
                // as one stack.
                for (int i = 0; i < nuggetStack.StackSize; i++)
                {
                    ItemStack singleNugget = nuggetStack.Clone();
                    singleNugget.StackSize = 1;
                    be.Api.World.SpawnItemEntity(singleNugget, blockSel.Position);
                }

                // The hammer in the active hotbar slot loses 1 durability per ore item crushed.
                stackSlot.Itemstack.Collectible.DamageItem(
                    be.Api.World, byPlayer.Entity, stackSlot, 1, true
                );

                // Consumes one ore item and sets the slot to null when the stack is used up.
                slot.Itemstack.StackSize -= 1;
                if (slot.Itemstack.StackSize <= 0)
                    slot.Itemstack = null;

                be.MarkDirty(true);

                // Once the whole container inventory is empty, the block at the selected position
                // is replaced with block id 0.
                if (be.Inventory.Empty)
                    be.Api.World.BlockAccessor.SetBlock(0, blockSel.Position);

                be.Api.World.PlaySoundAt(new AssetLocation("sounds/block/rock-break-pickaxe"), blockSel.Position, 0, null);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(ItemOre), "OnContainedInteractStop")]
        public static class ItemOreInteractStopPatch
        {
            /// <summary>
            /// Replaces the vanilla stop handler. It stops the animation and drops the player's
            /// crush progress so that the next Start begins fresh.
            /// </summary>
            public static bool Prefix(ItemOre __instance, float secondsUsed, BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
            {
                byPlayer.Entity.StopAnimation("hammerhit-fp");
                OreCrushCycles.TryRemove(byPlayer.Entity.EntityId, out _);
                return false;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(ItemOre), "OnContainedInteractCancel")]
        public static class ItemOreInteractCancelPatch
        {
            /// <summary>
            /// Cancelling is always allowed (result true). It clears the same animation and
            /// progress as Stop.
            /// </summary>
            public static bool Prefix(ItemOre __instance, float secondsUsed, BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason, ref bool __result)
            {
                byPlayer.Entity.StopAnimation("hammerhit-fp");
                OreCrushCycles.TryRemove(byPlayer.Entity.EntityId, out _);
                __result = true;
                return false;
            }
        }

        // IndustrialStory - ItemShockableQuartz
        // Quenching (CoolToTemperature) shockable quartz from 400 degrees
        // or more converts it to shocked quartz.

        [HarmonyLib.HarmonyPatch(typeof(Vintagestory.GameContent.CollectibleBehaviorQuenchable), "CoolToTemperature")]
        public static class QuartzShockOnQuenchPatch
        {
            private const float ShockTemperature = 400f;

            /// <summary>
            /// Only a stack of ItemShockableQuartz at 400 degrees or hotter is handled here.
            /// Anything else falls through to the vanilla cooling and to other CoolToTemperature
            /// patches.
            /// </summary>
            public static bool Prefix(IWorldAccessor world, ItemSlot slot, Vec3d pos, ref bool __result)
            {
                ItemStack stack = slot?.Itemstack;
                if (stack?.Collectible is not ItemShockableQuartz) return true;

                float temp = stack.Collectible.GetTemperature(world, stack);
                if (temp < ShockTemperature) return true;

                // On the server, the whole stack is swapped for shocked quartz with the same stack
                // size. If that item cannot be found, vanilla cooling runs instead. The client
                // skips the swap but still blocks vanilla.
                if (world.Side == EnumAppSide.Server)
                {
                    Item newItem = world.GetItem(new AssetLocation("industrialstory:shocked-quartz"));
                    if (newItem == null) return true;

                    world.SpawnCubeParticles(pos, stack, 0.3f, 8, 0.5f, null);
                    world.PlaySoundAt(new AssetLocation("sounds/effect/extinguish"), pos.X, pos.Y, pos.Z, null, false, 16, 0.5f);

                    ItemStack newStack = new ItemStack(newItem, stack.StackSize);
                    // A dropped item's slot is an EntityItemSlot, so the new stack is written to
                    // the item entity itself.
                    if (slot is EntityItemSlot eSlot)
                        eSlot.Ei.Itemstack = newStack;
                    else
                        slot.Itemstack = newStack;
                    slot.MarkDirty();
                }

                __result = false;
                return false;
            }
        }

        // IndustrialStory - GlassShatterOnQuench
        // Quenching a glass item that carries the `glassmaking:anneal`
        // attribute while hotter than 100 degrees shatters it into
        // glass shards instead of cooling cleanly.

        [HarmonyLib.HarmonyPatch(typeof(Vintagestory.GameContent.CollectibleBehaviorQuenchable), "CoolToTemperature")]
        public static class GlassShatterOnQuenchPatch
        {
            private const string AnnealKey = "glassmaking:anneal";
            private const float ShatterTemperature = 100f;

            /// <summary>
            /// Shatters any stack whose collectible defines the glassmaking:anneal attribute when
            /// it is strictly hotter than 100 degrees. Cooler glass, and items without that
            /// attribute, cool normally in vanilla.
            /// </summary>
            public static bool Prefix(IWorldAccessor world, ItemSlot slot, Vec3d pos, ref bool __result)
            {
                ItemStack stack = slot?.Itemstack;
                if (stack?.Collectible?.Attributes == null) return true;
                if (!stack.Collectible.Attributes[AnnealKey].Exists) return true; // not glass
                if (stack.Collectible.GetTemperature(world, stack) <= ShatterTemperature) return true;

                if (world.Side == EnumAppSide.Server)
                {
                    // The first shard stack replaces the quenched stack in its slot, and every
                    // further stack is spawned as an item entity at pos. With no shards at all,
                    // the slot is set to null.
                    var shards = CreateShards(world, stack).ToList();
                    ItemStack newStack = shards.Count > 0 ? shards[0] : null;

                    if (slot is EntityItemSlot eSlot)
                        eSlot.Ei.Itemstack = newStack;
                    else
                        slot.Itemstack = newStack;

                    for (int i = 1; i < shards.Count; i++)
                    {
                        world.SpawnItemEntity(shards[i], pos, null);
                    }

                    slot.MarkDirty();

                    // The particles use the original glass stack, which was captured before the
                    // slot was overwritten.
                    world.SpawnCubeParticles(pos, stack, 0.3f, 8, 0.5f, null);
                    world.PlaySoundAt(new AssetLocation("game:sounds/block/glass"), pos.X, pos.Y, pos.Z, null, false, 16, 0.5f);
                }

                __result = false;
                return false;
            }

            // Uses the glassmaking shard list when the anneal attribute declares
            // glassCode and glassAmount, otherwise falls back to plain glass shards.
            private static IEnumerable<ItemStack> CreateShards(IWorldAccessor world, ItemStack stack)
            {
                // Reads glassCode, glassAmount and shatterShards from the anneal attribute. A
                // missing attribute yields null and 0, which sends the method to the fallback
                // path.
                var etu = stack.Collectible.Attributes?[AnnealKey];
                string glassCode = etu?["glassCode"].AsString(null);
                int glassAmount = etu?["glassAmount"].AsInt(0) ?? 0;

                if (glassCode != null && glassAmount > 0)
                {
                    var gm = world.Api.ModLoader.GetModSystem<GlassMaking.GlassMakingMod>(true);
                    if (gm != null)
                    {
                        // Total glass units scale with the stack. For example, glassAmount 20 on a
                        // stack of 3 asks the glassmaking mod for shards worth 60 units of that
                        // glass.
                        int units = glassAmount * Math.Max(1, stack.StackSize);
                        return GlassMaking.Common.GlassBlendExt.GetShardsList(gm, world, new AssetLocation(glassCode), units, true);
                    }
                }

                // Fallback when glassCode or glassAmount is missing, or the GlassMakingMod system
                // is not loaded: shatterShards (default 4, minimum 1) per item. A stack of 3 with
                // the default therefore gives 12 glass shards. If the shard item does not exist,
                // nothing is produced.
                int shardCount = etu?["shatterShards"].AsInt(4) ?? 4;
                int qty = Math.Max(1, shardCount) * Math.Max(1, stack.StackSize);
                Item shardItem = world.GetItem(new AssetLocation("glassmaking", "glassshards"));
                return shardItem != null
                    ? new[] { new ItemStack(shardItem, qty) }
                    : Array.Empty<ItemStack>();
            }
        }

        /// <summary>
        /// Targets only the OnUseOver overload that takes a player, a voxel position and a block
        /// selection.
        /// </summary>
        [HarmonyLib.HarmonyPatch(typeof(BlockEntityAnvil), "OnUseOver", new Type[] { typeof(IPlayer), typeof(Vec3i), typeof(BlockSelection) })]
        public class AnvilRestrictionPatch
        {
            // Blocks anvil work when the anvil's own metal tier is higher than what the held tool
            // allows.
            public static bool Prefix(BlockEntityAnvil __instance, IPlayer byPlayer)
            {
                var activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
                // With an empty hand, nothing is restricted and vanilla decides.
                if (activeSlot.Empty || activeSlot.Itemstack == null)
                {
                    return true; 
                }

                // maxAnvilTier defaults to 99 when missing, so tools without it work on any anvil.
                // A tool with maxAnvilTier 2 on a tier 3 anvil is refused.
                int maxTier = activeSlot.Itemstack.ItemAttributes?["maxAnvilTier"].AsInt(99) ?? 99;
                
                if (__instance.OwnMetalTier > maxTier)
                {
                    // Only the client shows the error message. The server refuses the use
                    // silently.
                    if (__instance.Api.Side == EnumAppSide.Client)
                    {
                       ((__instance.Api as ICoreClientAPI)).TriggerIngameError(__instance, "hammerweak", "This hammer is too brittle for this hard metal.");
                    }
                    return false; 
                }

                return true; 
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(BlockEntityFirepit), "canHeatInput")]
        public static class PatchCanHeat
        {
            /// <summary>
            /// Widens vanilla's heat check: when vanilla rejects the input, an IAnvilWorkable item
            /// in the firepit's input slot (inventory index 1) may still be heated. A vanilla true
            /// is never overridden.
            /// </summary>
            public static void Postfix(BlockEntityFirepit __instance, ref bool __result)
            {
                if (__result) return;

                ItemStack itemstack = __instance.Inventory[1].Itemstack;
                if (itemstack != null && itemstack.Collectible is IAnvilWorkable)
                {
                    __result = true;
                }
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(BlockEntityFirepit), "igniteWithFuel")]
        public static class PatchIgniteCap
        {
            /// <summary>
            /// Limits the firepit to at most 600 degrees right after it is lit with fuel.
            /// </summary>
            public static void Postfix(BlockEntityFirepit __instance)
            {
                if (__instance.maxTemperature > 600) __instance.maxTemperature = 600;
            }
        }
        [HarmonyLib.HarmonyPatch(typeof(BlockEntityFirepit), "FromTreeAttributes")]
        public static class PatchLoadCap
        {
            /// <summary>
            /// Applies the same 600 degree limit after loading from saved attributes, so a firepit
            /// stored with a higher maximum is capped too.
            /// </summary>
            public static void Postfix(BlockEntityFirepit __instance)
            {
                if (__instance.maxTemperature > 600) __instance.maxTemperature = 600;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(CollectibleObject), "DamageItem")]
        public static class ToolRecycleOnBreakPatch
        {
            /// <summary>
            /// The number of metal bits returned when a recyclable tool breaks.
            /// </summary>
            private const int MetalBitsOnBreak = 10;

            /// <summary>
            /// Metals whose tools return bits. Each entry is matched as a "-metal" suffix of the
            /// item code path.
            /// </summary>
            private static readonly HashSet<string> RecyclableMetals = new HashSet<string>
            {
                "copper", "tinbronze", "blackbronze", "bismuthbronze",
            };

            /// <summary>
            /// Runs before vanilla damage is applied, while the stack is still in the slot. It
            /// prepares the metal bits only on the server, and only when this hit takes durability
            /// to zero or below. For example, 3 remaining with an amount of 3 breaks the tool, and
            /// 4 remaining does not.
            /// </summary>
            public static void Prefix(IWorldAccessor world, Entity byEntity, ItemSlot itemSlot, int amount, out ItemStack __state)
            {
                __state = null;

                if (world.Side != EnumAppSide.Server) return;
                if (itemSlot?.Itemstack == null) return;

                ItemStack stack = itemSlot.Itemstack;
                int remainingDurability = stack.Collectible.GetRemainingDurability(stack);

                if (remainingDurability - amount > 0) return;

                string metalType = GetRecyclableMetalType(stack);
                if (metalType == null) return;

                __state = new ItemStack(
                    world.GetItem(new AssetLocation("game:metalbit-" + metalType)),
                    MetalBitsOnBreak
                );
            }

            /// <summary>
            /// Gets the prepared bits through __state after vanilla has applied the damage. They go
            /// only to a player entity: first into the inventory, otherwise dropped at the player's
            /// position. Other entities get nothing.
            /// </summary>
            public static void Postfix(IWorldAccessor world, Entity byEntity, ItemSlot itemSlot, ItemStack __state)
            {
                if (__state == null) return;
                if (byEntity == null) return;

                if (byEntity is EntityPlayer entityPlayer)
                {
                    IPlayer player = world.PlayerByUid(entityPlayer.PlayerUID);

                    if (player != null)
                    {
                        if (!player.InventoryManager.TryGiveItemstack(__state, false))
                        {
                            world.SpawnItemEntity(__state, entityPlayer.Pos.XYZ);
                        }

                        world.PlaySoundAt(new AssetLocation("game:sounds/effect/toolbreak"), entityPlayer, null, true, 32, 1f);
                    }
                }
            }

            /// <summary>
            /// Returns the metal whose "-metal" suffix ends the item code path, or null. No code
            /// path can end with two of the listed suffixes, so at most one can match.
            /// </summary>
            private static string GetRecyclableMetalType(ItemStack stack)
            {
                if (stack?.Collectible == null) return null;

                string path = stack.Collectible.Code.Path;

                foreach (string metal in RecyclableMetals)
                {
                    if (path.EndsWith("-" + metal)) return metal;
                }

                return null;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(BlockEntityPitKiln), "OnFired")]
        public static class PitKilnFireRestrictionPatch
        {
            /// <summary>
            /// Replaces vanilla pit kiln firing entirely. IsValidPitKiln and KillFire are private
            /// members called through reflection with Traverse.
            /// </summary>
            public static bool Prefix(BlockEntityPitKiln __instance)
            {
                if (HarmonyLib.Traverse.Create(__instance).Method("IsValidPitKiln").GetValue<bool>())
                {
                    bool didFire = false;

                    // Only the first four inventory slots are fired.
                    for (int i = 0; i < 4; i++)
                    {
                        ItemSlot slot = __instance.Inventory[i];
                        if (slot.Empty) continue;

                        ItemStack itemstack = slot.Itemstack;

                        // Items flagged requiresKiln stay unfired and are left in place.
                        if (itemstack.Collectible.Attributes?["requiresKiln"]?.AsBool(false) == true)
                        {
                            continue; // needs a real kiln
                        }

                        var props = itemstack.Collectible.GetCombustibleProperties(__instance.Api.World, itemstack, null);
                        var smeltedStack = props?.SmeltedStack?.ResolvedItemstack;

                        if (smeltedStack != null)
                        {
                            slot.Itemstack = smeltedStack.Clone();
                            // Integer division by SmeltedRatio. For example, 5 items at ratio 2
                            // give 2 fired items, and the leftover is lost. Items with no smelted
                            // stack stay as they are.
                            slot.Itemstack.StackSize = itemstack.StackSize / props.SmeltedRatio;
                            didFire = true;
                        }
                    }

                    if (didFire)
                    {
                        __instance.MarkDirty(true);
                    }
                }
                
                // The fire is put out whether or not the kiln was valid or anything was fired.
                HarmonyLib.Traverse.Create(__instance).Method("KillFire", new object[] { true }).GetValue();

                return false;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(BlockEntityBeeHiveKiln), "ConvertItemToBurned")]
        public static class SaggarBeehiveKilnPatch
        {
            /// <summary>
            /// High priority, so this prefix runs before other prefixes on ConvertItemToBurned.
            /// </summary>
            [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.High)]
            public static bool Prefix(BlockEntityGroundStorage groundStorage, ItemSlot itemSlot, int doorOpen, out ItemStack[] __state)
            {
                __state = null;
                if (itemSlot?.Itemstack?.Collectible == null) return true;

                if (itemSlot.Itemstack.Collectible.Attributes?["saggarContainer"]?.AsBool() != true)
                {
                    return true; 
                }

                // A saggar whose contents were already fired skips the original. Its heat counter
                // is reset so it does not build up toward another conversion. __state stays null,
                // so the Postfix does nothing.
                if (itemSlot.Itemstack.Attributes.GetBool("contentsFired", false))
                {
                    itemSlot.Itemstack.Attributes.SetFloat("hoursHeatReceived", 0f);
                    return false;
                }

                // Captures the contents before vanilla runs, through the static API reference. If
                // that reference is null, or the item is not a BlockContainer, nothing is captured
                // and only vanilla runs.
                var api = IndustrialStoryPatches._api;
                if (api != null && itemSlot.Itemstack.Collectible is BlockContainer container)
                {
                    __state = container.GetContents(api.World, itemSlot.Itemstack);
                }

                return true;
            }

            /// <summary>
            /// Fires the captured contents and writes them into the stack the slot holds after the
            /// original has run.
            /// </summary>
            public static void Postfix(BlockEntityGroundStorage groundStorage, ItemSlot itemSlot, int doorOpen, ItemStack[] __state)
            {
                if (__state == null) return;
                if (itemSlot?.Itemstack?.Collectible == null) return;

                var api = IndustrialStoryPatches._api;
                if (api == null) return;

                IWorldAccessor world = api.World;

                for (int i = 0; i < __state.Length; i++)
                {
                    if (__state[i] != null)
                    {
                        CollectibleObject innerItem = __state[i].Collectible;
                        var props = innerItem.CombustibleProps;
                        JsonObject beehiveKilnJson = innerItem.Attributes?["beehivekiln"];

                        if (beehiveKilnJson?.Exists == true)
                        {
                            // A beehivekiln attribute can name a special output per door state,
                            // keyed by the doorOpen number as a string. For example, doorOpen 2
                            // reads the key "2". If that output resolves, it replaces the normal
                            // smelted result.
                            JsonItemStack specialOutput = beehiveKilnJson[doorOpen.ToString()]?.AsObject<JsonItemStack>(null);
                            if (specialOutput != null && specialOutput.Resolve(world, "saggar-beehivekiln-fire"))
                            {
                                int originalStackSize = __state[i].StackSize;
                                // The divisor falls back to 1 when there are no combustible props
                                // or the ratio is zero or negative. So 6 items at ratio 3 become
                                // 2.
                                int ratio = (props != null && props.SmeltedRatio > 0) ? props.SmeltedRatio : 1;
                                
                                __state[i] = specialOutput.ResolvedItemstack.Clone();
                                __state[i].StackSize = originalStackSize / ratio;
                                continue;
                            }
                        }

                        // Without a special output, the normal smelted stack is used. Contents
                        // that have neither stay unchanged.
                        if (props?.SmeltedStack?.ResolvedItemstack != null)
                        {
                            int originalStackSize = __state[i].StackSize;
                            int ratio = props.SmeltedRatio > 0 ? props.SmeltedRatio : 1;
                            
                            __state[i] = props.SmeltedStack.ResolvedItemstack.Clone();
                            __state[i].StackSize = originalStackSize / ratio;
                        }
                    }
                }

                if (itemSlot.Itemstack.Collectible is BlockContainer containerBlock)
                {
                    containerBlock.SetContents(itemSlot.Itemstack, __state);
                }

                // Marks the saggar as fired and clears its heat, so that the Prefix takes the
                // early-out path from now on.
                itemSlot.Itemstack.Attributes.SetBool("contentsFired", true);
                itemSlot.Itemstack.Attributes.SetFloat("hoursHeatReceived", 0f);
                itemSlot.MarkDirty();
            }
        }

// IndustrialStory - PitFurnacePlacementPatch
// Shift+right-clicking the top of a block with clay, when the cell above
// is empty and it and its four neighbours are solid on top, places a clay
// Pit Furnace in that cell and moves one clay item into it.

        [HarmonyLib.HarmonyPatch(typeof(ItemClay), "OnHeldInteractStart")]
        public class PitFurnacePlacementPatch
        {
            public static bool Prefix(
                ItemSlot slot,
                EntityAgent byEntity,
                BlockSelection blockSel,
                EntitySelection entitySel,
                bool firstEvent,
                ref EnumHandHandling handling)
            {
                // Any failed precondition returns true, which leaves vanilla clay handling (such
                // as clay forming) untouched.
                if (blockSel == null) return true;
                if (byEntity?.World == null) return true;
                if (!byEntity.Controls.ShiftKey) return true;
                // Only place on top; sides/bottom fall through to vanilla
                // (bricks etc. can still be placed there).
                if (blockSel.Face != BlockFacing.UP) return true;

                BlockPos center = blockSel.Position.UpCopy();
                IWorldAccessor world = byEntity.World;

                // Claims check
                IPlayer player = world.PlayerByUid((byEntity as EntityPlayer)?.PlayerUID);
                if (player != null
                    && !world.Claims.TryAccess(player, center, EnumBlockAccessFlags.BuildOrBreak))
                {
                    return true;
                }

                // Cell above must be empty
                if (world.BlockAccessor.GetBlock(center).BlockId != 0) return true;

                // Quad below must be solid on UP
                if (!IsSolid(world, center.DownCopy())) return true;
                // These neighbours are at the same height as the new cell, so it must be a
                // one-block pit with solid top faces on all four sides as well as below.
                if (!IsSolid(world, center.NorthCopy())) return true;
                if (!IsSolid(world, center.EastCopy()))  return true;
                if (!IsSolid(world, center.SouthCopy())) return true;
                if (!IsSolid(world, center.WestCopy()))  return true;

                Block furnaceClayBlock = world.GetBlock(new AssetLocation("industrialstory:pitfurnace-clay"));
                if (furnaceClayBlock == null) return true;

                // The furnace block is placed first, then its block entity is looked up. If that
                // entity is not a BlockEntityPitFurnace, the block stays but no clay is taken.
                world.BlockAccessor.SetBlock(furnaceClayBlock.BlockId, center);

                if (world.BlockAccessor.GetBlockEntity(center) is BlockEntityPitFurnace furnaceBe)
                {
                    ItemStack placed = slot.TakeOut(1);
                    furnaceBe.inventory[0].Itemstack = placed;
                    furnaceBe.MarkDirty(false);
                }

                slot.MarkDirty();
                world.PlaySoundAt(new AssetLocation("game:sounds/block/dirt-place"),
                                  center.X, center.Y, center.Z, null, true, 32, 1);

                // Marks the use as handled so that the held-item default action does not also run.
                handling = EnumHandHandling.PreventDefaultAction;
                return false;
            }


            /// <summary>
            /// True when the block at pos is solid on its top face.
            /// </summary>
            private static bool IsSolid(IWorldAccessor world, BlockPos pos)
            {
                return world.BlockAccessor.GetBlock(pos).SideSolid[BlockFacing.UP.Index];
            }
        }

        // IndustrialStory - SilverGradeDebugInfoPatch
        // Appends the silver content of a stack to its held item info
        // when debug info is shown.

        [HarmonyLib.HarmonyPatch(typeof(CollectibleObject), "GetHeldItemInfo")]
        public static class SilverGradeDebugInfoPatch
        {
            public static void Postfix(ItemSlot inSlot, StringBuilder dsc, bool withDebugInfo)
            {
                // Adds a line only when debug info is shown and the stack's silverGrade is
                // positive. The grade is printed times 100 with up to two decimals, so 0.12345
                // shows as 12.35 per 100.
                if (!withDebugInfo) return;
                double? grade = inSlot?.Itemstack?.Attributes?.GetDouble("silverGrade", 0.0);
                if (grade.GetValueOrDefault() > 0)
                    dsc.AppendLine($"Silver content: {grade.Value * 100.0:0.##} per 100");
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(CollectibleObject), "GetMeltingPoint")]
        public static class MoltenLeadMeltingPointPatch
        {
            public static void Postfix(CollectibleObject __instance, IWorldAccessor world, ItemSlot inputSlot, ref float __result)
            {
                // For a smelted container holding molten lead, the melting point is forced to 950.
                // Every other case keeps vanilla's value.
                if (__instance is not BlockSmeltedContainer smeltedInst) return;
                if (inputSlot?.Itemstack == null) return;
                if (MoltenLeadLitharge.IsMoltenLead(world, smeltedInst, inputSlot.Itemstack))
                    __result = 950f;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(CollectibleObject), "DoSmelt")]
        public static class MoltenLeadDoSmeltPatch
        {
            /// <summary>
            /// Replaces smelting for molten lead held in a smelted container. Other inputs go to
            /// vanilla DoSmelt.
            /// </summary>
            public static bool Prefix(CollectibleObject __instance, IWorldAccessor world, ItemSlot inputSlot, ItemSlot outputSlot)
            {
                if (__instance is not BlockSmeltedContainer smeltedInst) return true;
                if (inputSlot?.Itemstack == null) return true;
                if (!MoltenLeadLitharge.IsMoltenLead(world, smeltedInst, inputSlot.Itemstack)) return true;

                var contents = smeltedInst.GetContents(world, inputSlot.Itemstack);
                // One litharge for every 10 content units, rounded down. For example, 45 units
                // give 4, and fewer than 10 give none.
                int lithargeQty = contents.Value / 10;

                if (lithargeQty > 0)
                {
                    Item lithargeItem = world.GetItem(new AssetLocation("industrialstory:litharge"));
                    if (lithargeItem != null)
                    {
                        // Litharge is placed into an empty output slot or merged into existing
                        // litharge. If the output holds anything else, no litharge is added.
                        if (outputSlot.Itemstack == null)
                            outputSlot.Itemstack = new ItemStack(lithargeItem, lithargeQty);
                        else if (outputSlot.Itemstack.Collectible == lithargeItem)
                            outputSlot.Itemstack.StackSize += lithargeQty;
                    }
                }

                // Replace the molten lead cast block with its empty variant
                string emptyCode = __instance.Attributes?["emptiedBlockCode"]?.AsString(null);
                // emptiedBlockCode is resolved against this block's domain. When it is missing or
                // unknown, the input slot is simply emptied.
                var emptyBlock = emptyCode != null
                    ? world.GetBlock(AssetLocation.Create(emptyCode, __instance.Code.Domain))
                    : null;

                inputSlot.Itemstack = emptyBlock != null ? new ItemStack(emptyBlock, 1) : null;
                inputSlot.MarkDirty();
                outputSlot.MarkDirty();
                return false;
            }
        }


        // IndustrialStory - MetalMassAnvilRenderPatch
        // Replaces the workitem mesh builder for metal mass so the anvil
        // shows the voxels with two layers: metal voxels use the ingot pile
        // texture of the metal, other voxels use the anvil's ironbloom texture.

        [HarmonyLib.HarmonyPatch(typeof(ItemWorkItem), "GenMesh")]
        public static class MetalMassAnvilRenderPatch
        {
            /// <summary>
            /// Client-side override of work item mesh generation, used only for ItemMetalMass
            /// stacks. Other work items use vanilla GenMesh.
            /// </summary>
            public static bool Prefix(
                ICoreClientAPI capi,
                ItemStack workitemStack,
                byte[,,] voxels,
                ref MeshData __result)
            {
                if (workitemStack?.Collectible is not ItemMetalMass) return true;
                __result = BuildMetalMassMesh(capi, workitemStack, voxels);
                return false;
            }

            /// <summary>
            /// Builds one mesh with a small cube for each non-empty voxel of a 16 x 6 x 16 grid.
            /// Metal voxels are textured from the ingot pile and other voxels from the anvil's
            /// ironbloom texture. A per-vertex custom byte carries a glow value for non-metal
            /// voxels.
            /// </summary>
            private static MeshData BuildMetalMassMesh(ICoreClientAPI capi, ItemStack workitemStack, byte[,,] voxels)
            {
                if (workitemStack == null) return null;

                MeshData meshData = new MeshData(24, 36, false, true, true, true);
                meshData.CustomBytes = new CustomMeshDataPartByte
                {
                    Conversion = DataConversion.NormalizedFloat,
                    Count = meshData.VerticesCount,
                    InterleaveSizes = new int[] { 1 },
                    Instanced = false,
                    InterleaveOffsets = new int[1],
                    InterleaveStride = 1,
                    Values = new byte[meshData.VerticesCount]
                };

                // Layer 0 (body) uses the metal's 'ingotpile' texture.
                string metalCode = workitemStack.Collectible.Variant?["metal"] ?? "copper";
                TextureAtlasPosition pos = capi.BlockTextureAtlas.GetPosition(
                    capi.World.GetBlock(new AssetLocation("ingotpile")),
                    metalCode, false);

                // Layer 1 (internal) uses the 'ironbloom' texture of the copper anvil.
                TextureAtlasPosition pos2 = capi.BlockTextureAtlas.GetPosition(
                    capi.World.GetBlock(new AssetLocation("anvil-copper")),
                    "ironbloom", false);

                // A cube 1/16 block wide whose corner sits at the origin, one voxel in size. It is
                // shifted into place for each voxel below.
                MeshData mesh = CubeMeshUtil.GetCubeOnlyScaleXyz(0.03125f, 0.03125f, new Vec3f(0.03125f, 0.03125f, 0.03125f));
                CubeMeshUtil.SetXyzFacesAndPacketNormals(mesh);
                mesh.CustomBytes = new CustomMeshDataPartByte
                {
                    Conversion = DataConversion.NormalizedFloat,
                    Count = mesh.VerticesCount,
                    Values = new byte[mesh.VerticesCount]
                };

                for (int i = 0; i < 6; i++)
                    mesh.AddTextureId(pos.atlasTextureId);

                mesh.XyzFaces = (byte[])CubeMeshUtil.CubeFaceIndices.Clone();
                mesh.XyzFacesCount = 6;

                mesh.Rgba.Fill((byte)255);
                // meshCopy becomes the non-metal template and mesh the metal template. They differ
                // only in the atlas region their UVs are mapped to.
                MeshData meshCopy = mesh.Clone();

                // Remap UV to atlas region for body (pos) and internal (pos2)
                for (int i = 0; i < mesh.Uv.Length; i++)
                {
                    if (i % 2 > 0)
                    {
                        // Odd UV indices are v and even ones are u. Each face's 0 to 1 UV is
                        // squeezed to 2 atlas pixels, starting at the region's corner.
                        mesh.Uv[i] = pos.y1 + mesh.Uv[i] * 2f / capi.BlockTextureAtlas.Size.Height;
                        meshCopy.Uv[i] = pos2.y1 + meshCopy.Uv[i] * 2f / capi.BlockTextureAtlas.Size.Height;
                    }
                    else
                    {
                        mesh.Uv[i] = pos.x1 + mesh.Uv[i] * 2f / capi.BlockTextureAtlas.Size.Width;
                        meshCopy.Uv[i] = pos2.x1 + meshCopy.Uv[i] * 2f / capi.BlockTextureAtlas.Size.Width;
                    }
                }

                // Scratch meshes that are overwritten with shifted positions and UVs for each
                // voxel before being added to meshData.
                MeshData meshDataExternalPart = mesh.Clone();
                MeshData meshDataInternalPart = meshCopy.Clone();

                for (int x = 0; x < 16; x++)
                    for (int y = 0; y < 6; y++)
                        for (int z = 0; z < 16; z++)
                        {
                            EnumVoxelMaterial material = (EnumVoxelMaterial)voxels[x, y, z];
                            if (material == EnumVoxelMaterial.Empty) continue;

                            float dx = x / 16f;
                            // Voxel layers start 10/16 above the block base, the height of the
                            // work surface. Layer y = 3, for example, sits at 13/16.
                            float dy = 10f / 16f + y / 16f;
                            float dz = z / 16f;

                            MeshData meshDataMaskSrc = material == EnumVoxelMaterial.Metal ? mesh : meshCopy;
                            MeshData meshDataMask = material == EnumVoxelMaterial.Metal ? meshDataExternalPart : meshDataInternalPart;

                            for (int i = 0; i < meshDataMaskSrc.xyz.Length; i += 3)
                            {
                                meshDataMask.xyz[i]     = dx + meshDataMaskSrc.xyz[i];
                                meshDataMask.xyz[i+1]   = dy + meshDataMaskSrc.xyz[i+1];
                                meshDataMask.xyz[i+2]   = dz + meshDataMaskSrc.xyz[i+2];
                            }

                            // s is 32 atlas pixels. The per-voxel UV offset wraps inside that
                            // span, so neighbouring voxels sample different 2-pixel patches of the
                            // texture.
                            float s = 32f / capi.BlockTextureAtlas.Size.Width;
                            float dxNew = dx * s;
                            float dyNew = dy * 32f / capi.BlockTextureAtlas.Size.Width;
                            float dzNew = dz * s;

                            for (int i = 0; i < meshDataMaskSrc.Uv.Length; i += 2)
                            {
                                meshDataMask.Uv[i]     = meshDataMaskSrc.Uv[i]     + GameMath.Mod(dxNew + dyNew, s);
                                meshDataMask.Uv[i + 1] = meshDataMaskSrc.Uv[i + 1] + GameMath.Mod(dzNew + dyNew, s);
                            }

                            for (int i = 0; i < meshDataMask.CustomBytes.Values.Length; i++)
                            {
                                // Glow is 10 times the Manhattan distance from voxel (8, 2, 8),
                                // clamped to 100..250. The centre gives 0, raised to 100. The
                                // farthest voxel, (0, 5, 0), gives 190, so within this grid the
                                // value stays between 100 and 190. Metal voxels always get 0.
                                byte burn = (byte)GameMath.Clamp(10 * (Math.Abs(x - 8) + Math.Abs(z - 8) + Math.Abs(y - 2)), 100, 250);
                                meshDataMask.CustomBytes.Values[i] = material == EnumVoxelMaterial.Metal
                                    ? (byte)0
                                    : burn;
                            }

                            meshData.AddMeshData(meshDataMask);
                        }

                return meshData;
            }
        }


// IndustrialStory - FirewoodHeapConversionPatch
// Shift + right-click on a ground pile of 16 firewood with an item whose
// `heapRoastable` attribute is true converts the pile into a roasting
// heap and adds one of the held items to it.

        [HarmonyLib.HarmonyPatch(typeof(BlockEntityGroundStorage), "OnPlayerInteractStart")]
        public static class FirewoodHeapConversionPatch
        {
            /// <summary>
            /// Converts a full firewood pile into a roasting heap. Any failed check returns true
            /// and lets vanilla ground storage handle the click.
            /// </summary>
            public static bool Prefix(BlockEntityGroundStorage __instance, IPlayer player, BlockSelection bs, ref bool __result)
            {
                if (__instance?.Inventory == null || player?.Entity == null) return true;
                if (!player.Entity.Controls.ShiftKey) return true;

                ItemStack held = player.InventoryManager.ActiveHotbarSlot?.Itemstack;
                if (held?.Collectible.Attributes?["heapRoastable"].AsBool(false) != true) return true;
                if (__instance.Inventory[0]?.Itemstack?.Collectible is not ItemFirewood) return true;
                // The firewood pile must hold exactly 16 pieces.
                if (__instance.Inventory[0].StackSize != 16) return true;

                IWorldAccessor world = __instance.Api.World;
                BlockPos pos = __instance.Pos;
                float angle = __instance.MeshAngle;

                // The client only records the pile's angle in
                // BlockEntityRoastingHeap.PendingMeshAngles, keyed by a copy of the position, and
                // reports the click as handled. The block itself is swapped on the server.
                if (world.Side == EnumAppSide.Client)
                {
                    BlockEntityRoastingHeap.PendingMeshAngles[pos.Copy()] = angle;
                    __result = true;
                    return false;
                }

                // If the roasting heap block cannot be found, nothing changes, but the click still
                // counts as handled.
                Block roastingHeapBlock = world.GetBlock(new AssetLocation("industrialstory:roastingheap"));
                if (roastingHeapBlock != null)
                {
                    world.BlockAccessor.SetBlock(roastingHeapBlock.BlockId, pos);
                    if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityRoastingHeap newHeap)
                    {
                        newHeap.SetMeshAngle(angle);
                        // The heap receives the held stack, and one item is then taken from the
                        // hotbar slot. That item is taken even if the new block entity is not a
                        // roasting heap.
                        newHeap.TryAddRoastable(held);
                    }

                    var activeSlot = player.InventoryManager.ActiveHotbarSlot;
                    activeSlot.TakeOut(1);
                    activeSlot.MarkDirty();
                }

                __result = true;
                return false;
            }

        }
    }
}
