/*
 * Block entity of a coin bag that shows its inventory in the standard block-entity dialog. On a
 * right click the server opens the inventory for the clicking player and sends that player an Open
 * packet. The player's client then builds and shows the dialog.
 */
using Coinage.Blocks;
using Coinage.Extensions;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Coinage.BlockEntities;

/// <summary>
/// Holds the bag's coins: QuantitySlots slots (8 if unset); a RetrieveOnly bag lets coins be taken out but none put in.
/// </summary>
internal class BECoinbag : BlockEntityOpenableContainer
{
    public const string Identifier = "becoinbag";
    private const int DefaultQuantitySlots = 8;

    private InventoryGeneric _inventory;
    private GuiDialogBlockEntity _dialog;

    /// <summary>
    /// A block that is not a BlockCoinbag falls back to default properties.
    /// </summary>
    private CoinbagProperties Props => (Block as BlockCoinbag)?.Props ?? new CoinbagProperties();

    /// <summary>
    /// The inventory is built on first access, so its slot count and slot type follow the
    /// properties at that moment. A RetrieveOnly bag uses output slots.
    /// </summary>
    public override InventoryBase Inventory => _inventory ??= new InventoryGeneric(Props.QuantitySlots ?? DefaultQuantitySlots, null, null,
        (id, inv) => Props.RetrieveOnly == true ? new ItemSlotOutput(inv) : new ItemSlotSurvival(inv));

    public override string InventoryClassName => "coinbag";

    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
        if (Api.IsServerSide())
        {
            byPlayer.InventoryManager.OpenInventory(Inventory);
            ((ICoreServerAPI)Api).Network.SendBlockEntityPacket((IServerPlayer)byPlayer, Pos, (int)EnumBlockEntityPacketId.Open, null);
        }

        return true;
    }

    public override void OnReceivedServerPacket(int packetid, byte[] data)
    {
        // A dialog that is already open is not replaced; every other packet goes to the base
        // class.
        if (packetid == (int)EnumBlockEntityPacketId.Open && (_dialog == null || !_dialog.IsOpened()))
        {
            _dialog = new GuiDialogBlockEntity(Block.GetPlacedBlockName(Api.World, Pos), Inventory, Pos, (ICoreClientAPI)Api);
            _dialog.TryOpen();
            return;
        }

        base.OnReceivedServerPacket(packetid, data);
    }
}
