/*
 * Brews coffeepot recipes from a liquid and a solid input. It works both in a placed pot and while
 * the pot sits as an item in a firepit or other heated slot. Contents are two stacks on the pot's
 * ItemStack: liquid at index 0 and input at index 1. Recipe id, accumulated quality, start time
 * and last update time are kept as stack attributes and are reset whenever the matching recipe
 * changes. Temperature changes, transition polling and firepit smelting hooks all lead into Update
 * or TryCraft, where quality grows with elapsed time weighted by how well the liquid temperature
 * suits the recipe. The interaction and merge handlers also carry the coffee portion's temperature
 * into whichever container receives it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace CoffeeMod;

internal class Coffeepot : BlockLiquidContainerTopOpened
{
    /// <summary>
    /// Index of the liquid stack in the two-element contents array. SetContents,
    /// MakeTemporaryInventory and FindMatchingRecipe all rely on this layout.
    /// </summary>
    public const int LiquidSlot = 0;
    /// <summary>
    /// Index of the solid brewing input. Inside this class the bare name ItemSlot used as a value
    /// means this constant, so Inventory[ItemSlot] reads slot 1. ItemSlot in a type position still
    /// means the game's slot type.
    /// </summary>
    public const int ItemSlot = 1;
    /// <summary>
    /// Upper bound for every temperature this class writes: SetTemperature, the firepit clamp and
    /// both coffee-sync paths cap at it. AddBrewInfo also multiplies the brew ratio by it to get a
    /// 0 to 100 progress figure.
    /// </summary>
    private const float MaxCoffeeTemperature = 100f;
    /// <summary>
    /// Used as the melting point reported for plain heatable liquids. It is also the temperature at
    /// or below which merge and hand sync skip copying heat and the tooltip hides the temperature.
    /// </summary>
    private const float HeatOnlyMeltingPoint = 20f;
    /// <summary>
    /// Evaluates to 36000. It is returned as the melting duration when the pot holds a heatable
    /// liquid, whether or not a recipe matches.
    /// </summary>
    private const float HeatOnlyMeltingDurationSec = 20f * 30f * 60f;

    /// <summary>
    /// Attribute keys for brew bookkeeping stored on the pot stack. Equals adds all four to the
    /// ignored set so they do not stop otherwise equal pots from matching.
    /// </summary>
    private const string CurrentRecipeAttribute = "currentRecipeId";
    private const string CraftingTimeAttribute = "craftingTime";
    private const string CraftingQualityAttribute = "craftingQuality";
    private const string LastUpdateAttribute = "lastBrewUpdate";

    public override bool CanDrinkFrom => true;

    /// <summary>
    /// Reads the capacity from the block's liquidContainerProps attribute, defaulting to 2 litres
    /// when capacityLitres is absent. On the client it then appends two help entries: one listing
    /// each collectible the input slot accepts, and a shift-right-click pickup hint for an empty
    /// hand.
    /// </summary>
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        HeldPriorityInteract = true;

        if (Attributes?["liquidContainerProps"]?.Exists ?? false)
        {
            capacityLitresFromAttributes = Attributes["liquidContainerProps"]["capacityLitres"].AsFloat(2f);
        }

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        ICoreClientAPI capi = api as ICoreClientAPI;
        // The interaction list is built once per API and cached under this key, so the scan over
        // all world collectibles runs only on the first load.
        WorldInteraction[] customInteractions = ObjectCacheUtil.GetOrCreate(
            api,
            "coffeeMakingBase",
            () =>
            {
                List<ItemStack> stacks = new List<ItemStack>();
                foreach (CollectibleObject collectible in api.World.Collectibles)
                {
                    if (!ItemSlotCoffeepotInput.CanHold(collectible.Code))
                    {
                        continue;
                    }

                    List<ItemStack> handbookStacks = collectible.GetHandBookStacks(capi);
                    if (handbookStacks != null)
                    {
                        stacks.AddRange(handbookStacks);
                    }
                }

                return new WorldInteraction[]
                {
                    new WorldInteraction
                    {
                        ActionLangCode = "coffeeandtea:blockhelp-coffeepot-input-rightclick",
                        MouseButton = EnumMouseButton.Right,
                        Itemstacks = stacks.ToArray()
                    },
                    new WorldInteraction
                    {
                        ActionLangCode = "coffeeandtea:blockhelp-coffeepot-pickup",
                        MouseButton = EnumMouseButton.Right,
                        RequireFreeHand = true,
                        HotKeyCode = "shift",
                        Itemstacks = Array.Empty<ItemStack>()
                    }
                };
            });

        // Custom entries are appended after the inherited interactions so the existing help
        // entries keep their order.
        interactions = interactions.Concat(customInteractions).ToArray();
    }

    /// <summary>
    /// When the held pot is used on a firepit, it is moved from the hand into whichever firepit
    /// slot the inventory rates best, so it can be heated there. The base handler runs first in
    /// every case.
    /// </summary>
    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);

        // Only the first event of a press acts, so holding the button does not retry the transfer.
        if (!firstEvent || blockSel == null)
            return;

        // Right-clicking a firepit: insert the held stack into its best suited slot.
        if (byEntity.World.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntityFirepit fp)
            return;

        InventoryBase inv = fp.Inventory;
        ItemStackMergeOperation op = new ItemStackMergeOperation(byEntity.World, EnumMouseButton.Right, default(EnumModifierKey), EnumMergePriority.AutoMerge, slot.StackSize);
        WeightedSlot bestSlot = inv.GetBestSuitedSlot(slot, op);
        // A weight of zero means the inventory would not take the stack, so it is treated like no
        // slot at all.
        ItemSlot targetSlot = bestSlot != null && bestSlot.weight > 0 ? bestSlot.slot : null;

        if (targetSlot == null)
            return;

        int moved = slot.TryPutInto(byEntity.World, targetSlot, slot.StackSize);
        if (moved <= 0)
            return;

        // Both inventories and the firepit entity are marked dirty so the moved stack reaches
        // clients. The default action is then suppressed so the pot is not also placed or poured.
        slot.MarkDirty();
        int slotId = inv.GetSlotId(targetSlot);
        if (slotId >= 0)
            inv.MarkSlotDirty(slotId);

        fp.MarkDirty(true);
        handling = EnumHandHandling.PreventDefaultAction;
    }
    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        // The active stack is cloned before the base handler, which may drink from or pour out of
        // it, so the buff helpers can compare the stack before and after the use.
        ItemStack originalActive = slot?.Itemstack?.Clone();
        base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);

        CollectibleBehaviorCoffeeBuff.TryApplyHotCoffeeBuff(byEntity, originalActive, slot?.Itemstack, secondsUsed, blockSel, entitySel);
        CollectibleBehaviorTeaBuff.TryApplyHotTeaBuff(byEntity, originalActive, slot?.Itemstack, secondsUsed, blockSel, entitySel);
    }

    /// <summary>
    /// Attempts run in this order: claim check, shift-pickup with an empty hand, the inherited
    /// liquid-container handling, inserting a held brewing input into slot 1, and finally the block
    /// entity's own right-click. After every path except a successful insert, coffee that moved
    /// into the player's held container is given the pot's earlier temperature.
    /// </summary>
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        // Reject claimed coffee pots to prevent exploits that reveals their contents
        if (blockSel != null && !world.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.Use))
        {
            return false;
        }

        CoffeepotEntity coffeePot = blockSel?.Position != null ? world.BlockAccessor.GetBlockEntity(blockSel.Position) as CoffeepotEntity : null;
        ItemSlot activeHotbarSlotBefore = byPlayer?.InventoryManager?.ActiveHotbarSlot;
        ItemStack activeBefore = activeHotbarSlotBefore?.Itemstack?.Clone();
        // Captured before any handler runs, because pouring can empty the pot and leave no coffee
        // to read afterwards. It is 0 when the pot holds no coffee portion.
        float coffeeTemperatureBefore = GetCoffeeTemperatureFromStack(world, coffeePot?.ItemStack);

        bool handled = false;

        // Pickup needs shift held and an empty right hand. handled is set even when no entity was
        // found, which stops the other paths.
        if (byPlayer.Entity.Controls.ShiftKey && byPlayer.Entity.RightHandItemSlot.Empty)
        {
            coffeePot?.Pickup(byPlayer);
            handled = true;
        }
        if (!handled)
        {
            handled = base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        if (!handled && coffeePot != null)
        {
            ItemSlot activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            var collectibleObject = activeHotbarSlot?.Itemstack?.Collectible;
            // A held stack the input slot accepts is moved in whole. If nothing moves, for example
            // because the slot is full or holds another item, control falls through to the
            // entity's right-click.
            if (collectibleObject != null && ItemSlotCoffeepotInput.CanHold(collectibleObject.Code))
            {
                ItemSlot inputSlot = coffeePot.Inventory[ItemSlot];
                int moved = activeHotbarSlot.TryPutInto(world, inputSlot, activeHotbarSlot.StackSize);
                if (moved > 0)
                {
                    inputSlot.MarkDirty();
                    coffeePot.MarkDirty(true);
                    // Returns without the temperature sync, since inserting an input does not move
                    // coffee.
                    return true;
                }
            }
        }

        if (!handled && coffeePot != null)
        {
            // Any remaining interaction with a placed pot goes to the entity and counts as
            // handled.
            coffeePot.OnPlayerRightClick(byPlayer);
            handled = true;
        }

        TrySyncHotCoffeeIntoActiveSlot(world, byPlayer, activeBefore, coffeeTemperatureBefore);

        return handled;
    }

    /// <summary>
    /// Zero-sized stacks are reported as null so callers that test for null see an empty slot.
    /// GetStacks below returns the raw array when the zero-size entries matter.
    /// </summary>
    public override ItemStack[] GetContents(IWorldAccessor world, ItemStack itemstack)
    {
        ItemStack[] contents = base.GetContents(world, itemstack);
        for (int i = 0; i < contents.Length; i++)
        {
            if (contents[i] != null && contents[i].StackSize == 0)
                contents[i] = null;
        }
        return contents;
    }

    /// <summary>
    /// Raw contents, with empty stacks kept as they are. The brewing and temperature code reads
    /// through this method.
    /// </summary>
    public ItemStack[] GetStacks(IWorldAccessor world, ItemStack itemstack)
    {
        return base.GetContents(world, itemstack);
    }

    /// <summary>
    /// Always stores a two-element array in liquid, input order. Example: a single returned liquid
    /// stack goes to index 0 and a single non-liquid stack goes to index 1. A null or empty array
    /// stores two nulls.
    /// </summary>
    public override void SetContents(ItemStack containerStack, ItemStack[] stacks)
    {
        if (stacks == null) stacks = Array.Empty<ItemStack>();

        ItemStack[] contents = new ItemStack[2];
        // Returned stacks can be an output stack or a remaining input stack, depending on that, find where it belongs
        if (stacks.Length == 1)
        {
            if (stacks[0]?.Collectible?.IsLiquid() ?? false)
            {
                contents[LiquidSlot] = stacks[0];
            }
            else
            {
                contents[ItemSlot] = stacks[0];
            }
        }
        // If a pair of stacks are provided, assume they both map to the correct slot
        else
        {
            // With zero stacks both slots stay null, and any stacks beyond the second are dropped.
            if (stacks.Length > 0)
                contents[LiquidSlot] = stacks[LiquidSlot];
            if (stacks.Length > 1)
                contents[ItemSlot] = stacks[ItemSlot];
        }

        base.SetContents(containerStack, contents);
    }

    /// <summary>
    /// Ticking is requested whenever slot 0 holds a non-empty stack, so temperature keeps updating
    /// even without a recipe. FindMatchingRecipe is evaluated only when neither earlier test
    /// passes, and it may reset brew attributes as a side effect.
    /// </summary>
    public override bool RequiresTransitionableTicking(IWorldAccessor world, ItemStack container)
    {
        ItemStack[] stacks = GetStacks(world, container);
        bool hasLiquidInContent = stacks != null && stacks.Length > 0 && stacks[0] != null && stacks[0].StackSize > 0;

        // If potentially a valid brew (liquid present), tick so vanilla temperature/transition can run
        return base.RequiresTransitionableTicking(world, container) || hasLiquidInContent || FindMatchingRecipe(container, stacks) != null;
    }

    /// <summary>
    /// Adds the brew progress state after the vanilla ones, but only when its level is above zero.
    /// BlockUpdate runs Update with write enabled, so polling transitions can itself finish a brew
    /// and replace the contents.
    /// </summary>
    public override TransitionState[] UpdateAndGetTransitionStates(IWorldAccessor world, ItemSlot inslot)
    {
        if (inslot?.Itemstack == null)
        {
            return base.UpdateAndGetTransitionStates(world, inslot) ?? Array.Empty<TransitionState>();
        }

        TransitionState[] existing = base.UpdateAndGetTransitionStates(world, inslot) ?? Array.Empty<TransitionState>();

        // Our custom coffee state (appended last so vanilla HUD order remains unchanged).
        TransitionState coffeeState = BlockUpdate(world, inslot?.Itemstack, inslot);
        if (coffeeState == null || coffeeState.TransitionLevel <= 0f)
        {
            return existing;
        }

        TransitionState[] merged = new TransitionState[existing.Length + 1];
        Array.Copy(existing, merged, existing.Length);
        merged[existing.Length] = coffeeState;
        return merged;
    }

    /// <summary>
    /// Every temperature write is capped at 100, copied into the contained liquid stack and
    /// followed by a brew update. BlockUpdate may call back here to raise a firepit pot to 100;
    /// that nested call passes no slot, so it cannot enter the firepit branch again.
    /// </summary>
    public override void SetTemperature(IWorldAccessor world, ItemStack itemstack, float temperature, bool delayCooldown = true)
    {
        temperature = Math.Min(temperature, MaxCoffeeTemperature);
        base.SetTemperature(world, itemstack, temperature, delayCooldown);
        SyncContainedLiquidTemperature(world, itemstack, temperature, delayCooldown);

        // Trigger a brew update when heat background simulation changes temperature.
        BlockUpdate(world, itemstack, null);
    }

    /**
     * Primarily executed by firepit logic, allows brewing by heat source.
     */
    public TransitionState Update(IWorldAccessor world, ItemStack potStack, InventoryBase inventory, bool write)
    {
        // Quality grows by elapsed time multiplied by the recipe's temperature match and never
        // passes the recipe duration; TryCraft then decides whether the brew is complete. With
        // write set and a successful craft, the crafted inventory replaces the pot contents and
        // the recipe id is cleared. Progress comes back as transitioned over total hours in a
        // Convert state, with the brew state as its level.
        if (potStack == null)
        {
            return MakeTransitionState(0, 1, BrewConvertState.Inactive);
        }

        ItemStack[] stacks = GetStacks(world, potStack);
        CoffeeRecipe recipe = FindMatchingRecipe(potStack, stacks);
        if (recipe == null)
        {
            return MakeTransitionState(0, 1, BrewConvertState.Inactive);
        }

        double now = Now(api);
        double quality = GetCraftingQuality(potStack);

        // The first call for a pot has no previous timestamp, so it counts as zero elapsed time
        // rather than all time since the world began.
        double previousUpdate = potStack.Attributes.TryGetDouble(LastUpdateAttribute) ?? now;
        // Elapsed time is clamped to what remains until full quality. Example: Duration 10,
        // quality 4 and 8 units elapsed give min(6, 8) = 6; with a match of 0.5, quality becomes
        // min(10, 4 + 3) = 7.
        double durationElapsed = Math.Max(0, Math.Min(recipe.Duration - quality, now - previousUpdate));
        potStack.Attributes.SetDouble(LastUpdateAttribute, now);

        float liquidTemp = GetLiquidTemperature(potStack);
        // Callers outside a firepit pass null, so a scratch two-slot inventory holding the stored
        // stacks is used. Its results are kept only through the SetContents call below.
        inventory ??= MakeTemporaryInventory(stacks);

        double match = recipe.TemperatureMatch(liquidTemp);
        if (match > 0)
        {
            quality = Math.Min(recipe.Duration, quality + match * durationElapsed);
            SetCraftingQuality(potStack, quality);
        }

        // The crafting time passed here is the start stamp written when the recipe was selected.
        bool success = recipe.TryCraft(api, inventory, liquidTemp, GetCraftingTime(potStack), quality);
        if (write && success)
        {
            SetCurrentRecipe(potStack, null);
            SetContents(potStack, new ItemStack[] {
                    inventory[LiquidSlot].Itemstack,
                    inventory[ItemSlot].Itemstack
                });
        }

        // A successful craft reports full progress so the bar reads complete.
        return MakeTransitionState(success ? recipe.Duration : quality, recipe.Duration, success ? BrewConvertState.Brewed : BrewConvertState.Brewing);
    }

    /// <summary>
    /// Placed-block HUD text: contents from the entity, then brew progress and temperature read
    /// from the entity's pot stack.
    /// </summary>
    public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
    {
        StringBuilder sb = new StringBuilder();
        CoffeepotEntity entity = world.BlockAccessor.GetBlockEntity(pos) as CoffeepotEntity;
        if (entity != null)
        {
            sb.Append(GetItemInfo(entity.GetContentStacks(false)));
            if (entity.ItemStack != null)
            {
                AddBrewInfo(entity.ItemStack, sb);
                AddTemperatureInfo(entity.ItemStack, sb);
            }
        }
        return sb.ToString();
    }

    public override void GetContentInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world)
    {
        dsc.Append(GetItemInfo(GetStacks(world, inSlot.Itemstack)));
        AddBrewInfo(inSlot.Itemstack, dsc);
        AddTemperatureInfo(inSlot.Itemstack, dsc);
    }

    /// <summary>
    /// The extra keys are added only when the caller passes the exact array instance
    /// GlobalConstants.IgnoredStackAttributes, since this is a reference comparison. Other ignore
    /// lists are used unchanged. This lets pots that differ only in brew bookkeeping compare as
    /// equal.
    /// </summary>
    public override bool Equals(ItemStack thisStack, ItemStack otherStack, params string[] ignoreAttributeSubTrees)
    {
        if (ignoreAttributeSubTrees == GlobalConstants.IgnoredStackAttributes)
        {
            ignoreAttributeSubTrees = GlobalConstants.IgnoredStackAttributes.Concat(new string[]
                {
                    CraftingTimeAttribute,
                    CraftingQualityAttribute,
                    CurrentRecipeAttribute,
                    LastUpdateAttribute
                })
                .ToArray();
        }

        return base.Equals(thisStack, otherStack, ignoreAttributeSubTrees);
    }

    /// <summary>
    /// Firepit hooks. A pot with a heatable liquid in slot 0 is accepted and heated toward 20 for
    /// 36000, whatever its recipe state. Otherwise it needs a matching recipe, whose minimum
    /// temperature and Duration times 60 become the melting point and duration.
    /// </summary>
    public override bool CanSmelt(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemStack inputStack, ItemStack outputStack)
    {
        if (inputStack == null)
            return false;

        if (HasHeatableLiquid(world, inputStack))
        {
            return true;
        }

        ItemStack[] stacks = GetStacks(world, inputStack);
        return FindMatchingRecipe(inputStack, stacks) != null;
    }

    public override float GetMeltingPoint(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot)
    {
        if (inputSlot?.Itemstack == null)
            return 0;

        if (HasHeatableLiquid(world, inputSlot.Itemstack))
        {
            return HeatOnlyMeltingPoint;
        }

        ItemStack[] stacks = GetStacks(world, inputSlot.Itemstack);
        CoffeeRecipe recipe = FindMatchingRecipe(inputSlot.Itemstack, stacks);
        return recipe != null ? (float)recipe.MinTemperature : 0f;
    }

    public override float GetMeltingDuration(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot)
    {
        if (inputSlot?.Itemstack == null)
            return 0;

        if (HasHeatableLiquid(world, inputSlot.Itemstack))
        {
            return HeatOnlyMeltingDurationSec;
        }

        ItemStack[] stacks = GetStacks(world, inputSlot.Itemstack);
        CoffeeRecipe recipe = FindMatchingRecipe(inputSlot.Itemstack, stacks);
        return (recipe != null) ? (float)(recipe.Duration * 60) : 0f;
    }

    /// <summary>
    /// Completes the recipe outright by passing the recipe duration as both crafting time and
    /// quality, then writes the crafted slots back into the pot stack; the output slot is not
    /// touched. Without a matching recipe the slot is only marked dirty.
    /// </summary>
    public override void DoSmelt(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot, ItemSlot outputSlot)
    {
        if (inputSlot?.Itemstack == null)
            return;

        ItemStack[] stacks = GetStacks(world, inputSlot.Itemstack);
        CoffeeRecipe recipe = FindMatchingRecipe(inputSlot.Itemstack, stacks);
        if (recipe == null)
        {
            inputSlot.MarkDirty();
            return;
        }

        InventoryBase inventory = MakeTemporaryInventory(stacks);
        float liquidTemp = GetLiquidTemperature(inputSlot.Itemstack);
        recipe.TryCraft(api, inventory, liquidTemp, recipe.Duration, recipe.Duration);

        // The scratch inventory has two slots, and a recipe match guarantees the stacks array has
        // at least two entries, so the indices line up.
        for (int i = 0; i < inventory.Count; i++)
        {
            stacks[i] = inventory[i].Itemstack;
        }

        SetContents(inputSlot.Itemstack, stacks);
        inputSlot.MarkDirty();
    }

    /// <summary>
    /// Keeps coffee temperature across merges. The hotter of the two contained coffee portions,
    /// capped at 100, is written to both sides after the base merge. Example: a source at 85 and a
    /// sink with no coffee give 85 on both sides. If neither side is above 20, nothing is
    /// rewritten.
    /// </summary>
    public override void TryMergeStacks(ItemStackMergeOperation op)
    {
        if (op == null)
        {
            base.TryMergeStacks(op);
            return;
        }

        IWorldAccessor world = op.World ?? api?.World;
        // Temperatures are read before the base merge, since the merge may move or empty the
        // coffee.
        bool hadSource = TryGetContainedCoffeeTemperature(world, op.SourceSlot?.Itemstack, out float sourceTemp);
        bool hadSink = TryGetContainedCoffeeTemperature(world, op.SinkSlot?.Itemstack, out float sinkTemp);

        DebugLog(world, $"Coffeepot merge before: srcTemp={(hadSource ? sourceTemp.ToString("0.0") : "none")} sinkTemp={(hadSink ? sinkTemp.ToString("0.0") : "none")}");

        base.TryMergeStacks(op);

        if (world == null)
            return;

        float transferredTemp = Math.Min(MaxCoffeeTemperature, Math.Max(hadSource ? sourceTemp : 0f, hadSink ? sinkTemp : 0f));
        if (transferredTemp <= HeatOnlyMeltingPoint)
            return;

        // Both sides are updated because either may hold the coffee after the merge, depending on
        // the direction of transfer.
        bool updatedSink = TrySetContainedCoffeeTemperature(world, op.SinkSlot?.Itemstack, transferredTemp);
        bool updatedSource = TrySetContainedCoffeeTemperature(world, op.SourceSlot?.Itemstack, transferredTemp);

        DebugLog(world, $"Coffeepot merge after: transferTemp={transferredTemp:0.0} sinkUpdated={updatedSink} sourceUpdated={updatedSource}");

        if (updatedSink)
            op.SinkSlot?.MarkDirty();
        if (updatedSource)
            op.SourceSlot?.MarkDirty();
    }

    /// <summary>
    /// Divides calendar elapsed seconds by 60 and by both speed factors. All stored times, such as
    /// crafting start and last update, use this scale and are compared only with each other.
    /// </summary>
    private static double Now(ICoreAPI api)
    {
        return api.World.Calendar.ElapsedSeconds / 60 / api.World.Calendar.SpeedOfTime / api.World.Calendar.CalendarSpeedMul;
    }

    /// <summary>
    /// Packs brew progress into a Convert-type TransitionState with no freshness, using the state's
    /// enum value as TransitionLevel. Callers read that level: above 0 to show it, 2 or more to
    /// mark the slot dirty.
    /// </summary>
    private static TransitionState MakeTransitionState(double current, double total, BrewConvertState state)
    {
        return new TransitionState
        {
            Props = new TransitionableProperties
            {
                Type = EnumTransitionType.Convert
            },
            FreshHoursLeft = 0,
            FreshHours = 0,
            TransitionHours = (float)total,
            TransitionedHours = (float)current,
            TransitionLevel = (int)state
        };
    }

    /// <summary>
    /// Common path for temperature changes and transition polling. It first forces firepit-held
    /// pots up to 100, then runs Update with write enabled. On the server, a level of 2 or more
    /// marks the slot dirty so the change reaches clients.
    /// </summary>
    private TransitionState BlockUpdate(IWorldAccessor world, ItemStack container, ItemSlot inslot)
    {
        if (container == null)
        {
            return MakeTransitionState(0, 1, BrewConvertState.Inactive);
        }

        // Only apply fixed 100°C behavior inside static firepit inventories.
        // Player hands and other container types should leave temperature untouched.
        try
        {
            // The inventory's class name is checked first, then the runtime type name. Any name
            // containing firepit, ignoring case, counts.
            string slotInventoryClassName = inslot?.Inventory?.ClassName;
            if (slotInventoryClassName == null)
            {
                slotInventoryClassName = inslot?.Inventory?.GetType()?.Name ?? string.Empty;
            }

            if (!string.IsNullOrEmpty(slotInventoryClassName)
                && slotInventoryClassName.IndexOf("firepit", StringComparison.OrdinalIgnoreCase) >= 0
                && container != null)
            {
                float currentTemp = GetTemperature(world, container);
                if (currentTemp < MaxCoffeeTemperature)
                {
                    SetTemperature(world, container, MaxCoffeeTemperature, true);
                }
            }
        }
        catch
        {
            // Best-effort heat clamp only.
        }

        TransitionState transition = Update(world, container, null, true);
        if (world.Side == EnumAppSide.Server && transition != null && transition.TransitionLevel >= 2 && inslot != null)
        {
            inslot.MarkDirty();
        }
        return transition;
    }

    /// <summary>
    /// Scratch inventory with a liquid-only slot 0 (capacity argument 2) and a coffeepot input slot
    /// 1. It is filled with the same one-stack versus positional rule as SetContents.
    /// </summary>
    private InventoryBase MakeTemporaryInventory(ItemStack[] contents)
    {
        InventoryGeneric inventory = new InventoryGeneric(2, null, null, (id, self) => id == ItemSlot ? new ItemSlotCoffeepotInput(self, api.World) : new ItemSlotLiquidOnly(self, 2f))
        {
            BaseWeight = 1f
        };

        if (contents == null)
            return inventory;

        if (contents.Length == 1)
        {
            if (contents[0]?.Collectible?.IsLiquid() ?? false)
            {
                inventory[LiquidSlot].Itemstack = contents[0];
            }
            else
            {
                inventory[ItemSlot].Itemstack = contents[0];
            }

            return inventory;
        }

        if (contents.Length > 0) inventory[LiquidSlot].Itemstack = contents[LiquidSlot];
        if (contents.Length > 1) inventory[ItemSlot].Itemstack = contents[ItemSlot];

        return inventory;
    }

    private CoffeeModSystem GetModSystem() => api.ModLoader.GetModSystem<CoffeeModSystem>();

    /// <summary>
    /// Returns the first registered coffeepot recipe that matches the contents at the current
    /// temperature, or null if either slot is empty. Stacks are passed liquid first, and the pair
    /// is swapped when slot 0 is not liquid. When the result differs from the stored recipe, the
    /// recipe, quality, start time and last update are reset, so even query paths like CanSmelt can
    /// change these attributes.
    /// </summary>
    private CoffeeRecipe FindMatchingRecipe(ItemStack stack, ItemStack[] inventory)
    {
        if (stack == null || inventory == null || inventory.Length < 2 || inventory[LiquidSlot] == null || inventory[ItemSlot] == null)
        {
            return null;
        }

        ItemStack[] stacks = inventory[LiquidSlot].Collectible?.IsLiquid() ?? false ? inventory : new ItemStack[] { inventory[ItemSlot], inventory[LiquidSlot] };
        float liquidTemp = GetLiquidTemperature(stack);

        CoffeeRecipe recipe = GetModSystem().GetCoffeepotRecipes().FirstOrDefault(r => r.Matches(stacks, liquidTemp, out float _));

        if (recipe != GetCurrentRecipe(stack))
        {
            // Set up new recipe, with cleared state, or reset to inactive
            SetCurrentRecipe(stack, recipe);
            SetCraftingQuality(stack, 0);
            SetCraftingTime(stack, Now(api));
            stack.Attributes.RemoveAttribute(LastUpdateAttribute);
        }

        return recipe;
    }

    private CoffeeRecipe GetCurrentRecipe(ItemStack stack)
    {
        string recipeId = stack.Attributes.GetString(CurrentRecipeAttribute);
        // A missing id gives null without consulting the mod system.
        return (recipeId == null) ? null : GetModSystem().GetCoffeepotRecipeById(recipeId);
    }

    private static void SetCurrentRecipe(ItemStack stack, CoffeeRecipe recipe)
    {
        if (recipe == null)
        {
            stack.Attributes.RemoveAttribute(CurrentRecipeAttribute);
        }
        else
        {
            stack.Attributes.SetString(CurrentRecipeAttribute, recipe.Code);
        }
    }

    private static double GetCraftingTime(ItemStack stack, double defaultValue = 0) => stack.Attributes.TryGetDouble(CraftingTimeAttribute) ?? defaultValue;
    private static void SetCraftingTime(ItemStack stack, double hours) => stack.Attributes.SetDouble(CraftingTimeAttribute, hours);

    private static double GetCraftingQuality(ItemStack stack) => stack.Attributes.TryGetDouble(CraftingQualityAttribute) ?? 0;
    private static void SetCraftingQuality(ItemStack stack, double value) => stack.Attributes.SetDouble(CraftingQualityAttribute, value);

    /// <summary>
    /// Reads the pot stack's own temperature, not the liquid stack's; SetTemperature keeps the two
    /// in step.
    /// </summary>
    private float GetLiquidTemperature(ItemStack container)
    {
        return GetTemperature(api.World, container);
    }

    /// <summary>
    /// Builds one line per non-empty stack. Liquids show as litres plus the translated in-container
    /// name, and other items as name and count, each followed by any perish info. Example: 150
    /// items at 100 items per litre shows 1.5 litres. An empty result gets the empty-pot text.
    /// </summary>
    private StringBuilder GetItemInfo(ItemStack[] inventory)
    {
        StringBuilder dsc = new StringBuilder();
        if (inventory != null)
        {
            foreach (ItemStack stack in inventory)
            {
                if (stack == null || stack.StackSize == 0 || stack.Collectible == null)
                {
                    continue;
                }

                if (stack.Collectible.IsLiquid())
                {
                    WaterTightContainableProps props = BlockLiquidContainerBase.GetContainableProps(stack);
                    if (props != null)
                    {
                        float amount = stack.StackSize / props.ItemsPerLitre;
                        // The lowercased stack class forms part of the incontainer translation
                        // key, together with the collectible's domain and path.
                        string className = stack.Class.ToString().ToLowerInvariant();
                        string content = Lang.Get(stack.Collectible.Code.Domain + ":incontainer-" + className + "-" + stack.Collectible.Code.Path);
                        _ = dsc.AppendLine(Lang.Get("coffeeandtea:litres-of", amount, content));
                    }
                }
                else
                {
                    _ = dsc.AppendLine(Lang.Get("coffeeandtea:multiple-of", stack.Collectible.GetHeldItemName(stack), stack.StackSize));
                }

                AddPerishableContentInfo(stack, dsc);
            }
        }

        if (dsc.Length == 0)
        {
            _ = dsc.AppendLine(Lang.Get("coffeeandtea:empty"));
        }
        return dsc;
    }

    private void AddPerishableContentInfo(ItemStack stack, StringBuilder output)
    {
        if (api == null || stack?.Collectible == null) return;
        string perishInfo = BlockLiquidContainerBase.PerishableInfoCompact(api, new DummySlot(stack), 0f, false);

        // PerishableInfoCompact returns either empty string or text with one leading ", "
        if (perishInfo.Length > 2)
        {
            output.AppendLine(perishInfo.Substring(2));
        }
    }

    private void AddTemperatureInfo(ItemStack stack, StringBuilder output)
    {
        // Shown only above 20, rounded to whole degrees.
        float temp = GetLiquidTemperature(stack);
        if (temp > HeatOnlyMeltingPoint)
        {
            output.AppendLine(Lang.Get("coffeeandtea:temperature-info", Math.Round(temp, 0)));
        }
    }

    /// <summary>
    /// Shows brew progress as a 0 to 100 value coloured between red and green by how well the
    /// current temperature suits the stored recipe. Example: goodness 1 gives (0.2, 0.6, 0.2) times
    /// 255 = #339933, and goodness 0 gives #993333. Nothing is shown without a recipe or before any
    /// quality has built up.
    /// </summary>
    private void AddBrewInfo(ItemStack stack, StringBuilder output)
    {
        CoffeeRecipe recipe = GetCurrentRecipe(stack);
        if (recipe == null)
            return;

        double quality = GetCraftingQuality(stack);
        if (quality <= 0 || recipe.Duration <= 0)
            return;

        float brewingRatio = (float)Math.Clamp(quality / recipe.Duration, 0, 1);
        float liquidTemp = GetLiquidTemperature(stack);

        double goodness = recipe.TemperatureMatch(liquidTemp);

        Vec3d badColor = new(0.6, 0.2, 0.2);
        Vec3d goodColor = new(0.2, 0.6, 0.2);

        Vec3d brewingColor = (goodness * goodColor + (1 - goodness) * badColor) * 255;
        string hexColor = $"#{(int)brewingColor.X:x2}{(int)brewingColor.Y:x2}{(int)brewingColor.Z:x2}";

        int visibleProgress = (int)Math.Round(brewingRatio * MaxCoffeeTemperature);
        output.AppendLine(Lang.Get("coffeeandtea:coffeepot-brewing-progress", visibleProgress, hexColor));
    }

    /// <summary>
    /// True when slot 0 holds a non-empty liquid whose code path is one of the listed portions, or
    /// contains coffee or tea (ordinal, case-sensitive).
    /// </summary>
    private bool HasHeatableLiquid(IWorldAccessor world, ItemStack potStack)
    {
        if (potStack == null)
            return false;

        ItemStack[] stacks = GetStacks(world, potStack);
        if (stacks == null || stacks.Length == 0)
            return false;

        ItemStack liquidStack = stacks[0];
        if (liquidStack?.Collectible == null || !liquidStack.Collectible.IsLiquid() || liquidStack.StackSize <= 0)
            return false;

        string liquidCode = liquidStack.Collectible.Code?.Path ?? string.Empty;
        return liquidCode == "coffeeportion" || liquidCode == "teaportion"
            || liquidCode == "waterportion" || liquidCode.Contains("coffee", StringComparison.Ordinal)
            || liquidCode.Contains("tea", StringComparison.Ordinal);
    }

    // Keep internal coffee portion temperature aligned with pot transition temperature.
    private void SyncContainedLiquidTemperature(IWorldAccessor world, ItemStack containerStack, float temperature, bool delayCooldown)
    {
        if (containerStack == null)
            return;

        ItemStack[] stacks = GetStacks(world, containerStack);
        if (stacks == null || stacks.Length == 0)
            return;

        ItemStack liquidStack = stacks[0];
        if (liquidStack?.Collectible == null || !liquidStack.Collectible.IsLiquid() || liquidStack.StackSize <= 0)
            return;

        float contentTemp = liquidStack.Collectible.GetTemperature(world, liquidStack);
        float cappedTemp = Math.Min(temperature, MaxCoffeeTemperature);

        // A difference under 0.25 skips the write, so small temperature changes do not rewrite the
        // contents.
        if (Math.Abs(contentTemp - cappedTemp) < 0.25f)
            return;

        liquidStack.Collectible.SetTemperature(world, liquidStack, cappedTemp, delayCooldown);
        stacks[0] = liquidStack;
        // The updated liquid stack is written back through SetContents so the stored contents
        // carry the new temperature.
        SetContents(containerStack, stacks);
    }

    private static bool TryGetContainedCoffeeTemperature(IWorldAccessor world, ItemStack containerStack, out float temperature)
    {
        temperature = 0f;
        ItemStack content = world == null ? null : GetContainedCoffee(containerStack);
        if (content == null)
            return false;

        temperature = content.Collectible.GetTemperature(world, content);
        return true;
    }

    /// <summary>
    /// Works on any liquid container, not only coffeepots: each coffeeandtea coffeeportion stack in
    /// its contents gets the capped temperature. Returns true only when at least one stack changed
    /// by 0.25 or more and the contents were rewritten.
    /// </summary>
    private static bool TrySetContainedCoffeeTemperature(IWorldAccessor world, ItemStack containerStack, float temperature)
    {
        if (world == null || containerStack?.Collectible is not BlockLiquidContainerBase liquidContainer)
            return false;

        ItemStack[] stacks = liquidContainer.GetContents(world, containerStack);
        if (stacks == null || stacks.Length == 0)
            return false;

        bool changed = false;
        for (int i = 0; i < stacks.Length; i++)
        {
            ItemStack stack = stacks[i];
            if (!IsCoffeePortion(stack))
                continue;

            float currentTemp = stack.Collectible.GetTemperature(world, stack);
            float cappedTemp = Math.Min(temperature, MaxCoffeeTemperature);
            if (Math.Abs(currentTemp - cappedTemp) < 0.25f)
                continue;

            stack.Collectible.SetTemperature(world, stack, cappedTemp, true);
            stacks[i] = stack;
            changed = true;
        }

        if (!changed)
            return false;

        liquidContainer.SetContents(containerStack, stacks);
        return true;
    }

    /// <summary>
    /// Matches only the coffeeportion code in the coffeeandtea domain, so tea and other liquids are
    /// excluded.
    /// </summary>
    private static bool IsCoffeePortion(ItemStack stack)
    {
        AssetLocation code = stack?.Collectible?.Code;
        return code != null && code.Domain == "coffeeandtea" && code.Path == "coffeeportion";
    }

    /// <summary>
    /// After an interaction, gives the held container's coffee the pot's earlier coffee
    /// temperature. This happens only if that temperature was above 20, the active stack changed,
    /// and it now holds more coffee than before.
    /// </summary>
    private static void TrySyncHotCoffeeIntoActiveSlot(IWorldAccessor world, IPlayer byPlayer, ItemStack activeBeforeClone, float sourceCoffeeTemperature)
    {
        if (world == null || byPlayer?.InventoryManager == null)
            return;

        if (sourceCoffeeTemperature <= HeatOnlyMeltingPoint)
            return;

        ItemSlot activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
        ItemStack activeNow = activeSlot?.Itemstack;
        if (activeNow == null)
            return;

        // Equality ignores the usual transient attributes, so a stack equal in content and size
        // means nothing was poured into it.
        if (activeBeforeClone != null
            && activeNow.Collectible.Equals(activeNow, activeBeforeClone, GlobalConstants.IgnoredStackAttributes)
            && activeNow.StackSize == (activeBeforeClone?.StackSize ?? 0))
        {
            DebugLog(world, "Coffeepot sync skipped: active slot unchanged");
            return;
        }

        // Only a held container that gained coffee took it from the pot.
        if (GetContainedCoffeeAmount(activeNow) <= GetContainedCoffeeAmount(activeBeforeClone))
            return;

        bool changed = TrySetContainedCoffeeTemperature(world, activeNow, sourceCoffeeTemperature);
        DebugLog(world, $"Coffeepot sync active slot: sourceTemp={sourceCoffeeTemperature:0.0} applied={changed}");

        if (!changed)
            return;

        activeSlot.MarkDirty();
    }

    private static int GetContainedCoffeeAmount(ItemStack containerStack)
    {
        return GetContainedCoffee(containerStack)?.StackSize ?? 0;
    }

    /// <summary>
    /// Takes the container's single content stack via GetContent and returns it only when it is a
    /// coffee portion.
    /// </summary>
    private static ItemStack GetContainedCoffee(ItemStack containerStack)
    {
        if (containerStack?.Collectible is not BlockLiquidContainerBase liquidContainer)
            return null;

        ItemStack content = liquidContainer.GetContent(containerStack);
        return IsCoffeePortion(content) ? content : null;
    }

    private static float GetCoffeeTemperatureFromStack(IWorldAccessor world, ItemStack stack)
    {
        return TryGetContainedCoffeeTemperature(world, stack, out float temp) ? temp : 0f;
    }

    /// <summary>
    /// Writes notification-level log lines with a fixed prefix whenever a world is available.
    /// </summary>
    private static void DebugLog(IWorldAccessor world, string msg)
    {
        if (world == null)
            return;

        world.Logger?.Notification("[CoffeeDebug] " + msg);
    }
}
