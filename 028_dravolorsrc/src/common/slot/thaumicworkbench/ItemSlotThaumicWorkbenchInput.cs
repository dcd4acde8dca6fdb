/*
 * Workbench input slot that admits only rustic compounds, runic scrolls, essence cores and items
 * whose path contains manatorch-rustic-, with an optional extra filter set from outside.
 * CanTakeFrom runs the same acceptance test before the base merge rules, so manual moves and
 * automatic merges follow one rule.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using dravolor.src.common.block;
using dravolor.src.common.item.resource;
using dravolor.src.common.item.spell;
using dravolor.src.system.interfaces;

namespace dravolor.src.common.slot.thaumicworkbench
{
    public class ItemSlotThaumicWorkbenchInput : ItemSlot
    {

        /// <summary>
        /// The owning inventory; CanHold reads its first non-empty slot.
        /// </summary>
        private InventoryBase slotinventory;

        /// <summary>
        /// Null by default, which means no extra restriction.
        /// </summary>
        System.Func<ItemSlot, bool> slotFilter = null;

        public ItemSlotThaumicWorkbenchInput(InventoryBase inventoryIn) : base(inventoryIn)
        {
            slotinventory = inventoryIn;
        }


        public override bool CanHold(ItemSlot sourceSlot)
        {
            // A set filter that returns false rejects the stack before any item test.
            bool canHold = false;
            if (slotFilter != null && !slotFilter(sourceSlot))
            {
                canHold = false;
            }
            else
            {

                // Each of the three branches below ends in the same item test, so the result does
                // not depend on what the first non-empty slot holds.
                ItemSlot firstSlot = slotinventory.FirstNonEmptySlot;
                if (firstSlot == null)
                {

                    // sourceSlot must hold a stack, because Itemstack is dereferenced without a
                    // null check. The Item tests are class checks, while the torch test is a path
                    // substring on the collectible, so it also matches blocks.
                    if (sourceSlot.Itemstack.Item is ItemRusticCompoundRM || sourceSlot.Itemstack.Collectible.Code.Path.Contains("manatorch-rustic-") || sourceSlot.Itemstack.Item is ItemRunicScrollRM || sourceSlot.Itemstack.Item is ItemEssenceCoreRM)
                    {
                        canHold = true;
                    }

                }
                else
                {
                    if (firstSlot.Itemstack == null)
                    {
                        if (sourceSlot.Itemstack.Item is ItemRusticCompoundRM || sourceSlot.Itemstack.Collectible.Code.Path.Contains("manatorch-rustic-") || sourceSlot.Itemstack.Item is ItemRunicScrollRM || sourceSlot.Itemstack.Item is ItemEssenceCoreRM)
                        {
                            canHold = true;
                        }

                    }
                    else
                    {
                        bool stacksMatch = firstSlot.Itemstack.Satisfies(sourceSlot.Itemstack);

                        if (sourceSlot.Itemstack.Item is ItemRusticCompoundRM || sourceSlot.Itemstack.Collectible.Code.Path.Contains("manatorch-rustic-") || sourceSlot.Itemstack.Item is ItemRunicScrollRM || sourceSlot.Itemstack.Item is ItemEssenceCoreRM)
                        {
                            canHold = true;
                        }

                    }
                }
            }

            return canHold;
        }

        public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
        {
            // Short-circuits: when CanHold is false, the base merge checks are not consulted.
            return this.CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
        }

        /// <summary> 
        /// Filter used by CanHold() 
        /// </summary> 
        public void setFilter(System.Func<ItemSlot, bool> filter)
        {
            this.slotFilter = filter;
        }



    }
}
