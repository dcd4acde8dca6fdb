/*
 * Two network helpers rebuild an inventory's slots from an incoming inventory-contents packet.
 * Each one writes packet stack i into slot i. The workbench variant then asks the workbench
 * inventory to look for a matching recipe, so the recipe state follows the synced contents. The
 * void vault variant first runs the base update and then writes the packet stacks into the slots
 * by index again.
 */
using Vintagestory.Client.NoObf;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.Client;
using System.Runtime.CompilerServices;
using dravolor.src.system.craftingtables.thaumicworkbench.inventory;

namespace dravolor.src.system.craftingtable.thaumicworkbench;


public class WorkbenchCraftingInventoryNetworkUtil : InventoryNetworkUtil
{
    public WorkbenchCraftingInventoryNetworkUtil(InventoryBase inv, ICoreAPI api) : base(inv, api)
    {
    }

    /// <summary>
    /// The recipe search runs only once, after every slot has been filled, so it sees the whole
    /// grid. The inventory must be an InventoryMagicPlayerWorkbench for that final call to succeed.
    /// </summary>
    public override void UpdateFromPacket(IWorldAccessor resolver, Packet_InventoryContents packet)
    {
        for (int i = 0; i < packet.ItemstacksCount; i++)
        {

            inv[i].Itemstack = this.ItemStackFromPacket(resolver, packet.Itemstacks[i]);

        }

        (this.inv as InventoryMagicPlayerWorkbench)!.FindMatchingRecipe();
    }

}

public class InventoryPlayerVoidVaultNetworkUtilRM : InventoryNetworkUtil
{
    public InventoryPlayerVoidVaultNetworkUtilRM(InventoryBase inv, ICoreAPI api) : base(inv, api)
    {

    }
        public override void UpdateFromPacket(IWorldAccessor resolver, Packet_InventoryContents packet)
    {

        base.UpdateFromPacket(resolver, packet);
        for (int i = 0; i < packet.ItemstacksCount; i++)
        {


            inv[i].Itemstack = this.ItemStackFromPacket(resolver, packet.Itemstacks[i]);


        }
    }



}
