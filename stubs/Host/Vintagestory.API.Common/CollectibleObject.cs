// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    public abstract class CollectibleObject : RegistryObject
    {
        /// <summary>The damage the item deals in a hit: its "attackpower" attribute, else 0.5.</summary>
        public virtual float GetAttackPower(ItemStack withItemStack) => Attributes?["attackpower"].AsFloat(0.5f) ?? 0.5f;
        /// <summary>The item's tool tier.</summary>
        public virtual int GetToolTier(ItemSlot slot) => ToolTier;
        public ICoreAPI api;
        public int MaxStackSize = 64;
        /// <summary>Where particles leave a held stack, relative to its model.</summary>
        public Vintagestory.API.MathTools.Vec3f TopMiddlePos = new Vintagestory.API.MathTools.Vec3f(0.5f, 1, 0.5f);
        /// <summary>Particles a held stack gives off, if any.</summary>
        public AdvancedParticleProperties[] ParticleProperties;
        public int Durability;
        public EnumTool? Tool;
        public int ToolTier;
        /// <summary>Whether the held item's interaction goes before the looked-at block's.</summary>
        public bool HeldPriorityInteract;
        /// <summary>Whether it is a liquid (it names how it sits in water-tight containers).</summary>
        public virtual bool IsLiquid() => Attributes?["waterTightContainerProps"].Exists == true;
        /// <summary>The stacks the handbook shows for it: the plain stack.</summary>
        public virtual List<ItemStack> GetHandBookStacks(Vintagestory.API.Client.ICoreClientAPI capi) => new List<ItemStack> { new ItemStack(this) };
        public TransitionableProperties[] TransitionableProps;
        /// <summary>How the collectible lies on the ground.</summary>
        public ModelTransform GroundTransform;
        /// <summary>The stacks it shows in the creative inventory, by tab.</summary>
        public CreativeTabAndStackList[] CreativeInventoryStacks;
        /// <summary>The stack's transitions (perishing, drying ...): the collectible's own.</summary>
        public virtual TransitionableProperties[] GetTransitionableProperties(IWorldAccessor world, ItemStack itemstack, Entity forEntity) => TransitionableProps;
        public JsonObject Attributes;
        /// <summary>Its tags; GetTags hands them out.</summary>
        public TagSet Tags;
        public virtual TagSet GetTags(ItemStack stack) => Tags;
        /// <summary>Light it gives off: hue, saturation, brightness.</summary>
        public byte[] LightHsv = new byte[3];
        public FoodNutritionProperties NutritionProps;
        public CombustibleProperties CombustibleProps;
        /// <summary>Which kinds of slots may hold it.</summary>
        public EnumItemStorageFlags StorageFlags = EnumItemStorageFlags.General | EnumItemStorageFlags.Agriculture | EnumItemStorageFlags.Alchemy | EnumItemStorageFlags.Jewellery | EnumItemStorageFlags.Metallurgy | EnumItemStorageFlags.Outfit;

        /// <summary>How many of sourceStack may go onto sinkStack: equal stacks merge up to MaxStackSize.</summary>
        public virtual int GetMergableQuantity(ItemStack sinkStack, ItemStack sourceStack, EnumMergePriority priority)
            => sinkStack != null && sinkStack.Equals(api?.World, sourceStack) ? System.Math.Max(0, System.Math.Min(MaxStackSize - sinkStack.StackSize, sourceStack.StackSize)) : 0;
        public Dictionary<string, string> VariantStrict = new Vintagestory.API.Datastructures.RelaxedReadOnlyDictionary<string, string>();
        /// <summary>The codes of the creative inventory tabs it is listed in.</summary>
        public string[] CreativeInventoryTabs;
        /// <summary>The variant values by type; a type it lacks gives null.</summary>
        public Vintagestory.API.Datastructures.RelaxedReadOnlyDictionary<string, string> Variant
            => VariantStrict as Vintagestory.API.Datastructures.RelaxedReadOnlyDictionary<string, string> ?? new Vintagestory.API.Datastructures.RelaxedReadOnlyDictionary<string, string>(VariantStrict);

        /// <summary>The code with one variant's value replaced; the path ends in the variant values, dash-separated, in the order of Variant.</summary>
        public AssetLocation CodeWithVariant(string type, string value)
        {
            var parts = Code.Path.Split('-');
            int index = new List<string>(VariantStrict.Keys).IndexOf(type);
            int at = parts.Length - VariantStrict.Count + index;
            if (index < 0 || at < 0) return Code.Clone();
            parts[at] = value;
            return Code.CopyWithPath(string.Join("-", parts));
        }
        /// <summary>The code with each given variant's value replaced (see CodeWithVariant).</summary>
        /// <summary>The code with the variants of those types set to those values (see CodeWithVariant).</summary>
        public AssetLocation CodeWithVariants(string[] types, string[] values)
        {
            var byType = new Dictionary<string, string>();
            for (int i = 0; i < types.Length && i < values.Length; i++) byType[types[i]] = values[i];
            return CodeWithVariants(byType);
        }
        public AssetLocation CodeWithVariants(Dictionary<string, string> valuesByVariantType)
        {
            var parts = Code.Path.Split('-');
            var keys = new List<string>(VariantStrict.Keys);
            foreach (var pair in valuesByVariantType)
            {
                int at = parts.Length - VariantStrict.Count + keys.IndexOf(pair.Key);
                if (keys.Contains(pair.Key) && at >= 0) parts[at] = pair.Value;
            }
            return Code.CopyWithPath(string.Join("-", parts));
        }
        public CollectibleBehavior[] CollectibleBehaviors = new CollectibleBehavior[0];
        /// <summary>A colour of the item's texture for particles; the stand-in has no textures, so -1 (white).</summary>
        public virtual int GetRandomColor(Vintagestory.API.Client.ICoreClientAPI capi, ItemStack stack) => -1;

        public abstract int Id { get; }
        public abstract EnumItemClass ItemClass { get; }
        public bool IsMissing { get; set; }

        public virtual void OnLoaded(ICoreAPI api) { this.api = api; foreach (var b in CollectibleBehaviors) b.OnLoaded(api); }
        public virtual void OnUnloaded(ICoreAPI api) { }

        public virtual int GetMaxDurability(ItemStack itemstack) => Durability;
        /// <summary>Which kinds of slots (backpack, offhand ...) accept the stack.</summary>
        public virtual EnumItemStorageFlags GetStorageFlags(ItemStack itemstack) => StorageFlags;
        public virtual int GetRemainingDurability(ItemStack itemstack) => itemstack.Attributes.GetInt("durability", GetMaxDurability(itemstack));

        public virtual void SetDurability(ItemStack itemstack, int amount) => itemstack.Attributes.SetInt("durability", amount);

        /// <summary>Takes durability off the stack; at 0 the stack is destroyed, or with destroyOnZero false stays at 0 durability.</summary>
        public virtual void DamageItem(IWorldAccessor world, Entity byEntity, ItemSlot itemSlot, int amount = 1, bool destroyOnZero = true)
        {
            var stack = itemSlot.Itemstack;
            if (stack == null || GetMaxDurability(stack) <= 0) return;
            int left = GetRemainingDurability(stack) - amount;
            stack.Attributes.SetInt("durability", System.Math.Max(0, left));
            if (left <= 0 && destroyOnZero) itemSlot.Itemstack = null;
            itemSlot.MarkDirty();
        }

        /// <summary>Called for each filled grid slot when a grid recipe is crafted: a tool loses one durability, anything else gives up the ingredient's quantity.</summary>
        public virtual void OnConsumedByCrafting(ItemSlot[] allInputSlots, ItemSlot stackInSlot, IRecipeBase recipe, IRecipeIngredient fromIngredient, IPlayer byPlayer, int quantity)
        {
            if ((fromIngredient as CraftingRecipeIngredient)?.IsTool == true)
            {
                DamageItem(byPlayer?.Entity?.World, byPlayer?.Entity, stackInSlot);
                return;
            }
            stackInSlot.TakeOut(quantity);
            stackInSlot.MarkDirty();
        }

        /// <summary>Called on the output's collectible once a grid recipe has been crafted.</summary>
        public virtual void OnCreatedByCrafting(ItemSlot[] allInputSlots, ItemSlot outputSlot, IRecipeBase byRecipe)
        {
            foreach (var b in CollectibleBehaviors) { var bh = EnumHandling.PassThrough; b.OnCreatedByCrafting(allInputSlots, outputSlot, byRecipe, ref bh); if (bh == EnumHandling.PreventSubsequent) break; }
        }
        /// <summary>Lets the output consume the grid's ingredients itself; true when it did. By default it does not (the grid consumes them).</summary>
        public virtual bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe) => false;
        /// <summary>A stack of it was picked up by the entity.</summary>
        public virtual void OnCollected(ItemStack stack, Entity entity) { }
        /// <summary>Called while a stack of it is shown in an open inventory screen.</summary>
        public virtual void InGuiIdle(IWorldAccessor world, ItemStack stack) { }
        /// <summary>Whether the stack may stand for the ingredient in that grid recipe.</summary>
        public virtual bool MatchesForCrafting(ItemStack inputStack, GridRecipe gridRecipe, CraftingRecipeIngredient ingredient) => true;

        /// <summary>A stack has a temperature once its "temperature" tree is set; the stand-in keeps the value as set (no cooling over time).</summary>
        public virtual bool HasTemperature(ItemStack itemstack) => itemstack?.Attributes?.HasAttribute("temperature") == true;
        public virtual float GetTemperature(IWorldAccessor world, ItemStack itemstack) => itemstack?.Attributes?.GetTreeAttribute("temperature")?.GetFloat("temperature") ?? 0;
        public virtual void SetTemperature(IWorldAccessor world, ItemStack itemstack, float temperature, bool delayCooldown = true)
            => itemstack?.Attributes?.GetOrAddTreeAttribute("temperature").SetFloat("temperature", temperature);

        /// <summary>Whether two stacks of this collectible count as the same (the stand-in compares class, id and code).</summary>
        public virtual bool Equals(ItemStack thisStack, ItemStack otherStack, params string[] ignoreAttributeSubTrees)
            => thisStack != null && thisStack.Equals(api?.World, otherStack, ignoreAttributeSubTrees);

        /// <summary>Moves what may merge of the source slot's stack onto the sink slot's stack.</summary>
        public virtual void TryMergeStacks(ItemStackMergeOperation op)
        {
            var source = op.SourceSlot?.Itemstack;
            var sink = op.SinkSlot?.Itemstack;
            if (source == null || sink == null) return;
            op.MovableQuantity = GetMergableQuantity(sink, source, op.CurrentPriority);
            if (op.MovableQuantity <= 0 || !op.SinkSlot.CanTakeFrom(op.SourceSlot, op.CurrentPriority)) return;
            op.MovedQuantity = System.Math.Min(op.MovableQuantity, op.RequestedQuantity);
            sink.StackSize += op.MovedQuantity;
            op.SourceSlot.TakeOut(op.MovedQuantity);
            op.SinkSlot.MarkDirty();
            op.SourceSlot.MarkDirty();
        }

        /// <summary>Whether the stack has transitions (perishing, curing ...) that need ticking.</summary>
        public virtual bool RequiresTransitionableTicking(IWorldAccessor world, ItemStack itemstack) => TransitionableProps != null && TransitionableProps.Length > 0;

        /// <summary>Cooking in a firepit or oven: whether the input smelts, at what temperature, for how long, and into what.</summary>
        public virtual bool CanSmelt(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemStack inputStack, ItemStack outputStack)
            => CombustibleProps?.SmeltedStack?.ResolvedItemstack != null && inputStack.StackSize >= System.Math.Max(1, CombustibleProps.SmeltedStack.StackSize)
               && (outputStack == null || outputStack.Equals(world, CombustibleProps.SmeltedStack.ResolvedItemstack));
        /// <summary>The collectible behavior of that type, or null.</summary>
        public T GetBehavior<T>() where T : CollectibleBehavior => GetCollectibleBehavior<T>(false);
        /// <summary>The tool type of the stack in the slot (the collectible's Tool).</summary>
        public virtual EnumTool? GetTool(ItemSlot slot) => Tool;
        /// <summary>Called before a furnace tries to smelt this input; true when it changed the inventory.</summary>
        public virtual bool OnSmeltAttempt(InventoryBase inventory) => false;
        public virtual CombustibleProperties GetCombustibleProperties(IWorldAccessor world, ItemStack stack, Vintagestory.API.MathTools.BlockPos pos) => CombustibleProps;
        /// <summary>What the collectible gives when crushed: its "crushingProps" attribute.</summary>
        public virtual Vintagestory.GameContent.CrushingProperties GetCrushingProperties(IWorldAccessor world, ItemStack stack)
        {
            var attr = stack?.Collectible?.Attributes?["crushingProps"];
            if (attr == null || !attr.Exists) return null;
            var props = attr.AsObject<Vintagestory.GameContent.CrushingProperties>();
            props?.CrushedStack?.Resolve(world, "crushing props of " + Code);
            return props;
        }
        public virtual float GetMeltingPoint(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot) => CombustibleProps?.MeltingPoint ?? 0;
        public virtual float GetMeltingDuration(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot) => CombustibleProps?.MeltingDuration ?? 0;
        public virtual void DoSmelt(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot, ItemSlot outputSlot)
        {
            if (!CanSmelt(world, cookingSlotsProvider, inputSlot.Itemstack, outputSlot.Itemstack)) return;
            var product = CombustibleProps.SmeltedStack.ResolvedItemstack.Clone();
            if (outputSlot.Itemstack == null) outputSlot.Itemstack = product; else outputSlot.Itemstack.StackSize += product.StackSize;
            inputSlot.TakeOut(System.Math.Max(1, CombustibleProps.SmeltedStack.StackSize));
            inputSlot.MarkDirty();
            outputSlot.MarkDirty();
        }

        public virtual float GetTransitionRateMul(IWorldAccessor world, ItemSlot inSlot, EnumTransitionType transType)
            => inSlot?.Inventory?.GetTransitionSpeedMul(transType, inSlot.Itemstack) ?? 1;

        /// <summary>Adds the hours passed since the last update (times the rate) to each transition of the stack and returns where each stands.</summary>
        /// <summary>Sets how many hours of that transition the stack has gone through.</summary>
        public virtual void SetTransitionState(ItemStack stack, EnumTransitionType type, float transitionedHours)
        {
            int index = TransitionableProps == null ? -1 : System.Array.FindIndex(TransitionableProps, p => p.Type == type);
            if (stack == null || index < 0) return;
            var tree = stack.Attributes.GetTreeAttribute("transitionstate");
            if (tree == null) stack.Attributes.SetAttribute("transitionstate", tree = new TreeAttribute());
            int n = TransitionableProps.Length;
            if ((tree["freshHours"] as FloatArrayAttribute)?.value.Length != n) tree["freshHours"] = new FloatArrayAttribute(TransitionableProps.Select(p => p.FreshHours?.avg ?? 0).ToArray());
            if ((tree["transitionHours"] as FloatArrayAttribute)?.value.Length != n) tree["transitionHours"] = new FloatArrayAttribute(TransitionableProps.Select(p => p.TransitionHours?.avg ?? 0).ToArray());
            var doneArr = tree["transitionedHours"] as FloatArrayAttribute;
            if (doneArr?.value.Length != n) tree["transitionedHours"] = doneArr = new FloatArrayAttribute(new float[n]);
            doneArr.value[index] = transitionedHours;
        }

        /// <summary>Appends how fresh the slot's stack is (or how far it has spoiled); returns the spoil rate.</summary>
        public virtual float AppendPerishableInfoText(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world)
        {
            var states = UpdateAndGetTransitionStates(world, inSlot);
            var perish = states?.FirstOrDefault(s => s.Props.Type == EnumTransitionType.Perish);
            if (perish == null) return 0;
            float rate = GetTransitionRateMul(world, inSlot, EnumTransitionType.Perish);
            if (perish.TransitionLevel > 0) dsc.AppendLine(Vintagestory.API.Config.Lang.Get("{0}% spoiled", (int)System.Math.Round(perish.TransitionLevel * 100)));
            else dsc.AppendLine(Vintagestory.API.Config.Lang.Get("Fresh for {0} days", System.Math.Round(perish.FreshHoursLeft / System.Math.Max(0.001f, rate) / world.Calendar.HoursPerDay, 1)));
            return rate;
        }

        /// <summary>Appends the line of one transition state (spoiled share or fresh time left); returns the transition rate.</summary>
        public virtual float AppendPerishableInfoText(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, TransitionState state, bool nowSpoiling)
        {
            if (state == null) return 0;
            float rate = GetTransitionRateMul(world, inSlot, state.Props.Type);
            if (state.TransitionLevel > 0) dsc.AppendLine(Vintagestory.API.Config.Lang.Get("{0}% spoiled", (int)System.Math.Round(state.TransitionLevel * 100)));
            else dsc.AppendLine(Vintagestory.API.Config.Lang.Get("Fresh for {0} days", System.Math.Round(state.FreshHoursLeft / System.Math.Max(0.001f, rate) / world.Calendar.HoursPerDay, 1)));
            return rate;
        }

        public virtual TransitionState[] UpdateAndGetTransitionStates(IWorldAccessor world, ItemSlot inslot)
        {
            var stack = inslot?.Itemstack;
            if (stack == null || TransitionableProps == null || TransitionableProps.Length == 0) return null;
            double now = world.Calendar.TotalHours;
            var tree = stack.Attributes.GetTreeAttribute("transitionstate");
            if (tree == null) stack.Attributes.SetAttribute("transitionstate", tree = new TreeAttribute());
            double passed = now - tree.GetDouble("lastUpdatedTotalHours", now);
            if (!tree.HasAttribute("createdTotalHours")) tree.SetDouble("createdTotalHours", now);
            tree.SetDouble("lastUpdatedTotalHours", now);
            // Per transition: its fresh hours, transition hours and hours transitioned so far.
            int n = TransitionableProps.Length;
            var freshArr = tree["freshHours"] as FloatArrayAttribute;
            var hoursArr = tree["transitionHours"] as FloatArrayAttribute;
            var doneArr = tree["transitionedHours"] as FloatArrayAttribute;
            if (freshArr?.value.Length != n) tree["freshHours"] = freshArr = new FloatArrayAttribute(TransitionableProps.Select(p => p.FreshHours?.avg ?? 0).ToArray());
            if (hoursArr?.value.Length != n) tree["transitionHours"] = hoursArr = new FloatArrayAttribute(TransitionableProps.Select(p => p.TransitionHours?.avg ?? 0).ToArray());
            if (doneArr?.value.Length != n) tree["transitionedHours"] = doneArr = new FloatArrayAttribute(new float[n]);
            var states = new TransitionState[n];
            for (int i = 0; i < states.Length; i++)
            {
                var props = TransitionableProps[i];
                float done = doneArr.value[i] + (float)passed * GetTransitionRateMul(world, inslot, props.Type);
                doneArr.value[i] = done;
                float fresh = freshArr.value[i], hours = hoursArr.value[i];
                states[i] = new TransitionState
                {
                    Props = props, FreshHours = fresh, TransitionHours = hours, TransitionedHours = System.Math.Max(0, done - fresh),
                    FreshHoursLeft = System.Math.Max(0, fresh - done),
                    TransitionLevel = hours <= 0 ? (done >= fresh ? 1 : 0) : System.Math.Clamp((done - fresh) / hours, 0, 1)
                };
            }
            return states;
        }

        /// <summary>The stack's state in one kind of transition, or null.</summary>
        public virtual TransitionState UpdateAndGetTransitionState(IWorldAccessor world, ItemSlot inslot, EnumTransitionType type)
            => UpdateAndGetTransitionStates(world, inslot)?.FirstOrDefault(s => s.Props?.Type == type);

        /// <summary>Gives outputStack the perish properties perishProps, as far spoiled (in share of its whole life) as the input slot's stack is.</summary>
        public static void CarryOverFreshness(ICoreAPI api, ItemSlot inputSlot, ItemStack outputStack, TransitionableProperties perishProps)
        {
            var state = inputSlot?.Itemstack?.Collectible?.UpdateAndGetTransitionState(api.World, inputSlot, EnumTransitionType.Perish);
            float share = state == null || state.FreshHours + state.TransitionHours <= 0 ? 0 : (state.FreshHours - state.FreshHoursLeft + state.TransitionedHours) / (state.FreshHours + state.TransitionHours);
            float fresh = perishProps.FreshHours?.avg ?? 0, hours = perishProps.TransitionHours?.avg ?? 0;
            double now = api.World.Calendar.TotalHours;
            var tree = new TreeAttribute();
            tree.SetDouble("createdTotalHours", now);
            tree.SetDouble("lastUpdatedTotalHours", now);
            tree["freshHours"] = new FloatArrayAttribute(new[] { fresh });
            tree["transitionHours"] = new FloatArrayAttribute(new[] { hours });
            tree["transitionedHours"] = new FloatArrayAttribute(new[] { share * (fresh + hours) });
            outputStack.Attributes["transitionstate"] = tree;
        }

        public virtual string GetHeldItemName(ItemStack itemStack) => Code?.ToString();
        public virtual void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo) { foreach (var b in CollectibleBehaviors) b.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo); }
        /// <summary>The light a stack gives off (hue, saturation, brightness): the collectible's LightHsv.</summary>
        public virtual byte[] GetLightHsv(IBlockAccessor blockAccessor, Vintagestory.API.MathTools.BlockPos pos, ItemStack stack = null) => LightHsv;
        /// <summary>A block was broken with the stack in hand; the stand-in's tools take no wear here.</summary>
        public virtual bool OnBlockBrokenWith(IWorldAccessor world, Entity byEntity, ItemSlot itemslot, BlockSelection blockSel, float dropQuantityMultiplier = 1) => true;
        /// <summary>The tool modes offered for the stack (null: none).</summary>
        public virtual SkillItem[] GetToolModes(ItemSlot slot, Vintagestory.API.Client.IClientPlayer forPlayer, BlockSelection blockSel) => null;
        /// <summary>The chosen tool mode, kept in the stack's "toolMode" attribute.</summary>
        public virtual int GetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel) => slot?.Itemstack?.Attributes.GetInt("toolMode") ?? 0;
        public virtual void SetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, int toolMode) => slot?.Itemstack?.Attributes.SetInt("toolMode", toolMode);
        /// <summary>The third-person animation played when hitting with the stack.</summary>
        public virtual string GetHeldTpHitAnimation(ItemSlot slot, Entity byEntity) => Attributes?["heldTpHitAnimation"].AsString("breakhand") ?? "breakhand";
        /// <summary>Client: called before the stack is drawn; the stand-in draws nothing.</summary>
        public virtual void OnBeforeRender(Vintagestory.API.Client.ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref Vintagestory.API.Client.ItemRenderInfo renderInfo) { }

        /// <summary>The help lines of the held item: those its behaviours give, in order, until one prevents the rest.</summary>
        public virtual Vintagestory.API.Common.WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            var list = new List<Vintagestory.API.Common.WorldInteraction>();
            foreach (var b in CollectibleBehaviors)
            {
                var handling = EnumHandling.PassThrough;
                var lines = b.GetHeldInteractionHelp(inSlot, ref handling);
                if (lines != null) list.AddRange(lines);
                if (handling == EnumHandling.PreventSubsequent) break;
            }
            return list.ToArray();
        }

        /// <summary>A held use begins (attack or interact); the stand-in's client calls the matching OnHeldAttackStart/OnHeldInteractStart itself, so nothing more happens here.</summary>
        public virtual void OnHeldUseStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumHandInteract useType, bool firstEvent, ref EnumHandHandling handling) { }

        public virtual void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            var handled = EnumHandHandling.NotHandled;
            foreach (var b in CollectibleBehaviors)
            {
                var bh = EnumHandling.PassThrough;
                b.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handled, ref bh);
                if (bh == EnumHandling.PreventSubsequent) break;
            }
            if (handled != EnumHandHandling.NotHandled) handling = handled;
        }

        public virtual bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            bool result = true;
            foreach (var b in CollectibleBehaviors)
            {
                var bh = EnumHandling.PassThrough;
                bool r = b.OnHeldInteractStep(secondsUsed, slot, byEntity, blockSel, entitySel, ref bh);
                if (bh != EnumHandling.PassThrough) result = r;
                if (bh == EnumHandling.PreventSubsequent) break;
            }
            return result;
        }

        public virtual void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            bool preventDefault = false;
            foreach (var b in CollectibleBehaviors)
            {
                var bh = EnumHandling.PassThrough;
                b.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel, ref bh);
                if (bh == EnumHandling.PreventDefault || bh == EnumHandling.PreventSubsequent) preventDefault = true;
                if (bh == EnumHandling.PreventSubsequent) break;
            }
            if (!preventDefault) tryEatStop(secondsUsed, slot, byEntity);
        }

        /// <summary>Starts eating a held food: handled when the stack gives nutrition (tryEatStop finishes it).</summary>
        protected virtual void tryEatBegin(ItemSlot slot, EntityAgent byEntity, ref EnumHandHandling handling, string eatSound = "eat", int eatSoundRepeats = 1)
        {
            if (slot?.Itemstack != null && GetNutritionProperties(byEntity?.World, slot.Itemstack, byEntity) != null) handling = EnumHandHandling.PreventDefault;
        }

        /// <summary>Whether a bag stack holds nothing: no stack under its "backpack" / "slots" tree.</summary>
        public static bool IsEmptyBackPack(ItemStack itemstack)
        {
            var slots = itemstack?.Attributes?.GetTreeAttribute("backpack")?.GetTreeAttribute("slots");
            if (slots == null) return true;
            foreach (var pair in slots) if ((pair.Value as Vintagestory.API.Datastructures.ItemstackAttribute)?.value != null) return false;
            return true;
        }

        /// <summary>What eating a stack of it gives: its NutritionProps.</summary>
        public virtual FoodNutritionProperties GetNutritionProperties(IWorldAccessor world, ItemStack itemstack, Entity forEntity) => NutritionProps;

        /// <summary>Finishes eating a held food (server, after 0.95 s): the eater receives its satiety and one item is used up.</summary>
        protected virtual void tryEatStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity)
        {
            var props = slot?.Itemstack == null ? null : GetNutritionProperties(byEntity?.World, slot.Itemstack, byEntity);
            if (props == null || secondsUsed < 0.95f || byEntity.World?.Side != EnumAppSide.Server) return;
            byEntity.ReceiveSaturation(props.Satiety, props.FoodCategory);
            slot.TakeOut(1);
            slot.MarkDirty();
        }

        public virtual bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            bool result = true;
            foreach (var b in CollectibleBehaviors)
            {
                var bh = EnumHandling.PassThrough;
                bool r = b.OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason, ref bh);
                if (bh != EnumHandling.PassThrough) result = r;
                if (bh == EnumHandling.PreventSubsequent) break;
            }
            return result;
        }
        /// <summary>Whether a held attack may be cancelled (true: it stops).</summary>
        public virtual bool OnHeldAttackCancel(float secondsPassed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSelection, EntitySelection entitySel, EnumItemUseCancelReason cancelReason) => true;

        public virtual void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {
            var handled = EnumHandHandling.NotHandled;
            foreach (var b in CollectibleBehaviors)
            {
                var bh = EnumHandling.PassThrough;
                b.OnHeldAttackStart(slot, byEntity, blockSel, entitySel, ref handled, ref bh);
                if (bh == EnumHandling.PreventSubsequent) break;
            }
            if (handled != EnumHandHandling.NotHandled) handling = handled;
        }
        public virtual bool OnHeldAttackStep(float secondsPassed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSelection, EntitySelection entitySel) => false;
        public virtual void OnHeldAttackStop(float secondsPassed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSelection, EntitySelection entitySel) { }
        public virtual void OnHeldIdle(ItemSlot slot, EntityAgent byEntity) { }
        public virtual void OnHeldActionAnimStart(ItemSlot slot, EntityAgent byEntity, EnumHandInteract type) { }
        public virtual void OnAttackingWith(IWorldAccessor world, Entity byEntity, Entity attackedEntity, ItemSlot itemslot) { }
        /// <summary>Called each tick while a stack of this lies on the ground.</summary>
        public virtual void OnGroundIdle(EntityItem entityItem) { }
        /// <summary>The animation a holder plays in third person while idle with this in hand; from the "heldTpIdleAnimation" attribute.</summary>
        public virtual string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand) => Attributes?["heldTpIdleAnimation"].AsString();
        /// <summary>The animation a holder plays in third person while using this; from the "heldTpUseAnimation" attribute.</summary>
        public virtual string GetHeldTpUseAnimation(ItemSlot activeHotbarSlot, Entity forEntity) => Attributes?["heldTpUseAnimation"].AsString();
        public virtual void OnHeldDropped(IWorldAccessor world, IPlayer byPlayer, ItemSlot slot, int quantity, ref EnumHandling handling) { }

        public T GetCollectibleBehavior<T>(bool withInheritance = false) where T : CollectibleBehavior
        {
            foreach (var b in CollectibleBehaviors)
                if (withInheritance ? b is T : b.GetType() == typeof(T)) return (T)b;
            return null;
        }

        public bool HasBehavior<T>(bool withInheritance = false) where T : CollectibleBehavior => GetCollectibleBehavior<T>(withInheritance) != null;
        /// <summary>Whether one of the behaviours is of that type (withInheritance: or derives from it).</summary>
        public bool HasBehavior(System.Type type, bool withInheritance = false) { foreach (var b in CollectibleBehaviors) if (withInheritance ? type.IsInstanceOfType(b) : b.GetType() == type) return true; return false; }

        /// <summary>The collectible itself or the first of its behaviours that implements T.</summary>
        public T GetCollectibleInterface<T>() where T : class
        {
            if (this is T self) return self;
            foreach (var b in CollectibleBehaviors) if (b is T t) return t;
            return null;
        }
    }
}
