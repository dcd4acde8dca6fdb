/*
 * Runs a long-lived stew pot in two forms: a placed block backed by a BlockEntityEternalStewPot,
 * and a pot item sitting in a stew stove's firepit slot. As a block it needs support below, slides
 * down to the next supported spot when that support goes, and otherwise breaks. Player
 * interactions are routed by hand contents: an empty hand opens an info dialog, while water,
 * single ingredients or bowls change the stew. Placed pots mutate the block entity's live Stew
 * object under its InteractionLock. Pot items load EsStewData from the stack, change it, save it
 * back with SaveStewData and mark the slot dirty. The firepit smelting hooks fold raw ingredients
 * into servings through CompleteCookIntoData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace EternalStew
{
    public class BlockEternalStewPot : BlockCookingContainer, IContainedInteractable, IInFirepitRendererSupplier
    {
        /// <summary>
        /// Temperatures in degrees Celsius. SimmerTempC is the heat a fresh batch needs before
        /// ingredients go in, and the value cooked stew is set to. KeptWarmTempC is the lower bar
        /// for adding to a batch that already has food.
        /// </summary>
        internal const float SimmerTempC = 95f;
        internal const float KeptWarmTempC = 60f;
        internal const float AmbientTempC = 20f;
        internal const float HeatUpRateCPerSec = 1.4f;
        internal const float CoolDownRateCPerSec = 0.85f;
        /// <summary>
        /// CoolDownRateCPerSec also serves as the 0.85 scale factor on the serve target in
        /// DetermineServeTargetSatiety.
        /// </summary>
        internal const float WarmCoolRateCPerSec = 0.5f;
        /// <summary>
        /// Broth capacity used when the block's attributes give no "capacityLitres".
        /// </summary>
        internal const float DefaultCapacityLitres = 10f;
        /// <summary>
        /// CanAddIngredients requires this much broth before an Empty pot takes its first
        /// ingredient. Later additions need only 1 L.
        /// </summary>
        internal const float FreshCookMinimumLitres = 10f;
        internal const float BrothLowThresholdLitres = 5f;
        /// <summary>
        /// Attribute keys that ApplyAgeBonusAttributes writes onto, or removes from, a served bowl.
        /// </summary>
        private const string WarmBonusAttrKey = "esWarmBonusC";
        private const string HungerRateBonusAttrKey = "esHungerRateBonus";
        private const string HungerRateDurationAttrKey = "esHungerRateDurationSec";
        /// <summary>
        /// IsEmptyBowl refuses a bowl that carries either of these two attribute keys.
        /// </summary>
        private const string SatietyAttrKey = "es_satiety";
        private const string HealthAttrKey = "es_health";
        /// <summary>
        /// Stew age, in game months, at which the warmth bonus and the hunger-rate bonus start.
        /// ComputeAgeBonuses traces these with worked numbers.
        /// </summary>
        internal const float WarmBonusAgeMonths = 3f;
        internal const float HungerRateBonusAgeMonths = 6f;
        private const float WarmBonusBaseC = 0.5f;
        private const float WarmBonusPerMonthC = 0.1f;
        private const float WarmBonusCapC = 2f;
        private const float HungerRateBonusBase = -0.03f;
        private const float HungerRateBonusPerMonth = -0.01f;
        private const float HungerRateBonusCap = -0.15f;
        private const int HungerRateBonusDurationBaseSec = 300;
        private const int HungerRateBonusDurationPerMonthSec = 120;
        private const int HungerRateBonusDurationCapSec = 1800;
        /// <summary>
        /// A meal bowl holding this many servings or more counts as full and can't be topped up.
        /// </summary>
        private const float FullBowlServingThreshold = 0.999f;
        /// <summary>
        /// Per-block capacity, read from the block's attributes in OnLoaded.
        /// </summary>
        private float capacityLitres = DefaultCapacityLitres;

        /// <summary>
        /// Multiplies every simmer duration; it falls back to 3 when no config is loaded.
        /// </summary>
        internal static float SimmerDurationMultiplier => EsConfig.Current?.SimmerDurationMult ?? 3f;

        /// <summary>
        /// Compares the runtime type name exactly, so a subclass with a different name does not
        /// count as the stew stove.
        /// </summary>
        private static bool IsAllowedStewStove(BlockEntityContainer be)
        {
            return be != null && be.GetType().Name == "BlockEntityEternalStewStove";
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // A missing attribute tree or a missing key both give DefaultCapacityLitres.
            capacityLitres = Attributes?["capacityLitres"].AsFloat(DefaultCapacityLitres) ?? DefaultCapacityLitres;
        }

        public override string GetHeldItemName(ItemStack itemStack)
        {
            // The name ignores the stack and comes only from the block's displayNameLangCode
            // attribute, with a fixed lang key as fallback. GetPlacedBlockName repeats the same
            // rule.
            var displayKey = Attributes?["displayNameLangCode"]?.AsString(null);
            if (!string.IsNullOrEmpty(displayKey)) return Lang.Get(displayKey);
            return Lang.Get("block-eternalstew-eternalstewpot");
        }

        public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
        {
            var displayKey = Attributes?["displayNameLangCode"]?.AsString(null);
            if (!string.IsNullOrEmpty(displayKey)) return Lang.Get(displayKey);
            return Lang.Get("block-eternalstew-eternalstewpot");
        }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            // Support is checked under the target position, using the same rules as
            // HasValidSupport everywhere else.
            if (!HasValidSupport(world, blockSel.Position))
            {
                failureCode = "require-solid-ground";
                return false;
            }

            // The first suggested horizontal facing picks the "side" variant. If no block exists
            // with that variant code, placement falls back to the base behaviour.
            var horizontals = SuggestedHVOrientation(byPlayer, blockSel);
            var side = horizontals[0];

            var variantCode = CodeWithVariant("side", side.Code);
            var block = world.BlockAccessor.GetBlock(variantCode);
            if (block != null)
            {
                return block.DoPlaceBlock(world, byPlayer, blockSel, itemstack);
            }

            return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            // Both pick-block and drops build a fresh stack from the block, so these stacks carry
            // no stew attributes.
            return new ItemStack(this, 1);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropChanceMultiplier)
        {
            return new[] { new ItemStack(this, 1) };
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
            // Only the server moves or breaks the pot, and only when the block directly below
            // changed.
            if (world.Side != EnumAppSide.Server) return;

            var belowPos = pos.DownCopy();
            if (!neibpos.Equals(belowPos)) return;

            if (!HasValidSupport(world, pos))
            {
                // The pot first tries to slide down to a supported spot. It breaks only when no
                // landing spot is found or the move fails.
                if (!TrySettleDown(world, pos))
                {
                    world.BlockAccessor.BreakBlock(pos, null);
                }
            }
        }

        /// <summary>
        /// Moves the pot block and its stew state down in one step. The block entity is serialized
        /// first, because clearing the old position destroys it. Its stored position is rewritten
        /// to the target, so FromTreeAttributes restores it there. The same block id is then set at
        /// the target. Returns false when there is no pot block entity, no landing spot, or no new
        /// block entity after placement.
        /// </summary>
        private bool TrySettleDown(IWorldAccessor world, BlockPos pos)
        {
            if (world?.BlockAccessor == null || pos == null) return false;
            if (!(world.BlockAccessor.GetBlockEntity(pos) is BlockEntityEternalStewPot potBe)) return false;

            var targetPos = FindSettleLandingPos(world, pos);
            if (targetPos == null) return false;

            var serialized = new TreeAttribute();
            potBe.ToTreeAttributes(serialized);
            serialized.SetInt("posx", targetPos.X);
            serialized.SetInt("posy", targetPos.Y);
            serialized.SetInt("posz", targetPos.Z);

            int blockId = world.BlockAccessor.GetBlock(pos).BlockId;
            // Block id 0 clears the old position before the pot is placed lower down.
            world.BlockAccessor.SetBlock(0, pos);
            world.BlockAccessor.SetBlock(blockId, targetPos);

            if (!(world.BlockAccessor.GetBlockEntity(targetPos) is BlockEntityEternalStewPot newBe))
            {
                return false;
            }

            newBe.FromTreeAttributes(serialized, world);

            // MarkDirty(true) resends the restored state to clients after the move.
            newBe.MarkDirty(true);

            return true;
        }

        /// <summary>
        /// Walks straight down one block at a time and returns the first replaceable position whose
        /// own support is valid. Example: pot at Y=70, air at 69 and 68, stone at 67. Candidate 69
        /// has air beneath, so the walk goes on. Candidate 68 sits on stone and is returned. An
        /// unloaded chunk at the candidate or below it, or any block the pot can't replace, ends
        /// the search with null. So does reaching Y=0.
        /// </summary>
        private BlockPos FindSettleLandingPos(IWorldAccessor world, BlockPos pos)
        {
            var candidate = pos.DownCopy();
            while (candidate.Y > 0)
            {
                if (!IsLoaded(world, candidate) || !IsLoaded(world, candidate.DownCopy()))
                {
                    return null;
                }

                if (!CanOccupySettleTarget(world, candidate))
                {
                    return null;
                }

                if (HasValidSupport(world, candidate))
                {
                    return candidate;
                }

                candidate = candidate.DownCopy();
            }

            return null;
        }

        private bool CanOccupySettleTarget(IWorldAccessor world, BlockPos targetPos)
        {
            var targetBlock = world.BlockAccessor.GetBlock(targetPos);
            // The pot may only land where the existing block is replaceable by this pot block.
            return targetBlock != null && targetBlock.IsReplacableBy(this);
        }

        private bool IsLoaded(IWorldAccessor world, BlockPos pos)
        {
            // A position counts as loaded when its chunk is present in the block accessor.
            return world.BlockAccessor.GetChunkAtBlockPos(pos) != null;
        }

        /// <summary>
        /// Support comes from any of three sources: a stew stove block directly below, a solid top
        /// face, or a block that accepts attachment on its upper side.
        /// </summary>
        private bool HasValidSupport(IWorldAccessor world, BlockPos potPos)
        {
            if (world?.BlockAccessor == null || potPos == null) return false;
            var supportPos = potPos.DownCopy();
            var supportBlock = world.BlockAccessor.GetBlock(supportPos);
            if (supportBlock == null) return false;
            if (supportBlock is BlockEternalStewStove) return true;
            if (supportBlock.SideSolid[BlockFacing.UP.Index]) return true;
            return supportBlock.CanAttachBlockAt(world.BlockAccessor, this, supportPos, BlockFacing.UP);
        }

        /// <summary>
        /// Handles clicks on the placed pot. An empty hand opens the info dialog. A bowl-like item
        /// with servings in the pot tries to serve. Any other item tries water first, then
        /// ingredients. When none of these claims the click, held items that opt in through their
        /// attributes get their own interaction. Returning true marks the click as handled.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            var activeSlot = byPlayer?.InventoryManager?.ActiveHotbarSlot;
            var placedPotBe = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityEternalStewPot;
            var handOccupied = activeSlot != null && !activeSlot.Empty;
            if (!handOccupied)
            {
                return TryOpenInfoDialog(world, byPlayer, blockSel.Position);
            }

            if (placedPotBe != null && handOccupied)
            {
                // With a bowl-like item but no servings, the click goes to the water and
                // ingredient branch instead.
                if ((placedPotBe.Stew?.HasServings ?? false) && IsBowlLike(activeSlot.Itemstack))
                {
                    if (!CanServeStew(placedPotBe.Stew))
                    {
                        if (api?.Side == EnumAppSide.Server)
                        {
                            NotifyPlayer(byPlayer, "The stew needs to finish simmering before serving.");
                        }
                        return true;
                    }
                    if (!CanReceiveStewServing(activeSlot.Itemstack))
                    {
                        if (api?.Side == EnumAppSide.Server)
                        {
                            NotifyPlayer(byPlayer, "Use an empty bowl or a partially eaten Eternal Stew bowl.");
                        }
                        return true;
                    }
                    // The client claims the click without acting, and the server performs the
                    // serve, so bowls aren't filled twice.
                    if (api?.Side == EnumAppSide.Client)
                    {
                        return true;
                    }

                    if (TryServeBowl(placedPotBe, placedPotBe.Stew, activeSlot, byPlayer))
                    {
                        placedPotBe.MarkStewVisualDirty();
                        return true;
                    }
                }
                else
                {
                    // Water is tried before ingredients, so a container that holds water fills the
                    // broth and is never added as food.
                    if (CanProvideWater(activeSlot.Itemstack) && TryAddWaterToPlacedPot(placedPotBe, activeSlot, byPlayer)) return true;
                    if (TryAddIngredientToPlacedPot(placedPotBe, activeSlot, byPlayer)) return true;
                }
            }

            if (handOccupied)
            {
                var props = activeSlot.Itemstack.Collectible?.Attributes;
                // Only items whose collectible attributes set handleCookingContainerInteract or
                // handleLiquidContainerInteract get their OnHeldInteractStart called. The click
                // counts as used only when that call reports Handled.
                if (props != null && (props.IsTrue("handleCookingContainerInteract") || props.IsTrue("handleLiquidContainerInteract")))
                {
                    var handling = EnumHandHandling.NotHandled;
                    activeSlot.Itemstack.Collectible.OnHeldInteractStart(activeSlot, byPlayer?.Entity, blockSel, null, true, ref handling);
                    if (handling == EnumHandHandling.Handled)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override float GetMeltingPoint(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot)
        {
            // The firepit must reach at least the simmer temperature before it cooks the pot's
            // contents.
            return Math.Max(SimmerTempC, base.GetMeltingPoint(world, cookingSlotsProvider, inputSlot));
        }

        public override float GetMeltingDuration(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot)
        {
            // Uses the simmer time stored in the stew data, which TryAddIngredient computes from
            // the cooking slots. Without a positive value, the base duration applies.
            var data = GetStewData(inputSlot?.Itemstack);
            if (data != null && data.RequiredSimmerTimeSeconds > 0f)
            {
                return data.RequiredSimmerTimeSeconds;
            }
            return base.GetMeltingDuration(world, cookingSlotsProvider, inputSlot);
        }

        /// <summary>
        /// Cooking is allowed only for pot stacks whose stew data has base liquid, with at least
        /// one non-empty cooking slot, in the Raw or Simmering state. The output stack is not
        /// consulted.
        /// </summary>
        public override bool CanSmelt(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemStack inputStack, ItemStack outputStack)
        {
            var inputSlot = inputStack;
            if (inputSlot is null) return false;
            var data = GetStewData(inputSlot);
            if (data is null) return false;
            if (!data.HasBaseLiquid) return false;
            var contents = cookingSlotsProvider?.Slots?.Where(slot => slot?.Itemstack is not null && slot.Itemstack.StackSize > 0).Select(slot => slot.Itemstack).ToArray();
            if (contents == null || contents.Length == 0) return false;
            return data.State == EsStewState.Raw || data.State == EsStewState.Simmering;
        }

        /// <summary>
        /// Moves raw items from the cooking slots into the stew as servings. Each serving occupies
        /// two ingredient units of MaxIngredientItems. Example with 64: maxServings is 32. With 10
        /// servings left, the room is 64 − 20 = 44 items. With 32 servings left the room is 0,
        /// nothing is taken, and the method returns without change.
        /// </summary>
        public override void DoSmelt(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot, ItemSlot outputSlot)
        {
            var stack = inputSlot?.Itemstack;
            if (stack == null || cookingSlotsProvider == null) return;
            var data = GetStewData(stack);
            if (data == null) return;

            // availableStacks serves only as the early exit when every cooking slot is empty.
            var availableStacks = cookingSlotsProvider.Slots?
                .Select(slot => slot?.Itemstack?.Clone())
                .Where(stack => stack != null && stack.StackSize > 0)
                .ToArray() ?? Array.Empty<ItemStack>();

            if (availableStacks.Length == 0) return;

            var configuredMax = EsConfig.Current?.MaxIngredientItems ?? 64;
            var maxServings = Math.Max(1, (int)Math.Floor(configuredMax / 2f));
            var currentServings = GameMath.Clamp(Math.Max(0, data.ServingsRemaining), 0, maxServings);
            var roomUnits = currentServings >= maxServings ? 0 : Math.Max(0, configuredMax - currentServings * 2);
            var acceptedStacks = new List<ItemStack>();

            // Only as many items as the pot has room for are taken from the cooking slots; the
            // rest stay in their slots.
            foreach (var slot in cookingSlotsProvider.Slots)
            {
                if (slot?.Itemstack == null || roomUnits <= 0)
                {
                    continue;
                }
                var take = Math.Min(slot.Itemstack.StackSize, roomUnits);
                var taken = slot.Itemstack.Clone();
                taken.StackSize = take;
                acceptedStacks.Add(taken);
                roomUnits -= take;
                slot.TakeOut(take);
                slot.MarkDirty();
            }

            if (acceptedStacks.Count == 0) return;
            // Accepted items are blended into the stew and the pot becomes KeptWarm, since
            // markKeptWarmState defaults to true. The data then has to be saved back onto the pot
            // stack.
            CompleteCookIntoData(world, data, acceptedStacks.ToArray());
            SaveStewData(stack, data);
            inputSlot.MarkDirty();
        }

        /// <summary>
        /// Handles clicks on a pot item sitting in a firepit's slot, but only when that firepit is
        /// the stew stove. Water, then ladling, then adding an ingredient are tried in that order,
        /// and the first handler that returns true ends the chain.
        /// </summary>
        public bool OnContainedInteractStart(BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            var handSlot = byPlayer?.InventoryManager?.ActiveHotbarSlot;
            if (handSlot == null || slot?.Itemstack == null)
            {
                return false;
            }

            if (!IsAllowedStewStove(be))
            {
                return false;
            }

            if (CanProvideWater(handSlot.Itemstack) && TryAddWater(be, slot, handSlot, byPlayer))
                return true;

            if (TryLadle(be, slot, handSlot, byPlayer))
                return true;

            if (TryAddIngredient(be, slot, handSlot, byPlayer))
                return true;

            return false;
        }

        public bool OnContainedInteractStep(float secondsUsed, BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Contained interactions complete on start, so holding the button does nothing further
            // and no help entries are shown.
            return false;
        }

        public void OnContainedInteractStop(float secondsUsed, BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
        }

        public WorldInteraction[] GetContainedInteractionHelp(BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            return Array.Empty<WorldInteraction>();
        }

        internal static bool HasContent(ItemStack content)
        {
            // True for a non-null stack with a positive size.
            return content != null && content.StackSize > 0;
        }
	
        private EsStewData GetStewData(ItemStack stack)
        {
            // Returns null until the block has an api, that is before OnLoaded; every caller
            // treats null as "not a stew".
            if (stack == null || api == null) return null;
            return EsStewData.FromItem(stack, api);
        }

        private void SaveStewData(ItemStack stack, EsStewData data)
        {
            data?.SaveToItem(stack);
        }

        /// <summary>
        /// Returns true on both sides, so the empty-hand click counts as handled. Only a client
        /// with the EternalStewSystem mod system loaded shows the dialog, titled with the placed
        /// block's name.
        /// </summary>
        private bool TryOpenInfoDialog(IWorldAccessor world, IPlayer player, BlockPos pos)
        {
            if (world?.Side != EnumAppSide.Client)
            {
                return true;
            }

            if (world?.Api is not ICoreClientAPI capi)
            {
                return true;
            }

            var system = capi.ModLoader?.GetModSystem<EternalStewSystem>();
            if (system == null)
            {
                return true;
            }

            var title = GetPlacedBlockName(world, pos);
            system.ShowBlockInfoDialog(pos, title, player);
            return true;
        }

        /// <summary>
        /// In any firepit other than the stew stove, the pot gets no in-firepit renderer.
        /// </summary>
        IInFirepitRenderer IInFirepitRendererSupplier.GetRendererWhenInFirepit(ItemStack stack, BlockEntityFirepit firepit, bool forOutputSlot)
        {
            if (!IsAllowedStewStove(firepit))
            {
                return null;
            }

            return base.GetRendererWhenInFirepit(stack, firepit, forOutputSlot);
        }

        EnumFirepitModel IInFirepitRendererSupplier.GetDesiredFirepitModel(ItemStack stack, BlockEntityFirepit firepit, bool forOutputSlot)
        {
            if (!IsAllowedStewStove(firepit))
            {
                // Outside the stew stove the firepit keeps its current model, or Normal when the
                // firepit is null.
                return firepit?.CurrentModel ?? EnumFirepitModel.Normal;
            }

            return base.GetDesiredFirepitModel(stack, firepit, forOutputSlot);
        }

        /// <summary>
        /// Folds raw stacks into the stew as new servings. Example with MaxIngredientItems 64 and
        /// 10 servings: the cap is 32 servings, 20 units are occupied, leaving room for 44. Five
        /// incoming items give floor(5/2) = 2 new servings, so the stew ends with 12. A single item
        /// still yields 1 serving, because of the Math.Max(1, ...). Satiety and health totals grow
        /// by the per-serving estimate times the new servings, and rot and perish progress are
        /// reset.
        /// </summary>
        internal static void CompleteCookIntoData(IWorldAccessor world, EsStewData data, ItemStack[] rawStacks, bool markKeptWarmState = true)
        {
            if (data is null || rawStacks is null || rawStacks.Length == 0) return;

            var configuredMax = EsConfig.Current?.MaxIngredientItems ?? 64;
            var maxNutritionUnits = Math.Max(1, (int)Math.Floor(configuredMax / 2f));
            var consumedNutritionUnits = Math.Max(0, data.ServingsRemaining);
            consumedNutritionUnits = GameMath.Clamp(consumedNutritionUnits, 0, maxNutritionUnits);

            var occupiedUnits = (int)Math.Ceiling(consumedNutritionUnits * 2f);
            var pendingCap = Math.Max(0, configuredMax - occupiedUnits);
            var incomingUnits = rawStacks.Sum(stack => stack?.StackSize ?? 0);
            var acceptedUnits = Math.Min(incomingUnits, pendingCap);
            var incomingNutritionUnits = Math.Max(1, (int)Math.Floor(acceptedUnits / 2f));
            var maxNewNutrition = Math.Min(incomingNutritionUnits, Math.Max(0, maxNutritionUnits - consumedNutritionUnits));
            // Nothing changes when the stew already holds the maximum number of servings.
            if (maxNewNutrition <= 0)
            {
                return;
            }

            var normalized = EsStewServingMath.NormalizeToPerServing(rawStacks, maxNewNutrition);
            // The existing per-serving contents and the new ones are blended according to their
            // serving counts.
            data.ServingContents = EsStewServingMath.BlendServingContents(data.ServingContents, consumedNutritionUnits, normalized, maxNewNutrition, 6);
            EsStewServingMath.EstimateStacksNutrition(world, normalized, null, out var satietyPerServing, out var healthPerServing);
            data.TotalSatietyMass = Math.Max(0f, data.TotalSatietyMass + Math.Max(0f, satietyPerServing) * maxNewNutrition);
            data.TotalHealthMass = Math.Max(0f, data.TotalHealthMass + healthPerServing * maxNewNutrition);

            data.ServingsRemaining = Math.Min(maxNutritionUnits, consumedNutritionUnits + maxNewNutrition);
            data.IsRotten = false;
            data.ResetPerishAccumulator();

            // The pot counts as having base liquid while it has either broth or servings.
            data.HasBaseLiquid = data.BaseLiquidLitres > EsStewData.LiquidEpsilon || data.ServingsRemaining > 0;
            data.CurrentTempF = SimmerTempC;
            data.TargetTempF = markKeptWarmState ? KeptWarmTempC : SimmerTempC;
            if (markKeptWarmState)
            {
                data.State = EsStewState.KeptWarm;
                data.IsHot = true;
                data.IsLit = true;
            }
            else
            {
                // CurrentTempF was just set to SimmerTempC, so this comparison comes out true.
                data.IsHot = data.CurrentTempF >= (KeptWarmTempC - 0.1f);
            }
            // Simmer timers are cleared, so the next batch starts counting from zero.
            data.SimmerTimeSeconds = 0f;
            data.RequiredSimmerTimeSeconds = 0f;
            data.PartialServingAccum = 0f;
        }

        /// <summary>
        /// For a placed pot on the server, the serve runs under the pot's InteractionLock, so two
        /// players can't deduct from the same stew at once. Pot items ladled in a stove pass a null
        /// potBe and run without the lock.
        /// </summary>
        private bool TryServeBowl(BlockEntityEternalStewPot potBe, EsStewData data, ItemSlot bowlSlot, IPlayer player, ItemSlot potSlot = null)
        {
            if (potBe != null && api?.Side == EnumAppSide.Server)
            {
                lock (potBe.InteractionLock)
                {
                    return TryServeBowlInternal(potBe, data, bowlSlot, player, potSlot);
                }
            }
            return TryServeBowlInternal(potBe, data, bowlSlot, player, potSlot);
        }

        /// <summary>
        /// Builds one meal bowl from the stew and deducts its nutrition. A true return means the
        /// click was handled, including refusals that send a message; false lets the caller try
        /// other handling. Checks run in this order: bowl type, servings, rot, cooked state,
        /// contents, nutrition and broth. Only when all pass is the bowl consumed and the stew
        /// changed.
        /// </summary>
        private bool TryServeBowlInternal(BlockEntityEternalStewPot potBe, EsStewData data, ItemSlot bowlSlot, IPlayer player, ItemSlot potSlot = null)
        {
            if (data is null || bowlSlot?.Itemstack == null || api is null || player?.InventoryManager == null) return false;
            var bowlStack = bowlSlot.Itemstack;
            if (!CanReceiveStewServing(bowlStack))
            {
                NotifyPlayer(player, "Use an empty bowl or a partially eaten Eternal Stew bowl.");
                return true;
            }
            if (data.ServingsRemaining <= 0)
            {
                NotifyPlayer(player, "The pot is empty.");
                return false;
            }
            if (data.IsRotten)
            {
                NotifyPlayer(player, "The stew has spoiled.");
                return true;
            }
            if (!CanServeStew(data))
            {
                NotifyPlayer(player, "The stew needs to finish simmering before serving.");
                return true;
            }
            var sourceStacks = data.ServingContents ?? Array.Empty<ItemStack>();
            if (sourceStacks.Length == 0) return false;

            // Litres of broth a full serving uses. This value is also passed to ApplyServedBowl.
            const float targetNutritionFill = 0.15625f;
            float totalSat = Math.Max(0f, data.TotalSatietyMass);
            // Average satiety per remaining serving; it divides the bowl's satiety to count
            // servings used.
            float avgSat = data.ServingsRemaining > 0 ? totalSat / data.ServingsRemaining : 0f;
            if (totalSat <= 0f || avgSat <= 0f)
            {
                NotifyPlayer(player, "The stew lacks nutrition.");
                return false;
            }

            var targetSat = DetermineServeTargetSatiety(data);
            var randomOffset = (float)((api.World.Rand.NextDouble() * 300.0) - 150.0);
            // The bowl aims at the target satiety plus a random offset of up to ±150, clamped to
            // 300–1200. Example: a target of 600 and an offset of −90 give 510.
            var desiredBowlSatiety = GameMath.Clamp(targetSat + randomOffset, 300f, 1200f);

            // This fallback changes only servingsNeeded; desiredBowlSatiety was already computed.
            if (targetSat <= 0f)
            {
                targetSat = Math.Min(totalSat, avgSat);
            }

            // ServingsRemaining is a positive integer here and minServings is at least 1, so after
            // the cap below, servingsNeeded comes out at 1. brothUsage is therefore 0.15625 L.
            var minServings = Math.Max(1f, 300f / Math.Max(1f, avgSat));
            var servingsNeeded = Math.Max(minServings, targetSat / Math.Max(1f, avgSat));
            servingsNeeded = (float)Math.Min(data.ServingsRemaining, servingsNeeded);

            servingsNeeded = Math.Min(servingsNeeded, 1f);

            if (servingsNeeded <= 0f)
            {
                NotifyPlayer(player, "Not enough stew remains.");
                return false;
            }

            var brothUsage = servingsNeeded * targetNutritionFill;
            var effectiveBroth = data.BaseLiquidLitres;
            var remainingBroth = effectiveBroth - brothUsage;
            // The bowl must leave at least 0.5 L of broth in the pot. Example: 0.6 L of broth
            // leaves 0.44375 L after the bowl, so the serve is refused, and the message asks for
            // 0.66 L.
            if (data.BaseLiquidLitres + 0.0001f < brothUsage || remainingBroth < (0.5f - 0.0001f))
            {
                var neededForBowl = brothUsage + 0.5f;
                NotifyPlayer(player, $"Add more broth before serving (need {neededForBowl:0.##} L to keep the stew going).");
                return false;
            }

            // The serving contents are cloned and then shuffled in place with the world's random
            // source (Fisher–Yates), so the compaction below draws them in a different order for
            // each bowl.
            var stackingOrderStacks = (sourceStacks ?? Array.Empty<ItemStack>()).Select(s => s).Where(s => s != null).Select(s => s.Clone()).ToArray() ?? Array.Empty<ItemStack>();
            for (var i = stackingOrderStacks.Length - 1; i > 0; i--)
            {
                var j = (int)(api.World.Rand.NextDouble() * (i + 1));
                var tmp = stackingOrderStacks[i];
                stackingOrderStacks[i] = stackingOrderStacks[j];
                stackingOrderStacks[j] = tmp;
            }

            var compacted = EsStewServingMath.CompactServingStacksForLottery(
                api.World,
                stackingOrderStacks,
                desiredBowlSatiety,
                300f,
                6)?.ToArray() ?? Array.Empty<ItemStack>();

            // When compaction returns nothing, the contents scaled by servingsNeeded are used. If
            // that is empty too, plain clones of the serving contents are used.
            var itemsToConsume = compacted.Length > 0
                ? compacted.ToArray()
                : (EsStewServingMath.ScaleServingStacks(sourceStacks, servingsNeeded, 6) is { Length: > 0 } fallbackScaled
                    ? fallbackScaled
                    : (sourceStacks?.Where(stack => stack != null).Select(stack => stack?.Clone()).Where(stack => stack != null).ToArray() ?? Array.Empty<ItemStack>()));

            // An empty finalized result aborts the serve before the bowl or the stew changes.
            var finalized = EsStewServingMath.FinalizeBowlStacks(api.World, itemsToConsume, out var bowlSatiety, out var bowlHealth);
            if (finalized == null || finalized.Length == 0)
            {
                return false;
            }

            // Debug logging sits in a try block, so a logging failure only logs a warning and the
            // serve continues.
            if (EsDebugFlags.LogDebug)
            {
                try
                {
                    var desc = EsVisualSelector.BuildDescriptor(finalized, true, MealMeshCache.ContentsRotten(finalized));
                    api.World.Logger.Notification("[EternalStew] Bowl serve: layout={0}, parts={1}", desc?.Layout.ToString() ?? "(null)", finalized.Length);
                    for (int i = 0; i < finalized.Length; i++)
                    {
                        var s = finalized[i];
                        if (s == null) continue;
                        var code = s.Collectible?.Code?.ToShortString() ?? "(null)";
                        var broad = s.Attributes?.GetString("es_ingBroadCategory", null) ?? "(none)";
                        var vis = s.Attributes?.GetString("es_ingVisualToken", null) ?? "(none)";
                        api.World.Logger.Notification("[EternalStew]  part#{0} code={1} broad={2} visual={3}", i, code, broad, vis);
                    }
                }
                catch (Exception ex)
                {
                    api.World.Logger.Warning("[EternalStew] Debug log failed: {0}", ex.Message);
                }
            }

            // A placed pot's exported descriptor is used when it has renderable contents.
            // Otherwise, and always for a ladled pot item, the descriptor is built from the served
            // stacks.
            var visualDescriptor = GetServedBowlVisualDescriptor(potBe, finalized);
            var filledBlockTarget = ResolveFilledStewBowlBlock(bowlStack);
            if (filledBlockTarget == null)
            {
                // No matching bowl block means no serve and no change to the stew.
                return false;
            }

            var soupStack = new ItemStack(filledBlockTarget, 1);
            if (filledBlockTarget is IBlockMealContainer mealcont)
            {
                // Each stack gets a 21 h fresh plus 3 h rot profile before being stored. The bowl
                // then re-caps its contents as read back after SetContents.
                CapStacksPerishState(finalized, api.World, 24f);

                mealcont.SetContents(null, soupStack, finalized, 1f);
                CapMealContentsOnStack(mealcont, soupStack, api.World, 24f, quantityServingsOverride: 1f);
                ApplyVisualDescriptor(soupStack, visualDescriptor);
                ApplyAgeBonusAttributes(soupStack, data);

                if (EsDebugFlags.LogDebug)
                {
                    api.World.Logger.Notification("[EternalStew] Serve bowl descriptor layout={0}", visualDescriptor?.Layout.ToString() ?? "(null)");
                }
            }

            if (EsDebugFlags.LogDebug)
            {
                try
                {
                    var check = soupStack.Block as IBlockMealContainer;
                    var finalContents = check?.GetNonEmptyContents(api.World, soupStack) ?? Array.Empty<ItemStack>();
                    for (int i = 0; i < finalContents.Length; i++)
                    {
                        var s = finalContents[i];
                        if (s == null) continue;
                        var code = s.Collectible?.Code?.ToShortString() ?? "(null)";
                        api.World.Logger.Notification("[EternalStew]  bowlFinal#{0} code={1}", i, code);
                    }
                }
                catch { }
            }

            // The bowl's actual nutrition is read back from the finished meal block, not from the
            // estimates. This, less a partly eaten bowl's share, is the amount deducted from the pot.
            float nutritionSatiety = 0f;
            float nutritionHealth = 0f;
            if (soupStack.Block is BlockMeal mealBlock)
            {
                // DummySlot lets the meal block report the nutrition of a stack that is not yet in
                // any inventory.
                var dummy = new DummySlot(soupStack);
                var bundles = mealBlock.GetContentNutritionProperties(api.World, dummy, null);
                if (bundles != null)
                {
                    for (int i = 0; i < bundles.Length; i++)
                    {
                        nutritionSatiety += bundles[i]?.Satiety ?? 0f;
                        nutritionHealth += bundles[i]?.Health ?? 0f;
                    }
                }
            }

            // A partly eaten bowl is topped up to one serving, so the pot gives only the share
            // that its leftovers don't fill.
            var topUpShare = 1f - ((bowlStack.Collectible as IBlockMealContainer)?.GetQuantityServings(api.World, bowlStack) ?? 0f);
            // Example: a bowl already holding 0.4 servings takes a share of 0.6, so a bowl reading
            // 800 satiety deducts 480. A stack that is not a meal container counts as 0 servings
            // and deducts the full amount.
            nutritionSatiety *= topUpShare;
            nutritionHealth *= topUpShare;

            // One bowl leaves the hand. If the hand is now empty the filled bowl goes there;
            // otherwise it goes into the inventory, or is dropped at the player's position.
            bowlSlot.TakeOut(1);
            bowlSlot.MarkDirty();
            var bowlReplaced = false;
            if (bowlSlot.Empty)
            {
                bowlSlot.Itemstack = soupStack;
                bowlSlot.MarkDirty();
                bowlReplaced = true;
            }

            if (!bowlReplaced)
            {
                if (player.InventoryManager.TryGiveItemstack(soupStack, false))
                {
                    bowlReplaced = true;
                }
                else
                {
                    api.World.SpawnItemEntity(soupStack, player.Entity.Pos.XYZ);
                    bowlReplaced = true;
                }
            }

            if (!bowlReplaced)
            {
                return false;
            }

            // Servings used equal the deducted satiety divided by the average per serving, clamped
            // to what remains. Example: 480 / 400 = 1.2 servings.
            var servingsConsumedEquivalent = ComputeServingsConsumedEquivalent(nutritionSatiety, avgSat, data.ServingsRemaining);
            data.ApplyServedBowl(nutritionSatiety, nutritionHealth, servingsConsumedEquivalent, targetNutritionFill);

            // A placed pot passes its live Stew object, so changes land directly. A pot item in a
            // stove must have its data written back to its stack.
            if (potSlot != null)
            {
                SaveStewData(potSlot.Itemstack, data);
                potSlot.MarkDirty();
            }
            return true;
        }

        private static bool CanServeStew(EsStewData data)
        {
            // Serving needs servings left and a Cooked, KeptWarm or Cooling state, so Raw or
            // Simmering stew can't be served.
            return data != null && data.ServingsRemaining > 0 && (data.State == EsStewState.Cooked || data.State == EsStewState.KeptWarm || data.State == EsStewState.Cooling);
        }

        /// <summary>
        /// Picks the filled bowl by the empty bowl's colour. The "color" variant is tried first.
        /// Otherwise the second dash-separated part of a code path with at least three parts is
        /// used, as in "bowl-red-meal" giving "red". Failing both, "blue" is used. Returns null
        /// when no eternalstew bowl-{colour}-meal block exists.
        /// </summary>
        private Block ResolveFilledStewBowlBlock(ItemStack emptyBowlStack)
        {
            var bowlVariant = emptyBowlStack?.Collectible?.Variant?["color"];
            if (string.IsNullOrWhiteSpace(bowlVariant))
            {
                var assetPath = emptyBowlStack?.Collectible?.Code?.Path ?? string.Empty;
                var codeParts = assetPath.Split('-');
                if (codeParts.Length >= 3)
                {
                    bowlVariant = codeParts[1];
                }
            }

            if (string.IsNullOrWhiteSpace(bowlVariant))
            {
                bowlVariant = "blue";
            }

            var targetBlock = api?.World?.GetBlock(new AssetLocation("eternalstew", $"bowl-{bowlVariant}-meal"));
            return targetBlock;
        }

        private EsVisualDescriptor GetServedBowlVisualDescriptor(BlockEntityEternalStewPot potBe, ItemStack[] servedArray)
        {
            var exported = potBe?.GetVisualDescriptorForExport();
            if (exported != null && exported.HasRenderableContents)
            {
                return exported;
            }

            var fallback = EsStewServingMath.CloneStacks(servedArray) ?? Array.Empty<ItemStack>();
            return EsVisualSelector.BuildDescriptor(
                fallback,
                true,
                MealMeshCache.ContentsRotten(fallback));
        }

        private void ApplyVisualDescriptor(ItemStack bowlStack, EsVisualDescriptor descriptor)
        {
            if (bowlStack == null)
            {
                return;
            }

            // The descriptor is saved first, then the esVisualStacks and esVisualRecipe attributes
            // are removed, so the bowl keeps only the saved descriptor.
            EsVisualDescriptor.SaveToAttributes(bowlStack, descriptor);
            bowlStack.Attributes?.RemoveAttribute("esVisualStacks");
            bowlStack.Attributes?.RemoveAttribute("esVisualRecipe");
        }

        /// <summary>
        /// Re-reads the bowl's contents, caps their perish state, and writes them back. The recipe
        /// code comes from the argument or the bowl's current code. The serving count comes from
        /// the override or the bowl's current count, with 1 when that is not positive. The bowl
        /// stack itself then gets the same short perish profile.
        /// </summary>
        private void CapMealContentsOnStack(IBlockMealContainer mealcont, ItemStack bowlStack, IWorldAccessor world, float capHours, string recipeCode = null, float? quantityServingsOverride = null)
        {
            if (mealcont == null || bowlStack == null || world == null || capHours <= 0f) return;
            var contents = mealcont.GetNonEmptyContents(world, bowlStack);
            if (contents == null || contents.Length == 0) return;

            CapStacksPerishState(contents, world, capHours);

            var code = !string.IsNullOrEmpty(recipeCode) ? recipeCode : mealcont.GetRecipeCode(world, bowlStack);
            float quantityServings = quantityServingsOverride ?? mealcont.GetQuantityServings(world, bowlStack);
            if (quantityServings <= 0f) quantityServings = 1f;
            mealcont.SetContents(code, bowlStack, contents, quantityServings);
            SetShortPerishProfile(bowlStack, world, capHours, freshHours: 21f, rotHours: 3f);
        }

        private void CapStacksPerishState(ItemStack[] stacks, IWorldAccessor world, float capHours)
        {
            if (stacks is null || world is null || capHours <= 0f)
            {
                return;
            }

            for (var i = 0; i < stacks.Length; i++)
            {
                var stack = stacks[i];
                if (stack == null) continue;

                SetShortPerishProfile(stack, world, capHours, freshHours: 21f, rotHours: 3f);
            }
        }

        /// <summary>
        /// capHours only has to be positive; the actual lifetime is freshHours plus rotHours, with
        /// zero spread. The stack is both source and target of CarryOverFreshness, so its current
        /// freshness carries over onto the new perish properties.
        /// </summary>
        private void SetShortPerishProfile(ItemStack stack, IWorldAccessor world, float capHours, float freshHours, float rotHours)
        {
            if (stack == null || world == null || capHours <= 0f) return;
            freshHours = Math.Max(0f, freshHours);
            rotHours = Math.Max(0f, rotHours);
            var desiredTotal = freshHours + rotHours;
            if (desiredTotal <= 0f) return;

            var normalized = new TransitionableProperties
            {
                FreshHours = new NatFloat(freshHours, 0f, EnumDistribution.UNIFORM),
                TransitionHours = new NatFloat(rotHours, 0f, EnumDistribution.UNIFORM),
                Type = EnumTransitionType.Perish
            };

            CollectibleObject.CarryOverFreshness(api, new DummySlot(stack), stack, normalized);

            if (EsDebugFlags.LogDebug)
            {
                var ts = stack.Collectible.UpdateAndGetTransitionState(world, new DummySlot(stack), EnumTransitionType.Perish);
                var level = ts?.TransitionLevel ?? 0f;
                world.Logger.Notification("[EternalStew][Cap] stack={0} fresh={1:0.###}h rot={2:0.###}h total={3:0.###} level={4:0.###}", stack.Collectible?.Code?.ToShortString() ?? "(null)", freshHours, rotHours, desiredTotal, level);
            }
        }

        /// <summary>
        /// Adds water to a placed pot, at most 1 L per click and never past capacity. Example:
        /// capacity 10 L and 9.6 L present leave room for 0.4 L, so 0.4 L is drained. The pot must
        /// sit on a stew stove. The client returns true so that the server does the work.
        /// </summary>
        private bool TryAddWaterToPlacedPot(BlockEntityEternalStewPot potBe, ItemSlot handSlot, IPlayer player)
        {
            if (potBe?.Stew == null || handSlot?.Itemstack == null)
            {
                return false;
            }

            if (!CanProvideWater(handSlot.Itemstack))
            {
                return false;
            }

            if (api?.Side != EnumAppSide.Server)
            {
                return true;
            }

            var stove = api?.World?.BlockAccessor?.GetBlockEntity(potBe.Pos.DownCopy()) as BlockEntityEternalStewStove;
            if (stove == null)
            {
                NotifyPlayer(player, "Place the pot on an Eternal Stew stove first.");
                return true;
            }

            lock (potBe.InteractionLock)
            {
                var data = potBe.Stew;
                var currentLiquid = Math.Max(0f, data.BaseLiquidLitres);
                var remainingCapacity = Math.Max(0f, capacityLitres - currentLiquid);
                // A tolerance of 0.0001 keeps rounding error from leaving a sliver of space that
                // would still take a drain.
                if (remainingCapacity <= (0.0001f))
                {
                    NotifyPlayer(player, "The pot is already full of broth.");
                    return true;
                }

                var portionToAdd = DrainSingleWaterPortion(handSlot, player, out var emptyReturn, System.Math.Min(1f, remainingCapacity));
                if (portionToAdd == null)
                {
                    return false;
                }

                var portionLitres = GetPortionLitres(portionToAdd);
                if (portionLitres <= 0f)
                {
                    return false;
                }

                portionLitres = Math.Min(portionLitres, remainingCapacity);
                data.BaseLiquidLitres = GameMath.Clamp(currentLiquid + portionLitres, 0f, capacityLitres);
                data.HasBaseLiquid = data.BaseLiquidLitres > EsStewData.LiquidEpsilon || data.ServingsRemaining > 0;

                // Cooling stew that still has servings stays Cooling and keeps its CoolingHours,
                // which count toward stew age. An Empty pot, or Cooling stew with no servings,
                // goes back to Raw with the cooling time cleared.
                var shouldReopenCooling = data.State == EsStewState.Cooling && data.ServingsRemaining > 0;
                if (data.State == EsStewState.Empty || (data.State == EsStewState.Cooling && !shouldReopenCooling))
                {
                    data.State = EsStewState.Raw;
                }
                if (!shouldReopenCooling)
                {
                    data.CoolingHours = 0f;
                }

                potBe.MarkStewVisualDirty();
                HandleEmptyReturn(emptyReturn, handSlot, player);
                api?.World?.PlaySoundAt(new AssetLocation("game:sounds/effect/water-pour"), player?.Entity, null, true, 12f);
                NotifyPlayer(player, "You add water to the stew.");
                return true;
            }
        }
        /// <summary>
        /// Adds one ingredient to a placed pot on a stew stove. The heat rule depends on the stew.
        /// A new batch (no satiety and no servings) needs the stove at 95 °C. An existing batch
        /// needs 60 °C or a burning fire. Blocked items, liquid containers and unresolvable items
        /// are refused with a message.
        /// </summary>
        private bool TryAddIngredientToPlacedPot(BlockEntityEternalStewPot potBe, ItemSlot handSlot, IPlayer player)
        {
            if (potBe?.Stew == null || handSlot?.Itemstack == null)
            {
                return false;
            }

            if (api?.Side != EnumAppSide.Server)
            {
                return true;
            }

            var stove = api?.World?.BlockAccessor?.GetBlockEntity(potBe.Pos.DownCopy()) as BlockEntityEternalStewStove;
            if (stove == null)
            {
                NotifyPlayer(player, "Place the pot on an Eternal Stew stove first.");
                return true;
            }

            lock (potBe.InteractionLock)
            {
                var data = potBe.Stew;
                var isVeryHot = stove.CurrentTemperatureC >= (SimmerTempC - 0.001f);
                var isWarm = stove.CurrentTemperatureC >= (KeptWarmTempC - 0.001f);
                var isBurning = stove.IsBurning;
                var effectiveHot = (data.TotalSatietyMass <= 0.0001f && data.ServingsRemaining <= 0)
                    ? isVeryHot
                    : isWarm || isBurning;

                if (!CanAddIngredients(data, effectiveHot, out var addFailureMessage))
                {
                    if (!string.IsNullOrEmpty(addFailureMessage))
                    {
                        NotifyPlayer(player, addFailureMessage);
                    }

                    return true;
                }

                if (IsBlockedIngredient(handSlot.Itemstack) || IsContainerIngredient(handSlot.Itemstack))
                {
                    NotifyPlayer(player, "That ingredient isn't allowed in the stew.");
                    return true;
                }

                if (!EsStewBalance.TryResolveStewIngredient(handSlot.Itemstack, api?.World, player?.Entity, out _, out var resolved, out var unsupportedReason))
                {
                    NotifyPlayer(player, "That won't work in the stew (" + unsupportedReason + ").");
                    return true;
                }

                // Free space is counted in ingredient units: the maximum, minus pending items,
                // minus two per serving. Example: 64 − 10 − 20 × 2 = 14, so adding is allowed.
                float maxOccupied = EsConfig.Current?.MaxIngredientItems ?? 64f;
                var occupiedNutritionUnits = potBe.PendingIngredientUnits;
                var servingsUnits = data.ServingsRemaining * 2f;
                var availableNutritionUnits = Math.Max(0f, maxOccupied - occupiedNutritionUnits - servingsUnits);
                if (availableNutritionUnits < 1f)
                {
                    NotifyPlayer(player, "The pot is already full of stew.");
                    return true;
                }

                // One item at most moves per click, whatever the stack size.
                var maxQty = Math.Min(handSlot.Itemstack.StackSize, 1);
                if (maxQty <= 0)
                {
                    NotifyPlayer(player, "The pot is already packed with ingredients.");
                    return true;
                }

                var addition = handSlot.Itemstack.Clone();
                addition.StackSize = maxQty;
                // Resolved ingredient metadata is written onto the added item before it joins the
                // pending list.
                EsStewBalance.ApplyResolvedMetadata(addition, resolved);

                if (!potBe.AddPendingIngredient(addition))
                {
                    NotifyPlayer(player, "The pot can't hold any more ingredients.");
                    return true;
                }

                handSlot.TakeOut(maxQty);
                handSlot.MarkDirty();

                // Any addition returns the stew to Raw and restarts the simmer timer at zero,
                // aiming for simmer temperature.
                data.State = EsStewState.Raw;
                data.SimmerTimeSeconds = 0f;
                data.IsHot = stove.CurrentTemperatureC >= (SimmerTempC - 0.1f);
                data.IsLit = stove.IsBurning;
                data.TargetTempF = SimmerTempC;

                potBe.MarkStewVisualDirty();

                NotifyPlayer(player, "You add ingredients to the pot.");
                return true;
            }
        }

        /// <summary>
        /// The pot-item form of adding water. Unlike the placed pot, any Cooling state goes back to
        /// Raw and CoolingHours is always cleared. The changed data must be saved to the pot stack.
        /// </summary>
        private bool TryAddWater(BlockEntityContainer be, ItemSlot potSlot, ItemSlot handSlot, IPlayer player)
        {
            if (api?.Side != EnumAppSide.Server) return true;
            if (potSlot?.Itemstack == null || handSlot?.Itemstack == null) return false;
            if (!CanProvideWater(handSlot.Itemstack)) return false;
            if (!IsAllowedStewStove(be))
            {
                return false;
            }

            var data = GetStewData(potSlot.Itemstack);
            if (data == null) return false;

            var currentLiquid = Math.Max(0f, data.BaseLiquidLitres);
            var remainingCapacity = Math.Max(0f, capacityLitres - currentLiquid);
            if (remainingCapacity <= (0.0001f))
            {
                NotifyPlayer(player, "The pot is already full of broth.");
                return true;
            }

            var portionToAdd = DrainSingleWaterPortion(handSlot, player, out var emptyReturn, System.Math.Min(1f, remainingCapacity));
            if (portionToAdd == null) return false;

            var portionLitres = GetPortionLitres(portionToAdd);
            if (portionLitres <= 0f) return false;

            portionLitres = Math.Min(portionLitres, remainingCapacity);
            data.BaseLiquidLitres = GameMath.Clamp(currentLiquid + portionLitres, 0f, capacityLitres);
            data.HasBaseLiquid = data.BaseLiquidLitres > EsStewData.LiquidEpsilon || data.ServingsRemaining > 0;
            if (data.State == EsStewState.Empty || data.State == EsStewState.Cooling)
            {
                data.State = EsStewState.Raw;
            }
            data.CoolingHours = 0f;
            SaveStewData(potSlot.Itemstack, data);
            potSlot.MarkDirty();

            HandleEmptyReturn(emptyReturn, handSlot, player);

            api.World.PlaySoundAt(new AssetLocation("game:sounds/effect/water-pour"), player?.Entity, null, true, 12f);
            NotifyPlayer(player, "You add water to the stew.");
            return true;
        }

        /// <summary>
        /// The pot-item form of adding an ingredient. It puts one item into a firepit cooking slot,
        /// with the same heat, liquid and ingredient checks as the placed pot, but reads
        /// temperature from the firepit's input stack. Both sides run the checks up to choosing a
        /// slot; then only the server moves the item.
        /// </summary>
        private bool TryAddIngredient(BlockEntityContainer be, ItemSlot potSlot, ItemSlot handSlot, IPlayer player)
        {
            var potStack = potSlot?.Itemstack;
            var incoming = handSlot?.Itemstack;
            if (incoming == null || potStack == null) return false;
            if (be is not BlockEntityFirepit firepit) return false;
            if (!IsAllowedStewStove(be))
            {
                return false;
            }
            var inventory = firepit.Inventory as InventorySmelting;
            var slots = inventory?.CookingSlots;
            if (slots == null || slots.Length == 0) return false;

            var data = GetStewData(potStack);
            if (data == null) return false;
            var isVeryHot = firepit.InputStackTemp >= SimmerTempC;
            var isWarm = firepit.InputStackTemp >= KeptWarmTempC;
            var isBurning = firepit.IsBurning;
            var effectiveHot = (data.TotalSatietyMass <= 0.0001f && data.ServingsRemaining <= 0)
                ? isVeryHot
                : isWarm || isBurning;

            if (!CanAddIngredients(data, effectiveHot, out var addFailureMessage))
            {
                if (!string.IsNullOrEmpty(addFailureMessage))
                {
                    NotifyPlayer(player, addFailureMessage);
                }

                return true;
            }

            if (IsBlockedIngredient(incoming) || IsContainerIngredient(incoming))
            {
                NotifyPlayer(player, "That ingredient isn't allowed in the stew.");
                return true;
            }

            if (!EsStewBalance.TryResolveStewIngredient(incoming, api?.World, player?.Entity, out _, out var resolved, out var unsupportedReason))
            {
                NotifyPlayer(player, "That won't work in the stew (" + unsupportedReason + ").");
                return true;
            }

            var targetSlot = FindIngredientSlot(slots, incoming);
            if (targetSlot == null)
            {
                NotifyPlayer(player, "The pot is already packed with ingredients.");
                return true;
            }
            if (api?.Side != EnumAppSide.Server) return true;

            var maxStackSize = targetSlot.MaxSlotStackSize;
            var currentSize = targetSlot.Itemstack?.StackSize ?? 0;
            // One item moves at most, and none when the chosen slot is already full.
            var moveQty = Math.Min(incoming.StackSize, Math.Min(1, Math.Max(0, maxStackSize - currentSize)));
            if (moveQty <= 0) return true;

            if (targetSlot.Empty)
            {
                var addition = incoming.Clone();
                addition.StackSize = moveQty;
                EsStewBalance.ApplyResolvedMetadata(addition, resolved);
                targetSlot.Itemstack = addition;
            }
            else
            {
                targetSlot.Itemstack.StackSize += moveQty;
                EsStewBalance.ApplyResolvedMetadata(targetSlot.Itemstack, resolved);
            }
            targetSlot.MarkDirty();
            handSlot.TakeOut(moveQty);
            handSlot.MarkDirty();

            data.State = EsStewState.Raw;
            data.SimmerTimeSeconds = 0f;
            // The simmer time is recomputed from all cooking slots after the addition, and
            // GetMeltingDuration later reads it back.
            data.RequiredSimmerTimeSeconds = CalculateSimmerDuration(slots);
            data.IsHot = firepit.InputStackTemp >= SimmerTempC;
            data.IsLit = firepit.IsBurning;
            data.TargetTempF = SimmerTempC;

            SaveStewData(potStack, data);
            potSlot.MarkDirty();
            NotifyPlayer(player, "You add ingredients to the pot.");
            return true;
        }

        /// <summary>
        /// Ladles from a pot item in the stove. The client only claims the click. On the server,
        /// the serve saves the changed stew back to potSlot, because potSlot is passed through.
        /// </summary>
        private bool TryLadle(BlockEntityContainer be, ItemSlot potSlot, ItemSlot handSlot, IPlayer player)
        {
            if (potSlot?.Itemstack == null || handSlot == null) return false;
            if (api?.Side != EnumAppSide.Server) return true;
            var data = GetStewData(potSlot.Itemstack);
            if (data == null) return false;

            if (!TryServeBowl(null, data, handSlot, player, potSlot))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prefers a non-full slot holding the same item code anywhere in the list, and otherwise
        /// the first empty slot. Example: slots [empty, carrot 3/4] with a carrot in hand give the
        /// second slot. Returns null when neither exists.
        /// </summary>
        private ItemSlot FindIngredientSlot(ItemSlot[] slots, ItemStack reference)
        {
            var referenceCode = reference?.Collectible?.Code;
            ItemSlot fallback = null;
            for (int i = 0; i < slots.Length; i++)
            {
                var slot = slots[i];
                if (slot == null) continue;
                if (slot.Empty)
                {
                    fallback ??= slot;
                    continue;
                }
                if (referenceCode != null && slot.Itemstack.Collectible?.Code != null && slot.Itemstack.Collectible.Code.Equals(referenceCode) && slot.Itemstack.StackSize < slot.MaxSlotStackSize)
                {
                    return slot;
                }
            }
            return fallback;
        }

        private float CalculateSimmerDuration(IEnumerable<ItemSlot> slots)
        {
            return CalculateSimmerDurationFromStacks(slots?.Select(slot => slot?.Itemstack));
        }

        /// <summary>
        /// Each item adds AmbientTempC (20) to the total, whatever its kind. The base is the total
        /// divided by 3, at least 40 s, times the config multiplier. Example with the multiplier at
        /// 3: 9 items give 180/3 = 60 s, so 180 s. 5 items give 33.3, raised to 40, so 120 s.
        /// </summary>
        internal static float CalculateSimmerDurationFromStacks(IEnumerable<ItemStack> stacks)
        {
            float totalCalories = 0f;

            if (stacks is not null)
            {
                foreach (var stack in stacks)
                {
                    if (stack is null) continue;
                    totalCalories += AmbientTempC * stack.StackSize;
                }
            }

            float baseDuration = Math.Max(40f, totalCalories / 3f);
            return baseDuration * SimmerDurationMultiplier;
        }

        /// <summary>
        /// failureMessage is set for every refusal, with wording that depends on whether a new
        /// batch is being started.
        /// </summary>
        private bool CanAddIngredients(EsStewData data, bool isHot, out string failureMessage)
        {
            failureMessage = null;
            if (data == null)
            {
                failureMessage = "Stew data unavailable.";
                return false;
            }

            if (!isHot)
            {
                var startingBatch = data.TotalSatietyMass <= 0.0001f && data.ServingsRemaining <= 0;
                failureMessage = startingBatch
                    ? "Bring the pot to a simmer (>= 95°C) to start a new batch."
                    : "Keep the pot warm (>= 60°C) or light the fire to add ingredients.";
                return false;
            }

            if (data.State == EsStewState.Empty)
            {
                // An Empty pot needs the full fresh-batch broth. Any other state needs only 1 L.
                if (data.BaseLiquidLitres < FreshCookMinimumLitres - 0.0001f)
                {
                    failureMessage = $"You need at least {FreshCookMinimumLitres:0.#} L of broth for a fresh batch.";
                    return false;
                }

                return true;
            }

            if (data.BaseLiquidLitres < 1f - 0.0001f)
            {
                failureMessage = "Add at least 1 L of broth before cooking more ingredients.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts from the baseline target. With 1800 or more total satiety there is a 15% chance
        /// of an extra 150–450. Below 700 total, the target rises to at least min(700, total). The
        /// result stays between min(300, total) and total. Example: total 500 over 2 servings gives
        /// a baseline of 300, which rises to 500, so this bowl may take the whole stew.
        /// </summary>
        private float DetermineServeTargetSatiety(EsStewData data)
        {
            var baseline = CalculateBaselineTargetSatiety(data);
            if (baseline <= 0f)
            {
                return baseline;
            }

            var currentTotal = Math.Max(0f, data?.TotalSatietyMass ?? 0f);
            var targetSatiety = baseline;

            if (api?.World != null && currentTotal >= 1800f)
            {
                var roll = api.World.Rand.NextDouble();
                if (roll < 0.15)
                {
                    targetSatiety = Math.Min(currentTotal, targetSatiety + 150f + (float)(api.World.Rand.NextDouble() * 300.0));
                }
            }
            else if (currentTotal < 700f)
            {
                targetSatiety = Math.Max(Math.Min(700f, currentTotal), targetSatiety * CoolDownRateCPerSec);
            }

            return Math.Min(currentTotal, Math.Max(Math.Min(300f, currentTotal), targetSatiety));
        }

        /// <summary>
        /// With no usable satiety figures, or a non-finite ratio, the bowl counts as one serving,
        /// capped at the servings remaining.
        /// </summary>
        private static float ComputeServingsConsumedEquivalent(float bowlSat, float avgSat, int servingsRemaining)
        {
            if (servingsRemaining <= 0)
            {
                return 0f;
            }

            if (bowlSat <= 0.0001f || avgSat <= 0.0001f)
            {
                return Math.Min(1f, servingsRemaining);
            }

            var servingsConsumed = bowlSat / avgSat;
            if (float.IsNaN(servingsConsumed) || float.IsInfinity(servingsConsumed))
            {
                return Math.Min(1f, servingsRemaining);
            }

            return GameMath.Clamp(servingsConsumed, 0f, servingsRemaining);
        }

        /// <summary>
        /// Age counts both warm hours and cooling hours. Example: 9 days a month at 24 h is 216 h,
        /// so 648 h make 3 months. A calendar giving no positive month length yields age 0.
        /// </summary>
        internal static float GetStewAgeMonths(ICoreAPI api, EsStewData data)
        {
            if (data == null || api?.World?.Calendar == null) return 0f;
            var daysPerMonth = api.World.Calendar.DaysPerMonth;
            var hoursPerMonth = daysPerMonth * api.World.Calendar.HoursPerDay;
            if (hoursPerMonth <= 0f) return 0f;
            // Time spent warm and time spent cooling both count toward the stew's age.
            var rawHours = Math.Max(0f, data.WarmAgeHours + data.CoolingHours);
            return rawHours / hoursPerMonth;
        }

        /// <summary>
        /// Example at 8 months: warmth 0.5 + 5 × 0.1 = 1.0 °C. The hunger rate is −0.03 + 2 × −0.01
        /// = −0.05, lasting 300 + 240 = 540 s. Warmth reaches its 2 °C cap and the hunger rate its
        /// −0.15 cap at 18 months. The duration reaches 1800 s at 18.5 months. Below 3 months all
        /// three values stay zero.
        /// </summary>
        internal static void ComputeAgeBonuses(float ageMonths, out float warmBonusC, out float hungerRateBonus, out int hungerRateDurationSec)
        {
            warmBonusC = 0f;
            hungerRateBonus = 0f;
            hungerRateDurationSec = 0;

            if (ageMonths >= WarmBonusAgeMonths)
            {
                warmBonusC = WarmBonusBaseC + (ageMonths - WarmBonusAgeMonths) * WarmBonusPerMonthC;
                warmBonusC = GameMath.Clamp(warmBonusC, 0f, WarmBonusCapC);
            }

            if (ageMonths >= HungerRateBonusAgeMonths)
            {
                hungerRateBonus = HungerRateBonusBase + (ageMonths - HungerRateBonusAgeMonths) * HungerRateBonusPerMonth;
                hungerRateBonus = GameMath.Clamp(hungerRateBonus, HungerRateBonusCap, 0f);
                var monthsAged = ageMonths - HungerRateBonusAgeMonths;
                var durationSec = HungerRateBonusDurationBaseSec + (int)Math.Round(monthsAged * HungerRateBonusDurationPerMonthSec);
                hungerRateDurationSec = Math.Min(HungerRateBonusDurationCapSec, Math.Max(HungerRateBonusDurationBaseSec, durationSec));
            }
        }

        /// <summary>
        /// Bonuses are written only when earned; otherwise the keys are removed, so the bowl
        /// carries no bonus.
        /// </summary>
        private void ApplyAgeBonusAttributes(ItemStack bowlStack, EsStewData data)
        {
            if (bowlStack == null || data == null) return;
            var attrs = bowlStack.Attributes;
            if (attrs == null) return;

            var ageMonths = GetStewAgeMonths(api, data);
            ComputeAgeBonuses(ageMonths, out var warmBonusC, out var hungerRateBonus, out var hungerRateDurationSec);

            if (warmBonusC > 0f)
            {
                attrs.SetFloat(WarmBonusAttrKey, warmBonusC);
            }
            else
            {
                attrs.RemoveAttribute(WarmBonusAttrKey);
            }

            if (Math.Abs(hungerRateBonus) > 0.0001f && hungerRateDurationSec > 0)
            {
                attrs.SetFloat(HungerRateBonusAttrKey, hungerRateBonus);
                attrs.SetInt(HungerRateDurationAttrKey, hungerRateDurationSec);
            }
            else
            {
                attrs.RemoveAttribute(HungerRateBonusAttrKey);
                attrs.RemoveAttribute(HungerRateDurationAttrKey);
            }
        }

        /// <summary>
        /// With 1200 or more total satiety the target is 1200. With no servings it is the whole
        /// total. Otherwise it is 110% of the average per serving, clamped between min(300, total)
        /// and min(1200, total). Example: total 900 over 3 servings gives 330.
        /// </summary>
        private float CalculateBaselineTargetSatiety(EsStewData data)
        {
            if (data == null) return 0f;
            var total = Math.Max(0f, data.TotalSatietyMass);
            if (total <= 0f) return 0f;

            if (total >= 1200f)
            {
                return 1200f;
            }

            if (data.ServingsRemaining <= 0)
            {
                return total;
            }

            var averageSatiety = total / data.ServingsRemaining;
            var projected = averageSatiety * 1.1f;
            var target = GameMath.Clamp(Math.Min(total, projected), Math.Min(300f, total), Math.Min(1200f, total));
            return target;
        }

        /// <summary>
        /// Accepts an empty bowl, or this mod's meal bowl holding some contents with between 0.0001
        /// and 0.999 servings. Any other meal container is refused, and so is any error while
        /// reading the bowl.
        /// </summary>
        private bool CanReceiveStewServing(ItemStack stack)
        {
            if (stack == null)
            {
                return false;
            }

            if (stack.Collectible is IBlockMealContainer mealCont)
            {
                if (!IsEternalStewMealBowl(stack))
                {
                    return false;
                }

                float servings = 0f;
                var hasContent = false;
                try
                {
                    servings = mealCont.GetQuantityServings(api?.World, stack);
                    var contents = mealCont.GetNonEmptyContents(api?.World, stack);
                    hasContent = contents != null && contents.Length > 0;
                }
                catch
                {
                    return false;
                }

                return hasContent && servings > 0.0001f && servings < FullBowlServingThreshold;
            }

            return IsEmptyBowl(stack);
        }

        private bool IsEternalStewMealBowl(ItemStack stack)
        {
            var code = stack?.Collectible?.Code;
            if (code == null)
            {
                return false;
            }

            // Matches only eternalstew codes shaped like bowl-*-meal, which is the shape
            // ResolveFilledStewBowlBlock creates.
            return code.Domain.Equals("eternalstew", StringComparison.OrdinalIgnoreCase)
                && code.Path.StartsWith("bowl-", StringComparison.OrdinalIgnoreCase)
                && code.Path.EndsWith("-meal", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsBowlLike(ItemStack stack)
        {
            if (stack == null) return false;
            var path = stack.Collectible?.Code?.Path ?? string.Empty;
            // Any collectible whose code path contains "bowl", in any letter case, counts as
            // bowl-like.
            return path.IndexOf("bowl", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private bool IsEmptyBowl(ItemStack stack)
        {
            if (stack == null) return false;
            if (!IsBowlLike(stack)) return false;
            // A bowl holding liquid, or carrying any of the meal, liquid or nutrition attributes
            // below, is not empty.
            if (HasContainerContents(stack)) return false;

            var attrs = stack.Attributes;
            if (attrs != null && (
                attrs.HasAttribute("contentStacks") ||
                attrs.HasAttribute("contents") ||
                attrs.HasAttribute("ucontents") ||
                attrs.HasAttribute(SatietyAttrKey) ||
                attrs.HasAttribute(HealthAttrKey) ||
                attrs.HasAttribute("liquidCode") ||
                attrs.HasAttribute("liquidTotalLitres")))
            {
                return false;
            }

            return true;
        }

        private bool HasContainerContents(ItemStack stack)
        {
            if (stack?.Collectible == null)
            {
                return false;
            }

            try
            {
                if (stack.Collectible is BlockLiquidContainerBase container && HasContent(container.GetContent(stack)))
                {
                    return true;
                }

                if (stack.Collectible is ILiquidSource source && HasContent(source.GetContent(stack)))
                {
                    return true;
                }

                if (stack.Collectible is ILiquidInterface liquidInterface && HasContent(liquidInterface.GetContent(stack)))
                {
                    return true;
                }
            }
            catch
            {
                // An error while reading contents counts as having contents, so such a bowl is not
                // treated as empty.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Refuses liquids disallowed by EsLiquidRules, and honey, jam-honey or milk portions,
        /// matched by code path or by liquidCode attribute. It checks recursively whatever a liquid
        /// container or liquid source holds.
        /// </summary>
        private bool IsBlockedIngredient(ItemStack stack)
        {
            if (stack == null) return false;
            
            if (EsLiquidRules.IsDisallowedLiquidIngredient(stack))
            {
                return true;
            }
            
            var codePath = stack.Collectible?.Code?.Path ?? string.Empty;

            if (codePath.IndexOf("honeyportion", StringComparison.OrdinalIgnoreCase) >= 0 ||
                codePath.IndexOf("jamhoneyportion", StringComparison.OrdinalIgnoreCase) >= 0 ||
                codePath.IndexOf("milkportion", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            var attrCode = stack.Attributes?.GetString("liquidCode");
            if (attrCode == null)
            {
                attrCode = stack.Collectible?.Attributes?["liquidCode"]?.AsString(null);
            }
            if (!string.IsNullOrEmpty(attrCode) &&
                (attrCode.IndexOf("honeyportion", StringComparison.OrdinalIgnoreCase) >= 0 ||
                 attrCode.IndexOf("jamhoneyportion", StringComparison.OrdinalIgnoreCase) >= 0 ||
                 attrCode.IndexOf("milkportion", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return true;
            }

            if (stack.Collectible is BlockLiquidContainerBase container)
            {
                var content = container.GetContent(stack);
                if (IsBlockedIngredient(content)) return true;
            }

            if (stack.Collectible is ILiquidSource source)
            {
                var sourceContent = source.GetContent(stack);
                if (IsBlockedIngredient(sourceContent)) return true;
            }

            return false;
        }

        private void NotifyPlayer(IPlayer player, string message)
        {
            // Only server players receive messages, so calls on the client do nothing.
            if (player is IServerPlayer sp && !string.IsNullOrEmpty(message))
            {
                sp.SendMessage(GlobalConstants.InfoLogChatGroup, message, EnumChatType.Notification);
            }
        }

        /// <summary>
        /// Any item that holds liquid, or whose code path mentions a bucket or bottle, counts as a
        /// container and can't go into the stew.
        /// </summary>
        private bool IsContainerIngredient(ItemStack stack)
        {
            if (stack == null) return false;

            ItemStack content = null;

            if (stack.Collectible is BlockLiquidContainerBase container)
            {
                content = container.GetContent(stack);
            }
            else if (stack.Collectible is ILiquidSource source)
            {
                content = source.GetContent(stack);
            }
            else if (stack.Collectible is ILiquidInterface liquidInterface)
            {
                content = liquidInterface.GetContent(stack);
            }

            if (content != null && content.StackSize > 0)
            {
                return true;
            }

            var codePath = stack.Collectible?.Code?.Path ?? string.Empty;
            if (codePath.IndexOf("bucket", StringComparison.OrdinalIgnoreCase) >= 0 ||
                codePath.IndexOf("bottle", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when the item itself is accepted water, or a liquid container or liquid source
        /// holding accepted water.
        /// </summary>
        private bool CanProvideWater(ItemStack stack)
        {
            if (stack == null) return false;

            if (IsAcceptedWater(stack)) return true;

            if (stack.Collectible is BlockLiquidContainerBase container)
            {
                var content = container.GetContent(stack);
                if (IsAcceptedWater(content)) return true;
            }

            if (stack.Collectible is ILiquidSource source)
            {
                var content = source.GetContent(stack);
                if (IsAcceptedWater(content)) return true;
            }

            return false;
        }

        /// <summary>
        /// Takes one portion of water from the hand. It handles three shapes: a loose liquid
        /// portion item (one item taken, and an empty-return item created when the slot runs out),
        /// a liquid container block, or a liquid source. Returns null when nothing usable was
        /// drained.
        /// </summary>
        private ItemStack DrainSingleWaterPortion(ItemSlot sourceSlot, IPlayer player, out ItemStack emptyReturn, float desiredLitres)
        {
            emptyReturn = null;
            if (sourceSlot?.Itemstack == null) return null;

            var stack = sourceSlot.Itemstack;
            var collectible = stack.Collectible;
            if (collectible == null) return null;

            var stackProps = BlockLiquidContainerBase.GetContainableProps(stack);
            if (stackProps != null && !(collectible is ILiquidInterface) && IsAcceptedWater(stack))
            {
                var portion = stack.Clone();
                portion.StackSize = 1;

                sourceSlot.TakeOut(1);
                emptyReturn = sourceSlot.Empty ? TryCreateEmptyReturnFromPortion(portion) : null;
                sourceSlot.MarkDirty();
                return portion;
            }

            if (collectible is BlockLiquidContainerBase liquidContainerBlock)
            {
                var portion = DrainFromLiquidContainer(liquidContainerBlock, sourceSlot, out emptyReturn, desiredLitres);
                if (portion != null)
                {
                    return portion;
                }
            }
            else if (collectible is ILiquidSource liquidSource)
            {
                var portion = DrainFromLiquidSource(liquidSource, sourceSlot, desiredLitres);
                if (portion != null)
                {
                    return portion;
                }
            }

            return null;
        }

        /// <summary>
        /// A single container is drained in place. From a stack of several, one copy is split off
        /// and drained. That copy leaves the slot and comes back as emptyReturn, for
        /// HandleEmptyReturn to hand it back.
        /// </summary>
        private ItemStack DrainFromLiquidContainer(BlockLiquidContainerBase containerBlock, ItemSlot sourceSlot, out ItemStack emptyReturn, float desiredLitres)
        {
            emptyReturn = null;
            var stack = sourceSlot.Itemstack;
            if (stack == null) return null;

            if (stack.StackSize <= 1)
            {
                var drained = DrainFromContainerInstance(containerBlock, stack, desiredLitres);
                if (drained != null)
                {
                    sourceSlot.MarkDirty();
                    emptyReturn = null;
                }
                return drained;
            }

            var single = stack.Clone();
            single.StackSize = 1;
            var drainedSingle = DrainFromContainerInstance(containerBlock, single, desiredLitres);
            if (drainedSingle != null)
            {
                sourceSlot.TakeOut(1);
                sourceSlot.MarkDirty();
                emptyReturn = single;
                return drainedSingle;
            }

            return null;
        }

        private ItemStack DrainFromContainerInstance(BlockLiquidContainerBase containerBlock, ItemStack containerInstance, float desiredLitres)
        {
            if (containerInstance == null) return null;

            var content = containerBlock.GetContent(containerInstance);
            if (!IsAcceptedWater(content)) return null;

            var props = BlockLiquidContainerBase.GetContainableProps(content);
            if (props == null || props.ItemsPerLitre <= 0f) return null;

            var transferLitres = containerBlock.TransferSizeLitres;
            if (transferLitres <= 0f)
            {
                transferLitres = 1f;
            }

            // The draw is the smaller of the requested litres and the container's transfer size,
            // which defaults to 1 L when not positive.
            var targetLitres = desiredLitres > 0f ? Math.Min(desiredLitres, transferLitres) : transferLitres;

            // Example: 100 items per litre and a 0.4 L request give 40 items, capped at what the
            // container holds, with at least 1 item.
            var quantity = Math.Max(1, (int)Math.Ceiling(targetLitres * props.ItemsPerLitre));
            quantity = Math.Min(quantity, content.StackSize);

            return containerBlock.TryTakeContent(containerInstance, quantity);
        }

        private ItemStack DrainFromLiquidSource(ILiquidSource liquidSource, ItemSlot sourceSlot, float desiredLitres)
        {
            var containerInstance = sourceSlot.Itemstack;
            if (containerInstance == null) return null;

            var content = liquidSource.GetContent(containerInstance);
            if (!IsAcceptedWater(content)) return null;

            var props = BlockLiquidContainerBase.GetContainableProps(content);
            if (props == null || props.ItemsPerLitre <= 0f) return null;

            var transferLitres = liquidSource.TransferSizeLitres;
            if (transferLitres <= 0f)
            {
                transferLitres = 1f;
            }

            var targetLitres = desiredLitres > 0f ? Math.Min(desiredLitres, transferLitres) : transferLitres;

            var quantity = Math.Max(1, (int)Math.Ceiling(targetLitres * props.ItemsPerLitre));
            quantity = Math.Min(quantity, content.StackSize);

            var drained = liquidSource.TryTakeContent(containerInstance, quantity);
            if (drained == null || drained.StackSize <= 0) return null;

            sourceSlot.MarkDirty();
            return drained;
        }

        /// <summary>
        /// The returned empty container goes into the inventory first, then into an empty hand.
        /// Next it merges with a hand stack of the same code, and otherwise it drops at the
        /// player's position.
        /// </summary>
        private void HandleEmptyReturn(ItemStack emptyReturn, ItemSlot handSlot, IPlayer player)
        {
            if (emptyReturn == null || player?.InventoryManager == null) return;

            var returnStack = emptyReturn.Clone();
            if (player.InventoryManager.TryGiveItemstack(returnStack, true))
            {
                handSlot.MarkDirty();
                return;
            }

            if (handSlot.Empty || handSlot.Itemstack == null)
            {
                handSlot.Itemstack = returnStack;
                handSlot.MarkDirty();
                return;
            }

            if (handSlot.Itemstack.Collectible?.Code != null && handSlot.Itemstack.Collectible.Code.Equals(returnStack.Collectible?.Code))
            {
                handSlot.Itemstack.StackSize += returnStack.StackSize;
                handSlot.MarkDirty();
                return;
            }

            api?.World?.SpawnItemEntity(returnStack, player.Entity.Pos.XYZ);
        }

        /// <summary>
        /// The empty-return code comes from the stack's attributes, else the collectible's, and is
        /// resolved in the source's domain as an item, then as a block. For code paths containing
        /// "bowl", a fixed list of game clay bowl codes is tried next.
        /// </summary>
        private ItemStack TryCreateEmptyReturnFromPortion(ItemStack sourceStack)
        {
            if (sourceStack?.Collectible == null || api?.World == null) return null;

            var emptyReturnCode = sourceStack.Attributes?.GetString("emptyReturnCode");
            if (emptyReturnCode == null)
            {
                emptyReturnCode = sourceStack.Collectible.Attributes?["emptyReturnCode"]?.AsString(null);
            }
            if (!string.IsNullOrEmpty(emptyReturnCode))
            {
                var code = AssetLocation.Create(emptyReturnCode, sourceStack.Collectible.Code.Domain);
                CollectibleObject emptyCollectible = api.World.GetItem(code);
                if (emptyCollectible == null)
                {
                    emptyCollectible = api.World.GetBlock(code);
                }
                if (emptyCollectible != null)
                {
                    return new ItemStack(emptyCollectible);
                }
            }

            var sourcePath = sourceStack.Collectible.Code?.Path ?? string.Empty;
            if (sourcePath.IndexOf("bowl", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var fallbackCandidates = new[]
                {
                    new AssetLocation("game", "claybowl"),
                    new AssetLocation("game", "claybowl-burned"),
                    new AssetLocation("game", "burnedclaybowl")
                };

                foreach (var fallbackCode in fallbackCandidates)
                {
                    CollectibleObject fallback = api.World.GetItem(fallbackCode);
                    if (fallback == null)
                    {
                        fallback = api.World.GetBlock(fallbackCode);
                    }

                    if (fallback != null)
                    {
                        return new ItemStack(fallback);
                    }
                }
            }

            return null;
        }

        private bool IsAcceptedWater(ItemStack stack)
        {
            return EsLiquidRules.IsAcceptedWater(stack);
        }

        private bool IsAcceptedWater(AssetLocation containableCode)
        {
            return EsLiquidRules.IsAcceptedWater(containableCode);
        }

        private float GetPortionLitres(ItemStack portionStack)
        {
            if (portionStack == null) return 0f;
            var props = BlockLiquidContainerBase.GetContainableProps(portionStack);
            if (props == null || props.ItemsPerLitre <= 0f) return 0f;
            // Litres equal the item count divided by items per litre. Example: 100 items at 100
            // per litre make 1 L. A portion with no positive rate counts as 0 L, and the caller
            // then abandons the addition.
            return portionStack.StackSize / props.ItemsPerLitre;
        }
    }
}
