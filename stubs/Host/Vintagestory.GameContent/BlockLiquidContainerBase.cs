// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    public class BlockLiquidContainerBase : BlockContainer, ILiquidSource, ILiquidSink
    {
        /// <summary>The liquid's container properties, or null when the stack is no liquid.</summary>
        public static WaterTightContainableProps GetContainableProps(ItemStack stack)
        {
            var attr = stack?.Collectible?.Attributes?["waterTightContainerProps"];
            return attr != null && attr.Exists ? attr.AsObject<WaterTightContainableProps>() : null;
        }

        /// <summary>The liquid in the container stack (its first content).</summary>
        public virtual ItemStack GetContent(ItemStack containerStack)
        {
            var contents = GetContents(api?.World, containerStack);
            return contents.Length > 0 ? contents[0] : null;
        }

        /// <summary>Takes up to quantityItems of the liquid out of the container stack; null when it is empty.</summary>
        /// <summary>The liquid of the placed container at that position, or null.</summary>
        public ItemStack GetContent(BlockPos pos) => (api?.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityContainer)?.Inventory?[GetContainerSlotId(pos)]?.Itemstack;
        public virtual int GetContainerSlotId(BlockPos pos) => 0;

        /// <summary>Takes up to quantityItems of the liquid out of the placed container at that position.</summary>
        public ItemStack TryTakeContent(BlockPos pos, int quantityItems)
        {
            var slot = (api?.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityContainer)?.Inventory?[GetContainerSlotId(pos)];
            if (slot?.Itemstack == null) return null;
            var taken = slot.TakeOut(quantityItems);
            slot.MarkDirty();
            return taken;
        }

        public virtual ItemStack TryTakeContent(ItemStack containerStack, int quantityItems)
        {
            var content = GetContent(containerStack);
            if (content == null) return null;
            var taken = content.Clone();
            taken.StackSize = System.Math.Min(quantityItems, content.StackSize);
            content.StackSize -= taken.StackSize;
            SetContents(containerStack, content.StackSize > 0 ? new[] { content } : new ItemStack[0]);
            return taken;
        }

        /// <summary>Puts the liquid into the container stack as its only content (none when null).</summary>
        public void SetContent(ItemStack containerStack, ItemStack content) => SetContents(containerStack, content == null ? new ItemStack[0] : new[] { content });

        public virtual bool AllowHeldLiquidTransfer => Attributes?["allowHeldLiquidTransfer"].AsBool(true) ?? true;

        /// <summary>Whether the container is open at the top (liquid can be poured in or scooped).</summary>
        public virtual bool IsTopOpened => Attributes?["isTopOpened"].AsBool(true) ?? true;

        /// <summary>Litres of liquid in the container stack.</summary>
        public float GetCurrentLitres(ItemStack containerStack)
        {
            var content = GetContent(containerStack);
            var props = GetContainableProps(content);
            return content == null || props == null ? 0 : content.StackSize / props.ItemsPerLitre;
        }

        /// <summary>The container properties of the liquid in the container stack.</summary>
        public WaterTightContainableProps GetContentProps(ItemStack containerStack) => GetContainableProps(GetContent(containerStack));

        /// <summary>Whether one may drink straight from it.</summary>
        public virtual bool CanDrinkFrom => Attributes?["canDrinkFrom"].AsBool() ?? false;

        /// <summary>Held and used in the air, a container one may drink from starts a drink.</summary>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            if (blockSel == null && CanDrinkFrom && GetContent(slot?.Itemstack) != null) handling = EnumHandHandling.PreventDefault;
        }

        /// <summary>The drink of the held interaction now stopping, until it is done.</summary>
        System.Action pendingDrink;

        /// <summary>Does the pending drink, once; a collectible behaviour's base OnHeldInteractStop calls it.</summary>
        internal void DrinkNow() { var drink = pendingDrink; pendingDrink = null; drink?.Invoke(); }

        /// <summary>A drink held for about a second takes up to one litre of the liquid out of the held container. The
        /// collectible behaviours are called around it: the first one's base call drinks, so each sees the stack before and after.</summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            pendingDrink = () => Drink(secondsUsed, slot, blockSel);
            base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);
            DrinkNow();
        }

        void Drink(float secondsUsed, ItemSlot slot, BlockSelection blockSel)
        {
            if (blockSel != null || !CanDrinkFrom || secondsUsed < 0.95f || slot?.Itemstack == null) return;
            var content = GetContent(slot.Itemstack);
            var props = GetContainableProps(content);
            if (content == null || props == null) return;
            if (TryTakeContent(slot.Itemstack, System.Math.Max(1, (int)props.ItemsPerLitre)) != null) slot.MarkDirty();
        }

        /// <summary>Describes the liquid in the stack: litres and name.</summary>
        public virtual void GetContentInfo(ItemSlot inSlot, System.Text.StringBuilder dsc, IWorldAccessor world)
        {
            var content = GetContent(inSlot.Itemstack);
            var props = GetContainableProps(content);
            if (content == null || props == null) { dsc.AppendLine("Empty"); return; }
            dsc.AppendLine($"{content.StackSize / props.ItemsPerLitre:0.##} litres of {content.Collectible.GetHeldItemName(content)}");
        }

        protected float capacityLitresFromAttributes = 10;
        /// <summary>The right-click hints of the container.</summary>
        protected Vintagestory.API.Common.WorldInteraction[] interactions = new Vintagestory.API.Common.WorldInteraction[0];

        public enum EnumLiquidDirection { Fill, Pour }

        /// <summary>Splits one container off a held stack of several, runs the action on it and puts it back (or gives it to the player); returns what the action moved.</summary>
        public int SplitStackAndPerformAction(Vintagestory.API.Common.Entities.Entity byEntity, ItemSlot slot, System.Func<ItemStack, int> action)
        {
            if (slot?.Itemstack == null) return 0;
            if (slot.Itemstack.StackSize == 1) { int n = action(slot.Itemstack); slot.MarkDirty(); return n; }
            var single = slot.Itemstack.Clone();
            single.StackSize = 1;
            int moved = action(single);
            if (moved > 0)
            {
                slot.TakeOut(1);
                if (!((byEntity as EntityPlayer)?.Player?.InventoryManager.TryGiveItemstack(single, true) ?? false)) byEntity?.World.SpawnItemEntity(single, byEntity.Pos.XYZ);
                slot.MarkDirty();
            }
            return moved;
        }

        /// <summary>The sound of liquid moved into (Fill) or out of (Pour) a container.</summary>
        protected void DoLiquidMovedEffects(IPlayer player, ItemStack contentStack, int moved, EnumLiquidDirection dir)
        {
            if (player == null || contentStack == null) return;
            var props = GetContainableProps(contentStack);
            var sound = dir == EnumLiquidDirection.Fill ? props?.FillSound : props?.PourSound;
            if (sound != null) api?.World.PlaySoundAt(sound, player.Entity, player, true, 16, 1);
        }

        public virtual float TransferSizeLitres => Attributes?["transferSizeLitres"].AsFloat(1) ?? 1;
        public virtual float CapacityLitres => Attributes?["capacityLitres"].AsFloat(capacityLitresFromAttributes) ?? capacityLitresFromAttributes;

        /// <summary>A short perish line for the stack in the slot (the name, then ", " and the freshness of each perish state), or "" for no stack.</summary>
        public static string PerishableInfoCompact(ICoreAPI api, ItemSlot contentSlot, float ripenRate, bool withStackName = true)
        {
            var stack = contentSlot?.Itemstack;
            if (stack == null) return "";
            var sb = new System.Text.StringBuilder();
            if (withStackName) sb.Append(stack.GetName());
            foreach (var st in stack.Collectible.UpdateAndGetTransitionStates(api.World, contentSlot) ?? new TransitionState[0])
            {
                if (st.Props?.Type != EnumTransitionType.Perish) continue;
                sb.Append(", ");
                sb.Append(st.TransitionLevel > 0 ? $"{(int)(st.TransitionLevel * 100)}% spoiled" : $"fresh for {st.FreshHoursLeft / api.World.Calendar.HoursPerDay:0.#} days");
            }
            return sb.ToString();
        }

        /// <summary>Adds up to desiredLitres of the liquid (within capacity, onto the same liquid or none) to current; returns the items moved.</summary>
        protected int AddLiquid(ref ItemStack current, ItemStack liquidStack, float desiredLitres)
        {
            var props = GetContainableProps(liquidStack);
            if (props == null || (current != null && !current.Equals(api?.World, liquidStack))) return 0;
            int have = current?.StackSize ?? 0;
            int room = (int)(CapacityLitres * props.ItemsPerLitre) - have;
            int moved = System.Math.Max(0, System.Math.Min(System.Math.Min(room, liquidStack.StackSize), (int)(desiredLitres * props.ItemsPerLitre)));
            if (moved == 0) return 0;
            if (current == null) { current = liquidStack.Clone(); current.StackSize = 0; }
            current.StackSize += moved;
            return moved;
        }

        /// <summary>Fills the placed container's first slot.</summary>
        public virtual int TryPutLiquid(BlockPos pos, ItemStack liquidStack, float desiredLitres)
        {
            if (!(api.World.BlockAccessor.GetBlockEntity(pos) is BlockEntityLiquidContainer be)) return 0;
            var slot = be.Inventory[0];
            var current = slot.Itemstack;
            int moved = AddLiquid(ref current, liquidStack, desiredLitres);
            if (moved > 0) { slot.Itemstack = current; slot.MarkDirty(); }
            return moved;
        }

        /// <summary>Fills the container stack's contents.</summary>
        public virtual int TryPutLiquid(ItemStack containerStack, ItemStack liquidStack, float desiredLitres)
        {
            var contents = GetContents(api?.World, containerStack);
            var current = contents.Length > 0 ? contents[0] : null;
            int moved = AddLiquid(ref current, liquidStack, desiredLitres);
            if (moved > 0) SetContents(containerStack, new[] { current });
            return moved;
        }
    }
}
