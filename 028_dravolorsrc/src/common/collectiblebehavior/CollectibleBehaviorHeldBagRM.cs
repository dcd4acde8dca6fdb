/*
 * Makes a bag item a carried bag with "quantitySlots" slots (default 4). What the bag holds is
 * kept on the bag's stack, under "backpack" / "slots", one stack per slot; an equipped bag's
 * contents are stored there.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.collectiblebehavior
{
    public class CollectibleBehaviorHeldBagRM : CollectibleBehavior, IHeldBag
    {
        public static string NAME { get; } = "CollectibleBehaviorHeldBagRM";

        public int QuantitySlots { get; private set; } = 4;

        public CollectibleBehaviorHeldBagRM(CollectibleObject collObj) : base(collObj) { }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
            QuantitySlots = properties?["quantitySlots"].AsInt(4) ?? 4;
        }

        public bool IsEmpty(ItemStack bagstack)
        {
            return GetContents(bagstack, null).Length == 0;
        }

        /// <summary>
        /// The stacks kept in the bag, resolved in the world when one is given.
        /// </summary>
        public ItemStack[] GetContents(ItemStack bagstack, IWorldAccessor world)
        {
            List<ItemStack> stacks = new List<ItemStack>();
            ITreeAttribute slots = bagstack?.Attributes.GetTreeAttribute("backpack")?.GetTreeAttribute("slots");
            if (slots == null) return stacks.ToArray();
            foreach (var pair in slots)
            {
                ItemStack stack = (pair.Value as ItemstackAttribute)?.value;
                if (stack == null) continue;
                if (world != null) stack.ResolveBlockOrItem(world);
                stacks.Add(stack);
            }
            return stacks.ToArray();
        }
    }
}
